/*
 * JSON model for the entries under "info", each pairing a PreviewLanguageKey under "key" with its
 * text under "errorDescription"; required members must be set when an instance is built in code.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Brireria.UI.Program.Models
{
    public class QtStringDictionary
    {
        [JsonProperty("info")]
        public required List<InfoItem> Info { get; set; }
    }
    
    public class InfoItem
    {
        [JsonProperty("key")]
        public required PreviewLanguageKey Key { get; set; }
        
        [JsonProperty("errorDescription")]
        public required string ErrorDescription { get; set; }
    }
}
