using Newtonsoft.Json;

namespace Brireria.Core.Device.Log.Model
{
    /// <summary>
    /// 压缩4G日志请求模型
    /// </summary>
    public class FourGLogCompressRequest
    {
        /// <summary>
        /// 要压缩的日志路径
        /// </summary>
        [JsonProperty("logPath")]
        public string LogPath { get; set; } = string.Empty;
    }
}
