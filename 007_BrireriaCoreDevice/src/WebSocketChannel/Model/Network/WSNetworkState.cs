/*
 * Network state payload with an IP string and an int network type. NetworkType below names that
 * int's values, but the property stays an int, so comparing against the enum needs a cast.
 */
using Newtonsoft.Json;
using Brireria.Base.Network.WebSocket;

namespace Brireria.Core.Device.WebSocketChannel.Model.Network;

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

/// <summary>
/// <see cref="WSNetworkState.NetworkType"/> 的取值：0 未连接，1 有线，2 无线，3 4G
/// </summary>
public enum NetworkType
{
    Unconnected = 0,
    Wired = 1,
    Wireless = 2,
    Cellular4G = 3
}
