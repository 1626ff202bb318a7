/*
 * Backs the debug-tools page for the selected device: play-log flags, the "current playing
 * program" label, and management of the device's installed software. Refreshing the program label
 * asks ProgramProtocolPlaybackResolver for the playback context. It keeps the bare name in
 * _savedProgramName so a language change can rebuild the label. The software list is loaded in two
 * chained steps (installed apps, then running apps), merged into each item's Status, and written
 * to ProgramList on the UI dispatcher. Install and run/stop work keeps per-device busy flags in
 * two dictionaries keyed by serial number; the overlay properties read these for the current
 * device. Async callbacks capture the serial number at start, so their results reach the device
 * that started the work even if the selection changes.
 */
using Config;
using Newtonsoft.Json.Linq;
using brireria.Core.Device.Control;
using brireria.Core.Device.Control.NetWork;
using brireria.Core.Device.Model.Device;
using Brireria.Base.Log;
using Brireria.Base.Network;
using Brireria.Base.Utils.Helper;
using Brireria.Base.TrackingPoint.Helper;
using Brireria.Base.TrackingPoint.Models.Enums;
using Brireria.Bll.Device.Control;
using Brireria.Bll.Device.Maintenance;
using Brireria.Core.Device.Control.Tools.Model;
using Brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using Microsoft.Practices.Composite.Presentation.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Microsoft.WindowsAPICodePack.Dialogs;
using Brireria.UI.Common;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.View;
using Brireria.UI.Common.ViewModel;
using Brireria.UI.TaskCenter.ViewModel;
using Brireria.UI.Toolsmenu.ViewModel;
using Renci.SshNet;
using Application = System.Windows.Application;
using Brireria.Bll.Device;

namespace Brireria.UI.Toolsmenu.ViewModel
{
    /// <summary>
    /// 调测工具
    /// </summary>
    public partial class DebugToolsViewModel : UiDeviceSelectedViewModel
    {
        /// <summary>
        /// 判断设备是否支持播放日志功能
        /// </summary>
        public bool IsSupportPlayLog
        {
            get => _isSupportPlayLog;
            set
            {
                // When SetProperty reports a change, bindings on IsPlayLogDownloadEnabled and
                // IsPlayLogCardVisible are also notified, so they are re-read after this flag
                // moves.
                if (SetProperty(ref _isSupportPlayLog, value))
                {
                    RaisePropertyChanged("IsPlayLogDownloadEnabled");
                    RaisePropertyChanged("IsPlayLogCardVisible");
                }
            }
        }

        /// <summary>
        /// 是否下载播放日志
        /// </summary>
        public bool IsDownLoadPlayLog
        {
            get => _isDownLoadPlayLog;
            set
            {
                // Only IsPlayLogDownloadEnabled is re-notified here; the card visibility is tied
                // to IsSupportPlayLog alone.
                if (SetProperty(ref _isDownLoadPlayLog, value))
                {
                    RaisePropertyChanged("IsPlayLogDownloadEnabled");
                }
            }
        }

        /// <summary>
        /// 是否正在下载播放日志
        /// </summary>
        public bool IsDownLoadingPlayLog
        {
            get => _isDownLoadingPlayLog;
            set => SetProperty(ref _isDownLoadingPlayLog, value);
        }

        /// <summary>
        /// 播放日志下载进度
        /// </summary>
        public int DownLoadingPlayLogPercent
        {
            get => _downLoadingPlayLogPercent;
            set => SetProperty(ref _downLoadingPlayLogPercent, value);
        }

        /// <summary>
        /// 当前播放节目显示文案
        /// </summary>
        public string ProgramProtocolDisplayName
        {
            get => _programProtocolDisplayName;
            set => SetProperty(ref _programProtocolDisplayName, value);
        }

        /// <summary>
        /// 当前播放节目显示文案（供界面显示）
        /// </summary>
        public string CurrentPlayingProgramName
        {
            get => _currentPlayingProgramName;
            set => SetProperty(ref _currentPlayingProgramName, value);
        }
        
