using Brireria.Core.TaskCenter;
using Brireria.Core.Program.Models.Enums;
using Brireria.Tests.Base;
using Newtonsoft.Json;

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
            // Ends as the publish executors do: the status tells, the number stays 0.
            onUpdate((CustomTaskStatus.Completed, 0, content));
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
        Assert.Equal(("{\"a\":1}", 100), (task.Message, task.Progress)); // a done task shows a full bar
        Assert.Equal(CustomTaskStatus.Completed, TaskCenterDB.Instance.QueryTaskByGuid(task.TaskId)!.TaskStatus);
        Assert.Equal(40, ITaskExecutor.CalculateOverallProgress(CustomTaskStatus.DownLoading, 50, new() { [CustomTaskStatus.DownLoading] = (30, 50) }));

        manager.RemoveTask(task);
        Assert.Null(TaskCenterDB.Instance.QueryTaskByGuid(task.TaskId));
    }

    [Fact]
    public void FailedPublishTaskEndsInTheStatusTheEditorTakesForAFailedPublish()
    {
        var manager = PublichTaskManager.GetInstance();
        var program = ProgramSamples.Program("publish-fails", ProgramSamples.Page("TIMES", 1, ProgramSamples.Widget(MediaTypeEnum.PICTURE, 5000)));

        // The executor looks the terminal up in the device list: no terminal has this serial, and in
        // the tests the list itself (WPF) cannot load, so the task fails either way.
        var task = manager.AddTask(new CustomTask { TaskType = TaskType.publishCustomProgram, TaskName = program.Name, DeviceSn = "SN-NONE", TaskContent = JsonConvert.SerializeObject(program) });

        Assert.True(SpinWait.SpinUntil(() => task.TaskStatus >= CustomTaskStatus.Complete, TimeSpan.FromSeconds(10)));
        // The editor shows the error and enables its publish buttons again for this status only.
        Assert.Equal(CustomTaskStatus.TaskCompletedWithErrors, task.TaskStatus);
        manager.RemoveTask(task);
    }
}
