/*
 * Care bind status as read from the gateway, which ServerConfigRepository.GetCareBindStatus
 * returns. It combines server state, online flag, selectable nodes, address, user name and the
 * current binding details. Each property is a plain wrapper over a private field. Newtonsoft.Json
 * maps each property through its JsonProperty name. Node and ICareNode carry only that attribute,
 * while the rest also name a DataMember.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace Brireria.Core.Device.Control.ServerConfig.Model
{
    /// <summary>
    /// Care服务器配置模型
    /// </summary>
    public class CareConfigInfo
    {
        /// <summary>
        /// 服务器状态
        /// </summary>
        [JsonProperty("state")]
        [DataMember(Name = "state")]
        public bool State
        {
            get => _state;
            set => _state = value;
        }
        
        /// <summary>
        /// 是否在线
        /// </summary>
        [JsonProperty("isOnline")]
        [DataMember(Name = "isOnline")]
        public bool IsOnline
        {
            get => _isOnline;
            set => _isOnline = value;
        }

        /// <summary>
        /// ICare节点列表
        /// </summary>
        [JsonProperty("serverNodes")]
        [DataMember(Name = "serverNodes")]
        public List<ServerNode> NodeList
        {
            get => _nodeList;
            set => _nodeList = value;
        }
        
        /// <summary>
        /// 服务器地址
        /// </summary>
        [JsonProperty("url")]
        [DataMember(Name = "url")]
        public string Url
        {
            get => _url;
            set => _url = value;
        }
        
        /// <summary>
        /// 节点必需要传入，默认ICare的节点也需要提供
        /// </summary>
        [JsonProperty("node")]
        public string? Node
        {
            get => _node;
            set => _node = value;
        }

        /// <summary>
        /// ICare节点
        /// 必需要传入，默认ICare的节点也需要提供
        /// </summary>
        [JsonProperty("iCareNode")]
        public string? ICareNode
        {
            get => _iCareNode;
            set => _iCareNode = value;
        }
        
        /// <summary>
        /// 用户名
        /// </summary>
        [JsonProperty("username")]
        [DataMember(Name = "username")]
        public string UserName
        {
            get => _userName;
            set => _userName = value;
        }
        
        /// <summary>
        /// 绑定状态
        /// </summary>
        [JsonProperty("bindState")]
        [DataMember(Name = "bindState")]
        public string BindState
        {
            get => _bindState;
            set => _bindState = value;
        }
        
        /// <summary>
        /// 播放器名称
        /// </summary>
        [JsonProperty("playerName")]
        [DataMember(Name = "playerName")]
        public string PlayerName
        {
            get => _playerName;
            set => _playerName = value;
        }
        
        /// <summary>
        /// 绑定密码
        /// </summary>
        [JsonProperty("authPassword")]
        [DataMember(Name = "authPassword")]
        public string AuthPassword
        {
            get => _authPassword;
            set => _authPassword = value;
        }
        
        private bool _state;
        /// <summary> 是否在线 </summary>
        private bool _isOnline;
        /// <summary>
        /// _nodeList starts as an empty list, so NodeList is not null on a new instance, though the
        /// setter or the four-argument constructor can still put null there.
        /// </summary>
        private List<ServerNode> _nodeList=new List<ServerNode>();
        private string _url;
        private string _userName;
        /// <summary> 绑定状态 连接中/完成/失败 </summary>
        private string _bindState;
        /// <summary> 播放器名称 </summary>
        private string _playerName;
        /// <summary> 绑定密码 </summary>
        private string _authPassword;
        private string _node;
        private string _iCareNode;

        /// <summary>
        /// Leaves every string null, both flags false and NodeList empty.
        /// </summary>
        public CareConfigInfo()
        {
        }

        /// <summary>
        /// Sets only state, node list, url and user name. IsOnline stays false, and Node,
        /// ICareNode, BindState, PlayerName and AuthPassword stay null.
        /// </summary>
        public CareConfigInfo(bool state,List<ServerNode> nodeList, string url, string userName)
        {
            State = state;
            NodeList=nodeList;
            Url = url;
            UserName = userName;
        }
    }
}
