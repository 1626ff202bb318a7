/*
 * Models server addresses as read from a service-node JSON response and shown in lists.
 * ServerAddress holds one entry: its label, node url, care-service node, device serial number, and
 * user-added and enabled flags. ServiceNodeResponse reads the per-language lists.
 * ToServerAddressList copies them into a ServerAddressList and puts an empty list in place of any
 * that is missing, so consumers can loop over every language without null checks.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Brireria.Base.Uitls.Models;

namespace Brireria.Core.Device.Control.TimeManager.Model
{
    public class ServerAddress : ViewModelBase
    {
        private string _name;
        private string _url;
        private string _iCareNode = string.Empty;
        private string _deviceSN;
        private bool _isUserDefined;
        private bool _isEnabled = true;

        /// <summary>
        /// Leaves the name, url and device serial null, with the care node empty and IsEnabled
        /// true.
        /// </summary>
        public ServerAddress()
        {
        }

        /// <summary>
        /// Sets only the label, url and user-defined flag; IsEnabled still starts true and the care
        /// node empty.
        /// </summary>
        public ServerAddress(string name, string url, bool isUserDefined = false)
        {
            _name = name;
            _url = url;
            _isUserDefined = isUserDefined;
        }

        [JsonProperty("label")]
        public string Name
        {
            // Falls back to the url when the stored name is null or empty; for example, new
            // ServerAddress(null, u) reports Name as u, and that is null too if u is null.
            get => !string.IsNullOrEmpty(_name) ? _name : Url;
            set => SetProperty(ref _name, value);
        }

        [JsonProperty("node")]
        public string Url
        {
            get => _url;
            set => SetProperty(ref _url, value);
        }

        /// <summary>
        /// Care服务地址
        /// </summary>
        [JsonProperty("iCareNode")]
        public string ICareNode
        {
            get => _iCareNode;
            set => SetProperty(ref _iCareNode, value);
        }

        /// <summary>
        /// DeviceSN, IsUserDefined and IsEnabled carry no JsonProperty, so Json.NET reads and
        /// writes them under their C# names.
        /// </summary>
        public string DeviceSN
        {
            get => _deviceSN;
            set => SetProperty(ref _deviceSN, value);
        }

        /// <summary>
        /// 是否用户添加到地址列表
        /// </summary>
        public bool IsUserDefined
        {
            get => _isUserDefined;
            set => SetProperty(ref _isUserDefined, value);
        }

        public bool IsEnabled
        {
            get => _isEnabled;
            set => SetProperty(ref _isEnabled, value);
        }
    }

    /// <summary>
    /// Holds the server lists keyed by language code, the same keys ServiceNodeResponse reads; each
    /// list is null until it is assigned.
    /// </summary>
    public class ServerAddressList
    {
        private List<ServerAddress> _enAddressList;
        private List<ServerAddress> _cnAddressList;
        private List<ServerAddress> _jpAddressList;
        private List<ServerAddress> _krAddressList;
        private List<ServerAddress> _esAddressList;
        private List<ServerAddress> _frAddressList;
        [JsonProperty("en")]
        public List<ServerAddress> EnAddressList { get => _enAddressList; set => _enAddressList = value; }
        [JsonProperty("zh-cn")]
        public List<ServerAddress> CnAddressList { get => _cnAddressList; set => _cnAddressList = value; }

        [JsonProperty("jp")]
        public List<ServerAddress> JPAddressList { get => _jpAddressList; set => _jpAddressList = value; }
        [JsonProperty("kr")]
        public List<ServerAddress> KRAddressList { get => _krAddressList; set => _krAddressList = value; }
        [JsonProperty("es")]
        public List<ServerAddress> ESAddressList { get => _esAddressList; set => _esAddressList = value; }
        [JsonProperty("fr")]
        public List<ServerAddress> FRAddressList { get => _frAddressList; set => _frAddressList = value; }
    }

    /// <summary>
    /// The JSON shape as received: any language key missing from the response leaves its list null.
    /// </summary>
    public class ServiceNodeResponse
    {
        [JsonProperty("zh-cn")]
        public List<ServerAddress> ZhAddressList { get; set; }
        [JsonProperty("en")]
        public List<ServerAddress> EnAddressList { get; set; }

        [JsonProperty("jp")]
        public List<ServerAddress> JpAddressList { get; set; }

        [JsonProperty("kr")]
        public List<ServerAddress> KrAddressList { get; set; }

        [JsonProperty("es")]
        public List<ServerAddress> EsAddressList { get; set; }

        [JsonProperty("fr")]
        public List<ServerAddress> FrAddressList { get; set; }

        public ServerAddressList ToServerAddressList()
        {
            // Each missing list becomes a new empty list; a response holding only "en" gives one
            // English list plus five empty ones. Lists that are present are handed over as the
            // same objects, not copied, so a change made through either object shows in both.
            return new ServerAddressList()
            {
                CnAddressList = ZhAddressList ?? new List<ServerAddress>(),
                EnAddressList = EnAddressList ?? new List<ServerAddress>(),
                JPAddressList = JpAddressList ?? new List<ServerAddress>(),
                KRAddressList = KrAddressList ?? new List<ServerAddress>(),
                ESAddressList = EsAddressList ?? new List<ServerAddress>(),
                FRAddressList = FrAddressList ?? new List<ServerAddress>()
            };
        }
    }
}
