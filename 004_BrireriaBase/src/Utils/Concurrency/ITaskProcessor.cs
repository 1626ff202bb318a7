/*
 * Defines a pool contract that queues async delegates by TaskPriority and runs them between Start
 * and StopAsync, with ProcessorState tracking that lifecycle. Each Enqueue returns a Guid, which
 * is the handle TryCancel takes and the id the completion events carry.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Brireria.Base.Utils.Concurrency
{
    /// <summary>
    /// 线程池
    /// </summary>
    public interface ITaskProcessor : IDisposable
    {
        // 状态查询
        ProcessorState State { get; }
        int QueuedCount { get; }
        int RunningCount { get; }

        // 生命周期管理
        void Start();
        Task StopAsync(bool waitForCompletion = true);

        // 任务提交 - 支持优先级重载
        Guid Enqueue(Func<Task> action, TaskPriority priority = TaskPriority.Normal);
        Guid Enqueue(Func<CancellationToken, Task> action, 
                    TaskPriority priority = TaskPriority.Normal,
                    CancellationToken cancellationToken = default);
        /// <summary>
        /// This is the awaitable counterpart of the token overload and returns the Guid as a Task.
        /// </summary>
        Task<Guid> EnqueueAsync(Func<CancellationToken, Task> action,
                               TaskPriority priority = TaskPriority.Normal,
                               CancellationToken cancellationToken = default);
        /// <summary>
        /// state is passed to the delegate when it runs, as the example's string shows.
        /// </summary>
        Guid Enqueue<T>(Func<T, Task> action, T state, TaskPriority priority = TaskPriority.Normal);

        // 任务取消
        bool TryCancel(Guid taskId);

        // 事件触发
        event EventHandler<TaskCompletedEventArgs>? TaskCompleted;
        event EventHandler<TaskFailedEventArgs>? TaskFailed;
    }

    /// <summary>
    /// 处理器状态枚举
    /// </summary>
    public enum ProcessorState
    {
        Idle,       // 空闲
        Running,    // 运行中
        Stopping,   // 正在停止
        Stopped     // 已停止
    }

    /// <summary>
    /// 任务优先级
    /// </summary>
    public enum TaskPriority
    {
        /// <summary>
        /// Low is 0 and High is 2, so a higher number means a higher priority.
        /// </summary>
        Low = 0,
        Normal = 1,
        High = 2
    }
}
