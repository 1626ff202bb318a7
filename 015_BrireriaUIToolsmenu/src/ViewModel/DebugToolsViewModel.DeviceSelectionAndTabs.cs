/*
 * Handles device switching and tab management for the debug tools view. When a tree item is
 * selected, it saves the previous device's state and points LogService and ToolsService at the new
 * device. It then recomputes the capability flags, restores the saved state and falls back to the
 * log file tab if the active tab is no longer allowed. The logout and status-change handlers clear
 * ValidDevice and reset the real-time log once the current device leaves OnlineLogged.
 * RefreshActiveTabData sends each tab to its own loader, and each loader first checks that the
 * device is online and logged in. The commands open the config window, clear the system log and
 * download the software logs as one zip.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Base.MessageCenter;
using Brireria.Base.TrackingPoint.Helper;
using Brireria.Base.TrackingPoint.Models.Enums;
using Brireria.Base.Utils.Helper;
using Brireria.Base.Log;
using Microsoft.Practices.Composite.Presentation.Commands;
using Newtonsoft.Json.Linq;
using Brireria.Bll.Device;
using Brireria.Bll.Device.Control;
using Brireria.Bll.Device.Log;
using Brireria.Bll.Model.Device;
using Brireria.Core.Device.Log.Model;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.View;
using Brireria.UI.Common.ViewModel;
using System.IO;
using Application = System.Windows.Application;
namespace Brireria.UI.Toolsmenu.ViewModel
{
    public partial class DebugToolsViewModel : UiDeviceSelectedViewModel
    {
        /// <summary>
        /// Only a device item with a non-null DeviceModel is handled; any other item clears
        /// HasSelectedDevice and ValidDevice. The previous device's state is saved before
        /// CurrentDeviceModel is replaced, so it is stored under the old device.
        /// </summary>
        protected override void OnTreeItemSelectChanged(TreeItemModel model)
        {
            if (model is TreeDeviceItemModel deviceItemModel && deviceItemModel.DeviceModel != null)
            {
                HasSelectedDevice = true;
                NLogHelper.LogDebug($"设备切换(调试工具)为{deviceItemModel.Name}");
                // On the first selection there is no previous device, so nothing is saved.
                if (CurrentDeviceModel is not null)
                {
                    SaveCurrentDeviceState();
                }
                CurrentDeviceModel = deviceItemModel.DeviceModel;
                // Both singleton services are switched to the new device before any of the
                // requests below go through them.
                LogService.Instance.SetDeviceModel(CurrentDeviceModel);
                ToolsService.Instance.SetDeviceModel(CurrentDeviceModel);
                // ValidDevice is true only for OnlineLogged; offline or logged-out devices leave
                // the log features disabled.
                ValidDevice = CurrentDeviceModel.Status == DeviceStatus.OnlineLogged;
                RefreshLogAvailabilityBindings();
                // The program protocol name is refreshed only for a logged-in device that reports
                // support. Otherwise CanDownloadProgramProtocol is forced false so the previous
                // device's value does not remain.
                if (CurrentDeviceModel != null && CurrentDeviceModel.Status == DeviceStatus.OnlineLogged && CurrentDeviceModel.GetIsSupportDownLoadProgramProtocol())
                {
                    OnRefreshProgramProtocolName(null);
                    NLogHelper.LogInfo($"设备 {CurrentDeviceModel?.Sn} 支持节目协议，刷新节目协议名称");
                }
                else
                {
                    CanDownloadProgramProtocol = false;
                    NLogHelper.LogInfo($"设备 {CurrentDeviceModel?.Sn} 不支持节目协议，不刷新节目协议名称");
                }

                // Per-device state is restored by serial number after the defaults above have been
                // set.
                RestoreDeviceState(CurrentDeviceModel.Sn);
                SearchText = string.Empty;

                // The installed software list reloads unless _deviceApkInstallingStatus marks this
                // serial number as installing. A missing entry counts as not installing.
                if (!(_deviceApkInstallingStatus.TryGetValue(CurrentDeviceModel.Sn, out var isInstalling) && isInstalling))
                {
                    LoadInstalledSoftwareList();
                }
                else
                {
                    NLogHelper.LogDebug($"设备 {CurrentDeviceModel.Sn} 正在安装APK，跳过列表刷新");
                }

                // 更新SSH和文件管理权限
                CanUseDeviceSSH = IsDeviceSupportDebugToolsSsh(deviceItemModel.DeviceModel);
                // The file manager is offered only to Terminal devices, while SSH also allows
                // virtual devices whose DevService reports it.
                CanUseDeviceFileManager = deviceItemModel.DeviceModel.DeviceType == DeviceType.Terminal;

                // 重置日志配置
                InitRTLog();
                // Raised here so bindings read IsShowRealTimeLogTab for the new device before the
                // tab checks below use it.
                RaisePropertyChanged(nameof(IsShowRealTimeLogTab));
                // When the real-time log tab is active but hidden for this device, the view is
                // moved to the log file tab and told so through MessageCenter.
                if (ActiveTab == DebugToolsTab.RealTimeLog && !IsShowRealTimeLogTab)
                {
                    ActiveTab = DebugToolsTab.LogFile;
                    IsSelectedLogfile = true;
                    MessageCenter.Instance.Publish(this, new MessageEventArgs("DebugTools_SwitchToLogFileTab"));
                }
                // && binds tighter than ||, so each line pairs one tab with its own conditions.
                // For example, Ssh active on a device that is neither Terminal nor VirtualDevice
                // gives CanUseDeviceSSH false, so the view resets to LogFile. Every tab except
                // LogFile also resets when IsHighLevelLogin is false.
                bool shouldResetToLogFileTab = ActiveTab == DebugToolsTab.RealTimeLog && (!IsShowRealTimeLogTab || !IsRealTimeLogTabVisible || !IsHighLevelLogin) ||
                                               ActiveTab == DebugToolsTab.FileManager && (!CanUseDeviceFileManager || !IsFileManagerTabVisible || !IsHighLevelLogin) ||
                                               ActiveTab == DebugToolsTab.UserSoftware && (!IsUserSoftwareTabVisible || !IsHighLevelLogin) ||
                                               ActiveTab == DebugToolsTab.Ssh && (!CanUseDeviceSSH || !IsSshTabVisible || !IsHighLevelLogin);
                if (shouldResetToLogFileTab)
                {
                    ActiveTab = DebugToolsTab.LogFile;
                    IsSelectedLogfile = true;
                    MessageCenter.Instance.Publish(this, new MessageEventArgs("DebugTools_SwitchToLogFileTab"));
                }
                // Loads the data of whichever tab is active after any reset, so a reset leads to
                // the log file data being loaded.
                RefreshActiveTabData();

                // SetIsSupport may navigate Frame to the update page. The availability bindings
                // are refreshed again because IsSupport may have changed.
                SetIsSupport();
                RefreshLogAvailabilityBindings();
                NLogHelper.LogDebug($"设备切换(调试工具)完成");

                // 处理设备未登录情况 - 显示登录窗口
                bool isAutoLogging = DeviceListService.Instance.CheckDeviceIsAutoLoginingAndCallback(CurrentDeviceModel.Sn, (bool success) => { }, "debugtools");
                // A login window is requested only for an offline device that is not already
                // auto-logging in. The empty callback means the auto-login result is not acted on
                // here.
                if (CurrentDeviceModel.Status == DeviceStatus.Offline && !isAutoLogging)
                {
                    MessageCenter.Instance.Publish(this, new MessageEventArgs("ShowLoginWindow", CurrentDeviceModel));
                }

                // Task, installation and software-operation overlays are recomputed for the newly
                // selected device.
                UpdateTaskRunningVisibility();
                UpdateInstallationOverlay();
                UpdateSoftwareOperationOverlay();


                // With no SFConfig the value falls back to true.
                IsSupportConfig485 = deviceItemModel.DeviceModel.SFConfig?.ConfigInfo.SensorBoard.IsSupportConfig485Occupied ?? true;
            }
            else
            {
                // For a non-device item IsSupport is reset to true, so no unsupported state is
                // shown.
                HasSelectedDevice = false; ValidDevice = false;
                IsSupport = true;
                RefreshLogAvailabilityBindings();
                NLogHelper.LogDebug($"非设备不处理");
            }
        }


        /// <summary>
        /// Resets the real-time log to its defaults: it stops the service, sets port 8000, type 0
        /// and an empty keyword, and clears the buffered lines. It runs on every device switch and
        /// whenever the current device leaves OnlineLogged.
        /// </summary>
        private void InitRTLog()
        {
            StopRealTimeLogService();
            IsRealTimeLogRunning = false;
            RealTimeLogPort = 8000;
            RealTimeLogType = 0;
            RealTimeLogSearchKeyword = string.Empty;
            ClearAllRealTimeLogs();
        }

        /// <summary>
        /// Acts only when the logged-out item has the same serial number as the current device; the
        /// null check below covers the case where both sides are null.
        /// </summary>
        protected override void OnTreeDeviceItemLogout(TreeDeviceItemModel treeDeviceItemModel, DeviceStatus oldDeviceStatus)
        {
            if (treeDeviceItemModel?.SN == CurrentDeviceModel?.Sn)
            {
                // A status that is still OnlineLogged means no real logout, so nothing changes.
                if (treeDeviceItemModel is null || treeDeviceItemModel.Status != DeviceStatus.OnlineLogged)
                {
                    ValidDevice = false;
                    IsSupport = true;
                    RefreshLogAvailabilityBindings();
                    InitRTLog();
                }
            }

        }

        /// <summary>
        /// The base handler runs first. Then ValidDevice follows the passed device's status, with
        /// no serial number comparison in this method.
        /// </summary>
        protected override void OnTreeDeviceItemStatusChanged(DeviceModel device)
        {
            base.OnTreeDeviceItemStatusChanged(device);

            if (device.Status == DeviceStatus.OnlineLogged)
            {
                ValidDevice = true;

            }
            else
            {
                ValidDevice = false;
                // Leaving OnlineLogged also stops and resets the real-time log.
                InitRTLog();
            }
            RefreshLogAvailabilityBindings();
        }

        /// <summary>
        /// IsSupport starts at true and is recomputed only for a logged-in device with a non-null
        /// Version. When the device is unsupported, Frame navigates to the relative NeedUpdatePate
        /// URI; a navigation exception is logged and not rethrown.
        /// </summary>
        public void SetIsSupport()
        {
            IsSupport = true;
            if (CurrentDeviceModel?.Status == DeviceStatus.OnlineLogged && CurrentDeviceModel.Version != null)
            {
                IsSupport = CurrentDeviceModel.IsSupport();
                RefreshLogAvailabilityBindings();
                if (!IsSupport)
                {
                    try
                    {
                        Frame?.Navigate(new Uri(NeedUpdatePate, UriKind.Relative));
                    }
                    catch (Exception ex)
                    {
                        NLogHelper.LogError("跳转不支持页面错误", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Loader for the user software tab. It queries the ADB and 485 states, and the play
        /// service state only when the SFConfig capability allows it.
        /// </summary>
        private void LoadUserSoftwareData()
        {
            if (CurrentDeviceModel != null && CurrentDeviceModel.Status == DeviceStatus.OnlineLogged)
            {
                GetADBState();
                Get485State();

                if (CurrentDeviceModel.SFConfig != null)
                {
                    // The assignment stores the capability in PlayServiceEnable, and that same
                    // value decides whether the play service state is queried.
                    if (PlayServiceEnable = CurrentDeviceModel.SFConfig.ConfigInfo.PlayServiceEnable.IsSupport)
                    {
                        GetPlayServiceState();
                    }
                }
            }
            else
            {
                // For a device that is not logged in, this tab only clears ValidDevice.
                ValidDevice = false;
                NLogHelper.LogDebug($"非在线设备不处理");
            }
        }

        /// <summary>
        /// 检查设备是否在线并已登录
        /// </summary>
        /// <returns>如果设备在线且已登录返回true，否则返回false</returns>
        private bool IsDeviceOnlineAndLoggedIn()
        {
            return CurrentDeviceModel != null && CurrentDeviceModel.Status == DeviceStatus.OnlineLogged;
        }

        /// <summary>
        /// Terminals always support SSH. Virtual devices support it only when
        /// their DevService reports SSH or SSH_SYS. Every other type does not.
        /// </summary>
        private static bool IsDeviceSupportDebugToolsSsh(DeviceModel deviceModel)
        {
            if (deviceModel.DeviceType == DeviceType.Terminal)
            {
                return true;
            }

            if (deviceModel.DeviceType == DeviceType.VirtualDevice)
            {
                DevService? devService = deviceModel.SFConfig?.ConfigInfo?.DevService;
                return devService != null && (devService.IsSSH || devService.IsSSH_SYS);
            }

            return false;
        }
        /// <summary>
        /// Forces the log file tab: it sets ActiveTab and IsSelectedLogfile, notifies the view with
        /// the DebugTools_SwitchToLogFileTab message, and reloads the log data directly instead of
        /// going through RefreshActiveTabData.
        /// </summary>
        public void ResetToLogFileTab()
        {
            ActiveTab = DebugToolsTab.LogFile;
            IsSelectedLogfile = true;
            MessageCenter.Instance.Publish(this, new MessageEventArgs("DebugTools_SwitchToLogFileTab"));
            RefreshLogTabData();
        }
        /// <summary>
        /// Data is refreshed even when the tab is unchanged, so selecting the current tab again
        /// reloads it.
        /// </summary>
        public void OnTabChanged(DebugToolsTab tab)
        {
            if (ActiveTab != tab)
            {
                ActiveTab = tab;
            }

            RefreshActiveTabData();
        }

        private void RefreshActiveTabData()
        {
            // With no device selected, no tab loads anything.
            if (CurrentDeviceModel == null)
            {
                return;
            }

            switch (ActiveTab)
            {
                case DebugToolsTab.LogFile:
                    RefreshLogTabData();
                    break;
                case DebugToolsTab.UserSoftware:
                    LoadUserSoftwareData();
                    break;
                case DebugToolsTab.Ssh:
                    PrepareSshTabData();
                    break;
                case DebugToolsTab.RealTimeLog:
                    RefreshRealTimeLogTabData();
                    break;
                // The file manager tab loads nothing from this switch.
                case DebugToolsTab.FileManager:
                    break;
            }
        }

        /// <summary>
        /// When the device is not logged in, this only disables the log features and returns.
        /// Otherwise it sets the capability flags from the device and returns all download and 4G
        /// recording state to idle defaults. An exception is logged and swallowed, which can leave
        /// the flags partly updated.
        /// </summary>
        private void RefreshLogTabData()
        {
            try
            {
                if (!IsDeviceOnlineAndLoggedIn())
                {
                    ValidDevice = false;
                    RefreshLogAvailabilityBindings();
                    return;
                }

                ValidDevice = true;
                RefreshLogAvailabilityBindings();
                LogService.Instance.SetDeviceModel(CurrentDeviceModel);

                IsSupportDownLoadProgramProtocol = CurrentDeviceModel.GetIsSupportDownLoadProgramProtocol();

                // 自检报告：记录详细的能力集判断过程
                if (CurrentDeviceModel.SFConfig != null)
                {
                    // Support for the self-check report download follows only the SelfCheck
                    // capability in SFConfig; with no SFConfig it is false.
                    bool selfCheckSupport = CurrentDeviceModel.SFConfig.ConfigInfo.SelfCheck;
                    IsSupportDownLoadSelfCheckReport = selfCheckSupport;
                    NLogHelper.LogInfo($"自检报告：能力集判断，设备SN: {CurrentDeviceModel.Sn}，设备名称: {CurrentDeviceModel.AliasName}，SFConfig不为空，SelfCheck能力: {CurrentDeviceModel.SFConfig.ConfigInfo.SelfCheck}，是否支持自检报告下载: {selfCheckSupport}");
                }
                else
                {
                    IsSupportDownLoadSelfCheckReport = false;
                    NLogHelper.LogInfo($"自检报告：能力集判断，设备SN: {CurrentDeviceModel?.Sn}，设备名称: {CurrentDeviceModel?.AliasName}，SFConfig为空，不支持自检报告下载");
                }

                var supportPlayLog = CurrentDeviceModel.GetIsSupportPlayLog();
                IsSupportPlayLog = supportPlayLog;
                NLogHelper.LogInfo($"播放日志：能力集判断，设备SN: {CurrentDeviceModel.Sn}，是否支持播放日志下载: {supportPlayLog}");
                // 4G日志：先检查基本能力，再异步检查moduleType
                var basicCapabilitySupport = CurrentDeviceModel.GetIsSupportFourGLog();
                // 4G log support needs both the basic capability and a high-level login. Only then
                // does the async module type check run, and IsSupportFourGLog keeps its previous
                // value until the callback sets it.
                if (basicCapabilitySupport && IsHighLevelLogin)
                {
                    // 异步检查moduleType（可选条件）
                    CurrentDeviceModel.CheckIsSupportFourGLogAsync(isModuleTypeSupported =>
                    {
                        // 异步回调中更新状态
                        IsSupportFourGLog = isModuleTypeSupported;
                        NLogHelper.LogInfo($"4G日志：异步检查结果，设备SN: {CurrentDeviceModel?.Sn ?? "未知"}，Log4GModule能力: {basicCapabilitySupport}，高级登录: {IsHighLevelLogin}，moduleType检查: {isModuleTypeSupported}，IsSupportFourGLog: {IsSupportFourGLog}");
                    });
                }
                else
                {
                    IsSupportFourGLog = false;
                    NLogHelper.LogInfo($"4G日志：基础检查不通过，设备SN: {CurrentDeviceModel?.Sn ?? "未知"}，Log4GModule能力: {basicCapabilitySupport}，高级登录: {IsHighLevelLogin}，IsSupportFourGLog: {IsSupportFourGLog}");
                }

                // The downloads are returned to idle with 0%. The 4G countdown timer stops before
                // the recording flags clear, the duration resets to 1 at index 0, and
                // _currentFourGLogTaskId is cleared so no earlier 4G task is tracked.
                IsDownLoadingSoftLog = false;
                DownLoadingSoftPercent = 0;
                IsDownLoadingSysLog = false;
                DownLoadingSysPercent = 0;
                StopFourGLogCountdownTimer();
                IsRecordingFourGLog = false;
                CanDownloadFourGLog = false;
                IsFourGLogDownloadVisible = false;
                IsDownLoadFourGLog = true;
                FourGLogCountdown = "";
                FourGLogDuration = 1;
                FourGLogDurationIndex = 0;
                _currentFourGLogTaskId = null;
                // Task-running visibility is recomputed after all the flags above have been reset.
                UpdateTaskRunningVisibility();
            }
            catch (Exception ex)
            {
                NLogHelper.LogError("刷新日志数据异常：" + ex.ToString());
            }
        }

        /// <summary>
        /// Loader for the SSH tab. For a logged-in device that is not virtual, it sends three
        /// requests: enable SSH, enable SSH through the system settings, and turn logcat on. The
        /// callbacks only log results; only the first also records tracking.
        /// </summary>
        private void PrepareSshTabData()
        {
            try
            {
                if (!IsDeviceOnlineAndLoggedIn())
                {
                    ValidDevice = false;
                    RefreshLogAvailabilityBindings();
                    return;
                }

                ValidDevice = true;
                RefreshLogAvailabilityBindings();
                // Virtual devices get no SSH, logcat or service setup from this tab.
                // The three requests below are sent only to other device types.
                if (CurrentDeviceModel.DeviceType == DeviceType.VirtualDevice)
                {
                    return;
                }
                LogService.Instance.SetDeviceModel(CurrentDeviceModel);
                // A single entry of type SSH with State 1 and Persisted false; the same object is
                // sent to both SSH requests.
                ServiceStatusObj serviceStatusObj = new ServiceStatusObj();
                List<ServiceStatusObj.ServiceStatus> list = new List<ServiceStatusObj.ServiceStatus>();
                ServiceStatusObj.ServiceStatus item = new ServiceStatusObj.ServiceStatus
                {
                    Persisted = false,
                    Type = "SSH",
                    State = 1
                };
                list.Add(item);
                serviceStatusObj.ServiceStatuss = list;
                LogService.Instance.SetSshAndMonitorWeb(serviceStatusObj, delegate (ResultData<ServiceStatusObj> result)
                {
                    // Only this request's result is tracked, as EnableSsh.
                    SettingsTrackingHelper.TrackResult(SettingsOperationType.EnableSsh, result.IsSuccess);
                    if (result.IsSuccess)
                    {
                        NLogHelper.LogDebug("SSH-SetSshAndMonitorWeb成功");
                    }
                    else
                    {
                        NLogHelper.LogDebug("SSH-SetSshAndMonitorWeb失败" + result.Message);
                    }
                });
                LogService.Instance.SetSshAndMonitorWebSyssetting(serviceStatusObj, delegate (ResultData<ServiceStatusObj> result)
                {
                    if (result.IsSuccess)
                    {
                        NLogHelper.LogDebug("SSH-SetSshAndMonitorWebSyssetting成功");
                    }
                    else
                    {
                        NLogHelper.LogDebug("SSH-SetSshAndMonitorWebSyssetting失败" + result.Message);
                    }
                });
                // The logcat request body is {"value": true}.
                JObject jObject = new JObject
                {
                    ["value"] = true
                };
                LogService.Instance.SetLogcatSetting(jObject, delegate (ResultData<ServiceStatusObj> result)
                {
                    if (result.IsSuccess)
                    {
                        NLogHelper.LogDebug("SSH-SetLogcatSetting成功");
                    }
                    else
                    {
                        NLogHelper.LogDebug("SSH-SetLogcatSetting失败" + result.Message);
                    }
                });
            }
            catch (Exception ex)
            {
                NLogHelper.LogError("刷新SSH设置异常：" + ex.ToString());
            }
        }
        #region 调试工具命令
        /// <summary>
        /// Each get builds a new DelegateCommand whose can-execute check always returns true.
        /// </summary>
        public ICommand OpenConfigCommand
        {
            get
            {
                return new DelegateCommand<object>(OnOpenConfig, arg =>
                {
                    return true;
                });
            }
        }

        /// <summary>
        /// Opens SysConfig as a modal dialog owned by the main window and blocks until it closes.
        /// </summary>
        public void OnOpenConfig(object obj)
        {
            Window window = new Brireria.UI.Toolsmenu.View.SysConfig();
            window.Owner = Application.Current.MainWindow;
            window.ShowDialog();
        }

        public ICommand ClearConfigCommand
        {
            get
            {
                return new DelegateCommand<object>(OnClearConfig, arg =>
                {
                    return true;
                });
            }
        }

        /// <summary>
        /// Asks for confirmation first; only a confirm sends CleanSysLog. The result is shown
        /// through ResultBox and tracked as LogCleanup, and a cancel is only logged.
        /// </summary>
        public void OnClearConfig(object obj)
        {
            ShowDialogWindow(
                DialogType.Question,
                ResourceDictionaryManager.GetResource("Debugging_ensureclear"),
                "",
                confirmCallback: () =>
                {
                    LogService.Instance.CleanSysLog(delegate (ResultData<object> result)
                    {
                        SettingsTrackingHelper.TrackResult(SettingsOperationType.LogCleanup, result.IsSuccess);
                        if (result.IsSuccess)
                        {
                            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Debugging_clearLogSuccess"), ResultType.Success);
                            NLogHelper.LogDebug("清除日志成功");
                        }
                        else
                        {
                            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Debugging_clearLogFail"), ResultType.Error);
                            NLogHelper.LogDebug("清除日志失败");
                        }
                    });
                },
                cancelCallback: () =>
                {
                    NLogHelper.LogDebug("用户取消操作");
                }
                );
        }

        /// <summary>
        /// True while a software log download runs. OnDeviceLogDownLoadCommand sets it, and
        /// RefreshLogTabData resets it.
        /// </summary>
        public bool IsDownLoadingSoftLog
        {
            get { return _isdownLoadingsoftLog; }
            set
            {
                SetProperty(ref _isdownLoadingsoftLog, value);
            }
        }

        /// <summary>
        /// Set to 0 when a download starts and to 100 when every folder succeeds; RefreshLogTabData
        /// also resets it to 0.
        /// </summary>
        public int DownLoadingSoftPercent
        {
            get { return _downLoadingSoftPercent; }
            set
            {
                SetProperty(ref _downLoadingSoftPercent, value);
            }
        }

        /// <summary>
        /// Target zip path for the current download; it is passed to OpenDownloadFolder when the
        /// download completes.
        /// </summary>
        public string SoftLogFullPath
        {
            get { return _softlogFullPath; }
            set
            {
                SetProperty(ref _softlogFullPath, value);
            }
        }

        // 软件开关状态属性
        public bool IsDebugADBChecked
        {
            get { return _isDebugADBChecked; }
            set { SetProperty(ref _isDebugADBChecked, value); }
        }

        public bool IsDebug485Checked
        {
            get { return _isDebug485Checked; }
            set { SetProperty(ref _isDebug485Checked, value); }
        }

        public bool IsDebugPlayServiceChecked
        {
            get { return _isDebugPlayServiceChecked; }
            set { SetProperty(ref _isDebugPlayServiceChecked, value); }
        }

        /// <summary>
        /// Fetches the running-log folder list and compresses each folder into SoftLogFullPath,
        /// skipping "cache". It then adds /sdcard, marks 100% and opens the download folder. The
        /// zip name is the serial number, an underscore and a 14-digit timestamp from
        /// "yyyyMMddHHmmss", then ".zip".
        /// </summary>
        private void OnDeviceLogDownLoadCommand(DeviceModel device)
        {
            LogService.Instance.SetDeviceModel(CurrentDeviceModel);
            // LogPath is read once, so the whole run uses one folder.
            var path = LogPath;
            NLogHelper.LogDebug("开始下载软件日志：" + path);
            IsDownLoadingSoftLog = true;
            DownLoadingSoftPercent = 0;
            // Every folder of this run is merged into this one zip.
            SoftLogFullPath = Path.Combine(path, (device?.Sn ?? CurrentDeviceModel?.Sn) + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".zip");
            LogService.Instance.GetRunningLogFtpPath(result =>
            {
                if (result.IsSuccess)
                {
                    // exclude为需要过滤掉的文件夹
                    string[] exclude = new string[] { "cache" };
                    // Folders are handled one at a time in list order. The first false result
                    // stops the run, so later folders, /sdcard and opening the folder are all
                    // skipped.
                    foreach (var folder in result.Data.Result)
                    {
                        if (folder == exclude[0])
                        {
                            continue;
                        }
                        if (!CompressAndDownloadLog(folder))
                            return;
                    }
                    // /sdcard is always compressed last, after every listed folder.
                    if (!CompressAndDownloadLog("/sdcard"))
                    {
                        return;
                    }
                    // The logged count is the full folder list, so it includes a skipped "cache"
                    // entry and leaves out /sdcard.
                    NLogHelper.LogDebug(path + "拼接log数量" + result.Data.Result.Count);
                    DownLoadingSoftPercent = 100;
                    IsDownLoadingSoftLog = false;
                    OpenDownloadFolder(SoftLogFullPath);
                }
                else
                {
                    // A failure to get the folder list resets IsDownLoadingSoftLog here; a failed folder
                    // resets it in CompressAndDownloadLog.
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Debugging_downAllLogFail"), ResultType.Error);
                    // IsDownLoadingSoftLog is cleared after the error message is shown.
                    IsDownLoadingSoftLog = false;
                }
            });
        }
        #endregion

        /// <summary>
        /// A new command is built on every get and can always execute. Its parameter is used only
        /// for the serial number in the zip name, falling back to the current device.
        /// </summary>
        public Microsoft.Practices.Composite.Presentation.Commands.DelegateCommand<brireria.Core.Device.Model.Device.DeviceModel> DeviceLogDownLoadCommand
        {
            get
            {
                return new Microsoft.Practices.Composite.Presentation.Commands.DelegateCommand<brireria.Core.Device.Model.Device.DeviceModel>(OnDeviceLogDownLoadCommand, args =>
                {
                    return true;

                });
            }
        }
    }
}
