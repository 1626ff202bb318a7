using Base.MessageCenter;
using Config;

namespace Brireria.Core.TaskCenter;

/// <summary>
/// Task queue of downloads from terminals (logs, 4G logs, self-check reports, play logs, program
/// protocols). The tools page registers the download executor, which picks the work from the
/// task content.
/// </summary>
public class DownloadTaskManager : TaskManagerBase
{
    private static readonly DownloadTaskManager Instance = new();

    private DownloadTaskManager()
    {
        // The download task centre's topics are the task centre's under the download prefix.
        TaskStatusChanged += (_, e) => MessageCenter.Instance.Publish(this, new MessageEventArgs(MessageType.DOWNLOAD_TASK_CENTER_MESSAGE_PREFIX + MessageType.TASK_CENTER_TASK_STATUS_CHANGED, e.Task));
        // A task that ends marks the task centre button done (true) or failed (false) until it is opened.
        TaskStatusChanged += (_, e) =>
        {
            if (e.Task.TaskStatus >= CustomTaskStatus.Complete)
                MessageCenter.Instance.Publish(this, new MessageEventArgs(MessageType.DOWNLOAD_TASK_CENTER_TIP_MESSAGE, e.Task.TaskStatus == CustomTaskStatus.Complete));
        };
    }

    public static DownloadTaskManager GetInstance() => Instance;

    /// <summary>
    /// Asks a running 4G log recording to stop early and go on to download what it recorded.
    /// </summary>
    public void RequestFourGLogStop(string taskId) => FourGLogStopRequestHolder.Request(taskId);
}

/// <summary>
/// Early-stop requests of 4G log recordings, by task id; the 4G log executor polls ShouldStop.
/// </summary>
public static class FourGLogStopRequestHolder
{
    private static readonly System.Collections.Concurrent.ConcurrentDictionary<string, bool> Requests = new();

    public static void Request(string taskId) => Requests[taskId] = true;

    /// <summary>
    /// True once for each request.
    /// </summary>
    public static bool ShouldStop(string taskId) => Requests.TryRemove(taskId, out _);
}
