/*
 * Backs a WPF page that reads and edits one terminal's clock settings: the time zone, the shown
 * date and time, the sync source (manual, NTP, GPS or Lora), the NTP server list, and whether the
 * terminal serves time to others as an NTP or Lora primary. Loading runs through init on device
 * change, read-back or retry. It reads the capability set, rebuilds the NTP server list, reads
 * zone and time, then the sync config and NTP service state, then radio-frequency and Lora module
 * state, and finally starts a GPS read that subscribes to a WebSocket topic. Each callback-style
 * service call is wrapped in a TaskCompletionSource so these steps run in that order. After the
 * time read, a one-second DispatcherTimer advances the shown time and re-polls the device every
 * fifth tick until OnUnLoad or Uc_StopEvent stops it. Apply turns the radio buttons and toggles
 * into one TimeConfigOptions request, then adds or removes this device in the local NTP server
 * list.
 */
using Brireria.UI.Common.Component;
using brireria.Core.Device.Control.PlayControl;
using brireria.Core.Device.Model.Device;
using Brireria.Base.Utils.Helper;
using Brireria.Base.Utils.Models;
using Brireria.UI.Common.Component.Controls;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.View;
using Brireria.UI.Common.ViewModel;
using Brireria.UI.MonitorControl.View;
using Brireria.UI.MonitorControl.ViewModel.Home;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Config;
using Microsoft.Practices.Composite.Presentation.Commands;
using NodaTime;
using Brireria.Bll.Device;
using Brireria.Bll.Device.Control;
using Brireria.Bll.Model.Device;
using Brireria.Core.Device.Control.NetWork.model;
using Brireria.Core.Device.Control.TimeManager.Model;
using Brireria.Core.Device.Model.Device;
using brireria.Core.Device.DAL.DBModel;
using brireria.Core.Device.Model.Protocol;

using NodaTime.TimeZones;
using Brireria.Base.FrameRouter.Service;

using Brireria.Base.Log;
using Brireria.Core.Device.WebSocketChannel;
using Brireria.Core.Device.WebSocketChannel.Model;
using Brireria.Core.Device.WebSocketChannel.Model.Network;
using Brireria.Base.Network.WebSocket;
using Brireria.Core.Device.WebSocketChannel.Model.Peripheral;
using WSGpsInfo = Brireria.Core.Device.WebSocketChannel.Model.Network.WSGpsInfo;

namespace Brireria.UI.MonitorControl.ViewModel.Time
{
    /// <summary>
    /// 终端机时间设置
    /// </summary>
    public class ScreenCtrlTimeSettingViewMode : AbsSettingControlViewModel
    {
        /// <summary>
        /// Zone id that was selected before the most recent user change of SelectedTimeZone.
        /// Readback assignments made under _isSetTime leave it untouched. Its initial value is the
        /// same zone id that SetCurrentTime falls back to when the device reports a zone the tz
        /// database does not know.
        /// </summary>
        public string LastZoneId { get; private set; } = "Europe/London";

        private const string Websocket_Tag_ExternalDevice = "ExternalDevice";
        /// <summary>
        /// The same tag is passed to RegisterTopicHandler and UnregisterTopicHandler, so the two
        /// calls name the same registration for a given SN and topic.
        /// </summary>
        private const string GpsWebSocketTag = "ScreenCtrlTimeSettingViewMode";
        /// <summary>
        /// SN the GPS handler was registered under. It is kept apart from amt so that removal uses
        /// the SN the registration used, even if amt changes in between. It is null when nothing is
        /// registered.
        /// </summary>
        private string _gpsSubscriptionSn;

        private void UnregisterGpsDataTopicForSn(string sn)
        {
            // An empty SN means nothing was registered for it, so there is no handler to remove.
            if (string.IsNullOrEmpty(sn)) { return; }
            WebSocketManager.Instance.UnregisterTopicHandler(sn, MessageTopic.monitor_gps_data, GpsWebSocketTag);
        }

        private void UnsubscribeGpsWebSocket()
        {
            if (string.IsNullOrEmpty(_gpsSubscriptionSn)) { return; }
            UnregisterGpsDataTopicForSn(_gpsSubscriptionSn);
            // Clearing the SN makes a second call a no-op, so OnUnLoad and init can both call
            // UnsubscribeGpsWebSocket in any order.
            _gpsSubscriptionSn = null;
        }

        /// <summary>
        /// 页面销毁前回调事件
        /// </summary>
        public override void OnUnLoad()
        {
            base.OnUnLoad();
            NLogHelper.LogDebug(LogModuleType.U3SDevice, $"timer OnUnLoad {this.GetHashCode()} timerHashCode:{timer?.GetHashCode()}");
            // The GPS topic handler is dropped and the ticker is stopped, so that no WebSocket
            // callback or tick writes into this view model after the page is gone.
            UnsubscribeGpsWebSocket();
            timer?.Stop();
            // Nulling the timer makes OnGetTerminalTimeSuccess build a fresh one if the page is
            // loaded and read again.
            timer = null;
        }


        #region 属性定义
        /// <summary>
        /// 记录选择的NTP服务器信息
        /// </summary>
        private ComboBoxMenuItem recordSelectedNtpServer;

        /// <summary>
        /// Entry for the NTP server named in the device's own sync config when the list did not
        /// already hold it. RefreshNTPServerList re-adds it after each rebuild, so the server the
        /// device actually uses stays selectable.
        /// </summary>
        private ComboBoxMenuItem deviceNTPService;

        /// <summary>
        /// Item whose device-side delete succeeded in OnServesDeleted. OnServesDeletedAfter removes
        /// exactly this item, so the dropdown only loses an entry after a delete reported success.
        /// </summary>
        private ComboBoxMenuItem deletedComboBoxMenuItem;

        /// <summary>
        /// 本地NTP服务器地址
        /// </summary>
        private List<ServerAddress> originServerAddresses = new List<ServerAddress>();

        /// <summary>
        /// These fields hold resource keys, not translated texts, for the last NTP, Lora and GPS
        /// sync labels, so LanguageChanged can look the labels up again in the new language.
        /// </summary>
        private string lastNTpSyncTimeRecord = "Time_SyncErr";
        private string lastLoraSyncTimeRecord = "Time_SyncErr";
        private string lastGpsSyncTimeRecord = "Time_SyncErr";

        /// <summary>
        /// Last device model given to OnUpdateDeviceModel. LanguageChanged reads its Platform so
        /// the rebuilt zone list matches the same device type.
        /// </summary>
        private DeviceModel _deviceModelRecord;
        /// <summary>
        /// 记录是否安装gps模块
        /// </summary>
        private bool _isGPSModuleInstallRecord;
        /// <summary>
        /// 记录扩展模块连接状态
        /// </summary>
        private bool _isRfExpandedRecord;
        /// <summary>
        /// 记录GPS定位状态
        /// </summary>
        private int _gPSSignalStateRecord;

        /// <summary>
        /// Baseline of TimeBaseDeviceOpen and OpenNTPPrimaryTimeService, captured after the NTP
        /// service read. BuildTimeConfigOptions compares the current toggles against it.
        /// _hasOriginBaseDeviceState stays false until the first capture, so no change is reported
        /// before that read finishes.
        /// </summary>
        private bool _originTimeBaseDeviceOpen;
        private bool _originOpenNtpPrimaryTimeService;
        private bool _hasOriginBaseDeviceState;

        /// <summary>
        /// Capability set of the current device, filled by initSFConfig. getDeviceInfo reads its
        /// TimeControl flags directly; that is only reached after init has seen IsSupportTimeCtr
        /// true, which initSFConfig sets only when this is non-null.
        /// </summary>
        private SFConfigInfo sfConfigItem;

        /// <summary>
        /// 页面加载结果
        /// </summary>
        private ReadResult _readResult;

        /// <summary>
        /// 应用结果
        /// </summary>
        private SetResult _setResult;

        /// <summary>判断是否在读取校正时间方式 </summary>
        private bool _isLoadingCorrectTimeMode = false;
        /// <summary>
        /// 是否支持对时控制
        /// </summary>
        private bool _isSupportTimeCtr;
        /// <summary>
        /// 应用中
        /// </summary>
        private bool _isApplying = false;

        /// <summary>
        /// 应用按钮是否可用
        /// </summary>
        private bool _isApplyEnabled;

        private bool _isShowLoadingPic = false;

        private bool _hasPartContent;
        private UserControl _partContent;
        /// <summary>
        /// 错误提示信息
        /// </summary>
        private string _errMsg;

        /// <summary>
        /// One-second ticker that advances the shown terminal time and drives the five-second
        /// re-poll. It is created only in OnGetTerminalTimeSuccess while the page is loaded, and
        /// stopped by OnUnLoad, Uc_StopEvent and the finalizer.
        /// </summary>
        private DispatcherTimer timer;

        /// <summary>
        /// 对时方式
        /// </summary>
        private CorrectTimeTypeEnum _correctTimeType;

        /// <summary>
        /// Error flags shown next to the Lora group id. The P flag is set when validation fails for
        /// the Lora sync radio, and the S flag when it fails for the Lora primary toggle; both
        /// check the same RFManageInfo.GroupID.
        /// </summary>
        private bool _isLoraPGroupIdError = false;
        private bool _isLoraSGroupIdError = false;

        /// <summary>
        /// 数据读取完成
        /// </summary>
        private bool _isReadComplete;

        private bool _isFastInit = true;

        /// <summary>
        /// Raw zone records for the current platform, rebuilt by LoadTimeZone. TimeZoneList holds
        /// the localized copies that the view binds to.
        /// </summary>
        private List<CustomeTimeZone> _originalTimeZoneList;
        /// <summary>
        /// Date and time the user entered, parsed by UpdateSelectTime from CurrentTerminalTime and
        /// TerminalTime. The DST check in the CurrentTerminalTime setter reads it.
        /// </summary>
        public DateTime SelectTime { get; set; } = DateTime.Now;

        /// <summary>
        /// 时区列表
        /// </summary>
        private ObservableCollection<TimeZoneForUI> _timeZoneList = new ObservableCollection<TimeZoneForUI>();

        /// <summary>
        /// 当前选中的时区
        /// </summary>
        private TimeZoneForUI _selectedTimeZone = new TimeZoneForUI();

        /// <summary>
        /// 是否正在手动设置时间
        /// </summary>
        private bool _isSetTime = false;

        /// <summary>
        /// 当前终端日期
        /// </summary>
        private string _currentTerminalTime;

        /// <summary>
        /// 当前终端时间
        /// </summary>
        private string _terminalTime;
        /// <summary>
        /// Sync-source radios. Each of their setters re-runs CheckApplyEnabled, and
        /// UpdateCorrectType and GetMobileNetInfo set them from device data.
        /// </summary>
        private bool _isRadioNtpChecked;
        private bool _isRadioGPSChecked;
        private bool _isRadioLoraChecked;
        private bool _isRadioHandChecked;
        private bool _isSupportRadioFrequency;
        private bool _isHardwareExist;
        private bool _isSupportGPS;
        private bool _isSupportLora;
        private bool _isDisplayLora;
        private bool _isDisplayPrimaryLora;
        private bool _isOpenSummerTime;
        /// <summary>
        /// 是否正属于加载状态
        /// </summary>
        private bool _isLoadingTime = false;
        /// <summary>
        /// SyncPlay mirrors the device's synchronized-playback switch read by GetSyncPlay and is
        /// sent back by SetSyncPlay.
        /// </summary>
        private bool _syncPlay;
        private bool _isSupportSyncPlay;
        /// <summary>
        /// 扩展模块是否连接 
        /// </summary>
        private bool _isRfExpanded;
        /// <summary>
        /// Localized text for IsRfExpanded, refreshed in that setter and again on language change
        /// from the recorded state.
        /// </summary>
        private string _rfExpandedString;
        private bool _ntpService;
        /// <summary>
        /// TimeBaseDeviceOpen, OpenLoraPrimaryTimeService and OpenNTPPrimaryTimeService drive each
        /// other through their setters; the rules that keep the three consistent are in those
        /// setters.
        /// </summary>
        private bool _timeBaseDeviceOpen;
        private bool _isSupportSetBaseDevice;
        private bool _openLoraPrimaryTimeService;
        private bool _openNTPPrimaryTimeService;
        /// <summary>
        /// Page state bound to the view: Loading while init runs, then Content or Failed depending
        /// on init's result.
        /// </summary>
        private LoadType _loadType;

        public ScreenCtrlTimeSettingViewMode()
        {
            // Registered once here so that a language switch re-translates zone names and status
            // labels held by this view model.
            RegisterLanguageChangedHandler(LanguageChanged);
        }

        /// <summary>
        /// 切换语言后刷新显示文字
        /// </summary>
        private void LanguageChanged(object sender, LanguageType e)
        {
            // Zone names are stored in the chosen language, so the whole list is rebuilt. The
            // previous selection is then restored by id, falling back to the first zone if the id
            // is no longer present.
            LoadTimeZone(_deviceModelRecord?.Platform ?? string.Empty);
            SelectedTimeZone = TimeZoneList.FirstOrDefault(x => x.Id == recordSelectedTimeZoneId) ?? TimeZoneList[0];
            // Each label is rebuilt from its stored resource key rather than from the text
            // currently shown.
            LastNTPSyncTime = ResourceDictionaryManager.GetResource(lastNTpSyncTimeRecord);
            LastGPSSyncTime = ResourceDictionaryManager.GetResource(lastGpsSyncTimeRecord);
            LastLoraSyncTime = ResourceDictionaryManager.GetResource(lastLoraSyncTimeRecord);
            // Assigning a new object built from the recorded values makes the WSGpsModel setter
            // raise change notification and recompute its color, while keeping the install and
            // signal state already known.
            WSGpsModel = new WSGpsInfo
            {
                GPSSignalState = _gPSSignalStateRecord,
                IsGPSModuleInstall = _isGPSModuleInstallRecord
            };
            RfExpandedString = _isRfExpandedRecord
                ? ResourceDictionaryManager.GetResource("External_RFConnect_Connected")
                : ResourceDictionaryManager.GetResource("External_RFConnect_DisConnected");
        }

        /// <summary>
        /// 是否支持对时控制
        /// </summary>
        public bool IsSupportTimeCtr
        {
            get { return _isSupportTimeCtr; }
            set { SetProperty(ref _isSupportTimeCtr, value); }
        }

        /// <summary>
        /// 应用中
        /// </summary>
        public bool IsApplying
        {
            get => _isApplying;
            set
            {
                SetProperty(ref _isApplying, value);
                // Apply stays disabled while an apply runs; CheckApplyEnabled tests IsApplying
                // before any other rule.
                CheckApplyEnabled();
            }
        }

