using Newtonsoft.Json;

namespace Brireria.Core.Device.Log.Model
{
    /// <summary>
    /// 检查4G日志存在响应模型
    /// </summary>
    public class FourGLogCheckResponse
    {
        /// <summary>
        /// 是否成功
        /// </summary>
        [JsonProperty("success")]
        public bool Success { get; set; }

        /// <summary>
        /// 消息
        /// </summary>
        [JsonProperty("message")]
        public string? Message { get; set; }

        /// <summary>
        /// 日志文件路径
        /// </summary>
        [JsonProperty("logPath")]
        public string? LogPath { get; set; }

        /// <summary>
        /// 日志文件名
        /// </summary>
        [JsonProperty("fileName")]
        public string? FileName { get; set; }
    }
}
