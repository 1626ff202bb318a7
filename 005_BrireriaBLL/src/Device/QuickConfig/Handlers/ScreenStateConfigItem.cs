using brireria.Core.Device.Control.Brightness.Model;
using brireria.Core.Device.Control.ColorTemperature.Model;
using brireria.Core.Device.Control.ScreenStatus.Model;

namespace Brireria.Bll.Device.QuickConfig.Handlers
{
    /// <summary>
    /// 屏幕状态配置配置项
    /// 包含：显示开关状态策略、显示开关状态、亮度策略、亮度模式、亮度值、色温、音量
    /// </summary>
    public class ScreenStateConfigItem : IConfigItem
    {
        /// <summary>
        /// JSON中的配置项键名
        /// </summary>
        public string JsonKey => "screenState";

        /// <summary>
        /// 显示开关状态
        /// </summary>
        public ScreenStatusData PowerState { get; set; }

        /// <summary>
        /// 显示开关状态策略
        /// </summary>
        public ScreenStatusSolution PowerStatePolicy { get; set; }

        /// <summary>
        /// 亮度值
        /// </summary>
        public BrightValue Brightness { get; set; }

        /// <summary>
        /// 亮度模式
        /// </summary>
        public BrightnessMode BrightnessMode { get; set; }

        /// <summary>
        /// 亮度策略（定时调度）
        /// </summary>
        public AutoBrightSolution AutoBrightPolicy { get; set; }

        /// <summary>
        /// 倍数亮度策略（循环倍数）
        /// </summary>
        public TimesBrightSolution TimesBrightPolicy { get; set; }

        /// <summary>
        /// 色温
        /// </summary>
        public ColorTemperatureData ColorTemperature { get; set; }

        /// <summary>
        /// 音量
        /// </summary>
        public double? Volume { get; set; }

        /// <summary>
        /// 检查设备是否支持导出此配置项
        /// </summary>
        public bool CanExport(brireria.Core.Device.Model.Device.DeviceModel device) => true;

        /// <summary>
        /// 检查设备是否支持导入此配置项
        /// </summary>
        public bool CanImport(brireria.Core.Device.Model.Device.DeviceModel device) => true;
    }
}
