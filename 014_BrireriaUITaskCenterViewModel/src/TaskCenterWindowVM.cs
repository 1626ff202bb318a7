/*
 * View model for a task-center popup that shows the publish task manager's shared task collection
 * through four views (all, running, completed, failed). Each view is sorted by TaskTime, newest
 * value first, and is re-filtered whenever any task's TaskStatus changes. Commands for single and
 * batch delete, cancel and retry pass tasks to the manager, and batch commands choose their view
 * from the current tab. The tab changes through binding or through a switch-tab message, and
 * message-driven switches are not tracked as clicks. A confirmation dialog keeps the popup open
 * while it is shown, and tracking points record each user operation.
 */
using Base.MessageCenter;
using Brireria.Base.TrackingPoint.Models.Enums;
using Brireria.Base.TrackingPoint.Models.Properties;
using Brireria.Base.TrackingPoint;
using Brireria.Base.Utils.Helper;
using Brireria.Base.Log;
using Config;
using Brireria.Core.TaskCenter;
using Newtonsoft.Json;
using Brireria.Base.Uitls.Models;
using Brireria.UI.Common;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.View;
using Brireria.UI.Device.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using static System.Net.Mime.MediaTypeNames;

namespace Brireria.UI.TaskCenter.ViewModel
{
    public class TaskCenterViewModel : ViewModelBase
    {
        /// <summary>
        /// Prefix written on every popup-state log line so those entries can be filtered together;
        /// the public alias exposes the same text.
        /// </summary>
        private const string TaskCenterPopupTraceKeyword = "[TaskCenterPopupTrace]";
        public const string TaskTraceKeyword = TaskCenterPopupTraceKeyword;

        /// <summary>
        /// 当前TAB
        /// </summary>
        private int _currentTab;

        /// <summary>
        /// The setter does nothing if the value is unchanged, because SetProperty then returns
        /// false. On a change it notifies the dependent button visibility and records a tab click
        /// unless a message-driven switch set the suppression flag.
        /// </summary>
        public int CurrentTab
        {
            set
            {
                if (SetProperty(ref _currentTab, value))
                {
                    RaisePropertyChanged(nameof(ClearCompletedButtonVisibility));
                    if (!_suppressTabClickTracking)
                    {
                        TrackTabClick((TableItemIndex)value);
                    }
                }
            }
            get { return _currentTab; }
        }

        /// <summary>
        /// 通过消息切换 Tab 时不触发 Tab 点击埋点
        /// </summary>
        private bool _suppressTabClickTracking;

        /// <summary>
        /// Null until SetPop is called, so every use checks it first.
        /// </summary>
        private Popup? _popup;

        /// <summary>
        /// 绑定所有任务的集合
        /// </summary>
        public ObservableCollection<TaskMetadata> AllTasks { get; }

        /// <summary>
        /// .AllView 所有任务视图
        /// </summary>
        public ICollectionView AllTasksView { get; }

        /// <summary>
        /// .RunningView 运行中任务视图
        /// </summary>
        public ICollectionView RunningTasksView { get; }

        /// <summary>
        /// .CompletedView 已完成任务视图
        /// </summary>
        public ICollectionView CompletedTasksView { get; }

        /// <summary>
        /// .FailedView 失败任务视图
        /// </summary>
        public ICollectionView FailedTasksView { get; }

        public void SetPop(Popup popup)
        {
            _popup = popup;
            LogTaskCenterPopupState(nameof(SetPop));
        }

        /// <summary>
        /// Logs the popup's IsOpen and StaysOpen state with a context label, or "popup=null" if no
        /// popup has been set yet.
        /// </summary>
        private void LogTaskCenterPopupState(string context)
        {
            if (_popup == null)
            {
                NLogHelper.LogInfo($"{TaskCenterPopupTraceKeyword} publishVM {context} | popup=null");
                return;
            }

            NLogHelper.LogInfo(
                $"{TaskCenterPopupTraceKeyword} publishVM {context} | IsOpen={_popup.IsOpen} StaysOpen={_popup.StaysOpen}");
        }

