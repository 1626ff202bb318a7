/*
 * Master/slave role enum that Newtonsoft.Json writes and reads by member name, such as "MASTER",
 * rather than by number.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Brireria.Core.Device.Control.TimeManager.Model
{
    /// <summary>
    /// Renaming a member changes the JSON text, so both sides must use the same names.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ModeType
    {
        /// <summary>
        /// 主设备
        /// </summary>
        MASTER,
        /// <summary>
        /// 从设备
        /// </summary>
        SLAVE
    }
}
