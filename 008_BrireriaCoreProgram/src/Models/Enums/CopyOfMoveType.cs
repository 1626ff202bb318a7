/*
 * Subset of MoveType without NONE, serialized by name.
 */
namespace Brireria.Core.Program.Models.Enums
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    [JsonConverter(typeof(StringEnumConverter))]
    public enum CopyOfMoveType
    {
        MARQUEE_LEFT = MoveType.MARQUEE_LEFT,

        MARQUEE_RIGHT = MoveType.MARQUEE_RIGHT,

        MARQUEE_DOWN = MoveType.MARQUEE_DOWN,

        MARQUEE_UP = MoveType.MARQUEE_UP,

        /// <summary>
        /// With no explicit value this becomes 4, which is MoveType's NONE; MoveType.CLOCK_WISE is
        /// 5.
        /// </summary>
        CLOCK_WISE,

        ANTI_CLOCK_WISE,

        PAN_LEFT
    }
}
