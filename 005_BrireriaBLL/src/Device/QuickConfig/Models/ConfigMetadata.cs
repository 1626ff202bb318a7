namespace Brireria.Bll.Device.QuickConfig.Models
{
    /// <summary>
    /// 快速配置包的元数据（metadata.json，不加密，导入时先读取）
    /// </summary>
    public class ConfigMetadata
    {
        /// <summary>
        /// 导出设备的SN
        /// </summary>
        public string DeviceSn { get; set; } = string.Empty;

        /// <summary>
        /// 导出设备的型号（产品名）
        /// </summary>
        public string DeviceModel { get; set; } = string.Empty;

        /// <summary>
        /// 导出设备的型号ID
        /// </summary>
        public int ModelId { get; set; }

        /// <summary>
        /// 导出设备的固件版本
        /// </summary>
        public string DeviceVersion { get; set; } = string.Empty;

        /// <summary>
        /// 导出时间
        /// </summary>
        public string ExportTime { get; set; } = string.Empty;

        /// <summary>
        /// 配置包格式版本
        /// </summary>
        public string ConfigVersion { get; set; } = string.Empty;

        /// <summary>
        /// 配置项 jsonKey → 包内文件名
        /// </summary>
        public Dictionary<string, string> FileMappings { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// 配置项 jsonKey → 配置文件版本
        /// </summary>
        public Dictionary<string, string> FileVersions { get; set; } = new Dictionary<string, string>();
    }
}
