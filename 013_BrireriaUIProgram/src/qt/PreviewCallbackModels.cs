using System.Collections.Generic;
using Brireria.Core.Program.Model.Data;

namespace Brireria.UI.Program.qt;

/// <summary>
/// Position and size of a widget or container reported by the preview when it is moved or resized;
/// id is the Uuid string of the widget / container.
/// </summary>
public class PreviewWidgetRect
{
    public string id { get; set; } = string.Empty;

    public float x { get; set; }

    public float y { get; set; }

    public float width { get; set; }

    public float height { get; set; }

    /// <summary>True while the mouse is still dragging.</summary>
    public bool isDrag { get; set; }

    public double xNum => x;

    public double yNum => y;

    public double widthNum => width;

    public double heightNum => height;
}

/// <summary>An integer rectangle in program pixels.</summary>
public class WidgetLayout
{
    public int X { get; set; }

    public int Y { get; set; }

    public int Width { get; set; }

    public int Height { get; set; }
}

/// <summary>
/// A container drag: its layout when pressed and when released (Released is null while dragging).
/// </summary>
public class DragInfoChangedResult
{
    public string Id { get; set; } = string.Empty;

    public WidgetLayout? Pressed { get; set; }

    public WidgetLayout? Released { get; set; }
}

/// <summary>
/// Widgets dropped onto an area of the page: the area's Uuid (empty for a new area), its layout and
/// the widgets.
/// </summary>
public class AddWidgetResult
{
    public string ParentUuid { get; set; } = string.Empty;

    public WidgetLayout Layout { get; set; } = new();

    public List<WidgetData> WidgetList { get; set; } = new();
}
