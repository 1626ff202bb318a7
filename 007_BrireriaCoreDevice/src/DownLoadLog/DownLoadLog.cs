/*
 * Downloads diagnostic logs for a device task and reports progress and outcome through the
 * caller's callbacks. DownLoadingLogNew loads the stored task, reads its JSON into a DownloadModel
 * and, by download type, runs one of three async routines, blocking until it finishes through
 * AwaitWithCancellation. The system-log and running-log routines ask the device for a remote zip
 * path, record the file name in the task, poll the device every two seconds until compression is
 * done, then transfer the zip into the local folder. The ViPlex routine instead packs the local
 * application log folder into a zip in two stages through temporary files, falling back to
 * CopyFileAndZip for files it cannot read directly. One CancellationTokenSource is checked between
 * steps and inside every callback, and a cancellation at any point turns the result into false.
 */
using System.IO.Compression;
using System.Runtime.InteropServices;
using Config;
using Newtonsoft.Json;
using Brireria.Base.Log;
using Brireria.Base.Network.Http;
using Brireria.Base.Network.Http.Interface;
using Brireria.Base.Uitls;
using Brireria.Base.Utils.Helper;
using Brireria.Base.Utils.Models;
using Brireria.Core.Device.DownLoadLog.PlayLog;
using Brireria.Core.TaskCenter;
using brireria.Core.Device;
using brireria.Core.Device.Control.Publish;
using brireria.Core.Device.Model.Protocol;
using brireria.Core.Device.Protocol;

namespace Brireria.Core.Device.DownLoadLog
{
    /// <summary>
    /// 下载日志执行器
    /// </summary>
    public class DownLoadLog
    {
        /// <summary>
        /// Kinds of download a task can request; the numeric values are what the task's JSON
        /// content carries. Only SystemLog, RunningLog and ViplexLog are carried out here;
        /// ProgramProtocol and SelfCheckReport are logged and refused, and FourGLog and PlayLog
        /// fall into the unsupported-type branch of DownLoadingLogNew.
        /// </summary>
        public enum DownloadType
        {
            /// <summary>
            /// 系统日志
            /// </summary>
            SystemLog = 0,
            /// <summary>
            /// 运行日志
            /// </summary>
            RunningLog = 1,
            /// <summary>
            /// ViPlex日志
            /// </summary>
            ViplexLog = 2,
            /// <summary>
            /// 节目协议
            /// </summary>
            ProgramProtocol = 3,
            /// <summary>
            /// 自检
            /// </summary>
            SelfCheckReport = 4,
            /// <summary>
            /// 4G模块日志
            /// </summary>
            FourGLog = 5,

            /// <summary>
            /// 历史播放日志
            /// </summary>
            PlayLog = 6
        }

        /// <summary>
        /// Task parameters read by Newtonsoft.Json from CustomTask.TaskContent. FileFolder is the
        /// local destination folder; FileName is overwritten with the remote zip's name once the
        /// device reports it, and the whole model is then written back to the task record.
        /// </summary>
        public class DownloadModel
        {
            /// <summary>
            /// 下载类型
            /// </summary>
            public DownloadType DownloadType { get; set; }

            /// <summary>
            /// 本地文件夹
            /// </summary>
            public string FileFolder { get; set; }
            /// <summary>
            /// 文件名
            /// </summary>
            public string FileName { get; set; }

            /// <summary>
            /// 设备唯一标识（用于标识唯一设备）
            /// </summary>
            public string Identifier { get; set; }

            /// <summary>
            /// 录制时长（单位：秒）
            /// </summary>
            public int? Duration { get; set; }

            /// <summary>
            /// 录制是否已经开始
            /// </summary>
            public bool RecordingAlreadyStarted { get; set; }

            /// <summary>
            /// 录制开始时间（通过这个变量进行断点续传）
            /// </summary>
            public string RecordingStartedAt { get; set; }

            #region 历史播放日志参数

            /// <summary>
            /// 下载的开始日期【afterYearMonth】
            /// </summary>
            public DateTime? PlayLogStartDate { get; set; }
            /// <summary>
            /// 下载的结束日期【beforeYearMonth】
            /// </summary>
            public DateTime? PlayLogEndDate { get; set; }
            /// <summary>
            /// 导出的文件格式
            /// </summary>
            public PlayLogExportFormat PlayLogExportFormat { get; set; }
            /// <summary>
            /// 导出的日期
            /// </summary>
            public List<string> PlayLogDates { get; set; }
            /// <summary>
            /// 历史播放日志导出的基础路径
            /// </summary>
            public string PlayLogBaseUrl { get; set; }

            #endregion
        }

        /// <summary>
        /// Shared by every instance, so calls to CopyFileAndZip from any number of downloads run
        /// one at a time.
        /// </summary>
        private static readonly object _lockObject = new object();

