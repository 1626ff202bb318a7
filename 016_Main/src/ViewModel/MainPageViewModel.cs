/*
 * Keeps the main page's device list, its count labels and its right-hand page in step with the
 * selected device and the app's work mode. It picks either a normal or a demo device list view
 * model, listens to that list's count changes and selection events, and turns counts into
 * localized "label(count)" texts. Each selection, device status change, restart, upgrade result or
 * router message ends in NavigateToPage, which asks SingleScreenRightSelector for a path and page
 * and hands the page to the frame callback. The constructor only chooses the list and OnLoaded
 * loads it, restores the saved filter, subscribes and navigates. _currentPageUrl is shared by
 * every navigation path and stops repeats of the same route.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

using Base.MessageCenter;

using Config;

using Microsoft.Practices.Composite.Presentation.Commands;

using brireria.Core.Device.Model.Device;

using Brireria.Base.Log;
using Brireria.Base.TrackingPoint;
using Brireria.Base.TrackingPoint.Helper;
using Brireria.Base.TrackingPoint.Models.Enums;
using Brireria.Base.Utils.Helper;
using Brireria.Bll.DisplayEcho;
using Brireria.Bll.Model.Device;
using Brireria.Core.CommonConfig.Config;
using Brireria.Core.Program.Helper;
using Brireria.UI.Common.ViewModel;
using Brireria.UI.Device.Util;
using Brireria.UI.Device.View;
using Brireria.UI.Device.ViewModel;
using Brireria.UI.Device.ViewModel.List;
using Brireria.UI.Device.ViewModel.list;
using Brireria.UI.Toolsmenu.Models;
using Brireria.UI.Toolsmenu.View;

namespace Main.ViewModel
{
    public class MainPageViewModel : UiDeviceSelectedViewModel
    {
        /// <summary>
        /// Backing field for CurrentDevice, set by OnTreeItemSelectChanged on every selection and
        /// read by ShowLogin to decide whether a login dialog is needed.
        /// </summary>
        private TreeItemModel _currentDevice;
        public TreeItemModel CurrentDevice
        {
            get { return _currentDevice; }
            // Raises the change notice on every assignment, even when the same model is assigned
            // again.
            set { _currentDevice = value;  RaisePropertyChanged("CurrentDevice"); }
        }

        /// <summary>
        /// Created lazily by UpdateDeviceListViewModel and then reused, so switching work mode back
        /// and forth keeps one demo and one normal list instance.
        /// </summary>
        private AbsDeviceListViewModel _demoDeviceListViewModel;
        private AbsDeviceListViewModel _normalDeviceListViewModel;
        private AbsDeviceListViewModel _curDeviceListViewModel;
        /// <summary>
        /// Records which list instance EnsureDeviceListLoadedForCurrentViewModel has already
        /// loaded, so a second OnLoaded on the same list does not load it again.
        /// UpdateDeviceListViewModel resets it to null.
        /// </summary>
        private AbsDeviceListViewModel _loadedDeviceListViewModel;
        /// <summary>
        /// The one list whose PropertyChanged is currently handled; null when nothing is attached.
        /// </summary>
        private AbsDeviceListViewModel _deviceCountSourceViewModel;
        /// <summary>
        /// The one list whose MainPageSelectionChanged is currently handled; null when nothing is
        /// attached.
        /// </summary>
        private AbsDeviceListViewModel _deviceSelectionSourceViewModel;
        /// <summary>
        /// Last route that the frame accepted, or that a page reported through a URL_SYNC router
        /// message. NavigateToPage compares against it to skip repeats.
        /// </summary>
        private string _currentPageUrl;

        // 页面同步相关常量
        private const string UrlSyncPrefix = "URL_SYNC:"; // URL同步前缀

        // 设备状态管理字段
        private DeviceStatus? _lastDeviceStatus;
        /// <summary>
        /// SN and status of the selected device as last seen; OnDeviceStatusChanged compares
        /// incoming pushes against them to decide whether to re-route.
        /// </summary>
        private string _lastDeviceSn;
        /// <summary>
        /// Message key of the current per-device status subscription, built as
        /// "DeviceStatusChanged" plus the SN; null when no device is selected.
        /// </summary>
        private string _currentDeviceStatusSubscribeKey;

        // 菜单栏相关状态
        private bool _programBtnCheck = false;
        private bool _scheduleBtnCheck = false;

        // 屏幕列表控制相关字段
        private Visibility _isShowScreenList = Visibility.Visible;

        /// <summary>
        /// Kept so ShowLogin can refuse to open a second dialog while one is still visible.
        /// </summary>
        private LoginPage _loginPage;
        /// <summary>
        /// Swapping the list detaches the old list's events before attaching the new one's, so
        /// counts and selections come from one list at a time.
        /// </summary>
        public AbsDeviceListViewModel CurDeviceListViewModel
        {
            get { return _curDeviceListViewModel; }
            set
            {
                // Assigning the same instance only re-attaches its handlers. This matters after
                // UpdateDeviceListViewModel or OnUnLoad has detached them and the same list is
                // assigned again. The Subscribe helpers ignore an instance that is already
                // attached.
                if (ReferenceEquals(_curDeviceListViewModel, value))
                {
                    SubscribeDeviceCountSource(value);
                    SubscribeDeviceSelectionSource(value);
                    return;
                }

                // Detach before SetProperty so that no event from the outgoing list can arrive
                // after the field has changed.
                UnsubscribeDeviceCountSource();
                UnsubscribeDeviceSelectionSource();

                if (SetProperty<AbsDeviceListViewModel>(ref _curDeviceListViewModel, value, true, "CurDeviceListViewModel"))
                {
                    SubscribeDeviceCountSource(_curDeviceListViewModel);
                    SubscribeDeviceSelectionSource(_curDeviceListViewModel);
                    // Pushes the new list's counts into the count properties and texts at once,
                    // instead of waiting for the list to raise its own change.
                    RefreshDeviceCountState();
                }
            }
        }

        /// <summary>
        /// Stays empty until one of the Update...CountText methods runs, either from OnLoaded, a
        /// count change or a language change.
        /// </summary>
        private string _allCountText = string.Empty;
        private string _offlineCountText = string.Empty;
        private string _onlineCountText = string.Empty;

        /// <summary>
        /// Radio-style filter flags: IsCheckOther stands for the Online filter and IsCheckOffLine
        /// for Offline. They are set together with IsCheckAll in ChangeFilterType and
        /// ApplyFilterType.
        /// </summary>
        private bool _isCheckOffLine = false;
        private bool _isCheckOther = false;

        // 小窗口显示状态
        private Visibility _isShowSamllDisplay = Visibility.Collapsed;

        // 筛选区域显隐状态（取反）
        private bool _isFilterVisible = true;

        // 单选选中状态
        private bool _isCheckAll = true;
        /// <summary>
        /// The frame callback may be null here. NavigateToPage then logs and returns without
        /// recording a URL, so a later navigation can still succeed once the callback is set.
        /// </summary>
        public MainPageViewModel(Func<Page, bool> zoomProgramNavigateAction = null) : base(false)
        {
            ZoomProgramNavigateAction = zoomProgramNavigateAction;
            // On "Restarting" the page path is recomputed from the current selection, and the
            // navigation is queued through TaskAsyncHelper.ToUiDispatcher. If the computed route
            // equals _currentPageUrl, nothing changes.
            MessageCenter.Instance.Subscribe("Restarting", (sender, message) =>
            {
                TaskAsyncHelper.ToUiDispatcher(
                   () =>
                   {
                       NavigateToPage(SingleScreenRightSelector.Instance.GetPagePath(_lastSelectedModel, SelectedTreeItemModelList));
                   }, false, DispatcherPriority.Normal);
            });

            MessageCenter.Instance.Subscribe("UpgradeDeviceResultChanged", OnUpgradeDeviceResultChanged);
            // isFirstInit is true, so a list is only chosen here and not loaded. Loading and
            // filter restore wait for OnLoaded.
            UpdateDeviceListViewModel(true);
            CommonAppConfig.AppWorkModelChanged += AppWorkModelChanged;
            CommonAppConfig.AppLanguageChanged += LangChanged;
            // 在MainPageViewModel构造函数中添加订阅
            MessageCenter.Instance.Unsubscribe("ShowLoginWindow", ShowLogin);
            MessageCenter.Instance.Subscribe("ShowLoginWindow", ShowLogin);
            // First navigation, made before OnLoaded; it succeeds only if a frame callback was
            // passed to the constructor.
            NavigateToPage(SingleScreenRightSelector.Instance.GetPagePath(_lastSelectedModel, SelectedTreeItemModelList));
        }


        /// <summary>
        /// Rebuilds all three count labels so they switch language with the app. Errors are logged
        /// and swallowed, so a resource lookup failure does not break the language-change event.
        /// </summary>
        private void LangChanged(object sender, LanguageType e)
        {
            try
            {
                UpdateAllCountText();
                UpdateOnlineCountText();
                UpdateOfflineCountText();
            }
            catch (Exception ex)
            {
                NLogHelper.LogError("多语言异常", ex);
            }
        }

        /// <summary>
        /// Swaps to the list for the new mode and loads it. In Demo mode it also publishes
        /// "SelectDeviceTreeItem" with null data through the UI dispatcher.
        /// </summary>
        private void AppWorkModelChanged(object sender, AppWorkModel e)
        {
            UpdateDeviceListViewModel();
            if (e == AppWorkModel.Demo)
            {
                TaskAsyncHelper.ToUiDispatcher(()=>
                {
                    MessageCenter.Instance.Publish(this, new MessageEventArgs("SelectDeviceTreeItem", null));
                }, false, DispatcherPriority.Normal);
            }
        }

        ~MainPageViewModel()
        {
            MessageCenter.Instance.Unsubscribe("DeviceStateChanged", (sender, message) =>
            {
                if(message.Data != null)
                {
                    NavigateToPage(SingleScreenRightSelector.Instance.GetPagePath(_lastSelectedModel, SelectedTreeItemModelList));
                }
            });
            UnsubscribeDeviceCountSource();
            UnsubscribeDeviceSelectionSource();
            CommonAppConfig.AppLanguageChanged -= LangChanged;
        }

        /// <summary>
        /// Attaching is idempotent: null or the already attached instance returns at once.
        /// Attaching a different instance first detaches the old one, so at most one list feeds the
        /// counts.
        /// </summary>
        private void SubscribeDeviceCountSource(AbsDeviceListViewModel viewModel)
        {
            if (viewModel == null || ReferenceEquals(_deviceCountSourceViewModel, viewModel))
            {
                return;
            }

            UnsubscribeDeviceCountSource();
            viewModel.PropertyChanged += OnDeviceListViewModelPropertyChanged;
            _deviceCountSourceViewModel = viewModel;
        }

        /// <summary>
        /// Clearing the reference lets a later Subscribe call attach the same instance again
        /// instead of treating it as already attached.
        /// </summary>
        private void UnsubscribeDeviceCountSource()
        {
            if (_deviceCountSourceViewModel == null)
            {
                return;
            }

            _deviceCountSourceViewModel.PropertyChanged -= OnDeviceListViewModelPropertyChanged;
            _deviceCountSourceViewModel = null;
        }

        /// <summary>
        /// Same single-source rule as SubscribeDeviceCountSource, applied to the selection event.
        /// </summary>
        private void SubscribeDeviceSelectionSource(AbsDeviceListViewModel viewModel)
        {
            if (viewModel == null || ReferenceEquals(_deviceSelectionSourceViewModel, viewModel))
            {
                return;
            }

            UnsubscribeDeviceSelectionSource();
            viewModel.MainPageSelectionChanged += OnMainPageSelectionChanged;
            _deviceSelectionSourceViewModel = viewModel;
        }

        /// <summary>
        /// Clearing the reference here is what lets the CurDeviceListViewModel setter re-attach the
        /// same list later.
        /// </summary>
        private void UnsubscribeDeviceSelectionSource()
        {
            if (_deviceSelectionSourceViewModel == null)
            {
                return;
            }

            _deviceSelectionSourceViewModel.MainPageSelectionChanged -= OnMainPageSelectionChanged;
            _deviceSelectionSourceViewModel = null;
        }

        /// <summary>
        /// Picks one outcome in priority order. A single SelectedItem wins. Otherwise a non-empty
        /// SelectedDevices goes to the multi-selection handler as a copied list. Otherwise the
        /// selection is cleared with null. For example, no single item and three devices takes the
        /// multi-selection path.
        /// </summary>
        private void OnMainPageSelectionChanged(object sender, AbsDeviceListViewModel.DeviceSelectionChangedEventArgs e)
        {
            if (e.SelectedItem != null)
            {
                OnSelectDeviceTreeItem(e.SelectedItem);
                return;
            }

            if (e.SelectedDevices.Count > 0)
            {
                OnTreeDeviceItemListSelectChanged(e.SelectedDevices.ToList());
                return;
            }

            OnSelectDeviceTreeItem(null);
        }

        /// <summary>
        /// Only the four count properties trigger a refresh; every other property change on the
        /// list is ignored.
        /// </summary>
        private void OnDeviceListViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "AllCount":
                case "OnlineLoggedCount":
                case "OnlineNotLoggedCount":
                case "OfflineCount":
                    RefreshDeviceCountState();
                    break;
            }
        }

        /// <summary>
        /// Raises all five count properties, including the derived OnlineCount, because this view
        /// model exposes them as pass-throughs with no fields of their own. Then it rebuilds the
        /// texts.
        /// </summary>
        private void RefreshDeviceCountState()
        {
            RaisePropertyChanged("AllCount");
            RaisePropertyChanged("OnlineLoggedCount");
            RaisePropertyChanged("OnlineNotLoggedCount");
            RaisePropertyChanged("OfflineCount");
            RaisePropertyChanged("OnlineCount");
            UpdateAllCountText();
            UpdateOnlineCountText();
            UpdateOfflineCountText();
        }

        /// <summary>
        /// Reads the current list each time and gives 0 when no list is set.
        /// </summary>
        public int AllCount => CurDeviceListViewModel?.AllCount ?? 0;

        public string AllCountText
        {
            get => _allCountText;
            set => SetProperty(ref _allCountText, value, true, nameof(AllCountText));
        }

        /// <summary>
        /// Builds "label(count)". For a label L and AllCount 12 the text becomes "L(12)".
        /// </summary>
        private void UpdateAllCountText()
        {
            var resourceKey = "Text_Screen_MyscreenAll";
            var textValue = GetResourceByLanguage(resourceKey);
            AllCountText = $"{textValue}({AllCount})";
        }


        /// <summary>
        /// 根据当前语言获取资源
        /// </summary>
        private string GetResourceByLanguage(string resourceKey)
        {
            // Only Chinese uses the normal ResourceDictionaryManager lookup. Every other language
            // value goes to the English dictionary.
            var currentLanguage = CommonAppConfig.AppCurrentLanguage;
            
            // 如果是中文，使用标准方式
            if (currentLanguage == LanguageType.ZH)
            {
                return ResourceDictionaryManager.GetResource(resourceKey);
            }
            
            // 如果是英语，从EN.xaml获取
            return GetEnglishResource(resourceKey);
        }

        /// <summary>
        /// 从英文资源文件获取资源
        /// </summary>
        private string GetEnglishResource(string resourceKey)
        {
            // Builds a new ResourceDictionary from the pack URI on every call, so each label
            // update loads EN.xaml again.
            try
            {
                // 直接从EN.xaml文件加载资源
                var enResources = new System.Windows.ResourceDictionary()
                {
                    Source = new Uri("pack://application:,,,/UI.Resource;component/Language/EN.xaml")
                };

                // A missing key, or a key whose value is null, yields the key string itself, so
                // the label shows the key instead of throwing.
                if (enResources.Contains(resourceKey))
                {
                    return enResources[resourceKey]?.ToString() ?? resourceKey;
                }
                
                // 如果英文资源中没有，返回key本身
                return resourceKey;
            }
            catch (Exception ex)
            {
                // If loading the dictionary throws, the error is logged and the standard resource
                // lookup is used instead.
                NLogHelper.LogError("获取英文资源失败: " + resourceKey, ex);
                // 失败时返回中文资源
                return ResourceDictionaryManager.GetResource(resourceKey);
            }
        }

        /// <summary>
        /// The three counts pass straight through from the current list and give 0 when no list is
        /// set.
        /// </summary>
        public int OnlineLoggedCount => CurDeviceListViewModel?.OnlineLoggedCount ?? 0;

        public int OnlineNotLoggedCount => CurDeviceListViewModel?.OnlineNotLoggedCount ?? 0;

        public int OfflineCount => CurDeviceListViewModel?.OfflineCount ?? 0;

        public string OfflineCountText
        {
            get => _offlineCountText;
            set => SetProperty(ref _offlineCountText, value, true, nameof(OfflineCountText));
        }

        private void UpdateOfflineCountText()
        {
            var resourceKey = "Text_Screen_MyscreenOffline";
            var textValue = GetResourceByLanguage(resourceKey);
            OfflineCountText = $"{textValue}({OfflineCount})";
        }

        /// <summary>
        /// Derived rather than read from the list: AllCount minus OfflineCount, clamped at zero.
        /// With All 10 and Offline 3 it is 7; with All 2 and Offline 5 it is 0, not -3.
        /// </summary>
        public int OnlineCount => Math.Max(0, AllCount - OfflineCount);

        public string OnlineCountText
        {
            get => _onlineCountText;
            set => SetProperty(ref _onlineCountText, value, true, nameof(OnlineCountText));
        }

        private void UpdateOnlineCountText()
        {
            var resourceKey = "Text_Screen_MyscreenOnline";
            var textValue = GetResourceByLanguage(resourceKey);
            OnlineCountText = $"{textValue}({OnlineCount})";
        }

        #region Program Navigate
        /// <summary>
        /// Receives the resolved page and returns true when the frame accepted it. Only a true
        /// result makes NavigateToPage record the route.
        /// </summary>
        public Func<Page, bool> ZoomProgramNavigateAction { get; set; }
        #endregion
        /// <summary>
        /// The order matters. Labels are built first; then the list is loaded and the saved filter
        /// restored; then handlers are attached; and only then does the first navigation run, so it
        /// sees the loaded list's selection.
        /// </summary>
        public override void OnLoaded()
        {
            UpdateAllCountText();
            UpdateOnlineCountText();
            UpdateOfflineCountText();
            EnsureDeviceListLoadedForCurrentViewModel();

            NLogHelper.LogDebug("[StartupTiming] MainPageViewModel.OnLoaded.Begin");
            IsLoaded = true;
            SubscribeDeviceCountSource(CurDeviceListViewModel);
            SubscribeDeviceSelectionSource(CurDeviceListViewModel);
            NLogHelper.LogDebug("[StartupTiming] MainPageViewModel.OnLoaded.BaseAndDeviceCountReady");
            NLogHelper.LogDebug("[StartupTiming] MainPageViewModel.OnLoaded.NavigateToPage.Begin");
            NavigateToCurrentSelection("OnLoaded");
            NLogHelper.LogDebug("[StartupTiming] MainPageViewModel.OnLoaded.NavigateToPage.End");

            // 订阅主路由消息
            MessageCenter.Instance.Subscribe("MainRouterMessage", (sender, message) =>
            {
                // Non-string data, including null, is ignored.
                string data = message.Data as string;
                if (data != null)
                {
                    // An empty string means "go to whatever the current selection calls for" and
                    // recomputes the path.
                    if (string.IsNullOrEmpty(data))
                    {
                        // 空消息：重新导航到当前默认页面
                        NavigateToPage(SingleScreenRightSelector.Instance.GetPagePath(_lastSelectedModel, SelectedTreeItemModelList));
                    }
                    else if (data.StartsWith(UrlSyncPrefix))
                    {
                        // A URL_SYNC message only records the URL a page reached internally,
                        // without navigating. Later same-route checks then compare against that
                        // page. For example, "URL_SYNC:X" sets _currentPageUrl to "X".
                        string actualUrl = data.Substring(UrlSyncPrefix.Length);
                        _currentPageUrl = actualUrl;
                        NLogHelper.LogInfo("页面内部导航同步URL: " + actualUrl);
                    }
                    else
                    {
                        // 普通路由消息：正常跳转页面
                        NavigateToPage(data);
                    }
                }
            });

            // Reading CustomFontManager.Instance on a pool thread runs its static initialization
            // off the UI thread; the result is discarded.
            _ = Task.Run(() =>
            {
                _ = CustomFontManager.Instance; // 触发静态构造函数
            });
        }

        /// <summary>
        /// Loads the list only when one is set and it differs from the instance loaded last time.
        /// The filter is restored after LoadForWorkModelSwitch, and the instance is recorded last.
        /// </summary>
        private void EnsureDeviceListLoadedForCurrentViewModel()
        {
            if (CurDeviceListViewModel == null || ReferenceEquals(_loadedDeviceListViewModel, CurDeviceListViewModel))
            {
                NLogHelper.LogDebug($"[StartupTiming] MainPageViewModel.EnsureDeviceListLoaded skip currentVm={CurDeviceListViewModel?.GetType().Name ?? "null"} loadedVm={_loadedDeviceListViewModel?.GetType().Name ?? "null"} sameVm={ReferenceEquals(_loadedDeviceListViewModel, CurDeviceListViewModel)}");
                return;
            }

            CurDeviceListViewModel?.LoadForWorkModelSwitch();
            RestoreFilterType();
            _loadedDeviceListViewModel = CurDeviceListViewModel;
        }

        /// <summary>
        /// Applies only before any selection exists (_lastSelectedModel is null) and when the list
        /// already has a selected device. It routes that device through OnSelectDeviceTreeItem. A
        /// true result tells the caller to skip its own path-based navigation.
        /// </summary>
        private bool TrySyncInitialSelectedDeviceBeforeFirstNavigate()
        {
            if (_lastSelectedModel != null)
            {
                return false;
            }

            var selectedDevice = CurDeviceListViewModel?.SelectedTreeItemModel;
            if (selectedDevice == null)
            {
                return false;
            }

            var stopwatch = Stopwatch.StartNew();
            NLogHelper.LogInfo(LogModuleType.System, $"[PerfTiming] MainPage initial selection sync begin sn={selectedDevice.SN} status={selectedDevice.Status}");

            OnSelectDeviceTreeItem(selectedDevice);

            stopwatch.Stop();
            NLogHelper.LogInfo(LogModuleType.System, $"[PerfTiming] MainPage initial selection sync end sn={selectedDevice.SN} cost={stopwatch.ElapsedMilliseconds}ms");
            return true;
        }

        /// <summary>
        /// Falls back to navigating from the current selection whenever the initial device sync
        /// does not apply.
        /// </summary>
        private void NavigateToCurrentSelection(string source)
        {
            NLogHelper.LogDebug("[StartupTiming] MainPageViewModel.NavigateToCurrentSelection begin source=" + source);
            if (!TrySyncInitialSelectedDeviceBeforeFirstNavigate())
            {
                NavigateToPage(SingleScreenRightSelector.Instance.GetPagePath(_lastSelectedModel, SelectedTreeItemModelList));
            }
            NLogHelper.LogDebug("[StartupTiming] MainPageViewModel.NavigateToCurrentSelection end source=" + source);
        }

        /// <summary>
        /// Detaches list events, then drops the per-device status subscription so a page that is
        /// not shown gets no status pushes. The key is cleared so a later selection starts fresh.
        /// </summary>
        public override void OnUnLoad()
        {
            UnsubscribeDeviceCountSource();
            UnsubscribeDeviceSelectionSource();
            base.OnUnLoad();
            // 清理订阅
            if (!string.IsNullOrEmpty(_currentDeviceStatusSubscribeKey))
            {
                MessageCenter.Instance.Unsubscribe(_currentDeviceStatusSubscribeKey, OnDeviceStatusChanged);
                _currentDeviceStatusSubscribeKey = null;
            }
        }

        /// <summary>
        /// Restores the large screen list and hides the small display, the reverse of
        /// HideScreenList without the stream and tracking calls.
        /// </summary>
        private void OnHideSmallDisplayView(object sender, EventArgs e)
        {
            IsShowScreenList = Visibility.Visible;
            IsShowSamllDisplay = Visibility.Collapsed;
        }

        /// <summary>
        /// Ordinal substring match; null or empty URLs are never treated as the static IP notice
        /// route.
        /// </summary>
        private static bool IsStaticIpNoticeRoute(string url)
        {
            return !string.IsNullOrEmpty(url)
                && url.Contains("StaticIPNoticeView", StringComparison.Ordinal);
        }

        /// <summary>
        /// A null or empty routerUrl is never skipped as a repeat, because the same-route check
        /// needs a non-empty URL. With _currentPageUrl "A", a call for "A" returns at once. A call
        /// for "B" whose frame callback returns false leaves "A" recorded, so a later "B" is tried
        /// again.
        /// </summary>
        private void NavigateToPage(string routerUrl, bool forceReplace = false)
        {
            // Only switches on extra timing logs for the startup route; it does not change the
            // navigation itself.
            var isStartupRoute = string.Equals(routerUrl, SingleScreenRightSelector.PagePathScreenOnline, StringComparison.Ordinal);
            if (isStartupRoute)
            {
                NLogHelper.LogInfo(
                    LogModuleType.System,
                    $"[PerfTiming][StartupRoute] MainPage.NavigateToPage begin routerUrl={routerUrl} forceReplace={forceReplace} current={_currentPageUrl ?? "null"} selectedSn={SelectedTreeItemModel?.SN ?? "-"}");
            }

            // 添加详细的导航日志
            NLogHelper.LogDebug($"[导航] 当前页面: {_currentPageUrl ?? "null"} -> 目标页面: {routerUrl}, 强制替换: {forceReplace}");

            // Suppresses repeat navigation to the route already shown, which many message handlers
            // rely on because they navigate on every event.
            if (!string.IsNullOrEmpty(routerUrl) && routerUrl == _currentPageUrl)
            {
                if (IsStaticIpNoticeRoute(routerUrl))
                {
                    var item = SelectedTreeItemModel;
                    NLogHelper.LogInfo(LogModuleType.StaticIpNotice, $"[StaticIPNotice] NavigateToPage跳过(路由与当前一致不刷新Frame) routerUrl={routerUrl} selectedSn={SelectedTreeItemModel?.SN} selectedStatus={item?.DeviceModel?.Status} listCount={SelectedTreeItemModelList.Count}");
                }
                if (isStartupRoute)
                {
                    NLogHelper.LogDebug(LogModuleType.System, $"[PerfTiming][StartupRoute] MainPage.NavigateToPage end routerUrl={routerUrl} outcome=skipSameUrl");
                }
                return; // 阻止相同路由重复导航
            }

            // Logs when entering or leaving the static IP notice page, for tracing only.
            if (IsStaticIpNoticeRoute(routerUrl) || IsStaticIpNoticeRoute(_currentPageUrl))
            {
                NLogHelper.LogInfo(LogModuleType.StaticIpNotice, $"[StaticIPNotice] NavigateToPage执行导航 routerUrl={routerUrl} prevUrl={_currentPageUrl ?? "null"} selectedSn={SelectedTreeItemModel?.SN}");
            }

            // Without a frame callback the route is not recorded, so the next navigation to the
            // same URL is not treated as a repeat.
            if (ZoomProgramNavigateAction == null)
            {
                NLogHelper.LogWarn("[PerfTiming] MainPage NavigateToPage skipped because Frame action is not ready routerUrl=" + routerUrl);
                if (isStartupRoute)
                {
                    NLogHelper.LogDebug(LogModuleType.System, $"[PerfTiming][StartupRoute] MainPage.NavigateToPage end routerUrl={routerUrl} outcome=noFrameAction");
                }
                return;
            }

            if (isStartupRoute)
            {
                NLogHelper.LogInfo(LogModuleType.System, $"[PerfTiming][StartupRoute] MainPage.NavigateToPage.GetPage begin routerUrl={routerUrl}");
            }
            // The selector resolves the URL into a page instance; the page may be null, and it is
            // passed to the frame callback unchanged.
            var page = SingleScreenRightSelector.Instance.GetPage(routerUrl);
            if (isStartupRoute)
            {
                NLogHelper.LogInfo(LogModuleType.System, $"[PerfTiming][StartupRoute] MainPage.NavigateToPage.GetPage end routerUrl={routerUrl} pageType={page?.GetType().Name ?? "null"}");
                NLogHelper.LogInfo(LogModuleType.System, $"[PerfTiming][StartupRoute] MainPage.NavigateToPage.FrameNavigate begin routerUrl={routerUrl} pageType={page?.GetType().Name ?? "null"}");
            }
            var result = ZoomProgramNavigateAction(page); // 返回true表示成功
            if (isStartupRoute)
            {
                NLogHelper.LogInfo(LogModuleType.System, $"[PerfTiming][StartupRoute] MainPage.NavigateToPage.FrameNavigate end routerUrl={routerUrl} result={result}");
            }

            // Recording only on success lets a failed navigation be retried with the same URL.
            if (result)
            {
                _currentPageUrl = routerUrl; // 只有成功才更新
            }
            else
            {
                NLogHelper.LogWarn("[PerfTiming] MainPage NavigateToPage failed routerUrl=" + routerUrl + " current=" + (_currentPageUrl ?? "null"));
            }

            if (isStartupRoute)
            {
                NLogHelper.LogInfo(LogModuleType.System, $"[PerfTiming][StartupRoute] MainPage.NavigateToPage end routerUrl={routerUrl} outcome={(result ? "ok" : "failed")} current={_currentPageUrl ?? "null"}");
            }
        }

        /// <summary>
        /// 选中变化重载方法
        /// </summary>
        /// <param name="model"></param>
        protected override void OnTreeItemSelectChanged(TreeItemModel model)
        {
            // 取消之前的设备状态订阅
            if (!string.IsNullOrEmpty(_currentDeviceStatusSubscribeKey))
            {
                // Only one per-device status subscription exists at a time. The previous device's
                // key is removed before a new one is built.
                MessageCenter.Instance.Unsubscribe(_currentDeviceStatusSubscribeKey, OnDeviceStatusChanged);
                _currentDeviceStatusSubscribeKey = null;
            }

            // Stored for ShowLogin, which needs the selected device's status and alias.
            CurrentDevice = model;

            // 根据模型类型判断设备状态
            if (model is TreeDeviceItemModel deviceItemModel)
            {
                // The baseline SN and status are taken at selection time, so the first status push
                // for this device re-routes only if the status has changed since.
                _lastDeviceSn = deviceItemModel.SN;
                _lastDeviceStatus = deviceItemModel.DeviceModel?.Status;
                // For a device with SN "S1" the key is "DeviceStatusChangedS1".
                _currentDeviceStatusSubscribeKey = "DeviceStatusChanged" + deviceItemModel.SN;
                MessageCenter.Instance.Subscribe(_currentDeviceStatusSubscribeKey, OnDeviceStatusChanged,
                    true);
                // A device node builds its path from a one-element device list made of that
                // device.
                NavigateToPage(
                    SingleScreenRightSelector.Instance.GetPagePath(model, new List<TreeDeviceItemModel>() { deviceItemModel }));
            }
            else
            {
                // A non-device node or null clears the baseline, and the path is built with an
                // empty device list.
                _lastDeviceStatus = null;
                _lastDeviceSn = null;
                NavigateToPage(SingleScreenRightSelector.Instance.GetPagePath(model, new List<TreeDeviceItemModel>()));
            }
        }


        /// <summary>
        /// 筛选区域和设备列表区域的选中变化时触发的回调
        /// </summary>
        /// <param name="treeDeviceModelList"></param>
        protected override void OnTreeDeviceItemListSelectChanged(List<TreeDeviceItemModel> treeDeviceModelList)
        {
            // 调用基类方法
            base.OnTreeDeviceItemListSelectChanged(treeDeviceModelList);

            // 更新导航页面
            NavigateToPage(SingleScreenRightSelector.Instance.GetPagePath(_lastSelectedModel, SelectedTreeItemModelList));
        }

        /// <summary>
        /// 处理设备状态变化，支持设备切换和状态改变的重定向
        /// </summary>
        private void OnDeviceStatusChanged(object sender, MessageEventArgs message)
        {
            // Pushes whose data is not a DeviceModel are ignored.
            if (message.Data is not DeviceModel newModel)
            {
                return;
            }

            // 如果是不同的设备（切换），或者是同一设备但状态发生变化，立即重新定向
            if (_lastDeviceSn != newModel.Sn)
            {
                // A push for a different SN than the baseline re-bases both SN and status and
                // re-routes. The path comes from the current selection, not from the pushed model,
                // and is queued on the UI dispatcher.
                NLogHelper.LogInfo($"设备切换或状态改变{newModel.Sn}，重定向到相应页面");
                // 更新记录的状态和设备号
                _lastDeviceSn = newModel.Sn;
                _lastDeviceStatus = newModel.Status;
                TaskAsyncHelper.ToUiDispatcher(
                    () =>
                    {
                        if (message.Data != null)
                        {
                            NavigateToPage(SingleScreenRightSelector.Instance.GetPagePath(_lastSelectedModel, SelectedTreeItemModelList));
                        }
                    }, false, DispatcherPriority.Normal);
            }
            //防止重复推送相同设备且状态未改变时，重复重定向
            else
            {
                // Same SN and same status is a duplicate push and is ignored. With baseline
                // Online, a push of Online returns here, while a push of Offline updates the
                // baseline and re-routes.
                if (_lastDeviceStatus == newModel.Status)
                {
                    return;
                }
                var lastSelectedDeviceStatus = _lastDeviceStatus;
                _lastDeviceStatus = newModel.Status;
                NLogHelper.LogInfo($"设备{SelectedTreeItemModel?.SN}状态改变{lastSelectedDeviceStatus}->{newModel.Status}，重定向到相应页面");
                TaskAsyncHelper.ToUiDispatcher(
                    () =>
                    {
                        if (message.Data != null)
                        {
                            NavigateToPage(SingleScreenRightSelector.Instance.GetPagePath(_lastSelectedModel, SelectedTreeItemModelList));
                        }

                    }, false, DispatcherPriority.Normal);
            }
        }

        private void OnUpgradeDeviceResultChanged(object sender, MessageEventArgs message)
        {
            // The message carries the SN of the device whose upgrade finished; any other data type
            // is ignored.
            if (message.Data is not string deviceSn)
            {
                return;
            }
            // 仅当当前选中的设备就是升级触发方时才重新定向，避免其他设备状态触发的升级结果刷新页面
            if (SelectedTreeItemModel == null || SelectedTreeItemModel.SN != deviceSn)
            {
                return;
            }
            
            // 检查是否仍在升级页面，只有在升级页面时才重新定向
            if (!SingleScreenRightSelector.Instance.IsOnUpgradingPage)
            {
                return;
            }

            NavigateToPage(SingleScreenRightSelector.Instance.GetPagePath(_lastSelectedModel, SelectedTreeItemModelList));
        }

        #region 选项卡按钮

        /// <summary>
        /// 程序按钮选中状态
        /// </summary>
        public bool ProgramBtnCheck
        {
            get => _programBtnCheck;
            set => SetProperty(ref _programBtnCheck, value, true, "ProgramBtnCheck");
        }

        /// <summary>
        /// 远程管理按钮点击命令
        /// </summary>
        public ICommand UCTerminalManage
        {
            // Each read creates a new command that can always execute.
            get => new DelegateCommand<object>(OnUCTerminalManage, (arg) => true);
        }

        /// <summary>
        /// 远程管理命令方法
        /// </summary>
        /// <param name="obj"></param>
        public void OnUCTerminalManage(object obj)
        {
            // The two tab flags are kept mutually exclusive: choosing one tab clears the other.
            ProgramBtnCheck = true;
            ScheduleBtnCheck = false;
        }

        /// <summary>
        /// 日程按钮选中状态
        /// </summary>
        public bool ScheduleBtnCheck
        {
            get => _scheduleBtnCheck; set => SetProperty(ref _scheduleBtnCheck, value, true, "ScheduleBtnCheck");
        }

        /// <summary>
        /// 远程桌面按钮点击命令
        /// </summary>
        public ICommand ScheduleManage
        {
            get => new DelegateCommand<object>(OnScheduleManage, (arg) => true);
        }

        /// <summary>
        /// 远程桌面命令方法
        /// </summary>
        /// <param name="obj"></param>
        public void OnScheduleManage(object obj)
        {
            // Mirror of OnUCTerminalManage: selects the schedule tab and clears the program tab.
            ProgramBtnCheck = false;
            ScheduleBtnCheck = true;
        }

        /// <summary>
        /// 隐藏大屏显示列表的命令
        /// </summary>
        public ICommand HideScreenListCommand
        {
            get => new DelegateCommand<object>(HideScreenList, (arg) => true);
        }

        /// <summary>
        /// 隐藏大屏显示列表的方法
        /// </summary>
        /// <param name="obj"></param>
        private void HideScreenList(object obj)
        {
            // Collapses the list and shows the small display. It then stores the small-display
            // state in StreamManager, notifies its state handler if one is registered, and records
            // a collapse-sidebar tracking event.
            IsShowScreenList = Visibility.Collapsed;
            IsShowSamllDisplay = Visibility.Visible;
            StreamManager.Instance.DisplayState = MediaDisplayState.SmallDisplay;
            StreamManager.Instance.GetOnMediaDisplayStateChanged()?.Invoke(obj, StreamManager.Instance.DisplayState);
            //埋点
            TrackingPointManager.Instance.TryTrackScreenGroup(ScreenGroupOperationType.CollapseSidebar,
                () => TrackingPointBuilder.BuildScreenGroupProperties(ScreenGroupOperationType.CollapseSidebar));
        }

        /// <summary>
        /// 显示大屏显示列表的命令
        /// </summary>
        public ICommand ShowScreenListCommand
        {
            get => new DelegateCommand<object>(ShowScreenList, (arg) => true);
        }

        /// <summary>
        /// 显示大屏显示列表的方法
        /// </summary>
        /// <param name="obj"></param>
        private void ShowScreenList(object obj)
        {
            // Reverse of HideScreenList: shows the list, hides the small display, sets the
            // main-display state, notifies the handler and tracks the expand event.
            IsShowScreenList = Visibility.Visible;
            IsShowSamllDisplay = Visibility.Collapsed;
            StreamManager.Instance.DisplayState = MediaDisplayState.MainDisplay;
            StreamManager.Instance.GetOnMediaDisplayStateChanged()?.Invoke(obj, StreamManager.Instance.DisplayState);
            //埋点
            TrackingPointManager.Instance.TryTrackScreenGroup(ScreenGroupOperationType.ExpandSidebar,
                () => TrackingPointBuilder.BuildScreenGroupProperties(ScreenGroupOperationType.ExpandSidebar));
        }

        /// <summary>
        /// 小窗口显示状态
        /// </summary>
        public Visibility IsShowSamllDisplay
        {
            get => _isShowSamllDisplay;
            set => SetProperty(ref _isShowSamllDisplay, value, true, "IsShowSamllDisplay");
        }

        /// <summary>
        /// 大窗口显示状态
        /// </summary>
        public Visibility IsShowScreenList
        {
            get => _isShowScreenList;
            set => SetProperty(ref _isShowScreenList, value, true, "IsShowScreenList");
        }

        /// <summary>
        /// 筛选区域显示状态
        /// </summary>
        public bool IsFilterVisible
        {
            // Defaults to true, and the commands set it in the inverted sense: ShowFilterCommand
            // sets false and HideFilterCommand sets true.
            get => _isFilterVisible;
            set => SetProperty(ref _isFilterVisible, value, true, "IsFilterVisible");
        }

        /// <summary>
        /// 显示筛选区域的命令
        /// </summary>
        public ICommand ShowFilterCommand
        {
            get => new DelegateCommand<object>(OnShowFilter, (arg) => true);
        }

        /// <summary>
        /// 隐藏筛选区域的命令
        /// </summary>
        public ICommand HideFilterCommand
        {
            get => new DelegateCommand<object>(OnHideFilter, (arg) => true);
        }

        private void OnShowFilter(object obj)
        {
            IsFilterVisible = false;
        }

        private void OnHideFilter(object obj)
        {
            IsFilterVisible = true;
        }
        #endregion
        #region 筛选区域
        /// <summary>
        /// Detaches and unloads the outgoing list, then clears the loaded marker so
        /// EnsureDeviceListLoadedForCurrentViewModel will load whichever list ends up current.
        /// </summary>
        private void UpdateDeviceListViewModel(bool isFirstInit = false)
        {
            UnsubscribeDeviceCountSource();
            UnsubscribeDeviceSelectionSource();
            CurDeviceListViewModel?.UnloadForWorkModelSwitch();
            _loadedDeviceListViewModel = null;
            // The demo list is chosen only when the mode is Demo and the current list is a
            // DeviceListViewModel. On the constructor call the current list is still null, so the
            // normal list is chosen even in Demo mode.
            if (CommonAppConfig.AppCurrentWorkModel == AppWorkModel.Demo && CurDeviceListViewModel is DeviceListViewModel)
            {
                _demoDeviceListViewModel ??= new DemoDeviceListViewModel();
                CurDeviceListViewModel = _demoDeviceListViewModel;
            }
            else
            {
                _normalDeviceListViewModel ??= new DeviceListViewModel();
                CurDeviceListViewModel = _normalDeviceListViewModel;
            }
            // On the first call, loading waits for OnLoaded; on later mode switches the new list
            // is loaded at once.
            if (!isFirstInit) EnsureDeviceListLoadedForCurrentViewModel();
        }

        /// <summary>
        /// 筛选按钮命令
        /// </summary>
        public ICommand MenutypeCommand
        {
            get
            {
                return new DelegateCommand<object>(ChangeFilterType, (arg) => true);
            }
        }

        /// <summary>
        /// 切换筛选类型
        /// </summary>
        /// <param name="obj">筛选类型：All、Online、Offline</param>
        private void ChangeFilterType(object obj)
        {
            // Acts only on the strings "All", "Online" and "Offline" when a list is set; anything
            // else does nothing. Unlike ApplyFilterType, each case also saves the choice to config
            // and always sends tracking.
            if (obj is string filterType && CurDeviceListViewModel != null)
            {
                switch (filterType)
                {
                    case "All":
                        CurDeviceListViewModel.CurrentFilterType = AbsDeviceListViewModel.DeviceFilterType.All;
                        IsCheckAll = true;
                        IsCheckOffLine = false;
                        IsCheckOther = false;
                        // 保存筛选类型到配置
                        CommonConfigSp.GetInstance().UpdateDeviceFilterType("All");
                        // 发送埋点事件
                        SendHomeTabClickTracking(HomeTabClickOperationType.All);
                        break;

                    case "Online":
                        CurDeviceListViewModel.CurrentFilterType = AbsDeviceListViewModel.DeviceFilterType.Online;
                        IsCheckAll = false;
                        IsCheckOffLine = false;
                        IsCheckOther = true;
                        // 保存筛选类型到配置
                        CommonConfigSp.GetInstance().UpdateDeviceFilterType("Online");
                        // 发送埋点事件
                        SendHomeTabClickTracking(HomeTabClickOperationType.Online);
                        break;

                    case "Offline":
                        CurDeviceListViewModel.CurrentFilterType = AbsDeviceListViewModel.DeviceFilterType.Offline;
                        IsCheckAll = false;
                        IsCheckOffLine = true;
                        IsCheckOther = false;
                        // 保存筛选类型到配置
                        CommonConfigSp.GetInstance().UpdateDeviceFilterType("Offline");
                        // 发送埋点事件
                        SendHomeTabClickTracking(HomeTabClickOperationType.Offline);
                        break;
                }
            }
        }

        /// <summary>
        /// 恢复保存的筛选类型
        /// </summary>
        private void RestoreFilterType()
        {
            try
            {
                // Reads the saved filter and applies it without tracking, since this is a restore
                // and not a user click.
                var savedFilterType = CommonConfigSp.GetInstance().GetDeviceFilterType();
                if (CurDeviceListViewModel != null) ApplyFilterType(savedFilterType, sendTracking: false);
            }
            catch (Exception ex)
            {
                NLogHelper.LogError("恢复筛选类型失败", ex);
                // If reading the saved value throws, it falls back to "All", again without
                // tracking.
                if (CurDeviceListViewModel != null) ApplyFilterType("All", sendTracking: false);
            }
        }

        /// <summary>
        /// 应用筛选类型到设备列表
        /// </summary>
        /// <param name="filterType">筛选类型：All、Online、Offline</param>
        /// <param name="sendTracking">是否发送埋点</param>
        private void ApplyFilterType(string filterType, bool sendTracking = true)
        {
            // Unknown or null filter strings fall to the default case and apply All, without
            // tracking.
            if (CurDeviceListViewModel == null) return;

            switch (filterType)
            {
                case "All":
                    CurDeviceListViewModel.CurrentFilterType = AbsDeviceListViewModel.DeviceFilterType.All;
                    IsCheckAll = true;
                    IsCheckOffLine = false;
                    IsCheckOther = false;
                    if (sendTracking)
                    {
                        SendHomeTabClickTracking(HomeTabClickOperationType.All);
                    }
                    break;

                case "Online":
                    CurDeviceListViewModel.CurrentFilterType = AbsDeviceListViewModel.DeviceFilterType.Online;
                    IsCheckAll = false;
                    IsCheckOffLine = false;
                    IsCheckOther = true;
                    if (sendTracking)
                    {
                        SendHomeTabClickTracking(HomeTabClickOperationType.Online);
                    }
                    break;

                case "Offline":
                    CurDeviceListViewModel.CurrentFilterType = AbsDeviceListViewModel.DeviceFilterType.Offline;
                    IsCheckAll = false;
                    IsCheckOffLine = true;
                    IsCheckOther = false;
                    if (sendTracking)
                    {
                        SendHomeTabClickTracking(HomeTabClickOperationType.Offline);
                    }
                    break;

                default:
                    // 默认使用全部
                    CurDeviceListViewModel.CurrentFilterType = AbsDeviceListViewModel.DeviceFilterType.All;
                    IsCheckAll = true;
                    IsCheckOffLine = false;
                    IsCheckOther = false;
                    break;
            }
        }

        /// <summary>
        /// 发送Home页面Tab点击埋点
        /// </summary>
        private void SendHomeTabClickTracking(HomeTabClickOperationType operationType)
        {
            // Sends the tracking event with the counts as they are at the moment of the click,
            // including the derived OnlineCount.
            TrackingPointManager.Instance.TryTrackHomeTabClick(
                operationType,
                AllCount, // all
                OnlineCount,  // online
                OfflineCount   // offline
            );
        }

        /// <summary>
        /// 全部按钮是否选中
        /// </summary>
        public bool IsCheckAll
        {
            get => _isCheckAll;
            set => SetProperty(ref _isCheckAll, value, true, nameof(IsCheckAll));
        }

        /// <summary>
        /// 离线按钮是否选中
        /// </summary>
        public bool IsCheckOffLine
        {
            get => _isCheckOffLine;
            set => SetProperty(ref _isCheckOffLine, value, true, nameof(IsCheckOffLine));
        }

        /// <summary>
        /// 其它按钮是否选中
        /// </summary>
        public bool IsCheckOther
        {
            get => _isCheckOther;
            set => SetProperty(ref _isCheckOther, value, true, nameof(IsCheckOther));
        }
        #endregion

        #region 登录界面
        /// <summary>
        /// Opens the login dialog only for a selected device node whose status is OnlineNotLogged,
        /// and only when no earlier login page is still visible. Otherwise it returns without doing
        /// anything.
        /// </summary>
        public void ShowLogin(object data, MessageEventArgs message)
        {
            if (CurrentDevice == null)
                return;
            TreeDeviceItemModel item = CurrentDevice as TreeDeviceItemModel;
            if (item == null)
                return;
            if (item.Status != DeviceStatus.OnlineNotLogged)
            {
                return;
            }
            if (_loginPage != null && _loginPage.IsVisible)
            {
                return;
            }
            // A fresh page is made for each showing, owned by the application's main window.
            _loginPage = new LoginPage();
            _loginPage.UpdateDeviceName(item.DeviceModel.AliasName);
            _loginPage.Owner = System.Windows.Application.Current.MainWindow;
            var stopwatch = Stopwatch.StartNew();
            NLogHelper.LogDebug(LogModuleType.UI, "[UI DIALOG] ShowDialog start: LoginPage device=" + item.SN);
            // ShowDialog is modal and blocks until the dialog closes. The elapsed time therefore
            // covers the whole time the dialog was open.
            var dialogResult = _loginPage.ShowDialog();
            stopwatch.Stop();
            // Durations of 500 ms or more are tagged "slow": 650 ms gives "slow", and 120 ms gives
            // "ok".
            var costStatus = stopwatch.ElapsedMilliseconds >= 500 ? "slow" : "ok";
            NLogHelper.LogDebug(LogModuleType.UI, $"[UI DIALOG] ShowDialog end: LoginPage device={item.SN} result={dialogResult} cost={stopwatch.ElapsedMilliseconds}ms status={costStatus}");
        }
        #endregion
    }
}
