// Stand-in for the native preview renderer (apppreviewcore.dll): this office document widget preview keeps the
// members the editor calls and draws nothing; it makes no native calls of its own.
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models.Enums;

namespace Brireria.UI.Program.qt.widgets;

/// <summary>
/// Preview of a office document widget.
/// </summary>
public class DocumentWidgetPreview : WidgetPreviewBase
{
    public DocumentWidgetPreview(nint containerId, WidgetData widgetData, bool isCreate = true) : base(containerId, widgetData, isCreate)
    {
    }

    /// <summary>The stand-in numbers its widget by the program core's media type.</summary>
    protected override int GetWidgetType()
    {
        return (int)MediaTypeEnum.OfficeControl;
    }

    public int SetPictureList(List<string> paths)
    {
        return 0;
    }

    public int SetHeaderPath(string path)
    {
        return 0;
    }

    public int SetDisplayType(SwitchingType type)
    {
        return 0;
    }

    public int SetWidgetScrollSpeed(int speed)
    {
        return 0;
    }

    public int SetLoadingShow(bool show)
    {
        return 0;
    }
}
