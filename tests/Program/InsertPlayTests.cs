/*
 * Runs an insert play and its schedule link through add, query, modify and delete in the two
 * singleton stores. Both stores are keyed by the insert play's Uuid. The link store is queried,
 * modified and deleted by the InsertPlayUuid, not by a Uuid of its own.
 */
using Brireria.Core.Program;
using Brireria.Core.Program.Models;
using Brireria.Core.Program.Models.Enums;
using Brireria.Tests.Base;

namespace Brireria.Tests.Program;

public class InsertPlayTests
{
    static InsertPlayTests() => _ = BaseTestFolders.Root;

    [Fact]
    public void InsertPlayAndItsScheduleLinkAreStoredChangedAndRemoved()
    {
        var plays = InsertPlayManager.Instance;
        var links = InsertPlay2ScheduleManager.Instance;
        var start = new DateTime(2026, 3, 1, 8, 0, 0);
        // A PERIOD play with a two-hour window. After modification, its Type should change while
        // the EndTime stays.
        var play = new InsertPlay { Name = "notice", PlaylistUuid = "playlist-1", Type = InsertPlayType.PERIOD, StartTime = start, EndTime = start.AddHours(2) };
        Assert.True(plays.AddInsertPlay(play));
        Assert.True(links.AddInsertPlay2Schedule(new InsertPlay2Schedule { InsertPlayUuid = play.Uuid, ScheduleUuid = "schedule-1" }));

        var stored = plays.QueryInsertPlay(play.Uuid)!;
        Assert.Equal(("notice", InsertPlayType.PERIOD, start.AddHours(2)), (stored.Name, stored.Type, stored.EndTime));
        Assert.Contains(plays.QueryInsertPlays(), p => p.Uuid == play.Uuid);
        stored.Type = InsertPlayType.TIMING;
        Assert.True(plays.ModifyInsertPlay(stored));
        Assert.Equal(InsertPlayType.TIMING, plays.QueryInsertPlay(play.Uuid)!.Type);
        // A new link object with the same InsertPlayUuid replaces the stored ScheduleUuid.
        Assert.True(links.ModifyInsertPlay2Schedule(new InsertPlay2Schedule { InsertPlayUuid = play.Uuid, ScheduleUuid = "schedule-2" }));
        Assert.Equal("schedule-2", links.QueryInsertPlay2Schedule(play.Uuid)!.ScheduleUuid);
        Assert.Contains(links.QueryInsertPlay2Schedules(), l => l.InsertPlayUuid == play.Uuid);

        // With &&, the link is deleted only if the play delete returned true. Both must succeed.
        Assert.True(plays.DeleteInsertPlay(play.Uuid) && links.DeleteInsertPlay2Schedule(play.Uuid));
        // Neither store may still report the uuid, and querying the play must give null.
        Assert.False(plays.IsExist(play.Uuid) || links.IsExist(play.Uuid));
        Assert.Null(plays.QueryInsertPlay(play.Uuid));
    }
}
