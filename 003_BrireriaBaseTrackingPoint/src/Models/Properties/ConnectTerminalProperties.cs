/*
 * Holds the terminal-connection tracking payload on top of the shared base fields. Every added
 * field is a string that starts empty, so an unset field serializes as "" rather than null. The
 * key it uses is the one named in its JsonProperty attribute.
 */
using Newtonsoft.Json;

namespace Brireria.Base.TrackingPoint.Models.Properties
{
    public class ConnectTerminalProperties : BaseTrackingProperties
    {
        [JsonProperty("terminal_connect_type")]
        public string TerminalConnectType { get; set; } = string.Empty;

        [JsonProperty("terminal_name_var")]
        public string TerminalNameVar { get; set; } = string.Empty;

        [JsonProperty("terminal_type")]
        public string TerminalType { get; set; } = string.Empty;

        [JsonProperty("terminal_ip_var")]
        public string TerminalIpVar { get; set; } = string.Empty;

        /// <summary>
        /// Terminal height and width are carried as strings, so callers format any numbers
        /// themselves before assignment.
        /// </summary>
        [JsonProperty("terminal_height_var")]
        public string TerminalHeightVar { get; set; } = string.Empty;

        [JsonProperty("terminal_width_var")]
        public string TerminalWidthVar { get; set; } = string.Empty;

        [JsonProperty("result_var")]
        public string ResultVar { get; set; } = string.Empty;

        [JsonProperty("reason_var")]
        public string ReasonVar { get; set; } = string.Empty;

        [JsonProperty("sn_var")]
        public string SnVar { get; set; } = string.Empty;

        [JsonProperty("os_version_var")]
        public string OsVersionVar { get; set; } = string.Empty;

        [JsonProperty("model_id")]
        public string ModelId { get; set; } = string.Empty;

        [JsonProperty("model_var")]
        public string ModelVar { get; set; } = string.Empty;

        [JsonProperty("app_version_var")]
        public string AppVersionVar { get; set; } = string.Empty;

        [JsonProperty("terminal_fpga_version_var")]
        public string TerminalFpgaVersionVar { get; set; } = string.Empty;

        /// <summary>
        /// This key spelling is part of the serialized output; renaming the attribute changes the
        /// field name the receiver gets.
        /// </summary>
        [JsonProperty("recieve_card_mcu_version_var")]
        public string RecieveCardMcuVersionVar { get; set; } = string.Empty;

        [JsonProperty("recieve_card_fpga_version_var")]
        public string RecieveCardFpgaVersionVar { get; set; } = string.Empty;

        /// <summary>
        /// These keys are separate from terminal_height_var and terminal_width_var, and each pair
        /// is set independently.
        /// </summary>
        [JsonProperty("height_var")]
        public string HeightVar { get; set; } = string.Empty;

        [JsonProperty("width_var")]
        public string WidthVar { get; set; } = string.Empty;
    }
}