        /// <summary>
        /// 应用按钮是否可用
        /// </summary>
        public bool IsApplyEnabled
        {
            get { return _isApplyEnabled; }
            set { SetProperty(ref _isApplyEnabled, value); }
        }

        /// <summary>
        /// 是否显示加载动画
        /// </summary>
        public bool IsShowLoadingPic
        {
            get => _isShowLoadingPic;
            set => SetProperty(ref _isShowLoadingPic, value);
        }

        /// <summary>
        /// 页面正文部分
        /// </summary>
        public bool HasPartContent
        {
            get { return _hasPartContent; }
            set { SetProperty(ref _hasPartContent, value); }
        }

        /// <summary>
        /// 页面正文部分
        /// </summary>
        public UserControl PartContent
        {
            get { return _partContent; }
            set { SetProperty(ref _partContent, value); }
        }

        /// <summary>
        /// 错误提示信息
        /// </summary>
        public string ErrMsg
        {
            get { return _errMsg; }
            set { SetProperty(ref _errMsg, value); }
        }

        /// <summary>
        /// 页面加载方式
        /// </summary>
        public CorrectTimeTypeEnum CorrectTimeType
        {
            get { return _correctTimeType; }
            set
            {
                // CheckApplyEnabled treats CorrectTimeType NTP like a checked NTP radio, so a
                // change here re-evaluates whether an NTP server must be selected.
                SetProperty(ref _correctTimeType, value);
                CheckApplyEnabled();
            }
        }

        /// <summary>
        /// Lora主组ID是否错误
        /// </summary>
        public bool IsLoraPGroupIdError
        {
            get => _isLoraPGroupIdError;
            set => SetProperty(ref _isLoraPGroupIdError, value);
        }

        /// <summary>
        /// Lora从组组ID是否错误
        /// </summary>
        public bool IsLoraSGroupIdError
        {
            get => _isLoraSGroupIdError;
            set => SetProperty(ref _isLoraSGroupIdError, value);
        }


        /// <summary>
        /// 时区列表
        /// </summary>
        public ObservableCollection<TimeZoneForUI> TimeZoneList
        {
            get => _timeZoneList;
            set => SetProperty(ref _timeZoneList, value);
        }

        /// <summary>
        /// 当前选中的时区
        /// </summary>
        public TimeZoneForUI SelectedTimeZone
        {
            get => _selectedTimeZone;
            set
            {
                // The outgoing zone is remembered only for user changes. During readback
                // SetCurrentTime sets _isSetTime, so the device's own zone does not overwrite
                // LastZoneId.
                if (!_isSetTime && SelectedTimeZone != null)
                {
                    LastZoneId = SelectedTimeZone.Id;
                }

                SetProperty(ref _selectedTimeZone, value);
                if (value != null)
                {
                    // Kept as a plain id so LanguageChanged can find the same zone in the rebuilt
                    // list, whose items are new objects.
                    recordSelectedTimeZoneId = value.Id;
                }

                if (_selectedTimeZone != null)
                {
                    // DST is first taken for the current moment in the new zone. The
                    // CurrentTerminalTime setter later refines it for the date and time actually
                    // shown.
                    IsOpenSummerTime = TimeZoneTool.GetNowIsDst(_selectedTimeZone.Id);
                }

                // For a user zone change, the shown date and time are recomputed from the PC's UTC
                // clock plus the new zone's current offset. For example, UTC 10:00 with UTC+05:30
                // shows 15:30:00. During readback the device time supplied by SetCurrentTime is
                // kept instead.
                if (!_isSetTime)
                {
                    var now = CalcTimeString();
                    CurrentTerminalTime = now?.ToString("yyyy-MM-dd") ?? "";
                    // Both setters call UpdateSelectTime, and the date setter also re-evaluates
                    // DST for the combined value.
                    TerminalTime = now?.ToString("HH:mm:ss") ?? "";
                }
            }
        }
        private string recordSelectedTimeZoneId = string.Empty;

        /// <summary>
        /// 当前终端日期
        /// </summary>
        public string CurrentTerminalTime
        {
            get => _currentTerminalTime;
            set
            {
                SetProperty(ref _currentTerminalTime, value);
                UpdateSelectTime();
                // Once both parts parse, DST is decided for the exact entered moment in the
                // selected zone. This overrides the value the zone setter computed for the current
                // moment.
                IsOpenSummerTime = SelectedTimeZone != null &&
                                   TimeZoneTool.IsDaylightSavingTime(SelectTime, SelectedTimeZone.Id);
            }
        }

        /// <summary>
        /// 当前终端时间
        /// </summary>
        public string TerminalTime
        {
            get => _terminalTime;
            set
            {
                SetProperty(ref _terminalTime, value);
                UpdateSelectTime();
            }
        }

        public void UpdateSelectTime()
        {
            // Either half may still be empty while values are filled in one at a time, so parsing
            // waits until both are present.
            if (string.IsNullOrEmpty(CurrentTerminalTime) || string.IsNullOrEmpty(TerminalTime))
            {
                return;
            }
            var dtStr = CurrentTerminalTime + " " + TerminalTime;
            // Exact invariant-culture parse of a date, a space and a time such as "08:05:09". On
            // failure SelectTime keeps its previous value and only a log line is written.
            if (DateTime.TryParseExact(dtStr, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture,
                    System.Globalization.DateTimeStyles.None, out var parsed))
            {
                SelectTime = parsed;
                return;
            }
            NLogHelper.LogInfo(LogModuleType.U3SDevice, $"[{amt?.Sn}] 时间转换失败：{dtStr}");
        }


        /// <summary>
        /// NTP对时
        /// </summary>
        public bool IsRadioNtpChecked
        {
            get { return _isRadioNtpChecked; }
            set { SetProperty(ref _isRadioNtpChecked, value); CheckApplyEnabled(); }
        }

        /// <summary>
        /// GPS对时
        /// </summary>
        public bool IsRadioGPSChecked
        {
            get { return _isRadioGPSChecked; }
            set { SetProperty(ref _isRadioGPSChecked, value); CheckApplyEnabled(); }
        }

        /// <summary>
        /// Lora对时
        /// </summary>
        public bool IsRadioLoraChecked
        {
            get { return _isRadioLoraChecked; }
            set { SetProperty(ref _isRadioLoraChecked, value); CheckApplyEnabled(); }
        }

        /// <summary>
        /// 手动对时
        /// </summary>
        public bool IsRadioHandChecked
        {
            get { return _isRadioHandChecked; }
            set { SetProperty(ref _isRadioHandChecked, value); CheckApplyEnabled(); }
        }

        /// <summary>
        /// 是否支持射频管理
        /// </summary>
        public bool IsSupportRadioFrequency
        {
            get { return _isSupportRadioFrequency; }
            set { SetProperty(ref _isSupportRadioFrequency, value); }
        }

        /// <summary>
        /// 是否存在网络模块
        /// </summary>
        public bool IsHardwareExist
        {
            get { return _isHardwareExist; }
            set { SetProperty(ref _isHardwareExist, value); }
        }

        /// <summary>
        /// 是否支持GPS对时
        /// </summary>
        public bool IsSupportGPS
        {
            get { return _isSupportGPS; }
            set { SetProperty(ref _isSupportGPS, value); }
        }

        /// <summary>
        /// 是否支持Lora对时
        /// </summary>
        public bool IsSupportLora
        {
            get { return _isSupportLora; }
            set { SetProperty(ref _isSupportLora, value); }
        }

        public bool IsDisplayLora
        {
            get { return _isDisplayLora; }
            set { SetProperty(ref _isDisplayLora, value); }
        }

        public bool IsDisplayPrimaryLora
        {
            get { return _isDisplayPrimaryLora; }
            set { SetProperty(ref _isDisplayPrimaryLora, value); }
        }

        /// <summary>
        /// 是否开启夏令时
        /// </summary>
        public bool IsOpenSummerTime
        {
            get { return _isOpenSummerTime; }
            set { SetProperty(ref _isOpenSummerTime, value); }
        }

        /// <summary>
        /// 加载数据中
        /// </summary>
        public bool IsLoadingTime
        {
            get => _isLoadingTime;
            set => SetProperty(ref _isLoadingTime, value);
        }

        /// <summary>
        /// 同步播放
        /// </summary>
        public bool SyncPlay
        {
            get { return _syncPlay; }
            set { SetProperty(ref _syncPlay, value); }
        }

        /// <summary>
        /// 是否支持同步播放
        /// </summary>
        public bool IsSupportSyncPlay
        {
            get { return _isSupportSyncPlay; }
            set { SetProperty(ref _isSupportSyncPlay, value); }
        }

        /// <summary>
        /// 扩展模块是否连接
        /// </summary>
        public bool IsRfExpanded
        {
            get => _isRfExpanded;
            set
            {
                if (_isRfExpanded != value)
                {
                    // The recorded state is what LanguageChanged uses to rebuild RfExpandedString
                    // in another language.
                    _isRfExpandedRecord = value;
                }

                SetProperty(ref _isRfExpanded, value);
                RfExpandedString = value
                    ? ResourceDictionaryManager.GetResource("External_RFConnect_Connected")
                    : ResourceDictionaryManager.GetResource("External_RFConnect_DisConnected");
            }
        }

        /// <summary>
        /// 扩展模块是否连接
        /// </summary>
        public string RfExpandedString
        {
            get { return _rfExpandedString; }
            set { SetProperty(ref _rfExpandedString, value); }
        }

        /// <summary>
        /// NTP服务开启
        /// </summary>
        public bool NTPService
        {
            get => _ntpService;
            set
            {
                SetProperty(ref _ntpService, value);
                // Without NTP service and without a Lora primary, neither primary flag can keep
                // the base-device toggle on, so it is switched off. Its setter then clears both
                // primary flags.
                if (!value && !OpenLoraPrimaryTimeService)
                {
                    TimeBaseDeviceOpen = false;
                }
            }
        }

        /// <summary>
        /// 作为时间基准设备开启
        /// </summary>
        public bool TimeBaseDeviceOpen
        {
            get => _timeBaseDeviceOpen;
            set
            {
                // SetProperty runs before the side effects below. When they switch a primary flag
                // on, that flag's setter already sees the base as open and does not call back into
                // this setter.
                SetProperty(ref _timeBaseDeviceOpen, value);
                // The Lora sync option is hidden while the terminal acts as a time base, and is
                // shown otherwise only when Lora info is supported.
                IsDisplayLora = !value && IsSupportLora;

                if (value)
                {
                    if (IsRadioLoraChecked) //基准和Lora对时单选
                    {
                        // Switching to the NTP radio also re-runs CheckApplyEnabled, which then
                        // requires a selected NTP server before Apply is enabled.
                        IsRadioNtpChecked = true;
                    }

                    // Opening the base picks one primary: NTP when the NTP service is available,
                    // otherwise Lora. If a primary is already on, nothing more changes. For
                    // example, with NTPService false and both flags off,
                    // OpenLoraPrimaryTimeService becomes true.
                    if (NTPService && !OpenLoraPrimaryTimeService && !OpenNTPPrimaryTimeService)
                    {
                        OpenNTPPrimaryTimeService = true;
                    }
                    else if (!OpenNTPPrimaryTimeService && !OpenLoraPrimaryTimeService)
                    {
                        OpenLoraPrimaryTimeService = true;
                    }
                }
                else
                {
                    // Turning the base off clears both primary flags.
                    if (OpenNTPPrimaryTimeService)
                    {
                        OpenNTPPrimaryTimeService = false;
                    }
                    if (OpenLoraPrimaryTimeService)
                    {
                        OpenLoraPrimaryTimeService = false;
                    }
                }
            }
        }

        /// <summary>
        /// 是否支持设置基准设备
        /// </summary>
        public bool IsSupportSetBaseDevice
        {
            get => _isSupportSetBaseDevice;
            set => SetProperty(ref _isSupportSetBaseDevice, value);
        }

        /// <summary>
        /// 终端作为Lora主组开启Lora TMS/NTMS
        /// </summary>
        public bool OpenLoraPrimaryTimeService
        {
            get => _openLoraPrimaryTimeService;
            set
            {
                SetProperty(ref _openLoraPrimaryTimeService, value);
                // Switching any primary flag on opens the base toggle, and switching off the last
                // one closes it. For example, turning Lora off while the NTP primary is still on
                // leaves the base open.
                if (value && !TimeBaseDeviceOpen)
                {
                    TimeBaseDeviceOpen = true;
                }
                else if (!value && !OpenNTPPrimaryTimeService && TimeBaseDeviceOpen)
                {
                    TimeBaseDeviceOpen = false;
                }
            }
        }

        /// <summary>
        /// 终端作为NTP主组开启NTP TMS/NTMS
        /// </summary>
        public bool OpenNTPPrimaryTimeService
        {
            get => _openNTPPrimaryTimeService;
            set
            {
                SetProperty(ref _openNTPPrimaryTimeService, value);
                // Same rule as OpenLoraPrimaryTimeService: this flag on opens the base, and this
                // flag off with no Lora primary closes it.
                if (value && !TimeBaseDeviceOpen)
                {
                    TimeBaseDeviceOpen = true;
                }
                else if (!value && !OpenLoraPrimaryTimeService)
                {
                    TimeBaseDeviceOpen = false;
                }
            }
        }

        public LoadType LoadType
        {
            get => _loadType;
            set => SetProperty(ref _loadType, value);
        }

        /// <summary>
        /// 对时状态
        /// </summary>
        private ImageSource _syncIcon;
        public ImageSource SyncIcon
        {
            get => _syncIcon;
            set => SetProperty(ref _syncIcon, value);
        }

        /// <summary>
        /// gps对时状态
        /// </summary>
        private ImageSource _syncGpsIcon = ResourceDictionaryManager.GetResourceObj<ImageSource>("TimeSyncErrDrawingImage");
        public ImageSource SyncGpsIcon
        {
            get => _syncGpsIcon;
            set => SetProperty(ref _syncGpsIcon, value);
        }

        /// <summary>
        /// lora对时状态
        /// </summary>
        private ImageSource _syncLoraIcon = ResourceDictionaryManager.GetResourceObj<ImageSource>("TimeSyncErrDrawingImage");
        public ImageSource SyncLoraIcon
        {
            get => _syncLoraIcon;
            set => SetProperty(ref _syncLoraIcon, value);
        }

