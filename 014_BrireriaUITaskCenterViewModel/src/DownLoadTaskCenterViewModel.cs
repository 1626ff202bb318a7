/*
 * View model for a download task list: it takes the task collection from DownloadTaskManager,
 * wraps it in four views sorted newest first and filtered by status (all, running, completed,
 * failed), and refreshes them whenever a task's TaskStatus changes. Per-task change handlers are
 * attached weakly, at construction for existing tasks and through CollectionChanged for later
 * ones. Commands open a finished file in Explorer, or delete, cancel or retry tasks, either singly
 * or in bulk; which bulk action applies depends on CurrentTab. A popup given through SetPop is
 * pinned open while a confirmation dialog is up, and its state is logged around these actions.
 */
using Microsoft.Practices.Composite.Presentation.Commands;
using Newtonsoft.Json;
using Brireria.Base.Utils.Helper;
using Brireria.Base.Utils.Models;
using Base.MessageCenter;
using Brireria.Base.TrackingPoint;
using Brireria.Base.TrackingPoint.Models.Enums;
using Brireria.Base.TrackingPoint.Models.Properties;
using Brireria.Core.Device.DownLoadLog;
using Brireria.Core.TaskCenter;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.View;
using Brireria.UI.Device.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Brireria.Base.Log;
using Brireria.Base.Uitls.Models;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;
using System.Windows.Threading;

namespace Brireria.UI.TaskCenter.ViewModel;

public class DownLoadTaskCenterViewModel : ViewModelBase
{
    /// <summary>
    /// Holds the tab as an int that is cast to TableItemIndex wherever a tab decision is made.
    /// </summary>
    private int _currentTab = 0;
    /// <summary>
    /// Stays null until SetPop is called; every use is null-guarded.
    /// </summary>
    private System.Windows.Controls.Primitives.Popup _popup;

    public void SetPop(System.Windows.Controls.Primitives.Popup popup)
    {
        _popup = popup;
        LogPopupState("SetPop");
    }

    /// <summary>
    /// 诊断：第一次下载 UI 置灰后自动恢复，需区分是 Popup 关闭导致父窗口失活，还是任务状态回退。
    /// </summary>
    private void LogPopupState(string context)
    {
        // Logging only; a null popup means SetPop has not supplied one.
        if (_popup == null)
        {
            NLogHelper.LogInfo($"[TaskCenterPopupTrace] downloadVM {context} | popup=null");
            return;
        }

        NLogHelper.LogInfo(
            $"[TaskCenterPopupTrace] downloadVM {context} | IsOpen={_popup.IsOpen} StaysOpen={_popup.StaysOpen}");
    }

    public ObservableCollection<TaskMetadata> AllTasks { get; }
    public ICollectionView AllTasksView { get; }
    public ICollectionView RunningTasksView { get; }
    public ICollectionView CompletedTasksView { get; }
    public ICollectionView FailedTasksView { get; }

    public int CurrentTab
    {
        set
        {
            // ClearCompletedButtonVisibility is computed from CurrentTab, so bindings to it must
            // be told to re-read it here.
            SetProperty(ref _currentTab, value);
            RaisePropertyChanged("ClearCompletedButtonVisibility");
        }
        get => _currentTab;
    }

