using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Brireria.Core.Program.Models.Enums
{
    /// <summary>
    /// Serialized by name. CopyOfMoveType binds its first four members to these values, so
    /// reordering them changes that enum too.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum MoveType
    {
        /// <summary>
        /// 左移
        /// </summary>
        MARQUEE_LEFT,

        /// <summary>
        /// 右移
        /// </summary>
        MARQUEE_RIGHT,

        /// <summary>
        /// 下移
        /// </summary>
        MARQUEE_DOWN,

        /// <summary>
        /// 上移
        /// </summary>
        MARQUEE_UP,

        /// <summary>
        /// 不移动
        /// </summary>
        NONE,

        /// <summary>
        /// 顺时针
        /// </summary>
        CLOCK_WISE,

        /// <summary>
        /// 逆时针
        /// </summary>
        ANTI_CLOCK_WISE,

        /// <summary>
        /// 平摇
        /// </summary>
        PAN_LEFT
    }
}
