using Newtonsoft.Json;
using Brireria.Base.Network.WebSocket;

namespace Brireria.Core.Device.WebSocketChannel.Model.Network;

/// <summary>
/// Current IP address and network type code.
/// </summary>
public class WSNetworkState : WSBaseData
{
    public WSNetworkState(string ip, int networkType)
    {
        Ip = ip;
        NetworkType = networkType;
    }
    [JsonProperty("ip")]
    public string Ip { get; set; }
    [JsonProperty("networkType")]
    public int NetworkType { get; set; }
}
