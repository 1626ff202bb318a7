using System.Threading;
using Brireria.Core.Program.Publish;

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
    }

    public static PublichTaskManager GetInstance() => Instance;

    /// <summary>
    /// Blocks until the transcoding slot is free and takes it; throws OperationCanceledException
    /// when <paramref name="token"/> is cancelled first. ReleaseTranscoding gives it back.
    /// </summary>
    public void WaitForTranscodingAsync(CancellationToken token) => _transcoding.Wait(token);

    public void ReleaseTranscoding()
    {
        if (_transcoding.CurrentCount == 0)
        {
            _transcoding.Release();
        }
    }
}
