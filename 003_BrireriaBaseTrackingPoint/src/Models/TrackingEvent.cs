using Brireria.Base.TrackingPoint.Models.Enums;
using Newtonsoft.Json;

namespace Brireria.Base.TrackingPoint.Models
{
    /// <summary>
    /// 追踪事件
    /// </summary>
    public class TrackingEvent
    {
        /// <summary>
        /// 唯一用户标识
        /// </summary>
        [JsonProperty("distinct_id")]
        public string DistinctId { get; set; } = string.Empty;

        /// <summary>
        /// 事件触发时间戳（Unix 毫秒时间）
        /// </summary>
        [JsonProperty("time")]
        public long Time { get; set; }

        /// <summary>
        /// 事件名
        /// </summary>
        [JsonProperty("event")]
        public TrackingEventName Event { get; set; }

        /// <summary>
        /// 事件类别
        /// </summary>
        [JsonProperty("type")]
        public TrackingEventType Type { get; set; }

        /// <summary>
        /// 事件属性
        /// </summary>
        [JsonProperty("properties")]
        public BaseTrackingProperties Properties { get; set; } = null!;
    }
}
