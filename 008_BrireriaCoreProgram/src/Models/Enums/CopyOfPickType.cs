/*
 * Mirrors PickType. Every member is set to the PickType value of the same name, so a cast in
 * either direction maps DEFAULT to DEFAULT and so on, and JSON carries the names.
 */
namespace Brireria.Core.Program.Models.Enums
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    /// <summary>
    /// 取播类型
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum CopyOfPickType
    {
        DEFAULT = PickType.DEFAULT,

        /// <summary>
        /// 暂时替换
        /// </summary>  
        TEMPORARILY_REPLACE = PickType.TEMPORARILY_REPLACE,

        /// <summary>
        /// 相对临时播放
        /// </summary>  
        RELATIVE_TEMPORARILY_PLAY = PickType.RELATIVE_TEMPORARILY_PLAY,

        /// <summary>
        /// 绝对临时播放
        /// </summary>  
        ABS_TEMPORARILY_PLAY = PickType.ABS_TEMPORARILY_PLAY
    }
}