        /// <summary>
        /// ntp对时状态
        /// </summary>
        private ImageSource _syncNtpIcon = ResourceDictionaryManager.GetResourceObj<ImageSource>("TimeSyncErrDrawingImage");
        public ImageSource SyncNTPIcon
        {
            get => _syncNtpIcon;
            set => SetProperty(ref _syncNtpIcon, value);
        }

        /// <summary>
        /// 上次对时时间
        /// </summary>
        private string _lastSyncTime;
        public string lastSyncTime
        {
            get => _lastSyncTime;
            set => SetProperty(ref _lastSyncTime, value);
        }

        /// <summary>
        /// 上次GPS同步时间
        /// </summary>
        private string _lastGPSSyncTime = ResourceDictionaryManager.GetResource("Time_SyncErr");
        public string LastGPSSyncTime
        {
            get => _lastGPSSyncTime;
            set => SetProperty(ref _lastGPSSyncTime, value);
        }

        /// <summary>
        /// 上次GPS同步事件颜色
        /// </summary>
        private SolidColorBrush _lastGPSColor = ResourceDictionaryManager.GetResourceObj<SolidColorBrush>("WarningColor1");
        public SolidColorBrush LastGPSColor
        {
            get => _lastGPSColor;
            set => SetProperty(ref _lastGPSColor, value);
        }


        /// <summary>
        /// 上次NTP同步事件颜色
        /// </summary>
        private SolidColorBrush _lastNtpColor = ResourceDictionaryManager.GetResourceObj<SolidColorBrush>("WarningColor1");
        public SolidColorBrush LastNtpColor
        {
            get => _lastNtpColor;
            set => SetProperty(ref _lastNtpColor, value);
        }

        /// <summary>
        /// 上次Lora同步事件颜色
        /// </summary>
        private SolidColorBrush _lastLoraColor = ResourceDictionaryManager.GetResourceObj<SolidColorBrush>("WarningColor1");
        public SolidColorBrush LastLoraColor
        {
            get => _lastLoraColor;
            set => SetProperty(ref _lastLoraColor, value);
        }

        /// <summary>
        /// 上次ntp同步时间
        /// </summary>
        private string _lastNTPSyncTime = ResourceDictionaryManager.GetResource("Time_SyncErr");
        public string LastNTPSyncTime
        {
            get => _lastNTPSyncTime;
            set => SetProperty(ref _lastNTPSyncTime, value);
        }

        /// <summary>
        /// 上次lora同步时间
        /// </summary>
        private string _lastLoraSyncTime = ResourceDictionaryManager.GetResource("Time_SyncErr");
        public string LastLoraSyncTime
        {
            get => _lastLoraSyncTime;
            set => SetProperty(ref _lastLoraSyncTime, value);
        }

        /// <summary>
        /// 对时状态
        /// </summary>
        private SolidColorBrush _syncTimeColor;
        public SolidColorBrush SyncTimeColor
        {
            get => _syncTimeColor;
            set => SetProperty(ref _syncTimeColor, value);
        }

        /// <summary>
        /// lora连接状态
        /// </summary>
        private SolidColorBrush _loarConnectStatusColor;
        public SolidColorBrush LoarConnectStatusColor
        {
            get => _loarConnectStatusColor;
            set => SetProperty(ref _loarConnectStatusColor, value);
        }

        /// <summary>
        /// gps 连接状态
        /// </summary>
        private SolidColorBrush _gpsConnectStatusColor;
        public SolidColorBrush GpsConnectStatusColor
        {
            get => _gpsConnectStatusColor;
            set => SetProperty(ref _gpsConnectStatusColor, value);
        }

        /// <summary>
        /// GPS是否存在
        /// </summary>
        private bool _isGPSExsit = false;
        public bool IsGPSExsit
        {
            get => _isGPSExsit;
            set => SetProperty(ref _isGPSExsit, value);
        }

        /// <summary>
        /// 正在读取GPS信息中
        /// </summary>
        private bool _isGPSReading = false;
        public bool IsGPSReading
        {
            get => _isGPSReading;
            set => SetProperty(ref _isGPSReading, value);
        }

        //lora按钮
        private WSLoraState _loraState = new WSLoraState();
        public WSLoraState LoraState
        {
            get => _loraState;
            set
            {
                _loraState = value;
                // The whole object is replaced, and change is raised even when the same instance
                // is assigned again.
                RaisePropertyChanged(nameof(LoraState));
            }
        }

        /// <summary>
        /// GPS状态
        /// </summary>
        private WSGpsInfo _wsGpsModel = new WSGpsInfo();
        public WSGpsInfo WSGpsModel
        {
            get => _wsGpsModel;
            set
            {
                // The recorded fields are what LanguageChanged rebuilds this object from. They are
                // copied only when install or signal state differ from what is already recorded.
                if (value != null &&
                    (_isGPSModuleInstallRecord != value.IsGPSModuleInstall ||
                    _gPSSignalStateRecord != value.GPSSignalState))
                {
                    _isGPSModuleInstallRecord = value.IsGPSModuleInstall;
                    _gPSSignalStateRecord = value.GPSSignalState;
                }

                SetProperty(ref _wsGpsModel, value);
                if (value != null)
                {
                    // The color follows only whether a GPS module is installed, not the signal
                    // state.
                    GpsConnectStatusColor = value.IsGPSModuleInstall
                        ? ResourceDictionaryManager.GetResourceObj<SolidColorBrush>("SucessColor1")
                        : ResourceDictionaryManager.GetResourceObj<SolidColorBrush>("WarningColor1");
                }
            }
        }

        /// <summary>
        /// 同步播放下发命令
        /// </summary>
        public ICommand ApplySyncPlay => new DelegateCommand<object>(OnApplySyncPlay, arg => true);

        #endregion

        public void OnApplySyncPlay(object obj)
        {
            // Sends the current SyncPlay value to the device; the success or error message comes
            // from SetSyncPlay's callback.
            SetSyncPlay();
        }

        #region gps信息
        /// <summary>
        /// gps对象中读取GPS是否存在
        /// </summary>
        private bool IsGPSSupport()
        {
            // The pattern match yields false when the device or its capability set is missing.
            if (amt?.SFConfig is { } sfConfigInfo)
            {
                return sfConfigInfo.ConfigInfo.TimeControl.GPS;
            }

            return false;
        }


        /// <summary>
        /// 拉取GPS数据
        /// </summary>
        private void LoadGPSInfo()
        {
            IsGPSExsit = IsGPSSupport();
            if (!IsGPSExsit)
            {
                return;
            }

            // The reading flag is set before the request and cleared in GetGPSDataSync on both
            // success and failure.
            IsGPSReading = true;
            // Starts from an empty GPS model, so values from a previous device are not shown while
            // the new read is pending.
            WSGpsModel = new WSGpsInfo();

            // Started without awaiting, so init can finish while the GPS read and the subscription
            // continue in the background.
            GetGPSDataSync();
        }

        private async Task GetGPSDataSync()
        {
            // The subscription is made only after one successful read. A failed read leaves the
            // page without live GPS updates until the next init.
            if (IsGPSExsit && !await GetGPSInfo())
            {
                NLogHelper.LogError(LogModuleType.U3SDevice, $"[{amt?.Sn}] GetGPSInfo Failed");
                IsGPSReading = false;
                return;
            }

            NLogHelper.LogDebug(LogModuleType.U3SDevice, $"[{amt?.Sn}] GetGPSInfo Success");
            IsGPSReading = false;

            //订阅gps信息
            SubscribeGPSData();
        }

        /// <summary>
        /// 获取GPS状态
        /// </summary>
        private Task<bool> GetGPSInfo()
        {
            // The callback-based service call is turned into a Task so GetGPSDataSync can await
            // it. Each branch completes the source exactly once.
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
            NetWorkService.Instance.GetGPSInfo(result =>
            {
                if (result != null && result.IsSuccess && result.Data != null)
                {
                    NLogHelper.LogDebug(LogModuleType.U3SDevice,
                        $"[{amt?.Sn}] 回读GPS数据成功");
                    // The result goes through the WSGpsModel setter, which also records state for
                    // language changes and updates the status color.
                    WSGpsModel = result.Data;
                    tcs.SetResult(true);
                }
                else
                {
                    NLogHelper.LogError(LogModuleType.U3SDevice,
                        $"[{amt?.Sn}] 回读GPS数据失败");
                    tcs.SetResult(false);
                }
            });
            return tcs.Task;
        }

        /// <summary>
        /// 订阅 GPS 数据
        /// </summary>
        private void SubscribeGPSData()
        {
            IsGPSExsit = IsGPSSupport();
            if (!IsGPSExsit)
            {
                return;
            }
            // The handler is registered under the current SN and this class's tag.
            // _gpsSubscriptionSn is set afterwards, so UnsubscribeGpsWebSocket later removes this
            // same registration.
            WebSocketManager.Instance.RegisterTopicHandler(
                amt?.Sn,
                MessageTopic.monitor_gps_data,
                true,
                (topic, sn, data) =>
                {
                    // Messages for any other SN are ignored, for example when amt has switched to
                    // another device while the registration for the old one is still in place.
                    if (amt?.Sn != sn)
                    {
                        NLogHelper.LogDebug(LogModuleType.U3SDevice,
                            $"[{amt?.Sn}] 收到消息: GPS message DeviceModel.SN != sn");
                        return;
                    }

                    // Only the GPS topic is decoded; other topics reaching this handler are
                    // dropped without a log line.
                    if (topic == MessageTopic.monitor_gps_data.ToString())
                    {
                        // The payload bytes are UTF-8 JSON, a WSMessage envelope around a
                        // WSGpsInfo. A null envelope or null data is logged, and the current model
                        // stays as it was.
                        var payload = System.Text.Encoding.UTF8.GetString(data.ToArray());
                        NLogHelper.LogDebug(LogModuleType.U3SDevice,
                            $"[{amt?.Sn}] 收到消息: GPS message={payload}");

                        WSMessage<WSGpsInfo> message =
                            iJsonConvert.DeserializeObject<WSMessage<WSGpsInfo>>(payload);
                        if (message != null)
                        {
                            var wsGpsInfo = message.data;
                            if (wsGpsInfo != null)
                            {
                                WSGpsModel = wsGpsInfo;
                            }
                            else
                            {
                                NLogHelper.LogError(LogModuleType.U3SDevice,
                                    $"[{amt?.Sn}] GPS wsGpsInfo == null");
                            }
                        }
                        else
                        {
                            NLogHelper.LogError(LogModuleType.U3SDevice,
                                $"[{amt?.Sn}] GPS message == null");
                        }
                    }
                },
                GpsWebSocketTag);
            // Recorded after registering, so the next unsubscribe removes exactly this SN's
            // registration.
            _gpsSubscriptionSn = amt?.Sn;
        }

        #endregion

        #region NTP

        /// <summary>
        /// 默认NTP服务器
        /// </summary>
        private const string DEFAULT_NTP_SERVER = "time.service.example";

        /// <summary>
        /// NTP服务器列表
        /// </summary>
        private ObservableCollection<ComboBoxMenuItem> _ntpServerList;
        public ObservableCollection<ComboBoxMenuItem> NtpServerList
        {
            get => _ntpServerList;
            set => SetProperty(ref _ntpServerList, value);
        }

        /// <summary>
        /// 云服务器列表
        /// </summary>
        private List<ServerAddress> _cloudNtpServerList;
        public List<ServerAddress> CloudNtpServerList
        {
            get => _cloudNtpServerList;
            set => SetProperty(ref _cloudNtpServerList, value);
        }

        /// <summary>
        /// 当前选中NTP服务器
        /// </summary>
        private ComboBoxMenuItem _selectedNTPServer;

        public ComboBoxMenuItem SelectedNTPServer
        {
            get => _selectedNTPServer;
            set
            {
                SetProperty(ref _selectedNTPServer, value);
                CheckApplyEnabled();
                // A null selection leaves the record alone, so a list rebuild that briefly clears
                // the selection can still restore it by name.
                if (value != null)
                {
                    // The record keeps the whole item, but RefreshNTPServerList matches it against
                    // the rebuilt list by Name only.
                    if (value.Name != recordSelectedNtpServer?.Name)
                    {
                        recordSelectedNtpServer = value;
                    }
                }
            }
        }

        /// <summary>
        /// DST偏移
        /// </summary>
        private long _dstOffset;
        public long DSTOffset
        {
            get => _dstOffset;
            set => SetProperty(ref _dstOffset, value);
        }

        /// <summary>
        /// 回读时区
        /// </summary>
        private string _readbackTimeZone;
        public string ReadbackTimeZone
        {
            get => _readbackTimeZone;
            set => SetProperty(ref _readbackTimeZone, value);
        }

        /// <summary>
        /// 射频信息
        /// </summary>
        private RFManageInfo _rfManageInfo = new RFManageInfo();
        public RFManageInfo RFManageInfo
        {
            get => _rfManageInfo;
            set => SetProperty(ref _rfManageInfo, value);
        }

        /// <summary>
        /// Each command is created anew on every property read, and each runs its handler without a
        /// can-execute condition.
        /// </summary>
        public ICommand FailedReTry => new DelegateCommand<object>(OnRetryCommand, (arg) => true);

        public ICommand AddServerCommon => new DelegateCommand<object>(OnAddServerCommon, (arg) => true);

        public ICommand DeleteServerCommand => new DelegateCommand<object>(OnServesDeleted, arg => true);

        public ICommand DeleteServerAfterCommand => new DelegateCommand<object>(OnServesDeletedAfter, arg => true);

        public ICommand LoraSettingCommand => new DelegateCommand<object>(LoraSetting, arg => true);

        private void LoraSetting(object o)
        {
            Dictionary<string, object> param = new Dictionary<string, object>();
            // The detail view is chosen through this parameter dictionary; the view type and tab
            // index are passed as they stand.
            param.Add("ViewType", MonitorHomeSettingDetailsViewType.MonitorLoraSetting);

            param.Add("DisplayTab", 2);

            RouterManager.Instance.MonitorHomeSettingRouter?.NavigateTo(
                MonitorHomeSettingNavigationRouterName.MonitorHomeSettingDetailsView, param);
        }

