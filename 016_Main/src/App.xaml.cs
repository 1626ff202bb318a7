/*
 * Runs the WPF application's startup, configuration loading, global error handling and shutdown,
 * and recovers from render-thread failures. Startup takes the first argument as a custom-protocol
 * URL and forwards it to a running instance, or otherwise hands other same-named processes to
 * ProcessHelper.KillAllProcess. It then starts shared services and reads the version and OEM files
 * on a background task, applying them in a callback. Dispatcher exceptions carrying the
 * render-failure HRESULT are grouped into 60-second bursts; the first in a burst logs context,
 * arms a pending restart and publishes a message. A timer-driven check restarts the process only
 * when the main window is foreground, shows hang evidence, is past the startup block and has not
 * restarted before.
 */
using Base.MessageCenter;
using Brireria.Base.TrackingPoint;
using Brireria.Base.TrackingPoint.Helper;
using Brireria.Base.TrackingPoint.Models.Enums;
using Brireria.Base.TrackingPoint.Models.Properties;
using Brireria.Core.CommonConfig.Config;
using brireria.Core.Device;
using brireria.Core.Device.Model.Device;
using Config;
using Config.Upgrade;
using Main.UiMonitor;
using Newtonsoft.Json;
using Brireria.Base.DB;
using Brireria.Base.Log;
using Brireria.Base.Utils.Concurrency;
using Brireria.Base.Utils.Helper;
using Brireria.Bll.Device;
using Brireria.Bll.Device.Monitor;
using Brireria.UI.Cloud.AIAgent;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;

