using System.Collections.Concurrent;
using Brireria.Base.Log;

namespace Brireria.UI.Program.qt;

/// <summary>
/// Registry of the live preview objects of the program being edited: widget previews and container
/// previews, each keyed by the Uuid string of its WidgetData / WidgetContainerData (the native
/// handle reads back as the same UUID string).
/// </summary>
public class PreviewManager
{
    public static PreviewManager Instance { get; } = new PreviewManager();

    private readonly ConcurrentDictionary<string, WidgetPreviewBase> _widgetPreviews = new();
    private readonly ConcurrentDictionary<string, ContainerPreview> _containerPreviews = new();

    private PreviewManager()
    {
    }

    public void AddWidgetPreview(string uuid, WidgetPreviewBase preview)
    {
        _widgetPreviews[uuid] = preview;
    }

    public void AddContainerPreview(string uuid, ContainerPreview preview)
    {
        _containerPreviews[uuid] = preview;
    }

    public WidgetPreviewBase? GetWidgetPreview(string? uuid)
    {
        if (string.IsNullOrEmpty(uuid))
        {
            return null;
        }
        return _widgetPreviews.TryGetValue(uuid, out var preview) ? preview : null;
    }

    public ContainerPreview? GetContainerPreview(string? uuid)
    {
        if (string.IsNullOrEmpty(uuid))
        {
            return null;
        }
        return _containerPreviews.TryGetValue(uuid, out var preview) ? preview : null;
    }

    /// <summary>
    /// The id reported by the native callbacks may be a widget or a container; widgets are looked
    /// up first.
    /// </summary>
    public MediaWidgetBase? GetWidgetPreviewById(string? id)
    {
        return (MediaWidgetBase?)GetWidgetPreview(id) ?? GetContainerPreview(id);
    }

    /// <summary>Removes the widget's preview from the registry and from the native container.</summary>
    public void DisposeWidgetPreview(string uuid, string containerUuid = "")
    {
        if (_widgetPreviews.TryRemove(uuid, out _))
        {
            WidgetPreviewBase.RemoveWidgetById(uuid, containerUuid);
        }
    }

    /// <summary>Removes a container preview together with the previews of the widgets inside it.</summary>
    public void DisposeWidgetContainerPreview(string uuid)
    {
        if (!_containerPreviews.TryRemove(uuid, out var container))
        {
            return;
        }
        foreach (var widget in container._containerData.Contents.Widgets)
        {
            _widgetPreviews.TryRemove(widget.Uuid.ToString(), out _);
        }
        container.DeleteWidgetContainer();
    }

    /// <summary>Drops every preview, e.g. before another program or page is loaded.</summary>
    public void DisposeAll()
    {
        foreach (var uuid in _containerPreviews.Keys.ToList())
        {
            DisposeWidgetContainerPreview(uuid);
        }
        foreach (var pair in _widgetPreviews.ToList())
        {
            if (_widgetPreviews.TryRemove(pair.Key, out var preview))
            {
                preview.DeleteWidget();
            }
        }
        NLogHelper.LogDebug("PreviewManager.DisposeAll");
    }
}