        /// <summary>
        /// Synchronous entry point for one download task: it finds the task by taskId, reads its
        /// parameters and blocks until the matching routine ends. It returns false without invoking
        /// any callback when the task is gone, its content deserializes to null, or the type is not
        /// handled here; otherwise the result is the routine's result as filtered by
        /// AwaitWithCancellation.
        /// </summary>
        public bool DownLoadingLogNew(string taskId, string deviceSn, CancellationTokenSource cancelToken, ProgressCallback progressCallback, RequestCallback requestCallback)
        {
            // The task is read through the TaskCenterDB singleton; a null result means the task
            // was removed before this ran.
            CustomTask customTask = NormalSingleton<TaskCenter.TaskCenterDB>.Instance.QueryTaskByGuid(taskId);
            if (customTask != null)
            {
                // TaskContent holds the DownloadModel as JSON; a null model is treated as missing
                // parameters.
                DownloadModel downloadmodel = JsonConvert.DeserializeObject<DownloadModel>(customTask.TaskContent);
                if (downloadmodel != null)
                {
                    if (downloadmodel.DownloadType == DownloadType.SystemLog)
                    {
                        // Each routine is started here and then waited on synchronously, so this
                        // thread stays blocked for the whole compression and transfer.
                        return AwaitWithCancellation(DownLoadingSystemLogNewAsync(deviceSn, downloadmodel, cancelToken, progressCallback, requestCallback, customTask), cancelToken.Token);
                    }
                    else if (downloadmodel.DownloadType == DownloadType.RunningLog)
                    {
                        return AwaitWithCancellation(DownLoadingRunningLogNewAsync(deviceSn, downloadmodel, cancelToken, progressCallback, requestCallback, customTask), cancelToken.Token);
                    }
                    else if (downloadmodel.DownloadType == DownloadType.ViplexLog)
                    {
                        return AwaitWithCancellation(DownLoadingViplexLogAsync(deviceSn, downloadmodel, cancelToken, progressCallback, requestCallback, customTask), cancelToken.Token);
                    }
                    else if (downloadmodel.DownloadType == DownloadType.ProgramProtocol)
                    {
                        // ProgramProtocol 的下载由 ProgramProtocolDownloadExecutor 处理，这里不再重复处理
                        NLogHelper.LogWarn($"节目协议下载应由ProgramProtocolDownloadExecutor处理");
                        // Returns false without calling requestCallback, so the caller only sees a
                        // failed result.
                        return false;
                    }
                    else if (downloadmodel.DownloadType == DownloadType.SelfCheckReport)
                    {
                        // SelfCheckReport 的下载由 SelfCheckReportDownloadExecutor 处理，这里不再重复处理
                        NLogHelper.LogWarn($"自检报告下载应由SelfCheckReportDownloadExecutor处理");
                        return false;
                    }
                    else
                    {
                        // Reached by FourGLog, PlayLog and any other value that the JSON maps onto
                        // the enum.
                        NLogHelper.LogWarn($"下载日志失败，为支持的日志类型：{downloadmodel.DownloadType.ToString()}");
                        return false;
                    }
                }
                else
                {
                    NLogHelper.LogWarn($"下载日志失败，下载参数为空{taskId}");
                    return false;
                }
            }
            else
            {
                NLogHelper.LogWarn($"下载日志失败，任务已经不存在{taskId}");
                return false;
            }
        }

