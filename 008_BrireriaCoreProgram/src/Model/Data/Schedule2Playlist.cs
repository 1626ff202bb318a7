using System;

namespace Brireria.Core.Program.Model.Data;

/// <summary>
/// One entry of a schedule: a program and the time window (cron, start/end, priority) it plays in.
/// </summary>
public class Schedule2Playlist
{
    public string Uuid { get; set; } = Guid.NewGuid().ToString();

    public string ScheduleUuid { get; set; }

    public string PlaylistUuid { get; set; }

    /// <summary>
    /// Number given to the constraint when the schedule is converted for the terminal.
    /// </summary>
    public int ConstraintId { get; set; }

    public string ConstraintName { get; set; }

    public string ConstraintCron { get; set; }

    public string ConstraintStartTime { get; set; }

    public string ConstraintEndTime { get; set; }

    public int ConstraintPriority { get; set; }

    public int ConstraintDuration { get; set; }

    public int ConstraintRepeatCount { get; set; }

    public string ConstraintRules { get; set; }

    public bool ConstraintIsCheckAllDay { get; set; }

    public string ConstraintEditTag { get; set; }

    public DateTime DesktopCreateTime { get; set; } = DateTime.Now;

    public DateTime DesktopUpdateTime { get; set; } = DateTime.Now;

    public PlayListData PlayListModel { get; set; }
}
