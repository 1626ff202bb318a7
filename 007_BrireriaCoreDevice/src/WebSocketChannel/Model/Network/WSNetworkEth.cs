/*
 * Wired-network report: WSNetworkEth wraps a list of WSNetworkEthItem, one per interface, each
 * holding a DHCP flag, DNS list, gateway, IP, mask, name and integer scope. Both types have only
 * parameterized constructors, which Newtonsoft.Json calls when deserializing before setting any
 * members left unmatched.
 */
using Newtonsoft.Json;
using Brireria.Base.Network.WebSocket;

namespace Brireria.Core.Device.WebSocketChannel.Model.Network;

public class WSNetworkEth : WSBaseData
{
    public WSNetworkEth(List<WSNetworkEthItem> ethernets)
    {
        Ethernets = ethernets;
    }

    [JsonProperty("ethernets")]
    public List<WSNetworkEthItem> Ethernets  { get; set; }
}

public class WSNetworkEthItem
{
    public WSNetworkEthItem(bool dhcp, List<string> dns, string gateWay, string ip, string mask, string name, int scope)
    {
        Dhcp = dhcp;
        Dns = dns;
        GateWay = gateWay;
        Ip = ip;
        Mask = mask;
        Name = name;
        Scope = scope;
    }

    [JsonProperty("dhcp")]
    public bool Dhcp { get; set; }
    [JsonProperty("dns")]
    public List<string> Dns { get; set; }
    [JsonProperty("gateWay")]
    public string GateWay { get; set; }
    [JsonProperty("ip")]
    public string Ip { get; set; }
    [JsonProperty("mask")]
    public string Mask { get; set; }
    [JsonProperty("name")]
    public string Name { get; set; }
    [JsonProperty("scope")]
    public int Scope { get; set; }
}
