/*
 * Runs one quick-config import against many devices at once. RunAsync starts a ProcessDeviceAsync
 * task for every device and awaits them all, and the caller's SemaphoreSlim limits how many
 * devices import at the same time. Each device goes through a cancellation check, a pre-check, a
 * wait for a slot (Pending is reported only if it has to queue), the import with inline item
 * progress, and a final report, and then it releases its slot. Each outcome reaches the caller
 * only through onProgress, and exceptions inside a device's processing are turned into Cancelled
 * or ImportFailed reports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Brireria.Base.Log;
using Brireria.Bll.Device.QuickConfig.Models;
using brireria.Core.Device.Model.Device;

namespace Brireria.Bll.Device.QuickConfig.Batch
{
    /// <summary>
    /// 批量快速配置导入执行器（不依赖任何 UI 类型）
    /// </summary>
    public sealed class BatchQuickConfigImportExecutor
    {
        /// <summary>最大并行设备数</summary>
        public const int MaxParallelDeviceCount = 5;

        /// <summary>单次批量任务允许的设备数上限</summary>
        public const int MaxBatchDeviceCount = 200;

        /// <summary>
        /// 并行对所选设备执行导入；每台设备先预检再排队/占用并行槽执行 <see cref="QuickConfigDeviceImportSession.ImportAllAsync"/>。
        /// </summary>
        public async Task RunAsync(
            QuickConfigImportWorkspace workspace,
            IReadOnlyList<DeviceModel> devices,
            IReadOnlyList<string> selectedJsonKeys,
            SemaphoreSlim parallelSemaphore,
            Action<BatchQuickConfigDeviceProgress> onProgress,
            Func<DeviceModel, CancellationToken> tokenSelector)
        {
            // A null or empty list returns before the size and semaphore checks, so a null
            // semaphore goes unnoticed when there are no devices.
            if (devices == null || devices.Count == 0)
            {
                return;
            }

            // For example, 201 devices throw before any device task starts, and exactly 200 are
            // accepted.
            if (devices.Count > MaxBatchDeviceCount)
            {
                throw new ArgumentException(
                    $"批量快速配置单次最多支持 {MaxBatchDeviceCount} 台设备，当前 {devices.Count} 台",
                    nameof(devices));
            }

            ArgumentNullException.ThrowIfNull(parallelSemaphore);

            // tokenSelector is called once per device while WhenAll enumerates the Select, so each
            // device can have its own cancellation source. Each task runs synchronously up to its
            // first real await, so early reports can arrive on the calling thread.
            await Task.WhenAll(
                devices.Select(device =>
                    ProcessDeviceAsync(
                        device,
                        workspace,
                        selectedJsonKeys,
                        parallelSemaphore,
                        onProgress,
                        tokenSelector(device)))).ConfigureAwait(false);
        }

        /// <summary>
        /// Each device reports one final state: Cancelled, PreCheckFailed, Success or
        /// ImportFailed. Pending shows only when the device had to wait for a slot.
        /// </summary>
        private static async Task ProcessDeviceAsync(
            DeviceModel device,
            QuickConfigImportWorkspace workspace,
            IReadOnlyList<string> selectedJsonKeys,
            SemaphoreSlim semaphore,
            Action<BatchQuickConfigDeviceProgress> onProgress,
            CancellationToken cancellationToken)
        {
            try
            {
                // A device whose token is already cancelled reports Cancelled without running the
                // pre-check or taking a slot.
                if (cancellationToken.IsCancellationRequested)
                {
                    Report(onProgress, device, BatchQuickConfigDeviceTaskState.Cancelled);
                    return;
                }

                // The pre-check reads only cached device state. A failure is reported with its
                // resource key as StatusMessage and never takes a slot.
                var preCheckFailure = BatchQuickConfigPreCheck.Validate(device, workspace.Metadata);
                if (preCheckFailure != BatchQuickConfigPreCheckFailure.None)
                {
                    Report(
                        onProgress,
                        device,
                        BatchQuickConfigDeviceTaskState.PreCheckFailed,
                        BatchQuickConfigPreCheck.GetResourceKey(preCheckFailure));
                    return;
                }

                var acquired = await WaitForParallelSlotAsync(
                    semaphore,
                    cancellationToken,
                    () => Report(onProgress, device, BatchQuickConfigDeviceTaskState.Pending)).ConfigureAwait(false);

                // A false result means the wait was cancelled or the semaphore was disposed, and
                // no slot is held, so nothing is released.
                if (!acquired)
                {
                    Report(onProgress, device, BatchQuickConfigDeviceTaskState.Cancelled);
                    return;
                }

                // This try starts only after a slot is acquired, so the finally releases exactly
                // the slots that were taken.
                try
                {
                    // Cancellation that arrives between getting the slot and starting work throws
                    // here. The finally frees the slot and the outer handler reports Cancelled.
                    cancellationToken.ThrowIfCancellationRequested();
                    // The first Importing report carries ProgressCurrent 0 and ProgressTotal equal
                    // to the number of selected keys.
                    Report(onProgress, device, BatchQuickConfigDeviceTaskState.Importing,
                        progressTotal: selectedJsonKeys.Count);

                    var session = new QuickConfigDeviceImportSession(device);
                    // Reported on the importing thread, so no item report can come after the final report.
                    var progress = new InlineProgress<ConfigProgressInfo>(info =>
                        Report(
                            onProgress,
                            device,
                            BatchQuickConfigDeviceTaskState.Importing,
                            statusMessage: null,
                            progressCurrent: info.CurrentIndex,
                            progressTotal: info.TotalCount));

                    List<ImportResult> importResults = await session
                        .ImportAllAsync(workspace, selectedJsonKeys, progress, cancellationToken)
                        .ConfigureAwait(false);

                    // Success requires every result and every sub-item to succeed. For example, a
                    // result with IsSuccess true but one failed sub-item makes the device
                    // ImportFailed. An empty result list counts as Success.
                    var importOverallSuccess = importResults.Any(r =>
                        !r.IsSuccess || (r.SubItemResults?.Any(sr => !sr.IsSuccess) ?? false)) == false;

                    // The final report sets current and total to the selected key count, whatever
                    // the last item report showed.
                    Report(
                        onProgress,
                        device,
                        importOverallSuccess
                            ? BatchQuickConfigDeviceTaskState.Success
                            : BatchQuickConfigDeviceTaskState.ImportFailed,
                        progressCurrent: selectedJsonKeys.Count,
                        progressTotal: selectedJsonKeys.Count,
                        importResults: importResults);
                }
                finally
                {
                    SafeRelease(semaphore);
                }
            }
            catch (OperationCanceledException)
            {
                // Reached for cancellation thrown by the import itself or by the check after the
                // slot was acquired.
                Report(onProgress, device, BatchQuickConfigDeviceTaskState.Cancelled);
            }
            catch (ObjectDisposedException)
            {
                // Reached when the semaphore or another disposed object is used during processing.
                // It is reported as a cancellation, not a failure.
                Report(onProgress, device, BatchQuickConfigDeviceTaskState.Cancelled);
            }
            catch (Exception ex)
            {
                // Any other exception is logged with the device serial number, and its raw message
                // becomes the StatusMessage of an ImportFailed report.
                NLogHelper.LogError($"批量快速配置导入异常，设备 {device.Sn}：{ex}");
                Report(
                    onProgress,
                    device,
                    BatchQuickConfigDeviceTaskState.ImportFailed,
                    statusMessage: ex.Message);
            }
        }

        /// <summary>
        /// Tries a zero-timeout wait first, so onQueued, and with it the Pending report, fires only
        /// when no slot is free. A true result means the caller now holds a slot and must release
        /// it. Cancellation, including a token already cancelled on entry, or disposal of the
        /// semaphore gives false.
        /// </summary>
        private static async Task<bool> WaitForParallelSlotAsync(
            SemaphoreSlim semaphore,
            CancellationToken cancellationToken,
            Action onQueued)
        {
            try
            {
                if (await semaphore.WaitAsync(0, cancellationToken).ConfigureAwait(false))
                {
                    return true;
                }

                onQueued?.Invoke();
                await semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
                return true;
            }
            catch (OperationCanceledException)
            {
                return false;
            }
            catch (ObjectDisposedException)
            {
                return false;
            }
        }

        /// <summary>
        /// Keeps a disposed semaphore from throwing out of the finally and replacing the device's
        /// outcome.
        /// </summary>
        private static void SafeRelease(SemaphoreSlim semaphore)
        {
            try
            {
                semaphore.Release();
            }
            catch (ObjectDisposedException)
            {
                // SemaphoreSlim 已释放时忽略
            }
        }

        /// <summary>
        /// Calls the callback directly inside Report, with no captured synchronization context and
        /// no queuing as System.Progress&lt;T&gt; would add.
        /// </summary>
        private sealed class InlineProgress<T>(Action<T> report) : IProgress<T>
        {
            public void Report(T value) => report(value);
        }

        /// <summary>
        /// Builds a new payload for every call and invokes onProgress synchronously. Devices run
        /// concurrently after their awaits, so the callback may be called from several threads at
        /// once.
        /// </summary>
        private static void Report(
            Action<BatchQuickConfigDeviceProgress> onProgress,
            DeviceModel device,
            BatchQuickConfigDeviceTaskState state,
            string statusMessage = null,
            int progressCurrent = 0,
            int progressTotal = 0,
            IReadOnlyList<ImportResult> importResults = null)
        {
            onProgress(new BatchQuickConfigDeviceProgress
            {
                Device = device,
                State = state,
                StatusMessage = statusMessage,
                ProgressCurrent = progressCurrent,
                ProgressTotal = progressTotal,
                ImportResults = importResults,
            });
        }
    }
}
