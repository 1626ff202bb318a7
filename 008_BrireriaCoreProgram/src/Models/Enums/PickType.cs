using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Brireria.Core.Program.Models.Enums;

/// <summary>
/// 取播类型
/// </summary>
[JsonConverter(typeof(StringEnumConverter))]
public enum PickType
{
    /// <summary>
    /// DEFAULT is 0. CopyOfPickType mirrors every member by value.
    /// </summary>
    DEFAULT,

    /// <summary>
    /// 暂时替换
    /// </summary>
    TEMPORARILY_REPLACE,

    /// <summary>
    /// 相对临时播放
    /// </summary>
    RELATIVE_TEMPORARILY_PLAY,

    /// <summary>
    /// 绝对临时播放
    /// </summary>
    ABS_TEMPORARILY_PLAY
}
