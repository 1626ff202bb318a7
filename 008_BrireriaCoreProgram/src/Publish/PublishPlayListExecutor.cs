/*
 * Runs a publish-playlist task. It loads the stored task record by id and passes its content, the
 * device serial and the cancellation token to Publish.PublishPlaylist. It then turns that call's
 * progress and final result into updates through onUpdateStatusProgress. Progress updates are
 * placed within the status bands from PublishUtils. The final result reports Completed or Failed
 * and then sends a tracking event that describes the publish. A missing task record, or a false
 * return from the publish call, produces a generic Failed update with a localized run-error
 * message.
 */
using brireria.Core.Device;
using brireria.Core.Device.Model.Publish.Enum;
using Brireria.Base.Log;
using Brireria.Base.TrackingPoint;
using Brireria.Base.TrackingPoint.Helper;
using Brireria.Base.TrackingPoint.Models;
using Brireria.Base.TrackingPoint.Models.Enums;
using Brireria.Base.Utils.Helper;
using Brireria.Base.Utils.Models;
using Brireria.Core.TaskCenter;
using Brireria.Core.Program.Model.Data;
using brireria.Core.Device.Control.Publish;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using Newtonsoft.Json;

namespace Brireria.Core.Program.Publish
{
    /// <summary>
    /// 发布节目单执行器
    /// </summary>
    public class PublishPlayListExecutor : ITaskExecutor
    {
        /// <summary>
        /// 异步执行发布的方法
        /// </summary>
        /// <param name="task"></param>
        /// <param name="onUpdateStatusProgress"></param>
        public void ExecuteAsync(TaskMetadata task, Action<(CustomTaskStatus taskStatus, int progress, string extendInfo)> onUpdateStatusProgress)
        {
            NLogHelper.LogInfo($"Executing task start {task.TaskId} of type {task.TaskType} TaskName {task.TaskName}...");
            // Stays false when the task record can't be found. That case then reaches the generic
            // failure report at the end, the same as a publish call that returns false.
            bool isActuexecuted = false;
            CustomTask? taskFullInfo = NormalSingleton<TaskCenterDB>.Instance.QueryTaskByGuid(task.TaskId);
            if (taskFullInfo == null)
            {
                NLogHelper.LogError($"Executing QueryTaskByGuid Failed start {task.TaskId} of type {task.TaskType} TaskName {task.TaskName}...", null);
            }
            else
            {
                // The returned flag only decides whether the generic failure below is reported.
                // The final Completed or Failed status comes from the result callback instead.
                isActuexecuted = Publish.PublishPlaylist(taskFullInfo.TaskContent, task.DeviceSn, task.Cts,
                    (taskStatus, progress) =>
                    {
                        // Each step's raw progress is combined with the per-status bands from
                        // PublishUtils and cast to int before it is forwarded. In those bands
                        // Pending and Connect are 0, Send is 0–30 and Waiting is 30–100.
                        var curTaskProgress = ITaskExecutor.CalculateOverallProgress(taskStatus, progress, PublishUtils.GetProgressRange());
                        onUpdateStatusProgress?.Invoke((taskStatus, (int)curTaskProgress, ""));
                    },
                    resultData =>
                        {
                            bool success = resultData.IsSuccess;
                            // The reason prefers OriginalMessage, then the string form of Data,
                            // then an empty string. For example, a null OriginalMessage with Data
                            // set yields Data.ToString().
                            string reason = resultData?.OriginalMessage ?? resultData?.Data?.ToString() ?? string.Empty;
                            NLogHelper.LogDebug(LogModuleType.Task, $"PublishTaskExecutor TaskId={task.TaskId} DeviceSn={task.DeviceSn} result: IsSuccess={resultData.IsSuccess} " +
                                $"Code={resultData.Code} Message={resultData.Message} OriginalMessage={resultData.OriginalMessage} Data={(resultData.Data == null ? "null" : resultData.Data.ToString())}");
                            if (success)
                            {
                                NLogHelper.LogInfo(LogModuleType.Task, "PublishTaskExecutor TaskId=" + task.TaskId + " 执行成功。");
                                // Terminal updates send progress 0. Success sends an empty
                                // extendInfo, while the failure branch below sends the reason.
                                onUpdateStatusProgress?.Invoke((CustomTaskStatus.Completed, 0, ""));
                            }
                            else
                            {
                                NLogHelper.LogError(LogModuleType.Task, "PublishTaskExecutor TaskId=" + task.TaskId + " 执行失败。");
                                onUpdateStatusProgress?.Invoke((CustomTaskStatus.Failed, 0, reason));
                            }

                            // 发送埋点
                            try
                            {
                                // The status is already reported before this block, so an
                                // exception from parsing, device lookup or tracking is only logged
                                // and cannot change the task's outcome. TaskContent is parsed
                                // again here just to read the playlist name and uuid, which fall
                                // back to empty strings if parsing yields null.
                                var playListData = JsonConvert.DeserializeObject<PlayListData>(taskFullInfo.TaskContent);
                                DeviceModel? deviceModel = null;
                                // deviceModel stays null when no device matches the serial, and
                                // the terminal type then falls back to Tplayer.
                                DeviceManager.Instance.QueryDeviceModelsBySn(task.DeviceSn, out deviceModel);
                                // Publishing defaults to a single publish and is upgraded only
                                // when the batch check below finds other tasks.
                                PublishOperationType operationType = PublishOperationType.PublishSingle;
                                if (!string.IsNullOrEmpty(task.BatchId))
                                {
                                    // The count includes this task itself, so more than one
                                    // publish-type task in the same batch marks this as a
                                    // batch publish; an empty BatchId always counts as a single
                                    // publish.
                                    if (NormalSingleton<TaskCenterDB>.Instance.CountTasks(r =>
                                        r.BatchId == task.BatchId && r.TaskType == TaskType.publishCustomProgram) > 1)
                                    {
                                        operationType = PublishOperationType.PublishBatch;

                                    }
                                }
                                // The terminal type is VirtualPlayer only for a found device whose
                                // type is VirtualDevice; any other device, or no device, reports
                                // Tplayer. The properties are handed over as a delegate, and
                                // ModelId becomes an empty string when no device was found.
                                TrackingPointManager.Instance.TryTrackPublish(operationType, () =>
                                    TrackingPointBuilder.BuildPublishProgramProperties(
                                        operationType,
                                        deviceModel?.DeviceType == DeviceType.VirtualDevice ? OperationTypeConverter.ToTerminalTypeString(TerminalType.VirtualPlayer) :
                                        OperationTypeConverter.ToTerminalTypeString(TerminalType.Tplayer),
                                        task.DeviceSn,
                                        playListData?.Name ?? string.Empty,
                                        playListData?.Uuid ?? string.Empty,
                                        "节目",
                                        success,
                                        reason,
                                        "",
                                        deviceModel?.ModelId.ToString() ?? string.Empty)
                                );
                            }
                            catch (Exception ex)
                            {
                                NLogHelper.LogError(LogModuleType.Task, "发送发布节目埋点失败: TaskId=" + task.TaskId, ex);
                            }
                        },
                        SolutionType.OwnSolution);
            }

            // Reached both when the task record is missing and when PublishPlaylist returns false.
            // The extendInfo is the localized TaskCenter_Error_RunError text.
            if (!isActuexecuted) // 发送错误
            {
                NLogHelper.LogError(LogModuleType.Task, $"Executing task RunError {task.TaskId} of type {task.TaskType} TaskName {task.TaskName}...");
                onUpdateStatusProgress?.Invoke((CustomTaskStatus.Failed, 0, ResourceDictionaryManager.GetResource("TaskCenter_Error_RunError")));
            }
        }
    }
}
