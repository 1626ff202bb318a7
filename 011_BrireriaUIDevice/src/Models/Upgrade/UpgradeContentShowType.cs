namespace Brireria.UI.Device.Models.Upgrade;

/// <summary>
/// 升级页内容区显示的状态
/// </summary>
public enum UpgradeContentShowType
{
    /// <summary>
    /// 显示设备列表
    /// </summary>
    None,

    /// <summary>
    /// 检查中
    /// </summary>
    Loading,

    /// <summary>
    /// 已是最新版本
    /// </summary>
    UpToDate,

    /// <summary>
    /// 无网络
    /// </summary>
    NotNetwork,

    /// <summary>
    /// 上传升级包
    /// </summary>
    UploadPackage,
}
