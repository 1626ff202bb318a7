using Newtonsoft.Json;

namespace Brireria.BLL.Cloud.Login.Models
{
    /// <summary>
    /// 服务器节点数据模型
    /// </summary>
    public class ServerNode
    {
        /// <summary>
        /// 显示名称
        /// </summary>
        [JsonProperty("label")]
        public string Label { get; set; } = string.Empty;

        /// <summary>
        /// API Host 地址
        /// </summary>
        [JsonProperty("node")]
        public string Node { get; set; } = string.Empty;

        /// <summary>
        /// 认证服务器地址
        /// </summary>
        [JsonProperty("bind_host")]
        public string BindHost { get; set; } = string.Empty;

        /// <summary>
        /// 极速云认证地址
        /// </summary>
        [JsonProperty("fast_cloud_host")]
        public string FastCloudHost { get; set; } = string.Empty;

        /// <summary>
        /// 平台服务地址
        /// </summary>
        [JsonProperty("platform_host")]
        public string PlatformHost { get; set; } = string.Empty;

        /// <summary>
        /// 节点标识
        /// </summary>
        [JsonProperty("key")]
        public string Key { get; set; } = string.Empty;

        /// <summary>
        /// 图标文件路径
        /// </summary>
        [JsonProperty("icon")]
        public string Icon { get; set; } = string.Empty;

        /// <summary>
        /// 文件上传地址
        /// </summary>
        [JsonProperty("upload_bucket")]
        public string UploadBucket { get; set; } = string.Empty;

        /// <summary>
        /// PingBoss文件上传地址
        /// </summary>
        [JsonProperty("pingboss_upload_bucket")]
        public string PingBossUploadBucket { get; set; } = string.Empty;

        /// <summary>
        /// AI平台地址
        /// </summary>
        [JsonProperty("ai_pc_host")]
        public string AiPcHost { get; set; } = string.Empty;
    }
}
