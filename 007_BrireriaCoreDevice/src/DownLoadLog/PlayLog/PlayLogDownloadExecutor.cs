/*
 * Runs a play-log export task for one device. It loads the stored task record, deserializes its
 * DownloadModel and resolves the device, then drives PlayLogDownloadService through an optional
 * range prefetch and the per-day export. Every outcome goes to the onUpdateStatusProgress
 * callback, and exceptions are caught and reported as failures rather than thrown. On success, the
 * updated DownloadModel, which carries the final zip FileName, is written back into the task
 * record before Finished is reported.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Newtonsoft.Json;
using brireria.Core.Device;
using brireria.Core.Device.Model.Device;
using Brireria.Base.Log;
using Brireria.Base.Utils.Helper;
using Brireria.Base.Utils.Models;
using Brireria.Core.Device.DownLoadLog;
using Brireria.Core.TaskCenter;

namespace Brireria.Core.Device.DownLoadLog.PlayLog
{
    public class PlayLogDownloadExecutor : ITaskExecutor
    {
        /// <summary>
        /// Progress bands per status, handed to ITaskExecutor.CalculateOverallProgress. Only the
        /// Running band is used here, and the service already reports its per-day percentages on a
        /// 0–85 scale before ending at 100.
        /// </summary>
        private static readonly Dictionary<CustomTaskStatus, (double Start, double End)> _progressRanges =
            new()
            {
                { CustomTaskStatus.Waiting, (0, 0) },
                { CustomTaskStatus.Running, (0, 85) },
                { CustomTaskStatus.Paused, (85, 100) }
            };

        /// <summary>
        /// Blocks the calling thread until the export finishes, because ExecuteExportAsync is
        /// waited on with GetAwaiter().GetResult(). Any exception, including one thrown inside that
        /// export, lands in the catch below and is reported with the generic failure reason.
        /// </summary>
        public void ExecuteAsync(TaskMetadata task, Action<(CustomTaskStatus status, int percent, string msg)> onUpdateStatusProgress)
        {
            NLogHelper.LogInfo($"播放日志：执行器开始，TaskId: {task.TaskId}，DeviceSn: {task.DeviceSn}");
            try
            {
                // The task content, a serialized DownloadModel, is read from the database by task
                // id; a missing record fails the task at once.
                var customTask = TaskCenterDB.Instance.QueryTaskByGuid(task.TaskId);
                if (customTask == null)
                {
                    onUpdateStatusProgress?.Invoke((CustomTaskStatus.Failed, 0, GetFailedReason()));
                    return;
                }

                var downloadModel = JsonConvert.DeserializeObject<DownLoadLog.DownloadModel>(customTask.TaskContent);
                // Only PlayLog downloads are handled; a null model or any other DownloadType fails
                // instead of being exported.
                if (downloadModel == null || downloadModel.DownloadType != DownLoadLog.DownloadType.PlayLog)
                {
                    onUpdateStatusProgress?.Invoke((CustomTaskStatus.Failed, 0, GetFailedReason()));
                    return;
                }

                DeviceManager.Instance.QueryDeviceModelsBySn(task.DeviceSn, out var deviceModel);
                if (deviceModel == null)
                {
                    onUpdateStatusProgress?.Invoke((CustomTaskStatus.Failed, 0, GetFailedReason()));
                    return;
                }

                // Virtual devices finish at 100% without downloading or writing anything, and
                // without touching the task record.
                if (deviceModel.DeviceType == brireria.Core.Device.Model.Device.DeviceType.VirtualDevice)
                {
                    NLogHelper.LogInfo($"播放日志：演示模式跳过导出，TaskId: {task.TaskId}，设备SN: {deviceModel.Sn}");
                    onUpdateStatusProgress?.Invoke((CustomTaskStatus.Finished, 100, string.Empty));
                    return;
                }

                ExecuteExportAsync(task, downloadModel, deviceModel, onUpdateStatusProgress, task.Cts)
                    .GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                NLogHelper.LogError(LogModuleType.File, $"播放日志：执行器异常，TaskId: {task.TaskId}", ex);
                onUpdateStatusProgress?.Invoke((CustomTaskStatus.Failed, 0, GetFailedReason()));
            }
        }

        private async System.Threading.Tasks.Task ExecuteExportAsync(
            TaskMetadata task,
            DownLoadLog.DownloadModel downloadModel,
            DeviceModel deviceModel,
            Action<(CustomTaskStatus status, int percent, string msg)> onUpdateStatusProgress,
            CancellationTokenSource cts)
        {
            // With no CancellationTokenSource on the task, the export cannot be cancelled.
            var token = cts?.Token ?? CancellationToken.None;
            onUpdateStatusProgress?.Invoke((CustomTaskStatus.Running, 0, string.Empty));

            var dates = downloadModel.PlayLogDates ?? new List<string>();
            var baseUrl = downloadModel.PlayLogBaseUrl;

            // A range is prefetched only when no explicit dates were stored. The prefetch supplies
            // both the matching log names and the base URL, replacing the stored PlayLogBaseUrl.
            // When explicit dates exist, the stored base URL is used as is.
            if (dates.Count == 0 && downloadModel.PlayLogStartDate.HasValue && downloadModel.PlayLogEndDate.HasValue)
            {
                var preFetch = await PlayLogDownloadService.PrefetchLogsInRangeAsync(
                    deviceModel,
                    downloadModel.PlayLogStartDate.Value,
                    downloadModel.PlayLogEndDate.Value,
                    token).ConfigureAwait(false);
                // Prefetch statuses map to different messages: Empty and Timeout get their own
                // resource strings, while Failed or any other status falls through to the generic
                // reason.
                if (preFetch.Status == PlayLogPrefetchStatus.Empty)
                {
                    onUpdateStatusProgress?.Invoke((
                        CustomTaskStatus.Failed,
                        0,
                        ResourceDictionaryManager.GetResource("PlayLog_Empty")));
                    return;
                }

                if (preFetch.Status == PlayLogPrefetchStatus.Timeout)
                {
                    onUpdateStatusProgress?.Invoke((
                        CustomTaskStatus.Failed,
                        0,
                        ResourceDictionaryManager.GetResource("PlayLog_RequestTimeout")));
                    return;
                }

                if (preFetch.Status != PlayLogPrefetchStatus.Success)
                {
                    onUpdateStatusProgress?.Invoke((CustomTaskStatus.Failed, 0, GetFailedReason()));
                    return;
                }

                dates = preFetch.DatesInRange;
                baseUrl = preFetch.BaseUrl;
            }

            // Reached when the task stored no dates and also lacks a complete start/end range,
            // because a successful prefetch always returns at least one name.
            if (dates.Count == 0)
            {
                NLogHelper.LogWarn($"播放日志：任务无有效日期列表，TaskId: {task.TaskId}，设备SN: {deviceModel.Sn}");
                onUpdateStatusProgress?.Invoke((CustomTaskStatus.Failed, 0, ResourceDictionaryManager.GetResource("PlayLog_Empty")));
                return;
            }

            if (string.IsNullOrWhiteSpace(baseUrl))
            {
                NLogHelper.LogWarn($"播放日志：任务缺少 baseUrl，TaskId: {task.TaskId}，设备SN: {deviceModel.Sn}");
                onUpdateStatusProgress?.Invoke((CustomTaskStatus.Failed, 0, GetFailedReason()));
                return;
            }

            NLogHelper.LogInfo(
                $"播放日志：开始导出，TaskId: {task.TaskId}，设备SN: {deviceModel.Sn}，baseUrl: {baseUrl}，日期数: {dates.Count}");

            // The zip name is fixed here from the device alias and the current time. The service
            // and the persisted record then share this name; the service builds its own only if
            // this is still blank.
            if (string.IsNullOrWhiteSpace(downloadModel.FileName))
            {
                downloadModel.FileName = PlayLogDownloadService.BuildZipFileName(
                    deviceModel.AliasName ?? string.Empty,
                    DateTime.Now);
            }

            var service = new PlayLogDownloadService();
            var success = await service.ExecuteExportAsync(
                deviceModel,
                downloadModel,
                dates,
                baseUrl,
                token,
                percent =>
                {
                    // Service percentages (0–85 per finished day, then 100) are passed through
                    // CalculateOverallProgress with the Running band before being reported.
                    var progress = ITaskExecutor.CalculateOverallProgress(CustomTaskStatus.Running, percent, _progressRanges);
                    onUpdateStatusProgress?.Invoke((CustomTaskStatus.Running, (int)progress, string.Empty));
                }).ConfigureAwait(false);

            // Checked after the service returns, so a cancel that made the service return false is
            // reported with the cancel message. An OperationCanceledException thrown by the
            // service instead reaches the outer catch and gets the generic reason.
            if (token.IsCancellationRequested)
            {
                onUpdateStatusProgress?.Invoke((
                    CustomTaskStatus.Failed,
                    0,
                    ResourceDictionaryManager.GetResource("TaskCenter_Failed_DownLoadCancel")));
                return;
            }

            if (!success)
            {
                onUpdateStatusProgress?.Invoke((CustomTaskStatus.Failed, 0, GetFailedReason()));
                return;
            }

            // The service set FileName to the zip it actually wrote, so persisting the model
            // stores that name with the task. Prefetched dates and the base URL are not written
            // back.
            var serializeDatas = JsonConvert.SerializeObject(downloadModel);
            TaskCenterDB.Instance.ModifyTaskContentByID(task.TaskId, serializeDatas);

            onUpdateStatusProgress?.Invoke((CustomTaskStatus.Finished, 100, string.Empty));
        }

        /// <summary>
        /// Localized generic failure text, used by every failure path except the empty, timeout and
        /// cancel cases.
        /// </summary>
        private static string GetFailedReason()
        {
            return ResourceDictionaryManager.GetResource("PlayLog_DownloadFailed", "下载失败，请检查屏幕连接状态");
        }
    }
}
