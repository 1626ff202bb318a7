/*
 * Lists the power-related capabilities a device reports: general and product support, relay, solid
 * and function power options, delay time, labels, boot animation, sensor configuration and index
 * control. Every member is a flag mapped to a JSON key of the same name, except SwitchConfig,
 * which is a string. Flags default to false whether they use a backing field or an auto-property,
 * so omitted keys read as false.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
namespace brireria.Core.Device.Model.Device
{
    [DataContract]
    public class PowerManager
    {
        private bool _isSupport = false;
        private bool _bootAnimation = false;
        private bool _functionSensorConfig = false;

        [JsonProperty("IsSupport")]
        public bool IsSupport
        {
            get
            {
                return _isSupport;
            }

            set
            {
                _isSupport = value;
            }
        }

        /// <summary>
        /// Kept apart from IsSupport; the two are read independently and nothing here links them.
        /// </summary>
        [JsonProperty("IsSupportProduct")]
        public bool IsSupportProduct { get; set; }

        [JsonProperty("RelayPower")]
        public bool RelayPower { get; set; }

        [JsonProperty("RelayPowerConfig")]
        public bool RelayPowerConfig { get; set; }

        [JsonProperty("SolidPower")]
        public bool SolidPower { get; set; }

        [JsonProperty("PowerCustomConfig")]
        public bool PowerCustomConfig { get; set; }

        [JsonProperty("FunctionPower")]
        public bool FunctionPower { get; set; }

        [JsonProperty("FunctionPowerConfig")]
        public bool FunctionPowerConfig { get; set; }

        [JsonProperty("FunctionPowerManager")]
        public bool FunctionPowerManager { get; set; }

        [JsonProperty("FunctionDelayTime")]
        public bool FunctionDelayTime { get; set; }

        /// <summary>
        /// 设备配置的电源开关显示名称，未配置时为空
        /// </summary>
        [JsonProperty("SwitchConfig")]
        public string SwitchConfig { get; set; }

        /// <summary>
        /// SwitchConfig above is the only member that can be null; a payload that omits it leaves
        /// null, not an empty string.
        /// </summary>
        [JsonProperty("LabelEnable")]
        public bool LabelEnable { get; set; }

        [JsonProperty("BootAnimation")]
        public bool BootAnimation
        {
            get
            {
                return _bootAnimation;
            }

            set
            {
                _bootAnimation = value;
            }
        }

        [JsonProperty("FunctionSensorConfig")]
        public bool FunctionSensorConfig
        {
            get
            {
                return _functionSensorConfig;
            }

            set
            {
                _functionSensorConfig = value;
            }
        }

        /// <summary>
        /// An auto-property like the relay and function flags; only IsSupport, BootAnimation and
        /// FunctionSensorConfig use explicit backing fields.
        /// </summary>
        [JsonProperty("FunctionIndexControl")]
        public bool FunctionIndexControl { get; set; }
    }
}
