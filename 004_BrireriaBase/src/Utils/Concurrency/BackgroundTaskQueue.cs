/*
 * A queue of background tasks: it wraps a TaskProcessor, starts it in the constructor, and logs
 * each TaskFailed report, with cancellations at info level and other failures at error level. A
 * lazily built shared Instance gives the whole process one queue. Enqueue passes work to the
 * processor after a disposed check. RunAsync gives the caller a result: a TaskCompletionSource is
 * completed by the worker, by cancellation of the caller's token or by cancellation of the shared
 * _shutdownCts, and the per-call resources are released once it settles. StopAsync(false) and
 * Dispose both cancel _shutdownCts, so unfinished RunAsync callers are cancelled.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Brireria.Base.Log;

namespace Brireria.Base.Utils.Concurrency
{
    /// <summary>
    /// 流水线任务处理器
    /// </summary>
    public sealed class BackgroundTaskQueue : IDisposable
    {
        /// <summary>
        /// Used by CreateDefaultOptions, so both the shared Instance and any queue built with null
        /// options get this many workers.
        /// </summary>
        private const int DefaultWorkerCount = 150;

        /// <summary>
        /// ExecutionAndPublication makes concurrent first reads of Instance run the factory once,
        /// so only one shared queue is built and started.
        /// </summary>
        private static readonly Lazy<BackgroundTaskQueue> DefaultQueue =
            new Lazy<BackgroundTaskQueue>(
                () => new BackgroundTaskQueue(CreateDefaultOptions(), "GlobalBackgroundTaskQueue"),
                LazyThreadSafetyMode.ExecutionAndPublication);

        private readonly TaskProcessor _processor;
        /// <summary>
        /// One source shared by every RunAsync call through its linked sources. Only
        /// StopAsync(false) and Dispose cancel it.
        /// </summary>
        private readonly CancellationTokenSource _shutdownCts = new CancellationTokenSource();
        /// <summary>
        /// Holds 0 until Dispose swaps in 1. It is an int rather than a bool so that
        /// Interlocked.Exchange can be used on it.
        /// </summary>
        private int _disposed;

        /// <summary>
        /// 默认共享队列，150 个通用工作线程。
        /// 首次访问时启动；如果希望应用启动时就立即创建工作线程，可调用 <see cref="StartDefault"/>。
        /// </summary>
        public static BackgroundTaskQueue Instance => DefaultQueue.Value;

        /// <summary>
        /// 构造任务队列并启动工作线程
        /// </summary>
        /// <param name="options">可选配置（工作线程数、是否限流等）</param>
        public BackgroundTaskQueue(TaskProcessorOptions? options = null, string queueName = "BackgroundTaskQueue")
        {
            // A null options argument falls back to the same settings as the shared queue.
            _processor = new TaskProcessor(options ?? CreateDefaultOptions(), queueName);
            // The handler is attached before Start is called.
            _processor.TaskFailed += (_, e) =>
            {
                // This also matches subclasses such as TaskCanceledException. Returning early
                // keeps cancellations out of the error log.
                if (e.Exception is OperationCanceledException)
                {
                    NLogHelper.LogInfo(LogModuleType.BackgroundTask, $"[{queueName}] Background task canceled TaskId={e.TaskId}: {e.Exception.Message}");
                    return;
                }

                NLogHelper.LogError(LogModuleType.BackgroundTask, $"[{queueName}] Background task failed TaskId={e.TaskId}", e.Exception);
            };
            _processor.Start();
        }

        /// <summary>
        /// 提前创建默认队列并启动 150 个工作线程。
        /// </summary>
        public static void StartDefault()
        {
            // Reading Instance runs the Lazy factory, whose constructor calls Start. The discard
            // only drops the reference.
            _ = Instance;
        }

        /// <summary>
        /// 关闭默认后台队列。
        /// </summary>
        public static Task StopDefaultAsync(bool waitForCompletion = true)
        {
            // Without this check, reading Value would build and start the shared queue just to
            // stop it. A queue that was never used just gets a completed Task.
            if (!DefaultQueue.IsValueCreated)
            {
                return Task.CompletedTask;
            }

            return DefaultQueue.Value.StopAsync(waitForCompletion);
        }

        /// <summary>
        /// 当前排队中的任务数
        /// </summary>
        public int QueuedCount => _processor.QueuedCount;

        /// <summary>
        /// 当前正在执行的工作线程数
        /// </summary>
        public int RunningCount => _processor.RunningCount;

        /// <summary>
        /// 入队任务
        /// </summary>
        /// <param name="action">要执行的异步操作</param>
        /// <param name="priority">优先级</param>
        /// <returns>任务唯一 ID</returns>
        public Guid Enqueue(Func<Task> action, TaskPriority priority = TaskPriority.Normal)
        {
            ThrowIfDisposed();
            return _processor.Enqueue(action, priority);
        }

        /// <summary>
        /// 入队任务（支持外部取消）
        /// </summary>
        /// <param name="action">接收 CancellationToken 的异步操作</param>
        /// <param name="priority">优先级</param>
        /// <param name="cancellationToken">外部取消令牌</param>
        /// <returns>任务唯一 ID</returns>
        public Guid Enqueue(Func<CancellationToken, Task> action, TaskPriority priority = TaskPriority.Normal, CancellationToken cancellationToken = default)
        {
            ThrowIfDisposed();
            return _processor.Enqueue(action, priority, cancellationToken);
        }

        /// <summary>
        /// 入队一个需要返回结果的任务。
        /// 适合同步开发风格的任务封装，await 后可以继续读取结果。
        /// </summary>
        /// <typeparam name="TResult">任务返回类型</typeparam>
        /// <param name="action">同步返回值任务</param>
        /// <param name="priority">优先级</param>
        /// <param name="cancellationToken">外部取消令牌</param>
        /// <returns>包含任务结果的 Task</returns>
        public Task<TResult> RunAsync<TResult>(Func<CancellationToken, TResult> action, TaskPriority priority = TaskPriority.Normal, CancellationToken cancellationToken = default)
        {
            // The check is needed here because the wrapping lambda below is never null. If the
            // action throws on the worker, the throw happens inside the try of the async
            // overload's lambda and faults the returned Task.
            ArgumentNullException.ThrowIfNull(action);

            return RunAsync(token => Task.FromResult(action(token)), priority, cancellationToken);
        }

        /// <summary>
        /// 入队一个需要返回结果的任务。
        /// 适合异步任务，await 后可以继续读取结果。
        /// </summary>
        /// <typeparam name="TResult">任务返回类型</typeparam>
        /// <param name="action">异步返回值任务</param>
        /// <param name="priority">优先级</param>
        /// <param name="cancellationToken">外部取消令牌</param>
        /// <returns>包含任务结果的 Task</returns>
        public Task<TResult> RunAsync<TResult>(Func<CancellationToken, Task<TResult>> action, TaskPriority priority = TaskPriority.Normal, CancellationToken cancellationToken = default)
        {
            ArgumentNullException.ThrowIfNull(action);
            ThrowIfDisposed();

            // 用完成源把“入队后的工作线程执行过程”转成调用方可 await 的 Task。
            var completionSource = new TaskCompletionSource<TResult>(TaskCreationOptions.RunContinuationsAsynchronously);
            CancellationTokenSource linkedCts;
            CancellationTokenRegistration registration;

            try
            {
                // 同时监听外部取消和队列关闭取消，任一触发都会终止该任务。
                linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _shutdownCts.Token);
            }
            catch (Exception ex)
            {
                NLogHelper.LogError(LogModuleType.BackgroundTask, "Failed to create background task cancellation token", ex);
                completionSource.TrySetException(ex);
                return completionSource.Task;
            }

            var linkedToken = linkedCts.Token;
            // Setting registration to default lets the catch below call Dispose even if Register
            // was never reached, because disposing a default registration does nothing.
            registration = default;

            try
            {
                // 调用方等待的 completionSource 会直接跟随取消状态转换。
                registration = linkedToken.Register(() => completionSource.TrySetCanceled(linkedToken));

                _processor.Enqueue(async token =>
                {
                    try
                    {
                        // 工作线程可能在开始执行前就发现任务已被取消。
                        token.ThrowIfCancellationRequested();

                        var result = await action(token).ConfigureAwait(false);
                        // The result, the cancel callback and the exception path all use Try*
                        // calls, so only the first one wins. For example, a result that arrives
                        // after cancellation is silently dropped.
                        completionSource.TrySetResult(result);
                    }
                    catch (OperationCanceledException ex) when (linkedToken.IsCancellationRequested)
                    {
                        NLogHelper.LogInfo(LogModuleType.BackgroundTask, $"Background task canceled: {ex.Message}");
                        completionSource.TrySetCanceled(linkedToken);
                        // 重新抛出取消异常，让内部统计/日志（TaskFailed 事件）也能记录这一次取消。
                        throw;
                    }
                    catch (Exception ex)
                    {
                        NLogHelper.LogError(LogModuleType.BackgroundTask, "Background task failed while producing result", ex);
                        completionSource.TrySetException(ex);
                        // 同样重新抛出，保持 TaskFailed 事件的触发语义。
                        throw;
                    }
                }, priority, linkedToken);
            }
            catch (Exception ex)
            {
                // 入队失败时没有工作线程可等待，直接向调用方暴露入队异常。
                NLogHelper.LogError(LogModuleType.BackgroundTask, "Failed to enqueue background result task", ex);
                // The registration is disposed before linkedCts, so the callback is detached
                // before its token's source goes away.
                registration.Dispose();
                linkedCts.Dispose();
                completionSource.TrySetException(ex);
                return completionSource.Task;
            }

            // 包装一层：等内部 completionSource 出结果后
            // 顺带 Dispose 掉 linkedCts 和 registration，
            // 避免每次 RunAsync 都泄漏这两个 IDisposable 对象。
            return WaitForCompletionAndCleanupAsync(completionSource.Task, registration, linkedCts);
        }

        /// <summary>
        /// 停止接收新任务并等待处理完成
        /// </summary>
        public Task StopAsync(bool waitForCompletion = true)
        {
            // With waitForCompletion true, _shutdownCts stays live, so in-flight RunAsync tasks
            // are not cancelled by the queue.
            if (!waitForCompletion)
            {
                // 强制取消正在执行的工作线程
                _shutdownCts.Cancel();
            }

            return _processor.StopAsync(waitForCompletion);
        }

        public void Dispose()
        {
            // Exchange returns the previous value, so only the first caller sees 0 and runs the
            // teardown. Later calls return at once.
            if (Interlocked.Exchange(ref _disposed, 1) == 1)
            {
                return;
            }

            // Cancelling first lets pending RunAsync callers finish as cancelled. The source is
            // disposed last because linked sources and the processor's work may still use its
            // token up to that point.
            _shutdownCts.Cancel();
            _processor.Dispose();
            _shutdownCts.Dispose();
        }

        private void ThrowIfDisposed()
        {
            ObjectDisposedException.ThrowIf(_disposed == 1, this);
        }

        private static async Task<TResult> WaitForCompletionAndCleanupAsync<TResult>(
            Task<TResult> task,
            CancellationTokenRegistration registration,
            CancellationTokenSource linkedCts)
        {
            try
            {
                // Awaiting passes through the same result, cancellation or exception that the
                // completion source ended with.
                return await task.ConfigureAwait(false);
            }
            finally
            {
                // 只释放本次为回调创建的资源，不能释放工作线程共享的 _shutdownCts。
                registration.Dispose();
                linkedCts.Dispose();
            }
        }

        private static TaskProcessorOptions CreateDefaultOptions()
        {
            return new TaskProcessorOptions
            {
                WorkerCount = DefaultWorkerCount,
                BoundedCapacity = 0,
                DropNewestWhenFull = false
            };
        }
    }
}
