namespace Brireria.Core.TaskCenter;

/// <summary>
/// Kind of a task-centre task; decides which executor runs it.
/// </summary>
public enum TaskType
{
    publishCustomProgram,
    publishSchedule,
    Download,
    DOWNLOAD_LOG,
    Message,
    FourGLog
}
