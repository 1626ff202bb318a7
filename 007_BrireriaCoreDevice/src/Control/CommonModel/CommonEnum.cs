namespace brireria.Core.Device.Control.CommonModel;

/// <summary>
/// 控制协议公共枚举
/// </summary>
public static class CommonEnum
{
    /// <summary>
    /// 调节模式：手动、自动、定时
    /// </summary>
    public enum AdjustModel
    {
        MANUALLY,
        AUTO,
        TIMES
    }

    /// <summary>
    /// 屏幕状态：正常、黑屏、关屏
    /// </summary>
    public enum StatusModel
    {
        NORMAL,
        BLACK,
        BLANK
    }

    /// <summary>
    /// 执行模块类型
    /// </summary>
    public enum ModuleType
    {
        REBOOT
    }

    /// <summary>
    /// 请求端类型
    /// </summary>
    public enum PlatFormType
    {
        Nova_PlatForm = 0,
        Management = 1,
        Host_PlatFrom = 2
    }

    /// <summary>
    /// 平台设备类型
    /// </summary>
    public enum PlatForm
    {
        MobileTerminal = 0,
        ComputerTerminal = 1,
        PC = 2
    }
}
