// Stand-in for the native preview renderer (apppreviewcore.dll): this stream media widget preview keeps the
// members the editor calls and draws nothing; it makes no native calls of its own.
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models.Enums;

namespace Brireria.UI.Program.qt.widgets;

/// <summary>
/// Preview of a stream media widget.
/// </summary>
public class StreamMediaWidgetPreview : WidgetPreviewBase
{
    public StreamMediaWidgetPreview(nint containerId, WidgetData widgetData, bool isCreate = true) : base(containerId, widgetData, isCreate)
    {
    }

    /// <summary>The stand-in numbers its widget by the program core's media type.</summary>
    protected override int GetWidgetType()
    {
        return (int)MediaTypeEnum.STREAM_MEDIA;
    }
}
