/*
 * Brightness level sent as {"ratio": value}; the empty constructor lets Json.NET build it when
 * reading.
 */
using Newtonsoft.Json;

namespace brireria.Core.Device.Control.Brightness.Model;

/// <summary>
/// 屏体亮度（百分比）
/// </summary>
public class BrightValue
{
    public BrightValue()
    {
    }

    public BrightValue(float ratio)
    {
        Ratio = ratio;
    }

    [JsonProperty("ratio")]
    public float Ratio { get; set; }
}
