namespace Brireria.Bll.DisplayEcho;

/// <summary>
/// 媒体显示状态
/// </summary>
public enum MediaDisplayState
{
    /// <summary>
    /// 主界面中的推送截图
    /// </summary>
    MainDisplay,
    /// <summary>
    /// 小窗模式的推送截图
    /// </summary>
    SmallDisplay,
    /// <summary>
    /// 监看截图
    /// </summary>
    DisplayInDeviceControl,
}
