// Stand-in for the native preview renderer (apppreviewcore.dll): this environmental monitoring (real-time data) widget preview keeps the
// members the editor calls and draws nothing; it makes no native calls of its own.
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models.Enums;

namespace Brireria.UI.Program.qt.widgets;

/// <summary>
/// Preview of a environmental monitoring (real-time data) widget.
/// </summary>
public class RealTimeWidgetPreview : WidgetPreviewBase
{
    public RealTimeWidgetPreview(nint containerId, WidgetData widgetData, bool isCreate = true) : base(containerId, widgetData, isCreate)
    {
    }

    /// <summary>The stand-in numbers its widget by the program core's media type.</summary>
    protected override int GetWidgetType()
    {
        return (int)MediaTypeEnum.RT_MEDIA;
    }

    public int SetFontFamily(string family)
    {
        return 0;
    }

    public int SetPageSwitchAnimation(int type)
    {
        return 0;
    }

    public int SetTextColor(string color)
    {
        return 0;
    }

    public int SetValuePixelSize(int size)
    {
        return 0;
    }

    public int SetUnitPixelSize(int size)
    {
        return 0;
    }

    public int SetLabelPixelSize(int size)
    {
        return 0;
    }

    public int SetBold(bool bold)
    {
        return 0;
    }

    public int SetItalic(bool italic)
    {
        return 0;
    }

    public int SetUnderLine(bool underLine)
    {
        return 0;
    }

    public int SetUpdateDuration(int duration)
    {
        return 0;
    }

    public int SetScrollSpeed(bool speedByPixelEnable, int speed)
    {
        return 0;
    }

    public int SetAlignStyles(int style)
    {
        return 0;
    }

    public int SetTemperatureUnit(int unit)
    {
        return 0;
    }

    public int SetRegular(string regular)
    {
        return 0;
    }

    public int SetRegularContents(string contents)
    {
        return 0;
    }

    public int SetPageSwitchTime(int time)
    {
        return 0;
    }

    public int SetDisplayStyle(int style)
    {
        return 0;
    }

    public int SetPageSwitchAnimationTime(int time)
    {
        return 0;
    }

    public int SetScrollType(int type)
    {
        return 0;
    }

    public int SetTemperatureCompensation(int temperature)
    {
        return 0;
    }
}
