using Newtonsoft.Json;

namespace Brireria.Base.TrackingPoint.Models
{
    /// <summary>
    /// 基础埋点属性
    /// </summary>
    public class BaseTrackingProperties
    {
        /// <summary>
        /// 唯一用户标识
        /// </summary>
        [JsonProperty("distinct_id")]
        public string? DistinctId { get; set; }

        /// <summary>
        /// 平台类型
        /// </summary>
        [JsonProperty("platform_type")]
        public string PlatformType { get; set; } = "PC软件";

        /// <summary>
        /// 应用名
        /// </summary>
        [JsonProperty("app_name")]
        public string AppName { get; set; } = "TalleDex";

        /// <summary>
        /// 操作类型
        /// </summary>
        [JsonProperty("operation_type_var")]
        public string OperationTypeVar { get; set; } = string.Empty;

        /// <summary>
        /// MAC 地址
        /// </summary>
        [JsonProperty("mac_var")]
        public List<string> MacVar { get; set; } = new List<string>();

        /// <summary>
        /// IP地址
        /// </summary>
        [JsonProperty("ip_var")]
        public string IpVar { get; set; } = string.Empty;

        /// <summary>
        /// 操作系统
        /// </summary>
        [JsonProperty("os_var")]
        public string OsVar { get; set; } = string.Empty;

        /// <summary>
        /// 速逸版本号
        /// </summary>
        [JsonProperty("express_version_code")]
        public string ExpressVersionCode { get; set; } = string.Empty;

        /// <summary>
        /// 工作模式
        /// </summary>
        [JsonProperty("express_work_mode")]
        public string ExpressWorkMode { get; set; } = string.Empty;

        /// <summary>
        /// 是否为演示数据
        /// </summary>
        [JsonProperty("is_demo_var")]
        public string IsDemoVar { get; set; } = string.Empty;
    }
}
