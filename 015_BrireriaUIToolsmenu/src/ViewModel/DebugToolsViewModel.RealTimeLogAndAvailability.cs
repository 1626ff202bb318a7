/*
 * Runs the per-device real-time log TCP server and decides which log features the debug tools show
 * for the selected device. StartRealTimeLogService checks the port, sets the log callback, creates
 * and registers a server keyed by the device SN, then tells the device to connect. Server and
 * client events and incoming entries are added to the device's Logs collection through the UI
 * dispatcher. StopRealTimeLogService reverses this. The availability properties combine
 * HasSelectedDevice, CurrentDeviceModel.Status, IsSupport and per-log flags, and
 * RefreshLogAvailabilityBindings re-raises them together.
 */
using brireria.Core.Device.Model.Device;
using Microsoft.WindowsAPICodePack.Dialogs;
using Brireria.Base.Log;
using Brireria.Base.Network;

using Brireria.Base.TrackingPoint;
using Brireria.Base.Utils;
using Brireria.Base.Utils.Helper;
using Brireria.Bll.Device.RealTimeLog;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.View;
using Brireria.UI.Common.ViewModel;
using Brireria.UI.TaskCenter.View;
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Brireria.Bll.Device;
using Application = System.Windows.Application;

namespace Brireria.UI.Toolsmenu.ViewModel
{
    public partial class DebugToolsViewModel : UiDeviceSelectedViewModel
    {
        /// <summary>
        /// 启动实时日志服务
        /// </summary>
        private void StartRealTimeLogService()
        {
            // Both the model and its state object are needed, because the server is stored on the
            // state and the SN keys every service call.
            if (CurrentDeviceModel == null || _currentDeviceState == null)
            {
                return;
            }

            // Any exception from these setup steps lands in the catch, which logs it and leaves
            // IsRealTimeLogRunning false.
            try
            {
                // 创建定时器（初始不启动）
                _updateTimer = new System.Threading.Timer(ProcessPendingLogs, null, Timeout.Infinite, Timeout.Infinite);
                // The timer is created with both due time and period infinite, so it stays idle
                // until something else changes it; the processed count restarts at zero for this
                // session.
                _processedLogCount = 0;

                // 清空待处理日志缓冲区
                lock (_updateLock)
                {
                    // Pending entries are cleared under _updateLock, the same lock
                    // ClearAllRealTimeLogs uses, so a session never starts with entries from an
                    // earlier one.
                    _pendingLogs.Clear();
                }

                // 先检查端口是否被占用
                if (NetworkHelper.IsTcpPortInUse(RealTimeLogPort))
                {
                    // 端口被占用，检查是否是本软件占用的端口
                    if (!RealTimeLogService.Instance.IsPortUsedByThisSoftware(RealTimeLogPort))
                    {
                        // 端口被其他软件占用，退出
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    // Dispatcher.Invoke runs the error box synchronously on the UI
                                    // thread, so this method can run on any thread. A port held by
                                    // this software is not an error: the code falls through and
                                    // builds a server on it.
                                    ResultBox.Instance.ShowResult(string.Format(ResourceDictionaryManager.GetResource("RealTimeLog_PortInUse"), RealTimeLogPort), ResultType.Error);
                                })
                        );

                        // Nothing has been registered with the service yet, so returning here
                        // needs no cleanup.
                        return;
                    }
                }
                // 创建并启动TCP服务器
                RealTimeLogService.Instance.SetLogReceivedCallback(OnLogReceived);
                // The callback is set before the server exists, so entries from the device's first
                // connection already reach OnLogReceived. The four handlers report start, failure,
                // connect and disconnect back to this view model.
                var server = RealTimeLogService.Instance.CreateTcpServerForDevice(
                    CurrentDeviceModel.Sn,
                    RealTimeLogLocalIp,
                    RealTimeLogPort,
                    OnServerStart,
                    OnServerError,
                    OnClientConnected,
                    OnClientDisconnected);

