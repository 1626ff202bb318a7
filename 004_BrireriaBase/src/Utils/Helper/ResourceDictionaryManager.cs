/*
 * Reads values by key from the WPF application resources, which hold the localized text, so
 * Application.Current must exist.
 */
using System.Windows;

namespace Brireria.Base.Utils.Helper;

public static class ResourceDictionaryManager
{
    public static string GetResource(this string key, string? defaultValue = null)
    {
        var displayText = key.GetResourceObj<string>(defaultValue);
        // Only a null result falls through: a missing key with a non-null defaultValue returns
        // that default. Otherwise the text comes from the "Default_Tips" resource, or from "Not
        // Found {key}" if that is missing too.
        if (displayText == null)
        {
            displayText = "Default_Tips".GetResourceObj<string>($"Not Found {key}") ?? ($"Not Found {key}");
        }
        return displayText;
    }

    /// <summary>
    /// 泛型版本 - 不经常使用
    /// key:本地化资源键值
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="key"></param>
    /// <param name="defaultValue"></param>
    /// <returns></returns>
    public static T? GetResourceObj<T>(this string key, T? defaultValue = default(T))
    {
        if (!string.IsNullOrEmpty(key) &&
            Application.Current.Resources.Contains(key))
        {
            try
            {
                var resourceValue = Application.Current.FindResource(key);
                // A value of another type gives defaultValue, and so does an exception from
                // FindResource.
                return resourceValue is T typedValue
                    ? typedValue
                    : defaultValue;
            }
            catch
            {
                return defaultValue;
            }
        }
        return defaultValue;
    }
}
