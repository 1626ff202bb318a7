/*
 * Holds the InsertPlay and InsertPlay2Schedule table rows. They map to their model objects here
 * and back through InsertPlay.ToInsertPlayEntity and
 * InsertPlay2Schedule.ToInsertPlay2ScheduleEntity. Each mapping copies field by field, so a new
 * field must be added to both directions.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Brireria.Base.DB.DAL.DBModels;
using Brireria.Core.Program.Models.Enums;

namespace Brireria.Core.Program.Models.Entity;

/// <summary>
/// A row of the InsertPlay table.
/// </summary>
public class InsertPlayEntity : DBBaseEntity
{
    [Key]
    public string Uuid { get; set; }

    public string Name { get; set; }

    public string PlaylistUuid { get; set; }

    public InsertPlayType Type { get; set; }

    public DateTime StartTime { get; set; }

    public DateTime EndTime { get; set; }

    public InsertPlay ToInsertPlay() => new()
    {
        Uuid = Uuid,
        Name = Name,
        PlaylistUuid = PlaylistUuid,
        Type = Type,
        StartTime = StartTime,
        EndTime = EndTime
    };
}

/// <summary>
/// A row of the InsertPlay2Schedule table, keyed by the insert-play.
/// </summary>
public class InsertPlay2ScheduleEntity : DBBaseEntity
{
    /// <summary>
    /// The key is the insert-play alone, so the table holds one schedule link per insert-play.
    /// </summary>
    [Key]
    public string InsertPlayUuid { get; set; }

    public string ScheduleUuid { get; set; }

    public InsertPlay2Schedule ToInsertPlay2Schedule() => new()
    {
        InsertPlayUuid = InsertPlayUuid,
        ScheduleUuid = ScheduleUuid
    };
}
