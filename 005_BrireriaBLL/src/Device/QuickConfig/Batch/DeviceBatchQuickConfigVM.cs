namespace Brireria.Bll.Device.QuickConfig.Batch;

/// <summary>
/// 批量快捷配置状态
/// </summary>
public enum BatchQuickConfigDeviceTaskState
{
    /// <summary>
    /// Per-device state; PreCheckFailed pairs with a BatchQuickConfigPreCheckFailure reason, which
    /// is None for other states.
    /// </summary>
    Pending,
    Importing,
    Success,
    PreCheckFailed,
    ImportFailed,
    Cancelled,
    NotStarted
}

/// <summary>
/// 批量快捷配置预检查失败类型
/// </summary>
public enum BatchQuickConfigPreCheckFailure
{
    /// <summary>
    /// 无失败
    /// </summary>
    None,
    /// <summary>
    /// 离线
    /// </summary>
    Offline,
    /// <summary>
    /// 设备未登录
    /// </summary>
    NotLoggedIn,
    /// <summary>
    /// 机型不匹配（设备类型不匹配）
    /// </summary>
    ModelMismatch,
    /// <summary>
    /// 源设备对此配置项不支持
    /// </summary>
    Unsupported,
    /// <summary>
    /// 版本过低
    /// </summary>
    FirmwareTooLow
}
