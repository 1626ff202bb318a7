/*
 * Wi-Fi and 4G payloads: an integer Wi-Fi state, an integer 4G signal value, and an SSID paired
 * with a WifiConnectState connection state.
 */
using Newtonsoft.Json;
using Brireria.Base.Network.WebSocket;

namespace Brireria.Core.Device.WebSocketChannel.Model.Network;

public class WSNetworkWifi : WSBaseData
{
    [JsonProperty("state")]
    public int State { get; set; }
    
}

public class WS4GSingal : WSBaseData
{
    [JsonProperty("value")]
    public int Value { get; set; }
}

public class WSNetworkWifiState : WSBaseData
{

    [JsonProperty("ssid")]
    public string Ssid { get; set; }
    [JsonProperty("state")]
    public WifiConnectState State { get; set; }
}
