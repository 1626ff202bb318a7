/*
 * Maps a device description document with three top-level sections: product identity,
 * configuration with a per-port list, and running state. These are plain auto-property classes
 * without change notification. A missing section or port list stays null, while missing value-type
 * fields fall back to 0 or false.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace brireria.Core.Device.Control.PlayControl.Model
{
    public class DeviceJson
    {
        [JsonProperty("productInfo")]
        public ProductInfo? ProductInfo { get; set; }

        [JsonProperty("configInfo")]
        public ConfigInfo? ConfigInfo { get; set; }

        [JsonProperty("runningInfo")]
        public RunningInfo? RunningInfo { get; set; }
    }

    public class ProductInfo
    {
        [JsonProperty("productName")]
        public string? ProductName { get; set; }

        [JsonProperty("modelId")]
        public int ModelId { get; set; }
    }

    public class ConfigInfo
    {
        [JsonProperty("videoSwitch")]
        public bool VideoSwitch { get; set; }

        [JsonProperty("displayDevice")]
        public string? DisplayDevice { get; set; }

        [JsonProperty("portConfig")]
        public List<PortConfig>? PortConfig { get; set; }
    }

    /// <summary>
    /// BelongMainPort is a plain port number and IsMainPort a flag; no check here ties a secondary
    /// port to an existing main port in the list.
    /// </summary>
    public class PortConfig
    {
        [JsonProperty("portNO")]
        public int PortNO { get; set; }

        [JsonProperty("isMainPort")]
        public bool IsMainPort { get; set; }

        [JsonProperty("belongMainPort")]
        public int BelongMainPort { get; set; }
    }

    public class RunningInfo
    {
        [JsonProperty("runningTime")]
        public long RunningTime { get; set; }
    }
}