        /// <summary>
        /// Handlers are wired in two steps: CollectionChanged covers tasks added later, and
        /// OnAllTasksCollectionBind covers tasks already present.
        /// </summary>
        public TaskCenterViewModel()
        {
            AllTasks = PublichTaskManager.GetInstance().GetAllTasks();
            // 监听集合变化
            AllTasks.CollectionChanged += AllTasks_CollectionChanged;

            //AllTaskView
            var allTasksView = new CollectionViewSource { Source = AllTasks }.View;
            //添加排序顺序
            allTasksView.SortDescriptions.Add(new SortDescription("TaskTime", ListSortDirection.Descending));
            // Each view comes from its own CollectionViewSource, so each can hold its own filter
            // over the same AllTasks.
            AllTasksView = allTasksView;

            //RunningTasksView
            var runningTaskView = new CollectionViewSource { Source = AllTasks }.View;
            //添加排序顺序
            runningTaskView.SortDescriptions.Add(new SortDescription("TaskTime", ListSortDirection.Descending));
            RunningTasksView = runningTaskView;

            //CompletedTasksView
            var completedTasksView = new CollectionViewSource { Source = AllTasks }.View;
            //添加排序顺序
            completedTasksView.SortDescriptions.Add(new SortDescription("TaskTime", ListSortDirection.Descending));
            CompletedTasksView = completedTasksView;

            //FailedTaskView
            var failedTaskView = new CollectionViewSource { Source = AllTasks }.View;
            //添加排序顺序
            failedTaskView.SortDescriptions.Add(new SortDescription("TaskTime", ListSortDirection.Descending));
            FailedTasksView = failedTaskView;

            // Running covers every state before Complete (Publishing, Uploading, Waiting, Draft and
            // the stages the publish executors report: Pending, Connect, Send, running).
            RunningTasksView.Filter = item =>
            {
                // This filter depends on the enum's numeric order, with every in-progress state
                // placed below Complete. AllTasksView has no filter and shows every task.
                return item is TaskMetadata metadata && metadata.TaskStatus < CustomTaskStatus.Complete;
            };

            CompletedTasksView.Filter = item =>
            {
                return item is TaskMetadata metadata && metadata.TaskStatus == CustomTaskStatus.Complete;
            };

            FailedTasksView.Filter = item =>
            {
                return item is TaskMetadata metadata && metadata.TaskStatus == CustomTaskStatus.Failed;
            };

            // Attaches status-change handlers to the tasks that were already in the collection
            // when it was fetched.
            OnAllTasksCollectionBind();

            // Lets other parts of the program switch the tab by sending a TableItemIndex as the
            // message data.
            MessageCenter.Instance.Subscribe(MessageType.TASK_CENTER_SWITCH_TAB_MESSAGE, OnTaskCenterSwitchTabAction);
        }

        /// <summary>
        /// Removes the switch-tab subscription added in the constructor once the object is
        /// finalized.
        /// </summary>
        ~TaskCenterViewModel()
        {
            MessageCenter.Instance.Unsubscribe(MessageType.TASK_CENTER_SWITCH_TAB_MESSAGE, OnTaskCenterSwitchTabAction);
        }

        /// <summary>
        /// Messages whose data is not a TableItemIndex are ignored. A request for All opens Running
        /// when the running view has at least one task; with two running tasks it opens Running,
        /// and with none it opens All. The count reads the running view as filtered at its last
        /// refresh.
        /// </summary>
        private void OnTaskCenterSwitchTabAction(object sender, MessageEventArgs message)
        {
            if (message.Data is TableItemIndex tab)
            {
                _suppressTabClickTracking = true;
                // The try/finally turns tracking back on even if the setter throws, so later user
                // clicks are still tracked.
                try
                {
                    if (tab == TableItemIndex.All)
                    {
                        if ((RunningTasksView?.Cast<TaskMetadata>().Count() ?? 0) > 0)
                        {
                            CurrentTab = (int)TableItemIndex.Running;
                        }
                        else
                        {
                            CurrentTab = (int)TableItemIndex.All;
                        }
                    }
                    else
                    {
                        CurrentTab = (int)tab;
                    }
                }
                finally
                {
                    _suppressTabClickTracking = false;
                }
                // Re-runs every filter so the newly shown tab reflects current statuses.
                RefreshAllView();
            }
        }

