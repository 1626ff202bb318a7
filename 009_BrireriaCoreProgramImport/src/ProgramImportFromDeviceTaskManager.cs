/*
 * Runs device program imports as a queued, throttled pipeline. Callers record tasks and enqueue
 * them, and a loop started by the constructor drains the blocking queue, using a semaphore to
 * allow at most five executor runs at a time. Each executor reports back through a callback that
 * calls UpdateTaskStatusAndProgress on the WPF dispatcher. That method shields cancelled tasks,
 * writes final results to the playlist and notifies the handlers registered for the task id. The
 * lock guards the task list and handler registration. Cancelling marks the task and drops it, and
 * later executor callbacks then only give back the slot.
 */
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using Base.MessageCenter;
using Newtonsoft.Json;
using Brireria.Base.Log;
using Brireria.Base.Utils.Helper;
using Brireria.Base.Utils.Models;
using Brireria.Core.Program;
using Brireria.Core.ProgramImport.Model;
using Brireria.Core.ProgramImport.TaskImpl;
using System.Windows;

namespace Brireria.Core.ProgramImport;

public class ProgramImportFromDeviceTaskManager : NormalSingleton<ProgramImportFromDeviceTaskManager>
{
    // 所有任务
    private readonly ObservableCollection<ProgramImportFromDeviceTask> _allTasks = new();

    /// <summary>
    /// Free execution slots. ProcessTasks takes one before handing off each task, and
    /// TaskExecuteAsync gives it back once, either on an early return or on the first terminal
    /// callback.
    /// </summary>
    private readonly SemaphoreSlim _semaphore;

    // 保证并发安全
    private readonly object lockObj = new();
    /// <summary>
    /// Read only when the semaphore is built, so changing it afterwards has no effect.
    /// </summary>
    private readonly int _maxConcurrentTasks = 5; // 最大并发任务数

    // 任务队列
    private readonly BlockingCollection<ProgramImportFromDeviceTask> _taskQueue = new();

    // 任务与事件处理器的映射关系
    private readonly ConcurrentDictionary<string, EventHandler<ProgramImportFromDeviceTask>> _taskEventHandlerMap = new();
    
    public ProgramImportFromDeviceTaskManager()
    {
        // Field initializers have already run, so _maxConcurrentTasks holds 5 here.
        _semaphore = new SemaphoreSlim(_maxConcurrentTasks);

        // 启动任务处理
        Task.Run(ProcessTasks);
    }

    /// <summary>
    /// 仅添加任务记录
    /// </summary>
    /// <param name="task"></param>
    public void AddTaskRecord(ProgramImportFromDeviceTask task)
    {
        // ObservableCollection is not thread-safe, so every change to _allTasks goes through
        // lockObj.
        lock (lockObj)
        {
            _allTasks.Add(task);
        }
    }
    
    /// <summary>
    /// 添加任务到队列
    /// </summary>
    /// <param name="task"></param>
    public void AddTask(ProgramImportFromDeviceTask task)
    {
        lock (lockObj)
        {
            // Recording and queueing under one lock means a queued task is always visible to
            // AddTaskEventHandler lookups.
            _allTasks.Add(task);
            _taskQueue.Add(task); // 添加任务到队列
        }
    }
    
    /// <summary>
    /// 取消任务
    /// </summary>
    /// <param name="task"></param>
    public void CancelTask(ProgramImportFromDeviceTask task)
    {
        lock (lockObj)
        {
            // Set directly rather than through the dispatcher. A still-queued task is then skipped
            // at dequeue, and a running one has its later callbacks ignored.
            task.Status = ProgramImportFromDeviceTaskStatus.ImportCancel;
            
            // 清理事件处理器映射
            _taskEventHandlerMap.TryRemove(task.TaskId, out _);
            
            // RemoveTask takes lockObj again, which is fine because C# locks are reentrant.
            RemoveTask(task);
        }
    }

    /// <summary>
    /// 移除任务
    /// </summary>
    /// <param name="task"></param>
    public void RemoveTask(ProgramImportFromDeviceTask task)
    {
        lock (lockObj)
        {
            _allTasks.Remove(task);
        }
    }
    
