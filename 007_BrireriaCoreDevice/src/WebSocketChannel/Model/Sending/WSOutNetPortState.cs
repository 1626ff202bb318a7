/*
 * Output network port payload carrying one integer under the JSON key "port".
 */
using Newtonsoft.Json;
using Brireria.Base.Network.WebSocket;

namespace Brireria.Core.Device.WebSocketChannel.Model.Sending;

public class WSOutNetPortState:WSBaseData
{
    public WSOutNetPortState(int port)
    {
        Port = port;
    }

    [JsonProperty("port")] 
    public int Port { get; set; }
}