        /// <summary>
        /// 刷新节目协议按钮命令
        /// </summary>
        public DelegateCommand<object> RefreshProgramProtocolNameCommand
        {
            get
            {
                // A new command instance is built on every read, and it is always executable; the
                // parameter tells manual clicks apart from programmatic refreshes.
                return new DelegateCommand<object>(OnRefreshProgramProtocolName, arg => true);
            }
        }
        
        /// <summary>
        /// 刷新日志显示节目名称
        /// </summary>
        private async void OnRefreshProgramProtocolName(object obj)
        {
            // Only the exact string "manual" counts as a user click: obj = "manual" gives true,
            // while null or any other object gives false. Only manual refreshes show failure
            // popups; automatic refreshes just log.
            var isManualClick = obj is string str && str == "manual";
            NLogHelper.LogInfo($"节目协议：刷新节目名称，是否为手动点击: {isManualClick}");

            // Falls back to the literal prefix if the resource key is missing. The label is always
            // built as prefix + full-width colon + name, or "--" when there is no name.
            string currentPlayText = ResourceDictionaryManager.GetResource("Debug_CurrentPlay") ?? "当前播放";

            // With no device, or a device not in OnlineLogged, the download button is disabled and
            // the saved name is cleared. Clearing it keeps OnLanguageChanged from later restoring
            // a stale program name.
            if (CurrentDeviceModel == null || CurrentDeviceModel.Status != DeviceStatus.OnlineLogged)
            {
                NLogHelper.LogWarn("节目协议：设备未登录或不存在，无法刷新节目名称，设备SN: " + CurrentDeviceModel?.Sn);
                CanDownloadProgramProtocol = false;
                if (isManualClick)
                {
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("ProgramProtocol_RefreshFail"), ResultType.Failure, 3);
                }
                _savedProgramName = "";
                // 设备未登录时显示"当前播放：--"
                CurrentPlayingProgramName = currentPlayText + "：--";
                return;
            }

            try
            {
                NLogHelper.LogInfo("节目协议：开始手动刷新节目名称，设备SN: " + CurrentDeviceModel.Sn);

                // 先更新下载按钮可用状态
                CanDownloadProgramProtocol = false;

                // 使用 ProgramProtocolPlaybackResolver 解析当前播放上下文（节目标识、下载按钮、节目名）
                var playback = await Bll.Program.ProgramProtocolPlaybackResolver.ResolveAsync(CurrentDeviceModel);
                // The button was forced off before the await, so it stays disabled while the
                // resolver runs; only the resolver's CanDownload can turn it back on.
                CanDownloadProgramProtocol = playback.CanDownload;
                NLogHelper.LogInfo($"节目协议：设备【{CurrentDeviceModel.Sn}】下载按钮可用: {playback.CanDownload}，仅局部更新: {playback.IsPartialUpdateOnly}");

                // There are three outcomes. A non-empty display name is saved and shown. An empty
                // name with IsPartialUpdateOnly shows "--" silently. Any other empty name shows
                // "--" and, on a manual click, a popup.
                if (!string.IsNullOrEmpty(playback.ProgramDisplayName))
                {
                    NLogHelper.LogInfo($"节目协议：设备【{CurrentDeviceModel.Sn}】当前播放节目identifier: {playback.Identifier}, 节目名称: {playback.ProgramDisplayName}");
                    _savedProgramName = playback.ProgramDisplayName;
                    CurrentPlayingProgramName = currentPlayText + "：" + playback.ProgramDisplayName;
                }
                else
                {
                    _savedProgramName = "";
                    CurrentPlayingProgramName = currentPlayText + "：--";
                    if (playback.IsPartialUpdateOnly)
                    {
                        NLogHelper.LogInfo("节目协议：设备【" + CurrentDeviceModel.Sn + "】仅局部更新在播，当前播放显示 --");
                    }
                    else
                    {
                        NLogHelper.LogInfo("节目协议：设备【" + CurrentDeviceModel.Sn + "】当前无节目播放");
                        if (isManualClick)
                        {
                            // The popup text depends on CanDownload: true shows the generic
                            // refresh-failure message, and false shows the no-playing-program
                            // message.
                            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource(playback.CanDownload ? "ProgramProtocol_RefreshFail" : "ProgramProtocol_NoPlayingProgram"), ResultType.Failure, 3);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception from the resolver, which is caught here because the method is
                // async void, leaves the same state as the not-logged-in branch: button off, saved
                // name cleared, label "--".
                NLogHelper.LogError("节目协议：刷新节目名称异常，设备SN: " + CurrentDeviceModel?.Sn, e);
                CanDownloadProgramProtocol = false;
                if (isManualClick)
                {
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("ProgramProtocol_RefreshFail"), ResultType.Failure, 3);
                }
                _savedProgramName = "";
                CurrentPlayingProgramName = currentPlayText + "：--";
            }
        }

