/*
 * Media and element kinds stored in a byte, so every value must stay within 0 to 255. The values
 * cluster: media kinds at 0 to 29 with gaps, containers at 100 to 103, office and text elements at
 * 201 to 209, and font, page and none at 253 to 255.
 */
namespace Brireria.Core.Program.Models.Enums;

public enum MediaTypeEnum : byte
{
    PICTURE = 0,
    VIDEO = 1,
    GIF = 2,
    HTML = 3,
    RICH_TEXT = 4,
    ARCH_TEXT = 5,
    ANALOG_CLOCK = 6,
    DIGITAL_CLOCK = 7,
    SIMPLE_RSS = 8,
    SIMPLE_WEATHER = 9,
    BORDER = 10,
    STREAM_VIDEO = 11,
    PICTURE_GROUP = 12,
    RT_MEDIA = 20,
    COLORFUL_TEXT = 21,
    COUNT_TIMER = 25,
    AUDIO = 26,
    STREAM_MEDIA = 27,
    HDMI = 28,
    COUNT_DOWNER = 29,

    All = 100,
    WidgetContainer = 101,
    WidgetContainerFold = 102,
    CrossLineWidgetContainer = 103,

    OfficeControl = 201,
    TABLE = 202,
    SingleLineText = 205,
    SingleLineColorfulText = 206,
    TimerCountDown = 207,
    TimerCountUp = 208,
    DATABASE = 209,

    FONT = 253,
    Page = 254,
    None = 255
}
