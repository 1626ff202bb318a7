/*
 * Runs one log download for a task by calling DownLoadLog.DownLoadingLogNew with the task's id,
 * device serial number and cancellation source. It turns that call's two callbacks into status
 * updates for the task center. Stage progress becomes an overall percentage through a shared table
 * of per-stage ranges. The result callback becomes Success, or Failed with a localized reason
 * picked by result code. A flag shared between the result callback and the code after the call
 * lets a failure still be reported when the call returns false without having delivered a result.
 */
using Brireria.Base.Log;
using Brireria.Core.TaskCenter;
using Helper = Brireria.Base.Utils.Helper;

namespace Brireria.Core.Device.DownLoadLog
{
    /// <summary>
    /// 日志下载任务执行器
    /// </summary>
    public class DownLoadLogExecutor : ITaskExecutor
    {
        /// <summary>
        /// Start and end of each stage's share of the overall percentage: PrepareSend and Downing
        /// are both pinned at (0, 0), SendLoading covers 0–40 and Loading covers 40–100. The table
        /// is handed unchanged to ITaskExecutor.CalculateOverallProgress.
        /// </summary>
        private static readonly Dictionary<CustomTaskStatus, (double Start, double End)> _progressRanges =
    new Dictionary<CustomTaskStatus, (double, double)>
    {
        { CustomTaskStatus.PrepareSend, (0, 0) },
        { CustomTaskStatus.Downing, (0, 0) },
        { CustomTaskStatus.SendLoading, (0, 40) },
        { CustomTaskStatus.Loading, (40, 100) }
    };

        /// <summary>
        /// All reporting goes through onUpdateStatusProgress, which may be null; every invocation
        /// below is guarded with ?.Invoke.
        /// </summary>
        public void ExecuteAsync(TaskMetadata task, Action<(CustomTaskStatus taskStatus, int progress, string message)> onUpdateStatusProgress)
        {
            NLogHelper.LogInfo($"DownLoadLogExecutor task start {task.TaskId} of type {task.TaskType} TaskName {task.TaskName}...");
            // The result callback sets this as soon as it runs, whatever the outcome, so the
            // fallback after the call does not send a second final status.
            var hasReportedFailedReason = false;

            var item = new DownLoadLog();
            var flag = item.DownLoadingLogNew(task.TaskId, task.DeviceSn, task.Cts, progressCallback: (taskStatus, progress) =>
            {
                // Once cancellation is requested, stage updates are dropped, so the progress shown
                // stops moving.
                if (task.Cts.Token.IsCancellationRequested)
                {
                    return;
                }

                var progressAll = ITaskExecutor.CalculateOverallProgress(taskStatus, progress, _progressRanges);
                onUpdateStatusProgress?.Invoke((taskStatus, (int)progressAll, string.Empty));
            }, requestCallback: (resultData) =>
            {
                hasReportedFailedReason = true;
                // A null result counts as a failure and is reported with the generic unknown-error
                // text.
                if (resultData == null)
                {
                    onUpdateStatusProgress?.Invoke((CustomTaskStatus.Failed, 0, Helper.ResourceDictionaryManager.GetResource("Download_UnknownError", string.Empty)));
                    return;
                }

                if (resultData.IsSuccess)
                {
                    // A success that arrives after cancellation is only logged and no status is
                    // sent. Because the flag is already set, the fallback below stays silent too.
                    if (task.Cts.Token.IsCancellationRequested)
                    {
                        NLogHelper.LogInfo(LogModuleType.TaskCenter, $"DownLoadLogExecutor TaskId={task.TaskId} 已取消，忽略下载成功回调。");
                        return;
                    }

                    NLogHelper.LogInfo(LogModuleType.TaskCenter, $"DownLoadLogExecutor TaskId={task.TaskId} 执行成功。");
                    onUpdateStatusProgress?.Invoke((CustomTaskStatus.Success, 0, string.Empty));
                    return;
                }
                hasReportedFailedReason = true;

                // The raw reason is the first non-null of OriginalMessage, Data and Message. It is
                // passed to GetResource with each specific key, while codes not matched below use
                // the generic load-fail text without it.
                var raw = resultData.OriginalMessage ?? resultData.Data ?? resultData.Message ?? string.Empty;
                string ui;
                if (resultData.Code == -1005)
                {
                    ui = Helper.ResourceDictionaryManager.GetResource("Download_LocalWriteError", raw);
                }
                else if (resultData.Code == -1004
                    || resultData.Code == -1002
                    || resultData.Code == -998
                    || resultData.Code == -999)
                {
                    ui = Helper.ResourceDictionaryManager.GetResource("Download_NetworkError", raw);
                }
                else if (resultData.Code == -1006)
                {
                    ui = Helper.ResourceDictionaryManager.GetResource("Download_RemoteFileNotFound", raw);
                }
                else if (resultData.Code == -2001 || resultData.Code == -2002)
                {
                    ui = Helper.ResourceDictionaryManager.GetResource("Download_Unsupported", raw);
                }
                else
                {
                    ui = Helper.ResourceDictionaryManager.GetResource("Device_RightItemLogLoadFail");
                }

                NLogHelper.LogError(
                    LogModuleType.TaskCenter,
                    $"DownLoadLogExecutor TaskId={task.TaskId} 执行失败。Code={resultData.Code} RawReason={raw} UiReason={ui}");
                onUpdateStatusProgress?.Invoke((CustomTaskStatus.Failed, 0, ui));
            });
            // Reached when the download call returns false and no result callback has run; the
            // reason then depends on whether the token was cancelled.
            if (!flag && !hasReportedFailedReason)
            {
                NLogHelper.LogError(LogModuleType.TaskCenter, $"DownLoadLogExecutor task RunError {task.TaskId} of type {task.TaskType} TaskName {task.TaskName}...");
                if (!hasReportedFailedReason)
                {
                    var uiReason = task.Cts.Token.IsCancellationRequested
                        ? Helper.ResourceDictionaryManager.GetResource("TaskCenter_Failed_DownLoadCancel")
                        : Helper.ResourceDictionaryManager.GetResource("Device_RightItemLogLoadFail");
                    onUpdateStatusProgress?.Invoke((CustomTaskStatus.Failed, 0, uiReason));
                }
            }
        }
    }
}
