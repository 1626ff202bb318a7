/*
 * Shows the program list of the selected display device and lets the user play, pause, resume,
 * search and page through it. A device is chosen through OnUpdateDeviceModel (one device),
 * OnUpdateTreeDeviceModelList (a group) or the "ScreenShotSelectDevice" message. Each change of
 * SelectDeviceModel starts a debounced fresh load: InitDeviceProgramList calls
 * UpdateDeviceProgramList, which calls LoadDeviceProgram, which wraps the callback-based
 * DeviceProgramService in a Task. Messages subscribed in OnLoaded and removed in OnUnLoad keep
 * play status and list contents in step with device events. The load methods share _isLoading, the
 * pending-reload fields and the reused _getDeviceProgramRequest, while _clickChangePlayStatus
 * links user clicks to the next incoming status message.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Practices.Composite;
using Microsoft.Practices.Composite.Presentation.Commands;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using brireria.Core.Device.Model.Publish;
using Brireria.Core.Device.WebSocketChannel.Model.Program;
using Base.MessageCenter;
using Brireria.Base.Log;
using Base.TimingCalculations.Windows;
using Brireria.Base.Utils.Helper;
using Brireria.Base.TrackingPoint.Models.Enums;
using Brireria.Bll.Device.Control;
using Brireria.Bll.Program;
using Brireria.Bll.Model.Device;
using Brireria.Core.Device.Program.Model;
using Brireria.Core.Program.Model.Data;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.View;
using Brireria.UI.MonitorControl.Helper;
using Brireria.UI.MonitorControl.View.Home;

namespace Brireria.UI.MonitorControl.ViewModel.Home
{
    public class MonitorHomeProgramViewModel : AbsSettingViewModel
    {
        #region private  Field

        /// <summary>
        /// One request object is reused by every load. Its Page holds the last page fetched: a
        /// fresh load resets it to 1, a load-more adds one, and a failed load-more takes that step
        /// back.
        /// </summary>
        private readonly GetDeviceProgramRequest _getDeviceProgramRequest = new GetDeviceProgramRequest();

        /// <summary>
        /// Worked out after each successful load by comparing the server total with PageSize ×
        /// Page; LoadMoreItems does nothing while it is false.
        /// </summary>
        private bool _hasMoreData = default;

        private bool _isLoadingMore;

        /// <summary>
        /// Replaced during loads by the offline, logged-out, please-select-screen or no-program
        /// text, depending on which branch UpdateDeviceProgramList takes.
        /// </summary>
        private string _noDataTips = ResourceDictionaryManager.GetResource("Program_NoneText");

        #endregion

        #region Public Property

        /// <summary>
        /// 是否加载更多
        /// </summary>
        public bool HasMoreData
        {
            get => _hasMoreData;
            set => SetProperty(ref _hasMoreData, value);
        }

        /// <summary>
        /// 是否正在加载更多
        /// </summary>
        public bool IsLoadingMore
        {
            get => _isLoadingMore;
            set => SetProperty(ref _isLoadingMore, value);
        }

        /// <summary>
        /// 结果展示窗口，根据不同的情况展示不同的文本
        /// </summary>
        public string NoDataTips
        {
            get => _noDataTips;
            set => SetProperty(ref _noDataTips, value);
        }

        /// <summary>
        /// 设备列表
        /// </summary>
        private ObservableCollection<TreeDeviceItemModel> _deviceList = new ObservableCollection<TreeDeviceItemModel>();

        public ObservableCollection<TreeDeviceItemModel> DeviceList
        {
            get => _deviceList;
            set => SetProperty(ref _deviceList, value);
        }

        /// <summary>
        /// 搜索文本
        /// </summary>
        private string _lastSearchText = string.Empty;

        /// <summary>
        /// Bound search keyword. The field above holds the keyword of the last load that returned
        /// data, and OnSearchAction compares the two to skip repeated searches.
        /// </summary>
        private string _searchText = string.Empty;

        /// <summary>
        /// 当前TV上报的 SelectedDeviceSn
        /// </summary>
        private string _selectedDeviceSn = string.Empty;

        public string SearchText
        {
            get => _searchText;
            set => SetProperty(ref _searchText, value);
        }

        /// <summary>
        /// 选择设备
        /// </summary>
        private TreeDeviceItemModel _selectDeviceModel = null!;

        /// <summary>
        /// Reload requests go through this debouncer with a 300 ms window. InitDeviceProgramList
        /// hands it the device and a callback that reports completion only after the load task has
        /// finished.
        /// </summary>
        private readonly ActionDebouncer<TreeDeviceItemModel> _deviceProgramListDebouncer =
            new(TimeSpan.FromMilliseconds(300));

        public TreeDeviceItemModel SelectDeviceModel
        {
            get => _selectDeviceModel;
            set
            {
                // SetProperty returns true only when the value really changes, so assigning the
                // same instance again does not reload. The serial number used by the message
                // filters is still refreshed and becomes empty for null.
                if (SetProperty(ref _selectDeviceModel, value)) InitDeviceProgramList(_selectDeviceModel);
                _selectedDeviceSn = value?.SN ?? string.Empty;
            }
        }

        /// <summary>
        /// UpdateDeviceProgramList switches this between Loading during a fresh load, Status when a
        /// fresh load gets no data, and Content otherwise.
        /// </summary>
        private LoadType _loadType = LoadType.Content;

        public LoadType LoadType
        {
            get => _loadType;
            set => SetProperty(ref _loadType, value);
        }

        private ObservableCollection<PlayListData> _programList = new();

        public ObservableCollection<PlayListData> ProgramList
        {
            get => _programList;
            set => SetProperty(ref _programList, value);
        }

        /// <summary>
        /// Set for the whole run of UpdateDeviceProgramList and cleared in its finally block, so a
        /// second load cannot start in the middle of one.
        /// </summary>
        private bool _isLoading;

        /// <summary>
        /// Set when a fresh load is asked for while another is running. The finally block then
        /// starts one more load for the device saved in _pendingReloadDevice, so only the latest
        /// device request is kept.
        /// </summary>
        private bool _hasPendingReload;

        private TreeDeviceItemModel _pendingReloadDevice = null!;

        private bool _isSelectedGroup;

        /// <summary>
        /// Set just before a user-started play, pause or resume. The next play-status message skips
        /// its handling and clears the flag.
        /// </summary>
        private bool _clickChangePlayStatus;

        /// <summary>
        /// Cleared when a fresh load starts and set when a load completes. While it is false, a
        /// play event that matches no item does not start another reload.
        /// </summary>
        private bool _isUpdateDeviceProgramListSuccess;

        public bool IsSelectedGroup
        {
            get => _isSelectedGroup;
            set => SetProperty(ref _isSelectedGroup, value);
        }

        #endregion

        #region Command

        /// <summary>
        /// A new command is built on every get. It can always execute and reloads the list of the
        /// current device.
        /// </summary>
        public ICommand ReadBackCommand => new DelegateCommand<object>(OnReadBackAction, _ => true);

        private void OnReadBackAction(object obj)
        {
            InitDeviceProgramList(SelectDeviceModel);
        }

        #endregion

        #region LoadAndUnLoad

        public override void OnLoaded()
        {
            base.OnLoaded();
            NLogHelper.LogInfo(LogModuleType.UI,
                $"[PerfTiming] MonitorHomeProgramVM.OnLoaded vmHash={GetHashCode()}");
            // Each subscription here has a matching Unsubscribe in OnUnLoad with the same handler;
            // without it, the handlers would keep running after the view unloads.
            MessageCenter.Instance.Subscribe("ScreenShotSelectDevice", OnDeviceChangeAction);
            MessageCenter.Instance.Subscribe("DEVICE_PLAY_STATUS_CHANGED",
                OnDevicePlayStatusChangedAction);
            MessageCenter.Instance.Subscribe("DEVICE_PLAY_Count_CHANGED",
                OnDeviceProgramListChangedAction);
            MessageCenter.Instance.Subscribe("DEVICE_UDISK_MOUNT_STATUS_CHANGED",
                OnUdiskMountStatusChangedAction);
        }

        public override void OnUnLoad()
        {
            base.OnUnLoad();
            NLogHelper.LogInfo(LogModuleType.UI,
                $"[PerfTiming] MonitorHomeProgramVM.OnUnLoad vmHash={GetHashCode()}");
            MessageCenter.Instance.Unsubscribe("ScreenShotSelectDevice", OnDeviceChangeAction);
            MessageCenter.Instance.Unsubscribe("DEVICE_PLAY_STATUS_CHANGED",
                OnDevicePlayStatusChangedAction);
            MessageCenter.Instance.Unsubscribe("DEVICE_PLAY_Count_CHANGED",
                OnDeviceProgramListChangedAction);
            MessageCenter.Instance.Unsubscribe("DEVICE_UDISK_MOUNT_STATUS_CHANGED",
                OnUdiskMountStatusChangedAction);
        }

        private void OnUdiskMountStatusChangedAction(object? sender, MessageEventArgs e)
        {
            // Only messages carrying the selected device's serial number count. The list is
            // reloaded only if it currently holds a U-disk sourced item, so mount changes on
            // devices without such items are ignored.
            if (e.Data is not string sn || sn != _selectedDeviceSn) return;

            //列表中存在U盘即插即播节目时刷新
            if (ProgramList.Any(x => x.DeviceProgramSource == (int)ProgramSource.UDisk))
            {
                NLogHelper.LogInfo(LogModuleType.Usb,
                    $"{sn} OnUdiskMountStatusChangedAction found usb plug-and-play item, refresh list vmHash={GetHashCode()}");
                InitDeviceProgramList(SelectDeviceModel);
            }
        }

        private void OnDeviceProgramListChangedAction(object? sender, MessageEventArgs e)
        {
            // Two payload shapes are handled. A list of solutions removes every loaded item whose
            // Identifier matches, locally and with no request. A DeviceModel reloads the list, but
            // only for the selected device.
            if (e.Data is List<SolutionData> solutions)
            {
                //排除推送的节目列表
                var identifiersToRemove = solutions.Select(s => s.identifier).ToHashSet();
                var playListItemsToRemove = ProgramList.Where(x => identifiersToRemove.Contains(x.Identifier))
                    .ToList();
                foreach (var playListItem in playListItemsToRemove) ProgramList.Remove(playListItem);
                return;
            }

            if (e.Data is DeviceModel device)
            {
                //只处理当前选中的设备
                if (device.Sn == _selectedDeviceSn) InitDeviceProgramList(SelectDeviceModel);
            }
        }

        private void OnDevicePlayStatusChangedAction(object? sender, MessageEventArgs e)
        {
            // Handled only for the selected device and only when the user has not just clicked. A
            // click-triggered message still reaches the flag reset at the end.
            if (e.Data is WSPlayEvent playEvent && playEvent.Sn == SelectDeviceModel?.SN && !_clickChangePlayStatus)
            {
                var playListData = TryFindProgramForPlayEvent(playEvent);
                if (playListData == null)
                {
                    // Two or more U-disk items share the event's name, so no single item can be
                    // picked. Reloading would not resolve this, so the event is dropped.
                    if (IsAmbiguousUsbProgramName(playEvent))
                    {
                        NLogHelper.LogWarn(LogModuleType.Usb,
                            $"{playEvent.Sn} OnDevicePlayStatusChangedAction ambiguous usb program name={playEvent.Name}, skip InitDeviceProgramList type={playEvent.Type} programListCount={ProgramList.Count}");
                        return;
                    }

                    if (_isUpdateDeviceProgramListSuccess)
                    {
                        // 现有节目未在已加载列表中命中 → 拉取最新
                        NLogHelper.LogInfo(LogModuleType.Usb,
                            $"{playEvent.Sn} OnDevicePlayStatusChangedAction playListData null, will InitDeviceProgramList playType={playEvent.PlayType} id={playEvent.Id} programListCount={ProgramList.Count} vmHash={GetHashCode()}");
                        InitDeviceProgramList(SelectDeviceModel);
                    }
                    else
                        NLogHelper.LogInfo(LogModuleType.Usb,
                            $"{playEvent.Sn} OnDevicePlayStatusChangedAction playListData null, skip Init (updateSuccess=false) playType={playEvent.PlayType} id={playEvent.Id} identifier={playEvent.Identifier} programListCount={ProgramList.Count} vmHash={GetHashCode()}");

                    return;
                }

                // Maps the device action to the list status code: 1 for the three play kinds, 2
                // for pause, and 0 for stop or any other value.
                var statusCode = playEvent.PlayType switch
                {
                    (int)TerminalPlayActionType.Play => 1,
                    (int)TerminalPlayActionType.HierarchicalPlay => 1,
                    (int)TerminalPlayActionType.UsbPlay => 1,
                    (int)TerminalPlayActionType.Pause => 2,
                    (int)TerminalPlayActionType.Stop => 0,
                    _ => 0
                };
                // Every item currently at code 1 is reset before the target is set. For example,
                // if A is 1 and a Play event arrives for B, A becomes 0 and B becomes 1. A Pause
                // event for B resets B to 0 and then sets it to 2. Items at 2 are left as they
                // are.
                foreach (var item in ProgramList.Where(x => x.StatusCode == 1)) item.StatusCode = 0;

                playListData.StatusCode = statusCode;
                if (playEvent.PlayType == (int)TerminalPlayActionType.Stop)
                    NLogHelper.LogInfo(LogModuleType.Usb,
                        $"{playEvent.Sn} OnDevicePlayStatusChangedAction found playListData, stop => set StatusCode={statusCode} uuid={playListData.Uuid} identifier={playEvent.Identifier}");
                // The identifier reported by the device replaces a different stored one, so later
                // lookups by Identifier, such as PlayProgram's marking, match this item.
                if (!string.IsNullOrEmpty(playEvent.Identifier) &&
                    playListData.Identifier != playEvent.Identifier)
                    playListData.Identifier = playEvent.Identifier;
            }

            if (_clickChangePlayStatus) _clickChangePlayStatus = false;
        }

        /// <summary>
        /// 依次按 Uuid==Id、Identifier 在列表中查找节目；
        /// 若仍找不到且播放类型为导入中心(FromReceiveCenter)，再按 name 唯一匹配。
        /// </summary>
        private PlayListData? TryFindProgramForPlayEvent(WSPlayEvent playEvent)
        {
            // Matching order is Uuid against the event Id, then Identifier with an exact,
            // case-sensitive comparison, then the name fallback. The first hit wins.
            var byId = ProgramList.FirstOrDefault(x => x.Uuid == playEvent.Id);
            if (byId != null) return byId;

            if (!string.IsNullOrEmpty(playEvent.Identifier))
            {
                var byIdentifier = ProgramList.FirstOrDefault(x =>
                    string.Equals(x.Identifier, playEvent.Identifier, StringComparison.Ordinal));
                if (byIdentifier != null) return byIdentifier;
            }

            // The name fallback applies only to U-disk events and only when exactly one U-disk
            // item has that exact name. With two items named alike the method returns null, and
            // IsAmbiguousUsbProgramName then reports true.
            if (!string.IsNullOrEmpty(playEvent.Name) && playEvent.Type == (int)ProgramSource.UDisk)
            {
                var usbCandidates = ProgramList
                    .Where(x => x.DeviceProgramSource == (int)ProgramSource.UDisk &&
                                string.Equals(x.Name, playEvent.Name, StringComparison.Ordinal)).ToList();
                if (usbCandidates.Count == 1) return usbCandidates[0];
            }

            return null;
        }

        private bool IsAmbiguousUsbProgramName(WSPlayEvent playEvent)
        {
            // Uses the same conditions as the name fallback in TryFindProgramForPlayEvent, so it
            // is true exactly when that fallback failed because of more than one candidate.
            if (string.IsNullOrEmpty(playEvent.Name) || playEvent.Type != (int)ProgramSource.UDisk)
                return false;
            return ProgramList.Count(x =>
                x.DeviceProgramSource == (int)ProgramSource.UDisk &&
                string.Equals(x.Name, playEvent.Name, StringComparison.Ordinal)) > 1;
        }

        private void OnDeviceChangeAction(object? sender, MessageEventArgs e)
        {
            if (e.Data is string sn)
            {
                // The serial number is remembered even when no listed device has it. A later
                // OnUpdateTreeDeviceModelList can then select that device once it appears.
                _selectedDeviceSn = sn;
                var treeDeviceItemModel = DeviceList.FirstOrDefault(x => x.SN == _selectedDeviceSn);
                if (treeDeviceItemModel != null) SelectDeviceModel = treeDeviceItemModel;
            }
        }

        #endregion LoadAndUnLoad

        #region DeviceModelInit

        protected override void OnUpdateDeviceModel(DeviceModel deviceModel)
        {
            base.OnUpdateDeviceModel(deviceModel);
            // Single-device mode: the list is rebuilt to hold just one wrapper around the given
            // model, and assigning it as the selection starts the load.
            IsSelectedGroup = false;
            DeviceList.Clear();
            if (deviceModel != null)
            {
                _selectedDeviceSn = deviceModel.Sn;
                amt = deviceModel;
                SelectDeviceModel = new TreeDeviceItemModel(deviceModel);
                DeviceList.Add(SelectDeviceModel);
            }
            else
            {
                // Setting null reloads through the setter only if something was selected before.
                // The explicit call also covers the case where the selection was already null, and
                // the load then shows the please-select-screen tip.
                SelectDeviceModel = null;
                InitDeviceProgramList(SelectDeviceModel);
            }
        }

        public override void OnUpdateTreeDeviceModelList(List<TreeDeviceItemModel> treeDeviceModelList)
        {
            base.OnUpdateTreeDeviceModelList(treeDeviceModelList);
            // Group mode. Replacing the collection raises its change through SetProperty. The
            // explicit notification also covers the Clear branch, where the instance stays the
            // same.
            IsSelectedGroup = true;
            if (treeDeviceModelList != null)
                DeviceList = new ObservableCollection<TreeDeviceItemModel>(treeDeviceModelList);
            else
                DeviceList.Clear();

            RaisePropertyChanged("DeviceList");

            // A remembered serial number that is not in the new list gives null here; it does not
            // fall back to the first device. The first device is used only when no serial number
            // is remembered.
            SelectDeviceModel = !string.IsNullOrEmpty(_selectedDeviceSn)
                ? DeviceList.FirstOrDefault(x => x.SN == _selectedDeviceSn)!
                : DeviceList.FirstOrDefault()!;
            // With no device to select, the null load still runs so the please-select-screen tip
            // appears even if the setter saw no change.
            if (SelectDeviceModel == null) InitDeviceProgramList(null);
        }

        #endregion DeviceModelInit

        #region Request

        private void InitDeviceProgramList(TreeDeviceItemModel deviceModel)
        {
            // Every call is a fresh load (isLoadMore false). The completion callback runs on the
            // synchronization context captured when the debounced action executes.
            _deviceProgramListDebouncer.Debounce((device, result) =>
            {
                UpdateDeviceProgramList(device, false).ContinueWith(_ => { result(); },
                    TaskScheduler.FromCurrentSynchronizationContext());
            }, deviceModel);
        }

        private async Task UpdateDeviceProgramList(TreeDeviceItemModel treeDeviceModel, bool isLoadMore)
        {
            NLogHelper.LogInfo("开始UpdateDeviceProgramList");
            // A fresh load that arrives while a load is running is queued and runs after it ends;
            // a load-more is dropped. The debounce keeps most triggers from overlapping.
            if (_isLoading)
            {
                if (!isLoadMore)
                {
                    _pendingReloadDevice = treeDeviceModel;
                    _hasPendingReload = true;
                }
                return;
            }
            _isLoading = true;
            try
            {
                // Without a device, only the tip, paging flag and LoadType are reset. The early
                // return still reaches the finally block, which clears _isLoading.
                if (treeDeviceModel == null)
                {
                    NoDataTips = ResourceDictionaryManager.GetResource("BatchPublish_PleaseSelectScreen");
                    HasMoreData = false;
                    LoadType = LoadType.Content;
                    RaisePropertyChanged("ProgramList");
                    return;
                }

                // A fresh load empties the list and clears the success flag before any request. A
                // load-more keeps the existing items and only shows its own busy flag.
                if (!isLoadMore)
                {
                    LoadType = LoadType.Loading;
                    ProgramList.Clear();
                    _isUpdateDeviceProgramListSuccess = false;
                    IsLoadingMore = false;
                }
                else
                {
                    IsLoadingMore = true;
                }
                // For an offline or logged-out device no request is sent. On a fresh load the list
                // has already been cleared, so the offline or logged-out tip is shown over an
                // empty list.
                if (treeDeviceModel.Status != DeviceStatus.OnlineLogged)
                {
                    NoDataTips = treeDeviceModel.Status == DeviceStatus.Offline
                        ? ResourceDictionaryManager.GetResource("ScreenShotText_Offline")
                        : ResourceDictionaryManager.GetResource("ScreenShotText_LogOut");
                    HasMoreData = false;
                    _loadType = LoadType.Content;
                    RaisePropertyChanged("ProgramList");
                    RaisePropertyChanged("LoadType");
                    return;
                }

                NoDataTips = ResourceDictionaryManager.GetResource("Program_NoneText");

                var data = await LoadDeviceProgram(treeDeviceModel, isLoadMore);

                // Only a failed fresh load switches to Status. A failed load-more falls through
                // with its data null and ends in Content, keeping the items already shown.
                if (!isLoadMore && data == null)
                {
                    LoadType = LoadType.Status;
                    return;
                }

                if (data != null)
                {
                    _lastSearchText = SearchText;
                    var total = data.total;
                    // For example, with total 45 and PageSize 20, page 2 covers 40 items, so more
                    // data exists. Page 3 covers 60, so HasMoreData becomes false.
                    HasMoreData = total > (_getDeviceProgramRequest.PageSize * _getDeviceProgramRequest.Page);

                    // Items of the usbType program type are left out. Duration arrives in
                    // milliseconds and is divided by 1000 before formatting, and a missing,
                    // non-positive or "00:00" result shows "---". ProgramType comes from the
                    // current selection, not from the device passed in.
                    var newlyAdded = (data.programInfos ?? new List<ProgramInfo>()).Where(x =>
                            x.programType != DeviceProgramType.usbType)
                        .Select(x => new PlayListData
                        {
                            Uuid = x?.id ?? "",
                            Identifier = x?.identifier ?? "",
                            Duration = x?.programBaseInfo != null && x.programBaseInfo.duration > 0
                                ? FormatSeconds.FormatSecondsConvert(x.programBaseInfo.duration / 1000) == "00:00"
                                    ? "---"
                                    : FormatSeconds.FormatSecondsConvert(x.programBaseInfo.duration / 1000)
                                : "---",
                            ProgramType = SelectDeviceModel?.DeviceModel?.IsJtDevice() == true
                                ? ProgramType.JtProgram
                                : ProgramType.Common,
                            Name = x?.name ?? "",
                            StatusCode = x?.statusCode ?? 0,
                            DeviceProgramSource = x?.source ?? 0,
                            IsSchedule = x?.programType == DeviceProgramType.schedule,
                            Thumbpath = x?.thumbnailUrl ?? ""
                        });

                    ProgramList.AddRange(newlyAdded);
                }

                RaisePropertyChanged("ProgramList");
                LoadType = LoadType.Content;
                // 更新设备节目列表成功
                if (!_isUpdateDeviceProgramListSuccess) _isUpdateDeviceProgramListSuccess = true;
            }
            finally
            {
                // Runs on every exit path, including the early returns. A fresh load that was
                // queued during this run starts now through the debouncer with the last requested
                // device.
                _isLoading = false;
                if (isLoadMore) IsLoadingMore = false;
                NLogHelper.LogInfo("结束UpdateDeviceProgramList");
                if (_hasPendingReload)
                {
                    _hasPendingReload = false;
                    InitDeviceProgramList(_pendingReloadDevice);
                }
            }
        }

        private Task<DevicePlayListData?> LoadDeviceProgram(TreeDeviceItemModel treeDeviceModel, bool isLoadMore)
        {
            // A null device yields a completed null result, which a fresh load treats like a
            // failed request.
            if (treeDeviceModel == null) return Task.FromResult<DevicePlayListData?>(null);

            var tcs = new TaskCompletionSource<DevicePlayListData?>();

            // The service is a shared instance, so its device model is set before each request;
            // the request goes to whichever device was set last.
            DeviceProgramService.Instance.SetDeviceModel(treeDeviceModel.DeviceModel);
            // A fresh load always asks for page 1. A load-more asks for the stored page plus one,
            // with a missing page counted as 1, so it then asks for page 2. The keyword is read
            // from SearchText at request time.
            _getDeviceProgramRequest.Page = Math.Max(1, isLoadMore ? (_getDeviceProgramRequest.Page ?? 1) + 1 : 1);
            _getDeviceProgramRequest.CompleteKeyword = SearchText;
            DeviceProgramService.Instance.GetDeviceProgramList(result =>
            {
                // Only a successful result that includes a program list completes the task with
                // data. Any other result completes it with null, so the task never faults.
                if (result.IsSuccess)
                {
                    if (result.Data?.programInfos != null)
                    {
                        tcs.SetResult(result.Data);
                        return;
                    }
                }

                // Undoing the page step means a retried load-more asks for the same page again.
                // For example, page 2 becomes 3, the request fails, and Page goes back to 2.
                if (isLoadMore) _getDeviceProgramRequest.Page -= 1;
                tcs.SetResult(null);
                return;
            }, GetDeviceProgramRequest.ToDictionary(_getDeviceProgramRequest));

            return tcs.Task;
        }

        #endregion Request

        #region Action

        /// <summary>
        /// 节目播放/暂停/继续播放
        /// </summary>
        public void OnProgramClick(PlayListData playListData)
        {
            // U-disk plug-and-play items cannot be controlled by hand. A warning chosen by the
            // current status is shown and no command is sent.
            if (playListData.DeviceProgramSource == (int)ProgramSource.UDisk)
            {
                var msg = playListData.StatusCode == (int)ProgramStatusCode.PROGRAM_STATUS_PLAYING
                    ? ResourceDictionaryManager.GetResource("Program_usb_plugplay_no_manual_pause")
                    : ResourceDictionaryManager.GetResource("Program_usb_plugplay_no_manual_play");
                ResultBox.Instance.ShowResult(msg, ResultType.Warning, 3);
                return;
            }

            // The flag is set before the command goes out, so the device's next status message
            // does not overwrite the status set by the command callback.
            _clickChangePlayStatus = true;
            if (playListData.StatusCode == (int)ProgramStatusCode.PROGRAM_STATUS_PLAYING)
                PauseProgram(playListData);
            else if (playListData.StatusCode == (int)ProgramStatusCode.PROGRAM_STATUS_PAUSE)
                ResumeProgram(playListData);
            else
                PlayProgram(playListData);
        }

        private void PlayProgram(PlayListData playListData)
        {
            if (SelectDeviceModel == null)
            {
                NLogHelper.LogInfo("PlayProgram " + playListData.Name + " 节目未找到设备");
                ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Program_play_fail"),
                    ResultType.Error, 3);
                return;
            }

            PlayControlService.Instance.SetDeviceModel(SelectDeviceModel.DeviceModel);
            PlayControlService.Instance.StartPlay(result =>
            {
                MonitorControlTrackingUtil.TrackDeviceAction(TerminalControlOperationType.ProgramOnDemand,
                    SelectDeviceModel?.DeviceModel, result.IsSuccess, playListData.Identifier,
                    result.OriginalMessage ?? string.Empty);
                if (result.IsSuccess)
                {
                    // On a successful play, items with the played item's Identifier get code 1 and
                    // every other item, including paused ones, gets 0.
                    foreach (var item in ProgramList) item.StatusCode = item.Identifier == playListData.Identifier ? 1 : 0;
                }
                else
                {
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Program_play_fail"),
                        ResultType.Error, 3);
                }
            }, playListData.Identifier);
        }

        private void ResumeProgram(PlayListData playListData)
        {
            if (SelectDeviceModel == null)
            {
                NLogHelper.LogInfo("resumeProgram " + playListData.Name + " 节目未找到设备");
                ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Program_play_fail"),
                    ResultType.Error, 3);
                return;
            }

            PlayControlService.Instance.SetDeviceModel(SelectDeviceModel.DeviceModel);
            PlayControlService.Instance.ResumePlay(result =>
            {
                MonitorControlTrackingUtil.TrackDeviceAction(TerminalControlOperationType.ResumePlay,
                    SelectDeviceModel?.DeviceModel, result.IsSuccess, playListData.Identifier,
                    result.OriginalMessage ?? string.Empty);
                // Only the clicked item changes, to the playing code. The tracking call above
                // records the action whether or not it succeeded.
                if (result.IsSuccess)
                    playListData.StatusCode = (int)ProgramStatusCode.PROGRAM_STATUS_PLAYING;
                else
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Program_play_fail"),
                        ResultType.Error, 3);
            }, playListData.Identifier);
        }

        private void PauseProgram(PlayListData playListData)
        {
            if (SelectDeviceModel == null)
            {
                NLogHelper.LogInfo("PauseProgram " + playListData.Name + " 节目未找到设备");
                ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Program_pause_fail"),
                    ResultType.Error, 3);
                return;
            }

            PlayControlService.Instance.SetDeviceModel(SelectDeviceModel.DeviceModel);
            PlayControlService.Instance.PausePlay(result =>
            {
                MonitorControlTrackingUtil.TrackDeviceAction(TerminalControlOperationType.PausePlay,
                    SelectDeviceModel?.DeviceModel, result.IsSuccess, playListData.Identifier,
                    result.OriginalMessage ?? string.Empty);
                // Only the clicked item changes, to the pause code. Failure leaves its status as
                // it was and shows the pause-failed message.
                if (result.IsSuccess)
                    playListData.StatusCode = (int)ProgramStatusCode.PROGRAM_STATUS_PAUSE;
                else
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Program_pause_fail"),
                        ResultType.Error, 3);
            }, playListData.Identifier);
        }

        /// <summary>
        /// 搜索
        /// </summary>
        public void OnSearchAction()
        {
            // The comparison is against the keyword of the last load that returned data. After a
            // failed search, repeating the same keyword therefore still reloads.
            if (SearchText == _lastSearchText)
            {
                NLogHelper.LogInfo("OnSearchAction search text is not change");
                return;
            }

            InitDeviceProgramList(SelectDeviceModel);
        }

        #endregion Action

        #region LoadMore

        /// <summary>
        /// 手动加载更多
        /// </summary>
        public void LoadMoreItems()
        {
            // Skipped when the last page has been reached or any load is running; the running-load
            // check prevents stepping the page number while a fresh load resets it.
            if (!HasMoreData || _isLoading)
            {
                NLogHelper.LogInfo(
                    $"LoadMoreItems skipped: HasMoreData={HasMoreData}, IsLoading={_isLoading}");
                return;
            }

            // Calls the loader directly, bypassing the debouncer, without awaiting the task. Any
            // result reaches the list through the loader itself.
            UpdateDeviceProgramList(SelectDeviceModel, true);
        }

        #endregion LoadMore
    }
}
