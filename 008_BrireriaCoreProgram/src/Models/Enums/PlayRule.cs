/*
 * Play rule by DURATION or TIMES, serialized by name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Brireria.Core.Program.Models.Enums;

[JsonConverter(typeof(StringEnumConverter))]
public enum PlayRule
{
    DURATION,
    TIMES
}