        /// <summary>
        /// 语言切换时更新节目协议显示名称
        /// </summary>
        private void OnLanguageChanged(object sender, LanguageType e)
        {
            try
            {
                // Only a saved name is re-rendered, with the prefix looked up again in the new
                // language; an empty saved name leaves the label untouched.
                if (!string.IsNullOrEmpty(_savedProgramName))
                {
                    string currentPlayText = ResourceDictionaryManager.GetResource("Debug_CurrentPlay") ?? "当前播放";
                    CurrentPlayingProgramName = currentPlayText + "：" + _savedProgramName;
                }
                // 语言切换时更新录制时长列表和4G按钮文案
                RefreshFourGLogDurationList();
                RaisePropertyChanged("FourGLogRecordButtonContent");
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, since this runs as an event handler and nothing
                // above it would handle them.
                NLogHelper.LogError("语言切换时更新节目协议显示名称异常", ex);
            }
        }

        //软件管理
        public ObservableCollection<InstalledAppInfo> ProgramList
        {
            get => _programList;
            set
            {
                // There is no equality check: every assignment rebuilds the filtered view around
                // the new collection and raises the change, so ProgramListView always wraps the
                // current ProgramList.
                _programList = value;
                InitializeProgramListView();
                RaisePropertyChanged("ProgramList");
            }
        }

        /// <summary>
        /// 初始化过滤视图（已安装列表）
        /// </summary>
        private void InitializeProgramListView()
        {
            // Takes the collection's default view and attaches FilterProgram to it. The filter is
            // re-evaluated whenever Refresh is called on _programListView.
            _programListView = CollectionViewSource.GetDefaultView(_programList);
            _programListView.Filter = FilterProgram;
        }

        public ICollectionView ProgramListView
        {
            get
            {
                // The view is built lazily if it is read before ProgramList was ever assigned
                // through its setter.
                if (_programListView == null)
                {
                    InitializeProgramListView();
                }
                return _programListView;
            }
        }

        // 搜索文本属性
        public string SearchText
        {
            get => _searchText;
            set
            {
                // Only a real change schedules a refresh. The debouncer collapses rapid keystrokes
                // into one filter pass instead of one per character.
                if (SetProperty(ref _searchText, value))
                {
                    // 防抖刷新过滤
                    _searchDebouncer.Debounce(() => _programListView?.Refresh());
                }
            }
        }

        /// <summary>
        /// 过滤已安装 Program 列表
        /// </summary>
        private bool FilterProgram(object obj)
        {
            // Non-InstalledAppInfo items are hidden, and a blank or whitespace search shows
            // everything. Otherwise the Label must contain the text, ignoring case: "cam" matches
            // "Camera", while an item with a null Label never matches.
            var program = obj as InstalledAppInfo;
            if (program == null)
                return false;
            if (string.IsNullOrWhiteSpace(SearchText))
                return true;
            return program.Label?.Contains(SearchText, StringComparison.OrdinalIgnoreCase) == true;
        }

        public InstalledAppInfo SelectedProgram
        {
            get => _selectedProgram;
            set
            {
                // There is no change check, so every assignment notifies bindings, including
                // resetting to null in OnRefreshDeviceProgram.
                _selectedProgram = value;
                RaisePropertyChanged("SelectedProgram");
            }
        }

        public string ApkFile
        {
            get => _apkFile;
            set
            {
                _apkFile = value;
                RaisePropertyChanged("ApkFile");
            }
        }

        // 当前设备是否正在安装的属性
        public bool IsApkInstaling
        {
            get
            {
                // Installation state is kept per device serial number, so the overlay reflects
                // only the currently selected device. A missing key means not installing, and no
                // device or an empty SN reads as false.
                if (CurrentDeviceModel == null || string.IsNullOrEmpty(CurrentDeviceModel.Sn))
                    return false;
                bool isInstalling;
                return _deviceApkInstallingStatus.TryGetValue(CurrentDeviceModel.Sn, out isInstalling) && isInstalling;
            }
        }

