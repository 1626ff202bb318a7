using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.ComponentModel;

namespace Brireria.Core.Device.Model.Upgrade
{
    /// <summary>
    /// 更新方式
    /// </summary>

    [JsonConverter(typeof(StringEnumConverter))]
    public enum UpdateType
    {
        /// <summary>
        /// 可升级
        /// </summary>
        [Description("可升级")]
        UPDATE,
        /// <summary>
        /// 强制
        /// </summary>
        [Description("强制")]
        REPLACE,
        /// <summary>
        /// 降级
        /// </summary>
        [Description("降级")]
        DEMOTE
    }
}
