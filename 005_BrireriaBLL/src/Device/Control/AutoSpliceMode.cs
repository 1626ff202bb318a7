namespace Brireria.Bll.Device.Control;

/// <summary>
/// 自动拼接模式
/// </summary>
public static class AutoSpliceMode
{
    /// <summary>
    /// 关闭
    /// </summary>
    public const int Close = 0;

    /// <summary>
    /// 自动
    /// </summary>
    public const int Auto = 1;

    /// <summary>
    /// 自适应
    /// </summary>
    public const int Adaptive = 2;
}
