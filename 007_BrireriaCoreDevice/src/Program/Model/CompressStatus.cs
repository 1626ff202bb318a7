namespace Brireria.Core.Device.Program.Model;

/// <summary>
/// 压缩状态枚举
/// </summary>
public enum CompressStatus
{
    /// <summary>
    /// 压缩中
    /// </summary>
    COMPRESSING = 0,

    /// <summary>
    /// 压缩完成
    /// </summary>
    COMPLETED = 1,

    /// <summary>
    /// 压缩失败
    /// </summary>
    FAILED = 2
}
