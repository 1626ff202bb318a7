namespace Brireria.Bll.Model.Upgrade;

/// <summary>
/// 设备升级状态值
/// </summary>
public enum UpgradeState
{
    /// <summary>
    /// 未开始
    /// </summary>
    NotStart,
    /// <summary>
    /// 排队等待中
    /// </summary>
    Waiting,
    /// <summary>
    /// 正在下载
    /// </summary>
    DownLoading,
    /// <summary>
    /// 下载失败
    /// </summary>
    DownLoadFailed,
    /// <summary>
    /// 设备端正在下载执行包
    /// </summary>
    DeviceDownloading,
    /// <summary>
    /// 设备端下载执行包失败
    /// </summary>
    DeviceDownloadFailed,
    /// <summary>
    /// 正在传输
    /// </summary>
    Transferring,
    /// <summary>
    /// 传输失败
    /// </summary>
    TransferFailed,
    /// <summary>
    /// 正在升级
    /// </summary>
    Upgrading,
    /// <summary>
    /// OTA升级中
    /// </summary>
    OtaUpgrading,
    /// <summary>
    /// 发送升级命令失败
    /// </summary>
    SendUpgradeCommandFailed,
    /// <summary>
    /// 发送OTA升级命令失败
    /// </summary>
    SendOtaUpgradeCommandFailed,
    /// <summary>
    /// 获取OTA升级状态失败
    /// </summary>
    GetOTAUpgradeStateFailed,
    /// <summary>
    /// 正在重启设备
    /// </summary>
    Restarting,
    /// <summary>
    /// 升级失败
    /// </summary>
    UpgradeFailed,
    /// <summary>
    /// 升级成功
    /// </summary>
    UpgradeSuccessed,
    /// <summary>
    /// 未知失败
    /// </summary>
    UnknownFailed,
    /// <summary>
    /// 已经开始执行
    /// </summary>
    Started,
    /// <summary>
    /// 传输完成
    /// </summary>
    TransferCompleted,
    /// <summary>
    /// 失败升级中
    /// </summary>
    FailUpgrading
}
