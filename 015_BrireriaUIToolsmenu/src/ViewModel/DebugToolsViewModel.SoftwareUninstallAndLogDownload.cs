/*
 * Runs app control, log downloads and real-time log intake for the device selected in the debug
 * tools view. Stopping or uninstalling an installed app follows these steps: capture the device
 * SN, mark that device busy through SetDeviceSoftwareOperatingStatus, point ToolsService at the
 * current device, then handle the reply in a callback. The callback reports the result, tracks the
 * operation and releases the busy flag; on uninstall success the list reload is called instead.
 * The two log downloads share one shape: fetch a zip URL, poll compression on a background task
 * every two seconds for at most 31 rounds, then download into the chosen folder. The progress bar
 * uses 0–40 for polling and 40–100 for the transfer. Real-time entries are appended to the
 * per-device state in _deviceStates, trimmed to MaxLogCount, and for the viewed device queued into
 * _pendingLogs under _updateLock for a batched refresh driven by _updateTimer.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.IO;
using Microsoft.Practices.Composite.Presentation.Commands;
using brireria.Core.Device.Control.NetWork;
using Brireria.Core.Device.Control.Tools.Model;
using brireria.Core.Device.Model.Device;
using Brireria.Core.Device.Model.JTTraffic;
using brireria.Core.Device.Model.Protocol;
using Brireria.Bll.Device.Control;
using Brireria.Bll.Device.Log;
using Brireria.Bll.Device.RealTimeLog;
using Brireria.Base.Log;
using Brireria.Base.Network;
using Brireria.Base.Network.Http.Interface;
using Brireria.Base.Utils.Helper;
using Brireria.Base.TrackingPoint.Helper;
using Brireria.Base.TrackingPoint.Models.Enums;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.View;
using Brireria.UI.Common.ViewModel;
using Brireria.Bll.Device;
using Application = System.Windows.Application;

namespace Brireria.UI.Toolsmenu.ViewModel
{
    /// <summary>
    /// 调试工具视图模型
    /// </summary>
    public partial class DebugToolsViewModel : UiDeviceSelectedViewModel
    {
        #region 2.0 ViewModel方法

        /// <summary>
        /// 停止软件命令
        /// 调用停止软件 API 并处理返回结果
        /// </summary>
        /// <param name="obj">应用信息对象</param>
        private void OnStopSoftware(object obj)
        {
            // Does nothing unless the argument is an InstalledAppInfo and a device is selected;
            // unlike uninstall, there is no confirmation step.
            if (obj is InstalledAppInfo appInfo && CurrentDeviceModel != null)
            {
                // The callback uses this copy, so the busy flag is released for the device the
                // command was sent to even if the selection changes before the reply arrives.
                var deviceSn = CurrentDeviceModel.Sn; // 在开始之前保存设备 SN

                // 设置设备操作状态为进行中
                SetDeviceSoftwareOperatingStatus(deviceSn, true);

                // 在调用 API 之前设置设备
                ToolsService.Instance.SetDeviceModel(CurrentDeviceModel);

                // Only the package name is sent to the device; Label is used just for display and
                // tracking.
                var request = new RunSoftwareRequest
                {
                    PackageName = appInfo.PackageName
                };

                // The busy flag set above must be cleared on every path through this callback,
                // including the catch, or the device stays marked as operating.
                ToolsService.Instance.StopSoftware(request, (result) =>
                {
                    try
                    {
                        // A null result counts as failure, so a missing reply takes the warning
                        // branch.
                        var isSuccess = result != null && result.IsSuccess;
                        // 使用 Label 作为软件名称，为空时使用 PackageName
                        var softwareName = !string.IsNullOrWhiteSpace(appInfo.Label)
                            ? appInfo.Label
                            : appInfo.PackageName;
                        // Tracking is recorded whether the stop succeeded or not, before the
                        // outcome is shown.
                        SettingsTrackingHelper.Track(SettingsOperationType.StopInstalledSoftware, softwareName);
                        if (isSuccess)
                        {
                            ResultBox.Instance.ShowResult(
                                ResourceDictionaryManager.GetResource("Debug_SetSuccessTip"),
                                ResultType.Ok, 3);

                            // 无论当前选中的设备是否改变，都要更新软件停止状态（确保发送过停止指令的任何设备）
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                // 更新软件停止状态
                                appInfo.Status = SoftwareStatus.Stop;
                                // 刷新软件列表视图
                                _programListView?.Refresh();

                                // 设置设备操作状态为完成
                                SetDeviceSoftwareOperatingStatus(deviceSn, false);
                            });
                        }
                        else
                        {
                            // On failure the app's Status is left unchanged and the flag is
                            // cleared straight from the callback thread rather than through the
                            // dispatcher.
                            ResultBox.Instance.ShowResult(
                                ResourceDictionaryManager.GetResource("Debug_SetFailedTip"),
                                ResultType.Warn, 3);

                            // 设置设备操作状态为完成
                            SetDeviceSoftwareOperatingStatus(deviceSn, false);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Only the exception message is logged, not the stack trace.
                        NLogHelper.LogError("停止软件异常: " + ex.Message);
                        ResultBox.Instance.ShowResult(
                            ResourceDictionaryManager.GetResource("Debug_SetFailedTip"),
                            ResultType.Warn, 3);

                        // 设置设备操作状态为完成
                        SetDeviceSoftwareOperatingStatus(deviceSn, false);
                    }
                });
            }
        }

        /// <summary>
        /// 卸载软件命令
        /// </summary>
        public ICommand UninstallSoftwareCommand
        {
            // Each read builds a new DelegateCommand, so every binding that reads the property
            // gets its own instance.
            get
            {
                return new DelegateCommand<object>(OnUninstallSoftware, (arg) =>
                {
                    // Enabled for any non-null argument; OnUninstallSoftware does the type check
                    // and ignores objects that are not InstalledAppInfo.
                    return arg != null;
                });
            }
        }

        /// <summary>
        /// 卸载软件命令
        /// 调用卸载 API 并处理返回结果
        /// </summary>
        /// <param name="obj">应用信息对象</param>
        private void OnUninstallSoftware(object obj)
        {
            // The SN is read inside the Yes callback rather than here, so it belongs to whatever
            // device is selected at the moment the user confirms.
            if (obj is InstalledAppInfo appInfo && CurrentDeviceModel != null)
            {
                // 显示确认弹窗
                ShowDialogWindow(
                    DialogType.YesNo,
                    "确认卸载软件 \"" + appInfo.Label + "\"？",
                    "",
                    () =>
                    {
                        // 在开始之前保存设备 SN（避免设备切换时操作错误设备）
                        var deviceSn = CurrentDeviceModel?.Sn ?? string.Empty;
                        // If no device is selected at confirmation time, the operation is
                        // abandoned before any busy flag is set, so nothing needs releasing.
                        if (string.IsNullOrEmpty(deviceSn))
                        {
                            return;
                        }

                        // 设置设备操作状态为进行中
                        SetDeviceSoftwareOperatingStatus(deviceSn, true);

                        // 在调用 API 之前设置设备
                        ToolsService.Instance.SetDeviceModel(CurrentDeviceModel);

                        var request = new RunSoftwareRequest
                        {
                            PackageName = appInfo.PackageName
                        };

                        // Unlike stop, this callback first checks the current selection, so a late
                        // reply for a previous device is not shown against the new one.
                        ToolsService.Instance.UninstallSoftware(request, (result) =>
                        {
                            try
                            {
                                // 检查设备是否已切换（避免操作错误设备）
                                if (CurrentDeviceModel == null || CurrentDeviceModel.Sn != deviceSn)
                                {
                                    // 设备已切换，不显示提示（避免在新设备上显示旧设备的操作结果）
                                    NLogHelper.LogDebug($"设备已切换，跳过卸载结果提示和设备 {deviceSn} 的列表刷新");
                                    // 设置设备操作状态为完成
                                    SetDeviceSoftwareOperatingStatus(deviceSn, false);
                                    // Returning here also skips tracking, so an uninstall whose
                                    // reply arrives after a device switch is not recorded.
                                    return;
                                }

                                // As with stop, a null result is treated as a failed uninstall.
                                var isSuccess = result != null && result.IsSuccess;
                                // 使用 Label 作为软件名称，为空时使用 PackageName
                                var softwareName = !string.IsNullOrWhiteSpace(appInfo.Label)
                                    ? appInfo.Label
                                    : appInfo.PackageName;
                                SettingsTrackingHelper.Track(SettingsOperationType.UninstallSoftware, softwareName);
                                if (isSuccess)
                                {
                                    // On success the busy flag is not cleared in this method; the
                                    // list reload is called with hideOverlayAfterComplete set to
                                    // true instead.
                                    ResultBox.Instance.ShowResult(
                                        ResourceDictionaryManager.GetResource("Debug_SetSuccessTip"),
                                        ResultType.Ok, 3);
                                    // 卸载成功后刷新软件列表
                                    LoadInstalledSoftwareList(hideOverlayAfterComplete: true);
                                }
                                else
                                {
                                    ResultBox.Instance.ShowResult(
                                        ResourceDictionaryManager.GetResource("Debug_SetFailedTip"),
                                        ResultType.Warn, 3);

                                    // 设置设备操作状态为完成
                                    SetDeviceSoftwareOperatingStatus(deviceSn, false);
                                }
                            }
                            catch (Exception ex)
                            {
                                // The flag is released for the SN captured at confirmation,
                                // matching the one set busy before the request.
                                NLogHelper.LogError("卸载软件异常: " + ex.Message);
                                ResultBox.Instance.ShowResult(
                                    ResourceDictionaryManager.GetResource("Debug_SetFailedTip"),
                                    ResultType.Warn, 3);

                                // 设置设备操作状态为完成
                                SetDeviceSoftwareOperatingStatus(deviceSn, false);
                            }
                        });
                    },
                    () =>
                    {
                        // 取消操作，不做任何处理
                    }
                );
            }
        }

        #endregion

        #region 10.0 开启 停止 记录副屏日志

        // 4G日志时长
        private static readonly int[] FourGLogDurationValues = new int[] { 1, 3, 5 };

        /// <summary>
        /// 回读
        /// </summary>
        /// <param name="result"></param>
        void UpdataPorgramList(ResultData<JtFileInfo> result)
        {
            // A failed or null outer result and a failed inner JtFileInfo both fall through to the
            // read-back error below.
            if (result != null && result.IsSuccess)
            {
                JtFileInfo jtFileInfo = result.Data;
                if (jtFileInfo != null && jtFileInfo.IsSuccess)
                {
                    // A successful read with no file names returns without touching
                    // PartialRefresh, so the previous text stays as it was.
                    if (jtFileInfo.FileNames.Length > 0)
                    {
                        // Sorted with the default string comparer before joining; for example
                        // c.bin, a.bin, b.bin become "a.bin、b.bin、c.bin".
                        var sortedArray = jtFileInfo.FileNames.OrderBy(s => s);
                        PartialRefresh = string.Join("、", sortedArray);
                        NLogHelper.LogDebug($"获取到更新文件列表：{PartialRefresh}");
                    }
                    // Returning here keeps every successful read, empty or not, away from the
                    // error message.
                    return;
                }
            }
            // Shown with ResultType.Cancel and no duration argument, unlike the app-control
            // results.
            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Control_ReadErrorState"), ResultType.Cancel);
            NLogHelper.LogDebug($"回读失败：读取局部更新失败");
        }

        /// <summary>
        /// 刷新软件列表
        /// </summary>
        void RefreshProgramList()
        {
            // Nothing happens while _programListView is null.
            _programListView?.Refresh();
        }

        #endregion

        #region 16.0 副屏日志上传下载

        /// <summary>
        /// 下载日志
        /// </summary>
        /// <param name="path"></param>
        private void OnDeviceLogDownLoadCommand(string path)
        {
            // Starts empty so a failed path lookup lands in the empty-path branch below; the path
            // argument is the destination folder.
            string logPath = "";
            ToolsService.Instance.GetSoftLogPath((result) =>
            {
                // result.Data is read only on success; a successful reply with a blank ZipUrl is
                // handled the same as a failure.
                if (result.IsSuccess)
                {
                    logPath = result.Data.ZipUrl;
                    NLogHelper.LogDebug($"获取软件日志路径成功：{logPath}");
                }
                if (string.IsNullOrWhiteSpace(logPath))
                {
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Device_RightItemLogLoadFail"), ResultType.Warn);
                    NLogHelper.LogDebug($"获取软件日志路径为空返回");
                    // Resets the download flag on this early exit; on the normal path the download
                    // callback resets it.
                    IsDownLoadingSoftLog = false;
                    return;
                }
                // Shared between the polling loop and the CheckRunningLogZip callback, which sets
                // it from the device's compression result.
                bool Complated = false;
                // Polling and the download run off the calling thread, so the two-second
                // Thread.Sleep calls do not block it.
                TaskAsyncHelper.RunAsync(() =>
                {
                    int i = 0;
                    while (!Complated)
                    {
                        // i runs from 0 to 30 before this breaks, so at most 31 checks are sent
                        // over about 62 seconds; after that the download is attempted whether or
                        // not compression reported done.
                        if (i > 30)
                        {
                            break;
                        }
                        // The loop does not wait on this callback directly; it reads Complated
                        // again only after the two-second sleep.
                        ToolsService.Instance.CheckRunningLogZip((result) =>
                        {
                            if (result.IsSuccess && result.Data != null)
                            {
                                NLogHelper.LogDebug($"软件日志压缩状态：{result.Data.Result}");
                                Complated = result.Data.Result;
                                // Each successful poll adds 2 while the sum stays below 40; at 36
                                // it moves to 38, and at 38 it stays because 40 is not below 40.
                                if (DownLoadingSoftPercent + 2 < 40)
                                {
                                    DownLoadingSoftPercent += 2;
                                }
                            }
                            else
                            {
                                NLogHelper.LogDebug($"软件日志压缩状态：失败{result.Message}");
                            }
                        });
                        Thread.Sleep(2000);
                        ++i;
                    }

                    // Set to 40 whether compression finished or the poll limit was reached,
                    // marking the start of the transfer share.
                    DownLoadingSoftPercent = 40;
                    // The local file takes its name from the end of the zip URL; a URL ending in
                    // logs/app.zip with folder D:\Logs gives D:\Logs\app.zip.
                    SoftLogFullPath = System.IO.Path.Combine(path, Path.GetFileName(logPath));
                    LogService.Instance.DownloadLog(SoftLogFullPath, logPath, (result) =>
                    {
                        if (result.IsSuccess)
                        {
                            NLogHelper.LogDebug($"软件日志下载成功：{result.Message}");
                            DownLoadingSoftPercent = 100;
                            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Device_RightItemLogLoadSuccess"), ResultType.Ok);
                        }
                        else
                        {
                            NLogHelper.LogDebug($"软件日志下载失败：{result.Message}");
                            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Device_RightItemLogLoadFail"), ResultType.Warn);
                        }
                        // Cleared after success and failure alike.
                        IsDownLoadingSoftLog = false;
                    }, (bytesTransferred, totalBytes) =>
                    {
                        // Maps transfer progress into 60 points; 500 of 1000 bytes gives 0.5 × 0.6
                        // × 100 = 30.
                        int downloadPercent = (int)((double)bytesTransferred / (double)totalBytes * 0.6 * 100);
                        NLogHelper.LogDebug($"软件日志下载进度 ：{downloadPercent}");
                        // Each report is added to the current percent rather than to a fixed base.
                        // Starting from 40, a report of 30 gives 70; a later report of 45 would
                        // reach 115, so it is skipped and the bar stays at 70 until the completion
                        // callback sets 100.
                        if (DownLoadingSoftPercent + downloadPercent < 100)
                        {
                            DownLoadingSoftPercent += downloadPercent;
                        }
                    });
                });
            });
        }

        /// <summary>
        /// 下载系统日志
        /// 使用 LogService 和 Device 端协议
        /// </summary>
        private void OnDeviceSysLogDownLoadCommand(string path)
        {
            // Same flow as the software log, but the path lookup, compression check and download
            // all go through LogService, and the outcome is tracked.
            string logPath = "";

            // 获取系统日志路径（使用 LogService）
            LogService.Instance.GetSysLogFtpPath((result) =>
            {
                if (result.IsSuccess)
                {
                    logPath = result.Data.ZipUrl;
                    NLogHelper.LogDebug($"获取系统日志路径成功：{logPath}");
                }

                if (string.IsNullOrWhiteSpace(logPath))
                {
                    // An empty path is tracked as a failed system log download before returning.
                    SettingsTrackingHelper.TrackResult(SettingsOperationType.SystemLogDownload, false);
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Device_RightItemLogLoadFail"), ResultType.Warn);
                    NLogHelper.LogDebug($"获取系统日志路径为空返回");
                    IsDownLoadingSysLog = false;
                    return;
                }

                bool Complated = false;

                TaskAsyncHelper.RunAsync(() =>
                {
                    // 轮询检查日志压缩状态
                    int i = 0;
                    while (!Complated)
                    {
                        // Same cap as the software log: at most 31 checks two seconds apart.
                        if (i > 30)
                        {
                            break;
                        }

                        // 检查系统日志压缩状态
                        LogService.Instance.CheckSysLogZip((result) =>
                        {
                            if (result.IsSuccess && result.Data != null)
                            {
                                NLogHelper.LogDebug($"系统日志压缩状态：{result.Data.Result}");
                                Complated = result.Data.Result;
                                // During compression the bar grows by a random step from
                                // NumberHelper instead of a fixed 2, and is still held below 40.
                                int randomValue = NumberHelper.GenerateSecureRandomNumber(1, 6);
                                if (DownLoadingSysPercent + randomValue < 40)
                                {
                                    DownLoadingSysPercent += randomValue;
                                }
                            }
                            else
                            {
                                NLogHelper.LogDebug($"系统日志压缩状态：失败{result.Message}");
                            }
                        });

                        Thread.Sleep(2000);
                        ++i;
                    }

                    DownLoadingSysPercent = 40;
                    // basePercent freezes the 40, so the transfer callback sets an absolute value
                    // instead of adding onto the previous one.
                    int basePercent = DownLoadingSysPercent;

                    // 下载系统日志文件
                    SysLogFullPath = System.IO.Path.Combine(path, Path.GetFileName(logPath));
                    // SysLogFullPath is built from the file-name part of the zip URL, the same way
                    // as SoftLogFullPath.
                    LogService.Instance.DownloadLog(SysLogFullPath, logPath, (result) =>
                    {
                        // 追踪日志下载结果
                        SettingsTrackingHelper.TrackResult(SettingsOperationType.SystemLogDownload, result.IsSuccess);

                        if (result.IsSuccess)
                        {
                            DownLoadingSysPercent = 100;
                            NLogHelper.LogDebug($"系统日志下载成功：{result.Message}");
                            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Device_RightItemLogLoadSuccess"), ResultType.Ok);
                        }
                        else
                        {
                            NLogHelper.LogDebug($"系统日志下载失败：{result.Message}");
                            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Device_RightItemLogLoadFail"), ResultType.Warn);
                        }
                        // Cleared after success and failure alike, after the result has been
                        // tracked.
                        IsDownLoadingSysLog = false;
                    }, (bytesTransferred, totalBytes) =>
                    {
                        // Same 60-point mapping as the software log, but here the result is added
                        // to basePercent, the fixed base of 40, so the bar tracks the true fraction.
                        // Example: 750 of 1000 bytes gives 45, and the bar shows 85; anything that
                        // reaches 100 is capped at 100.
                        int downloadPercent = (int)((double)bytesTransferred / (double)totalBytes * 0.6 * 100);
                        NLogHelper.LogDebug($"系统日志下载进度 ：{downloadPercent}");
                        if (basePercent + downloadPercent < 100)
                        {
                            DownLoadingSysPercent = basePercent + downloadPercent;
                        }
                        else
                        {
                            DownLoadingSysPercent = 100;
                        }
                    });
                });
            });
        }

        #endregion

        #region 17.0 实时日志管理

        /// <summary>
        /// 处理接收到的实时日志
        /// </summary>
        /// <param name="logEntry">日志条目（已经包含精确到毫秒的 Timestamp）</param>
        /// <param name="originalSn">连接时的设备序列号（用于确保日志保存到正确的设备 Map）</param>
        private void OnRealTimeLogReceived(RealTimeLogEntry logEntry, string originalSn)
        {
            // 检查设备 SN 是否匹配，确保只处理当前设备的日志
            if (logEntry == null || string.IsNullOrEmpty(logEntry.DeviceSn))
            {
                NLogHelper.LogDebug($"原始日志记录, 无效的日志条目");
                return;
            }

            // 获取实际的设备 SN（从日志条目中获取，理论上应该与 originalSn 相同）
            var actualSn = logEntry.DeviceSn;
            // originalSn is the SN captured when the connection was made; an entry carrying any
            // other SN is dropped rather than stored under the wrong device.
            if (actualSn != originalSn)
            {
                NLogHelper.LogWarn($"日志 SN 不匹配：原始 SN={originalSn}, 日志 SN={actualSn}, 跳过此日志");
                return;
            }

            // 从 Map 中查找保存该设备日志的对象（确保使用正确的设备状态）
            if (_deviceStates.TryGetValue(actualSn, out var deviceState))
            {
                // The entry is stored for its device whether or not that device is the one being
                // viewed; only entries for the viewed device are queued for refresh.
                try
                {
                    // 添加到日志列表
                    deviceState.Logs.Add(logEntry);
                    
                    // 限制日志数量
                    while (deviceState.Logs.Count > MaxLogCount)
                    {
                        // Removing index 0 drops the oldest entries first; once the list holds
                        // MaxLogCount entries, each new one pushes out the earliest.
                        deviceState.Logs.RemoveAt(0);
                    }

                    // 如果是当前正在查看的设备，加入待刷新列表
                    if (actualSn == CurrentDeviceModel?.Sn)
                    {
                        // 使用锁和批量更新机制，降低刷新频率
                        lock (_updateLock)
                        {
                            _pendingLogs.Add(logEntry);
                            // Re-armed as a one-shot on each entry, with Timeout.Infinite as the
                            // period, so a burst is flushed together once BatchUpdateIntervalMs
                            // passes with no new entry; a null timer leaves the entry pending.
                            _updateTimer?.Change(BatchUpdateIntervalMs, Timeout.Infinite);
                        }
                    }
                }
                catch (Exception ex)
                {
                    NLogHelper.LogError($"保存实时日志失败: {ex.Message}");
                }
            }
            else
            {
                // 如果在 Map 中找不到，可能是设备已经切换，使用当前设备状态（向后兼容）
                try
                {
                    // Fallback when the SN has no entry in _deviceStates: the entry goes into
                    // _currentDeviceState and, unlike the branch above, is queued for refresh
                    // without checking the current SN.
                    _currentDeviceState.Logs.Add(logEntry);
                    while (_currentDeviceState.Logs.Count > MaxLogCount)
                    {
                        _currentDeviceState.Logs.RemoveAt(0);
                    }
                    
                    // 使用锁和批量更新机制
                    lock (_updateLock)
                    {
                        _pendingLogs.Add(logEntry);
                        // Same batching as above, under the same lock, so both branches feed one
                        // pending list.
                        _updateTimer?.Change(BatchUpdateIntervalMs, Timeout.Infinite);
                    }
                }
                catch (Exception ex)
                {
                    NLogHelper.LogError($"保存实时日志失败: {ex.Message}");
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// 设备端实时日志保存对象
    /// 每个设备一个独立的实例，用于保存该设备的实时日志数据
    /// </summary>
    public class DeviceRealTimeLogState
    {
        /// <summary>
        /// 设备序列号
        /// </summary>
        public string SN { get; set; } = string.Empty;
        
        /// <summary>
        /// 本地 IP
        /// </summary>
        public string LocalIp { get; set; } = string.Empty;
        
        /// <summary>
        /// 端口
        /// </summary>
        public int Port { get; set; } = 8000;
        
        /// <summary>
        /// 搜索关键词
        /// </summary>
        public string SearchKeyword { get; set; } = string.Empty;

        /// <summary>
        /// 日志内容
        /// </summary>
        public ObservableCollection<RealTimeLogEntry> Logs { get; set; } = new ObservableCollection<RealTimeLogEntry>();
        
        /// <summary>
        /// 是否运行中
        /// </summary>
        public bool IsRunning { get; set; }

        /// <summary>
        /// 日志类型
        /// </summary>
        public int LogType { get; set; } = 0;

        /// <summary>
        /// TCP 服务器实例
        /// </summary>
        public TcpServer ServerInstance { get; set; }
    }
}
