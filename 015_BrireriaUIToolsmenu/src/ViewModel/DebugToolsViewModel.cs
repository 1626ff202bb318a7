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
using Microsoft.WindowsAPICodePack.Dialogs;
using Brireria.Base.TrackingPoint;
using Brireria.UI.TaskCenter.View;
using System.IO;
using System.IO.Compression;
using System.Windows.Controls;
using System.Windows.Threading;
using Newtonsoft.Json.Linq;
using Brireria.Bll.Device.Control;
using Brireria.Bll.Device.Log;
using Brireria.Bll.Model.Device;
using Brireria.Core.Device.Log.Model;
using brireria.Core.Device.Model.Protocol;
using Brireria.Base.Network.Ftp;
using Brireria.Base.Uitls;
using Brireria.Core.CommonConfig.Config;
using Brireria.Core.Device.Model.JTTraffic;
using Brireria.UI.Common.Component;
using Brireria.Bll.JTTraffic;
using Newtonsoft.Json;
using Brireria.Bll.Program;
using Brireria.Core.TaskCenter;
using Brireria.UI.TaskCenter.ViewModel;
using DownloadModel = Brireria.Core.Device.DownLoadLog.DownLoadLog.DownloadModel;
using DownloadType = Brireria.Core.Device.DownLoadLog.DownLoadLog.DownloadType;
using Brireria.UI.Toolsmenu.View;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Net.NetworkInformation;
using brireria.Core.Device;
using Brireria.Core.CommonConfig;
using brireria.Core.Device.Control;
using brireria.Core.Device.Control.NetWork;
using Brireria.Core.Device.Model.Device;
using System.ComponentModel;
using System.Windows.Data;
using Brireria.UI.Common;
using Brireria.UI.Toolsmenu.ViewModel;
using Renci.SshNet;
using Application = System.Windows.Application;
using Brireria.Base.Network.Http.Interface;
using Brireria.Base.FrameRouter.Service;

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
        private readonly DispatcherDebouncer _searchDebouncer = new DispatcherDebouncer(TimeSpan.FromMilliseconds(300));
        private System.Collections.ObjectModel.ObservableCollection<InstalledAppInfo> _programList = new System.Collections.ObjectModel.ObservableCollection<InstalledAppInfo>();
        private string _searchText = string.Empty;
        private string _apkFile = string.Empty;

        /// <summary>
        /// Several download-enabled flags and the overlay depend on support, so each one is
        /// re-raised along with IsSupport.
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

        public string NeedUpdatePate { get; set; } = "/UI.Device;component/View/ScreenNeedUpdate.xaml";

        private DebugToolsTab _activeTab;
        private System.Windows.Documents.FlowDocument _formattedLogDocument;

        #endregion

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
            // The selection is clamped before the list is cleared, so after a language switch the
            // same duration stays selected, or falls back to the first one.
            int selectedIndex = FourGLogDurationIndex;
            if (selectedIndex < 0 || selectedIndex >= FourGLogDurationValues.Length)
            {
                selectedIndex = 0;
            }

            FourGLogDurationList.Clear();
            // The order must match FourGLogDurationValues, because the index selects from both.
            FourGLogDurationList.Add(ResourceDictionaryManager.GetResource("FourGLog_Duration1") ?? "1分钟");
            FourGLogDurationList.Add(ResourceDictionaryManager.GetResource("FourGLog_Duration3") ?? "3分钟");
            FourGLogDurationList.Add(ResourceDictionaryManager.GetResource("FourGLog_Duration5") ?? "5分钟");
            FourGLogDurationIndex = selectedIndex;
        }

        private void OnIsHighLevelLoginMessage(object sender, MessageEventArgs e)
        {
            if (e.Data is bool isHighLevelLogin)
            {
                IsHighLevelLogin = isHighLevelLogin;
                // If the user is not a high-level login, IsSelectedLogfile is forced on. The log
                // tab data is then loaded right away.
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
                // The overlay visibility depends on the active tab, so it is re-raised only when
                // the tab really changes.
                if (SetProperty(ref _activeTab, value))
                {
                    RaisePropertyChanged(nameof(ShouldShowNotSupportOverlay));
                }
            }
        }

        #region 实时日志相关属性

        // 设备状态字典（用于保存各个设备的独立状态）
        private Dictionary<string, DeviceRealTimeLogState> _deviceStates = new Dictionary<string, DeviceRealTimeLogState>();
        private DeviceRealTimeLogState _currentDeviceState; // 当前选中的设备状态

        /// <summary>
        /// Upper bound on the number of entries kept per device.
        /// </summary>
        private const int MaxLogCount = 10000; // 最大日志条数

        // 增量更新相关
        private System.Threading.Timer _updateTimer;
        private readonly object _updateLock = new object();
        /// <summary>
        /// Incoming logs are gathered in _pendingLogs and flushed in batches on this interval,
        /// rather than one document update per line.
        /// </summary>
        private const int BatchUpdateIntervalMs = 100;
        private readonly List<RealTimeLogEntry> _pendingLogs = new List<RealTimeLogEntry>();
        private int _processedLogCount = 0;

        /// <summary>
        /// 是否有有效设备（设备已发现且CurrentDeviceModel不为null）
        /// </summary>
        private bool _validDevice;

        public bool IsShowRealTimeLogTab
        {
            get
            {
                var deviceModel = CurrentDeviceModel;
                return deviceModel?.GetIsSupportRealTimeLog() ?? false;
            }
        }

        public string RealTimeLogLocalIp
        {
            get => _currentDeviceState?.LocalIp ?? string.Empty; // 如果没有当前设备状态，返回空字符串
            set
            {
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
                // Values outside 1 to 65535 are dropped silently, and the property keeps its
                // previous port.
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
                    // The button text depends on the running flag, so it is re-raised together
                    // with it.
                    RaisePropertyChanged(nameof(StartButtonText));
                }
            }
        }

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
                    // A keyword or type change rebuilds the whole document. Highlighting and
                    // filtering are applied at render time, and already rendered runs are not
                    // changed.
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
            // The document is built lazily on first read. That build happens inside
            // GenerateFormattedDocument through the private setter, which raises the change
            // notification.
            get
            {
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
            if (CurrentDeviceModel == null)
            {
                return;
            }

            // 为当前设备获取或创建状态（包含本地IP的自动选择）
            var state = GetOrCreateDeviceState(CurrentDeviceModel.Sn);

            // 自动获取本机IP（在设备网段）- 每次切换到实时日志Tab时重新获取
            // 使用工具类方法获取与设备在同一网段的本地IP
            var sameSubnetIp = GetLocalIpInSameSubnet(CurrentDeviceModel.IpAddress);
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
                    // Loopback is the last fallback. The device cannot reach it, but the field is
                    // never left empty.
                    RealTimeLogLocalIp = "127.0.0.1";
                }
            }
            // A stored port of 0 is reset to 8000, the same default a new state gets. The Port
            // setter accepts only 1 to 65535.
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
            // Each device keeps its own state, keyed by SN, for the whole life of the view model.
            // The new state becomes current as a side effect, so the setters below write to this
            // device.
            if (!_deviceStates.TryGetValue(sn, out var state))
            {
                state = new DeviceRealTimeLogState
                {
                    SN = sn,
                    Port = 8000
                };
                _deviceStates[sn] = state;
            }

            _currentDeviceState = state;
            return state;
        }

        /// <summary>
        /// 保存当前设备的状态
        /// </summary>
        private void SaveCurrentDeviceState()
        {
            // Nothing is saved without both a device and a current state. The property getters
            // would otherwise hand back defaults such as port 8000.
            if (CurrentDeviceModel == null || _currentDeviceState == null)
                return;

            // Every getter reads from the current state, so these assignments write each value
            // back onto itself.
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
            if (string.IsNullOrEmpty(sn))
                return;

            // Called for its side effect of making this SN's state current. The notifications
            // below then re-read every setting from that state.
            var state = GetOrCreateDeviceState(sn);

            // 恢复状态到UI
            RaisePropertyChanged(nameof(RealTimeLogLocalIp));
            RaisePropertyChanged(nameof(RealTimeLogPort));
            RaisePropertyChanged(nameof(IsRealTimeLogRunning));
            RaisePropertyChanged(nameof(RealTimeLogType));
            RaisePropertyChanged(nameof(RealTimeLogSearchKeyword));

            // 刷新日志显示
            RefreshLogDisplay();

            // 如果该设备之前在运行，重新注册服务
            if (state.IsRunning && state.ServerInstance != null && CurrentDeviceModel != null)
            {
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
            if (string.IsNullOrWhiteSpace(deviceIp))
            {
                return null;
            }

            try
            {
                // A non-IP string such as a host name gives null here. The caller then falls back
                // to the first local address.
                if (!System.Net.IPAddress.TryParse(deviceIp, out var targetIp) || targetIp == null)
                {
                    return null;
                }

                // 使用工具类获取所有网络接口IP和子网掩码
                var networkInterfaces = Brireria.Base.Network.SubnetHelper.GetNetworkInterfaceInfo();

                // 同时判断网段和子网掩码
                foreach (var (ipAddress, subnetMask) in networkInterfaces)
                {
                    // The first interface whose masked network equals the device's wins.
                    // Interfaces without a mask are skipped.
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
            // Resetting the processed count before a full rebuild keeps the counter matched to the
            // new document. The rebuild then sets it to the number of lines it rendered.
            _processedLogCount = 0;
            GenerateFormattedDocument();
        }

        /// <summary>
        /// 生成格式化FlowDocument（用于渲染绿色底色的关键字）
        /// </summary>
        private void GenerateFormattedDocument()
        {
            // Runs the whole rebuild on the UI thread, because FlowDocument, Paragraph and Run
            // objects have thread affinity. This method is reached from property setters and from
            // AppendLogToDocument, so it can be called from the UI thread or from a background
            // thread.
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
                string filter = _currentDeviceState?.SearchKeyword ?? string.Empty;

                // 5. 创建所有日志的显示(每行一个Run，避免TextBlock自动换行)
                for (int i = 0; i < filteredLogs.Count; i++)
                {
                    var log = filteredLogs[i];
                    string logText = log.Message;
                    bool containsKeyword = !string.IsNullOrWhiteSpace(filter) &&
                        logText.Contains(filter, StringComparison.OrdinalIgnoreCase);

                    var foreground = new System.Windows.Media.SolidColorBrush(
                        System.Windows.Media.Color.FromRgb(192, 192, 192));
                    // A line counts as a connect or disconnect notice if it matches either the
                    // localized resource text or the Chinese literal. Lines logged before a
                    // language switch still get coloured.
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

                    // The newline goes between runs rather than after each one, so the document
                    // never ends with a blank line. With one entry, no newline run is added.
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
                    // The old document is not disposed directly. After a one-second delay a full
                    // collection is requested, which gives the UI time to drop its reference so
                    // the large document can be reclaimed.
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
            // The pending list is copied and cleared under the lock, and the lock is released
            // before the blocking dispatcher call. Producers that add to _pendingLogs are
            // therefore never held up by rendering.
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

                // LogAppended is raised only when at least one entry passed the type filter. This
                // keeps the view from scrolling on batches that added nothing visible.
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
            // With no document yet, a full rebuild is done instead. The rebuild renders every
            // stored log, including this entry if it is already in the state's Logs, so false is
            // returned to keep LogAppended from firing for one entry.
            if (_formattedLogDocument == null)
            {
                GenerateFormattedDocument();
                return false;
            }

            // 检查是否符合当前过滤条件
            int logType = _currentDeviceState?.LogType ?? 0;
            if (logType > 0)
            {
                // This mapping must stay the same as the filter in GenerateFormattedDocument, or
                // live appends would show lines that a rebuild hides, or hide lines that a rebuild
                // shows. Any value outside 1 to 5 maps to an undefined enum value, so every entry
                // is filtered out.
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
            // New lines go into the last paragraph, so the whole log stays one paragraph with a
            // NewLine run between entries, the same shape GenerateFormattedDocument builds. A
            // fresh paragraph is made only when the document has no trailing paragraph, and then
            // no leading newline is added.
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
        /// A new command instance is created on every read of this property.
        /// </summary>
        public ICommand StartRealTimeLogCommand => new DelegateCommand<object>(OnStartRealTimeLog, arg => true);

        private void OnStartRealTimeLog(object obj)
        {
            if (CurrentDeviceModel == null)
                return;

            // One command toggles start and stop, depending on the current device's running flag.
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
            DialogWindow dialog = new DialogWindow(true);
            if (dialog.DataContext is DialogBoxViewModel viewModel)
            {
                viewModel.SetDialogType(DialogType.Warning);
                viewModel.Content = ResourceDictionaryManager.GetResource("Debugging_sureToClearLog");
                viewModel.ContentTip = string.Empty;
                viewModel.TipsVisibility = Visibility.Visible;
                // The logs are cleared only after the user confirms. The success result is shown
                // without checking the outcome of the clear.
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
        /// 启动实时日志服务
        /// </summary>
        private void StartRealTimeLogService()
        {
            if (CurrentDeviceModel == null || _currentDeviceState == null)
            {
                return;
            }

            // Rebuilds the timer and clears the pending buffer before any network work, so a
            // restart never flushes lines left over from an earlier session.
            try
            {
                // 创建定时器（初始不启动）
                _updateTimer = new System.Threading.Timer(ProcessPendingLogs, null, Timeout.Infinite, Timeout.Infinite);
                _processedLogCount = 0;

                // 清空待处理日志缓冲区
                lock (_updateLock)
                {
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
                                    ResultBox.Instance.ShowResult(string.Format(ResourceDictionaryManager.GetResource("RealTimeLog_PortInUse"), RealTimeLogPort), ResultType.Error);
                                })
                        );

                        return;
                    }
                }
                // 创建并启动TCP服务器
                RealTimeLogService.Instance.SetLogReceivedCallback(OnLogReceived);
                // Register the receive callback before the server exists so that a device
                // connecting right after the listener starts does not have its first lines
                // dropped.
                var server = RealTimeLogService.Instance.CreateTcpServerForDevice(
                    CurrentDeviceModel.Sn,
                    RealTimeLogLocalIp,
                    RealTimeLogPort,
                    OnServerStart,
                    OnServerError,
                    OnClientConnected,
                    OnClientDisconnected);

                // A null server means the listener could not be created. The state is forced back
                // to not running so the screen does not show a live session.
                if (server == null)
                {  
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("RealTimeLog_TcpStartFail"), ResultType.Error);
                            })
                    );
                   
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
                // Any exception in the start sequence ends with the service marked not running.
                // Steps already done before the throw, such as registration, are not undone here.
                NLogHelper.LogError($"启动实时日志服务失败: {ex.Message}", ex);
                Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("RealTimeLog_ServiceStartFail"), ResultType.Error);
                        })
                );

                IsRealTimeLogRunning = false;
            }
        }

        /// <summary>
        /// 停止实时日志服务
        /// </summary>
        private void StopRealTimeLogService()
        {
            if (CurrentDeviceModel == null || _currentDeviceState == null)
            {
                return;
            }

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
                // The result only reaches the log. A failed stop command does not change
                // IsRealTimeLogRunning back.
                RealTimeLogService.Instance.SendStopLogSocketCommand((result) =>
                {
                    if (result.IsSuccess)
                    {
                        NLogHelper.LogInfo($"StopLogSocket命令发送成功，设备: {CurrentDeviceModel.Sn}");
                    }
                    else
                    {
                        NLogHelper.LogWarn($"StopLogSocket命令发送失败: {result.Message}，设备: {CurrentDeviceModel.Sn}");
                    }
                });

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
      
            // This runs on the listener's thread. Lines that arrive after stop, or before the
            // running flag is set, are dropped.
            if (!IsRealTimeLogRunning)
            {
                return;
            }

            // 关键修复：TCP传输时，RealTimeLogEntry.Device字段可能是IP，需要转换为SN
            // 先尝试通过IP找到对应的SN
            string actualDeviceSn = deviceSn;
            // The sender may be named by an IP address instead of an SN. The lookup order is: an
            // exact SN key, then an IP match, then the current device.
            if (!_deviceStates.ContainsKey(deviceSn))
            {
                // 可能传入的是IP地址，尝试查找对应的SN
                if (IPAddress.TryParse(deviceSn, out _))
                {
                    // 是IP地址，尝试通过IP找到SN
                    foreach (var kvp in _deviceStates)
                    {
                        // The second condition ignores kvp, so when the IP equals the current
                        // device's address, the first entry in the dictionary wins, whichever
                        // device it belongs to.
                        if (kvp.Value.LocalIp == deviceSn || 
                            (CurrentDeviceModel?.IpAddress == deviceSn))
                        {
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
                // This is the last fallback. Any unknown sender is credited to the selected
                // device, so lines from another device can land in its list.
                if (CurrentDeviceModel != null)
                {
                    actualDeviceSn = CurrentDeviceModel.Sn;
                    NLogHelper.LogDebug($"使用当前设备SN: {actualDeviceSn} 处理来自 {deviceSn} 的日志");
                }
            }

            // 获取设备状态
            DeviceRealTimeLogState deviceState;
            if (actualDeviceSn != null && _deviceStates.TryGetValue(actualDeviceSn, out deviceState))
            {     
                // Logs is bound to the UI, so Add must run on the dispatcher thread. Invoke blocks
                // the listener until the add is done.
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
                        _currentDeviceState.Logs.Add(logEntry);
                    }));
                    
                    // A sender that matches no state still goes into the current device's list. It
                    // is dropped only when no device is selected.
                    NLogHelper.LogDebug($"使用当前设备状态处理来自 {deviceSn} 的日志");
                    return;
                }

                // 没有当前设备，丢弃日志
                NLogHelper.LogWarn($"收到未知设备 {deviceSn} 的日志，且无当前设备状态，日志将被丢弃");
                return;
            }
        }

        /// <summary>
        /// TCP服务器启动成功
        /// </summary>
        private void OnServerStart()
        {
            NLogHelper.LogInfo($"TCP服务器已启动，监听 {RealTimeLogLocalIp}:{RealTimeLogPort}");
            
            // Nothing is added when no device is selected, because the entry has nowhere to go.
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
            // The running flag is reset on the UI thread together with the error box, so bindings
            // see both changes at once.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                IsRealTimeLogRunning = false;
                ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("RealTimeLog_TcpStartFail"), ResultType.Error);
            }));
        }

        /// <summary>
        /// 设备已连接到服务器
        /// </summary>
        private void OnClientConnected()
        {
            NLogHelper.LogInfo($"设备已连接到实时日志服务器");
            
            // 添加连接成功日志条目，而不是直接设置颜色
            if (_currentDeviceState != null && CurrentDeviceModel != null)
            {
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
            NLogHelper.LogInfo($"设备已断开实时日志服务器连接");
            
            // 添加断开连接日志条目，而不是直接设置颜色
            if (_currentDeviceState != null && CurrentDeviceModel != null)
            {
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
            if (CurrentDeviceModel == null)
            {
                return;
            }

            // 确保RealTimeLogService使用当前设备模型
            RealTimeLogService.Instance.SetDeviceModel(CurrentDeviceModel);
            RealTimeLogService.Instance.SendStartLogSocketCommand( RealTimeLogLocalIp, RealTimeLogPort, 
                (result) =>
                {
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
            // This only forwards to OnLogReceived under the current SN. It does nothing when no
            // device is selected.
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
            if (_currentDeviceState != null)
            {
                    // The clear runs on the UI thread. The pending buffer is emptied under its
                    // lock, so a timer tick cannot put old lines back after the list is cleared.
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        _currentDeviceState.Logs.Clear();

                        // 清空待处理日志缓冲区
                        lock (_updateLock)
                        {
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
            // An empty configured path falls back to the desktop. A configured path is created if
            // it does not exist yet.
            LogPath = Brireria.Core.CommonConfig.Config.CommonConfigSp.GetInstance().GetLogPath();
            if (string.IsNullOrEmpty(LogPath))
            {
                LogPath = GetDefaultDownloadPath();
            }
            else
            {
                CreateDirectoryRecursively(LogPath);
            }            
        }
        /// <summary>
        /// Directory.CreateDirectory already creates missing parent folders. Errors are only
        /// logged, so the caller may keep a path that does not exist.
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
                NLogHelper.LogError($"创建文件夹时出错: {ex.Message}");
            }
        }
        public static string GetDefaultDownloadPath()
        {
            try
            {
                // The variable is named documentsPath but holds the Desktop folder.
                string documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                if (!Directory.Exists(documentsPath))
                {
                    Directory.CreateDirectory(documentsPath);
                }
                NLogHelper.LogInfo($"默认下载路径：{documentsPath}");
                return documentsPath;
            }
            catch (Exception ex)
            {
                NLogHelper.LogError($"获取默认下载路径时出错: {ex.Message}");
                // If the desktop cannot be used, a Desktop folder under Documents is used instead.
                // A failure in this branch is not caught.
                string fallbackPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Desktop");
                if (!Directory.Exists(fallbackPath))
                {
                    Directory.CreateDirectory(fallbackPath);
                }
                NLogHelper.LogInfo($"使用回退下载路径：{fallbackPath}");
                return fallbackPath;
            }
        }
        public bool ValidDevice
        {
            get
            {
                return _validDevice;
            }
            set
            {
                // The download buttons depend on ValidDevice, so their bindings are refreshed only
                // when the value really changes.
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
                // Only Online and Abortive devices show the log page. Sleep and any other status
                // show the select screen.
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

        public bool IsRestrictedLogDevice
        {
            get
            {
                // A restricted device is one that is Abortive, or Online without support. Sleeping
                // or unselected devices are never restricted.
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

        public bool IsProgramProtocolCardVisible => IsSupportDownLoadProgramProtocol && IsOtherLogControlsVisible;
        public bool IsFourGLogCardVisible => IsSupportFourGLog && IsOtherLogControlsVisible;
        public bool IsSelfCheckReportCardVisible => IsSupportDownLoadSelfCheckReport && IsOtherLogControlsVisible;
        public bool IsPlayLogCardVisible => IsSupportPlayLog && IsOtherLogControlsVisible;

        /// <summary>未选中设备或设备不显示日志页时为 true，与 IsLogPageDeviceVisible 互补。</summary>
        public bool ShowPleaseSelectScreen => !HasSelectedDevice || !IsLogPageDeviceVisible;

        public bool IsSystemLogDownloadEnabled
        {
            get
            {
                // All device-side downloads need the user flag, ValidDevice and IsSupport
                // together. The Viplex log depends only on page visibility.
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
                    // Only this setter refreshes the program-protocol button, because it is the
                    // only button that depends on this flag.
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
                return IsDownLoadPlayLog && ValidDevice && IsSupport && IsSupportPlayLog;
            }
        }

        /// <summary>
        /// Every computed property listed here depends on the selection or on the device status.
        /// When you add a derived property, raise it here too, or its binding will go stale.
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

            set
            {
                // Setting the model raises only its own change. Bindings derived from status
                // refresh only through HasSelectedDevice or an explicit call to
                // RefreshLogAvailabilityBindings.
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
                if (SetProperty(ref _hasSelectedDevice, value))
                {
                    // Changing the selection refreshes every availability binding, because all of
                    // them start from HasSelectedDevice.
                    RefreshLogAvailabilityBindings();
                }
            }
        }

        protected override void OnTreeItemSelectChanged(TreeItemModel model)
        {
            if (model is TreeDeviceItemModel deviceItemModel && deviceItemModel.DeviceModel != null)
            {
                HasSelectedDevice = true;
                NLogHelper.LogDebug($"设备切换(调试工具)为{deviceItemModel.Name}");
                // The outgoing device's state is saved before CurrentDeviceModel is replaced, so
                // RestoreDeviceState below can bring it back when that device is selected again.
                if (CurrentDeviceModel is not null)
                {
                    SaveCurrentDeviceState();
                }
                CurrentDeviceModel = deviceItemModel.DeviceModel;
                LogService.Instance.SetDeviceModel(CurrentDeviceModel);
                ToolsService.Instance.SetDeviceModel(CurrentDeviceModel);
                // Only an Online device counts as valid. Every other status disables the log
                // actions through RefreshLogAvailabilityBindings.
                ValidDevice = CurrentDeviceModel.Status == DeviceStatus.OnlineLogged;
                RefreshLogAvailabilityBindings();
                RefreshActiveTabData();
                // The program protocol name is refreshed only for an online device that reports
                // protocol download support. Otherwise the download is switched off, so an earlier
                // device's state cannot carry over.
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

                RestoreDeviceState(CurrentDeviceModel.Sn);
                SearchText = string.Empty;

                // The installed software list is reloaded only when this device has no APK install
                // in progress. A missing entry counts as not installing.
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
                CanUseDeviceFileManager = deviceItemModel.DeviceModel.DeviceType == DeviceType.Terminal;

                // 重置日志配置
                InitRTLog();
                RaisePropertyChanged(nameof(IsShowRealTimeLogTab));
                // If the new device cannot show the real-time log tab while it is active, the view
                // switches to the log file tab. The message keeps the view's selected tab in step
                // with ActiveTab.
                if (ActiveTab == DebugToolsTab.RealTimeLog && !IsShowRealTimeLogTab)
                {
                    ActiveTab = DebugToolsTab.LogFile;
                    IsSelectedLogfile = true;
                    MessageCenter.Instance.Publish(this, new MessageEventArgs("DebugTools_SwitchToLogFileTab"));
                }
                // A second check after the real-time tab fallback: any tab that this device or
                // login level does not allow falls back to the log file tab. It covers real-time
                // log, file manager, user software and SSH tabs.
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

                // SetIsSupport can navigate the frame to the update page, so it runs after the tab
                // choice. The bindings are then refreshed again because IsSupport may have
                // changed.
                SetIsSupport();
                RefreshLogAvailabilityBindings();
                NLogHelper.LogDebug($"设备切换(调试工具)完成");

                // 处理设备未登录情况 - 显示登录窗口
                bool isAutoLogging = DeviceListService.Instance.CheckDeviceIsAutoLoginingAndCallback(CurrentDeviceModel.Sn, (bool success) => { }, "debugtools");
                if (CurrentDeviceModel.Status == DeviceStatus.Offline && !isAutoLogging)
                {
                    MessageCenter.Instance.Publish(this, new MessageEventArgs("ShowLoginWindow", CurrentDeviceModel));
                }

                UpdateTaskRunningVisibility();
                UpdateInstallationOverlay();
                UpdateSoftwareOperationOverlay();


                // With no SFConfig, 485 configuration counts as supported (true).
                IsSupportConfig485 = deviceItemModel.DeviceModel.SFConfig?.ConfigInfo.SensorBoard.IsSupportConfig485Occupied ?? true;
            }
            else
            {
                // A non-device tree item clears the selection flags. IsSupport is set back to true
                // so the update page state is not left on.
                HasSelectedDevice = false; ValidDevice = false;
                IsSupport = true;
                RefreshLogAvailabilityBindings();
                NLogHelper.LogDebug($"非设备不处理");
            }
        }


        /// <summary>
        /// Puts real-time logging back to its defaults: stopped, port 8000, type 0 and no keyword,
        /// with all collected lines cleared.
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

        protected override void OnTreeDeviceItemLogout(TreeDeviceItemModel treeDeviceItemModel, DeviceStatus oldDeviceStatus)
        {
            // Only a logout of the currently shown device matters. A null tree item matches only
            // when no device is current, and is then treated as not online.
            if (treeDeviceItemModel?.SN == CurrentDeviceModel?.Sn)
            {
                if (treeDeviceItemModel is null || treeDeviceItemModel.Status != DeviceStatus.OnlineLogged)
                {
                    ValidDevice = false;
                    IsSupport = true;
                    RefreshLogAvailabilityBindings();
                    InitRTLog();
                }
            }

        }

        protected override void OnTreeDeviceItemStatusChanged(DeviceModel device)
        {
            base.OnTreeDeviceItemStatusChanged(device);

            // Any status other than Online also stops and resets real-time logging.
            if (device.Status == DeviceStatus.OnlineLogged)
            {
                ValidDevice = true;

            }
            else
            {
                ValidDevice = false;
                InitRTLog();
            }
            RefreshLogAvailabilityBindings();
        }

        /// <summary>
        /// IsSupport defaults to true. The device's own check runs only when it is online and
        /// reports a version, so an unknown device never triggers the update page.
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
                    // A navigation failure is logged and not rethrown, so device switching carries
                    // on.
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

        private void LoadUserSoftwareData()
        {
            if (CurrentDeviceModel != null && CurrentDeviceModel.Status == DeviceStatus.OnlineLogged)
            {
                GetADBState();
                Get485State();

                if (CurrentDeviceModel.SFConfig != null)
                {
                    // This is an assignment, not a comparison. PlayServiceEnable stores the
                    // capability flag, and the play service state is read only when the flag is
                    // true.
                    if (PlayServiceEnable = CurrentDeviceModel.SFConfig.ConfigInfo.PlayServiceEnable.IsSupport)
                    {
                        GetPlayServiceState();
                    }
                }
            }
            else
            {
                // Opening this tab for a device that is not online marks the device invalid
                // without loading any switch states.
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
            // Only the status is checked here. Being Online is taken to mean logged in.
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
        public void ResetToLogFileTab()
        {
            ActiveTab = DebugToolsTab.LogFile;
            IsSelectedLogfile = true;
            MessageCenter.Instance.Publish(this, new MessageEventArgs("DebugTools_SwitchToLogFileTab"));
            RefreshLogTabData();
        }
        public void OnTabChanged(DebugToolsTab tab)
        {
            // ActiveTab is assigned only when it changes, but the tab data is reloaded even when
            // the same tab is chosen again.
            if (ActiveTab != tab)
            {
                ActiveTab = tab;
            }

            RefreshActiveTabData();
        }

        private void RefreshActiveTabData()
        {
            if (CurrentDeviceModel == null)
            {
                return;
            }

            // The file manager tab needs no preloading here.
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
                case DebugToolsTab.FileManager:
                    break;
            }
        }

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

                // The device model is passed to LogService again because this method can run from
                // a tab change as well as from a device switch.
                IsSupportDownLoadProgramProtocol = CurrentDeviceModel.GetIsSupportDownLoadProgramProtocol();

                // 自检报告：记录详细的能力集判断过程
                if (CurrentDeviceModel.SFConfig != null)
                {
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
                // 4G log support needs both the basic capability and a high-level login. The
                // moduleType check is asynchronous, so IsSupportFourGLog can change after this
                // method returns.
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

                // Resets all download and 4G recording progress, including the countdown timer and
                // task id, so the tab never shows another device's running task.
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
                // Recording duration goes back to its default of 1, at index 0.
                FourGLogDuration = 1;
                FourGLogDurationIndex = 0;
                _currentFourGLogTaskId = null;
                UpdateTaskRunningVisibility();
            }
            catch (Exception ex)
            {
                NLogHelper.LogError("刷新日志数据异常：" + ex.ToString());
            }
        }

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
                // One non-persisted SSH entry with State 1 is sent both to the web monitor setting
                // and to the system setting. The two requests run independently, and only the
                // first result is tracked.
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
                // Logcat is switched on with {"value": true}. Failures of all three requests are
                // only logged.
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
        public ICommand OpenConfigCommand
        {
            get
            {
                // A new command object is built on every get, and it can always execute.
                return new DelegateCommand<object>(OnOpenConfig, arg =>
                {
                    return true;
                });
            }
        }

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
        /// The system log is cleared only after the user confirms. The result is reported both to
        /// the tracker and to the user.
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

        public bool IsDownLoadingSoftLog
        {
            get { return _isdownLoadingsoftLog; }
            set
            {
                SetProperty(ref _isdownLoadingsoftLog, value);
            }
        }

        public int DownLoadingSoftPercent
        {
            get { return _downLoadingSoftPercent; }
            set
            {
                SetProperty(ref _downLoadingSoftPercent, value);
            }
        }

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

        private void OnDeviceLogDownLoadCommand(DeviceModel device)
        {
            LogService.Instance.SetDeviceModel(CurrentDeviceModel);
            var path = LogPath;
            NLogHelper.LogDebug("开始下载软件日志：" + path);
            IsDownLoadingSoftLog = true;
            DownLoadingSoftPercent = 0;
            // Declared but never assigned or read.
            var logPath = string.Empty;
            // Every folder of this run is merged into this one zip.
            SoftLogFullPath = Path.Combine(path, (device?.Sn ?? CurrentDeviceModel?.Sn) + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".zip");
            LogService.Instance.GetRunningLogFtpPath(result =>
            {
                if (result.IsSuccess)
                {
                    // exclude为需要过滤掉的文件夹
                    string[] exclude = new string[] { "cache" };
                    // The "cache" folder is skipped. Folders are compressed and downloaded one by
                    // one, and the first failure ends the whole run, so later folders and /sdcard
                    // are never fetched.
                    foreach (var folder in result.Data.Result)
                    {
                        if (folder == exclude[0])
                        {
                            continue;
                        }
                        if (!CompressAndDownloadLog(folder))
                            return;
                    }
                    // /sdcard is always fetched last, after the folders the device listed.
                    if (!CompressAndDownloadLog("/sdcard"))
                    {
                        return;
                    }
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
                    IsDownLoadingSoftLog = false;
                }
            });
        }

        /// <summary>
        /// 下载设备上的一个日志目录（设备端打包），再拼接进 SoftLogFullPath 的压缩包；
        /// 失败时提示并结束下载状态，返回 false 让调用方停止后续目录
        /// </summary>
        private bool CompressAndDownloadLog(string folder)
        {
            string name = Path.GetFileName(folder.TrimEnd('/'));
            if (string.IsNullOrEmpty(name))
            {
                name = "log";
            }
            // The folder is named after the device folder, so its entries sit under that name in the zip.
            string tempRoot = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string tempFolder = Path.Combine(tempRoot, name);
            try
            {
                Directory.CreateDirectory(tempFolder);
                NLogHelper.LogDebug("开始下载日志目录：" + folder);
                var result = LogService.Instance.DownLoad(Path.Combine(tempFolder, name + ".zip"), folder, progress =>
                {
                    DownLoadingSoftPercent = progress.PercentComplete;
                });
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
            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Debugging_downAllLogFail"), ResultType.Error);
            IsDownLoadingSoftLog = false;
            return false;
        }
        #endregion

        public Microsoft.Practices.Composite.Presentation.Commands.DelegateCommand<brireria.Core.Device.Model.Device.DeviceModel> DeviceLogDownLoadCommand
        {
            get
            {
                // A new command is returned on each access, and it can always execute.
                return new Microsoft.Practices.Composite.Presentation.Commands.DelegateCommand<brireria.Core.Device.Model.Device.DeviceModel>(OnDeviceLogDownLoadCommand, args =>
                {
                    return true;

                });
            }
        }

        /// <summary>
        /// 压缩多个文件到指定zip文件中
        /// </summary>
        /// <param name="logFolder">要压缩的日志文件夹</param>
        /// <param name="fileB">目标zip文件路径，已存在的该文件会一并压缩进去</param>
        public static bool CompressFilesAndCombine(string logFolder, string fileB)
        {
            try
            {
                // GetRandomFileName returns only a name, so this temp file is created relative to
                // the current working directory.
                string tempFilePath = System.IO.Path.GetRandomFileName(); //临时文件

                if (File.Exists(tempFilePath))
                {
                    File.Delete(tempFilePath);
                }

                NLogHelper.LogDebug("开始压缩文件到：" + tempFilePath);

                List<string> tempFileList = new List<string>();
                using (var archive = System.IO.Compression.ZipFile.Open(tempFilePath, System.IO.Compression.ZipArchiveMode.Create))
                {
                    if (Directory.Exists(logFolder))
                    {
                        string[] files = Directory.GetFiles(logFolder, "*", SearchOption.AllDirectories);
                        foreach (string file in files)
                        {
                            // Paths are made relative to the log folder's parent, so entry names
                            // start with the folder's own name. For C:\a\Logs\x\1.log this gives
                            // Logs\x\1.log. A root folder has no parent and falls back to itself.
                            string basePath = Directory.GetParent(logFolder)?.FullName ?? logFolder;
                            try
                            {
                                var relativePath = Path.GetRelativePath(basePath, file);
                                archive.CreateEntryFromFile(file, relativePath);
                            }
                            catch (Exception ex)
                            {
                                // A file that cannot be read directly, for example one still held
                                // open by the logger, is copied beside itself and the copy is
                                // zipped instead. That entry then carries the _copy name.
                                NLogHelper.LogError(file + "压缩过程中出现错误: ", ex);
                                //重试
                                var tempFile = CopyFileAndZip(file, basePath, archive);
                                if (!string.IsNullOrEmpty(tempFile))
                                {
                                    tempFileList.Add(tempFile);
                                }
                            }
                        }
                    }
                    else
                    {
                        NLogHelper.LogInfo("日志文件路径不存在 " + logFolder);
                    }
                }

                // The _copy files are removed only after the archive has been disposed, and only
                // those whose retry succeeded.
                if (tempFileList.Count > 0)
                {
                    foreach (var tempFile in tempFileList)
                    {
                        FileHelper.TryDeleteFile(tempFile);
                    }
                }

                string tempFinalZipPath = System.IO.Path.GetRandomFileName();

                if (File.Exists(tempFinalZipPath))
                {
                    File.Delete(tempFinalZipPath);
                }

                NLogHelper.LogDebug("开始压缩文件到：" + tempFinalZipPath);


                // Every entry is rewritten into a fresh archive. A file already at fileB is added
                // under its own file name, so an earlier zip at the target ends up nested inside
                // the new one instead of being lost.
                using (var tempArchive = System.IO.Compression.ZipFile.Open(tempFinalZipPath, System.IO.Compression.ZipArchiveMode.Create))
                {
                    using (var tempZipStream = File.OpenRead(tempFilePath))
                    using (var tempReadArchive = new System.IO.Compression.ZipArchive(tempZipStream, System.IO.Compression.ZipArchiveMode.Read))
                    {
                        foreach (var entry in tempReadArchive.Entries)
                        {
                            using (var entryStream = entry.Open())
                            using (var destStream = tempArchive.CreateEntry(entry.FullName).Open())
                            {
                                entryStream.CopyTo(destStream);
                            }
                        }
                    }

                    if (File.Exists(fileB))
                    {
                        var fileName = System.IO.Path.GetFileName(fileB);
                        tempArchive.CreateEntryFromFile(fileB, fileName);
                    }
                }

                // File.Move without overwrite throws when the destination exists, so the old
                // target must be deleted first.
                if (File.Exists(fileB))
                {
                    File.Delete(fileB);
                }

                File.Move(tempFinalZipPath, fileB);

                File.Delete(tempFilePath);

                return true;
            }
            catch (Exception ex)
            {
                // Any exception in either pass makes the method return false.
                NLogHelper.LogDebug("压缩过程中出现错误: " + ex.Message);
                return false;
            }
        }

        private static string CopyFileAndZip(string file, string basePath, System.IO.Compression.ZipArchive tempArchive)
        {
            try//Copy文件后重试
            {
                // 保留原始扩展名
                string extension = Path.GetExtension(file);
                if (string.IsNullOrEmpty(extension))
                {
                    // A file without an extension gets .log on its copy.
                    extension = ".log"; // 默认扩展名
                }

                // 生成添加_copy的文件名，保留原始扩展名
                string fileNameWithoutExt = Path.GetFileNameWithoutExtension(file);
                string directory = Path.GetDirectoryName(file);
                string tempFile = "";

                if (string.IsNullOrEmpty(directory))
                {
                    // Without a directory part, _copy.log is appended to the whole name and the
                    // original extension stays in front.
                    tempFile = file + "_copy.log";
                }
                else
                {
                    tempFile = Path.Combine(directory, fileNameWithoutExt + "_copy" + extension);
                }

                // 清理可能存在的临时文件
                FileHelper.TryDeleteFile(tempFile);

                // 复制文件到临时位置
                bool bl = FileHelper.Copy(file, tempFile, true);
                if (bl)
                {
                    var relativePath = Path.GetRelativePath(basePath, tempFile);
                    // The entry is named after the copy, so it sits next to the original's path
                    // inside the archive.
                    tempArchive.CreateEntryFromFile(tempFile, relativePath);
                    return tempFile;
                }
            }
            catch (Exception ex)
            {
                NLogHelper.LogError(file + "压缩过程中出现错误: Copy文件压缩失败", ex);

            }

            // null tells the caller that no copy was zipped and nothing needs deleting.
            return null;
        }


        #region 系统日志下载

        public bool IsDownLoadingSysLog
        {
            get { return _isdownLoadingSysLog; }
            set { SetProperty(ref _isdownLoadingSysLog, value); }
        }

        public int DownLoadingSysPercent
        {
            get { return _downLoadingSysPercent; }
            set { SetProperty(ref _downLoadingSysPercent, value); }
        }

        public string LogPath
        {
            get { return _logPath; }
            set
            {
                // The configured path is saved only when the value actually changes.
                if (SetProperty(ref _logPath, value))
                {
                    CommonConfigSp.GetInstance().UpdateLogPath(value);
                }
            }
        }

        public string SysLogFullPath
        {
            get { return _syslogFullPath; }
            set { SetProperty(ref _syslogFullPath, value); }
        }

        /// <summary>
        /// Each access builds a new command object.
        /// </summary>
        public DelegateCommand<DeviceModel> DeviceSysLogDownLoadCommand => new DelegateCommand<DeviceModel>(OnDeviceSysLogDownLoadCommand, arg => true);

        private void OnDeviceSysLogDownLoadCommand(DeviceModel device)
        {
            LogService.Instance.SetDeviceModel(CurrentDeviceModel);
            string path = this.LogPath;
            NLogHelper.LogDebug("开始下载系统日志：" + path);
            this.IsDownLoadingSysLog = true;
            this.DownLoadingSysPercent = 0;
            string logPath = string.Empty;
            // The callback runs when the device answers. Without a path in the response, logPath
            // stays empty and is passed on as is.
            LogService.Instance.GetSysLogFtpPath((res) =>{
                 FtpFileModel model = new FtpFileModel();
                 model.LocalFilePath = path;
                 if (res.IsSuccess && res.Data != null && !string.IsNullOrEmpty(res.Data.Path))
                 {
                     logPath = res.Data.Path;
                 }
                 model.ServerFilePath = logPath;
                 Action<FtpTransferProgressEventArgs> progressAction = (progress) =>
                 {
                     try
                     {
                         // Exceptions from the progress update are logged and not rethrown, so
                         // they never reach the transfer.
                         this.DownLoadingSysPercent = progress.PercentComplete;
                     }
                     catch (Exception ex)
                     {
                         NLogHelper.LogDebug(ex.Message, "DownLoadingSysPercent");
                     }
                 };
                 var result = LogService.Instance.DownLoad(path, logPath, progressAction);
                 string message = result.Message;
                 if (result.Result)
                 {
                     // The bar is forced to 100 on success because the last progress event may
                     // report less.
                     DownLoadingSysPercent = 100;
                     var resultStr = result.Path;
                     OpenDownloadFolder(resultStr);
                     message = Core.CommonConfig.App.Rsm.Language.Main.Main_Logs;
                 }
                 // The flag is cleared on success and failure alike, which re-enables the button
                 // and unblocks CheckClosing.
                 this.IsDownLoadingSysLog = false;
             });
        }
      
        #endregion

        #region 上位机日志下载

        public bool IsDownLoadingViplexExpressLog
        {
            get { return _isdownLoadingViplexExpressLog; }
            set { SetProperty(ref _isdownLoadingViplexExpressLog, value); }
        }

        public int DownLoadingViplexExpressPercent
        {
            get { return _downLoadingViplexExpressPercent; }
            set { SetProperty(ref _downLoadingViplexExpressPercent, value); }
        }

        public string ViplexExpressLogFullPath
        {
            get { return _ViplexExpresslogFullPath; }
            set { SetProperty(ref _ViplexExpresslogFullPath, value); }
        }

        public DelegateCommand<DeviceModel> ViplexExpressLogDownLoadCommand => new DelegateCommand<DeviceModel>(OnViplexExpressLogDownLoadCommand, arg => true);

        private async void OnViplexExpressLogDownLoadCommand(DeviceModel device)
        {
            NLogHelper.LogDebug("下载上位机日志：" + LogPath);
            this.IsDownLoadingViplexExpressLog = true;
            this.DownLoadingViplexExpressPercent = 0;

            string logFolder = CommonFolderHelper.LogFilesFolder;
            // The timestamp is to the second, so two exports in the same second share a name. The
            // earlier file is then nested into the later one by the step below.
            ViplexExpressLogFullPath = Path.Combine(LogPath, CommonAppConfig.DefaultAppDataFolderName + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".zip");

            try
            {
                // Unlike the static helper, these temp files are placed in the user's temp folder.
                string tempZipPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetRandomFileName());

                NLogHelper.LogDebug("临时文件目录：" + tempZipPath);

                if (File.Exists(tempZipPath))
                {
                    File.Delete(tempZipPath);
                }

                NLogHelper.LogDebug("下载上位机日志,复制文件，临时文件路径：" + tempZipPath);

                var tempFileList = new List<string>();
                if (Directory.Exists(logFolder))
                {
                    string[] files = Directory.GetFiles(logFolder, "*", SearchOption.AllDirectories);
                    // When the folder holds no files the loop body never runs, so totalFiles is
                    // never used as a zero divisor.
                    int totalFiles = files.Length;
                    int processedFiles = 0;

                    using (var tempArchive = System.IO.Compression.ZipFile.Open(tempZipPath, System.IO.Compression.ZipArchiveMode.Create))
                    {
                        foreach (string file in files)
                        {
                            string basePath = Directory.GetParent(logFolder)?.FullName ?? logFolder;
                            try
                            {
                                var relativePath = Path.GetRelativePath(basePath, file);
                                tempArchive.CreateEntryFromFile(file, relativePath);

                                NLogHelper.LogDebug("下载上位机日志,复制文件， " + file + "到临时压缩文件" + relativePath);

                                // The short await lets the dispatcher redraw the progress bar
                                // between files. It also adds about 5 ms per file, so 200 files
                                // cost at least a second.
                                await Task.Delay(5);

                                processedFiles = ++processedFiles;
                                // The first pass fills 0–40% of the bar. With 5 of 20 files done,
                                // 5/20 × 0.4 × 100 = 10.
                                DownLoadingViplexExpressPercent = (int)(((double)processedFiles / totalFiles) * 0.4 * 100);
                                NLogHelper.LogDebug($"下载上位机日志,复制文件，压缩进度: {DownLoadingViplexExpressPercent}%");
                            }
                            catch (Exception ex)
                            {
                                //重试
                                NLogHelper.LogDebug("下载上位机日志,复制文件异常重试，" + file + "压缩过程中出现错误: ");
                                // A retried file counts toward progress whether or not the copy
                                // succeeded, so the bar still reaches 40%.
                                var tempFile = CopyFileAndZip(file, basePath, tempArchive);
                                if (!string.IsNullOrEmpty(tempFile))
                                {
                                    tempFileList.Add(tempFile);
                                }

                                await Task.Delay(5);

                                processedFiles = ++processedFiles;
                                DownLoadingViplexExpressPercent = (int)(((double)processedFiles / totalFiles) * 0.4 * 100);
                                NLogHelper.LogDebug($"下载上位机日志,复制文件异常重试，进度: {DownLoadingViplexExpressPercent}%");
                            }
                        }
                    }

                    NLogHelper.LogDebug($"下载上位机日志,复制文件，完成{tempZipPath}，文件大小: {new FileInfo(tempZipPath).Length / 1024 / 1024:F2}MB");
                }
                else
                {
                    NLogHelper.LogInfo("日志文件路径不存在 " + logFolder);
                    IsDownLoadingViplexExpressLog = false;
                    // A missing log folder ends the export with an error result and writes no zip.
                    ResultBox.Instance.ShowResult(Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource("Device_RightItemLogLoadFail"), ResultType.Error, 3);
                    return;
                }

                if (tempFileList.Count > 0)
                {
                    foreach (var tempFile in tempFileList)
                    {
                        FileHelper.TryDeleteFile(tempFile);
                    }
                }

                string tempFinalZipPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetRandomFileName());

                if (File.Exists(tempFinalZipPath))
                {
                    File.Delete(tempFinalZipPath);
                }

                NLogHelper.LogDebug("下载上位机日志，压缩文件，到：" + tempFinalZipPath);
                // The same two-pass rewrite as CompressFilesAndCombine, here with progress
                // reporting.
                using (var tempArchive = System.IO.Compression.ZipFile.Open(tempFinalZipPath, System.IO.Compression.ZipArchiveMode.Create))
                {
                    using (var tempZipStream = File.OpenRead(tempZipPath))
                    using (var tempReadArchive = new System.IO.Compression.ZipArchive(tempZipStream, System.IO.Compression.ZipArchiveMode.Read))
                    {
                        int totalEntries = tempReadArchive.Entries.Count;
                        int processedEntries = 0;

                        foreach (var entry in tempReadArchive.Entries)
                        {
                            using (var entryStream = entry.Open())
                            using (var destStream = tempArchive.CreateEntry(entry.FullName).Open())
                            {
                                entryStream.CopyTo(destStream);
                            }

                            await Task.Delay(5);

                            processedEntries = ++processedEntries;
                            // The second pass fills the remaining 40–100%. With 3 of 12 entries
                            // copied, 3/12 × 0.6 × 100 = 15, plus 40 gives 55. An empty archive
                            // skips the loop, so the division never runs with zero entries.
                            DownLoadingViplexExpressPercent = (int)(((double)processedEntries / totalEntries) * 0.6 * 100) + 40;
                            NLogHelper.LogDebug($"下载上位机日志，压缩文件，进度: {DownLoadingViplexExpressPercent}%");
                        }
                    }

                    if (File.Exists(ViplexExpressLogFullPath))
                    {
                        var fileName = System.IO.Path.GetFileName(ViplexExpressLogFullPath);
                        tempArchive.CreateEntryFromFile(ViplexExpressLogFullPath, fileName);
                        NLogHelper.LogDebug("下载上位机日志，压缩文件，文件 " + fileName + " 到最终压缩文件");
                    }
                }

                // The old file was already copied into the new archive above, so deleting it here
                // loses nothing.
                if (File.Exists(ViplexExpressLogFullPath))
                {
                    File.Delete(ViplexExpressLogFullPath);
                    NLogHelper.LogDebug("下载上位机日志，已删除原始文件 " + ViplexExpressLogFullPath);
                }

                File.Move(tempFinalZipPath, ViplexExpressLogFullPath);
                NLogHelper.LogDebug("下载上位机日志，已将临时最终压缩文件重命名为 " + ViplexExpressLogFullPath);

                File.Delete(tempZipPath);
                NLogHelper.LogDebug("下载上位机日志，已删除临时压缩文件 " + tempZipPath);

                // Progress is set to 100 explicitly because the integer casts can leave the last
                // step below it.
                this.DownLoadingViplexExpressPercent = 100;
                IsDownLoadingViplexExpressLog = false;
                ResultBox.Instance.ShowResult(Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource("Device_RightItemLogLoadSuccess"), ResultType.Success, 3);
            }
            catch (Exception ex)
            {
                NLogHelper.LogDebug("下载上位机日志，压缩过程中出现错误: " + ex.Message);
                IsDownLoadingViplexExpressLog = false;
                ResultBox.Instance.ShowResult(Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource("Device_RightItemLogLoadFail"), ResultType.Error, 3);
            }
        }
        #endregion

        /// <summary>
        /// 校验关闭
        /// </summary>
        public bool CheckClosing()
        {
            var isClosing = true;
            // Closing is allowed by default. The dialog appears only while one of the three
            // downloads runs.
            if (IsDownLoadingSoftLog || IsDownLoadingSysLog || IsDownLoadingViplexExpressLog)
            {
                // ShowDialog blocks until the user answers, so the callback has set isClosing
                // before it is returned.
                ShowDialogWindow(DialogType.NotifyReboot, Base.Utils.Helper.ResourceDictionaryManager.GetResource("Debugging_ensureclose"), "", () =>
                {
                    isClosing = true;
                }, () =>
                {
                    isClosing = false;
                });
            }
            return isClosing;
        }

        private void ShowDialogWindow(DialogType dialogType, string content = "", string contentTip = "", Action confirmCallback = null, Action cancelCallback = null)
        {
            var dialog = new DialogWindow(true); 
            // If the dialog's DataContext is not a DialogBoxViewModel, nothing is shown and no
            // callback runs.
            if (dialog.DataContext is DialogBoxViewModel viewModel)
            {
                viewModel.SetDialogType(dialogType);
                if (string.IsNullOrEmpty(content))
                {
                    // An empty content falls back to the generic warning text.
                    content = Base.Utils.Helper.ResourceDictionaryManager.GetResource("ScreenCtl_CommonWarning");
                }
                viewModel.Content = content;
                viewModel.ContentTip = contentTip;
                viewModel.TipsVisibility = Visibility.Visible;
                viewModel.CancelCallback = cancelCallback;
                viewModel.ConfirmCallback = confirmCallback;
                dialog.ShowDialog();
            }
        }

        /// <summary>
        /// 打开下载文件夹
        /// </summary>
        private void OpenDownloadFolder(string foldPath)
        {
            try
            {
                // 验证文件路径
                if (!string.IsNullOrEmpty(foldPath) && File.Exists(foldPath))
                {
                    // 使用 Process.Start 打开文件夹
                    var startInfo = new System.Diagnostics.ProcessStartInfo
                    {
                        FileName = "C:\\Windows\\explorer.exe",
                        Arguments = $"/select,\"{foldPath}\"",
                        UseShellExecute = true
                    };
                    // /select opens the folder with the file highlighted. The path is quoted so
                    // spaces survive, and the call is made only for an existing file.
                    System.Diagnostics.Process.Start(startInfo);
                }
                else
                {
                    NLogHelper.LogDebug("文件路径无效或文件不存在！");
                }
            }
            catch (Exception ex)
            {
                NLogHelper.LogDebug("无法打开文件夹：" + ex.Message);
            }
        }

        /// <summary>
        /// 打开下载文件夹
        /// </summary>
        public ICommand OpenFolderCommand => new DelegateCommand<object>(OnOpenFolder, arg => true);
        public void OnOpenFolder(object obj)
        {
            // Each OpenFolder command opens the location of one of the three downloaded files.
            OpenDownloadFolder(SysLogFullPath);
        }

        public ICommand OpenFolderCommand2 => new DelegateCommand<object>(OnOpenFolder2, arg => true);
        public void OnOpenFolder2(object obj)
        {
            OpenDownloadFolder(SoftLogFullPath);
        }

        public ICommand OpenFolderCommand3 => new DelegateCommand<object>(OnOpenFolder3, arg => true);
        public void OnOpenFolder3(object obj)
        {
            OpenDownloadFolder(ViplexExpressLogFullPath);
        }

        public DelegateCommand<DeviceModel> DebugADBCommand => new DelegateCommand<DeviceModel>(OnDebugADBCommand, arg => true);


        private void OnDebugADBCommand(DeviceModel device)
        {
            // The checkbox binding has already toggled IsDebugADBChecked, so the new value is what
            // gets sent.
            SetADBState(IsDebugADBChecked);
        }

        private Task<bool> GetADBState()
        {
            var tcs = new TaskCompletionSource<bool>();
            ToolsService.Instance.GetADBStateInfo((ResultData<ADBModel> result) =>
            {
                // The box is cleared first, so a failed read or an unknown value leaves it
                // unchecked.
                IsDebugADBChecked = false;
                if (result != null && result.IsSuccess && result.Data != null)
                {
                    NLogHelper.LogDebug("回读ADB成功！");
                    if (result.Data.Value == ADBModel.USB_UNAVAILABLE)
                    {
                        IsDebugADBChecked = false;
                    }
                    else if (result.Data.Value == ADBModel.USB_AVAILABLE)
                    {
                        IsDebugADBChecked = true;
                    }
                    else
                    {
                        // Any value other than the two known states is logged and leaves the box
                        // unchecked.
                        NLogHelper.LogError($"ADB数据异常！Value={result.Data.Value}");
                    }
                }
                else
                {
                    NLogHelper.LogError("回读ADB失败！");
                }
            });
            return tcs.Task;
        }

        /// <summary>
        /// Bridges the callback-based service call to a Task. The task completes once the callback
        /// runs, with true only when the result is non-null and reports success.
        /// </summary>
        private Task<bool> SetADBState(bool isDebugADBChecked)
        {
            var tcs = new TaskCompletionSource<bool>();

            ADBModel param = new ADBModel();
            param.Value = isDebugADBChecked
                ? ADBModel.USB_AVAILABLE
                : ADBModel.USB_UNAVAILABLE;
            ToolsService.Instance.SetADBStateInfo(param, result =>
            {
                // A null result is treated as a failure, so the tracking and the message below
                // always run once per callback.
                var isSuccess = result != null && result.IsSuccess;
                // Records the outcome under the enable or disable type, chosen by the requested
                // state rather than the device's actual state.
                TrackDebugSwitchResult(
                    SettingsOperationType.EnableAdb,
                    SettingsOperationType.DisableAdb,
                    isDebugADBChecked,
                    isSuccess);

                if (!isSuccess)
                {
                    NLogHelper.LogError("设置ADB开关状态失败！");
                    ResultBox.Instance.ShowResult(
                        ResourceDictionaryManager.GetResource("Debug_SetFailedTip"),
                        Common.Enum.ResultType.failed, 3);
                    tcs.SetResult(false);
                    return;
                }

                NLogHelper.LogDebug($"设置ADB开关状态成功");
                ResultBox.Instance.ShowResult(
                    ResourceDictionaryManager.GetResource("Debug_SetSuccessTip"),
                    Common.Enum.ResultType.success, 3);
                tcs.SetResult(true);
            });

            return tcs.Task;
        }

        /// <summary>
        /// 命令处理-Debug485
        /// </summary>
        public DelegateCommand<DeviceModel> Debug485Command
        {
            get
            {
                // A new command object is built on every get, and it is always executable.
                return new DelegateCommand<DeviceModel>(OnDebug485Command, 
                    (args) => 
                    {
                        return true;
                    });
            }
        }

        private void OnDebug485Command(DeviceModel device)
        {
            // The switch's already toggled value is sent as the requested state. The returned task
            // is not awaited, so the outcome is reported only through the result box and the log.
            Set485State(IsDebug485Checked);
        }

        private Task<bool> Get485State()
        {
            var tcs = new TaskCompletionSource<bool>();

            ToolsService.Instance.GetSerial485StateInfo(result =>
            {
                // The switch is set to checked before the reply is parsed, so a failed read, a
                // null reply or an unknown value leaves it showing as enabled.
                IsDebug485Checked = true;
                if (result != null && result.IsSuccess && result.Data != null)
                {
                    NLogHelper.LogDebug($"回读485串口成功！");
                    if (result.Data.Value == Serial485Model.SERIAL_485_ENABLE)
                    {
                        IsDebug485Checked = true;
                    }
                    else if (result.Data.Value == Serial485Model.SERIAL_485_DISABLE)
                    {
                        IsDebug485Checked = false;
                    }
                    else
                    {
                        NLogHelper.LogError($"485串口数据异常！Value={result.Data.Value}");
                    }
                }
                else
                {
                    NLogHelper.LogError($"回读485串口失败！");
                }
            });

            return tcs.Task;
        }

        /// <summary>
        /// Same pattern as SetADBState: the task finishes with the success flag, and the result is
        /// tracked under the advanced switch types.
        /// </summary>
        private Task<bool> Set485State(bool isDebug485Checked)
        {
            var tcs = new TaskCompletionSource<bool>();

            Serial485Model param = new Serial485Model();
            param.Value = isDebug485Checked ? Serial485Model.SERIAL_485_ENABLE : Serial485Model.SERIAL_485_DISABLE;
            ToolsService.Instance.SetSerial485StateInfo(param, result =>
            {
                var isSuccess = result != null && result.IsSuccess;
                TrackDebugSwitchResult(
                    SettingsOperationType.Enable485,
                    SettingsOperationType.Disable485,
                    isDebug485Checked,
                    isSuccess);

                if (!isSuccess)
                {
                    NLogHelper.LogError("设置485串口状态失败！");
                    ResultBox.Instance.ShowResult(
                        ResourceDictionaryManager.GetResource("Debug_SetFailedTip"),
                        Common.Enum.ResultType.failed, 3);
                    tcs.SetResult(false);
                    return;
                }
                else
                {
                    NLogHelper.LogDebug($"设置485串口状态成功");
                    ResultBox.Instance.ShowResult(
                        ResourceDictionaryManager.GetResource("Debug_SetSuccessTip"),
                        Common.Enum.ResultType.success, 3);
                    tcs.SetResult(true);
                }
            });

            return tcs.Task;
        }

        public bool PlayServiceEnable
        {
            get => _playServiceEnable;
            set => SetProperty(ref _playServiceEnable, value, true);
        }
        /// <summary>
        /// 命令处理-DebugPlayService
        /// </summary>
        public DelegateCommand<DeviceModel> DebugPlayServiceCommand
        {
            get
            {
                return new DelegateCommand<DeviceModel>(OnDebugPlayServiceCommand, 
                    (args) => 
                    {
                        return true;
                    });
            }
        }

        /// <summary>
        /// The checkbox binding has already changed IsDebugPlayServiceChecked when the command
        /// runs, so its new value decides whether to start or stop.
        /// </summary>
        private void OnDebugPlayServiceCommand(DeviceModel device)
        {
            if (IsDebugPlayServiceChecked)
            {
                StartPlayService();
            }
            else
            {
                StopPlayService();
            }
        }

        private Task<bool> GetPlayServiceState()
        {
            var tcs = new TaskCompletionSource<bool>();

            ToolsService.Instance.GetPlayServiceStateInfo(result =>
            {
                // The switch starts as checked before parsing, so a failed read, non-list data or
                // a missing entry leaves it showing as started.
                IsDebugPlayServiceChecked = true;
                if (result != null && result.IsSuccess && result.Data != null)
                {
                    NLogHelper.LogDebug($"回读PlayService状态成功！");
                    if (result.Data is PlayServiceListModel playServiceList)
                    {
                        // Only the entry whose name equals PLAYSERVICE_NAME counts. Other services
                        // in the list are ignored, and if the name is absent the switch keeps its
                        // default.
                        var playServiceInfo = playServiceList.ServiceInfos.FirstOrDefault(s => s.ServiceName == PlayServiceSetModel.PLAYSERVICE_NAME);
                        if (playServiceInfo != null)
                        {
                            NLogHelper.LogDebug($"playServiceInfo.State = {playServiceInfo.State}");
                            // Any state other than SERVICE_STATE_START, including unknown ones,
                            // shows the switch as off.
                            IsDebugPlayServiceChecked = playServiceInfo.State == ServiceModel.SERVICE_STATE_START ? true : false;
                        }
                    }
                    else
                    {
                        NLogHelper.LogError($"PlayService数据异常！Data is Not PlayServiceListModel");
                    }
                }
                else
                {
                    NLogHelper.LogError($"回读PlayService状态失败！");
                }
            });

            return tcs.Task;
        }

        /// <summary>
        /// The enable flag is fixed to true here and false in StopPlayService, so a start is always
        /// tracked as EnablePlayService whatever the outcome.
        /// </summary>
        private Task<bool> StartPlayService()
        {
            var tcs = new TaskCompletionSource<bool>();

            PlayServiceSetModel param = new PlayServiceSetModel();
            param.ServiceName = PlayServiceSetModel.PLAYSERVICE_NAME;
            ToolsService.Instance.StartPlayServiceStateInfo(param, result =>
            {
                var isSuccess = result != null && result.IsSuccess;
                TrackDebugSwitchResult(
                    SettingsOperationType.EnablePlayService,
                    SettingsOperationType.DisablePlayService,
                    true,
                    isSuccess);

                if (!isSuccess)
                {
                    NLogHelper.LogError("开启PlayService失败！");
                    ResultBox.Instance.ShowResult(
                        ResourceDictionaryManager.GetResource("Debug_SetFailedTip"),
                        Common.Enum.ResultType.failed, 3);
                    tcs.SetResult(false);
                    return;
                }
                NLogHelper.LogDebug($"开启PlayService成功");
                ResultBox.Instance.ShowResult(
                    ResourceDictionaryManager.GetResource("Debug_SetSuccessTip"),
                    Common.Enum.ResultType.success, 3);
                tcs.SetResult(true);
            });

            return tcs.Task;
        }

        private Task<bool> StopPlayService()
        {
            var tcs = new TaskCompletionSource<bool>();

            PlayServiceSetModel param = new PlayServiceSetModel();
            param.ServiceName = PlayServiceSetModel.PLAYSERVICE_NAME;
            ToolsService.Instance.StopPlayServiceStateInfo(param, result =>
            {
                var isSuccess = result != null && result.IsSuccess;
                TrackDebugSwitchResult(
                    SettingsOperationType.EnablePlayService,
                    SettingsOperationType.DisablePlayService,
                    false,
                    isSuccess);

                if (!isSuccess)
                {
                    NLogHelper.LogError("停止PlayService失败！");
                    ResultBox.Instance.ShowResult(
                        ResourceDictionaryManager.GetResource("Debug_SetFailedTip"),
                        Common.Enum.ResultType.failed, 3);
                    tcs.SetResult(false);
                    return;
                }
                NLogHelper.LogDebug($"停止PlayService成功");
                ResultBox.Instance.ShowResult(
                    ResourceDictionaryManager.GetResource("Debug_SetSuccessTip"),
                    Common.Enum.ResultType.success, 3);
                tcs.SetResult(true);
            });

            return tcs.Task;
        }

        /// <summary>
        /// Picks the operation type from the requested direction and tags it with a success or
        /// failure label. It is static, so it reads no view-model state.
        /// </summary>
        private static void TrackDebugSwitchResult(
            SettingsOperationType enableType,
            SettingsOperationType disableType,
            bool enable,
            bool isSuccess)
        {
            SettingsTrackingHelper.Track(
                enable ? enableType : disableType,
                isSuccess ? "成功" : "失败");
        }

        public string PartialRefresh
        {
            get
            {
                return partialRefresh;
            }
            set
            {
                SetProperty(ref partialRefresh, value, true);
            }
        }

        /// <summary>
        /// Does nothing unless the current device is online, including when no device is selected.
        /// </summary>
        public void UpdataPorgramList()
        {
            // 判断是否在线
            if (CurrentDeviceModel?.Status != DeviceStatus.OnlineLogged)
            {
                return;
            }

            // Any failure at the outer or inner level falls through to the error box below. The
            // early returns cover only success and the empty-list case.
            PartialUpdateService.Instance.GetPartialUpdate(result =>
            {
                if (result != null && result.IsSuccess)
                {
                    JtFileInfo jtFileInfo = result.Data;
                    if (jtFileInfo != null && jtFileInfo.IsSuccess)
                    {
                        // 将文件列表转换为逗号链接的字符串
                        if (jtFileInfo.FileNames.Length == 0)
                        {
                            // An empty list returns without touching PartialRefresh, so the
                            // previously shown text stays and no error is shown.
                            return;
                        }
                        // Sorting gives a stable display order. For example, files "b" and "a"
                        // display as "a、b".
                        var files = jtFileInfo.FileNames.Order();
                        PartialRefresh = string.Join("、", files);
                        NLogHelper.LogDebug("获取到更新文件列表：" + PartialRefresh);
                        return;
                    }
                }
                ResultBox.Instance.ShowResult(
                    ResourceDictionaryManager.GetResource("Control_ReadErrorState"),
                    Common.Enum.ResultType.failed, 3);
                NLogHelper.LogDebug("回读失败：读取局部更新失败");
            });
        }

        /// <summary>
        /// Always executable. It only navigates back to the workbench home view and changes no
        /// device state.
        /// </summary>
        public ICommand RevertMainCommand => new DelegateCommand<object>(
            OnRevertMain, _ => true);
        
        private void OnRevertMain(object obj)
        {
            RouterManager.Instance.MainBasePageRouter.NavigateTo(
            MainBasePageRouterName.WorkbenchHomeView);
        }

        /// <summary>
        /// Returns false and leaves folderPath empty when the user cancels or the dialog returns a
        /// blank name, so callers only check the return value.
        /// </summary>
        private bool TryPickLogSaveFolder(out string folderPath)
        {
            folderPath = "";
            CommonOpenFileDialog openFileDialog = new CommonOpenFileDialog
            {
                IsFolderPicker = true,
                Multiselect = false,
                Title = ResourceDictionaryManager.GetResource("SavePath"),
            };

            // The dialog opens at the last saved log folder only while it still exists, and falls
            // back to the desktop otherwise.
            if (!string.IsNullOrEmpty(LogPath) && Directory.Exists(LogPath))
            {
                openFileDialog.InitialDirectory = LogPath;
            }
            else
            {
                openFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            }

            if (openFileDialog.ShowDialog() != CommonFileDialogResult.Ok)
            {
                NLogHelper.LogInfo(LogModuleType.FourG, "[LogDownloadTrace] 用户取消选择保存路径");
                return false;
            }

            // The name is trimmed and null is turned into an empty string, so a whitespace-only
            // result is rejected as empty below.
            folderPath = (openFileDialog.FileName ?? string.Empty).Trim();
            if (string.IsNullOrEmpty(folderPath))
            {
                NLogHelper.LogWarn(LogModuleType.FourG, "[LogDownloadTrace] 文件夹选择结果为空");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns null on cancel or an invalid path. LogPath is only overwritten, and tracked,
        /// after the folder is confirmed to exist.
        /// </summary>
        private string SelectLogSavePath()
        {
            if (!TryPickLogSaveFolder(out string newPath))
            {
                return null;
            }

            // 验证选择的路径是否存在
            if (!Directory.Exists(newPath))
            {
                NLogHelper.LogError(LogModuleType.FourG, "选择的保存路径无效: " + newPath);
                return null;
            }
            // Storing the path here makes it the initial folder the next time the picker opens.
            LogPath = newPath;
            // 埋点 - 日志保存路径设置
            SettingsTrackingHelper.Track(SettingsOperationType.LogPathModify, newPath);

            return newPath;
        }

        /// <summary>
        /// 命令处理-DeviceSysLogDownLoad2
        /// 设备系统日志下载
        /// </summary>
        public DelegateCommand<DeviceModel> DeviceSysLogDownLoad2Command
        {
            get
            {
                return new DelegateCommand<DeviceModel>(OnDeviceSysLogDownLoad2Command, 
                    (args) => 
                    {
                        return true;
                    });
            }
        }

        private void OnDeviceSysLogDownLoad2Command(DeviceModel device)
        {
            // This is a click trace. It records the enabled flags as they were at the moment of
            // the click, which helps explain later aborted or missing tasks.
            NLogHelper.LogInfo(LogModuleType.BigLogupload,
                $"{LogDownloadTraceTag} 点击系统日志下载 deviceSn={device?.Sn ?? CurrentDeviceModel?.Sn} enabled={IsSystemLogDownloadEnabled} IsDownLoadSysLog={IsDownLoadSysLog} ValidDevice={ValidDevice} IsSupport={IsSupport}");
            if (!TryPickLogSaveFolder(out string selectedPath))
            {
                return;
            }
            NLogHelper.LogInfo(LogModuleType.BigLogupload, "[LogDownloadTrace] 系统日志已选路径 path=" + selectedPath + " 等待ApplicationIdle入队");
            // Queuing waits until the dispatcher is idle, so the folder dialog has finished
            // closing before the task is added and the task center opens.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
            {
                // The device and the folder are checked again here because this runs later, at
                // idle priority, and the current device may have changed or the folder may have
                // been removed since it was picked. When the check fails, nothing is queued and
                // the task center is not shown.
                if (CurrentDeviceModel == null || string.IsNullOrEmpty(selectedPath) || !Directory.Exists(selectedPath))
                {
                    NLogHelper.LogWarn(LogModuleType.BigLogupload,
                        $"{LogDownloadTraceTag} 系统日志入队中止 deviceNull={CurrentDeviceModel == null} path={selectedPath} pathExists={!string.IsNullOrEmpty(selectedPath) && Directory.Exists(selectedPath)} currentDeviceSn={CurrentDeviceModel?.Sn}");
                    return;
                }
                LogPath = selectedPath;
                var task = new CustomTask(null)
                {
                    TaskId = Guid.NewGuid().ToString(),
                    TaskType = TaskType.Download,
                    TaskTime = DateTime.Now,
                    DeviceSn = CurrentDeviceModel.Sn,
                    DeviceName = CurrentDeviceModel.AliasName,
                    TaskName = ResourceDictionaryManager.GetResource("TaskCenter_Type_SystemLog")
                };
                // An empty file name is passed, so the download side decides the name for the
                // system log.
                task.TaskContent = iJsonConvert.SerializeObject(new DownloadModel
                {
                    DownloadType = DownloadType.SystemLog,
                    FileFolder = selectedPath,
                    FileName = ""
                }, Formatting.Indented);
                task.TaskStatus = CustomTaskStatus.Waiting;
                NLogHelper.LogInfo(LogModuleType.BigLogupload,
                    $"{LogDownloadTraceTag} 系统日志入队 taskId={task.TaskId} deviceSn={task.DeviceSn} path={selectedPath}");
                DownloadTaskManager.GetInstance().AddTask(task);
                // The task is added to the manager first. Only then is the message sent that opens
                // the task center on its download tab, so the new entry is already there when the
                // tab shows.
                global::Base.MessageCenter.MessageCenter.Instance.Publish(this,
                    new global::Base.MessageCenter.MessageEventArgs("DownLoadTaskCenterShowMessage", TableItemIndex.Download, null, null, null),
                    DispatcherPriority.DataBind);
            }));
        }

        public DelegateCommand<DeviceModel> DeviceRunningLogDownLoadCommand
        {
            get
            {
                // Every time this property is read, it returns a new command instance. Its
                // can-execute check always returns true.
                return new DelegateCommand<DeviceModel>(OnDeviceRunningLogDownLoadCommand, args => true);
            }
        }

        private void OnDeviceRunningLogDownLoadCommand(DeviceModel device)
        {
            NLogHelper.LogInfo(LogModuleType.BigLogupload,
                $"{LogDownloadTraceTag} 点击运行日志下载 deviceSn={device?.Sn ?? CurrentDeviceModel?.Sn} enabled={IsRunningLogDownloadEnabled} IsDownLoadRunningLog={IsDownLoadRunningLog} ValidDevice={ValidDevice} IsSupport={IsSupport}");
            if (!TryPickLogSaveFolder(out string selectedPath))
            {
                return;
            }
            NLogHelper.LogInfo(LogModuleType.BigLogupload, "[LogDownloadTrace] 运行日志已选路径 path=" + selectedPath + " 等待ApplicationIdle入队");
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
            {
                if (CurrentDeviceModel == null || string.IsNullOrEmpty(selectedPath) || !Directory.Exists(selectedPath))
                {
                    NLogHelper.LogWarn(LogModuleType.BigLogupload,
                        $"{LogDownloadTraceTag} 运行日志入队中止 deviceNull={CurrentDeviceModel == null} path={selectedPath} pathExists={!string.IsNullOrEmpty(selectedPath) && Directory.Exists(selectedPath)} currentDeviceSn={CurrentDeviceModel?.Sn}");
                    return;
                }
                LogPath = selectedPath;
                var task = new CustomTask(null)
                {
                    TaskId = Guid.NewGuid().ToString(),
                    TaskType = TaskType.Download,
                    TaskTime = DateTime.Now,
                    DeviceSn = CurrentDeviceModel.Sn,
                    DeviceName = CurrentDeviceModel.AliasName,
                    TaskName = ResourceDictionaryManager.GetResource("TaskCenter_Type_RunningLog")
                };
                task.TaskContent = iJsonConvert.SerializeObject(new DownloadModel
                {
                    DownloadType = DownloadType.RunningLog,
                    FileFolder = selectedPath,
                    FileName = ""
                }, Formatting.Indented);
                task.TaskStatus = CustomTaskStatus.Waiting;
                NLogHelper.LogInfo(LogModuleType.BigLogupload,
                    $"{LogDownloadTraceTag} 运行日志入队 taskId={task.TaskId} deviceSn={task.DeviceSn} path={selectedPath}");
                DownloadTaskManager.GetInstance().AddTask(task);
                global::Base.MessageCenter.MessageCenter.Instance.Publish(this,
                    new global::Base.MessageCenter.MessageEventArgs("DownLoadTaskCenterShowMessage", TableItemIndex.Download, null, null, null),
                    DispatcherPriority.DataBind);
            }));
        }

        public DelegateCommand<DeviceModel> ViplexLogDownLoadCommand
        {
            get
            {
                return new DelegateCommand<DeviceModel>(OnViplexLogDownLoadCommand, args => true);
            }
        }

        private void OnViplexLogDownLoadCommand(DeviceModel device)
        {
            NLogHelper.LogInfo(LogModuleType.BigLogupload,
                $"{LogDownloadTraceTag} 点击上位机日志下载 deviceSn={device?.Sn ?? CurrentDeviceModel?.Sn} enabled={IsViplexLogDownloadEnabled} IsDownLoadViplexLog={IsDownLoadViplexLog} deviceVisible={IsLogPageDeviceVisible}");
            if (!TryPickLogSaveFolder(out string selectedPath))
            {
                return;
            }
            NLogHelper.LogInfo(LogModuleType.BigLogupload, "[LogDownloadTrace] 上位机日志已选路径 path=" + selectedPath + " 等待ApplicationIdle入队");
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
            {
                if (CurrentDeviceModel == null || string.IsNullOrEmpty(selectedPath) || !Directory.Exists(selectedPath))
                {
                    NLogHelper.LogWarn(LogModuleType.BigLogupload,
                        $"{LogDownloadTraceTag} 上位机日志入队中止 deviceNull={CurrentDeviceModel == null} path={selectedPath} pathExists={!string.IsNullOrEmpty(selectedPath) && Directory.Exists(selectedPath)} currentDeviceSn={CurrentDeviceModel?.Sn}");
                    return;
                }
                LogPath = selectedPath;
                var task = new CustomTask(null)
                {
                    TaskId = Guid.NewGuid().ToString(),
                    TaskType = TaskType.Download,
                    TaskTime = DateTime.Now,
                    DeviceSn = CurrentDeviceModel.Sn,
                    DeviceName = CurrentDeviceModel.AliasName,
                    TaskName = ResourceDictionaryManager.GetResource("TaskCenter_Type_ViplexLog")
                };
                // The zip name is built from the app data folder name and the task time in 14
                // digits. For example, a task at 2024-03-05 09:07:02 gives
                // "<folder>_20240305090702.zip". Two tasks created within the same second get the
                // same name.
                string fileName = Config.CommonAppConfig.DefaultAppDataFolderName + "_" + task.TaskTime.ToString("yyyyMMddHHmmss") + ".zip";
                task.TaskContent = iJsonConvert.SerializeObject(new DownloadModel
                {
                    DownloadType = DownloadType.ViplexLog,
                    FileFolder = selectedPath,
                    FileName = fileName
                }, Formatting.Indented);
                task.TaskStatus = CustomTaskStatus.Waiting;
                NLogHelper.LogInfo(LogModuleType.BigLogupload,
                    $"{LogDownloadTraceTag} 上位机日志入队 taskId={task.TaskId} deviceSn={task.DeviceSn} path={selectedPath} fileName={fileName}");
                DownloadTaskManager.GetInstance().AddTask(task);
                global::Base.MessageCenter.MessageCenter.Instance.Publish(this,
                    new global::Base.MessageCenter.MessageEventArgs("DownLoadTaskCenterShowMessage", TableItemIndex.Download, null, null, null),
                    DispatcherPriority.DataBind);
            }));
        }

        public DelegateCommand<DeviceModel> ProgramProtocolDownLoadCommand
        {
            get
            {
                return new DelegateCommand<DeviceModel>(OnProgramProtocolDownLoadCommand, args => true);
            }
        }

        public DelegateCommand<DeviceModel> SelfCheckReportDownLoadCommand
        {
            get
            {
                return new DelegateCommand<DeviceModel>(OnSelfCheckReportDownLoadCommand, args => true);
            }
        }

        public DelegateCommand<DeviceModel> PlayLogDownLoadCommand
        {
            get
            {
                return new DelegateCommand<DeviceModel>(OnPlayLogDownLoadCommand, args => true);
            }
        }

        public DelegateCommand<DeviceModel> FourGLogDownLoadCommand
        {
            get
            {
                // This is the only download command with a real can-execute condition. It is
                // evaluated against the flags when the command is invoked. Because a new command
                // is created on every read, a binding sees flag changes only when it reads the
                // property again.
                return new DelegateCommand<DeviceModel>(OnFourGLogDownLoadCommand, args => IsDownLoadFourGLog && IsSupportFourGLog);
            }
        }

        public DelegateCommand<object> ToggleFourGLogRecordCommand
        {
            get
            {
                // The command argument is ignored, and the command can always run.
                return new DelegateCommand<object>(_ => OnToggleFourGLogRecordCommand(), _ => true);
            }
        }

        public DelegateCommand<DeviceModel> DownloadFourGLogCommand
        {
            get
            {
                return new DelegateCommand<DeviceModel>(OnDownloadFourGLogCommand, args => true);
            }
        }

        /// <summary>
        /// This is an async void handler, so an exception that is not caught here cannot reach the
        /// caller. The try block catches failures from the playback lookup and the folder dialog,
        /// and shows a load-failure box for them. Exceptions inside the deferred action run later
        /// on the dispatcher and are outside this catch.
        /// </summary>
        private async void OnProgramProtocolDownLoadCommand(DeviceModel device)
        {
            try
            {
                NLogHelper.LogInfo("节目协议：开始执行下载命令");
                // The playback lookup needs a current device. Without one, the user sees the same
                // "no playing program" warning that is used when nothing can be downloaded.
                if (CurrentDeviceModel == null)
                {
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("ProgramProtocol_NoPlayingProgram"), ResultType.Warning, 3, null, null);
                    return;
                }
                NLogHelper.LogDebug("节目协议：正在解析设备【" + CurrentDeviceModel.Sn + "】播放状态");
                // Playback is resolved before the folder dialog opens, so the user is not asked
                // for a folder when no program or partial update is available to download.
                var playback = await ProgramProtocolPlaybackResolver.ResolveAsync(CurrentDeviceModel);
                if (!playback.CanDownload)
                {
                    NLogHelper.LogInfo("节目协议：设备【" + CurrentDeviceModel.Sn + "】当前无节目/局部更新可下载，取消下载任务创建");
                    // There is a literal fallback text in case the resource key is missing.
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("ProgramProtocol_NoPlayingProgram") ?? "当前暂无节目播放", ResultType.Warning, 3, null, null);
                    return;
                }
                NLogHelper.LogInfo($"节目协议：设备【{CurrentDeviceModel.Sn}】允许下载，identifier: {playback.Identifier ?? "null"}，仅局部更新: {playback.IsPartialUpdateOnly}");
                if (!TryPickLogSaveFolder(out string selectedPath))
                {
                    return;
                }
                // The identifier and display name are copied into locals so the deferred action
                // uses the playback that was resolved before the dialog. The device is not
                // resolved again.
                string programIdentifier = playback.Identifier;
                string programDisplayName = playback.ProgramDisplayName ?? "";
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
                {
                    // This repeats the idle-time check on the device and folder. Here a failure is
                    // logged as an error, without the detailed trace that the other log types
                    // write.
                    if (CurrentDeviceModel == null || string.IsNullOrEmpty(selectedPath) || !Directory.Exists(selectedPath))
                    {
                        NLogHelper.LogError(LogModuleType.BigLogupload, "选择的保存路径无效: " + selectedPath, null);
                        return;
                    }
                    LogPath = selectedPath;
                    var task = new CustomTask(null)
                    {
                        TaskId = Guid.NewGuid().ToString(),
                        TaskType = TaskType.Download,
                        TaskTime = DateTime.Now,
                        DeviceSn = CurrentDeviceModel.Sn,
                        DeviceName = CurrentDeviceModel.AliasName,
                        TaskName = ResourceDictionaryManager.GetResource("TaskCenter_Type_ProgramProtocol") ?? "节目协议"
                    };
                    task.TaskContent = iJsonConvert.SerializeObject(new DownloadModel
                    {
                        DownloadType = DownloadType.ProgramProtocol,
                        FileFolder = selectedPath,
                        FileName = "",
                        Identifier = programIdentifier
                    }, Formatting.Indented);
                    task.TaskStatus = CustomTaskStatus.Waiting;
                    NLogHelper.LogInfo($"节目协议：创建下载任务，TaskId: {task.TaskId}, 设备SN: {task.DeviceSn}, 设备名称: {task.DeviceName}, 保存路径: {selectedPath}, identifier: {programIdentifier}, 节目名称: {programDisplayName}");
                    DownloadTaskManager.GetInstance().AddTask(task);
                    global::Base.MessageCenter.MessageCenter.Instance.Publish(this,
                        new global::Base.MessageCenter.MessageEventArgs("DownLoadTaskCenterShowMessage", TableItemIndex.Download, null, null, null),
                        DispatcherPriority.DataBind);
                    // This line is written only after the task has been added and the show message
                    // published. If it is missing from the log, one of those steps failed.
                    NLogHelper.LogInfo("节目协议：下载任务已添加到下载中心，TaskId: " + task.TaskId + ", 设备SN: " + task.DeviceSn);
                }));
            }
            catch (Exception ex)
            {
                // The log records the device passed to the command, which can differ from the
                // current device that was used for the lookup.
                NLogHelper.LogError("节目协议：OnProgramProtocolDownLoadCommand异常，设备SN: " + device?.Sn, ex);
                ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Device_RightItemLogLoadFail"), ResultType.Error, 3, null, null);
            }
        }

        /// <summary>
        /// 播放日志：所有前置校验通过后，弹出导出选项弹窗，点击保存后创建下载任务
        /// </summary>
        private void OnPlayLogDownLoadCommand(DeviceModel device)
        {
            try
            {
                NLogHelper.LogInfo($"播放日志：开始执行下载命令，设备SN: {device?.Sn}", nameof(OnPlayLogDownLoadCommand));
                string resourceKey;
                if (!TryValidatePlayLogDevice(out resourceKey))
                {
                    ResultBox.Instance.ShowResult(
                        ResourceDictionaryManager.GetResource(resourceKey),
                        ResultType.Success,
                        3);
                    return;
                }

                // 弹出导出选项弹窗（日期范围、导出格式、保存路径）
                var viewModel = new ViewModel.PlayLogExportViewModel(CurrentDeviceModel);
                var window = new View.PlayLogExportWindow { DataContext = viewModel };
                var dialogResult = window.ShowDialog();
                // A closed dialog and a confirmed dialog with no ExportResult are both treated as
                // a cancel, and no task is created.
                if (dialogResult != true || viewModel.ExportResult == null)
                {
                    NLogHelper.LogInfo($"播放日志：用户取消导出或预检未通过，设备SN: {device?.Sn}", nameof(OnPlayLogDownLoadCommand));
                    return;
                }

                var exportResult = viewModel.ExportResult;

                // The task is built in an idle-priority callback, after pending UI work has run.
                // The selected device or the chosen folder can change before then, so both are
                // checked again inside the callback.
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
                {
                    // A missing device or a deleted folder drops the export silently: it is only
                    // logged and no message is shown.
                    if (CurrentDeviceModel == null ||
                        string.IsNullOrEmpty(exportResult.SaveFolder) ||
                        !Directory.Exists(exportResult.SaveFolder))
                    {
                        NLogHelper.LogError(LogModuleType.Device, $"播放日志：保存路径无效: {exportResult.SaveFolder}");
                        return;
                    }

                    LogPath = exportResult.SaveFolder;
                    // The zip name comes from the alias and the current time. A null alias is
                    // passed as an empty string.
                    var fileName = Brireria.Core.Device.DownLoadLog.PlayLog.PlayLogDownloadService.BuildZipFileName(CurrentDeviceModel.AliasName ?? string.Empty, DateTime.Now);
                    // TaskName is the key that UpdateTaskRunningVisibility matches on, so it must
                    // use the same resource lookup and fallback as the "TaskCenter_Type_PlayLog"
                    // check there. If they differ, the button stays enabled while a task runs.
                    var tasks = new CustomTask
                    {
                        TaskId = Guid.NewGuid().ToString(),
                        TaskType = TaskType.Message,
                        TaskTime = DateTime.Now,
                        DeviceSn = CurrentDeviceModel.Sn,
                        DeviceName = CurrentDeviceModel.AliasName,
                        TaskName = ResourceDictionaryManager.GetResource("TaskCenter_Type_PlayLog") ?? "播放日志",
                        TaskContent = iJsonConvert.SerializeObject(new Brireria.Core.Device.DownLoadLog.DownLoadLog.DownloadModel
                        {
                            DownloadType = Brireria.Core.Device.DownLoadLog.DownLoadLog.DownloadType.PlayLog,
                            FileFolder = exportResult.SaveFolder,
                            FileName = fileName,
                            PlayLogStartDate = exportResult.StartDate,
                            PlayLogEndDate = exportResult.EndDate,
                            PlayLogExportFormat = exportResult.ExportFormat,
                            PlayLogDates = exportResult.DatesInRange,
                            PlayLogBaseUrl = exportResult.BaseUrl
                        }),
                        TaskStatus = CustomTaskStatus.TaskIsStart
                    };

                    NLogHelper.LogInfo($"播放日志：创建下载任务，TaskId: {tasks.TaskId}，设备SN: {tasks.DeviceSn}，保存路径: {exportResult.SaveFolder}，日期数: {exportResult.DatesInRange.Count}", nameof(OnPlayLogDownLoadCommand));
                    DownloadTaskManager.GetInstance().AddTask(tasks);

                    // Publishing this message switches the task center to the download tab, so the
                    // user sees the new task.
                    global::Base.MessageCenter.MessageCenter.Instance.Publish(
                        this,
                        new global::Base.MessageCenter.MessageEventArgs("DownLoadTaskCenterShowMessage", TableItemIndex.DownLoadTask),
                        DispatcherPriority.DataBind
                    );
                }));
            }
            catch (Exception ex)
            {
                NLogHelper.LogError($"播放日志：OnPlayLogDownLoadCommand异常，设备SN: {device?.Sn}", ex);
                ResultBox.Instance.ShowResult(
                    ResourceDictionaryManager.GetResource("Device_RightItemLogLoadFail"),
                    ResultType.Fail,
                    3);
            }
        }

        /// <summary>
        /// The checks run in a fixed order: no device, then charging, then offline, then support. A
        /// charging device gets its own message, not the offline one. The support check runs only
        /// for devices that are neither charging nor offline. resourceKey is empty only when the
        /// method returns true.
        /// </summary>
        private bool TryValidatePlayLogDevice(out string resourceKey)
        {
            resourceKey = string.Empty;

            if (CurrentDeviceModel == null)
            {
                resourceKey = "Device_NotOnline";
                return false;
            }

            if (CurrentDeviceModel.Status == DeviceStatus.Disconnected)
            {
                resourceKey = "Screen_Offline2";
                return false;
            }

            if (CurrentDeviceModel.Status == DeviceStatus.Offline)
            {
                resourceKey = "Device_NotOnline";
                return false;
            }

            if (!DeviceModelExtension.GetIsSupportPlayLog(CurrentDeviceModel) || !IsSupport)
            {
                resourceKey = "PlayLog_DeviceNotSupport";
                return false;
            }

            return true;
        }

        /// <summary>
        /// 自检报告下载
        /// 作用：弹出保存路径选择框并创建下载任务
        /// </summary>
        private async void OnSelfCheckReportDownLoadCommand(DeviceModel device)
        {
            try
            {
                NLogHelper.LogInfo($"自检报告：开始执行下载命令，设备SN: {device?.Sn}", nameof(OnSelfCheckReportDownLoadCommand));
                string selectedPath;
                // Cancelling the folder picker ends the command without a message.
                if (!TryPickLogSaveFolder(out selectedPath))
                {
                    return;
                }
                // Like the play-log export, the task is created at idle priority. The folder and
                // device are checked again inside the callback because they may change before it
                // runs.
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
                {
                    if (CurrentDeviceModel == null || string.IsNullOrEmpty(selectedPath) || !Directory.Exists(selectedPath))
                    {
                        NLogHelper.LogError(LogModuleType.Device, $"选择的保存路径无效: {selectedPath}");
                        return;
                    }

                    LogPath = selectedPath;

                    var tasks = new CustomTask
                    {
                        TaskId = Guid.NewGuid().ToString(),
                        TaskType = TaskType.Message,
                        TaskTime = DateTime.Now,
                        DeviceSn = CurrentDeviceModel.Sn,
                        DeviceName = CurrentDeviceModel.AliasName,
                        TaskName = ResourceDictionaryManager.GetResource("TaskCenter_Type_SelfCheckReport") ?? "自检报告",
                        TaskContent = iJsonConvert.SerializeObject(new Brireria.Core.Device.DownLoadLog.DownLoadLog.DownloadModel
                        {
                            DownloadType = Brireria.Core.Device.DownLoadLog.DownLoadLog.DownloadType.SelfCheckReport, // 自检报告文件下载
                            FileFolder = selectedPath,
                            FileName = ""
                        }),
                        TaskStatus = CustomTaskStatus.TaskIsStart
                    };

                    NLogHelper.LogInfo($"自检报告：创建下载任务，TaskId: {tasks.TaskId}，设备SN: {tasks.DeviceSn}，设备名称: {tasks.DeviceName}，保存路径: {selectedPath}", nameof(OnSelfCheckReportDownLoadCommand));

                    DownloadTaskManager.GetInstance().AddTask(tasks);

                    // 发布消息显示任务中心（自动跳转到下载任务）
                    global::Base.MessageCenter.MessageCenter.Instance.Publish(
                        this,
                        new global::Base.MessageCenter.MessageEventArgs("DownLoadTaskCenterShowMessage", TableItemIndex.DownLoadTask),
                        DispatcherPriority.DataBind
                    );

                    NLogHelper.LogInfo($"自检报告：下载任务已添加到下载中心，TaskId: {tasks.TaskId}，设备SN: {tasks.DeviceSn}", nameof(OnSelfCheckReportDownLoadCommand));
                }));
            }
            catch (Exception ex)
            {
                NLogHelper.LogError($"自检报告：OnSelfCheckReportDownLoadCommand异常，设备SN: {device?.Sn}", ex);
                ResultBox.Instance.ShowResult(
                    ResourceDictionaryManager.GetResource("Device_RightItemLogLoadFail"),
                    ResultType.Fail,
                    3);
            }
        }

        public override void OnLoaded()
        {
            base.OnLoaded();
            // This falls back to the built-in label when the resource lookup returns null.
            var currentPlayingPrefix = ResourceDictionaryManager.GetResource("Debug_CurrentPlay") ?? "当前播放";
            CurrentPlayingProgramName = $"{currentPlayingPrefix}：--";
            
            // 默认禁用节目协议下载
            CanDownloadProgramProtocol = false;
            
            // The protocol name is read only when the device supports the protocol and is online.
            // Otherwise the placeholder set above stays.
            if (IsSupportDownLoadProgramProtocol && CurrentDeviceModel != null && CurrentDeviceModel.Status == DeviceStatus.OnlineLogged)
            {
                // 设备支持节目协议且在线，读取程序名称
                OnRefreshProgramProtocolName(null);
                NLogHelper.LogInfo($"设备 {CurrentDeviceModel?.Sn} 支持节目协议，刷新节目协议名称");
            }
            else
            {
                NLogHelper.LogInfo($"设备 {CurrentDeviceModel?.Sn} 不支持节目协议，不刷新节目协议名称");
            }

            var downloadTaskManager = DownloadTaskManager.GetInstance();
            // Removing the handler before adding it keeps a repeated OnLoaded from subscribing
            // twice, which would run the refresh twice for each status change.
            downloadTaskManager.TaskStatusChanged -= OnTaskStatusChanged;
            downloadTaskManager.TaskStatusChanged += OnTaskStatusChanged;
        }

        public override async void OnUnLoad()
        {
            base.OnUnLoad();
            var downloadTaskManager = DownloadTaskManager.GetInstance();
            // The manager is a singleton, so the handler must be removed here. Otherwise this view
            // model keeps receiving status changes after the view is unloaded.
            downloadTaskManager.TaskStatusChanged -= OnTaskStatusChanged;
            // Stopping the countdown timer on unload keeps it from ticking for a view that is
            // gone.
            StopFourGLogCountdownTimer();
        }

        private void OnTaskStatusChanged(object sender, TaskStatusChangedEventArgs e)
        {
            // Both the manager event and the message-center event lead to the same full
            // recomputation. A single change can therefore refresh the flags more than once.
            UpdateTaskRunningVisibility();
        }

        private void OnTaskCenter_TaskStatusChanged(object sender, global::Base.MessageCenter.MessageEventArgs message)
        {
            UpdateTaskRunningVisibility();
        }

        private void UpdateTaskRunningVisibility()
        {
            if (CurrentDeviceModel == null)
            {
                return;
            }

            var allTasks = DownloadTaskManager.GetInstance().GetAllTasks();
            // A task blocks its button while it is a Message task for this device whose status is
            // neither succeeded nor failed. Tasks are matched by their localized TaskName, so a
            // task created under another language's name is not matched.
            IsDownLoadSysLog = !allTasks.Any(t =>
                t.TaskName == ResourceDictionaryManager.GetResource("TaskCenter_Type_SystemLog") &&
                t.DeviceSn == CurrentDeviceModel.Sn &&
                t.TaskStatus != CustomTaskStatus.TaskIsSucceed && t.TaskStatus != CustomTaskStatus.TaskIsFail &&
                t.TaskType == TaskType.Message);

            IsDownLoadRunningLog = !allTasks.Any(t =>
                t.TaskName == ResourceDictionaryManager.GetResource("TaskCenter_Type_RunningLog") &&
                t.DeviceSn == CurrentDeviceModel.Sn &&
                t.TaskStatus != CustomTaskStatus.TaskIsSucceed && t.TaskStatus != CustomTaskStatus.TaskIsFail &&
                t.TaskType == TaskType.Message);

            IsDownLoadViplexLog = !allTasks.Any(t =>
                t.TaskName == ResourceDictionaryManager.GetResource("TaskCenter_Type_ViplexLog") &&
                t.DeviceSn == CurrentDeviceModel.Sn &&
                t.TaskStatus != CustomTaskStatus.TaskIsSucceed && t.TaskStatus != CustomTaskStatus.TaskIsFail &&
                t.TaskType == TaskType.Message);

            var hasProgramProtocolTask = allTasks.Any(t =>
                t.TaskName == (ResourceDictionaryManager.GetResource("TaskCenter_Type_ProgramProtocol") ?? "节目协议") &&
                t.DeviceSn == CurrentDeviceModel.Sn &&
                t.TaskStatus != CustomTaskStatus.TaskIsSucceed && t.TaskStatus != CustomTaskStatus.TaskIsFail &&
                t.TaskType == TaskType.Message);
            IsDownLoadProgramProtocol = !hasProgramProtocolTask;

            var hasSelfCheckReportTask = allTasks.Any(t =>
                t.TaskName == (ResourceDictionaryManager.GetResource("TaskCenter_Type_SelfCheckReport") ?? "自检报告") &&
                t.DeviceSn == CurrentDeviceModel.Sn &&
                t.TaskStatus != CustomTaskStatus.TaskIsSucceed && t.TaskStatus != CustomTaskStatus.TaskIsFail &&
                t.TaskType == TaskType.Message);
            IsDownLoadSelfCheckReport = !hasSelfCheckReportTask;

            var playLogTaskName = ResourceDictionaryManager.GetResource("TaskCenter_Type_PlayLog") ?? "播放日志";
            var playLogTasks = allTasks.Where(t =>
                t.TaskName == playLogTaskName &&
                t.DeviceSn == CurrentDeviceModel.Sn &&
                t.TaskType == TaskType.Message).ToList();
            var hasActivePlayLogTask = playLogTasks.Any(t =>
                t.TaskStatus != CustomTaskStatus.TaskIsSucceed &&
                t.TaskStatus != CustomTaskStatus.TaskIsFail);
            IsDownLoadPlayLog = !hasActivePlayLogTask;
            IsDownLoadingPlayLog = hasActivePlayLogTask;
            // The shown percent is the highest Progress among this device's unfinished play-log
            // tasks. For example, tasks at 40 and 75 show 75. With no active task it is 0.
            DownLoadingPlayLogPercent = hasActivePlayLogTask
                ? playLogTasks
                    .Where(t => t.TaskStatus != CustomTaskStatus.TaskIsSucceed && t.TaskStatus != CustomTaskStatus.TaskIsFail)
                    .Select(t => t.Progress)
                    .DefaultIfEmpty(0)
                    .Max()
                : 0;

            var fourGLogTaskName = ResourceDictionaryManager.GetResource("TaskCenter_Type_FourGLog") ?? "4G日志";
            var fourGLogTasks = allTasks.Where(t =>
                t.TaskName == fourGLogTaskName &&
                t.DeviceSn == CurrentDeviceModel.Sn &&
                t.TaskType == TaskType.Message).ToList();
            var hasActiveFourGLogTask = fourGLogTasks.Any(t =>
                t.TaskStatus != CustomTaskStatus.TaskIsSucceed && t.TaskStatus != CustomTaskStatus.TaskIsFail);
            var hasCompletedOrFailedTask = fourGLogTasks.Any(t =>
                t.TaskStatus == CustomTaskStatus.TaskIsSucceed || t.TaskStatus == CustomTaskStatus.TaskIsFail);
            
            IsDownLoadFourGLog = !hasActiveFourGLogTask;
            // The download button is hidden and disabled again on every refresh. Nothing in this
            // method turns it back on.
            CanDownloadFourGLog = false;
            IsFourGLogDownloadVisible = false;
            
            // While a 4G log task is active, recording stops only once the task is actually
            // downloading or unzipping. Earlier states leave the countdown running.
            if (hasActiveFourGLogTask)
            {
                var activeTaskCount = fourGLogTasks.Count(t =>
                    t.TaskStatus != CustomTaskStatus.TaskIsSucceed && t.TaskStatus != CustomTaskStatus.TaskIsFail);
                NLogHelper.LogInfo($"4G日志：存在进行中任务，IsDownLoadFourGLog=false，设备SN: {CurrentDeviceModel?.Sn ?? "未知"}，进行中任务数: {activeTaskCount}", nameof(UpdateTaskRunningVisibility));
                // 只有任务真的进入下载/入库阶段（状态3=下载中 或 状态4=解压缩中），才停止记录
                if (fourGLogTasks.Any(t => t.TaskStatus == CustomTaskStatus.TaskIsRunning || t.TaskStatus == CustomTaskStatus.UnzippingFile)
                    && IsRecordingFourGLog)
                {
                    StopFourGLogCountdownTimer();
                    IsRecordingFourGLog = false;
                    FourGLogCountdown = "";
                }
                else if (!IsRecordingFourGLog)
                {
                    FourGLogCountdown = "";
                }
            }
            else if (hasCompletedOrFailedTask)
            {
                NLogHelper.LogDebug($"4G日志：任务已完成或失败，设备SN: {CurrentDeviceModel?.Sn ?? "未知"}，恢复可开始记录");
                IsRecordingFourGLog = false;
                FourGLogCountdown = "";
                _currentFourGLogTaskId = null;
            }

            // The per-task dump is written only when one of the three log buttons is disabled, so
            // logs stay quiet in the normal case.
            if (!IsSystemLogDownloadEnabled || !IsRunningLogDownloadEnabled || !IsViplexLogDownloadEnabled)
            {
                // 入参追踪：打印该设备在下载中心内所有 Message 类型任务的状态，便于判断按钮为何被禁用
                var downloadTasks = allTasks
                    .Where(t => t.DeviceSn == CurrentDeviceModel.Sn && t.TaskType == TaskType.Message)
                    .Select(t => $"{t.TaskName}|{t.TaskId}|{t.TaskStatus}")
                    .ToList();
                NLogHelper.LogInfo(LogModuleType.Device,
                    $"{LogDownloadTraceTag} 按钮状态 deviceSn={CurrentDeviceModel.Sn} sysEnabled={IsSystemLogDownloadEnabled} runningEnabled={IsRunningLogDownloadEnabled} viplexEnabled={IsViplexLogDownloadEnabled} ValidDevice={ValidDevice} IsSupport={IsSupport} downloadTasks=[{string.Join("; ", downloadTasks)}]");
            }

            // The availability bindings are refreshed last, after every flag above has been set.
            RefreshLogAvailabilityBindings();
        }

        public bool IsDownLoadSysLog
        {
            get => _isDownLoadSysLog;
            set
            {
                // The derived "...Enabled" property is raised only when the value actually
                // changes, because SetProperty returns false for an equal value.
                if (SetProperty(ref _isDownLoadSysLog, value))
                {
                    RaisePropertyChanged(nameof(IsSystemLogDownloadEnabled));
                }
            }
        }

        public bool IsDownLoadRunningLog
        {
            get => _isDownLoadRunningLog;
            set
            {
                if (SetProperty(ref _isDownLoadRunningLog, value))
                {
                    RaisePropertyChanged(nameof(IsRunningLogDownloadEnabled));
                }
            }
        }

        public bool IsDownLoadViplexLog
        {
            get => _isDownLoadViplexLog;
            set
            {
                if (SetProperty(ref _isDownLoadViplexLog, value))
                {
                    RaisePropertyChanged(nameof(IsViplexLogDownloadEnabled));
                }
            }
        }

        public bool IsDownLoadProgramProtocol
        {
            get => _isDownLoadProgramProtocol;
            set
            {
                if (SetProperty(ref _isDownLoadProgramProtocol, value))
                {
                    RaisePropertyChanged(nameof(IsProgramProtocolDownloadEnabled));
                }
            }
        }

        public bool IsSupportDownLoadProgramProtocol
        {
            get => _isSupportDownLoadProgramProtocol;
            set
            {
                if (SetProperty(ref _isSupportDownLoadProgramProtocol, value))
                {
                    // The program-protocol download enabled state depends on this flag, so it must be
                    // refreshed on change.
                    RaisePropertyChanged(nameof(IsProgramProtocolDownloadEnabled));
                }
            }
        }

        /// <summary>
        /// 是否支持4G日志功能
        /// </summary>
        public bool IsSupportFourGLog
        {
            get => _isSupportFourGLog;
            set
            {
                if (SetProperty(ref _isSupportFourGLog, value))
                {
                    RaisePropertyChanged(nameof(IsToggleFourGLogRecordEnabled));
                    RaisePropertyChanged(nameof(IsRestrictedLogDevice));
                }
            }
        }

        /// <summary>
        /// 是否上报4G日志
        /// </summary>
        public bool IsDownLoadFourGLog
        {
            get => _isDownLoadFourGLog;
            set
            {
                if (SetProperty(ref _isDownLoadFourGLog, value))
                {
                    RaisePropertyChanged(nameof(IsToggleFourGLogRecordEnabled));
                }
            }
        }

        /// <summary>
        /// 是否正在4G日志录制中
        /// </summary>
        public bool IsRecordingFourGLog
        {
            get => _isRecordingFourGLog;
            set
            {
                if (SetProperty(ref _isRecordingFourGLog, value))
                {
                    RaisePropertyChanged(nameof(FourGLogRecordButtonContent));
                    RaisePropertyChanged(nameof(IsToggleFourGLogRecordEnabled));
                }
            }
        }

        /// <summary>
        /// 是否允许下载4G日志（结束录制后由设备返回或前端闭环设置）
        /// </summary>
        public bool CanDownloadFourGLog
        {
            get => _canDownloadFourGLog;
            set => SetProperty(ref _canDownloadFourGLog, value);
        }


        /// <summary>
        /// 是否显示4G日志下载按键（结束记录成功后显示）
        /// </summary>
        public bool IsFourGLogDownloadVisible
        {
            get => _isFourGLogDownloadVisible;
            set => SetProperty(ref _isFourGLogDownloadVisible, value);
        }

        /// <summary>
        /// 是否下载自检报告
        /// </summary>
        public bool IsDownLoadSelfCheckReport
        {
            get => _isDownLoadSelfCheckReport;
            set
            {
                if (SetProperty(ref _isDownLoadSelfCheckReport, value))
                {
                    RaisePropertyChanged(nameof(IsSelfCheckReportDownloadEnabled));
                }
            }
        }

        /// <summary>
        /// 是否支持下载自检报告
        /// </summary>
        public bool IsSupportDownLoadSelfCheckReport
        {
            get => _isSupportDownLoadSelfCheckReport;
            set
            {
                if (SetProperty(ref _isSupportDownLoadSelfCheckReport, value))
                {
                    RaisePropertyChanged(nameof(IsSelfCheckReportDownloadEnabled));
                }
            }
        }

        /// <summary>
        /// 4G日志记录时长（分钟，1/3/5）
        /// </summary>
        public int FourGLogDuration
        {
            get => _fourGLogDuration;
            set => SetProperty(ref _fourGLogDuration, value);
        }

        /// <summary>
        /// 4G日志记录时长列表（1/3/5分钟）
        /// </summary>
        public ObservableCollection<string> FourGLogDurationList
        {
            get => _fourGLogDurationList;
            set => SetProperty(ref _fourGLogDurationList, value);
        }

        /// <summary>
        /// 4G日志记录时长索引（对应FourGLogDurationList的索引）
        /// </summary>
        public int FourGLogDurationIndex
        {
            get => _fourGLogDurationIndex;
            set
            {
                // The duration is updated only when the index actually changed and falls inside
                // FourGLogDurationValues; an out-of-range index is stored but leaves FourGLogDuration
                // as it was.
                if (SetProperty(ref _fourGLogDurationIndex, value) && value >= 0 && value < FourGLogDurationValues.Length)
                {
                    FourGLogDuration = FourGLogDurationValues[value];
                }
            }
        }

        /// <summary>
        /// 4G日志倒计时文本（格式：MM:SS后停止）
        /// </summary>
        public string FourGLogCountdown
        {
            get => _fourGLogCountdown;
            set
            {
                if (SetProperty(ref _fourGLogCountdown, value))
                {
                    RaisePropertyChanged(nameof(FourGLogRecordButtonContent));
                }
            }
        }

        /// <summary>
        /// 按钮内容（开始记录/倒计时）
        /// </summary>
        public string FourGLogRecordButtonContent
        {
            get
            {
                // When not recording, the button shows the start text; while recording it shows the
                // countdown text.
                if (!IsRecordingFourGLog)
                {
                    // 未启动记录：显示"开始记录"
                    return ResourceDictionaryManager.GetResource("FourGLog_StartRecord") ?? "开始记录";
                }
                // 正在录制：显示倒计时文本
                return FourGLogCountdown;
            }
        }

        /// <summary>
        /// 开关按钮是否可用（支持4G日志且（上报4G日志开启 或 正在录制中））
        /// 允许在正在录制时继续点击，用于停止录制
        /// </summary>
        public bool IsToggleFourGLogRecordEnabled
        {
            get
            {
                // 正在录制时始终可用（允许停止）
                return (IsDownLoadFourGLog && IsSupportFourGLog) || IsRecordingFourGLog;
            }
        }


        /// <summary>
        /// 4G日志一键上报命令
        /// </summary>
        private void OnFourGLogDownLoadCommand(brireria.Core.Device.Model.Device.DeviceModel device)
        {
            // Reporting a 4G log delegates to starting a recording; the device argument is used only
            // for logging, and the current device is what gets recorded.
            NLogHelper.LogInfo($"4G日志：FourGLogDownLoadCommand触发，设备SN: {device?.Sn ?? CurrentDeviceModel?.Sn ?? "未知"}");
            OnStartFourGLogRecordCommand();
        }

        /// <summary>
        /// 4G日志记录/结束切换（统一开关方法）
        /// 未启动记录状态：开始记录
        /// 正在录制状态：停止记录
        /// </summary>
        private void OnToggleFourGLogRecordCommand()
        {
            if (IsRecordingFourGLog)
            {
                // 正在录制中：执行停止记录
                OnStopFourGLogRecordCommand();
            }
            else
            {
                // 未启动记录状态：执行开始记录
                OnStartFourGLogRecordCommand();
            }
        }

        /// <summary>
        /// 开始记录4G日志命令
        /// 点击开始记录 → 选择路径 → 下发设备开始记录
        /// 若返回 errorCode=0x14（不足存储空间），则改为创建任务加入任务中心，不启动倒计时。
        /// </summary>
        private void OnStartFourGLogRecordCommand()
        {
            try
            {
                if (CurrentDeviceModel == null)
                {
                    NLogHelper.LogWarn("4G日志：当前设备为空，无法开始记录");
                    return;
                }

                // 校验记录时长（必须是1、3、5）
                if (FourGLogDuration != 1 && FourGLogDuration != 3 && FourGLogDuration != 5)
                {
                    NLogHelper.LogWarn($"4G日志：记录时长参数无效，Duration: {FourGLogDuration}");
                    return;
                }

                // 选择保存路径（取消则不发设备消息、不启动倒计时）
                string? selectedPath = SelectLogSavePath();
                if (selectedPath == null)
                {
                    NLogHelper.LogInfo($"4G日志：用户取消选择路径，设备SN: {CurrentDeviceModel.Sn}");
                    return;
                }

                // 将记录时长转换为秒（传入协议时使用秒）
                int recordTimeSeconds = FourGLogDuration * 60;

                // 4G日志先下发设备消息开始记录
                var deviceRepository = new brireria.Core.Device.DeviceControlRepositories(CurrentDeviceModel);
                var logRepository = deviceRepository.LogRepository;
                if (logRepository == null)
                {
                    NLogHelper.LogWarn("4G日志：LogRepository为空，无法开始记录");
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Debug_SetFailedTip") ?? "操作失败", ResultType.Error, 3);
                    return;
                }

                NLogHelper.LogInfo($"4G日志：先下发开始记录，设备SN: {CurrentDeviceModel.Sn}，Duration: {FourGLogDuration}分钟");
                // Operation 0 starts recording with the duration in seconds; the callback may arrive
                // off the UI thread, so every state change is marshalled through Dispatcher.Invoke
                // before touching bound properties.
                logRepository.FourGLogOperation(0, recordTimeSeconds, (result) =>
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        // A null response is treated as failure: nothing is queued and the recording
                        // state is left unchanged.
                        if (result == null)
                        {
                            NLogHelper.LogWarn($"4G日志：开始记录回调响应为空，设备SN: {CurrentDeviceModel?.Sn}");
                            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Debug_SetFailedTip") ?? "操作失败", ResultType.Error, 3);
                            return;
                        }

                        // 空间不足（设备返回 errorCode=0x14）：改为入任务中心统一展示，不直接 toast；不发送停止命令
                        if (result.Code == FourGLog_ErrorCode_SpaceInsufficient)
                        {
                            NLogHelper.LogWarn($"4G日志：开始记录失败(空间不足)，改为入任务中心统一展示，设备SN: {CurrentDeviceModel?.Sn}，Code: 0x{FourGLog_ErrorCode_SpaceInsufficient:X}");
                            // When the device reports insufficient space, the recording never started,
                            // so the task is queued with RecordingAlreadyStarted = false and no
                            // countdown, timer or button state is set; the button stays on start.
                            var queuedTask = new CustomTask(null!)
                            {
                                TaskId = Guid.NewGuid().ToString(),
                                TaskType = TaskType.FourGLog,
                                TaskTime = DateTime.Now,
                                DeviceSn = CurrentDeviceModel!.Sn,
                                DeviceName = CurrentDeviceModel.AliasName,
                                TaskName = ResourceDictionaryManager.GetResource("TaskCenter_Type_FourGLog") ?? "4G日志",
                                TaskContent = iJsonConvert.SerializeObject(new Brireria.Core.Device.DownLoadLog.DownLoadLog.DownloadModel
                                {
                                    DownloadType = Brireria.Core.Device.DownLoadLog.DownLoadLog.DownloadType.FourGLog,
                                    FileFolder = selectedPath,
                                    FileName = "",
                                    Duration = FourGLogDuration,
                                    RecordingAlreadyStarted = false
                                }),
                                TaskStatus = CustomTaskStatus.Queued
                            };
                            DownloadTaskManager.GetInstance().AddTask(queuedTask);
                            MessageCenter.Instance.Publish(this, new MessageEventArgs("DownLoadTaskCenterShowMessage", TableItemIndex.DownLoadTable));
                            // 不设置状态，保持按钮为“开始记录”
                            return;
                        }

                        bool success = result.IsSuccess;
                        string message = result.Message ?? (ResourceDictionaryManager.GetResource("Debug_SetFailedTip") ?? "操作失败");

                        if (!success)
                        {
                            ResultBox.Instance.ShowResult(message, ResultType.Error, 3);
                            NLogHelper.LogWarn($"4G日志：开始记录失败，设备SN: {CurrentDeviceModel?.Sn}，Code: {result.Code}，Message: {result.Message}");
                            return;
                        }

                        // The same timestamp feeds TaskTime, the serialized RecordingStartedAt
                        // (round-trip "o" format) and the local countdown start, so the task and the
                        // countdown agree on when recording began.
                        var startTime = DateTime.Now;
                        var taskItem = new CustomTask(null!)
                        {
                            TaskId = Guid.NewGuid().ToString(),
                            TaskType = TaskType.FourGLog, // 4G日志类型
                            TaskTime = startTime,
                            DeviceSn = CurrentDeviceModel.Sn,
                            DeviceName = CurrentDeviceModel.AliasName,
                            TaskName = ResourceDictionaryManager.GetResource("TaskCenter_Type_FourGLog") ?? "4G日志",
                            TaskContent = iJsonConvert.SerializeObject(new Brireria.Core.Device.DownLoadLog.DownLoadLog.DownloadModel
                            {
                                DownloadType = Brireria.Core.Device.DownLoadLog.DownLoadLog.DownloadType.FourGLog,
                                FileFolder = selectedPath,
                                FileName = "",
                                Duration = FourGLogDuration,
                                RecordingAlreadyStarted = true,
                                RecordingStartedAt = startTime.ToString("o")
                            }),
                            TaskStatus = CustomTaskStatus.Queued
                        };

                        var downloadTaskManager = DownloadTaskManager.GetInstance();
                        downloadTaskManager.AddTask(taskItem);
                        // 发布消息以自动切换到下载中心
                        MessageCenter.Instance.Publish(this, new MessageEventArgs("DownLoadTaskCenterShowMessage", TableItemIndex.DownLoadTable));

                        // 保存当前任务的TaskId，用于后续停止记录时查找任务
                        _currentFourGLogTaskId = taskItem.TaskId;

                        // 设备指令下发成功后，行动按键立即置灰（不等待设备上报）
                        IsRecordingFourGLog = true;
                        // 开始记录成功后，上报4G日志和下载按键立即置灰（不等待设备侧回包）
                        IsDownLoadFourGLog = false;
                        CanDownloadFourGLog = false;
                        IsFourGLogDownloadVisible = false;

                        // 设备指令下发成功后，记录启动时间，启动倒计时（本地计时，不依赖设备回包）
                        _fourGLogRecordStartTime = startTime;
                        // Total and remaining seconds both start at duration × 60, e.g. 3 minutes
                        // gives 180.
                        _fourGLogRecordTotalSeconds = recordTimeSeconds;
                        _fourGLogRemainingSeconds = recordTimeSeconds;

                        // 立即显示初始倒计时（格式化为MM:SS，例如：05:00）
                        FourGLogCountdown = FormatCountdown(recordTimeSeconds);

                        // 启动本地倒计时定时器
                        StartFourGLogCountdownTimer();

                        NLogHelper.LogInfo($"4G日志：任务已入队并启动本地倒计时，TaskId: {taskItem.TaskId}，设备SN: {CurrentDeviceModel.Sn}");
                    });
                });
            }
            catch (Exception ex)
            {
                NLogHelper.LogError($"4G日志：OnStartFourGLogRecordCommand异常，设备SN: {CurrentDeviceModel?.Sn}", ex);
                ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Debug_SetFailedTip") ?? "操作失败", ResultType.Error, 3);
            }
        }

        /// <summary>
        /// 格式化倒计时文本
        /// </summary>
        private string FormatCountdown(int remainingSeconds)
        {
            // Splits seconds into zero-padded minutes and seconds, e.g. 185 gives "03:05"; a negative
            // input would produce negative parts, but the tick handler stops before that.
            int minutes = remainingSeconds / 60;
            int seconds = remainingSeconds % 60;
            var suffix = ResourceDictionaryManager.GetResource("FourGLog_Countdown") ?? "后停止";
            return $"{minutes:D2}:{seconds:D2}{suffix}";
        }

        /// <summary>
        /// 启动倒计时定时器
        /// </summary>
        private void StartFourGLogCountdownTimer()
        {
            // Stopping any existing timer first prevents two timers from both decrementing the same
            // remaining count, which would make the countdown run twice as fast.
            StopFourGLogCountdownTimer();
            _fourGLogCountdownTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(1)
            };
            _fourGLogCountdownTimer.Tick += OnFourGLogCountdownTick;
            _fourGLogCountdownTimer.Start();
        }

        /// <summary>
        /// 停止倒计时定时器
        /// </summary>
        private void StopFourGLogCountdownTimer()
        {
            _fourGLogCountdownTimer?.Stop();
            if (_fourGLogCountdownTimer != null)
            {
                // Unhooking the handler before dropping the reference ensures a stopped timer can
                // never fire another tick into this view model.
                _fourGLogCountdownTimer.Tick -= OnFourGLogCountdownTick;
                _fourGLogCountdownTimer = null;
            }
        }

        /// <summary>
        /// 倒计时定时器回调
        /// </summary>
        private void OnFourGLogCountdownTick(object? sender, EventArgs e)
        {
            // Each tick removes one second; at zero or below the timer stops and the countdown text is
            // cleared, so the button text falls back to start again.
            _fourGLogRemainingSeconds--;
            if (_fourGLogRemainingSeconds <= 0)
            {
                StopFourGLogCountdownTimer();
                // 倒计时归零时，结束录制状态并清空倒计时文本
                IsRecordingFourGLog = false;
                FourGLogCountdown = "";
                return;
            }
            FourGLogCountdown = FormatCountdown(_fourGLogRemainingSeconds);
        }

        /// <summary>
        /// 内部方法：执行停止记录并显示下载按钮
        /// </summary>
        private void DoStopFourGLogRecordAndShowDownload()
        {
            if (CurrentDeviceModel == null)
            {
                NLogHelper.LogWarn("4G日志：DoStopFourGLogRecordAndShowDownload 当前设备为空，跳过结束记录");
                return;
            }
            var deviceRepository = new brireria.Core.Device.DeviceControlRepositories(CurrentDeviceModel);
            var logRepository = deviceRepository.LogRepository;
            if (logRepository == null)
            {
                NLogHelper.LogWarn($"4G日志：DoStopFourGLogRecordAndShowDownload LogRepository为空，设备SN: {CurrentDeviceModel.Sn}，跳过结束记录");
                return;
            }

            NLogHelper.LogInfo($"4G日志：下发结束记录命令，设备SN: {CurrentDeviceModel.Sn}");

            // Operation 1 ends recording with no duration. Every branch of the callback clears the
            // recording flag and re-enables the report switch, so a failed stop never leaves the
            // button stuck.
            logRepository.FourGLogOperation(1, null, (result) =>
            {
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    if (result == null)
                    {
                        NLogHelper.LogWarn($"4G日志：结束记录回调响应为空，设备SN: {CurrentDeviceModel?.Sn}");
                        IsRecordingFourGLog = false;
                        IsFourGLogDownloadVisible = false;
                        IsDownLoadFourGLog = true;
                        return;
                    }

                    // 处理空间不足错误（errorCode = 0x14）
                    if (result.Code == FourGLog_ErrorCode_SpaceInsufficient)
                    {
                        var errorMessage = ResourceDictionaryManager.GetResource("FourGLog_Error_SpaceInsufficient") ?? "存储空间不足，无法记录4G日志，请清理设备存储后重试";
                        ResultBox.Instance.ShowResult(errorMessage, ResultType.Warning, 3);
                        NLogHelper.LogWarn($"4G日志：结束记录失败(空间不足)，设备SN: {CurrentDeviceModel?.Sn}，Code: 0x{FourGLog_ErrorCode_SpaceInsufficient:X}");
                    
                        // 恢复按钮状态（不可下载）
                        IsRecordingFourGLog = false;
                        CanDownloadFourGLog = false;
                        IsFourGLogDownloadVisible = false;
                        IsDownLoadFourGLog = true;
                        return;
                    }

                    bool success = result.IsSuccess;

                    // 更新UI状态
                    IsRecordingFourGLog = false;
                    // The download button is enabled and shown only if the device confirmed the stop.
                    CanDownloadFourGLog = success; // 结束记录后允许下载按钮可用
                    IsFourGLogDownloadVisible = success; // 结束记录成功后显示下载按键
                    IsDownLoadFourGLog = true; // 恢复上报4G日志开关可用
                    NLogHelper.LogInfo($"4G日志：结束记录结果，设备SN: {CurrentDeviceModel?.Sn}，Success: {success}，CanDownload: {success}，DownloadVisible: {success}");

                    if (!success)
                    {
                        NLogHelper.LogWarn($"4G日志：结束记录失败，设备SN: {CurrentDeviceModel?.Sn}，Code: {result.Code}，Message: {result.Message}");
                    }
                });
            });
        }

        /// <summary>
        /// 停止记录4G日志命令
        /// </summary>
        private void OnStopFourGLogRecordCommand()
        {
            try
            {
                if (CurrentDeviceModel == null)
                {
                    NLogHelper.LogWarn("4G日志：当前设备为空，无法停止记录");
                    return;
                }

                NLogHelper.LogInfo($"4G日志：用户手动停止记录，设备SN: {CurrentDeviceModel.Sn}，TaskId: {_currentFourGLogTaskId}");

                // 停止倒计时定时器
                StopFourGLogCountdownTimer();

                // 立即更新UI状态（停止记录）
                IsRecordingFourGLog = false;
                FourGLogCountdown = "";

                // 通过任务管理器停止记录并更新任务状态
                if (!string.IsNullOrEmpty(_currentFourGLogTaskId))
                {
                    DownloadTaskManager.GetInstance().RequestFourGLogStop(_currentFourGLogTaskId!);
                }
            }
            catch (Exception ex)
            {
                NLogHelper.LogError($"4G日志：OnStopFourGLogRecordCommand异常，设备SN: {CurrentDeviceModel?.Sn}", ex);
            }
        }

        /// <summary>
        /// 下载4G日志命令：创建任务并添加到下载中心（通过任务中心统一处理）
        /// </summary>
        private void OnDownloadFourGLogCommand(brireria.Core.Device.Model.Device.DeviceModel device)
        {
            try
            {
                if (CurrentDeviceModel == null)
                {
                    NLogHelper.LogWarn("4G日志：当前设备为空，无法下载");
                    return;
                }

                string? selectedPath = SelectLogSavePath();
                if (selectedPath == null)
                {
                    NLogHelper.LogInfo($"4G日志：用户取消选择路径，设备SN: {CurrentDeviceModel.Sn}");
                    return;
                }

                NLogHelper.LogInfo($"4G日志：点击下载，创建任务并添加到下载中心，设备SN: {CurrentDeviceModel.Sn}，保存路径: {selectedPath}");

                // 创建任务并添加到下载任务管理器，触发下载中心刷新
                var taskItem = new CustomTask(null!)
                {
                    TaskId = Guid.NewGuid().ToString(),
                    TaskType = TaskType.FourGLog, // 4G日志类型
                    TaskTime = DateTime.Now,
                    DeviceSn = CurrentDeviceModel.Sn,
                    DeviceName = CurrentDeviceModel.AliasName,
                    TaskName = ResourceDictionaryManager.GetResource("TaskCenter_Type_FourGLog") ?? "4G日志",
                    TaskContent = iJsonConvert.SerializeObject(new Brireria.Core.Device.DownLoadLog.DownLoadLog.DownloadModel
                    {
                        DownloadType = Brireria.Core.Device.DownLoadLog.DownLoadLog.DownloadType.FourGLog,
                        FileFolder = selectedPath,
                        FileName = "",
                        Duration = null
                    }),
                    TaskStatus = CustomTaskStatus.Queued
                };

                var downloadTaskManager = DownloadTaskManager.GetInstance();
                downloadTaskManager.AddTask(taskItem);
                // 发布消息以自动切换到下载中心
                MessageCenter.Instance.Publish(this, new MessageEventArgs("DownLoadTaskCenterShowMessage", TableItemIndex.DownLoadTable));

                // Once the task is queued, download is disabled while the button stays visible, and
                // the report switch is turned off; Duration null marks a pure download rather than a
                // recording.
                CanDownloadFourGLog = false;
                IsFourGLogDownloadVisible = true;
                IsDownLoadFourGLog = false;
                NLogHelper.LogInfo($"4G日志：下载任务已创建并添加，TaskId: {taskItem.TaskId}，设备SN: {taskItem.DeviceSn}，保存路径: {selectedPath}，CanDownload=false，DownloadVisible=true");
            }
            catch (Exception ex)
            {
                NLogHelper.LogError($"4G日志：OnDownloadFourGLogCommand异常，设备SN: {CurrentDeviceModel?.Sn}", ex);
            }
        }

        /// <summary>
        /// 判断设备是否支持播放日志功能
        /// </summary>
        public bool IsSupportPlayLog
        {
            // Changes here also affect whether the play-log download is enabled and whether the
            // card is visible, so both are raised again.
            get => _isSupportPlayLog;
            set
            {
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
                // Download enablement depends on this value too, so it is raised again when the
                // value changes.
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
                return new DelegateCommand<object>(OnRefreshProgramProtocolName, arg => true);
            }
        }
        
        /// <summary>
        /// 刷新日志显示节目名称
        /// </summary>
        private async void OnRefreshProgramProtocolName(object obj)
        {
            // Only the string argument "manual" counts as a user click. Failure tips are shown
            // only for that case, so refreshes started automatically stay silent.
            var isManualClick = obj is string str && str == "manual";
            NLogHelper.LogInfo($"节目协议：刷新节目名称，是否为手动点击: {isManualClick}");

            string currentPlayText = ResourceDictionaryManager.GetResource("Debug_CurrentPlay") ?? "当前播放";

            // A device that is absent or not logged in clears the saved name, so a later language
            // change will not bring back the previous device's program.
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
                var c = await Bll.Program.ProgramProtocolPlaybackResolver.ResolveAsync(CurrentDeviceModel);
                CanDownloadProgramProtocol = c.CanDownload;
                NLogHelper.LogInfo($"节目协议：设备【{CurrentDeviceModel.Sn}】下载按钮可用: {c.CanDownload}，仅局部更新: {c.IsPartialUpdateOnly}");

                if (!string.IsNullOrEmpty(c.ProgramDisplayName))
                {
                    NLogHelper.LogInfo($"节目协议：设备【{CurrentDeviceModel.Sn}】当前播放节目identifier: {c.Identifier}, 节目名称: {c.ProgramDisplayName}");
                    _savedProgramName = c.ProgramDisplayName;
                    CurrentPlayingProgramName = currentPlayText + "：" + c.ProgramDisplayName;
                }
                else
                {
                    _savedProgramName = "";
                    CurrentPlayingProgramName = currentPlayText + "：--";
                    // A partial-update-only playback shows "--" with no error tip. Only a real
                    // "nothing playing" reports to a manual click, and it reports a refresh
                    // failure when downloading is still possible.
                    if (c.IsPartialUpdateOnly)
                    {
                        NLogHelper.LogInfo("节目协议：设备【" + CurrentDeviceModel.Sn + "】仅局部更新在播，当前播放显示 --");
                    }
                    else
                    {
                        NLogHelper.LogInfo("节目协议：设备【" + CurrentDeviceModel.Sn + "】当前无节目播放");
                        if (isManualClick)
                        {
                            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource(c.CanDownload ? "ProgramProtocol_RefreshFail" : "ProgramProtocol_NoPlayingProgram"), ResultType.Failure, 3);
                        }
                    }
                }
            }
            catch (Exception e)
            {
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
                // Rebuilt only when a program name is saved. The "--" text keeps the label of the
                // old language until the next refresh.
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
                NLogHelper.LogError("语言切换时更新节目协议显示名称异常", ex);
            }
        }

        //软件管理
        public ObservableCollection<InstalledAppInfo> ProgramList
        {
            get => _programList;
            set
            {
                // Replacing the collection rebuilds the filtered view, because the old view stays
                // bound to the previous collection.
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
            // Returns the shared default view for this collection. Setting Filter here also
            // filters any other binding that uses the same default view.
            _programListView = CollectionViewSource.GetDefaultView(_programList);
            _programListView.Filter = FilterProgram;
        }

        public ICollectionView ProgramListView
        {
            get
            {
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
            var program = obj as InstalledAppInfo;
            if (program == null)
                return false;
            // An empty or whitespace-only search shows every item. Items with a null Label never
            // match a non-empty search.
            if (string.IsNullOrWhiteSpace(SearchText))
                return true;
            return program.Label?.Contains(SearchText, StringComparison.OrdinalIgnoreCase) == true;
        }

        public InstalledAppInfo SelectedProgram
        {
            get => _selectedProgram;
            set
            {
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
                if (CurrentDeviceModel == null || string.IsNullOrEmpty(CurrentDeviceModel.Sn))
                    return false;
                bool isInstalling;
                // A device with no entry counts as not installing; entries are removed rather than
                // set to false, so the map only holds devices that are busy.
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
            if (string.IsNullOrEmpty(deviceSn))
                return;
            // Keyed by SN so that installs on several devices are tracked separately; only the
            // selected device raises a UI change.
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
            if (string.IsNullOrEmpty(deviceSn))
                return;
            // Same per-SN rule as the install flags, kept in a separate map so a run or stop
            // operation does not hide an install overlay, or the other way round.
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
            RaisePropertyChanged("IsApkInstaling");
        }

        /// <summary>
        /// 更新软件操作遮罩层可见性
        /// </summary>
        private void UpdateSoftwareOperationOverlay()
        {
            RaisePropertyChanged("IsSoftwareOperating");
        }


        // 命令属性
        public ICommand InstallApkCommand
        {
            get { return new DelegateCommand<object>(OnInstallApk, arg => true); }
        }

        public void OnInstallApk(object obj)
        {
            if (string.IsNullOrWhiteSpace(ApkFile))
                return;
            // Files that do not end in .apk skip the options dialog and are installed with
            // auto-run and boot start both turned on. The check ignores case, so "A.APK" still
            // opens the dialog.
            if (!ApkFile.ToLowerInvariant().EndsWith(".apk"))
            {
                InstallApkInternal(autoRunAfterInstall: true, autoStartOnBoot: true);
                return;
            }
            var win = new ApkInstallOptionsBox
            {
                Owner = Application.Current.MainWindow,
                ResizeMode = ResizeMode.CanResize,
                Width = Application.Current.MainWindow.ActualWidth,
                Height = Application.Current.MainWindow.ActualHeight
            };
            // The install only happens from the dialog callback, and only when the user confirms;
            // if the window has no options view model, no dialog is shown and nothing is
            // installed.
            var viewModel = win.DataContext as ApkInstallOptionsBoxViewModel;
            if (viewModel != null)
            {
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
            // A missing device and a device with an empty SN both stop here, before the installing
            // flag is set, because status is tracked per SN.
            string deviceSn = CurrentDeviceModel?.Sn ?? string.Empty;
            if (string.IsNullOrEmpty(deviceSn))
                return;
            SetDeviceApkInstallingStatus(deviceSn, true);

            _upgradeService.UpgradeApk(
                CurrentDeviceModel,
                ApkFile,
                isAutoRun: autoRunAfterInstall,
                isAutoStart: autoStartOnBoot,
                callback: r =>
            {
                // The flag is cleared for the device that started the install before the
                // device-switch check, so a device that is no longer selected never keeps its
                // installing overlay.
                SetDeviceApkInstallingStatus(deviceSn, false);
                // When another device is now selected, the result tip and the list reload are
                // skipped, because both would act on the newly selected device rather than the one
                // that was installed.
                if (CurrentDeviceModel == null || CurrentDeviceModel.Sn != deviceSn)
                {
                    NLogHelper.LogDebug($"设备已切换，跳过安装结果提示和设备 {deviceSn} 的列表刷新");
                    return;
                }

                // For "player.apk" this gives "player"; a name that is only an extension, such as
                // ".apk", gives an empty string, so the full file name is used instead.
                var apkPackageName = Path.GetFileNameWithoutExtension(ApkFile);
                if (string.IsNullOrWhiteSpace(apkPackageName))
                {
                    apkPackageName = Path.GetFileName(ApkFile) ?? string.Empty;
                }

                SettingsTrackingHelper.Track(SettingsOperationType.SoftwareInstall, apkPackageName);

                if (r)
                {
                    ResultBox.Instance.ShowResult(
                        ResourceDictionaryManager.GetResource("Debug_SetSuccessTip"),
                        ResultType.Success, 3);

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
                    SetDeviceSoftwareOperatingStatus(CurrentDeviceModel.Sn, false);
                }
                return;
            }

            ToolsService.Instance.SetDeviceModel(CurrentDeviceModel);
            ToolsService.Instance.GetRunningSoftwareInfo(new Action<ResultData<InstalledAppInfoList>>(runningResult =>
            {
                // 先准备好运行中的packageName集合
                HashSet<string> runningPackageNames = new HashSet<string>();
                // A failed or empty running query leaves the set empty, so every listed app is
                // marked as stopped.
                if (runningResult != null && runningResult.IsSuccess && runningResult.Data != null)
                {
                    var runningApps = runningResult.Data.AppInfos ?? new List<InstalledAppInfo>();
                    // Building a HashSet from duplicate package names keeps a single copy, so
                    // repeated entries cause no error.
                    runningPackageNames = new HashSet<string>(runningApps.Select(a => a.PackageName));
                }

                // Status changes and the view refresh must happen on the UI thread, because the
                // callback may arrive on another thread.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // 根据运行中的包名刷新已安装列表的运行状态
                    foreach (var program in ProgramList)
                    {
                        // Status is only assigned when it differs, which avoids change
                        // notifications for rows that stay the same.
                        var desiredStatus = runningPackageNames.Contains(program.PackageName) ? SoftwareStatus.Run : SoftwareStatus.Stop;
                        if (program.Status != desiredStatus)
                        {
                            program.Status = desiredStatus;
                        }
                    }

                    _programListView?.Refresh();

                    // 如果需要隐藏遮罩层，则隐藏
                    if (hideOverlayAfterComplete && CurrentDeviceModel != null)
                    {
                        SetDeviceSoftwareOperatingStatus(CurrentDeviceModel.Sn, false);
                    }
                });
            }));
        }

        private void LoadInstalledSoftwareList(bool hideOverlayAfterComplete = false)
        {
            // 检查设备状态，如果设备未登录则隐藏遮罩层并返回
            if (CurrentDeviceModel == null || CurrentDeviceModel.Status != DeviceStatus.OnlineLogged)
            {
                // Not logged in: the list is emptied so the previous device's software is no
                // longer shown.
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

            // Captured so the overlay flag is cleared for the device that started the load, even
            // if the user switches devices before the callbacks return.
            var deviceSn = CurrentDeviceModel.Sn; // 记录加载时的设备SN

            // 在UI线程清空列表
            Application.Current.Dispatcher.Invoke(() =>
            {
                ProgramList.Clear();
            });

            ToolsService.Instance.SetDeviceModel(CurrentDeviceModel);
            ToolsService.Instance.GetInstalledSoftwareInfo(new Action<ResultData<InstalledAppInfoList>>((result) =>
            {
                if (result != null && result.IsSuccess && result.Data != null)
                {
                    var installedApps = result.Data.AppInfos ?? new List<InstalledAppInfo>();

                        // Runs only after the installed list arrives, so the run-state lookup
                        // always has a list to apply to; a failure in the first query never
                        // reaches the running query.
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
                            // Runs right after Invoke returns, so the count reflects the list just
                            // rebuilt on the UI thread.
                            NLogHelper.LogDebug($"加载已安装软件列表成功，共 {ProgramList.Count} 个软件");
                        }));
                    }
                    else
                    {
                        // A failed query clears the list, so the old contents are never left on
                        // screen next to an error.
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
            // The selection is cleared first so that no item from the old list stays selected
            // after the reload.
            SelectedProgram = null; // 清除选中状态，取消搜索框中的选中项
            LoadInstalledSoftwareList(hideOverlayAfterComplete: false);
        }

        //运行
        public ICommand RunSoftwareCommand
        {
            // The command can only run when an app item is passed in.
            get { return new DelegateCommand<object>(OnRunSoftware, arg => { return arg != null; }); }
        }

        private void OnRunSoftware(object obj)
        {
            if (obj is not InstalledAppInfo appInfo || CurrentDeviceModel == null)
                return;
            string deviceSn = CurrentDeviceModel.Sn;
            SetDeviceSoftwareOperatingStatus(deviceSn, true);
            ToolsService.Instance.SetDeviceModel(CurrentDeviceModel);
            var request = new RunSoftwareRequest() { PackageName = appInfo.PackageName };

            ToolsService.Instance.RunSoftware(
                request,
                result =>
            {
                try
                {
                    // A null result counts as failure. In every branch, including exceptions, the
                    // operating flag for the captured SN is cleared so the overlay cannot stay
                    // stuck.
                    bool isSuccess = result != null && result.IsSuccess;
                    var displayName = !string.IsNullOrWhiteSpace(appInfo.Label) ? appInfo.Label : appInfo.PackageName;
                    SettingsTrackingHelper.Track(SettingsOperationType.RunInstalledSoftware, displayName);

                    if (isSuccess)
                    {
                        ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Debug_SetSuccessTip"), ResultType.Success, 3);
                        // Status is changed only on the UI thread, and the overlay is cleared
                        // after the row is updated, so the row already shows the app running when
                        // the overlay goes away.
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
                    NLogHelper.LogError("运行软件异常: " + ex.Message);
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Debug_SetFailedTip"), ResultType.Failure, 3);
                    SetDeviceSoftwareOperatingStatus(deviceSn, false);
                }
            });
        }

        //停止
        public ICommand StopSoftwareCommand
        {
            get { return new DelegateCommand<object>(OnStopSoftware, arg => { return arg != null; }); }
        }

        #region 2.0 ViewModel方法

        /// <summary>
        /// 停止软件命令
        /// 调用停止软件 API 并处理返回结果
        /// </summary>
        /// <param name="obj">应用信息对象</param>
        private void OnStopSoftware(object obj)
        {
            if (obj is InstalledAppInfo appInfo && CurrentDeviceModel != null)
            {
                // The SN is read before the async call. The callback can then clear the busy state
                // for this device even if the user has switched to another one by then.
                var deviceSn = CurrentDeviceModel.Sn; // 在开始之前保存设备 SN

                // 设置设备操作状态为进行中
                SetDeviceSoftwareOperatingStatus(deviceSn, true);

                // 在调用 API 之前设置设备
                ToolsService.Instance.SetDeviceModel(CurrentDeviceModel);

                var request = new RunSoftwareRequest
                {
                    PackageName = appInfo.PackageName
                };

                ToolsService.Instance.StopSoftware(request, (result) =>
                {
                    try
                    {
                        var isSuccess = result != null && result.IsSuccess;
                        // 使用 Label 作为软件名称，为空时使用 PackageName
                        var softwareName = !string.IsNullOrWhiteSpace(appInfo.Label)
                            ? appInfo.Label
                            : appInfo.PackageName;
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
                            ResultBox.Instance.ShowResult(
                                ResourceDictionaryManager.GetResource("Debug_SetFailedTip"),
                                ResultType.Warn, 3);

                            // 设置设备操作状态为完成
                            SetDeviceSoftwareOperatingStatus(deviceSn, false);
                        }
                    }
                    catch (Exception ex)
                    {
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
            get
            {
                // A new command is built on every get. It can run only with a non-null argument.
                return new DelegateCommand<object>(OnUninstallSoftware, (arg) =>
                {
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
                                    return;
                                }

                                var isSuccess = result != null && result.IsSuccess;
                                // 使用 Label 作为软件名称，为空时使用 PackageName
                                var softwareName = !string.IsNullOrWhiteSpace(appInfo.Label)
                                    ? appInfo.Label
                                    : appInfo.PackageName;
                                SettingsTrackingHelper.Track(SettingsOperationType.UninstallSoftware, softwareName);
                                if (isSuccess)
                                {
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
            if (result != null && result.IsSuccess)
            {
                JtFileInfo jtFileInfo = result.Data;
                if (jtFileInfo != null && jtFileInfo.IsSuccess)
                {
                    // An empty file list counts as a successful read. PartialRefresh keeps its
                    // previous value and no error is shown.
                    if (jtFileInfo.FileNames.Length > 0)
                    {
                        // Names are sorted ordinally by the default comparer and joined with the
                        // Chinese enumeration comma for display.
                        var sortedArray = jtFileInfo.FileNames.OrderBy(s => s);
                        PartialRefresh = string.Join("、", sortedArray);
                        NLogHelper.LogDebug($"获取到更新文件列表：{PartialRefresh}");
                    }
                    return;
                }
            }
            // This is reached when either the transport result or the inner JtFileInfo reports
            // failure.
            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Control_ReadErrorState"), ResultType.Cancel);
            NLogHelper.LogDebug($"回读失败：读取局部更新失败");
        }

        /// <summary>
        /// 刷新软件列表
        /// </summary>
        void RefreshProgramList()
        {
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
            string logPath = "";
            ToolsService.Instance.GetSoftLogPath((result) =>
            {
                if (result.IsSuccess)
                {
                    logPath = result.Data.ZipUrl;
                    NLogHelper.LogDebug($"获取软件日志路径成功：{logPath}");
                }
                // logPath stays empty when the call fails, so a failed request and an empty ZipUrl
                // both end up here. The busy flag is cleared so the download can be started again.
                if (string.IsNullOrWhiteSpace(logPath))
                {
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Device_RightItemLogLoadFail"), ResultType.Warn);
                    NLogHelper.LogDebug($"获取软件日志路径为空返回");
                    IsDownLoadingSoftLog = false;
                    return;
                }
                bool Complated = false;
                TaskAsyncHelper.RunAsync(() =>
                {
                    int i = 0;
                    // The zip check is polled at most 32 times (i runs from 0 through 31) with a 2
                    // s sleep each, so this waits roughly a minute. After that the download starts
                    // whether or not the device ever reported the zip as complete.
                    while (!Complated)
                    {
                        if (i > 30)
                        {
                            break;
                        }
                        // Complated is written only inside this callback. If the callback runs
                        // later than the sleep, the loop can make one more check after the device
                        // already reported completion.
                        ToolsService.Instance.CheckRunningLogZip((result) =>
                        {
                            if (result.IsSuccess && result.Data != null)
                            {
                                NLogHelper.LogDebug($"软件日志压缩状态：{result.Data.Result}");
                                Complated = result.Data.Result;
                                // While zipping, the bar creeps up by 2 per successful check and
                                // stays below 40, the value it is forced to once polling ends.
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

                    DownLoadingSoftPercent = 40;
                    // The local file keeps the device-side file name and is placed under the
                    // folder the user chose.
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
                        IsDownLoadingSoftLog = false;
                    }, (percent, total) =>
                    {
                        // Download bytes map onto the remaining 60 points of the bar above the 40
                        // reached while zipping. Example: 500 of 1000 bytes gives 0.5 * 0.6 * 100
                        // = 30. The value is added to DownLoadingSoftPercent on every callback,
                        // not set from a base, so the bar only moves while the running sum stays
                        // under 100; success then sets it to 100.
                        int view = (int)((double)percent / (double)total * 0.6 * 100);
                        NLogHelper.LogDebug($"软件日志下载进度 ：{view}");
                        if (DownLoadingSoftPercent + view < 100)
                        {
                            DownLoadingSoftPercent += view;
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
            string logPath = "";

            // 获取系统日志路径（使用 LogService）
            LogService.Instance.GetSysLogFtpPath((result) =>
            {
                if (result.IsSuccess)
                {
                    logPath = result.Data.ZipUrl;
                    NLogHelper.LogDebug($"获取系统日志路径成功：{logPath}");
                }

                // A failed request and an empty ZipUrl both land here. The failure is tracked
                // before returning so that every attempt records one result.
                if (string.IsNullOrWhiteSpace(logPath))
                {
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
                                // This adds a random step of 1 to 6 points (treated as an
                                // exclusive upper bound is not shown here), so the bar keeps
                                // moving while zipping. It is still kept below 40.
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
                    // The base is captured once, after the zip phase, so progress callbacks always
                    // compute from 40 and never from their own earlier output.
                    int tempValue = DownLoadingSysPercent;

                    // 下载系统日志文件
                    SysLogFullPath = System.IO.Path.Combine(path, Path.GetFileName(logPath));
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
                        IsDownLoadingSysLog = false;
                    }, (percent, total) =>
                    {
                        // Same 60-point mapping as the software log, but here the result is added
                        // to tempValue, the fixed base of 40, so the bar tracks the true fraction.
                        // Example: 750 of 1000 bytes gives 45, and the bar shows 85; anything that
                        // reaches 100 is capped at 100.
                        int view = (int)((double)percent / (double)total * 0.6 * 100);
                        NLogHelper.LogDebug($"系统日志下载进度 ：{view}");
                        if (tempValue + view < 100)
                        {
                            DownLoadingSysPercent = tempValue + view;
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
            // The SN bound when the connection was made must match the SN in the entry. Otherwise
            // a log from a reused connection could land in another device's buffer.
            if (actualSn != originalSn)
            {
                NLogHelper.LogWarn($"日志 SN 不匹配：原始 SN={originalSn}, 日志 SN={actualSn}, 跳过此日志");
                return;
            }

            // 从 Map 中查找保存该设备日志的对象（确保使用正确的设备状态）
            if (_deviceStates.TryGetValue(actualSn, out var deviceState))
            {
                try
                {
                    // 添加到日志列表
                    deviceState.Logs.Add(logEntry);
                    
                    // 限制日志数量
                    while (deviceState.Logs.Count > MaxLogCount)
                    {
                        deviceState.Logs.RemoveAt(0);
                    }

                    // 如果是当前正在查看的设备，加入待刷新列表
                    if (actualSn == CurrentDeviceModel?.Sn)
                    {
                        // 使用锁和批量更新机制，降低刷新频率
                        lock (_updateLock)
                        {
                            _pendingLogs.Add(logEntry);
                            // Each entry pushes the one-shot timer back by BatchUpdateIntervalMs.
                            // This means a steady stream keeps delaying the flush until the stream
                            // pauses.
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
                    // When the SN has no entry in the map, the log goes to the current device's
                    // state and is always queued for display, whichever device is shown.
                    _currentDeviceState.Logs.Add(logEntry);
                    while (_currentDeviceState.Logs.Count > MaxLogCount)
                    {
                        _currentDeviceState.Logs.RemoveAt(0);
                    }
                    
                    // 使用锁和批量更新机制
                    lock (_updateLock)
                    {
                        _pendingLogs.Add(logEntry);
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
