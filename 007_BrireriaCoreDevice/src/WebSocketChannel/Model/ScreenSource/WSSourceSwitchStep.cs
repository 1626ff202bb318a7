/*
 * One step of a source switch: the step value, an origin string, and the affected source's state.
 * These are public fields, which Newtonsoft.Json serializes like properties.
 */
using Newtonsoft.Json;
using Brireria.Base.Network.WebSocket;

namespace Brireria.Core.Device.WebSocketChannel.Model.ScreenSource;

public class WSSourceSwitchStep
{
    [JsonProperty("step")]
    public SourceSwitchStep Step;

    [JsonProperty("from")]
    public string From;

    [JsonProperty("data")] 
    public WSScreenSourceStateChange Data;
}
