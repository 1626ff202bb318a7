/*
 * Program management tracking payload: terminal, result, reason and program fields added to the
 * base fields, most of them strings that default to empty.
 */
using Newtonsoft.Json;

namespace Brireria.Base.TrackingPoint.Models.Properties
{
    public class ProgramManagementProperties : BaseTrackingProperties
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

        /// <summary>
        /// Unlike the string fields, these are ints, so they serialize as JSON numbers and report 0
        /// when never set.
        /// </summary>
        [JsonProperty("solution_height_var")]
        public int SolutionHeightVar { get; set; }

        [JsonProperty("solution_width_var")]
        public int SolutionWidthVar { get; set; }

        /// <summary>
        /// Defaults to "自定义" rather than empty, so callers that never assign it still report that
        /// value.
        /// </summary>
        [JsonProperty("solution_size_type")]
        public string SolutionSizeType { get; set; } = "自定义";

        [JsonProperty("value")]
        public string Value { get; set; } = string.Empty;
    }
}