        /// <summary>
        /// 删除NTP服务器
        /// </summary>
        /// <param name="parameter"></param>
        private void OnServesDeleted(object parameter)
        {
            if (parameter is ComboBoxMenuItem comboBoxMenu && amt != null)
            {
                // Items carrying a non-empty string in Data hold a device SN and are deleted as
                // MasterDeviceService entries; all others pass null as the service type.
                NTPServiceType? deviceSn = comboBoxMenu.Data is string dataStr && !string.IsNullOrEmpty(dataStr)
                    ? NTPServiceType.MasterDeviceService : null;

                // The delete is keyed on name, URL and user-defined flag. CanDelete is passed as
                // IsUserDefined, and RefreshNTPServerList fills both from the same IsUserDefined
                // value.
                new TimeManagerService(amt).DeletedServers(
                    new ServerAddress()
                    {
                        Name = comboBoxMenu.Name,
                        Url = comboBoxMenu.Value,
                        IsUserDefined = comboBoxMenu.CanDelete
                    }, (result) =>
                    {
                        if (result)
                        {
                            // Stored for OnServesDeletedAfter, which removes it from the dropdown
                            // and shows the success message.
                            deletedComboBoxMenuItem = comboBoxMenu;

                            // The cached merged list also drops this device's own entry. After
                            // that, SyncNtpBaseDeviceServerListAfterApply no longer finds a local
                            // server for this device.
                            var serviceAddress = originServerAddresses.FirstOrDefault(x => x.DeviceSN == amt?.Sn);
                            if (serviceAddress != null)
                            {
                                originServerAddresses.Remove(serviceAddress);
                            }
                        }
                        else
                        {
                            NLogHelper.LogInfo(LogModuleType.U3SDevice,
                                $"[{amt?.Sn}] 删除ntp服务器失败");
                        }
                    }, deviceSn);
            }
            else
            {
                NLogHelper.LogInfo(LogModuleType.U3SDevice, $"[{amt?.Sn}] 删除ntp服务器的其他场景");
            }
        }

        /// <summary>
        /// 删除ntp服务器
        /// </summary>
        /// <param name="obj"></param>
        private void OnServesDeletedAfter(object obj)
        {
            // Nothing is removed unless an earlier delete succeeded and stored its item.
            if (deletedComboBoxMenuItem == null)
            {
                return;
            }

            NtpServerList.Remove(deletedComboBoxMenuItem);

            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Common_DeleteSuccess"),
                ResultType.Success);
        }

