/*
 * Holds a log-path reply read by Newtonsoft.Json from the gateway's camelCase keys; Result starts
 * as an empty list, so it stays non-null when that key is absent.
 */
using Newtonsoft.Json;

namespace Brireria.Core.Device.Log.Mode
{
    /// <summary>
    /// 日志路径模式
    /// </summary>
    public class LogPathMode
    {
        [JsonProperty("generalUrl")]
        public string GeneralUrl { get; set; }
        [JsonProperty("zipUrl")]
        public string ZipUrl { get; set; }
        /// <summary>
        /// 日志目录列表（按目录打包下载时）
        /// </summary>
        [JsonProperty("result")]
        public System.Collections.Generic.List<string> Result { get; set; } = new();
        /// <summary>
        /// 日志文件在设备上的路径
        /// </summary>
        [JsonProperty("path")]
        public string Path { get; set; }
    }
}
