using System.Collections.Generic;

namespace Brireria.Core.TaskCenter;

/// <summary>
/// Runs one kind of task. An executor has a method
/// <c>void ExecuteAsync(TaskMetadata task, Action&lt;(CustomTaskStatus, int, string)&gt; onUpdateStatusProgress)</c>
/// that reports (status, percent, message) while it works and returns when the task is done. The
/// executors name the three tuple elements each in their own way, and C# does not let one
/// interface method stand for differently named tuples, so the task managers find the method by
/// name (TaskManagerBase).
/// </summary>
public interface ITaskExecutor
{
    /// <summary>
    /// Maps a stage's own percent onto the whole task: a stage listed in <paramref name="ranges"/>
    /// covers Min..Max of the overall bar; other stages pass their percent through.
    /// </summary>
    public static double CalculateOverallProgress(CustomTaskStatus status, double progress, Dictionary<CustomTaskStatus, (double Min, double Max)> ranges)
    {
        if (ranges == null || !ranges.TryGetValue(status, out var range))
        {
            return progress;
        }
        var percent = System.Math.Clamp(progress, 0, 100);
        return range.Min + (range.Max - range.Min) * percent / 100.0;
    }
}
