/*
 * Maps a schedule-to-playlist link between its database entity and its data model, field by field,
 * in both directions. Both methods return a new empty object for null input rather than null. The
 * timestamps change names (CreatedTime and UpdateTime on the entity, DesktopCreateTime and
 * DesktopUpdateTime on the model). The all-day flag is an integer on the entity and a bool on the
 * model.
 */
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models.Entity;

namespace Brireria.Core.Program.Convert;

/// <summary>
/// 数据库模型与Schedule2Playlist数据转换
/// </summary>
public static class ConvertSchedule2PlaylistData
{
    /// <summary>
    /// Schedule2PlaylistEntity转Schedule2Playlist
    /// </summary>
    /// <param name="model"></param>
    /// <returns></returns>
    public static Schedule2Playlist ToData(Schedule2PlaylistEntity model)
    {
        if (model == null)
        {
            return new Schedule2Playlist();
        }

        // ConstraintIsCheckAllDay reads as true for any non-zero integer, so a stored 2 becomes
        // true and is written back by ToEntity as 1. Only 0 and 1 make an exact round trip.
        return new Schedule2Playlist()
        {
            Uuid = model.Uuid,
            DesktopCreateTime = model.CreatedTime,
            DesktopUpdateTime = model.UpdateTime,
            ConstraintCron = model.ConstraintCron,
            ConstraintDuration = model.ConstraintDuration,
            ConstraintEndTime = model.ConstraintEndTime,
            ConstraintName = model.ConstraintName,
            ConstraintPriority = model.ConstraintPriority,
            ConstraintRepeatCount = model.ConstraintRepeatCount,
            ConstraintRules = model.ConstraintRules,
            ConstraintStartTime = model.ConstraintStartTime,
            ConstraintIsCheckAllDay = model.ConstraintIsCheckAllDay != 0,
            ConstraintEditTag = model.ConstraintEditTag,
            PlaylistUuid = model.PlaylistUuid,
            ScheduleUuid = model.ScheduleUuid
        };
    }

    /// <summary>
    /// Schedule2Playlist转Schedule2PlaylistEntity
    /// </summary>
    /// <param name="model"></param>
    /// <returns></returns>
    public static Schedule2PlaylistEntity ToEntity(Schedule2Playlist model)
    {
        if (model == null)
        {
            return new Schedule2PlaylistEntity();
        }

        // The bool is stored as 1 for true and 0 for false; every other field is assigned directly
        // with no conversion.
        return new Schedule2PlaylistEntity()
        {
            Uuid = model.Uuid,
            CreatedTime = model.DesktopCreateTime,
            UpdateTime = model.DesktopUpdateTime,
            ConstraintCron = model.ConstraintCron,
            ConstraintDuration = model.ConstraintDuration,
            ConstraintEndTime = model.ConstraintEndTime,
            ConstraintName = model.ConstraintName,
            ConstraintPriority = model.ConstraintPriority,
            ConstraintRepeatCount = model.ConstraintRepeatCount,
            ConstraintRules = model.ConstraintRules,
            ConstraintStartTime = model.ConstraintStartTime,
            ConstraintIsCheckAllDay = model.ConstraintIsCheckAllDay ? 1 : 0,
            ConstraintEditTag = model.ConstraintEditTag,
            PlaylistUuid = model.PlaylistUuid,
            ScheduleUuid = model.ScheduleUuid
        };
    }
}
