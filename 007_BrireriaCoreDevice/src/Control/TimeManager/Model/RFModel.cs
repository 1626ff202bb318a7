/*
 * RF master/slave role, serialized to JSON by member name such as "SLAVE" instead of its integer
 * value.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Brireria.Core.Device.Control.TimeManager.Model
{
    /// <summary>
    /// Renaming a member changes the JSON text.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum RFModel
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