        /// <summary>
        /// Fetches the device's system log in three steps: get the remote zip path, poll until the
        /// device reports the zip is ready, then transfer it to FileFolder. Each step bridges the
        /// repository's callback to an awaitable TaskCompletionSource. Path and compression
        /// failures forward the device's code and message to requestCallback; a missing device or
        /// cancellation returns false without it.
        /// </summary>
        private async Task<bool> DownLoadingSystemLogNewAsync(string deviceSn, DownloadModel downloadmodel, CancellationTokenSource cancelToken, ProgressCallback progressCallback, RequestCallback requestCallback, CustomTask customTask = null)
        {
            NLogHelper.LogInfo($"下载系统日志【{deviceSn}】，本地路径：{downloadmodel.FileFolder}");
            var token = cancelToken.Token;
            // The device is looked up by serial number; without it no repository can be built.
            DeviceManager.Instance.QueryDeviceModelsBySn(deviceSn, out var device);
            if (device == null)
            {
                NLogHelper.LogWarn($"下载系统日志【{deviceSn}】屏幕不存在");
                return false;
            }
            DeviceControlRepositories baseRepository = new DeviceControlRepositories(device);

            string logPath = string.Empty;
            // Completed from inside the repository callback; awaiting it turns the callback API
            // into a sequential async step.
            var tcsPath = new TaskCompletionSource<bool>(token);
            // logPath is assigned before TrySetResult, so the value is in place when the await
            // below resumes.
            baseRepository.LogRepository.GetSysLogFtpPath(r =>
            {
                if (r.IsSuccess)
                {
                    logPath = r.Data.ZipUrl;
                    NLogHelper.LogInfo($"下载系统日志【{deviceSn}】，获取系统日志路径成功，远端路径：{logPath}");
                    tcsPath.TrySetResult(true);
                }
                else
                {
                    NLogHelper.LogWarn($"下载系统日志【{deviceSn}】，获取系统日志路径失败：{r.Message}");
                    requestCallback?.Invoke(ResultData<string>.Create(r.Code, r.Message));
                    tcsPath.TrySetResult(false);
                }
            });

            // Fails both when the device reports an error and when it succeeds with an empty or
            // whitespace ZipUrl.
            if (!await tcsPath.Task || string.IsNullOrWhiteSpace(logPath))
            {
                NLogHelper.LogWarn($"下载系统日志【{deviceSn}】获取系统日志路径为空返回");
                return false;
            }

            // The file name taken from the remote path is saved into the task record so the stored
            // task names the file this download produces. A new TaskCenterDB instance is used for
            // the write.
            if (customTask != null)
            {
                string fileName = Path.GetFileName(logPath);
                downloadmodel.FileName = fileName;
                string taskContent = JsonConvert.SerializeObject(downloadmodel);
                new TaskCenter.TaskCenterDB().ModifyTaskContentByID(customTask.TaskId, taskContent);
            }

            int DownLoadingSysPercent = 0;
            bool Complated = false;
            // Keyed by whole percentage; CanReportProgress uses it to pass each transfer
            // percentage through once.
            Dictionary<int,int> progressReportCount = new Dictionary<int, int>();
            // Polls the device until it reports the zip is finished or cancellation is requested;
            // each round waits for the check callback before deciding whether to sleep.
            while (!Complated && !token.IsCancellationRequested)
            {
                var tcsCheck = new TaskCompletionSource<bool>(token);
                baseRepository.LogRepository.CheckSysLogZip(r =>
                {
                    if (r.IsSuccess && r.Data != null)
                    {
                        // Whether the device has finished compressing; the loop ends on the first
                        // poll that reports true.
                        Complated = r.Data.Result;
                        // 下载进度随机增加
                        int difPercent = NumberHelper.GenerateSecureRandomNumber(1, 10);
                        // Compression progress is simulated: every successful poll adds a random
                        // step, but never lets it reach 100. For example, at 95 a step of 7 would
                        // give 102, so it stays 95; only completion sets 100.
                        if (DownLoadingSysPercent + difPercent < 100)
                        {
                            DownLoadingSysPercent += difPercent;
                        }
                        NLogHelper.LogInfo($"下载系统日志【{deviceSn}】压缩状态：{r.Data.Result}；压缩进度{DownLoadingSysPercent}");
                        progressCallback?.Invoke(CustomTaskStatus.Progress, DownLoadingSysPercent);
                        tcsCheck.TrySetResult(true);
                    }
                    else
                    {
                        // A failed check during cancellation is logged as a cancel and is not
                        // forwarded to requestCallback.
                        if (token.IsCancellationRequested)
                        {
                            NLogHelper.LogWarn($"下载系统日志【{deviceSn}】压缩中操作被取消");
                            tcsCheck.TrySetResult(false);
                        }
                        else
                        {
                            NLogHelper.LogWarn($"下载系统日志【{deviceSn}】压缩状态：失败 {r.Message}");
                            requestCallback?.Invoke(ResultData<string>.Create(r.Code, r.Message));
                            tcsCheck.TrySetResult(false);
                        }
                    }
                });
                // A failed check returns false right away only if not cancelled; under
                // cancellation the loop condition ends the loop and the check after it returns
                // false.
                if (!await tcsCheck.Task && !token.IsCancellationRequested)
                {
                    return false;
                }
                if (!Complated && !token.IsCancellationRequested)
                {
                    // Waits two seconds between polls; if the token is cancelled during the wait,
                    // Task.Delay throws OperationCanceledException, which AwaitWithCancellation
                    // turns into false.
                    await Task.Delay(2000, token);
                }
                else if (Complated)
                {
                    // Reports 100 once, with the Progress status used for the compression phase;
                    // the transfer phase below reports with Running.
                    DownLoadingSysPercent = 100;
                    NLogHelper.LogInfo($"下载系统日志【{deviceSn}】压缩状态：{Complated}；压缩进度{DownLoadingSysPercent}");
                    progressCallback?.Invoke(CustomTaskStatus.Progress, DownLoadingSysPercent);
                }
            }

            if (token.IsCancellationRequested)
            {
                NLogHelper.LogWarn($"下载系统日志【{deviceSn}】压缩中操作被取消");
                return false;
            }

            // The local target keeps the remote file name, for example remote ".../x.zip" with
            // FileFolder "D:\logs" gives "D:\logs\x.zip".
            string exportResult = Path.Combine(downloadmodel.FileFolder, Path.GetFileName(logPath));
            var tcsDownload = new TaskCompletionSource<bool>(token);
            // Transfers the zip; the first lambda receives the final result, the second receives
            // byte counts during the transfer.
            baseRepository.LogRepository.DownloadLog(exportResult, logPath, r =>
            {
                // Cancellation is checked before the result, so a transfer that finishes after
                // cancellation still completes the wait with false.
                if (token.IsCancellationRequested)
                {
                    NLogHelper.LogWarn($"下载系统日志【{deviceSn}】传输中操作被取消");
                    tcsDownload.TrySetResult(false);
                    return;
                }
                if (r.IsSuccess)
                {
                    DownLoadingSysPercent = 100;
                    NLogHelper.LogInfo($"下载系统日志【{deviceSn}】下载成功：{r.Message}");
                    // On success the device's code and message are also forwarded, so
                    // requestCallback sees the outcome in both cases.
                    requestCallback?.Invoke(ResultData<string>.Create(r.Code, r.Message));
                    tcsDownload.TrySetResult(true);
                }
                else
                {
                    if (token.IsCancellationRequested)
                    {
                        NLogHelper.LogWarn($"下载系统日志【{deviceSn}】传输中操作被取消");
                        tcsDownload.TrySetResult(false);
                        return;
                    }
                    NLogHelper.LogWarn($"下载系统日志【{deviceSn}】下载失败：{r.Message}");
                    requestCallback?.Invoke(ResultData<string>.Create(r.Code, r.Message));
                    tcsDownload.TrySetResult(false);
                }

            }, (percent, total) =>
            {
                if (token.IsCancellationRequested)
                {
                    return;
                }
                // Converts received bytes to a whole percentage, truncating: 512 of 2048 gives 25,
                // and 2047 of 2048 gives 99.
                int progress = (int)((double)percent / total * 100f);
                // Several byte updates usually map to the same percentage; only the first of each
                // reaches progressCallback.
                if (CanReportProgress(progress, progressReportCount))
                {
                    NLogHelper.LogInfo($"下载系统日志【{deviceSn}】下载进度 ：{progress}");
                    progressCallback?.Invoke(CustomTaskStatus.Running, progress);
                }
            }, token);
            bool downResult = await tcsDownload.Task;
            // A cancellation that arrives after the transfer ends still makes the routine return
            // false.
            if (token.IsCancellationRequested)
            {
                NLogHelper.LogWarn($"下载系统日志【{deviceSn}】传输中操作被取消");
                return false;
            }
            return downResult;
        }

