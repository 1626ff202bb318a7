/*
 * Sorts upgrade states into groups and defines the result payloads reported during an upgrade. The
 * extensions split UpgradeState into waiting (only NotStart), in progress and finished, and map
 * in-progress states to localized labels. The result classes carry a progress value, transfer byte
 * counts or an error code. The three predicates are separate lists, so a state in none of them
 * counts as neither waiting, upgrading nor complete.
 */
using Brireria.Base.Utils.Helper;
using Brireria.Core.Device.Model.Upgrade;

namespace Brireria.Bll.Model.Upgrade
{
    public static class UpgradeStateExtend
    {
        public static bool IsWaitUpgrade(this UpgradeState state)
        {
            return state == UpgradeState.NotStart;
        }

        public static bool IsUpgrading(this UpgradeState state)
        {
            // TransferCompleted is in this set, so a finished transfer still reads as upgrading;
            // Waiting also lands here, not in IsWaitUpgrade.
            return state == UpgradeState.Waiting
                || state == UpgradeState.DownLoading
                || state == UpgradeState.DeviceDownloading
                || state == UpgradeState.Transferring
                || state == UpgradeState.Upgrading
                || state == UpgradeState.OtaUpgrading
                || state == UpgradeState.Restarting
                || state == UpgradeState.TransferCompleted;
        }

        public static bool IsUpgradeComplete(this UpgradeState state)
        {
            // Failures and success both return true, so this only means the run has ended; check
            // for UpgradeSuccessed separately to learn the outcome.
            switch (state)
            {
                case UpgradeState.DownLoadFailed:
                case UpgradeState.DeviceDownloadFailed:
                case UpgradeState.TransferFailed:
                case UpgradeState.SendUpgradeCommandFailed:
                case UpgradeState.SendOtaUpgradeCommandFailed:
                case UpgradeState.GetOTAUpgradeStateFailed:
                case UpgradeState.UpgradeFailed:
                case UpgradeState.UpgradeSuccessed:
                case UpgradeState.UnknownFailed:
                case UpgradeState.Started:
                case UpgradeState.FailUpgrading:
                    return true;
                default:
                    return false;
            }
        }

        public static string ConvertToInterfaceDisplay(this UpgradeState upgradeState)
        {
            // Covers exactly the eight states IsUpgrading accepts, grouping device-side
            // downloading with downloading and TransferCompleted with upgrading; every other state
            // gives an empty string.
            return upgradeState switch
            {
                UpgradeState.DownLoading or UpgradeState.DeviceDownloading => ResourceDictionaryManager.GetResource("Upgrade_DownLoading"),
                UpgradeState.Upgrading or UpgradeState.OtaUpgrading or UpgradeState.TransferCompleted => ResourceDictionaryManager.GetResource("Upgrade_Upgrading"),
                UpgradeState.Transferring => ResourceDictionaryManager.GetResource("Upgrade_Transferring"),
                UpgradeState.Waiting => ResourceDictionaryManager.GetResource("Upgrade_Waiting"),
                UpgradeState.Restarting => ResourceDictionaryManager.GetResource("Upgrade_Restarting"),
                _ => string.Empty
            };
        }
    }

    /// <summary>
    /// 列表进度结果
    /// </summary>
    public class UpgradeProgress : BaseUpgradeResult
    {
        /// <summary>
        /// Stores the value as given; nothing here bounds it to a percentage range.
        /// </summary>
        public UpgradeProgress(long progress)
        {
            Progress = progress;
        }

        public long Progress { get; set; }
    }

    /// <summary>
    /// 传输进度结果
    /// </summary>
    public class TransferringResult : BaseUpgradeResult
    {
        /// <summary>
        /// A fraction done is TransferSize / TotalSize, and TotalSize may be zero, so a caller
        /// computing a percentage must guard the division.
        /// </summary>
        public TransferringResult(long totalSize, long transferSize) 
        {
            TotalSize = totalSize;
            TransferSize = transferSize;
        }

        /// <summary>
        /// 传输文件的总大小
        /// </summary>
        public long TotalSize { get; set; }

        /// <summary>
        /// 已传输的文件大小
        /// </summary>
        public long TransferSize { get; set; }
    }

    /// <summary>
    /// 更新失败结果
    /// </summary>
    public class UpgradeFailedResult : BaseUpgradeResult
    {
        /// <summary>
        /// Description defaults to null, so display code must be able to fall back on ErrorCode
        /// alone.
        /// </summary>
        public UpgradeFailedResult(int errorCode, string? description = null) 
        {
            ErrorCode = errorCode;
            Description = description;
        }

        public int ErrorCode { get; set; }
        public string? Description { get; set; }
    }
}
