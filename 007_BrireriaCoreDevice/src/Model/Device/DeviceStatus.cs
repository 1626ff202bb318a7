namespace brireria.Core.Device.Model.Device;

/// <summary>
/// 设备状态
/// </summary>
public enum DeviceStatus
{
    /// <summary>
    /// 离线
    /// </summary>
    Offline,

    /// <summary>
    /// 在线未登录
    /// </summary>
    OnlineNotLogged,

    /// <summary>
    /// 在线已登录
    /// </summary>
    OnlineLogged,

    /// <summary>
    /// IP未设置（UDP可见、网络不可达）
    /// </summary>
    IPNotSet,

    /// <summary>
    /// IP冲突
    /// </summary>
    IPConflict,

    /// <summary>
    /// 获取IP中
    /// </summary>
    IpWaiting,

    /// <summary>
    /// 连接断开
    /// </summary>
    Disconnected,

    /// <summary>
    /// 无效（离线日志标记）
    /// </summary>
    INVALID
}