        /// <summary>
        /// Same three-step sequence as DownLoadingSystemLogNewAsync, but it calls the running-log
        /// path, check and download operations on the device's log repository. The compression
        /// polls log at debug level, and a failed check is logged again before returning false.
        /// </summary>
        private async Task<bool> DownLoadingRunningLogNewAsync(string deviceSn, DownloadModel downloadmodel, CancellationTokenSource cancelToken, ProgressCallback progressCallback, RequestCallback requestCallback, CustomTask customTask = null)
        {
            NLogHelper.LogInfo($"下载运行日志【{deviceSn}】，本地路径：{downloadmodel.FileFolder}");
            var token = cancelToken.Token;
            DeviceManager.Instance.QueryDeviceModelsBySn(deviceSn, out var device);
            if (device == null)
            {
                NLogHelper.LogWarn($"下载运行日志【{deviceSn}】屏幕不存在");
                return false;
            }
            DeviceControlRepositories baseRepository = new DeviceControlRepositories(device);

            string logPath = string.Empty;
            var tcsPath = new TaskCompletionSource<bool>(token);
            // Asks the device for the running-log zip path; logPath is set before the completion
            // source is completed.
            baseRepository.LogRepository.GetRunningLogFtpPath(r =>
            {
                if (r.IsSuccess)
                {
                    logPath = r.Data.ZipUrl;
                    NLogHelper.LogInfo($"下载运行日志【{deviceSn}】，获取系统日志路径成功，远端路径：{logPath}");
                    tcsPath.TrySetResult(true);
                }
                else
                {
                    NLogHelper.LogWarn($"下载运行日志【{deviceSn}】，获取系统日志路径失败：{r.Message}");
                    requestCallback?.Invoke(ResultData<string>.Create(r.Code, r.Message));
                    tcsPath.TrySetResult(false);
                }
            });

            // An error result or an empty ZipUrl both end the download here.
            if (!await tcsPath.Task || string.IsNullOrWhiteSpace(logPath))
            {
                NLogHelper.LogWarn($"下载运行日志【{deviceSn}】获取系统日志路径为空返回");
                return false;
            }

            // Writes the remote file name back into the stored task content, as the system-log
            // routine does.
            if (customTask != null)
            {
                string fileName = Path.GetFileName(logPath);
                downloadmodel.FileName = fileName;
                string taskContent = JsonConvert.SerializeObject(downloadmodel);
                new TaskCenter.TaskCenterDB().ModifyTaskContentByID(customTask.TaskId, taskContent);
            }

            int DownLoadingSysPercent = 0;
            bool Complated = false;
            Dictionary<int, int> progressReportCount = new Dictionary<int, int>();
            // Polls CheckRunningLogZip every two seconds until the device reports the zip is ready
            // or the token is cancelled.
            while (!Complated && !token.IsCancellationRequested)
            {
                var tcsCheck = new TaskCompletionSource<bool>(token);
                baseRepository.LogRepository.CheckRunningLogZip(r =>
                {
                    if (r.IsSuccess && r.Data != null)
                    {
                        Complated = r.Data.Result;
                        // 下载进度随机增加
                        int difPercent = NumberHelper.GenerateSecureRandomNumber(1, 10);
                        // Simulated progress with the same cap: it stays below 100 until the
                        // device reports completion.
                        if (DownLoadingSysPercent + difPercent < 100)
                        {
                            DownLoadingSysPercent += difPercent;
                        }
                        NLogHelper.LogDebug($"下载运行日志【{deviceSn}】压缩状态：{r.Data.Result}；压缩进度{DownLoadingSysPercent}");
                        progressCallback?.Invoke(CustomTaskStatus.Progress, DownLoadingSysPercent);
                        tcsCheck.TrySetResult(true);
                    }
                    else
                    {
                        if (token.IsCancellationRequested)
                        {
                            NLogHelper.LogWarn($"下载运行日志【{deviceSn}】压缩中操作被取消");
                            tcsCheck.TrySetResult(false);
                        }
                        else
                        {
                            NLogHelper.LogWarn($"下载运行日志【{deviceSn}】压缩状态：失败 {r.Message}");
                            requestCallback?.Invoke(ResultData<string>.Create(r.Code, r.Message));
                            tcsCheck.TrySetResult(false);
                        }
                    }
                });
                // A failed check stops the download only when not cancelled; a cancelled run falls
                // through to the check after the loop.
                if (!await tcsCheck.Task && !token.IsCancellationRequested)
                {
                    NLogHelper.LogWarn($"下载运行日志【{deviceSn}】压缩失败");
                    return false;
                }
                if (!Complated && !token.IsCancellationRequested)
                {
                    await Task.Delay(2000, token);
                }
                else if (Complated)
                {
                    DownLoadingSysPercent = 100;
                    NLogHelper.LogInfo($"下载运行日志【{deviceSn}】压缩状态：{Complated}；压缩进度{DownLoadingSysPercent}");
                    progressCallback?.Invoke(CustomTaskStatus.Progress, DownLoadingSysPercent);
                }
            }

            if (token.IsCancellationRequested)
            {
                NLogHelper.LogWarn($"下载运行日志【{deviceSn}】压缩中操作被取消");
                return false;
            }

            // Local file is FileFolder joined with the remote file name.
            string exportResult = Path.Combine(downloadmodel.FileFolder, Path.GetFileName(logPath));
            var tcsDownload = new TaskCompletionSource<bool>(token);
            // The result handler is wrapped in an explicit Action of ResultData<GatewayFilePath>;
            // it behaves like the system-log handler, with cancellation taking precedence over the
            // result.
            baseRepository.LogRepository.DownloadLog(exportResult, logPath, new System.Action<ResultData<GatewayFilePath>>(r =>
            {
                if (token.IsCancellationRequested)
                {
                    NLogHelper.LogWarn($"下载运行日志【{deviceSn}】传输中操作被取消");
                    tcsDownload.TrySetResult(false);
                    return;
                }
                if (r.IsSuccess)
                {
                    DownLoadingSysPercent = 100;
                    NLogHelper.LogInfo($"下载运行日志【{deviceSn}】下载成功：{r.Message}");
                    requestCallback?.Invoke(ResultData<string>.Create(r.Code, r.Message));
                    tcsDownload.TrySetResult(true);
                }
                else
                {
                    if (token.IsCancellationRequested)
                    {
                        NLogHelper.LogWarn($"下载运行日志【{deviceSn}】传输中操作被取消");
                        tcsDownload.TrySetResult(false);
                        return;
                    }
                    NLogHelper.LogWarn($"下载运行日志【{deviceSn}】下载失败：{r.Message}");
                    requestCallback?.Invoke(ResultData<string>.Create(r.Code, r.Message));
                    tcsDownload.TrySetResult(false);
                }
            }), (percent, total) =>
            {
                if (token.IsCancellationRequested)
                {
                    return;
                }
                // Same truncating conversion: 300 of 1200 bytes gives 25.
                int progress = (int)((double)percent / total * 100f);
                if (CanReportProgress(progress, progressReportCount ))
                {
                    NLogHelper.LogInfo($"下载运行日志【{deviceSn}】下载进度 ：{progress}");
                    progressCallback?.Invoke(CustomTaskStatus.Running, progress);
                }
            }, token);
            bool downResult = await tcsDownload.Task;
            // Cancellation after the transfer overrides a successful result.
            if (token.IsCancellationRequested)
            {
                NLogHelper.LogWarn($"下载运行日志【{deviceSn}】传输中操作被取消");
                return false;
            }
            return downResult;
        }

