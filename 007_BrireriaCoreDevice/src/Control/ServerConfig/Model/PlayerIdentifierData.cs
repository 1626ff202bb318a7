/*
 * Response shape for the player identifier request: a status list, plus a DataClass that wraps the
 * list of identifier strings.
 */
using Newtonsoft.Json;

namespace Brireria.Core.Device.Control.ServerConfig.Model
{
    public class PlayerIdentifierData
    {
        [JsonProperty("status")]
        public List<int> Status { get; set; }
        
        [JsonProperty("data")]
        public DataClass Data { get; set; }
    }
    
    public class DataClass
    {
        [JsonProperty("identifierList")]
        public List<string> IdentifierList { get; set; }
    }
}
