/*
 * Drives an LED screen configuration page: it reads a device's port link states, first scan board
 * size and screen layout, then shows them as port rows in PortItems and as cabinets drawn by
 * MainViewMode. Selecting an online device in the tree runs OnLoad, which runs Init and
 * GetDeviceMessage; the port and layout reads each clear their own busy flag and hand
 * IsShowLoading to the other, so the spinner stays until both callbacks have returned. Sending
 * runs OnSendToHWCommand through a chain of guards and dialogs, puts the layout, then waits on a
 * WebSocket topic for the device's final result code. The _isLoading flag stops combo box rebuilds
 * from sending display or redundancy commands. A second WebSocket topic, registered per device
 * serial number, pushes port load rates while the page is open; it is unregistered on device
 * switch and on unload.
 */
using Base.MessageCenter;
using Config;
using Microsoft.Practices.Composite.Presentation.Commands;
using Newtonsoft.Json;
using Brireria.Base.FrameRouter.Service;
using Brireria.Base.FrameRouter.ViewModel;
using Brireria.Base.Log;
using Brireria.Base.Network.WebSocket;
using Brireria.Base.TrackingPoint.Models.Enums;
using Brireria.Base.Utils.Helper;
using Brireria.Bll.Device;
using Brireria.Bll.Device.Control;
using Brireria.Bll.Model.Device;
using Brireria.Bll.Model.ScreenConfig;
using brireria.Core.Device;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using Brireria.Core.Device.Control.ScreenConfig;
using Brireria.Core.Device.Control.ScreenConfig.Model;
using Brireria.Core.Device.WebSocketChannel;
using Brireria.Core.Device.WebSocketChannel.Model;
using Brireria.UI.Common.Component;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.View;
using Brireria.UI.Common.ViewModel;
using Brireria.UI.Device.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using brireria.Core.Device.Control.VideoSource.Model;
using Brireria.UI.MonitorControl.Helper;
using Brireria.UI.MonitorControl.Models;
using Brireria.UI.MonitorControl.Models.ScreenConfig;
using Brireria.UI.MonitorControl.View.LEDScreen;

namespace Brireria.UI.MonitorControl.ViewModel.LEDScreen
{
    /// <summary>
    /// Implements the router lifecycle so that OnNavigatedTo and OnNavigatedAway attach and detach
    /// the language handler, while OnLoaded and OnUnLoad manage the message, reset and WebSocket
    /// subscriptions; the base constructor is called with false.
    /// </summary>
    public class LEDScreenConfigViewMode : UiDeviceSelectedViewModel, IRouterViewModelLifecycle
    {
        
        /// <summary>
        /// Starts true and is recomputed in OnLoad from PortInfoConfiguration; GetDeviceMessage
        /// issues no reads while it is false, and the value is copied to MainViewMode.
        /// </summary>
        private bool _isSupportScreenConfig = true;

        public bool IsSupportScreenConfig
        {
            get => _isSupportScreenConfig;
            set
            {
                _isSupportScreenConfig = value;
                RaisePropertyChanged("IsSupportScreenConfig");
            }
        }

        public DeviceModel Device { get; set; }

        /// <summary>
        /// True only when both conditions hold: the app runs in Demo work mode and the selected
        /// device is a VirtualDevice. A null Device gives false. In this mode reads and sends skip
        /// the hardware, and port loads are computed locally.
        /// </summary>
        private bool IsDemoModeDevice
        {
            get
            {
                if (CommonAppConfig.AppCurrentWorkModel != AppWorkModel.Demo)
                {
                    return false;
                }

                return Device?.DeviceType == DeviceType.VirtualDevice;
            }
        }

        /// <summary>
        /// Port count shown when a successful link-state read returns an empty list; see
        /// GetPortInfo.
        /// </summary>
        private const int defaultPortCount = 7;

        /// <summary>
        /// Created at field initialisation so that the constructor can hook
        /// SelectedPortIndexChanged and DrawMouseUp on it. Assigning a new instance through
        /// MainViewMode does not move those hooks or the ResetAction subscription.
        /// </summary>
        private ScreenConfigMainViewMode _screenConfigMainViewMode = new ScreenConfigMainViewMode();
        public ScreenConfigMainViewMode MainViewMode
        {
            get => _screenConfigMainViewMode;
            set
            {
                _screenConfigMainViewMode = value;
                RaisePropertyChanged("MainViewMode");
            }
        }
        /// <summary>
        /// Backing collection that RefreshPortStatus, SetReduPort and FindPortUIMode work on
        /// directly; PortItems is reassigned to this same instance afterwards, so the field and the
        /// property refer to one collection.
        /// </summary>
        public ObservableCollection<PortUIMode> _portItems;
        private int _portCount;
        private ICommand _mappingCommand;
        private bool _mappingStaus;

        /// <summary>
        /// Raw port list kept from the last read whose pairing fit neither the adjacent nor the
        /// half-and-half pattern; SetReduPort(3) rebuilds the rows from it.
        /// </summary>
        private List<PortLinkInfo> _customPortList = new List<PortLinkInfo>();

        public ObservableCollection<PortUIMode> PortItems
        {
            get => _portItems;
            set => SetProperty(ref _portItems, value);
        }

        public int PortCount
        {
            get => _portCount;
            set
            {
                _portCount = value;
                RaisePropertyChanged("PortCount");
            }
        }

        public System.Windows.Input.ICommand MappingCommand
        {
            get
            {
                // Created once on first read; it can always execute and sends the current
                // MappingStaus value.
                return _mappingCommand ?? (_mappingCommand = new DelegateCommand<object>(MappingCMD, (obj) => { return true; }));
            }
        }
        /// <summary>
        /// Bound to the mapping toggle; MappingCMD reads it at execution time, so the command sends
        /// whatever value the binding has already written.
        /// </summary>
        public bool MappingStaus
        {
            get => _mappingStaus;
            set => SetProperty(ref _mappingStaus, value);
        }

        private System.Windows.Input.ICommand _refreshCommand;
        public System.Windows.Input.ICommand RefreshCommand
        {
            get
            {
                return _refreshCommand ?? (_refreshCommand = new DelegateCommand<object>(RefreshPortInfoCMD, (obj) => { return true; }));
            }
        }

        /// <summary>
        /// Both flags are set in OnSendToHWCommand and read later in SendConfigInfoSubscribes,
        /// after the WebSocket result, to decide whether to reboot the device and whether to report
        /// that configuration is finished.
        /// </summary>
        private bool _isLongScreen = false;
        private bool _isSupportCheckResolution = false;
        public bool IsLongScreen
        {
            get { return _isLongScreen; }
            set { _isLongScreen = value; RaisePropertyChanged("IsLongScreen"); }
        }
        public bool IsSupportCheckResolution
        {
            get { return _isSupportCheckResolution; }
            set { _isSupportCheckResolution = value; RaisePropertyChanged("IsSupportCheckResolution"); }
        }

        private Visibility _scanBoardVisble;
        /// <summary>
        /// 单元板规格信息显示隐藏
        /// </summary>
        public Visibility ScanBoardVisble
        {
            get => _scanBoardVisble;
            set => SetProperty(ref _scanBoardVisble, value);
        }

        private System.Windows.Input.ICommand _scanBoardVisbleCommand;
        /// <summary>
        /// 单元板规格信息显示和隐藏修改
        /// </summary>
        public System.Windows.Input.ICommand ScanBoardVisbleCommand
        {
            get
            {
                return _scanBoardVisbleCommand ?? (_scanBoardVisbleCommand = new DelegateCommand<object>(ScanBoardVisbleCMD, (obj) => { return true; }));
            }
        }

        private System.Windows.Input.ICommand _loadScanBoardCommand;
        /// <summary>
        /// 单元板规格信息加载
        /// </summary>
        public System.Windows.Input.ICommand LoadScanBoardCommand
        {
            get
            {
                return _loadScanBoardCommand ?? (_loadScanBoardCommand = new DelegateCommand<object>(LoadScanBoardCMD, (obj) => { return true; }));
            }
        }

        private System.Windows.Input.ICommand _cloundScanBoardCommand;
        /// <summary>
        /// 打开云单元板
        /// </summary>
        public System.Windows.Input.ICommand CloundScanBoardCommand
        {
            get
            {
                return _cloundScanBoardCommand ?? (_cloundScanBoardCommand = new DelegateCommand<object>(CloundScanBoardCMD, (obj) => { return true; }));
            }
        }

        private System.Windows.Input.ICommand _reduSelectionChangedCommand;
        /// <summary>
        /// redu选择改变
        /// </summary>
        public System.Windows.Input.ICommand ReduSelectionChangedCommand
        {
            get
            {
                return _reduSelectionChangedCommand ?? (_reduSelectionChangedCommand = new DelegateCommand<object>(ReduSelectionChangedCMD, (obj) => { return true; }));
            }
        }

        /// <summary>
        /// 从受灵卡读取
        /// </summary>
        public System.Windows.Input.ICommand ReadFromHWCommand
        {
            get
            {
                // This and the three commands below build a new DelegateCommand on every read of
                // the property, unlike the cached commands above.
                return new DelegateCommand<object>(OnReadFromHWCommand);
            }
        }

        /// <summary>
        /// 下发到受灵卡
        /// </summary>
        public System.Windows.Input.ICommand SendToHWCommand
        {
            get
            {
                return new DelegateCommand<object>(OnSendToHWCommand);
            }
        }

        /// <summary>
        /// 切换显示控制
        /// </summary>
        public System.Windows.Input.ICommand DisplayControlCommoand
        {
            get
            {
                return new DelegateCommand<string>(OnDisplayControlCommoand);
            }
        }

        /// <summary>
        /// 关闭电视墙画面缩放
        /// </summary>
        public System.Windows.Input.ICommand ZoomCloseCommoand
        {
            get
            {
                return new DelegateCommand<string>(OnZoomCloseCommoand);
            }
        }


        private ObservableCollection<ComboBoxReduType> _reduComboBoxList;
        /// <summary>
        /// 冗余选择下拉列表
        /// </summary>
        public ObservableCollection<ComboBoxReduType> ReduComboBoxList
        {
            get => _reduComboBoxList;
            set => SetProperty(ref _reduComboBoxList, value);
        }

        private ComboBoxReduType _selectedRedu = new ComboBoxReduType();
        /// <summary>
        /// 选中冗余项
        /// </summary>
        public ComboBoxReduType SelectedRedu
        {
            get => _selectedRedu;
            set
            {
                // The chosen Value is remembered in _selectedReduRecord so that LanguageChanged
                // can reselect the same option after the list is rebuilt. For example, choosing
                // Adjacent records 2; after a language switch the new item whose Value is 2 is
                // selected again. A null value leaves the record unchanged.
                SetProperty(ref _selectedRedu, value);
                if (value != null && value.Value != _selectedReduRecord)
                {
                    _selectedReduRecord = value.Value;
                }
            }
        }

        private ObservableCollection<ComboBoxReduType> _displsyControlList;
        /// <summary>
        /// 显示控制下拉菜单
        /// </summary>
        public ObservableCollection<ComboBoxReduType> DisplayControlList
        {
            get => _displsyControlList;
            set => SetProperty(ref _displsyControlList, value);
        }

        private ComboBoxReduType _displayControl = new ComboBoxReduType();
        /// <summary>
        /// 显示控制下拉菜单选中值
        /// </summary>
        public ComboBoxReduType DisplayControl
        {
            get => _displayControl;
            set
            {
                // Setting this property immediately sends a display command unless _isLoading is
                // set. The constructor's assignment also runs SendDisplayControl, which returns at
                // once because Device is still null and so not OnlineLogged.
                SetProperty(ref _displayControl, value);
                if (!_isLoading)
                {
                    SendDisplayControl();
                }
                if (value != null && value.Value != _displayControlRecord)
                {
                    _displayControlRecord = value.Value;
                }
            }
        }
        private DrawingImage _currentDisplayType;
        public DrawingImage CurrentDisplayType
        {
            get => _currentDisplayType;
            set => SetProperty(ref _currentDisplayType, value);
        }
        private bool _isShowLoading;
        public bool IsShowLoading
        {
            get => _isShowLoading;
            set
            {
                // A radius of 10 is set while loading and 0 otherwise. Turning loading off also
                // clears IsSend, so the send flag lasts only as long as the spinner does.
                SetProperty(ref _isShowLoading, value);
                EffectRadius = value ? 10 : 0;
                if (!value)
                {
                    IsSend = false;
                }
            }
        }

