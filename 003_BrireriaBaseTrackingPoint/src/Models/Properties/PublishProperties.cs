/*
 * Publish tracking payload: terminal identity, program name, md5, id and type, plus result and
 * reason. Every added field is a string that defaults to empty, so a missing value serializes as
 * "".
 */
using Newtonsoft.Json;

namespace Brireria.Base.TrackingPoint.Models.Properties
{
    public class PublishProperties : BaseTrackingProperties
    {
        [JsonProperty("terminal_type")]
        public string TerminalType { get; set; } = string.Empty;

        [JsonProperty("model_id")]
        public string ModelId { get; set; } = string.Empty;

        [JsonProperty("sn_var")]
        public string SnVar { get; set; } = string.Empty;

        [JsonProperty("program_name")]
        public string ProgramName { get; set; } = string.Empty;

        /// <summary>
        /// Only stores what the caller passes in; nothing here computes a hash.
        /// </summary>
        [JsonProperty("program_md5")]
        public string ProgramMd5 { get; set; } = string.Empty;

        [JsonProperty("program_id")]
        public string ProgramId { get; set; } = string.Empty;

        [JsonProperty("result_var")]
        public string ResultVar { get; set; } = string.Empty;

        [JsonProperty("reason_var")]
        public string ReasonVar { get; set; } = string.Empty;

        [JsonProperty("program_type")]
        public string ProgramType { get; set; } = string.Empty;
    }
}
