/*
 * Stores one Schedule2Playlist entry as a table row. Unlike the model, it has no ConstraintId, no
 * create and update times and no attached PlayListData, so those are not saved in this row.
 */
using System.ComponentModel.DataAnnotations;
using Brireria.Base.DB.DAL.DBModels;

namespace Brireria.Core.Program.Models.Entity;

/// <summary>
/// A row of the Schedule2Playlist table; the all-day flag is stored as 0/1.
/// </summary>
public class Schedule2PlaylistEntity : DBBaseEntity
{
    [Key]
    public string Uuid { get; set; }

    public string ScheduleUuid { get; set; }

    public string PlaylistUuid { get; set; }

    public string ConstraintName { get; set; }

    public string ConstraintCron { get; set; }

    public string ConstraintStartTime { get; set; }

    public string ConstraintEndTime { get; set; }

    public int ConstraintPriority { get; set; }

    public int ConstraintDuration { get; set; }

    public int ConstraintRepeatCount { get; set; }

    public string ConstraintRules { get; set; }

    /// <summary>
    /// This is Schedule2Playlist.ConstraintIsCheckAllDay as an int, so any mapping must convert it
    /// between bool and 0/1.
    /// </summary>
    public int ConstraintIsCheckAllDay { get; set; }

    public string ConstraintEditTag { get; set; }
}
