using Newtonsoft.Json;

namespace Brireria.Core.Device.Log.Model
{
    /// <summary>
    /// 压缩4G日志响应模型
    /// </summary>
    public class FourGLogCompressResponse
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
    }
}
