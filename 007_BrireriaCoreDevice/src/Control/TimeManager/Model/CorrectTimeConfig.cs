/*
 * Describes a device's automatic time-correction setup as JSON: a correction type, an enable flag,
 * the time source, and per-source blocks for NTP, LoRa and GPS, plus NTP-server settings and
 * compatibility flags. Type starts as "NET_TIMING", and CompatibilityInfo starts as an empty
 * instance, so readers can check its flags without a null test. The other blocks stay null until
 * they are set or deserialized.
 */
using Newtonsoft.Json;
using brireria.Core.Device.Control.CommonModel;
using System;
using System.Runtime.Serialization;

namespace Brireria.Core.Device.Control.TimeManager.Model
{
    [DataContract]
    public class CorrectTimeConfig
    {
        /// <summary>
        /// 自动校时类型
        /// </summary>
        [JsonProperty("type")]
        public string Type { get; set; } = "NET_TIMING";

        /// <summary>
        /// Kept nullable so that a missing "enable" key stays null instead of becoming false, which
        /// lets callers tell "not given" apart from "off".
        /// </summary>
        private bool? _enabled = null;
        /// <summary>
        /// 自动校时enable判断是否为null，避免默认基本设置开启自动校时的可能性
        /// </summary>
        [JsonProperty("enable")]
        public bool? Enabled
        {
            get => _enabled;
            set
            {
                _enabled = value;
            }
        }

        /// <summary>
        /// 校时方式
        /// </summary>
        [JsonProperty("source")]
        public Source Source { get; set; }

        /// <summary>
        /// Ntp 服务
        /// </summary>
        [JsonProperty("ntpServer")]
        public NtpServerConfig NtpServer { get; set; }

        /// <summary>
        /// NTP信息
        /// </summary>
        private Ntp _ntp;
        [JsonProperty("ntp")]
        public Ntp Ntp
        {
            get => _ntp;
            set
            {
                _ntp = value;
            }
        }
        /// <summary>
        /// LORA信息
        /// </summary>
        private Lora _lora;
        [JsonProperty("lora")]
        public Lora Lora
        {
            get => _lora;
            set
            {
                _lora = value;
            }
        }

        /// <summary>
        /// 获取GPS信息
        /// </summary>
        private Gps _gps;
        [JsonProperty("gps")]
        public Gps Gps
        {
            get => _gps;
            set
            {
                _gps = value;
            }
        }

        /// <summary>
        /// 兼容性信息
        /// </summary>
        private CompatibilityInfo _compatibilityInfo = new CompatibilityInfo();
        /// <summary>
        /// Deserializing "compatibility": null replaces the default instance with null, so the
        /// non-null start holds only when the key is absent or holds an object.
        /// </summary>
        [JsonProperty("compatibility")]
        public CompatibilityInfo CompatibilityInfo
        {
            get => _compatibilityInfo;
            set
            {
                _compatibilityInfo = value;
            }
        }
    }
}
