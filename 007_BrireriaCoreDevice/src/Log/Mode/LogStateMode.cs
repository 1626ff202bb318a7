using Newtonsoft.Json;

namespace Brireria.Core.Device.Log.Mode
{
    /// <summary>
    /// 日志状态模式
    /// </summary>
    public class LogStateMode
    {
        /// <summary>
        /// 结果
        /// </summary>
        [JsonProperty("result")]
        public bool Result { get; set; }
        /// <summary>
        /// 压缩中
        /// </summary>
        [JsonProperty("zipping")]
        public bool Zipping { get; set; }

        /// <summary>
        /// 一般url
        /// </summary>
        [JsonProperty("generalUrl")]
        public string GeneralUrl { get; set; }
        /// <summary>
        /// zip文件url
        /// </summary>
        [JsonProperty("zipUrl")]
        public string ZipUrl { get; set; }

    }
}