    public DownLoadTaskCenterViewModel()
    {
        // Later additions to and removals from this collection reach AllTasks_CollectionChanged,
        // which keeps the per-task handlers in step.
        AllTasks = DownloadTaskManager.GetInstance().GetAllTasks();
        AllTasks.CollectionChanged += AllTasks_CollectionChanged;

        // Each CollectionViewSource yields its own view over the same collection, so each tab can
        // have its own filter while all four share the TaskTime-descending sort.
        AllTasksView = new CollectionViewSource { Source = AllTasks }.View;
        AllTasksView.SortDescriptions.Add(new SortDescription(nameof(TaskMetadata.TaskTime), ListSortDirection.Descending));

        RunningTasksView = new CollectionViewSource { Source = AllTasks }.View;
        RunningTasksView.SortDescriptions.Add(new SortDescription(nameof(TaskMetadata.TaskTime), ListSortDirection.Descending));

        CompletedTasksView = new CollectionViewSource { Source = AllTasks }.View;
        CompletedTasksView.SortDescriptions.Add(new SortDescription(nameof(TaskMetadata.TaskTime), ListSortDirection.Descending));

        FailedTasksView = new CollectionViewSource { Source = AllTasks }.View;
        FailedTasksView.SortDescriptions.Add(new SortDescription(nameof(TaskMetadata.TaskTime), ListSortDirection.Descending));

        // A task shows on the Running tab in any not-yet-finished state (every state before
        // Complete, whatever name its executor reports it under); Success goes to Completed and
        // Faile to Failed.
        RunningTasksView.Filter = item => item is TaskMetadata x
                                          && x.TaskStatus < CustomTaskStatus.Complete;

        CompletedTasksView.Filter = item => item is TaskMetadata x
                                            && x.TaskStatus == CustomTaskStatus.Success;

        FailedTasksView.Filter = item => item is TaskMetadata x
                                         && x.TaskStatus == CustomTaskStatus.Faile;
        // CollectionChanged reports only later changes, so tasks already in the collection get
        // their handlers here.
        OnAllTasksCollectionBind();
        MessageCenter.Instance.Subscribe("DownLoadTaskCenterSwitchTabMessage", OnTaskCenterSwitchTabAction);
    }

    ~DownLoadTaskCenterViewModel()
    {
        // Runs only when the garbage collector finalizes this object.
        MessageCenter.Instance.Unsubscribe("DownLoadTaskCenterSwitchTabMessage", OnTaskCenterSwitchTabAction);
    }
    
    private void OnTaskCenterSwitchTabAction(object sender, MessageEventArgs message)
    {
        var data = message.Data;
        
        // The payload's value is not used: any TableItemIndex switches to the All tab and
        // refreshes every view.
        if (data is TableItemIndex item)
        {
            CurrentTab = (int)TableItemIndex.All;
           
            RefreshAllView();
        }
    }

    private void OnAllTasksCollectionBind()
    {
        foreach (TaskMetadata task in AllTasks)
        {
            // WeakEventManager holds the handler weakly, so a subscription does not by itself keep
            // this view model alive.
            WeakEventManager<TaskMetadata, PropertyChangedEventArgs>
                .AddHandler(task, nameof(TaskMetadata.PropertyChanged), Task_PropertyChanged);
        }
    }

    private void AllTasks_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        // A Replace event carries both NewItems and OldItems, so the new task is hooked and the
        // old one unhooked.
        if (e.NewItems != null)
        {
            foreach (TaskMetadata task in e.NewItems)
            {
                WeakEventManager<TaskMetadata, PropertyChangedEventArgs>
                    .AddHandler(task, nameof(TaskMetadata.PropertyChanged), Task_PropertyChanged);
            }
        }

