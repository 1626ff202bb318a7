/*
 * One selectable Care node, pairing a display label with its node values. Label has a DataMember
 * name; Node and ICareNode have only JsonProperty.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace Brireria.Core.Device.Control.ServerConfig.Model
{
    /// <summary>
    /// ICare节点
    /// </summary>
    public class ServerNode
    {
        private string _label;
        private string _node;
        private string _iCareNode;
        
        /// <summary>
        /// 节点显示名
        /// </summary>     
        [JsonProperty("label")]
        [DataMember(Name = "label")]
        public string Label
        {
            get => _label;
            set => _label = value;
        }

        /// <summary>
        /// 节点
        /// </summary>
        [JsonProperty("node")]
        public string? Node
        {
            get => _node;
            set => _node = value;
        }

        /// <summary>
        /// ICare节点
        /// </summary>
        [JsonProperty("iCareNode")]
        public string? ICareNode
        {
            get => _iCareNode;
            set => _iCareNode = value;
        }

        public ServerNode()
        {
        }

        /// <summary>
        /// Copies node into both Node and ICareNode, so a node built this way carries the same
        /// value in each.
        /// </summary>
        public ServerNode(string label, string node)
        {
            Label = label;
            Node = node;
            ICareNode = node;
        }
    }
}
