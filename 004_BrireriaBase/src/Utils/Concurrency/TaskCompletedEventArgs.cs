using System;

namespace Brireria.Base.Utils.Concurrency
{
    /// <summary>
    /// Represents the event args TaskCompletedEventArgs.
    /// </summary>
    public class TaskCompletedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the TaskId.
        /// </summary>
        public Guid TaskId { get; }

        /// <summary>
        /// Initializes a new instance of the TaskCompletedEventArgs class.
        /// </summary>
        public TaskCompletedEventArgs(Guid taskId)
        {
            // Only the id is carried; the job's result or delegate is not exposed to handlers.
            TaskId = taskId;
        }
    }
}
