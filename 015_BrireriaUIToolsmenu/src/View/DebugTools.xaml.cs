/*
 * Hosts a device debug-tools page with tabbed tool pages, a popup download task center anchored to
 * the TaskCenter button, and a badge image showing the latest download outcome. The constructor
 * registers a download-log executor whose WebSocket topic registration goes through
 * WebSocketManager. It builds the popup and subscribes to message-center topics that open the
 * popup, update the badge, or select the log-file tab. Tab pages are created on first use and
 * cached per tab, while the SSH and real-time-log tabs open separate windows instead of being
 * selected. Opening and closing the popup depends on two shared flags that the button's mouse-down
 * handler sets and that ShowTaskCenter and the popup's Closed handler clear.
 */
using Brireria.Base.Log;
using Brireria.Base.FrameRouter.Attributes;
using Base.MessageCenter;
using Brireria.Base.Utils.Helper;
using Brireria.Core.Device.DownLoadLog;
using Brireria.Core.Device.Control.Publish.Lan;
using Brireria.Core.Device.WebSocketChannel;
using Brireria.Core.Device.WebSocketChannel.Model;
using Brireria.Core.TaskCenter;
using Brireria.UI.Toolsmenu.ViewModel;
using Brireria.UI.Toolsmenu.View.Tabs;
using Brireria.UI.Toolsmenu.RealTimeLog.Services;
using Brireria.UI.Common.Component.Lifecycle;
using Brireria.UI.Common.Helper;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Brireria.UI.TaskCenter.View;
using Brireria.UI.TaskCenter.ViewModel;
using Brireria.UI.Toolsmenu.SshShell.Services;
using System.Runtime.InteropServices;

namespace Brireria.UI.Toolsmenu.View
{
    /// <summary>
    /// DebugTools.xaml 的交互逻辑
    /// </summary>
    [InjectViewModel(typeof(DebugToolsViewModel))]
    public partial class DebugTools : LifecyclePage
    {
        /// <summary>
        /// Set by the TaskCenter button's preview mouse-down and cleared after ShowTaskCenter or on
        /// popup close; while set, the window-level outside-click handler does nothing.
        /// </summary>
        private bool _isButtonClicking = false;
        /// <summary>
        /// Requests that ShowTaskCenter flip the popup's IsOpen; the button sets it only when the
        /// popup was closed at mouse-down, and the show message always sets it.
        /// </summary>
        private bool _shouldTogglePopup = false;
        /// <summary>
        /// 任务中心徽标类型配置项
        /// </summary>
        public const string ConfigKey_TaskCenterTip = "DownLoadTaskCenter_Tip";

        /// <summary>
        /// Win32 call that returns the handle of the window currently in the foreground;
        /// CanOpenTaskCenterPopup compares it with the main window's handle.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetForegroundWindow")]
        private static extern IntPtr GetForegroundWindow();

        public DebugTools()
        {
            InitializeComponent();

            // Adapts WebSocketManager's topic registration into plain delegates, so the download
            // executor receives callbacks rather than the manager itself.
            Action<string, MessageTopic, bool, WebSocketMessageRouter.MessageHandler, string>
                wsRegisterTopicHandler = (sn, topic, isSticky, callback, tag) =>
                {
                    WebSocketManager.Instance.RegisterTopicHandler(sn, topic, isSticky, callback, tag);
                };

            Action<string, MessageTopic, string> wsUnregisterTopicHandler = (sn, topic, tag) =>
            {
                WebSocketManager.Instance.UnregisterTopicHandler(sn, topic, tag);
            };
            DownloadTaskManager.GetInstance().AddTaskExecutor(TaskType.DOWNLOAD_LOG, new DownloadTaskExecutor(wsRegisterTopicHandler, wsUnregisterTopicHandler));

            // With StaysOpen false, WPF closes the popup when focus or a click leaves it, which
            // resets the toggle flags through PopupWindow_Closed.
            PopupWindow = new Popup
            {
                StaysOpen = false,
                AllowsTransparency = true,
                Placement = PlacementMode.Custom,
                CustomPopupPlacementCallback = PopupPlacementHelper.CreateRightAlignBelowCallback(0.0, 8.0),
                Child = new DownLoadTaskCenterWindow()
            };
            (PopupWindow.Child as DownLoadTaskCenterWindow).CloseRequested += this.CloseButton_Click;
            (((DownLoadTaskCenterWindow)PopupWindow.Child).DataContext as DownLoadTaskCenterViewModel).SetPop(PopupWindow);

            PopupWindow.Opened += this.PopupWindow_Opened;
            PopupWindow.Closed += this.PopupWindow_Closed;

            // These three subscriptions stay in place until the finalizer removes them.
            MessageCenter.Instance.Subscribe(
                "DownLoadTaskCenterShowMessage",
                this.OnTaskCenterShowAction,
                false,
                System.Windows.Threading.DispatcherPriority.DataBind);
            MessageCenter.Instance.Subscribe(
                "DownLoadTaskCenterTipMessage",
                this.OnTaskCenterTipAction,
                false,
                System.Windows.Threading.DispatcherPriority.DataBind);

            MessageCenter.Instance.Subscribe("DebugTools_SwitchToLogFileTab",
                this.OnSwitchToLogFileTab, false, System.Windows.Threading.DispatcherPriority.DataBind);

            this.InitTaskTip();

        }

