using Newtonsoft.Json;

namespace Brireria.Core.Device.Log.Model
{
    /// <summary>
    /// 4G日志压缩状态响应模型
    /// </summary>
    public class FourGLogCompressStatusResponse
    {
        /// <summary>
        /// 压缩状态
        /// </summary>
        [JsonProperty("status")]
        public CompressStatus Status { get; set; }

        /// <summary>
        /// 进度百分比
        /// </summary>
        [JsonProperty("progress")]
        public int Progress { get; set; }

        /// <summary>
        /// ZIP 文件路径（仅 status=done 时有值）
        /// </summary>
        [JsonProperty("zipPath")]
        public string? ZipPath { get; set; }
    }
}
