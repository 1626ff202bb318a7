using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Brireria.Base.Log;

namespace Brireria.Core.TaskCenter;

/// <summary>
/// A queue of task-centre tasks run one after another on a worker thread. Each task is stored in
/// TaskCenterDB, listed in GetAllTasks (the task-centre views watch that collection) and handed
/// to the executor registered for its TaskType, or, when none is, to the first executor
/// registered.
/// </summary>
public abstract class TaskManagerBase
{
    private readonly ObservableCollection<TaskMetadata> _allTasks = new();
    private readonly Dictionary<TaskType, ITaskExecutor> _executors = new();
    private readonly List<ITaskExecutor> _executorOrder = new();
    private readonly BlockingCollection<TaskMetadata> _queue = new();
    private readonly object _lock = new();

    protected TaskManagerBase()
    {
        var worker = new Thread(Work) { IsBackground = true, Name = GetType().Name };
        worker.Start();
    }

    /// <summary>
    /// Raised after a task's status changed.
    /// </summary>
    public event EventHandler<TaskStatusChangedEventArgs> TaskStatusChanged;

    public ObservableCollection<TaskMetadata> GetAllTasks() => _allTasks;

    public void AddTaskExecutor(TaskType taskType, ITaskExecutor executor)
    {
        lock (_lock)
        {
            _executors[taskType] = executor;
            _executorOrder.Add(executor);
        }
    }

    /// <summary>
    /// Stores the task, lists it and queues it.
    /// </summary>
    public TaskMetadata AddTask(CustomTask task)
    {
        task.TaskStatus = CustomTaskStatus.Waiting;
        TaskCenterDB.Instance.AddTask(task);
        var metadata = new TaskMetadata(task);
        _allTasks.Add(metadata);
        _queue.Add(metadata);
        return metadata;
    }

    /// <summary>
    /// Cancels the task; a running executor sees it through task.Cts, a waiting task is not started.
    /// </summary>
    public void CancelTask(TaskMetadata task)
    {
        if (task == null)
        {
            return;
        }
        task.Cts.Cancel();
        if (task.TaskStatus == CustomTaskStatus.Waiting)
        {
            SetStatus(task, CustomTaskStatus.Failed, 0, null);
        }
    }

    /// <summary>
    /// Queues the task again with a new cancellation source.
    /// </summary>
    public virtual void RetryTask(TaskMetadata task)
    {
        if (task == null)
        {
            return;
        }
        task.Cts = new CancellationTokenSource();
        SetStatus(task, CustomTaskStatus.Waiting, 0, null);
        _queue.Add(task);
    }

    /// <summary>
    /// Cancels the task and drops it from the list and the database.
    /// </summary>
    public void RemoveTask(TaskMetadata task)
    {
        if (task == null)
        {
            return;
        }
        task.Cts.Cancel();
        _allTasks.Remove(task);
        TaskCenterDB.Instance.DeleteTaskByID(task.TaskId);
    }

    private void Work()
    {
        foreach (var task in _queue.GetConsumingEnumerable())
        {
            if (task.Cts.IsCancellationRequested || !_allTasks.Contains(task))
            {
                continue;
            }
            Run(task);
        }
    }

    /// <summary>
    /// Runs one task to its end; an executor that throws fails the task.
    /// </summary>
    protected void Run(TaskMetadata task)
    {
        ITaskExecutor? executor;
        lock (_lock)
        {
            executor = _executors.TryGetValue(task.TaskType, out var e) ? e : _executorOrder.FirstOrDefault();
        }
        var execute = executor?.GetType().GetMethod("ExecuteAsync", BindingFlags.Public | BindingFlags.Instance);
        if (execute == null)
        {
            NLogHelper.LogError(LogModuleType.TaskCenter, $"No executor for task {task.TaskId} of type {task.TaskType}");
            SetStatus(task, CustomTaskStatus.Failed, 0, null);
            return;
        }
        Action<(CustomTaskStatus, int, string)> onUpdate = update => SetStatus(task, update.Item1, update.Item2, update.Item3);
        try
        {
            execute.Invoke(executor, [task, onUpdate]);
        }
        catch (Exception ex)
        {
            NLogHelper.LogError(LogModuleType.TaskCenter, $"Task {task.TaskId} failed", ex);
            SetStatus(task, CustomTaskStatus.Failed, 0, ex.InnerException?.Message ?? ex.Message);
        }
    }

    private void SetStatus(TaskMetadata task, CustomTaskStatus status, int progress, string message)
    {
        task.TaskStatus = status;
        // Executors end a task with progress 0 and let the status tell; a done task shows a full bar.
        task.Progress = status == CustomTaskStatus.Complete ? 100 : progress;
        task.Message = message;
        TaskCenterDB.Instance.ModifyTaskStatusByID(task.TaskId, status);
        TaskStatusChanged?.Invoke(this, new TaskStatusChangedEventArgs(task));
    }
}

public class TaskStatusChangedEventArgs : EventArgs
{
    public TaskStatusChangedEventArgs(TaskMetadata task)
    {
        Task = task;
    }

    public TaskMetadata Task { get; }
}
