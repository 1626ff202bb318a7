/*
 * Six capability flags read from JSON with keys identical to the property names; every flag
 * defaults to false, so any key missing from the payload reads as false.
 */
using Newtonsoft.Json;
namespace brireria.Core.Device.Model.Device
{
    public class CSCParameters
    {
        [JsonProperty("IsSupport")]
        public bool IsSupport { get; set; }

        [JsonProperty("Saturation")]
        public bool Saturation { get; set; }

        [JsonProperty("Contrast")]
        public bool Contrast { get; set; }

        [JsonProperty("Hue")]
        public bool Hue { get; set; }

        [JsonProperty("ColorTemperature")]
        public bool ColorTemperature { get; set; }

        [JsonProperty("Sharpness")]
        public bool Sharpness { get; set; }
    }
}
