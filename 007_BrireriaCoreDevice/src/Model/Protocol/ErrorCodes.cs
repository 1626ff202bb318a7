namespace brireria.Core.Device.Model.Protocol;

/// <summary>
/// 客户端侧的错误码
/// </summary>
public static class ErrorCodes
{
    /// <summary>
    /// 设备应答无法识别（网关成功，但应答内容不是期望的指令应答）
    /// </summary>
    public const int DEVICE_RESPONSE_CODE_NOT_RECOGNIZED = -1003;
}
