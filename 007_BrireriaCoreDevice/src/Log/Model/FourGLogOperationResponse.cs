using Newtonsoft.Json;

namespace Brireria.Core.Device.Log.Model
{
    /// <summary>
    /// 4G日志操作响应模型
    /// </summary>
    public class FourGLogOperationResponse
    {
        /// <summary>
        /// MQTT上报topic（用于订阅状态）
        /// </summary>
        [JsonProperty("reportTopic")]
        public string? ReportTopic { get; set; }

        /// <summary>
        /// 下载地址（用于拼接getUrl）
        /// </summary>
        [JsonProperty("downloadPath")]
        public string? DownloadPath { get; set; }
    }
}
