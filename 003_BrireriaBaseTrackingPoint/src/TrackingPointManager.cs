/*
 * Queues analytics tracking events from the express client onto one background consumer thread, so
 * callers never wait for the tracking service. A lazily created singleton owns a
 * BlockingCollection of actions, a CancellationTokenSource and the consumer thread. The public
 * Try* and Track*Async methods build or adjust a properties object on the caller's thread.
 * EnqueueTask then wraps a call to the current service in an action, which the consumer runs later
 * in queue order. EnqueueTask, RestartQueue and Dispose share _queueLock, and a completed queue
 * can be rebuilt until Dispose marks the manager as finished, after which new events are logged
 * and dropped.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using Brireria.Base.Log;
using Brireria.Base.TrackingPoint.Helper;
using Brireria.Base.TrackingPoint.Models;
using Brireria.Base.TrackingPoint.Models.Enums;
using Brireria.Base.TrackingPoint.Models.Properties;
using Brireria.Base.TrackingPoint.Services;

namespace Brireria.Base.TrackingPoint
{
    /// <summary>
    /// 快递端埋点管理器（单例，提供线程安全的埋点实现）
    /// </summary>
    public class TrackingPointManager : IDisposable
    {
        /// <summary>
        /// Created on the first read of Instance and never reset, so after Dispose the getter keeps
        /// returning the same disposed object.
        /// </summary>
        private static TrackingPointManager? _instance;
        /// <summary>
        /// Guards only the first creation of _instance in the Instance getter.
        /// </summary>
        private static readonly object _lock = new object();

        /// <summary>
        /// Each queued action reads this field when it runs on the consumer thread, not when it is
        /// queued. A SetService call therefore also redirects events already waiting in the queue,
        /// and a null value makes those actions do nothing.
        /// </summary>
        private ITrackingPointServices? _service; // 支持动态设置
        /// <summary>
        /// RestartQueue replaces this field. Each consumer thread keeps the queue it saw at start,
        /// so for a while the field and a running thread's queue can be different objects.
        /// </summary>
        private BlockingCollection<Action> _taskQueue;
        private Thread? _consumerThread;
        /// <summary>
        /// Cancelling this source ends the consumer loop. RestartQueue replaces it together with
        /// the queue and thread.
        /// </summary>
        private CancellationTokenSource? _cancellationTokenSource;
        /// <summary>
        /// EnqueueTask, RestartQueue and Dispose take this lock so that swapping or disposing the
        /// queue never overlaps an Add. EnqueueTask calls RestartQueue while holding it, which
        /// works because Monitor locks are re-entrant on the same thread.
        /// </summary>
        private readonly object _queueLock = new object(); // 用于保护队列访问的锁
        /// <summary>
        /// Set at the end of Dispose(bool). EnqueueTask and RestartQueue check it to refuse further
        /// work.
        /// </summary>
        private bool _disposed = false; // 跟踪是否已释放

        /// <summary>
        /// 获取 TrackingPointManager 实例（单例模式，线程安全）
        /// </summary>
        public static TrackingPointManager Instance
        {
            get
            {
                // Double-checked locking: the outer check skips the lock once the instance exists.
                // The inner check stops two threads that both saw null from creating two
                // instances, each with its own consumer thread.
                if (_instance == null)
                {
                    lock (_lock)
                    {
                        if (_instance == null)
                        {
                            _instance = new TrackingPointManager();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// 私有构造函数，初始化任务队列和消费线程
        /// </summary>
        private TrackingPointManager()
        {
            // Default implementation, used until SetService replaces it.
            _service = new TrackingPointServices(); // 默认服务，可动态替换

            // 初始化线程和队列
            _taskQueue = new BlockingCollection<Action>();
            _cancellationTokenSource = new CancellationTokenSource();
            // The thread is a background thread, so an unfinished consumer does not keep the
            // process alive at exit. The queue and token must be assigned before Start because
            // ConsumerThreadProc reads them once on entry.
            _consumerThread = new Thread(ConsumerThreadProc)
            {
                Name = "TrackingPointConsumer",
                IsBackground = true
            };
            _consumerThread.Start();
        }

        /// <summary>
        /// 设置埋点服务实现（用于动态注入）
        /// </summary>
        /// <param name="service">埋点服务实现</param>
        public void SetService(ITrackingPointServices service)
        {
            // Null is rejected here. Queued actions still tolerate a null service through the
            // null-conditional call.
            if (service == null)
                throw new ArgumentNullException(nameof(service));
            _service = service;
        }

        /// <summary>
        /// 队列消费线程
        /// </summary>
        private void ConsumerThreadProc()
        {
            // The outer try catches anything thrown outside the per-task handling, and the finally
            // logs the stop on every exit path.
            try
            {
                NLogHelper.LogInfo(LogModuleType.Analytics, "埋点消费者线程已启动");

                // Copying the fields into locals once means this thread keeps its own queue and
                // token, even after RestartQueue replaces the fields for a new thread.
                var cancellationToken = _cancellationTokenSource?.Token ?? CancellationToken.None;
                var taskQueue = _taskQueue;

                // A token from a real source never equals CancellationToken.None, so this branch
                // runs only when the source field was null at startup.
                if (taskQueue == null || cancellationToken == CancellationToken.None)
                {
                    NLogHelper.LogError(LogModuleType.Analytics, "埋点消费者线程启动失败：队列或取消令牌为空");
                    // Returning ends the thread without consuming anything. If RestartQueue is
                    // called later, it sees the dead thread and rebuilds.
                    return;
                }

                // Runs until RestartQueue or Dispose cancels the captured token.
                while (!cancellationToken.IsCancellationRequested)
                {
                    try
                    {
                        // Blocks with no timeout until an action arrives or the token is
                        // cancelled; cancellation surfaces as OperationCanceledException, not as a
                        // false return. After CompleteAdding on an empty queue it returns false
                        // without blocking, and the loop then checks the token again.
                        if (taskQueue.TryTake(out var task, Timeout.Infinite, cancellationToken))
                        {
                            // Actions run one at a time in queue order on this thread, so a slow
                            // Track call delays every later event.
                            task.Invoke();
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        // Cancellation is the normal stop signal, so it leaves the loop instead of
                        // being logged as an error.
                        NLogHelper.LogInfo(LogModuleType.Analytics, "埋点任务正常取消，退出循环");
                        break;
                    }
                    catch (Exception ex)
                    {
                        // Any other exception from a single action is logged and the loop moves on
                        // to the next action, so one failing Track call does not end the thread.
                        NLogHelper.LogError(LogModuleType.Analytics, "埋点任务执行异常", ex);
                    }
                }
            }
            catch (Exception ex)
            {
                NLogHelper.LogError(LogModuleType.Analytics, "埋点消费者线程异常", ex);
            }
            finally
            {
                NLogHelper.LogInfo(LogModuleType.Analytics, "埋点消费者线程已停止");
            }
        }

        /// <summary>
        /// 重新启动队列（如果队列已关闭）
        /// </summary>
        private void RestartQueue()
        {
            // Holding _queueLock keeps EnqueueTask from adding to a queue while it is being
            // swapped out.
            lock (_queueLock)
            {
                // Disposal is final: once it has happened, RestartQueue does not rebuild.
                if (_disposed)
                {
                    NLogHelper.LogWarn(LogModuleType.Analytics, "TrackingPointManager已释放，无法重启队列");
                    return;
                }

                // Restarts only if adding was completed or the consumer thread is missing or has
                // ended. A live thread on an open queue means there is nothing to do.
                if (_taskQueue != null && !_taskQueue.IsAddingCompleted && _consumerThread != null && _consumerThread.IsAlive)
                {
                    return; // 队列和线程都正常，无需重启
                }

                NLogHelper.LogInfo(LogModuleType.Analytics, "开始重新启动埋点队列和消费者线程");

                try
                {
                    // 停止旧的线程和队列
                    if (_cancellationTokenSource != null && !_cancellationTokenSource.Token.IsCancellationRequested)
                    {
                        // Cancelling the old token makes the old consumer leave its loop so that
                        // it can be joined.
                        _cancellationTokenSource.Cancel();
                    }

                    if (_consumerThread != null && _consumerThread.IsAlive)
                    {
                        // Waits at most two seconds. If the old thread is still inside an action,
                        // it is not stopped, and the code continues regardless.
                        _consumerThread.Join(TimeSpan.FromSeconds(2));
                    }

                    // Actions still in the old queue are not moved to the new one; the replacement
                    // starts empty.
                    _taskQueue?.Dispose();
                    _cancellationTokenSource?.Dispose();

                    // 创建新的队列和线程
                    _taskQueue = new BlockingCollection<Action>();
                    // The new source and queue are assigned before the thread starts, because
                    // ConsumerThreadProc captures both on entry.
                    _cancellationTokenSource = new CancellationTokenSource();
                    _consumerThread = new Thread(ConsumerThreadProc)
                    {
                        Name = "TrackingPointConsumer",
                        IsBackground = true
                    };
                    _consumerThread.Start();

                    NLogHelper.LogInfo(LogModuleType.Analytics, "埋点队列和消费者线程重启成功");
                }
                catch (Exception ex)
                {
                    // EnqueueTask checks IsAddingCompleted again after calling this method and
                    // drops the event if the queue is still unusable.
                    NLogHelper.LogError(LogModuleType.Analytics, "重启埋点队列和消费者线程失败", ex);
                }
            }
        }

        /// <summary>
        /// 入队任务
        /// </summary>
        /// <param name="action">埋点行为</param>
        private void EnqueueTask(Action action)
        {
            // Checked before taking the lock so that calls after Dispose return quickly; the
            // action is only logged, never run.
            if (_disposed)
            {
                NLogHelper.LogWarn(LogModuleType.Analytics, "TrackingPointManager已释放，无法添加新任务");
                return;
            }

            lock (_queueLock)
            {
                // A missing or completed queue triggers RestartQueue. This check does not look at
                // whether the consumer thread is alive; RestartQueue does.
                if (_taskQueue == null || _taskQueue.IsAddingCompleted)
                {
                    NLogHelper.LogWarn(LogModuleType.Analytics, "埋点任务队列已关闭，尝试重新启动");
                    RestartQueue();
                }

                // Checked again because RestartQueue can return without rebuilding, for example
                // after disposal or when creating the new queue or thread throws.
                if (_taskQueue == null || _taskQueue.IsAddingCompleted)
                {
                    NLogHelper.LogError(LogModuleType.Analytics, "埋点任务队列重启失败，无法添加新任务");
                    return;
                }

                try
                {
                    // Add on this unbounded BlockingCollection does not block, but it throws
                    // InvalidOperationException if adding has been completed.
                    _taskQueue.Add(action);
                }
                catch (InvalidOperationException ex)
                {
                    NLogHelper.LogError(LogModuleType.Analytics, "添加任务时队列已关闭，尝试重新启动并重试", ex);
                    // Only one restart and one retry are attempted. If the retry also fails, the
                    // event is logged and dropped.
                    RestartQueue();
                    if (_taskQueue != null && !_taskQueue.IsAddingCompleted)
                    {
                        try
                        {
                            _taskQueue.Add(action);
                            NLogHelper.LogInfo(LogModuleType.Analytics, "任务添加成功（重启后重试）");
                        }
                        catch (Exception retryEx)
                        {
                            NLogHelper.LogError(LogModuleType.Analytics, "重启后重试添加任务仍然失败", retryEx);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 安全埋点执行，吞掉异常，避免影响业务
        /// </summary>
        /// <param name="trackName">埋点事件名</param>
        /// <param name="action">埋点执行委托</param>
        private void SafeTrack(string trackName, Action action)
        {
            // The Try* methods use this wrapper so that exceptions from the caller's builder, the
            // operation-type conversion or EnqueueTask itself are logged and never reach the
            // calling business code.
            try
            {
                action();
            }
            catch (Exception ex)
            {
                NLogHelper.LogError(LogModuleType.Analytics, $"埋点异常（已忽略）：{trackName}", ex);
            }
        }

        /// <summary>
        /// 埋点：启动快递端时（异步，线程安全）
        /// </summary>
        public void TryTrackStart(Func<ExpressStartProperties> buildProperties)
        {
            // buildProperties runs synchronously on the calling thread inside SafeTrack. Only the
            // finished object is captured by the queued action, so the service call happens later
            // on the consumer thread.
            SafeTrack("pjlpc_start", () =>
            {
                var properties = buildProperties();
                EnqueueTask(() =>
                {
                    _service?.Track(TrackingEventName.pjlpc_start, properties);
                });
            });
        }

        /// <summary>
        /// 埋点：快递端主页快捷入口页面点击（异步，线程安全）
        /// </summary>
        public void TryTrackHomeTabClick(HomeTabClickOperationType operationType, int allCount, int onlineCount, int offlineCount)
        {
            SafeTrack("pjlpc_home_tab_click", () =>
            {
                // Unlike the other Try* methods, this one gets its properties from
                // TrackingPointBuilder using the counts passed in, so there is no caller-supplied
                // builder.
                var properties = TrackingPointBuilder.BuildHomeTabClickProperties(operationType, allCount, onlineCount, offlineCount);
                EnqueueTask(() =>
                {
                    _service?.Track(TrackingEventName.pjlpc_home_tab_click, properties);
                });
            });
        }

        /// <summary>
        /// 埋点：连接端子（异步，线程安全）
        /// </summary>
        public void TryTrackConnectTerminal(ConnectTerminalOperationType operationType, Func<ConnectTerminalProperties> buildProperties)
        {
            SafeTrack("pjlpc_connect_terminal", () =>
            {
                var properties = buildProperties();
                // The operation type is written into the object returned by the builder before
                // queuing, overwriting any OperationTypeVar the builder set.
                properties.OperationTypeVar = OperationTypeConverter.ToChineseString(operationType);
                EnqueueTask(() =>
                {
                    _service?.Track(TrackingEventName.pjlpc_connect_terminal, properties);
                });
            });
        }

        /// <summary>
        /// 埋点：终端控制（异步，线程安全）
        /// </summary>
        public void TryTrackTerminalControl(TerminalControlOperationType operationType, Func<TerminalControlProperties> buildProperties)
        {
            SafeTrack("pjlpc_terminal_control", () =>
            {
                var properties = buildProperties();
                properties.OperationTypeVar = OperationTypeConverter.ToChineseString(operationType);
                EnqueueTask(() =>
                {
                    _service?.Track(TrackingEventName.pjlpc_terminal_control, properties);
                });
            });
        }

        /// <summary>
        /// 埋点：发布（异步，线程安全）
        /// </summary>
        public void TryTrackPublish(PublishOperationType operationType, Func<PublishProperties> buildProperties)
        {
            SafeTrack("pjlpc_publish", () =>
            {
                var properties = buildProperties();
                // OperationTypeConverter maps the enum value to the string stored in
                // OperationTypeVar. The conversion runs inside SafeTrack, so a failure there drops
                // only this event.
                properties.OperationTypeVar = OperationTypeConverter.ToChineseString(operationType);
                EnqueueTask(() =>
                {
                    _service?.Track(TrackingEventName.pjlpc_publish, properties);
                });
            });
        }

        /// <summary>
        /// 埋点：超级节目（异步，线程安全）
        /// </summary>
        public void TryTrackSuperProgram(SuperProgramOperationType operationType, Func<SuperProgramProperties> buildProperties)
        {
            SafeTrack("pjlpc_super_program", () =>
            {
                var properties = buildProperties();
                properties.OperationTypeVar = OperationTypeConverter.ToChineseString(operationType);
                EnqueueTask(() =>
                {
                    _service?.Track(TrackingEventName.pjlpc_super_program, properties);
                });
            });
        }

        /// <summary>
        /// 埋点：节目管理（异步，线程安全）
        /// </summary>
        public void TryTrackProgramManagement(ProgramManagementOperationType operationType, Func<ProgramManagementProperties> buildProperties)
        {
            SafeTrack("pjlpc_program_management", () =>
            {
                var properties = buildProperties();
                // The event name passed to Track is fixed in each closure, so the string given to
                // SafeTrack serves only as the log label.
                properties.OperationTypeVar = OperationTypeConverter.ToChineseString(operationType);
                EnqueueTask(() =>
                {
                    _service?.Track(TrackingEventName.pjlpc_program_management, properties);
                });
            });
        }

        /// <summary>
        /// 埋点：设置（异步，线程安全）- 支持所有设置相关操作
        /// </summary>
        public void TryTrackSettings(SettingsOperationType operationType, Func<SettingsProperties> buildProperties)
        {
            SafeTrack("pjlpc_settings", () =>
            {
                var properties = buildProperties();
                properties.OperationTypeVar = OperationTypeConverter.ToChineseString(operationType);
                EnqueueTask(() =>
                {
                    _service?.Track(TrackingEventName.pjlpc_settings, properties);
                });
            });
        }

        /// <summary>
        /// 埋点：列屏（异步，线程安全）
        /// </summary>
        public void TryTrackDeviceTabClick(DeviceTabClickOperationType operationType, Func<DeviceTabClickProperties> buildProperties)
        {
            SafeTrack("pjlpc_device_tab_click", () =>
            {
                var properties = buildProperties();
                properties.OperationTypeVar = OperationTypeConverter.ToChineseString(operationType);
                EnqueueTask(() =>
                {
                    _service?.Track(TrackingEventName.pjlpc_device_tab_click, properties);
                });
            });
        }

        /// <summary>
        /// 埋点：连接列表（异步，线程安全）
        /// </summary>
        public void TryTrackConnectList(ConnectListOperationType operationType, Func<ConnectListProperties> buildProperties)
        {
            SafeTrack("pjlpc_connect_list", () =>
            {
                var properties = buildProperties();
                properties.OperationTypeVar = OperationTypeConverter.ToChineseString(operationType);
                EnqueueTask(() =>
                {
                    _service?.Track(TrackingEventName.pjlpc_connect_list, properties);
                });
            });
        }

        /// <summary>
        /// 埋点：屏组（异步，线程安全）
        /// </summary>
        public void TryTrackScreenGroup(ScreenGroupOperationType operationType, Func<ScreenGroupProperties> buildProperties)
        {
            SafeTrack("pjlpc_screengroup", () =>
            {
                var properties = buildProperties();
                properties.OperationTypeVar = OperationTypeConverter.ToChineseString(operationType);
                EnqueueTask(() =>
                {
                    _service?.Track(TrackingEventName.pjlpc_screengroup, properties);
                });
            });
        }

        /// <summary>
        /// 埋点：搜索（异步，线程安全）
        /// </summary>
        public void TryTrackSearch(SearchOperationType operationType, Func<SearchProperties> buildProperties)
        {
            SafeTrack("pjlpc_search", () =>
            {
                var properties = buildProperties();
                properties.OperationTypeVar = OperationTypeConverter.ToChineseString(operationType);
                EnqueueTask(() =>
                {
                    _service?.Track(TrackingEventName.pjlpc_search, properties);
                });
            });
        }

        /// <summary>
        /// 埋点：发布-媒体类型（异步，线程安全）
        /// </summary>
        public void TryTrackPublishMediaType(Func<PublishMediaTypeProperties> buildProperties)
        {
            // No operation type is applied here; the builder's object is queued exactly as
            // returned.
            SafeTrack("pjlpc_publish_mediatype", () =>
            {
                var properties = buildProperties();
                EnqueueTask(() =>
                {
                    _service?.Track(TrackingEventName.pjlpc_publish_mediatype, properties);
                });
            });
        }

        /// <summary>
        /// 埋点：媒体类型管理（异步，线程安全）
        /// </summary>
        public void TryTrackMediaTypeManager(MediaTypeManagerOperationType operationType, Func<MediaTypeManagerProperties> buildProperties)
        {
            SafeTrack("pjlpc_mediatype_manager", () =>
            {
                var properties = buildProperties();
                properties.OperationTypeVar = OperationTypeConverter.ToChineseString(operationType);
                EnqueueTask(() =>
                {
                    _service?.Track(TrackingEventName.pjlpc_mediatype_manager, properties);
                });
            });
        }

        /// <summary>
        /// 埋点：任务中心（异步，线程安全）
        /// </summary>
        public void TryTrackTaskCentre(TaskCentreOperationType operationType, Func<TaskCentreProperties> buildProperties)
        {
            SafeTrack("pjlpc_task_centre", () =>
            {
                var properties = buildProperties();
                // Events are queued in the order callers invoke these methods, and the single
                // consumer keeps that order when calling the service.
                properties.OperationTypeVar = OperationTypeConverter.ToChineseString(operationType);
                EnqueueTask(() =>
                {
                    _service?.Track(TrackingEventName.pjlpc_task_centre, properties);
                });
            });
        }

        /// <summary>
        /// 兼容旧方法：上传“启动快递端”埋点（异步，线程安全）
        /// </summary>
        public void TrackStartAsync(ExpressStartProperties properties)
        {
            // The caller's object is captured as it is and sent later; no builder or operation
            // type is involved.
            EnqueueTask(() =>
            {
                _service?.Track(TrackingEventName.pjlpc_start, properties);
            });
        }

        /// <summary>
        /// 兼容旧方法：快递端主页快捷入口页面点击埋点（异步，线程安全）
        /// </summary>
        public void TrackHomeTabClickAsync(HomeTabClickOperationType operationType, int allCount, int onlineCount, int offlineCount)
        {
            // The properties are built on the calling thread before queuing, with no SafeTrack
            // guard around the builder.
            var properties = TrackingPointBuilder.BuildHomeTabClickProperties(operationType, allCount, onlineCount, offlineCount);
            EnqueueTask(() =>
            {
                _service?.Track(TrackingEventName.pjlpc_home_tab_click, properties);
            });
        }

        /// <summary>
        /// 兼容旧方法：连接端子埋点（异步，线程安全）
        /// </summary>
        public void TrackConnectTerminalAsync(ConnectTerminalOperationType operationType, ConnectTerminalProperties properties)
        {
            // These legacy methods skip SafeTrack, so an exception while preparing the event
            // propagates to the caller; a null properties argument throws here, for example.
            // Exceptions inside Track still only reach the consumer thread's log.
            properties.OperationTypeVar = OperationTypeConverter.ToChineseString(operationType);
            EnqueueTask(() =>
            {
                _service?.Track(TrackingEventName.pjlpc_connect_terminal, properties);
            });
        }

        /// <summary>
        /// 兼容旧方法：终端控制埋点（异步，线程安全）
        /// </summary>
        public void TrackTerminalControlAsync(TerminalControlOperationType operationType, TerminalControlProperties properties)
        {
            properties.OperationTypeVar = OperationTypeConverter.ToChineseString(operationType);
            EnqueueTask(() =>
            {
                _service?.Track(TrackingEventName.pjlpc_terminal_control, properties);
            });
        }

        /// <summary>
        /// 兼容旧方法：发布埋点（异步，线程安全）
        /// </summary>
        public void TrackPublishAsync(PublishOperationType operationType, PublishProperties properties)
        {
            properties.OperationTypeVar = OperationTypeConverter.ToChineseString(operationType);
            EnqueueTask(() =>
            {
                _service?.Track(TrackingEventName.pjlpc_publish, properties);
            });
        }

        /// <summary>
        /// 兼容旧方法：超级节目埋点（异步，线程安全）
        /// </summary>
        public void TrackSuperProgramAsync(SuperProgramOperationType operationType, SuperProgramProperties properties)
        {
            properties.OperationTypeVar = OperationTypeConverter.ToChineseString(operationType);
            EnqueueTask(() =>
            {
                _service?.Track(TrackingEventName.pjlpc_super_program, properties);
            });
        }

        /// <summary>
        /// 兼容旧方法：节目管理埋点（异步，线程安全）
        /// </summary>
        public void TrackProgramManagementAsync(ProgramManagementOperationType operationType, ProgramManagementProperties properties)
        {
            properties.OperationTypeVar = OperationTypeConverter.ToChineseString(operationType);
            EnqueueTask(() =>
            {
                _service?.Track(TrackingEventName.pjlpc_program_management, properties);
            });
        }

        /// <summary>
        /// 兼容旧方法：设置埋点（异步，线程安全）
        /// </summary>
        public void TrackSettingsAsync(SettingsOperationType operationType, SettingsProperties properties)
        {
            properties.OperationTypeVar = OperationTypeConverter.ToChineseString(operationType);
            EnqueueTask(() =>
            {
                _service?.Track(TrackingEventName.pjlpc_settings, properties);
            });
        }

        /// <summary>
        /// 兼容旧方法：列屏埋点（异步，线程安全）
        /// </summary>
        public void TrackDeviceTabClickAsync(DeviceTabClickOperationType operationType, DeviceTabClickProperties properties)
        {
            properties.OperationTypeVar = OperationTypeConverter.ToChineseString(operationType);
            EnqueueTask(() =>
            {
                _service?.Track(TrackingEventName.pjlpc_device_tab_click, properties);
            });
        }

        /// <summary>
        /// 兼容旧方法：连接列表埋点（异步，线程安全）
        /// </summary>
        public void TrackConnectListAsync(ConnectListOperationType operationType, ConnectListProperties properties)
        {
            properties.OperationTypeVar = OperationTypeConverter.ToChineseString(operationType);
            EnqueueTask(() =>
            {
                _service?.Track(TrackingEventName.pjlpc_connect_list, properties);
            });
        }

        /// <summary>
        /// 兼容旧方法：任务中心埋点（异步，线程安全）
        /// </summary>
        public void TrackTaskCentreAsync(TaskCentreOperationType operationType, TaskCentreProperties properties)
        {
            properties.OperationTypeVar = OperationTypeConverter.ToChineseString(operationType);
            EnqueueTask(() =>
            {
                _service?.Track(TrackingEventName.pjlpc_task_centre, properties);
            });
        }

        /// <summary>
        /// 埋点：云平台登录成功后（异步，线程安全）
        /// </summary>
        public void TrackCloudLoginSuccessAsync(CloudLoginServiceType operationType, BaseTrackingProperties properties)
        {
            // Also outside SafeTrack. The login service type goes through the same converter as
            // the operation enums.
            properties.OperationTypeVar = OperationTypeConverter.ToChineseString(operationType);
            EnqueueTask(() =>
            {
                _service?.Track(TrackingEventName.pjlpc_login, properties);
            });
        }

        /// <summary>
        /// 埋点：云平台创作成功（异步，支持结果校验，线程安全）
        /// </summary>
        public void TrackAiCreationAsync(string operationTypeVar, Func<CloudAiCreationProperties?> buildProperties)
        {
            SafeTrack("pjlpc_ai_creation", () =>
            {
                // A null result from the builder means the event is skipped and logged as a
                // warning instead of being queued.
                var properties = buildProperties();
                if (properties == null)
                {
                    NLogHelper.LogWarn(LogModuleType.Analytics,
                        $"跳过 pjlpc_ai_creation：program_name 为空，operation_type_var={operationTypeVar}");
                    return;
                }
                // Here the operation type arrives already as a string and is stored unchanged.
                properties.OperationTypeVar = operationTypeVar;
                EnqueueTask(() =>
                {
                    _service?.Track(TrackingEventName.pjlpc_ai_creation, properties);
                });
            });
        }

        /// <summary>
        /// 埋点：云平台创作成功（兼容旧枚举入参）
        /// </summary>
        public void TrackAiCreationAsync(CloudLoginServiceType operationType, Func<CloudAiCreationProperties?> buildProperties)
        {
            // Converts the enum to its string form and delegates, so both overloads share the null
            // check and the SafeTrack guard.
            TrackAiCreationAsync(OperationTypeConverter.ToChineseString(operationType), buildProperties);
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            // Calls the virtual overload with disposing set to true and tells the GC not to run a
            // finalizer for this object.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// 释放资源的受保护方法
        /// </summary>
        /// <param name="disposing">是否正在释放托管资源</param>
        protected virtual void Dispose(bool disposing)
        {
            // A second Dispose call returns here without touching the already disposed queue or
            // token.
            if (_disposed)
                return;

            if (disposing)
            {
                // 释放托管资源
                lock (_queueLock)
                {
                    try
                    {
                        // 标记队列为已完成，这样消费者线程可以退出
                        if (_taskQueue != null && !_taskQueue.IsAddingCompleted)
                        {
                            // After CompleteAdding, further Add calls throw, so no new events are
                            // accepted from this point.
                            _taskQueue.CompleteAdding();
                        }

                        // 取消操作
                        if (_cancellationTokenSource != null && !_cancellationTokenSource.Token.IsCancellationRequested)
                        {
                            // The consumer watches the token, not the completed state, so
                            // cancelling is what ends its loop.
                            _cancellationTokenSource.Cancel();
                        }

                        // 等待消费者线程结束（最多等待5秒）
                        if (_consumerThread != null && _consumerThread.IsAlive)
                        {
                            // Joins for at most five seconds. The thread is a background thread,
                            // so one still running afterwards does not block process exit.
                            _consumerThread.Join(TimeSpan.FromSeconds(5));
                        }

                        // 释放队列和取消令牌
                        _taskQueue?.Dispose();
                        _cancellationTokenSource?.Dispose();

                        NLogHelper.LogInfo(LogModuleType.Analytics, "TrackingPointManager已释放");
                    }
                    catch (Exception ex)
                    {
                        NLogHelper.LogError(LogModuleType.Analytics, "释放TrackingPointManager时发生异常", ex);
                    }
                }
            }

            // Set even when disposing is false or an exception was logged, so later EnqueueTask
            // and RestartQueue calls are refused either way.
            _disposed = true;
        }
    }
}
