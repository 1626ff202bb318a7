/*
 * Same members in the same order as DisplayRatio, so names and numbers both match.
 */
namespace Brireria.Core.Program.Models.Enums
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    [JsonConverter(typeof(StringEnumConverter))]
    public enum CopyOfDisplayRatio
    {
        FULL,
        ORIGINAL_SIZE,
        ORIGINAL_RATIO,
        R16_9,
        R4_3,
        CUSTOM
    }
}
