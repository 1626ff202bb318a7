/*
 * Holds the LoRa time-sync block of the correction config: enable flag, mode, slave address,
 * channel, sync group, sync status and whether RF data is synced. Unlike RFManageInfo, it has no
 * defaults and no validation. Address and channel are doubles that start at 0, the group id and
 * status start null, and each setter stores the value exactly as given.
 */
using Newtonsoft.Json;
using Brireria.Core.Device.Model.Device;
using System.Runtime.Serialization;

namespace Brireria.Core.Device.Control.TimeManager.Model
{
    [DataContract]
    public class Lora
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
        /// 模式
        /// </summary>
        private ModeType _mode;
        [JsonProperty("mode")]
        public ModeType Mode
        {
            get => _mode;
            set
            {
                _mode = value;
            }
        }

        /// <summary>
        /// 从机地址
        /// </summary>
        private double _address;
        /// <summary>
        /// Typed double here, while RFManageInfo uses int for the same "address" key, so copying
        /// values between the two needs an explicit conversion; channel differs the same way.
        /// </summary>
        [JsonProperty("address")]
        public double Address
        {
            get => _address;
            set
            {
                _address = value;
            }
        }

        /// <summary>
        /// 信道值
        /// </summary>
        private double _channel;
        [JsonProperty("channel")]
        public double Channel
        {
            get => _channel;
            set
            {
                _channel = value;
            }
        }

        /// <summary>
        /// 同步组ID，单机模式为0或""
        /// </summary>
        private string _groupID;
        /// <summary>
        /// There is no pattern check here, unlike RFManageInfo.GroupID, so any string from JSON is
        /// kept, including null or one with symbols.
        /// </summary>
        [JsonProperty("groupId")]
        public string GroupID
        {
            get => _groupID;
            set
            {
                _groupID = value;
            }
        }

        /// <summary>
        /// 同步状态
        /// </summary>
        private SyncStatus _syncStatus;
        [JsonProperty("syncStatus")]
        public SyncStatus SyncStatus
        {
            get => _syncStatus;
            set
            {
                _syncStatus = value;
            }
        }

        /// <summary>
        /// 同步rf的数据：时间、音量、亮度等
        /// </summary>
        private bool _syncRFData;
        [JsonProperty("syncRFData")]
        public bool SyncRFData
        {
            get => _syncRFData;
            set
            {
                _syncRFData = value;
            }
        }
    }
}
