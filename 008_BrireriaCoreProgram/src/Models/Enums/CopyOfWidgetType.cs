/*
 * Mirrors all eleven WidgetType members, each set to the WidgetType value of the same name. Casts
 * between the two are therefore exact, and JSON uses the names.
 */
namespace Brireria.Core.Program.Models.Enums
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    [JsonConverter(typeof(StringEnumConverter))]
    public enum CopyOfWidgetType
    {
        VIDEO = WidgetType.VIDEO,
        PICTURE = WidgetType.PICTURE,
        GIF = WidgetType.GIF,
        HTML = WidgetType.HTML,
        PLUGIN_H5 = WidgetType.PLUGIN_H5,
        RICH_TEXT = WidgetType.RICH_TEXT,
        ARCH_TEXT = WidgetType.ARCH_TEXT,
        ANALOG_CLOCK = WidgetType.ANALOG_CLOCK,
        DIGITAL_CLOCK = WidgetType.DIGITAL_CLOCK,
        SIMPLE_RSS = WidgetType.SIMPLE_RSS,
        SIMPLE_WEATHER = WidgetType.SIMPLE_WEATHER
    }
}
