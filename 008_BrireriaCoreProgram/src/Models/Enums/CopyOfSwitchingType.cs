/*
 * Holds only PAGE_SWITCH and SCROLL of SwitchingType's five members, with their values 0 and 1.
 */
namespace Brireria.Core.Program.Models.Enums
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    [JsonConverter(typeof(StringEnumConverter))]
    public enum CopyOfSwitchingType
    {
        PAGE_SWITCH = SwitchingType.PAGE_SWITCH,

        SCROLL = SwitchingType.SCROLL
    }
}
