using Brireria.Core.TaskCenter;
using Brireria.Tests.Base;

namespace Brireria.Tests.Program;

[Collection("TaskCenter")]
public class TaskCenterTests
{
    static TaskCenterTests() => _ = BaseTestFolders.Root;

    private sealed class EchoExecutor : ITaskExecutor
    {
        public void ExecuteAsync(TaskMetadata task, Action<(CustomTaskStatus status, int percent, string note)> onUpdate)
        {
            var content = TaskCenterDB.Instance.QueryTaskByGuid(task.TaskId)!.TaskContent;
            onUpdate((CustomTaskStatus.DownLoading, 50, content));
            onUpdate((CustomTaskStatus.Completed, 100, content));
        }
    }

    [Fact]
    public void QueuedTaskRunsOnItsExecutorAndItsStatusIsStored()
    {
        var manager = DownloadTaskManager.GetInstance();
        manager.AddTaskExecutor(TaskType.Message, new EchoExecutor());
        var done = new ManualResetEventSlim();
        var seen = new List<CustomTaskStatus>();
        manager.TaskStatusChanged += (_, e) =>
        {
            lock (seen) seen.Add(e.Task.TaskStatus);
            if (e.Task.TaskStatus == CustomTaskStatus.Completed) done.Set();
        };

        var task = manager.AddTask(new CustomTask { TaskType = TaskType.Message, TaskName = "report", DeviceSn = "SN-TEST", TaskContent = "{\"a\":1}" });

        Assert.True(done.Wait(TimeSpan.FromSeconds(10)));
        Assert.Equal([CustomTaskStatus.DownLoading, CustomTaskStatus.Completed], seen);
        Assert.Equal(("{\"a\":1}", 100), (task.Message, task.Progress));
        Assert.Equal(CustomTaskStatus.Completed, TaskCenterDB.Instance.QueryTaskByGuid(task.TaskId)!.TaskStatus);
        Assert.Equal(40, ITaskExecutor.CalculateOverallProgress(CustomTaskStatus.DownLoading, 50, new() { [CustomTaskStatus.DownLoading] = (30, 50) }));

        manager.RemoveTask(task);
        Assert.Null(TaskCenterDB.Instance.QueryTaskByGuid(task.TaskId));
    }
}
