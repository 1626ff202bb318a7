/*
 * Runs asynchronous delegates through three priority queues, with at most WorkerCount of them
 * running at once. Each enqueue registers an item in a shared store, writes it to the channel for
 * its priority and releases a signal semaphore. A single dispatcher loop, started by Start, waits
 * for that signal and for a free concurrency slot, takes the highest-priority item and runs it on
 * the thread pool through ExecuteTaskAsync, which frees the slot and removes the item when done.
 * Enqueueing only works while Running. StopAsync completes the channels and then either drains
 * them or cancels and drops everything, ending in Stopped, from which Start may run again.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Brireria.Base.Log;

namespace Brireria.Base.Utils.Concurrency
{
    /// <summary>
    /// Priority-based asynchronous task scheduler with bounded concurrency.
    /// </summary>
    public class TaskProcessor : ITaskProcessor
    {
        /// <summary>
        /// One channel per priority index 0..2; TryDequeueWithPriority reads index 2 first and
        /// index 0 last.
        /// </summary>
        private const int PriorityCount = 3;

        private readonly TaskProcessorOptions _options;
        private readonly string _processorName;
        private readonly object _stateLock = new object();
        /// <summary>
        /// Holds every item from CreateTaskItem until RemoveAndDispose, both queued and running, so
        /// TryCancel and CancelAllStoredTasks can reach an item in either phase.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, TaskItem> _taskStore;

        /// <summary>
        /// Indexed by the integer value of TaskPriority, as checked by GetPriorityIndex.
        /// </summary>
        private Channel<TaskItem>[] _priorityChannels;
        /// <summary>
        /// Counts wake-ups for the dispatcher: one per successful enqueue plus extra releases from
        /// TryCancel and StopAsync, so the count can exceed the number of queued items.
        /// </summary>
        private SemaphoreSlim _itemSignal;
        /// <summary>
        /// Holds WorkerCount slots; the dispatcher takes one before each dispatch and
        /// ExecuteTaskAsync gives it back.
        /// </summary>
        private SemaphoreSlim _concurrencySemaphore;
        private CancellationTokenSource _globalCts;
        private Task _dispatcherTask;
        /// <summary>
        /// Completed once a stop reaches Stopped, so concurrent StopAsync callers all return only
        /// after the transition.
        /// </summary>
        private TaskCompletionSource _stopTcs;

        private int _runningCount;
        private int _queuedCount;
        /// <summary>
        /// 0 or 1, swapped atomically by Dispose so disposal runs once.
        /// </summary>
        private int _disposed;
        private ProcessorState _state;

        /// <summary>
        /// State of the task processor.
        /// </summary>
        public ProcessorState State => _state;

        /// <summary>
        /// Number of queued tasks.
        /// </summary>
        public int QueuedCount => Volatile.Read(ref _queuedCount);

        /// <summary>
        /// Number of running tasks.
        /// </summary>
        public int RunningCount => Volatile.Read(ref _runningCount);

        /// <summary>
        /// Occurs when a task completes successfully.
        /// </summary>
        public event EventHandler<TaskCompletedEventArgs> TaskCompleted;

        /// <summary>
        /// Occurs when a task fails, including cancellation.
        /// </summary>
        public event EventHandler<TaskFailedEventArgs> TaskFailed;

        /// <summary>
        /// Creates a task processor.
        /// </summary>
        public TaskProcessor(TaskProcessorOptions options = null, string processorName = "TaskProcessor")
        {
            // A null options argument falls back to defaults, which ValidateOptions still checks.
            _options = options ?? new TaskProcessorOptions();
            ValidateOptions(_options);

            _processorName = processorName;
            _taskStore = new ConcurrentDictionary<Guid, TaskItem>();
            // Channels are also built here so the array is never null, although CreateTaskItem
            // rejects enqueues until Start sets Running.
            _priorityChannels = CreatePriorityChannels();
            _stopTcs = CreateTaskCompletionSource();
            _state = ProcessorState.Idle;

            NLogHelper.LogInfo(
                LogModuleType.TaskProcessor,
                $"[{_processorName}] TaskProcessor created with WorkerCount={_options.WorkerCount}, BoundedCapacity={_options.BoundedCapacity}");
        }

        /// <summary>
        /// Starts the task processor.
        /// </summary>
        public void Start()
        {
            ObjectDisposedException.ThrowIf(_disposed == 1, this);

            lock (_stateLock)
            {
                // Only Idle or Stopped may start, so a processor can be restarted after a
                // completed StopAsync but not while stopping.
                if (_state != ProcessorState.Idle && _state != ProcessorState.Stopped)
                {
                    throw new InvalidOperationException($"TaskProcessor cannot be started from {_state} state.");
                }

                // Channels from a previous run have completed writers and accept no more items, so
                // every start gets fresh ones along with new semaphores, token source and stop
                // signal; the old instances are disposed first.
                _priorityChannels = CreatePriorityChannels();
                _itemSignal?.Dispose();
                _itemSignal = new SemaphoreSlim(0);
                _concurrencySemaphore?.Dispose();
                _concurrencySemaphore = new SemaphoreSlim(_options.WorkerCount, _options.WorkerCount);
                _globalCts?.Dispose();
                _globalCts = new CancellationTokenSource();
                _stopTcs = CreateTaskCompletionSource();

                // Resets the counter for the fresh empty channels; _taskStore is left as it is.
                Interlocked.Exchange(ref _queuedCount, 0);
                _state = ProcessorState.Running;

                NLogHelper.LogInfo(LogModuleType.TaskProcessor, $"[{_processorName}] TaskProcessor started with WorkerCount={_options.WorkerCount}");
                // The dispatcher runs on the thread pool and its task is kept so StopAsync can
                // await it.
                _dispatcherTask = Task.Run(() => DispatcherLoopAsync(_globalCts.Token));
            }
        }

        /// <summary>
        /// Stops the task processor.
        /// </summary>
        public async Task StopAsync(bool waitForCompletion = true)
        {
            Task taskToWait;
            CancellationTokenSource dispatcherCts;
            TaskCompletionSource stopTcs;

            lock (_stateLock)
            {
                if (_state == ProcessorState.Idle || _state == ProcessorState.Stopped)
                {
                    NLogHelper.LogInfo(LogModuleType.TaskProcessor, $"[{_processorName}] StopAsync called but state is {_state}, nothing to do");
                    return;
                }

                // Captured under the lock so this call awaits the stop signal of the current run
                // even if Start later replaces the field.
                stopTcs = _stopTcs;

                // A second caller during Stopping changes nothing and waits on the same dispatcher
                // task and stop signal as the first.
                if (_state == ProcessorState.Stopping)
                {
                    NLogHelper.LogInfo(LogModuleType.TaskProcessor, $"[{_processorName}] StopAsync called while already stopping, waiting for completion");
                    taskToWait = _dispatcherTask;
                    dispatcherCts = _globalCts;
                }
                else
                {
                    _state = ProcessorState.Stopping;
                    taskToWait = _dispatcherTask;
                    dispatcherCts = _globalCts;

                    NLogHelper.LogInfo(LogModuleType.TaskProcessor, $"[{_processorName}] TaskProcessor stopping... (waitForCompletion={waitForCompletion}, QueuedCount={QueuedCount}, RunningCount={RunningCount})");
                    // Completing the writers makes further writes fail while leaving queued items
                    // readable, which ChannelsDrained relies on to detect the end.
                    CompleteWriters();
                    // Wakes a dispatcher blocked on the signal so it can recheck ChannelsDrained
                    // even when nothing new is enqueued.
                    _itemSignal?.Release();

                    // Without waiting, the global token cancels the dispatcher's waits and the
                    // linked token of every running task, each stored item's own source is
                    // cancelled, and the items still in the channels are removed without a
                    // TaskFailed event.
                    if (!waitForCompletion)
                    {
                        dispatcherCts?.Cancel();
                        CancelAllStoredTasks();
                        DropQueuedTasks();
                    }
                }
            }

            // A further wake-up for the dispatcher in the non-waiting case, taken outside the
            // lock.
            if (_state == ProcessorState.Stopping && !waitForCompletion)
            {
                _itemSignal?.Release();
            }

            if (taskToWait != null)
            {
                try
                {
                    // The dispatcher ends once everything queued has been dispatched, or at once
                    // after cancellation; dispatched tasks may still be running.
                    await taskToWait.ConfigureAwait(false);
                }
                catch (OperationCanceledException ex)
                {
                    NLogHelper.LogInfo(LogModuleType.TaskProcessor, $"[{_processorName}] Dispatcher task canceled during stop: {ex.Message}");
                }
            }

            if (waitForCompletion)
            {
                // Dispatcher completion does not mean the work has finished, so a waiting stop
                // also polls until RunningCount reaches zero.
                await WaitForRunningTasksAsync().ConfigureAwait(false);
            }

            lock (_stateLock)
            {
                // Only the first caller to reach this point moves to Stopped and completes the
                // stop signal, and later callers find the state already changed. Resources are
                // disposed now only if no task is still running; otherwise the last finishing task
                // does it.
                if (_state == ProcessorState.Stopping)
                {
                    _state = ProcessorState.Stopped;
                    stopTcs.TrySetResult();
                    DisposeStoppedResourcesIfPossible();
                }
            }

            // Callers that arrived while stopping finish here once the first caller has set
            // Stopped.
            await stopTcs.Task.ConfigureAwait(false);
            NLogHelper.LogInfo(LogModuleType.TaskProcessor, $"[{_processorName}] TaskProcessor stopped");
        }

        /// <summary>
        /// Enqueues an action without a cancellation-aware lambda.
        /// </summary>
        public Guid Enqueue(Func<Task> action, TaskPriority priority = TaskPriority.Normal)
        {
            ArgumentNullException.ThrowIfNull(action);
            // Wraps the delegate to ignore the token it is given, so the work itself never sees
            // cancellation, though a queued item can still be skipped after TryCancel.
            return Enqueue(_ => action(), priority, CancellationToken.None);
        }

        /// <summary>
        /// Enqueues an action and returns its identifier.
        /// </summary>
        public Guid Enqueue(Func<CancellationToken, Task> action, TaskPriority priority = TaskPriority.Normal, CancellationToken cancellationToken = default)
        {
            ArgumentNullException.ThrowIfNull(action);

            // Puts the item in the store before writing so that TryCancel can find it as soon as
            // its id is returned; a failed write takes it out again.
            TaskItem item = CreateTaskItem(action, priority, cancellationToken);
            Channel<TaskItem> channel = _priorityChannels[GetPriorityIndex(priority)];

            // TryWrite does not wait in Wait mode, so a full bounded channel or one completed by
            // StopAsync makes this synchronous overload throw rather than block.
            if (!channel.Writer.TryWrite(item))
            {
                RemoveAndDispose(item);
                NLogHelper.LogError($"[{_processorName}] Failed to enqueue task {item.Id}. Channel is full or closed (capacity={_options.BoundedCapacity})");
                throw new InvalidOperationException("Failed to enqueue task. Channel is full or closed.");
            }

            // The counter goes up only after a successful write, and the signal follows it so the
            // dispatcher never wakes for an item that is not in a channel.
            IncrementQueuedCount();
            SignalItemAvailable();
            LogTaskChurn($"[{_processorName}] Task {item.Id} enqueued with priority {priority} (Queued: {QueuedCount}, Running: {RunningCount})");
            return item.Id;
        }

        /// <summary>
        /// Enqueues an action without blocking the caller, including bounded-channel backpressure.
        /// </summary>
        public async Task<Guid> EnqueueAsync(Func<CancellationToken, Task> action, TaskPriority priority = TaskPriority.Normal, CancellationToken cancellationToken = default)
        {
            ArgumentNullException.ThrowIfNull(action);

            TaskItem item = CreateTaskItem(action, priority, cancellationToken);
            Channel<TaskItem> channel = _priorityChannels[GetPriorityIndex(priority)];

            try
            {
                // With DropNewestWhenFull the new item is rejected when the channel is full;
                // otherwise WriteAsync waits for space and can end with a cancellation from the
                // caller's token or an exception when the channel has been completed.
                if (_options.DropNewestWhenFull)
                {
                    if (!channel.Writer.TryWrite(item))
                    {
                        throw new InvalidOperationException("Failed to enqueue task. Channel is full or closed.");
                    }
                }
                else
                {
                    await channel.Writer.WriteAsync(item, cancellationToken).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                NLogHelper.LogError(LogModuleType.TaskProcessor, $"[{_processorName}] EnqueueAsync failed for task {item.Id}", ex);
                // Any failure, including a wait cancelled by the caller, removes the item from the
                // store and disposes its source before the exception is rethrown.
                RemoveAndDispose(item);
                throw;
            }

            IncrementQueuedCount();
            SignalItemAvailable();
            LogTaskChurn($"[{_processorName}] Task {item.Id} enqueued with priority {priority} (Queued: {QueuedCount}, Running: {RunningCount})");
            return item.Id;
        }

        /// <summary>
        /// Enqueues an action that receives state.
        /// </summary>
        public Guid Enqueue<T>(Func<T, Task> action, T state, TaskPriority priority = TaskPriority.Normal)
        {
            ArgumentNullException.ThrowIfNull(action);
            // The state value is captured in the closure and passed on each run; the work gets no
            // cancellation token.
            return Enqueue(_ => action(state), priority, CancellationToken.None);
        }

        /// <summary>
        /// Attempts to cancel a queued task.
        /// </summary>
        public bool TryCancel(Guid taskId)
        {
            // Finds queued and running items alike; a queued one is skipped when dequeued, and a
            // running one sees its linked token cancelled. Returns true even if the item had
            // already been cancelled.
            if (_taskStore.TryGetValue(taskId, out var taskItem))
            {
                taskItem.CancellationTokenSource.Cancel();
                LogTaskChurn($"[{_processorName}] Task {taskId} cancellation requested");
                // Only wakes the dispatcher. The cancelled item stays in its channel until it is
                // dequeued in priority order; if no item is waiting, the extra signal makes one
                // loop pass that dequeues nothing and gives its slot back.
                SignalItemAvailable();
                return true;
            }

            NLogHelper.LogWarn(LogModuleType.TaskProcessor, $"[{_processorName}] TryCancel failed: Task {taskId} not found");
            return false;
        }

        private TaskItem CreateTaskItem(Func<CancellationToken, Task> action, TaskPriority priority, CancellationToken cancellationToken)
        {
            // Shared by every enqueue path, so none of them accept work unless the state is
            // Running.
            if (_state != ProcessorState.Running)
            {
                throw new InvalidOperationException("TaskProcessor is not running.");
            }

            var taskItem = new TaskItem(action, priority, cancellationToken);
            _taskStore[taskItem.Id] = taskItem;
            return taskItem;
        }

        private async Task DispatcherLoopAsync(CancellationToken cancellationToken)
        {
            NLogHelper.LogInfo(LogModuleType.TaskProcessor, $"[{_processorName}] DispatcherLoop started");

            try
            {
                while (true)
                {
                    SemaphoreSlim itemSignal = _itemSignal;
                    SemaphoreSlim semaphore = _concurrencySemaphore;

                    // The null check ends the loop once resources are disposed, and the drained
                    // check ends it after a stop once no items are left.
                    if (itemSignal == null || semaphore == null || ChannelsDrained())
                    {
                        break;
                    }

                    await itemSignal.WaitAsync(cancellationToken).ConfigureAwait(false);
                    // A stop releases the signal without adding an item, so the drained check is
                    // repeated after each wake-up.
                    if (ChannelsDrained())
                    {
                        break;
                    }

                    // A slot is taken before dequeuing, so at most WorkerCount items are
                    // dispatched and unfinished at once; with all slots busy the loop waits here
                    // while items stay queued.
                    await semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);

                    // A wake-up with no item, such as one from TryCancel or StopAsync, gives the
                    // slot back and loops.
                    if (!TryDequeueWithPriority(out var taskItem))
                    {
                        semaphore.Release();
                        continue;
                    }

                    if (taskItem.CancellationTokenSource.IsCancellationRequested)
                    {
                        CompleteCanceledQueuedTask(taskItem);
                        semaphore.Release();
                        continue;
                    }

                    // The increment happens before the task is queued, so RunningCount already
                    // includes this item when WaitForRunningTasksAsync checks it.
                    int currentRunning = Interlocked.Increment(ref _runningCount);
                    CancellationToken globalToken = _globalCts?.Token ?? CancellationToken.None;
                    // The semaphore instance is passed along so the slot goes back to the
                    // semaphore it came from even if Start later replaces the field; the task is
                    // not awaited, and ExecuteTaskAsync reports its own outcome.
                    _ = Task.Run(() => ExecuteTaskAsync(taskItem, semaphore, globalToken, currentRunning), CancellationToken.None);
                }
            }
            catch (OperationCanceledException ex)
            {
                NLogHelper.LogInfo(LogModuleType.TaskProcessor, $"[{_processorName}] DispatcherLoop cancelled: {ex.Message}");
            }
            catch (Exception ex)
            {
                NLogHelper.LogError($"[{_processorName}] DispatcherLoop encountered an error: {ex}");
            }

            NLogHelper.LogInfo(LogModuleType.TaskProcessor, $"[{_processorName}] DispatcherLoop ended");
        }

        private async Task ExecuteTaskAsync(TaskItem item, SemaphoreSlim semaphore, CancellationToken globalToken, int currentRunning)
        {
            LogTaskChurn($"[{_processorName}] Task {item.Id} started (Priority: {item.Priority}, Running: {currentRunning})");

            try
            {
                using CancellationTokenSource linkedCts =
                    CancellationTokenSource.CreateLinkedTokenSource(item.CancellationTokenSource.Token, globalToken);

                // Catches a cancellation that arrived between dequeue and start, reporting it
                // through TaskFailed without running the action.
                linkedCts.Token.ThrowIfCancellationRequested();
                await item.Action(linkedCts.Token).ConfigureAwait(false);

                LogTaskChurn($"[{_processorName}] Task {item.Id} completed successfully");
                RaiseTaskCompleted(new TaskCompletedEventArgs(item.Id));
            }
            catch (OperationCanceledException ex)
            {
                LogTaskChurn($"[{_processorName}] Task {item.Id} was cancelled");
                RaiseTaskFailed(new TaskFailedEventArgs(item.Id, ex));
            }
            catch (Exception ex)
            {
                NLogHelper.LogError($"[{_processorName}] Task {item.Id} failed: {ex.Message}");
                RaiseTaskFailed(new TaskFailedEventArgs(item.Id, ex));
            }
            finally
            {
                // Runs on every outcome, so the running count, the store entry and the concurrency
                // slot are always released exactly once per dispatched item.
                currentRunning = Interlocked.Decrement(ref _runningCount);
                RemoveAndDispose(item);
                semaphore.Release();
                LogTaskChurn($"[{_processorName}] Task {item.Id} finalized (Running: {currentRunning}, Queued: {QueuedCount})");
                // After a non-waiting stop the processor can be Stopped while tasks still run, so
                // the last task to finish disposes the shared resources.
                DisposeStoppedResourcesIfPossible();
            }
        }

        private bool TryDequeueWithPriority(out TaskItem taskItem)
        {
            // Strict priority: index 2 is read first, so a steady supply of higher-priority items
            // keeps lower channels waiting. Example: with one item at index 0 and two at index 2,
            // the next three dequeues take both index 2 items before the index 0 one.
            if (_priorityChannels[PriorityCount - 1].Reader.TryRead(out taskItem))
            {
                DecrementQueuedCount();
                LogTaskChurn($"[{_processorName}] Dequeued HIGH priority task {taskItem.Id}");
                return true;
            }

            if (_priorityChannels[1].Reader.TryRead(out taskItem))
            {
                DecrementQueuedCount();
                LogTaskChurn($"[{_processorName}] Dequeued NORMAL priority task {taskItem.Id}");
                return true;
            }

            if (_priorityChannels[0].Reader.TryRead(out taskItem))
            {
                DecrementQueuedCount();
                LogTaskChurn($"[{_processorName}] Dequeued LOW priority task {taskItem.Id}");
                return true;
            }

            taskItem = null;
            return false;
        }

        private void CompleteCanceledQueuedTask(TaskItem taskItem)
        {
            LogTaskChurn($"[{_processorName}] Task {taskItem.Id} skipped because it was cancelled before execution");
            RemoveAndDispose(taskItem);
            // Skipped items get the same TaskFailed notification as a task cancelled while
            // running, carrying a freshly created cancellation exception.
            RaiseTaskFailed(new TaskFailedEventArgs(taskItem.Id, new OperationCanceledException("Task was cancelled before execution.")));
        }

        private void CompleteWriters()
        {
            foreach (Channel<TaskItem> channel in _priorityChannels)
            {
                // TryComplete returns false instead of throwing when a channel is already
                // completed, so a repeated call does no harm.
                channel.Writer.TryComplete();
            }
        }

        private void CancelAllStoredTasks()
        {
            int cancelledCount = 0;
            // Values is a snapshot of the concurrent dictionary, so items finishing and being
            // removed during the loop do not break the iteration.
            foreach (TaskItem taskItem in _taskStore.Values)
            {
                if (!taskItem.CancellationTokenSource.IsCancellationRequested)
                {
                    try
                    {
                        taskItem.CancellationTokenSource.Cancel();
                        cancelledCount++;
                    }
                    catch (ObjectDisposedException)
                    {
                        // The task finished meanwhile and its source was already disposed.
                    }
                }
            }

            NLogHelper.LogInfo(LogModuleType.TaskProcessor, $"[{_processorName}] Cancelled {cancelledCount} pending tasks");
        }

        private void DropQueuedTasks()
        {
            int droppedCount = 0;
            foreach (Channel<TaskItem> channel in _priorityChannels)
            {
                // Writers are already completed when this runs, so each channel ends empty;
                // dropped items raise no TaskFailed event.
                while (channel.Reader.TryRead(out TaskItem taskItem))
                {
                    droppedCount++;
                    DecrementQueuedCount();
                    RemoveAndDispose(taskItem);
                }
            }

            NLogHelper.LogWarn(LogModuleType.TaskProcessor, $"[{_processorName}] Dropped {droppedCount} tasks from queue (waitForCompletion=false)");
        }

        private async Task WaitForRunningTasksAsync()
        {
            int waitCycles = 0;
            // Polls every 100 ms with no time limit, logging after every tenth cycle. Example:
            // after 30 polls with tasks still running, the log reports 3000 ms elapsed.
            while (RunningCount > 0)
            {
                await Task.Delay(100).ConfigureAwait(false);
                waitCycles++;

                if (waitCycles % 10 == 0)
                {
                    NLogHelper.LogInfo(LogModuleType.TaskProcessor, $"[{_processorName}] Waiting for {RunningCount} running tasks to complete... ({waitCycles * 100}ms elapsed)");
                }
            }
        }

        private bool ChannelsDrained()
        {
            // True only while stopping, with the counter at zero and every reader's Completion
            // done, which happens once the writer is completed and all items have been read.
            // Example: two items queued at stop leave three signals; the loop takes one item per
            // pass and breaks at the top check after the second is dequeued.
            return _state == ProcessorState.Stopping
                   && QueuedCount == 0
                   && _priorityChannels.All(channel => channel.Reader.Completion.IsCompleted);
        }

        private void SignalItemAvailable()
        {
            try
            {
                // Release may throw ObjectDisposedException once resources are disposed, and the
                // catch turns that into a debug log line.
                _itemSignal?.Release();
            }
            catch (ObjectDisposedException ex)
            {
                NLogHelper.LogDebug(LogModuleType.TaskProcessor, $"[{_processorName}] Signal ignored because processor is disposed: {ex.Message}");
            }
        }

        private void RemoveAndDispose(TaskItem taskItem)
        {
            // TryRemove makes removal and disposal happen once per item, even though a failed
            // enqueue, ExecuteTaskAsync, DropQueuedTasks and Dispose all call this.
            if (_taskStore.TryRemove(taskItem.Id, out _))
            {
                taskItem.CancellationTokenSource.Dispose();
            }
        }

        private void DisposeStoppedResourcesIfPossible()
        {
            // Called both at the end of StopAsync and when each task finishes; it does nothing
            // until the state is Stopped and no task is running, so shared objects are never
            // disposed under a running task.
            if (_state != ProcessorState.Stopped || RunningCount > 0)
            {
                return;
            }

            _globalCts?.Dispose();
            _globalCts = null;

            _concurrencySemaphore?.Dispose();
            _concurrencySemaphore = null;

            _itemSignal?.Dispose();
            _itemSignal = null;
        }

        private void RaiseTaskCompleted(TaskCompletedEventArgs args)
        {
            RaiseEvent(TaskCompleted, args, nameof(TaskCompleted));
        }

        private void RaiseTaskFailed(TaskFailedEventArgs args)
        {
            RaiseEvent(TaskFailed, args, nameof(TaskFailed));
        }

        private void RaiseEvent<TArgs>(EventHandler<TArgs> handlers, TArgs args, string eventName)
            where TArgs : EventArgs
        {
            if (handlers == null)
            {
                return;
            }

            // Each subscriber is called on its own, so one that throws is logged and neither stops
            // the rest nor escapes into the worker or dispatcher thread that raised the event. The
            // delegate passed in is a snapshot of the subscribers taken when the event is raised.
            foreach (EventHandler<TArgs> handler in handlers.GetInvocationList())
            {
                try
                {
                    handler(this, args);
                }
                catch (Exception ex)
                {
                    NLogHelper.LogError(LogModuleType.TaskProcessor, $"[{_processorName}] {eventName} subscriber failed", ex);
                }
            }
        }

        private void IncrementQueuedCount()
        {
            Interlocked.Increment(ref _queuedCount);
        }

        private void DecrementQueuedCount()
        {
            Interlocked.Decrement(ref _queuedCount);
        }

        private void LogTaskChurn(string message)
        {
            if (_options.LogTaskChurnAtInfoLevel)
            {
                NLogHelper.LogInfo(LogModuleType.TaskProcessor, message);
            }
            else
            {
                NLogHelper.LogDebug(LogModuleType.TaskProcessor, message);
            }
        }

        private Channel<TaskItem>[] CreatePriorityChannels()
        {
            var channels = new Channel<TaskItem>[PriorityCount];

            for (int i = 0; i < PriorityCount; i++)
            {
                // BoundedCapacity applies to each of the three channels, so the default of 1000
                // allows up to 3000 queued items in total; zero gives unbounded channels. Wait
                // mode lets WriteAsync wait for space and makes TryWrite return false when full.
                channels[i] = _options.BoundedCapacity > 0
                    ? Channel.CreateBounded<TaskItem>(new BoundedChannelOptions(_options.BoundedCapacity)
                    {
                        FullMode = BoundedChannelFullMode.Wait,
                        SingleReader = true,
                        SingleWriter = false
                    })
                    : Channel.CreateUnbounded<TaskItem>(new UnboundedChannelOptions
                    {
                        SingleReader = true,
                        SingleWriter = false
                    });
            }

            return channels;
        }

        private static TaskCompletionSource CreateTaskCompletionSource()
        {
            // Continuations of the stop signal run asynchronously, so StopAsync callers awaiting
            // it do not resume inline while TrySetResult runs under _stateLock.
            return new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        }

        private static int GetPriorityIndex(TaskPriority priority)
        {
            // Example: a TaskPriority cast from 3, or from any negative value, throws instead of
            // indexing past the array.
            int index = (int)priority;
            if (index < 0 || index >= PriorityCount)
            {
                throw new ArgumentOutOfRangeException(nameof(priority), priority, "Unsupported task priority.");
            }

            return index;
        }

        private static void ValidateOptions(TaskProcessorOptions options)
        {
            // WorkerCount becomes both the initial and the maximum count of the concurrency
            // semaphore, so at least one slot is required.
            if (options.WorkerCount <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(options), options.WorkerCount, "WorkerCount must be greater than zero.");
            }

            if (options.BoundedCapacity < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(options), options.BoundedCapacity, "BoundedCapacity cannot be negative.");
            }
        }

        /// <summary>
        /// Disposes the processor and releases resources.
        /// </summary>
        public void Dispose()
        {
            // The atomic swap makes a second Dispose return at once.
            if (Interlocked.Exchange(ref _disposed, 1) == 1)
            {
                return;
            }

            NLogHelper.LogInfo(LogModuleType.TaskProcessor, $"[{_processorName}] TaskProcessor disposing...");

            if (_state == ProcessorState.Running || _state == ProcessorState.Stopping)
            {
                // Blocks for at most five seconds; work that is still running after that keeps
                // going with a cancelled token.
                StopAsync(waitForCompletion: false).Wait(TimeSpan.FromSeconds(5));
            }

            // Sources are disposed only when nothing is running; otherwise they are cancelled
            // instead, since running tasks still use them through their linked tokens.
            if (RunningCount == 0)
            {
                foreach (TaskItem taskItem in _taskStore.Values.ToArray())
                {
                    RemoveAndDispose(taskItem);
                }

                _taskStore.Clear();
            }
            else
            {
                CancelAllStoredTasks();
            }

            // Disposes and clears the shared objects whatever the state, so a later Start throws
            // ObjectDisposedException and a later signal release is caught and logged.
            _globalCts?.Dispose();
            _globalCts = null;
            _concurrencySemaphore?.Dispose();
            _concurrencySemaphore = null;
            _itemSignal?.Dispose();
            _itemSignal = null;

            GC.SuppressFinalize(this);
            NLogHelper.LogInfo(LogModuleType.TaskProcessor, $"[{_processorName}] TaskProcessor disposed");
        }
    }
}
