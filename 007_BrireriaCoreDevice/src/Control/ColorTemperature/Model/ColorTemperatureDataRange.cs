/*
 * Holds the lowest and highest colour temperature, serialized as minValue and maxValue.
 */
using Newtonsoft.Json;

namespace brireria.Core.Device.Control.ColorTemperature.Model;

public class ColorTemperatureDataRange
{
    [JsonProperty("minValue")]
    public int MinValue { get; set; }

    [JsonProperty("maxValue")]
    public int MaxValue { get; set; }
}
