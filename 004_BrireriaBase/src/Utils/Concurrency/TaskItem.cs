using System;
using System.Threading;
using System.Threading.Tasks;

namespace Brireria.Base.Utils.Concurrency
{
    /// <summary>
    /// Represents the task item.
    /// </summary>
    internal class TaskItem
    {
        /// <summary>
        /// Gets the Id.
        /// </summary>
        public Guid   Id       { get; }
        /// <summary>
        /// Gets the Action.
        /// </summary>
        public Func<CancellationToken, Task> Action { get; }
        /// <summary>
        /// Gets the Priority.
        /// </summary>
        public TaskPriority Priority { get; }
        /// <summary>
        /// Gets the CancellationTokenSource.
        /// </summary>
        public CancellationTokenSource CancellationTokenSource { get; }
        /// <summary>
        /// Gets the EnqueueTime.
        /// </summary>
        public DateTime EnqueueTime { get; }
        
        /// <summary>
        /// Initializes a new instance of the TaskItem class.
        /// </summary>
        public TaskItem(Func<CancellationToken, Task> action, TaskPriority priority, CancellationToken cancellationToken = default)
        {
            // A fresh Guid per item, so two enqueues of the same delegate get different ids.
            Id = Guid.NewGuid();
            Action = action ?? throw new ArgumentNullException(nameof(action));
            Priority = priority;
            // Linking only when the caller's token can be cancelled avoids a pointless
            // registration; either way the item owns its own source, so it can be cancelled on its
            // own without touching the caller's token.
            CancellationTokenSource = cancellationToken.CanBeCanceled
                ? CancellationTokenSource.CreateLinkedTokenSource(cancellationToken)
                : new CancellationTokenSource();
            // UTC keeps queue-age comparisons stable across local clock changes.
            EnqueueTime = DateTime.UtcNow;
        }
    }
}