    /// <summary>
    /// 异步处理任务
    /// </summary>
    /// <returns></returns>
    private async Task ProcessTasks()
    {
        // Blocks while the queue is empty and ends only if adding is completed.
        foreach (var task in _taskQueue.GetConsumingEnumerable())
        {
            if (task.Status == ProgramImportFromDeviceTaskStatus.ImportCancel)
            {
                continue;
            }
            // 进入等待状态
            UpdateTaskStatusAndProgress(task, ProgramImportFromDeviceTaskStatus.Wait, 0);
            // Tasks show Wait while blocked here, so beyond five running imports the rest stay
            // visibly waiting.
            await _semaphore.WaitAsync();
            // Execution is not awaited, so the loop returns to the queue as soon as a slot is
            // held.
            TaskAsyncHelper.RunAsync(() => TaskExecuteAsync(task));
        }
    }

    /// <summary>
    /// 导入任务流程
    /// </summary>
    /// <param name="task"></param>
    private void TaskExecuteAsync(ProgramImportFromDeviceTask task)
    {
        // 已取消任务直接释放信号量
        if (task.Status == ProgramImportFromDeviceTaskStatus.ImportCancel)
        {
            _semaphore.Release();
            return;
        }
        
        // Any status other than Wait returns the slot without running the import.
        if (task.Status != ProgramImportFromDeviceTaskStatus.Wait)
        {
            _semaphore.Release();
            return;
        }
        // 执行任务逻辑
        UpdateTaskStatusAndProgress(task, ProgramImportFromDeviceTaskStatus.Importing, 0);
        // Once-only flag. Interlocked.Exchange returns the previous value, so only the first
        // terminal report releases the slot, even if the executor sends several.
        var released = 0;
        var importFromDeviceTaskExecutor = new ImportFromDeviceTaskExecutor();
        importFromDeviceTaskExecutor.ExecuteAsync(task, (status, progress, failCode) =>
        {
            // 如果任务已取消，直接跳过所有后续状态更新
            if (status == ProgramImportFromDeviceTaskStatus.ImportCancel || task.Status == ProgramImportFromDeviceTaskStatus.ImportCancel)
            {
                if (status == ProgramImportFromDeviceTaskStatus.ImportCancel)
                {
                    UpdateTaskStatusAndProgress(task, ProgramImportFromDeviceTaskStatus.ImportCancel, 0);
                }
                if (Interlocked.Exchange(ref released, 1) == 0)
                    _semaphore.Release();
                return;
            }
            switch (status)
            {
                case ProgramImportFromDeviceTaskStatus.ImportSuccess:
                    UpdateTaskStatusAndProgress(task, ProgramImportFromDeviceTaskStatus.ImportSuccess, 100);
                    if (Interlocked.Exchange(ref released, 1) == 0)
                        _semaphore.Release();
                    break;
                case ProgramImportFromDeviceTaskStatus.Importing:
                    // Scales executor progress so that 0 and 100 stay reserved. For example, 50 *
                    // 0.97 + 1 = 49.5, truncated to 49, and 100 gives 98.
                    UpdateTaskStatusAndProgress(task, ProgramImportFromDeviceTaskStatus.Importing, (int)(progress * 0.97 + 1));
                    break;
                default:
                    // Every status other than success or importing counts as failure. No progress
                    // is passed, so the fail-code branch below is taken.
                    UpdateTaskStatusAndProgress(task, ProgramImportFromDeviceTaskStatus.ImportFailed,failCode: failCode);
                    if (Interlocked.Exchange(ref released, 1) == 0)
                        _semaphore.Release();
                    break;
            }
        });
    }

