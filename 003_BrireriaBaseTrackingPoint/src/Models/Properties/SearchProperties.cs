/*
 * Search tracking payload: a result string and an SN string added to the base fields, both empty
 * by default.
 */
using Newtonsoft.Json;

namespace Brireria.Base.TrackingPoint.Models.Properties
{
    /// <summary>
    /// 搜索埋点属性
    /// </summary>
    public class SearchProperties : BaseTrackingProperties
    {
        /// <summary>
        /// 结果变量
        /// </summary>
        [JsonProperty("result_var")]
        public string ResultVar { get; set; } = string.Empty;

        [JsonProperty("sn_var")]
        public string SnVar { get; set; } = string.Empty;
    }
}
