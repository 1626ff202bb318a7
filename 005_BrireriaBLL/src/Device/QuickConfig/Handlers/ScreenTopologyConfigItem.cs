using Newtonsoft.Json;
using Brireria.Core.Device.Control.ScreenConfig.Model;

namespace Brireria.Bll.Device.QuickConfig.Handlers
{
    /// <summary>
    /// 屏体拓扑配置信息
    /// </summary>
    public class ScreenTopologyConfigItem : IConfigItem
    {
        /// <summary>
        /// Key
        /// </summary>
        public string JsonKey => "screenTopology";

        /// <summary>
        /// 接收卡程序文件夹路径
        /// </summary>
        public string ReceiverCardFilePath { get; set; }

        /// <summary>
        /// 接收卡配置字节
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public byte[] ReceiverCardConfig { get; set; }

        /// <summary>
        /// 拓扑信息
        /// </summary>
        public ScreenConfigInfo TopologyConfig { get; set; }

        /// <summary>
        /// 备份端口信息
        /// </summary>
        public BackupPortsInfo BackupPortsInfo { get; set; }

        /// <summary>
        /// 是否支持导出
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public bool CanExport(brireria.Core.Device.Model.Device.DeviceModel device)
        {
            // Export is allowed for every device; the device argument is not consulted, so this
            // entry is always written into the saved setup under the "screenTopology" key.
            return true;
        }

        /// <summary>
        /// 是否支持导入
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public bool CanImport(brireria.Core.Device.Model.Device.DeviceModel device)
        {
            // Import is likewise allowed for every device regardless of the argument. When
            // ReceiverCardConfig is null it is left out of the JSON, so a loaded entry may carry
            // no receiver card settings.
            return true;
        }
    }
}
