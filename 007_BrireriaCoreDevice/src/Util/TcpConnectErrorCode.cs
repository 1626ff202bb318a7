namespace Brireria.Core.Device.Util;

/// <summary>
/// tcp长连接错误描述
/// </summary>
public enum TcpConnectErrorCode
{
    /// <summary>
    /// 连接成功
    /// </summary>
    Success,
    /// <summary>
    /// 失败
    /// </summary>
    Failed,
    /// <summary>
    /// 断开连接
    /// </summary>
    Disconnect,

    /// <summary>
    /// Default comes after the real outcomes, so its value is 3 and the numbers of Success, Failed
    /// and Disconnect stay unchanged.
    /// </summary>
    Default,
}
