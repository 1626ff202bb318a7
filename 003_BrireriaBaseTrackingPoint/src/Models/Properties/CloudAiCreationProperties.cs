using Newtonsoft.Json;

namespace Brireria.Base.TrackingPoint.Models.Properties
{
    /// <summary>
    /// 速逸云-AI 创作埋点属性（pjlpc_ai_creation）
    /// </summary>
    public class CloudAiCreationProperties : BaseTrackingProperties
    {
        /// <summary>
        /// 节目名称
        /// </summary>
        [JsonProperty("program_name")]
        public string ProgramName { get; set; } = string.Empty;

        /// <summary>
        /// 值
        /// </summary>
        [JsonProperty("value")]
        public string Value { get; set; } = string.Empty;
    }
}
