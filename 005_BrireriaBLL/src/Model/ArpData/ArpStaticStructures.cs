namespace Brireria.Bll.Model.ArpData;

/// <summary>
/// 网络设置错误码
/// </summary>
public static class ArpNetworkErrorCode
{
    /// <summary>
    /// 成功
    /// </summary>
    public const int Success = 0;

    /// <summary>
    /// 一般失败
    /// </summary>
    public const int GeneralFailure = 5;

    /// <summary>
    /// 已锁定
    /// </summary>
    public const int Locked = 10;

    /// <summary>
    /// 缺少密码
    /// </summary>
    public const int MissingPassword = 11;

    /// <summary>
    /// 密码错误
    /// </summary>
    public const int PasswordError = 12;
}

/// <summary>
/// Nova 扩展协议命令码常量（从 nova.h 枚举迁移）
/// </summary>
public static class NovaCommandCode
{
    /// <summary>
    /// 扫描
    /// </summary>
    public const uint DeviceSearch = 0x00010001;

    /// <summary>
    /// 获取设备信息
    /// </summary>
    public const uint DeviceInfoGet = 0x00010002;

    /// <summary>
    /// 设置网络信息
    /// </summary>
    public const uint SetNetworkInfo = 0x00010003;
}
