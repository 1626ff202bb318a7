namespace brireria.Core.Device.Model.Publish.Enum;

/// <summary>
/// 播放方案类型
/// </summary>
public enum SolutionType
{
    /// <summary>
    /// StringEnumConverter in TransferSolutionlData sends these as names, so renaming a member
    /// changes the value sent.
    /// </summary>
    OwnSolution,
    SolutionNoText,
    AUTO_RECOVERY
}