        if (e.OldItems != null)
        {
            foreach (TaskMetadata task in e.OldItems)
            {
                WeakEventManager<TaskMetadata, PropertyChangedEventArgs>
                    .RemoveHandler(task, nameof(TaskMetadata.PropertyChanged), Task_PropertyChanged);
            }
        }
    }

    private void Task_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // All three filters read only TaskStatus, so only that change triggers a refresh; changes
        // to other properties, TaskTime included, do not re-sort.
        if (e.PropertyName == nameof(TaskMetadata.TaskStatus))
        {
            if (sender is TaskMetadata task)
            {
                NLogHelper.LogDebug($@"Task_PropertyChanged 任务{task.TaskId} 当前任务状态{task.TaskStatus}");
            }
            // 刷新视图: statuses change on the task queue's worker thread, the views belong to the UI thread.
            UiDispatcherHelper.Post(RefreshAllView);
        }
    }

    private void RefreshAllView()
    {
        // Refresh re-runs each view's filter and sort; all four are refreshed together so a task
        // moving from Running to Success leaves one tab and joins the other at once.
        AllTasksView.Refresh();
        RunningTasksView.Refresh();
        CompletedTasksView.Refresh();
        FailedTasksView.Refresh();
    }

    private ICommand _openTaskFileCommand;

    public ICommand OpenTaskFileCommand =>
        _openTaskFileCommand ?? (_openTaskFileCommand = new DelegateCommand<object>(OnOpenTaskFileCommand));

    /// <summary>
    /// Resolves the path from the stored record rather than from the in-memory task: the record is
    /// found by TaskId and its TaskContent JSON becomes a DownloadModel. For example, folder
    /// D:\Downloads and file a.log give D:\Downloads\a.log.
    /// </summary>
    private void OnOpenTaskFileCommand(object parameter)
    {
        if (parameter is TaskMetadata task == false)
        {
            NLogHelper.LogWarn("任务不存在");
            return;
        }

        var queryTask = TaskCenterDB.Instance.QueryTaskByGuid(task.TaskId);
        if (queryTask != null)
        {
            var downloadModel = JsonConvert.DeserializeObject<DownLoadLog.DownloadModel>(queryTask.TaskContent);
            if (downloadModel != null)
            {
                var folder = downloadModel.FileFolder;
                var fileName = downloadModel.FileName;
                var path = Path.Combine(folder, fileName);
                // The three logs capture popup state before Explorer starts, right after
                // Process.Start returns, and again once the dispatcher reaches Background
                // priority, after higher-priority queued work has run.
                LogPopupState($"OpenTaskFile before explorer TaskId={task.TaskId}");
                OpenDownloadFolder(path);
                LogPopupState($"OpenTaskFile after Process.Start TaskId={task.TaskId}");
                Application.Current.Dispatcher.BeginInvoke(
                    new System.Action(() => LogPopupState($"OpenTaskFile dispatcher Background after explorer TaskId={task.TaskId}")),
                    DispatcherPriority.Background);
            }
            else
            {
                NLogHelper.LogWarn("任务参数为空" + queryTask.TaskContent);
            }
        }
        else
        {
            NLogHelper.LogWarn("任务不存在" + task.TaskId);
        }
    }

    private void OpenDownloadFolder(string foldPath)
    {
        try
        {
            // Acts only when the path names an existing file; explorer /select opens the
            // containing folder with that file highlighted.
            if (!string.IsNullOrEmpty(foldPath) && System.IO.File.Exists(foldPath))
            {
                var psi = new System.Diagnostics.ProcessStartInfo
                {
                    FileName = @"C:\Windows\explorer.exe",
                    Arguments = $"/select,\"{foldPath}\"",
                    UseShellExecute = true
                };

                // 启动资源管理器
                NLogHelper.LogInfo("[TaskCenterPopupTrace] downloadVM OpenDownloadFolder explorer /select path=" + foldPath);
                System.Diagnostics.Process.Start(psi);
            }
            else
            {
                NLogHelper.LogInfo("[TaskCenterPopupTrace] downloadVM OpenDownloadFolder skipped: invalid path or file missing path=" + foldPath);
            }
        }
        catch (Exception e)
        {
            // Start failures are logged as warnings and not rethrown, so the command never throws
            // from here.
            NLogHelper.LogWarn($"{"[TaskCenterPopupTrace]"} downloadVM OpenDownloadFolder failed: {e}");
        }
    }

    private ICommand _deleteTaskCommand;

    public ICommand DeleteTaskCommand =>
        _deleteTaskCommand ?? (_deleteTaskCommand = new DelegateCommand<object>(OnDeleteTaskCommand));

    private void OnDeleteTaskCommand(object parameter)
    {
        if (parameter is TaskMetadata task == false)
        {
            return;
        }

        // The tracking event comes first; deletion then goes through the manager with no
        // confirmation, unlike cancel.
        TrackTaskCentre(TaskCentreOperationType.DeleteSingleTask);
        DownloadTaskManager.GetInstance().RemoveTask(task);
    }

    private ICommand _cancelTaskCommand;

    public ICommand CancelTaskCommand =>
        _cancelTaskCommand ?? (_cancelTaskCommand = new DelegateCommand<object>(OnCancelTaskCommand));

    private void OnCancelTaskCommand(object parameter)
    {
        if (parameter is TaskMetadata task == false)
        {
            return;
        }

        // The resource string is formatted with the task name as its first argument.
        var desContent = string.Format(ResourceDictionaryManager.GetResource("TaskCenter_CancelConfirmTip"),
            task.TaskName);
        ShowCallBackDialog(DialogType.Warn, desContent, "",
            ResourceDictionaryManager.GetResource("Confirm"),
            () =>
            {
                // The dialog is non-modal, so the task may have finished while it was open; status
                // is checked again at confirm time, and Success or Faile tasks are not cancelled.
                if (task.TaskStatus == CustomTaskStatus.Success || task.TaskStatus == CustomTaskStatus.Faile)
                {
                    NLogHelper.LogInfo(
                        $"[LogDownloadTrace] Cancel confirm ignored, taskId={task.TaskId} status={task.TaskStatus}");
                    return;
                }

                DownloadTaskManager.GetInstance().CancelTask(task);
            });
    }

    private ICommand _retryTaskCommand;

    public ICommand RetryTaskCommand =>
        _retryTaskCommand ?? (_retryTaskCommand = new DelegateCommand<object>(OnRetryTaskCommand));

    private void OnRetryTaskCommand(object parameter)
    {
        if (parameter is TaskMetadata task == false)
        {
            return;
        }

        // No status check here; the manager receives the task whatever its current state.
        DownloadTaskManager.GetInstance().RetryTask(task);
    }

    private ICommand _clearAllCompleteCommand;

    public ICommand ClearAllCompleteCommand =>
        _clearAllCompleteCommand ?? (_clearAllCompleteCommand = new DelegateCommand<object>(OnClearAllCompleteCommand));

    private void OnClearAllCompleteCommand(object parameter)
    {
        // Passes the All view, but ClearAllCompleteFromView removes only Success and Faile tasks,
        // so unfinished ones stay.
        ClearAllCompleteFromView(AllTasksView);
    }

    private ICommand _cancelAllTaskCommand;

    public ICommand CancelAllTaskCommand =>
        _cancelAllTaskCommand ?? (_cancelAllTaskCommand = new DelegateCommand<object>(OnCancelAllTask));

    private void OnCancelAllTask(object obj)
    {
        // Both the Running and All tabs cancel through RunningTasksView, so only unfinished tasks
        // are cancelled; on other tabs the command does nothing.
        if ((TableItemIndex)CurrentTab == TableItemIndex.Running)
        {
            CancelAllCompleteFromView(RunningTasksView);
        }
        else if ((TableItemIndex)CurrentTab == TableItemIndex.All)
        {
            CancelAllCompleteFromView(RunningTasksView);
        }
    }

    private ICommand _retryAllTaskCommand;

    public ICommand RetryAllTaskCommand =>
        _retryAllTaskCommand ?? (_retryAllTaskCommand = new DelegateCommand<object>(OnRetryAllTask));

    private void OnRetryAllTask(object obj)
    {
        // Both the Failure and All tabs retry through FailedTasksView, so only Faile tasks are
        // retried; on other tabs nothing happens.
        if ((TableItemIndex)CurrentTab == TableItemIndex.Failure)
        {
            RetryAllCompleteFromView(FailedTasksView);
        }
        else if ((TableItemIndex)CurrentTab == TableItemIndex.All)
        {
            RetryAllCompleteFromView(FailedTasksView);
        }
    }

    private ICommand _deleteAllTaskCommand;

    public ICommand DeleteAllTaskCommand =>
        _deleteAllTaskCommand ?? (_deleteAllTaskCommand = new DelegateCommand<object>(OnDeleteAllTask));

    private void OnDeleteAllTask(object obj)
    {
        // The view is chosen by tab and then filtered again to Success or Faile; on the Running
        // tab nothing is deleted.
        if ((TableItemIndex)CurrentTab == TableItemIndex.Failure)
        {
            ClearAllCompleteFromView(FailedTasksView);    
        }
        else if ((TableItemIndex)CurrentTab == TableItemIndex.Completed)
        {
            ClearAllCompleteFromView(CompletedTasksView);   
        }
        else if ((TableItemIndex)CurrentTab == TableItemIndex.All)
        {
            ClearAllCompleteFromView(AllTasksView);   
        }
    }

    /// <summary> 弹出回调 </summary>
    private void ShowCallBackDialog(DialogType type, string contentText, string contentTip, string rightButtonText,
        System.Action confirmCallback)
    {
        // With StaysOpen true the popup does not close when the user clicks into the dialog
        // window; both callbacks set it back to false before anything else runs.
        LogPopupState("ShowCallBackDialog enter");
        if (_popup != null)
            _popup.StaysOpen = true;
        
        LogPopupState("ShowCallBackDialog after StaysOpen=true");
        
        // Show is non-modal, so this method returns at once and confirmCallback runs later from
        // the dialog's confirm action.
        var dialog = new DialogWindow(true);
        var dialogBoxViewModel = (DialogBoxViewModel)dialog.DataContext;
        dialogBoxViewModel.SetDialogType(type);
        dialogBoxViewModel.Content = contentText;
        dialogBoxViewModel.ContentTip = contentTip;
        dialogBoxViewModel.TipsVisibility = Visibility.Visible;
        dialogBoxViewModel.RightButtomText = rightButtonText;
        dialogBoxViewModel.CancelCallback = new System.Action(() =>
        {
            if (_popup != null)
                _popup.StaysOpen = false;
            LogPopupState("ShowCallBackDialog CancelCallback");
            
        });
        dialogBoxViewModel.ConfirmCallback = new System.Action(() =>
        {
            if (_popup != null)
                _popup.StaysOpen = false;
            LogPopupState("ShowCallBackDialog ConfirmCallback");
            confirmCallback();
        });
        dialog.Show();
    }

    private void ClearAllCompleteFromView(ICollectionView colView)
    {
        // Matches are gathered before any RemoveTask call, so the view is not being enumerated
        // while tasks are removed. A view holding Running, Success and Faile tasks yields two
        // removals, and the Running task stays.
        var removeTasks = new List<TaskMetadata>();
        foreach (var item in colView.OfType<TaskMetadata>())
        {
            if (item.TaskStatus == CustomTaskStatus.Faile || item.TaskStatus == CustomTaskStatus.Success)
            {
                removeTasks.Add(item);
            }
        }

        foreach (var item in removeTasks)
        {
            DownloadTaskManager.GetInstance().RemoveTask(item);
        }
    }

    private void RetryAllCompleteFromView(ICollectionView colView)
    {
        // ToList takes a snapshot of the failed tasks first, so the loop does not depend on the
        // view while retries change statuses.
        colView.OfType<TaskMetadata>().Where(x => x.TaskStatus == CustomTaskStatus.Faile)
            .ToList().ForEach(x => DownloadTaskManager.GetInstance().RetryTask(x));
    }

    private void CancelAllCompleteFromView(ICollectionView colView)
    {
        // Cancels every task in the given view with no status check; callers pass
        // RunningTasksView, whose filter already limits it to unfinished tasks.
        colView.OfType<TaskMetadata>().ToList()
            .ForEach(x => DownloadTaskManager.GetInstance().CancelTask(x));
    }

    public Visibility ClearCompletedButtonVisibility
    {
        get
        {
            var index = (TableItemIndex)CurrentTab;
            // Visible on the All, Completed and Failure tabs; collapsed on any other tab value,
            // Running included.
            if (index == TableItemIndex.All || index == TableItemIndex.Completed || index == TableItemIndex.Failure)
            {
                return Visibility.Visible;
            }

            return Visibility.Collapsed;
        }
    }

    private static void TrackTaskCentre(TaskCentreOperationType operationType)
    {
        // Records only the operation type; the properties object is sent empty.
        TrackingPointManager.Instance.TryTrackTaskCentre(operationType, () => new TaskCentreProperties
        {
        });
    }


}
