namespace Brireria.Bll.ProgramScheduleCommon;

/// <summary>
/// 导入节目包进度状态
/// </summary>
public enum ProgressStatus
{
    /// <summary>
    /// 转码中
    /// </summary>
    Transcoding,
    /// <summary>
    /// 协议处理中
    /// </summary>
    ProtocolProcessing,
    /// <summary>
    /// 媒体拷贝中
    /// </summary>
    MediaCopy,
    /// <summary>
    /// 完成
    /// </summary>
    Finish,
    /// <summary>
    /// 失败
    /// </summary>
    Failed,
}
