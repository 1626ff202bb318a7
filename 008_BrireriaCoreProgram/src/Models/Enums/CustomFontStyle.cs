/*
 * Font styles serialized by name; NORMAL is 0 and is the default.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Brireria.Core.Program.Models.Enums
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum CustomFontStyle
    {
        NORMAL,
        BOLD,
        ITALIC,
        BOLD_ITALIC
    }
}
