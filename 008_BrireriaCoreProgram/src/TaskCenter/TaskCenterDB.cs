/*
 * Keeps the task centre's tasks in the CustomTask table through one data access object. Each
 * Modify method reads the stored row by TaskId, changes one field, stamps UpdateTime and passes
 * the row to Update. When no row has that id, it returns false without writing anything.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using Brireria.Base.DB.DAL.DapperData;
using Brireria.Base.Utils.Models;

namespace Brireria.Core.TaskCenter;

/// <summary>
/// The stored tasks of the task centre (table CustomTask).
/// </summary>
public class TaskCenterDB : NormalSingleton<TaskCenterDB>
{
    private readonly DataAccessBase<CustomTask> _access = new();

    public bool AddTask(CustomTask task) => _access.Insert(task) != null;

    public CustomTask? QueryTaskByGuid(string taskId) => _access.SelectByPrimaryKey(taskId);

    public int CountTasks(Expression<Func<CustomTask, bool>> predicate) => _access.Count(predicate);

    public bool ModifyTaskContentByID(string taskId, string taskContent)
    {
        var task = QueryTaskByGuid(taskId);
        if (task == null)
        {
            return false;
        }
        task.TaskContent = taskContent;
        task.UpdateTime = DateTime.Now;
        return _access.Update(task);
    }

    public bool ModifyTaskStatusByID(string taskId, CustomTaskStatus status)
    {
        var task = QueryTaskByGuid(taskId);
        if (task == null)
        {
            return false;
        }
        // Only the status is stored; progress and message stay in memory on the TaskMetadata.
        task.TaskStatus = status;
        task.UpdateTime = DateTime.Now;
        return _access.Update(task);
    }

    public bool DeleteTaskByID(string taskId) => _access.Delete(t => t.TaskId == taskId);
}
