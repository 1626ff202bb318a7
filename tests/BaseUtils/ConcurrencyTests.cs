/*
 * Tests the background queue and the task processor: results and exceptions coming back through
 * RunAsync, completion and failure events, priority order among queued tasks, cancelling a queued
 * task, and stop waiting for the task that is running. Two small helpers are checked too.
 * WaitUntil polls a condition, so a test can wait until the single worker has picked up its first
 * task.
 */
using Brireria.Base.Uitls;
using Brireria.Base.Utils.Concurrency;
using Brireria.Base.Utils.Helper;

namespace Brireria.Tests.BaseUtils;

public class ConcurrencyTests
{
    [Fact]
    public async Task BackgroundTaskQueue_RunAsync_ReturnsTheResult_AndPassesOnTheFailure()
    {
        using var queue = new BackgroundTaskQueue(new TaskProcessorOptions { WorkerCount = 2 }, "TestQueue");

        // The exception thrown on the worker is expected back at the awaiting caller with the same
        // type and message.
        Func<CancellationToken, int> failing = _ => throw new InvalidOperationException("disk full");

        Assert.Equal(42, await queue.RunAsync(_ => 6 * 7));
        var ex = await Assert.ThrowsAsync<InvalidOperationException>(() => queue.RunAsync(failing));
        Assert.Equal("disk full", ex.Message);
    }

    [Fact]
    public async Task TaskProcessor_ReportsCompletionAndFailure_AndRunsHigherPriorityFirst()
    {
        using var processor = new TaskProcessor(new TaskProcessorOptions { WorkerCount = 1 });
        var completed = new List<Guid>();
        var failed = new List<(Guid Id, Exception Error)>();
        processor.TaskCompleted += (_, e) => { lock (completed) completed.Add(e.TaskId); };
        processor.TaskFailed += (_, e) => { lock (failed) failed.Add((e.TaskId, e.Exception)); };
        processor.Start();

        // With one worker, the gate keeps the blocker running while the low, normal and high tasks
        // queue behind it; once the gate opens, high must run before low, even though low was
        // enqueued first.
        var gate = new TaskCompletionSource();
        var order = new List<string>();
        var blocker = processor.Enqueue(() => gate.Task);
        await WaitUntil(() => processor.RunningCount == 1);
        var low = processor.Enqueue(() => { lock (order) order.Add("low"); return Task.CompletedTask; }, TaskPriority.Low);
        // A task whose returned Task is faulted counts as failed: it must appear in TaskFailed
        // with its IOException, not in TaskCompleted.
        var bad = processor.Enqueue(() => Task.FromException(new IOException("no device")), TaskPriority.Normal);
        var high = processor.Enqueue(() => { lock (order) order.Add("high"); return Task.CompletedTask; }, TaskPriority.High);
        gate.SetResult();
        await processor.StopAsync(waitForCompletion: true);

        Assert.Equal(new[] { "high", "low" }, order);
        Assert.Equal(new[] { blocker, high, low }.OrderBy(x => x), completed.OrderBy(x => x));
        var failure = Assert.Single(failed);
        Assert.Equal(bad, failure.Id);
        Assert.IsType<IOException>(failure.Error);
    }

    [Fact]
    public async Task TaskProcessor_CancelledQueuedTaskNeverRuns_AndStopWaitsForTheRunningOne()
    {
        using var processor = new TaskProcessor(new TaskProcessorOptions { WorkerCount = 1 });
        var failed = new List<(Guid Id, Exception Error)>();
        processor.TaskFailed += (_, e) => { lock (failed) failed.Add((e.TaskId, e.Exception)); };
        processor.Start();

        var gate = new TaskCompletionSource();
        bool firstFinished = false, secondRan = false;
        processor.Enqueue(async () => { await gate.Task; await Task.Delay(50); firstFinished = true; });
        await WaitUntil(() => processor.RunningCount == 1);
        // The worker is still busy with the first task, so second is only queued and TryCancel can
        // withdraw it; it is then reported through TaskFailed with an OperationCanceledException
        // and its body never runs.
        var second = processor.Enqueue(() => { secondRan = true; return Task.CompletedTask; });

        Assert.True(processor.TryCancel(second));
        gate.SetResult();
        await processor.StopAsync(waitForCompletion: true);

        Assert.True(firstFinished);
        Assert.False(secondRan);
        var failure = Assert.Single(failed);
        Assert.Equal(second, failure.Id);
        Assert.IsAssignableFrom<OperationCanceledException>(failure.Error);
        // Once StopAsync has finished, the processor refuses new work.
        Assert.Throws<InvalidOperationException>(() => processor.Enqueue(() => Task.CompletedTask));
    }

    [Fact]
    public void FileHelper_GetFileNameNoExtension_KeepsTheDotsBeforeTheExtension()
    {
        Assert.Equal("clip.v2", FileHelper.GetFileNameNoExtension(Path.Combine("media", "clip.v2.mp4")));
    }

    [Fact]
    public void AudioHelper_ConverteToMillSecond_GivesZeroWhenNoDurationWasRead()
    {
        Assert.Equal(0, new AudioHelper().ConverteToMillSecond());
    }

    private static async Task WaitUntil(Func<bool> condition)
    {
        // Up to 200 polls of 10 ms each, about two seconds, before the final assertion fails the
        // test.
        for (int i = 0; i < 200 && !condition(); i++)
        {
            await Task.Delay(10);
        }
        Assert.True(condition());
    }
}
