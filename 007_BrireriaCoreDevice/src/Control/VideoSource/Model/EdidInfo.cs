/*
 * EDID size and rate; a value of zero or below makes VideoSourceInfo use the live value instead.
 */
using Newtonsoft.Json;

namespace brireria.Core.Device.Control.VideoSource.Model;

/// <summary>
/// 输入源 EDID 信息（分辨率与刷新率）
/// </summary>
public class EdidInfo
{
    [JsonProperty("width")]
    public int Width { get; set; }

    [JsonProperty("height")]
    public int Height { get; set; }

    [JsonProperty("rate")]
    public float Rate { get; set; }
}
