/*
 * Backs a WPF real-time log window that streams log entries from the selected device over a local
 * TCP server and shows them as a colored FlowDocument. Per-device settings and log lists live in a
 * dictionary keyed by serial number, so switching devices stops the old session and restores the
 * new device's state. Entries arrive through OnLogReceived, which runs the rest of its work on the
 * UI dispatcher. It stores each entry in its device's list and, for the current device, queues it
 * in a locked pending list. A one-shot timer then drains that list in batches into the existing
 * document. Filter or keyword changes, clears and system messages instead rebuild the whole
 * document from the stored list.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Practices.Composite.Presentation.Commands;
using Brireria.Base.TrackingPoint.Helper;
using Brireria.Base.TrackingPoint.Models.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using Brireria.Base.Log;
using Brireria.Base.Network;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.View;
using Brireria.UI.Device.ViewModel;
using Brireria.UI.Toolsmenu.RealTimeLog.Models;
using Brireria.UI.Toolsmenu.ViewModel;
using Brireria.Base.Utils.Helper;
using Brireria.Bll.Device.RealTimeLog;
using DeviceRealTimeLogState = Brireria.UI.Toolsmenu.ViewModel.DeviceRealTimeLogState;

namespace Brireria.UI.Toolsmenu.RealTimeLog.ViewModel;

/// <summary>
/// 实时日志窗口ViewModel
/// </summary>
public sealed class RealTimeLogWindowViewModel : ObservableObject, IDisposable
{
    /// <summary>
    /// 保存每个设备的日志状态
    /// </summary>
    private readonly Dictionary<string, DeviceRealTimeLogState> _deviceStates = new();

    /// <summary>
    /// 当前选中的设备
    /// </summary>
    private DeviceModel? _currentDeviceModel;

    /// <summary>
    /// 当前使用的设备状态
    /// </summary>
    private DeviceRealTimeLogState? _currentDeviceState;

    /// <summary>
    /// 批量更新定时器
    /// </summary>
    private Timer? _updateTimer;
    /// <summary>
    /// Guards only _pendingLogs, which is touched both from the timer's thread-pool callback and
    /// from the UI dispatcher.
    /// </summary>
    private readonly object _updateLock = new();
    /// <summary>
    /// Entries for the current device already stored in its state's Logs but not yet appended to
    /// the displayed document.
    /// </summary>
    private readonly List<RealTimeLogEntry> _pendingLogs = new();
    /// <summary>
    /// Cached document, built lazily by the FormattedLogDocument getter or AppendLogToDocument and
    /// replaced on every RefreshLogDisplay.
    /// </summary>
    private FlowDocument? _formattedLogDocument;
    /// <summary>
    /// Number of entries currently in the document's paragraph; decides whether a newline separator
    /// is needed and drives trimming.
    /// </summary>
    private int _processedLogCount;
    /// <summary>
    /// Set first in Dispose so later ApplySelectedDevice and UpdateDeviceStatus calls become
    /// no-ops.
    /// </summary>
    private bool _isDisposed;
    private bool _validDevice;
    private string _unavailableMessage = "请选择支持实时日志的在线设备";
    private string _windowTitle = "实时日志";
    /// <summary>
    /// Caps both each device's stored Logs list and the number of entries kept in the displayed
    /// paragraph.
    /// </summary>
    private const int MaxLogCount = 10000;
    /// <summary>
    /// Delay in milliseconds between the first queued entry of a batch and the timer flush that
    /// appends the batch.
    /// </summary>
    private const int BatchUpdateIntervalMs = 100;

    /// <summary>
    /// 日志新增时通知窗口滚动
    /// </summary>
    public event EventHandler? LogAppended;

    /// <summary>
    /// 当前窗口，用于弹窗定位
    /// </summary>
    public Window? OwnerWindow { get; set; }

    /// <summary>
    /// 窗口标题
    /// </summary>
    public string WindowTitle
    {
        get => _windowTitle;
        private set => SetProperty(ref _windowTitle, value);
    }

    /// <summary>
    /// Builds the title from the localized prefix plus the device alias; with alias "Lab-1" it
    /// yields "prefix - Lab-1", and with no device or an empty alias just the prefix.
    /// </summary>
    private static string FormatWindowTitle(DeviceModel? device)
    {
        var prefix = ResourceDictionaryManager.GetResource("Debugging_RealTimeLog", "实时日志");
        if (device == null)
        {
            return prefix;
        }

        var aliasName = device.AliasName ?? string.Empty;
        return string.IsNullOrEmpty(aliasName) ? prefix : $"{prefix} - {aliasName}";
    }

    /// <summary>
    /// 当前选中设备是否可查看实时日志
    /// </summary>
    public bool ValidDevice
    {
        get => _validDevice;
        private set => SetProperty(ref _validDevice, value);
    }

    /// <summary>
    /// 设备不可用时的说明文本
    /// </summary>
    public string UnavailableMessage
    {
        get => _unavailableMessage;
        private set => SetProperty(ref _unavailableMessage, value);
    }

    /// <summary>
    /// 日志监听IP
    /// </summary>
    public string RealTimeLogLocalIp
    {
        get => _currentDeviceState?.LocalIp ?? string.Empty;
        set
        {
            // Ignored while no device is selected, so the getter's empty-string default is never
            // stored.
            if (_currentDeviceState == null || _currentDeviceState.LocalIp == value)
            {
                return;
            }

            _currentDeviceState.LocalIp = value;
            OnPropertyChanged(nameof(RealTimeLogLocalIp));
        }
    }

    /// <summary>
    /// 日志监听端口
    /// </summary>
    public int RealTimeLogPort
    {
        // Reports 8000 when no device state exists.
        get => _currentDeviceState?.Port ?? 8000;
        set
        {
            // Values outside 1–65535 are dropped silently and raise no notification, so a binding
            // can show a value the state never received.
            if (_currentDeviceState == null || value < 1 || value > 65535 || _currentDeviceState.Port == value)
            {
                return;
            }

            _currentDeviceState.Port = value;
            OnPropertyChanged(nameof(RealTimeLogPort));
        }
    }

    /// <summary>
    /// 实时日志是否运行中
    /// </summary>
    public bool IsRealTimeLogRunning
    {
        // Reflects only the current device's state, so OnLogReceived uses it to decide whether any
        // incoming entry is accepted.
        get => _currentDeviceState?.IsRunning ?? false;
        set
        {
            if (_currentDeviceState == null || _currentDeviceState.IsRunning == value)
            {
                return;
            }

            _currentDeviceState.IsRunning = value;
            OnPropertyChanged(nameof(IsRealTimeLogRunning));
            // The button text is derived from the running flag, so it must be re-notified
            // alongside it.
            OnPropertyChanged(nameof(StartButtonText));
        }
    }

    /// <summary>
    /// 开始/停止按钮文本
    /// </summary>
    public string StartButtonText => IsRealTimeLogRunning
        ? ResourceDictionaryManager.GetResource("Debugging_Stop", "停止")
        : ResourceDictionaryManager.GetResource("Debugging_start", "开始");

    /// <summary>
    /// 日志搜索关键词
    /// </summary>
    public string RealTimeLogSearchKeyword
    {
        get => _currentDeviceState?.SearchKeyword ?? string.Empty;
        set
        {
            if (_currentDeviceState == null || _currentDeviceState.SearchKeyword == value)
            {
                return;
            }

            _currentDeviceState.SearchKeyword = value;
            OnPropertyChanged(nameof(RealTimeLogSearchKeyword));
            // A new keyword changes which runs get the green highlight, so the whole document is
            // rebuilt rather than patched.
            RefreshLogDisplay();
        }
    }

    /// <summary>
    /// 日志类型。0=全部，1=系统日志，2=GPIO日志，3=命令日志，4=磁盘日志
    /// </summary>
    public int RealTimeLogType
    {
        get => _currentDeviceState?.LogType ?? 0;
        set
        {
            if (_currentDeviceState == null || _currentDeviceState.LogType == value)
            {
                return;
            }

            _currentDeviceState.LogType = value;
            OnPropertyChanged(nameof(RealTimeLogType));
            // Changing the filter rebuilds the document from the full stored list, so entries
            // hidden before can reappear.
            RefreshLogDisplay();
        }
    }

    /// <summary>
    /// 格式化后的日志文档
    /// </summary>
    public FlowDocument? FormattedLogDocument
    {
        get
        {
            // Built on first read; afterwards the cached instance is returned and replaced only
            // through the private setter or ApplySelectedDevice.
            if (_formattedLogDocument == null)
            {
                _formattedLogDocument = GenerateFormattedDocument();
            }

            return _formattedLogDocument;
        }
        // SetProperty raises the change notification so the bound viewer swaps to the new
        // document.
        private set => SetProperty(ref _formattedLogDocument, value);
    }

    /// <summary>
    /// 开始/停止实时日志命令
    /// </summary>
    public ICommand StartRealTimeLogCommand => new DelegateCommand<object>(OnStartRealTimeLog, _ => true);

    /// <summary>
    /// 清空实时日志命令
    /// </summary>
    public ICommand ClearRealTimeLogCommand => new DelegateCommand<object>(OnClearRealTimeLog, _ => true);

    /// <summary>
    /// 根据主窗口当前设备初始化实时日志窗口
    /// </summary>
    public void ApplySelectedDevice(DeviceModel? device)
    {
        // After Dispose the view model ignores selection changes so no new session is started.
        if (_isDisposed)
        {
            return;
        }

        // The old device and state are passed explicitly to the stop call because the
        // current-device fields are overwritten right after.
        if (_currentDeviceModel != null)
        {
            // 切换设备前先保存当前设备状态并停止其服务。
            SaveCurrentDeviceState();
            StopRealTimeLogService(_currentDeviceModel, _currentDeviceState, false);
        }

        _currentDeviceModel = device;
        // The title is updated before the null check so clearing the selection also resets it to
        // the bare prefix.
        WindowTitle = FormatWindowTitle(device);
        if (device == null)
        {
            _currentDeviceState = null;
            ValidDevice = false;
            UnavailableMessage = "请选择支持实时日志的在线设备";
            // Dropping the cache and notifying makes the getter build an empty document, because
            // GenerateFormattedDocument sees no state.
            _formattedLogDocument = null;
            OnPropertyChanged(nameof(FormattedLogDocument));
            return;
        }

        // The IP is refreshed and the port defaulted before ApplyAvailability, which may stop and
        // reset this state if the device is unusable.
        _currentDeviceState = GetOrCreateDeviceState(device.Sn);
        RefreshLocalIp(device);
        EnsureDefaultPort();
        ApplyAvailability(device);
        // Raises notifications for every per-device property and rebuilds the document from the
        // restored state's logs.
        RestoreDeviceState(device.Sn);
    }

    /// <summary>
    /// 当日志窗口已打开时同步最新连接状态
    /// </summary>
    public void UpdateDeviceStatus(DeviceModel device)
    {
        // Only status changes for the device already shown are applied; serial numbers are
        // compared ordinally, so case differences count as different devices.
        if (_isDisposed || _currentDeviceModel == null || !string.Equals(_currentDeviceModel.Sn, device.Sn, StringComparison.Ordinal))
        {
            return;
        }

        _currentDeviceModel = device;
        // If the device has gone offline or lost support, ApplyAvailability stops its session and
        // resets its state; the rest runs only while it stays valid.
        ApplyAvailability(device);
        if (ValidDevice)
        {
            RefreshLocalIp(device);
            EnsureDefaultPort();
            RestoreDeviceState(device.Sn);
        }
    }

    /// <summary>
    /// 清空当前选中设备的实时日志
    /// </summary>
    public void ClearAllRealTimeLogs()
    {
        if (_currentDeviceState == null)
        {
            return;
        }

        // Runs on the UI dispatcher because OnLogReceived mutates the same Logs list there.
        UiDispatcherHelper.Invoke(() =>
        {
            _currentDeviceState.Logs.Clear();
            lock (_updateLock)
            {
                // Pending entries are dropped too, otherwise the next timer flush would re-append
                // entries that were just cleared.
                _pendingLogs.Clear();
            }

            _processedLogCount = 0;
            RefreshLogDisplay();
        });
    }

    /// <summary>
    /// 释放资源，并结束当前设备的日志会话
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        // Marked before stopping so no reentrant call restarts anything during teardown.
        _isDisposed = true;

        try
        {
            StopRealTimeLogService(_currentDeviceModel, _currentDeviceState, false);
        }
        catch (Exception ex)
        {
            NLogHelper.LogWarn($"实时日志窗口释放时停止服务失败: {ex.Message}");
        }

        lock (_updateLock)
        {
            _pendingLogs.Clear();
        }

        // Disposing the timer stops any further batch flushes; entries still queued were cleared
        // above.
        _updateTimer?.Dispose();
        _updateTimer = null;
    }

    /// <summary>
    /// 开始或停止实时日志
    /// </summary>
    private void OnStartRealTimeLog(object? _)
    {
        if (_currentDeviceModel == null || _currentDeviceState == null || !ValidDevice)
        {
            return;
        }

        if (!IsRealTimeLogRunning)
        {
            // The query is tracked only on start, not on stop.
            SettingsTrackingHelper.Track(SettingsOperationType.RealtimeLogQuery);
            StartRealTimeLogService();
        }
        else
        {
            StopRealTimeLogService(_currentDeviceModel, _currentDeviceState, false);
        }
    }

    /// <summary>
    /// 清空日志
    /// </summary>
    private void OnClearRealTimeLog(object? _)
    {
        if (_currentDeviceModel == null || _currentDeviceState == null)
        {
            return;
        }

        // The clear happens only from the confirm callback; if the dialog's DataContext is not a
        // DialogBoxViewModel, no dialog is shown and nothing is cleared.
        var dialog = new DialogWindow(true);
        dialog.SetOwner(OwnerWindow);
        if (dialog.DataContext is DialogBoxViewModel vm)
        {
            vm.SetDialogType(DialogType.Normal);
            vm.Content = ResourceDictionaryManager.GetResource("Debugging_sureToClearLog", null);
            vm.ContentTip = string.Empty;
            vm.TipsVisibility = Visibility.Visible;
            vm.ConfirmCallback = () =>
            {
                ClearAllRealTimeLogs();
                ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Debugging_clearLogSuccess", null), ResultType.Success, 3);
            };
            dialog.ShowDialog();
        }
    }

    /// <summary>
    /// State is keyed by serial number and kept for the lifetime of this view model, so logs and
    /// settings survive switching away and back; new states start on port 8000.
    /// </summary>
    private DeviceRealTimeLogState GetOrCreateDeviceState(string sn)
    {
        if (!_deviceStates.TryGetValue(sn, out var state))
        {
            state = new DeviceRealTimeLogState { SN = sn, Port = 8000 };
            _deviceStates[sn] = state;
        }

        return state;
    }

    private void SaveCurrentDeviceState()
    {
        if (_currentDeviceState == null)
        {
            return;
        }

        _currentDeviceState.LocalIp = RealTimeLogLocalIp;
        _currentDeviceState.Port = RealTimeLogPort;
        _currentDeviceState.IsRunning = IsRealTimeLogRunning;
        _currentDeviceState.LogType = RealTimeLogType;
        _currentDeviceState.SearchKeyword = RealTimeLogSearchKeyword;
    }

    private void RestoreDeviceState(string sn)
    {
        _currentDeviceState = GetOrCreateDeviceState(sn);
        OnPropertyChanged(nameof(RealTimeLogLocalIp));
        OnPropertyChanged(nameof(RealTimeLogPort));
        OnPropertyChanged(nameof(IsRealTimeLogRunning));
        OnPropertyChanged(nameof(RealTimeLogType));
        OnPropertyChanged(nameof(RealTimeLogSearchKeyword));
        RefreshLogDisplay();
    }

    private void ApplyAvailability(DeviceModel device)
    {
        // The device counts as usable only when it supports real-time logs and its status is
        // OnlineLogged.
        var supportsRealTimeLog = device.GetIsSupportRealTimeLog();
        var deviceIsOnline = device.Status == DeviceStatus.OnlineLogged;
        ValidDevice = supportsRealTimeLog && deviceIsOnline;

        if (ValidDevice)
        {
            UnavailableMessage = string.Empty;
            return;
        }

        // Any unusable device has its session stopped and state reset; the message checks missing
        // support first, then the logged-out status, and otherwise reports offline.
        StopRealTimeLogService(device, _currentDeviceState, true);
        if (!supportsRealTimeLog)
        {
            UnavailableMessage = "当前设备不支持实时日志";
        }
        else if (device.Status == DeviceStatus.OnlineNotLogged)
        {
            UnavailableMessage = "当前设备未登录，无法查看实时日志";
        }
        else
        {
            UnavailableMessage = "当前设备未在线，无法查看实时日志";
        }
    }

    private void EnsureDefaultPort()
    {
        // Only a stored port of 0 is replaced; 8000 passes the setter's range check.
        if (RealTimeLogPort == 0)
        {
            RealTimeLogPort = 8000;
        }
    }

    private void RefreshLocalIp(DeviceModel device)
    {
        // Prefers a local interface on the device's subnet so the device can reach the listener;
        // otherwise it takes the first address SystemInfoHelper returns, then loopback.
        var sameSubnetIp = GetLocalIpInSameSubnet(device.IpAddress);
        if (!string.IsNullOrEmpty(sameSubnetIp))
        {
            RealTimeLogLocalIp = sameSubnetIp;
            return;
        }

        var ipAddresses = SystemInfoHelper.GetIpAddresses();
        RealTimeLogLocalIp = ipAddresses is { Count: > 0 } ? ipAddresses[0] : "127.0.0.1";
    }

    private string? GetLocalIpInSameSubnet(string? deviceIp)
    {
        // Returns null for a blank or unparseable device IP, when no interface matches, or on any
        // exception, so the caller falls back.
        if (string.IsNullOrWhiteSpace(deviceIp))
        {
            return null;
        }

        try
        {
            if (!IPAddress.TryParse(deviceIp, out var deviceIpAddress) || deviceIpAddress == null)
            {
                return null;
            }

            // The first interface with a mask that matches wins; interfaces without a mask are
            // skipped.
            foreach (var (ipAddress, subnetMask) in SubnetHelper.GetNetworkInterfaceInfo())
            {
                if (subnetMask != null && IsInSameSubnet(deviceIpAddress, ipAddress, subnetMask))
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

    private static bool IsInSameSubnet(IPAddress deviceIp, IPAddress nicIp, IPAddress nicSubnetMask)
    {
        try
        {
            var deviceBytes = deviceIp.GetAddressBytes();
            var nicIpBytes = nicIp.GetAddressBytes();
            var nicMaskBytes = nicSubnetMask.GetAddressBytes();

            var deviceNetworkBytes = new byte[4];
            var nicNetworkBytes = new byte[4];

            for (int i = 0; i < 4; i++)
            {
                deviceNetworkBytes[i] = (byte)(deviceBytes[i] & nicMaskBytes[i]);
                nicNetworkBytes[i] = (byte)(nicIpBytes[i] & nicMaskBytes[i]);
            }

            // Address arrays shorter than four bytes throw inside the loop and end up as false in
            // the catch.
            return deviceNetworkBytes.SequenceEqual(nicNetworkBytes);
        }
        catch (Exception ex)
        {
            NLogHelper.LogError($"判断网段失败: {deviceIp} vs {nicIp}", ex);
            return false;
        }
    }

    private void RefreshLogDisplay()
    {
        lock (_updateLock)
        {
            // Queued entries are already in the state's Logs, so the full rebuild below includes
            // them; leaving them queued would append them twice.
            _pendingLogs.Clear();
        }

        _processedLogCount = 0;
        FormattedLogDocument = GenerateFormattedDocument();
    }

    /// <summary>
    /// 根据当前设备的搜索关键词、日志类型和彩色规则重新生成完整 FlowDocument
    /// </summary>
    private FlowDocument GenerateFormattedDocument()
    {
        var document = new FlowDocument
        {
            Background = new SolidColorBrush(Color.FromRgb(0, 0, 0)),
            Foreground = new SolidColorBrush(Color.FromRgb(192, 192, 192)),
            FontFamily = new FontFamily("Consolas"),
            FontSize = 12,
            LineHeight = 20
        };

        // All entries share one paragraph separated by newline runs, so n entries make 2n−1
        // inlines, a layout AppendLogToDocument relies on when trimming.
        var paragraph = new Paragraph { Margin = new Thickness(0) };
        var logs = _currentDeviceState?.Logs.Where(ShouldDisplayLog).ToList() ?? new List<RealTimeLogEntry>();
        var searchKeyword = _currentDeviceState?.SearchKeyword ?? string.Empty;
        for (var index = 0; index < logs.Count; index++)
        {
            var fullText = logs[index].Message;
            var run = new Run(fullText)
            {
                Foreground = GetLogForeground(fullText)
            };

            // Matching ignores case; a whitespace-only keyword highlights nothing.
            if (!string.IsNullOrWhiteSpace(searchKeyword) &&
                fullText.Contains(searchKeyword, StringComparison.OrdinalIgnoreCase))
            {
                run.Background = Brushes.Green;
            }

            paragraph.Inlines.Add(run);
            if (index < logs.Count - 1)
            {
                paragraph.Inlines.Add(new Run(Environment.NewLine));
            }
        }

        document.Blocks.Add(paragraph);
        // Records how many entries the new document holds so later appends know whether to add a
        // separator.
        _processedLogCount = logs.Count;
        return document;
    }

    private bool ShouldDisplayLog(RealTimeLogEntry log)
    {
        // A missing state or filter value 0 shows every entry, including system messages.
        var logType = _currentDeviceState?.LogType ?? 0;
        if (logType == 0)
        {
            return true;
        }

        // Type 5 (Lora) is also accepted; any other unknown value maps to -1, so nothing is
        // shown.
        var expectedType = logType switch
        {
            1 => LogType.TCP,
            2 => LogType.UDP,
            3 => LogType.SerialPort,
            4 => LogType.Sensor,
            5 => LogType.Lora,
            _ => (LogType)(-1)
        };

        return log.Type == expectedType;
    }

    private static Brush GetLogForeground(string fullText)
    {
        // The message must equal the localized text or the built-in fallback exactly; these are
        // the texts AppendSystemLog adds for connect and disconnect events.
        if (fullText == ResourceDictionaryManager.GetResource("RealTimeLog_System_DeviceConnected", "设备已连接") ||
            fullText == "设备已连接")
        {
            return Brushes.Green;
        }

        if (fullText == ResourceDictionaryManager.GetResource("RealTimeLog_System_DeviceDisconnected", "设备已断开") ||
            fullText == "设备已断开")
        {
            return Brushes.Red;
        }

        // Other entries get the same grey as the document's default foreground.
        return new SolidColorBrush(Color.FromRgb(192, 192, 192));
    }

    private void StartRealTimeLogService()
    {
        if (_currentDeviceModel == null || _currentDeviceState == null)
        {
            return;
        }

        try
        {
            _updateTimer?.Dispose();
            // The timer starts disarmed and is armed only by OnLogReceived when a batch begins.
            _updateTimer = new Timer(ProcessPendingLogs, null, Timeout.Infinite, Timeout.Infinite);
            _processedLogCount = 0;

            lock (_updateLock)
            {
                _pendingLogs.Clear();
            }

            // A port counts as blocked only when it is in use and not by one of this application's
            // own log servers, so restarting on the same port still works.
            var isPortUsed = NetworkHelper.IsTcpPortInUse(RealTimeLogPort) &&
                             !RealTimeLogService.Instance.IsPortUsedByThisSoftware(RealTimeLogPort);

            if (isPortUsed)
            {
                ResultBox.Instance.ShowResult(string.Format(
                    ResourceDictionaryManager.GetResource("RealTimeLog_PortInUse", null),
                    RealTimeLogPort), ResultType.Warning);
                // The running flag is left unchanged here, so the button keeps showing start.
                return;
            }

            // Registered before the server is created so entries arriving right after a connection
            // reach OnLogReceived.
            RealTimeLogService.Instance.SetLogReceivedCallback(OnLogReceived);
            var server = RealTimeLogService.Instance.CreateTcpServerForDevice(
                _currentDeviceModel.Sn,
                RealTimeLogLocalIp, RealTimeLogPort, OnServerStart, OnServerError, OnClientConnected,
                OnClientDisconnected);

            if (server == null)
            {
                ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("RealTimeLog_TcpStartFail", null),
                    ResultType.Warning);
                IsRealTimeLogRunning = false;
                return;
            }

            // Registration ties the serial number to the device IP in the shared service;
            // StopRealTimeLogService undoes it by serial number.
            RealTimeLogService.Instance.RegisterDevice(_currentDeviceModel.Sn, _currentDeviceModel.IpAddress);

            _currentDeviceState.ServerInstance = server;

            // 开启会话时向设备下发本机监听地址，允许设备连接工具菜单监听端口
            SendStartLogSocketCommand();


            // Set only after every step above has succeeded; OnServerError can still clear it
            // later on the UI thread.
            IsRealTimeLogRunning = true;
        }
        catch (Exception ex)
        {
            NLogHelper.LogError($"启动实时日志服务失败: {ex.Message}", ex);
            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("RealTimeLog_ServiceStartFail", null),
                ResultType.Warning);
            IsRealTimeLogRunning = false;
        }
    }

    private void StopRealTimeLogService(
        DeviceModel? device,
        DeviceRealTimeLogState? state,
        bool resetState)
    {
        // Nothing is stopped or reset when either the device or its state is missing.
        if (device == null || state == null)
        {
            return;
        }

        try
        {
            RealTimeLogService.Instance.UnregisterDevice(device.Sn);
            state.ServerInstance = null;
            // The state is changed directly, not through the property, so a device other than the
            // current one can be stopped; the notifications then refresh whatever is current.
            state.IsRunning = false;
            OnPropertyChanged(nameof(IsRealTimeLogRunning));
            OnPropertyChanged(nameof(StartButtonText));

            // The shared service holds one device at a time, so it is pointed at this device
            // before sending the stop command.
            RealTimeLogService.Instance.SetDeviceModel(device);
            RealTimeLogService.Instance.SendStopLogSocketCommand(result =>
            {
                if (result.IsSuccess)
                {
                    NLogHelper.LogInfo($"StopLogSocket命令发送成功，设备: {device.Sn}");
                }
                else
                {
                    NLogHelper.LogWarn($"StopLogSocket命令发送失败: {result.Message}，设备: {device.Sn}");
                }
            });

            // Used when the device became unusable; afterwards port, filter and keyword are
            // re-notified and the document is rebuilt from the reset state.
            if (resetState)
            {
                // 设备不可用时重置本地设备会话状态
                RealTimeLogStateResetter.ResetForUnavailableDevice(state);
                OnPropertyChanged(nameof(RealTimeLogPort));
                OnPropertyChanged(nameof(RealTimeLogType));
                OnPropertyChanged(nameof(RealTimeLogSearchKeyword));
                RefreshLogDisplay();
            }
        }
        catch (Exception ex)
        {
            // Failures are only logged, so callers such as ApplySelectedDevice continue with the
            // switch.
            NLogHelper.LogError($"停止实时日志服务失败: {ex.Message}", ex);
        }
    }

    /// <summary>
    /// 定时批量处理日志
    /// </summary>
    private void ProcessPendingLogs(object? _)
    {
        List<RealTimeLogEntry> logsToAdd;
        // The queue is swapped out under the lock so new entries can be queued while this batch is
        // rendered on the UI thread.
        lock (_updateLock)
        {
            if (_pendingLogs.Count == 0)
            {
                return;
            }

            logsToAdd = new List<RealTimeLogEntry>(_pendingLogs);
            _pendingLogs.Clear();
        }

        UiDispatcherHelper.Invoke(() =>
        {
            var hasNewLog = false;
            foreach (var log in logsToAdd)
            {
                if (AppendLogToDocument(log))
                {
                    hasNewLog = true;
                }
            }

            // Raised at most once per batch and only if some entry passed the filter, so the
            // window scrolls once per flush.
            if (hasNewLog)
            {
                LogAppended?.Invoke(this, EventArgs.Empty);
            }
        });
    }

    /// <summary>
    /// 将单条日志追加到文档末尾
    /// </summary>
    private bool AppendLogToDocument(RealTimeLogEntry logEntry)
    {
        // Builds the document if none is cached yet, before any entry is appended.
        if (_formattedLogDocument == null)
        {
            _formattedLogDocument = GenerateFormattedDocument();
        }

        // Filtered-out entries stay in the stored list and show up later if the filter changes.
        if (!ShouldDisplayLog(logEntry))
        {
            return false;
        }

        Paragraph paragraph;
        if (_formattedLogDocument.Blocks.LastBlock is Paragraph lastParagraph)
        {
            paragraph = lastParagraph;
            if (_processedLogCount > 0)
            {
                // A separator precedes the new run only when an entry is already shown, keeping
                // the 2n−1 layout.
                paragraph.Inlines.Add(new Run(Environment.NewLine));
            }
        }
        else
        {
            paragraph = new Paragraph { Margin = new Thickness(0) };
            _formattedLogDocument.Blocks.Add(paragraph);
        }

        var fullText = logEntry.Message;
        var run = new Run(fullText)
        {
            Foreground = GetLogForeground(fullText)
        };

        var searchKeyword = _currentDeviceState?.SearchKeyword ?? string.Empty;
        if (!string.IsNullOrWhiteSpace(searchKeyword) &&
            fullText.Contains(searchKeyword, StringComparison.OrdinalIgnoreCase))
        {
            run.Background = Brushes.Green;
        }

        paragraph.Inlines.Add(run);
        _processedLogCount++;
        // Each pass removes the oldest entry and the newline after it; 10001 entries (20001
        // inlines) drop to 10000 entries and 19999 inlines.
        while (_processedLogCount > MaxLogCount && paragraph.Inlines.Count > 1)
        {
            paragraph.Inlines.Remove(paragraph.Inlines.FirstInline);
            paragraph.Inlines.Remove(paragraph.Inlines.FirstInline);
            _processedLogCount--;
        }

        return true;
    }

    private void OnLogReceived(string deviceSn, RealTimeLogEntry logEntry)
    {
        if (!IsRealTimeLogRunning)
        {
            return;
        }

        // Entries whose source resolves to a known state are stored even for devices not currently
        // shown, but only while the current device is running.
        var actualSn = ResolveDeviceSn(deviceSn);
        if (actualSn != null && _deviceStates.TryGetValue(actualSn, out var deviceState))
        {
            UiDispatcherHelper.Invoke(() =>
            {
                deviceState.Logs.Add(logEntry);
                // Keeps each device's list at MaxLogCount by dropping the oldest entries first.
                while (deviceState.Logs.Count > MaxLogCount)
                {
                    deviceState.Logs.RemoveAt(0);
                }

                // Only the current device's entries are queued for display; others are just stored
                // until that device is selected.
                if (actualSn == _currentDeviceModel?.Sn)
                {
                    lock (_updateLock)
                    {
                        _pendingLogs.Add(logEntry);
                        // Only the first log of a batch arms the one-shot timer for 100 ms from
                        // now, so a steady stream is still flushed every 100 ms; the timer never
                        // repeats by itself.
                        if (_pendingLogs.Count == 1)
                        {
                            _updateTimer?.Change(BatchUpdateIntervalMs, Timeout.Infinite);
                        }
                    }
                }
            });
        }
        else
        {
            NLogHelper.LogWarn($"收到未知设备 {deviceSn} 的日志，日志将被丢弃");
        }
    }

    private string? ResolveDeviceSn(string deviceSn)
    {
        // A source that is already a known serial number is used as is.
        if (_deviceStates.ContainsKey(deviceSn))
        {
            return deviceSn;
        }

        // A source given as an IP address is mapped to a stored serial number. It matches when a
        // state's LocalIp equals it, or on the current device's state whenever it equals the
        // current device's IP.
        if (IPAddress.TryParse(deviceSn, out _))
        {
            foreach (var kvp in _deviceStates)
            {
                if (kvp.Value.LocalIp == deviceSn || (_currentDeviceModel?.IpAddress == deviceSn && kvp.Key == _currentDeviceModel.Sn))
                {
                    return kvp.Key;
                }
            }
        }

        // Any other source is attributed to the current device; null results only when no device
        // is selected, and the entry is then dropped.
        return _currentDeviceModel?.Sn;
    }

    private void OnServerStart()
    {
        NLogHelper.LogInfo($"TCP服务器已启动，监听 {RealTimeLogLocalIp}:{RealTimeLogPort}");
        // Adds a system entry to the current device's log; with filter 0 it appears in the rebuilt
        // document.
        AppendSystemLog(ResourceDictionaryManager.GetResource("RealTimeLog_System_ServerStarted", "服务已开启"));
    }

    private void OnServerError()
    {
        UiDispatcherHelper.Invoke(() =>
        {
            // Marshalled to the UI thread because the flag drives bound properties; the server
            // instance stays recorded in the state.
            IsRealTimeLogRunning = false;
            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("RealTimeLog_TcpStartFail", null),
                ResultType.Warning);
        });
    }

    private void OnClientConnected()
    {
        NLogHelper.LogInfo("设备已连接到实时日志服务器");
        AppendSystemLog(ResourceDictionaryManager.GetResource("RealTimeLog_System_DeviceConnected", "设备已连接"));
    }

    private void OnClientDisconnected()
    {
        NLogHelper.LogInfo("设备已断开实时日志服务器连接");
        AppendSystemLog(ResourceDictionaryManager.GetResource("RealTimeLog_System_DeviceDisconnected", "设备已断开"));
    }

    /// <summary>
    /// System entries are added with type Info and the local time, then the whole document is
    /// rebuilt instead of going through the timer batch.
    /// </summary>
    private void AppendSystemLog(string message)
    {
        if (_currentDeviceState == null)
        {
            return;
        }
        
        UiDispatcherHelper.Invoke(() =>
        {
            _currentDeviceState.Logs.Add(new RealTimeLogEntry
            {
                Timestamp = DateTime.Now,
                Type = LogType.Info,
                Message = message
            });
            RefreshLogDisplay();
        });
    }

    /// <summary>
    /// Tells the device which local IP and port to connect to; the result arrives through the
    /// callback, where failure is logged and a warning is shown.
    /// </summary>
    private void SendStartLogSocketCommand()
    {
        if (_currentDeviceModel == null)
        {
            return;
        }

        // The shared service is pointed at the current device before each command because it
        // serves one device model at a time.
        RealTimeLogService.Instance.SetDeviceModel(_currentDeviceModel);
        RealTimeLogService.Instance.SendStartLogSocketCommand(RealTimeLogLocalIp, RealTimeLogPort, result =>
        {
            if (result.IsSuccess)
            {
                NLogHelper.LogInfo($"发送StartLogSocket命令到设备 {_currentDeviceModel.IpAddress}，日志服务器: {RealTimeLogLocalIp}:{RealTimeLogPort}");
            }
            else
            {
                NLogHelper.LogWarn($"StartLogSocket命令发送失败: {result.Message}");
                ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("RealTimeLog_ServiceStartFail", null),
                    ResultType.Warning);
            }
        });
    }
}
