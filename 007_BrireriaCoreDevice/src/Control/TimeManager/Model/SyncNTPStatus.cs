/*
 * Holds the NTP sync state: when the last sync message was sent or received, the state value, and
 * whether the local NTP service is used along with its port. It repeats the two fields of
 * SyncStatus rather than deriving from it, so one type cannot be passed where the other is
 * expected. Every setter goes through SetProperty.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Brireria.Base.Uitls.Models;

namespace Brireria.Core.Device.Control.TimeManager.Model
{
    /// <summary>
    /// NTP同步信息
    /// </summary>
    [DataContract]
    public class SyncNTPStatus : ViewModelBase
    {
        private long _lastMessageTime;
        private long _status;
        private bool _ntpLocal;
        /// <summary>
        /// NtpLocalPort starts at 0 until it is set or read from JSON.
        /// </summary>
        private int _ntpLocalPort;

        /// <summary>
        /// 上次发送（接收）同步信息的时间（10位时间戳）
        /// </summary>
        [JsonProperty("lastMessageTime")]
        public long LastMessageTime { get => _lastMessageTime; set => SetProperty(ref _lastMessageTime, value); }

        /// <summary>
        /// 设备的同步状态（ 0：未未同步 1：已同步）
        /// </summary>
        [JsonProperty("status")]
        public long Status { get => _status; set => SetProperty(ref _status, value); }

        /// <summary>
        /// 是否使用本机NTP服务
        /// </summary>
        [JsonProperty("ntpLocal")]
        public bool NtpLocal { get => _ntpLocal; set => SetProperty(ref _ntpLocal, value); }

        /// <summary>
        /// 本机NTP服务的端口
        /// </summary>
        [JsonProperty("ntpLocalPort")]
        public int NtpLocalPort { get => _ntpLocalPort; set => SetProperty(ref _ntpLocalPort, value); }
    }
}
