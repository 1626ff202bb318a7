namespace Brireria.Core.Device.Util;

/// <summary>
/// 登录类型
/// </summary>
public enum LoginType
{
    /// <summary>
    /// 大屏端登录
    /// </summary>
    Screen,
    /// <summary>
    /// 平板登录
    /// </summary>
    Setting
}
