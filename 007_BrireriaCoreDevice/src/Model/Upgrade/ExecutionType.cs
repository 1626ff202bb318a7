using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.ComponentModel;

namespace Brireria.Core.Device.Model.Upgrade
{
    /// <summary>
    /// 执行过程类型
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ExecutionType
    {
        /// <summary>
        /// 立即升级
        /// </summary>
        [Description("立即升级")]
        IMMEDIATELY,
        /// <summary>
        /// 按策略升级
        /// </summary>
        [Description("按策略升级")]
        BY_CONDITIONS
    }
}
