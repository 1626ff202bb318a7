/*
 * Runs the group time-synchronization settings panel for a list of devices. It offers five time
 * sources (manual, NTP, GPS, LoRa, and a sync-play switch) and pushes the choices to every device
 * in the group. OnUpdateDeviceModelList stores the group and calls init, which seeds the displayed
 * clock, starts a one-second DispatcherTimer, and loads the NTP server list and time-zone list on
 * the UI thread. OnApply runs ApplyTimeInfo and then ApplySyncPlayAsync. Each of these clears the
 * shared Details list, starts one callback-driven request per device, bridges each request to a
 * TaskCompletionSource, awaits all of them, and shows a batch failure popup built from Details.
 * Zone offsets come from NodaTime's tzdb at the current instant, so daylight saving is reflected
 * in every time calculation.
 */
using Microsoft.Practices.Composite.Presentation.Commands;
using NodaTime;
using brireria.Core.Device.Control.PlayControl;
using brireria.Core.Device.DAL.DBModel;
using brireria.Core.Device.Model.Device;
using Brireria.Base.Log;
using Brireria.Base.Utils.Helper;
using Brireria.Base.Utils.Models;
using Brireria.Bll.Device;
using Brireria.Bll.Device.Control;
using Brireria.Core.Device.Control.TimeManager.Model;
using Brireria.UI.Common.Component.Controls;
using Brireria.UI.Common.View;
using Brireria.UI.MonitorControl.Models;
using Brireria.UI.MonitorControl.View;
using Brireria.UI.MonitorControl.View.CloudServer;
using Brireria.UI.MonitorControl.ViewModel.Home;
using Brireria.UI.MonitorControl.ViewModel.Time;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Brireria.UI.MonitorControl.ViewModel.UserControlViewMode
{
    /// <summary>
    /// Every apply path reports per-device failures into the single Details list. That list is also
    /// the success test: an apply counts as successful only when no device added an entry.
    /// </summary>
    public class GroupTimeSynchronizationViewModel : AbsSettingControlViewModel
    {
        #region private fields

        /// <summary>
        /// 原始服务器地址
        /// </summary>
        private List<ServerAddress> originServerAddresses = new List<ServerAddress>();
        /// <summary>
        /// Holds the whole group assigned by OnUpdateDeviceModelList, and every apply loop iterates
        /// it. While it is still null, init reports Time_DeviceError and the load fails.
        /// </summary>
        private List<DeviceModel> _deviceModels;
        /// <summary>
        /// Holds the first device of the group, or null for an empty list. It only prefixes log
        /// lines and picks the server entry removed by OnDeleteNTPServiceSuc, so it never drives
        /// what is sent to the group.
        /// </summary>
        private DeviceModel _deviceModel;
        private bool _isLoadingCorrectTimeMode;

        private string _errMsg;

        /// <summary>
        /// 默认NTP服务器
        /// </summary>
        private const string DEFAULT_NTP_SERVER = "ntp.timeservice.example";

        #region Details

        /// <summary>
        /// 设置中的错误信息
        /// </summary>
        private readonly List<DeviceOperation> Details = new List<DeviceOperation>();

        #endregion

        /// <summary>
        /// 计时器
        /// </summary>
        private DispatcherTimer timer;
        /// <summary>
        /// 对时模式
        /// </summary>
        private CorrectTimeTypeEnum _correctTimeType;

        private bool _isReadComplete = false;

        private List<CustomeTimeZone> _originalTimeZoneList;

        /// <summary>
        /// 设置时间
        /// </summary>
        private bool _isSetTime;

        /// <summary>
        /// 是否提示NTP服务被其他场景服务器删除或者修改
        /// </summary>
        private bool _isNotifyNTPServiceDelected = true;

        private TimeZoneForUI _selectedTimeZone;
        private string _currentTerminalTime;
        private string _terminalTime;
        private string _loraCurrentTerminalTime;
        private string _loraTerminalTime;
        private bool _isRadioNtpChecked;
        private bool _isRadioGPSChecked;
        private bool _isRadioLoraChecked;
        private bool _isRadioHandChecked = true;
        private bool _isOpenSummerTime;

        /// <summary>
        /// LoadTimeZone clears and refills this collection inside Dispatcher.Invoke, so the bound
        /// list is only mutated on the UI thread.
        /// </summary>
        private ObservableCollection<Brireria.UI.MonitorControl.ViewModel.Time.TimeZoneForUI> _timeZoneList = new ObservableCollection<Brireria.UI.MonitorControl.ViewModel.Time.TimeZoneForUI>();
        private ObservableCollection<ComboBoxMenuItem> _ntpServerList = new ObservableCollection<ComboBoxMenuItem>();

        /// <summary>
        /// 是否快速初始化
        /// </summary>
        private bool _isFastInit = true;
        /// <summary>
        /// 场景同步播放
        /// </summary>
        private bool _syncPlay = false;
        /// <summary>
        /// Holds "--" whenever no zone is selected. The SelectedTimeZone setter writes this value
        /// back when it receives null.
        /// </summary>
        private string _loraDisplayTimeZone = "--";
        private LoadType _loadType;
        private ComboBoxMenuItem _selectedNTPServer;
        private string _readbackTimeZone;

        #endregion

        #region public properties

        /// <summary>
        /// 错误信息
        /// </summary>
        public string ErrMsg
        {
            get => _errMsg;
            set => SetProperty(ref _errMsg, value);
        }

        /// <summary>
        /// Lora同步所选时区
        /// </summary>
        public string LoraDisplayTimeZone
        {
            get => _loraDisplayTimeZone;
            set => SetProperty(ref _loraDisplayTimeZone, value);
        }

        /// <summary>
        /// Keeps the id of the zone that was selected before the most recent change, not the
        /// current one. It starts as a tzdb id so that it is never empty before the first
        /// selection.
        /// </summary>
        public string LastZoneId { get; private set; } = "Europe/London";

        /// <summary>
        /// 对时模式类型
        /// </summary>
        public CorrectTimeTypeEnum CorrectTimeType
        {
            get => _correctTimeType;
            set => SetProperty(ref _correctTimeType, value);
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
        /// 响应设备时区
        /// </summary>
        public TimeZoneForUI SelectedTimeZone
        {
            get => _selectedTimeZone;
            set
            {
                // Reads the old selection before SetProperty replaces it. Swapping these two steps
                // would record the new zone as the "last" one.
                if (!_isSetTime && SelectedTimeZone != null)
                {
                    LastZoneId = SelectedTimeZone.Id;
                }
                SetProperty(ref _selectedTimeZone, value);
                LoraDisplayTimeZone = value != null ? value.Name : "--";
                if (_selectedTimeZone != null)
                {
                    // When _isSetTime is false, the CurrentTerminalTime assignment further down
                    // recomputes this flag through that property's setter, overwriting this value.
                    IsOpenSummerTime = TimeZoneTool.GetNowIsDst(_selectedTimeZone.Id);
                }

                // Rebuilds the displayed date and time as the current UTC time shifted by the new
                // zone's offset. For a null zone, CalcTimeString returns null, both strings become
                // "", and UpdateSelectTime then returns early.
                if (!_isSetTime)
                {
                    var timeString = CalcTimeString();
                    CurrentTerminalTime = timeString?.ToString("yyyy-MM-dd") ?? "";
                    TerminalTime = timeString?.ToString("HH:mm:ss") ?? "";
                }
            }
        }
        /// <summary>
        /// Holds the device-local time assembled from the two display strings by UpdateSelectTime.
        /// It starts at the PC's local clock and is not refreshed when parsing fails.
        /// </summary>
        public DateTime SelectTime { get; set; } = System.DateTime.Now;
        /// <summary>
        /// 当设备日期变化时，重新计算设备时间戳
        /// </summary>
        public string CurrentTerminalTime
        {
            get => _currentTerminalTime;
            set
            {
                // The store must happen first, because UpdateSelectTime reads the property back.
                // The daylight-saving flag is then judged for the newly parsed SelectTime in the
                // selected zone, and it is false when no zone is selected.
                SetProperty(ref _currentTerminalTime, value);
                UpdateSelectTime();
                IsOpenSummerTime = SelectedTimeZone != null && TimeZoneTool.IsDaylightSavingTime(SelectTime, SelectedTimeZone.Id);
            }
        }
        /// <summary>
        /// 时间
        /// </summary>
        public string TerminalTime
        {
            get => _terminalTime;
            set
            {
                SetProperty(ref _terminalTime, value);
                // The timer writes this property every second, so SelectTime is re-parsed on each
                // tick as well.
                UpdateSelectTime();
            }
        }
        /// <summary>
        /// Lora 当前时间
        /// </summary>
        public string LoraCurrentTerminalTime
        {
            get => _loraCurrentTerminalTime;
            set => SetProperty(ref _loraCurrentTerminalTime, value);
        }
        /// <summary>
        /// lora时间
        /// </summary>
        public string LoraTerminalTime
        {
            get => _loraTerminalTime;
            set => SetProperty(ref _loraTerminalTime, value);
        }

        /// <summary>
        /// 动态生成当前时间变量
        /// </summary>
        public void UpdateSelectTime()
        {
            // Both halves are needed for the exact format. During init, the date is assigned after
            // the time, so the first full parse happens on the date assignment.
            if (string.IsNullOrEmpty(CurrentTerminalTime) || string.IsNullOrEmpty(TerminalTime))
                return;

            var strdate = $"{CurrentTerminalTime} {TerminalTime}";
            // The parse is culture-invariant and exact. For example, "2024-01-05" plus "07:08:09"
            // joins to one valid string, while a single-digit hour such as "7:08:09" fails the HH
            // pattern and only gets logged.
            if (DateTime.TryParseExact(strdate, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var parsedDate))
            {
                SelectTime = parsedDate;
            }
            else
            {
                NLogHelper.LogInfo(LogModuleType.UIMonitor, $"[{_deviceModel?.Sn}] 时间转换失败：{strdate}");
            }
        }

        /// <summary>
        /// NTP 选择
        /// </summary>
        public bool IsRadioNtpChecked
        {
            get => _isRadioNtpChecked;
            set
            {
                SetProperty(ref _isRadioNtpChecked, value);
            }
        }

        /// <summary>
        /// GPS
        /// </summary>
        public bool IsRadioGPSChecked
        {
            get => _isRadioGPSChecked;
            set
            {
                SetProperty(ref _isRadioGPSChecked, value);
            }
        }

        /// <summary>
        /// LORA
        /// </summary>
        public bool IsRadioLoraChecked
        {
            get => _isRadioLoraChecked;
            set
            {
                SetProperty(ref _isRadioLoraChecked, value);
            }
        }

        /// <summary>
        /// 手动
        /// </summary>
        public bool IsRadioHandChecked
        {
            get => _isRadioHandChecked;
            set
            {
                SetProperty(ref _isRadioHandChecked, value);
            }
        }

        /// <summary>
        /// 夏令时是否开启
        /// </summary>
        public bool IsOpenSummerTime
        {
            get => _isOpenSummerTime;
            set => SetProperty(ref _isOpenSummerTime, value);
        }


        /// <summary>
        /// 同步播放
        /// </summary>
        public bool SyncPlay
        {
            get => _syncPlay;
            set => SetProperty(ref _syncPlay, value);
        }

        public ICommand ApplySyncPlay
        {
            get
            {
                // Each read of this property builds a new DelegateCommand whose can-execute always
                // returns true. The same holds for the other command properties below.
                return new DelegateCommand<object>(OnApplySyncPlay, (arg) =>
                {
                    return true;
                });
            }
        }

        public void OnApplySyncPlay(object obj)
        {
            // Passing true asks for the success toast, which OnApply does not request when it runs
            // the same routine.
            ApplySyncPlayAsync(true);
        }
        public LoadType LoadType
        {
            get => _loadType;
            set => SetProperty(ref _loadType, value);
        }

        #region NTP

        /// <summary>
        /// NTP服务器列表
        /// </summary>
        public ObservableCollection<ComboBoxMenuItem> NtpServerList
        {
            get => _ntpServerList;
            set => SetProperty(ref _ntpServerList, value);
        }

        /// <summary>
        /// 选中的NTP服务器
        /// </summary>
        public ComboBoxMenuItem SelectedNTPServer
        {
            get => _selectedNTPServer;
            set => SetProperty(ref _selectedNTPServer, value);
        }
        #endregion
        public string ReadbackTimeZone
        {
            get => _readbackTimeZone;
            set => SetProperty(ref _readbackTimeZone, value);
        }
        #region Lora

        /// <summary>
        /// RF对象
        /// </summary>
        public RFManageInfo RFManageInfo
        {
            get => _rfManageInfo;
            set => SetProperty(ref _rfManageInfo, value);
        }

        /// <summary>
        /// The same instance is bound to the LoRa fields, passed into every TimeConfigOptions, and
        /// modified by SetRFInfoForDeviceAsync.
        /// </summary>
        private RFManageInfo _rfManageInfo = new RFManageInfo();
        private string _groupID = string.Empty;
        private bool _isLoraGroupIdError;
        /// <summary>
        /// 分组ID
        /// </summary>
        public string GroupID
        {
            get => _groupID;
            set => SetProperty(ref _groupID, value);
        }

        /// <summary>
        /// groupid校验
        /// </summary>
        public bool IsLoraGroupIdError
        {
            get => _isLoraGroupIdError;
            set => SetProperty(ref _isLoraGroupIdError, value);
        }
        #endregion

        #endregion

        #region 重试

        public ICommand FailedReTry
        {
            get { return new DelegateCommand<object>(OnRetryCommand, (arg) => { return true; }); }
        }
        #endregion

        #region 添加服务器

        public ICommand AddServerCommon
        {
            get { return new DelegateCommand<object>(OnAddServerCommon, (arg) => { return true; }); }
        }

        public ICommand DeleteServerCommand
        {
            get { return new DelegateCommand<object>(OnServesDeleted, (arg) => { return true; }); }
        }

        private void OnServesDeleted(object parameter)
        {
            // Only a ComboBoxMenuItem parameter triggers deletion, and its Name and Url are
            // rebuilt into a ServerAddress. Any other parameter is just logged.
            if (parameter is ComboBoxMenuItem comboBoxMenuItem)
            {
                // The result arrives through a callback. On success, the list is rebuilt from
                // storage, so the deleted entry disappears without any local removal.
                new TimeManagerService().DeletedServers(new ServerAddress() { Name = comboBoxMenuItem.Name, Url = comboBoxMenuItem.Value }, (result) =>
                {
                    if (result)
                    {
                        RefreshNTPServerList();
                        // This flag lets OnDeleteNTPServiceSuc remove an entry silently. The toast
                        // appears for both success and failure only while the flag is true.
                        if (_isNotifyNTPServiceDelected)
                        {
                            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Common_DeleteSuccess"), Common.Enum.ResultType.Success, 3);
                        }
                    }
                    else
                    {
                        if (_isNotifyNTPServiceDelected)
                        {
                            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Common_DeleteFailed"), Common.Enum.ResultType.Fail, 3);
                        }
                    }
                });
                return;
            }
            NLogHelper.LogInfo(LogModuleType.UIMonitor, $"[{_deviceModel?.Sn}] 删除ntp服务器的其他场景");

        }

        private void OnAddServerCommon(object obj)
        {
            AddCustomServer addCustomServer = new AddCustomServer();
            AddServerViewModel addServerViewModel = (AddServerViewModel)addCustomServer.DataContext;
            // Hands the dialog's view model the display names already in the dropdown. The dialog
            // is shown modeless, and its confirm callback does all the work.
            addServerViewModel.AddressList = NtpServerList.Select(x => x.Name).ToList();
            addServerViewModel.ConfirmCallback = newAddress =>
            {
                // Empty input is ignored and leaves the dialog open. A failed save also keeps the
                // dialog open so the user can retry after the failure toast.
                if (!string.IsNullOrEmpty(newAddress))
                {
                    // Records the new entry as a Service-type server with the current time. The
                    // null argument leaves the device field empty, so the entry is not tied to any
                    // device serial.
                    CustomServerEntity localServer = new CustomServerEntity(newAddress, DateTime.Now, null, Brireria.Core.Device.Model.Device.NTPServiceType.Service);
                    if (new TimeManagerService().AddCustomServer(localServer))
                    {
                        addCustomServer.Close();
                        RefreshNTPServerList();
                        ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Time_AddSuccess"), Common.Enum.ResultType.Success, 3);
                    }
                    else
                    {
                        ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Time_AddFail"), Common.Enum.ResultType.Fail, 3);
                    }
                }
            };
            addCustomServer.Show();
        }


        #endregion

        #region private methods

        private void OnRetryCommand(object obj)
        {
            // Setting None first makes the following Success or Failed a real change, even when
            // the previous load ended with the same value.
            LoadType = LoadType.None;
            LoadType = init() ? LoadType.Success : LoadType.Failed;
        }
        public override void OnUnLoad()
        {
            base.OnUnLoad();
            NLogHelper.LogDebug(LogModuleType.UIMonitor, $"[{_deviceModel?.Sn}] timer OnUnLoad {timer?.GetHashCode()}");
            // The timer is stopped and dropped, so the next init builds a new one through
            // InitTimer.
            timer?.Stop();
            timer = null;
        }
        private bool init()
        {
            if (_deviceModels == null)
            {
                NLogHelper.LogInfo(LogModuleType.UIMonitor, $"[{_deviceModel?.Sn}] GroupTimeSynchronization 加载失败");
                ErrMsg = ResourceDictionaryManager.GetResource("Time_DeviceError");
                return false;
            }
            // Each load resets the source to manual mode. The radio flags are not restored from
            // the devices, because OnReadBack reads nothing.
            IsRadioHandChecked = true;
            // Both display pairs start from the PC's local clock, not a device clock. A zone
            // selection later replaces the non-LoRa pair with zone-shifted UTC.
            TerminalTime = LoraTerminalTime = System.DateTime.Now.ToString("HH:mm:ss");
            CurrentTerminalTime = LoraCurrentTerminalTime = System.DateTime.Now.ToString("yyyy-MM-dd");
            // The timer starts before the lists load, so the seeded seconds begin counting at
            // once.
            InitTimer();
            // Runs the NTP server refresh and then the time-zone load. Both marshal onto the UI
            // dispatcher.
            getDeviceInfo();
            return true;
        }

        private void getDeviceInfo()
        {
            //获取ntp服务器
            RefreshNTPServerList();
            //读取设备信息
            GetTimeInfo();
        }
        /// <summary>
        /// 获取对时信息
        /// </summary>
        private void GetTimeInfo()
        {
            //获取时区
            LoadTimeZone();
        }

        /// <summary>
        /// 申请异步同步播放
        /// </summary>
        private async Task<bool> ApplySyncPlayAsync(bool showSuccessTip = false)
        {/*
          * 1、同步播放支持
          * 2、不支持
          * 1、打开 -》成功 —〉设备离线跳过
          *         -》失败 -》添加相应错误提示
          * 2、关闭 -》成功 -〉设备在线
          *         -》失败 -》设备离线不处理，在线添加相应错误提示
          * 3、接口报错抛出异常，说明未知。当在线处理，超时
         */
            Details.Clear();
            var syncFailedTitle = ResourceDictionaryManager.GetResource("SyncPlayFailedTitle");
            var baseSyncPlay = ResourceDictionaryManager.GetResource("PlayControl_BaseSyncPlay");

            var syncTaskList = new List<Task>();
            object lockObject = new object();
            // Keeps the shared service's device model and its sync-play request together.
            object serviceLock = new object();
            // Devices are checked one after another. Devices with unsupported firmware or without
            // SyncPlay in their config are recorded in Details and get no request.
            foreach (var deviceModel in _deviceModels)
            {
                if (!deviceModel.IsSupport())
                {
                    NLogHelper.LogInfo(LogModuleType.UIMonitor, $"[GroupSyncPlay] 跳过不支持固件版本设备: {deviceModel.AliasName}({deviceModel.Sn})");
                    lock (lockObject)
                    {
                        Details.Add(new DeviceOperation() { DeviceName = deviceModel.AliasName, FailureReason = ResourceDictionaryManager.GetResource("Version_Need_Update") });
                    }
                    continue;
                }
                // A missing config counts the same as a config that reports no sync-play support.
                if (deviceModel.SFConfig?.ConfigInfo == null || !deviceModel.SFConfig.ConfigInfo.SyncPlay)
                {
                    lock (lockObject)
                    {
                        Details.Add(new DeviceOperation() { DeviceName = deviceModel.AliasName, FailureReason = ResourceDictionaryManager.GetResource("Device_Operation_NotSupport") });
                    }
                    continue;
                }
                // One task per device is started. The actual request runs on a thread-pool thread
                // and completes through the callback below.
                var task = Task.Run(async () =>
                {
                    var tcs = new TaskCompletionSource<bool>();
                    lock (serviceLock)
                    {
                    // Both calls target the single shared PlayControlService instance. That is why
                    // they sit under serviceLock: another device's task cannot swap the target
                    // device between setting it and issuing the request.
                    PlayControlService.Instance.SetDeviceModel(deviceModel);
                    // Sends the current SyncPlay value, true to switch on and false to switch off,
                    // to every eligible device alike.
                    PlayControlService.Instance.SetSyncPlay(SyncPlay, result =>
                    {
                        try
                        {
                            // A null result is treated as a failure with
                            // Control_ExternalDevice_Error. A non-success result goes through the
                            // code-to-reason mapping instead.
                            if (result != null)
                            {
                                if (result.IsSuccess)
                                {
                                    NLogHelper.LogDebug(LogModuleType.UIMonitor, $"{deviceModel.AliasName} 设置同步播放成功");
                                }
                                else
                                {
                                    ParseResultCodeToDetails(result.Code, deviceModel);
                                }
                            }
                            else
                            {
                                NLogHelper.LogDebug(LogModuleType.UIMonitor, $"{deviceModel.AliasName} 设置同步播放失败");
                                lock (lockObject)
                                {
                                    Details.Add(new DeviceOperation() { DeviceName = deviceModel.AliasName, FailureReason = ResourceDictionaryManager.GetResource("Control_ExternalDevice_Error") });
                                }
                            }
                            // Completing the TaskCompletionSource is what releases the awaiting
                            // task. If the callback never fires, that device's task never ends and
                            // the WhenAll below never returns.
                            tcs.SetResult(true);
                        }
                        catch (Exception e)
                        {
                            // An exception thrown while recording the result faults this device's
                            // task, and the later WhenAll rethrows it to OnApply.
                            tcs.SetException(e);
                        }

                    });
                    }
                    // The wait happens outside serviceLock, so other devices can issue their
                    // requests while this one is pending.
                    await tcs.Task;
                });

                syncTaskList.Add(task);
            }
            // The popup and the return value are decided only after every device has answered. For
            // example, with three devices where one has old firmware and the other two succeed,
            // Details holds one entry, the popup appears, and the result is false.
            await Task.WhenAll(syncTaskList);
            ShowResult(baseSyncPlay, syncFailedTitle);
            if (Details.Count == 0)
            {
                if (showSuccessTip)
                {
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Debug_SetSuccessTip"),
                        Common.Enum.ResultType.Success, 3);
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        private void ShowResult(string baseSyncPlay, string syncFailedTitle)
        {
            // When nothing failed, no popup is shown. Success toasts are left to the callers.
            if (Details.Count > 0)
            {
                ShowErrorTips(baseSyncPlay, syncFailedTitle, Details);
            }
        }

        /// <summary>
        /// 刷新NTP服务器列表
        /// </summary>
        private void RefreshNTPServerList()
        {
            //读取本地列表
            List<ServerAddress> localServerList = new TimeManagerService().GetServerListFromDB();
            //获取云服务器地址
            List<ServerAddress> cloudServerAddresses = new TimeManagerService().GetCloudServerAddr();
            // The counts are taken before merging, only for the log line below.
            var localCountBeforeMerge = localServerList?.Count ?? 0;
            var cloudCount = cloudServerAddresses?.Count ?? 0;

            if (cloudServerAddresses != null)
            {
                // Each cloud server is inserted at index 0, so the cloud entries end up in reverse
                // order ahead of the local ones. For example, cloud [A,B] with local [L] becomes
                // [B,A,L]. If the local list is null, nothing is merged.
                foreach (var cloud in cloudServerAddresses)
                {
                    localServerList?.Insert(0, cloud);
                }
            }
            else if (localServerList != null)
            {
                // The built-in default server is added only when no cloud list came back and the
                // local list does not already contain its URL. It is marked not user-defined, so
                // it cannot be deleted.
                if (!localServerList.Any(x => x.Url == DEFAULT_NTP_SERVER))
                {
                    localServerList.Insert(0, new ServerAddress() { Name = DEFAULT_NTP_SERVER, Url = DEFAULT_NTP_SERVER, IsUserDefined = false });
                }
            }

            // Invoke runs synchronously on the UI thread, because NtpServerList is a bound
            // ObservableCollection. A null local list leaves the current dropdown as it is.
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (localServerList != null)
                {
                    NtpServerList.Clear();
                    // The merged list is kept so that a server can later be found by its DeviceSN.
                    originServerAddresses = localServerList;
                    // Data carries the serial of the device that provides the server. The apply
                    // code compares it with each device's Sn to recognise a device that is its own
                    // NTP source. Only user-defined entries get a delete button.
                    localServerList.ForEach(x => NtpServerList.Add(new ComboBoxMenuItem()
                    {
                        Name = x.Name,
                        Value = x.Url,
                        Data = x.DeviceSN,
                        IsCustom = x.IsUserDefined,
                        CanEdit = false,
                        CanDelete = x.IsUserDefined
                    }));
                }
                NLogHelper.LogInfo(LogModuleType.UIMonitor, $"[Group] RefreshNTPServerList localBeforeMerge={localCountBeforeMerge}, cloudCount={cloudCount}, mergedCount={localServerList?.Count ?? 0}, finalDropdownCount={NtpServerList.Count}");
            });
        }

        /// <summary>
        /// 加载时区
        /// </summary>
        private void LoadTimeZone()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                TimeZoneList.Clear();

                // Reads the LoRa-type zone catalogue, whose TimeZoneID values become the tzdb ids
                // used by GetSelectedTimeZoneOffset.
                _originalTimeZoneList = TimeZoneTool.GetTimeZoneList(TimeZoneTool.DeviceTimeZoneType.Lora);

                // Maps the app language code to the CustomeTimeZone property that holds the
                // localized name. Any language not in this map falls back to the TimeZoneID
                // property.
                var cultureTimeZone = new Dictionary<string, string>
                {
                    { "ZH", nameof(CustomeTimeZone.ChineseName) },
                    { "TW", nameof(CustomeTimeZone.TWName) },
                    { "JP", nameof(CustomeTimeZone.JPName) },
                    { "ES", nameof(CustomeTimeZone.ESName) },
                    { "FR", nameof(CustomeTimeZone.FRName) },
                    { "KR", nameof(CustomeTimeZone.KRName) },
                    { "EN", nameof(CustomeTimeZone.ENName) },
                    { "AR", nameof(CustomeTimeZone.ArabicName) },
                    { "IT", nameof(CustomeTimeZone.ItalianName) },
                    { "PT", nameof(CustomeTimeZone.PTName) },
                    { "DE", nameof(CustomeTimeZone.DEName) },
                    { "TR", nameof(CustomeTimeZone.TRName) }
                };

                foreach (var item in _originalTimeZoneList)
                {
                    var propertyName = cultureTimeZone.TryGetValue(Config.CommonAppConfig.AppCurrentLanguage.ToString(), out var property) ? property : nameof(CustomeTimeZone.TimeZoneID);
                    // The name is read by reflection. If the property is missing or its value is
                    // not a string, the raw TimeZoneID is shown instead.
                    var value = item.GetType().GetProperty(propertyName)?.GetValue(item) as string ?? item.TimeZoneID;

                    // Shows each zone as "(" + UTCOffset + ") " + the localized name. Id keeps the
                    // tzdb id, and Gmt keeps the catalogue's Offset, which SetTimeZone and the
                    // options builder pass on to devices.
                    TimeZoneList.Add(new TimeZoneForUI()
                    {
                        Id = item.TimeZoneID,
                        Name = "(" + item.UTCOffset + ") " + value,
                        Gmt = item.Offset
                    });
                }

            });
        }

        /// <summary>
        /// 获取对应 动态时间
        /// </summary>
        /// <returns></returns>
        private DateTime? CalcTimeString(DateTime? datetime = null)
        {
            // Returns null when no zone is selected. Callers then show empty strings.
            if (SelectedTimeZone == null) return null;

            // Defaults to UTC now. The returned value is UTC shifted by the zone's current offset,
            // so it is the zone's wall-clock time.
            var current = datetime ?? DateTime.UtcNow;
            // Strips the "UTC" prefix, leaving for example "+05:30". Characters 1-2 give 05 and
            // characters 4-5 give 30, so h becomes 5.5. For "-03:30", h becomes -3.5, and a UTC
            // time of 10:00 turns into 06:30.
            var offset = GetSelectedTimeZoneOffset().Substring(3);
            double h = double.Parse(offset.Substring(1, 2));
            double m = double.Parse(offset.Substring(4, 2));
            h += m / 60;
            if (offset[0].ToString() == "-")
            {
                h *= -1;
            }
            current = current.AddHours(h);

            return current;
        }

        /// <summary>
        /// 时间戳转DateTime
        /// </summary>
        /// <param name="stamp"></param>
        /// <returns></returns>
        public DateTime ConvertIntDateTime(string stamp)
        {
            //去除毫秒
            stamp = stamp.Substring(0, stamp.Length - 3);
            // The input string loses its last three characters, taken as milliseconds, before the
            // remaining value is read as seconds after the Unix epoch. For example, "12345"
            // becomes "12", which is 12 seconds past midnight on the epoch day.
            double d = CustomConvert.ToDouble(stamp);
            DateTime dt = new DateTime(1970, 1, 1);
            dt = dt.AddSeconds(d);
            return dt;
        }


        /// <summary>
        /// 每秒钟更新一下终端时间的秒值
        /// </summary>
        /// <param name="state"></param>
        /// <param name="eventArgs"></param>
        private void OnChangeComputerTime(object state, EventArgs eventArgs)
        {
            // Only the time-of-day strings advance, and the date strings are left as they are. For
            // example, 23:59:59 becomes 00:00:00. A string that Convert.ToDateTime cannot parse
            // just logs, and the next tick tries again.
            try
            {
                //秒数加一 
                TerminalTime = Convert.ToDateTime(this.TerminalTime).AddSeconds(1).ToString("HH:mm:ss");
                LoraTerminalTime = Convert.ToDateTime(LoraTerminalTime).AddSeconds(1).ToString("HH:mm:ss");
            }
            catch (Exception)
            {
                // 时间格式异常时捕获，避免界面展示的时间不再更新
                NLogHelper.LogDebug(LogModuleType.UIMonitor, $"[{_deviceModel?.Sn}] 更新时间异常");
            }
        }

        /// <summary>
        /// 初始化定时器
        /// </summary>
        private void InitTimer()
        {
            //启动定时器
            timer?.Stop();
            // An existing timer is stopped and reused rather than duplicated. A new timer is bound
            // to the dispatcher of the thread calling InitTimer, so ticks run on that thread.
            timer ??= new DispatcherTimer(TimeSpan.FromMilliseconds(1000), DispatcherPriority.Normal, OnChangeComputerTime, Dispatcher.CurrentDispatcher);
            timer.Start();
            NLogHelper.LogDebug(LogModuleType.UIMonitor, $"[{_deviceModel?.Sn}] timer created {timer.GetHashCode()}");
        }

        /// <summary>
        /// 申请异步对时
        /// </summary>
        private async Task<bool> ApplyTimeInfo()
        {
            // A zone is required for every mode except LoRa, because the offset math and the
            // options builder both read SelectedTimeZone.
            if (SelectedTimeZone == null && !IsRadioLoraChecked)
            {
                ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("SelectTimeZoneTip"), Common.Enum.ResultType.Warning, 3);
                return false;
            }
            // The mode is picked in order: manual, then NTP, then GPS. A checked LoRa radio
            // overrides all three. If no radio is checked, CorrectTimeType keeps its earlier
            // value.
            if (IsRadioHandChecked)
            {
                CorrectTimeType = CorrectTimeTypeEnum.Manual;
            }
            else if (IsRadioNtpChecked)
            {
                CorrectTimeType = CorrectTimeTypeEnum.NTP;
            }
            else if (IsRadioGPSChecked)
            {
                CorrectTimeType = CorrectTimeTypeEnum.GPS;
            }
            if (IsRadioLoraChecked)
            {
                CorrectTimeType = CorrectTimeTypeEnum.Lora;
                // The group id must be 1 to 64 ASCII letters or digits, with a one-second regex
                // timeout. For example, "Hall01" passes, while "Hall-01" and "" set the error flag
                // and abort before any device is contacted.
                if (string.IsNullOrWhiteSpace(GroupID) || !Regex.Match(GroupID, "^[a-zA-Z0-9]{1,64}$", RegexOptions.None, TimeSpan.FromSeconds(1)).Success)
                {
                    IsLoraGroupIdError = true;
                    return false;
                }
                else
                {
                    IsLoraGroupIdError = false;
                }
            }
            Details.Clear();
            // Picks the popup title. It starts as NTP or LoRa by the LoRa radio, and then GPS and
            // manual override it in that order. The detail-window title below follows the same
            // precedence.
            var baseSyncPlay = !IsRadioLoraChecked ? ResourceDictionaryManager.GetResource("Time_NTP") : ResourceDictionaryManager.GetResource("Time_Lora");
            if (IsRadioGPSChecked)
            {
                baseSyncPlay = ResourceDictionaryManager.GetResource("Time_GPS");
            }
            if (IsRadioHandChecked)
            {
                baseSyncPlay = ResourceDictionaryManager.GetResource("Time_Hand");
            }

            var syncFailedTitle = !IsRadioLoraChecked ? ResourceDictionaryManager.GetResource("NtpSettingFailedTitle") : ResourceDictionaryManager.GetResource("LoraSettingFailedTitle");
            if (IsRadioGPSChecked)
            {
                syncFailedTitle = ResourceDictionaryManager.GetResource("GpsSettingFailedTitle");
            }
            if (IsRadioHandChecked)
            {
                syncFailedTitle = ResourceDictionaryManager.GetResource("HandSettingFailedTitle");
            }

            var syncTaskList = new List<Task>();
            object lockObject = new object();
            // Each skip either records a reason in Details or, for a device that is its own NTP
            // source, skips silently. Only devices that pass every check get a request.
            foreach (var deviceModel in _deviceModels)
            {
                // Offline and logged-out devices are skipped. GetDeviceStatus already wrote their
                // reason.
                if (!GetDeviceStatus(deviceModel))
                {
                    continue;
                }
                // In NTP mode, a device that itself provides the chosen NTP server is left
                // unchanged and adds no failure.
                if (IsRadioNtpChecked && SelectedNTPServer?.Data?.ToString() == deviceModel.Sn)
                {
                    continue;
                }
                // GPS mode needs the device's TimeControl.GPS flag. CheckGpsSupportAsync below
                // reads the same flag and completes synchronously, so the await does not yield.
                if (IsRadioGPSChecked && !IsGpsTimeSyncCapabilitySupported(deviceModel))
                {
                    lock (lockObject)
                    {
                        Details.Add(new DeviceOperation() { DeviceName = deviceModel.AliasName, FailureReason = ResourceDictionaryManager.GetResource("Device_Operation_NotSupport") });
                    }
                    continue;
                }
                // LoRa mode needs RadioFrequencyManage with IsSupportLoraInfo. A missing config
                // chain counts as unsupported.
                if(IsRadioLoraChecked)
                {
                    var sfConfig = deviceModel.SFConfig;
                    var configInfo = sfConfig?.ConfigInfo;
                    var rfManage = configInfo?.RadioFrequencyManage;
                    if(rfManage==null||!rfManage.IsSupportLoraInfo)
                    {
                        lock (lockObject)
                        {
                            Details.Add(new DeviceOperation() { DeviceName = deviceModel.AliasName, FailureReason = ResourceDictionaryManager.GetResource("Device_Operation_NotSupport") });
                        }
                        continue;
                    }
                }
                if (IsRadioGPSChecked && !await CheckGpsSupportAsync(deviceModel))
                {
                    lock (lockObject)
                    {
                        Details.Add(new DeviceOperation() { DeviceName = deviceModel.AliasName, FailureReason = ResourceDictionaryManager.GetResource("Device_Operation_NotSupport") });
                    }
                    continue;
                }


                // A null result from the builder is recorded as not supported, matching the
                // builder's zone precondition.
                var timeConfigOptions = BuildTimeConfigOptionsForDevice(deviceModel);
                if (timeConfigOptions == null)
                {
                    lock (lockObject)
                    {
                        Details.Add(new DeviceOperation() { DeviceName = deviceModel.AliasName, FailureReason = ResourceDictionaryManager.GetResource("Device_Operation_NotSupport") });
                    }
                    continue;
                }


                // The request is started without awaiting it here. Its success or error callback
                // completes the TaskCompletionSource, and on error the code is turned into a
                // Details entry first.
                var tcs = new TaskCompletionSource<bool>();
                new TimeManagerService(deviceModel)
                .ApplyTimeConfigAsync(deviceModel, timeConfigOptions,
                    () => { tcs.SetResult(true); },
                    (code) =>
                    {
                        ParseResultCodeToDetails(code, deviceModel);
                        tcs.SetResult(false);
                    });
                syncTaskList.Add(tcs.Task);
            }

            //等待所有设备的任务完成后，再显示结果
            await Task.WhenAll(syncTaskList);
            // Shown after all devices answered. In LoRa mode, a background refresh of the LoRa
            // display time follows, and it does not delay the returned result.
            ShowResult(baseSyncPlay, syncFailedTitle);
            // The result is true only when no device added a failure.
            if (IsRadioLoraChecked)
            {
                SetLoraDateTime();
            }
            //根据所有设备的处理结果返回相应的结果
            return Details.Count == 0 ? true : false;
        }

        /// <summary>
        /// 生成单个设备的对时配置
        /// </summary>
        private TimeConfigOptions BuildTimeConfigOptionsForDevice(DeviceModel deviceModel)
        {
            // Returns null under the same zone rule as ApplyTimeInfo, so the per-device call can
            // record a not-supported entry instead of throwing.
            if (SelectedTimeZone == null && !IsRadioLoraChecked)
            {
                return null;
            }
            // True when the chosen server's device serial equals this device. Such a device is
            // sent an empty server URL and its own serial, not a URL that points back at itself.
            var isLocalNtpDevice = SelectedNTPServer?.Data?.ToString() == deviceModel.Sn;
            // The cast to TimeSyncType relies on the two enums sharing numeric values. NtpLocal is
            // true whenever the chosen server is tied to a device serial. NtpServiceEnable is
            // false only in LoRa mode on a device whose TimeControl.NTPServer is on, and null
            // otherwise. UtcTimeMillis is filled only for manual mode, from the displayed date and
            // time. CloseLoraFirst applies only outside LoRa mode, and only to devices that report
            // LoRa info support.
            return new TimeConfigOptions
            {
                CorrectTimeType = (TimeSyncType)CorrectTimeType,
                NtpEnable = CorrectTimeType == CorrectTimeTypeEnum.NTP,
                NtpServer = isLocalNtpDevice ? "" : SelectedNTPServer?.Value ?? "",
                NtpDeviceSN = isLocalNtpDevice ? deviceModel.Sn : SelectedNTPServer?.Data?.ToString() ?? "",
                NtpLocal = SelectedNTPServer?.Data != null,
                GpsEnable = IsRadioGPSChecked,
                LoraEnable = IsRadioLoraChecked,
                LoraMode = ModeType.SLAVE,
                LoraGroupId = GroupID,
                LoraChannel = RFManageInfo.Channel,
                LoraAddress = RFManageInfo.Address,
                LoraTimeEnable = true,
                NtpServerEnable = false,
                NtpServiceEnable = IsRadioLoraChecked && deviceModel.SFConfig?.ConfigInfo?.TimeControl?.NTPServer == true ? false : (bool?)null,
                UtcTimeMillis = CorrectTimeType == CorrectTimeTypeEnum.Manual ? CalcUTC() : (long?)null,
                TimeZoneId = SelectedTimeZone?.Id,
                TimeZoneGmt = SelectedTimeZone?.Gmt,
                RfManageInfo = RFManageInfo,
                CloseLoraFirst = (IsRadioNtpChecked || IsRadioGPSChecked || IsRadioHandChecked)
                    && !IsRadioLoraChecked
                    && deviceModel.SFConfig?.ConfigInfo?.RadioFrequencyManage?.IsSupportLoraInfo == true,
                UseReadAndSetConfig = !IsRadioLoraChecked,
                ApplyLora = IsRadioLoraChecked,
                SetLoraSlaveOnly = false,
                SetZoneAfter = !IsRadioLoraChecked
            };
        }

        /// <summary>
        /// 检查设备状态，离线或登出时记录错误信息
        /// </summary>
        private bool GetDeviceStatus(DeviceModel deviceModel)
        {
            // Offline and online-but-not-logged devices get their own reason and return false.
            // Every other status returns true and adds nothing. This runs on the caller's thread,
            // outside any lock.
            switch (deviceModel.Status)
            {
                case DeviceStatus.Offline:
                    Details.Add(new DeviceOperation() { DeviceName = deviceModel.AliasName, FailureReason = ResourceDictionaryManager.GetResource("ScreenShotText_Offline") });
                    break;
                case DeviceStatus.OnlineNotLogged:
                    Details.Add(new DeviceOperation() { DeviceName = deviceModel.AliasName, FailureReason = ResourceDictionaryManager.GetResource("ScreenShotText_LogOut") });
                    break;
                default:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// 删除当前设备提供的NTP服务器
        /// </summary>
        private void OnDeleteNTPServiceSuc()
        {
            // Finds the first merged server entry whose DeviceSN matches the first device of the
            // group. Nothing happens when there is none.
            var serverAddress = originServerAddresses.FirstOrDefault(x => x.DeviceSN == _deviceModel?.Sn);
            if (serverAddress != null)
            {
                // Clears the notify flag for the duration of the call, then restores it.
                _isNotifyNTPServiceDelected = false;
                OnServesDeleted(new ComboBoxMenuItem() { Name = serverAddress.Name, Value = serverAddress.Url });
                _isNotifyNTPServiceDelected = true;
            }
        }

        /// <summary>
        /// 设置LORA适配时间
        /// </summary>
        private void SetLoraDateTime()
        {
            // Runs in the background and is not awaited, so ApplyTimeInfo returns before the LoRa
            // time is refreshed.
            Task.Run(async () =>
            {
                //取得支持lora和设备在线的
                var deviceModels = DeviceListService.Instance.QueryDeviceModels(x => x is { Status: DeviceStatus.OnlineLogged } && x.SFConfig?.ConfigInfo?.RadioFrequencyManage?.IsSupportLoraInfo == true);
                // The candidates come from the global device list, not from this group: every
                // logged-in device that reports LoRa info support.
                if (deviceModels == null) return;
                // Devices are handled one at a time. Each device that is a slave in the same
                // GroupID overwrites the LoRa display, so the last match in the list wins. A read
                // error just moves on to the next device.
                foreach (var deviceModel in deviceModels.ToList())
                {
                    var tcs = new TaskCompletionSource<bool>();
                    new TimeManagerService(deviceModel).GetRFInfo(
                        manageInfo =>
                        {
                            //获取相同lora的机器的时间
                            if (manageInfo.GroupID == GroupID && manageInfo.Mode == RFModel.SLAVE)
                            {
                                tcs.SetResult(true);
                            }
                            else
                            {
                                tcs.SetResult(false);
                            }
                        }, error =>
                        {
                            tcs.SetResult(false);
                        });
                    var ret = await tcs.Task;
                    //如果是 取得该设备的时区 用时区设置Lora日期
                    if (ret)
                    {
                        var tcs1 = new TaskCompletionSource();
                        new TimeManagerService(deviceModel).GetZone(obj =>
                        {
                            // GetZoneOrNull returns null for an id unknown to tzdb. That device is
                            // then skipped, and the display keeps its previous values.
                            DateTimeZone dateTimeZone = DateTimeZoneProviders.Tzdb.GetZoneOrNull(obj.timeZone);
                            if (dateTimeZone == null)
                            {
                                tcs1.SetResult();
                                return;
                            }
                            Instant now = SystemClock.Instance.GetCurrentInstant();
                            var zoneInterval = dateTimeZone.GetZoneInterval(now);
                            // The offset format always carries a sign, for example "UTC+02:00".
                            // AddZoneOffsetTime then adds 2 hours to the device's UTC time before
                            // the value is shown.
                            var offset = "UTC" + zoneInterval.WallOffset.ToString("+HH:mm", null);

                            // The device's millisecond timestamp is truncated to whole seconds by
                            // ConvertIntDateTime before the zone offset is applied.
                            var datetime = AddZoneOffsetTime(ConvertIntDateTime(obj.utcTimeMillis.ToString()), offset);
                            LoraCurrentTerminalTime = datetime?.ToString("yyyy-MM-dd") ?? _loraCurrentTerminalTime;
                            LoraTerminalTime = datetime?.ToString("HH:mm:ss") ?? _loraTerminalTime;
                            tcs1.SetResult();
                        }, code =>
                        {
                            tcs1.SetResult();
                        });
                        await tcs1.Task;
                    }
                }
            });
        }

        /// <summary>
        /// 读取设备设置， 并在这个基础上更新部分信息， 最后设置给设备
        /// </summary>
        /// <returns></returns>
        private async Task ReadAndSetConfig()
        {
            // Always configures the non-LoRa modes. The titles default to NTP, and GPS takes
            // precedence over manual.
            Details.Clear();
            var syncTaskList = new List<Task>();
            object lockObject = new object();

            var baseSyncPlay = ResourceDictionaryManager.GetResource("Time_NTP");
            var syncFailedTitle = ResourceDictionaryManager.GetResource("NtpSettingFailedTitle");


            if (IsRadioGPSChecked)
            {
                baseSyncPlay = ResourceDictionaryManager.GetResource("Time_GPS");
                syncFailedTitle = ResourceDictionaryManager.GetResource("GpsSettingFailedTitle");
            }
            else if (IsRadioHandChecked)
            {
                baseSyncPlay = ResourceDictionaryManager.GetResource("Time_Hand");
                syncFailedTitle = ResourceDictionaryManager.GetResource("HandSettingFailedTitle");
            }

            // Unlike ApplyTimeInfo, each device's full sequence runs as its own concurrently
            // started task. Failures recorded inside those tasks go to Details under the shared
            // lockObject.
            foreach (var deviceModel in _deviceModels)
            {
                if (!GetDeviceStatus(deviceModel))
                {
                    continue;
                }
                // The same lockObject is passed to every device task, so their direct Details
                // writes are serialized.
                var task = ProcessDeviceTimeSettingAsync(deviceModel, lockObject);
                syncTaskList.Add(task);
            }

            await Task.WhenAll(syncTaskList);
            ShowResult(baseSyncPlay, syncFailedTitle);
        }

        /// <summary>
        /// 处理单个设备的时间设置
        /// </summary>
        private async Task ProcessDeviceTimeSettingAsync(DeviceModel deviceModel, object lockObject)
        {
            if (deviceModel.Status == DeviceStatus.Offline)
            {
                lock (lockObject)
                {
                    Details.Add(new DeviceOperation() { DeviceName = deviceModel.AliasName, FailureReason = ResourceDictionaryManager.GetResource("ScreenShotText_Offline") });
                }
                return;
            }
            // Leaves a device that is its own NTP source untouched, as ApplyTimeInfo does.
            if (IsRadioNtpChecked && SelectedNTPServer?.Data?.ToString() == deviceModel.Sn)
            {
                return;
            }
            //非Lora模式下关闭RF管理
            if ((IsRadioNtpChecked || IsRadioGPSChecked || IsRadioHandChecked)
                && deviceModel.SFConfig?.ConfigInfo?.RadioFrequencyManage?.IsSupportLoraInfo == true
                && deviceModel.SFConfig?.ConfigInfo?.TimeControl?.Lora == true)
            {

                // Outside LoRa mode, a device that has LoRa time control on first gets its RF
                // manager disabled. If that fails, the device is abandoned, and
                // SetRFInfoForDeviceAsync has already recorded why.
                if (!await SetRFInfoForDeviceAsync(deviceModel))
                {
                    return;
                }
            }
            if (IsRadioGPSChecked)
            {
                if (!await CheckGpsSupportAsync(deviceModel))
                {
                    lock (lockObject)
                    {
                        Details.Add(new DeviceOperation() { DeviceName = deviceModel.AliasName, FailureReason = ResourceDictionaryManager.GetResource("Device_Operation_NotSupport") });
                    }
                    return;
                }
            }

            // The time config is written only after the RF and GPS steps have passed.
            await SetTimeConfigForDeviceAsync(deviceModel);
        }

        /// <summary>
        /// 异步设置设备的RF信息（Lora参数）
        /// </summary>
        private async Task<bool> SetRFInfoForDeviceAsync(DeviceModel deviceModel)
        {
            var tcs = new TaskCompletionSource<bool>();
            // This modifies the shared, bound RFManageInfo object rather than a copy, so Enable
            // stays false for every later use, including the options built for LoRa mode.
            RFManageInfo.Enable = false;
            var service = new ExternalDeviceService();
            service.SetDeviceModel(deviceModel);
            // The error value is cast to int and goes through the same reason mapping as the other
            // failures.
            service.SetRFInfo(RFManageInfo,
                success => { tcs.SetResult(true); },
                error => { ParseResultCodeToDetails((int)error, deviceModel); tcs.SetResult(false); });
            return await tcs.Task;
        }

        private Task<bool> CheckGpsSupportAsync(DeviceModel deviceModel)
        {
            // True only when the whole config chain exists and reports GPS.
            var supportGPS = deviceModel.SFConfig?.ConfigInfo?.TimeControl?.GPS == true;
            return Task.FromResult(supportGPS);
        }

        private static bool IsGpsTimeSyncCapabilitySupported(DeviceModel deviceModel)
        {
            return deviceModel.SFConfig?.ConfigInfo?.TimeControl?.GPS == true;
        }

        /// <summary>
        /// 异步设置设备的时间配置
        /// </summary>
        private async Task SetTimeConfigForDeviceAsync(DeviceModel deviceModel)
        {
            var tcs = new TaskCompletionSource<bool>();
            new TimeManagerService(deviceModel)
                .GetCorrectTimeInfo(configSdk =>
                {
                    // Reads the device's current config and keeps everything except the fields
                    // below. The server is empty when none is chosen, the device's existing server
                    // when the device is the chosen source itself, and the chosen URL otherwise.
                    var ntp = new Ntp
                    {
                        Enable = CorrectTimeType == CorrectTimeTypeEnum.NTP,
                        Server = SelectedNTPServer == null ? string.Empty : SelectedNTPServer.Data?.ToString() == deviceModel.Sn ? configSdk.Ntp.Server : SelectedNTPServer.Value
                    };
                    configSdk.Ntp = ntp;
                    // The master switch uses the device's previous Lora.Enable, because that flag
                    // is only overwritten on the next line. Moving that line above this one would
                    // change the result.
                    configSdk.Enabled = ntp.Enable || configSdk.Lora.Enable || IsRadioGPSChecked;
                    // GPS stays off whenever NTP is enabled, even if the GPS radio is checked.
                    configSdk.Gps.Enable = IsRadioGPSChecked && !ntp.Enable;
                    configSdk.Lora.Enable = IsRadioLoraChecked;
                    // The modified config is written back with a separate service instance. A
                    // failure at either the read or the write step lands in Details and completes
                    // the device's task as false.
                    new TimeManagerService(deviceModel)
                    .SetCorrectTimeConfig<Bll.Model.Device.SetResult>(configSdk,
                            setResult =>
                            {
                                NLogHelper.LogInfo(LogModuleType.UIMonitor, $"[{deviceModel.Sn}] {deviceModel.AliasName} 对时设置成功");
                                tcs.SetResult(true);
                            }, code =>
                            {
                                ParseResultCodeToDetails(code, deviceModel);
                                tcs.SetResult(false);
                            });
                }, code =>
                {
                    ParseResultCodeToDetails(code, deviceModel);
                    tcs.SetResult(false);
                });
            await tcs.Task;
        }


        /// <summary>
        /// 设置设备时间
        /// </summary>
        private void SetTimeToTerminal()
        {
            foreach (var deviceModel in _deviceModels)
            {
                // Sends the same local-to-UTC conversion of the displayed date and time to every
                // group device. The results are only logged, nothing waits for them, and Details
                // is not touched.
                new TimeManagerService(deviceModel).CalibrateTime<Bll.Model.Device.SetResult>(setResult =>
                {
                    NLogHelper.LogDebug(LogModuleType.UIMonitor, $"[{deviceModel.Sn}] {deviceModel.AliasName} Set Time To Terminal Success");
                }, code =>
                {
                    NLogHelper.LogDebug(LogModuleType.UIMonitor, $"[{deviceModel.Sn}] {deviceModel.AliasName} Set Time To Terminal Failure");
                }, CalcUTC());
            }
        }

        /// <summary>
        /// 计算UTC时间戳
        /// </summary>
        /// <returns></returns>
        private long CalcUTC()
        {
            // Joins the two display strings and parses them with Convert.ToDateTime, which follows
            // the current culture.
            var completeDate = Convert.ToDateTime(CurrentTerminalTime + " " + TerminalTime);
            return CalcUtcByGTMString(completeDate);
        }

        private long CalcUtcByGTMString(DateTime datetime)
        {
            DateTime current = datetime;
            // The sign is inverted to go from local time to UTC. For example, 12:00 at "+08:00"
            // gives h = 8, which is negated, so the result is 04:00. At "-05:30", the result is
            // 17:30.
            var offset = GetSelectedTimeZoneOffset().Substring(3);
            double h = double.Parse(offset.Substring(1, 2));
            double m = double.Parse(offset.Substring(4, 2));
            h += m / 60;
            if (offset[0].ToString() == "+")
            {
                h *= -1;
            }
            current = current.AddHours(h);

            //计算毫秒数
            TimeSpan sp = new TimeSpan(current.Ticks - new DateTime(1970, 1, 1, 0, 0, 0).Ticks);
            //获取总的毫秒数
            var millisecond = (long)sp.TotalMilliseconds;
            // Returns the milliseconds from the Unix epoch to the shifted value, which is treated
            // as a UTC wall time.
            return millisecond;
        }

        private DateTime? AddZoneOffsetTime(DateTime? now, string offset)
        {
            // Parses the same "UTC±HH:mm" shape, keeps the sign, and adds the offset. A null input
            // passes through as null.
            offset = offset.Substring(3);
            double h = double.Parse(offset.Substring(1, 2));
            double m = double.Parse(offset.Substring(4, 2));
            h += m / 60;
            if (offset[0].ToString() == "-")
            {
                h *= -1;
            }
            now = now?.AddHours(h);
            return now;
        }

        /// <summary>
        /// 设置时区
        /// </summary>
        private void SetTimeZone()
        {
            // Needs a selected zone. Id and Gmt go to every group device, and the results are only
            // logged.
            var timeZone = new TimeAndZone() { timeZone = SelectedTimeZone.Id, Gmt = SelectedTimeZone.Gmt };
            foreach (var deviceModel in _deviceModels)
            {
                new TimeManagerService(deviceModel).SetZone<Bll.Model.Device.SetResult>(timeZone, _ =>
                {
                    NLogHelper.LogDebug(LogModuleType.UIMonitor, $"[{deviceModel.Sn}] {deviceModel.AliasName} set time zone success");
                }, code =>
                {
                    NLogHelper.LogDebug(LogModuleType.UIMonitor, $"[{deviceModel.Sn}] {deviceModel.AliasName} set time zone failure");
                });
            }
        }

        #endregion

        /// <summary>
        /// 停止计时器
        /// </summary>
        public void Uc_StopEvent()
        {
            // Stopping and dropping the timer here mirrors OnUnLoad, so a later init starts a new
            // timer.
            timer?.Stop();
            timer = null;
            NLogHelper.LogDebug(LogModuleType.UIMonitor, $"[{_deviceModel?.Sn}] timer Uc_StopEvent {timer?.GetHashCode()}");
        }

        /// <summary>
        /// 获取所选时区当前的UTC偏移
        /// </summary>
        private string GetSelectedTimeZoneOffset()
        {
            // Requires a selected zone whose Id is a tzdb id. The offset is the wall offset at
            // this instant, so it includes daylight saving where it applies. For example, a zone
            // that is currently on summer time returns its summer offset, such as "UTC+02:00"
            // rather than "UTC+01:00".
            DateTimeZone dateTimeZone = DateTimeZoneProviders.Tzdb.GetZoneOrNull(SelectedTimeZone.Id);
            Instant now = SystemClock.Instance.GetCurrentInstant();
            var zoneInterval = dateTimeZone.GetZoneInterval(now);
            return "UTC" + zoneInterval.WallOffset.ToString("+HH:mm", null);
        }

        private void ShowErrorTips(string title, string detailWindowTitle, List<DeviceOperation> details)
        {
            // The ObservableCollection constructor copies the entries. A later Details.Clear by
            // the next apply therefore does not empty a popup that is already showing.
            ObservableCollection<DeviceOperation> detailsInfo = new ObservableCollection<DeviceOperation>(details);

            BatchOperationResultManager.Instance.ShowPopup(
                    BatchOperationResultBox.OperationStatus.Fail,
                    $"{title}{ResourceDictionaryManager.GetResource("Control_SetFailedTip")}",
                    () =>
                    {
                        // The detail window opens only from the popup's callback, and only when
                        // the copy holds entries.
                        if (detailsInfo == null)
                            return;

                        if (detailsInfo.Count <= 0)
                            return;

                        var debugDetailWindow = new BatchOperationDetail(detailWindowTitle, detailsInfo);
                        debugDetailWindow.Show();
                    }, 5
            );
        }

        private void ParseResultCodeToDetails(int resultCode, DeviceModel device)
        {
            // Each listed result code maps to its own resource key, and the first match returns.
            // Any code not listed falls back to Device_Operation_Failed, the same key that -1002
            // uses.
            if (resultCode == -1004)
            {
                Details.Add(new DeviceOperation()
                {
                    DeviceName = device.AliasName,
                    FailureReason = ResourceDictionaryManager.GetResource("Device_Operation_Timeout")
                });
                return;
            }
            if (resultCode == -1002)
            {
                Details.Add(new DeviceOperation()
                {
                    DeviceName = device.AliasName,
                    FailureReason = ResourceDictionaryManager.GetResource("Device_Operation_Failed")
                });
                return;
            }
            if (resultCode == -998)
            {
                Details.Add(new DeviceOperation()
                {
                    DeviceName = device.AliasName,
                    FailureReason = ResourceDictionaryManager.GetResource("ScreenShotText_Offline")
                });
                return;
            }
            if (resultCode == -999)
            {
                Details.Add(new DeviceOperation()
                {
                    DeviceName = device.AliasName,
                    FailureReason = ResourceDictionaryManager.GetResource("ScreenShotText_LogOut")
                });
                return;
            }
            if (resultCode == 37)
            {
                Details.Add(new DeviceOperation()
                {
                    DeviceName = device.AliasName,
                    FailureReason = ResourceDictionaryManager.GetResource("Lora_SyncTip")
                });
                return;
            }
            if (resultCode == PlayControlRepository.UNSUPPORT_PAUSE_ERROR)
            {
                Details.Add(new DeviceOperation()
                {
                    DeviceName = device.AliasName,
                    FailureReason = ResourceDictionaryManager.GetResource("Device_Operation_NotSupport")
                });
                return;
            }
            Details.Add(new DeviceOperation()
            {
                DeviceName = device.AliasName,
                FailureReason = ResourceDictionaryManager.GetResource("Device_Operation_Failed")
            });
        }

        public override string GetTitle()
        {
            return ResourceDictionaryManager.GetResource("Control_TimeSynchronization");
        }

        public override Task<bool> OnReadBack()
        {
            // Reports success without contacting any device. This panel has no read-back step, and
            // the parent is told to hide the button.
            return Task.FromResult(true);
        }

        protected override void OnUpdateDeviceModelList(List<DeviceModel> deviceModelList)
        {
            // Shows only the Apply button before the new group is stored.
            OnUpdateParentHandle?.Invoke(new MonitorHomeSettingUpdateInfo()
            {
                IsShowApplyBtn = true,
                IsShowReadBackBtn = false
            });
            _deviceModels = deviceModelList;
            // An empty list leaves this null. That is tolerated by the null-conditional log lines.
            _deviceModel = deviceModelList.FirstOrDefault();
            // Marks the panel as loading, then loads it for the new group. The same None step
            // makes the final state a real change.
            LoadType = LoadType.None;
            LoadType = init() ? LoadType.Success : LoadType.Failed;
        }

        public override async Task<bool> OnApply()
        {
            // Time settings are applied first. The sync-play step clears Details when it starts,
            // so it must not run until ApplyTimeInfo has computed its result.
            var timeApplySuccess = await ApplyTimeInfo();
            var syncPlaySuccess = await ApplySyncPlayAsync();
            // Both steps always run. The overall result is true only when neither step recorded
            // any failure.
            return timeApplySuccess & syncPlaySuccess;
        }
    }
}
