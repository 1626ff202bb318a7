using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Brireria.Core.Program.Models.Enums;

/// <summary>
/// Serialized by name. The numbers matter only in casts.
/// </summary>
[JsonConverter(typeof(StringEnumConverter))]
public enum CountdownType
{
    /// <summary>
    /// 倒记时
    /// </summary>
    COUNT_DOWN = 0,

    /// <summary>
    /// 正记时
    /// </summary>
    COUNT_UP = 1
}
