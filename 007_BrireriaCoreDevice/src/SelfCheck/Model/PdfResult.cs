using Newtonsoft.Json;
using System.Collections.Generic;

namespace Brireria.Core.Device.SelfCheck.Model
{
    /// <summary>
    /// 自检结果响应实体
    /// </summary>
    public class PdfResult
    {
        /// <summary>
        /// 自检结果详情
        /// </summary>
        public CheckResult CheckResult { get; set; }

        /// <summary>
        /// pdf路径
        /// </summary>
        public string PdfPath { get; set; }
    }

    /// <summary>
    /// 自检结果详情响应实体
    /// </summary>
    public class CheckResult
    {
        /// <summary>
        /// 自检结果详情
        /// </summary>
        [JsonProperty("checkResult")]
        public ChkResult ChkResult { get; set; }

        /// <summary>
        /// pdf路径
        /// </summary>
        [JsonProperty("pdfPath")]
        public string PdfPath { get; set; }
    }

    /// <summary>
    /// 自检结果详情
    /// </summary>
    public class ChkResult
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
}
