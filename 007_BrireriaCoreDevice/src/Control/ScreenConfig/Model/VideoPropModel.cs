/*
 * ResolutionCheckStatus has the same shape as ResolutionInfo and reuses its Side type. ScreenSize
 * maps width and height from JSON.
 */
using Brireria.Base.Log;
using brireria.Core.Device.Model.Device;
using Newtonsoft.Json;

namespace Brireria.Core.Device.Control.ScreenConfig.Model;

public class ResolutionCheckStatus
{
    public int status { get; set; }
    public Side side { get; set; }
    public string message { get; set; }
}

public class ScreenSize
{
    [JsonProperty("width")] public int Width { get; set; }
    [JsonProperty("height")] public int Height { get; set; }
}
