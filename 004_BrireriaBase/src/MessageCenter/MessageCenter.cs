/*
 * Delivers published messages to the handlers subscribed under the same key, once per
 * subscription. Subscriptions sit in per-key lists guarded by one lock; Dispatch prunes collected
 * weak subscribers and takes a snapshot under the lock, then delivers outside it. Each
 * subscription chooses how its handler runs: on the publisher's thread, through UiDispatcher, on
 * the thread pool, or through its own queue read by one background task. Handler exceptions are
 * logged, not passed to the publisher. A subscription ends by Dispose, by Unsubscribe with the
 * same handler, or, in Weak mode, when its target is collected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Channels;
using System.Threading.Tasks;
using System.Windows.Threading;
using Brireria.Base.Log;

namespace Base.MessageCenter
{
    /// <summary>
    /// Process-wide publish/subscribe by message key.
    /// </summary>
    public class MessageCenter
    {
        private const int NormalPriority = 9; // DispatcherPriority.Normal

        /// <summary>
        /// Lazy creates the instance on first use of Instance, once even when threads race.
        /// </summary>
        private static readonly Lazy<MessageCenter> LazyInstance = new Lazy<MessageCenter>(() => new MessageCenter());

        /// <summary>
        /// Lists stay in the dictionary after their last subscription is removed, so an empty list
        /// is a normal state.
        /// </summary>
        private readonly Dictionary<string, List<Subscription>> _subscriptions = new Dictionary<string, List<Subscription>>();
        private readonly object _lock = new object();

        public static MessageCenter Instance => LazyInstance.Value;

        public IMessageSubscription Subscribe(string key, EventHandler<MessageEventArgs> handler)
        {
            // Registers with no UI marshalling, Normal priority and Default mode, so the handler
            // runs on the publisher's thread.
            return Add(key, handler, false, NormalPriority, MessageDispatchMode.Default);
        }

        public IMessageSubscription Subscribe(string key, EventHandler<MessageEventArgs> handler, bool runInUIThreadIfInvokedFromUIThread,
            DispatcherPriority dispatcherPriority = DispatcherPriority.Normal, MessageDispatchMode dispatchMode = MessageDispatchMode.Default)
        {
            // The UI flag only takes effect when Subscribe itself is called on the UI thread; see
            // Add.
            return Add(key, handler, runInUIThreadIfInvokedFromUIThread, (int)dispatcherPriority, dispatchMode);
        }

        public void Unsubscribe(string key, EventHandler<MessageEventArgs> handler)
        {
            // A null key or handler is ignored instead of throwing.
            if (key == null || handler == null)
            {
                return;
            }
            lock (_lock)
            {
                if (_subscriptions.TryGetValue(key, out var list))
                {
                    // Every subscription with this handler is removed, weak ones matched by method
                    // and live target.
                    list.RemoveAll(s => s.Matches(handler));
                }
            }
        }

        public void Publish(object sender, MessageEventArgs args)
        {
            Dispatch(sender, args, NormalPriority);
        }

        public void Publish(object sender, MessageEventArgs args, DispatcherPriority dispatcherPriority)
        {
            Dispatch(sender, args, (int)dispatcherPriority);
        }

        private IMessageSubscription Add(string key, EventHandler<MessageEventArgs> handler, bool runInUiThread, int priority, MessageDispatchMode mode)
        {
            // Whether this is the UI thread is checked once here, at subscribe time, not when
            // messages are delivered.
            var subscription = new Subscription(this, key, handler, runInUiThread && UiDispatcher.IsUiThread(), priority, mode);
            lock (_lock)
            {
                if (!_subscriptions.TryGetValue(key, out var list))
                {
                    list = new List<Subscription>();
                    _subscriptions[key] = list;
                }
                list.Add(subscription);
            }
            return subscription;
        }

        private void Remove(Subscription subscription)
        {
            lock (_lock)
            {
                if (_subscriptions.TryGetValue(subscription.Key, out var list))
                {
                    list.Remove(subscription);
                }
            }
        }

        private void Dispatch(object sender, MessageEventArgs args, int publishPriority)
        {
            // Messages with null args or a null key are dropped without delivery.
            if (args?.Key == null)
            {
                return;
            }
            Subscription[] targets;
            lock (_lock)
            {
                if (!_subscriptions.TryGetValue(args.Key, out var list))
                {
                    return;
                }
                // Collected weak subscribers are pruned only when their key is published.
                list.RemoveAll(s => !s.IsAlive);
                // Delivery uses this copy outside the lock, so handlers may subscribe or
                // unsubscribe during delivery; one removed meanwhile still gets this message.
                targets = list.ToArray();
            }
            foreach (var subscription in targets)
            {
                subscription.Deliver(sender, args, publishPriority);
            }
        }

        private sealed class Subscription : IMessageSubscription
        {
            private readonly MessageCenter _owner;
            private readonly EventHandler<MessageEventArgs> _handler;
            /// <summary>
            /// In Weak mode the delegate is not stored, only its target weakly and its method, so
            /// the subscriber can be collected; a static handler has no target and is held
            /// strongly.
            /// </summary>
            private readonly WeakReference _weakTarget;
            private readonly MethodInfo _method;
            private readonly bool _onUiThread;
            private readonly int _priority;
            private readonly MessageDispatchMode _mode;
            private Channel<Action> _queue;

            public Subscription(MessageCenter owner, string key, EventHandler<MessageEventArgs> handler, bool onUiThread, int priority, MessageDispatchMode mode)
            {
                _owner = owner;
                Key = key;
                _onUiThread = onUiThread;
                _priority = priority;
                _mode = mode;
                if (mode == MessageDispatchMode.Weak && handler.Target != null)
                {
                    _weakTarget = new WeakReference(handler.Target);
                    _method = handler.Method;
                }
                else
                {
                    _handler = handler;
                }
            }

            public string Key { get; }

            /// <summary>
            /// Strong subscriptions count as alive until removed.
            /// </summary>
            public bool IsAlive => _weakTarget == null || _weakTarget.IsAlive;

            public bool Matches(EventHandler<MessageEventArgs> handler)
            {
                if (_handler != null)
                {
                    return _handler == handler;
                }
                return _method == handler.Method && ReferenceEquals(_weakTarget.Target, handler.Target);
            }

            public void Deliver(object sender, MessageEventArgs args, int publishPriority)
            {
                // A publish priority equal to Normal counts as no override: Publish without a
                // priority uses the subscription's priority, while Publish with Background uses
                // Background.
                var priority = publishPriority != NormalPriority ? publishPriority : _priority;
                Action action = () => Invoke(sender, args);
                switch (_mode)
                {
                    // Sync runs on the publisher's thread, Async on the thread pool with no order
                    // between messages, and Queue in publish order on one background task.
                    case MessageDispatchMode.Sync:
                        action();
                        break;
                    case MessageDispatchMode.MainThread:
                        UiDispatcher.Run(action, priority, true);
                        break;
                    case MessageDispatchMode.UiThreadAsync:
                        UiDispatcher.Run(action, priority, false);
                        break;
                    case MessageDispatchMode.Async:
                        Task.Run(action);
                        break;
                    case MessageDispatchMode.Queue:
                        Enqueue(action);
                        break;
                    default:
                        // Default mode goes through UiDispatcher only when the subscription was
                        // made on the UI thread with the UI flag set.
                        if (_onUiThread)
                        {
                            UiDispatcher.Run(action, priority, false);
                        }
                        else
                        {
                            action();
                        }
                        break;
                }
            }

            public void Dispose()
            {
                // Removing an instance that is no longer in the list does nothing, so disposing
                // twice is harmless.
                _owner.Remove(this);
            }

            private void Invoke(object sender, MessageEventArgs args)
            {
                try
                {
                    if (_handler != null)
                    {
                        _handler(sender, args);
                    }
                    else
                    {
                        var target = _weakTarget.Target;
                        if (target != null)
                        {
                            // A handler exception here arrives wrapped in
                            // TargetInvocationException and is logged by the catch below.
                            _method.Invoke(target, new[] { sender, args });
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The error is logged and not rethrown, so in Sync mode one failing handler
                    // does not stop delivery to the rest.
                    NLogHelper.LogError(LogModuleType.DISPATCH, "MessageCenter handler failed, key: " + Key, ex);
                }
            }

            private void Enqueue(Action action)
            {
                // The lock makes concurrent first deliveries create just one channel and one
                // reader task.
                lock (this)
                {
                    if (_queue == null)
                    {
                        // SingleReader matches the one loop below, which runs queued actions one
                        // at a time in write order; the writer is never completed, so the loop
                        // keeps waiting for the subscription's lifetime.
                        _queue = Channel.CreateUnbounded<Action>(new UnboundedChannelOptions { SingleReader = true });
                        var reader = _queue.Reader;
                        Task.Run(async () =>
                        {
                            while (await reader.WaitToReadAsync().ConfigureAwait(false))
                            {
                                while (reader.TryRead(out var next))
                                {
                                    next();
                                }
                            }
                        });
                    }
                }
                // An unbounded channel that is never completed accepts every write, so TryWrite
                // does not drop actions.
                _queue.Writer.TryWrite(action);
            }
        }
    }
}
