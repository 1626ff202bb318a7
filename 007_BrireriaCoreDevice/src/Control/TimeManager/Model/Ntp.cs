/*
 * Holds the NTP time-source block of the correction config: enable flag, server, whether the local
 * NTP service is used, the serial number of the serving device, and the sync status. The setters
 * store values as given, with no checks. The strings and the status stay null until set.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace Brireria.Core.Device.Control.TimeManager.Model
{
    [DataContract]
    public class Ntp
    {
        /// <summary>
        /// 使能
        /// </summary>
        private bool _enable;
        [JsonProperty("enable")]
        public bool Enable
        {
            get => _enable;
            set
            {
                _enable = value;
            }
        }

        /// <summary>
        /// NTP服务器
        /// </summary>
        private string _server;
        [JsonProperty("server")]
        public string Server
        {
            get => _server;
            set
            {
                _server = value;
            }
        }

        /// <summary>
        /// 同步状态
        /// </summary>
        private SyncNTPStatus _syncStatus;

        /// <summary>
        /// 是否使用本机NTP服务
        /// </summary>
        private bool _ntpLocal;
        [JsonProperty("ntpLocal")]
        public bool NtpLocal
        {
            get => _ntpLocal;
            set
            {
                _ntpLocal = value;
            }
        }
        /// <summary>
        /// NTP服务的设备SN
        /// </summary>
        private string _ntpDeviceSN;
        [JsonProperty("ntpDeviceSN")]
        public string NtpDeviceSN
        {
            get => _ntpDeviceSN;
            set
            {
                _ntpDeviceSN = value;
            }
        }
        /// <summary>
        /// Typed SyncNTPStatus rather than the plain SyncStatus that Gps and Lora use, so it also
        /// carries the local-service flag and port next to the timestamp and state.
        /// </summary>
        [JsonProperty("syncStatus")]
        public SyncNTPStatus SyncStatus
        {
            get => _syncStatus;
            set
            {
                _syncStatus = value;
            }
        }
    }
}
