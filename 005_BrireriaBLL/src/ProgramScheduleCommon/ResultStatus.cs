namespace Brireria.Bll.ProgramScheduleCommon;

/// <summary>
/// 任务状态
/// </summary>
public enum ResultStatus
{
    /// <summary>
    /// 成功
    /// </summary>
    Success,
    /// <summary>
    /// 失败
    /// </summary>
    Failed,
    /// <summary>
    /// 取消
    /// </summary>
    Canceled,
}
