// Stand-in for the PingBoss cloud client library's RcfgxResponseV2 (not served here): the
// configuration response object that PingBossServer.GetRcfgxResponseNew returns as-is.
// It holds the cloud's tree of receiving-card configuration files (the members the cloud file
// list of the screen configuration reads).
using Newtonsoft.Json;

namespace PingBoss.Mode
{
    public class RcfgxResponseV2
    {
        [JsonProperty("data")]
        public List<RcfgxFileNode>? Data { get; set; }
    }

    /// <summary>
    /// One node of the tree: Type 0 is a folder (with Children), 1 a configuration file, 2 an
    /// upgrade file; Url is where a file is downloaded from.
    /// </summary>
    public class RcfgxFileNode
    {
        [JsonProperty("name")]
        public string Name { get; set; } = string.Empty;

        [JsonProperty("type")]
        public int Type { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; } = string.Empty;

        [JsonProperty("children")]
        public List<RcfgxFileNode>? Children { get; set; }
    }
}
