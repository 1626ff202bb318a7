using Newtonsoft.Json;

namespace Brireria.Core.Device.Log.Model
{
    /// <summary>
    /// 4G日志开始记录请求模型
    /// </summary>
    public class FourGLogStartRequest
    {
        /// <summary>
        /// 记录时长（秒）
        /// </summary>
        [JsonProperty("duration")]
        public int Duration { get; set; }

        /// <summary>
        /// 保存路径（不指定则默认保存到 /opt/media/realtimeLog/）
        /// </summary>
        [JsonProperty("path")]
        public string? Path { get; set; }
    }
}
