/*
 * WebSocket payload for a USB drive remount, carrying only a state string serialized as "state".
 */
using Newtonsoft.Json;
using Brireria.Base.Network.WebSocket;

namespace Brireria.Core.Device.WebSocketChannel.Model.Device;

/// <summary>
/// 重新挂载U盘
/// </summary>
public class WSUdiskRemount : WSBaseData
{
    [JsonProperty("state")]
    public string State { get; set; }

    public WSUdiskRemount(string state)
    {
        State = state;
    }
}
