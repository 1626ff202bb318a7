using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Brireria.Base.TrackingPoint.Models.Enums
{
    /// <summary>
    /// 埋点事件类型枚举
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum TrackingEventType
    {
        /// <summary>
        /// 事件上报
        /// </summary>
        track
    }
}
