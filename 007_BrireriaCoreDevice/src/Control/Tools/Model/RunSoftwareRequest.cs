using Newtonsoft.Json;

namespace Brireria.Core.Device.Control.Tools.Model
{
    /// <summary>
    /// 启动软件请求模型
    /// </summary>
    public class RunSoftwareRequest
    {
        /// <summary>
        /// 软件包名称
        /// </summary>
        [JsonProperty("packageName")]
        public string PackageName { set; get; } = string.Empty;
    }
}
