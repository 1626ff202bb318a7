/*
 * Runs a publish-schedule task in the same way as the playlist executor, but without tracking. It
 * loads the task record by id and passes its content to Publish.PublishSchedule. It then forwards
 * banded progress and reports the final result as Completed or Failed. A missing record, or a
 * false return, ends with a generic localized Failed update.
 */
using Brireria.Base.Log;
using Brireria.Base.Utils.Helper;
using Brireria.Base.Utils.Models;
using Brireria.Core.TaskCenter;

namespace Brireria.Core.Program.Publish
{
    /// <summary>
    /// 发布排期执行器
    /// </summary>
    public class PublishScheduleTaskExecutor : ITaskExecutor
    {
        /// <summary>
        /// 异步执行发布的方法
        /// </summary>
        /// <param name="task"></param>
        /// <param name="onUpdateStatusProgress"></param>
        public void ExecuteAsync(TaskMetadata task, Action<(CustomTaskStatus taskStatus, int progress, string extendInfo)> onUpdateStatusProgress)
        {
            NLogHelper.LogInfo($"Executing task start {task.TaskId} of type {task.TaskType} TaskName {task.TaskName}...");
            // 执行具体的向设备发送的逻辑
            bool isActuexecuted = false;
            // If this lookup returns null, isActuexecuted stays false and only the generic failure
            // at the end is reported.
            CustomTask? taskFullInfo = NormalSingleton<TaskCenterDB>.Instance.QueryTaskByGuid(task.TaskId);
            if (taskFullInfo == null)
            {
                NLogHelper.LogError($"Executing QueryTaskByGuid Failed start {task.TaskId} of type {task.TaskType} TaskName {task.TaskName}...", null);
            }
            else
            {
                // Unlike the playlist path, no solution type is passed. The returned flag only
                // controls the generic failure below, while the terminal status comes from the
                // result callback.
                isActuexecuted = Publish.PublishSchedule(taskFullInfo.TaskContent, task.DeviceSn, task.Cts,
                    (taskStatus, progress) =>
                    {
                        // Uses the same bands as playlist publishing, so Send covers 0–30 and
                        // Waiting covers 30–100 of the overall progress.
                        var curTaskProgress = ITaskExecutor.CalculateOverallProgress(taskStatus, progress, PublishUtils.GetProgressRange());
                        onUpdateStatusProgress?.Invoke((taskStatus, (int)curTaskProgress, ""));
                    },
                    resultData =>
                    {
                        bool success = resultData.IsSuccess;
                        // The reason prefers OriginalMessage, then Data.ToString(), then an empty
                        // string. It becomes the extendInfo of a Failed update.
                        string reason = resultData?.OriginalMessage ?? resultData?.Data?.ToString() ?? string.Empty;
                        NLogHelper.LogDebug(LogModuleType.Task, $"PublishTaskExecutor TaskId={task.TaskId} DeviceSn={task.DeviceSn} result: IsSuccess={resultData.IsSuccess} " +
                            $"Code={resultData.Code} Message={resultData.Message} OriginalMessage={resultData.OriginalMessage} " +
                            $"Data={(resultData.Data == null ? "null" : resultData.Data.ToString())}");
                        if (success)
                        {
                            NLogHelper.LogInfo(LogModuleType.Task, "PublishTaskExecutor TaskId=" + task.TaskId + " 执行成功。");
                            // Terminal updates carry progress 0, whatever progress was last
                            // reported.
                            onUpdateStatusProgress?.Invoke((CustomTaskStatus.Completed, 0, ""));
                        }
                        else
                        {
                            NLogHelper.LogError(LogModuleType.Task, "PublishTaskExecutor TaskId=" + task.TaskId + " 执行失败。");
                            onUpdateStatusProgress?.Invoke((CustomTaskStatus.Failed, 0, reason));
                        }
                    });
            }

            // Covers both a missing task record and a false return from PublishSchedule, using the
            // TaskCenter_Error_RunError resource as the reason.
            if (!isActuexecuted) // 发送错误
            {
                NLogHelper.LogError(LogModuleType.Task, $"Executing task RunError {task.TaskId} of type {task.TaskType} TaskName {task.TaskName}...");
                onUpdateStatusProgress?.Invoke((CustomTaskStatus.Failed, 0, ResourceDictionaryManager.GetResource("TaskCenter_Error_RunError")));
            }
        }
    }
}
