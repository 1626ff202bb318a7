/*
 * Runs one task-center job that downloads a device's program protocol. It reloads the task record
 * by id, parses its JSON content into a DownloadModel, checks that the download type is
 * ProgramProtocol, looks up the device by serial number, and then hands the work to
 * ProgramProtocolDownloadService along with two callbacks. The progress callback converts
 * stage-local progress into overall progress using _progressRanges. The result callback writes the
 * downloaded file name back into the stored task content on success, or turns the error code into
 * a localized reason on failure. Every outcome reaches the caller only through
 * onUpdateStatusProgress, which may be null.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Brireria.Base.Log;
using Brireria.Base.Utils.Helper;
using Brireria.Base.Utils.Models;
using brireria.Core.Device.Model.Device;
using Brireria.Core.Device.Program;
using Brireria.Core.TaskCenter;
using static Brireria.Core.Device.DownLoadLog.DownLoadLog;

namespace Brireria.Core.Device.DownLoadLog
{
    /// <summary>
    /// 节目协议下载任务执行器
    /// </summary>
    public class ProgramProtocolDownloadExecutor : ITaskExecutor
    {
        /// <summary>
        /// Stored exactly as given, and may be null because the constructor defaults it to null;
        /// this class never invokes it and only forwards it to the download service together with
        /// the topic name.
        /// </summary>
        private readonly Action<string, Device.WebSocketChannel.Model.MessageTopic, bool, Device.WebSocketChannel.WebSocketMessageRouter.MessageHandler, string> _subscribeAction;
        /// <summary>
        /// Forwarded to the download service alongside the subscribe delegate and the same topic
        /// name, never called here.
        /// </summary>
        private readonly Action<string, Device.WebSocketChannel.Model.MessageTopic, string> _unsubscribeAction;

        /// <summary>
        /// 各阶段进度区间定义
        /// Scheduled 0%, Pending 0%, Running 0%→40%, Completed 40%→100%
        /// </summary>
        private static readonly Dictionary<CustomTaskStatus, (double start, double end)> _progressRanges =
            new()
            {
                { CustomTaskStatus.Scheduled, (0.0, 0.0) },
                { CustomTaskStatus.Pending, (0.0, 0.0) },
                { CustomTaskStatus.Running, (0.0, 40.0) },
                { CustomTaskStatus.Completed, (40.0, 100.0) }
            };

        /// <summary>
        /// Both delegates are optional, so an executor built with no arguments passes two nulls to
        /// the service.
        /// </summary>
        public ProgramProtocolDownloadExecutor(
            Action<string, Device.WebSocketChannel.Model.MessageTopic, bool, Device.WebSocketChannel.WebSocketMessageRouter.MessageHandler, string>? subscribeAction = null,
            Action<string, Device.WebSocketChannel.Model.MessageTopic, string>? unsubscribeAction = null)
        {
            _subscribeAction = subscribeAction;
            _unsubscribeAction = unsubscribeAction;
        }

        /// <summary>
        /// Returns void, so the caller learns the result only through onUpdateStatusProgress. Every
        /// guard failure reports Failed with progress 0 and an empty reason. Only the exception
        /// path and the service's result callback supply a localized reason.
        /// </summary>
        public void ExecuteAsync(TaskMetadata task, Action<(CustomTaskStatus TaskStatus, int TaskProgress, string TaskErrorReason)>? onUpdateStatusProgress)
        {
            NLogHelper.LogInfo(
                $"节目协议：执行器开始执行任务，TaskId: {task.TaskId}，TaskType: {task.TaskType}，TaskName: {task.TaskName}，DeviceSn: {task.DeviceSn}",
                nameof(ExecuteAsync));
            // This try covers setup and the service call itself. A callback exception is caught
            // here only if the service runs that callback before DownloadProgramProtocol returns.
            try
            {
                // 从数据库获取任务详细信息
                var taskInfo = NormalSingleton<TaskCenterDB>.Instance.QueryTaskByGuid(task.TaskId);
                // The full record is loaded from the database because the task content JSON lives
                // there, not in the TaskMetadata passed in.
                if (taskInfo == null)
                {
                    NLogHelper.LogWarn("节目协议：任务获取失败，TaskId: " + task.TaskId, nameof(ExecuteAsync));
                    // 将任务状态改为执行失败
                    onUpdateStatusProgress?.Invoke((CustomTaskStatus.Failed, 0, ""));
                    return;
                }

                // 解析任务内容
                var downloadInfo = JsonConvert.DeserializeObject<DownloadModel>(taskInfo.TaskContent);
                // Newtonsoft returns null for content such as the JSON literal null. Malformed
                // JSON throws instead, and that exception is handled by the outer catch, which
                // does supply a localized reason.
                if (downloadInfo == null)
                {
                    NLogHelper.LogWarn($"节目协议：任务内容解析失败，TaskId: {task.TaskId}，TaskContent: {taskInfo.TaskContent}", nameof(ExecuteAsync));
                    // 将任务状态改为执行失败
                    onUpdateStatusProgress?.Invoke((CustomTaskStatus.Failed, 0, ""));
                    return;
                }

                // This logs the parsed fields before validation, so the log still shows what
                // arrived when the type check below rejects the task.
                NLogHelper.LogDebug($"节目协议：任务内容解析成功，TaskId: {task.TaskId}，DownloadType: {downloadInfo.DownloadType}，Identifier: {downloadInfo.Identifier}，FileFolder: {downloadInfo.FileFolder}", nameof(ExecuteAsync));

                // 检查下载类型是否匹配
                if (downloadInfo.DownloadType != DownLoadLog.DownloadType.ProgramProtocol)
                {
                    // Rejects content whose type does not match, so a task routed to the wrong
                    // executor fails instead of running the protocol download.
                    NLogHelper.LogWarn($"节目协议：任务类型不匹配，TaskId: {task.TaskId}，期望: ProgramProtocol，实际: {downloadInfo.DownloadType}", nameof(ExecuteAsync));
                    // 将任务状态改为执行失败
                    onUpdateStatusProgress?.Invoke((CustomTaskStatus.Failed, 0, ""));
                    return;
                }

                // 从设备SN获取设备模型
                DeviceModel? pDeviceModel = null;
                // Success is judged by the out value being non-null; the method's return value is
                // not used.
                brireria.Core.Device.DeviceManager.Instance.QueryDeviceModelsBySn(task.DeviceSn, out pDeviceModel);
                if (pDeviceModel == null)
                {
                    NLogHelper.LogWarn("节目协议：设备不存在，TaskId: " + task.TaskId + "，DeviceSn: " + task.DeviceSn, nameof(ExecuteAsync));
                    // 将任务状态改为执行失败
                    onUpdateStatusProgress?.Invoke((CustomTaskStatus.Failed, 0, ""));
                    return;
                }

                // Identifier may still be null at this point; the call below replaces it with an
                // empty string for the service.
                NLogHelper.LogInfo(
                    $"节目协议：开始调用下载服务，TaskId: {task.TaskId}，设备SN: {pDeviceModel.Sn}，identifier: {downloadInfo.Identifier}",
                    nameof(ExecuteAsync));

                // 调用节目协议下载服务
                var programProtocolDownloadService = new ProgramProtocolDownloadService();
                // task.Cts is passed through so the service can observe cancellation. The topic
                // name is built by plain concatenation: Identifier "A1" and TaskId "t9" give
                // "program_protocol_A1_t9", and a null Identifier gives "program_protocol__t9".
                programProtocolDownloadService.DownloadProgramProtocol(
                    pDeviceModel,
                    downloadInfo.Identifier ?? string.Empty,
                    downloadInfo.FileFolder,
                    task.Cts,
                    // 进度回调
                    (taskStatus, progress) =>
                    {
                        // 计算总体进度
                        var overallProgress = ITaskExecutor.CalculateOverallProgress(taskStatus, progress, _progressRanges);
                        // The logged value keeps its fraction, but the (int) cast on the next call
                        // truncates it toward zero, so 39.9 reaches the callback as 39.
                        NLogHelper.LogDebug(
                            $"节目协议：任务进度更新，TaskId: {task.TaskId}，TaskStatus: {taskStatus}，进度: {overallProgress}%",
                            nameof(ExecuteAsync));
                        // 将任务状态和进度更新到数据库
                        onUpdateStatusProgress?.Invoke((taskStatus, (int)overallProgress, ""));
                    },
                    // 请求回调
                    resultData =>
                    {
                        // A null result reports Failed with the unknown-error text and skips both
                        // branches below.
                        if (resultData == null)
                        {
                            onUpdateStatusProgress?.Invoke((CustomTaskStatus.Failed, 0,
                                ResourceDictionaryManager.GetResource("Download_UnknownError", string.Empty)));
                            return;
                        }
                        // On success the file name is persisted first, and Succeeded is reported
                        // afterwards whether or not that step worked.
                        if (resultData.IsSuccess)
                        {
                            NLogHelper.LogInfo(LogModuleType.Device, $"节目协议：执行成功，TaskId: {task.TaskId}，本地文件路径: {resultData.Data}", nameof(ExecuteAsync));

                            // 执行成功，保存文件名到任务表
                            if (!string.IsNullOrEmpty(resultData.Data))
                            {
                                // This inner try keeps a persistence error from reaching the outer
                                // catch, so the task is still reported as Succeeded.
                                try
                                {
                                    // 获取当前任务信息
                                    var currentTask = NormalSingleton<TaskCenterDB>.Instance.QueryTaskByGuid(task.TaskId);
                                    if (currentTask != null)
                                    {
                                        // 解析现有的下载模型
                                        var downloadModel = JsonConvert.DeserializeObject<DownloadModel>(currentTask.TaskContent);
                                        if (downloadModel != null)
                                        {
                                            // 从文件路径中提取文件名
                                            var fileName = System.IO.Path.GetFileName(resultData.Data);
                                            if (!string.IsNullOrEmpty(fileName))
                                            {
                                                // 更新文件名（只在协议执行成功时保存）
                                                downloadModel.FileName = fileName;

                                                // 序列化更新后的任务内容
                                                var updatedTaskContent = JsonConvert.SerializeObject(downloadModel);

                                                // 更新任务内容
                                                var taskCenterDB = new TaskCenterDB();
                                                // This writes through a fresh TaskCenterDB instance
                                                // instead of the singleton used for reads. A false
                                                // return is only logged.
                                                if (taskCenterDB.ModifyTaskContentByID(task.TaskId, updatedTaskContent))
                                                {
                                                    NLogHelper.LogInfo(LogModuleType.Device, $"节目协议：已更新任务文件名，TaskId: {task.TaskId}，FileName: {fileName}", nameof(ExecuteAsync));
                                                }
                                                else
                                                {
                                                    NLogHelper.LogWarn(LogModuleType.Device, $"节目协议：更新任务文件名失败，TaskId: {task.TaskId}，FileName: {fileName}", nameof(ExecuteAsync));
                                                }
                                            }
                                            else
                                            {
                                                NLogHelper.LogWarn(LogModuleType.Device, $"节目协议：无法从路径中提取文件名，TaskId: {task.TaskId}，路径: {resultData.Data}", nameof(ExecuteAsync));
                                            }
                                        }
                                        else
                                        {
                                            NLogHelper.LogWarn(LogModuleType.Device, $"节目协议：任务内容解析失败，无法更新文件名，TaskId: {task.TaskId}", nameof(ExecuteAsync));
                                        }
                                    }
                                    else
                                    {
                                        NLogHelper.LogWarn(LogModuleType.Device, $"节目协议：任务不存在，无法更新文件名，TaskId: {task.TaskId}", nameof(ExecuteAsync));
                                    }
                                }
                                catch (Exception ex)
                                {
                                    NLogHelper.LogError(LogModuleType.Device, $"节目协议：更新任务文件名异常，TaskId: {task.TaskId}", ex, nameof(ExecuteAsync));
                                }
                            }

                            // Progress is forced to 100 here instead of being derived from
                            // _progressRanges.
                            onUpdateStatusProgress?.Invoke((CustomTaskStatus.Succeeded, 100, ""));
                        }
                        else
                        {
                            // 任务失败：生成本地化「原因：」文案。Code -1005 为本地写盘失败；
                            // Code -1004 / -1002 为网络/超时，归入网络类文案。
                            // 优先取 OriginalMessage 作为原始原因，避免丢失原始协议错误。
                            var rawReason = resultData.OriginalMessage ?? resultData.Data ?? resultData.Message ?? string.Empty;
                            // The raw reason takes the first non-null of OriginalMessage, Data and
                            // Message. For example, OriginalMessage null and Data "timeout" yield
                            // "timeout", and all three null yield an empty string.
                            string localizedReason;
                            // Each code picks a different resource key, and rawReason is passed as
                            // GetResource's second argument in every branch.
                            if (resultData.Code == -1005)
                            {
                                localizedReason = ResourceDictionaryManager.GetResource("Download_LocalWriteError", rawReason);
                            }
                            else if (resultData.Code == -1004
                                     || resultData.Code == -1002)
                            {
                                localizedReason = ResourceDictionaryManager.GetResource("Download_NetworkError", rawReason);
                            }
                            else
                            {
                                // Only unrecognized codes reach this branch, which logs them
                                // before the general failure log below.
                                NLogHelper.LogWarn(LogModuleType.Device,
                                    $"节目协议：执行失败，TaskId: {task.TaskId}，Code: {resultData.Code}，RawReason: {rawReason}",
                                    nameof(ExecuteAsync));
                                localizedReason = ResourceDictionaryManager.GetResource("Download_UnknownError", rawReason);
                            }
                            // Logs the raw reason and the user-facing text side by side, so the
                            // two can be compared.
                            NLogHelper.LogWarn(LogModuleType.Device,
                                $"节目协议：执行失败，TaskId: {task.TaskId}，Code: {resultData.Code}，RawReason: {rawReason}，UiReason: {localizedReason}",
                                nameof(ExecuteAsync));
                            // Only this failure path and the outer catch hand a non-empty reason
                            // to the caller.
                            onUpdateStatusProgress?.Invoke((CustomTaskStatus.Failed, 0, localizedReason));
                        }
                    },
                    "program_protocol_" + downloadInfo.Identifier + "_" + task.TaskId, // 主题名称
                    _subscribeAction,   // 委托订阅动作
                    _unsubscribeAction);// 委托退订动作
            }
            catch (Exception ex)
            {
                // The exception is logged with the task's type and name so the failing task can be
                // identified.
                NLogHelper.LogError(LogModuleType.Device,
                    $"节目协议：执行器异常，TaskId: {task.TaskId}，TaskType: {task.TaskType}，TaskName: {task.TaskName}", ex, nameof(ExecuteAsync));
                // 将异常反馈给用户
                var localizedReason = ResourceDictionaryManager.GetResource("Download_UnknownError", ex.Message);
                // Unlike the early guards, this path reports a localized reason built from
                // ex.Message.
                onUpdateStatusProgress?.Invoke((CustomTaskStatus.Failed, 0, localizedReason));
            }
        }
    }
}
