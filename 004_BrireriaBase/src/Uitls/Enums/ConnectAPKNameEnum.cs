namespace Brireria.Base.Uitls.Enums;
/// <summary>
/// 设备连接中两个APK的枚举
/// </summary>
public enum ConnectAPKNameEnum
{
    /// <summary>
    /// ScreenService
    /// </summary>
    ScreenService = 0,
    /// <summary>
    /// SystemSetting
    /// </summary>
    SystemSetting = 1,
    /// <summary>
    /// Player
    /// </summary>
    Player = 2
}
