namespace brireria.Core.Device.Model.Device;

/// <summary>
/// 设备正在执行的动作（重启、升级等期间离线属预期）
/// </summary>
public enum DeviceAction
{
    /// <summary>
    /// None is the only member with no action in progress, so going offline is not expected then.
    /// </summary>
    None,
    Reboot,
    Reset,
    ScreenReboot,
    Upgrade,
    UpgradeReboot
}