        /// <summary>
        /// Busy flags for the two parallel reads. Each callback clears its own flag and sets
        /// IsShowLoading to the other's. If ports return first, IsShowLoading becomes
        /// IsGettingScreenConfig (true); when the layout returns, it becomes IsGettingPorts
        /// (false).
        /// </summary>
        public bool IsGettingPorts { get; set; }
        public bool IsGettingScreenConfig { get; set; }

        private int _effectRadius;
        public int EffectRadius
        {
            get => _effectRadius;
            set
            {
                _effectRadius = value;
                RaisePropertyChanged("EffectRadius");
            }
        }
        private bool _isSend;
        public bool IsSend
        {
            get => _isSend;
            set
            {
                _isSend = value;
                RaisePropertyChanged("IsSend");
            }
        }

        private bool _redundancy;
        public bool Redundancy
        {
            get => _redundancy;
            set
            {
                _redundancy = value;
                RaisePropertyChanged("Redundancy");
            }
        }

        public bool UserControlVisble
        {
            get;
            set;
        }

        /// <summary>
        /// Defaults to 128 by 128 and is overwritten field by field in GetEffectiveScanBoradCMD.
        /// ResetData and SetDefaultWidthHeight copy its size into MainViewMode.
        /// </summary>
        private ScanBoardSize _scanBoardSize = new ScanBoardSize
        {
            PortIndex = 0,
            ConnectedIndex = 0,
            Width = 128,
            Height = 128
        };

        /// <summary>
        /// A value of -1 means nothing has been chosen. LanguageChanged finds no list item with
        /// Value -1 and falls back to the first entry.
        /// </summary>
        private int _selectedReduRecord = -1;
        private int _displayControlRecord = -1;

        /// <summary>
        /// Limit on total cabinet width. GetScreenInfo replaces it from ScreenLimit.MaxTotalWidth
        /// or Device.MaxWidth. OnSendToHWCommand compares it with GetCabinetMaxWidth: with the
        /// default 4096, a 5000-wide layout counts as a long screen.
        /// </summary>
        private int _maxWidth = 4096;

        public LEDScreenConfigViewMode() : base(false)
        {
            // MainViewMode uses zero-based port indexes and port rows use one-based numbers. Index
            // 2 therefore marks the row whose MasterPortInt is 3 and unmarks all other rows. Only
            // IsMasterSelected is touched; slave selection is left as it was.
            _screenConfigMainViewMode.SelectedPortIndexChanged = (portindex) => 
            {
                for (int i = 0; i < PortItems?.Count; i++)
                {
                    if(PortItems[i].MasterPortInt == portindex + 1)
                    {
                        PortItems[i].IsMasterSelected = true;
                    }
                    else
                    {
                        PortItems[i].IsMasterSelected = false;
                    }
                }
            };
            _screenConfigMainViewMode.DrawMouseUp += PortDrawMouseUp;
            PortItems = new ObservableCollection<PortUIMode>();
            _reduComboBoxList = new ObservableCollection<ComboBoxReduType>();
            _selectedRedu = new ComboBoxReduType();
            DisplayControlList = new ObservableCollection<ComboBoxReduType>();
            // Assigned through the setter, not the field; see the note on the DisplayControl
            // setter.
            DisplayControl = new ComboBoxReduType();
        }

        public override void OnLoaded()
        {
            // Handlers are removed before they are added, so loading the page again does not stack
            // duplicate ResetData or login-message handlers.
            base.OnLoaded();
            //注销自身带载重置委托
            MainViewMode.ResetAction -= ResetData;
            //注册自身的带载重置委托
            MainViewMode.ResetAction += ResetData;
            
            MessageCenter.Instance.Unsubscribe("IsHighLevelLoginMessage", OnIsHighLevelLoginMessage);
            MessageCenter.Instance.Subscribe("IsHighLevelLoginMessage", OnIsHighLevelLoginMessage);
        }

        private void OnIsHighLevelLoginMessage(object sender, MessageEventArgs e)
        {
            // Only a boolean false navigates the monitor router back. A true value or data of any
            // other type is ignored.
            if (e.Data is bool ve)
            {
                if (ve == false)
                {
                    RouterManager.Instance.MonitorRouter?.GoBack();
                }
            }
        }

        private void LanguageChanged(object sender, LanguageType e)
        {
            // Both lists are rebuilt with localized names, which drops any Custom redundancy
            // entry, so a recorded Value of 3 falls back to the first item. _isLoading is raised
            // so that reselecting DisplayControl does not resend a display command. The previous
            // value is restored afterwards rather than forced to false.
            UpdateReduComboBox();
            UpdateDisplayControlComboBox();
            bool wasLoading = _isLoading;
            _isLoading = true;
            DisplayControl = DisplayControlList.FirstOrDefault(x => x.Value == _displayControlRecord) ?? DisplayControlList[0];
            SelectedRedu = ReduComboBoxList.FirstOrDefault(x => x.Value == _selectedReduRecord) ?? ReduComboBoxList[0];
            _isLoading = wasLoading;
        }

        /// <summary>
        /// 重置带载数据
        /// </summary>
        public void ResetData(int port)
        {
            //重新排定时器
            MainViewMode.ResetPortLoadReleaseSchedule();
            // Runs when MainViewMode raises ResetAction. It reschedules the load-release timer,
            // resets the draw size to the scan board size (128 by 128 if none), and sets
            // IsClickPort true around each dimension write.
            MainViewMode.IsClickPort = true;
            //默认宽高,直接读取单元板规格信息
            if (_scanBoardSize!=null)
            {
                MainViewMode.Width = _scanBoardSize.Width;
                MainViewMode.IsClickPort = true;
                MainViewMode.Height = _scanBoardSize.Height;
            }
            else
            {
                MainViewMode.Width = 128;
                MainViewMode.IsClickPort = true;
                MainViewMode.Height = 128;
            }
            //可能存在绘制完成后,手动取消按钮触发重置,此时传过来的port为-1,因此需要判断端口后做条件加载
            foreach (var item in PortItems)
            
            {
                // A port of -1 zeroes the load of every row. Any other value zeroes only the first
                // row whose one-based master number is port + 1; for example, port 0 clears row 1
                // and then the loop stops.
                if (port == -1)
                {
                    item.PortLoadPercent = 0;
                    continue;
                }
                if (item.MasterPortInt == port + 1)
                {
                    item.PortLoadPercent = 0;
                    break;
                }
            }
        }

        /// <summary>
        /// 当前列表中是否存在「网口绘制 + 硬件有效」的箱体
        /// </summary>
        private bool HasAnyLocalWiredCabinets()
        {
            // Decides whether any port load percentage is shown at all. A cabinet counts when its
            // PortIndex is neither 254 nor 255 and its ConnectIndex is zero or more.
            // RemoveScreenRect sets the cabinets on slave ports to 255, which takes them out of
            // this count.
            return MainViewMode.Cabniets.Any(c =>
                c.PortIndex != 254 && c.PortIndex != 255 && c.ConnectIndex >= 0);
        }

        private static double ToPortLoadPercent(float loadRate)
        {
            // 接口返回 0.xxxx，向上取整到一位小数的百分比显示（如 0.0523 -> 5.3）
            return Math.Ceiling(loadRate * 1000d) / 10d;
        }

        /// <summary>
        /// 无任何「本地网口 + 硬件有效」绘制时，所有网口占比强制为 0%
        /// </summary>
        private void ResetAllPortLoadPercent()
        {
            // Port rows may not exist yet when a load event arrives, so a null collection is
            // skipped.
            if (PortItems == null)
            {
                return;
            }
            foreach (PortUIMode item in PortItems)
            {
                item.PortLoadPercent = 0;
            }
        }

        /// <summary>
        /// 同步网口带载：无本地绘制则全 0%
        /// </summary>
        private void SyncPortLoadWhenNoLocalWiring()
        {
            if (!HasAnyLocalWiredCabinets())
            {
                ResetAllPortLoadPercent();
            }
        }

        /// <summary>
        /// 设备树选中项改变，加载当前设备的配屏信息
        /// </summary>
        protected override void OnTreeItemSelectChanged(TreeItemModel model)
        {
            if (model is TreeDeviceItemModel deviceModel && deviceModel.DeviceModel != null)
            {
                // The old device's port-load handler is removed before Device is overwritten, but
                // only when the serial number actually changes. Reselecting the same device keeps
                // its handler.
                NLogHelper.LogInfo(
                    $"[LEDScreenConfigTrace] OnTreeItemSelectChanged sn={deviceModel.DeviceModel?.Sn} status={deviceModel.DeviceModel?.Status} vmHash={GetHashCode()}");
                if (Device != null && !string.IsNullOrEmpty(Device.Sn) && Device.Sn != deviceModel.DeviceModel.Sn)
                {
                    WebSocketManager.Instance.UnregisterTopicHandler(
                        Device.Sn,
                        MessageTopic.monitor_led_ports_load_info,
                        "LEDScreen_port_load");
                }
                // Device is assigned even when the device is offline or unsupported, so later
                // commands and reads target it. Only OnlineLogged devices continue to OnLoad, and
                // an unsupported device sends the router back.
                Device = deviceModel.DeviceModel;
                if (Device.Status != DeviceStatus.OnlineLogged)
                {
                    NLogHelper.LogInfo("[LEDScreenConfigTrace] OnTreeItemSelectChanged skip OnLoad (not OnlineLogged) sn="
                                       + Device?.Sn);
                    return;
                }
                if (!CheckIsSupportScreenConfig(deviceModel))
                {
                    NLogHelper.LogInfo("[LEDScreenConfigTrace] OnTreeItemSelectChanged GoBack (not support screen config) sn="
                                       + Device?.Sn);
                    RouterManager.Instance.MonitorRouter?.GoBack();
                    return;
                }
                NLogHelper.LogInfo("[LEDScreenConfigTrace] OnTreeItemSelectChanged -> OnLoad sn=" + Device?.Sn);
                OnLoad();
            }
        }

        private void OnLoad()
        {
            NLogHelper.LogInfo("[LEDScreenConfigTrace] OnLoad enter sn=" + Device?.Sn);
            // Init runs only when the device reports PortInfoConfiguration. The ScreenConfig
            // object itself is not null-checked here. The NoLedOut and Redundancy flags and the
            // port-load subscription are applied whether or not Init ran.
            if (Device != null
                && Device.SFConfig != null
                && Device.SFConfig.ConfigInfo != null
                && Device.SFConfig.ConfigInfo.ScreenConfig.PortInfoConfiguration)
            {
                IsSupportScreenConfig = true;
                Init();
            }
            else
            {
                IsSupportScreenConfig = false;
                NLogHelper.LogInfo("[LEDScreenConfigTrace] OnLoad PortInfoConfiguration=false, skip Init sn="
                                   + Device?.Sn);
            }
            MainViewMode.IsSupportScreenConfig = IsSupportScreenConfig;
            MainViewMode.IsMonitoringNoLedOut =
                Device?.SFConfig?.ConfigInfo?.Monitoring?.NoLedOut == true;
            Redundancy = Device?.SFConfig?.ConfigInfo?.ScreenConfig?.Redundancy == true;
            PortLoadSubscribes();
            NLogHelper.LogInfo(
                $"[LEDScreenConfigTrace] OnLoad leave sn={Device?.Sn} IsSupportScreenConfig={IsSupportScreenConfig}");
        }

        /// <summary>
        /// 是否支持获取配屏信息
        /// </summary>
        private bool CheckIsSupportScreenConfig(TreeDeviceItemModel _deviceModel)
        {
            // Returns false when any link from the tree item down to ConfigInfo is null; otherwise
            // it returns the device's own ScreenConfig.IsSupport flag.
            if (_deviceModel != null && _deviceModel.DeviceModel != null && _deviceModel.DeviceModel.SFConfig != null &&
                    _deviceModel.DeviceModel.SFConfig.ConfigInfo != null)
            {
                return _deviceModel.DeviceModel.SFConfig.ConfigInfo.ScreenConfig.IsSupport;
            }
            else
                return false;
        }

        /// <summary>
        /// 界面初始化
        /// </summary>
        public void Init()
        {
            NLogHelper.LogInfo("[LEDScreenConfigTrace] Init enter sn=" + Device?.Sn);
            // _isLoading is held while the combo boxes are filled, so defaulting DisplayControl
            // and SelectedRedu sends nothing. The undo history is cleared after the reads are
            // started.
            _isLoading = true;
            InitReduComboBox();
            InitDisplayControlComboBox();
            GetDeviceMessage("Init");
            MainViewMode?.ClearUndo();
            _isLoading = false;
            NLogHelper.LogInfo("[LEDScreenConfigTrace] Init leave sn=" + Device?.Sn);
        }

