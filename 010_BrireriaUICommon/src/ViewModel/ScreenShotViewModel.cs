/*
 * Abstract view model for a grid of device screenshot tiles, shown nine per page, with a pop-up
 * window for a single tile. A subclass fills _deviceModels (after Clear) and calls UpdatePageInfo,
 * then OnGetScreenShot. OnGetScreenShot takes the current page's devices, asks
 * BatchGetScreenShotService for their tile models and registers three WebSocket topic handlers per
 * device SN, all tagged with this instance's GUID. Source-switch and play events, MessageCenter
 * broadcasts and device status changes then queue, remove or refresh capture tasks for single
 * tiles. OnLoaded and OnUnLoad attach and detach the MessageCenter and language listeners, and
 * OnUnLoad also drops all tiles and tasks.
 */
using Base.MessageCenter;

using BLL.Program;

using Config;

using Microsoft.Practices.Composite;
using Microsoft.Practices.Composite.Presentation.Commands;

using Brireria.Base.Log;
using Brireria.Base.Network.WebSocket;
using Brireria.Base.Utils.Helper;
using Brireria.Base.Utils.Models;
using Brireria.Bll.Device;
using Brireria.Bll.Model.Device;
using brireria.Core.Device.Model.Device;
using Brireria.Core.Device.WebSocketChannel;
using Brireria.Core.Device.WebSocketChannel.Model;
using Brireria.Core.Device.WebSocketChannel.Model.Program;
using Brireria.Core.Device.WebSocketChannel.Model.ScreenSource;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.View;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace Brireria.UI.Common.ViewModel
{
    /// <summary>
    /// Paging, subscription bookkeeping and window state live here; subclasses supply the device
    /// list and decide when to build pages and fetch screenshots.
    /// </summary>
    public abstract class ScreenShotViewModel : UiDeviceSelectedViewModel
    {
        /// <summary>
        /// Set by OnLoaded; OnGetScreenShot only subscribes or unsubscribes WebSocket topics while
        /// this is true, so a fetch before loading fills tiles without handlers.
        /// </summary>
        protected bool IsOnLoaded;
        private IMessageSubscription? _deviceStatusChangedSubscription;
        private IMessageSubscription? _screenSourceSwitchSubscription;
        /// <summary>
        /// Per-instance tag passed to every RegisterTopicHandler and UnregisterTopicHandler call,
        /// so unsubscribing removes only this view model's handlers for an SN and leaves other view
        /// models watching the same device untouched.
        /// </summary>
        private readonly string _currentGuid = Guid.NewGuid().ToString();
        private readonly bool _isSingle;
        private DeviceModelScreenShotInfo? _screenShot;
        private bool _isNeedFlipPages;
        /// <summary>
        /// Page size for _screenShotPages, and the tile count a page is padded up to when paging is
        /// on.
        /// </summary>
        private const int MaxScreenShotCount = 9;
        /// <summary>
        /// Zero-based index into _screenShotPages; reset by UpdatePageInfo and moved by the
        /// previous and next page commands.
        /// </summary>
        private int _currentScreenShotPageIndex;
        private bool _isShowPrePage;
        private bool _isShowNextPage;
        private ScreenShotWindows? _screenShotWindows;
        private ScreenShotFullScreenMode _fullScreenMode = ScreenShotFullScreenMode.Monitoring;
        private BitmapSource? _frozenFrameImage;
        private DateTime? _frozenScreenShotTime;
        /// <summary>
        /// Language captured at construction; OnLoaded compares it with the current app language to
        /// catch a change made while this view was not loaded.
        /// </summary>
        private LanguageType _languageType = CommonAppConfig.AppCurrentLanguage;
        private ObservableCollection<DeviceModelScreenShotInfo> _screenShots = [];

        /// <summary>
        /// Full device list across all pages; the WebSocket handlers also look devices up here by
        /// SN to queue capture tasks.
        /// </summary>
        protected readonly List<DeviceModel> _deviceModels = [];
        /// <summary>
        /// Chunks of _deviceModels, each at most MaxScreenShotCount long, built by UpdatePageInfo.
        /// </summary>
        private readonly List<List<DeviceModel>> _screenShotPages = [];

        private readonly DelegateCommand<DeviceModelScreenShotInfo> _openMonitoringCommand;
        private readonly DelegateCommand<DeviceModelScreenShotInfo> _manualScreenShotCommand;

        /// <summary>
        /// isSingle is only stored and exposed through IsSingle.
        /// </summary>
        protected ScreenShotViewModel(bool isSingle) : base(false)
        {
            _isSingle = isSingle;
            // Opening in monitoring mode does nothing unless CanOpenMonitoring passes for the
            // tile.
            _openMonitoringCommand = new DelegateCommand<DeviceModelScreenShotInfo>(info =>
            {
                OpenScreenShotWindow(info, ScreenShotFullScreenMode.Monitoring);
            }, _ => true);
            // Fire-and-forget: the task is discarded, so the command returns before the capture
            // finishes and the frame window opens later, only on success.
            _manualScreenShotCommand = new DelegateCommand<DeviceModelScreenShotInfo>(info =>
            {
                _ = ManualScreenShotAndOpenFrameAsync(info);
            }, _ => true);
        }

        /// <summary>
        /// On a tree selection change, clears cached program lists for every non-empty SN in the
        /// current device list, then unregisters this instance's topic handlers for all of those
        /// SNs, before the subclass loads a new selection.
        /// </summary>
        protected override void OnTreeItemSelectChanged(TreeItemModel model)
        {
            foreach (var sn in _deviceModels.Select(x => x.Sn).Where(sn => !string.IsNullOrEmpty(sn)))
            {
                NormalSingleton<DeviceProgramManager>.Instance.ClearDeviceProgramListCacheBySn(sn);
            }

            // 清除当前页面的设备订阅
            {
                List<string> curDeviceSnArr = new();
                foreach (var sn in _deviceModels.Select(x => x.Sn))
                {
                    curDeviceSnArr.Add(sn);
                }
                UnSubscribes(curDeviceSnArr);
            }
        }

        /// <summary>
        /// Disposes any existing MessageCenter subscriptions before creating new ones, so repeated
        /// loads without an unload never stack duplicate handlers.
        /// </summary>
        public override void OnLoaded()
        {
            IsOnLoaded = true;
            base.OnLoaded();
            CommonAppConfig.AppLanguageChanged += LangChanged;
            _deviceStatusChangedSubscription?.Dispose();
            _screenSourceSwitchSubscription?.Dispose();

            _deviceStatusChangedSubscription = MessageCenter.Instance.Subscribe("DeviceStatusChanged", DeviceModelChanged);
            _screenSourceSwitchSubscription = MessageCenter.Instance.Subscribe("DEVICE_SCREEN_SOURCE_SWITCHED", OnScreenSourceSwitchMessageCenter);

            // If the language changed while unloaded, the tiles' text is refreshed now, because
            // LangChanged was detached during that time.
            if (_languageType != CommonAppConfig.AppCurrentLanguage)
            {
                LangChanged(this, _languageType);
            }
        }

        /// <summary>
        /// Teardown: restarts the batch service loop, unregisters topic handlers for every tile SN,
        /// drops MessageCenter and language listeners, closes any open window, and finally removes
        /// capture tasks and empties the tile collections.
        /// </summary>
        public override void OnUnLoad()
        {
            base.OnUnLoad();
            NLogHelper.LogInfo(LogModuleType.ScreenshotState, $"{GetHashCode()} OnUnLoad");
            BatchGetScreenShotService.Instance.RestartProcessingLoop();
            // 清除当前页面的设备订阅
            List<string> curDeviceSnArr = new();
            foreach (var sn in ScreenShots.Select(x => x.Sn))
            {
                curDeviceSnArr.Add(sn);
            }
            UnSubscribes(curDeviceSnArr);
            _deviceStatusChangedSubscription?.Dispose();
            _deviceStatusChangedSubscription = null;
            _screenSourceSwitchSubscription?.Dispose();
            _screenSourceSwitchSubscription = null;
            CommonAppConfig.AppLanguageChanged -= LangChanged;
            // 关闭当前窗口
            CloseScreenShotWindow();
            ClearScreenShotState();
        }

        public bool IsSingle => _isSingle;
        public DeviceModelScreenShotInfo? ScreenShot
        {
            get => _screenShot;
            set => SetProperty(ref _screenShot, value);
        }

        public ObservableCollection<DeviceModelScreenShotInfo> ScreenShots
        {
            get => _screenShots;
            set => SetProperty(ref _screenShots, value);
        }

        public bool IsNeedFlipPages
        {
            get => _isNeedFlipPages;
            set => SetProperty(ref _isNeedFlipPages, value);
        }

        /// <summary>
        /// Empties both the device list and its pages; UpdatePageInfo appends pages without
        /// clearing, so this must run before a new device list is paged.
        /// </summary>
        protected void Clear()
        {
            _deviceModels.Clear();
            _screenShotPages.Clear();
        }

        /// <summary>
        /// Splits _deviceModels into pages of nine and goes back to page 0. Example: 20 devices
        /// give pages of 9, 9 and 2, IsNeedFlipPages is true, previous is hidden and next shown (3
        /// - 1 &gt; 0).
        /// </summary>
        protected void UpdatePageInfo()
        {
            _currentScreenShotPageIndex = 0;
            IsNeedFlipPages = _deviceModels.Count > MaxScreenShotCount;
            // The stride equals the page size, and Take on the last chunk returns whatever remains
            // (2 in the 20-device example).
            for (int i = 0; i < _deviceModels.Count; i += MaxScreenShotCount)
            {
                _screenShotPages.Add(_deviceModels.Skip(i).Take(MaxScreenShotCount).ToList());
            }
            UpdateShowPreOrNextPage();
        }

        /// <summary>
        /// Recomputes both arrow flags from the page index. Example with 3 pages: index 0 shows
        /// next only, index 1 shows both, index 2 shows previous only, since 3 - 1 &gt; 2 is false.
        /// </summary>
        private void UpdateShowPreOrNextPage()
        {
            if (IsNeedFlipPages == false)
            {
                IsShowPrePage = false;
                IsShowNextPage = false;
                return;
            }
            IsShowPrePage = _currentScreenShotPageIndex != 0;
            IsShowNextPage = _screenShotPages.Count - 1 > _currentScreenShotPageIndex;
        }

        public bool IsShowPrePage
        {
            get => _isShowPrePage;
            set => SetProperty(ref _isShowPrePage, value);
        }

        /// <summary>
        /// A new command object is built on every read of this property. The index is not
        /// bounds-checked here; the IsShowPrePage and IsShowNextPage flags are what record whether
        /// a neighbouring page exists.
        /// </summary>
        public ICommand PrePageCommand => new DelegateCommand<object>(res =>
        {
            // After the move the arrows are recomputed, then the new page's screenshots are
            // fetched, replacing tiles and subscriptions.
            _currentScreenShotPageIndex--;
            UpdateShowPreOrNextPage();
            // 截图
            OnGetScreenShot();
        }, _ => true);

        public bool IsShowNextPage
        {
            get => _isShowNextPage;
            set => SetProperty(ref _isShowNextPage, value);
        }

        public ICommand NextPageCommand => new DelegateCommand<object>(res =>
        {
            _currentScreenShotPageIndex++;
            UpdateShowPreOrNextPage();
            // 截图
            OnGetScreenShot();
        }, _ => true);

        /// <summary>
        /// Raises IsDownloadVisible only when the mode actually changes, since that property is
        /// computed from this one.
        /// </summary>
        public ScreenShotFullScreenMode FullScreenMode
        {
            get => _fullScreenMode;
            private set
            {
                if (SetProperty(ref _fullScreenMode, value))
                {
                    RaisePropertyChanged(nameof(IsDownloadVisible));
                }
            }
        }

        /// <summary>
        /// Download is offered only in frame-capture mode.
        /// </summary>
        public bool IsDownloadVisible => FullScreenMode == ScreenShotFullScreenMode.FrameCapture;

        /// <summary>开启帧捕获时缩略图的离线快照。</summary>
        public BitmapSource? FrozenFrameImage
        {
            get => _frozenFrameImage;
            private set => SetProperty(ref _frozenFrameImage, value);
        }

        /// <summary>帧捕获窗口展示图捕获时间。</summary>
        public DateTime? FrozenScreenShotTime
        {
            get => _frozenScreenShotTime;
            private set => SetProperty(ref _frozenScreenShotTime, value);
        }

        public ICommand OpenMonitoringCommand => _openMonitoringCommand;
        public ICommand ManualScreenShotCommand => _manualScreenShotCommand;

        /// <summary>
        /// Monitoring needs a tile whose state is displayable and which already holds an image;
        /// placeholder or offline tiles fail this check.
        /// </summary>
        private static bool CanOpenMonitoring(DeviceModelScreenShotInfo? info)
        {
            return info is not null
                   && info.ScreenShotState.IsDisplayScreenShot()
                   && info.Image is not null;
        }

        /// <summary>
        /// Opens the single pop-up window for a tile. Both modes need an image and a displayable
        /// state, monitoring through CanOpenMonitoring and frame capture through the inline check.
        /// Any existing window is closed first, so each view model has at most one window open.
        /// </summary>
        public void OpenScreenShotWindow(DeviceModelScreenShotInfo deviceModelScreenShotInfo, ScreenShotFullScreenMode mode)
        {
            if (mode == ScreenShotFullScreenMode.Monitoring && !CanOpenMonitoring(deviceModelScreenShotInfo))
            {
                return;
            }

            if (mode == ScreenShotFullScreenMode.FrameCapture)
            {
                if (deviceModelScreenShotInfo.Image is null || !deviceModelScreenShotInfo.ScreenShotState.IsDisplayScreenShot())
                {
                    return;
                }
            }

            CloseScreenShotWindow();
            // ScreenShot and the mode are set before the window is created, because the window
            // uses this view model as its DataContext.
            ScreenShot = deviceModelScreenShotInfo;
            FullScreenMode = mode;
            if (mode == ScreenShotFullScreenMode.FrameCapture)
            {
                // Frame capture shows a frozen copy, so later updates to the tile's Image do not
                // change the captured frame. The time falls back to now when the tile has none.
                FrozenFrameImage = CloneBitmapImage(deviceModelScreenShotInfo.Image);
                FrozenScreenShotTime = deviceModelScreenShotInfo.ScreenShotTime ?? DateTime.Now;
            }
            else
            {
                ClearFrozenFrame();
            }
            _screenShotWindows = new ScreenShotWindows { DataContext = this };
            // Listens for the user closing the window so the reference and full-screen state are
            // reset.
            _screenShotWindows.Closed += OnScreenShotWindowClosed;
            _screenShotWindows.Show();
        }

        /// <summary>
        /// 截图管理自动截图区点击打开帧捕获视图
        /// </summary>
        public void OpenFrameCaptureWindow(DeviceModelScreenShotInfo deviceModelScreenShotInfo)
        {
            OpenScreenShotWindow(deviceModelScreenShotInfo, ScreenShotFullScreenMode.FrameCapture);
        }

        /// <summary>
        /// Triggers a manual capture on the tile; the frame window opens only if the capture
        /// reports success and left an image. ConfigureAwait(true) resumes on the captured context,
        /// which the WPF window creation in OpenScreenShotWindow relies on.
        /// </summary>
        public async Task ManualScreenShotAndOpenFrameAsync(DeviceModelScreenShotInfo deviceModelScreenShotInfo)
        {
            var ok = await deviceModelScreenShotInfo.OnManualScreenShot().ConfigureAwait(true);
            if (ok && deviceModelScreenShotInfo.Image is not null)
            {
                OpenFrameCaptureWindow(deviceModelScreenShotInfo);
            }
        }

        /// <summary>
        /// 关闭客户端截图窗口
        /// </summary>
        public void CloseScreenShotWindow()
        {
            if (_screenShotWindows is null)
            {
                return;
            }

            // The Closed handler is detached before Close, so closing from code resets state once
            // here instead of also running OnScreenShotWindowClosed.
            _screenShotWindows.Closed -= OnScreenShotWindowClosed;
            _screenShotWindows.Close();
            _screenShotWindows = null;
            ResetFullScreenState();
        }

        /// <summary>
        /// Handles a window closed by the user: detaches itself, drops the reference and returns to
        /// monitoring mode with no frozen frame.
        /// </summary>
        private void OnScreenShotWindowClosed(object? sender, EventArgs e)
        {
            if (sender is ScreenShotWindows window)
            {
                window.Closed -= OnScreenShotWindowClosed;
            }

            _screenShotWindows = null;
            ResetFullScreenState();
        }

        /// <summary>
        /// Returns to monitoring mode and clears the frozen image and time; called whenever the
        /// window goes away.
        /// </summary>
        private void ResetFullScreenState()
        {
            FullScreenMode = ScreenShotFullScreenMode.Monitoring;
            ClearFrozenFrame();
        }

        private void ClearFrozenFrame()
        {
            FrozenFrameImage = null;
            FrozenScreenShotTime = null;
        }

        /// <summary>
        /// Copies the bitmap into a WriteableBitmap and freezes it, making the copy immutable and
        /// usable across threads; returns null for a null source.
        /// </summary>
        private static BitmapSource? CloneBitmapImage(BitmapImage? source)
        {
            if (source is null)
            {
                return null;
            }

            var frozen = new WriteableBitmap(source);
            frozen.Freeze();
            return frozen;
        }

        /// <summary>
        /// Works from a snapshot of the tiles, because the collection is emptied partway through.
        /// </summary>
        private void ClearScreenShotState()
        {
            List<DeviceModelScreenShotInfo> oldScreenShots = ScreenShots.ToList();
            // 先移除截图任务
            foreach (var screenShot in oldScreenShots)
            {
                // Capture tasks are removed first, so the batch service stops writing into tiles
                // that are about to be dropped.
                BatchGetScreenShotService.Instance.RemoveGetScreenShotTask(screenShot);
            }
            // 立刻清空容器
            UiDispatcherHelper.Invoke(() =>
            {
                ScreenShots.Clear();
                ScreenShot = null;
                Clear();
            }, DispatcherPriority.Normal);
            // 在主线程安排图像与时间清空（无等待，但顺序一致）
            UiDispatcherHelper.Post(() =>
            {
                foreach (var screenShot in oldScreenShots)
                {
                    screenShot.Image = null;
                    screenShot.ScreenShotTime = null;
                }
            }, DispatcherPriority.ApplicationIdle);
        }

        /// <summary>
        /// 翻页截图
        /// </summary>
        public async void OnGetScreenShot()
        {
            NLogHelper.LogInfo(LogModuleType.ScreenshotState, "开始截图");
            // Old SNs are captured before the collection is cleared; blanks and duplicates are
            // dropped, so placeholder tiles never reach UnSubscribes.
            var oldSnList = ScreenShots.Select(x => x.Sn).Where(sn => !string.IsNullOrWhiteSpace(sn)).Cast<string>().Distinct().ToList();
            List<DeviceModel> curDeviceModels = new();
            // An index past the last page, including when no pages have been built, yields an
            // empty device list instead of an exception.
            if (_screenShotPages.Count > _currentScreenShotPageIndex)
            {
                curDeviceModels = _screenShotPages[_currentScreenShotPageIndex];
            }
            var screenShotInfos = BatchGetScreenShotService.Instance.GetScreenShotInfos(curDeviceModels);
            NLogHelper.LogInfo(LogModuleType.ScreenshotState, $"截图返回 {screenShotInfos?.Count}");
            CloseScreenShotWindow();

            if (IsOnLoaded && oldSnList.Count > 0)
            {
                UnSubscribes(oldSnList);
            }

            ScreenShots.Clear();
            if (screenShotInfos is not null)
            {
                ScreenShots.AddRange(screenShotInfos);
                // When paging is on, a short page is filled with UnDisplay placeholders up to
                // nine. Example: a last page of 2 devices gets 7 placeholders, so the grid keeps
                // the same nine cells on every page.
                if (IsNeedFlipPages && screenShotInfos.Count < MaxScreenShotCount)
                {
                    for (int i = screenShotInfos.Count; i < MaxScreenShotCount; i++)
                    {
                        ScreenShots.Add(new DeviceModelScreenShotInfo() { ScreenShotState = ScreenShotState.UnDisplay });
                    }
                }
                // 订阅监听消息
                if (IsOnLoaded)
                {
                    // Subscribes gets every tile, placeholders included; those carry no SN set
                    // here and are skipped by the blank-SN check in Subscribes.
                    List<DeviceModelScreenShotInfo> list = ScreenShots.ToList();
                    Subscribes(list);
                }
            }

            NLogHelper.LogInfo(LogModuleType.ScreenshotState, "完成截图");
        }

        /// <summary>
        /// Stores the new language and refreshes each tile's text from a snapshot of the
        /// collection; any exception is logged and not rethrown, so a failure here does not reach
        /// the language event's caller.
        /// </summary>
        private void LangChanged(object? sender, LanguageType e)
        {
            try
            {
                _languageType = e;
                NLogHelper.LogInfo($"ScreenShotViewModel LangChanged {e}");
                foreach (var deviceModelScreenShotInfo in ScreenShots.ToList())
                {
                    deviceModelScreenShotInfo.UpdateLanguage();
                }
            }
            catch (Exception exception)
            {
                NLogHelper.LogError("多语言异常", exception);
            }
        }

        /// <summary>
        /// Registers three topic handlers (source switch, play event, region program info) for each
        /// tile with a non-blank SN, all tagged with _currentGuid so UnSubscribes can remove them
        /// as a group.
        /// </summary>
        private void Subscribes(List<DeviceModelScreenShotInfo> deviceModelScreenShotInfos)
        {
            foreach (var deviceModelScreenShotInfo in deviceModelScreenShotInfos)
            {
                if (!string.IsNullOrWhiteSpace(deviceModelScreenShotInfo.Sn))
                {
                    NLogHelper.LogInfo(LogModuleType.ScreenshotState, $"{deviceModelScreenShotInfo.Sn} Subscribes tag:{_currentGuid} {deviceModelScreenShotInfo.GetHashCode()}");
                    SubscribeSourceSwitch(deviceModelScreenShotInfo.Sn, deviceModelScreenShotInfo);
                    SubscribePlayChanged(deviceModelScreenShotInfo.Sn, deviceModelScreenShotInfo);
                    SubscribeRegionPlayProgramInfo(deviceModelScreenShotInfo.Sn, deviceModelScreenShotInfo);
                }
            }
        }

        // 1. 当手动切换内外源的接口调用完成后，刷新截图接口
        // 2. websocket 如果切换完成，刷新截图接口
        private void SubscribeSourceSwitch(string sn, DeviceModelScreenShotInfo deviceModelScreenShotInfo)
        {
            // Each handler checks both the topic name and the SN before acting. Of the switch
            // steps, only AfterSwitch with a data payload reaches the tile; a null message, null
            // data or any other step is dropped.
            WebSocketManager.Instance.RegisterTopicHandler(sn, MessageTopic.source_switch_step, true, (topic, resultSn, result) =>
            {
                if (topic == MessageTopic.source_switch_step.ToString() && resultSn.Equals(sn))
                {
                    // Only the AfterSwitch step with a data payload updates the tile; intermediate
                    // switch steps are ignored.
                    var webMessage = iJsonConvert.DeserializeObject<WSMessage<WSSourceSwitchStep>>(Encoding.UTF8.GetString(result.Span));
                    if (webMessage is not null && webMessage.data is not null)
                    {
                        if (webMessage.data.Step == SourceSwitchStep.AfterSwitch)
                        {
                            if (webMessage.data.Data is not null)
                            {
                                deviceModelScreenShotInfo.UpdateSourceFromWebSocket(
                                    webMessage.data.Data.IsInternalSource,
                                    webMessage.data.Data.Name);
                                CheckWSScreenSourceStateChange(webMessage.data.Data, deviceModelScreenShotInfo);
                            }
                        }
                    }
                }
            }, _currentGuid);
        }

        /// <summary>
        ///     切源后更新 UI（截图状态、界面显示）。
        /// </summary>
        private void ApplyScreenSourceSwitchAfter(
            bool isInternalSource, string name,
            DeviceModelScreenShotInfo deviceModelScreenShotInfo, string origin, string correlationId)
        {
            if (isInternalSource)
            {
                if (origin == "MessageCenter"
                    || deviceModelScreenShotInfo.ScreenShotState == ScreenShotState.OutsideSource)
                {
                    NLogHelper.LogInfo(LogModuleType.ScreenshotState, $"{deviceModelScreenShotInfo.Sn} SourceSwitch origin={origin} corr={correlationId} 切到内源，重新获取截图");
                    // Refetches the whole current page, not only this tile.
                    OnGetScreenShot();
                }
                else
                {
                    NLogHelper.LogInfo(LogModuleType.ScreenshotState, $"{deviceModelScreenShotInfo.Sn} SourceSwitch origin={origin} corr={correlationId} {isInternalSource} {name} 内源：根据屏幕状态更新;无需处理");
                }
                return;
            }

            NLogHelper.LogInfo(LogModuleType.ScreenshotState, $"{deviceModelScreenShotInfo.Sn} SourceSwitch origin={origin} corr={correlationId} {isInternalSource} {name} 外源：直接更新界面显示");
            BatchGetScreenShotService.Instance.RemoveGetScreenShotTask(deviceModelScreenShotInfo);
            // The OutsideSource state is applied in a continuation one second later, not at once.
            Task.Delay(1000).ContinueWith(_ =>
            {
                deviceModelScreenShotInfo.SetScreenShotState(ScreenShotState.OutsideSource, null, name);
            });
        }

        /// <summary>
        ///     跨 VM 通知源切换完成：通过 MessageCenter 广播，各 VM 自己更新位于 ScreenShots 的 model（若存在）。
        /// </summary>
        private void OnScreenSourceSwitchMessageCenter(object? sender, MessageEventArgs message)
        {
            if (message.Data is not ScreenSourceSwitchMessage msg)
            {
                NLogHelper.LogInfo(LogModuleType.ScreenshotState, "OnScreenSourceSwitchMessageCenter received invalid payload type: " + message.Data?.GetType().Name);
                return;
            }

            var matched = ScreenShots.FirstOrDefault(x => x.Sn == msg.Sn);
            if (matched is null)
            {
                NLogHelper.LogInfo(LogModuleType.ScreenshotState,
                    $"[Screenshot] OnScreenSourceSwitchMessageCenter sn={msg.Sn} not found in ScreenShots (count={ScreenShots.Count}), ignored.");
                return;
            }

            NLogHelper.LogInfo(LogModuleType.ScreenshotState,
                $"[Screenshot] OnScreenSourceSwitchMessageCenter sn={msg.Sn} isInternal={msg.IsInternalSource} name={msg.Name} corr={msg.CorrelationId}");
            matched.UpdateSourceFromWebSocket(msg.IsInternalSource, msg.Name);
            // Passing "MessageCenter" as the origin makes a switch to the internal source always
            // trigger a refetch.
            ApplyScreenSourceSwitchAfter(msg.IsInternalSource, msg.Name, matched, "MessageCenter", msg.CorrelationId);
        }

        /// <summary>
        /// Source-switch path for the WebSocket: logs the switch with origin WS and correlation NA,
        /// updates the tile's source, then applies the shared after-switch handling.
        /// </summary>
        private void CheckWSScreenSourceStateChange(WSScreenSourceStateChange data, DeviceModelScreenShotInfo deviceModelScreenShotInfo)
        {
            NLogHelper.LogInfo(LogModuleType.ScreenshotState, $"{deviceModelScreenShotInfo.Sn} SourceSwitch origin=WS corr=NA {data.IsInternalSource} {data.Name}");
            deviceModelScreenShotInfo.UpdateSourceFromWebSocket(data.IsInternalSource, data.Name);
            ApplyScreenSourceSwitchAfter(data.IsInternalSource, data.Name, deviceModelScreenShotInfo,
                "WS", "NA");
        }

        private void SubscribePlayChanged(string sn, DeviceModelScreenShotInfo deviceModelScreenShotInfo)
        {
            // Every decodable play event updates the cached play type, marks the play condition
            // ready and publishes DEVICE_PLAY_STATUS_CHANGED. Only after that does the handler
            // check readiness and source, so other listeners receive events even when no capture
            // follows.
            WebSocketManager.Instance.RegisterTopicHandler(sn, MessageTopic.play_event, true, (topic, resultSn, result) =>
            {
                if (topic == MessageTopic.play_event.ToString() && resultSn.Equals(sn))
                {
                    {
                        var webMessage = iJsonConvert.DeserializeObject<WSMessage<WSPlayEvent>>(Encoding.UTF8.GetString(result.Span));
                        if (webMessage is { data: not null })
                        {
                            NLogHelper.LogInfo(LogModuleType.ScreenshotState, $"[Screenshot] {resultSn} play_event recv playType={webMessage.data.PlayType} internal={deviceModelScreenShotInfo.IsInternalSource} screenshotState={deviceModelScreenShotInfo.ScreenShotState} at {DateTime.Now:yyyy-MM-dd HH:mm:ss}");
                            deviceModelScreenShotInfo.CachedPlayEventPlayType = webMessage.data.PlayType;
                            deviceModelScreenShotInfo.MarkPlayConditionReady();

                            // The tile's own SN is written into the payload before publishing, or
                            // an empty string when the tile has none.
                            webMessage.data.Sn = deviceModelScreenShotInfo.Sn ?? "";
                            // 发布事件消息
                            MessageCenter.Instance.Publish("DEVICE_PLAY_STATUS_CHANGED", new MessageEventArgs("DEVICE_PLAY_STATUS_CHANGED", webMessage.data, null, null, null), DispatcherPriority.DataBind);
                            NLogHelper.LogInfo(LogModuleType.ScreenshotPlayChanged, $"{resultSn} SubscribePlayChanged Publish DEVICE_PLAY_STATUS_CHANGED id={webMessage.data.Id} playType={webMessage.data.PlayType}");
                            // No capture decision is made until both the source and play
                            // conditions on the tile are ready.
                            if (!deviceModelScreenShotInfo.AreScreenshotConditionsReady)
                            {
                                NLogHelper.LogInfo(LogModuleType.ScreenshotState, $"{resultSn} play_event 等待双条件就绪 sourceReady={deviceModelScreenShotInfo.IsSourceConditionReady} playReady={deviceModelScreenShotInfo.IsPlayConditionReady}");
                                return;
                            }

                            if (!deviceModelScreenShotInfo.IsInternalSource)
                            {
                                NLogHelper.LogInfo(LogModuleType.ScreenshotState, $"{resultSn} play_event 双条件已就绪但为外源，跳过截图判定");
                                return;
                            }

                            // Value 2 also clears the device's cached program list before a
                            // capture task is queued; values 0, 1 and 3 only queue a task. Each
                            // model is looked up by SN and may be null.
                            if (webMessage.data.PlayType == 2)
                            {
                                NLogHelper.LogInfo(LogModuleType.ScreenshotState, $"{resultSn} SubscribePlayChanged {webMessage.data.PlayType} 停止播放，继续截图 {deviceModelScreenShotInfo.GetHashCode()}");
                                NormalSingleton<DeviceProgramManager>.Instance.ClearDeviceProgramListCacheBySn(sn);
                                var model = _deviceModels.FirstOrDefault(x => x.Sn == sn);
                                BatchGetScreenShotService.Instance.AddGetScreenShotTask(model, deviceModelScreenShotInfo);
                            }
                            else if (webMessage.data.PlayType == 1 || webMessage.data.PlayType == 3 || webMessage.data.PlayType == 0)
                            {
                                NLogHelper.LogInfo(LogModuleType.ScreenshotState, $"{resultSn} SubscribePlayChanged {webMessage.data.PlayType} 播放或暂停后的恢复播放，开始截图 {deviceModelScreenShotInfo.GetHashCode()}");
                                var model = _deviceModels.FirstOrDefault(x => x.Sn == sn);
                                BatchGetScreenShotService.Instance.AddGetScreenShotTask(model, deviceModelScreenShotInfo);
                                // The value logged as page is the device's position in the full
                                // _deviceModels list, or -1 when no device matched.
                                NLogHelper.LogInfo(LogModuleType.ScreenshotState, $"[Screenshot] {resultSn} start screenshot task queued (AddGetScreenShotTask). deviceSn={model?.Sn} page={_deviceModels.IndexOf(model)} at {DateTime.Now:yyyy-MM-dd HH:mm:ss}");
                            }
                            else
                            {
                                NLogHelper.LogInfo(LogModuleType.ScreenshotState, $"{resultSn} SubscribePlayChanged {webMessage.data.PlayType} 暂停，手动截图");
                                // Any play type outside 0 to 3 triggers one direct capture through
                                // GetScreenShot instead of a queued task.
                                BatchGetScreenShotService.Instance.GetScreenShot(deviceModelScreenShotInfo);
                            }
                        }
                    }
                }
            }, _currentGuid);
        }

        private void SubscribeRegionPlayProgramInfo(string sn, DeviceModelScreenShotInfo deviceModelScreenShotInfo)
        {
            // A region program update refreshes the tile's region list and also marks the play
            // condition ready, then refreshes from the service's cache under the same readiness
            // and internal-source gates as play events. Null data passes a null list on, and any
            // exception is logged.
            WebSocketManager.Instance.RegisterTopicHandler(sn, MessageTopic.play_region_program_info, true, (topic, resultSn, result) =>
            {
                if (topic != MessageTopic.play_region_program_info.ToString() || !resultSn.Equals(sn))
                {
                    return;
                }

                try
                {
                    var webMessage = iJsonConvert.DeserializeObject<WSMessage<WSPlayRegionProgramInfo>>(Encoding.UTF8.GetString(result.Span));
                    var regions = webMessage?.data?.RegionPlayList;
                    deviceModelScreenShotInfo.UpdateRegionPlayListFromWebSocket(regions);
                    deviceModelScreenShotInfo.MarkPlayConditionReady();
                    if (!deviceModelScreenShotInfo.AreScreenshotConditionsReady)
                    {
                        return;
                    }

                    if (!deviceModelScreenShotInfo.IsInternalSource)
                    {
                        return;
                    }

                    var model = _deviceModels.FirstOrDefault(x => x.Sn == sn);
                    if (model is not null)
                    {
                        // A refresh needs a device in _deviceModels with this SN; without one,
                        // only the tile's region data changes.
                        BatchGetScreenShotService.Instance.RefreshScreenShotFromWebSocketCache(model, deviceModelScreenShotInfo);
                    }
                }
                catch (Exception ex)
                {
                    NLogHelper.LogError(LogModuleType.ScreenshotState, "play_region_program_info " + sn, ex);
                }
            }, _currentGuid);
        }

        /// <summary>
        /// Removes, for each SN, the three topic handlers registered under this instance's tag;
        /// handlers registered by other instances are not touched.
        /// </summary>
        private void UnSubscribes(List<string> snList)
        {
            foreach (var sn in snList)
            {
                NLogHelper.LogInfo(LogModuleType.ScreenshotState, $"{sn} Subscribes Un tag:{_currentGuid}");
                UnSubscribeSourceSwitchChanged(sn);
                UnSubscribePlayChanged(sn);
                UnSubscribeRegionPlayProgramInfo(sn);
            }
        }

        private void UnSubscribeSourceSwitchChanged(string sn)
        {
            WebSocketManager.Instance.UnregisterTopicHandler(sn, MessageTopic.source_switch_step, _currentGuid);
        }

        private void UnSubscribePlayChanged(string sn)
        {
            WebSocketManager.Instance.UnregisterTopicHandler(sn, MessageTopic.play_event, _currentGuid);
        }

        private void UnSubscribeRegionPlayProgramInfo(string sn)
        {
            WebSocketManager.Instance.UnregisterTopicHandler(sn, MessageTopic.play_region_program_info, _currentGuid);
        }

        /// <summary>
        ///     1.处理设备的重连会触发channel断开并删除绑定关系，而ws仍然存在的问题
        ///     2.处理网线插拔导致的设备离线，而ws仍然存在的问题
        /// </summary>
        private void DeviceModelChanged(object? data, MessageEventArgs message)
        {
            if (message.Data is DeviceModel device)
            {
                var screenShotModel = ScreenShots.FirstOrDefault(x => x.Sn == device.Sn);
                if (screenShotModel?.DeviceModel is not null && screenShotModel.DeviceStatus != device.Status)
                {
                    if (device.Status == DeviceStatus.Offline)
                    {
                        NLogHelper.LogInfo(LogModuleType.ScreenshotState, $"{device.Sn} DeviceModelChanged 设备离线");
                        BatchGetScreenShotService.Instance.RemoveGetScreenShotTask(screenShotModel);
                        screenShotModel.SetScreenShotState(ScreenShotState.Offline, null, "");
                    }
                    else if (device.Status == DeviceStatus.OnlineNotLogged)
                    {
                        NLogHelper.LogInfo(LogModuleType.ScreenshotState, $"{device.Sn} DeviceModelChanged 设备在线未登录");
                        BatchGetScreenShotService.Instance.RemoveGetScreenShotTask(screenShotModel);
                        screenShotModel.SetScreenShotState(ScreenShotState.LogOut, null, "");
                    }
                    else
                    {
                        NLogHelper.LogInfo(LogModuleType.ScreenshotState, $"{device.Sn} DeviceModelChanged 设备在线已登录");
                        // Any status other than Offline or OnlineNotLogged is treated as online and
                        // logged in, and a capture task is queued.
                        BatchGetScreenShotService.Instance.AddGetScreenShotTask(device, screenShotModel);
                    }

                    // Recording the new status means a repeated notice with the same status is
                    // ignored.
                    screenShotModel.DeviceStatus = device.Status;
                }
            }
        }
    }
}
