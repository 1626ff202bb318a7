/*
 * Mode payloads for the V1 and V2 brightness interfaces. Both send adjustMode as a member name
 * such as "MANUALLY", "AUTO" or "TIMES" through StringEnumConverter, so the two classes have the
 * same JSON shape.
 */
using brireria.Core.Device.Control.CommonModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace brireria.Core.Device.Control.Brightness.Model;

/// <summary>
/// 亮度调节模式（手动/自动/定时）
/// </summary>
public class BrightnessMode
{
    [JsonProperty("adjustMode")]
    [JsonConverter(typeof(StringEnumConverter))]
    public CommonEnum.AdjustModel AdjustModel { get; set; }
}

/// <summary>
/// V2 接口的亮度调节模式，定时模式由终端单独区分
/// </summary>
public class BrightnessNewMode
{
    [JsonProperty("adjustMode")]
    [JsonConverter(typeof(StringEnumConverter))]
    public CommonEnum.AdjustModel AdjustModel { get; set; }
}
