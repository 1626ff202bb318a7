using Newtonsoft.Json;

namespace Brireria.Base.TrackingPoint.Models.Properties
{
    /// <summary>
    /// 媒体类型管理埋点属性
    /// </summary>
    public class MediaTypeManagerProperties : BaseTrackingProperties
    {
        /// <summary>
        /// 节目名称
        /// </summary>
        [JsonProperty("program_name")]
        public string ProgramName { get; set; } = string.Empty;

        /// <summary>
        /// 页面名
        /// </summary>
        [JsonProperty("page_name")]
        public string PageName { get; set; } = string.Empty;

        /// <summary>
        /// 值
        /// </summary>
        [JsonProperty("value")]
        public string Value { get; set; } = string.Empty;
    }
}
