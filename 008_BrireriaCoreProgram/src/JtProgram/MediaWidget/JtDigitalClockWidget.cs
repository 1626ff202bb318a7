/*
 * Translates digital clock widget data into one comma-separated time protocol line. ToTrafficModel
 * checks the WidgetData, takes the DigitalClock metadata, copies colours and font, and sets the
 * show flags by substring search of the Regular format string. ToTrafficProtocol then writes those
 * fields in a fixed order, so it must run after a successful ToTrafficModel. NormalizeGmtOffset
 * reduces the time zone text to a single GMT offset.
 */
using System.Text.RegularExpressions;
using Brireria.Base.Log;
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models.JsonModel.DigitalClockMedia;

namespace Brireria.Core.Program.JtProgram.MediaWidget;

/// <summary>
/// 数字时钟
/// </summary>
public partial class JtDigitalClockWidget : JtWidgetContainer
{
    /// <summary>
    /// 字体颜色
    /// </summary>
    public string? FontColor { get; set; }

    /// <summary>
    /// 背景色
    /// </summary>
    public string? BackgroundColor { get; set; }

    /// <summary>
    /// 字体
    /// </summary>
    public string? FontName { get; set; }

    /// <summary>
    /// 字体大小，值为整数
    /// </summary>
    public int? FontSize { get; set; }

    /// <summary>
    /// 字体样式
    /// </summary>
    public int? FontStyle { get; set; }

    /// <summary>
    /// 是否显示四位年
    /// </summary>
    public int? IsShowFourDigitYear { get; set; }

    /// <summary>
    /// 是否显示年
    /// </summary>
    public int? IsShowYear { get; set; }

    /// <summary>
    /// 日期格式
    /// </summary>
    public int? DateFormat { get; set; }

    /// <summary>
    /// 是否显示月
    /// </summary>
    public int? IsShowMonth { get; set; }

    /// <summary>
    /// 是否显示日
    /// </summary>
    public int? IsShowDay { get; set; }

    /// <summary>
    /// 是否显示小时
    /// </summary>
    public int? IsShowHour { get; set; }

    /// <summary>
    /// 是否显示分钟
    /// </summary>
    public int? IsShowMinute { get; set; }

    /// <summary>
    /// 是否显示秒
    /// </summary>
    public int? IsShowSecond { get; set; }

    /// <summary>
    /// 是否显示周
    /// </summary>
    public int? IsShowWeek { get; set; }

    /// <summary>
    /// 是否显示单行
    /// </summary>
    public int? IsSingleLine { get; set; }

    /// <summary>
    /// 播放次数
    /// </summary>
    public int? PlayCount { get; set; }

    /// <summary>
    /// 时区
    /// </summary>
    public string? TimeZone { get; set; }

    /// <summary>
    /// 时区偏移
    /// </summary>
    public string? TimeZoneOffset { get; set; }

    /// <summary>
    /// 周日
    /// </summary>
    public string? WeekLable { get; set; }

    /// <summary>
    /// 正则
    /// </summary>
    public string? DisplayFormat { get; set; }

    /// <summary>
    /// 月份Lable
    /// </summary>
    public string? MonthLable { get; set; }

    /// <summary>
    /// 上下午Lable
    /// </summary>
    public string? MeridiemLable { get; set; }

