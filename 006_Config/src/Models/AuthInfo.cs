/*
 * Wraps one permission key, set from a preset or from a dynamic JSON object, and left empty when
 * missing.
 */
using Config.Upgrade;
using Newtonsoft.Json;

namespace Config.Models
{
    public class AuthInfo
    {
        /// <summary>
        /// Builds a fresh instance on every access.
        /// </summary>
        public static AuthInfo AigcGenerateImage => new AuthInfo
        {
             Key= "aigcGenerateImage"
        };

        [JsonProperty("key")]
        public string Key { get; set; } = string.Empty;

        public static AuthInfo From(dynamic json) => new()
        {
            Key = json?.key?.ToString() ?? string.Empty,
        };
    }
}
