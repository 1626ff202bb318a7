/*
 * Eleven widget kinds numbered 0 to 10 by order. JSON uses the names, so reordering changes only
 * the numeric values.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Brireria.Core.Program.Models.Enums;

[JsonConverter(typeof(StringEnumConverter))]
public enum WidgetType
{
    VIDEO,
    PICTURE,
    GIF,
    HTML,
    PLUGIN_H5,
    RICH_TEXT,
    ARCH_TEXT,
    ANALOG_CLOCK,
    DIGITAL_CLOCK,
    SIMPLE_RSS,
    SIMPLE_WEATHER
}
