/*
 * Request body for binding the device to a Care server, which the repository posts to the gateway.
 * Newtonsoft.Json writes each property under its JsonProperty name. Node, ICareNode and PlayerName
 * start as empty strings, while Url, UserName and authPassword stay null until set.
 */
using Newtonsoft.Json;

namespace Brireria.Core.Device.Control.ServerConfig
{
    public class CareBindRequest
    { 

        /// <summary>
        /// 节点必需要传入，默认ICare的节点也需要提供
        /// </summary>
        [JsonProperty("node")]
        public string Node { get; set; } = string.Empty;

        /// <summary>
        /// ICare节点
        /// 必需要传入，默认ICare的节点也需要提供
        /// </summary>
        [JsonProperty("iCareNode")]
        public string ICareNode { get; set; }=string.Empty;
        /// <summary>
        /// 服务器地址
        /// </summary>
        [JsonProperty("url")]
        public string Url { get; set; }

        /// <summary>
        /// 服务器播放器名称
        /// </summary>
        [JsonProperty("playerName")]
        public string PlayerName { get; set; }=string.Empty;

        /// <summary>
        /// 用户名
        /// </summary>
        [JsonProperty("username")]
        public string UserName { get; set; }

        /// <summary>
        /// 密码
        /// </summary>
        [JsonProperty("authPassword")]
        public string  authPassword { get; set; }

        /// <summary>
        /// 是否异步绑定
        /// </summary>
        [JsonProperty("isAsync")]
        public bool IsAsync { get; set; }
    }
}
