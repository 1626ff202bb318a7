using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Brireria.Core.Program.Models.Enums;

/// <summary>
/// Written as Celsius or Fahrenheit in JSON, not as 0 or 1.
/// </summary>
[JsonConverter(typeof(StringEnumConverter))]
public enum TemperatureUnit
{
    /// <summary>
    /// 摄氏度
    /// </summary>
    Celsius = 0,

    /// <summary>
    /// 华氏度
    /// </summary>
    Fahrenheit = 1
}
