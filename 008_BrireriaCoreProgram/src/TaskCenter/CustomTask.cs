using System;
using System.ComponentModel.DataAnnotations;
using Brireria.Base.DB.DAL.DBModels;

namespace Brireria.Core.TaskCenter;

/// <summary>
/// A task as the task centre stores it (table CustomTask): what to do (TaskType, TaskContent JSON),
/// for which device, and how far it got.
/// </summary>
public class CustomTask : DBBaseEntity
{
    public CustomTask()
    {
    }

    /// <summary>
    /// Starts from the identity and state of <paramref name="metadata"/> when one is given.
    /// </summary>
    public CustomTask(TaskMetadata? metadata)
    {
        if (metadata != null)
        {
            TaskId = metadata.TaskId;
            TaskName = metadata.TaskName;
            TaskType = metadata.TaskType;
            TaskStatus = metadata.TaskStatus;
            TaskTime = metadata.TaskTime;
            DeviceSn = metadata.DeviceSn;
            DeviceName = metadata.DeviceName;
            BatchId = metadata.BatchId;
        }
    }

    [Key]
    public string TaskId { get; set; } = Guid.NewGuid().ToString();

    public string TaskName { get; set; }

    public TaskType TaskType { get; set; }

    public CustomTaskStatus TaskStatus { get; set; } = CustomTaskStatus.Waiting;

    public DateTime TaskTime { get; set; } = DateTime.Now;

    public string DeviceSn { get; set; }

    public string DeviceName { get; set; }

    public string BatchId { get; set; }

    public string TaskContent { get; set; }
}