    public override JtTranslatorCode ToTrafficModel<T>(T translateData)
    {
        // A WidgetData whose Metadata is null gets the same code as a wrong type, so the caller
        // cannot tell the two cases apart.
        if (translateData is not WidgetData widgetData || widgetData.Metadata == null)
        {
            NLogHelper.LogInfo("JtDigitalClockWidget translateData is not WidgetData widgetData");
            return JtTranslatorCode.IsNotWidgetData;
        }

        // Uses Metadata directly when it already is a DigitalClock, otherwise falls back to
        // GetMetadata; a null from both gives IsNotWidgetData.
        DigitalClock? digitalClock = widgetData.Metadata as DigitalClock ?? widgetData.GetMetadata<DigitalClock>();

        if (digitalClock == null)
        {
            NLogHelper.LogInfo("JtDigitalClockWidget is not DigitalClock digitalClock");
            return JtTranslatorCode.IsNotWidgetData;
        }

        // Colours lose their "#", so "#FF0000" is written as "FF0000".
        FontColor = digitalClock.TextAttributes.TextColor.Replace("#", "");
        BackgroundColor = widgetData.BackgroundColor.Replace("#", "");
        FontSize = digitalClock.TextAttributes.Font.Size;
        // Only the first font family is kept.
        FontName = digitalClock.TextAttributes.Font.Family[0];
        FontStyle = (int?)digitalClock.TextAttributes.Font.Style;
        // Underline adds 4 to the style value, so an underlined style of 1 is written as 5; a null
        // style stays null.
        if (digitalClock.TextAttributes.Font.IsUnderline)
        {
            FontStyle += 0x04;
        }

        IsShowFourDigitYear = 0;
        // Contains is ordinal and case-sensitive, so for "$yyyy-$MM-$dd $HH:$mm" the year, month,
        // day, hour and minute flags become 1 and second and week stay 0; "$mm" never sets the
        // month flag.
        IsShowYear = digitalClock.Regular.Contains("$yyyy") || digitalClock.Regular.Contains("$yy") ? 1 : 0;
        DateFormat = 0;
        IsShowMonth = digitalClock.Regular.Contains("$MM") || digitalClock.Regular.Contains("$M") ? 1 : 0;
        IsShowDay = digitalClock.Regular.Contains("$dd") || digitalClock.Regular.Contains("$d") ? 1 : 0;
        // "$HH" and "$hh" set the same hour flag, so the line carries no 12/24-hour choice.
        IsShowHour = digitalClock.Regular.Contains("$HH") || digitalClock.Regular.Contains("$hh") ? 1 : 0;
        IsShowMinute = digitalClock.Regular.Contains("$mm") ? 1 : 0;
        IsShowSecond = digitalClock.Regular.Contains("$ss") ? 1 : 0;
        IsShowWeek = digitalClock.Regular.Contains("$E") ? 1 : 0;
        // The flag is inverted: 1 means the format has no line break.
        IsSingleLine = digitalClock.Regular.Contains("\n") ? 0 : 1;
        PlayCount = 1;
        // Line breaks become "_n_" and the &#160; entity becomes a plain space. This keeps the
        // format on one protocol line, and the controller reads the result as literal text.
        DisplayFormat = digitalClock.Regular.Replace("\n", "_n_").Replace("&#160;", " ");
        TimeZone = digitalClock.TimeZone;
        TimeZoneOffset = NormalizeGmtOffset(digitalClock.Gmt);
        WeekLable = "";
        MonthLable = "";
        MeridiemLable = "";
        return JtTranslatorCode.Success;
    }

    /// <summary>
    /// Fields are positional, and DateFormat comes before IsShowYear, unlike the property order;
    /// the empty slots between commas still count as positions, so adding or removing a field
    /// shifts every later one.
    /// </summary>
    public override string ToTrafficProtocol()
    {
        return
            $"time{Z}={X},{Y},{W},{H},{Duration},{FontColor},{BackgroundColor},{FontSize},{FontName},{FontStyle},{IsShowFourDigitYear},{DateFormat},{IsShowYear},{IsShowMonth},{IsShowDay},{IsShowHour},{IsShowMinute},{IsShowSecond},{IsShowWeek},{IsSingleLine},{PlayCount},{TimeZone},{TimeZoneOffset},,{DisplayFormat},,\r\n";
    }

    /// <summary>
    /// Matches "GMT", a sign, one or two hour digits, a colon and two minute digits; it is not
    /// anchored, so surrounding text is ignored.
    /// </summary>
    [GeneratedRegex(@"GMT[+-]\d{1,2}:\d{2}")]
    private static partial Regex GmtOffsetRegex();

    /// <summary>
    /// Blank input gives "GMT+08:00"; otherwise the first match is returned, so "(GMT+05:30) local"
    /// yields "GMT+05:30", while "GMT+5" lacks minutes and also falls back to "GMT+08:00".
    /// </summary>
    private static string NormalizeGmtOffset(string? gmt)
    {
        if (string.IsNullOrWhiteSpace(gmt))
        {
            return "GMT+08:00";
        }

        string normalized = gmt.Trim();
        Regex regex = GmtOffsetRegex();
        return regex.IsMatch(normalized)
            ? regex.Match(normalized).Value
            : "GMT+08:00";
    }
}