        /// <summary>
        /// 当前设备是否正在操作软件（运行软件或停止软件操作中）
        /// </summary>
        public bool IsSoftwareOperating
        {
            get
            {
                // Same per-device lookup as IsApkInstaling, but over the run/stop busy dictionary.
                if (CurrentDeviceModel == null || string.IsNullOrEmpty(CurrentDeviceModel.Sn))
                    return false;
                bool isOperating;
                return _deviceSoftwareOperatingStatus.TryGetValue(CurrentDeviceModel.Sn, out isOperating) && isOperating;
            }
        }

        /// <summary>
        /// 设置指定设备的安装状态
        /// </summary>
        private void SetDeviceApkInstallingStatus(string deviceSn, bool isInstalling)
        {
            // Empty serial numbers are ignored. True adds an entry and false removes it, so the
            // dictionary only ever holds busy devices. The notification fires only when the SN
            // belongs to the selected device, since that is all the getter reads.
            if (string.IsNullOrEmpty(deviceSn))
                return;
            if (isInstalling)
                _deviceApkInstallingStatus[deviceSn] = true;
            else
                _deviceApkInstallingStatus.Remove(deviceSn);

            // 如果是当前设备，更新UI状态
            if (CurrentDeviceModel != null && CurrentDeviceModel.Sn == deviceSn)
            {
                RaisePropertyChanged("IsApkInstaling");
            }
        }

        /// <summary>
        /// 设置指定设备的软件操作状态（仅用于运行/停止）
        /// </summary>
        private void SetDeviceSoftwareOperatingStatus(string deviceSn, bool isOperating)
        {
            // Mirrors SetDeviceApkInstallingStatus for the run/stop dictionary, with the same
            // rules for empty SN, removal on false, and notification only for the current device.
            if (string.IsNullOrEmpty(deviceSn))
                return;
            if (isOperating)
                _deviceSoftwareOperatingStatus[deviceSn] = true;
            else
                _deviceSoftwareOperatingStatus.Remove(deviceSn);

            // 如果是当前设备，更新UI状态
            if (CurrentDeviceModel != null && CurrentDeviceModel.Sn == deviceSn)
            {
                RaisePropertyChanged("IsSoftwareOperating");
            }
        }

        // 更新遮罩层可见性
        private void UpdateInstallationOverlay()
        {
            // Re-raises without touching any state. The getter reads the dictionary by the current
            // SN, so a caller can use this after the selected device changes to re-evaluate the
            // overlay.
            RaisePropertyChanged("IsApkInstaling");
        }

        /// <summary>
        /// 更新软件操作遮罩层可见性
        /// </summary>
        private void UpdateSoftwareOperationOverlay()
        {
            // Same re-evaluation trigger for the run/stop overlay.
            RaisePropertyChanged("IsSoftwareOperating");
        }


        // 命令属性
        public ICommand InstallApkCommand
        {
            // Always executable; OnInstallApk itself ignores an empty path.
            get { return new DelegateCommand<object>(OnInstallApk, arg => true); }
        }

        public void OnInstallApk(object obj)
        {
            // An empty or whitespace path does nothing.
            if (string.IsNullOrWhiteSpace(ApkFile))
                return;
            // The extension check ignores case, so "Player.APK" still opens the options dialog.
            // Any non-.apk file, such as "update.zip", skips the dialog and installs with both
            // auto-run and auto-start set to true.
            if (!ApkFile.ToLowerInvariant().EndsWith(".apk"))
            {
                InstallApkInternal(autoRunAfterInstall: true, autoStartOnBoot: true);
                return;
            }
            // The options dialog is owned by the main window and sized to its current actual size.
            var win = new ApkInstallOptionsBox
            {
                Owner = Application.Current.MainWindow,
                ResizeMode = ResizeMode.CanResize,
                Width = Application.Current.MainWindow.ActualWidth,
                Height = Application.Current.MainWindow.ActualHeight
            };
            // If the dialog's DataContext is not the expected view model, the dialog is never
            // shown and nothing is installed.
            var viewModel = win.DataContext as ApkInstallOptionsBoxViewModel;
            if (viewModel != null)
            {
                // The dialog reports confirmation plus the two option choices. Installation starts
                // only on confirm; a cancel leaves no busy flag set.
                viewModel.CallBack = (isConfirmed, autoRunAfterInstall, autoStartOnBoot) =>
                {
                    if (isConfirmed)
                    {
                        InstallApkInternal(autoRunAfterInstall, autoStartOnBoot);
                    }
                };
                win.ShowDialog();
            }
        }

