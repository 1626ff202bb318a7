/*
 * Carries one colour temperature value, serialized under the JSON key colorTemperature.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace brireria.Core.Device.Control.ColorTemperature.Model;

[DataContract]
public class ColorTemperatureData
{
    [JsonProperty("colorTemperature")]
    public int Value { get; set; }
}
