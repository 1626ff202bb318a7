/*
 * Mirrors PlayRule's DURATION and TIMES by value, serialized by name.
 */
namespace Brireria.Core.Program.Models.Enums
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    [JsonConverter(typeof(StringEnumConverter))]
    public enum CopyOfPlayRule
    {
        DURATION = PlayRule.DURATION,

        TIMES = PlayRule.TIMES
    }
}
