using Brireria.Core.Device.Model.Device;

namespace Brireria.Bll.Device.QuickConfig.Models
{
    /// <summary>
    /// 配置项定义，用于根据JSON key获取配置项信息
    /// </summary>
    public class ConfigItemDefinition
    {
        /// <summary>
        /// 导出JSON的key，用于JSON序列化/反序列化
        /// </summary>
        public string JsonKey { get; set; } = string.Empty;

        /// <summary>
        /// 显示的名称，用于UI显示
        /// </summary>
        public string DisplayName { get; set; } = string.Empty;

        /// <summary>
        /// 支持性判断函数，返回true表示设备支持该配置项
        /// </summary>
        public Func<DeviceModel, bool>? SupportChecker { get; set; }
    }
}
