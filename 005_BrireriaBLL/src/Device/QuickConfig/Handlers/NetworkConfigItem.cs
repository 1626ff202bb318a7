using Brireria.Base.Log;
using brireria.Core.Device.Control.NetWork;
using Brireria.Bll.Device.QuickConfig.Models;
using Brireria.Base.Utils.Helper;
using Newtonsoft.Json;
using brireria.Core.Device;
using brireria.Core.Device.Model.Device;

namespace Brireria.Bll.Device.QuickConfig.Handlers
{
    /// <summary>
    /// 网络配置项
    /// </summary>
    public class NetworkConfigItem : IConfigItem
    {
        /// <summary>JSON序列化键</summary>
        public string JsonKey => "network";

        /// <summary>WiFi状态</summary>
        public WifiState? WifiState { get; set; }

        /// <summary>WiFi列表</summary>
        public WifiDescriptionList? WifiList { get; set; }

        /// <summary>AP状态</summary>
        public APStatu ApStatu { get; set; }

        /// <summary>WiFi配置文件路径</summary>
        public string? WifiConfigFilePath { get; set; }

        /// <summary>是否可以导出</summary>
        public bool CanExport(DeviceModel device)
        {
            // 网络配置对所有设备支持导出
            return true;
        }

        /// <summary>是否可以导入</summary>
        public bool CanImport(DeviceModel device)
        {
            // 网络配置对所有设备支持导入
            return true;
        }
    }
}