        private void OnAllTasksCollectionBind()
        {
            //绑定任务状态改变事件
            foreach (var task in AllTasks)
            {
                // The weak subscription means the task does not keep this view model alive through
                // its event.
                WeakEventManager<TaskMetadata, PropertyChangedEventArgs>
                                  .AddHandler(task, nameof(TaskMetadata.PropertyChanged), Task_PropertyChanged);
            }
        }

        // AllTasks 集合变化事件
        private void AllTasks_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            // 新增项
            if (e.NewItems != null)
            {
                // Replace events carry both lists, so the old item is unhooked and the new one
                // hooked. A Reset event carries neither list, so this handler adds and removes
                // nothing for it.
                foreach (var task in e.NewItems)
                {
                    WeakEventManager<TaskMetadata, PropertyChangedEventArgs>
                                     .AddHandler(task as TaskMetadata, nameof(TaskMetadata.PropertyChanged), Task_PropertyChanged);
                }
            }

            // 移除项，取消监听
            if (e.OldItems != null)
            {
                foreach (var task in e.OldItems)
                {
                    WeakEventManager<TaskMetadata, PropertyChangedEventArgs>
                                     .RemoveHandler(task as TaskMetadata, nameof(TaskMetadata.PropertyChanged), Task_PropertyChanged);
                }
            }
        }

