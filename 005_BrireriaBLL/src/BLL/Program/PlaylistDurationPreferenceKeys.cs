namespace BLL.Program;

/// <summary>
/// 节目单时长相关的偏好键
/// ReSharper disable once InconsistentNaming
/// </summary>
public static class PlaylistDurationPreferenceKeys
{
    /// <summary>
    /// 时长回填任务是否已执行，用于一次性回填
    /// </summary>
    public const string BackfillDone = "PlaylistTotalDurationBackfillDone";
}
