/*
 * Names match CustomFontStyle, but BOLD and NORMAL swap places, so numeric values differ.
 */
namespace Brireria.Core.Program.Models.Enums
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    [JsonConverter(typeof(StringEnumConverter))]
    public enum CopyOfCustomFontStyle
    {
        BOLD,

        NORMAL,

        ITALIC,

        BOLD_ITALIC
    }
}
