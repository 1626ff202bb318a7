using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Brireria.Core.Device.Control.NetWork.model
{
    /// <summary>
    /// Serialized by name through StringEnumConverter, so renaming a member changes the JSON text
    /// sent and accepted; reordering does not.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum MobileNetworkType
    {
        /// <summary>
        /// 自动
        /// </summary>
        Auto,
        /// <summary>
        /// 中国移动2G
        /// </summary>
        CM2G,
        /// <summary>
        /// 中国移动4G
        /// </summary>
        CM4G,
        /// <summary>
        /// 中国联通2G
        /// </summary>
        CU2G,
        /// <summary>
        /// 中国联通4G
        /// </summary>
        CU4G
    }
}
