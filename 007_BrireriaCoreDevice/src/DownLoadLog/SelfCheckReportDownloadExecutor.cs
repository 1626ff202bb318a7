/*
 * Runs a self-check report task for one device and reports its state through a callback as
 * (status, percent, message) tuples. ExecuteAsync loads the stored task, deserializes its
 * DownloadModel, looks up the device and a self-check repository, then blocks on
 * ExecuteDownloadFlowAsync. That flow checks whether a check is already running and starts one if
 * not. It then polls the device once a second, mapping progress into 0–40%, asks for the report
 * PDF path, and downloads the file to the task folder with retries, mapping progress into 40–100%
 * through the static _progressRanges table. Cancelling the task's token sends a stop command to
 * the device.
 */
using Brireria.Base.Log;
using Brireria.Base.Network.Http.Interface;
using Brireria.Base.Utils.Helper;
using Brireria.Base.Utils.Models;
using brireria.Core.Device;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using brireria.Core.Device.Protocol;
using Brireria.Core.Device.SelfCheck;
using Brireria.Core.Device.SelfCheck.Model;
using Brireria.Core.TaskCenter;
using static Brireria.Core.Device.DownLoadLog.DownLoadLog;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Brireria.Core.Device.DownLoadLog
{
    /// <summary>
    /// 自检报告下载任务执行器
    /// </summary>
    public class SelfCheckReportDownloadExecutor : ITaskExecutor
    {
        /// <summary>自检报告进度配置：检测 0%-40%，下载 40%-100%</summary>
        private static readonly Dictionary<CustomTaskStatus, (double Min, double Max)> _progressRanges
            = new Dictionary<CustomTaskStatus, (double, double)>
            {
                { CustomTaskStatus.下发任务中,  (0, 0) },   // 不参与整体进度
                { CustomTaskStatus.等待执行,    (0, 0) },   // 不参与整体进度
                { CustomTaskStatus.执行中,      (0, 40) },  // 检测阶段 0%-40%
                { CustomTaskStatus.下载结果,    (40, 100) } // 下载 PDF 40%-100%
            };

        /// <summary>
        /// Despite its name this method is synchronous: it calls Wait() on the flow and holds the
        /// calling thread until the whole check and download end. Each pre-flight step that fails
        /// logs a warning, reports 执行失败 with progress 0 and returns before any command reaches the
        /// device.
        /// </summary>
        public void ExecuteAsync(TaskMetadata task, Action<(CustomTaskStatus, int, string)> onUpdateStatusProgress)
        {
            NLogHelper.LogInfo($"自检报告：执行器开始执行任务，TaskId: {task.TaskId}，TaskType: {task.TaskType}，TaskName: {task.TaskName}，DeviceSn: {task.DeviceSn}");

            try
            {
                // 1. 获取任务详情
                var customTask = TaskCenterDB.Instance.QueryTaskByGuid(task.TaskId);
                // The stored record supplies TaskContent, the JSON that is deserialized next. A
                // missing record fails with the generic "not completed" text.
                if (customTask == null)
                {
                    NLogHelper.LogWarn($"自检报告：任务获取失败，TaskId: {task.TaskId}，DeviceSn: {task.DeviceSn}");
                    onUpdateStatusProgress?.Invoke((CustomTaskStatus.执行失败, 0, ResourceDictionaryManager.GetResource("SelfCheck_NotCompleted", "检测未完成")));
                    return;
                }

                // 2. 解析下载配置
                var downloadModel = Newtonsoft.Json.JsonConvert.DeserializeObject<DownloadModel>(customTask.TaskContent);
                // Malformed JSON throws and is handled by the outer catch as an unknown error.
                // Only a null result is handled here.
                if (downloadModel == null)
                {
                    NLogHelper.LogWarn($"自检报告：任务内容解析失败，TaskId: {task.TaskId}，TaskContent: {customTask.TaskContent}");
                    onUpdateStatusProgress?.Invoke((CustomTaskStatus.执行失败, 0, ResourceDictionaryManager.GetResource("SelfCheck_NotCompleted", "检测未完成")));
                    return;
                }

                NLogHelper.LogDebug($"自检报告：任务内容解析成功，TaskId: {task.TaskId}，DownloadType: {downloadModel.DownloadType}，FileFolder: {downloadModel.FileFolder}，FileName: {downloadModel.FileName}");

                // 3. 校验下载类型
                if (downloadModel.DownloadType != DownloadType.SelfCheckReport)
                {
                    // Only SelfCheckReport configurations are run. Any other download type sent to
                    // this executor fails here.
                    NLogHelper.LogWarn($"自检报告：任务类型不匹配，TaskId: {task.TaskId}，期望: SelfCheckReport，实际: {downloadModel.DownloadType}");
                    onUpdateStatusProgress?.Invoke((CustomTaskStatus.执行失败, 0, ResourceDictionaryManager.GetResource("SelfCheck_NotCompleted", "检测未完成")));
                    return;
                }

                // 4. 获取设备信息
                DeviceManager.Instance.QueryDeviceModelsBySn(task.DeviceSn, out var deviceModel);
                // The return value of QueryDeviceModelsBySn is ignored, and only the out parameter
                // decides. When the resource lookup returns null, the literal offline text is used
                // instead.
                if (deviceModel == null)
                {
                    NLogHelper.LogWarn($"自检报告：设备不存在，TaskId: {task.TaskId}，DeviceSn: {task.DeviceSn}");
                    onUpdateStatusProgress?.Invoke((CustomTaskStatus.执行失败, 0, ResourceDictionaryManager.GetResource("Screen_Offline2") ?? "设备离线"));
                    return;
                }

                NLogHelper.LogInfo($"自检报告：设备信息，TaskId: {task.TaskId}，设备SN: {deviceModel.Sn}，设备名称: {deviceModel.AliasName}，设备类型: {deviceModel.DeviceType}");

                // 5. 获取设备对应的 Repository（工厂自动根据设备类型创建）
                var selfCheckRepository = SelfCheckRepositoryFactory.Create(deviceModel);
                // The repository is chosen from the device model. A null repository fails the task
                // before any self-check command is sent.
                if (selfCheckRepository == null)
                {
                    NLogHelper.LogWarn($"自检报告：Repository创建失败，TaskId: {task.TaskId}，DeviceSn: {task.DeviceSn}，设备类型: {deviceModel.DeviceType}");
                    onUpdateStatusProgress?.Invoke((CustomTaskStatus.执行失败, 0, ResourceDictionaryManager.GetResource("SelfCheck_NotCompleted", "检测未完成")));
                    return;
                }

                NLogHelper.LogInfo($"自检报告：Repository创建成功，TaskId: {task.TaskId}，设备SN: {deviceModel.Sn}，Repository类型: {selfCheckRepository.GetType().Name}");

                // 6. 执行自检流程
                ExecuteDownloadFlowAsync(task, downloadModel, deviceModel, selfCheckRepository, onUpdateStatusProgress, task.Cts).Wait();
            }
            catch (Exception ex)
            {
                // This also catches faults that Wait() wraps in an AggregateException. Every
                // exception is reported with the unknown-error text.
                NLogHelper.LogError($"自检报告：执行器异常，TaskId: {task.TaskId}，TaskType: {task.TaskType}，TaskName: {task.TaskName}，DeviceSn: {task.DeviceSn}", ex);
                onUpdateStatusProgress?.Invoke((CustomTaskStatus.执行失败, 0, ResourceDictionaryManager.GetResource("Download_FailedReason_Unknown", "未知错误")));
            }
        }

        /// <summary>
        /// 先发起自检，再轮询检测状态（0%-40%），完成后写入 PDF 路径并下载（40%-100%）
        /// </summary>
        private async Task ExecuteDownloadFlowAsync(TaskMetadata task, DownloadModel downloadModel, DeviceModel deviceModel, ISelfCheckRepository selfCheckRepository, Action<(CustomTaskStatus, int, string)> onUpdateStatusProgress, System.Threading.CancellationTokenSource cts)
        {
            // A null cts gives CancellationToken.None, so the flow can then only end by completing
            // or failing. startTime is also read inside the download callback to log the total
            // task time.
            var token = cts?.Token ?? System.Threading.CancellationToken.None;
            var startTime = DateTime.Now;
            try
            {
                // ========== 阶段0：预检当前是否已在自检中 ==========
                // 预检读到正在自检(State!=0)则跳过发起，直接进入轮询。
                onUpdateStatusProgress?.Invoke((CustomTaskStatus.下发任务中, 0, "正在获取自检状态..."));
                NLogHelper.LogInfo($"自检报告：阶段0-预检状态，TaskId: {task.TaskId}，设备SN: {deviceModel.Sn}");

                // Both a failed read and a successful read with State 0 leave needStartTest true,
                // so a new check is started in either case. Only a successful read that returns
                // data with a non-zero State skips StartTestCore.
                var preflightStatus = selfCheckRepository.GetTestStatusCore();
                bool needStartTest = true;
                bool skipPolling = false;
                if (preflightStatus != null && preflightStatus.IsSuccess && preflightStatus.Data != null)
                {
                    var info = preflightStatus.Data;
                    if (info.State != 0)
                    {
                        // 已在自检中：跳过发起，直接轮询
                        needStartTest = false;
                        NLogHelper.LogInfo($"自检报告：预检-自检进行中(State={info.State})，跳过 StartTestCore，TaskId: {task.TaskId}，设备SN: {deviceModel.Sn}");
                    }
                }
                else
                {
                    NLogHelper.LogWarn($"自检报告：预检-获取状态失败或无数据，将尝试 StartTestCore，TaskId: {task.TaskId}，设备SN: {deviceModel.Sn}，Code: {preflightStatus?.Code}，Message: {preflightStatus?.Message}");
                }

                // ========== 阶段1：开始自检 ==========
                if (needStartTest)
                {
                    onUpdateStatusProgress?.Invoke((CustomTaskStatus.下发任务中, 0, "正在开始自检..."));
                    NLogHelper.LogInfo($"自检报告：阶段1-开始自检，TaskId: {task.TaskId}，设备SN: {deviceModel.Sn}，开始时间: {startTime:yyyy-MM-dd HH:mm:ss}");
                    var startTestResult = selfCheckRepository.StartTestCore();
                    // A null result fails at once with the Download_UnknownError resource, which
                    // falls back to empty text.
                    if (startTestResult == null)
                    {
                        NLogHelper.LogWarn($"自检报告：开始自检失败(结果为空)，TaskId: {task.TaskId}，设备SN: {deviceModel.Sn}，耗时: {(DateTime.Now - startTime).TotalSeconds:F2}秒");
                        onUpdateStatusProgress?.Invoke((CustomTaskStatus.执行失败, 0, ResourceDictionaryManager.GetResource("Download_UnknownError", string.Empty)));
                        return;
                    }
                    // Code 16 is let through even when IsSuccess is false. For example,
                    // IsSuccess=false with Code=16 skips this block and goes to polling. Code=20
                    // reports the storage text, and any other failing code is translated by
                    // MapDownloadFailedReason.
                    if (!startTestResult.IsSuccess && startTestResult.Code != 16)
                    {
                        // 存储空间不足是设备明确指出的原因，用专门文案而不是"下发任务失败"。
                        string startFailReason;
                        if (startTestResult.Code == 20)
                        {
                            startFailReason = ResourceDictionaryManager.GetResource("Publish_NoSpace") ?? "存储空间不足";
                        }
                        else
                        {
                            startFailReason = MapDownloadFailedReason(startTestResult.Code, startTestResult.Message);
                        }
                        NLogHelper.LogWarn($"自检报告：开始自检失败，TaskId: {task.TaskId}，设备SN: {deviceModel.Sn}，Code: {startTestResult.Code}，Message: {startFailReason}，耗时: {(DateTime.Now - startTime).TotalSeconds:F2}秒");
                        onUpdateStatusProgress?.Invoke((CustomTaskStatus.执行失败, 0, startFailReason));
                        return;
                    }
                    if (startTestResult.Code == 16)
                    {
                        // 老项目语义：code=16 表示“已在自检中/已开始自检”，直接进入轮询节奏，不视为失败。
                        NLogHelper.LogInfo($"自检报告：设备已在自检中(老项目语义)，TaskId: {task.TaskId}，设备SN: {deviceModel.Sn}，Code: {startTestResult.Code}，耗时: {(DateTime.Now - startTime).TotalSeconds:F2}秒，直接进入轮询进度。");
                    }
                    else
                    {
                        NLogHelper.LogInfo($"自检报告：自检已启动，TaskId: {task.TaskId}，设备SN: {deviceModel.Sn}，Code: {startTestResult.Code}，耗时: {(DateTime.Now - startTime).TotalSeconds:F2}秒");
                    }
                }

                // ========== 阶段2：轮询检测状态（0% - 40%）==========
                {
                    // The loop ends when a successful read returns State 0, when the token is
                    // cancelled, or after three failed reads in a row. A successful read with null
                    // Data resets the failure count but neither completes nor reports progress, so
                    // polling simply continues.
                    bool isCompleted = skipPolling;
                    if (!isCompleted)
                        onUpdateStatusProgress?.Invoke((CustomTaskStatus.执行中, 0, "正在检测中..."));

                    var pollingStartTime = DateTime.Now;
                    NLogHelper.LogInfo($"自检报告：阶段2-轮询检测状态，TaskId: {task.TaskId}，设备SN: {deviceModel.Sn}，轮询周期: 1秒，跳过轮询: {skipPolling}");

                    int pollingProgress = 0;
                    int maxPollingProgress = 40; // 检测阶段最大进度 40%
                    int failTime = 0; // 连续失败次数，对齐老项目 failTime
                    int maxPollingFailTime = 3;
                    int pollingCount = 0;
                    // 预检已成功且未完成：首轮复用预检结果，避免立刻再查一次
                    bool usePreflightOnce = !needStartTest && !skipPolling && preflightStatus != null && preflightStatus.IsSuccess && preflightStatus.Data != null;

                    // Task.Delay with the token throws TaskCanceledException once the token is
                    // cancelled. That exception is an OperationCanceledException, so it reaches
                    // the outer handler, which also sends the stop command.
                    while (!isCompleted && !token.IsCancellationRequested)
                    {
                        pollingCount++;
                        ResultData<TestInfoResult> tmp;

                        if (usePreflightOnce)
                        {
                            tmp = preflightStatus;
                            usePreflightOnce = false;
                        }
                        else
                        {
                            ////// 延迟 1 秒后开始轮询（老项目 PollingTesting 内 Task.Delay(1000)）
                            await Task.Delay(1000, token);

                            // 再次检查取消
                            if (token.IsCancellationRequested)
                            {
                                NLogHelper.LogWarn($"自检报告：轮询检测被取消，TaskId: {task.TaskId}，设备SN: {deviceModel.Sn}，轮询次数: {pollingCount}，耗时: {(DateTime.Now - pollingStartTime).TotalSeconds:F2}秒");

                                // 发送关闭自检命令
                                try
                                {
                                    var stopTestResult = selfCheckRepository.StopTestCore();
                                    NLogHelper.LogInfo($"自检报告：发送停止自检命令，TaskId: {task.TaskId}，设备SN: {deviceModel.Sn}，Code: {stopTestResult.Code}");
                                }
                                catch (Exception stopEx)
                                {
                                    NLogHelper.LogWarn($"自检报告：停止自检接口调用异常，TaskId: {task.TaskId}，设备SN: {deviceModel.Sn}，Exception: {stopEx.Message}");
                                }

                                onUpdateStatusProgress?.Invoke((CustomTaskStatus.执行失败, 0, "操作被取消"));
                                return;
                            }

                            // Each poll after the first comes from a fresh status read that
                            // follows the one-second delay.
                            tmp = selfCheckRepository.GetTestStatusCore();
                        }

                        // 轮询 continue 点检查
                        if (token.IsCancellationRequested)
                        {
                            NLogHelper.LogWarn($"自检报告：轮询检测被取消，TaskId: {task.TaskId}，设备SN: {deviceModel.Sn}，轮询次数: {pollingCount}，耗时: {(DateTime.Now - pollingStartTime).TotalSeconds:F2}秒");

                            // 发送关闭自检命令
                            try
                            {
                                var stopTestResult = selfCheckRepository.StopTestCore();
                                NLogHelper.LogInfo($"自检报告：发送停止自检命令，TaskId: {task.TaskId}，设备SN: {deviceModel.Sn}，Code: {stopTestResult.Code}");
                            }
                            catch (Exception stopEx)
                            {
                                NLogHelper.LogWarn($"自检报告：停止自检接口调用异常，TaskId: {task.TaskId}，设备SN: {deviceModel.Sn}，Exception: {stopEx.Message}");
                            }

                            onUpdateStatusProgress?.Invoke((CustomTaskStatus.执行失败, 0, "操作被取消"));
                            return;
                        }

                        // 失败计数与死循环防护（对齐老项目）：若接口失败，连续失败 3 次视为失败并退出
                        if (tmp == null || !tmp.IsSuccess)
                        {
                            // failTime counts consecutive failures only, because any successful
                            // read resets it to 0. For example, fail, fail, success, fail leaves
                            // failTime at 1, while three failures in a row end the task.
                            failTime++;
                            NLogHelper.LogWarn($"自检报告：获取检测状态失败，TaskId: {task.TaskId}，设备SN: {deviceModel.Sn}，轮询次数: {pollingCount}，失败次数: {failTime}/{maxPollingFailTime}，Code: {tmp?.Code}，Message: {tmp?.Message}");

                            if (failTime >= maxPollingFailTime)
                            {
                                // The code of the third failing result picks the message. -998,
                                // -999, -1004 and -1002 each map to their own resource key. Any
                                // other code, or a resource lookup that returns null, falls back
                                // to the too-many-failures text. A null result counts as code 0.
                                int code = tmp?.Code ?? 0;
                                string failReason = null;
                                if (code == -998)
                                {
                                    failReason = ResourceDictionaryManager.GetResource("Screen_Offline2");
                                }
                                else if (code == -999)
                                {
                                    failReason = ResourceDictionaryManager.GetResource("Device_Operation_Device_Online_NotLogin");
                                }
                                else if (code == -1004)
                                {
                                    failReason = ResourceDictionaryManager.GetResource("Device_Operation_Timeout");
                                }
                                else if (code == -1002)
                                {
                                    failReason = ResourceDictionaryManager.GetResource("Device_Operation_Failed");
                                }
                                if (failReason == null)
                                {
                                    failReason = ResourceDictionaryManager.GetResource("SelfCheck_GetStatusFailTooManyTimes", "获取检测状态失败次数过多");
                                }

                                NLogHelper.LogError($"自检报告：获取检测状态失败次数过多，TaskId: {task.TaskId}，设备SN: {deviceModel.Sn}，失败次数: {failTime}，Code: {code}，FailReason: {failReason}，耗时: {(DateTime.Now - pollingStartTime).TotalSeconds:F2}秒");
                                onUpdateStatusProgress?.Invoke((CustomTaskStatus.执行失败, 0, failReason));
                                return;
                            }
                            continue;
                        }

                        // 成功后复位失败计数（与老项目一致）
                        failTime = 0;

                        if (tmp.Data != null)
                        {
                            // State=0 表示检测完成
                            isCompleted = tmp.Data.State == 0;

                            // 计算检测进度 (0% - 40%)
                            if (tmp.Data.TotalCheckNum > 0)
                            {
                                // Example: 3 of 10 checks done gives 3/10*40 = 12. Math.Min keeps
                                // the value at or below 40 even if the completed count exceeds the
                                // total. When TotalCheckNum is 0, the else branch instead raises
                                // the value by one per successful read, stopping at 40.
                                var calculatedProgress = (int)((double)tmp.Data.CompletedCheckNum / tmp.Data.TotalCheckNum * maxPollingProgress);
                                pollingProgress = Math.Min(calculatedProgress, maxPollingProgress);
                            }
                            else
                            {
                                pollingProgress = Math.Min(pollingProgress + 1, maxPollingProgress);
                            }

                            // 每 5 秒输出一次检测状态日志（或状态变化时输出）
                            if (pollingCount % 5 == 0 || isCompleted || tmp.Data.State != 0)
                            {
                                NLogHelper.LogDebug($"自检报告：检测状态，TaskId: {task.TaskId}，设备SN: {deviceModel.Sn}，轮询次数: {pollingCount}，State: {tmp.Data.State}，进度: {pollingProgress}%，已完成: {tmp.Data.CompletedCheckNum}/{tmp.Data.TotalCheckNum}，检测时间: {tmp.Data.CheckTime}，耗时: {(DateTime.Now - pollingStartTime).TotalSeconds:F2}秒");
                            }

                            // pollingProgress is the value within this stage (0–40). It is passed
                            // with the 执行中 range from _progressRanges to the shared ITaskExecutor
                            // helper, and the helper's result is the percentage sent to the
                            // callback.
                            var overallProgress = ITaskExecutor.CalculateOverallProgress(CustomTaskStatus.执行中, pollingProgress, _progressRanges);
                            onUpdateStatusProgress?.Invoke((CustomTaskStatus.执行中, (int)overallProgress, $"检测中... {tmp.Data.CompletedCheckNum}/{tmp.Data.TotalCheckNum}"));
                        }
                    }

                    // 检查是否被取消
                    if (token.IsCancellationRequested)
                    {
                        // This is reached when the while condition saw the token cancelled. The
                        // method returns without any further status callback.
                        return; // 已在内部处理
                    }

                    // 检测未完成（可能是超时）
                    if (!isCompleted)
                    {
                        NLogHelper.LogWarn($"自检报告：检测未完成，TaskId: {task.TaskId}，设备SN: {deviceModel.Sn}，轮询次数: {pollingCount}，耗时: {(DateTime.Now - pollingStartTime).TotalSeconds:F2}秒");
                        onUpdateStatusProgress?.Invoke((CustomTaskStatus.执行失败, 0, ResourceDictionaryManager.GetResource("SelfCheck_NotCompleted", "检测未完成")));
                        return;
                    }

                    NLogHelper.LogInfo($"自检报告：检测完成，TaskId: {task.TaskId}，设备SN: {deviceModel.Sn}，轮询次数: {pollingCount}，耗时: {(DateTime.Now - pollingStartTime).TotalSeconds:F2}秒");
                }

                // ========== 阶段3：获取 PDF 路径（检测完成，40%） ==========
                onUpdateStatusProgress?.Invoke((CustomTaskStatus.下载结果, 40, "正在获取报告路径..."));
                var getPathStartTime = DateTime.Now;
                NLogHelper.LogInfo($"自检报告：阶段3-开始获取报告路径，TaskId: {task.TaskId}，设备SN: {deviceModel.Sn}");

                // pdfPath is written by the callback before the TaskCompletionSource completes, so
                // it is set by the time the await resumes. TrySetResult ignores any repeat call.
                string pdfPath = string.Empty;
                var tcsGetPath = new TaskCompletionSource<bool>();
                selfCheckRepository.DownloadTestResultCore((res) =>
                {
                    // A successful response with an empty or whitespace PdfPath also counts as
                    // failure. The callback reports the failure itself, so the awaiting code only
                    // returns.
                    if (!res.IsSuccess || res.Data == null || string.IsNullOrWhiteSpace(res.Data.PdfPath))
                    {
                        var failReason = MapDownloadFailedReason(res.Code, res.Message);
                        NLogHelper.LogWarn($"自检报告：获取报告路径失败，TaskId: {task.TaskId}，设备SN: {deviceModel.Sn}，Code: {res.Code}，Message: {res.Message}，耗时: {(DateTime.Now - getPathStartTime).TotalSeconds:F2}秒");
                        onUpdateStatusProgress?.Invoke((CustomTaskStatus.执行失败, 0, failReason));
                        tcsGetPath.TrySetResult(false);
                        return;
                    }
                    pdfPath = res.Data.PdfPath;
                    NLogHelper.LogInfo($"自检报告：获取报告路径成功，TaskId: {task.TaskId}，设备SN: {deviceModel.Sn}，PdfPath: {pdfPath}，耗时: {(DateTime.Now - getPathStartTime).TotalSeconds:F2}秒");
                    tcsGetPath.TrySetResult(true);
                });

                bool getPathSucceeded = await tcsGetPath.Task;
                if (!getPathSucceeded)
                {
                    return; // 失败已在回调中通知
                }

                // ========== 阶段4：下载文件（40% - 100%） ==========
                var fileName = System.IO.Path.GetFileName(pdfPath);
                if (string.IsNullOrEmpty(fileName))
                {
                    fileName = $"SelfCheckReport_{deviceModel.Sn}_{DateTime.Now:yyyyMMddHHmmss}.pdf";
                }

                // The file is written into the FileFolder from the task configuration, under the
                // name chosen above.
                var localPath = System.IO.Path.Combine(downloadModel.FileFolder, fileName);

                onUpdateStatusProgress?.Invoke((CustomTaskStatus.下载结果, 40, "正在下载报告..."));
                var downloadStartTime = DateTime.Now;
                NLogHelper.LogInfo($"自检报告：阶段4-开始下载文件，TaskId: {task.TaskId}，设备SN: {deviceModel.Sn}，远程路径: {pdfPath}，本地路径: {localPath}");

                bool downloadSucceeded = false;
                // This default is reported only if no attempt set a reason. Each failed attempt
                // overwrites it with its own mapped reason.
                string lastFailedReason = ResourceDictionaryManager.GetResource("Device_RightItemLogLoadFail");
                const int maxDownloadRetryCount = 2;

                // Attempts run 0 through 2: one initial try plus up to two retries, each retry
                // waiting 800 ms first. Example: -1004 three times gives three tries and then the
                // network-error text. A code such as -1006 stops after the first try.
                for (int attempt = 0; attempt <= maxDownloadRetryCount; attempt++)
                {
                    // This throw, like the cancelled Delay below, is caught by the
                    // OperationCanceledException handler, which sends the stop command.
                    token.ThrowIfCancellationRequested();

                    if (attempt > 0)
                    {
                        NLogHelper.LogWarn($"自检报告：下载重试，TaskId: {task.TaskId}，设备SN: {deviceModel.Sn}，第 {attempt} 次重试，共 {maxDownloadRetryCount} 次");
                        onUpdateStatusProgress?.Invoke((CustomTaskStatus.下载结果, 40, "正在重试下载报告..."));
                        await Task.Delay(800, token);
                    }

                    var tcsDownload = new TaskCompletionSource<bool>();
                    // These are created again for each attempt, so the per-percent report counts,
                    // the total size, the speed timestamp and the retry flag start fresh on every
                    // try.
                    var progressReportCount = new Dictionary<int, int>();
                    long? totalFileSize = null;
                    DateTime? lastProgressTime = null;
                    // canRetry is set inside the result callback before TrySetResult(false), so
                    // the break condition after the await reads the value from this attempt.
                    bool canRetry = false;

                    selfCheckRepository.DownloadSelfCheckResult(localPath, pdfPath, (result) =>
                    {
                        if (result.IsSuccess)
                        {
                            // downloadStartTime is set once before the retry loop. On a retry, the
                            // duration and speed logged here therefore include earlier attempts
                            // and the retry delays.
                            var downloadDuration = DateTime.Now - downloadStartTime;
                            var downloadSpeed = totalFileSize.HasValue && downloadDuration.TotalSeconds > 0
                                ? (totalFileSize.Value / downloadDuration.TotalSeconds) / 1024.0 / 1024.0
                                : 0;
                            NLogHelper.LogInfo($"自检报告：下载成功，TaskId: {task.TaskId}，设备SN: {deviceModel.Sn}，本地路径: {localPath}，文件大小: {totalFileSize ?? 0}字节，耗时: {downloadDuration.TotalSeconds:F2}秒，平均速度: {downloadSpeed:F2}MB/s");

                            try
                            {
                                // After a successful download, the stored TaskContent is read
                                // again and its FileName is set to the name actually written. Any
                                // failure in this update is only logged and does not fail the
                                // task.
                                var taskForUpdate = TaskCenterDB.Instance.QueryTaskByGuid(task.TaskId);
                                if (taskForUpdate != null)
                                {
                                    var updatedModel = Newtonsoft.Json.JsonConvert.DeserializeObject<DownloadModel>(taskForUpdate.TaskContent);
                                    if (updatedModel != null)
                                    {
                                        updatedModel.FileName = fileName;
                                        var updatedTaskContent = Newtonsoft.Json.JsonConvert.SerializeObject(updatedModel);
                                        var updateResult = new TaskCenterDB().ModifyTaskContentByID(task.TaskId, updatedTaskContent);
                                        if (updateResult)
                                        {
                                            NLogHelper.LogInfo($"自检报告：已更新任务文件名，TaskId: {task.TaskId}，FileName: {fileName}");
                                        }
                                        else
                                        {
                                            NLogHelper.LogWarn($"自检报告：更新任务文件名失败，TaskId: {task.TaskId}，FileName: {fileName}");
                                        }
                                    }
                                    else
                                    {
                                        NLogHelper.LogWarn($"自检报告：任务内容解析失败，无法更新文件名，TaskId: {task.TaskId}");
                                    }
                                }
                                else
                                {
                                    NLogHelper.LogWarn($"自检报告：任务不存在，无法更新文件名，TaskId: {task.TaskId}");
                                }
                            }
                            catch (Exception ex)
                            {
                                NLogHelper.LogError($"自检报告：更新任务文件名异常，TaskId: {task.TaskId}", ex);
                            }

                            var totalDuration = DateTime.Now - startTime;
                            NLogHelper.LogInfo($"自检报告：任务完成，TaskId: {task.TaskId}，设备SN: {deviceModel.Sn}，总耗时: {totalDuration.TotalSeconds:F2}秒");
                            tcsDownload.TrySetResult(true);
                        }
                        else
                        {
                            var downloadDuration = DateTime.Now - downloadStartTime;
                            // Only the four codes accepted by IsRetryableDownloadError allow
                            // another attempt. Any other code ends the loop with its mapped
                            // reason.
                            canRetry = IsRetryableDownloadError(result.Code);
                            lastFailedReason = MapDownloadFailedReason(result.Code, result.Message);
                            NLogHelper.LogWarn($"自检报告：下载失败，TaskId: {task.TaskId}，设备SN: {deviceModel.Sn}，Code: {result.Code}，Message: {result.Message}，UiMessage: {lastFailedReason}，可重试: {canRetry}，耗时: {downloadDuration.TotalSeconds:F2}秒");
                            tcsDownload.TrySetResult(false);
                        }
                    }, (totalBytes, bytesTransferred) =>
                    {
                        // Ticks with a zero total, or that arrive after cancellation, are ignored.
                        // The first usable tick records the file size used for the final speed
                        // log.
                        if (totalBytes > 0 && !token.IsCancellationRequested)
                        {
                            if (!totalFileSize.HasValue)
                            {
                                totalFileSize = totalBytes;
                                NLogHelper.LogInfo($"自检报告：开始下载，TaskId: {task.TaskId}，设备SN: {deviceModel.Sn}，文件总大小: {totalBytes}字节 ({totalBytes / 1024.0 / 1024.0:F2}MB)");
                            }

                            // 下载阶段进度：40% - 100%（占 60%）
                            var downloadProgress = (int)((double)bytesTransferred / totalBytes * 60);
                            var currentProgress = 40 + downloadProgress;

                            // With a limit of 1, each whole percentage from 40 to 100 is reported
                            // at most once per attempt, so one attempt sends at most 61 progress
                            // updates.
                            if (CanReportProgress(currentProgress, progressReportCount, 1))
                            {
                                var currentTime = DateTime.Now;
                                var speed = 0.0;

                                // The first reported tick has no earlier timestamp, so its speed
                                // is 0. Later ticks divide all bytes so far by the time since
                                // downloadStartTime, which gives an average speed rather than the
                                // rate since the last tick.
                                if (lastProgressTime.HasValue)
                                {
                                    var progressTimeDiff = (currentTime - lastProgressTime.Value).TotalSeconds;
                                    var progressBytesDiff = bytesTransferred;
                                    if (progressTimeDiff > 0)
                                    {
                                        speed = (progressBytesDiff / (currentTime - downloadStartTime).TotalSeconds) / 1024.0 / 1024.0;
                                    }
                                }
                                lastProgressTime = currentTime;

                                NLogHelper.LogDebug($"自检报告：下载进度，TaskId: {task.TaskId}，设备SN: {deviceModel.Sn}，进度: {currentProgress}%，已下载: {bytesTransferred}/{totalBytes}字节，速度: {speed:F2}MB/s");

                                var overallProgress = ITaskExecutor.CalculateOverallProgress(CustomTaskStatus.下载结果, currentProgress, _progressRanges);
                                onUpdateStatusProgress?.Invoke((CustomTaskStatus.下载结果, (int)overallProgress, $""));
                            }
                        }
                    });

                    downloadSucceeded = await tcsDownload.Task;
                    // Stop on success, on an error that is not retryable, or after the last
                    // allowed attempt. Otherwise the loop goes on to the next try.
                    if (downloadSucceeded || !canRetry || attempt >= maxDownloadRetryCount)
                    {
                        break;
                    }
                }

                // Only a successful download reaches 执行完成 with 100. A failure reports the reason
                // from the last attempt.
                if (downloadSucceeded)
                {
                    onUpdateStatusProgress?.Invoke((CustomTaskStatus.执行完成, 100, ""));
                }
                else
                {
                    onUpdateStatusProgress?.Invoke((CustomTaskStatus.执行失败, 0, lastFailedReason));
                }
            }
            catch (OperationCanceledException)
            {
                // 确保发送关闭自检命令
                try
                {
                    // The stop command is sent whatever phase was cancelled, including the
                    // download phase after the check has already finished. If the stop call
                    // throws, the error is only logged.
                    var stopTestResult = selfCheckRepository.StopTestCore();
                    NLogHelper.LogInfo($"自检报告：操作被取消时发送停止自检命令，TaskId: {task.TaskId}，设备SN: {deviceModel.Sn}，Code: {stopTestResult.Code}");
                }
                catch (Exception stopEx)
                {
                    NLogHelper.LogWarn($"自检报告：操作被取消时停止自检接口调用异常，TaskId: {task.TaskId}，设备SN: {deviceModel.Sn}，Exception: {stopEx.Message}");
                }

                var cancelDuration = DateTime.Now - startTime;
                NLogHelper.LogWarn($"自检报告：操作被取消，TaskId: {task.TaskId}，设备SN: {deviceModel.Sn}，总耗时: {cancelDuration.TotalSeconds:F2}秒");
                onUpdateStatusProgress?.Invoke((CustomTaskStatus.执行失败, 0, "操作被取消"));
            }
            catch (Exception ex)
            {
                // Any other error from the flow is reported as unknown. Cancellation is handled in
                // the handler above.
                var duration = DateTime.Now - startTime;
                NLogHelper.LogError($"自检报告：执行流程异常，TaskId: {task.TaskId}，设备SN: {deviceModel.Sn}，总耗时: {duration.TotalSeconds:F2}秒", ex);
                onUpdateStatusProgress?.Invoke((CustomTaskStatus.执行失败, 0, ResourceDictionaryManager.GetResource("Download_FailedReason_Unknown", "未知错误")));
            }
        }

        /// <summary>判断是否可以上报进度（避免相同进度重复上报）</summary>
        private bool CanReportProgress(int currentProgress, Dictionary<int, int> progressReportCount, int sameProgressReportMaxCount = 1)
        {
            // The dictionary keeps a count per percentage. For example, with the maximum at 1, the
            // first 55 returns true and stores 1, and every later 55 returns false.
            if (!progressReportCount.ContainsKey(currentProgress))
            {
                progressReportCount[currentProgress] = 1;
                return true;
            }

            if (progressReportCount[currentProgress] < sameProgressReportMaxCount)
            {
                progressReportCount[currentProgress]++;
                return true;
            }

            return false;
        }

        /// <summary>
        /// These four codes are the ones the polling stage maps to specific messages. Here they
        /// allow a download retry, and MapDownloadFailedReason shows them with the network-error
        /// text.
        /// </summary>
        private static bool IsRetryableDownloadError(int code)
        {
            return code == -1004 || code == -1002 || code == -998 || code == -999;
        }

        /// <summary>
        /// Checks run in this order. 513 maps to the network-error text, -1005 to the local-write
        /// text, the retryable codes to the network-error text, and -1006 to the
        /// remote-file-not-found text. Any other code, including 0, falls back to the unknown-error
        /// resource.
        /// </summary>
        private static string MapDownloadFailedReason(int code, string rawMessage = null)
        {
            if (code == 513)
            {
                return ResourceDictionaryManager.GetResource("Download_NetworkError");
            }
            if (code == -1005)
            {
                return ResourceDictionaryManager.GetResource("Download_LocalWriteError");
            }
            if (IsRetryableDownloadError(code))
            {
                return ResourceDictionaryManager.GetResource("Download_NetworkError");
            }
            if (code == -1006)
            {
                return ResourceDictionaryManager.GetResource("Download_RemoteFileNotFound");
            }
            return ResourceDictionaryManager.GetResource("Download_FailedReason_Unknown", "未知错误");
        }
    }
}
