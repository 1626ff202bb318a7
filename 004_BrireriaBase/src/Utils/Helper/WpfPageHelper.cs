/*
 * Loads WPF pages from relative XAML component paths and caches them weakly, under an explicit key
 * when one is given or else under the path itself.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Brireria.Base.Utils.Helper;

public class WpfPageHelper
{
    private readonly WeakReferenceCache<string, Page> _pageCache = new();

    public Page? GetPage(string pagePath, string key = "")
    {
        return GetPageImpl(pagePath, key);
    }

    private Page? GetPageImpl(string pagePath, string key = "")
    {
        if (string.IsNullOrWhiteSpace(pagePath))
            return null;

        // A blank key makes the path the cache key, so pages cached under a key are not found by
        // path alone.
        if (string.IsNullOrWhiteSpace(key))
        {
            if (_pageCache.TryGetValue(pagePath, out var page))
                return page;
        }
        else
        {
            if (_pageCache.TryGetValue(key, out var page))
                return page;
        }

        // A collected or missing entry leads to a fresh load, which then replaces the cache entry.
        var loadedPage = LoadPageWithPath(pagePath);
        if (loadedPage != null)
        {
            if (string.IsNullOrWhiteSpace(key))
                _pageCache.Add(pagePath, loadedPage);
            else
                _pageCache.Add(key, loadedPage);
        }

        return loadedPage;
    }

    public bool GetPageNoCreate(string key, out Page? page)
    {
        if (string.IsNullOrWhiteSpace(key))
        {
            page = null;
            return false;
        }

        // This is a lookup only; nothing is loaded when the key is absent or its page was
        // collected.
        return _pageCache.TryGetValue(key, out page);
    }

    private static Page? LoadPageWithPath(string pagePath)
    {
        return (Page)Application.LoadComponent(new Uri(pagePath, UriKind.Relative));

    }

    public void ClearCache()
    {
        _pageCache.Clear();
    }
}