        /// <summary>
        /// 网口选择
        /// </summary>
        /// <param name="item"></param>
        /// <param name="isMaster"></param>
        public void PortSelectedUpdate(PortUIMode item, bool isMaster)
        {
            // Leaves exactly one row selected: every other row loses both marks. The chosen row is
            // marked master or slave, and MainViewMode gets the matching zero-based index. For
            // example, a row with master 1 and slave 2 picked as slave sets SelectedPortIndex to
            // 1.
            for (int i = 0; i < PortItems.Count; i++)
            {
                if (PortItems[i] != item)
                {
                    PortItems[i].IsMasterSelected = false;
                    PortItems[i].IsSlaveSelected = false;
                    continue;
                }
                if (isMaster)
                {
                    PortItems[i].IsMasterSelected = true;
                    PortItems[i].IsSlaveSelected = false;
                    if (MainViewMode != null)
                    {
                        MainViewMode.SelectedPortIndex = PortItems[i].MasterPortInt - 1;
                    }
                }
                else
                {
                    PortItems[i].IsMasterSelected = false;
                    PortItems[i].IsSlaveSelected = true;
                    if (MainViewMode != null)
                    {
                        MainViewMode.SelectedPortIndex = PortItems[i].SlavePortInt - 1;
                    }
                }
            }
        }

        /// <summary>
        /// 获得设备信息
        /// </summary>
        private void GetDeviceMessage(string caller = "GetDeviceMessage")
        {
            NLogHelper.LogInfo(
                $"[LEDScreenConfigTrace] GetDeviceMessage caller={caller} sn={Device?.Sn} IsSupportScreenConfig={IsSupportScreenConfig}");
            // Spinner is raised before three reads are started. The port and layout callbacks
            // lower it, using the busy flags; the scan board read does not touch it.
            if (IsSupportScreenConfig)
            {
                IsShowLoading = true;
                GetPortInfo();
                GetEffectiveScanBoradCMD();
                GetScreenInfo(caller);
            }
        }

        /// <summary>
        /// 冗余选择下拉菜单初始化/
        /// </summary>
        private void InitReduComboBox()
        {
            // The placeholder item with Value -1 is assigned directly and is not in the list, so
            // the combo box shows a prompt until a real option is chosen.
            if(ReduComboBoxList == null)
            {
                return;
            }
            UpdateReduComboBox();
            if (SelectedRedu == null || SelectedRedu.Name == string.Empty)
            {
                SelectedRedu = new ComboBoxReduType
                {
                     Name = ResourceDictionaryManager.GetResource("PleaseSelectSmt"),
                     Value = -1,
                };
            }
        }

        private void UpdateReduComboBox()
        {
            // Values 0, 1 and 2 are the same numbers that GetReduType detects and SetReduPort
            // applies: none, half-and-half and adjacent. Value 3 (custom) is added only by
            // AddReduType.
            ReduComboBoxList.Clear();
            ReduComboBoxList.Add(new ComboBoxReduType
            {
                Name = ResourceDictionaryManager.GetResource("NoRedu"),
                Value = 0,
            });

            ReduComboBoxList.Add(new ComboBoxReduType
            {
                Name = ResourceDictionaryManager.GetResource("HalfAndHalfRedu"),
                Value = 1,
            });

            ReduComboBoxList.Add(new ComboBoxReduType
            {
                Name = ResourceDictionaryManager.GetResource("AdjacentRedu"),
                Value = 2,
            });
        }

        /// <summary>
        /// When set, the DisplayControl setter sends nothing and ReduSelectionChangedCMD ignores
        /// the event. It is raised only around Init and LanguageChanged.
        /// </summary>
        private bool _isLoading;
        /// <summary>
        /// 显示控制下拉菜单初始化
        /// </summary>
        private void InitDisplayControlComboBox()
        {
            if(DisplayControlList == null)
            {
                return;
            }

            UpdateDisplayControlComboBox();
            // Falls back to the first entry, normal display (Value 0). Init's _isLoading keeps
            // this assignment from sending a command.
            if (DisplayControl == null || DisplayControl.Name == string.Empty)
            {
                DisplayControl = DisplayControlList[0];
            }
        }

        private void UpdateDisplayControlComboBox()
        {
            // The values are 0, 2 and 3; 1 is not used. SendDisplayControl maps 0 and 2 to the
            // black screen switch and 3 to the picture test.
            DisplayControlList.Clear();
            DisplayControlList.Add(new ComboBoxReduType
            {
                Name = ResourceDictionaryManager.GetResource("Control_NormalDisplay"),
                Value = 0,
            });

            DisplayControlList.Add(new ComboBoxReduType
            {
                Name = ResourceDictionaryManager.GetResource("BlackScreen"),
                Value = 2,
            });

            DisplayControlList.Add(new ComboBoxReduType
            {
                Name = ResourceDictionaryManager.GetResource("TestScreen"),
                Value = 3,
            });
        }

        /// <summary>
        /// 刷新网口端口状态
        /// </summary>
        /// <param name="ports"></param>
        private void RefreshPortStatus(List<PortLinkInfo> ports)
        {
            // Two passes: masters are added first so that each slave can find its master row by
            // BelongPort in the second pass. For example, ports {0 master, 1 master, 2 slave of 0}
            // give rows (1 with slave 3) and (2). A slave whose master row is missing is dropped.
            if (_portItems == null)
            {
                _portItems = new ObservableCollection<PortUIMode>();
            }
            _portItems.Clear();
            //初始化主端口
            for (int i = 0; i < ports?.Count; i++)
            {
                if (ports[i].IsMasterPort)
                {
                    PortUIMode master = new PortUIMode
                    {
                        MasterPortInt = ports[i].PortIndex + 1,
                        MasterLinkEnable = ports[i].Status == 1,
                        PortLoadPercent = HasAnyLocalWiredCabinets() ? ToPortLoadPercent(ports[i].LoadRate) : 0,
                    };
                    _portItems.Add(master);
                }
            }
            //初始化从端口
            for (int i = 0; i < ports?.Count; i++)
            {
                if (!ports[i].IsMasterPort)
                {
                    PortUIMode slave = FindPortUIMode(ports[i].BelongPort);
                    if (slave != null)
                    {
                        slave.HaveSlavePort = true;
                        slave.SlavePortInt = ports[i].PortIndex + 1;
                        slave.SlaveLinkEnable = ports[i].Status == 1;
                    }
                }
            }
            PortItems = _portItems;
            // With no selection yet, port index 0 is chosen, and the row for that port
            // (MasterPortInt 1) is marked.
            if (MainViewMode.SelectedPortIndex == -1)
            {
                MainViewMode.SelectedPortIndex = 0;
            }
            var item = PortItems.Where(x => x.MasterPortInt == MainViewMode.SelectedPortIndex + 1).FirstOrDefault();
            if(item != null)
            {
                item.IsMasterSelected = true;
            }
        }

