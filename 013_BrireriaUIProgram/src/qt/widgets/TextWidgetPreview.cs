// Stand-in for the native preview renderer (apppreviewcore.dll): this rich text widget preview keeps the
// members the editor calls and draws nothing; it makes no native calls of its own.
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models.Enums;
using Brireria.Core.Program.Models.JsonModel.RichText;

namespace Brireria.UI.Program.qt.widgets;

/// <summary>
/// Preview of a rich text widget.
/// </summary>
public class TextWidgetPreview : WidgetPreviewBase
{
    public TextWidgetPreview(nint containerId, WidgetData widgetData, bool isCreate = true) : base(containerId, widgetData, isCreate)
    {
    }

    /// <summary>The stand-in numbers its widget by the program core's media type.</summary>
    protected override int GetWidgetType()
    {
        return (int)MediaTypeEnum.RICH_TEXT;
    }

    public int setSource(RichTextContent content)
    {
        return 0;
    }
}
