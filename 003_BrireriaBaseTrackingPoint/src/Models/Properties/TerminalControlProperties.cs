/*
 * Terminal control tracking payload: page, terminal, result and reason fields, plus node, username
 * and value strings. All are added to the base fields and default to empty, so callers fill only
 * the ones an action needs.
 */
using Newtonsoft.Json;

namespace Brireria.Base.TrackingPoint.Models.Properties
{
    public class TerminalControlProperties : BaseTrackingProperties
    {
        [JsonProperty("page_name")]
        public string PageName { get; set; } = string.Empty;

        [JsonProperty("terminal_type")]
        public string TerminalType { get; set; } = string.Empty;

        [JsonProperty("model_id")]
        public string ModelId { get; set; } = string.Empty;

        [JsonProperty("sn_var")]
        public string SnVar { get; set; } = string.Empty;

        [JsonProperty("result_var")]
        public string ResultVar { get; set; } = string.Empty;

        [JsonProperty("reason_var")]
        public string ReasonVar { get; set; } = string.Empty;

        [JsonProperty("node_var")]
        public string NodeVar { get; set; } = string.Empty;

        [JsonProperty("username_var")]
        public string UsernameVar { get; set; } = string.Empty;

        [JsonProperty("value")]
        public string Value { get; set; } = string.Empty;
    }
}