        /// <summary>
        /// Packs the application's own log folder rather than fetching from the device; deviceSn is
        /// used only in log messages. Stage one zips every file into a temporary archive, stage two
        /// copies those entries into a second temporary archive, which then replaces any file at
        /// the final path. Progress is reported per file in both stages; exceptions are mapped to
        /// error codes for requestCallback.
        /// </summary>
        private async Task<bool> DownLoadingViplexLogAsync(string deviceSn, DownloadModel downloadmodel, CancellationTokenSource cancelToken, ProgressCallback progressCallback, RequestCallback requestCallback, CustomTask customTask = null)
        {
            NLogHelper.LogInfo($"下载上位机日志【{deviceSn}】，本地路径：{downloadmodel.FileFolder}");
            var token = cancelToken.Token;
            string sourceFolder = CommonFolderHelper.LogFilesFolder;
            // The zip name is the default app data folder name plus a timestamp, using the task's
            // TaskTime when a task is given and the current time otherwise, e.g.
            // "..._20240101093000.zip" for a task time of 09:30:00 on that day.
            string zipFileName = $"{CommonAppConfig.DefaultAppDataFolderName}_{(customTask?.TaskTime.ToString("yyyyMMddHHmmss") ?? DateTime.Now.ToString("yyyyMMddHHmmss"))}.zip";
            string finalZipPath = Path.Combine(downloadmodel.FileFolder, zipFileName);
            try
            {
                // A random name in the system temp folder holds the first-stage archive.
                var tempFilePath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                NLogHelper.LogDebug($"下载上位机日志【{deviceSn}】，临时文件目录：{tempFilePath}");
                if (File.Exists(tempFilePath))
                {
                    File.Delete(tempFilePath);
                }
                NLogHelper.LogInfo($"下载上位机日志【{deviceSn}】，复制文件，临时文件路径：{tempFilePath}");

                var tempFilesToDelete = new List<string>();

                // 第一阶段：复制文件 + 压缩（增强重试）
                if (Directory.Exists(sourceFolder))
                {
                    var tempzip = tempFilePath;

                    // Every file under the log folder, at any depth, goes into the archive; total
                    // is their count and drives the percentage.
                    string[] allFiles = Directory.GetFiles(sourceFolder, "*", SearchOption.AllDirectories);
                    int total = allFiles.Length;
                    int current = 0;
                    using (ZipArchive zipArchive = ZipFile.Open(tempzip, ZipArchiveMode.Create))
                    {
                        foreach (var file in allFiles)
                        {
                            // Checked before each file so a cancel stops the packing at the next
                            // file.
                            if (token.IsCancellationRequested)
                            {
                                NLogHelper.LogWarn($"下载上位机日志【{deviceSn}】压缩中操作被取消");
                                return false;
                            }

                            // Entry paths are made relative to the log folder's parent, so the
                            // folder's own name stays as the top directory: a file
                            // "...\Logs\a\b.log" becomes the entry "Logs\a\b.log".
                            string parentFolder = Directory.GetParent(sourceFolder)?.FullName ?? sourceFolder;
                            try
                            {
                                string relativePath = Path.GetRelativePath(parentFolder, file);
                                NLogHelper.LogDebug($"下载上位机日志【{deviceSn}】，复制文件， {file}到临时压缩文件{relativePath}");

                                // If the file cannot be read, for example while another process
                                // holds it open, the catch block retries by zipping a copy.
                                zipArchive.CreateEntryFromFile(file, relativePath);

                                // 延时让资源释放
                                await Task.Delay(5);
                                current++;
                                // The percentage is files done over total, truncated: 3 of 12
                                // gives 25. With no files the loop never runs, so there is no
                                // division by zero.
                                int progress = (int)((double)current / total * 100);
                                NLogHelper.LogInfo($"下载上位机日志【{deviceSn}】，压缩进度: {progress}%");
                                progressCallback?.Invoke(CustomTaskStatus.Progress, progress);
                            }
                            catch (Exception)
                            {
                                NLogHelper.LogWarn($"下载上位机日志,复制文件异常重试，{file}压缩过程中出现错误: ");
                                // Adds a "_copy" duplicate of the file instead; the returned path
                                // is kept for deletion, and a null result means the file is left
                                // out while the count still advances.
                                string ok = CopyFileAndZip(file, parentFolder, zipArchive);
                                if (!string.IsNullOrEmpty(ok))
                                {
                                    tempFilesToDelete.Add(ok);
                                }
                                // 延时让资源释放
                                await Task.Delay(5);
                                current++;
                                int progress = (int)((double)current / total * 100);
                                NLogHelper.LogInfo($"下载上位机日志【{deviceSn}】，复制文件异常重试，进度: {progress}%");
                                progressCallback?.Invoke(CustomTaskStatus.Progress, progress);
                            }
                        }
                    }

                    NLogHelper.LogDebug($"下载上位机日志【{deviceSn}】，复制文件，完成{tempzip}，文件大小: {new FileInfo(tempzip).Length / 1024 / 1024:F2}MB");

                    // The duplicates made for locked files are removed only after the first
                    // archive has been closed.
                    if (tempFilesToDelete.Count > 0)
                    {
                        foreach (var f in tempFilesToDelete)
                        {
                            FileHelper.TryDeleteFile(f);
                        }
                    }

                    // A second random temp path receives the rebuilt archive; the first one stays
                    // in place until the move below has finished.
                    tempFilePath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                    if (File.Exists(tempFilePath))
                    {
                        File.Delete(tempFilePath);
                    }

                    NLogHelper.LogDebug($"下载上位机日志【{deviceSn}】，压缩文件，到：{tempFilePath}");
                    // Stage two copies every entry of the first archive into a new archive through
                    // streams, reporting progress with the Running status.
                    using (ZipArchive zipArchive = ZipFile.Open(tempFilePath, ZipArchiveMode.Create))
                    {
                        using var fs = File.OpenRead(tempzip);
                        using ZipArchive source = new ZipArchive(fs, ZipArchiveMode.Read);
                        // Total and current are reset, so the percentage now counts entries of the
                        // first archive.
                        total = source.Entries.Count;
                        current = 0;
                        foreach (var entry in source.Entries)
                        {
                            if (token.IsCancellationRequested)
                            {
                                NLogHelper.LogWarn($"下载上位机日志【{deviceSn}】传输中操作被取消");
                                return false;
                            }
                            using var inputStream = entry.Open();
                            using var outputStream = zipArchive.CreateEntry(entry.FullName).Open();
                            inputStream.CopyTo(outputStream);
                            await Task.Delay(5);
                            current++;
                            int progress = (int)((double)current / total * 100);
                            NLogHelper.LogInfo($"下载上位机日志【{deviceSn}】，压缩文件，进度: {progress}%");
                            progressCallback?.Invoke(CustomTaskStatus.Running, progress);
                        }

                        // If a file already sits at the final path, it is packed into the new
                        // archive under its file name before being deleted below.
                        if (File.Exists(finalZipPath))
                        {
                            string fileName = Path.GetFileName(finalZipPath);
                            zipArchive.CreateEntryFromFile(finalZipPath, fileName);
                            NLogHelper.LogDebug($"下载上位机日志【{deviceSn}】，压缩文件，文件 {fileName} 到最终压缩文件");
                        }
                    }

                    // The old file is deleted before the move because File.Move fails when the
                    // target already exists.
                    if (File.Exists(finalZipPath))
                    {
                        File.Delete(finalZipPath);
                        NLogHelper.LogDebug($"下载上位机日志【{deviceSn}】，已删除原始文件 {finalZipPath}");
                    }
                    File.Move(tempFilePath, finalZipPath);
                    NLogHelper.LogInfo($"下载上位机日志【{deviceSn}】，已将临时最终压缩文件重命名为 {finalZipPath}");

                    // The first-stage archive is deleted only after the final archive is in place.
                    File.Delete(tempzip);
                    NLogHelper.LogDebug($"下载上位机日志【{deviceSn}】，已删除临时压缩文件 {tempzip}");
                    // Success is reported with code 0 and an empty message.
                    requestCallback?.Invoke(ResultData<string>.Create(0, ""));
                    return true;
                }
                else
                {
                    // A missing log folder returns false without invoking requestCallback.
                    NLogHelper.LogInfo($"下载上位机日志【{deviceSn}】，日志文件路径不存在 {sourceFolder}");
                    return false;
                }
            }
            catch (IOException ioEx)
            {
                // IO failures while reading, writing or moving files report code -1005 with the
                // exception's message.
                NLogHelper.LogError($"下载上位机日志【{deviceSn}】，本地文件操作失败: {ioEx.Message}", ioEx);
                requestCallback?.Invoke(ResultData<string>.Create(-1005, ioEx.Message));
                return false;
            }
            catch (UnauthorizedAccessException unAuth)
            {
                // UnauthorizedAccessException does not derive from IOException, so it needs its
                // own handler; it reports the same -1005 code.
                NLogHelper.LogError($"下载上位机日志【{deviceSn}】，无写入权限: {unAuth.Message}", unAuth);
                requestCallback?.Invoke(ResultData<string>.Create(-1005, unAuth.Message));
                return false;
            }
            catch (Exception ex)
            {
                NLogHelper.LogError($"下载上位机日志【{deviceSn}】，压缩过程中出现错误: {ex.Message}", ex);
                // Other exceptions get -1005 when IsLocalWriteError recognizes them anywhere in
                // their inner chain, and -1 otherwise.
                int code = IsLocalWriteError(ex) ? -1005 : -1;
                requestCallback?.Invoke(ResultData<string>.Create(code, null, ex.Message));
                return false;
            }
        }

