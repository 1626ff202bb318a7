using Brireria.Base.Log;
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models.JsonModel.WeatherMedia.RealTimeMedia;

namespace Brireria.Core.Program.JtProgram.MediaWidget;

/// <summary>
/// JtEnvironmentWidget
/// </summary>
public class JtEnvironmentWidget : JtWidgetContainer
{
    /// <summary>
    /// 温度单位
    /// </summary>
    public string? TemperatureUnit { get; set; }

    /// <summary>
    /// 温度类型
    /// </summary>
    public int? TemperatureType { get; set; }

    /// <summary>
    /// 温度补偿
    /// </summary>
    public double? TemperatureCompensation { get; set; }

    /// <summary>
    /// 气压单位
    /// </summary>
    public string? AirPressureUnit { get; set; }

    /// <summary>
    /// 风速单位
    /// </summary>
    public string? WindSpeedUnit { get; set; }

    /// <summary>
    /// 背景色
    /// </summary>
    public string? BackgroundColor { get; set; }

    /// <summary>
    /// 文字颜色
    /// </summary>
    public string? TextColor { get; set; }

    /// <summary>
    /// 文字大小
    /// </summary>
    public int? Size { get; set; }

    /// <summary>
    /// 字体
    /// </summary>
    public string? Family { get; set; }

    /// <summary>
    /// 字体样式
    /// </summary>
    public string? Style { get; set; }

    /// <summary>
    /// 是否下划线
    /// </summary>
    public bool? IsUnderline { get; set; }

    /// <summary>
    /// 正则
    /// </summary>
    public string? Regular { get; set; }

    /// <summary>
    /// 温度单位, 0-摄氏度，1-华氏度
    /// </summary>
    public int?    TemperatureScale { get; set; }

    public long?   MediaDuration    { get; set; }  //时间 （保留单位100ms）


    /// <summary>
    /// Takes the temperature settings from the "$t" entry, air pressure from "$AP" and wind speed
    /// from "$WS". Any of these left unset when its key is absent are written empty in the
    /// protocol, except the temperature type, which is written as null.
    /// </summary>
    public override JtTranslatorCode ToTrafficModel<T>(T translateData)
    {
        if (translateData is not WidgetData widgetData || widgetData.Metadata == null)
        {
            NLogHelper.LogInfo("JtEnvironmentWidget translateData is not WidgetData widgetData");
            return JtTranslatorCode.IsNotWidgetData;
        }

        RealTimeMediaInfo? jtRealtimeMedia = widgetData.Metadata as RealTimeMediaInfo ?? widgetData.GetMetadata<RealTimeMediaInfo>();

        if (jtRealtimeMedia == null)
        {
            NLogHelper.LogInfo("JtEnvironmentWidget is not JtEnvironmentWidget");
            return JtTranslatorCode.IsNotWidgetData;
        }

        TemperatureUnit = jtRealtimeMedia.RegularContents.FirstOrDefault(item => item.Key == "$t")?.Unit;

        TemperatureType = jtRealtimeMedia.RegularContents.FirstOrDefault(item => item.Key == "$t")?.Type;

        TemperatureCompensation = jtRealtimeMedia.RegularContents.FirstOrDefault(item => item.Key == "$t")?.Compensation;

        // DisplayBit becomes the temperature scale. Null or empty gives 0, and a value that is not
        // numeric makes int.Parse throw.
        string displayBit = jtRealtimeMedia.RegularContents.FirstOrDefault(item => item.Key == "$t")?.DisplayBit ?? "0";

        TemperatureScale = int.Parse(string.IsNullOrEmpty(displayBit) ? "0" : displayBit);

        AirPressureUnit = jtRealtimeMedia.RegularContents.FirstOrDefault(item => item.Key == "$AP")?.Unit;

        WindSpeedUnit = jtRealtimeMedia.RegularContents.FirstOrDefault(item => item.Key == "$WS")?.Unit;

        BackgroundColor = widgetData.BackgroundColor;

        TextColor = jtRealtimeMedia.TextInfo.TextColor;

        Size = jtRealtimeMedia.TextInfo.Font.Size;

        Family = jtRealtimeMedia.TextInfo.Font.Family[0];

        Style = jtRealtimeMedia.TextInfo.Font.Style.ToString();

        IsUnderline = jtRealtimeMedia.TextInfo.Font.IsUnderline;

        // Line breaks become the two characters "\n", so they stay an escape inside the JSON
        // string that the protocol line carries.
        Regular = jtRealtimeMedia.Regular.Replace("\n", "\\n");

        // Integer division by 100 drops any remainder, so 12345 becomes 123.
        MediaDuration = widgetData.Duration/100;

        return JtTranslatorCode.Success;
    }

    public override string ToTrafficProtocol()
    {
        // The line is hand-built JSON. Values are inserted without escaping, and isUnderline is
        // lower-cased to produce a JSON boolean.
        return
            $"environment1={{\"airPressureUnit\":\"{AirPressureUnit}\",\"duration\":{MediaDuration},\"height\":{H},\"regular\":\"{Regular}\",\"temperatureCompensation\":\"{TemperatureCompensation}\",\"temperatureScale\":{TemperatureScale},\"temperatureType\":{(TemperatureType?.ToString() ?? "null")},\"temperatureUnit\":\"{TemperatureUnit}\",\"textAttributes\":{{\"font\":{{\"family\":[\"{Family}\"],\"isUnderline\":{(IsUnderline.GetValueOrDefault().ToString().ToLower())},\"size\":{Size},\"style\":\"{Style}\"}},\"textColor\":\"{TextColor}\"}},\"width\":{W},\"windSpeedUnit\":\"{WindSpeedUnit}\",\"x\":{X},\"y\":{Y}}}\r\n";
    }
}
