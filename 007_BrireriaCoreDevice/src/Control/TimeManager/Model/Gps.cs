/*
 * Holds the GPS time-source block of the correction config: whether GPS is on and its sync status.
 * Both properties pass straight through to their backing fields, and SyncStatus stays null until
 * it is assigned or read from JSON.
 */
using Newtonsoft.Json;

namespace Brireria.Core.Device.Control.TimeManager.Model
{
    public class Gps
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
    }
}
