using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Brireria.Core.Program.Models.Enums
{
    /// <summary>
    /// 垂直文字布局
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum VTextAlignment
    {
        /// <summary>
        /// 底部对齐
        /// </summary>
        BOTTOM,

        /// <summary>
        /// 居中对齐
        /// </summary>
        CENTER,

        /// <summary>
        /// 顶部对齐
        /// </summary>
        TOP
    }
}
