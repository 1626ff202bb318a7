/*
 * Holds the peripheral settings that quick-config exports and imports: function delay time, power
 * info, the MFN and general sensor lists, RF configuration, the chosen sensor vendor and whether
 * sensor configuration needs uploading. Every property except the upload flag is nullable, and the
 * flag defaults to false. CanExport and CanImport both return true for every device, so this item
 * places no device-specific limit on either direction.
 */
using Brireria.Bll.Device.QuickConfig.Models;
using brireria.Core.Device.Model.Device;

namespace Brireria.Bll.Device.QuickConfig.Handlers
{
    /// <summary>
    /// 外围设备配置项
    /// </summary>
    public class PeripheralConfigItem : IConfigItem
    {
        /// <summary>
        /// A fixed key under which this item's data is stored.
        /// </summary>
        public string JsonKey
        {
            get { return "peripheral"; }
        }

        /// <summary>
        /// 功能延时时间
        /// </summary>
        public Brireria.Core.Device.Control.Power.Model.FunctionDelayTime? FunctionDelayTime { get; set; }

        /// <summary>
        /// 插功率信息
        /// </summary>
        public Brireria.Core.Device.Control.Power.Model.FunPowerInfo? FunPowerInfo { get; set; }

        /// <summary>
        /// MFN 传感器列表
        /// </summary>
        public List<Brireria.Core.Device.Control.ExternalDevice.Model.MFNSensorList>? MFNSensorList { get; set; }

        /// <summary>
        /// RF 配置信息
        /// </summary>
        public Brireria.Core.Device.Control.TimeManager.Model.RFManageInfo? RfConfig { get; set; }

        /// <summary>
        /// 传感器清单
        /// </summary>
        public Brireria.Core.Device.Control.ExternalDevice.Model.SensorList? SensorList { get; set; }

        /// <summary>
        /// 传感器供应商
        /// </summary>
        public string? SelectedSensorVendor { get; set; }

        /// <summary>
        /// 是否需要上传传感器配置
        /// </summary>
        public bool NeedUploadSensorConfig { get; set; }

        public bool CanExport(DeviceModel device)
        {
            return true;
        }

        public bool CanImport(DeviceModel device)
        {
            return true;
        }
    }
}
