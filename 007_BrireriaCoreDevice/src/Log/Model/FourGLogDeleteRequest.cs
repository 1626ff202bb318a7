using Brireria.Base.Log;
using Newtonsoft.Json;

namespace Brireria.Core.Device.Log.Model
{
    /// <summary>
    /// 删除4G日志请求模型
    /// </summary>
    public class FourGLogDeleteRequest
    {
        /// <summary>
        /// 要删除的日志路径
        /// </summary>
        [JsonProperty("path")]
        public string Path { get; set; } = string.Empty;
    }
}
