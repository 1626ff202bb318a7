/*
 * Immutable snapshot of one device's batch-import state, built fresh by the import executor for
 * each state change and handed to the caller's progress callback.
 */
using System.Collections.Generic;
using Brireria.Bll.Device.QuickConfig.Models;
using brireria.Core.Device.Model.Device;

namespace Brireria.Bll.Device.QuickConfig.Batch
{
    /// <summary>
    /// 批量导入进度载荷（View 层正式字段名）
    /// </summary>
    public sealed class BatchQuickConfigDeviceProgress
    {
        public required DeviceModel Device { get; init; }
        public BatchQuickConfigDeviceTaskState State { get; init; }
        /// <summary>
        /// Holds a resource key for PreCheckFailed, the exception message for an unexpected import
        /// failure, and null for the other reports.
        /// </summary>
        public string? StatusMessage { get; init; }
        /// <summary>当前已处理的配置项数量（0..ProgressTotal）</summary>
        public int ProgressCurrent { get; init; }

        /// <summary>选中配置项总数（分母）</summary>
        public int ProgressTotal { get; init; }

        /// <summary>本设备各配置项的导入结果（导入完成后填充）</summary>
        public IReadOnlyList<ImportResult>? ImportResults { get; init; }
    }
}
