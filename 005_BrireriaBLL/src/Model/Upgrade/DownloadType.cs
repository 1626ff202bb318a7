namespace Brireria.Bll.Model.Upgrade;

/// <summary>
/// 传输文件状态
/// </summary>
public enum DownloadType
{
    /// <summary>
    /// File transfer state; Transferring is 0, the default value.
    /// </summary>
    Transferring,
    Failed,
    Success
}