        /// <summary>
        /// 添加服务器
        /// </summary>
        /// <param name="obj"></param>
        private void OnAddServerCommon(object obj)
        {
            if (amt == null) return;

            View.CloudServer.AddCustomServer view = new View.CloudServer.AddCustomServer();

            //传递列表数据
            var viewModel = ((AddServerViewModel)view.DataContext);
            // The dialog receives the names already in the dropdown.
            viewModel.AddressList = NtpServerList.Select(x => x.Name).ToList();

            // 将确认回调传递给视图模型

            viewModel.ConfirmCallback = (newAddress) =>
            {
                if (!string.IsNullOrEmpty(newAddress))
                {
                    // Added as a plain Service entry with no device SN, so after the refresh it
                    // appears as a custom, deletable item.
                    var customServer = new CustomServerEntity(newAddress, DateTime.Now, null, NTPServiceType.Service);
                    if (new TimeManagerService(amt).AddCustomServer(customServer))
                    {
                        view.Close();
                        // The dialog closes only on success; on failure it stays open and a
                        // message is shown.
                        RefreshNTPServerList();
                        //成功提示
                        ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Time_AddSuccess"),
                            ResultType.Success);
                    }
                    else
                    {
                        ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Time_AddFail"),
                            ResultType.Success);
                    }
                }
            };
            view.Show();
        }

        private async void OnRetryCommand(object obj)
        {
            // The loading state covers the whole reload, and init's result chooses between the
            // content and failure views.
            LoadType = LoadType.Loading;
            var success = await init();
            LoadType = success ? LoadType.Content : LoadType.Failed;
        }
        #endregion

        #region 命令 UI 加载 以及 NTP 服务自动开启

        /// <summary>
        /// 应用按钮是否可用
        /// </summary>
        private void CheckApplyEnabled()
        {
            // Checks run in this order: a running apply, then no sync source chosen, then the NTP
            // server requirement. The first rule that fails disables Apply.
            if (IsApplying)
            {
                IsApplyEnabled = false;
                return;
            }

            //没有选中任何对时方式
            if (!IsRadioNtpChecked && !IsRadioGPSChecked && !IsRadioLoraChecked && !IsRadioHandChecked)
            {
                IsApplyEnabled = false;
                return;
            }

            //当选中或者原始校正时间是ntp时
            if (CorrectTimeType == CorrectTimeTypeEnum.NTP || IsRadioNtpChecked)
            {
                //ntp 服务器
                if (SelectedNTPServer == null)
                {
                    IsApplyEnabled = false;
                    return;
                }
            }

            // For example, with the Manual radio on, CorrectTimeType still NTP from readback, and
            // no server selected, Apply stays disabled until a server is chosen or CorrectTimeType
            // changes.
            IsApplyEnabled = true;
        }

        public async Task<bool> init()
        {
            // Without a device the page shows the device error, and the false result sends
            // LoadType to Failed.
            if (amt == null)
            {
                NLogHelper.LogInfo(LogModuleType.U3SDevice, $"ScreenCtrlTimeSettingViewMode 加载失败");

                ErrMsg = ResourceDictionaryManager.GetResource("Time_DeviceError");
                return false;
            }
            // Any GPS handler from the previous device is removed before anything is read for the
            // new one.
            UnsubscribeGpsWebSocket();
            // A new list instance, so RefreshNTPServerList fills an empty collection for this
            // device.
            NtpServerList = new ObservableCollection<ComboBoxMenuItem>();

            // Capability flags must be set before the support check below and before
            // getDeviceInfo, which reads sfConfigItem.
            initSFConfig();
            if (!IsSupportTimeCtr)
            {
                ErrMsg = ResourceDictionaryManager.GetResource("Time_DeviceUnSupport");
                return false;
            }

            // Fresh result objects reset the read-complete flags, so OnGetCorrectInfoSuccess
            // treats the next config read as the first one and sets up selections again.
            _readResult = new ReadResult();
            _setResult = new SetResult();

            await getDeviceInfo();

            // After all reads, a primary flag that is on hides the Lora sync option. With neither
            // on, the base toggle is forced closed to match the read state.
            if (OpenNTPPrimaryTimeService || OpenLoraPrimaryTimeService)
            {
                IsDisplayLora = false;
            }
            else
            {
                TimeBaseDeviceOpen = false;
            }

            return true;
        }


        /// <summary>
        /// 加载设备能力集和时间信息
        /// </summary>
        private async Task getDeviceInfo()
        {
            // The server list is built before the sync config is read, so OnGetCorrectInfoSuccess
            // can look up the device's configured server in it.
            RefreshNTPServerList();

            //校对时信息
            await GetTimeInfo();

            // 是否支持 gps
            IsSupportGPS = sfConfigItem.TimeControl.GPS;

            //射频
            await GetRFInfo();

            //读取GPS连接状态
            LoadGPSInfo();
        }

        private async Task GetRFInfo()
        {
            // RF info is read only when RF management and Lora info are both supported. Otherwise
            // the RF part of the read is marked complete and successful without a request.
            NLogHelper.LogInfo(LogModuleType.U3SDevice, $"[{amt?.Sn}] TimeManager 回读RF");
            //支持射频
            if (IsSupportRadioFrequency && _isSupportLora)
            {
                var tcs = new TaskCompletionSource();
                // Both callbacks complete the source, so the await below resumes after success and
                // after error alike.
                new TimeManagerService(amt).GetRFInfo(
                    async result =>
                    {
                        onGetRFSuccess(result);
                        tcs.SetResult();
                    },
                    code =>
                    {
                        _readResult.IsReadSuccess = false;
                        NLogHelper.LogInfo(LogModuleType.U3SDevice, $"[{amt?.Sn}] TimeManager 回读RF onGetRFError");
                        ParseResultCodeToDetails((int)code);
                        tcs.SetResult();
                    });
                await tcs.Task;
            }
            else
            {
                // With no RF support there is nothing to read, so this part counts as done.
                _readResult.IsReadRFComplete = true;
                _readResult.IsReadSuccess = true;
            }

            // 回扫射频模块是否存在
            await GetIsLoraSupport();
        }

        /// <summary>
        /// 获取是否存在lora 模块
        /// </summary>
        private Task GetIsLoraSupport()
        {
            // Lora module presence is checked after the RF step in both branches. It sets
            // IsRfExpanded, which also refreshes its text, and the Lora status color.
            var tcs = new TaskCompletionSource();
            ExternalDeviceService.Instance.IsSupportLora((support) =>
            {
                if (!support)
                {
                    NLogHelper.LogInfo(LogModuleType.U3SDevice, $"[{amt?.Sn}] Lora NotExist");
                    IsRfExpanded = false;
                    LoarConnectStatusColor = ResourceDictionaryManager.GetResourceObj<SolidColorBrush>("WarningColor1");
                }
                else
                {
                    NLogHelper.LogInfo(LogModuleType.U3SDevice, $"[{amt?.Sn}] Lora Exist");
                    IsRfExpanded = true;
                    LoarConnectStatusColor = ResourceDictionaryManager.GetResourceObj<SolidColorBrush>("SucessColor1");
                }

                tcs.SetResult();
            });
            return tcs.Task;
        }

        /// <summary>
        /// 回读信息
        /// </summary>
        private async Task GetTimeInfo()
        {
            // 先加载时区信息
            LoadTimeZone(amt?.Platform ?? string.Empty);

            // 获取终端时区和时间
            await GetTerminalTime();

            // 获取校对方式
            await GetCorrectTimeMode();

            // 获取ntp服务状态
            var tcs = new TaskCompletionSource();
            // Zone list first, because SetCurrentTime looks up the reported zone in it. Terminal
            // time before the sync config, so SetSyncInfo has a selected zone to format the last
            // sync time with. NTP service state last, because OnGetNtpServiceInfoSuccess overrides
            // the Lora primary flag set by the config read and then captures the baseline.
            new TimeManagerService(amt).GetNTPServiceInfo(
                config =>
                {
                    OnGetNtpServiceInfoSuccess(config);
                    tcs.SetResult();
                },
                code =>
                {
                    OnGetNtpServiceFailed(code);
                    tcs.SetResult();
                });
            await tcs.Task;
        }

        /// <summary>
        /// 初始化支持功能
        /// </summary>
        private void initSFConfig()
        {
            // A missing device or capability set marks time control as unsupported, which makes
            // init stop with the unsupported message.
            sfConfigItem = amt?.SFConfig?.ConfigInfo;
            if (sfConfigItem != null)
            {
                NLogHelper.LogDebug(LogModuleType.U3SDevice,
                    $"TimeManager 获取能力集 {iJsonConvert.SerializeObject(sfConfigItem)}");
                // 获取是否支持ntp 服务
                NTPService = sfConfigItem.TimeControl.NTPServer;
                //支持同步播放
                IsSupportSyncPlay = sfConfigItem.SyncPlay;
                IsSupportTimeCtr = sfConfigItem.TimeControl.IsSupport;
                IsSupportLora = sfConfigItem.RadioFrequencyManage.IsSupportLoraInfo; // 是否支持lora信息
                // Lora is shown both as a sync option and as a primary toggle only when the
                // time-control Lora flag and Lora info support are both set.
                IsDisplayPrimaryLora = IsDisplayLora = sfConfigItem.TimeControl.Lora && IsSupportLora; // 是否支持Lora 选项展示
                IsSupportRadioFrequency = sfConfigItem.RadioFrequencyManage.IsSupport;
                NLogHelper.LogDebug(LogModuleType.U3SDevice, $"[{amt?.Sn}] 是否支持同步播放: {IsSupportSyncPlay}");
                if (IsSupportSyncPlay)
                {
                    // The read starts without awaiting, and SyncPlay updates when the callback
                    // arrives.
                    GetSyncPlay();
                }

                // The base-device toggle is offered when either the NTP service or the Lora option
                // is available.
                IsSupportSetBaseDevice = NTPService || IsDisplayLora;
            }
            else
            {
                IsSupportTimeCtr = false;
            }
        }

        /// <summary>
        /// 获取同步播放
        /// </summary>
        private void GetSyncPlay()
        {
            PlayControlService.Instance.GetSyncPlay((result) =>
            {
                if (result != null && result.IsSuccess)
                {
                    NLogHelper.LogDebug(LogModuleType.U3SDevice, $"[{amt?.Sn}] 获取同步播放成功");
                    // On a failed read the switch shows off.
                    SyncPlay = result.Data.enable;
                }
                else
                {
                    NLogHelper.LogDebug(LogModuleType.U3SDevice, $"[{amt?.Sn}] 获取同步播放失败");
                    SyncPlay = false;
                }
            });
        }

        /// <summary>
        /// 设置同步播放
        /// </summary>
        private void SetSyncPlay()
        {
            PlayControlService.Instance.SetSyncPlay(SyncPlay, (result) =>
            {
                if (result != null && result.IsSuccess)
                {
                    NLogHelper.LogDebug(LogModuleType.U3SDevice, $"[{amt?.Sn}] 设置同步播放成功");
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Debug_SetSuccessTip"),
                        ResultType.Success);
                }
                else
                {
                    NLogHelper.LogDebug(LogModuleType.U3SDevice, $"[{amt?.Sn}] 设置同步播放失败");
                    // -1004 gets the timeout message, as in ParseResultCodeToDetails; every other
                    // failure, including a null result, shows the generic error-code message.
                    if (result?.Code == -1004)
                    {
                        ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("ScreenCtl_SetErrorTimeout"), ResultType.Error);
                    }
                    else
                    {
                        ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("ScreenCtl_SetReturnErrorCode"),
                            ResultType.Error);
                    }
                }
            });
        }

        /// <summary>
        /// 探测是否有网络模块
        /// </summary>
        /// <returns></returns>
        private Task HasNetModule()
        {
            NLogHelper.LogInfo(LogModuleType.U3SDevice, $"[{amt?.Sn}] HasNetModule 检测是否存在网络模块");
            var tcs = new TaskCompletionSource();
            // When a network module exists, GPS support is refined from its module type. Without
            // one, GPS support falls back to the capability flag alone.
            new TimeManagerService(amt).GetHardwareExisted(async (result) =>
            {
                if (result.IsExisted) // 支持网络 + 升级下模块信息
                {
                    IsHardwareExist = true;
                    await GetMobileNetInfo();
                    tcs.SetResult();
                }
                else
                {
                    // 如果没有升级模块 还是设备配置的GPS
                    IsSupportGPS = sfConfigItem.TimeControl.GPS;
                    // 无网络模块
                    IsHardwareExist = false;
                    tcs.SetResult();
                }
            }, code =>
            {
                IsHardwareExist = false;
                ParseResultCodeToDetails(code);
                tcs.SetResult();
            });
            return tcs.Task;
        }

        /// <summary>
        /// 升级模块信息
        /// </summary>
        /// <returns></returns>
        private Task GetMobileNetInfo()
        {
            //SupportedMobileModuleType 获取 4G设备类型
            var moduleTypeList = GetSupportedMobileModuleTypeList();

            NLogHelper.LogInfo(LogModuleType.U3SDevice, $"[{amt?.Sn}] GetMobileNetInfo ModuleType");
            var tcs = new TaskCompletionSource();
            new TimeManagerService(amt).GetMobileNetInfo((modeState) =>
                {
                    // A null module type is treated as an offline device: GPS is unavailable and
                    // the NTP radio is selected instead.
                    if (modeState.ModuleType == null) //设备离线
                    {
                        IsSupportGPS = false;
                        IsRadioNtpChecked = true;
                    }
                    else
                    {
                        // GPS needs both the capability flag and a module type found in the
                        // supported list, compared in lower case. For example, a type reported in
                        // upper case still matches its lower-case list entry; when it does not
                        // match, the NTP radio is selected.
                        IsSupportGPS = sfConfigItem.TimeControl.GPS && moduleTypeList.Contains(modeState.ModuleType.ToLower());
                        if (IsSupportGPS != true)
                        {
                            IsRadioNtpChecked = true;
                        }
                    }

                    tcs.SetResult();
                },
                (code) =>
                {
                    IsSupportGPS = false;
                    NLogHelper.LogInfo(LogModuleType.U3SDevice, $"[{amt?.Sn}] GetMobileNetInfo ModuleType ERR");
                    ParseResultCodeToDetails((int)code);
                    tcs.SetResult();
                });
            return tcs.Task;
        }

        /// <summary>
        /// 获取支持的4G设备模块类型
        /// </summary>
        private List<string> GetSupportedMobileModuleTypeList()
        {
            // 从SharePreference获取SupportedMobileModuleType
            var supportedTypes = SharePreference
                .GetInstance("EvtavoSharePreference.json").GetValue("SupportedMobileModuleType");

            // 已知的4G模块类型
            var knownModuleTypes = new List<string>
            {
                "ec20f",
                "ec200s",
                "eg25",
                "mc660-cn"
            };

            // 如果有额外支持的类型，添加到已知类型中
            if (!string.IsNullOrEmpty(supportedTypes))
            {
                // Extra types come from a comma-separated preference value and are lower-cased.
                // Distinct then removes any already in the built-in list.
                var additionalTypes = supportedTypes.Split(',');
                foreach (var type in additionalTypes)
                {
                    knownModuleTypes.Add(type.ToLower());
                }
            }

            return knownModuleTypes.Distinct().ToList();
        }

        #region 锁死射频id
        private void onGetRFSuccess(RFManageInfo _rfManageInfo)
        {
            NLogHelper.LogDebug(LogModuleType.U3SDevice,
                      $"[{amt?.Sn}] TimeManager 回读RF onGetRFSuccess {iJsonConvert.SerializeObject(_rfManageInfo)}");
            RFManageInfo = _rfManageInfo;
            // LastMessageTime is in Unix milliseconds. Zero means no Lora message has been
            // received, so the label, color and icon all show the not-synced state.
            var lastMessageTime =
                DateTimeOffset.FromUnixTimeMilliseconds(_rfManageInfo.SyncStatus.LastMessageTime).LocalDateTime;
            LastLoraSyncTime = _rfManageInfo.SyncStatus.LastMessageTime != 0
                ? ResourceDictionaryManager.GetResource("External_SignalRecvTime") +
                  lastMessageTime.ToString("yyyy-MM-dd HH:mm:ss")
                : ResourceDictionaryManager.GetResource("Time_SyncErr");
            LastLoraColor = _rfManageInfo.SyncStatus.LastMessageTime != 0
                ? ResourceDictionaryManager.GetResourceObj<SolidColorBrush>("SucessColor1")
                : ResourceDictionaryManager.GetResourceObj<SolidColorBrush>("WarningColor1");
            SyncLoraIcon = _rfManageInfo.SyncStatus.LastMessageTime != 0
                ? ResourceDictionaryManager.GetResourceObj<ImageSource>("TimeSyncOkDrawingImage")
                : ResourceDictionaryManager.GetResourceObj<ImageSource>("TimeSyncErrDrawingImage");

            // Marks the RF part of the read as finished.
            _readResult.IsReadRFComplete = true;
        }
        #endregion


        private void RefreshNTPServerList()
        {
            if (amt == null)
            {
                return;
            }

            // Two reads: the locally stored servers and the cloud servers.
            var server = new TimeManagerService(amt).GetServerListFromDB();
            var serverList = new TimeManagerService(amt).GetCloudServerAddr();
            var localCountBeforeMerge = server?.Count ?? 0;
            var cloudCount = serverList?.Count ?? 0;

            // 缓存云ntp
            CloudNtpServerList = serverList;
            if (serverList != null)
            {
                // 云服务器插入到列表前面
                foreach (var cloudServer in serverList)
                {
                    // Inserting each at index 0 puts cloud servers ahead of local ones in reverse
                    // order. For example, cloud A and B over local L gives B, A, L. If the local
                    // list is null, nothing is merged.
                    server?.Insert(0, cloudServer);
                }
            }
            else if (server != null)
            {
                // 无云服务器时补充默认服务器
                if (!server.Any(x => x.Url == DEFAULT_NTP_SERVER))
                {
                    // Only when there is no cloud list is the built-in default server added at the
                    // front, and only if no local entry already has that URL.
                    server.Insert(0, new ServerAddress
                    {
                        Name = DEFAULT_NTP_SERVER,
                        Url = DEFAULT_NTP_SERVER,
                        IsUserDefined = false
                    });
                }
            }

            // Invoke is synchronous, so the list and the selection are updated before this method
            // returns.
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (server != null)
                {
                    // 保存服务器地址
                    originServerAddresses = server;

                    NtpServerList.Clear();
                    server.ForEach(x =>
                    {
                        // This device's own entry stays in originServerAddresses but is left out
                        // of the dropdown, so a terminal is not offered itself as NTP server.
                        if (x.DeviceSN != amt.Sn)
                        {
                            NtpServerList.Add(new ComboBoxMenuItem
                            {
                                Name = x.Name,
                                Value = x.Url,
                                Data = x.DeviceSN,
                                IsCustom = x.IsUserDefined,
                                CanEdit = false,
                                CanDelete = x.IsUserDefined
                            });
                        }
                    });
                }

                // The device's configured server gets its resolved display name and is re-added if
                // the rebuild dropped it.
                RefreshDeviceNtpServiceDisplayName(deviceNTPService);

                // 确保设备NTP服务器在列表中
                if (deviceNTPService != null)
                {
                    var item = NtpServerList.FirstOrDefault(x => x.Value == deviceNTPService.Value);
                    if (item == null)
                    {
                        NtpServerList.Add(deviceNTPService);
                    }
                }

                // 设置当前选择的NTP服务器
                SelectedNTPServer = recordSelectedNtpServer is not null
                    ? NtpServerList.FirstOrDefault(x => x.Name == recordSelectedNtpServer?.Name)
                    : NtpServerList.FirstOrDefault();

                NLogHelper.LogInfo(LogModuleType.U3SDevice,
                    $"[{amt.Sn}] RefreshNTPServerList localBeforeMerge={localCountBeforeMerge}, cloudCount={cloudCount}, mergedCount={server?.Count ?? 0}, finalDropdownCount={NtpServerList.Count}, selectedValue={SelectedNTPServer?.Value}, selectedSn={SelectedNTPServer?.Data}");
            });
        }

        /// <summary>
        /// 将回读到的设备 NTP 服务名称与下拉框中的 Value 对齐（通过已知 peerDevice SN 反查台账），避免 NTP 服务数据库名称与列表不一致。
        /// </summary>
        private void RefreshDeviceNtpServiceDisplayName(ComboBoxMenuItem deviceNTPService)
        {
            if (deviceNTPService == null)
            {
                return;
            }

            // The name is resolved from the peer SN in Data and the URL in Value, so it agrees
            // with the names the dropdown uses for that peer.
            deviceNTPService.Name =
                TimeManagerService.ResolveNtpPeerDisplayName(deviceNTPService.Data?.ToString(), deviceNTPService.Value ?? "");
        }

        private void LoadTimeZone(string plateform)
        {
            // Runs on the UI dispatcher because TimeZoneList is bound to the view.
            Application.Current.Dispatcher.Invoke(() =>
            {
                // 清空时区列表
                TimeZoneList.Clear();
                // 读取内置json配置时区信息
                _originalTimeZoneList =
                    TimeZoneTool.GetTimeZoneList(
                        TimeZoneTool.GetDeviceTimeZoneType(plateform), amt?.SFConfig?.ConfigInfo.TimeControl.UnifiedTimeZoneV1 == true);

                // Maps the app language code to the property of the zone record that holds names
                // in that language.
                var culture = new Dictionary<string, string>
                {
                    { "ZH", "ChineseName" }, { "TW", "TWName" }, { "JP", "JPName" }, { "ES", "ESName" },
                    { "FR", "FRName" }, { "KO", "KRName" },
                    { "EN", "ENName" }, { "AR", "ArabicName" }, { "IT", "ItalianName" }, { "PT", "PTName" },
                    { "DE", "DEName" },
                    { "TR", "TRName" }
                };
                // 添加时区
                foreach (var customeTimeZone in _originalTimeZoneList)
                {
                    // Languages missing from the map read TimeZoneID instead. A missing property
                    // or a null value also falls back to the id.
                    var propertyName = culture.TryGetValue(CommonAppConfig.AppCurrentLanguage.ToString(), out var name)
                        ? name
                        : "TimeZoneID";
                    var localTimeZoneName = (string)customeTimeZone.GetType().GetProperty(propertyName)
                        ?.GetValue(customeTimeZone) ?? customeTimeZone.TimeZoneID;

                    // The display name is the offset text followed by the localized name; Id stays
                    // the zone id used for every lookup and conversion.
                    TimeZoneList.Add(new TimeZoneForUI
                    {
                        Id = customeTimeZone.TimeZoneID,
                        Name = $"({customeTimeZone.UTCOffset}) {localTimeZoneName}",
                        Gmt = customeTimeZone.Offset
                    });
                }
            });
        }

        /// <summary>
        /// Last successful sync time, in Unix milliseconds, held back when SetSyncInfo had no
        /// selected zone to format it with. SetCurrentTime formats and clears it on its next run.
        /// </summary>
        private long? _lastMessageTime;

        private Task GetTerminalTime()
        {
            // The ticker is stopped while the device time is read, so ticks do not advance the old
            // time during the readback. OnGetTerminalTimeSuccess restarts it.
            timer?.Stop();
            var tcs = new TaskCompletionSource();
            NLogHelper.LogDebug(LogModuleType.U3SDevice,
                $"[{amt?.Sn}] GetTerminalTime 异步获取终端时区和时间");
            // Both callbacks complete the task, so a failed read still lets init continue with the
            // next step.
            new TimeManagerService(amt).GetZone(timeZone =>
            {
                OnGetTerminalTimeSuccess(timeZone);
                tcs.SetResult();
            }, code =>
            {
                OnGetTerminalTimeFailed(code);
                tcs.SetResult();
            });
            return tcs.Task;
        }

        private Task GetCorrectTimeMode()
        {
            // Only logged-in online devices are asked. Otherwise the sync config and its labels
            // keep their current values and the call completes at once.
            if (amt is { Status: DeviceStatus.OnlineLogged })
            {
                _isLoadingCorrectTimeMode = true;
                // A deferred sync time from an earlier read is dropped before the new read starts.
                _lastMessageTime = null;
                NLogHelper.LogDebug(LogModuleType.U3SDevice,
                    $"[{amt?.Sn}] GetCorrectTimeInfo 异步获取终端对时信息");
                var tcs = new TaskCompletionSource();
                new TimeManagerService(amt).GetCorrectTimeInfo(async config =>
                {
                    await OnGetCorrectInfoSuccess(config);
                    tcs.SetResult();
                }, code =>
                {
                    OnGetCorrectInfoFailed(code);
                    tcs.SetResult();
                });
                return tcs.Task;
            }

            NLogHelper.LogDebug(LogModuleType.U3SDevice,
                $"[{amt?.Sn}] GetCorrectTimeInfo 设备不在线，不获取对时信息");

            return Task.CompletedTask;
        }

        private void OnGetNtpServiceFailed(int obj)
        {
            // A failed read counts as not being an NTP primary. The baseline is still captured, so
            // later change detection has something to compare against.
            _readResult.IsReadSuccess = false;
            _readResult.ErrorInfo = "";
            OpenNTPPrimaryTimeService = false;
            CaptureBaseDeviceOriginState();
        }

        private void OnGetNtpServiceInfoSuccess(NTPServiceInfo service)
        {
            // The NTP primary takes precedence over the Lora primary, which the sync config read
            // just before may have switched on.
            OpenNTPPrimaryTimeService = service.Enable;
            if (OpenNTPPrimaryTimeService)
            {
                OpenLoraPrimaryTimeService = false;
            }

            CaptureBaseDeviceOriginState();
        }

        /// <summary>
        /// 记录 NtpService + 本机 Lora/NTP 基准组开关 的初始勾选状态，用于 Apply 时与界面是否变化对比。
        /// </summary>
        private void CaptureBaseDeviceOriginState()
        {
            // Called after both the sync config and the NTP service have been read, so the
            // baseline holds the device's state before any user edit.
            _originTimeBaseDeviceOpen = TimeBaseDeviceOpen;
            _originOpenNtpPrimaryTimeService = OpenNTPPrimaryTimeService;
            _hasOriginBaseDeviceState = true;
        }

        private void OnGetCorrectInfoFailed(int obj)
        {
            _isLoadingCorrectTimeMode = false;
            // A failed read shows the not-received status text with warning styling.
            SyncIcon = ResourceDictionaryManager.GetResourceObj<ImageSource>("TimeSyncErrDrawingImage");
            SyncTimeColor = ResourceDictionaryManager.GetResourceObj<SolidColorBrush>("WarningColor1");
            lastSyncTime = ResourceDictionaryManager.GetResource("Time_TimeCheckStatusNoReceive");
            _readResult.IsReadSuccess = false;
            _readResult.ErrorInfo = "";
            ParseResultCodeToDetails(obj);
        }

        /// <summary>
        /// 获取到校对方式信息后进行处理
        /// </summary>
        private Task OnGetCorrectInfoSuccess(CorrectTimeConfig obj)
        {
            var tcs = new TaskCompletionSource();
            _isLoadingCorrectTimeMode = false;
            var config = obj as CorrectTimeConfig;
            // Selection and sync-type setup run once per init, because init recreates _readResult.
            // Later timer polls only refresh the sync status below.
            if (!_readResult.IsReadConfigComplete)
            {
                // 可能ntp服务器初始化出错，重新刷新
                if (NtpServerList.Count == 0) RefreshNTPServerList();

                // 设备配置当前选择的NTP服务器，若不存在，插入到NTP服务器列表中
                if (!string.IsNullOrEmpty(config.Ntp.Server))
                {
                    // A match needs both URL and peer SN, so the same address served by different
                    // devices counts as different entries; a null Data compares as empty text.
                    var exist = NtpServerList.FirstOrDefault(x => x.Value == config.Ntp.Server && ((x.Data)?.ToString() ?? string.Empty) == config.Ntp.NtpDeviceSN);
                    if (exist == null)
                    {
                        exist = new ComboBoxMenuItem
                        {
                            CanDelete = false,
                            Data = config.Ntp.NtpDeviceSN,
                            Name = TimeManagerService.ResolveNtpPeerDisplayName(config.Ntp.NtpDeviceSN, config.Ntp.Server),
                            Value = config.Ntp.Server,
                            IsCustom = false
                        };
                        NtpServerList.Add(exist);
                        SelectedNTPServer = exist;
                        // Remembered so RefreshNTPServerList keeps this entry after later
                        // rebuilds.
                        deviceNTPService = exist;
                    }
                }

                // 设置选中的服务器
                SelectedNTPServer = NtpServerList.FirstOrDefault(x => x.Value == config.Ntp.Server && ((x.Data)?.ToString() ?? string.Empty) == config.Ntp.NtpDeviceSN) ?? NtpServerList[0];

                _readResult.IsReadConfigComplete = true;
                UpdateCorrectType(config);

                // Equivalent to: IsDisplayLora is on and the read Lora config is enabled in MASTER
                // mode. A null Lora config yields false.
                OpenLoraPrimaryTimeService = !(!IsDisplayLora || config.Lora is not
                    { Enable: true, Mode: ModeType.MASTER });
            }

            // Sync status labels are refreshed on every read, including the timer's five-tick
            // polls.
            updateCorrectTime(config);
            tcs.SetResult();
            return tcs.Task;
        }

        private void UpdateCorrectType(CorrectTimeConfig config)
        {
            // Order of precedence: sync disabled means manual, then GPS, then NTP, then Lora when
            // Lora is supported. Anything else falls back to manual.
            if (config.Enabled != true)
            {
                CorrectTimeType = CorrectTimeTypeEnum.Manual;
                IsRadioHandChecked = true;
                return;
            }

            if (config.Gps.Enable)
            {
                CorrectTimeType = CorrectTimeTypeEnum.GPS;
                IsRadioGPSChecked = true;
                return;
            }

            if (config.Ntp.Enable)
            {
                CorrectTimeType = CorrectTimeTypeEnum.NTP;
                IsRadioNtpChecked = true;
                return;
            }

            if (config.Lora.Enable && IsSupportLora)
            {
                CorrectTimeType = CorrectTimeTypeEnum.Lora;
                // A Lora master acts as a primary, not as a sync source. The radio then shows NTP
                // if NTP or GPS was already checked, otherwise manual. A Lora slave selects the
                // Lora radio.
                if (config.Lora.Mode == ModeType.MASTER)
                {
                    if (!IsRadioNtpChecked && !IsRadioGPSChecked)
                    {
                        IsRadioHandChecked = true;
                    }
                    else
                    {
                        IsRadioNtpChecked = true;
                    }
                }
                else
                {
                    IsRadioLoraChecked = true;
                }

                return;
            }

            CorrectTimeType = CorrectTimeTypeEnum.Manual;
            IsRadioHandChecked = true;
        }

        private void updateCorrectTime(CorrectTimeConfig config)
        {
            // Same precedence as UpdateCorrectType. SetSyncInfo fills the shared icon, color and
            // text, which are then copied to the channel that is enabled.
            if (config.Gps.Enable)
            {
                SetSyncInfo(config.Gps.SyncStatus?.Status == 1, config.Gps.SyncStatus?.LastMessageTime);
                LastGPSSyncTime = lastSyncTime;
                SyncGpsIcon = SyncIcon;
                LastGPSColor = SyncTimeColor;
            }
            else if (config.Ntp.Enable)
            {
                SetSyncInfo(config.Ntp.SyncStatus?.Status == 1, config.Ntp.SyncStatus?.LastMessageTime);
                SyncNTPIcon = SyncIcon;
                LastNTPSyncTime = lastSyncTime;
                LastNtpColor = SyncTimeColor;
            }
            else if (config.Lora.Enable)
            {
                SetSyncInfo(config.Lora.SyncStatus?.Status == 1, config.Lora.SyncStatus?.LastMessageTime);
                SyncLoraIcon = SyncIcon;
                LastLoraSyncTime = lastSyncTime;
                LastLoraColor = SyncTimeColor;
            }
            else
            {
                // With no source enabled only the shared fields change, and the per-channel labels
                // keep their values.
                SetSyncInfo(false, null);
            }
        }

        /// <summary>
        /// 是否展示同步结果
        /// </summary>
        /// <param name="isSyncOk">同步状态</param>
        /// <param name="lastMessageTime"></param>
        private void SetSyncInfo(bool isSyncOk, long? lastMessageTime)
        {
            // Callers pass true when the channel's sync status equals 1.
            if (isSyncOk) // 已同步
            {
                SyncIcon = ResourceDictionaryManager.GetResourceObj<ImageSource>("TimeSyncOkDrawingImage");
                SyncTimeColor = ResourceDictionaryManager.GetResourceObj<SolidColorBrush>("SucessColor1");
                if (null != lastMessageTime)
                {
                    if (SelectedTimeZone != null)
                    {
                        // 转换时间展示 
                        _lastMessageTime = null;
                        // Milliseconds become seconds in ConvertIntDateTime, then the selected
                        // zone's current offset is added, giving the wall time shown after the OK
                        // text.
                        DateTime? now = ConvertIntDateTime(lastMessageTime.Value.ToString());
                        now = AddZoneOffsetTime(now, GetSelectedTimeZoneOffset());
                        lastSyncTime =
                            $"{ResourceDictionaryManager.GetResource("Time_SyncOK")}{now}";
                    }
                    else
                    {
                        // Without a selected zone the time is deferred, and SetCurrentTime shows
                        // it later.
                        _lastMessageTime = lastMessageTime;
                    }
                }
                else
                {
                    // Synced without a time is shown the same way as a failure.
                    SyncIcon = ResourceDictionaryManager.GetResourceObj<ImageSource>("TimeSyncErrDrawingImage");
                    SyncTimeColor = ResourceDictionaryManager.GetResourceObj<SolidColorBrush>("WarningColor1");

                    lastSyncTime = ResourceDictionaryManager.GetResource("Time_SyncErr");
                    // The key for the checked radio's channel is recorded, so LanguageChanged
                    // re-translates that label.
                    if (IsRadioNtpChecked)
                    {
                        lastNTpSyncTimeRecord = "Time_SyncErr";
                    }
                    else if (IsRadioLoraChecked)
                    {
                        lastLoraSyncTimeRecord = "Time_SyncErr";
                    }
                    else if (IsRadioGPSChecked)
                    {
                        lastGpsSyncTimeRecord = "Time_SyncErr";
                    }
                }
            }
            else // 对时失败
            {
                SyncIcon = ResourceDictionaryManager.GetResourceObj<ImageSource>("TimeSyncErrDrawingImage");
                SyncTimeColor = ResourceDictionaryManager.GetResourceObj<SolidColorBrush>("WarningColor1");
                lastSyncTime = ResourceDictionaryManager.GetResource("Time_SyncErr");
                if (IsRadioNtpChecked)
                {
                    lastNTpSyncTimeRecord = "Time_SyncErr";
                }
                else if (IsRadioLoraChecked)
                {
                    lastLoraSyncTimeRecord = "Time_SyncErr";
                }
                else if (IsRadioGPSChecked)
                {
                    lastGpsSyncTimeRecord = "Time_SyncErr";
                }
            }
        }

        /// <summary>
        /// 根据时区计算结果
        /// </summary>
        /// <param name="datetime"></param>
        /// <returns></returns>
        private DateTime? CalcTimeString(DateTime? datetime = null)
        {
            // No selected zone gives null, and the zone setter then shows empty date and time.
            if (SelectedTimeZone == null) return null;

            // The default is the PC's UTC clock; adding the zone's current offset gives the wall
            // time there.
            var dt = datetime ?? DateTime.UtcNow;
            // 获取GMT偏移量，格式为 "GMT+HH:mm"
            string gmtOffset = GetSelectedTimeZoneOffset().Substring(3);

            // 解析GMT偏移量
            var offsetHours = double.Parse(gmtOffset.Substring(1, 2));
            // For the text "UTC+05:30", Substring(3) gives "+05:30", hours "05" and minutes "30",
            // so 5.5 hours; a leading minus makes it negative.
            var offsetMinutes = double.Parse(gmtOffset.Substring(4, 2));
            offsetHours += (offsetMinutes / 60);
            if (gmtOffset[0].ToString() == "-")
            {
                offsetHours *= -1;
            }
            // 增加GMT偏移量
            dt = dt.AddHours(offsetHours);

            // 返回格式化后的时间字符串
            return dt;
        }

        private DateTime? AddZoneOffsetTime(DateTime? now, string offset)
        {
            // 获取GMT偏移量，格式为 "GMT+HH:mm"
            if (SelectedTimeZone != null)
            {
                // Same parse as CalcTimeString but with the offset passed in. It returns null when
                // no zone is selected, even if a time was given.
                string gmtOffset = offset.Substring(3);

                // 解析GMT偏移量
                var offsetHours = double.Parse(gmtOffset.Substring(1, 2));
                var offsetMinutes = double.Parse(gmtOffset.Substring(4, 2));
                offsetHours += (offsetMinutes / 60);
                if (gmtOffset[0].ToString() == "-")
                {
                    offsetHours *= -1;
                }

                now = now?.AddHours(offsetHours);
                return now;
            }

            return null;
        }

        private static DateTime ConvertIntDateTime(string stamp)
        {
            // Drops the last three characters to turn milliseconds into seconds. For example,
            // "1700000000123" becomes 1700000000; the sub-second part is cut off, not rounded. The
            // stamp must be longer than three characters.
            stamp = stamp.Substring(0, stamp.Length - 3);
            var utcTimeStamp = CustomConvert.ToDouble(stamp);
            var dateTimeStart = new DateTime(1970, 1, 1);
            // The result has unspecified kind and holds UTC; callers add a zone offset to get wall
            // time.
            return dateTimeStart.AddSeconds(utcTimeStamp);
        }

        private void OnGetTerminalTimeFailed(int arg2)
        {
            // The time read counts as complete even on failure, so the read result is not left
            // pending.
            ParseResultCodeToDetails(arg2);
            _readResult.IsReadTimeComplete = true;
            _readResult.IsReadSuccess = false;
            _readResult.ErrorInfo = "";
        }

        private void OnGetTerminalTimeSuccess(TimeAndZone obj)
        {
            _readResult.IsReadTimeComplete = true;
            _readResult.IsReadSuccess = true;
            // 回读时间信息 放在最后
            SetCurrentTime(obj);
            NLogHelper.LogDebug(LogModuleType.U3SDevice,
                $"[{amt?.Sn}] OnGetTerminalTimeSuccess {this.GetHashCode()} timer:{timer?.GetHashCode()}");
            // Any running ticker is stopped first, and the same instance is restarted below, so
            // only one tick handler stays active.
            timer?.Stop();

            // When the readback completes after the page is gone, no ticker is created.
            if (IsLoaded == false)
            {
                NLogHelper.LogDebug(LogModuleType.U3SDevice, $"[{amt?.Sn}] 页面未Loaded 不创建timer {this.GetHashCode()}");
                return;
            }

            if (timer == null)
            {
                // One-second ticks at normal priority on the dispatcher of the thread that runs
                // this callback.
                timer = new DispatcherTimer(TimeSpan.FromMilliseconds(1000), DispatcherPriority.Normal,
                    OnChangeComputerTime, Dispatcher.CurrentDispatcher);
            }
            timer.Start();

            NLogHelper.LogDebug(LogModuleType.U3SDevice,
                $"[{amt?.Sn}] 页面已Loaded 创建timer {this.GetHashCode()} {timer.GetHashCode()}");
        }

        /// <summary>
        /// 对获取到并回读的时间进行设置到view显示
        /// </summary>
        /// <param name="obj"></param>
        private void SetCurrentTime(TimeAndZone obj)
        {
            // While set, the zone setter neither records LastZoneId nor recomputes the time from
            // the PC clock. It is cleared at the end of this method.
            _isSetTime = true;

            // 设置DST偏移 // 赋值不涉及用户操作，不用通知页面
            DSTOffset = obj.TimeOffsetValue;

            // 修改获取到的时区并未在原时区集合中的问题
            var zone = DateTimeZoneProviders.Tzdb.GetZoneOrNull(obj.timeZone);
            // An id the tz database does not know is replaced by the fallback zone, and
            // obj.timeZone is rewritten so the rest of the method uses it. TimeZoneList must
            // contain that zone, since First is used.
            if (zone == null)
            {
                // 若此时zone返回null，则设置为默认时区
                SelectedTimeZone = TimeZoneList.First(x => x.Id == "Europe/London");
                obj.timeZone = SelectedTimeZone.Id;
                zone = DateTimeZoneProviders.Tzdb.GetZoneOrNull(obj.timeZone);
            }
            // The offset is taken for the current instant and written as UTC+hh:mm, the text
            // format AddZoneOffsetTime parses.
            var instant = SystemClock.Instance.GetCurrentInstant();
            ZoneInterval zoneInterval = zone.GetZoneInterval(instant); // 获取指定时区当前时间的偏移数据

            var gmt = "UTC" + zoneInterval.WallOffset.ToString("+HH:mm", null); // 当前偏移量

            // A valid zone missing from the platform list gets a temporary entry named with its
            // offset and id. It is selected but not added to TimeZoneList.
            if (TimeZoneList.All(x => x.Id != obj.timeZone))
            {
                SelectedTimeZone = new TimeZoneForUI
                {
                    Id = obj.timeZone,
                    Name = $"({gmt}) {obj.timeZone}",
                    Gmt = obj.Gmt
                };
            }
            else
            {
                SelectedTimeZone = TimeZoneList.First(x => x.Id == obj.timeZone);
            }

            DateTime? now = null;
            // Shows a sync time that SetSyncInfo deferred for lack of a zone.
            if (_lastMessageTime != null)
            {
                now = ConvertIntDateTime(_lastMessageTime.Value.ToString());
                now = AddZoneOffsetTime(now, gmt);
                lastSyncTime =
                    $"{ResourceDictionaryManager.GetResource("Time_SyncOK")}{now}";
            }

            // The read-back zone name is kept apart from the selection, so the view can show what
            // the device reported even after the user picks another zone.
            ReadbackTimeZone = SelectedTimeZone.Name;

            // The device clock in UTC milliseconds is converted to the zone's wall time.
            now = ConvertIntDateTime(obj.utcTimeMillis.ToString());
            now = AddZoneOffsetTime(now, gmt);
            IsOpenSummerTime = TimeZoneTool.FromUnixTimeMilliseconds(obj.utcTimeMillis, SelectedTimeZone.Id);
            // Time is set before date, so the date setter parses the new pair and re-evaluates DST
            // for it.
            TerminalTime = now?.ToString("HH:mm:ss") ?? string.Empty;
            CurrentTerminalTime = now?.ToString("yyyy-MM-dd") ?? string.Empty;

            _isSetTime = false;
        }

        /// <summary>
        /// 根据时区计算结果
        /// </summary>
        private void UpdateCurrentTime(TimeAndZone obj)
        {
            // Used by the five-tick poll. Unlike SetCurrentTime it keeps the current selection and
            // does nothing when the zone is unknown.
            var zone = DateTimeZoneProviders.Tzdb.GetZoneOrNull(obj.timeZone);
            if (zone == null) { return; }
            var instant = SystemClock.Instance.GetCurrentInstant();
            ZoneInterval zoneInterval = zone.GetZoneInterval(instant); // 获取指定时区当前时间的偏移数据

            var gmt = "UTC" + zoneInterval.WallOffset.ToString("+HH:mm", null); // 当前偏移量
            DateTime? now = ConvertIntDateTime(obj.utcTimeMillis.ToString());
            now = AddZoneOffsetTime(now, gmt);

            IsOpenSummerTime = TimeZoneTool.FromUnixTimeMilliseconds(obj.utcTimeMillis, SelectedTimeZone.Id);
            TerminalTime = now?.ToString("HH:mm:ss") ?? string.Empty;
            CurrentTerminalTime = now?.ToString("yyyy-MM-dd") ?? string.Empty;
        }

        /// <summary>
        /// 计时器计数，每5秒重新读取一次
        /// </summary>
        private int _timeCount;

        private async void OnChangeComputerTime(object state, EventArgs eventArgs)
        {
            try
            {
                // 进行时间增加
                var now = Convert.ToDateTime(TerminalTime);
                // Only the time text advances locally. For example, "23:59:59" becomes "00:00:00"
                // while the date text waits for the next read.
                TerminalTime = now.AddSeconds(1).ToString("HH:mm:ss");
                // 读取一次数据
                _timeCount++;
                // Every fifth tick, about five seconds, the sync config is read again.
                if (_timeCount == 5)
                {
                    await GetCorrectTimeMode();

                    // Device time is also read again when the NTP or Lora radio is checked; for
                    // manual and GPS the local ticking continues alone.
                    if (IsRadioNtpChecked || IsRadioLoraChecked)
                    {
                        new TimeManagerService(amt).GetZone(
                            UpdateCurrentTime,
                            code =>
                            {
                                NLogHelper.LogDebug(LogModuleType.U3SDevice, $"[{amt?.Sn}] 更新时间异常");
                            });
                    }

                    // The reset comes after the awaited read, so ticks during the read push the
                    // count past five and cannot start another read until the reset.
                    _timeCount = 0;
                }
            }
            catch (Exception)
            {
                // Any failure, such as TerminalTime text that will not parse, is logged and that
                // tick is skipped.
                NLogHelper.LogDebug(LogModuleType.U3SDevice, $"[{amt?.Sn}] 更新时间异常");
            }
        }

        private async Task<bool> ApplyTimeInfo()
        {
            _setResult = new SetResult();
            // The loading overlay is switched on for the duration of the request.
            IsShowLoadingPic = true;

            // 设置对时方式
            if (IsRadioHandChecked)
            {
                // Precedence: manual, then NTP, then Lora, then GPS if supported. With none of
                // these, CorrectTimeType keeps its previous value.
                CorrectTimeType = CorrectTimeTypeEnum.Manual;
            }
            else if (IsRadioNtpChecked)
            {
                CorrectTimeType = CorrectTimeTypeEnum.NTP;
            }
            else if (IsRadioLoraChecked)
            {
                CorrectTimeType = CorrectTimeTypeEnum.Lora;
            }
            else if (IsSupportGPS)
            {
                CorrectTimeType = CorrectTimeTypeEnum.GPS;
            }

            // Lora作为备用基准设备，需验证主组组ID；Lora对时需验证从的
            if (OpenLoraPrimaryTimeService || IsRadioLoraChecked)
            {
                // The Lora sync radio validates with the P flag and the Lora primary with the S
                // flag. Either failure stops the apply before anything is sent.
                if (IsRadioLoraChecked && !LoraPGroupIDVertify())
                {
                    return false;
                }

                if (OpenLoraPrimaryTimeService && !LoraSGroupIDVertify())
                {
                    return false;
                }
            }

            var options = BuildTimeConfigOptions();
            if (options == null)
            {
                return false;
            }

            var tcs = new TaskCompletionSource<bool>();
            // Success of the single combined request marks both parameters and time as set,
            // updates the local NTP list, and restarts the five-tick poll count.
            new TimeManagerService(amt).ApplyTimeConfigAsync(amt, options, () =>
                {
                    _setResult.SetParaComplete = true;
                    _setResult.SetTimeComplete = true;
                    SyncNtpBaseDeviceServerListAfterApply();
                    _timeCount = 0;
                    _isLoadingCorrectTimeMode = false;
                    tcs.SetResult(true);
                },
                code =>
                {
                    _setResult.SetParaComplete = true;
                    _setResult.IsSuccess = false;
                    // On failure the code is shown to the user through ParseResultCodeToDetails
                    // and false is returned to OnApply.
                    ParseResultCodeToDetails(code);
                    _isLoadingCorrectTimeMode = false;
                    tcs.SetResult(false);
                });
            return await tcs.Task;
        }

        /// <summary>
        /// Apply 成功后：作为 NTP 时间基准（基准组开关+无线并行）则调用新增 Api 确保本地 NTP 设备服务器列表；否则在成功路径删除列表项（插入列表不执行删除）。
        /// </summary>
        private void SyncNtpBaseDeviceServerListAfterApply()
        {
            if (amt == null)
            {
                return;
            }

            // Decided from the cached merged list, which still holds this device's own entry even
            // though the dropdown hides it.
            var hadLocalDeviceServer =
                originServerAddresses.Any(x => x.DeviceSN == amt.Sn);

            NLogHelper.LogInfo(LogModuleType.U3SDevice,
                $"[{amt.Sn}] Apply 成功后同步本地NTP服务器列表，OpenNTPPrimaryTimeService={OpenNTPPrimaryTimeService}, TimeBaseDeviceOpen={TimeBaseDeviceOpen}, hasLocalDeviceServer={hadLocalDeviceServer}");

            // With both the NTP primary and the base toggle on, this device must be listed; it is
            // added under its IP and SN as a MasterDeviceService entry.
            if (OpenNTPPrimaryTimeService && TimeBaseDeviceOpen)
            {
                //没有本机服务器 添加一台
                if (!hadLocalDeviceServer)
                {
                    NLogHelper.LogInfo(LogModuleType.U3SDevice,
                        $"[{amt.Sn}] 本地NTP列表无当前设备，开始新增 DeviceSN={amt.Sn}");
                    var customServer = new CustomServerEntity(amt.IpAddress, DateTime.Now, amt.Sn,
                        NTPServiceType.MasterDeviceService);
                    if (new TimeManagerService(amt).AddCustomServer(customServer))
                    {
                        NLogHelper.LogInfo(LogModuleType.U3SDevice,
                            $"[{amt.Sn}] 新增本地NTP服务器成功，刷新NTP服务器列表");
                        RefreshNTPServerList();
                    }
                    else
                    {
                        NLogHelper.LogInfo(LogModuleType.U3SDevice,
                            $"[{amt.Sn}] 新增本地NTP服务器失败；DbLog 已记录详情，请搜索关键字「CustomServer AddOrUpdate」");
                    }
                }
                else
                {
                    NLogHelper.LogDebug(LogModuleType.U3SDevice,
                        $"[{amt.Sn}] 本地NTP列表已存在当前设备，跳过新增");
                }
            }
            else if (hadLocalDeviceServer)
            {
                // Not an NTP base but still listed: the entry is removed through the normal delete
                // path.
                NLogHelper.LogInfo(LogModuleType.U3SDevice,
                    $"[{amt.Sn}] 当前不作为NTP基准设备，删除本地NTP服务器列表项");
                OnDeleteNTPServiceSuc();
            }
            else
            {
                NLogHelper.LogDebug(LogModuleType.U3SDevice,
                    $"[{amt.Sn}] 当前不作为NTP基准设备，且本地列表不存在该设备，跳过删除");
            }
        }

        private TimeConfigOptions BuildTimeConfigOptions()
        {
            // A zone is required unless Lora sync is chosen. A null result makes ApplyTimeInfo
            // return false without sending.
            if (amt == null || (SelectedTimeZone == null && !IsRadioLoraChecked))
            {
                return null;
            }

            // A change is reported only once a baseline exists. For example, base open at read
            // time and closed now gives true.
            var baseDeviceConfigChanged = _hasOriginBaseDeviceState &&
                                          (_originTimeBaseDeviceOpen != TimeBaseDeviceOpen ||
                                           _originOpenNtpPrimaryTimeService != OpenNTPPrimaryTimeService);

            // NtpLocal marks a server hosted by a device, recognized by a peer SN in Data. Lora is
            // enabled for either sync or primary use, with MASTER only for the primary.
            // NtpServerEnable is true only when both the NTP primary and the base toggle are on.
            var options = new TimeConfigOptions
            {
                CorrectTimeType = (TimeSyncType)CorrectTimeType,
                NtpEnable = IsRadioNtpChecked,
                NtpServer = SelectedNTPServer?.Value,
                NtpDeviceSN = SelectedNTPServer?.Data?.ToString(),
                NtpLocal = SelectedNTPServer?.Data != null,
                GpsEnable = IsRadioGPSChecked,
                LoraEnable = IsRadioLoraChecked || OpenLoraPrimaryTimeService,
                LoraMode = OpenLoraPrimaryTimeService ? ModeType.MASTER : ModeType.SLAVE,
                LoraGroupId = RFManageInfo.GroupID,
                LoraChannel = RFManageInfo.Channel,
                LoraAddress = RFManageInfo.Address,
                LoraTimeEnable = RFManageInfo.SynchroEnable?.TimeEnable ?? true,
                NtpServerEnable = OpenNTPPrimaryTimeService ? TimeBaseDeviceOpen : false,
                NtpServiceEnable = NTPService && baseDeviceConfigChanged ? OpenNTPPrimaryTimeService : null,
                NtpServerPort = 16672,
                UtcTimeMillis = CorrectTimeType == CorrectTimeTypeEnum.Manual ? CalcUTC() : null,
                TimeZoneId = SelectedTimeZone?.Id,
                TimeZoneGmt = SelectedTimeZone?.Gmt,
                RfManageInfo = RFManageInfo,
                BaseDeviceConfigChanged = baseDeviceConfigChanged,
                CloseLoraFirst = (IsRadioNtpChecked || IsRadioGPSChecked || IsRadioHandChecked) &&
                                  !OpenLoraPrimaryTimeService && IsSupportLora,
                UseReadAndSetConfig =
                // 不作为Lora 主组开关选项的部分，要回读完整数据后重新组装设置。Lora对时没有读的接口。
                    !IsRadioLoraChecked,
                ApplyLora = OpenLoraPrimaryTimeService || IsRadioLoraChecked,
                // 作为Lora 主组开关选项的部分。作为备用基准设备时，Lora 不需要重新设置。只有从时才需要重新设置主模块
                SetLoraSlaveOnly = (!OpenLoraPrimaryTimeService && !IsRadioLoraChecked && !TimeBaseDeviceOpen) && IsSupportLora,
                SetZoneAfter = !IsRadioLoraChecked,
            };
            // NtpServiceEnable stays null unless the NTP service exists and the base settings
            // changed, and the entered time is sent as UTC milliseconds only for manual sync.
            return options;
        }

        private async Task<bool> ApplyLoraSetting()
        {
            if (IsRadioLoraChecked)
            {
                // The Lora sync radio makes this terminal a slave and the primary toggle makes it
                // a master; each case validates with its own error flag.
                RFManageInfo.Mode = RFModel.SLAVE;
                if (!LoraPGroupIDVertify())
                {
                    return false;
                }
            }
            else if (OpenLoraPrimaryTimeService)
            {
                RFManageInfo.Mode = RFModel.MASTER;
                if (!LoraSGroupIDVertify())
                {
                    return false;
                }
            }

            // Lora is switched on in the sent info for both slave and master use.
            RFManageInfo.Enable = true; //本地使其开启lora，故意

            //按规格，TimeEnable默认开启
            if (RFManageInfo.SynchroEnable is { } synchroEnable &&
                !synchroEnable.TimeEnable && !synchroEnable.BrightnessEnable &&
                !synchroEnable.EnvironmentalMonitoring && !synchroEnable.VolumeEnable)
            {
                // Only the case where every synchronized item is off is changed; if any item is
                // on, the flags are sent as they are.
                RFManageInfo.SynchroEnable.TimeEnable = true;
            }

            var tcs = new TaskCompletionSource<bool>();
            ExternalDeviceService.Instance.SetRFInfo(RFManageInfo,
                _ =>
                {
                    tcs.SetResult(true);
                }, error =>
                {
                    ParseResultCodeToDetails((int)error);
                    tcs.SetResult(false);
                });
            return await tcs.Task;
        }

        private Task<bool> SetNtpServiceAddServiceList()
        {
            var tcs = new TaskCompletionSource<bool>();
            // Turns on the device's NTP service; on success OnSetNTPServiceSuc lists this device
            // as an NTP server.
            NTPServiceInfo config = new NTPServiceInfo { Enable = true };
            new TimeManagerService(amt).SetNTPServiceInfo(config,
                () =>
                {
                    OnSetNTPServiceSuc();
                    tcs.SetResult(true);
                },
                code =>
                {
                    onSetNTPFailed(code);
                    tcs.SetResult(false);
                });
            return tcs.Task;
        }

        private Task<bool> ReadAndSetConfig()
        {
            var tcs = new TaskCompletionSource<bool>();
            // Reads the current sync config and writes it back modified, so fields this page does
            // not edit keep their device values.
            new TimeManagerService(amt).GetCorrectTimeInfo(
                async success =>
                {
                    tcs.SetResult(await SetCorrectTimeConfig(success));
                },
                error =>
                {
                    OnReadFailed(error);
                    tcs.SetResult(false);
                });
            return tcs.Task;
        }
        private void OnReadFailed(int obj)
        {
            ParseResultCodeToDetails(obj);
            _setResult.SetParaComplete = true;
            _setResult.IsSuccess = false;
        }

        private async Task<bool> SetNtpConfig()
        {
            // 统一改为读取再设置
            if (IsRadioNtpChecked)
            {
                // With the NTP radio checked, the full config goes through read-then-write.
                return await ReadAndSetConfig();
            }

            // Without the NTP radio only the NTP part is written, with Enable following
            // CorrectTimeType.
            Ntp config = new Ntp()
            {
                Enable = CorrectTimeType == CorrectTimeTypeEnum.NTP, // ntp使能
                Server = SelectedNTPServer?.Value
            };
            if (SelectedNTPServer != null)
            {
                var deviceList = DeviceListService.Instance.QueryDeviceModels(x => x.Status == DeviceStatus.OnlineLogged)
                    ?.ToList();
                if (deviceList != null)
                {
                    // The selection is treated as device-hosted when its Value equals the SN of a
                    // logged-in online device.
                    if (deviceList.Select(x => x.Sn).Contains(SelectedNTPServer.Value))
                    {
                        config.NtpDeviceSN = SelectedNTPServer.Value;
                        config.NtpLocal = true;
                    }
                }
            }

            var tcs = new TaskCompletionSource<bool>();
            new TimeManagerService(amt).SetNTPInfo(config,
                () =>
                {
                    OnSetNTPSuc();
                    tcs.SetResult(true);
                },
                error =>
                {
                    onSetNTPFailed(error);
                    tcs.SetResult(false);
                });
            return await tcs.Task;
        }

        private void OnSetNTPSuc()
        {
            _setResult.SetParaComplete = true;
        }

        private void onSetNTPFailed(int code)
        {
            ParseResultCodeToDetails(code);
            _setResult.SetParaComplete = true;
            _setResult.IsSuccess = false;
        }

        /// <summary>
        /// 开启NTP服务后将本机加入NTP服务器列表
        /// </summary>
        private async void OnSetNTPServiceSuc()
        {
            // NTP服务器信息修改
            CustomServerEntity customServer = new CustomServerEntity(amt.IpAddress, DateTime.Now, amt.Sn, NTPServiceType.MasterDeviceService);
            // Adds this device under its IP and SN. The list is refreshed only when that succeeds,
            // but the set result is marked complete either way.
            var result = new TimeManagerService(amt).AddCustomServer(customServer);
            if (result)
            {
                RefreshNTPServerList();
            }

            _setResult.SetParaComplete = true;
        }

        private void OnDeleteNTPServiceSuc()
        {
            // The cached entry for this device is turned back into a dropdown item, so the normal
            // delete path, including its MasterDeviceService type, handles it.
            var serviceAddress = originServerAddresses.FirstOrDefault(x => x.DeviceSN == amt?.Sn);
            if (serviceAddress != null)
            {
                OnServesDeleted(new ComboBoxMenuItem()
                {
                    Name = serviceAddress.Name,
                    Value = serviceAddress.Url,
                    Data = serviceAddress.DeviceSN,
                    CanDelete = serviceAddress.IsUserDefined
                });
            }

            _setResult.SetParaComplete = true;
        }

        private async Task<bool> SetCorrectTimeConfig(CorrectTimeConfig config)
        {
            Ntp ntp = new Ntp
            {
                Enable = CorrectTimeType == CorrectTimeTypeEnum.NTP // ntp使能
            };

            // No selection sends an empty server. Otherwise the peer SN from Data, or empty text,
            // and NtpLocal follow the selection.
            if (SelectedNTPServer == null)
            {
                ntp.Server = "";
            }
            else
            {
                ntp.Server = SelectedNTPServer.Value;
                ntp.NtpDeviceSN = Convert.ToString(SelectedNTPServer.Data) ?? string.Empty;
                ntp.NtpLocal = SelectedNTPServer.Data != null;
            }

            // Lora作为备用基准设备，需验证主组组ID；Lora对时需验证从的
            if (IsRadioLoraChecked)
            {
                // Lora sync needs a valid group id and makes the terminal a slave; the Lora
                // primary validates with the other flag and makes it a master.
                if (!LoraPGroupIDVertify())
                {
                    return false;
                }

                config.Lora.Mode = ModeType.SLAVE;
            }
            else if (OpenLoraPrimaryTimeService)
            {
                if (!LoraSGroupIDVertify())
                {
                    return false;
                }

                config.Lora.Mode = ModeType.MASTER;
            }

            config.Ntp = ntp;
            // GPS is enabled only when its radio is checked and NTP is not enabled.
            config.Gps.Enable = IsRadioGPSChecked && !ntp.Enable;

            // Enabled is computed before the next line replaces Lora.Enable, so it uses the Lora
            // flag as read from the device.
            config.Enabled = ntp.Enable || config.Lora.Enable || config.Gps.Enable;
            config.Lora.Enable = IsRadioLoraChecked || OpenLoraPrimaryTimeService;
            // The group id comes from the RF info read earlier, the same value the validators
            // checked.
            config.Lora.GroupID = RFManageInfo.GroupID;

            var tcs = new TaskCompletionSource<bool>();
            new TimeManagerService(amt).SetCorrectTimeConfig<SetResult>(config,
                success =>
                {
                    OnSetCorrectTimeConfigSuccess(success);
                    tcs.SetResult(true);
                },
                code =>
                {
                    OnSetCorrectTimeConfigFailed(code);
                    tcs.SetResult(false);
                });
            return await tcs.Task;
        }

        private void OnSetCorrectTimeConfigSuccess(SetResult obj)
        {
            _setResult.SetParaComplete = true;
        }

        private void OnSetCorrectTimeConfigFailed(int obj)
        {
            _setResult.SetParaComplete = true;
            _setResult.IsSuccess = false;
            ParseResultCodeToDetails(obj);
        }

        private Task<bool> SetTimeToTerminal()
        {
            var tcs = new TaskCompletionSource<bool>();
            // Sends the entered date and time as UTC milliseconds computed by CalcUTC.
            new TimeManagerService(amt).CalibrateTime<SetResult>(result =>
                {
                    OnCorrectTimeSuccess(result);
                    tcs.SetResult(true);
                },
                code =>
                {
                    OnCorrectTimeFailed(code);
                    tcs.SetResult(false);
                }, CalcUTC());
            return tcs.Task;
        }

        private void OnCorrectTimeSuccess(SetResult setResult)
        {
            _setResult.SetTimeComplete = true;
        }

        private void OnCorrectTimeFailed(int code)
        {
            ParseResultCodeToDetails(code);
            _setResult.SetTimeComplete = true;
            _setResult.IsSuccess = false;
        }

        private long CalcUTC()
        {
            // The date and time texts are joined and parsed with the current culture.
            DateTime now = Convert.ToDateTime(CurrentTerminalTime + " " + TerminalTime);
            return CalcUtcByGTMString(now);
        }

        private long CalcUtcByGTMString(DateTime datetime)
        {
            DateTime dt = datetime;
            // 获取GMT偏移量，格式为 "GMT+HH:mm"
            string gmtOffset = GetSelectedTimeZoneOffset().Substring(3);

            // 解析GMT偏移量
            var offsetHours = double.Parse(gmtOffset.Substring(1, 2));
            var offsetMinutes = double.Parse(gmtOffset.Substring(4, 2));
            offsetHours += (offsetMinutes / 60);
            // Local time to UTC, so the sign is reversed. For example, 12:00 at UTC+05:30 becomes
            // 06:30, and 12:00 at UTC-03:00 becomes 15:00.
            if (gmtOffset[0].ToString() == "+")
            {
                offsetHours *= -1;
            }

            // 增加GMT偏移量
            dt = dt.AddHours(offsetHours);

            // 返回格式化后的时间字符串
            TimeSpan ts = new TimeSpan(dt.Ticks - new DateTime(1970, 1, 1, 0, 0, 0).Ticks);
            // Milliseconds since the Unix epoch, counted from the adjusted value, which now holds
            // UTC.
            return (long)ts.TotalMilliseconds;
        }

        private Task<bool> SetTimeZone()
        {
            var tcs = new TaskCompletionSource<bool>();

            new TimeManagerService(amt).SetZone<SetResult>(new TimeAndZone
            {
                timeZone = SelectedTimeZone.Id,
                Gmt = SelectedTimeZone.Gmt
            }, success =>
            {
                // The read-back name follows the zone only once the device accepted it.
                ReadbackTimeZone = SelectedTimeZone.Name;
                tcs.SetResult(true);
            }, code => { ParseResultCodeToDetails(code); tcs.SetResult(false); });

            return tcs.Task;
        }
        #endregion

        public void Uc_StopEvent()
        {
            // Stops and drops the ticker; a later successful time read creates a new one.
            timer?.Stop();
            timer = null;
            NLogHelper.LogDebug(LogModuleType.U3SDevice, $"[{amt?.Sn}] timer Uc_StopEvent {timer?.GetHashCode()}");
        }


        /// <summary>
        /// 获取gmt及计算偏移量String
        /// </summary>
        private string GetSelectedTimeZoneOffset()
        {
            // 获取当前IANA时区
            var zone = DateTimeZoneProviders.Tzdb.GetZoneOrNull(SelectedTimeZone.Id);
            // Offset of the selected zone at the current instant, written as UTC+hh:mm, the format
            // parsed by CalcTimeString, AddZoneOffsetTime and CalcUtcByGTMString. For a zone
            // currently in summer time this is its DST offset.
            var currentInstant = SystemClock.Instance.GetCurrentInstant();
            ZoneInterval zoneInterval = zone.GetZoneInterval(currentInstant); // 获取指定时区当前时间的偏移数据

            return "UTC" + zoneInterval.WallOffset.ToString("+HH:mm", null);
        }


        /// <summary>
        /// 窗口标题
        /// </summary>
        /// <returns></returns>
        public override string GetTitle()
        {
            return ResourceDictionaryManager.GetResource("Control_TimeSynchronization");
        }

        /// <summary>
        /// 回读
        /// </summary>
        /// <returns></returns>
        public override async Task<bool> OnReadBack()
        {
            // Read-back is a full reload through init.
            return await init();
        }

        /// <summary>
        /// 应用按钮
        /// </summary>
        /// <returns></returns>
        public override async Task<bool> OnApply()
        {
            // Apply runs the combined time request; its result tells the base class whether it
            // succeeded.
            return await ApplyTimeInfo();
        }

        protected override async void OnUpdateDeviceModel(DeviceModel deviceModel)
        {
            LoadType = LoadType.Loading;
            base.OnUpdateDeviceModel(deviceModel);
            // Kept for LanguageChanged, which needs the platform to rebuild the zone list.
            _deviceModelRecord = deviceModel;
            // 当选择设备列表改变时
            NLogHelper.LogDebug(LogModuleType.U3SDevice,
                $"[{amt?.Sn}] ScreenCtrlTimeSettingViewMode OnTreeItemSelectChanged 开始加载");
            // Each device change reloads everything, and LoadType shows loading until init
            // finishes.
            var success = await init();
            LoadType = success ? LoadType.Content : LoadType.Failed;
        }


        private void ParseResultCodeToDetails(int resultCode)
        {
            // 解析结果码
            if (resultCode == -1004)
            {
                // -1004 shows the timeout message, -1002 and unlisted codes the generic failure,
                // 37 the Lora sync hint, and the play-control unsupported code the not-supported
                // message.
                ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Device_Operation_Timeout"),
                     ResultType.Error);
                return;
            }

            if (resultCode == -1002)
            {
                NLogHelper.LogInfo(LogModuleType.U3SDevice,
                    $"[{amt?.Sn}] ParseResultCodeToDetails ERROR_REQUEST");
                ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Device_Operation_Failed"),
                     ResultType.Error);
                return;
            }

            if (resultCode == 37) //RESULT_CODE_LORA_NOT_SYNC
            {
                ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Lora_SyncTip"),
                     ResultType.Error);
                return;
            }

            if (resultCode == PlayControlRepository.UNSUPPORT_PAUSE_ERROR)
            {
                ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Device_Operation_NotSupport"),
                     ResultType.Error);
                return;
            }

            NLogHelper.LogInfo(LogModuleType.U3SDevice, $"[{amt?.Sn}] ParseResultCodeToDetails {resultCode}");
            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Device_Operation_Failed"),
                 ResultType.Error);
        }

        private bool LoraPGroupIDVertify()
        {
            // GroupID must be 1 to 64 ASCII letters or digits. For example, "Group01" passes,
            // while "group-1" or an empty value fails. The regex runs with a one-second timeout.
            if (string.IsNullOrWhiteSpace(RFManageInfo.GroupID) || !Regex.IsMatch(RFManageInfo.GroupID, @"^[a-zA-Z0-9]{1,64}$", RegexOptions.None, TimeSpan.FromSeconds(1)))
            {
                IsLoraPGroupIdError = true;
                return false;
            }

            IsLoraPGroupIdError = false;
            return true;
        }

        private bool LoraSGroupIDVertify()
        {
            // Same check as LoraPGroupIDVertify; only the error flag it sets differs.
            if (string.IsNullOrWhiteSpace(RFManageInfo.GroupID) || !Regex.IsMatch(RFManageInfo.GroupID, @"^[a-zA-Z0-9]{1,64}$", RegexOptions.None, TimeSpan.FromSeconds(1)))
            {
                IsLoraSGroupIdError = true;
                return false;
            }

            IsLoraSGroupIdError = false;
            return true;
        }

        ~ScreenCtrlTimeSettingViewMode()
        {
            // The finalizer stops the ticker if OnUnLoad or Uc_StopEvent did not.
            if (timer == null)
                return;
            timer.Stop();
            timer = null;
        }
    }
}
