namespace Brireria.Bll.ProgramScheduleCommon;

/// <summary>
/// 导入失败类型
/// </summary>
public enum ImportErrorCode
{
    /// <summary>
    /// 成功
    /// </summary>
    Success,
    /// <summary>
    /// 长期不可用
    /// </summary>
    NotPermanentlyValid,
    /// <summary>
    /// 磁盘空间不足
    /// </summary>
    SpaceNotEnough,
}
