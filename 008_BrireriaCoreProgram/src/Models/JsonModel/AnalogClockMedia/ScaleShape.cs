/*
 * Scale mark shapes, read and written in JSON by name, not by number.
 */
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;

namespace Brireria.Core.Program.Models.JsonModel.AnalogClockMedia
{
    /// <summary>
    /// 刻度形状
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ScaleShape
    {
        RECTANGLE,
        OVAL,

        /// <summary>
        /// 不确定字符串数值
        /// </summary>
        DIGITAL
    }
}
