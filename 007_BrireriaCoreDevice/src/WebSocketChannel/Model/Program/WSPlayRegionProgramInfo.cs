/*
 * Integer list of region play entries; this class does not derive from WSBaseData.
 */
using Newtonsoft.Json;
using Brireria.Base.Network.WebSocket;

namespace Brireria.Core.Device.WebSocketChannel.Model.Program;

public class  WSPlayRegionProgramInfo
{
    [JsonProperty("regionPlayList")]
    public List<int> RegionPlayList { get; set; }
}
