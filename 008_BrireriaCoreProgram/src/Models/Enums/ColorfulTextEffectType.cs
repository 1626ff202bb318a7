/*
 * Text effect kinds. StringEnumConverter makes Json.NET read and write them by name, not by
 * number.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Brireria.Core.Program.Models.Enums
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ColorfulTextEffectType
    {
        GRADIENT_HORIZONTAL,
        GRADIENT_VERTICAL,
        GRADIENT_OBLIQUE,
        FADE_IN_FADE_OUT,
        TEXTURE
    }
}
