/*
 * GPS module status payload: an installed flag and an integer signal state, under the JSON keys
 * shown.
 */
using Newtonsoft.Json;
using Brireria.Base.Network.WebSocket;

namespace Brireria.Core.Device.WebSocketChannel.Model.Network;

public class WSGpsInfo : WSBaseData
{
    [JsonProperty("isGPSModuleInstall")]
    public bool IsGPSModuleInstall { get; set; }
    [JsonProperty("gpsSignalState")]
    public int GPSSignalState { get; set; }
}
