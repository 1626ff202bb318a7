/*
 * Port status list: PortInfos wraps PortInfo entries, each with owning port, index, abnormality
 * and master-port flags, and integer status and type codes.
 */
using Newtonsoft.Json;
using Brireria.Base.Network.WebSocket;

namespace Brireria.Core.Device.WebSocketChannel.Model.Sending
{
    public class PortInfos : WSBaseData
    {
        /// <summary>
        /// No JsonProperty attribute here, so under the default contract resolver the key is
        /// "Ports". The property stays null after the empty constructor unless assigned.
        /// </summary>
        public List<PortInfo> Ports { get; set; }
        public PortInfos() 
        { 
        }
    }
    public class PortInfo
    {
        [JsonProperty("belongPort")]
        public int BelongPort { get; set; }
        [JsonProperty("index")]
        public int Index { get; set; }

        [JsonProperty("isAbnormality")]
        public bool IsAbnormality { get; set; }
        [JsonProperty("isMasterPort")]
        public bool IsMasterPort { get; set; }
        [JsonProperty("status")]
        public int Status { get; set; }
        [JsonProperty("type")]
        public int Type { get; set; }
    }
}
