namespace Brireria.Bll.Device;

/// <summary>
/// 截图处理状态
/// </summary>
public enum ScreenShotProcessState
{
    /// <summary>
    /// 成功
    /// </summary>
    Success,
    /// <summary>
    /// 失败
    /// </summary>
    Failed,
    /// <summary>
    /// 处理中
    /// </summary>
    Processing,
    /// <summary>
    /// 空
    /// </summary>
    None,
}

/// <summary>
/// 画面截取状态
/// </summary>
public enum ScreenShotState
{
    /// <summary>
    /// 未显示
    /// </summary>
    UnDisplay,
    /// <summary>
    /// 空
    /// </summary>
    None,
    /// <summary>
    /// 离线
    /// </summary>
    Offline,
    /// <summary>
    /// 未登录
    /// </summary>
    LogOut,
    /// <summary>
    /// 版本低
    /// </summary>
    VersionLow,
    /// <summary>
    /// 外部信号源
    /// </summary>
    OutsideSource,
    /// <summary>
    /// 无节目
    /// </summary>
    NoProgramPlay,
    /// <summary>
    /// Screenshot available; ManualScreenShot follows it, so ordinal order matters if stored or
    /// compared numerically.
    /// </summary>
    ScreenShot,
    /// <summary>
    /// 手动截图
    /// </summary>
    ManualScreenShot,
}
