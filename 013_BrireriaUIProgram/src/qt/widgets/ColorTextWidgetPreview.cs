// Stand-in for the native preview renderer (apppreviewcore.dll): this colourful text widget preview keeps the
// members the editor calls and draws nothing; it makes no native calls of its own.
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models.Enums;

namespace Brireria.UI.Program.qt.widgets;

/// <summary>
/// Preview of a colourful text widget.
/// </summary>
public class ColorTextWidgetPreview : WidgetPreviewBase
{
    public ColorTextWidgetPreview(nint containerId, WidgetData widgetData, bool isCreate = true) : base(containerId, widgetData, isCreate)
    {
    }

    /// <summary>The stand-in numbers its widget by the program core's media type.</summary>
    protected override int GetWidgetType()
    {
        return (int)MediaTypeEnum.COLORFUL_TEXT;
    }

    public int SetFontSize(int size)
    {
        return 0;
    }
}
