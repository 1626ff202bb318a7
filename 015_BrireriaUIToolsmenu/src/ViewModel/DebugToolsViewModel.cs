/*
 * Backs a device debug-tools screen: it holds support, login and tab flags, fills the 4G log
 * duration choices, and keeps a live log view for each device, keyed by serial number. Incoming
 * log entries queue in _pendingLogs under _updateLock. ProcessPendingLogs drains them on the UI
 * dispatcher and appends them one by one to a FlowDocument. Changing the type filter or search
 * keyword instead rebuilds the whole document from the current state's Logs. The RealTimeLog
 * properties only read and write _currentDeviceState, so GetOrCreateDeviceState must run for a
 * device before they hold values. CompressAndDownloadLog fetches one device log folder through
 * LogService into a temporary folder and merges it into the archive at SoftLogFullPath.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Base.MessageCenter;
using Config;
using Brireria.Base.Network;
using Brireria.Base.Utils.Helper;
using Brireria.Bll.Device;
using Brireria.Bll.Device.Maintenance;
using Brireria.Bll.Device.RealTimeLog;
using Brireria.Core.Device.Control.Tools;
using Brireria.Core.Device.Control.Tools.Model;
using brireria.Core.Device.Model.Device;
using Brireria.UI.Common.ViewModel;
using Brireria.UI.Device.View;
using Brireria.UI.Device.ViewModel;
using Renci.SshNet.Sftp;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Practices.Composite.Presentation.Commands;
using Brireria.Base.Log;
using Brireria.Base.TrackingPoint.Helper;
using Brireria.Base.TrackingPoint.Models.Enums;
using Brireria.Base.Utils;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.View;
using System.IO;
using Brireria.Bll.Device.Log;

namespace Brireria.UI.Toolsmenu.ViewModel
{
    /// <summary>
    /// 调试工具ViewModel
    /// </summary>
    public partial class DebugToolsViewModel : UiDeviceSelectedViewModel
    {
        // Footer导航使用的Parameter键:用于跳转到日志文件Tab
        public const string ResetToLogFileTabParameterKey = "ResetToLogFileTab";
        #region 私有变量
        private bool _isSupport;
        private bool _isSupportConfig485;
        private bool _isHighLevelLogin;
        
        // [NEW] 标记是否已经选择过日志下载tab，用于过滤受限设备的初始跳转
        private bool _isSelectedLogfile = false;

        // [LEGACY] 保留这些属性以兼容旧代码
        private bool _isDownLoadSysLog = true;
        private bool _isDownLoadRunningLog = true;
        private bool _isDownLoadViplexLog = true;
        private bool _isDownLoadProgramProtocol = true;
        // [NEW] 是否支持下载节目协议
        private bool _isSupportDownLoadProgramProtocol = true;
        
        // [NEW] 日志下载tab数据
        private string _softlogFullPath = "";
        private string _logPath = "";
        private string _syslogFullPath = "";
        private string _ViplexExpresslogFullPath = "";

        private bool _canDownloadProgramProtocol;
        private bool _canUseDeviceSSH;
        private bool _canUseDeviceFileManager;
        private DeviceModel _currentDeviceModel;
        private bool _hasSelectedDevice;
        private bool _isdownLoadingsoftLog;
        private int _downLoadingSoftPercent;
        private bool _isDebugADBChecked;
        private bool _isDebug485Checked;
        private bool _isDebugPlayServiceChecked;
        private bool _isdownLoadingSysLog;
        private int _downLoadingSysPercent;
        private bool _isdownLoadingViplexExpressLog;
        private int _downLoadingViplexExpressPercent;
        private bool _playServiceEnable;
        private string partialRefresh;
        private const string LogDownloadTraceTag = "[LogDownloadTrace]";
        private const int FourGLog_ErrorCode_SpaceInsufficient = 20;
        private bool _isRecordingFourGLog;
        private bool _canDownloadFourGLog;
        private bool _isFourGLogDownloadVisible;
        private int _fourGLogDurationIndex;
        private System.Windows.Threading.DispatcherTimer _fourGLogCountdownTimer;
        private DateTime _fourGLogRecordStartTime;
        private int _fourGLogRecordTotalSeconds;
        private int _fourGLogRemainingSeconds;
        private string _currentFourGLogTaskId;
        private bool _isSupportFourGLog;
        private bool _isSupportDownLoadSelfCheckReport;
        private bool _isSupportPlayLog;
        private bool _isDownLoadingPlayLog;
        private int _downLoadingPlayLogPercent;
        private System.ComponentModel.ICollectionView _programListView;
        private InstalledAppInfo _selectedProgram;
        private Dictionary<string, bool> _deviceApkInstallingStatus;
        private Dictionary<string, bool> _deviceSoftwareOperatingStatus;
        private bool _isDownLoadFourGLog = true;
        private int _fourGLogDuration = 1;
        private System.Collections.ObjectModel.ObservableCollection<string> _fourGLogDurationList = new System.Collections.ObjectModel.ObservableCollection<string>();
        private string _fourGLogCountdown = "";
        private bool _isDownLoadSelfCheckReport = true;
        private bool _isDownLoadPlayLog = true;
        private string _programProtocolDisplayName = "";
        private string _currentPlayingProgramName = "";
        private string _savedProgramName = "";
        private readonly UpgradeService _upgradeService = UpgradeService.Instance;
        /// <summary>
        /// Built with a 300 ms interval, so work passed through it waits until 300 ms pass with no
        /// newer request.
        /// </summary>
        private readonly DispatcherDebouncer _searchDebouncer = new DispatcherDebouncer(TimeSpan.FromMilliseconds(300));
        private System.Collections.ObjectModel.ObservableCollection<InstalledAppInfo> _programList = new System.Collections.ObjectModel.ObservableCollection<InstalledAppInfo>();
        private string _searchText = string.Empty;
        private string _apkFile = string.Empty;

        /// <summary>
        /// The setter has no equality check, so every assignment raises change notices for this
        /// flag and for each overlay and download-enabled property that is derived from it.
        /// </summary>
        public bool IsSupport
        {
            get { return _isSupport; }
            set
            {
                _isSupport = value;
                RaisePropertyChanged(nameof(IsSupport));
                RaisePropertyChanged(nameof(ShouldShowNotSupportOverlay));
                RaisePropertyChanged(nameof(IsRestrictedLogDevice));
                RaisePropertyChanged(nameof(IsSystemLogDownloadEnabled));
                RaisePropertyChanged(nameof(IsRunningLogDownloadEnabled));
                RaisePropertyChanged(nameof(IsProgramProtocolDownloadEnabled));
                RaisePropertyChanged(nameof(IsSelfCheckReportDownloadEnabled));
                RaisePropertyChanged(nameof(IsPlayLogDownloadEnabled));
            }
        }

        public bool IsSupportConfig485
        {
            get { return _isSupportConfig485; }
            set
            {
                _isSupportConfig485 = value;
                RaisePropertyChanged(nameof(IsSupportConfig485));
            }
        }

        /// <summary>
        /// A WPF pack URI of the form /Assembly;component/Path that points to a XAML page in the
        /// UI.Device assembly.
        /// </summary>
        public string NeedUpdatePate { get; set; } = "/UI.Device;component/View/ScreenNeedUpdate.xaml";

        private DebugToolsTab _activeTab;
        private System.Windows.Documents.FlowDocument _formattedLogDocument;

        #endregion

        /// <summary>
        /// Resets the soft-log and system-log progress to idle, loads the hardware log download
        /// config and the program list view, and creates the per-device status maps. It then
        /// subscribes to task-status and login messages and to language changes, and fills the
        /// duration list last.
        /// </summary>
        public DebugToolsViewModel() : base(false)
        {
            IsDownLoadingSoftLog = false;
            DownLoadingSoftPercent = 0;
            IsDownLoadingSysLog = false;
            DownLoadingSysPercent = 0;
            _programProtocolDisplayName = "节目协议";
            GetHardwaireLogDownloadConfig();
            InitializeProgramListView();
            _deviceApkInstallingStatus = new Dictionary<string, bool>();
            _deviceSoftwareOperatingStatus = new Dictionary<string, bool>();
            // Both message subscriptions are dispatched at DataBind priority, so the handlers run
            // on the dispatcher queue.
            MessageCenter.Instance.Subscribe("DownLoadTaskCenter_TaskStatusChanged",
                new EventHandler<MessageEventArgs>(OnTaskCenter_TaskStatusChanged), false,
                System.Windows.Threading.DispatcherPriority.DataBind, MessageDispatchMode.Default);
            MessageCenter.Instance.Subscribe("IsHighLevelLoginMessage",
                new EventHandler<MessageEventArgs>(OnIsHighLevelLoginMessage), true,
                System.Windows.Threading.DispatcherPriority.DataBind, MessageDispatchMode.Default);
            CommonAppConfig.AppLanguageChanged += OnLanguageChanged;
            RefreshFourGLogDurationList();
        }

        /// <summary>
        /// 刷新4G日志录制时长列表（语言切换时重新加载）
        /// </summary>
        private void RefreshFourGLogDurationList()
        {
            // The current index is captured before the list is cleared. An out-of-range value,
            // such as -1 before any selection or an index past the end of FourGLogDurationValues,
            // falls back to 0, the first entry.
            int selectedIndex = FourGLogDurationIndex;
            if (selectedIndex < 0 || selectedIndex >= FourGLogDurationValues.Length)
            {
                selectedIndex = 0;
            }

            // Holds exactly three entries after this call, each taken from the resource
            // dictionary, with a built-in Chinese label used when the resource lookup returns
            // null.
            FourGLogDurationList.Clear();
            FourGLogDurationList.Add(ResourceDictionaryManager.GetResource("FourGLog_Duration1") ?? "1分钟");
            FourGLogDurationList.Add(ResourceDictionaryManager.GetResource("FourGLog_Duration3") ?? "3分钟");
            FourGLogDurationList.Add(ResourceDictionaryManager.GetResource("FourGLog_Duration5") ?? "5分钟");
            // The saved index is written back after the refill, so the same duration stays
            // selected after a language switch.
            FourGLogDurationIndex = selectedIndex;
        }

        private void OnIsHighLevelLoginMessage(object sender, MessageEventArgs e)
        {
            // Data that is not a bool is ignored.
            if (e.Data is bool isHighLevelLogin)
            {
                IsHighLevelLogin = isHighLevelLogin;
                // A lower-level login marks the log tab as already chosen, so any lower-level
                // login reaches RefreshLogTabData below. A high-level login refreshes only if the
                // tab was chosen before.
                if (!IsHighLevelLogin && !IsSelectedLogfile)
                {
                    IsSelectedLogfile = true;
                }
                if (IsSelectedLogfile)
                {
                    RefreshLogTabData();
                }
            }
        }

        public bool IsHighLevelLogin
        {
            get => _isHighLevelLogin;
            set => SetProperty(ref _isHighLevelLogin, value);
        }

        public bool IsSelectedLogfile
        {
            get => _isSelectedLogfile;
            set => SetProperty(ref _isSelectedLogfile, value);
        }

        public DebugToolsTab ActiveTab
        {
            get => _activeTab;
            private set
            {
                // SetProperty returns true only when the value changed, so the overlay notice is
                // raised only on a real tab switch.
                if (SetProperty(ref _activeTab, value))
                {
                    RaisePropertyChanged(nameof(ShouldShowNotSupportOverlay));
                }
            }
        }

        #region 实时日志相关属性

        // 设备状态字典（用于保存各个设备的独立状态）
        private Dictionary<string, DeviceRealTimeLogState> _deviceStates = new Dictionary<string, DeviceRealTimeLogState>();
        /// <summary>
        /// Every RealTimeLog property reads and writes this object. While it is null, their setters
        /// drop values and their getters return defaults.
        /// </summary>
        private DeviceRealTimeLogState _currentDeviceState; // 当前选中的设备状态

        private const int MaxLogCount = 10000; // 最大日志条数

        // 增量更新相关
        private System.Threading.Timer _updateTimer;
        /// <summary>
        /// Guards _pendingLogs, which other threads fill while ProcessPendingLogs drains it.
        /// </summary>
        private readonly object _updateLock = new object();
        private const int BatchUpdateIntervalMs = 100;
        private readonly List<RealTimeLogEntry> _pendingLogs = new List<RealTimeLogEntry>();
        /// <summary>
        /// Reset to 0 before a rebuild, set to the filtered count after it, and incremented by each
        /// live append.
        /// </summary>
        private int _processedLogCount = 0;

        /// <summary>
        /// 是否有有效设备（设备已发现且CurrentDeviceModel不为null）
        /// </summary>
        private bool _validDevice;

        public bool IsShowRealTimeLogTab
        {
            get
            {
                // False when no device is selected.
                return CurrentDeviceModel?.GetIsSupportRealTimeLog() ?? false;
            }
        }

        public string RealTimeLogLocalIp
        {
            get => _currentDeviceState?.LocalIp ?? string.Empty; // 如果没有当前设备状态，返回空字符串
            set
            {
                // Without a current device state, the assigned value is discarded and no change
                // notice is raised.
                if (_currentDeviceState != null)
                {
                    _currentDeviceState.LocalIp = value;
                    RaisePropertyChanged(nameof(RealTimeLogLocalIp));
                }
            }
        }

        public int RealTimeLogPort
        {
            get => _currentDeviceState?.Port ?? 8000; // 如果没有当前设备状态，返回默认值
            set
            {
                // Only ports 1 to 65535 are stored. For example, 0 or 70000 leaves the old port
                // unchanged and raises no notice.
                if (value >= 1 && value <= 65535 && _currentDeviceState != null)
                {
                    _currentDeviceState.Port = value;
                    RaisePropertyChanged(nameof(RealTimeLogPort));
                }
            }
        }

        public bool IsRealTimeLogRunning
        {
            get => _currentDeviceState?.IsRunning ?? false; // 如果没有当前设备状态，返回false
            set
            {
                if (_currentDeviceState != null)
                {
                    _currentDeviceState.IsRunning = value;
                    RaisePropertyChanged(nameof(IsRealTimeLogRunning));
                    RaisePropertyChanged(nameof(StartButtonText));
                }
            }
        }

        /// <summary>
        /// The label follows the running flag. The IsRealTimeLogRunning setter raises this
        /// property's notice so the button text switches with it.
        /// </summary>
        public string StartButtonText =>
            IsRealTimeLogRunning
                ? ResourceDictionaryManager.GetResource("Debugging_Stop", "停止")
                : ResourceDictionaryManager.GetResource("Debugging_start", "开始");

        public string RealTimeLogSearchKeyword
        {
            get => _currentDeviceState?.SearchKeyword ?? string.Empty;
            set
            {
                if (_currentDeviceState != null)
                {
                    _currentDeviceState.SearchKeyword = value;
                    RaisePropertyChanged(nameof(RealTimeLogSearchKeyword));
                    // A keyword change rebuilds the whole document, so existing lines gain or lose
                    // highlighting. The LogType setter below does the same.
                    RefreshLogDisplay();
                }
            }
        }

        public int RealTimeLogType
        {
            get => _currentDeviceState?.LogType ?? 0;
            set
            {
                if (_currentDeviceState != null)
                {
                    _currentDeviceState.LogType = value;
                    RaisePropertyChanged(nameof(RealTimeLogType));
                    RefreshLogDisplay();
                }
            }
        }

        /// <summary>
        /// 格式化后的日志文档（用于显示）
        /// </summary>
        public System.Windows.Documents.FlowDocument FormattedLogDocument
        {
            get
            {
                // Built on first read, so a view that binds before any log arrives still gets an
                // empty black document.
                if (_formattedLogDocument == null)
                {
                    GenerateFormattedDocument();
                }
                return _formattedLogDocument;
            }
            private set
            {
                _formattedLogDocument = value;
                RaisePropertyChanged(nameof(FormattedLogDocument));
            }
        }
        #endregion

        // 添加事件通知界面更新日志
        public event EventHandler LogAppended;

        #region 实时日志相关方法

        /// <summary>
        /// 刷新实时日志TabPage数据
        /// </summary>
        private void RefreshRealTimeLogTabData()
        {
            // Picks a local IP for the log listener on each visit to the tab. The order is a local
            // address on the device's subnet, then the first address from SystemInfoHelper, then
            // 127.0.0.1.
            if (CurrentDeviceModel == null)
            {
                return;
            }

            // 为当前设备获取或创建状态（包含本地IP的自动选择）
            var state = GetOrCreateDeviceState(CurrentDeviceModel.Sn);

            // 自动获取本机IP（在设备网段）- 每次切换到实时日志Tab时重新获取
            // 使用工具类方法获取与设备在同一网段的本地IP
            var sameSubnetIp = GetLocalIpInSameSubnet(CurrentDeviceModel.IpAddress);
            // GetOrCreateDeviceState above has already set _currentDeviceState, and that is needed
            // because the RealTimeLogLocalIp setter stores nothing without it.
            if (!string.IsNullOrEmpty(sameSubnetIp))
            {
                RealTimeLogLocalIp = sameSubnetIp;
            }
            else
            {
                // 如果没有找到同一网段的IP，使用第一个非回环的IP地址
                var ipAddresses = Brireria.Base.TrackingPoint.Helper.SystemInfoHelper.GetIpAddresses();
                if (ipAddresses != null && ipAddresses.Count > 0)
                {
                    RealTimeLogLocalIp = ipAddresses[0];
                }
                else
                {
                    RealTimeLogLocalIp = "127.0.0.1";
                }
            }
            // The getter returns 8000 when no state exists, so this only matters when a state
            // holds port 0. The setter accepts 8000 because it lies within 1 to 65535.
            if (RealTimeLogPort == 0)
            {
                RealTimeLogPort = 8000;
            }
        }

        /// <summary>
        /// 获取或创建设备状态
        /// </summary>
        /// <param name="sn">设备SN</param>
        /// <returns>设备状态</returns>
        private DeviceRealTimeLogState GetOrCreateDeviceState(string sn)
        {
            // Creates the state lazily on the first lookup of a serial number, with port 8000.
            // Later calls return the same object, so a device's log, filter and running flag
            // persist across device switches.
            if (!_deviceStates.TryGetValue(sn, out var state))
            {
                state = new DeviceRealTimeLogState
                {
                    SN = sn,
                    Port = 8000
                };
                _deviceStates[sn] = state;
            }

            // Also makes the returned state the current one. Any caller that looks up a state
            // therefore switches every RealTimeLog property to that device.
            _currentDeviceState = state;
            return state;
        }

        /// <summary>
        /// 保存当前设备的状态
        /// </summary>
        private void SaveCurrentDeviceState()
        {
            // Does nothing unless both a device and a current state exist.
            if (CurrentDeviceModel == null || _currentDeviceState == null)
                return;

            _currentDeviceState.LocalIp = RealTimeLogLocalIp;
            _currentDeviceState.Port = RealTimeLogPort;
            _currentDeviceState.IsRunning = IsRealTimeLogRunning;
            _currentDeviceState.LogType = RealTimeLogType;
            _currentDeviceState.SearchKeyword = RealTimeLogSearchKeyword;
        }

        /// <summary>
        /// 恢复指定设备的状态
        /// </summary>
        /// <param name="sn">设备SN</param>
        private void RestoreDeviceState(string sn)
        {
            // A null or empty serial number leaves the current state unchanged.
            if (string.IsNullOrEmpty(sn))
                return;

            // Switches _currentDeviceState, so the change notices below make the bindings re-read
            // every field from the restored device.
            var state = GetOrCreateDeviceState(sn);

            // 恢复状态到UI
            RaisePropertyChanged(nameof(RealTimeLogLocalIp));
            RaisePropertyChanged(nameof(RealTimeLogPort));
            RaisePropertyChanged(nameof(IsRealTimeLogRunning));
            RaisePropertyChanged(nameof(StartButtonText));
            RaisePropertyChanged(nameof(RealTimeLogType));
            RaisePropertyChanged(nameof(RealTimeLogSearchKeyword));

            // 刷新日志显示
            RefreshLogDisplay();

            // 如果该设备之前在运行，重新注册服务
            if (state.IsRunning && state.ServerInstance != null && CurrentDeviceModel != null)
            {
                // Runs only if the restored state was running and still holds a server instance.
                // It registers the device's serial number and IP with the service again and points
                // the log callback back at this view model.
                Bll.Device.RealTimeLog.RealTimeLogService.Instance.RegisterDevice(
                    CurrentDeviceModel.Sn, CurrentDeviceModel.IpAddress);
                Bll.Device.RealTimeLog.RealTimeLogService.Instance.SetLogReceivedCallback(OnLogReceived);
            }
        }

        /// <summary>
        /// 获取与设备在同一网段的本地IP地址
        /// </summary>
        /// <param name="deviceIp">设备IP地址</param>
        /// <returns>本地IP地址，如果没有找到则返回null</returns>
        private string GetLocalIpInSameSubnet(string deviceIp)
        {
            // Returns null for a blank or unparsable device IP, when no interface matches, or when
            // an exception occurs. Otherwise it returns the first matching interface in
            // enumeration order.
            if (string.IsNullOrWhiteSpace(deviceIp))
            {
                return null;
            }

            try
            {
                if (!System.Net.IPAddress.TryParse(deviceIp, out var targetIp) || targetIp == null)
                {
                    return null;
                }

                // 使用工具类获取所有网络接口IP和子网掩码
                var networkInterfaces = Brireria.Base.Network.SubnetHelper.GetNetworkInterfaceInfo();

                // 同时判断网段和子网掩码
                foreach (var (ipAddress, subnetMask) in networkInterfaces)
                {
                    // Interfaces without a subnet mask are skipped.
                    if (subnetMask != null && IsInSameSubnet(targetIp, ipAddress, subnetMask))
                    {
                        return ipAddress.ToString();
                    }
                }

                return null;
            }
            catch (Exception ex)
            {
                NLogHelper.LogError($"获取与设备在同一网段的本地IP失败: {ex.Message}", ex);
                return null;
            }
        }

        /// <summary>
        /// 判断目标IP是否与本地IP在同一网段
        /// </summary>
        private static bool IsInSameSubnet(System.Net.IPAddress deviceIp, System.Net.IPAddress nicIp, System.Net.IPAddress nicSubnetMask)
        {
            // Any exception, such as an address with fewer than four bytes, is logged and treated
            // as a different subnet.
            try
            {
                // 将IP地址转换为字节数组
                var deviceBytes = deviceIp.GetAddressBytes();
                var nicBytes = nicIp.GetAddressBytes();
                var maskBytes = nicSubnetMask.GetAddressBytes();

                // 使用子网掩码对两个IP进行运算
                var deviceNetwork = new byte[4];
                var nicNetwork = new byte[4];

                for (int i = 0; i < 4; i++)
                {
                    deviceNetwork[i] = (byte)(deviceBytes[i] & maskBytes[i]);
                    nicNetwork[i] = (byte)(nicBytes[i] & maskBytes[i]);
                }

                return deviceNetwork.SequenceEqual(nicNetwork);
            }
            catch (Exception ex)
            {
                NLogHelper.LogError($"判断网段失败: {deviceIp} vs {nicIp}", ex);
                return false;
            }
        }

        /// <summary>
        /// 刷新日志显示（过滤和搜索条件改变时调用）
        /// </summary>
        private void RefreshLogDisplay()
        {
            // Clears the appended-line count, then rebuilds the document from scratch using the
            // current filter and keyword.
            _processedLogCount = 0;
            GenerateFormattedDocument();
        }

        /// <summary>
        /// 生成格式化FlowDocument（用于渲染绿色底色的关键字）
        /// </summary>
        private void GenerateFormattedDocument()
        {
            // Runs the build on the WPF dispatcher, so the FlowDocument and its runs belong to the
            // UI thread. When the caller is already on that thread, Invoke runs the delegate
            // inline.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                // 1. 保存旧文档引用
                var oldDoc = _formattedLogDocument;

                // 2. 创建新FlowDocument
                var document = new System.Windows.Documents.FlowDocument
                {
                    Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0, 0)),
                    Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(192, 192, 192)),
                    FontFamily = new System.Windows.Media.FontFamily("Consolas"),
                    FontSize = 12,
                    LineHeight = 20
                };

                // 3. 创建段落容器承载日志
                var paragraph = new System.Windows.Documents.Paragraph
                {
                    Margin = new System.Windows.Thickness(0)
                };

                // 3. 获取过滤和搜索条件
                var logs = _currentDeviceState?.Logs ?? new System.Collections.ObjectModel.ObservableCollection<RealTimeLogEntry>();
                // With no current state, an empty collection is used, so the result is an empty
                // document.
                var filteredLogs = logs.Where(log =>
                {
                    int logType = _currentDeviceState?.LogType ?? 0;
                    if (logType > 0)
                    {
                        // 0 means all types. 1 to 5 select TCP, UDP, SerialPort, Sensor and Lora
                        // in that order. Any other positive value casts -1 to the enum, which
                        // matches no entry and gives an empty view.
                        Bll.Device.RealTimeLog.LogType targetLogType = logType switch
                        {
                            1 => Bll.Device.RealTimeLog.LogType.TCP,
                            2 => Bll.Device.RealTimeLog.LogType.UDP,
                            3 => Bll.Device.RealTimeLog.LogType.SerialPort,
                            4 => Bll.Device.RealTimeLog.LogType.Sensor,
                            5 => Bll.Device.RealTimeLog.LogType.Lora,
                            _ => (Bll.Device.RealTimeLog.LogType)(-1)
                        };

                        if (log.Type != targetLogType)
                            return false;
                    }

                    return true;
                }).ToList();
                // The keyword only highlights lines. It never hides them, and only the type filter
                // removes entries.
                string filter = _currentDeviceState?.SearchKeyword ?? string.Empty;

                // 5. 创建所有日志的显示(每行一个Run，避免TextBlock自动换行)
                for (int i = 0; i < filteredLogs.Count; i++)
                {
                    var log = filteredLogs[i];
                    string logText = log.Message;
                    // A case-insensitive substring match, and whitespace-only keywords highlight
                    // nothing. For example, the keyword "err" highlights "TCP ERROR 5".
                    bool containsKeyword = !string.IsNullOrWhiteSpace(filter) &&
                        logText.Contains(filter, StringComparison.OrdinalIgnoreCase);

                    var foreground = new System.Windows.Media.SolidColorBrush(
                        System.Windows.Media.Color.FromRgb(192, 192, 192));
                    // A message equal to either the localized text or the Chinese literal for
                    // connected or disconnected is drawn green or red. All other lines stay light
                    // grey.
                    bool isDeviceConnectedDiag =
                        string.Equals(logText, ResourceDictionaryManager.GetResource("RealTimeLog_System_DeviceConnected", "设备已连接"))
                        || logText == "设备已连接";
                    bool isDeviceDisconnectedDiag =
                        string.Equals(logText, ResourceDictionaryManager.GetResource("RealTimeLog_System_DeviceDisconnected", "设备已断开"))
                        || logText == "设备已断开";
                    System.Windows.Media.Brush foregroundBrush = foreground;
                    if (isDeviceConnectedDiag)
                    {
                        foregroundBrush = System.Windows.Media.Brushes.Green;
                    }
                    else if (isDeviceDisconnectedDiag)
                    {
                        foregroundBrush = System.Windows.Media.Brushes.Red;
                    }

                    if (containsKeyword)
                    {
                        var run = new System.Windows.Documents.Run(logText)
                        {
                            Background = System.Windows.Media.Brushes.Green,
                            Foreground = foregroundBrush
                        };
                        paragraph.Inlines.Add(run);
                    }
                    else
                    {
                        var run = new System.Windows.Documents.Run(logText)
                        {
                            Foreground = foregroundBrush
                        };
                        paragraph.Inlines.Add(run);
                    }

                    // Newlines go only between lines, so the last line has no trailing break.
                    // AppendLogToDocument adds its break before each new line instead.
                    if (i < filteredLogs.Count - 1)
                    {
                        paragraph.Inlines.Add(new System.Windows.Documents.Run(Environment.NewLine));
                    }
                }

                // 6. 将段落添加到文档
                document.Blocks.Add(paragraph);

                // 7. 赋值给FormattedLogDocument属性
                FormattedLogDocument = document;

                // 8. 更新已处理索引
                _processedLogCount = filteredLogs.Count;

                // 9. 延迟释放旧文档(等UI渲染完成)
                if (oldDoc != null)
                {
                    // After one second on a thread-pool thread, an optimized full garbage
                    // collection is requested. oldDoc is only tested for null here.
                    System.Threading.Tasks.Task.Run(() =>
                    {
                        System.Threading.Thread.Sleep(1000);
                        System.GC.Collect(System.GC.MaxGeneration, System.GCCollectionMode.Optimized);
                    });
                }
            });
        }

        /// <summary>
        /// 处理与批量更新
        /// </summary>
        private void ProcessPendingLogs(object state)
        {
            // 从批量队列获取日志
            List<RealTimeLogEntry> logsToAdd;
            // Copies the queue and clears it under the lock, so producers are blocked only for the
            // copy and not for the UI work. An empty queue returns at once.
            lock (_updateLock)
            {
                if (_pendingLogs.Count == 0)
                    return;

                logsToAdd = new List<RealTimeLogEntry>(_pendingLogs);
                _pendingLogs.Clear();
            }

            // 在UI线程追加新日志到文档
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                bool hasDisplayableLog = false;
                foreach (var logEntry in logsToAdd)
                {
                    if (AppendLogToDocument(logEntry))
                    {
                        hasDisplayableLog = true;
                    }
                }

                // LogAppended fires only if at least one entry passed the type filter, so
                // filtered-out batches do not cause a UI update.
                if (hasDisplayableLog)
                {
                    // 触发界面更新日志
                    LogAppended?.Invoke(this, EventArgs.Empty);
                }
            });
        }

        /// <summary>
        /// 追加日志到FlowDocument（增量方式）
        /// </summary>
        private bool AppendLogToDocument(RealTimeLogEntry logEntry)
        {
            // If no document exists yet, it is built in full from the current state's Logs. The
            // entry is then reported as not appended, and _processedLogCount is not incremented
            // for it.
            if (_formattedLogDocument == null)
            {
                GenerateFormattedDocument();
                return false;
            }

            // 检查是否符合当前过滤条件
            int logType = _currentDeviceState?.LogType ?? 0;
            if (logType > 0)
            {
                // Uses the same 0 to 5 mapping as the full rebuild. The two must match, or a
                // rebuild would show different lines than live appends.
                Bll.Device.RealTimeLog.LogType targetLogType = logType switch
                {
                    1 => Bll.Device.RealTimeLog.LogType.TCP,
                    2 => Bll.Device.RealTimeLog.LogType.UDP,
                    3 => Bll.Device.RealTimeLog.LogType.SerialPort,
                    4 => Bll.Device.RealTimeLog.LogType.Sensor,
                    5 => Bll.Device.RealTimeLog.LogType.Lora,
                    _ => (Bll.Device.RealTimeLog.LogType)(-1)
                };

                if (logEntry.Type != targetLogType)
                    return false;
            }

            // 获取或创建段落
            System.Windows.Documents.Paragraph paragraph;
            // The last block is reused when it is a paragraph, and a newline goes in first so the
            // new entry starts on its own line. Otherwise a zero-margin paragraph is created.
            if (_formattedLogDocument.Blocks.LastBlock is System.Windows.Documents.Paragraph lastParagraph)
            {
                paragraph = lastParagraph;
                // 段落内追加换行
                paragraph.Inlines.Add(new System.Windows.Documents.Run(Environment.NewLine));
            }
            else
            {
                paragraph = new System.Windows.Documents.Paragraph
                {
                    Margin = new System.Windows.Thickness(0)
                };
                _formattedLogDocument.Blocks.Add(paragraph);
            }

            // 添加新日志（带关键字高亮）
            string message = logEntry.Message;
            string filter = _currentDeviceState?.SearchKeyword ?? string.Empty;
            // Uses the same case-insensitive keyword rule as the full rebuild, so live lines
            // highlight the same way.
            bool containsKeyword = !string.IsNullOrWhiteSpace(filter) &&
                message.Contains(filter, StringComparison.OrdinalIgnoreCase);

            System.Windows.Media.Brush brush = new System.Windows.Media.SolidColorBrush(
                System.Windows.Media.Color.FromRgb(192, 192, 192));
            bool isDeviceConnectedLive =
                string.Equals(message, ResourceDictionaryManager.GetResource("RealTimeLog_System_DeviceConnected", "设备已连接"))
                || message == "设备已连接";
            bool isDeviceDisconnectedLive =
                string.Equals(message, ResourceDictionaryManager.GetResource("RealTimeLog_System_DeviceDisconnected", "设备已断开"))
                || message == "设备已断开";
            if (isDeviceConnectedLive)
            {
                brush = System.Windows.Media.Brushes.Green;
            }
            else if (isDeviceDisconnectedLive)
            {
                brush = System.Windows.Media.Brushes.Red;
            }

            var run = new System.Windows.Documents.Run(message)
            {
                Foreground = brush
            };

            // Keyword highlighting sets only the background, so a connected or disconnected line
            // keeps its green or red text on the green highlight.
            if (containsKeyword)
            {
                run.Background = System.Windows.Media.Brushes.Green;
            }

            paragraph.Inlines.Add(run);

            // 更新已处理索引
            _processedLogCount++;

            return true;
        }
        /// <summary>
        /// A new DelegateCommand is created on each read of the property, and it is always
        /// executable.
        /// </summary>
        public ICommand StartRealTimeLogCommand => new DelegateCommand<object>(OnStartRealTimeLog, arg => true);

        private void OnStartRealTimeLog(object obj)
        {
            if (CurrentDeviceModel == null)
                return;

            // Toggles the service: when stopped it tracks the query and starts, and when running
            // it stops.
            if (!IsRealTimeLogRunning)
            {
                //启动实时日志
                SettingsTrackingHelper.Track(SettingsOperationType.RealtimeLogQuery);
                StartRealTimeLogService();
            }
            else
            {
                //停止实时日志
                StopRealTimeLogService();
            }
        }

        public ICommand ClearRealTimeLogCommand => new DelegateCommand<object>(OnClearRealTimeLog, arg => true);

        private void OnClearRealTimeLog(object obj)
        {
            if (CurrentDeviceModel == null)
                return;
            // Clearing needs a device and a confirmation. Nothing happens if the dialog's
            // DataContext is not a DialogBoxViewModel.
            DialogWindow dialog = new DialogWindow(true);
            if (dialog.DataContext is DialogBoxViewModel viewModel)
            {
                viewModel.SetDialogType(DialogType.Warning);
                viewModel.Content = ResourceDictionaryManager.GetResource("Debugging_sureToClearLog");
                viewModel.ContentTip = string.Empty;
                viewModel.TipsVisibility = Visibility.Visible;
                // Runs only on confirmation. It clears the logs and then shows a success result.
                viewModel.ConfirmCallback = () =>
                {
                    ClearAllRealTimeLogs(); 
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Debugging_clearLogSuccess"), ResultType.Success);
                };
                dialog.ShowDialog();
            }
        }

        #endregion

        /// <summary>
        /// 下载设备上的一个日志目录（设备端打包），再拼接进 SoftLogFullPath 的压缩包；
        /// 失败时提示并结束下载状态，返回 false 让调用方停止后续目录
        /// </summary>
        private bool CompressAndDownloadLog(string folder)
        {
            // Uses the last path segment after trailing slashes are trimmed. For example,
            // "/data/logs/" gives "logs", and "/" trims to an empty string and falls back to
            // "log".
            string name = Path.GetFileName(folder.TrimEnd('/'));
            if (string.IsNullOrEmpty(name))
            {
                name = "log";
            }
            // The folder is named after the device folder, so its entries sit under that name in the zip.
            string tempRoot = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            // A random temp root keeps separate calls apart, and the download lands at a path such
            // as <temp>/<random>/logs/logs.zip.
            string tempFolder = Path.Combine(tempRoot, name);
            try
            {
                Directory.CreateDirectory(tempFolder);
                NLogHelper.LogDebug("开始下载日志目录：" + folder);
                // Progress callbacks write straight to DownLoadingSoftPercent. The result's
                // Message is logged only on failure.
                var result = LogService.Instance.DownLoad(Path.Combine(tempFolder, name + ".zip"), folder, progress =>
                {
                    DownLoadingSoftPercent = progress.PercentComplete;
                });
                // Success needs both a successful download and a successful merge of the temp
                // folder into SoftLogFullPath. If either fails, execution falls through to the
                // error path.
                if (result.Result && CompressFilesAndCombine(tempFolder, SoftLogFullPath))
                {
                    return true;
                }
                NLogHelper.LogDebug("日志目录下载或拼接失败：" + folder + " " + result.Message);
            }
            catch (Exception ex)
            {
                NLogHelper.LogError("日志目录下载失败：" + folder, ex);
            }
            finally
            {
                // The temp root is deleted on success, failure and exception alike. A failed
                // delete is only logged.
                try
                {
                    if (Directory.Exists(tempRoot))
                    {
                        Directory.Delete(tempRoot, true);
                    }
                }
                catch (Exception ex)
                {
                    NLogHelper.LogDebug("临时日志目录删除失败：" + ex.Message);
                }
            }
            // Reached on any failure: it shows the error, ends the soft-log downloading state, and
            // returns false so the caller stops before the next folder.
            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Debugging_downAllLogFail"), ResultType.Error);
            IsDownLoadingSoftLog = false;
            return false;
        }

    }
}
