using System;
using System.Collections.Concurrent;
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models.Enums;
using Brireria.Core.Program.Models.JsonModel;
using Brireria.UI.Program.Models;

namespace Brireria.UI.Program.Helper;

/// <summary>
/// Creates the WidgetData for an item dragged from the bottom lists (media library or widget bar)
/// and keeps every widget it created, so callers and preview callbacks can fetch the working copy
/// by its Uuid.
/// </summary>
public class WidgetDataManager
{
    public static WidgetDataManager Instance { get; } = new WidgetDataManager();

    /// <summary>Default play time of a new widget, in ms.</summary>
    private const long DefaultDuration = 10000;

    private readonly ConcurrentDictionary<string, WidgetData> _widgets = new();

    private WidgetDataManager()
    {
    }

    /// <summary>A media library file becomes a picture / video / audio widget pointing at the stored file.</summary>
    public WidgetData? CreateWidgetData(DragWidgetItem<WidgetMediaStore> item)
    {
        if (item?.ItemData == null)
        {
            return null;
        }
        return Register(WidgetDataOperationHelper.GetInstance().InitWidgetDataByFilePath(item.ItemData));
    }

    /// <summary>
    /// A widget-bar item becomes an empty widget of its media type; the property panel fills in
    /// the type's metadata when the widget is selected.
    /// </summary>
    public WidgetData? CreateWidgetData(DragWidgetItem<DragItemData> item, int programMinSide, ProgramType programType, int height)
    {
        if (item?.ItemData == null || !item.ItemData.IsEnable)
        {
            return null;
        }
        var data = new WidgetData
        {
            Name = item.ItemData.MediaType.ToString(),
            Type = item.ItemData.MediaType.ToString(),
            Duration = DefaultDuration,
            RepeatCount = 1,
        };
        return Register(data);
    }

    /// <summary>
    /// Default size of a new widget: half the program in each direction (1920x1080 gives 960x540).
    /// </summary>
    public (int, int) GetWidgetWidthAndHeight(MediaTypeEnum mediaType, int programWidth, int programHeight)
    {
        return (programWidth / 2, programHeight / 2);
    }

    public WidgetData? GetWidgetData(string? uuid)
    {
        if (string.IsNullOrEmpty(uuid))
        {
            return null;
        }
        return _widgets.TryGetValue(uuid, out var widget) ? widget : null;
    }

    public WidgetData? GetWidgetData(Guid uuid)
    {
        return GetWidgetData(uuid.ToString());
    }

    /// <summary>The widget takes the layout of the area it was dropped into.</summary>
    public void UpdateMetaData(WidgetData widget, Layout layout)
    {
        widget.Layout = layout;
    }

    private WidgetData Register(WidgetData data)
    {
        _widgets[data.Uuid.ToString()] = data;
        return data;
    }
}
