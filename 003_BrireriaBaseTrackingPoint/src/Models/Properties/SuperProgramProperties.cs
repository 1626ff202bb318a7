/*
 * Super-program tracking payload: terminal type, model id, SN, result, reason, program name and
 * value added to the base fields. All are strings that serialize as "" when unset.
 */
using Newtonsoft.Json;

namespace Brireria.Base.TrackingPoint.Models.Properties
{
    public class SuperProgramProperties : BaseTrackingProperties
    {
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

        [JsonProperty("program_name")]
        public string ProgramName { get; set; } = string.Empty;

        [JsonProperty("value")]
        public string Value { get; set; } = string.Empty;
    }
}
