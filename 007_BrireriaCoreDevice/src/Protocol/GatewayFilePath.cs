/*
 * Carries a single path value, read from the JSON key path.
 */
using Newtonsoft.Json;

namespace brireria.Core.Device.Protocol;

public class GatewayFilePath
{
    [JsonProperty("path")]
    public string Path { get; set; }
}