    /// <summary>
    /// 更新任务状态和进度
    /// </summary>
    /// <param name="task"></param>
    /// <param name="status"></param>
    /// <param name="progress"></param>
    /// <param name="failCode"></param>
    private void UpdateTaskStatusAndProgress(ProgramImportFromDeviceTask task,
        ProgramImportFromDeviceTaskStatus status, int? progress = null, ProgramImportFromDeviceFailCode? failCode = null)
    {
        // Invoke blocks the caller until the UI thread has applied the update, so all status
        // writes run one at a time on that thread.
        Application.Current.Dispatcher.Invoke(() =>
        {
            // 如果任务已取消，且当前更新不是取消操作，则忽略此次更新
            // 防止已取消的任务被子线程的状态消息覆盖
            if (task.Status == ProgramImportFromDeviceTaskStatus.ImportCancel && 
                status != ProgramImportFromDeviceTaskStatus.ImportCancel)
            {
                NLogHelper.LogInfo(LogModuleType.ProgramListWindow, 
                    $"节目导入已取消，忽略后续状态更新 taskId={task.TaskId} ignoredStatus={status}");
                return;
            }
            
            // 如果要设置为取消状态，直接设置（无论当前是什么状态）
            if (status == ProgramImportFromDeviceTaskStatus.ImportCancel)
            {
                // A cancel skips progress, fail code, playlist write-back and handler
                // notification.
                task.Status = status;
                NLogHelper.LogInfo(LogModuleType.ProgramListWindow, $"节目导入任务取消 taskId={task.TaskId}");
                return;
            }
            
            task.Status = status;
            // When a non-failure status comes without progress, the else branch runs and FailCode
            // is reset to its default.
            if (status != ProgramImportFromDeviceTaskStatus.ImportFailed && progress.HasValue)
            {
                task.Progress = progress.Value;
            }
            else
            {
                task.FailCode = failCode.GetValueOrDefault();
            }

            // 写回PlayList数据
            if (task.ProgramListData != null)
            {
                // 任务状态改为成功或者失败时，写回数据
                if (status is ProgramImportFromDeviceTaskStatus.ImportSuccess or ProgramImportFromDeviceTaskStatus.ImportFailed)
                {
                    // 更新导入任务状态
                    task.ProgramListData.ImportTaskStatus = (int)status;
                    task.ProgramListData.ImportTaskFailCode = (int)task.FailCode;
                    
                    // 清空当前缩略图地址，触发重新计算
                    task.ProgramListData.Thumbpath = string.Empty;
                    // 将PlayList保存到文件
                    PlayListManager.Instance.ModifyPlayList(task.ProgramListData);

                    // The playlist Uuid is the message payload, so listeners can refresh just that
                    // list.
                    MessageCenter.Instance.Publish(this,
                        new MessageEventArgs("PlayListRefresh", task.ProgramListData.Uuid)); // 刷新播放列表
                }
            }
            
            // 只通知自身
            if(_taskEventHandlerMap.TryGetValue(task.TaskId, out var handler))
                handler.Invoke(this, task);
        });
    }
    
    /// <summary>
    /// 添加任务事件处理器
    /// </summary>
    /// <param name="taskId"></param>
    /// <param name="handler"></param>
    public void AddTaskEventHandler(string taskId, EventHandler<ProgramImportFromDeviceTask> handler)
    {
        // A null or empty id is ignored without touching the handler.
        if (string.IsNullOrEmpty(taskId) )
            return;

        // 节目不一定在队列中
        lock (lockObj)
        {
            // Only tasks still in _allTasks can take handlers, so removed or cancelled tasks are
            // refused.
            var task = _allTasks.FirstOrDefault(x => x.TaskId == taskId);
            if (task == null)
                return;
            
            // 通知事件
            handler(this, task);
            
            // 保存Handler用于后续取消
            if (_taskEventHandlerMap.TryGetValue(taskId, out var oldHandler))
            {
                // Combining delegates means registering the same handler twice invokes it twice
                // and needs two removals.
                var newHandler = oldHandler + handler;
                _taskEventHandlerMap[taskId] = newHandler;
            }
            else
            {
                _taskEventHandlerMap.TryAdd(taskId, handler);
            }
        }
    }
    
    /// <summary>
    /// 移除任务事件处理器。防止窗口关闭后节目列表导入任务完成
    /// </summary>
    /// <param name="taskId"></param>
    /// <param name="handler"></param>
    public void RemoveTaskEventHandler(string taskId, EventHandler<ProgramImportFromDeviceTask> handler)
    {
        if (string.IsNullOrEmpty(taskId) || handler == null)
            return;

        lock (lockObj)
        {
            // Removal is refused once the task has left _allTasks.
            var task = _allTasks?.FirstOrDefault(x => x.TaskId == taskId);
            if (task == null)
                return;

            if (_taskEventHandlerMap.TryGetValue(taskId, out var oldHandler))
            {
                // Subtraction drops one occurrence of the handler. When nothing remains the result
                // is null and the map entry is removed.
                oldHandler -= handler;
                if (oldHandler == null)
                    _taskEventHandlerMap.TryRemove(taskId, out _);
                else
                    _taskEventHandlerMap[taskId] = oldHandler;
            }
        }
    }

    /// <summary>
    /// 通过uuid查询任务
    /// </summary>
    /// <param name="uuid"></param>
    /// <returns></returns>
    public ProgramImportFromDeviceTask FindTask(string uuid)
    {
        // Reads without the lock, matches on TaskId and returns null when there is no match.
        return _allTasks.FirstOrDefault(x => x.TaskId == uuid);
    }
}
