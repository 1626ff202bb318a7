using Brireria.Core.Device.Control.ServerConfig.Model;
using Brireria.Core.Device.Model.Device;

namespace Brireria.Bll.Device.QuickConfig.Handlers
{
    /// <summary>
    /// 云服务器配置项（包含 Calrano 和 Care 两个子项），用于统一导出文件格式
    /// </summary>
    public class CloudServerConfigItem : IConfigItem
    {
        /// <summary>
        /// 配置项的JsonKey
        /// </summary>
        public string JsonKey => "cloudServer";

        /// <summary>
        /// Vnnox配置模型
        /// </summary>
        public CalranoConfigModel? CalranoConfig { get; set; }

        /// <summary>
        /// Care配置模型
        /// </summary>
        public CareConfigInfo? CareConfig { get; set; }

        /// <summary>
        /// 检查设备是否可以导出
        /// </summary>
        public bool CanExport(DeviceModel device)
        {
            // Both checks return true for every device, so this item is never filtered out by
            // device capability.
            return true;
        }

        /// <summary>
        /// 检查设备是否可以导入
        /// </summary>
        public bool CanImport(DeviceModel device)
        {
            return true;
        }
    }
}