        private void InstallApkInternal(bool autoRunAfterInstall, bool autoStartOnBoot)
        {
            // The serial number is captured once so the callback clears the flag for the device
            // that started the install, even if the user switches devices meanwhile.
            string deviceSn = CurrentDeviceModel?.Sn ?? string.Empty;
            if (string.IsNullOrEmpty(deviceSn))
                return;
            // The device is marked busy before the upgrade call, so the overlay is up for the
            // whole transfer.
            SetDeviceApkInstallingStatus(deviceSn, true);

            _upgradeService.UpgradeApk(
                CurrentDeviceModel,
                ApkFile,
                isAutoRun: autoRunAfterInstall,
                isAutoStart: autoStartOnBoot,
                callback: isSuccess =>
            {
                // The busy flag is cleared for the captured SN first, whatever the result and
                // whether or not the device was switched, so the overlay cannot stay stuck.
                SetDeviceApkInstallingStatus(deviceSn, false);
                // If another device is selected now, popups and the list reload are skipped;
                // ProgramList belongs to the new device and must not be refilled from this result.
                if (CurrentDeviceModel == null || CurrentDeviceModel.Sn != deviceSn)
                {
                    NLogHelper.LogDebug($"设备已切换，跳过安装结果提示和设备 {deviceSn} 的列表刷新");
                    return;
                }

                // The tracking name is the file name without its extension, so
                // "C:\apps\player.apk" gives "player". A name like ".apk" yields an empty string
                // and falls back to the full file name ".apk".
                var apkPackageName = Path.GetFileNameWithoutExtension(ApkFile);
                if (string.IsNullOrWhiteSpace(apkPackageName))
                {
                    apkPackageName = Path.GetFileName(ApkFile) ?? string.Empty;
                }

                SettingsTrackingHelper.Track(SettingsOperationType.SoftwareInstall, apkPackageName);

                if (isSuccess)
                {
                    ResultBox.Instance.ShowResult(
                        ResourceDictionaryManager.GetResource("Debug_SetSuccessTip"),
                        ResultType.Success, 3);

                    // On success the list is reloaded so the new app appears.
                    // hideOverlayAfterComplete is false because the install flag was already
                    // cleared above and the run/stop flag was never set.
                    LoadInstalledSoftwareList(hideOverlayAfterComplete: false);
                }
                else
                {
                    ResultBox.Instance.ShowResult(
                        ResourceDictionaryManager.GetResource("Debug_SetFailedTip"),
                        ResultType.Failure, 3);
                }
            });
        }

