/*
 * Carries the state, SSID, password, security and hidden-SSID values that SetWifiApState receives.
 */
using Newtonsoft.Json;

namespace brireria.Core.Device.Control.NetWork;

public class WiFiAPStationState
{
    public int state { get; set; }

    [JsonProperty("ssid")]
    public string ssid { get; set; }

    public string password { get; set; }

    public string security { get; set; }

    public bool hiddenSSID { get; set; }
}
