namespace Brireria.Core.TaskCenter;

/// <summary>
/// Progress of the tasks that share one name (one program published to several devices):
/// TotalProgress is their mean percent, a finished task counting 100.
/// </summary>
public class TaskGroupProgressInfo
{
    public string TaskName { get; set; }

    public int TotalProgress { get; set; }

    public int TaskCount { get; set; }

    public int CompletedCount { get; set; }
}
