/*
 * JSON shapes for screen state. Status is a plain string, so its value is not checked. The adjust
 * mode is written by name through StringEnumConverter. The timing solution reuses the brightness
 * solution shape unchanged.
 */
using brireria.Core.Device.Control.Brightness.Model;
using brireria.Core.Device.Control.CommonModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace brireria.Core.Device.Control.ScreenStatus.Model;

/// <summary>
/// 屏幕状态：NORMAL 正常显示，BLACK 黑屏，BLANK 关屏（大写名称）
/// </summary>
public class ScreenStatusData
{
    [JsonProperty("status")]
    public string Status { get; set; }
}

/// <summary>
/// 屏幕状态调节模式（手动/自动）
/// </summary>
public class ScreenStatusMode
{
    [JsonProperty("adjustMode")]
    [JsonConverter(typeof(StringEnumConverter))]
    public CommonEnum.AdjustModel AdjustModel { get; set; }
}

/// <summary>
/// 定时屏幕状态方案，与亮度方案同一结构（条件列表与分段配置）
/// </summary>
public class ScreenStatusSolution : BrightSolution
{
}
