using System;

namespace Brireria.Base.Utils.Concurrency
{
    /// <summary>
    /// Represents the event args TaskFailedEventArgs.
    /// </summary>
    public class TaskFailedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the TaskId.
        /// </summary>
        public Guid TaskId { get; }
        /// <summary>
        /// Gets the Exception.
        /// </summary>
        public Exception Exception { get; }

        /// <summary>
        /// Initializes a new instance of the TaskFailedEventArgs class.
        /// </summary>
        public TaskFailedEventArgs(Guid taskId, Exception exception)
        {
            // Exception holds whatever the job threw, including OperationCanceledException for
            // cancelled jobs, as the queue's handler relies on.
            TaskId    = taskId;
            Exception = exception;
        }
    }
}
