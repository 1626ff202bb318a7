namespace Brireria.Core.Device.WebSocketChannel.Model.Network;

/// <summary>
/// wifi 状态枚举状态
/// </summary>
public enum WifiConnectState
{

    /// <summary>
    /// Zero is the value of an unset field, so an unfilled state reads as this member and not as a
    /// success or failure.
    /// </summary>
    WIFI_CONNECT_STATE = 0,
    WIFI_CONNECT_STATE_SUCCESS = 1,//连接wifi成功
    WIFI_CONNECT_STATE_FAILED = 2, //连接wifi失败


    WIFI_DISCONNECT_STATE_SUCCESS = 3,//断开wifi成功
    WIFI_DISCONNECT_STATE_FAILED = 4, //断开wifi失败

    WIFI_CONNECT_PWD_ERROR = 5, //密码错误
}
