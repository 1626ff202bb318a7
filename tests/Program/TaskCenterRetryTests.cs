using Base.MessageCenter;
using Brireria.Core.TaskCenter;
using Brireria.Tests.Base;
using Config;

namespace Brireria.Tests.Program;

/// <summary>Shares the download manager with TaskCenterTests, so the two run one after the other.</summary>
[Collection("TaskCenter")]
public class TaskCenterRetryTests
{
    static TaskCenterRetryTests() => _ = BaseTestFolders.Root;

    /// <summary>
    /// First run: reports progress, then waits for the cancel and fails; a later run completes.
    /// </summary>
    private sealed class CancellableExecutor : ITaskExecutor
    {
        public int Runs;

        public void ExecuteAsync(TaskMetadata task, Action<(CustomTaskStatus status, int percent, string note)> onUpdate)
        {
            if (Interlocked.Increment(ref Runs) == 1)
            {
                onUpdate((CustomTaskStatus.Loading, 40, ""));
                task.Cts.Token.WaitHandle.WaitOne(TimeSpan.FromSeconds(10));
                onUpdate((CustomTaskStatus.Failed, 0, "cancelled"));
                return;
            }
            onUpdate((CustomTaskStatus.Success, 100, ""));
        }
    }

    [Fact]
    public void CancelledDownloadFailsAndRunsAgainOnRetry_EachChangeAnnounced()
    {
        var manager = DownloadTaskManager.GetInstance();
        var executor = new CancellableExecutor();
        manager.AddTaskExecutor(TaskType.DOWNLOAD_LOG, executor);
        var announced = new List<(CustomTaskStatus, int)>();
        var (loading, failed, done) = (new ManualResetEventSlim(), new ManualResetEventSlim(), new ManualResetEventSlim());
        var key = MessageType.DOWNLOAD_TASK_CENTER_TASK_STATUS_CHANGED;
        var subscription = MessageCenter.Instance.Subscribe(key, (_, e) =>
        {
            if (e.Data is not TaskMetadata t || t.TaskName != "cancel-retry") return;
            lock (announced) announced.Add((t.TaskStatus, t.Progress));
            (t.TaskStatus switch { CustomTaskStatus.Loading => loading, CustomTaskStatus.Failed => failed, CustomTaskStatus.Success => done, _ => null })?.Set();
        });

        var tips = new List<object?>();
        using var tipSubscription = MessageCenter.Instance.Subscribe(MessageType.DOWNLOAD_TASK_CENTER_TIP_MESSAGE, (_, e) => { lock (tips) tips.Add(e.Data); });

        var task = manager.AddTask(new CustomTask { TaskType = TaskType.DOWNLOAD_LOG, TaskName = "cancel-retry", DeviceSn = "SN-TEST", TaskContent = "{}" });
        Assert.True(loading.Wait(TimeSpan.FromSeconds(10)));
        manager.CancelTask(task);
        Assert.True(failed.Wait(TimeSpan.FromSeconds(10)));
        // The failure's tip follows its status message on the worker thread; a retry before it would change the status it reads.
        SpinWait.SpinUntil(() => { lock (tips) return tips.Count == 1; }, TimeSpan.FromSeconds(5));
        manager.RetryTask(task);

        Assert.True(done.Wait(TimeSpan.FromSeconds(10)));
        subscription.Dispose();
        Assert.Equal(2, executor.Runs);
        SpinWait.SpinUntil(() => { lock (tips) return tips.Count == 2; }, TimeSpan.FromSeconds(5));
        Assert.Equal([false, true], tips); // the task centre button shows the failure, then the success
        Assert.Equal([(CustomTaskStatus.Loading, 40), (CustomTaskStatus.Failed, 0), (CustomTaskStatus.Waiting, 0), (CustomTaskStatus.Success, 100)], announced);
        Assert.Equal(CustomTaskStatus.Success, TaskCenterDB.Instance.QueryTaskByGuid(task.TaskId)!.TaskStatus);
        manager.RemoveTask(task);
    }

    [Fact]
    public void RetriedPublishTaskIsAnnouncedSoTheEditorDropsItsError()
    {
        var retried = new List<object?>();
        using var subscription = MessageCenter.Instance.Subscribe(MessageType.TASK_CENTER_RETRY_MESSAGE, (_, e) => retried.Add(e.Data));
        // Not added to the list, so the worker skips it after the retry queues it.
        var task = new TaskMetadata(new CustomTask { TaskType = TaskType.publishCustomProgram, TaskName = "retry" });

        PublichTaskManager.GetInstance().RetryTask(task);

        Assert.Equal([task], retried);
        Assert.Equal(CustomTaskStatus.Waiting, task.TaskStatus);
    }
}
