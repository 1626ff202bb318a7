using Newtonsoft.Json;

namespace Brireria.Core.Device.Log.Mode
{
    /// <summary>
    /// 日志路径模式
    /// </summary>
    public class LogPathMode
    {
        /// <summary>
        /// Holds the generalUrl and zipUrl fields returned by the zip-path requests.
        /// </summary>
        [JsonProperty("generalUrl")]
        public string GeneralUrl { get; set; }
        [JsonProperty("zipUrl")]
        public string ZipUrl { get; set; }
    }
}
