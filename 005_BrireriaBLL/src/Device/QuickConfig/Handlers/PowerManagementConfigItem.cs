/*
 * Holds the power-management section of a quick-config backup under the key powerManagement: the
 * power-label schedule policy and the scheduled reboot task. Export and import both depend on the
 * device reporting power-manager support.
 */
using Brireria.Core.Device.Control.Power.Model;
using brireria.Core.Device.Control.Reboot.Model;

namespace Brireria.Bll.Device.QuickConfig.Handlers
{
    /// <summary>
    /// 电源管理配置项
    /// 包含：电源标签定时任务、定时重启任务
    /// </summary>
    public class PowerManagementConfigItem : IConfigItem
    {
        /// <summary>
        /// JSON中的配置项键名
        /// </summary>
        public string JsonKey => "powerManagement";

        /// <summary>
        /// 电源标签配置策略（电源标签定时任务）
        /// </summary>
        public PowerLabelConfigPolicy PowerLabelConfigPolicy { get; set; }

        /// <summary>
        /// 定时重启任务
        /// </summary>
        public RebootData RebootData { get; set; }

        /// <summary>
        /// 检查设备是否支持导出此配置项
        /// </summary>
        public bool CanExport(brireria.Core.Device.Model.Device.DeviceModel device)
        {
            // A null anywhere from the device down to its PowerManager info gives false, so the
            // device is treated as unsupported.
            return device?.SFConfig?.ConfigInfo?.PowerManager?.IsSupport == true;
        }

        /// <summary>
        /// 检查设备是否支持导入此配置项
        /// </summary>
        public bool CanImport(brireria.Core.Device.Model.Device.DeviceModel device)
        {
            // Uses the same check as export, so import is allowed on exactly the devices that
            // export is allowed on.
            return device?.SFConfig?.ConfigInfo?.PowerManager?.IsSupport == true;
        }
    }
}
