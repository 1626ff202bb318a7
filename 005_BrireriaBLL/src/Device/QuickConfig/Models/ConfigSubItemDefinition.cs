using Brireria.Core.Device.Model.Device;

namespace Brireria.Bll.Device.QuickConfig.Models
{
    /// <summary>
    /// 子项定义，用于管理配置项内部的子项
    /// </summary>
    public class ConfigSubItemDefinition
    {
        /// <summary>
        /// 子项的key，用于JSON序列化/反序列化
        /// </summary>
        public string SubKey { get; set; } = string.Empty;

        /// <summary>
        /// 子项的显示名称
        /// </summary>
        public string DisplayName { get; set; } = string.Empty;

        /// <summary>
        /// 支持性判断函数，返回true表示设备支持该子项
        /// </summary>
        public Func<DeviceModel, bool>? SupportChecker { get; set; }
    }
}
