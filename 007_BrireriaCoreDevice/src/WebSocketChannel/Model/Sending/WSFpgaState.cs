/*
 * FPGA state payload with a single boolean under "state".
 */
using Newtonsoft.Json;
using Brireria.Base.Network.WebSocket;

namespace Brireria.Core.Device.WebSocketChannel.Model.Sending;

public class WSFpgaState:WSBaseData
{
    public WSFpgaState(bool state)
    {
        State = state;
    }
    
    [JsonProperty("state")]
    public bool State { get; set; }
}
