/*
 * Wraps the server-node lists returned as JSON, grouped under a calrano key into Chinese and
 * English lists. The wrapper and both lists start empty, so a missing section reads as no nodes
 * rather than null.
 */
using Newtonsoft.Json;

namespace Brireria.BLL.Cloud.Login.Models
{
    /// <summary>
    /// 服务器节点集合
    /// </summary>
    public class ServerNodeCollection
    {
        [JsonProperty("calrano")]
        public CalranoConfig CalranoConfig { get; set; }= new CalranoConfig();
    }

    public class CalranoConfig
    {
        [JsonProperty("zh-cn")]
        public System.Collections.Generic.List<ServerNode> ZhAddress { get; set; }=new System.Collections.Generic.List<ServerNode>();
        
        [JsonProperty("en")]
        public System.Collections.Generic.List<ServerNode> EnAddress  { get; set; }= new System.Collections.Generic.List<ServerNode>();
    }
}
