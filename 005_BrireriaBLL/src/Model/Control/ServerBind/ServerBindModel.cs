namespace Brireria.Bll.Model.Control.ServerBind;

/// <summary>
/// 设备绑定状态
/// </summary>
public enum ServerBindingState
{
    /// <summary>
    /// 初始化绑定状态
    /// </summary>
    Init,
    /// <summary>
    /// 获取Token
    /// </summary>
    GetToken,
    /// <summary>
    /// 验证终端列表
    /// </summary>
    CheckPlayerName,
    /// <summary>
    /// 获取设备SN
    /// </summary>
    GetSN,
    /// <summary>
    /// 获取设备是否支持T卡
    /// </summary>
    CheckSupportTcard,
    /// <summary>
    /// 获取设备websocketurl
    /// </summary>
    GetWebSocketAddress,
    /// <summary>
    /// 建立websocket连接
    /// </summary>
    CreateWebSocket,
    /// <summary>
    /// 绑定
    /// </summary>
    Bind,
}

/// <summary>
/// 设备绑定状态返回值枚举
/// </summary>
public enum ServerBindingStatusCode
{
    /// <summary>
    /// 设备绑定成功
    /// </summary>
    Success = 0,

    /// <summary>
    /// 设备绑定失败，错误原因未知。
    /// 一般由断开WIFI或者断网等引起
    /// </summary>
    Error = 1,

    /// <summary>
    /// 设备绑定失败，因请求服务器超时
    /// </summary>
    Timeout = 4,

    /// <summary>
    /// 设备绑定失败，服务器返回400错误
    /// </summary>
    ServerError = 6,

    /// <summary>
    /// 未知错误
    /// </summary>
    OtherError = -1,

    /// <summary>
    /// 跳过绑定：配置已保存，待设备联网后自动绑定（与 ServerBindingCareStatusCode.Save 同值）
    /// </summary>
    Skip = 2,
}

/// <summary>
/// 全局设备绑定返回状态
/// </summary>
public enum ServerBindingCareStatusCode
{
    /// <summary>
    /// 设备绑定成功
    /// </summary>
    Success = 0,

    /// <summary>
    /// 设备绑定失败，错误原因未知。
    /// 一般由断开WIFI或者断网等引起
    /// </summary>
    Error = 1,

    /// <summary>
    /// 设备保存成功
    /// </summary>
    Save = 2,

    /// <summary>
    /// 设备绑定失败，因绑定时间超时（一次绑定最久5分钟）
    /// </summary>
    Timeout = 4,

    /// <summary>
    /// 设备绑定失败，服务器返回400错误
    /// </summary>
    ServerError = 5,
}

/// <summary>
/// 绑定过程信息
/// </summary>
public enum ServerCareCode
{
    /// <summary>
    /// Explicit codes 0 to 9; keep them fixed because they may be exchanged with devices or stored.
    /// Codes 6 to 9 name the failing binding step, separate from the ServerBindingStatusCode
    /// values, which skip 3 and 5, use 2 for a skipped (saved) bind and -1 for unknown;
    /// ServerBindingCareStatusCode reuses 0, 1, 2 and 4 but gives ServerError 5, not 6, so the two enums cannot be cast into each other.
    /// </summary>
    NotBind = 0,
    Checking = 1,
    Binding = 2,
    BeBind = 3,
    Saved = 4,
    BindFail = 5,
    GetWebSocketFail = 6,
    CreateWebSocketFail = 7,
    GetMacFail = 8,
    GetScreenFail = 9,
}
