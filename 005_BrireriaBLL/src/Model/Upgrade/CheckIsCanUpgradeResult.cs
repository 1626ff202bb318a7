namespace Brireria.Bll.Model.Upgrade;

/// <summary>
/// 能否升级的检查结果
/// </summary>
public enum CheckIsCanUpgradeResult
{
    /// <summary>
    /// 可以升级
    /// </summary>
    Can,
    /// <summary>
    /// 产品不支持
    /// </summary>
    ProductNotSupported,
    /// <summary>
    /// 版本过低
    /// </summary>
    VersionLower,
    /// <summary>
    /// 可行性校验出错
    /// </summary>
    FeasibilityVerificationError,
    /// <summary>
    /// 存储空间不足
    /// </summary>
    InsufficientStorageSpace,
    /// <summary>
    /// 空
    /// </summary>
    None,
    /// <summary>
    /// 存储目录访问检查失败
    /// </summary>
    StorageDirectoryAccessCheckFailed,
    /// <summary>
    /// 校验失败（如升级方式不对）
    /// </summary>
    Failed,
    /// <summary>
    /// 需要先升级到过渡版本
    /// </summary>
    NeedUpgradeTransitionalVersion,
    /// <summary>
    /// 重复升级
    /// </summary>
    Repeat,
    /// <summary>
    /// 限制升级
    /// </summary>
    Restricted,
}
