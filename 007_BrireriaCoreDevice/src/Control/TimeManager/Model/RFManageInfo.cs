/*
 * Holds the LoRa (RF) settings a caller reads or writes as JSON: enable flag, mode, address,
 * channel, sync group and the values to sync. The constructor gives fresh SyncStatus and
 * SynchroEnable objects plus address 1 and channel 23. A new instance therefore serializes with
 * those values rather than nulls or zeros.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Brireria.Base.Uitls.Models;
using Brireria.Base.Utils.Helper;

namespace Brireria.Core.Device.Control.TimeManager.Model
{
    [DataContract]
    public class RFManageInfo : ViewModelBase
    {
 
        private bool _enable;
        private RFModel _mode;
        private SynchroEnable _synchroEnable;
        private int _retryCount;
        private int _interval;
        private SyncStatus _syncStatus;
        private string _groupID = "";

        public RFManageInfo()
        {
            SyncStatus = new SyncStatus();
            SynchroEnable = new SynchroEnable();
            Address = 1;
            Channel = 23;
        }
     
        /// <summary>
        /// 使能
        /// </summary>
        [JsonProperty("enable")]//设备一律据此字段判断LoRa是否开启了，如其他颜色端有引用源代码自行对接
        public bool Enable { get => _enable; set => SetProperty(ref _enable, value); }

        [JsonProperty("mode")]
        public RFModel Mode { get => _mode; set => SetProperty(ref _mode, value); }

        /// <summary>
        /// Address and Channel are auto-properties, so unlike the other members their setters do
        /// not go through SetProperty.
        /// </summary>
        [JsonProperty("address")]
        public int Address { get; set; }

        [JsonProperty("channel")]
        public int Channel { get; set; }

        [JsonProperty("groupId")]
        public string GroupID
        {
            get => _groupID;
            set
            {
                // A value containing anything but ASCII letters and digits is dropped without
                // notice, and the previous group id is kept; for example "grp01" is stored, while
                // "grp-01" leaves the old value. The empty string matches the pattern, so it is
                // accepted.
                if (!RegexHelper.IsTryMatch(value, "^[a-zA-Z0-9]*$"))
                {
                    return;
                }
                SetProperty(ref _groupID, value);
            }
        }

        /// <summary>
        /// 可设置同步时间并且生效
        /// 可设置同步音量（同步app的音量）
        /// 可同步亮度
        /// 同步环境亮度传感器的值（环境亮度传感器默认关闭）
        /// </summary>
        [JsonProperty("regulation")]
        public SynchroEnable SynchroEnable { get => _synchroEnable; set => SetProperty(ref _synchroEnable, value); }

        /// <summary>
        /// 同步次数，当前无用了（收到同步命令后改模块不会响应，会进行转发给下游的设备）
        /// </summary>
        [JsonProperty("retryCount")]
        public int RetryCount { get => _retryCount; set => SetProperty(ref _retryCount, value); }

        /// <summary>
        /// 同步间隔，当前无用
        /// </summary>
        [JsonProperty("interval")]
        public int Interval { get => _interval; set => SetProperty(ref _interval, value); }

        /// <summary>
        /// 同步状态（预留字段，当前未使用）
        /// </summary>
        [JsonProperty("syncStatus")]
        public SyncStatus SyncStatus { get => _syncStatus; set => SetProperty(ref _syncStatus, value); }
    }
}
