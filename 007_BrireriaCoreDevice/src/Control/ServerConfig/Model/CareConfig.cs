/*
 * Care server configuration record. Because the class is marked DataContract, a data contract
 * serializer writes only its three DataMember properties, as state, url and username. These are
 * the same names Newtonsoft.Json takes from JsonProperty.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace Brireria.Core.Device.Control.ServerConfig.Model
{
    /// <summary>
    /// Care服务器配置模型
    /// </summary>
    [DataContract]
    public class CareConfig
    {
        /// <summary>
        /// 服务器状态
        /// </summary>
        [JsonProperty("state")]
        [DataMember(Name="state")]
        public bool State
        {
            get => _state;
            set => _state = value;
        }

        /// <summary>
        /// 服务器地址
        /// </summary>
        [JsonProperty("url")]
        [DataMember(Name ="url")]
        public string Url
        {
            get => _url;
            set => _url = value;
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
        /// The properties only read and write these fields and add no checks.
        /// </summary>
        private bool _state;
        private string _url;
        private string _userName;

        public CareConfig()
        {
        }

        /// <summary>
        /// Sets all three values through the properties; the parameterless constructor leaves the
        /// strings null and State false.
        /// </summary>
        public CareConfig(bool state, string url, string userName)
        {
            State = state;
            Url = url;
            UserName = userName;
        }
    }
}
