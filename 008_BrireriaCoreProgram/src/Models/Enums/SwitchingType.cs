/*
 * Content switching modes 0 to 4, read and written in JSON by name rather than by number.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Brireria.Core.Program.Models.Enums
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum SwitchingType
    {
        PAGE_SWITCH = 0,
        SCROLL = 1,
        STATIC = 2,
        SCROLL_TABLE = 3,
        PAGE_SWITCH_TABLE = 4
    }
}
