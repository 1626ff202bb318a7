namespace Brireria.UI.Device.Models.Upgrade;

/// <summary>
/// 设备升级方式
/// </summary>
public enum UpgradeMethodType
{
    /// <summary>
    /// 本地升级
    /// </summary>
    LocalUpgrade,
    /// <summary>
    /// 在线升级
    /// </summary>
    OnLine,
    /// <summary>
    /// 本地降级
    /// </summary>
    LocalDegrade
}
