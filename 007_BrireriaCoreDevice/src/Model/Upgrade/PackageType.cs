/*
 * Upgrade package kinds, serialized to JSON by member name such as "OS_DIF" instead of by number.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Brireria.Core.Device.Model.Upgrade
{
    /// <summary>
    /// 升级类型枚举类
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum PackageType
    {
        APP,
        OS,
        OS_DIF,
        FPGA,
        NUZIP, //ZIP包，用于批量升级
        AUTO, //自动识别zip里的文件是哪些
        /// <summary>
        /// This member is mixed case, so its JSON text is exactly "ApkInstall", unlike the
        /// upper-case members.
        /// </summary>
        ApkInstall, //安装应用
    }
}