                // A null server means creation failed; the device is neither registered nor sent
                // StartLogSocket, so it is never told to connect to a port nobody listens on.
                if (server == null)
                {  
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("RealTimeLog_TcpStartFail"), ResultType.Error);
                            })
                    );
                   
                    // Reset explicitly so bindings and OnLogReceived see a stopped service even if
                    // an earlier session left it true.
                    IsRealTimeLogRunning = false;
                    return;
                }

                // 将服务器注册到RealTimeLogService（使用设备SN）
                RealTimeLogService.Instance.RegisterDevice(CurrentDeviceModel.Sn, CurrentDeviceModel.IpAddress);
                
                // 保存服务器引用到设备状态（保留用于状态管理）
                _currentDeviceState.ServerInstance = server;

                // 发送StartLogSocket命令到设备      
                SendStartLogSocketCommand();

                // 确保状态为运行中
                IsRealTimeLogRunning = true;
            }
            catch (Exception ex)
            {
                // Only the message goes into the text; the exception itself is passed along for
                // full logging.
                NLogHelper.LogError($"启动实时日志服务失败: {ex.Message}", ex);
                Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("RealTimeLog_ServiceStartFail"), ResultType.Error);
                        })
                );

                // Once false, OnLogReceived drops any entries that still arrive.
                IsRealTimeLogRunning = false;
            }
        }

        /// <summary>
        /// 停止实时日志服务
        /// </summary>
        private void StopRealTimeLogService()
        {
            // Same guard as the start path; with no device there is no SN to unregister.
            if (CurrentDeviceModel == null || _currentDeviceState == null)
            {
                return;
            }

            // Failures are only logged: no error box is shown when stopping.
            try
            {
                // 停止TCP服务器（通过RealTimeLogService统一管理）
                RealTimeLogService.Instance.UnregisterDevice(CurrentDeviceModel.Sn);

                // 清空设备状态中的服务器引用（保留用于状态管理）
                _currentDeviceState.ServerInstance = null;

                // 更新运行状态为false
                IsRealTimeLogRunning = false;

                // 发送StopLogSocket命令到设备
                RealTimeLogService.Instance.SetDeviceModel(CurrentDeviceModel);
                // Running is already false, so entries arriving before the device acts on
                // StopLogSocket are ignored by OnLogReceived. The result callback only logs.
                RealTimeLogService.Instance.SendStopLogSocketCommand((result) =>
                {
                    // The callback reads CurrentDeviceModel when it runs, not when the command was
                    // sent, so it logs whichever device is selected then.
                    if (result.IsSuccess)
                    {
                        NLogHelper.LogInfo($"StopLogSocket命令发送成功，设备: {CurrentDeviceModel.Sn}");
                    }
                    else
                    {
                        NLogHelper.LogWarn($"StopLogSocket命令发送失败: {result.Message}，设备: {CurrentDeviceModel.Sn}");
                    }
                });

                // Logged as soon as the command is handed off, before its result callback has
                // necessarily run.
                NLogHelper.LogInfo($"停止实时日志服务，设备: {CurrentDeviceModel.Sn}，TCP服务器已停止");
            }
            catch (Exception ex)
            {
                NLogHelper.LogError($"停止实时日志服务失败: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// 实时日志接收回调
        /// </summary>
        /// <param name="deviceSn">设备SN或IP地址（TCP传输时可能是IP）</param>
        /// <param name="logEntry">实时日志条目</param>
        private void OnLogReceived(string deviceSn, RealTimeLogEntry logEntry)
        {
      
            // Acts as the gate for the whole session: anything received while stopped is dropped
            // without logging.
            if (!IsRealTimeLogRunning)
            {
                return;
            }

            // 关键修复：TCP传输时，RealTimeLogEntry.Device字段可能是IP，需要转换为SN
            // 先尝试通过IP找到对应的SN
            string actualDeviceSn = deviceSn;
            // A known SN is used directly; only an unknown key goes through IP matching and the
            // fallbacks below.
            if (!_deviceStates.ContainsKey(deviceSn))
            {
                // 可能传入的是IP地址，尝试查找对应的SN
                if (IPAddress.TryParse(deviceSn, out _))
                {
                    // 是IP地址，尝试通过IP找到SN
                    foreach (var kvp in _deviceStates)
                    {
                        // The second condition matches only the current device's own entry when
                        // the IP equals the current device's address.
                        if (kvp.Value.LocalIp == deviceSn || 
                            (CurrentDeviceModel?.IpAddress == deviceSn && kvp.Key == CurrentDeviceModel.Sn))
                        {
                            // First match wins; states with equal LocalIp values resolve to
                            // whichever the enumeration reaches first.
                            actualDeviceSn = kvp.Key;
                            NLogHelper.LogDebug($"通过IP {deviceSn} 找到设备SN: {actualDeviceSn}");
                            break;
                        }
                    }
                }
            }

            // 如果还是找不到，尝试通过CurrentDeviceModel
            if (actualDeviceSn == deviceSn && !_deviceStates.ContainsKey(deviceSn))
            {
                if (CurrentDeviceModel != null)
                {
                    // The current SN may itself be absent from _deviceStates, in which case the
                    // else branch below still adds the entry to _currentDeviceState.
                    actualDeviceSn = CurrentDeviceModel.Sn;
                    NLogHelper.LogDebug($"使用当前设备SN: {actualDeviceSn} 处理来自 {deviceSn} 的日志");
                }
            }

            // 获取设备状态
            DeviceRealTimeLogState deviceState;
            // Example: an IP key whose LocalIp matches the state stored under SN "A" resolves to
            // "A", and the entry is added to that state's Logs.
            if (actualDeviceSn != null && _deviceStates.TryGetValue(actualDeviceSn, out deviceState))
            {     
                // Invoke blocks the receiving thread until the UI thread has added the entry, so
                // entries from one sender reach the collection in arrival order.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    
                    deviceState.Logs.Add(logEntry);
                });
            }
            else
            {
                // 如果设备状态不存在，但至少应该使用当前设备状态
                if (CurrentDeviceModel != null && _currentDeviceState != null)
                {
                    // 将日志添加到当前设备
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        // Unresolved entries go to the selected device, so they are still shown
                        // rather than lost.
                        _currentDeviceState.Logs.Add(logEntry);
                    }));
                    
                    NLogHelper.LogDebug($"使用当前设备状态处理来自 {deviceSn} 的日志");
                    return;
                }

                // 没有当前设备，丢弃日志
                NLogHelper.LogWarn($"收到未知设备 {deviceSn} 的日志，且无当前设备状态，日志将被丢弃");
                // The entry is discarded only when no device is selected or the current state is
                // missing.
                return;
            }
        }

        /// <summary>
        /// TCP服务器启动成功
        /// </summary>
        private void OnServerStart()
        {
            // Logged before the checks below, so the start is recorded even with no device
            // selected.
            NLogHelper.LogInfo($"TCP服务器已启动，监听 {RealTimeLogLocalIp}:{RealTimeLogPort}");
            
            // Without a selected device the synthetic entry is skipped and only the log line
            // remains.
            if (_currentDeviceState != null && CurrentDeviceModel != null)
            {
                // 在UI线程执行，确保ObservableCollection正确更新
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // 创建新的日志条目
                    var logEntry = new RealTimeLogEntry
                    {
                        Timestamp = DateTime.Now,
                        Type = LogType.Info,
                        Message = ResourceDictionaryManager.GetResource("RealTimeLog_System_ServerStarted", "服务已开启")
                    };
                    
                    // === 关键修复：添加到_currentDeviceState.Logs ===
                    _currentDeviceState.Logs.Add(logEntry);
                    
                    // 刷新UI显示
                    RefreshLogDisplay();
                }));
            }
        }

        /// <summary>
        /// TCP服务器启动失败
        /// </summary>
        private void OnServerError()
        {
            // The whole body runs on the UI thread, so the running flag and the error box change
            // together for bound controls.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // Only the flag is reset; server registration and state are left as they are.
                IsRealTimeLogRunning = false;
                ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("RealTimeLog_TcpStartFail"), ResultType.Error);
            }));
        }

        /// <summary>
        /// 设备已连接到服务器
        /// </summary>
        private void OnClientConnected()
        {
            // The handler takes no parameters, so it cannot tell which device connected; the entry
            // always goes to the current device's Logs.
            NLogHelper.LogInfo($"设备已连接到实时日志服务器");
            
            // 添加连接成功日志条目，而不是直接设置颜色
            if (_currentDeviceState != null && CurrentDeviceModel != null)
            {
                // The resource lookup supplies fallback text, so the entry has a message even
                // without a resource entry for that key.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // 创建新的设备连接日志条目
                    var logEntry = new RealTimeLogEntry
                    {
                        Timestamp = DateTime.Now,
                        Type = LogType.Info,
                        Message = ResourceDictionaryManager.GetResource("RealTimeLog_System_DeviceConnected", "设备已连接")
                    };
                    
                    // === 关键修复：添加到_currentDeviceState.Logs ===
                    _currentDeviceState.Logs.Add(logEntry);
                    
                    // 刷新UI显示
                    RefreshLogDisplay();
                }));
            }
        }

        /// <summary>
        /// 设备已断开连接
        /// </summary>
        private void OnClientDisconnected()
        {
            // Like the connect handler, this records the event but leaves IsRealTimeLogRunning
            // unchanged, so entries still arrive after a reconnect.
            NLogHelper.LogInfo($"设备已断开实时日志服务器连接");
            
            // 添加断开连接日志条目，而不是直接设置颜色
            if (_currentDeviceState != null && CurrentDeviceModel != null)
            {
                // Synthetic entries go to the same collection as device entries, so they appear in
                // order among received logs.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // 创建新的设备断开连接日志条目
                    var logEntry = new RealTimeLogEntry
                    {
                        Timestamp = DateTime.Now,
                        Type = LogType.Info,
                        Message = ResourceDictionaryManager.GetResource("RealTimeLog_System_DeviceDisconnected", "设备已断开")
                    };
                    
                    // === 关键修复：添加到_currentDeviceState.Logs ===
                    _currentDeviceState.Logs.Add(logEntry);
                    
                    // 刷新UI显示
                    RefreshLogDisplay();
                }));
            }
        }

        /// <summary>
        /// 发送StartLogSocket命令到设备
        /// </summary>
        private void SendStartLogSocketCommand()
        {
            // StartRealTimeLogService calls this only after the server is registered, so the
            // device is given an address and port that already have a server behind them.
            if (CurrentDeviceModel == null)
            {
                return;
            }

            // 确保RealTimeLogService使用当前设备模型
            RealTimeLogService.Instance.SetDeviceModel(CurrentDeviceModel);
            // Sends the local IP and port the device should connect back to; the outcome arrives
            // later in the callback, which only logs.
            RealTimeLogService.Instance.SendStartLogSocketCommand( RealTimeLogLocalIp, RealTimeLogPort, 
                (result) =>
                {
                    // A failed send does not reset IsRealTimeLogRunning; the server stays
                    // registered and waits for a connection.
                    if (result.IsSuccess)
                    {
                        NLogHelper.LogInfo($"发送StartLogSocket命令到设备 {CurrentDeviceModel.IpAddress}，日志服务器: {RealTimeLogLocalIp}:{RealTimeLogPort}");
                    }
                    else
                    {
                        NLogHelper.LogWarn($"StartLogSocket命令发送失败: {result.Message}");
                    }
                }
            );
        }

        /// <summary>
        /// 添加实时日志条目
        /// </summary>
        /// <param name="logEntry">实时日志条目</param>
        [Obsolete("使用OnLogReceived(string deviceSn, RealTimeLogEntry logEntry)")]
        public void AddRealTimeLogEntry(RealTimeLogEntry logEntry)
        {
            // Does nothing when no device is selected; otherwise it goes through the same running
            // check and routing as entries from the service.
            if (CurrentDeviceModel != null)
            {
                OnLogReceived(CurrentDeviceModel.Sn, logEntry);
            }
        }

       
        /// <summary>
        /// 清空所有实时日志记录
        /// </summary>
        public void ClearAllRealTimeLogs()
        {
            // Only the current device's collection is cleared; other entries in _deviceStates keep
            // their logs.
            if (_currentDeviceState != null)
            {
                    // The collection clear, buffer clear and count reset all run in one UI-thread
                    // call, so the display refresh sees all three reset together.
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        _currentDeviceState.Logs.Clear();

                        // 清空待处理日志缓冲区
                        lock (_updateLock)
                        {
                            // Without this, buffered entries captured before the clear would
                            // reappear once they were processed.
                            _pendingLogs.Clear();
                        }

                        // 重置显示文本
                        _processedLogCount = 0;
                        
                        // 使用集合化操作刷新UI，而不是直接设置字符串
                        RefreshLogDisplay();
                    }));
            }
        }

        public Frame Frame
        {
            get;
            set;
        }
        private void GetHardwaireLogDownloadConfig()
        {
            // A configured path is kept and its folder created; an empty path falls back to the
            // desktop path.
            LogPath = Brireria.Core.CommonConfig.Config.CommonConfigSp.GetInstance().GetLogPath();
            if (string.IsNullOrEmpty(LogPath))
            {
                LogPath = GetDefaultDownloadPath();
            }
            else
            {
                // If creation fails the error is only logged and LogPath still holds the
                // configured value.
                CreateDirectoryRecursively(LogPath);
            }            
        }
        /// <summary>
        /// Directory.CreateDirectory also creates any missing parent folders, so one call handles
        /// nested paths.
        /// </summary>
        static void CreateDirectoryRecursively(string path)
        {
            try
            {
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                    NLogHelper.LogInfo($"文件夹创建成功: {path}");
                }
                else
                {
                    NLogHelper.LogInfo($"文件夹已存在: {path}");
                }
            }
            catch (Exception ex)
            {
                // The exception is swallowed, so callers cannot tell from this call whether the
                // folder exists.
                NLogHelper.LogError($"创建文件夹时出错: {ex.Message}");
            }
        }
        public static string GetDefaultDownloadPath()
        {
            try
            {
                // An exception anywhere in this block switches to the fallback path below.
                string desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                if (!Directory.Exists(desktopPath))
                {
                    Directory.CreateDirectory(desktopPath);
                }
                NLogHelper.LogInfo($"默认下载路径：{desktopPath}");
                return desktopPath;
            }
            catch (Exception ex)
            {
                NLogHelper.LogError($"获取默认下载路径时出错: {ex.Message}");
                // The fallback is a "Desktop" folder under Documents. Its creation is not guarded,
                // so an exception here propagates to the caller.
                string fallbackPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Desktop");
                if (!Directory.Exists(fallbackPath))
                {
                    Directory.CreateDirectory(fallbackPath);
                }
                NLogHelper.LogInfo($"使用回退下载路径：{fallbackPath}");
                return fallbackPath;
            }
        }
        /// <summary>
        /// Changing this flag re-raises the five download states that read it; the Viplex state is
        /// not raised because it does not depend on ValidDevice.
        /// </summary>
        public bool ValidDevice
        {
            get
            {
                return _validDevice;
            }
            set
            {
                if (SetProperty(ref _validDevice, value))
                {
                    RaisePropertyChanged("IsSystemLogDownloadEnabled");
                    RaisePropertyChanged("IsRunningLogDownloadEnabled");
                    RaisePropertyChanged("IsProgramProtocolDownloadEnabled");
                    RaisePropertyChanged("IsSelfCheckReportDownloadEnabled");
                    RaisePropertyChanged("IsPlayLogDownloadEnabled");
                }   
            }
        }
        public bool IsLogPageDeviceVisible
        {
            get
            {
                // Status decides the result: OnlineLogged and Disconnected give true, and Offline
                // or any other status gives false.
                if (!HasSelectedDevice || CurrentDeviceModel == null)
                {
                    return false;
                }
                if (CurrentDeviceModel.Status == DeviceStatus.OnlineLogged)
                {
                    return true;
                }
                if (CurrentDeviceModel.Status == DeviceStatus.Offline)
                {
                    return false;
                }
                return CurrentDeviceModel.Status == DeviceStatus.Disconnected;
            }
        }
        public bool ShouldShowNotSupportOverlay
        {
            get
            {
                // The debug tools have no hardware-log tab, so the overlay follows IsSupport alone.
                return !IsSupport;
            }
        }

        /// <summary>
        /// True for Disconnected, or for OnlineLogged when IsSupport is false. Offline and any
        /// other status give false, so, for example, an offline device is never restricted.
        /// </summary>
        public bool IsRestrictedLogDevice
        {
            get
            {
                if (!HasSelectedDevice || CurrentDeviceModel == null)
                {
                    return false;
                }
                if (CurrentDeviceModel.Status == DeviceStatus.Offline)
                {
                    return false;
                }

                return CurrentDeviceModel.Status == DeviceStatus.Disconnected
                    || (CurrentDeviceModel.Status == DeviceStatus.OnlineLogged && !IsSupport);
            }
        }

        /// <summary>
        /// 当选中设备不允许下载 TP 日志和可播日志时为 false；离线且支持相同日志范围时仍为 true。
        /// </summary>
        public bool IsOtherLogControlsVisible => !IsRestrictedLogDevice;

        /// <summary>
        /// Each card needs its capability flag and an unrestricted device; a Disconnected device
        /// hides all four even when supported.
        /// </summary>
        public bool IsProgramProtocolCardVisible => IsSupportDownLoadProgramProtocol && IsOtherLogControlsVisible;
        public bool IsFourGLogCardVisible => IsSupportFourGLog && IsOtherLogControlsVisible;
        public bool IsSelfCheckReportCardVisible => IsSupportDownLoadSelfCheckReport && IsOtherLogControlsVisible;
        public bool IsPlayLogCardVisible => IsSupportPlayLog && IsOtherLogControlsVisible;

        /// <summary>未选中设备或设备不显示日志页时为 true，与 IsLogPageDeviceVisible 互补。</summary>
        public bool ShowPleaseSelectScreen => !HasSelectedDevice || !IsLogPageDeviceVisible;

        /// <summary>
        /// All three flags must be true; ValidDevice and IsSupport gate every download below except
        /// Viplex.
        /// </summary>
        public bool IsSystemLogDownloadEnabled
        {
            get
            {
                return IsDownLoadSysLog && ValidDevice&& IsSupport;
            }
        }
        public bool IsRunningLogDownloadEnabled
        {
            get
            {
                return IsDownLoadRunningLog && ValidDevice && IsSupport;
            }
        }
        /// <summary>
        /// Depends on page visibility only, so for a Disconnected (restricted) device this can
        /// still be true while the other downloads are off.
        /// </summary>
        public bool IsViplexLogDownloadEnabled
        {
            get
            {
                return IsDownLoadViplexLog && IsLogPageDeviceVisible;
            }
        }
        public bool IsProgramProtocolDownloadEnabled
        {
            get
            {
                // The only download that also needs CanDownloadProgramProtocol; that setter
                // re-raises this property.
                return IsDownLoadProgramProtocol && ValidDevice&& IsSupport && CanDownloadProgramProtocol;
            }
        }
        public bool CanDownloadProgramProtocol
        {
            get
            {
                return _canDownloadProgramProtocol;
            }
            set
            {
                if(SetProperty(ref _canDownloadProgramProtocol,value ))
                {
                    RaisePropertyChanged("IsProgramProtocolDownloadEnabled");
                }
            }
        }

        public bool IsSelfCheckReportDownloadEnabled
        {
            get
            {
                return IsDownLoadSelfCheckReport && ValidDevice && IsSupport;
            }
        }
        public bool IsPlayLogDownloadEnabled
        {
            get
            {
                // Needs IsSupportPlayLog on top of the shared three flags, the same capability
                // flag that controls the play-log card.
                return IsDownLoadPlayLog && ValidDevice && IsSupport && IsSupportPlayLog;
            }
        }

        /// <summary>
        /// Raises every derived availability property at once, because each is computed on read and
        /// none is stored. In this file only the HasSelectedDevice setter calls it, so changes to
        /// status or support flags need this called again before the bindings update.
        /// </summary>
        private void RefreshLogAvailabilityBindings()
        {
            RaisePropertyChanged(nameof(IsLogPageDeviceVisible));
            RaisePropertyChanged(nameof(IsRestrictedLogDevice));
            RaisePropertyChanged(nameof(ShowPleaseSelectScreen));
            RaisePropertyChanged(nameof(IsOtherLogControlsVisible));
            RaisePropertyChanged(nameof(IsRealTimeLogTabVisible));
            RaisePropertyChanged(nameof(IsFileManagerTabVisible));
            RaisePropertyChanged(nameof(IsUserSoftwareTabVisible));
            RaisePropertyChanged(nameof(IsSshTabVisible));
            RaisePropertyChanged(nameof(IsSystemLogDownloadEnabled));
            RaisePropertyChanged(nameof(IsRunningLogDownloadEnabled));
            RaisePropertyChanged(nameof(IsViplexLogDownloadEnabled));
            RaisePropertyChanged(nameof(IsProgramProtocolDownloadEnabled));
            RaisePropertyChanged(nameof(IsSelfCheckReportDownloadEnabled));
            RaisePropertyChanged(nameof(IsPlayLogDownloadEnabled));
            RaisePropertyChanged(nameof(IsProgramProtocolCardVisible));
            RaisePropertyChanged(nameof(IsFourGLogCardVisible));
            RaisePropertyChanged(nameof(IsSelfCheckReportCardVisible));
            RaisePropertyChanged(nameof(IsPlayLogCardVisible));
            RaisePropertyChanged(nameof(IsShowRealTimeLogTab));
        }

        /// <summary>
        /// The four tabs share the same rule, so any restricted device hides all of them.
        /// </summary>
        public bool IsRealTimeLogTabVisible => !IsRestrictedLogDevice;
        public bool IsFileManagerTabVisible => !IsRestrictedLogDevice;
        public bool IsUserSoftwareTabVisible => !IsRestrictedLogDevice;
        public bool IsSshTabVisible => !IsRestrictedLogDevice;

        // 原始能力标志：表示当前设备是否具备对应能力，取值不受 IsRestrictedLogDevice 影响。
        public bool CanUseDeviceSSH
        {
            get
            {
                return _canUseDeviceSSH;
            }
            // Changing this flag raises only CanUseDeviceSSH; IsSshTabVisible depends solely on
            // IsRestrictedLogDevice.
            set
            {
                SetProperty(ref _canUseDeviceSSH, value);
            }
        }

        // 原始能力标志：表示当前设备是否具备对应能力，取值不受 IsRestrictedLogDevice 影响。
        public bool CanUseDeviceFileManager
        {
            get
            {
                return _canUseDeviceFileManager;
            }
            set
            {
                SetProperty(ref _canUseDeviceFileManager, value);
            }
        }
        public DeviceModel CurrentDeviceModel
        {
            get
            {
                return _currentDeviceModel;
            }

            // Only CurrentDeviceModel itself is raised here; the properties derived from its
            // Status update when RefreshLogAvailabilityBindings runs.
            set
            {
                SetProperty(ref _currentDeviceModel, value);
            }
        }
        public bool HasSelectedDevice
        {
            get
            {
                return _hasSelectedDevice;
            }
            set
            {
                // Refreshes only on an actual change, since SetProperty returns false when the
                // value is unchanged.
                if (SetProperty(ref _hasSelectedDevice, value))
                {
                    RefreshLogAvailabilityBindings();
                }
            }
        }


    }
}
