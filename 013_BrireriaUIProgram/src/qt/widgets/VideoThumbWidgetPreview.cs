// Stand-in for the native preview renderer (apppreviewcore.dll): this video (shown by its thumbnail) widget preview keeps the
// members the editor calls and draws nothing; it makes no native calls of its own.
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models.Enums;

namespace Brireria.UI.Program.qt.widgets;

/// <summary>
/// Preview of a video (shown by its thumbnail) widget.
/// </summary>
public class VideoThumbWidgetPreview : PictureWidgetPreview
{
    public VideoThumbWidgetPreview(nint containerId, WidgetData widgetData, bool isCreate = true) : base(containerId, widgetData, isCreate)
    {
    }

    /// <summary>The stand-in numbers its widget by the program core's media type.</summary>
    protected override int GetWidgetType()
    {
        return (int)MediaTypeEnum.VIDEO;
    }
}
