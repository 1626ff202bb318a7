using System;
using Brireria.Core.Program.Models.Entity;
using Brireria.Core.Program.Models.Enums;

namespace Brireria.Core.Program.Models;

/// <summary>
/// An insert-play: a program played in between the schedule, at a time (TIMING) or over a period
/// (PERIOD).
/// </summary>
public class InsertPlay
{
    public string Uuid { get; set; } = Guid.NewGuid().ToString();

    public string Name { get; set; }

    public string PlaylistUuid { get; set; }

    public InsertPlayType Type { get; set; }

    public DateTime StartTime { get; set; }

    public DateTime EndTime { get; set; }

    public InsertPlayEntity ToInsertPlayEntity() => new()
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
/// Links an insert-play to the schedule it is played in.
/// </summary>
public class InsertPlay2Schedule
{
    public string InsertPlayUuid { get; set; }

    public string ScheduleUuid { get; set; }

    public InsertPlay2ScheduleEntity ToInsertPlay2ScheduleEntity() => new()
    {
        InsertPlayUuid = InsertPlayUuid,
        ScheduleUuid = ScheduleUuid
    };
}
