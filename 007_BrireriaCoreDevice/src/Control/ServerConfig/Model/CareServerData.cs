/*
 * Response shape for the Care node list request, with a numeric code and the server addresses read
 * from "data".
 */
using Newtonsoft.Json;
using Brireria.Core.Device.Control.TimeManager.Model;

namespace Brireria.Core.Device.Control.ServerConfig.Model
{
    public class CareServerData
    {
        [JsonProperty("code")]
        public int Code { get; set; }
        
        [JsonProperty("data")]
        public List<ServerAddress> AddressList { get; set; }
    }
}
