/*
 * Transition effects as numeric codes grouped in blocks of sixteen. Each family starts at a
 * multiple of 16 (expand at 16, move at 32, shrink at 48, scroll at 64, and so on), and its
 * variants follow in order. No string converter is attached, so Json.NET writes these as numbers.
 */
namespace Brireria.Core.Program.Models.Enums;

/// <summary>
/// 动画枚举
/// </summary>
public enum AnimationType
{
    /// <summary>
    /// 0 and 1 sit below the first block of sixteen.
    /// </summary>
    NONE_RENDER = 0,

    RANDOM = 1,

    LFET_EXPAND_IN = 16,

    TOP_EXPAND_IN = 17,

    RIGHT_EXPAND_IN = 18,

    BOTTOM_EXPAND_IN = 19,

    MIDDLE_EXPAND = 20,

    MIDDLE_TO_HORIZONTAL_EXPAND = 21,

    MIDDLE_TO_VERTICAL_EXPAND = 22,

    LEFT_MOVE_IN = 32,

    TOP_MOVE_IN = 33,

    RIGHT_MOVE_IN = 34,

    BOTTOM_MOVING_IN = 35,

    LEFT_SHRINK_IN = 48,

    TOP_SHRINK_IN = 49,

    RIGHT_SHRINK_IN = 50,

    BOTTOM_SHRINK_IN = 51,

    VERTICAL_SHRINK = 52,

    HORIZONTAL_SHRINK_IN = 53,

    MIDDLE_SHRINK = 54,

    SCROLL_UNROLLING_FROM_UP = 64,

    SCROLL_UNROLLING_FROM_BOTTOM = 65,

    SHUT_DOOR_HORIZONTAL = 80,

    SHUT_DOOR_VERTICAL = 81,

    SHUTTER_DOWN = 96,

    SHUTTER_RIGHT = 97,

    SPECIAL_ZOOM = 112,

    TILING = 128,

    RADAR = 144,

    VERTICAL_CROSS_MERGE = 160,

    FADE_IN = 176,

    FADE_OUT = 177,

    STACKING_FROM_LEFT = 192,

    STACKING_FROM_UP = 193,

    STACKING_FROM_RIGHT = 194,

    STACKING_FROM_DOWN = 195,

    LASER_LEFT = 208,

    LASER_TOP = 209,

    LASER_RIGHT = 210,

    LASER_BOTTOM = 211,

    MARQUEE_LEFT = 224,

    MARQUEE_UP = 225,

    MARQUEE_RIGHT = 226,

    MARQUEE_DOWN = 227,

    REVEAL_RENDER_TO_BOTTOM = 240,

    REVEAL_RENDER_TO_UP = 241,

    REVEAL_RENDER_MIDDLE_TO_VERTICAL = 242,

    REVEAL_RENDER_VERTICAL_TO_MIDDLE = 243,

    REVEAL_RENDER_LEFT_TO_RIGHT = 244,

    REVEAL_RENDER_RIGHT_TO_LEFT = 245
}
