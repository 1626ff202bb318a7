/*
 * Grouped screen-control tracking payload: a value and an SN string added to the base fields, both
 * empty by default.
 */
using Newtonsoft.Json;

namespace Brireria.Base.TrackingPoint.Models.Properties
{
    /// <summary>
    /// 分组控屏埋点属性
    /// </summary>
    public class ScreenGroupProperties : BaseTrackingProperties
    {
        /// <summary>
        /// 值
        /// </summary>
        [JsonProperty("value")]
        public string Value { get; set; } = string.Empty;

        [JsonProperty("sn_var")]
        public string SnVar { get; set; } = string.Empty;
    }
}
