/*
 * Mobile-network level payload carrying one integer under the JSON key "value".
 */
using Newtonsoft.Json;
using Brireria.Base.Network.WebSocket;

namespace Brireria.Core.Device.WebSocketChannel.Model.Network;

public class WSNetworkMobileLevel : WSBaseData
{
    public WSNetworkMobileLevel(int value)
    {
        Value = value;
    }
    
    [JsonProperty("value")]
    public int Value { get; set; }
}
