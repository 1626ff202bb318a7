using Newtonsoft.Json;

namespace Brireria.Core.Device.SelfCheck.Model
{
    /// <summary>
    /// 自检状态信息
    /// </summary>
    public class TestInfoResult
    {
        /// <summary>
        /// 检测时间
        /// </summary>
        [JsonProperty("checkTime")]
        public string CheckTime { get; set; }

        /// <summary>
        /// 已检测的项
        /// </summary>
        [JsonProperty("completedCheckNum")]
        public int CompletedCheckNum { get; set; }

        /// <summary>
        /// 监测模块列表
        /// </summary>
        [JsonProperty("moduleResultList")]
        public List<ModuleResult> ModuleResultList { get; set; }

        /// <summary>
        /// 自检检测状态
        /// </summary>
        [JsonProperty("state")]
        public int State { get; set; }

        /// <summary>
        /// 总检测的项
        /// </summary>
        [JsonProperty("totalCheckNum")]
        public int TotalCheckNum { get; set; }
    }

    /// <summary>
    /// One checked module; ModuleState runs 0 to 3 as in its own comment, and only 3 means the
    /// module passed.
    /// </summary>
    public class ModuleResult
    {
        /// <summary>
        /// 模块id
        /// </summary>
        [JsonProperty("moduleId")]
        public int ModuleId { get; set; }

        /// <summary>
        /// 模块状态 0 未检测 1 正在检测 2：未通过  3：通过
        /// </summary>
        [JsonProperty("moduleState")]
        public int ModuleState { get; set; }
    }
}
