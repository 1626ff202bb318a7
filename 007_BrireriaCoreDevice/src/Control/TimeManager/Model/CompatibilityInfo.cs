/*
 * Carries the device's feature-support flags in JSON; so far the only flag says whether LoRa
 * information can be fetched.
 */
using Newtonsoft.Json;

namespace Brireria.Core.Device.Control.TimeManager.Model
{
    public class CompatibilityInfo
    {
        /// <summary>
        /// 是否支持获取LORA信息
        /// </summary>
        [JsonProperty("supportLoraInfo")]
        public bool SupportLoraInfo { get; set; }
    }
}
