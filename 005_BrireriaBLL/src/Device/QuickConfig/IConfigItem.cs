using brireria.Core.Device.Model.Device;

namespace Brireria.Bll.Device.QuickConfig;

/// <summary>
/// 快捷配置项
/// </summary>
public interface IConfigItem
{
    /// <summary>
    /// 配置文件中的键
    /// </summary>
    string JsonKey { get; }

    /// <summary>
    /// 设备是否可导出此配置项
    /// </summary>
    bool CanExport(DeviceModel device);

    /// <summary>
    /// 设备是否可导入此配置项
    /// </summary>
    bool CanImport(DeviceModel device);
}
