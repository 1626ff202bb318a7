/*
 * Reports in JSON, under "exist", whether a LoRa module is present; the flag reads false when the
 * key is absent.
 */
using Newtonsoft.Json;

namespace Brireria.Core.Device.Control.TimeManager.Model
{
    public class LoraInfo
    {
        /// <summary>
        /// 是否存在Lora模块 设备默认为true上屏时lora已经设置，控制器默认为false
        /// </summary>
        [JsonProperty("exist")]
        public bool IsExisted { get; set; }
    }
}
