/*
 * Acts as the single entry point for download tasks. It loads the stored task record from
 * TaskCenterDB by task id, deserializes its TaskContent JSON into a DownloadModel, and passes the
 * task and status callback to the executor matching DownloadType. Five executors are built once in
 * the constructor, and the optional WebSocket subscribe and unsubscribe delegates reach only the
 * program-protocol and 4G-log ones. A missing record or null content ends the task as Failed with
 * the generic load-fail text. Any exception thrown during lookup, parsing or dispatch is logged
 * and mapped to a cancel or unknown-error reason.
 */
using Newtonsoft.Json;
using Brireria.Base.Log;
using Brireria.Base.Utils.Helper;
using Brireria.Base.Utils.Models;
using Brireria.Core.Device.WebSocketChannel;
using Brireria.Core.Device.WebSocketChannel.Model;
using Brireria.Core.TaskCenter;
using Helper = Brireria.Base.Utils.Helper;

namespace Brireria.Core.Device.DownLoadLog
{
    /// <summary>
    /// 下载任务执行器，这个是下载类型任务统一的入口
    /// </summary>
    public class DownloadTaskExecutor : ITaskExecutor
    {
        /// <summary>
        /// One executor per download type, created in the constructor and reused for every task
        /// this instance dispatches.
        /// </summary>
        private readonly DownLoadLogExecutor _logExecutor;
        private readonly ProgramProtocolDownloadExecutor _programProtocolExecutor;
        private readonly SelfCheckReportDownloadExecutor _selfCheckReportExecutor;
        private readonly FourGLogDownloadExecutor _fourGLogExecutor;
        private readonly PlayLog.PlayLogDownloadExecutor _playLogExecutor;


        /// <summary>
        /// 初始化下载任务执行器
        /// </summary>
        /// <param name="subscribeAction">WebSocket订阅委托（可选）</param>
        /// <param name="unsubscribeAction">WebSocket取消订阅委托（可选）</param>
        public DownloadTaskExecutor(Action<string, MessageTopic, bool, WebSocketMessageRouter.MessageHandler, string>? subscribeAction = null, Action<string, MessageTopic, string>? unsubscribeAction = null)
        {
            _logExecutor = new DownLoadLogExecutor();
            // Only these two executors receive the WebSocket delegates, and both delegates may be
            // null when the constructor is called without them.
            _programProtocolExecutor = new ProgramProtocolDownloadExecutor(subscribeAction, unsubscribeAction);
            _selfCheckReportExecutor = new SelfCheckReportDownloadExecutor();
            _fourGLogExecutor = new FourGLogDownloadExecutor(subscribeAction, unsubscribeAction);
            _playLogExecutor = new PlayLog.PlayLogDownloadExecutor();
        }

        public void ExecuteAsync(TaskMetadata task, Action<(CustomTaskStatus taskStatus, int progress, string message)> onUpdateStatusProgress)
        {
            // The try covers the database lookup, the JSON parsing and anything the chosen
            // executor throws before returning, so all such exceptions end in the catch below.
            try
            {
                // 从数据库查询任务详情
                var customTask = NormalSingleton<TaskCenterDB>.Instance.QueryTaskByGuid(task.TaskId);
                // No stored record for this task id ends the task at once, without reaching any
                // sub-executor.
                if (customTask == null)
                {
                    NLogHelper.LogWarn($"DownloadTaskExecutor TaskId={task.TaskId} 任务获取失败");
                    onUpdateStatusProgress?.Invoke((CustomTaskStatus.Failed, 0, Helper.ResourceDictionaryManager.GetResource("Device_RightItemLogLoadFail")));
                    return;
                }

                // 解析任务内容判断下载类型
                var downloadModel = JsonConvert.DeserializeObject<DownLoadLog.DownloadModel>(customTask.TaskContent);
                // Content that parses to JSON null yields null here, whereas malformed JSON throws
                // instead and is handled by the catch.
                if (downloadModel == null)
                {
                    NLogHelper.LogWarn($"DownloadTaskExecutor TaskId={task.TaskId} 任务内容解析失败");
                    onUpdateStatusProgress?.Invoke((CustomTaskStatus.Failed, 0, Helper.ResourceDictionaryManager.GetResource("Device_RightItemLogLoadFail")));
                    return;
                }

                // 根据下载类型分发到对应执行器
                if (downloadModel.DownloadType == DownLoadLog.DownloadType.ProgramProtocol)
                {
                    _programProtocolExecutor.ExecuteAsync(task, onUpdateStatusProgress);
                }
                else if (downloadModel.DownloadType == DownLoadLog.DownloadType.SelfCheckReport)
                {
                    _selfCheckReportExecutor.ExecuteAsync(task, onUpdateStatusProgress);
                }
                else if (downloadModel.DownloadType == DownLoadLog.DownloadType.FourGLog)
                {
                    NLogHelper.LogInfo($"4G日志：DownloadTaskExecutor 分发到FourGLogDownloadExecutor，TaskId: {task.TaskId}，DeviceSn: {task.DeviceSn}");
                    _fourGLogExecutor.ExecuteAsync(task, onUpdateStatusProgress);
                }
                else if (downloadModel.DownloadType == DownLoadLog.DownloadType.PlayLog)
                {
                    _playLogExecutor.ExecuteAsync(task, onUpdateStatusProgress);
                }
                else
                {
                    // Any other DownloadType, including values not named above, falls through to
                    // the plain log executor.
                    _logExecutor.ExecuteAsync(task, onUpdateStatusProgress);
                }
            }
            catch (Exception ex)
            {
                NLogHelper.LogError(LogModuleType.TaskCenter, $"DownloadTaskExecutor task RunError {task.TaskId} of type {task.TaskType} TaskName {task.TaskName}...", ex);
                // A task whose name contains "4G" (ordinal, so case-sensitive) gets a second error
                // entry tagged for 4G log downloads.
                if (task.TaskName != null && task.TaskName.IndexOf("4G", StringComparison.Ordinal) >= 0)
                {
                    NLogHelper.LogError(LogModuleType.TaskCenter, $"4G日志：DownloadTaskExecutor 执行异常，TaskId: {task.TaskId}，DeviceSn: {task.DeviceSn}，TaskName: {task.TaskName}", ex);
                }
                // Without a callback the failure is only logged.
                if (onUpdateStatusProgress != null)
                {
                    onUpdateStatusProgress((CustomTaskStatus.Failed, 0, MapExceptionToUiReason(ex)));
                }
            }
        }

        /// <summary>
        /// DownloadTaskExecutor 顶层 catch：把任务执行期未经各子 Executor 转换的异常归到 TaskCenter_Failed_DownLoadCancel 或 Download_UnknownError。
        /// </summary>
        /// <param name="ex">原始异常。</param>
        private static string MapExceptionToUiReason(Exception ex)
        {
            // GetBaseException returns the innermost exception. An AggregateException wrapping a
            // TaskCanceledException therefore maps to TaskCenter_Failed_DownLoadCancel, while a
            // JsonReaderException from bad TaskContent maps to Download_UnknownError.
            var root = ex is AggregateException agg ? agg.GetBaseException() : ex;
            if (root is OperationCanceledException or TaskCanceledException)
            {
                return Helper.ResourceDictionaryManager.GetResource("TaskCenter_Failed_DownLoadCancel");
            }
            return Helper.ResourceDictionaryManager.GetResource("Download_UnknownError");
        }
    }
}