        /// <summary>
        /// 刷新已安装软件的运行状态
        /// hideOverlayAfterComplete: 是否在刷新完成后隐藏遮罩层，默认false
        /// </summary>
        private void RefreshRunningStatus(bool hideOverlayAfterComplete = false)
        {
            // 检查设备状态，如果设备未登录则隐藏遮罩层并返回
            if (CurrentDeviceModel == null || CurrentDeviceModel.Status != DeviceStatus.OnlineLogged)
            {
                // 如果需要隐藏遮罩层，则隐藏
                if (hideOverlayAfterComplete && CurrentDeviceModel != null)
                {
                    // Even when the device is unusable, a caller that set the run/stop flag gets
                    // it cleared, so the overlay is not left on.
                    SetDeviceSoftwareOperatingStatus(CurrentDeviceModel.Sn, false);
                }
                return;
            }

            // The SN is captured before the async query, so the flag cleared later belongs to the
            // device that made the request.
            var deviceSn = CurrentDeviceModel.Sn;
            // The shared ToolsService instance is pointed at the current device before the query;
            // each entry point in this file does this before its first request.
            ToolsService.Instance.SetDeviceModel(CurrentDeviceModel);
            ToolsService.Instance.GetRunningSoftwareInfo(new Action<ResultData<InstalledAppInfoList>>(runningResult =>
            {
                // 先准备好运行中的packageName集合
                HashSet<string> runningPackageNames = new HashSet<string>();
                // A failed, null or empty running result leaves the set empty, so every listed
                // program is then marked Stop.
                if (runningResult != null && runningResult.IsSuccess && runningResult.Data != null)
                {
                    var runningApps = runningResult.Data.AppInfos ?? new List<InstalledAppInfo>();
                    runningPackageNames = new HashSet<string>(runningApps.Select(a => a.PackageName));
                }

                // ProgramList and its items are bound to the UI, so the status updates and view
                // refresh are marshalled to the dispatcher.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // 根据运行中的包名刷新已安装列表的运行状态
                    foreach (var program in ProgramList)
                    {
                        // Membership is by package name. For example, with running set {"a.b"}, an
                        // item with PackageName "a.b" becomes Run and all others Stop; only items
                        // whose status differs are written.
                        var desiredStatus = runningPackageNames.Contains(program.PackageName) ? SoftwareStatus.Run : SoftwareStatus.Stop;
                        if (program.Status != desiredStatus)
                        {
                            program.Status = desiredStatus;
                        }
                    }

                    _programListView?.Refresh();

                    // 如果需要隐藏遮罩层，则隐藏
                    if (hideOverlayAfterComplete)
                    {
                        SetDeviceSoftwareOperatingStatus(deviceSn, false);
                    }
                });
            }));
        }

        private void LoadInstalledSoftwareList(bool hideOverlayAfterComplete = false)
        {
            // 检查设备状态，如果设备未登录则隐藏遮罩层并返回
            if (CurrentDeviceModel == null || CurrentDeviceModel.Status != DeviceStatus.OnlineLogged)
            {
                // An unusable device empties the list on the UI thread, and also clears the
                // overlay flag when the caller asked for it.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    ProgramList.Clear();
                    if (hideOverlayAfterComplete && CurrentDeviceModel != null)
                    {
                        SetDeviceSoftwareOperatingStatus(CurrentDeviceModel.Sn, false);
                    }
                });
                return;
            }

            // Captured so the asynchronous callbacks clear the flag for the device the load was
            // started for.
            var deviceSn = CurrentDeviceModel.Sn; // 记录加载时的设备SN

            // 在UI线程清空列表
            Application.Current.Dispatcher.Invoke(() =>
            {
                // The list is cleared up front so the previous device's apps do not stay visible
                // while the queries run.
                ProgramList.Clear();
            });

            ToolsService.Instance.SetDeviceModel(CurrentDeviceModel);
            ToolsService.Instance.GetInstalledSoftwareInfo(new Action<ResultData<InstalledAppInfoList>>((result) =>
            {
                if (result != null && result.IsSuccess && result.Data != null)
                {
                    var installedApps = result.Data.AppInfos ?? new List<InstalledAppInfo>();

                        // The running-apps query is chained inside the installed-apps callback, so
                        // statuses are merged only after the installed list is known; if the first
                        // query fails, the second is never made.
                        ToolsService.Instance.GetRunningSoftwareInfo(new Action<ResultData<InstalledAppInfoList>>((runningResult) =>
                        {
                            // 先准备好运行中的packageName集合
                            HashSet<string> runningPackageNames = new HashSet<string>();
                            if (runningResult != null && runningResult.IsSuccess && runningResult.Data != null)
                            {
                                var runningApps = runningResult.Data.AppInfos ?? new List<InstalledAppInfo>();
                                runningPackageNames = new HashSet<string>(runningApps.Select(a => a.PackageName));
                            }

                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                // 根据运行中的包名赋值《已安装软件列表》的运行状态
                                ProgramList.Clear();
                                // The list is cleared again right before refilling, so only this
                                // result's apps end up in it. Each item's Status is set before it
                                // is added, so bindings see the final state.
                                foreach (var installedApp in installedApps)
                                {
                                    installedApp.Status = runningPackageNames.Contains(installedApp.PackageName) ? SoftwareStatus.Run : SoftwareStatus.Stop;
                                    ProgramList.Add(installedApp);
                                }
                                _programListView?.Refresh();
                                
                                // 如果需要隐藏遮罩层，则隐藏
                                if (hideOverlayAfterComplete)
                                {
                                    SetDeviceSoftwareOperatingStatus(deviceSn, false);
                                }
                            });
                            // Dispatcher.Invoke runs synchronously, so the count logged here is
                            // the count after the refill.
                            NLogHelper.LogDebug($"加载已安装软件列表成功，共 {ProgramList.Count} 个软件");
                        }));
                    }
                    else
                    {
                        // A null result or an empty message is logged as an unknown error; the
                        // list is then emptied and the overlay flag released if requested.
                        NLogHelper.LogError("获取已安装软件列表失败：" + (result?.Message ?? "未知错误"));

                        // 在UI线程清空列表
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            ProgramList.Clear();
                            // 如果需要隐藏遮罩层，则隐藏
                            if (hideOverlayAfterComplete)
                            {
                                SetDeviceSoftwareOperatingStatus(deviceSn, false);
                            }
                        });
                    }
            }));
        }

        //刷新
        public ICommand RefreshDeviceProgram
        {
            get { return new DelegateCommand<object>(OnRefreshDeviceProgram, arg => { return true; }); }
        }

        private void OnRefreshDeviceProgram(object obj)
        {
            SelectedProgram = null; // 清除选中状态，取消搜索框中的选中项
            // A full reload is done rather than a status-only refresh, so newly installed or
            // removed apps show up too.
            LoadInstalledSoftwareList(hideOverlayAfterComplete: false);
        }

        //运行
        public ICommand RunSoftwareCommand
        {
            // Executable only when the command parameter (the row's app) is non-null.
            get { return new DelegateCommand<object>(OnRunSoftware, arg => { return arg != null; }); }
        }

        private void OnRunSoftware(object obj)
        {
            // The handler does nothing unless the parameter is an InstalledAppInfo and a device is
            // selected.
            if (obj is not InstalledAppInfo appInfo || CurrentDeviceModel == null)
                return;
            string deviceSn = CurrentDeviceModel.Sn;
            // The run/stop overlay goes up for this device until the callback clears it on every
            // path: success, failure, or exception.
            SetDeviceSoftwareOperatingStatus(deviceSn, true);
            ToolsService.Instance.SetDeviceModel(CurrentDeviceModel);
            var request = new RunSoftwareRequest() { PackageName = appInfo.PackageName };

            ToolsService.Instance.RunSoftware(
                request,
                result =>
            {
                try
                {
                    // A null result counts as failure. The display name used for tracking prefers
                    // the Label and falls back to the PackageName when the Label is blank.
                    bool isSuccess = result != null && result.IsSuccess;
                    var displayName = !string.IsNullOrWhiteSpace(appInfo.Label) ? appInfo.Label : appInfo.PackageName;
                    SettingsTrackingHelper.Track(SettingsOperationType.RunInstalledSoftware, displayName);

                    if (isSuccess)
                    {
                        ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Debug_SetSuccessTip"), ResultType.Success, 3);
                        // On success the item is marked Run locally, without asking the device
                        // again, and the view is refreshed so the row updates at once.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            appInfo.Status = SoftwareStatus.Run;
                            _programListView?.Refresh();
                            SetDeviceSoftwareOperatingStatus(deviceSn, false);
                        });
                    }
                    else
                    {
                        ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Debug_SetFailedTip"), ResultType.Failure, 3);
                        SetDeviceSoftwareOperatingStatus(deviceSn, false);
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions inside the callback are caught, so the overlay flag is still
                    // cleared and the user still sees a failure message.
                    NLogHelper.LogError("运行软件异常: " + ex.Message);
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Debug_SetFailedTip"), ResultType.Failure, 3);
                    SetDeviceSoftwareOperatingStatus(deviceSn, false);
                }
            });
        }

        //停止
        public ICommand StopSoftwareCommand
        {
            // Like RunSoftwareCommand, a new instance is built on each read and it is enabled only
            // with a non-null parameter.
            get { return new DelegateCommand<object>(OnStopSoftware, arg => { return arg != null; }); }
        }
    }
}
