/*
 * Display ratio options, FULL (0) to CUSTOM (5), read and written in JSON by name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Brireria.Core.Program.Models.JsonModel;

namespace Brireria.Core.Program.Models.Enums;

[JsonConverter(typeof(StringEnumConverter))]
public enum DisplayRatio
{
    FULL,
    ORIGINAL_SIZE,
    ORIGINAL_RATIO,
    R16_9,
    R4_3,
    CUSTOM
}
