using System;

namespace Brireria.Base.Utils.Concurrency
{
    /// <summary>
    /// Runtime and queue options for <see cref="TaskProcessor"/>.
    /// </summary>
    public class TaskProcessorOptions
    {
        /// <summary>
        /// Maximum number of concurrently running tasks.
        /// </summary>
        public int WorkerCount { get; set; } = Environment.ProcessorCount;

        /// <summary>
        /// Maximum queued task count per priority. Zero means unbounded.
        /// </summary>
        public int BoundedCapacity { get; set; } = 1000;

        /// <summary>
        /// Whether asynchronous enqueue drops the new task when a bounded channel is full.
        /// </summary>
        public bool DropNewestWhenFull { get; set; } = false;

        /// <summary>
        /// Whether queue/task state changes are logged at info level. Debug level is used when false.
        /// </summary>
        public bool LogTaskChurnAtInfoLevel { get; set; } = false;
    }
}