        /// <summary>
        /// 查找主端口的UI模型对象
        /// </summary>
        /// <param name="masterPortIndex"></param>
        /// <returns></returns>
        private PortUIMode FindPortUIMode(int masterPortIndex)
        {
            PortUIMode result = null;

            // masterPortIndex is zero-based and MasterPortInt is one-based, hence the + 1. Returns
            // null when no row matches or the collection is null.
            for (int i = 0; i < _portItems?.Count; i++)
            {
                if (_portItems[i].MasterPortInt == masterPortIndex + 1)
                {
                    result = _portItems[i];
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// 设置默认值宽高值
        /// </summary>
        /// <param name="portInt"></param>
        private void SetDefaultWidthHeight(int portInt,bool isReadBack=false)
        {
           // portInt is one-based and converted to the zero-based cabinet PortIndex. The default
           // size is applied only when no cabinet is drawn on that port yet. The IsClickPort value
           // read first is written back after each dimension change, so it ends as it was.
           var cabinet = MainViewMode.Cabniets.ToList().Find(c => c.PortIndex == (portInt-1));

            //没有查询到单元板规则信息则默认128
            if (cabinet == null)
            {
                var isClick = MainViewMode.IsClickPort;
                //默认宽高,直接读取单元板规格信息
                if (_scanBoardSize != null)
                {
                    MainViewMode.Width = _scanBoardSize.Width;
                    MainViewMode.IsClickPort = isClick;
                    MainViewMode.Height = _scanBoardSize.Height;
                    MainViewMode.IsClickPort = isClick;
                }
                else
                {
                    MainViewMode.Width = 128;
                    MainViewMode.IsClickPort = isClick;
                    MainViewMode.Height = 128;
                    MainViewMode.IsClickPort = isClick;
                }
            }
        }

        /// <summary>
        /// 发送显示控制指令
        /// </summary>
        private void SendDisplayControl()
        {
            // Nothing is sent unless the device is OnlineLogged and an option is selected.
            if (Device?.Status != DeviceStatus.OnlineLogged)
            {
                return;
            }
            if (DisplayControl == null)
            {
                return;
            }
            if (DisplayControl.Value == 0 || DisplayControl.Value == 2)
            {
                // For normal (0) and black (2), any running test pattern is closed first. Only if
                // that succeeds is SetBlackScreenValue called, with true for normal and false for
                // black. A failure at either step shows the same failure tip.
                DisplayControlService.Instance.CloseTest(result =>
                {
                    if (result == null || !result.IsSuccess)
                    {
                        ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Control_SetFailedTip"), ResultType.Fail);
                        return;
                    }
                    DisplayControlService.Instance.SetBlackScreenValue(DisplayControl.Value == 0, a =>
                    {
                        if (a == null || !a.IsSuccess)
                        {
                            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Control_SetFailedTip"), ResultType.Fail);
                        }
                    });
                });
            }
            else if (DisplayControl.Value == 3)
            {
                // Value 3 runs the picture test; values outside 0, 2 and 3 send nothing.
                SendPictureTest();
            }
        }

        /// <summary>
        /// 发送显示示控制指令-画面自测试
        /// </summary>
        private void SendPictureTest()
        {
            // Turns the screen on (true), then shows red as the first solid color, and updates the
            // preview image to red.
            DisplayControlService.Instance.SetBlackScreenValue(true, result =>
            {
                if (result == null || !result.IsSuccess)
                {
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Control_SetFailedTip"), ResultType.Fail);
                    return;
                }
                CurrentDisplayType = ResourceDictionaryManager.GetResourceObj<DrawingImage>("ColorRedDrawingImage");
                SendSolidColorTest(0xFF0000);
            });
        }

        /// <summary>
        /// 刷新显示控制UI
        /// </summary>
        /// <param name="type"></param>
        private void UpdateDisplayTypeUI(DisplayTetsType type)
        {
           // Each case sets the preview image and sends one test. Solid colors use RGB values such
           // as 0xFF0000 for red. Gradients pass orientation 0 for left-right and 1 for
           // top-bottom. Grids pass powers of two: 1, 2, 4 and 8. The default case only changes
           // the image.
           switch (type)
            {
                case DisplayTetsType.Red:
                    CurrentDisplayType = ResourceDictionaryManager.GetResourceObj<DrawingImage>("ColorRedDrawingImage");
                    SendSolidColorTest(0xFF0000);
                    break;
                case DisplayTetsType.Green:
                    CurrentDisplayType = ResourceDictionaryManager.GetResourceObj<DrawingImage>("ColorGreenDrawingImage");
                    SendSolidColorTest(0x00FF00);
                    break;
                case DisplayTetsType.Blue:
                    CurrentDisplayType = ResourceDictionaryManager.GetResourceObj<DrawingImage>("ColorBlueDrawingImage");
                    SendSolidColorTest(0x0000FF);
                    break;
                case DisplayTetsType.WathetBlue:
                    CurrentDisplayType = ResourceDictionaryManager.GetResourceObj<DrawingImage>("ColorBlue1DrawingImage");
                    SendSolidColorTest(0x00FFFF);
                    break;
                case DisplayTetsType.Yellow:
                    CurrentDisplayType = ResourceDictionaryManager.GetResourceObj<DrawingImage>("ColorYellowDrawingImage");
                    SendSolidColorTest(0xFFFF00);
                    break;
                case DisplayTetsType.Purple:
                    CurrentDisplayType = ResourceDictionaryManager.GetResourceObj<DrawingImage>("ColorPoupleDrawingImage");
                    SendSolidColorTest(0xFF00FF);
                    break;
                case DisplayTetsType.White:
                    CurrentDisplayType = ResourceDictionaryManager.GetResourceObj<DrawingImage>("ColorWhiteDrawingImage");
                    SendSolidColorTest(0xFFFFFF);
                    break;
                case DisplayTetsType.RedLRGradient:
                    CurrentDisplayType = ResourceDictionaryManager.GetResourceObj<DrawingImage>("RedLRDrawingImage");
                    SendGradientTest(0xFF0000, 0);
                    break;
                case DisplayTetsType.GreenLRGradient:
                    CurrentDisplayType = ResourceDictionaryManager.GetResourceObj<DrawingImage>("GreenLRDrawingImage");
                    SendGradientTest(0x00FF00, 0);
                    break;
                case DisplayTetsType.BlueLRGradient:
                    CurrentDisplayType = ResourceDictionaryManager.GetResourceObj<DrawingImage>("BlueRLDrawingImage");
                    SendGradientTest(0x0000FF, 0);
                    break;
                case DisplayTetsType.WhiteLRGradient:
                    CurrentDisplayType = ResourceDictionaryManager.GetResourceObj<DrawingImage>("WhiteLRDrawingImage");
                    SendGradientTest(0xFFFFFF, 0);
                    break;
                case DisplayTetsType.RedTBGradient:
                    CurrentDisplayType = ResourceDictionaryManager.GetResourceObj<DrawingImage>("RedTBDrawingImage");
                    SendGradientTest(0xFF0000, 1);
                    break;
                case DisplayTetsType.GreenTBGradient:
                    CurrentDisplayType = ResourceDictionaryManager.GetResourceObj<DrawingImage>("GreenTBDrawingImage");
                    SendGradientTest(0x00FF00, 1);
                    break;
                case DisplayTetsType.BlueTBGradient:
                    CurrentDisplayType = ResourceDictionaryManager.GetResourceObj<DrawingImage>("BlueTBDrawingImage");
                    SendGradientTest(0x0000FF, 1);
                    break;
                case DisplayTetsType.WhiteTBGradient:
                    CurrentDisplayType = ResourceDictionaryManager.GetResourceObj<DrawingImage>("WhiteTBDrawingImage");
                    SendGradientTest(0xFFFFFF, 1);
                    break;
                case DisplayTetsType.VerGrid:
                    CurrentDisplayType = ResourceDictionaryManager.GetResourceObj<DrawingImage>("lineVerDrawingImage");
                    SendGridTest(Convert.ToInt32(Math.Pow(2, 0)));
                    break;
                case DisplayTetsType.HorGrid:
                    CurrentDisplayType = ResourceDictionaryManager.GetResourceObj<DrawingImage>("lineHorDrawingImage");
                    SendGridTest(Convert.ToInt32(Math.Pow(2, 1)));
                    break;
                case DisplayTetsType.LeftTopToRightBottomGrid:
                    CurrentDisplayType = ResourceDictionaryManager.GetResourceObj<DrawingImage>("linetbDrawingImage");
                    SendGridTest(Convert.ToInt32(Math.Pow(2, 2)));
                    break;
                case DisplayTetsType.LeftBottomToRightTopGrid:
                    CurrentDisplayType = ResourceDictionaryManager.GetResourceObj<DrawingImage>("linebtDrawingImage");
                    SendGridTest(Convert.ToInt32(Math.Pow(2, 3)));
                    break;
                default:
                    CurrentDisplayType = ResourceDictionaryManager.GetResourceObj<DrawingImage>("ColorRedDrawingImage");
                    break;
            }
        }

        /// <summary>
        /// 发送实色彩测试
        /// </summary>
        /// <param name="color"></param>
        private void SendSolidColorTest(int color)
        {
            // Each test helper reports only failure; success leaves the UI unchanged apart from
            // the preview image already set.
            DisplayControlService.Instance.SetSolidColorTest(color, result =>
            {
                if (result == null || !result.IsSuccess)
                {
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Control_SetFailedTip"), ResultType.Fail);
                }
            });
        }
        /// <summary>
        /// 发送渐变色测试
        /// </summary>
        /// <param name="color"></param>
        private void SendGradientTest(int color, int orientation)
        {
            DisplayControlService.Instance.SetGradientTest(color, orientation, result =>
            {
                if (result == null || !result.IsSuccess)
                {
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Control_SetFailedTip"), ResultType.Fail);
                }
            });
        }

        /// <summary>
        /// 发送网格测试
        /// </summary>
        /// <param name="gridMode"></param>
        private void SendGridTest(int gridMode)
        {
            DisplayControlService.Instance.SetGridTest(gridMode, result =>
            {
                if (result == null || !result.IsSuccess)
                {
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Control_SetFailedTip"), ResultType.Fail);
                }
            });
        }

        /// <summary>
        /// 获得RedudancyType
        /// </summary>
        /// <param name="ports"></param>
        private void GetReduType(List<PortLinkInfo> ports)
        {
            // A read with as many ports as rows has no slaves, so it counts as no redundancy.
            // Otherwise the first row decides. For example, with 8 ports in 4 rows, master 1 with
            // slave 2 means adjacent (2), and master 1 with slave 5 (1 + 4) means half-and-half
            // (1).
            int redu = 0;
            if (_portItems == null || _portItems.Count == 0 || ports == null || ports.Count == _portItems.Count)
            {
                redu = 0;
            }
            else
            {
                if (_portItems[0].MasterPortInt + 1 == _portItems[0].SlavePortInt)
                {
                    redu = 2;
                }
                else if (_portItems[0].MasterPortInt + _portItems.Count == _portItems[0].SlavePortInt)
                {
                    redu = 1;
                }
                else
                {
                    redu = 3;
                }
                // The first-row guess must hold for every row; if it does not, the read is treated
                // as custom (3), the raw port list is kept and the Custom option is added.
                // Whatever is detected, the selection is reset to the placeholder below.
                if(redu != 3 && !isSameRedu(redu))
                {
                    redu = 3;
                }
                if (redu == 3)
                {
                    _customPortList = ports;
                    AddReduType();
                }
            }
            //先设为null，然后下发初始化位置不能改，否则冗余类型设置不正确
            SelectedRedu = null;
            SelectedRedu = new ComboBoxReduType
            {
                Name = ResourceDictionaryManager.GetResource("PleaseSelectSmt"),
                Value = -1,
            };
        }

        /// <summary>
        /// Adds the Custom entry at most once, and only for value 3; any other value changes
        /// nothing.
        /// </summary>
        private void AddReduType(int value = 3)
        {
            bool isContain = false;
            for (int i = 0; i < ReduComboBoxList.Count; i++)
            {
                if (ReduComboBoxList[i].Value == value)
                {
                    isContain = true;
                    break;
                }
            }
            if (!isContain && value == 3)
            {
                ReduComboBoxList.Add(new ComboBoxReduType
                {
                    Name = ResourceDictionaryManager.GetResource("CustomizeRedu"),
                    Value = value,
                });
            }
        }

        /// <summary>
        /// 当前网口配置冗余是否与选择一致
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        private bool isSameRedu(int type)
        {
            // Returns true unless a row breaks the pattern for the given type. For adjacent, rows
            // (1,2),(3,4) pass but (1,2),(3,5) fails. For half-and-half with 2 rows, (1,3),(2,4)
            // pass. Types other than 1 and 2 always pass.
            bool result = true;
            for (int i = 0; i < _portItems?.Count; i++)
            {
                if (type == 2 && _portItems[i].MasterPortInt + 1 != _portItems[i].SlavePortInt)
                {
                    result = false;
                    break;
                }
                else if (type == 1 && _portItems[i].MasterPortInt + _portItems.Count != _portItems[i].SlavePortInt)
                {
                    result = false;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// 冗余类型选择改变
        /// </summary>
        /// <param name="obj"></param>
        private void ReduSelectionChangedCMD(object obj)
        {
            // Choosing no redundancy applies at once. Any other choice opens a non-modal
            // confirmation. On confirm, the undo history is cleared and SelectedRedu is read at
            // that moment, not when the dialog opened.
            if (_isLoading || SelectedRedu == null)
            {
                return;
            }
            //无冗余
            if (SelectedRedu.Value == 0)
            {
                SetReduPort(SelectedRedu.Value);
                return;
            }
            DialogWindow win = new DialogWindow(true);
            DialogBoxViewModel vm = win.DataContext as DialogBoxViewModel;
            vm.SetDialogType(DialogType.OneButton);
            vm.Content = ResourceDictionaryManager.GetResource("ReduPort_Label");
            vm.ContentTip = ResourceDictionaryManager.GetResource("ReduRightItemDeleteTipContent");
            vm.TipsVisibility = Visibility.Visible;
            vm.RightButtomText = ResourceDictionaryManager.GetResource("DialogTitle_Confirm");
            vm.ConfirmCallback = () =>
            {
                MainViewMode?.ClearUndo();
                SetReduPort(SelectedRedu.Value);
            };
            win.Show();
        }

        /// <summary>
        /// 设置冗余端口
        /// </summary>
        /// <param name="type"></param>
        private void SetReduPort(int type)
        {
            //下发后生效
            List<PortBaeInfo> portList = ConvertToPortInfo(_portItems);
            //清理数据
            PortItems.Clear();
            // The rows were flattened into a port list sorted by number before the collection was
            // cleared, so every mode rebuilds from that list. No redundancy gives one row per
            // port, and former slaves become masters.
            if (type == 0)
            {
                for (int i = 0; i < portList.Count; i++)
                {
                    PortUIMode port = new PortUIMode
                    {
                        MasterPortInt = portList[i].PortInt,
                        PortLoadPercent = portList[i].PortLoadPercent,
                        MasterLinkEnable = portList[i].PortLink,
                        IsMasterSelected = portList[i].IsSelected
                    };
                    PortItems.Add(port);
                }
                PortItems = _portItems;
                // After rebuilding, RemoveScreenRect detaches cabinets drawn on ports that are now
                // slaves and redraws.
                RemoveScreenRect();
            }
            else if (type == 3)
            {
                // Custom mode restores the pairing from the last device read kept in
                // _customPortList; it does not use the current rows.
                RefreshPortStatus(_customPortList);
            }
            else
            {
                //不是自定义
                int len = portList.Count / 2;
                // Pairs are numbered by position, not by the old port numbers. For 8 ports,
                // adjacent gives (1,2),(3,4),(5,6),(7,8) and half-and-half gives
                // (1,5),(2,6),(3,7),(4,8). With 7 ports, len is 3 and half-and-half gives
                // (1,4),(2,5),(3,6).
                for (int i = 0; i < len; i++)
                {
                    PortUIMode port = new PortUIMode();
                    if (type == 2)
                    {
                        port.MasterPortInt = i * 2 + 1;
                        port.PortLoadPercent = portList[i * 2].PortLoadPercent;
                        port.MasterLinkEnable = portList[i * 2].PortLink;
                        port.IsMasterSelected = portList[i * 2].IsSelected;
                        port.HaveSlavePort = true;
                        port.SlavePortInt = i * 2 + 2;
                        port.SlaveLinkEnable = portList[i * 2 + 1].PortLink;
                    }
                    else if (type == 1)
                    {
                        port.MasterPortInt = i + 1;
                        port.PortLoadPercent = portList[i].PortLoadPercent;
                        port.MasterLinkEnable = portList[i].PortLink;
                        port.IsMasterSelected = portList[i].IsSelected;
                        port.HaveSlavePort = true;
                        port.SlavePortInt = i + portList.Count / 2 + 1;
                        port.SlaveLinkEnable = portList[i + portList.Count / 2].PortLink;
                    }
                    PortItems.Add(port);
                }
                // With an odd port count the last port stays a master without a slave. For
                // example, port 7 of 7 gets its load and selection but no link state.
                if (portList.Count % 2 == 1)
                {
                    PortUIMode port = new PortUIMode();
                    port.MasterPortInt = portList.Count;
                    port.PortLoadPercent = portList[portList.Count - 1].PortLoadPercent;
                    port.IsMasterSelected = portList[portList.Count - 1].IsSelected;

                    PortItems.Add(port);
                }
                PortItems = _portItems;
                RemoveScreenRect();
            }
        }

        /// <summary>
        /// 从屏体中移除冗余端口信息
        /// </summary>
        private void RemoveScreenRect()
        {
            // Every cabinet whose PortIndex is a slave port (SlavePortInt - 1) is set to 255. This
            // removes it from the wired-cabinet count, and DrawAngle then redraws the layout.
            for (int i = 0; i < _portItems.Count; i++)
            {
                if (_portItems[i].HaveSlavePort)
                {
                    MainViewMode.Cabniets.ToList().FindAll(c => c.PortIndex == (_portItems[i].SlavePortInt - 1))?.ForEach(c =>
                    {
                        //设置为纯虚拟IC
                        c.PortIndex = 255;
                    });
                }
            }
            MainViewMode.DrawAngle();
        }

        /// <summary>
        /// ObservableCollection<PortUIMode> 转换为 List<PortBaeInfo>
        /// </summary>
        /// <param name="portUIList"></param>
        /// <returns></returns>
        private List<PortBaeInfo> ConvertToPortInfo(ObservableCollection<PortUIMode> portUIList)
        {
            // Each row yields its master entry, plus a slave entry when it has one; slave entries
            // carry no load percentage. Sorting by number turns rows (1,5),(2,6) into 1, 2, 5, 6,
            // which SetReduPort relies on when pairing by position.
            List<PortBaeInfo> portList = new List<PortBaeInfo>();

            for (int i = 0; i < portUIList.Count; i++)
            {
                PortBaeInfo port = new PortBaeInfo
                {
                    PortInt = portUIList[i].MasterPortInt,
                    PortLink = portUIList[i].MasterLinkEnable,
                    PortLoadPercent = portUIList[i].PortLoadPercent,
                    IsSelected = portUIList[i].IsMasterSelected,
                };
                portList.Add(port);

                if (portUIList[i].HaveSlavePort)
                {
                    PortBaeInfo port2 = new PortBaeInfo
                    {
                        PortInt = portUIList[i].SlavePortInt,
                        PortLink = portUIList[i].SlaveLinkEnable,
                        IsSelected = portUIList[i].IsSlaveSelected,
                    };
                    portList.Add(port2);
                }
            }
            // 按照 PortInt 排序
            portList = portList.OrderBy(p => p.PortInt).ToList();
            return portList;
        }

        /// <summary>
        /// 箱体拼接完成
        /// </summary>
        /// <param name="list"></param>
        private void PortDrawMouseUp(List<CabnietData> list)
        {
            // Runs when a cabinet drawing finishes. Loads are zeroed first if nothing is wired,
            // then the layout is posted so that the device can compute port load. For non-demo
            // devices the callback does not change the rows; the port-load topic handler fills
            // them.
            int cabinetCount = list?.Count ?? 0;
            SyncPortLoadWhenNoLocalWiring();
            NLogHelper.LogInfo(
                $"[LEDScreenConfigTrace] PortDrawMouseUp SetPortConfigInfo (POST port load) sn={Device?.Sn} cabinetCount={cabinetCount}");
            ScreenControlService.Instance.SetPortConfigInfo(list ?? new List<CabnietData>(), result =>
            {
                NLogHelper.LogInfo($"设置网口配屏信息，终端计算网口带载{result?.Code}=>{result?.Message}");
                var bodyHasPortsInfo = !string.IsNullOrEmpty(result?.OriginalData)
                                       && result.OriginalData.Contains("portsLoadInfo", StringComparison.OrdinalIgnoreCase);
                NLogHelper.LogInfo(
                    $"[LEDScreenConfigTrace] SetPortConfigInfo response sn={Device?.Sn} code={result?.Code} hasPortsLoadInfoInBody={bodyHasPortsInfo}");

                // Wiring is checked again against the cabinets present when the callback runs, so
                // zeroing takes priority over applying any result.
                if (!HasAnyLocalWiredCabinets())
                {
                    ResetAllPortLoadPercent();
                    return;
                }

                if (result == null || !result.IsSuccess)
                {
                    NLogHelper.LogInfo("下发单网口配屏信息失败!SetPortConfigInfo()");
                    return;
                }

                if (IsDemoModeDevice)
                {
                    TryApplyDemoPortsLoadFromResult(result);
                }
            });
        }

        #region 带载信息

        /// <summary>
        /// 带载信息订阅
        /// </summary>
        private void PortLoadSubscribes()
        {
            // Registers the handler under the key LEDScreen_port_load. The same key is used to
            // unregister it on device switch and in OnUnLoad. Nothing is registered without a
            // serial number.
            if (Device == null || string.IsNullOrEmpty(Device.Sn))
            {
                return;
            }

            NLogHelper.LogInfo("monitor_led_ports_load_info Subscribe");
            WebSocketManager.Instance.RegisterTopicHandler(
                Device?.Sn,
                MessageTopic.monitor_led_ports_load_info,
                true,
                (topic, sn, data) =>
                {
                    if (topic == MessageTopic.monitor_led_ports_load_info.ToString())
                    {
                        var message = Base.Utils.Helper.iJsonConvert.DeserializeObject<WSMessage<PortsLoad>>(Encoding.UTF8.GetString(data.Span));
                        if (message == null)
                        {
                            NLogHelper.LogInfo("monitor_led_ports_load_info message == null");
                            return;
                        }
                        NLogHelper.LogInfo("monitor_led_ports_load_info message = " + Base.Utils.Helper.iJsonConvert.SerializeObject(message.data, Formatting.Indented));
                        PortsLoad result = message.GetData();

                        // An empty or null list leaves the current percentages unchanged.
                        // Otherwise every row is zeroed and then the matching master rows are
                        // filled; slave ports never show load. For example, PortIndex 2 with rate
                        // 0.3 sets row 3 to 30.
                        if (result != null && result.portsLoadInfo.Count > 0)
                        {
                            if (!HasAnyLocalWiredCabinets())
                            {
                                NLogHelper.LogInfo(
                                    "[LEDScreenConfigTrace] WS portLoad ignored (no local wire) sn=" + Device?.Sn);
                                ResetAllPortLoadPercent();
                                return;
                            }

                            foreach (PortUIMode item in PortItems)
                            {
                                item.PortLoadPercent = 0;
                            }

                            foreach (PortLoadInfo item in result.portsLoadInfo)
                            {
                                if (item.PortIndex < 0)
                                {
                                    continue;
                                }
                                var portModel = PortItems.Where(x => x.MasterPortInt == item.PortIndex + 1).FirstOrDefault();
                                if (portModel != null)
                                {
                                    portModel.PortLoadPercent = ToPortLoadPercent(item.LoadRate);
                                }
                            }
                        }
                    }
                },
                "LEDScreen_port_load");
        }

        /// <summary>
        /// 演示模式：从网口配屏下发结果 result.Data（PortsLoad）或 OriginalData 解析网口占比
        /// </summary>
        private void TryApplyDemoPortsLoadFromResult(ResultData<object> result)
        {
            // A typed PortsLoad in Data is used first; otherwise OriginalData is parsed as JSON. A
            // parse error is logged and the rows stay as they were.
            if (!IsDemoModeDevice || result == null || !result.IsSuccess)
            {
                return;
            }

            if (result.Data is PortsLoad typedPortsLoad)
            {
                ApplyDemoPortsLoadToUi(typedPortsLoad.portsLoadInfo);
                return;
            }

            if (string.IsNullOrEmpty(result.OriginalData))
            {
                return;
            }

            try
            {
                PortsLoad portsLoad = Base.Utils.Helper.iJsonConvert.DeserializeObject<PortsLoad>(result.OriginalData);
                ApplyDemoPortsLoadToUi(portsLoad?.portsLoadInfo);
            }
            catch (Exception ex)
            {
                NLogHelper.LogError("演示模式解析网口带载失败: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Rows are zeroed before values are applied, so a null or empty list leaves every port at
        /// 0. Negative port indexes are skipped.
        /// </summary>
        private void ApplyDemoPortsLoadToUi(List<PortLoadInfo> portsLoadInfo)
        {
            if (!IsDemoModeDevice || PortItems == null)
            {
                return;
            }

            if (!HasAnyLocalWiredCabinets())
            {
                ResetAllPortLoadPercent();
                return;
            }

            foreach (PortUIMode item in PortItems)
            {
                item.PortLoadPercent = 0;
            }

            if (portsLoadInfo == null || portsLoadInfo.Count == 0)
            {
                return;
            }

            foreach (PortLoadInfo item in portsLoadInfo)
            {
                if (item.PortIndex < 0)
                {
                    continue;
                }

                var portModel = PortItems.FirstOrDefault(x => x.MasterPortInt == item.PortIndex + 1);
                if (portModel != null)
                {
                    portModel.PortLoadPercent = ToPortLoadPercent(item.LoadRate);
                }
            }
        }

        /// <summary>
        /// Builds the overload message with 65 inserted into the max-load format, the same value
        /// the real send path uses when the device reports a PortMaxLoad of 0.
        /// </summary>
        private static string BuildDemoPortOverloadMessage(int portMaxLoadTenThousands = 65)
        {
            return $"{ResourceDictionaryManager.GetResource("ScreenConfigOverLoad")}" +
                $"({string.Format(ResourceDictionaryManager.GetResource("ScreenConfig_PortMaxLoad"), portMaxLoadTenThousands)})";
        }

        private bool TryShowDemoPortOverloadTip(IReadOnlyList<CabnietData> cabinets)
        {
            if (!IsDemoModeDevice)
            {
                return false;
            }

            // Uses the same wiring rule as HasAnyLocalWiredCabinets, so cabinets on port 254 or
            // 255 or with a negative ConnectIndex never count toward overload.
            var scanBoardInfos = cabinets
                .Where(cab => cab.PortIndex != 254 && cab.PortIndex != 255 && cab.ConnectIndex >= 0)
                .Select(cab => new ScanBoardInfo
                {
                    PortIndex = cab.PortIndex,
                    ConnectIndex = cab.ConnectIndex,
                    Width = cab.Width,
                    Height = cab.Height,
                });

            if (!DemoPortLoadCalculator.HasAnyPortOverload(scanBoardInfos))
            {
                return false;
            }

            // On overload, the failure is both shown and reported to tracking; a true return makes
            // the demo send stop before its success message.
            string overlimit = BuildDemoPortOverloadMessage();
            ResultBox.Instance.ShowResult(overlimit, ResultType.Fail);
            TrackScreenTopologyApply(false, overlimit);
            return true;
        }

        #endregion

        /// <summary>
        /// 配屏信息下发完成订阅
        /// 完成后IsShowLoading = false
        /// </summary>
        private async Task SendConfigInfoSubscribes(int time)
        {
            // Waits up to time seconds for the device's final configuration result. CancelAfter
            // triggers TrySetCanceled, and the await then throws an OperationCanceledException,
            // handled below as a timeout. Without a serial number no handler is registered, so
            // only the timeout can end the wait.
            NLogHelper.LogInfo(
                $"[LEDScreenConfigTrace] SendConfigInfoSubscribes enter waitSec={time} sn={Device?.Sn} IsLongScreen={IsLongScreen} IsSupportCheckResolution={IsSupportCheckResolution} IsSend={IsSend}");
            using (var cts = new CancellationTokenSource())
            {
                var tcs = new TaskCompletionSource<bool>();
                cts.CancelAfter(TimeSpan.FromSeconds(time));
                if (Device != null && !string.IsNullOrEmpty(Device.Sn))
                {
                    string topic = Device.Sn;
                    WebSocketManager.Instance.RegisterTopicHandler(
                        topic,
                        MessageTopic.screen_display_configScreen_result,
                        false,
                        (topic, sn, data) =>
                        {
                            if (topic == MessageTopic.screen_display_configScreen_result.ToString())
                            {
                                var message = Base.Utils.Helper.iJsonConvert.DeserializeObject<WSMessage<OverLoadInfo>>(Encoding.UTF8.GetString(data.Span));
                                if (message == null)
                                {
                                    return;
                                }

                                bool taskResult = false;
                                OverLoadInfo result = message.GetData();
                                if (result != null)
                                {
                                    NLogHelper.LogInfo(
                                        $"[LEDScreenConfigTrace] WS screen_display_configScreen_result sn={sn} errorCode={result.ErrorCode}");
                                    // ErrorCode 0 does not end the wait; any other code does. Code
                                    // 5 is success, and 1 to 4 show their own failure text. A code
                                    // such as 7 ends the wait as a failure with no message box; it
                                    // is only tracked.
                                    bool isEnd = result.ErrorCode != 0;
                                    switch (result.ErrorCode)
                                    {
                                        case 1:
                                            {
                                                // The device reports PortMaxLoad in units that are
                                                // divided by 10000, with 0 replaced by 65. For
                                                // example, 650000 shows as 65. The first
                                                // portsLoadInfo entry is read without a count check.
                                                string messageOther = $"{string.Format(ResourceDictionaryManager.GetResource("ScreenConfig_PortMaxLoad"), result.portsLoadInfo[0].PortMaxLoad == 0 ? 65 : result.portsLoadInfo[0].PortMaxLoad / 10000)}";
                                                string overlimit = $"{ResourceDictionaryManager.GetResource("ScreenConfigOverLoad")}({messageOther})";
                                                ResultBox.Instance.ShowResult(overlimit, ResultType.Fail);
                                                taskResult = false;
                                            }
                                            break;
                                        case 2:
                                            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("ScreenConfigOverLoad2"), ResultType.Fail);
                                            taskResult = false;
                                            break;
                                        case 3:
                                            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("ScreenConfigOverLoad3"), ResultType.Fail);
                                            taskResult = false;
                                            break;
                                        case 4:
                                            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("ScreenConfigOverLoad4"), ResultType.Fail);
                                            taskResult = false;
                                            break;
                                        case 5:
                                            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Control_SendSuccessTip"), ResultType.Success);
                                            taskResult = true;
                                            break;
                                        default:
                                            break;
                                    }
                                    if (isEnd)
                                    {
                                        tcs.SetResult(taskResult);
                                    }
                                }
                            }
                        },
                        "LEDScreen_configScreen_result");
                }

                try
                {
                    // 注册超时取消回调
                    await using (cts.Token.Register(() => tcs.TrySetCanceled()))
                    {
                        bool isSuccess = await tcs.Task;
                        NLogHelper.LogInfo(
                            $"[LEDScreenConfigTrace] SendConfigInfoSubscribes await done sn={Device?.Sn} taskResult={isSuccess}");
                        NLogHelper.LogDebug($"[ScreenResolution] screen_display_configScreen_result websocket result is {isSuccess}");
                        TrackScreenTopologyApply(isSuccess);
                        // IsSend is still true here because the finally block, which lowers the
                        // spinner and so clears IsSend, runs after this code. The reboot condition
                        // reduces to resolution checking being supported or the screen being long.
                        if (isSuccess && Device != null)
                        {
                            if (IsSend)
                            {
                                if (IsSupportCheckResolution || (!IsSupportCheckResolution && IsLongScreen))
                                {
                                    NLogHelper.LogInfo(
                                        $"[LEDScreenConfigTrace] UpdateDeviceAction Reboot sn={Device.Sn}");
                                    DeviceManager.Instance.UpdateDeviceAction(Device.Sn, DeviceAction.Reboot);
                                }
                            }
                            // Without auto discount the stored screen size is reset to 0 by 0;
                            // with it, the size is re-read from the device.
                            if (!MainViewMode.IsSupportAutoDiscount)
                            {
                                NLogHelper.LogInfo("screen_display_configScreen_result update screen size");
                                DeviceListService.Instance.ResetScreenSize(Device, 0, 0);
                                NLogHelper.LogInfo("screen_display_configScreen_result update screen size finished");
                            }
                            else
                            {
                                NLogHelper.LogInfo("screen_display_configScreen_result  update screen size from device");
                                DeviceListService.Instance.UpdateScreenSize(Device);
                            }
                            // Long screens skip the finished report; the reboot above applies to
                            // them only when IsSend is still set.
                            if (!IsLongScreen)
                            {
                                NLogHelper.LogInfo(
                                    $"[LEDScreenConfigTrace] ReportScreenConfigFinished sn={Device.Sn}");
                                NLogHelper.LogDebug("[ScreenResolution] screen_display_configScreen_result ReportScreenConfigFinished");
                                ScreenControlService.Instance.ReportScreenConfigFinished();
                            }

                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    // The connection state is read only for the timeout log; a device without a
                    // serial number is logged as Closed.
                    var wsState = Device != null && !string.IsNullOrEmpty(Device.Sn)
                        ? WebSocketManager.Instance.GetWebSocketState(Device.Sn)
                        : WebSocketState.Closed;
                    NLogHelper.LogInfo(
                        $"[LEDScreenConfigTrace] SendConfigInfoSubscribes OperationCanceled (timeout) sn={Device?.Sn} wsState={wsState}");
                    NLogHelper.LogDebug("[ScreenResolution] screen_display_configScreen_result timeout");
                    TrackScreenTopologyApply(false,ResourceDictionaryManager.GetResource("Device_Operation_Timeout"));
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Device_Operation_Timeout"), ResultType.Fail);
                }
                catch (Exception ex)
                {
                    NLogHelper.LogError(
                        $"[LEDScreenConfigTrace] SendConfigInfoSubscribes exception sn={Device?.Sn} screen_display_configScreen_result", ex);
                    TrackScreenTopologyApply(false,ex.Message);
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Device_Operation_Failed"), ResultType.Fail);
                }
                finally
                {
                    NLogHelper.LogInfo(
                        $"[LEDScreenConfigTrace] SendConfigInfoSubscribes finally sn={Device?.Sn}");
                    // Always lowers the spinner, which also clears IsSend, and removes the result
                    // handler by its key, so the next send registers a fresh one.
                    IsShowLoading = false;
                    if (Device != null && !string.IsNullOrEmpty(Device.Sn))
                    {
                        WebSocketManager.Instance.UnregisterTopicHandler(
                            Device.Sn,
                            MessageTopic.screen_display_configScreen_result,
                            "LEDScreen_configScreen_result");
                    }
                }
            }
        }

        private void MappingCMD(object obj)
        {
            // Sends the current toggle value; only failure is reported to the user.
            ScreenControlService.Instance.SetMappingStatus(MappingStaus, result =>
            {
                if (result == null || !result.IsSuccess)
                {
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Control_SetFailedTip"), ResultType.Fail);
                }
            });
        }

        #region 配屏读取
        /// <summary>
        /// 刷新网口
        /// </summary>
        /// <param name="obj"></param>
        private void RefreshPortInfoCMD(object obj)
        {
            GetPortInfo(true);
        }

        /// <summary>
        /// 获得网口信息
        /// </summary>
        private void GetPortInfo(bool isOnly = false)
        {
            // isOnly comes from the refresh button, which raises the spinner itself and lowers it
            // in the callback. The busy-flag handoff then still applies, so the spinner stays up
            // if the layout read is running.
            NLogHelper.LogInfo($"[LEDScreenConfigTrace] GetPortInfo (LINK) isOnly={isOnly} sn={Device?.Sn}");
            if (isOnly)
            {
                IsShowLoading = true;
            }
            IsGettingPorts = true;
            ScreenControlService.Instance.GetLinkStates(result =>
            {
                if (result != null && result.IsSuccess)
                {
                    List<PortLinkInfo> ports = result.Data;
                    if (ports != null)
                    {
                        // A response for a different serial number, such as one arriving after the
                        // user switched devices, is ignored apart from clearing the busy flag.
                        if (result.Sn == Device?.Sn)
                        {
                            // A successful read with an empty list sets the default count of 7 and
                            // returns early, after clearing IsGettingPorts and handing the spinner
                            // to the layout read.
                            if (ports != null && ports.Count > 0)
                            {
                                PortCount = ports.Count;
                            }
                            else
                            {
                                PortCount = defaultPortCount;
                                IsGettingPorts = false;
                                IsShowLoading = IsGettingScreenConfig;
                                return;
                            }
                            RefreshPortStatus(ports);
                            // The rows must be rebuilt before GetReduType runs, because its
                            // detection reads _portItems.
                            GetReduType(ports);
                        }
                    }
                }
                if (isOnly)
                {
                    IsShowLoading = false;
                }
                IsGettingPorts = false;
                IsShowLoading = IsGettingScreenConfig;
            });
        }

        /// <summary>
        /// 获取配屏的单元板宽高参照每个端口的第一个单元板的宽高
        /// </summary>
        private void GetEffectiveScanBoradCMD()
        {
            // Copies the first linked scan board's size into the existing _scanBoardSize, then
            // fills port 1 with it if no cabinet is drawn there. This read never touches the
            // spinner or the busy flags.
            ScreenControlService.Instance.GetFirstLinkScanBoardCardInfo(result =>
            {
                if (result != null && result.IsSuccess)
                {
                    ScanBoardSize effectiveScanBoard = result.Data;
                    if (effectiveScanBoard != null)
                    {
                        _scanBoardSize.PortIndex = effectiveScanBoard.PortIndex;
                        _scanBoardSize.ConnectedIndex = effectiveScanBoard.ConnectedIndex;
                        _scanBoardSize.Width = effectiveScanBoard.Width;
                        _scanBoardSize.Height = effectiveScanBoard.Height;
                        //读取单元板规格信息后，默认填充到第一个端口的宽高上
                        MainViewMode.IsClickPort = true;
                        SetDefaultWidthHeight(1, true);
                    }
                }
            });
        }

        /// <summary>
        /// 单元板规格信息显示和隐藏修改
        /// </summary>
        /// <param name="obj"></param>
        private void ScanBoardVisbleCMD(object obj)
        {
            // Any state other than Visible, including the default, switches to Visible.
            if(ScanBoardVisble == Visibility.Visible)
            {
                ScanBoardVisble = Visibility.Collapsed;
            }
            else
            {
                ScanBoardVisble = Visibility.Visible;
            }
        }

        LoadFileViewModel _loadFileVM;
        LoadFileView _loadFileView;
        /// <summary>
        /// 单元板规格信息加载
        /// </summary>
        /// <param name="obj"></param>
        private void LoadScanBoardCMD(object obj)
        {
            // Both scan board commands open the same modal dialog for the current device; they
            // differ only in the UpdateTitle flag, false here and true for the cloud variant.
            _loadFileView = new LoadFileView();
            _loadFileVM = _loadFileView.DataContext as LoadFileViewModel;
            _loadFileVM.TargetDevice = Device;
            _loadFileVM.TargetDeviceSn = Device?.Sn;
            _loadFileVM.UpdateTitle(false);
            _loadFileView.ShowDialog();
        }

        private void CloundScanBoardCMD(object obj)
        {
            _loadFileView = new LoadFileView();
            _loadFileVM = _loadFileView.DataContext as LoadFileViewModel;
            _loadFileVM.TargetDevice = Device;
            _loadFileVM.TargetDeviceSn = Device?.Sn;
            _loadFileVM.UpdateTitle(true);
            _loadFileView.ShowDialog();
        }

        /// <summary>
        /// 读取受灵卡
        /// </summary>
        /// <param name="obj"></param>
        private void OnReadFromHWCommand(object obj)
        {
            NLogHelper.LogInfo("[LEDScreenConfigTrace] OnReadFromHWCommand sn=" + Device?.Sn);
            // In demo mode a read reports success without contacting the device; otherwise it
            // repeats the full initial read.
            if (IsDemoModeDevice)
            {
                ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Control_ReadSuccessState"), ResultType.Success);
            }
            else
            {
                GetDeviceMessage("OnReadFromHWCommand");
            }
        }

        /// <summary>
        /// 获得屏信息
        /// </summary>
        private void GetScreenInfo(string caller = "GetScreenInfo")
        {
            NLogHelper.LogInfo(
                "[LEDScreenConfigTrace] GetScreenInfo REQUEST GetScreenConfigInfo (GET) caller=" + caller + " sn=" +
                Device?.Sn);
            // IsSupportAutoDiscount is set before the request, because the overload guard in
            // OnSendToHWCommand and the post-send size update both read it.
            IsGettingScreenConfig = true;
            MainViewMode.IsSupportAutoDiscount = Device?.SFConfig?.ConfigInfo?.ScreenConfig?.IsSupportAutoDiscount == true;
            ScreenControlService.Instance.GetScreenConfigInfo(result =>
            {
                bool isSetPortsLoad = false;
                if (result != null && result.IsSuccess)
                {
                    NLogHelper.LogInfo(
                        $"[LEDScreenConfigTrace] GetScreenInfo OK caller={caller} sn={Device?.Sn} code={result.Code}");
                    NLogHelper.LogInfo($"读取配屏信息成功!!!");
                    if (result.Data == null || result.Data.ScreenAttributes == null || result.Data.ScreenAttributes.Count == 0)
                    {
                        NLogHelper.LogInfo($"读取配屏信息成功,但result.Data为空!!!");
                    }
                    else
                    {
                        NLogHelper.LogInfo($"读取配屏信息：" + JsonConvert.SerializeObject(result.Data.ScreenAttributes[0]));
                        var screenInfo = result.Data.ScreenAttributes[0];
                        // A ScreenType of 2 is not drawn. The view switches to its unsupported
                        // readback state, loads are zeroed, and both flags are cleared before an
                        // early return that skips the common tail below.
                        if (screenInfo.ScreenType == 2)
                        {
                            NLogHelper.LogInfo(
                                $"[LEDScreenConfigTrace] GetScreenInfo complex screen, skip topology init sn={Device?.Sn} caller={caller}");
                            MainViewMode.ApplyComplexScreenUnsupportedReadback();
                            ResetAllPortLoadPercent();
                            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("ScreenConfig_ComplexScreenReadBackUnsupported"), ResultType.Fail);
                            IsShowLoading = IsGettingPorts;
                            IsGettingScreenConfig = false;
                            NLogHelper.LogInfo(
                                $"[LEDScreenConfigTrace] GetScreenInfo callback end caller={caller} sn={Device?.Sn}");
                            return;
                        }
                        List<ScanBoardInfo> scanBoardInfos = screenInfo.ScanInfos;
                        //清空数据
                        MainViewMode.Cabniets.Clear();
                        MainViewMode.CabnietSelected = null;
                        // The cabinet list is cleared and rebuilt from the scan infos. Values are
                        // narrowed by the casts to byte, short and ushort. The location is the
                        // grid cell times GridWidthHeight, so ColIndex 3 sits three cells from the
                        // left.
                        foreach (var item in scanBoardInfos)
                        {
                            MainViewMode.Cabniets.Add(new CabnietData
                            {
                                ConnectIndex = (short)item.ConnectIndex,
                                Height = (ushort)item.Height,
                                PortIndex = (byte)item.PortIndex,
                                Width = (ushort)item.Width,
                                X = (ushort)item.X,
                                Y = (ushort)item.Y,
                                RowIndex = item.RowIndex,
                                ColIndex = item.ColIndex,
                                LocationX = item.ColIndex * MainViewMode.GridWidthHeight,
                                LocationY = (item.RowIndex) * MainViewMode.GridWidthHeight
                            });
                        }

                        // A non-positive MaxPortWidth gives 0, which disables the per-port
                        // overload check at send time. The total width falls back from
                        // MaxTotalWidth, to Device.MaxWidth, to 4096, in that order.
                        if (result.Data.ScreenLimit != null)
                        {
                            // 获取输出连接器单口最大带载能力
                            //设置单口带载宽
                            MainViewMode.SinglePortOverLoad = result.Data.ScreenLimit.MaxPortWidth > 0 ? result.Data.ScreenLimit.MaxPortWidth : 0;
                            //设置单盒子带载宽
                            if (result.Data.ScreenLimit.MaxTotalWidth > 0)
                            {
                                _maxWidth = result.Data.ScreenLimit.MaxTotalWidth;
                            }
                            else
                            {
                                _maxWidth = Device == null || Device.MaxWidth == 0 ? 4096 : Device.MaxWidth;
                            }
                        }
                        else
                        {
                            MainViewMode.SinglePortOverLoad = 0;
                            _maxWidth = Device == null || Device.MaxWidth == 0 ? 4096 : Device.MaxWidth; //盒子带载宽
                        }

                        MainViewMode.ReadBackDraw(screenInfo.XCount, screenInfo.YCount);
                        // Demo devices compute load from the scan infos at once. Real devices only
                        // set a flag, so that SetPortLoadPercent runs after the busy flags are
                        // updated at the end of the callback.
                        if (IsDemoModeDevice)
                        {
                            ApplyDemoPortsLoadToUi(
                                DemoPortLoadCalculator.CalculateFromScanInfos(scanBoardInfos));
                        }
                        else
                        {
                            isSetPortsLoad = true;
                        }
                        if (PortItems?.Count > 0)
                        {
                            PortSelectedUpdate(PortItems[0], true);
                        }
                    }
                }
                else
                {
                    NLogHelper.LogInfo(
                        $"[LEDScreenConfigTrace] GetScreenInfo FAIL caller={caller} sn={Device?.Sn} code={result?.Code} msg={result?.Message}");
                    NLogHelper.LogInfo($"读取配屏信息失败!!!GetScreenConfigInfo()");
                }
                // Reached after a failed read as well as a successful one, so a failing read still
                // releases its half of the spinner.
                IsShowLoading = IsGettingPorts;
                IsGettingScreenConfig = false;
                if (isSetPortsLoad)
                {
                    MainViewMode.SetPortLoadPercent();
                }
                NLogHelper.LogInfo(
                    $"[LEDScreenConfigTrace] GetScreenInfo callback end caller={caller} sn={Device?.Sn}");
            });
        }
        #endregion

        #region 配屏下发
        /// <summary>
        /// 下发到受灵卡
        /// 下发配屏后等待 WS 返回 screen_display_configScreen_result 结果
        /// </summary>
        /// <param name="obj"></param>
        private async void OnSendToHWCommand(object obj)
        {
            // The guards run in order, and any of them can stop the send: demo shortcut, NoLedOut
            // requiring a single receiver, per-port overload, black screen restore, overlength,
            // then resolution matching. Only after all of them are the redundancy data and the
            // layout put to the device.
            NLogHelper.LogInfo("[LEDScreenConfigTrace] OnSendToHWCommand enter sn=" + Device?.Sn);
            if (IsDemoModeDevice)
            {
                NLogHelper.LogInfo("[LEDScreenConfigTrace] OnSendToHWCommand demo virtual device, skip");
                var demoCabnets = MainViewMode.GetDatas(true) ?? new List<CabnietData>();
                if (TryShowDemoPortOverloadTip(demoCabnets))
                {
                    return;
                }

                ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Debug_SetSuccessTip"), ResultType.Success);
                TrackScreenTopologyApply(true, string.Empty);
                return;
            }

            if (Device?.SFConfig?.ConfigInfo?.Monitoring?.NoLedOut == true)
            {
                // With NoLedOut monitoring the layout must be exactly one column by one row; any
                // other grid aborts before anything is sent.
                if (MainViewMode.Col != 1 || MainViewMode.Row != 1)
                {
                    NLogHelper.LogInfo(
                        $"[LEDScreenConfigTrace] OnSendToHWCommand abort (Monitoring.NoLedOut requires 1x1) sn={Device?.Sn}");
                    ResultBox.Instance.ShowResult(
                        ResourceDictionaryManager.GetResource("ScreenConfig_NoLedOutReceiverCardCountError"),
                        ResultType.Fail);
                    return;
                }
            }

            // 配置带载过载不可下发
            if (!MainViewMode.IsSupportAutoDiscount && MainViewMode.SinglePortOverLoad != 0 && MainViewMode.GetCabinetPortMaxWidth().Exists((r) => r > MainViewMode.SinglePortOverLoad))
            {
                NLogHelper.LogInfo(
                    $"[LEDScreenConfigTrace] OnSendToHWCommand abort (port overload) sn={Device?.Sn}");
                MainViewMode.ShowPortOverload();
                return;
            }

            // 黑屏时先恢复正常显示，失败则中止下发
            bool blackOk = await EnsureNormalDisplayWhenBlackScreen();
            if (!blackOk)
            {
                NLogHelper.LogInfo(
                    $"[LEDScreenConfigTrace] OnSendToHWCommand abort (ensure normal display failed) sn={Device?.Sn}");
                return;
            }

            // IsSend stays true until the spinner is lowered. Every abort below that sets
            // IsShowLoading to false therefore also clears it.
            IsShowLoading = true;
            IsSend = true;
            var cabnets = MainViewMode.GetDatas(true);
            // 判断是否支持获取分辨率
            IsSupportCheckResolution = false;
            // 是否为超长屏
            IsLongScreen = MainViewMode.GetCabinetMaxWidth() > _maxWidth;
            //超长屏验证
            if (MainViewMode.GetCabinetMaxWidth() > _maxWidth && !MainViewMode.ValidOverlengthScreen())
            {
                NLogHelper.LogInfo(
                    $"[LEDScreenConfigTrace] OnSendToHWCommand abort (overlength invalid) sn={Device?.Sn}");
                ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Control_OverLenthScreenFailedTip"), ResultType.Fail);
                IsShowLoading = false;
                return;
            }
            bool isContinue = false;
            // 先显示分辨率有关的提示，如果点击确定再下发配屏，否则停留在配屏界面配屏
            if (Device.SFConfig.ConfigInfo.Resolution.AutoScreenMatchingResolution)
            {
                // Asks the device whether the maximum scan board size and layout fit its
                // resolution. A valid answer first clears IsLongScreen and
                // IsSupportCheckResolution, so afterwards a reboot depends only on statuses 3 and
                // 6.
                int width = 0;
                int height = 0;
                MainViewMode.GetScanBoardMaxinfo(out width, out height);
                var res = await ScreenControlService.Instance.CheckResolutionStatus(width, height, cabnets ?? new List<CabnietData>());
                if (res != null && res.Data != null && res.IsSuccess)
                {
                    NLogHelper.LogInfo($"配屏下发，是否支持分辨率适配，res.Data={Base.Utils.Helper.iJsonConvert.SerializeObject(res.Data, Formatting.Indented)};");
                    IsLongScreen = false;
                    IsSupportCheckResolution = false;
                    // 在下发配屏前，检查屏的分辨率是否满足当前配屏值的需求。如果不满足，弹出提示框提示用户
                    // 弹出的提示框需要有继续发送按钮，由用户选择是否继续下发配屏
                    DialogWindow win = new DialogWindow(true);
                    // Statuses 3 and 6 enable resolution checking, 4 and 7 ask the user in a modal
                    // dialog, and 5 aborts. Any other status continues unchanged. A confirmed
                    // dialog sets isContinue, which later turns off the port-load check flag
                    // passed to SetScreenConfigInfo.
                    switch (res.Data.status)
                    {
                        // 检测屏的状态是已绑定，那么屏的分辨率支持超长屏，可以继续下发
                        case 3:
                            IsSupportCheckResolution = true; // 设置支持显存检测
                            break;
                        // 检测屏的状态是超带载，发送继续下发提示窗口，由用户选择是否继续下发
                        case 4:
                            DialogBoxViewModel ddvm4 = win.DataContext as DialogBoxViewModel;
                            if (ddvm4 != null)
                            {
                                ddvm4.SetDialogType(DialogType.TwoButton);
                                ddvm4.ContentTip = ResourceDictionaryManager.GetResource("ExceedLoadingTip2");
                                ddvm4.Content = ResourceDictionaryManager.GetResource("IsContinueSend");
                                ddvm4.TipsVisibility = Visibility.Visible;
                                ddvm4.ConfirmCallback = () =>
                                {
                                    isContinue = true;
                                };
                                win.ShowDialog();
                            }
                            if (!isContinue)
                            {
                                IsShowLoading = false;
                                return;
                            }
                            break;
                        // 提示失败并中止下发
                        case 5:
                            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("SuperClockTip"), ResultType.Fail);
                            IsShowLoading = false;
                            return;
                        case 6:
                            IsSupportCheckResolution = true;  // 设置支持显存检测
                            break;
                        // 检测屏的状态是超设置宽高，发送继续下发提示窗口，由用户选择是否继续下发
                        case 7:
                            DialogBoxViewModel ddvm7 = win.DataContext as DialogBoxViewModel;
                            if (ddvm7 != null)
                            {
                                ddvm7.SetDialogType(DialogType.TwoButton);
                                ddvm7.Content = ResourceDictionaryManager.GetResource("IsContinueSend");
                                // The tip expects width and height pairs of at least two entries
                                // each from the device response.
                                ddvm7.ContentTip = string.Format(ResourceDictionaryManager.GetResource("ExceedWHTip2"), res.Data.side.width[0], res.Data.side.width[1], res.Data.side.height[0], res.Data.side.height[1]);
                                ddvm7.TipsVisibility = Visibility.Visible;
                                ddvm7.ConfirmCallback = () =>
                                {
                                    isContinue = true;
                                };
                                win.ShowDialog();
                            }
                            if (!isContinue)
                            {
                                IsShowLoading = false;
                                return;
                            }
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    NLogHelper.LogInfo($"配屏下发，是否支持分辨率适配，res=null;");
                }
            }
            // 冗余下发问题存在先发送冗余信息再发送配屏信息
            if (Device.SFConfig.ConfigInfo.ScreenConfig.Redundancy)
            {
                // The layout request below is issued without waiting for this callback, so a
                // redundancy failure only shows a message and logs it.
                ScreenControlService.Instance.SetBackupPortsInfo(BackupInfoConvert(), result =>
                {
                    if (result == null || !result.IsSuccess)
                    {
                        ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Control_SendFailedTip"), ResultType.Fail);
                        NLogHelper.LogInfo("下发配屏冗余信息失败!SetBackupPortsInfo()");
                    }
                });
            }
            Base.Log.NLogHelper.LogInfo(
                $"[LEDScreenConfigTrace] SetScreenConfigInfo (PUT) request sn={Device?.Sn} IsLongScreen={IsLongScreen} IsSupportCheckResolution={IsSupportCheckResolution} isCheckPortLoad={!isContinue}");
            ScreenControlService.Instance.SetScreenConfigInfo(cabnets, result =>
            {
                NLogHelper.LogInfo(
                    $"[LEDScreenConfigTrace] SetScreenConfigInfo callback sn={Device?.Sn} success={result != null && result.IsSuccess} code={result?.Code} errCode={result?.Data?.ErrorCode}");
                // Codes 1 to 4 stop with their own failure message and tracking. Code 0 and any
                // other code fall through to wait for the WebSocket result.
                if (result != null && result.IsSuccess && result.Data != null)
                {
                    switch (result.Data.ErrorCode)
                    {
                        case 0:
                            NLogHelper.LogInfo("未超带载SetScreenConfigInfo");
                            break;
                        case 1:
                            string messageOther = $"{string.Format(ResourceDictionaryManager.GetResource("ScreenConfig_PortMaxLoad"), result.Data.portsLoadInfo[0].PortMaxLoad == 0 ? 65 : result.Data.portsLoadInfo[0].PortMaxLoad / 10000)}";
                            string overlimit = $"{ResourceDictionaryManager.GetResource("ScreenConfigOverLoad")}({messageOther})";
                            ResultBox.Instance.ShowResult(overlimit, ResultType.Fail);
                            TrackScreenTopologyApply(false, overlimit);
                            IsShowLoading = false;
                            return;
                        case 2:
                            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("ScreenConfigOverLoad2"), ResultType.Fail);
                            TrackScreenTopologyApply(false, ResourceDictionaryManager.GetResource("ScreenConfigOverLoad2"));
                            IsShowLoading = false;
                            return;
                        case 3:
                            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("ScreenConfigOverLoad3"), ResultType.Fail);
                            TrackScreenTopologyApply(false, ResourceDictionaryManager.GetResource("ScreenConfigOverLoad3"));
                            IsShowLoading = false;
                            return;
                        case 4:
                            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("ScreenConfigOverLoad4"), ResultType.Fail);
                            TrackScreenTopologyApply(false, ResourceDictionaryManager.GetResource("ScreenConfigOverLoad4"));
                            IsShowLoading = false;
                            return;
                        default:
                            break;
                    }
                }
                else
                {
                    NLogHelper.LogInfo(
                        $"[LEDScreenConfigTrace] SetScreenConfigInfo failed branch, no SendConfigInfoSubscribes sn={Device?.Sn}");
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Control_SetFailedTip"), ResultType.Fail);
                    NLogHelper.LogInfo("下发配屏信息失败!SetScreenConfigInfo()");
                    TrackScreenTopologyApply(false, result?.Message ?? ResourceDictionaryManager.GetResource("Control_SetFailedTip"));
                    IsShowLoading = false;
                    return;
                }

                // The wait is started but not awaited. Its own try blocks handle timeout and
                // errors, so this catch only sees exceptions thrown before its first await.
                try
                {
                    NLogHelper.LogInfo(
                        $"[LEDScreenConfigTrace] start SendConfigInfoSubscribes(30) sn={Device?.Sn}");
                    SendConfigInfoSubscribes(30);
                }
                catch (Exception ex)
                {
                    NLogHelper.LogError(
                        $"[LEDScreenConfigTrace] SendConfigInfoSubscribes invoke exception {ex.Message}", ex);
                    NLogHelper.LogError("下发配屏异常！", ex);
                }
            }, !isContinue);
        }

        /// <summary>
        /// 下发配屏前：若屏幕处于黑屏状态（CLOSE），先恢复正常显示。
        /// 获取屏幕状态失败或恢复失败时返回 false，中止下发
        /// </summary>
        private async Task<bool> EnsureNormalDisplayWhenBlackScreen()
        {
            // Completes with false when the state read or the restore fails, both times after
            // showing the failure tip. A status of CLOSE, matched case-insensitively, is switched
            // back on with SetBlackScreenValue(true).
            var tcs = new TaskCompletionSource<bool>();
            ScreenStatusService.Instance.GetScreenState(result =>
            {
                if (result == null || !result.IsSuccess || result.Data == null)
                {
                    NLogHelper.LogInfo($"配屏下发前获取屏幕状态失败。{result?.Code}==>{result?.Message}");
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Control_SetFailedTip"), ResultType.Fail);
                    tcs.TrySetResult(false);
                    return;
                }
                bool isBlackScreen = string.Equals(result.Data.Status, "CLOSE", StringComparison.OrdinalIgnoreCase);
                if (!isBlackScreen)
                {
                    tcs.TrySetResult(true);
                    return;
                }
                DisplayControlService.Instance.SetBlackScreenValue(true, setResult =>
                {
                    if (setResult == null || !setResult.IsSuccess)
                    {
                        NLogHelper.LogInfo($"配屏下发前恢复正常显示失败。{setResult?.Code}==>{setResult?.Message}");
                        ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Control_SetFailedTip"), ResultType.Fail);
                        tcs.TrySetResult(false);
                        return;
                    }

                    SyncDisplayControlToNormalWithoutSending();
                    NLogHelper.LogInfo("配屏下发前检测到黑屏，已恢复正常显示。");
                    tcs.TrySetResult(true);
                });
            });
            return await tcs.Task;
        }

        /// <summary>
        /// 将显示控制下拉选中项同步为正常显示，不触发下发指令
        /// </summary>
        private void SyncDisplayControlToNormalWithoutSending()
        {
            // Writes the backing fields instead of the property, so the setter's
            // SendDisplayControl is not triggered; the record is updated so that a language change
            // keeps normal display.
            var normal = DisplayControlList?.FirstOrDefault(x => x.Value == 0);
            if (normal == null)
            {
                return;
            }

            _displayControl = normal;
            _displayControlRecord = normal.Value;
            RaisePropertyChanged(nameof(DisplayControl));
        }
        /// <summary>
        /// 冗余信息转换
        /// </summary>
        /// <returns></returns>
        private BackupPortsInfo BackupInfoConvert()
        {
            // Every row gives one main entry, and each slave entry is tied to its master. For
            // example, rows (1,2),(3,4) produce 1 main, 2 under 1, 3 main and 4 under 3.
            BackupPortsInfo info = new BackupPortsInfo();
            for (int i = 0; i < PortItems.Count; i++)
            {
                BackupPortInfo infox = new BackupPortInfo();
                infox.portNO = PortItems[i].MasterPortInt;
                infox.IsMainPort = true;
                info.RedundancyPortsInfoList.Add(infox);
                if (PortItems[i].HaveSlavePort)
                {
                    BackupPortInfo info2 = new BackupPortInfo();
                    info2.portNO = PortItems[i].SlavePortInt;
                    info2.IsMainPort = false;
                    info2.BelongMainPort = PortItems[i].MasterPortInt;
                    info.RedundancyPortsInfoList.Add(info2);
                }
            }
            return info;
        }
        #endregion

        #region 显示控制

        /// <summary>
        /// 埋点:配屏应用结果(成功/失败)
        /// </summary>
        private void TrackScreenTopologyApply(bool success, string reason = "", string value = "")
        {
            // Reports the configuration result for the current device to tracking, with a failure
            // reason when one is given.
            MonitorControlTrackingUtil.TrackDeviceAction(TerminalControlOperationType.ScreenTopology,
                Device, success, value, reason);
        }

        /// <summary>
        /// 显示控制图片变化
        /// </summary>
        /// <param name="obj"></param>
        private void OnDisplayControlCommoand(string obj)
        {
            // The command parameter is a numeric string cast to the enum. A non-numeric string
            // makes Convert.ToInt32 throw, and an unknown number reaches the default case, which
            // only changes the preview image.
            DisplayTetsType type = (DisplayTetsType)Convert.ToInt32(obj);
            UpdateDisplayTypeUI(type);
        }
        #endregion

        /// <summary>
        /// 关闭电视墙画面放大
        /// </summary>
        /// <param name="obj"></param>
        private void OnZoomCloseCommoand(string obj)
        {
            if (Device == null) return;
            // Devices with VideoVersion2 close zoom directly with -1. Others read the HDMI
            // configuration, clear IsScale and write it back, and a failed read or null data shows
            // the failure tip.
            if (Device.SFConfig.ConfigInfo.VideoSource.VideoVersion2)
            {
                VideoSourceService.Instance.SetVideoZoom(-1, result =>
                {
                    if (result != null && result.IsSuccess)
                    {

                        NLogHelper.LogInfo("SetZoomInfo set successful");
                        ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Control_SetSuccessTip"), ResultType.Success);
                    }
                    else
                    {
                        ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Control_SetFailedTip"), ResultType.Fail);
                    }
                });
            }
            else
            {
                VideoSourceService.Instance.GetHDMIConfig(result =>
                {
                    if (result != null && result.IsSuccess)
                    {
                        VideoSourceConfigData model = result.Data;
                        if(model != null)
                        {
                            SetInputSourceModeV1(model);
                            return;
                        }
                    }
                    NLogHelper.LogInfo("GetHDMIConfig Failed");
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Control_SetFailedTip"), ResultType.Fail);
                });
            }
          
        }
        private void SetInputSourceModeV1(VideoSourceConfigData tempConfigData)
        {
            // The object returned by the read is changed in place and sent back, so every other
            // HDMI setting is kept as the device reported it.
            tempConfigData.IsScale = false;
            VideoSourceService.Instance.SetHDMIConfig(tempConfigData, result =>
            {
                if (result != null && result.IsSuccess)
                {

                    NLogHelper.LogInfo("SetHDMIConfig successful");
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Control_SetSuccessTip"), ResultType.Success);
                }
                else
                {
                    NLogHelper.LogInfo("SetHDMIConfig Failed");
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Control_SetFailedTip"), ResultType.Fail);
                }
            });
        }

        public void OnNavigatedTo(Dictionary<string, object> parameter = null)
        {
            // The handler is re-attached without duplicates, then run once with the current
            // language so that both combo boxes are filled and reselected on arrival.
            CommonAppConfig.AppLanguageChanged -= LanguageChanged;
            CommonAppConfig.AppLanguageChanged += LanguageChanged;
            LanguageChanged(this, CommonAppConfig.AppCurrentLanguage);
        }

        public void OnPageShow()
        {
        }

        public void OnPageHide()
        {
        }

        public bool CanNavigatedAway()
        {
            return true;
        }

        public void OnNavigatedAway()
        {
            // Only the language handler is detached here; the WebSocket and message subscriptions
            // are released in OnUnLoad.
            CommonAppConfig.AppLanguageChanged -= LanguageChanged;
        }

        public override void OnUnLoad()
        {
            // Releases the port-load topic, login message, language and reset handlers before the
            // base unload. Any test pattern is then closed, and a failure to close it is only
            // logged.
            NLogHelper.LogInfo("[LEDScreenConfigTrace] OnUnLoad sn=" + Device?.Sn);
            if (Device != null && !string.IsNullOrEmpty(Device.Sn))
            {
                WebSocketManager.Instance.UnregisterTopicHandler(
                    Device.Sn,
                    MessageTopic.monitor_led_ports_load_info,
                    "LEDScreen_port_load");
            }
            MessageCenter.Instance.Unsubscribe("IsHighLevelLoginMessage", OnIsHighLevelLoginMessage);
            CommonAppConfig.AppLanguageChanged -= LanguageChanged;
            MainViewMode.ResetAction -= ResetData;
            base.OnUnLoad();
            DisplayControlService.Instance.CloseTest(result =>
            {
                if (result == null || !result.IsSuccess)
                {
                    NLogHelper.LogInfo($"配屏界面退出，退出自测试画面失败。{result?.Code}==>{result?.Message}");
                }
            });
        }

    }
}
