/*
 * Maps the JSON keys duration, type and id onto properties through Newtonsoft.Json attributes. Id
 * defaults to an empty string.
 */
using Newtonsoft.Json;

namespace Brireria.UI.Program.qt
{
    
    public class DurationCallbackData
    {
        [JsonProperty("duration")]
        public long Duration { get; set; }

        [JsonProperty("type")]
        public int Type { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; } = string.Empty;
    }
}