namespace Main
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        /// <summary>
        /// HRESULT compared against Exception.HResult; the unchecked cast is needed because the
        /// literal exceeds int.MaxValue, so it becomes the matching negative int value.
        /// </summary>
        private const int HResultUceRenderThreadFailure = unchecked((int)0x88980406);
        private const string UceRenderThreadFailureName = "UCEERR_RENDERTHREADFAILURE";
        /// <summary>
        /// Number of render-thread failures seen since _uceRenderFailureBurstWindowStartUtc;
        /// LogUceRenderThreadFailure resets it when a new 60-second window opens.
        /// </summary>
        private static int _uceRenderFailureBurstCount;
        /// <summary>
        /// Lets TriggerUceRecovery run once per burst window; cleared together with the burst count
        /// on window reset.
        /// </summary>
        private static bool _uceRecoveryTriggeredInBurst;
        /// <summary>
        /// Created lazily on first schedule and reused; Stop then Start on each schedule means only
        /// the last request within the delay produces a tick.
        /// </summary>
        private static DispatcherTimer? _uceRenderThreadFailureRestartTimer = null;
        /// <summary>
        /// Set by ArmRenderThreadFailureRestart and checked by every scheduling path; the timer
        /// tick clears it when restart is ruled out, but keeps it when the window is merely not in
        /// the foreground.
        /// </summary>
        private static bool _pendingRestartAfterRenderThreadFailure;
        /// <summary>
        /// True from the start of a restart attempt; reset only if the attempt fails, so a
        /// successful attempt blocks all further scheduling until the process exits.
        /// </summary>
        private static bool _restartInProgress;
        /// <summary>
        /// Limits automatic restart to once per process; reset only when the restart attempt itself
        /// fails.
        /// </summary>
        private static bool _autoRestartTriggeredInCurrentProcess;
        /// <summary>
        /// Payload saved when a restart is armed and read back by the timer tick; cleared whenever
        /// the pending flag is cleared.
        /// </summary>
        private static UceRenderFailurePayload? _pendingRenderThreadFailurePayload;
        /// <summary>
        /// A restart that would happen within 10 minutes of ProcessStartUtc is dropped outright
        /// (pending cleared), not postponed.
        /// </summary>
        private static readonly TimeSpan UceRenderThreadFailureAutoRestartBlockAfterStartup = TimeSpan.FromMinutes(10);
        /// <summary>
        /// Delay between a schedule request and the foreground/hang check, letting activation
        /// settle before IsHungAppWindow is consulted.
        /// </summary>
        private static readonly TimeSpan UceRenderThreadFailureForegroundCheckDelay = TimeSpan.FromMilliseconds(1500);
        /// <summary>
        /// A UI freeze reported within this window before the tick counts as hang evidence even if
        /// IsHungAppWindow returns false.
        /// </summary>
        private static readonly TimeSpan UceRenderThreadFailureFreezeEvidenceWindow = TimeSpan.FromSeconds(10);
        /// <summary>
        /// Set when the App type's static fields initialize, so it approximates process start for
        /// the startup block.
        /// </summary>
        private static readonly DateTime ProcessStartUtc = DateTime.UtcNow;
        /// <summary>
        /// DateTime.MinValue means no burst window has been opened yet.
        /// </summary>
        private static DateTime _uceRenderFailureBurstWindowStartUtc = DateTime.MinValue;
        /// <summary>
        /// Written by OnUiFreezeDetected; DateTime.MinValue means no freeze has been seen, which
        /// the tick treats as no evidence.
        /// </summary>
        private static DateTime _lastUiFreezeDetectedUtc = DateTime.MinValue;
        /// <summary>
        /// Created in InitializeUiMonitoring and disposed first in OnExit.
        /// </summary>
        private UiResponsivenessMonitor? _uiMonitor;
        /// <summary>
        /// Only created when a protocol URL is present on the command line.
        /// </summary>
        private static SingleInstanceManager? _singleInstanceManager;
        /// <summary>
        /// Holds the first command-line argument when it matches the protocol prefix; stays null
        /// otherwise.
        /// </summary>
        public static string? StartupUrl { get; set; }
        /// <summary>
        /// Called once near the end of Application_Startup.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool SetProcessDPIAware();

        /// <summary>
        /// Used by the restart timer tick as one of the two sources of hang evidence.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool IsHungAppWindow(IntPtr hWnd);

        /// <summary>
        /// The handler is removed before being added so it is registered only once; it is
        /// dispatched at Background priority and drives the deferred restart check.
        /// </summary>
        public App()
        {
            Startup += Application_Startup;
            MessageCenter.Instance.Unsubscribe(
                "MainWindowActivatedStable",
                OnMainWindowActivatedStableForRenderThreadFailureRestart);
            MessageCenter.Instance.Subscribe(
                "MainWindowActivatedStable",
                OnMainWindowActivatedStableForRenderThreadFailureRestart,
                false,
                DispatcherPriority.Background);
        }

        /// <summary>
        /// Order matters: logging is initialized first so every later step can log, the
        /// single-instance decision can exit before any service starts, and exception handlers are
        /// attached after the queue, socket bootstrap and config read are started.
        /// </summary>
        private void Application_Startup(object? sender, StartupEventArgs startupEventArgs)
        {
            Thread.CurrentThread.Name = "Main";
            NLogHelper.Init(CommonFolderHelper.LogFilesFolder);
            NLogHelper.LogDebug("[StartupTiming] Application_Startup.Begin");

            // Used only on the no-URL path to find other processes of the same application.
            string myName = Process.GetCurrentProcess().ProcessName;

            // 处理命令行参数，检查是否是自定义协议 URL
            string? protocolUrl = null;
            // Only the first argument is inspected; the prefix match ignores case, so an
            // upper-case scheme is accepted too.
            if (startupEventArgs.Args.Length > 0)
            {
                string arg = startupEventArgs.Args[0];
                // 检查是否是 viplex:// 协议
                if (!string.IsNullOrEmpty(arg) && arg.StartsWith("viplex://", StringComparison.OrdinalIgnoreCase))
                {
                    protocolUrl = arg;
                    StartupUrl = arg;
                    NLogHelper.LogInfo(LogModuleType.App, $"收到自定义协议 URL: {arg}");
                }
            }

            // 如果收到短链且检测到已运行实例，先尝试转发给已运行实例
            if (!string.IsNullOrEmpty(protocolUrl))
            {
                NLogHelper.LogDebug("[StartupTiming] Application_Startup.SingleInstance.Check.Begin");
                // When a running instance accepts the URL, this process exits with code 0 before
                // the queue, socket bootstrap or config read begins.
                _singleInstanceManager = new SingleInstanceManager();
                bool sentToRunningInstance = _singleInstanceManager.HasRunningInstanceAndSendUrl(protocolUrl);
                NLogHelper.LogDebug($"[StartupTiming] Application_Startup.SingleInstance.Check.End sentToRunningInstance={sentToRunningInstance}");

                if (sentToRunningInstance)
                {
                    NLogHelper.LogInfo(LogModuleType.App, "短链已发送给已运行实例，退出当前实例");
                    System.Environment.Exit(0);
                    return;
                }
            }
            else
            {
                // 不是收到短链，执行正常的关闭已存在实例的逻辑
                NLogHelper.LogDebug("[StartupTiming] Application_Startup.KillExistingProcess.Begin");
                // Without a URL no forwarding is attempted; this process's name is passed to
                // ProcessHelper.KillAllProcess instead.
                ProcessHelper.KillAllProcess(myName, false);
                NLogHelper.LogDebug("[StartupTiming] Application_Startup.KillExistingProcess.End");
            }
            // Started here and stopped in OnExit with StopDefaultAsync.
            BackgroundTaskQueue.StartDefault();

            NLogHelper.LogDebug("[StartupTiming] Application_Startup.WebSocketChannelBootstrap.Initialize.Begin");
            WebSocketChannelBootstrap.Initialize();
            NLogHelper.LogDebug("[StartupTiming] Application_Startup.WebSocketChannelBootstrap.Initialize.End");

            // Returns at once; the files are read on a background task and applied later in the
            // callback, which also starts UI monitoring.
            ReadConfigInfo();

            // ===== 全局异常处理 =====
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            // The handler marks every dispatcher exception as handled, so exceptions on the UI
            // thread are logged rather than ending the application.
            DispatcherUnhandledException += Application_DispatcherUnhandledException;
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;

            SetProcessDPIAware();

            // Queued at ApplicationIdle priority so warmup waits until the dispatcher has no
            // higher-priority work; the returned task is deliberately discarded.
            Dispatcher.InvokeAsync(() => _ = AiAgentWebViewWarmupService.TryStart(), DispatcherPriority.ApplicationIdle);
        }

        /// <summary>
        /// Runs from the ReadConfigInfo callback; any construction or start error is logged and the
        /// application continues without monitoring.
        /// </summary>
        private void InitializeUiMonitoring()
        {
            try
            {
                // 检查主线程响应情况的间隔，发布模式和测试模式创建不同的检查间隔
                int checkInterval = CommonAppConfig.IsReleaseVersion ? 3000 : 2000;
                // 3000 in release builds and 2000 otherwise, passed straight to the monitor.
                _uiMonitor = new UiResponsivenessMonitor(checkInterval);
                // Subscribed before Start so a freeze reported right after starting is not missed.
                _uiMonitor.UiFreezeDetected += OnUiFreezeDetected;
                _uiMonitor.Start();
            }
            catch (Exception ex)
            {
                NLogHelper.LogError(LogModuleType.App, "UI Monitoring Initialization Error:", ex);
            }
        }

        /// <summary>
        /// The timestamp is written before any early return, so the restart check sees freeze
        /// evidence even when no window is active or window inspection fails.
        /// </summary>
        private void OnUiFreezeDetected(object? sender, UiFreezeEventArgs e)
        {
            _lastUiFreezeDetectedUtc = DateTime.UtcNow;
            NLogHelper.LogError(LogModuleType.UI, e.ToString());

            try
            {
                // The rest only adds active-window details to the log; all exceptions here are
                // swallowed so logging cannot fault the monitor's event.
                if (Application.Current == null) return;

                var activeWindow = Application.Current.Windows
                    .OfType<Window>()
                    .FirstOrDefault(w => w.IsActive);
                if (activeWindow == null) return;

                var windowType = activeWindow.GetType().FullName ?? activeWindow.GetType().Name;
                var ownerType = activeWindow.Owner?.GetType().FullName ?? activeWindow.Owner?.GetType().Name ?? "(none)";

                NLogHelper.LogError(LogModuleType.UI,
                    $"[UI FREEZE] ActiveWindow: {windowType} | Title: {activeWindow.Title} | Owner: {ownerType}");
            }
            catch
            {
            }
        }
        /// <summary>
        /// Returns the run of digits at the start of the input, stopping at the first non-digit.
        /// Example: "123456789CTM42" gives "123456789"; "V2" gives an empty string; null or empty
        /// input gives "0".
        /// </summary>
        private static string ExtractLeadingNumberString(string? input)
        {
            if (string.IsNullOrEmpty(input))
                return "0";

            var sb = new StringBuilder();
            foreach (char c in input)
            {
                if (char.IsDigit(c))
                    sb.Append(c);
                else
                    break;
            }

            return sb.ToString();
        }

        /// <summary>
        /// The background function reads each file in its own try block, so a bad version file
        /// still lets the OEM file load, and either result may be null. The second function
        /// receives the tuple and applies whatever was read.
        /// </summary>
        private void ReadConfigInfo()
        {
            TaskAsyncHelper.Run(() =>
            {
                SoftVersion? version = null;
                OEMInfo? oemInfo = null;

                try
                {
                    string file = CommonFolderHelper.GetStartupPath(@"AboutConfig.ini", @"Config");
                    NLogHelper.LogInfo($@"ReadVersionInfo {file}");

                    // A missing or unreadable file throws into the catch below, which nulls the
                    // version.
                    version = FileManager.ObjectFromFile<SoftVersion>(file);

                    // Example: VersionCode "123456789CTM42" yields "123456789", nine digits, which
                    // passes the length check below.
                    string number = ExtractLeadingNumberString(version.VersionCode);

                    // A short or missing code is only logged; parsing continues, so the version is
                    // still applied with whatever values could be parsed.
                    if (string.IsNullOrEmpty(version.VersionCode) || number.Length < 9)
                    {
                        NLogHelper.LogError(@"App Version Code is error "+ version.VersionCode);
                    }

                    // An empty digit string fails TryParse, leaving VersionCodeInt at its default.
                    if(long.TryParse(number, out long versionCodeInt))
                    {
                        version.VersionCodeInt = versionCodeInt;
                    }
               
                    // Example: "123456789CTM42" splits into "123456789" and "42", setting
                    // CTMCodeInt to 42. A null VersionCode gives an empty array, and text after
                    // the marker that is not purely numeric leaves CTMCodeInt unset.
                    string[] verlist = version.VersionCode?.Split("CTM")?? Array.Empty<string>();
                    if (verlist.Length > 1 && long.TryParse(verlist[1], out long ctmcode))
                    {
                        version.CTMCodeInt = ctmcode;
                    }
                }
                catch (Exception ex)
                {
                    NLogHelper.LogError("ReadVersionInfo Exception", ex);
                    // Any exception discards the whole object, even fields already parsed, so the
                    // callback skips all version-dependent setup.
                    version = null;
                }

                try
                {
                    string file = CommonFolderHelper.GetStartupPath(@"OEMConfig.ini", @"Config");
                    NLogHelper.LogInfo($@"OEMInfo {file}");

                    oemInfo = FileManager.ObjectFromFile<OEMInfo>(file);
                }
                catch (Exception ex)
                {
                    NLogHelper.LogError("ReadOEMInfo Exception", ex);
                    oemInfo = null;
                }

                NLogHelper.LogDebug($"[StartupTiming] ReadConfigInfo.Background.End hasVersion={version != null} hasOem={oemInfo != null}");

                // The tuple itself is always non-null here; only its items may be null.
                return Tuple.Create(version, oemInfo);
            }, tuple =>
            {
                if (tuple == null)
                {
                    NLogHelper.LogDebug("[StartupTiming] ReadConfigInfo.UiCallback.End outcome=nullTuple");
                    return;
                }

                SoftVersion? version = tuple.Item1;
                OEMInfo? oemInfo = tuple.Item2;
                NLogHelper.LogDebug($"[StartupTiming] ReadConfigInfo.UiCallback.Begin hasVersion={version != null} hasOem={oemInfo != null}");

                // OEM settings are applied before the version block, so UpdateLogPath below reads
                // LogFilesFolder after UpdateOEM has run.
                if (oemInfo != null)
                {
                    CommonAppConfig.UpdateOEM(oemInfo.IsOEM, oemInfo.IsCloseAPPStore, oemInfo.DataFolderName);
                    NLogHelper.LogInfo(LogModuleType.Normal, $@"IsOEM: {CommonAppConfig.IsOEM}, IsCloseAppStore:{CommonAppConfig.IsCloseAppStore}");
                }

                // Everything in this block, including the database upgrade and settings restore,
                // is skipped when the version file could not be read.
                if (version != null)
                {
                    CommonAppConfig.UpdateVersion(version.VersionName, version.VersionCodeInt, version.CTMCodeInt);

                    NLogHelper.LogInfo(LogModuleType.DeviceMessage, "开始初始化宿主环境缓存");
                    DesktopHostEnvironmentCache.Initialize();
                    NLogHelper.LogInfo(LogModuleType.DeviceMessage, "宿主环境缓存初始化调用完成");
                    NLogHelper.UpdateLogPath(CommonFolderHelper.LogFilesFolder);
                    NLogHelper.LogInfo(LogModuleType.Normal, $@"App Version: {CommonAppConfig.VersionName}, Code:{CommonAppConfig.VersionCode}, CTM:{CommonAppConfig.CtmCode}");
                    NLogHelper.LogDebug("[StartupTiming] ReadConfigInfo.DbUpgrade.Begin");
                    // The upgrade runs synchronously inside the callback, before monitoring starts
                    // and before the start event is tracked.
                    NvDbManager.Instance.Upgrade();
                    NLogHelper.LogDebug("[StartupTiming] ReadConfigInfo.DbUpgrade.End");


                    CommonAppConfig.UpdateAutoScreenShot(CommonConfigSp.GetInstance().IsAutoScreenShot());

                    // Removing before adding keeps a single subscription; it is attached before
                    // UpdateDistinctId so a change raised by that call is saved through
                    // UserDistinctIdChanged.
                    CommonAppConfig.UserDistinctIdChanged -= UserDistinctIdChanged;
                    CommonAppConfig.UserDistinctIdChanged += UserDistinctIdChanged;
                    CommonAppConfig.UpdateDistinctId(CommonConfigSp.GetInstance().GetDistinctId());

                    // 初始化ArpRule功能状态
                    CommonAppConfig.UpdateIsStartArp(CommonConfigSp.GetInstance().IsStartArp());
                }

                // 初始化UI响应性监控
                InitializeUiMonitoring();

                // 跟踪 ExpressStart 事件
                TrackingPointManager.Instance.TryTrackStart(() =>
                    TrackingPointBuilder.BuildExpressStartProperties("", "", "", "", "", null));

                // 启动后延迟60s采集为连线列表，上报为连线列表任务
                Task.Delay(60000).ContinueWith(_ =>
                {
                    // 获取当前设备列表并分类，提取设备名称和 SN，构建 JSON 字符串
                    var allModels = DeviceManager.Instance.QueryDeviceModels(d => true)?.ToList() ?? new List<DeviceModel>();
                    // Devices online with or without login count as online; devices in any other status appear
                    // in neither list.
                    var onlineDevices = allModels.Where(d => d.Status == DeviceStatus.OnlineLogged || d.Status == DeviceStatus.OnlineNotLogged).ToList();
                    // Only Offline counts here; together with the online filter above, devices in
                    // other statuses are reported in neither list.
                    var offlineDevices = allModels.Where(d => d.Status == DeviceStatus.Offline).ToList();

                    // 从设备模型中提取名称和 SN，构建字典列表
                    var onlineDeviceList = onlineDevices.Select(d => new { name = d.ProductName ?? "", sn = d.Sn ?? "" }).ToList();
                    // Produces a JSON array such as [{"name":"A","sn":"B"}]; null name or SN
                    // becomes an empty string, and no devices gives "[]".
                    var onlineDeviceListJson = JsonConvert.SerializeObject(onlineDeviceList);

                    var offlineDeviceList = offlineDevices.Select(d => new { name = d.ProductName ?? "", sn = d.Sn ?? "" }).ToList();
                    var offlineDeviceListJson = JsonConvert.SerializeObject(offlineDeviceList);

                    // 跟踪 ConnectList 事件（操作类型为 DeviceStatusReport）
                    TrackingPointManager.Instance.TryTrackConnectList(
                        ConnectListOperationType.DeviceStatusReport,
                        () => TrackingPointBuilder.BuildConnectListProperties(onlineDeviceListJson, offlineDeviceListJson));
                });

                // Logged as soon as the 60-second delayed report has been scheduled, not after it
                // runs.
                NLogHelper.LogDebug($"[StartupTiming] ReadConfigInfo.UiCallback.End hasVersion={version != null} hasOem={oemInfo != null}");
            });
        }
        /// <summary>
        /// Persists each new distinct ID so the value restored at the next start matches the latest
        /// change.
        /// </summary>
        private void UserDistinctIdChanged(object? sender, string e)
        {
            CommonConfigSp.GetInstance().SaveDistinctId(e);
        }

        /// <summary>
        /// Only logs; this event cannot keep the process alive, and the object is passed as null
        /// when it is not an Exception.
        /// </summary>
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            NLogHelper.LogError(LogModuleType.App, @"异常崩溃：", e.ExceptionObject as Exception);
        }

        /// <summary>
        /// Render-thread failures go to the burst logic and return early; every other exception is
        /// logged, with the missing key for resource lookups, and also marked handled.
        /// </summary>
        private static void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            if (IsUceRenderThreadFailure(e.Exception))
            {
                LogUceRenderThreadFailure(e.Exception);
                NLogHelper.LogError(LogModuleType.App, @"Application_DispatcherUnhandledException:UCEERR", e.Exception);
                e.Handled = true;
                // 当前 burst 第一次命中时已立即触发恢复，这里避免重复调用 TriggerUceRecovery。
                return;
            }

            if (e.Exception is ResourceReferenceKeyNotFoundException rrKeyNotFoundEx)
            {
                NLogHelper.LogError(LogModuleType.App, $@"Application_DispatcherUnhandledException: kye == {rrKeyNotFoundEx.Key}", e.Exception);
            }
            else
            {
                NLogHelper.LogError(LogModuleType.App, @"Application_DispatcherUnhandledException:", e.Exception);
            }

            e.Handled = true;
        }

        /// <summary>
        /// Matches either a COMException or any other exception carrying the same HRESULT; a null
        /// exception yields false.
        /// </summary>
        private static bool IsUceRenderThreadFailure(Exception exception)
        {
            if (exception is COMException comEx && comEx.HResult == HResultUceRenderThreadFailure)
            {
                return true;
            }

            return exception?.HResult == HResultUceRenderThreadFailure;
        }

        /// <summary>
        /// Worked example: failures at 0 s, 5 s and 61 s. At 0 s the window opens, the count is 1
        /// and recovery fires. At 5 s the count is 2, with no recovery and no log. At 61 s, more
        /// than 60 s after the window start, the count resets to 1 and recovery fires again.
        /// </summary>
        private static void LogUceRenderThreadFailure(Exception exception)
        {
            DateTime now = DateTime.UtcNow;
            if (_uceRenderFailureBurstWindowStartUtc == DateTime.MinValue ||
                (now - _uceRenderFailureBurstWindowStartUtc).TotalSeconds > 60)
            {
                _uceRenderFailureBurstWindowStartUtc = now;
                _uceRenderFailureBurstCount = 0;
                _uceRecoveryTriggeredInBurst = false;
                NLogHelper.LogInfo(LogModuleType.Normal, "[UceRecover] burst window reset");
            }

            _uceRenderFailureBurstCount++;
            if (!_uceRecoveryTriggeredInBurst)
            {
                _uceRecoveryTriggeredInBurst = true;
                TriggerUceRecovery(_uceRenderFailureBurstCount, exception);
            }

            // Detailed logging happens only at counts 1 and 10 and at every multiple of 50, so a
            // long burst does not flood the log.
            if (_uceRenderFailureBurstCount != 1 &&
                _uceRenderFailureBurstCount != 10 &&
                _uceRenderFailureBurstCount % 50 != 0)
            {
                return;
            }

            string activeWindow = TryGetActiveWindowSummary();
            string message =
                $"[UI RENDER] UCEERR_RENDERTHREADFAILURE burstCount={_uceRenderFailureBurstCount} " +
                $"windowStartUtc={_uceRenderFailureBurstWindowStartUtc:O} ActiveWindow={activeWindow}";

            // 使用 UI + Normal 两个模块写入同一条错误日志
            NLogHelper.LogError(LogModuleType.UI, message, exception);
            NLogHelper.LogError(LogModuleType.Normal, message, exception);
        }

        /// <summary>
        /// Any HRESULT other than the render-failure one is named by its eight-digit hexadecimal
        /// form.
        /// </summary>
        private static UceRenderFailurePayload CreateUceRenderFailurePayload(int burstCount, Exception exception)
        {
            int hResult = exception.HResult;
            string errorName = hResult == HResultUceRenderThreadFailure
                ? UceRenderThreadFailureName
                : $"0x{hResult:X8}";

            return new UceRenderFailurePayload(burstCount, hResult, errorName);
        }

        /// <summary>
        /// Does nothing unless a restart is armed and none is running; the message data, when a
        /// string, is folded into the schedule reason.
        /// </summary>
        private static void OnMainWindowActivatedStableForRenderThreadFailureRestart(object? sender, MessageEventArgs e)
        {
            if (!_pendingRestartAfterRenderThreadFailure || _restartInProgress)
            {
                return;
            }

            string reason = e.Data as string ?? "unknown";
            ScheduleRenderThreadFailureRestartCheck("MainWindowActivatedStable:" + reason);
        }

        /// <summary>
        /// The pending state is stored first; the check is scheduled now only when the main window
        /// is visible, not minimized and active, otherwise it waits for a later
        /// MainWindowActivatedStable message.
        /// </summary>
        private static void ArmRenderThreadFailureRestart(UceRenderFailurePayload payload)
        {
            _pendingRestartAfterRenderThreadFailure = true;
            _pendingRenderThreadFailurePayload = payload;

            Window? mainWindow = Application.Current?.MainWindow;
            bool isForeground = mainWindow is not null
                && mainWindow.IsVisible
                && mainWindow.WindowState != WindowState.Minimized
                && mainWindow.IsActive;

            NLogHelper.LogWarn(LogModuleType.Normal,
                $"[UceRestart] armed burst={payload.BurstCount} hResult=0x{payload.HResult:X8} error={payload.ErrorName} foreground={isForeground}");

            if (isForeground)
            {
                ScheduleRenderThreadFailureRestartCheck("armWhileForeground");
            }
        }

        /// <summary>
        /// Restarting the timer debounces requests: repeated calls within 1.5 s lead to one tick
        /// 1.5 s after the last call. The tick runs on the dispatcher thread at Background
        /// priority.
        /// </summary>
        private static void ScheduleRenderThreadFailureRestartCheck(string reason)
        {
            if (!_pendingRestartAfterRenderThreadFailure || _restartInProgress)
            {
                return;
            }

            if (_uceRenderThreadFailureRestartTimer == null)
            {
                _uceRenderThreadFailureRestartTimer = new DispatcherTimer(DispatcherPriority.Background)
                {
                    Interval = UceRenderThreadFailureForegroundCheckDelay
                };
                _uceRenderThreadFailureRestartTimer.Tick += OnUceRenderThreadFailureRestartTimerTick;
            }

            _uceRenderThreadFailureRestartTimer.Stop();
            _uceRenderThreadFailureRestartTimer.Start();
            NLogHelper.LogInfo(LogModuleType.Normal,
                $"[UceRestart] schedule reason={reason} delayMs={UceRenderThreadFailureForegroundCheckDelay.TotalMilliseconds:0}");
        }

        /// <summary>
        /// One-shot: the timer is stopped first. Checks run in order: foreground, window handle,
        /// hang evidence, startup block, then the single-restart limit. Example: failure at 12
        /// minutes, window foreground, freeze 4 s before the tick, so a restart follows; a freeze
        /// 15 s earlier with no hung window clears the pending state instead.
        /// </summary>
        private static void OnUceRenderThreadFailureRestartTimerTick(object? sender, EventArgs e)
        {
            _uceRenderThreadFailureRestartTimer?.Stop();

            if (!_pendingRestartAfterRenderThreadFailure || _restartInProgress)
            {
                return;
            }

            UceRenderFailurePayload? payload = _pendingRenderThreadFailurePayload;
            Window? mainWindow = Application.Current?.MainWindow;
            bool isForeground = payload is not null
                && mainWindow is not null
                && mainWindow.IsVisible
                && mainWindow.WindowState != WindowState.Minimized
                && mainWindow.IsActive;

            // Pending state is kept here so a later activation message can schedule the check
            // again.
            if (!isForeground)
            {
                NLogHelper.LogInfo(LogModuleType.Normal,
                    $"[UceRestart] skip reason=windowNotForeground payloadNull={payload is null} hasWindow={mainWindow is not null} active={mainWindow?.IsActive}");
                return;
            }

            var hwndSource = PresentationSource.FromVisual(mainWindow!) as HwndSource;
            IntPtr hwnd = hwndSource?.Handle ?? IntPtr.Zero;
            if (hwnd == IntPtr.Zero)
            {
                NLogHelper.LogWarn(LogModuleType.Normal, "[UceRestart] skip reason=invalidMainWindowHandle");
                return;
            }

            DateTime now = DateTime.UtcNow;
            bool recentUiFreeze =
                _lastUiFreezeDetectedUtc != DateTime.MinValue &&
                now - _lastUiFreezeDetectedUtc < UceRenderThreadFailureFreezeEvidenceWindow;
            bool isHung = false;

            try
            {
                isHung = IsHungAppWindow(hwnd);
            }
            catch (Exception ex)
            {
                NLogHelper.LogError(LogModuleType.Normal, "[UceRestart] IsHungAppWindow failed", ex);
            }

            // Without evidence the pending restart is dropped; a new one is armed only when a
            // later burst window triggers recovery again.
            if (!isHung && !recentUiFreeze)
            {
                _pendingRestartAfterRenderThreadFailure = false;
                _pendingRenderThreadFailurePayload = null;
                NLogHelper.LogInfo(LogModuleType.Normal,
                    $"[UceRestart] clearPending reason=noHangEvidence hwnd=0x{hwnd.ToInt64():X}");
                return;
            }

            // Inside the first 10 minutes the restart is cancelled rather than delayed, even
            // though hang evidence exists.
            if (now - ProcessStartUtc < UceRenderThreadFailureAutoRestartBlockAfterStartup)
            {
                _pendingRestartAfterRenderThreadFailure = false;
                _pendingRenderThreadFailurePayload = null;
                NLogHelper.LogWarn(LogModuleType.Normal,
                    $"[UceRestart] startupBlock skip hwnd=0x{hwnd.ToInt64():X} blockMinutes={UceRenderThreadFailureAutoRestartBlockAfterStartup.TotalMinutes:0}");
                return;
            }

            if (_autoRestartTriggeredInCurrentProcess)
            {
                _pendingRestartAfterRenderThreadFailure = false;
                _pendingRenderThreadFailurePayload = null;
                NLogHelper.LogWarn(LogModuleType.Normal,
                    $"[UceRestart] singleProcessLimit skip hwnd=0x{hwnd.ToInt64():X}");
                return;
            }

            RestartCurrentProcessAfterRenderThreadFailure(payload!, hwnd);
        }

        /// <summary>
        /// Both flags are set before anything else so re-entry is blocked; the new process is
        /// started before this one shuts down, and it is launched with no arguments, so its startup
        /// takes the no-URL path.
        /// </summary>
        private static void RestartCurrentProcessAfterRenderThreadFailure(UceRenderFailurePayload payload, IntPtr hwnd)
        {
            if (_restartInProgress)
            {
                return;
            }

            _restartInProgress = true;
            _autoRestartTriggeredInCurrentProcess = true;

            try
            {
                // Falls back to the main module file name when ProcessPath is unavailable.
                string executablePath = Environment.ProcessPath
                    ?? global::System.Diagnostics.Process.GetCurrentProcess().MainModule?.FileName
                    ?? string.Empty;
                if (string.IsNullOrWhiteSpace(executablePath))
                {
                    NLogHelper.LogError(LogModuleType.Normal, "[UceRestart] restart failed: empty executable path");
                    // Flags are reset so a later failure can still attempt a restart.
                    _restartInProgress = false;
                    _autoRestartTriggeredInCurrentProcess = false;
                    return;
                }

                var startInfo = new ProcessStartInfo
                {
                    FileName = executablePath,
                    UseShellExecute = true,
                    WorkingDirectory = Path.GetDirectoryName(executablePath) ?? string.Empty,
                };

                global::System.Diagnostics.Process.Start(startInfo);
                NLogHelper.LogError(LogModuleType.App,
                    $"[UceRestart] auto restart burst={payload.BurstCount} hResult=0x{payload.HResult:X8} error={payload.ErrorName} hwnd=0x{hwnd.ToInt64():X}");

                // Environment.Exit ends the process right away instead of waiting for the
                // dispatcher to finish shutting down.
                Application.Current?.Shutdown();
                Environment.Exit(0);
            }
            catch (Exception ex)
            {
                _restartInProgress = false;
                _autoRestartTriggeredInCurrentProcess = false;
                NLogHelper.LogError(LogModuleType.Normal, "[UceRestart] auto restart failed", ex);
            }
        }

        /// <summary>
        /// Context logging has its own try block so a failure there still lets the restart be armed
        /// and the message be published. Arming happens only for render-thread payloads, and
        /// publishing at Send priority delivers the notice ahead of queued dispatcher work.
        /// </summary>
        private static void TriggerUceRecovery(int burstCount, Exception exception)
        {
            NLogHelper.LogInfo(LogModuleType.Normal,
                $"[UceRecover] trigger burst={burstCount} mainWnd={Application.Current?.MainWindow?.GetType().Name ?? "null"}");

            try
            {
                var mainWindow = Application.Current?.MainWindow;
                var source = PresentationSource.FromVisual(mainWindow) as HwndSource;
                NLogHelper.LogInfo(LogModuleType.Normal,
                    $"[UceRecover] ctx burst={burstCount} " +
                    $"hwnd={(source?.Handle ?? IntPtr.Zero).ToString("X")} " +
                    $"isDisposed={source?.IsDisposed} " +
                    $"compositionTarget={source?.CompositionTarget?.GetType().Name ?? "null"} " +
                    $"primaryScreen={SystemParameters.PrimaryScreenWidth:0}x{SystemParameters.PrimaryScreenHeight:0} " +
                    $"monitorCount={System.Windows.Forms.SystemInformation.MonitorCount} " +
                    $"mainWindowState={mainWindow?.WindowState.ToString() ?? "null"} " +
                    $"mainWindowVis={mainWindow?.Visibility.ToString() ?? "null"} " +
                    $"renderMode={RenderOptions.ProcessRenderMode}");
            }
            catch (Exception ex)
            {
                NLogHelper.LogError(LogModuleType.Normal, "[UceRecover] ctx log failed", ex);
            }

            var payload = CreateUceRenderFailurePayload(burstCount, exception);
            if (payload.IsRenderThreadFailure)
            {
                ArmRenderThreadFailureRestart(payload);
            }

            try
            {
                MessageCenter.Instance.Publish(
                    null,
                    new MessageEventArgs("UceRenderFailureDetected", payload),
                    DispatcherPriority.Send);
            }
            catch (Exception ex)
            {
                NLogHelper.LogError(LogModuleType.Normal, "[UceRecover] publish UceRenderFailureDetected failed", ex);
            }
        }

        /// <summary>
        /// Returns a placeholder string in place of throwing, so it can be embedded directly in the
        /// burst log line.
        /// </summary>
        private static string TryGetActiveWindowSummary()
        {
            try
            {
                if (Application.Current == null)
                    return "(no app)";

                var activeWindow = Application.Current.Windows
                    .OfType<Window>()
                    .FirstOrDefault(w => w.IsActive);
                if (activeWindow == null)
                    return "(none)";

                var windowType = activeWindow.GetType().FullName ?? activeWindow.GetType().Name;
                var ownerType = activeWindow.Owner?.GetType().FullName ?? activeWindow.Owner?.GetType().Name ?? "(none)";
                return $"{windowType} | Title: {activeWindow.Title} | Owner: {ownerType}";
            }
            catch
            {
                return "(summary failed)";
            }
        }

        /// <summary>
        /// Logs the aggregated exception from a task whose failure was never observed.
        /// </summary>
        private static void TaskScheduler_UnobservedTaskException(object? sender, UnobservedTaskExceptionEventArgs e)
        {
            NLogHelper.LogError(LogModuleType.App, @"异常崩溃：", e.Exception);
        }

        /// <summary>
        /// Each shutdown step has its own try block so one failure does not skip the rest.
        /// Monitoring stops first, then the background queue, then device search, whose pending
        /// persistence gets up to 800 ms to flush before base.OnExit runs.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            // 停止 UI 监控，防止 OnExit 期间的主线程响应检查触发误报
            try
            {
                _uiMonitor?.Dispose();
            }
            catch (Exception ex)
            {
                NLogHelper.LogError(LogModuleType.App, "OnExit dispose Ui Monitor Exception", ex);
            }
            try
            {
                BackgroundTaskQueue.StopDefaultAsync(false).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                NLogHelper.LogError(LogModuleType.App, "OnExit stop BackgroundTaskQueue Exception", ex);
            }

            try
            {
                DeviceListService.StopSearchDevices();
                DeviceListService.Instance.FlushPendingDevicePersistAsync(TimeSpan.FromMilliseconds(800)).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                NLogHelper.LogError(LogModuleType.App, "OnExit flush pending device persist exception", ex);
            }

            base.OnExit(e);
        }
    }
}
