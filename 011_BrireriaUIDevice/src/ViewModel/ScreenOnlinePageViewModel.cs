/*
 * Drives the right-hand pane of the online-device screen: it picks which page to show for the
 * selected device, wires that page's view model and keeps the login, offline, auto-login and
 * restart flags current. A tree selection enters through OnTreeItemSelectChanged, which chooses a
 * landing page with GetDeviceSelectionLandingPage and builds it through one of the Set* methods or
 * PrepareProgramPageShell. Every page change then goes through UpdatePage, which unloads the
 * previous program view model and hands the page to the host's refresh callback. Program
 * activation is posted to the dispatcher, and the two program view models are cached for the life
 * of this object. Tab commands first await any pending hover screenshot, and message-center
 * subscriptions are added on load and selection and removed on unload.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Practices.Composite.Presentation.Commands;
using brireria.Core.Device;
using brireria.Core.Device.Model.Device;
using Brireria.Base.Log;
using Base.MessageCenter;
using Brireria.Base.TrackingPoint;
using Brireria.Base.TrackingPoint.Helper;
using Brireria.Base.TrackingPoint.Models.Enums;
using Brireria.Base.TrackingPoint.Models.Properties;
using Brireria.Base.Utils.Helper;
using Brireria.Bll.Device;
using Brireria.Bll.Model.Device;
using Brireria.UI.Common.ViewModel;
using Brireria.UI.Device.View;
using Brireria.UI.Program.ViewModel;
using Brireria.UI.Program.View;
using Brireria.UI.Schedule.View;
using Brireria.UI.Schedule.ViewModel;
using Brireria.UI.RealTimeDebug.View;
using Brireria.UI.RealTimeDebug.ViewModel;
using System;
using System.Threading.Tasks;

namespace Brireria.UI.Device.ViewModel
{
    internal class ScreenOnlinePageViewModel : UiDeviceSelectedViewModel
    {
        /// <summary>
        /// Landing targets that GetDeviceSelectionLandingPage can return when a device is selected.
        /// There is no settings member, so a selection made while the settings tab is active falls
        /// through to Program or ProtocolDebugging.
        /// </summary>
        private enum DeviceSelectionLandingPage
        {
            Program,
            ProtocolDebugging,
            Schedule,
            Monitoring,
            RealTimeDebugging
        }

        /// <summary>
        /// The refresh callback receives every page that UpdatePage shows. ProgramBtnCheck starts
        /// true so that, before any tab is chosen, EnsureFramePageShellLoaded builds the program
        /// shell. A MinValue screenshot time means the first hover is never throttled.
        /// </summary>
        public ScreenOnlinePageViewModel(Action<object> refresh) : base(false)
        {
            _refresh = refresh;
            _programPageViewModelLock = new object();
            _wpfPageHelper = new WpfPageHelper();
            _programBtnCheck = true;
            _lastScreenShotTime = DateTime.MinValue;
        }

        /// <summary>
        /// Page paths handed to WpfPageHelper.GetPage. PagePath records the last one requested, and
        /// the offline page path written as a literal further down is compared against PagePath in
        /// OnTreeDeviceItemLogined.
        /// </summary>
        private const string REALTIME_DEBUGGING_VIEW_PATH = "/UI.RealTimeDebug;component/View/DebugPage.xaml";
        private const string SCHEDULE_PAGE_VIEW_PATH = "/UI.Schedule;component/View/SchedulePage.xaml";
        private const string SETTINGS_VIEW_PATH = "/UI.Controls;component/View/Settings.xaml";
        private const string PROGRAM_PAGE_VIEW_PATH = "/UI.Program;component/View/ProgramPage.xaml";
        private const string MONITORINGPAGE_VIEW_PATH = "/UI.MonitorControl;component/View/MainControlPage.xaml";

        /// <summary>
        /// Host callback that displays a page. Only UpdatePage invokes it, after the previous page
        /// has been cleaned up.
        /// </summary>
        private readonly Action<object> _refresh;
        /// <summary>
        /// Program view models built with constructor argument false and true. Each is created on
        /// first use and kept across device switches. Leaving the page only calls OnUnLoad on it,
        /// and it is never discarded.
        /// </summary>
        private ProgramPageViewModel _tbProgramPageViewModel;
        private ProgramPageViewModel _jtProgramPageViewModel;
        /// <summary>
        /// Shared by both lazy getters, so creation of either cached view model is serialized.
        /// </summary>
        private readonly object _programPageViewModelLock;
        private readonly WpfPageHelper _wpfPageHelper;
        /// <summary>
        /// Set on each selection when the new device's protocol-debugging support differs from the
        /// previous device's. The next program or protocol-debugging tab click passes it on as the
        /// clear request and then resets it to false.
        /// </summary>
        private bool _isChangedDeviceType;
        /// <summary>
        /// SN of the device last handed to ActivateDevice. It starts null, so the first activation
        /// always asks for a clear.
        /// </summary>
        private string? _lastProgramPageActivatedSn;
        private bool _isLoaded;
        /// <summary>
        /// Guards SubscribeRuntimeMessages so repeated OnLoaded calls add only one auto-login
        /// handler. OnUnLoad resets it.
        /// </summary>
        private bool _runtimeMessageSubscribed;
        /// <summary>
        /// Login or offline-tip dialog last opened by ShowLogin. While it is visible, further
        /// ShowLogin calls return without opening another.
        /// </summary>
        private Window? page;
        /// <summary>
        /// Currently selected device. Only OnTreeItemSelectChanged assigns it, and only with a
        /// non-group, non-INVALID device item. Until then handlers return early or log "-" as the
        /// SN.
        /// </summary>
        private TreeDeviceItemModel? _treeDeviceItemModel;
        /// <summary>
        /// Status seen at the last selection, login or status change. OnTreeDeviceItemStatusChanged
        /// compares against it to detect an offline-to-online transition.
        /// </summary>
        private DeviceStatus? _lastDeviceStatus;
        /// <summary>
        /// Message type currently subscribed for the selected device, of the form
        /// "DeviceStatusChanged" followed by the SN, or null when none is subscribed.
        /// </summary>
        private string? _selectedDeviceStatusMessageType;

        /// <summary>
        /// 创建/获取 TB 投放派发的程序页 ViewModel（单例缓存，避免每次切设备都 new 一套父子成员 VM）
        /// </summary>
        private ProgramPageViewModel GetTbProgramPageViewModel()
        {
            // A lock-free check returns the cached instance. The lock is taken only while it is
            // still null, and the ??= inside the lock creates it once even when two callers pass
            // the first check together.
            if (_tbProgramPageViewModel != null)
                return _tbProgramPageViewModel;

            lock (_programPageViewModelLock)
            {
                return _tbProgramPageViewModel ??= new ProgramPageViewModel(false);
            }
        }

        /// <summary>
        /// 创建/获取 JT 投放派发的程序页 ViewModel（单例缓存）
        /// </summary>
        private ProgramPageViewModel GetJtProgramPageViewModel()
        {
            // Same lazy pattern as the getter above, with constructor argument true. The lock
            // object is shared, so one of the two instances may briefly wait on creation of the
            // other.
            if (_jtProgramPageViewModel != null)
                return _jtProgramPageViewModel;

            lock (_programPageViewModelLock)
            {
                return _jtProgramPageViewModel ??= new ProgramPageViewModel(true);
            }
        }


        /// <summary>
        /// Subscribes only to the auto-login message here. The per-device status message is added
        /// on selection by SubscribeSelectedDeviceStatusMessage, not on load.
        /// </summary>
        public override void OnLoaded()
        {
            _isLoaded = true;
            SubscribeRuntimeMessages();
            base.OnLoaded();
            NLogHelper.LogInfo(LogModuleType.Log, "[PerfTiming] ScreenOnlinePageVM.OnLoaded subscribed runtime messages");
        }

        /// <summary>
        /// Does nothing once a page has been shown. Otherwise it builds one through
        /// EnsureFramePageShellLoaded. The caller name appears only in the log lines.
        /// </summary>
        private void EnsureFramePageShellFallback(string caller)
        {
            if (_currentPage != null)
            {
                NLogHelper.LogInfo(
                    LogModuleType.Log,
                    $"[PerfTiming] ScreenOnline EnsureFramePageShellLoaded fallback skip caller={caller} reason=currentPageReady");
                return;
            }

            NLogHelper.LogInfo(
                LogModuleType.Log,
                $"[PerfTiming] ScreenOnline EnsureFramePageShellLoaded fallback begin caller={caller}");
            EnsureFramePageShellLoaded();
            NLogHelper.LogInfo(
                LogModuleType.Log,
                $"[PerfTiming] ScreenOnline EnsureFramePageShellLoaded fallback end caller={caller}");
        }

        /// <summary>
        /// Resends an existing page through UpdatePage; the cleanup step skips it because it is the
        /// same reference. Otherwise the tab flags choose the shell: protocol debugging wins first,
        /// then program. For example, with every tab flag false the program shell is built.
        /// </summary>
        private void EnsureFramePageShellLoaded()
        {
            if (_currentPage != null)
            {
                UpdatePage(_currentPage);
                return;
            }

            if (ProtocolDebuggingCheck)
            {
                PrepareProgramPageShell(true, nameof(EnsureFramePageShellLoaded));
                return;
            }

            // && binds tighter than ||, so this reads as ProgramBtnCheck, or else none of the four
            // other page flags set. Reaching the branches below therefore needs ProgramBtnCheck
            // false and at least one of the four true, so one of them assigns PagePath.
            if (ProgramBtnCheck || !ScheduleBtnCheck && !SettingsBtnCheck && !MonitoringBtnCheck && !RealTimeDebuggingCheck)
            {
                PrepareProgramPageShell(false, nameof(EnsureFramePageShellLoaded));
                return;
            }

            if (ScheduleBtnCheck)
            {
                PagePath = SCHEDULE_PAGE_VIEW_PATH;
            }
            else if (SettingsBtnCheck)
            {
                PagePath = SETTINGS_VIEW_PATH;
            }
            else if (MonitoringBtnCheck)
            {
                PagePath = MONITORINGPAGE_VIEW_PATH;
            }
            else if (RealTimeDebuggingCheck)
            {
                PagePath = REALTIME_DEBUGGING_VIEW_PATH;
            }

            if (string.IsNullOrWhiteSpace(PagePath))
                return;

            var page = _wpfPageHelper.GetPage(PagePath, string.Empty);
            if (page != null)
            {
                UpdatePage(page);
            }
        }

        /// <summary>
        /// Removes both the selected-device status handler and the auto-login handler, but only if
        /// OnLoaded subscribed them. Clearing the stored message type means the next selection
        /// subscribes again, even for the same SN.
        /// </summary>
        public override void OnUnLoad()
        {
            _isLoaded = false;
            base.OnUnLoad();
            if (_runtimeMessageSubscribed)
            {
                _runtimeMessageSubscribed = false;
                UnsubscribeSelectedDeviceStatusMessage();
                MessageCenter.Instance.Unsubscribe("DeviceAutoLoginStatusChanged", OnDeviceAutoLoginStatusChanged);
            }
        }

        /// <summary>
        /// Idempotent: the flag is set before subscribing, so a second call before OnUnLoad adds
        /// nothing.
        /// </summary>
        private void SubscribeRuntimeMessages()
        {
            if (_runtimeMessageSubscribed)
                return;

            _runtimeMessageSubscribed = true;
            MessageCenter.Instance.Subscribe(
                "DeviceAutoLoginStatusChanged",
                OnDeviceAutoLoginStatusChanged);
        }

        /// <summary>
        /// Keeps at most one device-status subscription. For SN "A1" the type is
        /// "DeviceStatusChangedA1". Selecting "A1" again returns early, while selecting "B2" first
        /// removes the "A1" handler. A null or whitespace SN throws ArgumentException before any
        /// state changes.
        /// </summary>
        private void SubscribeSelectedDeviceStatusMessage(string sn)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(sn);

            var deviceStatusMessageType = $"DeviceStatusChanged{sn}";
            if (string.Equals(_selectedDeviceStatusMessageType, deviceStatusMessageType, StringComparison.Ordinal))
                return;

            UnsubscribeSelectedDeviceStatusMessage();
            MessageCenter.Instance.Subscribe(deviceStatusMessageType, OnDeviceStatusChanged);
            _selectedDeviceStatusMessageType = deviceStatusMessageType;
        }

        /// <summary>
        /// Returns when nothing is subscribed. The ! only silences the nullable warning, since the
        /// check above already rules out null.
        /// </summary>
        private void UnsubscribeSelectedDeviceStatusMessage()
        {
            if (string.IsNullOrWhiteSpace(_selectedDeviceStatusMessageType))
                return;

            MessageCenter.Instance.Unsubscribe(_selectedDeviceStatusMessageType!, OnDeviceStatusChanged);
            _selectedDeviceStatusMessageType = null;
        }

        /// <summary>
        /// Ignores payloads that are not DeviceModel and updates from any device other than the
        /// selection. IsLogin changes only when the logged-in state flips. For example,
        /// OnlineNotLogged to Offline leaves it alone, while OnlineNotLogged to OnlineLogged sets
        /// it true.
        /// </summary>
        private void OnDeviceStatusChanged(object? sender, MessageEventArgs e)
        {
            if (e.Data is not DeviceModel newDevice)
                return;

            if (_treeDeviceItemModel is null || _treeDeviceItemModel.DeviceModel.Sn != newDevice.Sn)
                return;

            DeviceModel? oldDevice = null;
            if (e.OldData is DeviceModel previousDevice)
            {
                oldDevice = previousDevice;
            }

            // A missing previous model counts as not logged in, so a first message reporting
            // OnlineLogged sets IsLogin true.
            var oldLogined = oldDevice?.Status == DeviceStatus.OnlineLogged;
            var newLogined = newDevice.Status == DeviceStatus.OnlineLogged;
            if (oldLogined != newLogined)
            {
                IsLogin = newLogined;
                NLogHelper.LogInfo($"设备状态变化：{newDevice.Sn}，登录状态从 {oldDevice?.Status} 变为 {newDevice.Status}，IsLogin={IsLogin}");
            }
        }

        /// <summary>
        /// The payload carries the SN in Data and the auto-login flag as a bool in OldData.
        /// Messages for other devices, or arriving before any selection, are ignored, and so is a
        /// non-bool OldData.
        /// </summary>
        private void OnDeviceAutoLoginStatusChanged(object sender, MessageEventArgs e)
        {
            if (e.Data is not string sn || _treeDeviceItemModel == null || !_treeDeviceItemModel.DeviceModel.Sn.Equals(sn))
                return;

            if (e.OldData is not bool isAutoLogining)
                return;

            IsAutoLogining = isAutoLogining;

            if (isAutoLogining)
            {
                // 自动登录中：
                // - 保持设备列表在线灯逻辑（DeviceStatus.OnlineLogged/Online）；
                // - 右侧页面强制按“未登录”交互，避免操作需要会话的接口。
                IsLogin = false;
                return;
            }

            // 自动登录结束后，恢复为设备真实状态（在线则回到已登录交互，离线则保持未登录页）
            if (_treeDeviceItemModel.DeviceModel.Status == DeviceStatus.OnlineLogged)
            {
                IsLogin = true;
            }
        }

        /// <summary>
        /// Each page-switch method in this class sets one of the six tab flags (program, schedule,
        /// settings, monitoring, protocol debugging, real-time debugging) true and the other five
        /// false. GetDeviceSelectionLandingPage and the status handlers read these flags to decide
        /// which page to rebuild.
        /// </summary>
        private bool _programBtnCheck;

        /// <summary>
        /// 设备显示内容
        /// </summary>
        public bool ProgramBtnCheck
        {
            get => _programBtnCheck;
            set => SetProperty(ref _programBtnCheck, value);
        }

        /// <summary>
        /// 时刻表
        /// </summary>
        private bool _scheduleBtnCheck;

        public bool ScheduleBtnCheck
        {
            get => _scheduleBtnCheck;
            set => SetProperty(ref _scheduleBtnCheck, value);
        }

        private bool _monitoringBtnCheck;

        /// <summary>
        /// 监控编辑
        /// </summary>
        public bool MonitoringBtnCheck
        {
            get => _monitoringBtnCheck;
            set => SetProperty(ref _monitoringBtnCheck, value);
        }

        private bool _controlBtnCheck;

        /// <summary>
        /// 控制
        /// </summary>
        public bool ControlBtnCheck
        {
            get => _controlBtnCheck;
            set => SetProperty(ref _controlBtnCheck, value);
        }

        private bool _settingsBtnCheck;

        /// <summary>
        /// 设置
        /// </summary>
        public bool SettingsBtnCheck
        {
            get => _settingsBtnCheck;
            set => SetProperty(ref _settingsBtnCheck, value);
        }

        private bool _protocolDebuggingCheck;

        /// <summary>
        /// 协议调试
        /// </summary>
        public bool ProtocolDebuggingCheck
        {
            get => _protocolDebuggingCheck;
            set => SetProperty(ref _protocolDebuggingCheck, value);
        }

        private bool _isLogin;

        /// <summary>
        /// 是否已经登入
        /// </summary>
        public bool IsLogin
        {
            // Recomputed from several sources: selection, login and logout callbacks, status
            // changes, the per-device status message and the auto-login message. It is forced
            // false while auto-login is in progress.
            get => _isLogin;
            set => SetProperty(ref _isLogin, value);
        }

        private bool _isDeviceOffline;

        /// <summary>
        /// 设备是否离线（IP地址不通）
        /// </summary>
        public bool IsDeviceOffline
        {
            get => _isDeviceOffline;
            set => SetProperty(ref _isDeviceOffline, value);
        }

        private bool _isDeviceRestart;

        /// <summary>
        /// 设备是否重启
        /// </summary>
        public bool IsDeviceRestart
        {
            // Set from DeviceManager's device action, true for any action other than None, only
            // while the monitoring tab is active. Every other page switch resets it to false.
            get => _isDeviceRestart;
            set => SetProperty(ref _isDeviceRestart, value);
        }

        private bool _isAutoLogining;

        /// <summary>
        /// 是否自动登录中【用于防止页面控件被访问，引起协议访问和用户自动登录冲突】
        /// </summary>
        public bool IsAutoLogining
        {
            // Refreshed from DeviceListService on selection, login, the monitoring switch and
            // device-action changes. The auto-login message sets it directly.
            get => _isAutoLogining;
            set => SetProperty(ref _isAutoLogining, value);
        }

        /// <summary>
        /// 设备终端管理
        /// </summary>
        public ICommand UCTerminalManage
        {
            // Each read returns a new command. The async handler first awaits any hover screenshot
            // in flight, so the program view model finishes it before the switch can call OnUnLoad
            // on that view model.
            get
            {
                return new DelegateCommand<object>(async res =>
                {
                    await OnScreenShot();
                    OnUCTerminalManage(res);
                });
            }
        }

        /// <summary>
        /// 设备终端管理
        /// </summary>
        private void OnUCTerminalManage(object obj)
        {
            // ?? binds tighter than ?:, so a null selection yields (false) ? Group : Device, which
            // is Device, and an empty SN is recorded. The property builder is a lambda and runs
            // only if the tracker uses it.
            TrackingPointManager.Instance.TryTrackDeviceTabClick(DeviceTabClickOperationType.ProgramProduction,
                () => TrackingPointBuilder.BuildDeviceTabClickProperties(DeviceTabClickOperationType.ProgramProduction,
                    _treeDeviceItemModel?.IsGroup ?? false ? DevicePageName.Group : DevicePageName.Device,
                    _treeDeviceItemModel?.DeviceModel.Sn ?? ""));

            // Hands on the type-change flag once and then resets it, so later visits to this tab
            // clear the program page only when the SN changes.
            SetProgramPageToUcTerminal(_isChangedDeviceType);
            _isChangedDeviceType = false;
        }

        /// <summary>
        /// 设置设备终端管理界面
        /// </summary>
        /// <param name="isChangedDeviceType">设备类型是否发生变化</param>
        private void SetProgramPageToUcTerminal(bool isChangedDeviceType)
        {
            // Shows the program shell without the protocol flag synchronously, then posts the
            // device activation. With no selection only the empty shell is shown. The variable
            // named page holds the view model that PrepareProgramPageShell returns.
            var sn = _treeDeviceItemModel?.SN ?? "-";
            var page = PrepareProgramPageShell(false, nameof(SetProgramPageToUcTerminal));
            if (page == null)
            {
                NLogHelper.LogInfo(
                    LogModuleType.Log,
                    $"[PerfTiming] ScreenOnline.SetProgramPage sn={sn} isChangedDeviceType={isChangedDeviceType} outcome=nullPage");
                return;
            }

            if (_treeDeviceItemModel != null)
            {
                DeferActivateProgramPage(page, _treeDeviceItemModel, isChangedDeviceType, nameof(SetProgramPageToUcTerminal));
            }

            NLogHelper.LogInfo(
                LogModuleType.Log,
                $"[PerfTiming] ScreenOnline.SetProgramPage sn={sn} isChangedDeviceType={isChangedDeviceType} outcome=ok");
        }

        /// <summary>
        /// 管理部署时刻表
        /// </summary>
        public ICommand ScheduleManage
        {
            get
            {
                return new DelegateCommand<object>(async res =>
                {
                    // The SN is captured before the await, so all three log lines name the device
                    // selected when the command started.
                    string snTab = _treeDeviceItemModel?.SN ?? "-";
                    NLogHelper.LogInfo(
                        LogModuleType.Log,
                        $"[PerfTiming] ScreenOnline ScheduleManage cmd begin sn={snTab} hadScreenShotTask={_screenShotTask != null}");
                    await OnScreenShot();
                    NLogHelper.LogInfo(
                        LogModuleType.Log,
                        $"[PerfTiming] ScreenOnline ScheduleManage after OnScreenShot sn={snTab}");
                    OnScheduleManage(res);
                    NLogHelper.LogInfo(
                        LogModuleType.Log,
                        $"[PerfTiming] ScreenOnline ScheduleManage cmd end sn={snTab}");
                });
            }
        }

        /// <summary>
        /// 时刻表页面
        /// </summary>
        /// <param name="obj"></param>
        private void OnScheduleManage(object obj)
        {
            TrackingPointManager.Instance.TryTrackDeviceTabClick(DeviceTabClickOperationType.SchedulePlan,
                () => TrackingPointBuilder.BuildDeviceTabClickProperties(DeviceTabClickOperationType.SchedulePlan,
                    _treeDeviceItemModel?.IsGroup ?? false ? DevicePageName.Group : DevicePageName.Device,
                    _treeDeviceItemModel?.DeviceModel.Sn ?? ""));

            // Devices reporting protocol-debugging support have no schedule page, so a schedule
            // click shows the protocol-debugging shell with no forced clear.
            if (_treeDeviceItemModel != null && _treeDeviceItemModel.DeviceModel.GetIsSupportProtocolDebugging())
            {
                NLogHelper.LogInfo(LogModuleType.Log,
                    "[PerfTiming] ScreenOnline OnScheduleManage redirect to ProtocolDebugging sn=" + _treeDeviceItemModel.SN +
                    " (JT device has no Schedule page)");
                SetProgramProtocolDebugging(false);
                return;
            }

            SetSchedulePage(nameof(OnScheduleManage));
        }

        /// <summary>
        /// Also reached from selection when the landing page is Schedule. The flags and PagePath
        /// switch before GetPage runs, so if the page is null they already name the schedule tab
        /// while the old page stays shown.
        /// </summary>
        private void SetSchedulePage(string caller)
        {
            var sn = _treeDeviceItemModel?.SN ?? "-";
            NLogHelper.LogInfo(LogModuleType.Log,
                $"[PerfTiming] ScreenOnline SetSchedulePage begin caller={caller} sn={sn} scheduleEditWarm={ScheduleEdit.IsInstanceCreated}");
            ProgramBtnCheck = false;
            ScheduleBtnCheck = true;
            SettingsBtnCheck = false;
            MonitoringBtnCheck = false;
            ProtocolDebuggingCheck = false;
            RealTimeDebuggingCheck = false;
            IsShowProtocolDebugging = _treeDeviceItemModel?.DeviceModel.GetIsSupportProtocolDebugging() ?? false;
            IsDeviceRestart = false;
            PagePath = SCHEDULE_PAGE_VIEW_PATH;
            NLogHelper.LogInfo(LogModuleType.Log,
                $"[PerfTiming] ScreenOnline SetSchedulePage GetPage SchedulePage begin caller={caller} sn={sn}");
            var page = _wpfPageHelper.GetPage(SCHEDULE_PAGE_VIEW_PATH, string.Empty);
            NLogHelper.LogInfo(LogModuleType.Log,
                $"[PerfTiming] ScreenOnline SetSchedulePage GetPage SchedulePage end caller={caller} sn={sn} ok={page != null}");
            if (page == null)
            {
                NLogHelper.LogInfo(LogModuleType.Log,
                    $"[PerfTiming] ScreenOnline SetSchedulePage end caller={caller} sn={sn} outcome=nullPage");
                return;
            }
            // The schedule view model is reused when the page already has one. Either way it gets
            // the shared ScheduleEdit instance and the login callback. The jump back to the
            // program page is rebound on every visit so it targets this view model, and the editor
            // is given the terminal shown.
            var schedulePage = page as SchedulePage;
            // A non-SchedulePage result is still shown below, but without view model, login
            // callback or editor wiring.
            if (schedulePage is not null)
            {
                if (schedulePage.DataContext is SchedulePageViewModel existingViewModel)
                {
                    NLogHelper.LogInfo(LogModuleType.Log,
                        $"[PerfTiming] ScreenOnline SetSchedulePage ScheduleEdit.Instance branch=reuseVm assign begin caller={caller} sn={sn} warmBefore={ScheduleEdit.IsInstanceCreated}");
                    existingViewModel.ScheduleEditControl = ScheduleEdit.Instance;
                    NLogHelper.LogInfo(LogModuleType.Log,
                        $"[PerfTiming] ScreenOnline SetSchedulePage ScheduleEdit.Instance branch=reuseVm assign end caller={caller} sn={sn}");
                    existingViewModel.SetAction(ShowLogin);
                }
                else
                {
                    NLogHelper.LogInfo(LogModuleType.Log,
                        $"[PerfTiming] ScreenOnline SetSchedulePage new SchedulePageViewModel begin caller={caller} sn={sn} scheduleEditWarm={ScheduleEdit.IsInstanceCreated}");
                    var schedulePageViewModel = new SchedulePageViewModel();
                    NLogHelper.LogInfo(LogModuleType.Log,
                        $"[PerfTiming] ScreenOnline SetSchedulePage new SchedulePageViewModel end caller={caller} sn={sn}");
                    schedulePage.DataContext = schedulePageViewModel;
                    schedulePageViewModel.SetAction(ShowLogin);
                }
                ScheduleEdit.Instance.SkipProgramPage = () =>
                {
                    SetProgramPageToUcTerminal(false);
                };
                ScheduleEdit.Instance.ViewModel.SelectedTreeItemModel = _treeDeviceItemModel;
            }
            UpdatePage(page);
            NLogHelper.LogInfo(LogModuleType.Log,
                $"[PerfTiming] ScreenOnline SetSchedulePage end caller={caller} sn={sn}");
        }

        /// <summary>
        /// 设备设置
        /// </summary>
        public ICommand UCSettings
        {
            // Unlike the other tab commands, this does not await a pending screenshot, records no
            // tracking point and leaves IsShowProtocolDebugging unchanged.
            get { return new DelegateCommand<object>(OnUCSettings); }
        }

        /// <summary>
        /// 设备设置
        /// </summary>
        /// <param name="obj"></param>
        private void OnUCSettings(object obj)
        {
            NLogHelper.LogDebug($"切换到设置页面");
            ProgramBtnCheck = false;
            ScheduleBtnCheck = false;
            SettingsBtnCheck = true;
            MonitoringBtnCheck = false;
            ProtocolDebuggingCheck = false;
            RealTimeDebuggingCheck = false;
            IsDeviceRestart = false;
            PagePath = SETTINGS_VIEW_PATH;
            var page = _wpfPageHelper.GetPage(SETTINGS_VIEW_PATH, string.Empty);
            UpdatePage(page);
        }

        /// <summary>
        /// 是否显示协议调试菜单
        /// </summary>
        private bool _isShowProtocolDebugging;

        /// <summary>
        /// 是否显示协议调试菜单
        /// 有些设备不支持协议调试，需要根据协议判断显示
        /// </summary>
        public bool IsShowProtocolDebugging
        {
            get => _isShowProtocolDebugging;
            set => SetProperty(ref _isShowProtocolDebugging, value);
        }

        /// <summary>
        /// 协议调试
        /// </summary>
        public ICommand ProtocolDebuggingCommand
        {
            get
            {
                // Same pattern as the other tab commands: the pending screenshot finishes before
                // the protocol-debugging shell replaces the page.
                return new DelegateCommand<object>(async res =>
                {
                    await OnScreenShot();
                    OnProtocolDebugging();
                });
            }
        }

        /// <summary>
        /// 协议调试
        /// </summary>
        private void OnProtocolDebugging()
        {
            TrackingPointManager.Instance.TryTrackDeviceTabClick(DeviceTabClickOperationType.ProtocolDebug,
                () => TrackingPointBuilder.BuildDeviceTabClickProperties(DeviceTabClickOperationType.ProtocolDebug,
                    _treeDeviceItemModel?.IsGroup ?? false ? DevicePageName.Group : DevicePageName.Device,
                    _treeDeviceItemModel?.DeviceModel.Sn ?? ""));

            // Consumes the one-shot type-change flag in the same way as the program tab.
            SetProgramProtocolDebugging(_isChangedDeviceType);
            _isChangedDeviceType = false;
        }

        /// <summary>
        /// 设置设置设备终端管理界面
        /// </summary>
        /// <param name="isChangedDeviceType">设备类型是否发生变化</param>
        private void SetProgramProtocolDebugging(bool isChangedDeviceType)
        {
            // Builds the shell with useJtProgram true, which swaps in the cached JT view model and
            // calls UpdateUI before the deferred activation.
            var page = PrepareProgramPageShell(true, nameof(SetProgramProtocolDebugging));
            if (page == null) return;

            NLogHelper.LogInfo(
                $"ScreenOnlinePageViewModel SetProgramProtocolDebugging isChangedDeviceType={isChangedDeviceType}");
            if (_treeDeviceItemModel != null)
            {
                DeferActivateProgramPage(page, _treeDeviceItemModel, isChangedDeviceType, nameof(SetProgramProtocolDebugging));
            }
        }

        private DateTime _lastScreenShotTime;
        private Task? _screenShotTask;
        /// <summary>
        /// Hover screenshots closer together than this many milliseconds are dropped.
        /// </summary>
        private const int ScreenShotThrottleMs = 2000;

        /// <summary>
        /// 悬停时触发截图（带 2 秒节流）
        /// </summary>
        public void TakeScreenShotOnHover()
        {
            // Example: a shot at 10:00:00.000, then a hover at 10:00:01.500 gives 1500 < 2000 and
            // is ignored, and a hover at 10:00:02.000 gives 2000 and starts a new shot. The time
            // is stamped before starting, so a failing shot still uses up its window.
            var now = DateTime.Now;
            if ((now - _lastScreenShotTime).TotalMilliseconds < ScreenShotThrottleMs)
                return;
            _lastScreenShotTime = now;
            // When no program page is shown, DoScreenShotAsync finishes synchronously and its
            // finally clears the field before this assignment stores the completed task. A later
            // OnScreenShot then awaits a finished task and returns at once.
            _screenShotTask = DoScreenShotAsync();
        }

        /// <summary>
        /// 对当前页面进行投屏（异步等待已进行的截图完成）
        /// </summary>
        private async Task OnScreenShot()
        {
            // Awaits only the task present at call time. A failure is logged and swallowed, so the
            // tab switch that follows still runs.
            if (_screenShotTask != null)
            {
                try { await _screenShotTask; }
                catch (Exception ex) { NLogHelper.LogError("OnScreenShot 截图任务异常", ex); }
            }
        }

        /// <summary>
        /// Only a ProgramPage whose DataContext is a ProgramPageViewModel is captured; any other
        /// page completes with nothing done. The finally clears the field on both success and
        /// failure.
        /// </summary>
        private async Task DoScreenShotAsync()
        {
            try
            {
                if (_currentPage is ProgramPage programPage)
                {
                    if (programPage.DataContext is ProgramPageViewModel programPageViewModel)
                    {
                        await programPageViewModel.OnScreenShot();
                    }
                }
            }
            finally
            {
                _screenShotTask = null;
            }
        }

        private bool _realTimeDebuggingCheck;

        public bool RealTimeDebuggingCheck
        {
            get => _realTimeDebuggingCheck;
            set => SetProperty(ref _realTimeDebuggingCheck, value);
        }

        /// <summary>
        /// 实时调试
        /// </summary>
        public ICommand RealTimeDebuggingCommand
        {
            get
            {
                return new DelegateCommand<object>(async res =>
                {
                    await OnScreenShot();
                    OnRealTimeDebugging(res);
                });
            }
        }

        /// <summary>
        /// 实时调试
        /// </summary>
        /// <param name="obj"></param>
        private void OnRealTimeDebugging(object obj)
        {
            // Offline devices get the shared offline page. Otherwise a DebugPage already
            // registered under the given key is reshown and then re-initialized, and only if none
            // exists is a new one created. Unlike SetRealTimeDebuggingPage, this leaves
            // IsShowProtocolDebugging unchanged.
            TrackingPointManager.Instance.TryTrackDeviceTabClick(DeviceTabClickOperationType.RealtimeDebug,
                () => TrackingPointBuilder.BuildDeviceTabClickProperties(DeviceTabClickOperationType.RealtimeDebug,
                    _treeDeviceItemModel?.IsGroup ?? false ? DevicePageName.Group : DevicePageName.Device,
                    _treeDeviceItemModel?.DeviceModel.Sn ?? ""));
            ProgramBtnCheck = false;
            ScheduleBtnCheck = false;
            SettingsBtnCheck = false;
            MonitoringBtnCheck = false;
            ProtocolDebuggingCheck = false;
            RealTimeDebuggingCheck = true;
            IsDeviceRestart = false;

            if (_treeDeviceItemModel != null && _treeDeviceItemModel.DeviceModel.Status == DeviceStatus.Offline)
            {
                PagePath = "/UI.Device;component/View/ScreenOfflinePage.xaml";
                var offlinePage = _wpfPageHelper.GetPage(PagePath, "ScreenOfflinePage");

                if (offlinePage == null) return;
                UpdatePage(offlinePage);
            }
            else
            {
                PagePath = REALTIME_DEBUGGING_VIEW_PATH;
                if (_wpfPageHelper.GetPageNoCreate("REALTIME_DEBUGGING_VIEW_PATH", out var oldPage))
                {
                    if (oldPage is DebugPage oldDebugPage)
                    {
                        var debugPageViewMode = (DebugPageViewMode)oldDebugPage.DataContext;
                        UpdatePage(oldDebugPage);
                        debugPageViewMode.InitDebugPage();
                        return;
                    }
                }
                var page = _wpfPageHelper.GetPage(REALTIME_DEBUGGING_VIEW_PATH, "REALTIME_DEBUGGING_VIEW_PATH");

                if (page == null) return;
                UpdatePage(page);
            }
        }

        private string? _pagePath;

        /// <summary>
        /// Last page path requested. It is updated even when GetPage returns null, and
        /// OnTreeDeviceItemLogined compares it with the offline page path to decide whether to
        /// rebuild.
        /// </summary>
        public string? PagePath
        {
            get => _pagePath;
            set => SetProperty(ref _pagePath, value);
        }

        /// <summary>
        /// Last page given to UpdatePage. It is read by the cleanup step, the screenshot and
        /// EnsureFramePageShellLoaded.
        /// </summary>
        private Page? _currentPage;

        /// <summary>
        /// Showing the same page again is a no-op. Moving from a program page to any other page
        /// stops the outgoing program view model with OnUnLoad. Other page types get no cleanup.
        /// </summary>
        private void CleanupCurrentPageBeforeSwitch(Page nextPage)
        {
            if (ReferenceEquals(_currentPage, nextPage))
                return;

            if (_currentPage is ProgramPage currentProgramPage &&
                currentProgramPage.DataContext is ProgramPageViewModel currentProgramVm)
            {
                // 切换页面前先停掉上一页的轮询与网络请求，
                // 子协议 VM 保留在 _tbProgramPageViewModel / _jtProgramPageViewModel 单例里，避免下次切设备重建全部成员 VM
                currentProgramVm.OnUnLoad();
            }
        }

        /// <summary>
        /// Cleanup must run before _currentPage is overwritten, because it reads the outgoing page.
        /// The page then reaches the host, and for a selected device the timing tracker records
        /// that the right pane is ready; any timing log it returns is written.
        /// </summary>
        private void UpdatePage(Page page)
        {
            CleanupCurrentPageBeforeSwitch(page);
            _currentPage = page;
            _refresh.Invoke(page);
            var landingSn = _treeDeviceItemModel?.SN;
            if (!string.IsNullOrEmpty(landingSn))
            {
                var pageType = page?.GetType().Name ?? "NullPage";
                var timingLog = Brireria.Core.Device.Diagnostics.DeviceSelectionTimingTracker.Instance
                    .MarkRightPageReady(landingSn, pageType, DateTime.UtcNow);
                if (timingLog != null)
                    NLogHelper.LogInfo(Brireria.Base.Log.LogModuleType.Log, timingLog.ToMessage());
            }

            NLogHelper.LogInfo(LogModuleType.Log,
                $"[PerfTiming] ScreenOnline.UpdatePage pageType={page?.GetType().Name ?? "null"}");
        }

        /// <summary>
        /// Sets the tab flags with program and protocol debugging as opposites, gets the program
        /// page and attaches the matching cached view model. Example: going from TB to JT on the
        /// same page finds the TB model as DataContext, unloads it and sets the JT model. Returns
        /// null when the page is not a ProgramPage.
        /// </summary>
        private ProgramPageViewModel? PrepareProgramPageShell(bool useJtProgram, string caller)
        {
            ProgramBtnCheck = !useJtProgram;
            ScheduleBtnCheck = false;
            SettingsBtnCheck = false;
            MonitoringBtnCheck = false;
            ProtocolDebuggingCheck = useJtProgram;
            RealTimeDebuggingCheck = false;
            IsDeviceRestart = false;
            IsShowProtocolDebugging = useJtProgram;

            PagePath = PROGRAM_PAGE_VIEW_PATH;
            if (_wpfPageHelper.GetPage(PROGRAM_PAGE_VIEW_PATH, string.Empty) is not ProgramPage page)
            {
                NLogHelper.LogInfo(LogModuleType.Log,
                    $"[PerfTiming] ScreenOnline.PrepareProgramPageShell caller={caller} useJt={useJtProgram} outcome=nullPage");
                return null;
            }

            var viewModel = useJtProgram ? GetJtProgramPageViewModel() : GetTbProgramPageViewModel();
            if (page.DataContext is ProgramPageViewModel currentViewModel &&
                !ReferenceEquals(currentViewModel, viewModel))
            {
                // Needed because UpdatePage skips cleanup when the same page instance is shown
                // again, so a swap of view model on that page would otherwise leave the old one
                // running.
                currentViewModel.OnUnLoad();
            }

            page.DataContext = viewModel;
            viewModel.SetAction(ShowLogin);
            if (useJtProgram)
            {
                viewModel.UpdateUI();
            }

            UpdatePage(page);
            NLogHelper.LogInfo(LogModuleType.Log,
                $"[PerfTiming] ScreenOnline.PrepareProgramPageShell caller={caller} useJt={useJtProgram} outcome=ok");
            return viewModel;
        }

        /// <summary>
        /// Clears when the device type changed or the SN differs from the last activation. Example:
        /// last "A", now "A", same type gives no clear; now "B" gives a clear; any type change
        /// clears. The SN is recorded before the post runs.
        /// </summary>
        private void DeferActivateProgramPage(
            ProgramPageViewModel viewModel,
            TreeDeviceItemModel treeDeviceItemModel,
            bool isChangedDeviceType,
            string caller)
        {
            var clear = isChangedDeviceType || !string.Equals(_lastProgramPageActivatedSn, treeDeviceItemModel.SN, StringComparison.Ordinal);
            _lastProgramPageActivatedSn = treeDeviceItemModel.SN;
            DeferProgramPageLoad(viewModel, treeDeviceItemModel, clear, caller);
        }

        /// <summary>
        /// Posted at DispatcherPriority.Loaded, so ActivateDevice runs after the current handler
        /// and after queued higher-priority work such as rendering. The lambda captures this
        /// device, so quick successive selections queue activations in order, each for its own
        /// device.
        /// </summary>
        private void DeferProgramPageLoad(ProgramPageViewModel viewModel, TreeDeviceItemModel treeDeviceItemModel, bool clear, string caller)
        {
            UiDispatcherHelper.Post(() =>
            {
                NLogHelper.LogInfo(LogModuleType.Log,
                    $"[PerfTiming] ScreenOnline.DeferProgramPageLoad caller={caller} sn={treeDeviceItemModel.SN} clear={clear} action=ActivateDevice");
                viewModel.ActivateDevice(treeDeviceItemModel, clear);
            }, DispatcherPriority.Loaded);
        }

        public ICommand MonitoringManage
        {
            get
            {
                // Same screenshot-first pattern as the other tab commands, then the monitoring
                // page.
                return new DelegateCommand<object>(async res =>
                {
                    await OnScreenShot();
                    OnMonitoringManage(res);
                });
            }
        }

        private void OnMonitoringManage(object obj)
        {
            TrackingPointManager.Instance.TryTrackDeviceTabClick(DeviceTabClickOperationType.MonitorControl,
                () => TrackingPointBuilder.BuildDeviceTabClickProperties(DeviceTabClickOperationType.MonitorControl,
                    _treeDeviceItemModel?.IsGroup ?? false ? DevicePageName.Group : DevicePageName.Device,
                    _treeDeviceItemModel?.DeviceModel.Sn ?? ""));

            SetMonitoringPage(nameof(OnMonitoringManage));
        }

        /// <summary>
        /// The only page switch that keeps IsDeviceRestart live, reading it from DeviceManager. It
        /// also re-reads the auto-login state with an empty callback. Offline devices get the
        /// offline page; a null page leaves the previous one shown without an end log.
        /// </summary>
        private void SetMonitoringPage(string caller)
        {
            var sn = _treeDeviceItemModel?.SN ?? "-";
            NLogHelper.LogInfo(LogModuleType.Log, $"[PerfTiming] ScreenOnline SetMonitoringPage begin caller={caller} sn={sn}");
            ProgramBtnCheck = false;
            ScheduleBtnCheck = false;
            SettingsBtnCheck = false;
            MonitoringBtnCheck = true;
            ProtocolDebuggingCheck = false;
            RealTimeDebuggingCheck = false;
            IsShowProtocolDebugging = _treeDeviceItemModel?.DeviceModel.GetIsSupportProtocolDebugging() ?? false;
            UpdateDeviceRestartStatus();

            if (_treeDeviceItemModel != null)
            {
                IsAutoLogining = DeviceListService.Instance.CheckDeviceIsAutoLoginingAndCallback(_treeDeviceItemModel.SN, (success) => { }, "loginPage");
            }

            if (_treeDeviceItemModel != null && _treeDeviceItemModel.DeviceModel.Status == DeviceStatus.Offline)
            {
                PagePath = "/UI.Device;component/View/ScreenOfflinePage.xaml";
                var offlinePage = _wpfPageHelper.GetPage(PagePath, "ScreenOfflinePage");
                if (offlinePage == null) return;
                UpdatePage(offlinePage);
                NLogHelper.LogInfo(LogModuleType.Log,
                    $"[PerfTiming] ScreenOnline SetMonitoringPage end caller={caller} sn={sn} outcome=offlinePage");
                return;
            }

            PagePath = MONITORINGPAGE_VIEW_PATH;
            var page = _wpfPageHelper.GetPage(MONITORINGPAGE_VIEW_PATH, string.Empty);
            if (page == null) return;
            UpdatePage(page);
            NLogHelper.LogInfo(LogModuleType.Log,
                $"[PerfTiming] ScreenOnline SetMonitoringPage end caller={caller} sn={sn} outcome=ok");
        }

        /// <summary>
        /// Same page logic as OnRealTimeDebugging, but it also sets IsShowProtocolDebugging and
        /// logs. It is used by selection, login and status handlers, so it records no tab-click
        /// tracking point.
        /// </summary>
        private void SetRealTimeDebuggingPage(string caller)
        {
            var sn = _treeDeviceItemModel?.SN ?? "-";
            NLogHelper.LogInfo(LogModuleType.Log, $"[PerfTiming] ScreenOnline SetRealTimeDebuggingPage begin caller={caller} sn={sn}");
            ProgramBtnCheck = false;
            ScheduleBtnCheck = false;
            SettingsBtnCheck = false;
            MonitoringBtnCheck = false;
            ProtocolDebuggingCheck = false;
            RealTimeDebuggingCheck = true;
            IsDeviceRestart = false;
            IsShowProtocolDebugging = _treeDeviceItemModel?.DeviceModel.GetIsSupportProtocolDebugging() ?? false;

            if (_treeDeviceItemModel != null && _treeDeviceItemModel.DeviceModel.Status == DeviceStatus.Offline)
            {
                PagePath = "/UI.Device;component/View/ScreenOfflinePage.xaml";
                var offlinePage = _wpfPageHelper.GetPage(PagePath, "ScreenOfflinePage");
                if (offlinePage == null)
                {
                    NLogHelper.LogInfo(LogModuleType.Log,
                        $"[PerfTiming] ScreenOnline SetRealTimeDebuggingPage end caller={caller} sn={sn} outcome=offlinePageNull");
                    return;
                }

                UpdatePage(offlinePage);
                NLogHelper.LogInfo(LogModuleType.Log,
                    $"[PerfTiming] ScreenOnline SetRealTimeDebuggingPage end caller={caller} sn={sn} outcome=offlinePage");
                return;
            }

            PagePath = REALTIME_DEBUGGING_VIEW_PATH;
            if (_wpfPageHelper.GetPageNoCreate("REALTIME_DEBUGGING_VIEW_PATH", out var oldPage))
            {
                if (oldPage is DebugPage oldDebugPage)
                {
                    var debugPageViewMode = (DebugPageViewMode)oldDebugPage.DataContext;
                    UpdatePage(oldDebugPage);
                    debugPageViewMode.InitDebugPage();
                    NLogHelper.LogInfo(LogModuleType.Log,
                        $"[PerfTiming] ScreenOnline SetRealTimeDebuggingPage end caller={caller} sn={sn} outcome=ok");
                    return;
                }
            }

            var page = _wpfPageHelper.GetPage(REALTIME_DEBUGGING_VIEW_PATH, "REALTIME_DEBUGGING_VIEW_PATH");
            if (page != null)
            {
                UpdatePage(page);
            }

            NLogHelper.LogInfo(LogModuleType.Log,
                $"[PerfTiming] ScreenOnline SetRealTimeDebuggingPage end caller={caller} sn={sn} outcome=ok");
        }

        /// <summary>
        /// Monitoring is always kept. Real-time debugging is kept only for protocol-capable
        /// devices. With the type unchanged, schedule and program stay for other devices and
        /// protocol debugging stays for capable ones. Example: on the schedule tab, choosing a
        /// capable device after an ordinary one returns ProtocolDebugging.
        /// </summary>
        private DeviceSelectionLandingPage GetDeviceSelectionLandingPage(bool isDeviceTypeChanged, bool isCurrentDeviceJt)
        {
            if (MonitoringBtnCheck)
            {
                return DeviceSelectionLandingPage.Monitoring;
            }

            if (RealTimeDebuggingCheck && isCurrentDeviceJt)
            {
                return DeviceSelectionLandingPage.RealTimeDebugging;
            }

            if (!isDeviceTypeChanged)
            {
                if (ScheduleBtnCheck && !isCurrentDeviceJt)
                {
                    return DeviceSelectionLandingPage.Schedule;
                }

                if (ProtocolDebuggingCheck && isCurrentDeviceJt)
                {
                    return DeviceSelectionLandingPage.ProtocolDebugging;
                }

                if (ProgramBtnCheck && !isCurrentDeviceJt)
                {
                    return DeviceSelectionLandingPage.Program;
                }
            }

            return isCurrentDeviceJt
                ? DeviceSelectionLandingPage.ProtocolDebugging
                : DeviceSelectionLandingPage.Program;
        }

        /// <summary>
        /// For a device other than the selection, the base class handles it. For the selected
        /// device only the status fields are refreshed and the page's DataContext is kept. If the
        /// offline page is showing on the monitoring or real-time tab, that tab's page is rebuilt.
        /// </summary>
        protected override void OnTreeDeviceItemLogined(TreeDeviceItemModel? treeDeviceItemModel, DeviceStatus oldDeviceStatus)
        {
            if (treeDeviceItemModel == null)
                return;

            if (!string.Equals(treeDeviceItemModel.SN, _treeDeviceItemModel?.SN, StringComparison.Ordinal))
            {
                base.OnTreeDeviceItemLogined(treeDeviceItemModel, oldDeviceStatus);
                return;
            }

            // 登录事件后只刷新登录状态与灯，保持当前页面 DataContext 不变。
            var status = treeDeviceItemModel.DeviceModel.Status;
            // Copies the model's status onto the tree item. The logout handler reads the tree
            // item's Status, not the model's.
            treeDeviceItemModel.Status = status;
            _lastDeviceStatus = status;
            IsLogin = status == DeviceStatus.OnlineLogged;
            IsDeviceOffline = status == DeviceStatus.Offline;
            IsAutoLogining = DeviceListService.Instance.IsDeviceAutoLogining(treeDeviceItemModel.SN);

            if (PagePath == "/UI.Device;component/View/ScreenOfflinePage.xaml")
            {
                if (MonitoringBtnCheck)
                {
                    SetMonitoringPage(nameof(OnTreeDeviceItemLogined));
                }
                else if (RealTimeDebuggingCheck)
                {
                    SetRealTimeDebuggingPage(nameof(OnTreeDeviceItemLogined));
                }
            }

            NLogHelper.LogInfo(LogModuleType.Log,
                $"[PerfTiming] ScreenOnline loginStatusUpdate sn={treeDeviceItemModel.SN} oldStatus={oldDeviceStatus} newStatus={status} skipFullSelection=true");
        }


        /// <summary>
        /// Skips non-device items, groups and INVALID devices, leaving page and selection
        /// untouched. Otherwise it records the new device, moves the status subscription to it,
        /// chooses a landing page from the current tab flags and builds that page.
        /// </summary>
        protected override void OnTreeItemSelectChanged(TreeItemModel model)
        {
            if (model is not TreeDeviceItemModel st)
            {
                NLogHelper.LogInfo(LogModuleType.Log,
                    "[PerfTiming] ScreenOnline OnTreeItemSelectChanged skip reason=notTreeDevice type=" + (model?.GetType().Name ?? "null"));
                return;
            }

            if (st.IsGroup)
            {
                NLogHelper.LogInfo(LogModuleType.Log,
                    "[PerfTiming] ScreenOnline OnTreeItemSelectChanged skip reason=isGroup sn=" + st.SN);
                return;
            }

            // Devices in the INVALID state leave the current page and the selection
            // unchanged.
            if (st.Status == DeviceStatus.INVALID)
            {
                NLogHelper.LogInfo(LogModuleType.Log,
                    $"[PerfTiming] ScreenOnline OnTreeItemSelectChanged skip reason=ipGate status={st.Status} sn={st.SN}");
                return; // 离线的情况单独进行操作界面
            }

            NLogHelper.LogInfo(LogModuleType.Log,
                $"[PerfTiming] ScreenOnline OnTreeItemSelectChanged begin sn={st.SN} status={st.DeviceModel.Status} PagePath={PagePath ?? "-"} ProgramBtn={ProgramBtnCheck} ScheduleBtn={ScheduleBtnCheck} MonitorBtn={MonitoringBtnCheck} ProtocolBtn={ProtocolDebuggingCheck} RtDebugBtn={RealTimeDebuggingCheck} isJtDevice={st.DeviceModel.GetIsSupportProtocolDebugging()}");

            // Reads MonitoringBtnCheck before any page switch, so it reflects the tab that was
            // active before this selection.
            if (MonitoringBtnCheck)
            {
                var action = DeviceManager.Instance.GetDeviceAction(model.SN);
                IsDeviceRestart = action != DeviceAction.None;
            }
            else
            {
                IsDeviceRestart = false;
            }
            // IsLogin holds true while the page is built and is replaced below by the device's
            // real status; for example, an OnlineNotLogged device ends with IsLogin false.
            IsLogin = true;
            // Must run before _treeDeviceItemModel is replaced, because it compares the previous
            // device with the new one. On the first selection there is no previous device and the
            // result is false.
            var isChangedDeviceType = _treeDeviceItemModel != null && _treeDeviceItemModel.DeviceModel.GetIsSupportProtocolDebugging() != st.DeviceModel.GetIsSupportProtocolDebugging();
            _isChangedDeviceType = isChangedDeviceType;
            _treeDeviceItemModel = st;
            SubscribeSelectedDeviceStatusMessage(st.SN);
            // Registers this class's action handler with DeviceManager on every selection.
            // OnDeviceActionChanged filters by SN.
            DeviceManager.Instance.UpdateDeviceActionChangeListener(OnDeviceActionChanged);

            var isJtDevice = st.DeviceModel.GetIsSupportProtocolDebugging();
            var landingPage = GetDeviceSelectionLandingPage(isChangedDeviceType, isJtDevice);
            NLogHelper.LogInfo(LogModuleType.Log,
                $"[PerfTiming] ScreenOnline selectionLanding sn={st.SN} landing={landingPage} isChangedDeviceType={isChangedDeviceType} isJtDevice={isJtDevice}");

            if (landingPage == DeviceSelectionLandingPage.Monitoring)
            {
                SetMonitoringPage(nameof(OnTreeItemSelectChanged));
            }
            else if (landingPage == DeviceSelectionLandingPage.RealTimeDebugging)
            {
                SetRealTimeDebuggingPage(nameof(OnTreeItemSelectChanged));
            }
            else if (landingPage == DeviceSelectionLandingPage.Schedule)
            {
                SetSchedulePage(nameof(OnTreeItemSelectChanged));
            }
            else
            {
                // Program and protocol-debugging landings both use the program shell; only the JT
                // flag differs. Activation is posted with the type-change flag so the page clears
                // when the kind of device changes.
                var shouldShowJtProtocolPage = landingPage == DeviceSelectionLandingPage.ProtocolDebugging;
                var programViewModel = PrepareProgramPageShell(shouldShowJtProtocolPage, nameof(OnTreeItemSelectChanged));
                if (programViewModel != null)
                {
                    DeferActivateProgramPage(programViewModel, st, isChangedDeviceType, nameof(OnTreeItemSelectChanged));
                }
            }

            IsLogin = st.DeviceModel.Status == DeviceStatus.OnlineLogged;
            IsDeviceOffline = st.DeviceModel.Status == DeviceStatus.Offline;
            _lastDeviceStatus = st.DeviceModel.Status;
            IsAutoLogining = DeviceListService.Instance.IsDeviceAutoLogining(_treeDeviceItemModel.SN);
            NLogHelper.LogInfo(LogModuleType.Log,
                $"[PerfTiming] ScreenOnline postSetup branch={landingPage} sn={st.SN}");
        }

        /// <summary>
        /// Ignores other devices. On the monitoring tab it refreshes auto-login and restart.
        /// Elsewhere both are forced false, matching the rule that IsDeviceRestart shows only on
        /// monitoring.
        /// </summary>
        private void OnDeviceActionChanged(string sn, DeviceAction deviceAction)
        {
            if (!string.Equals(sn, _treeDeviceItemModel?.SN, StringComparison.Ordinal)) return;
            if (MonitoringBtnCheck)
            {
                IsAutoLogining = DeviceListService.Instance.CheckDeviceIsAutoLoginingAndCallback(sn, (success) => { }, "loginPage");
                IsDeviceRestart = deviceAction != DeviceAction.None;
            }
            else
            {
                IsDeviceRestart = false;
                IsAutoLogining = false;
            }
        }

        /// <summary>
        /// With no selection or an empty SN the flag is false. Otherwise any device action other
        /// than None sets it true.
        /// </summary>
        private void UpdateDeviceRestartStatus()
        {
            if (_treeDeviceItemModel == null || string.IsNullOrEmpty(_treeDeviceItemModel.SN))
            {
                IsDeviceRestart = false;
                return;
            }

            var deviceAction = DeviceManager.Instance.GetDeviceAction(_treeDeviceItemModel.SN);
            IsDeviceRestart = deviceAction != DeviceAction.None;
        }

        /// <summary>
        /// True only when leaving Offline for one of the two online states. For example, Offline to
        /// OnlineNotLogged is true, OnlineNotLogged to OnlineLogged is false, and Offline to
        /// INVALID is false.
        /// </summary>
        private static bool IsOfflineToOnlineStatus(DeviceStatus oldStatus, DeviceStatus newStatus)
        {
            return oldStatus == DeviceStatus.Offline &&
                   (newStatus == DeviceStatus.OnlineNotLogged || newStatus == DeviceStatus.OnlineLogged);
        }

        /// <summary>
        /// The base handler runs first. Only the monitoring and real-time tabs change page: Offline
        /// shows the offline page, and a return from Offline rebuilds the tab's page. Example: on
        /// monitoring, Offline to OnlineLogged sets IsLogin true and calls SetMonitoringPage. Other
        /// tabs only update the flags.
        /// </summary>
        protected override void OnTreeDeviceItemStatusChanged(DeviceModel device)
        {
            base.OnTreeDeviceItemStatusChanged(device);

            // Without an earlier recorded status this is default(DeviceStatus), the enum's zero
            // value, and the transition check uses that value as the old status.
            var oldStatus = _lastDeviceStatus.GetValueOrDefault();
            var newStatus = device.Status;
            _lastDeviceStatus = newStatus;

            IsDeviceOffline = device.Status == DeviceStatus.Offline;
            // An auto-login in progress overrides the real status and keeps the pane in its
            // logged-out state.
            var isAutoLoginingNow = DeviceListService.Instance.CheckDeviceIsAutoLoginingAndCallback(device.Sn, (success) => { }, "loginPage");
            if (isAutoLoginingNow)
            {
                IsLogin = false;
            }
            else
            {
                //只有登入的才可以看到程序页面
                IsLogin = device.Status == DeviceStatus.OnlineLogged;
            }

            if (MonitoringBtnCheck || RealTimeDebuggingCheck)
            {
                if (device.Status == DeviceStatus.Offline)
                {
                    PagePath = "/UI.Device;component/View/ScreenOfflinePage.xaml";
                    var page = _wpfPageHelper.GetPage(PagePath, "ScreenOfflinePage");

                    if (page == null) return;
                    UpdatePage(page);
                }
                else if (IsOfflineToOnlineStatus(oldStatus, newStatus))
                {
                    if (MonitoringBtnCheck)
                    {
                        SetMonitoringPage(nameof(OnTreeDeviceItemStatusChanged));
                    }
                    else if (RealTimeDebuggingCheck)
                    {
                        SetRealTimeDebuggingPage(nameof(OnTreeDeviceItemStatusChanged));
                    }
                }
            }
        }

        /// <summary>
        /// Only updates the flags from the tree item's Status; the page is not changed. A null item
        /// sets both flags false.
        /// </summary>
        protected override void OnTreeDeviceItemLogout(TreeDeviceItemModel? treeDeviceItemModel, DeviceStatus oldDeviceStatus)
        {
            IsLogin = treeDeviceItemModel?.Status == DeviceStatus.OnlineLogged;
            IsDeviceOffline = treeDeviceItemModel?.Status == DeviceStatus.Offline;

            NLogHelper.LogWarn($"OnTreeDeviceItemLogout:{treeDeviceItemModel?.Name},treeDeviceItemModel?.Status = {treeDeviceItemModel?.Status}");
        }


        /// <summary>
        /// Passed to the schedule and program view models through SetAction. An Offline device gets
        /// the offline tip dialog and an OnlineNotLogged device gets the login dialog, both modal
        /// and owned by the main window. Any other status, including OnlineLogged, opens nothing.
        /// </summary>
        public void ShowLogin()
        {
            if (_treeDeviceItemModel == null) return;
            //如果已经看到登录页面则不反复点击操作的时候就弹出登录页面
            if (page is { IsVisible: true })
                return;
            if (_treeDeviceItemModel.DeviceModel.Status == DeviceStatus.Offline)
            {
                page = new OfflineTipPage();
                page.Owner = Application.Current.MainWindow;
                page.ShowDialog();
            }
            else if (_treeDeviceItemModel.DeviceModel.Status == DeviceStatus.OnlineNotLogged)
            {
                LoginPage screenOfflinePage = new LoginPage();
                screenOfflinePage.UpdateDeviceName(_treeDeviceItemModel.DeviceModel.AliasName);
                screenOfflinePage.Owner = Application.Current.MainWindow;
                page = screenOfflinePage;
                page.ShowDialog();
            }
        }
    }
}
