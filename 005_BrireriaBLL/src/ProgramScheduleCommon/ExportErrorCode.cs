namespace Brireria.Bll.ProgramScheduleCommon;

/// <summary>
/// 导出失败类型
/// </summary>
public enum ExportErrorCode
{
    /// <summary>
    /// 成功
    /// </summary>
    Success,
    /// <summary>
    /// 磁盘空间不足
    /// </summary>
    SpaceNotEnough,
    /// <summary>
    /// 取消
    /// </summary>
    Cancel,
}
