/*
 * Runs one 4G log download task in three stages, reporting progress through the status callback.
 * ExecuteAsync checks the task, its stored JSON content, the download type, the device and the
 * cancellation source, then blocks on ExecuteDownloadFlowAsync. That method records on the device
 * for the chosen duration, asks the device to compress the log and polls until it is done, then
 * downloads the archive into the task's folder. After the download it stores the file name back
 * into the task content and asks the device to delete its copy. Stage progress maps onto one
 * overall scale: compression fills 0–40 and download fills 40–100.
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using Brireria.Base.Log;
using Brireria.Base.Network.Http.Interface;
using Brireria.Base.Utils.Helper;
using Brireria.Base.Utils.Models;
using brireria.Core.Device;
using Brireria.Core.Device.Log.Mode;
using Brireria.Core.Device.Log.Model;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using brireria.Core.Device.Protocol;
using Brireria.Core.Device.WebSocketChannel.Model;
using static Brireria.Core.Device.WebSocketChannel.WebSocketMessageRouter;
using Brireria.Core.TaskCenter;
using static Brireria.Core.Device.DownLoadLog.DownLoadLog;
using DeviceManagerType = brireria.Core.Device.DeviceManager;

namespace Brireria.Core.Device.DownLoadLog;

/// <summary>
/// 4G 日志下载执行器
/// 用于执行 4G 日志下载任务的完整流程
/// 该执行器实现了 ITaskExecutor 接口，可以通过 TaskMaster 统一调度和管理
/// </summary>
public class FourGLogDownloadExecutor : ITaskExecutor
{
    private readonly Action<string, MessageTopic, bool, MessageHandler, string>? _subscribeAction;
    private readonly Action<string, MessageTopic, string>? _unsubscribeAction;

    /// <summary>
    /// 各阶段进度范围定义
    /// key: 阶段状态
    /// value: (开始进度, 结束进度)
    /// </summary>
    private static readonly Dictionary<CustomTaskStatus, (double Start, double End)> _progressRanges = new()
    {
        { CustomTaskStatus.StartDownload, (0, 0) },             // 正在开始记录: 0%
        { CustomTaskStatus.DownLoading, (0, 40) },              // 正在压缩中: 0-40%
        { CustomTaskStatus.ReadyDownload, (40, 100) }           // 下载中: 40-100%
    };

    /// <summary>
    /// Both delegates are optional and are only stored in the readonly fields, so passing neither
    /// leaves them null.
    /// </summary>
    public FourGLogDownloadExecutor(
        Action<string, MessageTopic, bool, MessageHandler, string>? subscribeAction = null,
        Action<string, MessageTopic, string>? unsubscribeAction = null)
    {
        _subscribeAction = subscribeAction;
        _unsubscribeAction = unsubscribeAction;
    }

    /// <summary>
    /// 异步执行 4G 日志下载任务（同步接口，通过回调通知异步结果）
    /// </summary>
    public void ExecuteAsync(TaskMetadata task, Action<(CustomTaskStatus status, int progress, string errorMessage)>? onUpdateStatusProgress)
    {
        // Every early exit below reports DownLoadFailed with progress 0 and a localized message,
        // so the caller always hears an outcome even when nothing ran.
        if (task == null)
        {
            NLogHelper.LogWarn("4G日志：执行器收到空任务，拒绝执行");
            onUpdateStatusProgress?.Invoke((CustomTaskStatus.DownLoadFailed, 0, ResourceDictionaryManager.GetResource("Device_RightItemLogLoadFail")));
            return;
        }

        NLogHelper.LogInfo($"4G日志：执行器开始执行任务，TaskId: {task.TaskId}，TaskType: {task.TaskType}，TaskName: {task.TaskName}，DeviceSn: {task.DeviceSn}");

        // The flow is awaited with Wait(), so this method blocks its calling thread until the
        // whole record, compress and download sequence ends or fails.
        try
        {
            // 查询任务详情
            var customTask = TaskCenterDB.Instance.QueryTaskByGuid(task.TaskId);
            if (customTask == null)
            {
                NLogHelper.LogWarn($"4G日志：任务获取失败，TaskId: {task.TaskId}");
                onUpdateStatusProgress?.Invoke((CustomTaskStatus.DownLoadFailed, 0, ResourceDictionaryManager.GetResource("Device_RightItemLogLoadFail")));
                return;
            }

            // Only the first 200 characters of the task content go into the debug log, with "..."
            // appended when it is longer.
            NLogHelper.LogDebug($"4G日志：任务内容长度: {customTask.TaskContent?.Length ?? 0}，预览: {(string.IsNullOrEmpty(customTask.TaskContent) ? "空" : (customTask.TaskContent.Length > 200 ? customTask.TaskContent.Substring(0, 200) + "..." : customTask.TaskContent))}");

            // 解析 4G 日志下载参数
            var downloadModel = JsonConvert.DeserializeObject<DownloadModel>(customTask.TaskContent);
            if (downloadModel == null)
            {
                NLogHelper.LogWarn($"4G日志：任务内容解析失败，TaskId: {task.TaskId}，TaskContent: {customTask.TaskContent}");
                onUpdateStatusProgress?.Invoke((CustomTaskStatus.DownLoadFailed, 0, ResourceDictionaryManager.GetResource("Device_RightItemLogLoadFail")));
                return;
            }

            NLogHelper.LogDebug($"4G日志：任务内容解析成功，TaskId: {task.TaskId}，DownloadType: {downloadModel.DownloadType}，Duration: {downloadModel.Duration}分钟，FileFolder: {downloadModel.FileFolder ?? "未设置"}");

            // 验证任务类型
            if (downloadModel.DownloadType != DownloadType.FourGLog)
            {
                NLogHelper.LogWarn($"4G日志：任务类型不匹配，TaskId: {task.TaskId}，期望: FourGLog，实际: {downloadModel.DownloadType}");
                onUpdateStatusProgress?.Invoke((CustomTaskStatus.DownLoadFailed, 0, ResourceDictionaryManager.GetResource("Device_RightItemLogLoadFail")));
                return;
            }

            // 获取设备
            DeviceManagerType.Instance.QueryDeviceModelsBySn(task.DeviceSn, out var deviceModel);
            // A missing device is reported with the network-error resource, not the generic
            // load-fail message used by the other checks.
            if (deviceModel == null)
            {
                NLogHelper.LogWarn($"4G日志：设备不存在，TaskId: {task.TaskId}，DeviceSn: {task.DeviceSn}");
                onUpdateStatusProgress?.Invoke((CustomTaskStatus.DownLoadFailed, 0, ResourceDictionaryManager.GetResource("Download_NetworkError")));
                return;
            }

            // 检查是否有有效的CancellationToken
            if (task.Cts == null)
            {
                NLogHelper.LogWarn($"4G日志：任务取消令牌为空，TaskId: {task.TaskId}，DeviceSn: {task.DeviceSn}，拒绝执行");
                onUpdateStatusProgress?.Invoke((CustomTaskStatus.DownLoadFailed, 0, ResourceDictionaryManager.GetResource("Device_RightItemLogLoadFail")));
                return;
            }

            NLogHelper.LogInfo($"4G日志：设备信息，TaskId: {task.TaskId}，设备SN: {deviceModel.Sn}，设备名称: {deviceModel.AliasName}，设备类型: {deviceModel.DeviceType}");

            // 执行下载流程
            ExecuteDownloadFlowAsync(task, downloadModel, deviceModel, onUpdateStatusProgress, task.Cts!).Wait();
        }
        catch (Exception ex)
        {
            NLogHelper.LogError(LogModuleType.Download_main, $"4G日志：执行器异常，TaskId: {task.TaskId}，TaskType: {task.TaskType}，TaskName: {task.TaskName}", ex);
            onUpdateStatusProgress?.Invoke((CustomTaskStatus.DownLoadFailed, 0, ResourceDictionaryManager.GetResource("Device_RightItemLogLoadFail")));
        }
    }

    /// <summary>
    /// 执行下载流程
    /// </summary>
    private async Task ExecuteDownloadFlowAsync(
        TaskMetadata task,
        DownloadModel downloadModel,
        DeviceModel deviceModel,
        Action<(CustomTaskStatus status, int progress, string errorMessage)>? onUpdateStatusProgress,
        CancellationTokenSource cts)
    {
        // ExecuteAsync has already rejected a null Cts, so the None fallback only matters if this
        // method is called from elsewhere.
        var token = cts?.Token ?? CancellationToken.None;
        var startTime = DateTime.Now;

        try
        {
            // 获取设备LogRepository
            var deviceRepositories = new DeviceControlRepositories(deviceModel);
            var logRepo = deviceRepositories.LogRepository;

            if (logRepo == null)
            {
                NLogHelper.LogWarn($"4G日志：LogRepository为空，TaskId: {task.TaskId}");
                onUpdateStatusProgress?.Invoke((CustomTaskStatus.DownLoadFailed, 0, ResourceDictionaryManager.GetResource("Device_RightItemLogLoadFail")));
                return;
            }

            // ==================== 阶段1: 开始记录并等待完成 ====================
            if (downloadModel.Duration is 1 or 3 or 5)
            {
                // Phase 1 runs only for a Duration of 1, 3 or 5 minutes; any other value,
                // including null, skips straight to compression. For example, 3 minutes gives 180
                // seconds.
                var recordTimeSeconds = downloadModel.Duration.Value * 60;

                // 如果调试页已发起记录（面板异常退出后任务仍完成下载），只等待结束，不再重复下发开始/结束，避免重复执行且与设备侧一致
                if (downloadModel.RecordingAlreadyStarted)
                {
                    onUpdateStatusProgress?.Invoke((CustomTaskStatus.StartDownload, 0, "下载中"));
                    NLogHelper.LogInfo($"4G日志：阶段1-跳过开始记录（已由调试页下发），TaskId: {task.TaskId}，设备SN: {deviceModel.Sn}");
                }
                else
                {
                    onUpdateStatusProgress?.Invoke((CustomTaskStatus.StartDownload, 0, "正在开始记录..."));
                    NLogHelper.LogInfo($"4G日志：阶段1-开始记录，TaskId: {task.TaskId}，设备SN: {deviceModel.Sn}，时长: {downloadModel.Duration}分钟");

                    var tcsStart = new TaskCompletionSource<bool>();
                    // The device replies through a callback, so a TaskCompletionSource turns that
                    // reply into something this method can await. A failed reply reports the
                    // mapped reason itself and then completes with false.
                    logRepo.FourGLogOperation(FourGLogOperationType.StartRecord, recordTimeSeconds, (result) =>
                    {
                        if (result == null || !result.IsSuccess)
                        {
                            var friendlyRaw = GetFriendlyDownloadFailedReason(result?.Code, result?.Message);
                            NLogHelper.LogWarn($"4G日志：开始记录失败，TaskId: {task.TaskId}，Code: {result?.Code}，Message: {friendlyRaw}");
                            onUpdateStatusProgress?.Invoke((CustomTaskStatus.DownLoadFailed, 0, friendlyRaw));
                            tcsStart.TrySetResult(false);
                        }
                        else
                        {
                            NLogHelper.LogInfo($"4G日志：记录已启动，TaskId: {task.TaskId}，设备SN: {deviceModel.Sn}");
                            tcsStart.TrySetResult(true);
                        }
                    });

                    // The failure has already been reported inside the callback, so returning here
                    // adds no second status update.
                    if (!await tcsStart.Task)
                        return;
                }

                // 等待记录完成：调试页已发起记录时按其开始时间计算结束时间，否则从当前时间起算
                DateTime recordEndTime;
                // When the debug page started recording, the end time is measured from its stored
                // start. For example, a start at 10:00 with 5 minutes ends at 10:05. If that time
                // has already passed, the wait loop is skipped and StopRecord is sent at once. An
                // unparsable timestamp falls back to counting from now.
                if (downloadModel.RecordingAlreadyStarted && !string.IsNullOrEmpty(downloadModel.RecordingStartedAt) &&
                    DateTime.TryParse(downloadModel.RecordingStartedAt, null, System.Globalization.DateTimeStyles.RoundtripKind, out var recordingStartedAt))
                {
                    recordEndTime = recordingStartedAt.AddSeconds(recordTimeSeconds);
                    NLogHelper.LogInfo($"4G日志：等待记录完成（对齐调试页），TaskId: {task.TaskId}，结束时间: {recordEndTime:yyyy-MM-dd HH:mm:ss}");
                }
                else
                {
                    recordEndTime = DateTime.Now.AddSeconds(recordTimeSeconds);
                    NLogHelper.LogInfo($"4G日志：等待记录完成，TaskId: {task.TaskId}，时长: {recordTimeSeconds}秒");
                }
                // The loop checks the clock once per second, so the actual wait can run up to
                // about one second past recordEndTime.
                while (DateTime.Now < recordEndTime)
                {
                    // If the token is cancelled during the delay, Task.Delay throws
                    // OperationCanceledException. The outer catch then reports the cancel message.
                    await Task.Delay(1000, token);

                    if (token.IsCancellationRequested)
                    {
                        NLogHelper.LogWarn($"4G日志：记录被取消，TaskId: {task.TaskId}");
                        onUpdateStatusProgress?.Invoke((CustomTaskStatus.DownLoadFailed, 0, ResourceDictionaryManager.GetResource("TaskCenter_Failed_DownLoadCancel")));
                        return;
                    }

                    // 检查是否收到提前停止请求
                    if (FourGLogStopRequestHolder.ShouldStop(task.TaskId))
                    {
                        NLogHelper.LogInfo($"4G日志：收到提前停止请求，TaskId: {task.TaskId}");
                        break;
                    }
                }

                // 发送结束记录
                var tcsStop = new TaskCompletionSource<bool>();
                // StopRecord is sent after the full wait and after an early stop request alike.
                // Its result is only logged, because the callback always completes with true, so a
                // failed stop does not fail the task.
                logRepo.FourGLogOperation(FourGLogOperationType.StopRecord, null, (result) =>
                {
                    if (result == null || !result.IsSuccess)
                    {
                        NLogHelper.LogWarn($"4G日志：结束记录失败，TaskId: {task.TaskId}，Message: {result?.Message}");
                    }
                    else
                    {
                        NLogHelper.LogInfo($"4G日志：记录已结束，TaskId: {task.TaskId}");
                    }
                    tcsStop.TrySetResult(true);
                });

                await tcsStop.Task;
            }

            // ==================== 阶段2: 请求压缩并等待完成 ====================
            onUpdateStatusProgress?.Invoke((CustomTaskStatus.DownLoading, 0, "正在压缩中..."));
            var compressionStartTime = DateTime.Now;

            NLogHelper.LogInfo($"4G日志：阶段2-请求压缩并开始轮询检测状态，TaskId: {task.TaskId}，设备SN: {deviceModel.Sn}，轮询周期: 2秒");

            // 先请求压缩并获取路径
            var tcsRequestZip = new TaskCompletionSource<string?>();
            // This call asks for compression and returns the remote archive path that is later
            // polled for and downloaded. An empty or missing ZipUrl is treated as a failure.
            logRepo.GetFourGLogZipPath((result) =>
            {
                if (result == null || !result.IsSuccess || string.IsNullOrEmpty(result.Data?.ZipUrl))
                {
                    var friendlyRaw = GetFriendlyDownloadFailedReason(result?.Code, result?.Message);
                    // The mapped reason goes only to the log; the user is shown the generic
                    // load-fail message after the await.
                    NLogHelper.LogWarn($"4G日志：请求压缩失败，TaskId: {task.TaskId}，Message: {friendlyRaw}");
                    tcsRequestZip.TrySetResult(null);
                }
                else
                {
                    NLogHelper.LogInfo($"4G日志：压缩请求已发送，TaskId: {task.TaskId}，路径: {result.Data.ZipUrl}");
                    tcsRequestZip.TrySetResult(result.Data.ZipUrl);
                }
            });

            var zipPath = await tcsRequestZip.Task;
            if (string.IsNullOrEmpty(zipPath))
            {
                onUpdateStatusProgress?.Invoke((CustomTaskStatus.DownLoadFailed, 0, ResourceDictionaryManager.GetResource("Device_RightItemLogLoadFail")));
                return;
            }

            // These locals are captured by the polling callback and changed inside it. The loop
            // relies on the callback having run before tcsCheck completes, so it reads the updated
            // values after each await.
            var isCompleted = false;
            var compressionProgress = 0; // 子进度，从0开始递增，完成时设为100表示填满压缩阶段
            var maxCompressionProgress = 100; // 子进度上限
            var failTime = 0; // 连续失败次数
            const int maxFailTimes = 3; // 最大连续失败次数
            var pollingCount = 0; // 轮询次数统计

            // The loop polls every two seconds with no overall time limit. It ends only on
            // completion, on cancellation, or after too many failures in a row.
            while (!isCompleted && !token.IsCancellationRequested)
            {
                await Task.Delay(2000, token);
                pollingCount++;

                if (token.IsCancellationRequested)
                {
                    NLogHelper.LogWarn($"4G日志：轮询检测被取消，TaskId: {task.TaskId}，轮询次数: {pollingCount}");
                    onUpdateStatusProgress?.Invoke((CustomTaskStatus.DownLoadFailed, 0, ResourceDictionaryManager.GetResource("TaskCenter_Failed_DownLoadCancel")));
                    return;
                }

                var tcsCheck = new TaskCompletionSource<bool>();

                // Data.Result drives isCompleted. A success reply with null Data leaves progress
                // unchanged but still resets the failure count.
                logRepo.CheckFourGLogZip((statusResult) =>
                {
                    if (statusResult == null || !statusResult.IsSuccess)
                    {
                        // failTime counts only consecutive failures, because any successful reply
                        // resets it to 0. For example, fail, fail, success, fail ends at 1, while
                        // three failures in a row reach 3 and end the loop below.
                        failTime++;
                        NLogHelper.LogWarn($"4G日志：获取压缩状态失败，TaskId: {task.TaskId}，轮询次数: {pollingCount}，失败次数: {failTime}/{maxFailTimes}");
                        tcsCheck.TrySetResult(false);
                        return;
                    }

                    if (statusResult.Data != null)
                    {
                        // 更新完成状态
                        isCompleted = statusResult.Data.Result;

                        // 模拟进度增长：每次轮询增加5，最大maxCompressionProgress
                        // 完成时子进度设为maxCompressionProgress，确保进入下载阶段时有子进度过渡
                        if (!isCompleted && compressionProgress < maxCompressionProgress)
                        {
                            // Simulated sub-progress grows by 5 per unfinished poll and is capped
                            // at 100. After 4 polls it is 20, and it reaches the cap after 20
                            // polls (about 40 seconds) if compression is still running.
                            compressionProgress = Math.Min(compressionProgress + 5, maxCompressionProgress);
                        }
                        else if (isCompleted)
                        {
                            compressionProgress = maxCompressionProgress;
                        }

                        // 每3次轮询打印一次详细日志（或完成时打印）
                        if (pollingCount % 3 == 0 || isCompleted)
                        {
                            NLogHelper.LogDebug($"4G日志：压缩状态，TaskId: {task.TaskId}，轮询次数: {pollingCount}，完成: {isCompleted}，子进度: {compressionProgress}%");
                        }

                        // 计算总体进度并推送（压缩阶段占总体0-40）
                        var overallProgress = ITaskExecutor.CalculateOverallProgress(CustomTaskStatus.DownLoading, compressionProgress, _progressRanges);
                        // The sub-progress is passed with the DownLoading range from
                        // _progressRanges, which is 0–40, so the whole compression stage stays
                        // within the first 40 percent overall.
                        onUpdateStatusProgress?.Invoke((CustomTaskStatus.DownLoading, (int)overallProgress, "压缩中..."));
                    }

                    // 重置失败计数
                    failTime = 0;
                    // Reached for any successful reply, whether or not Data was present, so the
                    // loop continues unless completion was reported.
                    tcsCheck.TrySetResult(true);
                });

                // A single failed poll does not stop the loop; the task fails only when the
                // failure count reaches maxFailTimes (3).
                if (!await tcsCheck.Task && failTime >= maxFailTimes)
                {
                    NLogHelper.LogError($"4G日志：获取压缩状态失败次数过多，TaskId: {task.TaskId}，失败次数: {failTime}");
                    onUpdateStatusProgress?.Invoke((CustomTaskStatus.DownLoadFailed, 0, ResourceDictionaryManager.GetResource("Download_NetworkError")));
                    return;
                }
            }

            // If cancellation ended the loop without a throw, the method returns here without
            // sending another status update.
            if (token.IsCancellationRequested)
            {
                return;
            }

            if (!isCompleted)
            {
                NLogHelper.LogWarn($"4G日志：压缩未完成，TaskId: {task.TaskId}，轮询次数: {pollingCount}");
                onUpdateStatusProgress?.Invoke((CustomTaskStatus.DownLoadFailed, 0, ResourceDictionaryManager.GetResource("Device_RightItemLogLoadFail")));
                return;
            }

            NLogHelper.LogInfo($"4G日志：压缩完成，TaskId: {task.TaskId}，轮询次数: {pollingCount}，耗时: {(DateTime.Now - compressionStartTime).TotalSeconds:F2}秒");

            // ==================== 阶段3: 下载文件 ====================
            onUpdateStatusProgress?.Invoke((CustomTaskStatus.ReadyDownload, 0, "正在下载..."));

            var downloadStartTime = DateTime.Now;
            NLogHelper.LogInfo($"4G日志：阶段3-开始下载文件，TaskId: {task.TaskId}，远程路径: {zipPath}");

            // 构建本地保存路径（使用固定文件名，不删除旧文件）
            var fileName = Path.GetFileName(zipPath);
            // Path.GetFileName returns an empty string when zipPath ends in a directory separator;
            // the fallback name then uses the device Sn and the local time.
            if (string.IsNullOrEmpty(fileName))
            {
                fileName = $"4GLog_{deviceModel.Sn}_{DateTime.Now:yyyyMMddHHmmss}.zip";
            }

            // If FileFolder is null, Path.Combine throws, and the general catch reports a load
            // failure.
            var localPath = Path.Combine(downloadModel.FileFolder, fileName);

            // 开始下载
            var tcsDownload = new TaskCompletionSource<bool>();
            // Cancelling the token cancels tcsDownload, so the await below throws
            // TaskCanceledException. The catch for OperationCanceledException then reports the
            // cancel message. The using releases the registration when the method exits.
            using var downloadCancelRegistration = token.Register(() => tcsDownload.TrySetCanceled());
            long? totalFileSize = null;

            logRepo.DownloadLog(localPath, zipPath, (result) =>
            {
                // A result that arrives after cancellation is dropped, so a late success cannot
                // report DownLoadSuccess or write the file name.
                if (token.IsCancellationRequested)
                {
                    NLogHelper.LogWarn($"4G日志：下载已取消，忽略下载结果，TaskId: {task.TaskId}");
                    tcsDownload.TrySetCanceled();
                    return;
                }

                // On success, the file name is first written into the task content. Deletion of
                // the device copy is then requested without waiting for it, success is reported at
                // 100, and finally tcsDownload completes.
                if (result.IsSuccess)
                {
                    var downloadElapsed = (DateTime.Now - downloadStartTime).TotalSeconds;
                    NLogHelper.LogInfo($"4G日志：下载成功，TaskId: {task.TaskId}，本地路径: {localPath}，耗时: {downloadElapsed:F2}秒");

                    // 下载完成后，更新任务的 FileName
                    UpdateTaskFileName(task.TaskId, fileName);

                    var totalElapsed = (DateTime.Now - startTime).TotalSeconds;
                    NLogHelper.LogInfo($"4G日志：任务完成，TaskId: {task.TaskId}，总耗时: {totalElapsed:F2}秒");

                    // 下载成功后，请求清理设备端的 4G 日志文件
                    logRepo.DeleteFourGLog(zipPath, (deleteResult) =>
                    {
                        // The delete outcome is only logged; it cannot change the task status,
                        // which is reported right after the request is sent.
                        if (deleteResult == null)
                        {
                            NLogHelper.LogWarn($"4G日志：清理设备端文件回调响应为空，设备SN: {deviceModel?.Sn ?? "未知"}，path: {zipPath}");
                        }
                        else if (deleteResult.IsSuccess)
                        {
                            NLogHelper.LogInfo($"4G日志：清理设备端文件成功，设备SN: {deviceModel?.Sn ?? "未知"}");
                        }
                        else
                        {
                            NLogHelper.LogWarn($"4G日志：清理设备端文件失败，设备SN: {deviceModel?.Sn ?? "未知"}，Code: {deleteResult.Code}，Message: {deleteResult.Message}");
                        }
                    });

                    // 通知完成
                    onUpdateStatusProgress?.Invoke((CustomTaskStatus.DownLoadSuccess, 100, ""));
                    // Completing tcsDownload last lets the status callbacks above finish before
                    // the awaiting flow returns.
                    tcsDownload.TrySetResult(true);
                }
                else
                {
                    NLogHelper.LogWarn($"4G日志：下载失败，TaskId: {task.TaskId}，Message: {result.Message}");
                    onUpdateStatusProgress?.Invoke((CustomTaskStatus.DownLoadFailed, 0, GetFriendlyDownloadFailedReason(result.Code, result.Message)));
                    tcsDownload.TrySetResult(false);
                }
            }, new HttpProgressCallback((bytesTransferred, totalBytes) =>
            {
                // The totalBytes > 0 guard avoids dividing by zero when the size is unknown.
                // Updates are also suppressed once cancellation is requested.
                if (totalBytes > 0 && !token.IsCancellationRequested)
                {
                    // 首次获取文件大小时记录日志
                    if (!totalFileSize.HasValue)
                    {
                        totalFileSize = totalBytes;
                        NLogHelper.LogInfo($"4G日志：开始下载，TaskId: {task.TaskId}，文件大小: {totalBytes}字节");
                    }

                    // Stage progress is the percentage of bytes received, truncated. For example,
                    // 512 of 2048 bytes gives 25. That value is mapped into the ReadyDownload
                    // range, which is 40–100.
                    var progress = (int)((double)bytesTransferred / totalBytes * 100);

                    // 计算总体进度（下载阶段占总体40-100）
                    var overallProgress = ITaskExecutor.CalculateOverallProgress(CustomTaskStatus.ReadyDownload, progress, _progressRanges);
                    onUpdateStatusProgress?.Invoke((CustomTaskStatus.ReadyDownload, (int)overallProgress, ""));
                }
            }));

            // 等待下载
            await tcsDownload.Task;
        }
        catch (OperationCanceledException)
        {
            // This also catches the TaskCanceledException raised by the download registration and
            // any cancelled Task.Delay, so every cancellation ends here with the cancel message.
            var elapsed = (DateTime.Now - startTime).TotalSeconds;
            NLogHelper.LogWarn($"4G日志：操作被取消，TaskId: {task.TaskId}，总耗时: {elapsed:F2}秒");
            onUpdateStatusProgress?.Invoke((CustomTaskStatus.DownLoadFailed, 0, ResourceDictionaryManager.GetResource("TaskCenter_Failed_DownLoadCancel")));
        }
        catch (Exception ex)
        {
            // Any other exception, including one thrown by a device operation call, ends the task
            // as a load failure with the elapsed time logged.
            var elapsed = (DateTime.Now - startTime).TotalSeconds;
            NLogHelper.LogError($"4G日志：执行流程异常，TaskId: {task.TaskId}，总耗时: {elapsed:F2}秒", ex);
            onUpdateStatusProgress?.Invoke((CustomTaskStatus.DownLoadFailed, 0, ResourceDictionaryManager.GetResource("Device_RightItemLogLoadFail")));
        }
    }

    /// <summary>
    /// 将记录/压缩失败的 Code 或原始 Message 映射为友好的中文/本语言提示
    /// </summary>
    private static string GetFriendlyDownloadFailedReason(int? code, string? rawMessage)
    {
        // Codes are checked in sequence, and anything not matched, including a null code, falls
        // through to the unknown-error resource. The raw message is not used by any branch.
        if (code == 20)
            return ResourceDictionaryManager.GetResource("FourGLog_Error_SpaceInsufficient");

        // 本地写入失败
        if (code == -1005)
            return ResourceDictionaryManager.GetResource("Download_LocalWriteError");

        // 下载超时 / 网络错误
        if (code == -1004 || code == -1002 || code == -998 || code == -999)
            return ResourceDictionaryManager.GetResource("Download_NetworkError");

        // 远程文件不存在
        if (code == -1006)
            return ResourceDictionaryManager.GetResource("Download_RemoteFileNotFound");

        // 不支持设备 / 设备型号不支持
        if (code == -2001 || code == -2002)
            return ResourceDictionaryManager.GetResource("Download_Unsupported");

        // For example, a reply with code -1006 maps to the remote-file-not-found message, while
        // code 0 or null gets this default.
        return ResourceDictionaryManager.GetResource("Download_UnknownError");
    }

    /// <summary>
    /// 更新任务的 FileName 字段
    /// </summary>
    private void UpdateTaskFileName(string taskId, string fileName)
    {
        // Exceptions are logged and swallowed, so a failure to save the file name never undoes the
        // success already being reported by the download callback.
        try
        {
            var customTask = TaskCenterDB.Instance.QueryTaskByGuid(taskId);
            if (customTask != null)
            {
                // The content is re-read and re-parsed so that only FileName changes and the other
                // stored fields are written back as they are.
                var downloadModel = JsonConvert.DeserializeObject<DownloadModel>(customTask.TaskContent);
                if (downloadModel != null)
                {
                    downloadModel.FileName = fileName;
                    var updatedTaskContent = JsonConvert.SerializeObject(downloadModel);

                    var taskCenterDB = new TaskCenterDB();
                    if (taskCenterDB.ModifyTaskContentByID(taskId, updatedTaskContent))
                    {
                        NLogHelper.LogInfo($"4G日志：已更新任务文件名，TaskId: {taskId}，FileName: {fileName}");
                    }
                    else
                    {
                        NLogHelper.LogWarn($"4G日志：更新任务文件名失败，TaskId: {taskId}，FileName: {fileName}");
                    }
                }
                else
                {
                    NLogHelper.LogWarn($"4G日志：任务内容解析失败，无法更新文件名，TaskId: {taskId}");
                }
            }
            else
            {
                NLogHelper.LogWarn($"4G日志：任务不存在，无法更新文件名，TaskId: {taskId}");
            }
        }
        catch (Exception ex)
        {
            NLogHelper.LogError($"4G日志：更新任务文件名异常，TaskId: {taskId}", ex);
        }
    }
}
