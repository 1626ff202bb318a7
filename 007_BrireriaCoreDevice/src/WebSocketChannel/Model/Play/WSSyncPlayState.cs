/*
 * Synchronized-playback state payload holding one boolean under the JSON key "state".
 */
using Newtonsoft.Json;
using Brireria.Base.Network.WebSocket;

namespace Brireria.Core.Device.WebSocketChannel.Model.Play;

public class WSSyncPlayState : WSBaseData
{
    public WSSyncPlayState(bool state)
    {
        State = state;
    }

    [JsonProperty("state")]
    public bool State { get; set; }
}
