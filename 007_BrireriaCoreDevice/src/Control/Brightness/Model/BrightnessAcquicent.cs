using Newtonsoft.Json;

namespace brireria.Core.Device.Control.Brightness.Model;

/// <summary>
/// 光感采集参数
/// </summary>
public class BrightnessAcquicent
{
    /// <summary>
    /// 采集间隔（秒）
    /// </summary>
    [JsonProperty("interval")]
    public int Interval { get; set; }

    /// <summary>
    /// 采集次数
    /// </summary>
    [JsonProperty("times")]
    public int Times { get; set; }
}
