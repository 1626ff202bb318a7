/*
 * Hosts a device control page whose view model hands back child pages to show in an inner frame,
 * plus a task-center popup anchored to the TaskCenter button and built only when first needed.
 * Input arrives from the message center and a playlist-service event: one message switches the
 * popup's tab and toggles it, and another sets a success or failure tip that is drawn as a green
 * or red image and saved to a preference file. A preview mouse-down on the button records whether
 * the following click should open the popup, and a window-level preview handler closes it on
 * clicks outside both the popup and the button. Dispose detaches every handler attached by the
 * constructor and by popup creation, and after it the popup is never rebuilt.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using BLL.Program;
using Base.MessageCenter;
using Brireria.Base.Utils.Helper;
using Brireria.Base.Utils.Models;
using Brireria.Core.Device.Control.Publish.Lan;
using Brireria.Core.TaskCenter;
using Brireria.Base.Log;
using Brireria.UI.Device.ViewModel;
using Brireria.Base.FrameRouter.Service;
using Brireria.UI.Common.Component;
using Brireria.UI.Common.Component.Lifecycle;
using Brireria.UI.TaskCenter.View;
using Brireria.UI.TaskCenter.ViewModel;
using System.Windows.Navigation;
using Brireria.UI.Common.Helper;

namespace Brireria.UI.Device.View
{
    /// <summary>
    /// ScreenOnlinePage.xaml 的交互逻辑
    /// </summary>
    public partial class ScreenControls : LifecyclePage, IDisposable
    {
        #region 属性
        /// <summary>
        /// Preference key under which the tip type is stored as its enum name; read by InitTaskTip
        /// and written by UpdateTaskCenterTip.
        /// </summary>
        public const string ConfigKey_TaskCenterTip = "TaskCenter_Tip";

        private const string SharePreferenceFileName = "EvtavoSharePreference.json";

        /// <summary>
        /// Set by the button's preview mouse-down and cleared in ShowTaskCenter or when the popup
        /// closes; while it is set, the window-level handler skips outside-click closing so the
        /// button's own click decides.
        /// </summary>
        private bool _isButtonClicking = false;
        /// <summary>
        /// Tells the next ShowTaskCenter call to flip IsOpen. The button's mouse-down sets it only
        /// when the popup is null or closed, so a click on an already open popup does not flip it
        /// again.
        /// </summary>
        private bool _shouldTogglePopup = false;

        /// <summary>
        /// Held in a field so Dispose detaches the same delegate that the constructor attached.
        /// </summary>
        private readonly Action _navigateToProgramHandler;

        /// <summary>
        /// Null until EnsureTaskCenterPopupCreated runs and null again after Dispose, so every user
        /// checks for null.
        /// </summary>
        public Popup PopupWindow { get; private set; }
        private bool _disposed = false;
        private TaskCenterWindow _taskCenterWindow;
        #endregion

        #region 本页命令

        /// <summary>
        /// 构造函数
        /// </summary>
        public ScreenControls()
        {
            Base.Log.NLogHelper.LogInfo(Base.Log.LogModuleType.Default, "[PerfTiming] ScreenControls ctor begin");
            InitializeComponent();
            // The view model calls this with the page to show. A null page is ignored, and a page
            // already in the frame is not navigated to again, so the frame's journal is left
            // unchanged.
            DataContext = new ScreenOnlinePageViewModel(page =>
            {
                if (page == null)
                {
                    return;
                }
                if (ReferenceEquals(ControlTabFrame.Content, page))
                {
                    Base.Log.NLogHelper.LogInfo(Base.Log.LogModuleType.Default, $"[PerfTiming] ScreenControls skip duplicate ControlTabFrame.Navigate pageType={page.GetType().Name}");
                    return;
                }
                NavigateAndClearControlTabFrameJournal(page);
            });

            // 订阅消息
            MessageCenter.Instance.Subscribe("TaskCenterShowMessage", OnTaskCenterShowAction);
            MessageCenter.Instance.Subscribe("TaskCenterTipMessage", OnTaskCenterTipAction);
            // Runs after the subscriptions and restores the tip saved in the preference file.
            InitTaskTip();
            _navigateToProgramHandler = NavigateToProgram;
            PlayListService.Instance.NavigateToProgram += _navigateToProgramHandler;
            Base.Log.NLogHelper.LogInfo(Base.Log.LogModuleType.Default, "[PerfTiming] ScreenControls ctor end");
        }

        private void NavigateToProgram()
        {
            // Invoke runs the body on the page's dispatcher and blocks the caller until it
            // finishes. It checks only the program button, unchecks the other five, then runs the
            // terminal-manage command.
            Dispatcher.Invoke(() =>
            {
                if (DataContext is ScreenOnlinePageViewModel vm)
                {
                    vm.ProgramBtnCheck = true;
                    vm.ScheduleBtnCheck = false;
                    vm.SettingsBtnCheck = false;
                    vm.MonitoringBtnCheck = false;
                    vm.ProtocolDebuggingCheck = false;
                    vm.RealTimeDebuggingCheck = false;
                    vm.UCTerminalManage.Execute(null);
                }
            });
        }

        private void ClearControlTabFrameJournal()
        {
            // Removes each back entry until none remain, so only the current page is left in the
            // journal.
            while (ControlTabFrame.CanGoBack)
            {
                ControlTabFrame.RemoveBackEntry();
            }
        }

        /// <summary>
        /// The journal can only be cleared once the new page has been navigated to; clearing before
        /// Navigate would leave the outgoing page as a back entry. A one-shot Navigated handler
        /// therefore detaches itself and then clears.
        /// </summary>
        private void NavigateAndClearControlTabFrameJournal(object page)
        {
            // Declared as null first so the lambda can refer to itself when it unsubscribes.
            NavigatedEventHandler navigatedHandler = null;
            navigatedHandler = (_, _) =>
            {
                ControlTabFrame.Navigated -= navigatedHandler;
                ClearControlTabFrameJournal();
            };
            ControlTabFrame.Navigated += navigatedHandler;
            ControlTabFrame.Navigate(page);
        }

        public void Dispose()
        {
            // Later calls return here, so the unsubscribing runs only once.
            if (_disposed)
            {
                return;
            }

            _disposed = true;

            PlayListService.Instance.NavigateToProgram -= _navigateToProgramHandler;
            MessageCenter.Instance.Unsubscribe("TaskCenterShowMessage", OnTaskCenterShowAction);
            MessageCenter.Instance.Unsubscribe("TaskCenterTipMessage", OnTaskCenterTipAction);

            if (PopupWindow?.Child is TaskCenterWindow taskCenterWindow)
            {
                taskCenterWindow.CloseRequested -= CloseButton_Click;
            }

            // Closing the popup and emptying it drops its references to the button and to the task
            // window.
            if (PopupWindow != null)
            {
                PopupWindow.Opened -= PopupWindow_Opened;
                PopupWindow.Closed -= PopupWindow_Closed;
                PopupWindow.IsOpen = false;
                PopupWindow.PlacementTarget = null;
                PopupWindow.Child = null;
            }

            _taskCenterWindow = null;
            PopupWindow = null;
        }
        #endregion

        #region 消息订阅处理
        /// <summary>
        /// 处理任务中心tab切换的消息
        /// </summary>
        private void OnTaskCenterShowAction(object sender, MessageEventArgs message)
        {
            // Other payload types are ignored. The popup is built before the switch-tab message
            // goes out, and _shouldTogglePopup is forced true, so ShowTaskCenter flips IsOpen: a
            // closed popup opens and an open one closes.
            if (message.Data is TableItemIndex tableIndex)
            {
                NLogHelper.LogInfo($"{TaskCenterViewModel.TaskTraceKeyword} screenControls Message TaskCenterShowMessage tab={tableIndex}");
                TaskCenterViewModel.TrackViewPublishCenter();
                EnsureTaskCenterPopupCreated();
                // 使用消息中心的消息，切换任务中心的面板
                MessageCenter.Instance.Publish(this, new MessageEventArgs("TaskCenterSwitchTabMessage", tableIndex));
                _shouldTogglePopup = true;
                ShowTaskCenter();
            }
        }

        /// <summary>
        /// 处理任务中心提示的消息
        /// </summary>
        private void OnTaskCenterTipAction(object sender, MessageEventArgs message)
        {
            // Traced: tip None with data true gives Success; tip Failure with data true stays
            // Failure; data false gives Failure whatever the tip was. Data that is not a bool
            // clears the tip.
            if (message.Data is bool isSuccessTask)
            {
                // 如果是成功任务，则显示绿色提示，且不与正在显示的红色提示冲突
                TipType = isSuccessTask && TipType != TaskCenterTipType.FailureTaskTip ? TaskCenterTipType.SuccessTaskTip
                    : TaskCenterTipType.FailureTaskTip;
            }
            else
            {
                TipType = TaskCenterTipType.None;
            }
            UpdateTaskCenterTip();
        }
        #endregion

        #region 任务中心提示辅助方法
        /// <summary>
        /// 获取提示类型
        /// </summary>
        public TaskCenterTipType TipType { get; set; }

        /// <summary>
        /// 初始化任务中心提示
        /// </summary>
        private void InitTaskTip()
        {

            // Expects the enum name written by UpdateTaskCenterTip. If it does not parse, TipType
            // keeps its default and the image is left as the XAML sets it.
            var value = SharePreference.GetInstance(SharePreferenceFileName).GetValue(ConfigKey_TaskCenterTip);
            if (System.Enum.TryParse(value, out TaskCenterTipType resultTipType))
            {
                TipType = resultTipType;
                UpdateTaskCenterTip();
            }
            else
            {
                NLogHelper.LogWarn($"Config GetValue error. key={ConfigKey_TaskCenterTip} value={value} is not a valid TaskCenterTipType");
            }
        }

        /// <summary>
        /// 更新任务中心提示
        /// </summary>
        private void UpdateTaskCenterTip()
        {
            UpdateTaskCenterTip(TipType);
        }

        /// <summary>
        /// 根据提示类型更新UI和配置
        /// </summary>
        /// <param name="tipType">任务提示类型</param>
        private void UpdateTaskCenterTip(TaskCenterTipType tipType)
        {
            // Posted to the UI dispatcher, so the image and the saved value change after this
            // method returns. The value saved is the tipType passed in, not whatever TipType holds
            // when the post runs.
            UiDispatcherHelper.Post(() =>
            {
                // 1. 设置UI显示
                if (tipType == TaskCenterTipType.SuccessTaskTip)
                {
                    // 成功提示 - 绿色
                    Image_TaskCenterTips.Source = ResourceDictionaryManager.GetResourceObj<ImageSource>("TaskCenter_TaskTip_GreenDrawingImage");
                    Image_TaskCenterTips.Visibility = Visibility.Visible;
                }
                else if (tipType == TaskCenterTipType.FailureTaskTip)
                {
                    // 失败提示 - 红色
                    Image_TaskCenterTips.Source = ResourceDictionaryManager.GetResourceObj<ImageSource>("TaskCenter_TaskTip_RedDrawingImage");
                    Image_TaskCenterTips.Visibility = Visibility.Visible;
                }
                else
                {
                    // 隐藏
                    Image_TaskCenterTips.Visibility = Visibility.Collapsed;
                }

                // 2. 保存到配置文件
                SharePreference.GetInstance(SharePreferenceFileName).SetValue(ConfigKey_TaskCenterTip, tipType.ToString());
            });
        }
        #endregion
        /// <summary>
        /// 任务中心按钮点击，控制显示隐藏
        /// </summary>
        private void TaskCenter_Button_Click(object sender, RoutedEventArgs e)
        {
            // Read before EnsureTaskCenterPopupCreated, because a first click creates the popup in
            // its closed state. It is used only so that click tracking counts clicks that found
            // the popup closed.
            bool wasClosed = PopupWindow == null || !PopupWindow.IsOpen;
            EnsureTaskCenterPopupCreated();
            // The tab is chosen from the tip before ShowTaskCenter resets it to None: a success
            // tip opens Completed, a failure tip opens Failed, and no tip opens All.
            if (TipType == TaskCenterTipType.SuccessTaskTip)
            {
                //绿色小黄点左键打开会跳转到task log
                MessageCenter.Instance.Publish(
                this, new MessageEventArgs("TaskCenterSwitchTabMessage", TableItemIndex.Completed));
                ShowTaskCenter();
            }
            else if (TipType == TaskCenterTipType.FailureTaskTip)
            {
                //红色小黄点左键打开会跳转到task处理
                MessageCenter.Instance.Publish(
                this, new MessageEventArgs("TaskCenterSwitchTabMessage", TableItemIndex.Failed));
                ShowTaskCenter();
            }
            else
            {
                //无小黄点左键打开跳转到publish
                MessageCenter.Instance.Publish(
                this, new MessageEventArgs("TaskCenterSwitchTabMessage", TableItemIndex.All));
                ShowTaskCenter();
            }

            if (wasClosed)
            {
                TaskCenterViewModel.TrackClickPublishCenter();
            }
        }

        /// <summary>
        /// 显示任务中心
        /// </summary>
        private void ShowTaskCenter()
        {
            // Also reached from the message handler, so creation is checked here too; it returns
            // at once when the popup exists. Clearing the tip here also saves None to the
            // preference file.
            EnsureTaskCenterPopupCreated();
            // 显示任务弹框后小黄点将隐藏
            TipType = TaskCenterTipType.None;
            UpdateTaskCenterTip();

            // 显示弹框，展示任务
            if (TaskCenter is Button button && PopupWindow != null)
            {
                PopupWindow.PlacementTarget = button;

                // Only when the child's DataContext is a TaskCenterViewModel. Each task message is
                // passed through PublishLanHelper's current-language conversion.
                if (PopupWindow.Child is UserControl userControl && userControl.DataContext is TaskCenterViewModel viewModel)
                {
                    // 每次显示都按当前语言重算，避免历史忙碌文案停留
                    foreach (var task in viewModel.AllTasks)
                    {
                        task.Message = PublishLanHelper.Instance.ConvertToCurrentLanguage(task.Message);
                    }
                }

                // Flips IsOpen only when requested, then clears the flag. A later call without a
                // new mouse-down or message then leaves the popup as it is.
                if (_shouldTogglePopup)
                {
                    bool before = PopupWindow.IsOpen;
                    bool willOpen = !before;
                    NLogHelper.LogInfo($"{TaskCenterViewModel.TaskTraceKeyword} screenControls TaskCenterToggle before={before} willOpen={willOpen} StaysOpen={PopupWindow.StaysOpen}");
                    PopupWindow.IsOpen = willOpen;
                    NLogHelper.LogInfo($"{TaskCenterViewModel.TaskTraceKeyword} screenControls TaskCenterToggle after IsOpen={PopupWindow.IsOpen}");
                    _shouldTogglePopup = false;
                }
                // Clearing this lets the window-level handler resume closing the popup on outside
                // clicks.
                _isButtonClicking = false;
            }
        }


        /// <summary>
        /// 处理 PublishCenter 的关闭请求
        /// </summary>
        private void CloseButton_Click(object sender, EventArgs e)
        {
            NLogHelper.LogInfo($"{TaskCenterViewModel.TaskTraceKeyword} screenControls CloseRequested from child (CloseRequested event)");
            if (PopupWindow != null)
            {
                PopupWindow.IsOpen = false;
            }
        }

        /// <summary>
        /// 预览鼠标左键按下事件（窗口级别）
        /// </summary>
        private void TaskCenter_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Preview events are raised before Click, so both flags are set before
            // TaskCenter_Button_Click and ShowTaskCenter read them.
            _isButtonClicking = true;
            // 判断是否应该切换：如果弹窗未打开，标记为应该打开
            _shouldTogglePopup = PopupWindow == null || !PopupWindow.IsOpen;
        }

        private void PopupWindow_Opened(object sender, EventArgs e)
        {
            NLogHelper.LogInfo($"{TaskCenterViewModel.TaskTraceKeyword} screenControls Opened IsOpen={PopupWindow.IsOpen} StaysOpen={PopupWindow.StaysOpen}");
        }

        private void PopupWindow_Closed(object sender, EventArgs e)
        {
            NLogHelper.LogInfo($"{TaskCenterViewModel.TaskTraceKeyword} screenControls Closed IsOpen={PopupWindow.IsOpen} StaysOpen={PopupWindow.StaysOpen}");
            // Resets both flags whenever the popup closes, whatever closed it.
            _isButtonClicking = false;
            _shouldTogglePopup = false;
        }

        /// <summary>
        /// 窗口级别的鼠标左键预览事件 - 用于点击外部关闭弹窗
        /// </summary>
        private void Window_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // 如果正在点击按钮，让 PreviewMouseLeftButtonDown 处理
            if (_isButtonClicking)
            {
                return;
            }

            // 如果弹窗已打开，且点击不是来自弹窗或按钮，则关闭弹窗
            if (PopupWindow != null && PopupWindow.IsOpen && //如果弹窗已打开且鼠标点击不在弹窗内，且鼠标点击不在按钮内时造成弹窗关闭
                !IsDescendantOf(PopupWindow.Child, e.OriginalSource as DependencyObject) &&
                !IsDescendantOf(TaskCenter, e.OriginalSource as DependencyObject)) // 检查鼠标左键是否在按钮上
            {
                // Clicks inside the popup content or on the TaskCenter button are excluded; the
                // button click handles its own toggle.
                NLogHelper.LogInfo($"{TaskCenterViewModel.TaskTraceKeyword} screenControls close by outside_click PreviewMouseLeftButtonDown source={e.OriginalSource?.GetType().Name}");
                PopupWindow.IsOpen = false;
            }
        }

        /// <summary>
        /// 判断控件是否是指定父控件的子控件
        /// </summary>
        private bool IsDescendantOf(DependencyObject parent, DependencyObject child)
        {
            // Walks visual parents upward from child. It returns true when child is parent itself
            // or lies below it, and false when either argument is null.
            if (parent == null || child == null)
            {
                return false;
            }

            DependencyObject current = child;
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
        #region 界面方法
        /// <summary>
        /// 阻止frame的回退页面功能
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PageFrame_OnNavigating(object sender, NavigatingCancelEventArgs e)
        {
            // Cancelling back navigation, together with clearing the journal after each
            // navigation, leaves the frame with no usable back history.
            if (e.NavigationMode == NavigationMode.Back)
            {
                e.Cancel = true; // 阻止后退
            }
        }

        private void EnsureTaskCenterPopupCreated()
        {
            // Returning after Dispose means a late message or click cannot build a new popup.
            if (_disposed || PopupWindow != null)
            {
                return;
            }

            NLogHelper.LogInfo(LogModuleType.Default, "[PerfTiming] ScreenControls TaskCenterPopup lazy init begin");
            _taskCenterWindow = new TaskCenterWindow();
            // StaysOpen false lets WPF close the popup on clicks outside it. Placement is custom,
            // computed by the callback from PopupPlacementHelper.
            PopupWindow = new Popup
            {
                StaysOpen = false,
                AllowsTransparency = true,
                Placement = PlacementMode.Custom,
                CustomPopupPlacementCallback = PopupPlacementHelper.CreateRightAlignBelowCallback(0, 8),
                Child = _taskCenterWindow
            };
            _taskCenterWindow.CloseRequested += CloseButton_Click;

            if (_taskCenterWindow.DataContext is TaskCenterViewModel viewModel)
            {
                // Gives the popup to the view model when the window's DataContext is a
                // TaskCenterViewModel.
                viewModel.SetPop(PopupWindow);
            }

            PopupWindow.Opened += PopupWindow_Opened;
            PopupWindow.Closed += PopupWindow_Closed;
            NLogHelper.LogInfo(LogModuleType.Default, "[PerfTiming] ScreenControls TaskCenterPopup lazy init end");
        }
        #endregion

        #region 视图切换方法
        /// <summary>
        /// 点击跳转画面列表
        /// </summary>
        private void Border_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
           // With no home-setting router, goes back on the monitor router if there is one;
           // otherwise goes home on the home-setting router.
           if(RouterManager.Instance.MonitorHomeSettingRouter==null)
            {
                RouterManager.Instance.MonitorRouter?.GoBack();
            }
            else
            {
                RouterManager.Instance.MonitorHomeSettingRouter?.GoHome();
            }    
        }

        /// <summary>
        /// 对称设置鼠标悬停事件 - 协议排障
        /// </summary>
        private void ProtocolDebuggingBtn_MouseEnter(object sender, MouseEventArgs e)
        {
            // The four hover handlers all do the same: they ask the view model to take a
            // screenshot when the DataContext is a ScreenOnlinePageViewModel.
            if (DataContext is ScreenOnlinePageViewModel vm)
            {
                vm.TakeScreenShotOnHover();
            }
        }

        /// <summary>
        /// 对称设置鼠标悬停事件 - 实时调试
        /// </summary>
        private void RealTimeDebuggingBtn_MouseEnter(object sender, MouseEventArgs e)
        {
            if (DataContext is ScreenOnlinePageViewModel vm)
            {
                vm.TakeScreenShotOnHover();
            }
        }

        /// <summary>
        /// 对称设置鼠标悬停事件 - 排期
        /// </summary>
        private void ScheduleBtn_MouseEnter(object sender, MouseEventArgs e)
        {
            if (DataContext is ScreenOnlinePageViewModel vm)
            {
                vm.TakeScreenShotOnHover();
            }
        }

        /// <summary>
        /// 对称设置鼠标悬停事件 - 终端监控
        /// </summary>
        private void MonitorBtn_MouseEnter(object sender, MouseEventArgs e)
        {
            if (DataContext is ScreenOnlinePageViewModel vm)
            {
                vm.TakeScreenShotOnHover();
            }
        }
        #endregion
    }
}
