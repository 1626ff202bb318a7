using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Base.MessageCenter;
using Brireria.Core.Program.Publish;
using Config;

namespace Brireria.Core.TaskCenter;

/// <summary>
/// Task queue of program and schedule publishing. It also holds the one transcoding slot that
/// publishing and the video merge of an import share, so only one of them transcodes at a time.
/// </summary>
public class PublichTaskManager : TaskManagerBase
{
    private static readonly PublichTaskManager Instance = new();

    private readonly SemaphoreSlim _transcoding = new(1, 1);

    private PublichTaskManager()
    {
        AddTaskExecutor(TaskType.publishCustomProgram, new PublishPlayListExecutor());
        AddTaskExecutor(TaskType.publishSchedule, new PublishScheduleTaskExecutor());
        TaskStatusChanged += (_, e) => PublishStatus(e.Task);
    }

    /// <summary>
    /// Announces a status change to the views: the task itself, then the progress of all tasks
    /// with its name. Statuses from Complete on are final.
    /// </summary>
    private void PublishStatus(TaskMetadata task)
    {
        MessageCenter.Instance.Publish(this, new MessageEventArgs(MessageType.TASK_CENTER_TASK_STATUS_CHANGED, task));
        if (task.TaskStatus >= CustomTaskStatus.Complete)
        {
            // Marks the task centre button done (true) or failed (false) until it is opened.
            MessageCenter.Instance.Publish(this, new MessageEventArgs(MessageType.TASK_CENTER_TIP_MESSAGE, task.TaskStatus == CustomTaskStatus.Complete));
        }
        var group = GetAllTasks().Where(t => t.TaskName == task.TaskName).ToList();
        if (group.Count == 0)
        {
            return;
        }
        var finished = group.Count(t => t.TaskStatus >= CustomTaskStatus.Complete);
        MessageCenter.Instance.Publish(this, new MessageEventArgs(MessageType.TASK_CENTER_TASK_GROUP_PROGRESS_CHANGED, new TaskGroupProgressInfo
        {
            TaskName = task.TaskName,
            TaskCount = group.Count,
            CompletedCount = finished,
            TotalProgress = (int)group.Average(t => t.TaskStatus >= CustomTaskStatus.Complete ? 100 : t.Progress)
        }));
    }

    public static PublichTaskManager GetInstance() => Instance;

    /// <summary>
    /// Queues the task again and announces the retry, so the program editor drops its publish error.
    /// </summary>
    public override void RetryTask(TaskMetadata task)
    {
        base.RetryTask(task);
        MessageCenter.Instance.Publish(this, new MessageEventArgs(MessageType.TASK_CENTER_RETRY_MESSAGE, task));
    }

    /// <summary>
    /// Completes when the transcoding slot is free and taken; fails with OperationCanceledException
    /// when <paramref name="token"/> is cancelled first. ReleaseTranscoding gives it back.
    /// </summary>
    public Task WaitForTranscodingAsync(CancellationToken token) => _transcoding.WaitAsync(token);

    public void ReleaseTranscoding()
    {
        if (_transcoding.CurrentCount == 0)
        {
            _transcoding.Release();
        }
    }
}