        /// <summary>
        /// Runs the search on the UI dispatcher because the message can arrive on another thread;
        /// selecting the tab raises TabControl_SelectionChanged, which builds the log page if
        /// needed.
        /// </summary>
        private void OnSwitchToLogFileTab(object? sender, MessageEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                var tabControl = FindVisualChild<TabControl>(this);
                if (tabControl == null) return;
                foreach (TabItem tabItem in tabControl.Items)
                {
                    if (tabItem.Tag is DebugToolsTab tabType && tabType == DebugToolsTab.LogFile)
                    {
                        tabControl.SelectedItem = tabItem;
                        break;
                    }
                }
            });
        }

        /// <summary>
        /// Depth-first, parent-before-children search returning the first match; returns null if
        /// the visual tree has no such element or has not been built yet.
        /// </summary>
        private static T? FindVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T result)
                    return result;
                var childResult = FindVisualChild<T>(child);
                if (childResult != null)
                    return childResult;
            }
            return null;
        }

        /// <summary>
        /// Only a "ResetToLogFileTab" entry whose value is the boolean true triggers the reset; a
        /// missing key, false, or a non-bool value is ignored.
        /// </summary>
        public override void OnNavigatedTo(Dictionary<string, object>? parameter = null)
        {
            base.OnNavigatedTo(parameter);
            if (parameter != null && parameter.TryGetValue("ResetToLogFileTab", out var resetObj) && resetObj is bool reset && reset)
            {
                if (DataContext is DebugToolsViewModel viewModel)
                {
                    viewModel.ResetToLogFileTab();
                }
            }
        }

        /// <summary>
        /// Hands the view model the page frame, then shows the log-file page so the default tab has
        /// content when the page first appears.
        /// </summary>
        private void LifecycleWindow_Loaded(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as DebugToolsViewModel;
            if (viewModel != null)
            {
                viewModel.Frame = pageFrame;
                EnsureTabPage(DebugToolsTab.LogFile);
            }
        }

        /// <summary>
        /// Single popup instance created in the constructor and reused for every open and close.
        /// </summary>
        public Popup PopupWindow { get; set; }
        /// <summary>
        /// Current badge state; it is persisted through SharePreference every time the badge is
        /// redrawn.
        /// </summary>
        public TaskCenterTipType TipType { get; set; }

        private void CloseButton_Click(object sender, EventArgs e)
        {
            NLogHelper.LogInfo("[TaskCenterPopupTrace] debugTools CloseRequested from child (CloseRequested event)");
            PopupWindow.IsOpen = false;
        }

        /// <summary>
        /// Unsubscription happens only when the garbage collector finalizes this page, so until
        /// then the handlers can still be called.
        /// </summary>
        ~DebugTools()
        {
            MessageCenter.Instance.Unsubscribe(
                "DownLoadTaskCenterShowMessage", this.OnTaskCenterShowAction);
            MessageCenter.Instance.Unsubscribe(
                "DownLoadTaskCenterTipMessage", this.OnTaskCenterTipAction);
            MessageCenter.Instance.Unsubscribe(
                "DebugTools_SwitchToLogFileTab", this.OnSwitchToLogFileTab);
        }

        /// <summary>
        /// Tells the task center which tab to show, then forces a toggle; if the popup is already
        /// open, ShowTaskCenter closes it instead of reopening it.
        /// </summary>
        private void OnTaskCenterShowAction(object? sender, MessageEventArgs message)
        {
            {
                if (message.Data is TableItemIndex taskTableIndex)
                {
                    NLogHelper.LogInfo($"[TaskCenterPopupTrace] debugTools Message DOWNLOAD_TASK_CENTER_SHOW_MESSAGE tab={taskTableIndex}");
                    MessageCenter.Instance.Publish(this, new MessageEventArgs("DownLoadTaskCenterSwitchTabMessage", data: taskTableIndex));

                    _shouldTogglePopup = true;
                    this.ShowTaskCenter();
                }
            }
        }

        /// <summary>
        /// A true result gives SUCCESS unless the badge is already FAILED, so a failure stays shown
        /// until the task center is opened; for example FAILED followed by true stays FAILED, and a
        /// false result always gives FAILED. Non-bool data clears the badge.
        /// </summary>
        private void OnTaskCenterTipAction(object? sender, MessageEventArgs message)
        {
            if (message.Data is bool taskTableIndex)
            {
                TipType = taskTableIndex && TipType != TaskCenterTipType.FAILED ? TaskCenterTipType.SUCCESS : TaskCenterTipType.FAILED;
            }
            else
            {
                TipType = TaskCenterTipType.NONE;
            }
            this.UpdateTaskCenterTip();
        }
        /// <summary>
        /// Restores the badge saved by the previous run; if the stored text doesn't parse as a
        /// TaskCenterTipType, only a warning is logged and TipType keeps its default.
        /// </summary>
        private void InitTaskTip()
        {
            var value = SharePreference.GetInstance().GetValue(ConfigKey_TaskCenterTip);
            if (Enum.TryParse(value, out TaskCenterTipType tipType))
            {
                TipType = tipType;
                this.UpdateTaskCenterTip();
                return;
            }

            NLogHelper.LogWarn($"Config GetValue error. key={ConfigKey_TaskCenterTip} value={value} is not a valid TaskCenterTipType");
        }

        private void UpdateTaskCenterTip()
        {
            this.UpdateTaskCenterTip(TipType);
        }

        /// <summary>
        /// Uses Dispatcher.Invoke so it can be called from message handlers on any thread; it also
        /// saves the state, so each badge change survives a restart.
        /// </summary>
        private void UpdateTaskCenterTip(TaskCenterTipType tipType)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (tipType == TaskCenterTipType.SUCCESS)
                {
                    this.Image_TaskCenterTips.Source = ResourceDictionaryManager.GetResourceObj<ImageSource>("TaskCenter_TaskTip_GreenDrawingImage");
                    this.Image_TaskCenterTips.Visibility = Visibility.Visible;
                }
                else if (tipType == TaskCenterTipType.FAILED)
                {
                    this.Image_TaskCenterTips.Source = ResourceDictionaryManager.GetResourceObj<ImageSource>("TaskCenter_TaskTip_RedDrawingImage");
                    this.Image_TaskCenterTips.Visibility = Visibility.Visible;
                }
                else
                {
                    this.Image_TaskCenterTips.Visibility = Visibility.Hidden;
                }

                SharePreference.GetInstance().SetValue(ConfigKey_TaskCenterTip, tipType.ToString());
            });
        }

        /// <summary>
        /// Reads TipType before ShowTaskCenter resets it, so the task center opens on the tab
        /// matching the badge: SUCCESS to the success list, FAILED to the failed list, otherwise
        /// all tasks.
        /// </summary>
        private void TaskCenter_Button_Click(object sender, RoutedEventArgs e)
        {
            if (TipType == TaskCenterTipType.SUCCESS)
            {
                MessageCenter.Instance.Publish(this, new MessageEventArgs("DownLoadTaskCenterSwitchTabMessage", data: TableItemIndex.SUCCESS));
            }
            else if (TipType == TaskCenterTipType.FAILED)
            {
                MessageCenter.Instance.Publish(this, new MessageEventArgs("DownLoadTaskCenterSwitchTabMessage", data: TableItemIndex.FAILED));
            }
            else
            {
                MessageCenter.Instance.Publish(this, new MessageEventArgs("DownLoadTaskCenterSwitchTabMessage", data: TableItemIndex.ALL));
            }

            this.ShowTaskCenter();
        }

        /// <summary>
        /// Opening the task center counts as seeing the outcome, so the badge is cleared and saved
        /// as NONE before the popup is shown.
        /// </summary>
        private void ShowTaskCenter()
        {
            // 刷新徽标类型
            this.TipType = TaskCenterTipType.NONE;
            this.UpdateTaskCenterTip();

            var btn = this.TaskCenter;
            if (btn != null)
            {
                // Anchors the custom placement callback to the button each time it is shown.
                this.PopupWindow.PlacementTarget = btn;

                if (this.PopupWindow.Child is UserControl userControl)
                {
                    if (userControl.DataContext is DownLoadTaskCenterViewModel viewModel)
                    {
                        // Converts each task message to the current UI language before display,
                        // overwriting the stored text.
                        foreach (var taskMetadata in viewModel.AllTasks)
                        {
                            taskMetadata.Message = PublishLanHelper.Instance.ConvertToCurrentLanguage(taskMetadata.Message);
                        }
                    }
                }
                if (_shouldTogglePopup)
                {
                    bool oldIsOpen = this.PopupWindow.IsOpen;
                    bool willOpen = !oldIsOpen;
                    NLogHelper.LogInfo($"[TaskCenterPopupTrace] debugTools TaskCenterToggle before={oldIsOpen} willOpen={willOpen} StaysOpen={this.PopupWindow.StaysOpen}");
                    // Only opening is blocked when the app isn't in the foreground; closing always
                    // goes through. Skipping also clears both flags so the next click starts
                    // fresh.
                    if (willOpen && !CanOpenTaskCenterPopup())
                    {
                        NLogHelper.LogInfo("[TaskCenterPopupTrace] debugTools TaskCenterToggle skipped: main window is not foreground");
                        _shouldTogglePopup = false;
                        _isButtonClicking = false;
                        return;
                    }

                    this.PopupWindow.IsOpen = willOpen;
                    NLogHelper.LogInfo($"[TaskCenterPopupTrace] debugTools TaskCenterToggle after IsOpen={this.PopupWindow.IsOpen}");
                    _shouldTogglePopup = false;
                }
                // Both flags stay set if the TaskCenter button element is null, because this reset
                // is reached only when it exists.
                _isButtonClicking = false;
            }
        }

        /// <summary>
        /// Records at mouse-down whether the following click should open the popup; if the popup
        /// was open, the flag is false and the click leaves it closed.
        /// </summary>
        private void TaskCenter_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _isButtonClicking = true;
            _shouldTogglePopup = !this.PopupWindow.IsOpen;
        }

        private void PopupWindow_Opened(object? sender, EventArgs e)
        {
            NLogHelper.LogInfo($"[TaskCenterPopupTrace] debugTools Opened IsOpen={PopupWindow.IsOpen} StaysOpen={PopupWindow.StaysOpen}");
        }

        /// <summary>
        /// Clears both flags on any close, including WPF's automatic close, so an earlier click
        /// intent doesn't carry over to the next click.
        /// </summary>
        private void PopupWindow_Closed(object? sender, EventArgs e)
        {
            NLogHelper.LogInfo($"[TaskCenterPopupTrace] debugTools Closed IsOpen={PopupWindow.IsOpen} StaysOpen={PopupWindow.StaysOpen}");
            _isButtonClicking = false;
            _shouldTogglePopup = false;
        }

        /// <summary>
        /// Closes the popup on clicks that land neither inside it nor on the TaskCenter button, and
        /// ignores clicks while the button click is in progress.
        /// </summary>
        private void Window_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_isButtonClicking)
            {
                return;
            }

            var source = e.OriginalSource as DependencyObject;
            bool isClickOnPopupWindow = IsDescendantOf(PopupWindow.Child, source);
            bool isClickOnTaskCenterButton = IsDescendantOf(TaskCenter, source);
            if (PopupWindow.IsOpen && !isClickOnPopupWindow && !isClickOnTaskCenterButton)
            {
                NLogHelper.LogInfo($"[TaskCenterPopupTrace] debugTools close by outside_click PreviewMouseLeftButtonDown source={e.OriginalSource?.GetType().Name}");
                PopupWindow.IsOpen = false;
            }
        }

        /// <summary>
        /// Walks visual parents upward from child and returns true if parent is reached, including
        /// when both are the same element; either null gives false.
        /// </summary>
        private bool IsDescendantOf(DependencyObject? parent, DependencyObject? child)
        {
            if (parent == null || child == null)
            {
                return false;
            }

            DependencyObject? current = child;
            while (current != null)
            {
                if (current == parent)
                {
                    return true;
                }
                current = VisualTreeHelper.GetParent(current);
            }
            return false;
        }

        /// <summary>
        /// Toggle should no-op while the main window is inactive or another app has focus.
        /// </summary>
        private bool CanOpenTaskCenterPopup()
        {
            var mainWindow = System.Windows.Application.Current.MainWindow;
            if (mainWindow == null || !mainWindow.IsActive)
            {
                return false;
            }

            var foreground = GetForegroundWindow();
            var mainHandle = new System.Windows.Interop.WindowInteropHelper(mainWindow).Handle;
            return foreground == mainHandle;
        }

        /// <summary>
        /// Creates each tab page at most once and reuses it from _tabPages; the frame gets the page
        /// only while it is empty, so content already shown is never replaced.
        /// </summary>
        private void EnsureTabPage(DebugToolsTab tabType)
        {
            var viewModel = DataContext as DebugToolsViewModel;
            if (viewModel == null) return;

            if (!_tabPages.TryGetValue(tabType, out var page))
            {
                page = CreateTabPage(tabType, viewModel);
                _tabPages[tabType] = page;
            }

            var frame = GetFrameByTab(tabType);
            if (frame != null && frame.Content == null)
            {
                frame.Content = page;
            }
        }

        /// <summary>
        /// Any tab value not listed falls back to a log page, although GetFrameByTab gives no frame
        /// for it, so that page is cached but never shown.
        /// </summary>
        private LifecyclePage CreateTabPage(DebugToolsTab tabType, DebugToolsViewModel viewModel)
        {
            return tabType switch
            {
                DebugToolsTab.LogFile => new DebugToolsLogPage(viewModel),
                DebugToolsTab.FileManager => new DebugToolsFileManagerPage(viewModel),
                DebugToolsTab.UserSoftware => new DebugToolsUserSoftwarePage(viewModel),
                DebugToolsTab.Ssh => new DebugToolsSshPage(viewModel),
                _ => new DebugToolsLogPage(viewModel)
            };
        }

        private Frame? GetFrameByTab(DebugToolsTab tabType)
        {
            return tabType switch
            {
                DebugToolsTab.LogFile => LogTabFrame,
                DebugToolsTab.FileManager => FileManagerTabFrame,
                DebugToolsTab.UserSoftware => UserSoftwareTabFrame,
                DebugToolsTab.Ssh => SshTabFrame,
                _ => null
            };
        }

        /// <summary>
        /// Cache of created tab pages keyed by tab, filled by EnsureTabPage.
        /// </summary>
        private readonly Dictionary<DebugToolsTab, LifecyclePage> _tabPages = new();

        /// <summary>
        /// Re-entry guards that are true only while the matching ShowOrActivate call runs; a click
        /// during that time is swallowed.
        /// </summary>
        private bool _realTimeLogTabGuard;
        private bool _sshTabGuard;

        /// <summary>
        /// SelectionChanged bubbles up from nested selectors inside tab content, so only events
        /// raised by this TabControl itself are handled.
        /// </summary>
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender != e.Source) return;

            var viewModel = DataContext as DebugToolsViewModel;
            if (viewModel != null)
            {
                if (sender is TabControl tabControl && tabControl.SelectedItem is TabItem tabItem)
                {
                    if (tabItem.Tag is DebugToolsTab tabType)
                    {
                        viewModel.OnTabChanged(tabType);
                        EnsureTabPage(tabType);
                    }
                }
            }
        }

        /// <summary>
        /// The SSH tab works as a launcher: it shows or activates a separate shell window for the
        /// current device, and marks the click handled so the tab itself is not selected.
        /// </summary>
        private void SshTabItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_sshTabGuard)
            {
                e.Handled = true;
                return;
            }

            var viewModel = DataContext as DebugToolsViewModel;
            if (viewModel == null || sender is not TabItem _) return;

            _sshTabGuard = true;
            try
            {
                SshShellWindowManager.Instance.ShowOrActivate(
                    viewModel.CurrentDeviceModel,
                    System.Windows.Application.Current?.MainWindow);
                e.Handled = true;
            }
            finally
            {
                // The finally block resets the guard even if ShowOrActivate throws; in that case
                // the click is not marked handled.
                _sshTabGuard = false;
            }
        }

        /// <summary>
        /// Same launcher pattern as the SSH tab, but opens or activates the real-time log window
        /// for the current device.
        /// </summary>
        private void RealTimeLogTabItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_realTimeLogTabGuard)
            {
                e.Handled = true;
                return;
            }

            var viewModel = DataContext as DebugToolsViewModel;
            if (viewModel == null || sender is not TabItem _) return;

            _realTimeLogTabGuard = true;
            try
            {
                RealTimeLogWindowManager.Instance.ShowOrActivate(
                    viewModel.CurrentDeviceModel,
                    System.Windows.Application.Current?.MainWindow);
                e.Handled = true;
            }
            finally
            {
                _realTimeLogTabGuard = false;
            }
        }
    }
}