        // 集合项属性变化事件
        private void Task_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // 如果是 TaskStatus 属性发生变化
            if (e.PropertyName == nameof(TaskMetadata.TaskStatus))
            {
                //处理状态改变
                if (sender is TaskMetadata task)
                {
                    // Logging only. The refresh below is posted even if the sender is not a
                    // TaskMetadata.
                    NLogHelper.LogDebug($"Task_PropertyChanged 任务{task.TaskId} 当前任务状态{task.TaskStatus}");
                }
                // The four views share AllTasks, and a filter is only re-run on Refresh, so a
                // status change alone would leave a task on its old tab. Every view is refreshed,
                // not only the ones the task leaves or enters. Statuses change on the task
                // queue's worker thread, and the views belong to the UI thread.
                UiDispatcherHelper.Post(RefreshAllView);
            }
        }

        /// <summary>
        /// Refresh re-runs both the filter and the sort, and it must run on the UI thread that owns
        /// the views.
        /// </summary>
        private void RefreshAllView()
        {
            AllTasksView.Refresh();
            RunningTasksView.Refresh();
            CompletedTasksView.Refresh();
            FailedTasksView.Refresh();
        }

        #region 删除任务命令
        private ICommand? _deleteTaskCommand;

        /// <summary>
        /// Each command is created on first read and cached. No can-execute delegate is passed, and
        /// each handler checks its own parameter or tab.
        /// </summary>
        public ICommand DeleteTaskCommand
        {
            get
            {
                if (_deleteTaskCommand == null)
                {
                    _deleteTaskCommand = new Microsoft.Practices.Composite.Presentation.Commands.DelegateCommand<object>(OnDeleteTaskCommand);
                }
                return _deleteTaskCommand;
            }
        }
        #endregion

        #region 取消任务命令
        private ICommand? _cancelTaskCommand;

        public ICommand CancelTaskCommand
        {
            get
            {
                if (_cancelTaskCommand == null)
                {
                    _cancelTaskCommand = new Microsoft.Practices.Composite.Presentation.Commands.DelegateCommand<object>(OnCancelTaskCommand);
                }
                return _cancelTaskCommand;
            }
        }
        #endregion

        #region 重试任务命令
        private ICommand? _retryTaskCommand;

        public ICommand RetryTaskCommand
        {
            get
            {
                if (_retryTaskCommand == null)
                {
                    _retryTaskCommand = new Microsoft.Practices.Composite.Presentation.Commands.DelegateCommand<object>(OnRetryTaskCommand);
                }
                return _retryTaskCommand;
            }
        }
        #endregion

        #region 清除所有已完成任务
        private ICommand? _clearAllCompleteCommand;

        public ICommand ClearAllCompleteCommand
        {
            get
            {
                if (_clearAllCompleteCommand == null)
                {
                    _clearAllCompleteCommand = new Microsoft.Practices.Composite.Presentation.Commands.DelegateCommand<object>(OnClearAllCompleteCommand);
                }
                return _clearAllCompleteCommand;
            }
        }
        #endregion

        #region 批量取消任务
        private ICommand? _cancelAllTaskCommand;

        public ICommand CancelAllTaskCommand
        {
            get
            {
                if (_cancelAllTaskCommand == null)
                {
                    _cancelAllTaskCommand = new Microsoft.Practices.Composite.Presentation.Commands.DelegateCommand<object>(OnCancelAllTask);
                }
                return _cancelAllTaskCommand;
            }
        }

        /// <summary>
        /// Acts only on the Running and All tabs, and the tab only decides which operation is
        /// tracked. Both tabs cancel the tasks in the running view, so on All only running tasks
        /// are cancelled.
        /// </summary>
        private void OnCancelAllTask(object? obj)
        {
            if (CurrentTab == (int)TableItemIndex.Running || CurrentTab == (int)TableItemIndex.All)
            {
                var operationType = CurrentTab == (int)TableItemIndex.Running
                    ? TaskCentreOperationType.CancelAllRunning
                    : TaskCentreOperationType.CancelAll;

                TrackTaskCentre(operationType);
                // Despite the helper's name, every task currently in the view is cancelled,
                // whatever its status.
                CancelAllCompleteFromView(RunningTasksView);
            }

        }
        #endregion

        #region 批量重试任务
        private ICommand? _retryAllTaskCommand;

        public ICommand RetryAllTaskCommand
        {
            get
            {
                if (_retryAllTaskCommand == null)
                {
                    _retryAllTaskCommand = new Microsoft.Practices.Composite.Presentation.Commands.DelegateCommand<object>(OnRetryAllTask);
                }
                return _retryAllTaskCommand;
            }
        }

        /// <summary>
        /// Acts only on the Failed and All tabs. Both retry from the failed view, and the helper
        /// keeps only tasks whose status is still Failed.
        /// </summary>
        private void OnRetryAllTask(object? obj)
        {
            if (CurrentTab == (int)TableItemIndex.Failed || CurrentTab == (int)TableItemIndex.All)
            {
                var operationType = CurrentTab == (int)TableItemIndex.Failed
                    ? TaskCentreOperationType.RetryAllFailed
                    : TaskCentreOperationType.RetryAll;

                TrackTaskCentre(operationType);
                RetryAllCompleteFromView(FailedTasksView);
            }
        }

        #endregion

        #region 批量删除任务

        private ICommand? _deleteAllTaskCommand;

        public ICommand DeleteAllTaskCommand
        {
            get
            {
                if (_deleteAllTaskCommand == null)
                {
                    _deleteAllTaskCommand = new Microsoft.Practices.Composite.Presentation.Commands.DelegateCommand<object>(OnDeleteAllTask);
                }
                return _deleteAllTaskCommand;
            }
        }

        /// <summary>
        /// The tab selects the view to clear. The helper removes only Failed or Complete tasks, so
        /// on All running tasks stay. Running and Download tabs do nothing.
        /// </summary>
        private void OnDeleteAllTask(object? obj)
        {
            if (CurrentTab == (int)TableItemIndex.Failed)
            {
                TrackTaskCentre(TaskCentreOperationType.ClearAllFailed);
                ClearAllCompleteFromView(FailedTasksView);
            }
            else if (CurrentTab == (int)TableItemIndex.Completed)
            {
                TrackTaskCentre(TaskCentreOperationType.ClearAllCompleted);
                ClearAllCompleteFromView(CompletedTasksView);
            }
            else if (CurrentTab == (int)TableItemIndex.All)
            {
                TrackTaskCentre(TaskCentreOperationType.ClearAll);
                ClearAllCompleteFromView(AllTasksView);
            }
        }

        #endregion

        #region 删除任务
        /// <summary>
        /// Removes the task at once, without the confirmation that cancelling asks for.
        /// </summary>
        private void OnDeleteTaskCommand(object? parameter)
        {
            if (parameter is TaskMetadata metadata)
            {
                TrackTaskCentre(TaskCentreOperationType.DeleteSingleTask);
                PublichTaskManager.GetInstance().RemoveTask(metadata);
            }
        }
        #endregion

        #region 取消任务
        private void OnCancelTaskCommand(object? parameter)
        {
            // The localized template receives the task name as argument {0}. The task is cancelled
            // only if the user confirms, and dismissing the dialog leaves it running.
            if (parameter is not TaskMetadata task) return;

            // 动态拼接取消提示语
            string tip = string.Format(ResourceDictionaryManager.GetResource("TaskCenter_CancelConfirmTip", null)!, task.TaskName);

            ShowCallBackDialog(DialogType.Label, tip, string.Empty, ResourceDictionaryManager.GetResource("Confirm", null)!, () =>
            {
                PublichTaskManager.GetInstance().CancelTask(task);
            });
        }
        #endregion

        #region 重试任务
        /// <summary>
        /// Hands the task to the manager without checking its status and without a tracking point.
        /// </summary>
        private void OnRetryTaskCommand(object? parameter)
        {
            if (parameter is TaskMetadata task)
            {
                PublichTaskManager.GetInstance().RetryTask(task);
            }
        }
        #endregion

        /// <summary>
        /// Clears Failed and Complete tasks from the all-tasks view whatever tab is current,
        /// matching DeleteAllTaskCommand on the All tab.
        /// </summary>
        private void OnClearAllCompleteCommand(object? parameter)
        {
            TrackTaskCentre(TaskCentreOperationType.ClearAll);
            ClearAllCompleteFromView(AllTasksView);
        }

        #region 修改弹窗模式 统一显示弹窗逻辑

        /// <summary>
        /// A WPF Popup with StaysOpen false closes when the user clicks outside it, such as in the
        /// new dialog window. Setting it to true first keeps the task list open behind the dialog.
        /// </summary>
        private void ShowCallBackDialog(DialogType type, string contentText, string contentTip, string rightButtonText, Action confirmCallback)
        {
            LogTaskCenterPopupState(nameof(ShowCallBackDialog) + " enter");

            if (_popup != null)
            {
                _popup.StaysOpen = true;
            }

            LogTaskCenterPopupState(nameof(ShowCallBackDialog) + " after StaysOpen=true");

            DialogWindow dialogWindow = new DialogWindow(true);
            // The cast assumes the dialog's DataContext is a DialogBoxViewModel and throws
            // otherwise.
            DialogBoxViewModel dialogModel = (DialogBoxViewModel)dialogWindow.DataContext;
            dialogModel.SetDialogType(type);
            dialogModel.Content = contentText;
            dialogModel.ContentTip = contentTip;
            dialogModel.TipsVisibility = Visibility.Visible;
            dialogModel.RightButtomText = rightButtonText;
            dialogModel.CancelCallback = () =>
            {
                if (_popup != null)
                {
                    _popup.StaysOpen = false;
                }

                LogTaskCenterPopupState(nameof(ShowCallBackDialog) + " CancelCallback");
            };
            // StaysOpen is restored before the caller's action runs, so the popup can close
            // normally again afterwards.
            dialogModel.ConfirmCallback = () =>
            {
                if (_popup != null)
                {
                    _popup.StaysOpen = false;
                }

                LogTaskCenterPopupState(nameof(ShowCallBackDialog) + " ConfirmCallback");
                confirmCallback.Invoke();
            };

            // Show is not modal, so this method returns at once and the callbacks run later, when
            // the user answers.
            dialogWindow.Show();
        }
        #endregion

        #region 批量删除所有已完成的任务
        private void ClearAllCompleteFromView(ICollectionView colView)
        {
            // Matching tasks are collected first and removed afterwards. Removing from AllTasks
            // changes the view being enumerated, so removing inside the loop would disturb it.
            var list = new List<TaskMetadata>();
            foreach (var item in colView.OfType<TaskMetadata>())
            {
                if (item.TaskStatus == CustomTaskStatus.Failed || item.TaskStatus == CustomTaskStatus.Complete)
                {
                    list.Add(item);
                }
            }
            foreach (var metadata in list)
            {
                PublichTaskManager.GetInstance().RemoveTask(metadata);
            }
        }
        #endregion

        #region 批量重试所有任务
        private void RetryAllCompleteFromView(ICollectionView colView)
        {
            // ToList takes a snapshot so that status changes caused by retrying do not alter the
            // sequence being enumerated.
            colView.OfType<TaskMetadata>()
                   .Where(x => x.TaskStatus == CustomTaskStatus.Failed)
                   .ToList()
                   .ForEach(x => PublichTaskManager.GetInstance().RetryTask(x));
        }
        #endregion

        #region 批量取消所有任务
        private void CancelAllCompleteFromView(ICollectionView colView)
        {
            // The snapshot likewise keeps the loop stable while cancellations change task
            // statuses.
            colView.OfType<TaskMetadata>()
                   .ToList()
                   .ForEach(x => PublichTaskManager.GetInstance().CancelTask(x));
        }
        #endregion

        #region 任务管理tab切换
        /// <summary>
        /// 全部任务、失败任务和已完成任务才显示清除完成
        /// </summary>
        public Visibility ClearCompletedButtonVisibility => (TableItemIndex)CurrentTab switch
        {
            TableItemIndex.All => Visibility.Visible,
            TableItemIndex.Running => Visibility.Collapsed,
            TableItemIndex.Failed or TableItemIndex.Completed => Visibility.Visible,
            _ => Visibility.Collapsed
        };

        #endregion

        #region 埋点

        /// <summary>
        /// Public static entry points let other code record popup view and click events without an
        /// instance.
        /// </summary>
        public static void TrackViewPublishCenter()
        {
            TrackTaskCentre(TaskCentreOperationType.ViewPublishCenter);
        }

        public static void TrackClickPublishCenter()
        {
            TrackTaskCentre(TaskCentreOperationType.ClickPublishCenter);
        }

        private static void TrackTaskCentre(TaskCentreOperationType operationType)
        {
            // Sends an event with an empty properties object created by the factory delegate.
            TrackingPointManager.Instance.TryTrackTaskCentre(operationType, () => new TaskCentreProperties());
        }
        #endregion

        /// <summary>
        /// 任务管理切换分类时的埋点
        /// 切换的是点击埋点（TaskClick），不是展示埋点（TaskViewed）
        /// </summary>
        private static void TrackTabClick(TableItemIndex tab)
        {
            // Download and any value outside the enum map to null, so no event is recorded for
            // them.
            TaskCentreOperationType? operationType = tab switch
            {
                TableItemIndex.All => TaskCentreOperationType.ClickTabAll,
                TableItemIndex.Running => TaskCentreOperationType.ClickTabRunning,
                TableItemIndex.Failed => TaskCentreOperationType.ClickTabFailed,
                TableItemIndex.Completed => TaskCentreOperationType.ClickTabCompleted,
                _ => null,
            };

            if (operationType.HasValue)
            {
                TrackTaskCentre(operationType.Value);
            }
        }
    }

    // 选中项
    public enum TableItemIndex
    {
        /// <summary>
        /// Numeric values run All=0, Running=1, Failed=2, Completed=3, Download=4. CurrentTab
        /// stores them as int.
        /// </summary>
        All = 0,
        Running,
        Failed,
        Completed,
        /// <summary>
        /// 打开下载任务中心
        /// </summary>
        Download,
        /// <summary>
        /// These aliases share values with the names above; Publishing is 1, the same as Running,
        /// so a switch on either matches the same arm. ToString on such a value may return either
        /// name.
        /// </summary>
        ALL = All,
        FAILED = Failed,
        Failure = Failed,
        SUCCESS = Completed,
        Publishing = Running,
        DownLoadTask = Download,
        DownLoadTable = Download,
    }

    /// <summary>
    /// 任务中心按钮上的提示点：无、成功（绿）、失败（红）
    /// </summary>
    public enum TaskCenterTipType
    {
        /// <summary>
        /// None=0, SuccessTaskTip=1, FailureTaskTip=2. The upper-case names below are aliases with
        /// the same values.
        /// </summary>
        None = 0,
        SuccessTaskTip,
        FailureTaskTip,
        NONE = None,
        SUCCESS = SuccessTaskTip,
        FAILED = FailureTaskTip,
    }
}