        /// <summary>
        /// Walks the exception and each InnerException, returning true at the first one that looks
        /// like a local write failure: an UnauthorizedAccessException, an IOException or
        /// SystemException whose HResult matches either of two fixed values, or a lower-cased
        /// message containing any of the listed English or Chinese phrases.
        /// </summary>
        private static bool IsLocalWriteError(Exception ex)
        {
            for (Exception? e = ex; e != null; e = e.InnerException)
            {
                if (e is UnauthorizedAccessException)
                    return true;
                if (e is IOException || e is SystemException)
                {
                    // HResult is reinterpreted as unsigned so it can be compared with the
                    // hexadecimal literals.
                    uint hr = unchecked((uint)e.HResult);
                    if (hr == 0x80070070 || hr == 0x80070005)
                        return true;
                }
                var msg = (e.Message ?? string.Empty).ToLowerInvariant();
                // && binds tighter than ||, so each Chinese check needs both of its words in the
                // message, while "denied" alone is enough to match.
                if (msg.Contains("disk full") || msg.Contains("磁盘") && msg.Contains("满") ||
                    msg.Contains("insufficient storage") || msg.Contains("空间") && msg.Contains("不足") ||
                    msg.Contains("存储") && msg.Contains("不足") || msg.Contains("access denied") ||
                    msg.Contains("权限") && msg.Contains("不足") || msg.Contains("denied"))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Duplicates a file that could not be zipped directly and adds the duplicate to the
        /// archive, returning its path so the caller can delete it later, or null when the copy
        /// fails or an exception is caught and logged. The shared lock runs one copy at a time.
        /// </summary>
        private static string? CopyFileAndZip(string file, string basePath, ZipArchive tempArchive)
        {
            lock (_lockObject)
            {
                try
                {
                    string extension = Path.GetExtension(file);
                    if (string.IsNullOrEmpty(extension))
                    {
                        // Files with no extension are given ".log" for their copy.
                        extension = ".log";
                    }

                    string fileNameWithoutExt = Path.GetFileNameWithoutExtension(file);
                    string directory = Path.GetDirectoryName(file);
                    string tempFileName = "";

                    // The copy sits beside the original: "C:\Logs\a.txt" becomes
                    // "C:\Logs\a_copy.txt", and "C:\Logs\app" becomes "C:\Logs\app_copy.log"; with
                    // no directory part "_copy.log" is appended to the whole path.
                    if (string.IsNullOrEmpty(directory))
                    {
                        tempFileName = file + "_copy" + ".log";
                    }
                    else
                    {
                        tempFileName = Path.Combine(directory, fileNameWithoutExt + "_copy" + extension);
                    }
                    // Any leftover copy from an earlier attempt is removed before copying again.
                    FileHelper.TryDeleteFile(tempFileName);
                    if (FileHelper.Copy(file, tempFileName,true))
                    {
                        // The entry path is relative to the same base as the other entries, so the
                        // copy appears in the archive next to where the original would be, under
                        // its "_copy" name.
                        string relativePath = Path.GetRelativePath(basePath, tempFileName);
                        tempArchive.CreateEntryFromFile(tempFileName, relativePath);
                        return tempFileName;
                    }
                }
                catch (Exception ex)
                {
                    NLogHelper.LogError(file + " 压缩过程中出现错误: Copy 文件压缩失败", ex);

                }
            }
            return null;
        }
        
        /// <summary>
        /// Blocks the calling thread until the download task ends and converts its outcome to a
        /// bool. A result of true becomes false when cancellation has been requested by then, and
        /// cancellation exceptions become false; any other exception propagates to the caller of
        /// DownLoadingLogNew.
        /// </summary>
        private static bool AwaitWithCancellation(Task<bool> downloadTask, CancellationToken token)
        {
            try
            {
                // GetAwaiter().GetResult() rethrows the task's exception itself rather than
                // wrapping it in an AggregateException.
                bool result = downloadTask.GetAwaiter().GetResult();

                // 解决：下载任务结束 和 取消 竞态问题
                if (token.IsCancellationRequested)
                    return false;
                return result;
            }
            catch (OperationCanceledException)
            {
                // Raised, for example, by the cancelled two-second Task.Delay in the polling
                // loops.
                return false;
            }
            catch (AggregateException ex) when (IsCancellationAggregate(ex))
            {
                return false;
            }
        }

        private static bool IsCancellationAggregate(AggregateException ex)
        {
            // Counts as cancellation only if every exception inside the flattened aggregate is an
            // OperationCanceledException.
            return ex.Flatten().InnerExceptions.All(e => e is OperationCanceledException);
        }

        /// <summary>
        /// 是否可以进行进度上报，同等进度允许多次上报
        /// </summary>
        /// <param name="currentProgress"></param>
        /// <param name="progressReportCount"></param>
        /// <param name="sameProgressReportMaxCount"></param>
        /// <returns></returns>
        private bool CanReportProgress(int currentProgress, Dictionary<int, int> progressReportCount, int sameProgressReportMaxCount = 1)
        {
            // The first report of a percentage always passes and starts its count at 1. With the
            // default limit of 1, updates of 25, 25 and 26 return true, false and true; a limit of
            // 2 would let a second 25 through.
            if (!progressReportCount.ContainsKey(currentProgress))
            {
                progressReportCount[currentProgress] = 1;
                NLogHelper.LogDebug($"任务进度【{currentProgress}】进度次数【{progressReportCount[currentProgress]}】");
                return true;
            }
            else if (progressReportCount[currentProgress] < sameProgressReportMaxCount)
            {
                // Counts are never reset, so after a percentage reaches the limit it stays blocked
                // for the rest of this download.
                progressReportCount[currentProgress]++;
                NLogHelper.LogDebug($"任务进度【{currentProgress}】进度次数【{progressReportCount[currentProgress]}】");
                return true;
            }
            else
            {
                return false;
            }
        }

   
    }
}
