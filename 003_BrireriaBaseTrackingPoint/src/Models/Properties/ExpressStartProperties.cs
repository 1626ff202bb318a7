using Newtonsoft.Json;

namespace Brireria.Base.TrackingPoint.Models.Properties
{
    /// <summary>
    /// 启动速逸埋点属性
    /// </summary>
    public class ExpressStartProperties : BaseTrackingProperties
    {
        /// <summary>
        /// 速逸启动时间（Unix毫秒时间戳，在 Track 时自动设置）
        /// </summary>
        [JsonProperty("express_time")]
        public long? ExpressTime { get; set; }

        /// <summary>
        /// 用户联结键
        /// </summary>
        [JsonProperty("express_user_key")]
        public string ExpressUserKey { get; set; } = string.Empty;

        /// <summary>
        /// 终端状态列表
        /// </summary>
        [JsonProperty("terminal_status_list_var")]
        public string TerminalStatusListVar { get; set; } = string.Empty;

        /// <summary>
        /// 终端高
        /// </summary>
        [JsonProperty("terminal_height_list_var")]
        public string TerminalHeightListVar { get; set; } = string.Empty;

        /// <summary>
        /// 终端宽
        /// </summary>
        [JsonProperty("terminal_width_list_var")]
        public string TerminalWidthListVar { get; set; } = string.Empty;

        /// <summary>
        /// 偏好
        /// </summary>
        [JsonProperty("express_preference_set")]
        public string ExpressPreferenceSet { get; set; } = string.Empty;

        /// <summary>
        /// 值
        /// </summary>
        [JsonProperty("value")]
        public string Value { get; set; } = string.Empty;
    }
}
