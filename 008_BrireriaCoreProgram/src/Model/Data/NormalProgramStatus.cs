namespace Brireria.Core.Program.Model.Data;

/// <summary>
/// 播单状态
/// </summary>
public enum NormalProgramStatus
{
    /// <summary>
    /// 暂停
    /// </summary>
    PAUSE,

    /// <summary>
    /// 停止
    /// </summary>
    STOP,

    /// <summary>
    /// 正常
    /// </summary>
    NORMAL
}
