// Stand-in for the native preview renderer (apppreviewcore.dll): this timer widget preview keeps the
// members the editor calls and draws nothing; it makes no native calls of its own.
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models.Enums;
using Brireria.Core.Program.Models.JsonModel.RichText;
using Brireria.Core.Program.Models.JsonModel.TimerMedia;

namespace Brireria.UI.Program.qt.widgets;

/// <summary>
/// Preview of a timer widget.
/// </summary>
public class TimerMediaWidgetPreview : WidgetPreviewBase
{
    public TimerMediaWidgetPreview(nint containerId, WidgetData widgetData, bool isCreate = true) : base(containerId, widgetData, isCreate)
    {
    }

    /// <summary>The stand-in numbers its widget by the program core's media type.</summary>
    protected override int GetWidgetType()
    {
        return (int)MediaTypeEnum.COUNT_TIMER;
    }

    public int SetDataTimeStyle(DateTime date, string time)
    {
        return 0;
    }

    public int SetContent(string content)
    {
        return 0;
    }

    public int SetDisplayStyle(bool isMultiLine, string regularNew, string regular, List<TimerMediaUnit> units)
    {
        return 0;
    }

    public int SetBackground(string color)
    {
        return 0;
    }

    public int SetFontStyle(TextProperty textProperty)
    {
        return 0;
    }
}
