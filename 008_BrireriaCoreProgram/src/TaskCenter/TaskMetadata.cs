using System;
using System.Threading;
using Brireria.Base.Uitls.Models;

namespace Brireria.Core.TaskCenter;

/// <summary>
/// A task as the task centre lists and runs it; the stored content stays in TaskCenterDB.
/// </summary>
public class TaskMetadata : ViewModelBase
{
    public TaskMetadata(CustomTask task)
    {
        TaskId = task.TaskId;
        TaskName = task.TaskName;
        TaskType = task.TaskType;
        _taskStatus = task.TaskStatus;
        TaskTime = task.TaskTime;
        DeviceSn = task.DeviceSn;
        DeviceName = task.DeviceName;
        BatchId = task.BatchId;
    }

    public string TaskId { get; }

    public string TaskName { get; }

    public TaskType TaskType { get; }

    public DateTime TaskTime { get; }

    public string DeviceSn { get; }

    public string DeviceName { get; }

    public string BatchId { get; }

    /// <summary>
    /// Cancelled when the task is cancelled or removed; renewed on retry.
    /// </summary>
    public CancellationTokenSource Cts { get; set; } = new();

    private CustomTaskStatus _taskStatus;
    public CustomTaskStatus TaskStatus
    {
        get => _taskStatus;
        set => SetProperty(ref _taskStatus, value);
    }

    private int _progress;
    /// <summary>
    /// Percent done, as the executor last reported it.
    /// </summary>
    public int Progress
    {
        get => _progress;
        set => SetProperty(ref _progress, value);
    }

    private string _message;
    /// <summary>
    /// The executor's last note, such as a failure reason.
    /// </summary>
    public string Message
    {
        get => _message;
        set => SetProperty(ref _message, value);
    }
}
