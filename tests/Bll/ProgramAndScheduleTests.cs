using System.Text.Json.Nodes;
using BLL.Program;
using Brireria.Base.Utils.Models;
using brireria.Core.Device;
using Brireria.Bll.Program;
using Brireria.Bll.Schedule;
using Brireria.Core.Device.Program.Model;
using Brireria.Core.Program.Model.Data;
using Brireria.Tests.Base;
using TerminalStandIn;

namespace Brireria.Tests.Bll;

[Collection("Terminal")]
public class ProgramAndScheduleTests
{
    [Fact]
    public async Task DeviceProgramService_ReadsTheProgramCountsOfTheTerminal()
    {
        using var terminal = new TerminalServer().Start();
        var service = new DeviceProgramService();
        service.SetDeviceModel(await DeviceControlTests.LoggedInDevice());

        var counts = await DeviceControlTests.Call<ProgramCountInfo>(cb => service.GetDeviceProgramCounts(cb, new DeviceProgramCountRequest()));
        Assert.True(counts.IsSuccess, counts.OriginalMessage);
        Assert.Equal(counts.Data.ProgramCount + counts.Data.ScheduleCount + counts.Data.PartialUpdateCount, counts.Data.AllCount);
    }

    [Fact]
    public async Task PlaybackResolver_OffersOnlyThePlayingProgram_AndTheProgramListIsCachedUntilUpdated()
    {
        using var terminal = new TerminalServer().Start();
        var device = await DeviceControlTests.LoggedInDevice();
        var play = new DeviceControlRepositories(device).PlayControlRepository!;
        terminal.State.AddProgram(new JsonObject { ["identifier"] = "p1", ["name"] = "clip", ["programType"] = "program" });

        Assert.False((await ProgramProtocolPlaybackResolver.ResolveAsync(device)).CanDownload);
        await DeviceControlTests.Call<object>(play.RestartPlayAll);
        var playing = await ProgramProtocolPlaybackResolver.ResolveAsync(device);
        Assert.Equal((true, "p1", "clip", false), (playing.CanDownload, playing.Identifier, playing.ProgramDisplayName, playing.IsPartialUpdateOnly));
        await DeviceControlTests.Call<object>(play.PausePlayAll);
        Assert.False((await ProgramProtocolPlaybackResolver.ResolveAsync(device)).CanDownload);

        var programs = NormalSingleton<DeviceProgramManager>.Instance;
        programs.ClearDeviceProgramListCache();
        async Task<int> Listed() => (await DeviceControlTests.Call<DevicePlayListData>(cb => programs.GetDeviceProgramList(cb, device))).Data.programInfos.Count;
        Assert.Equal(1, await Listed());
        terminal.State.AddProgram(new JsonObject { ["identifier"] = "p2", ["name"] = "news", ["programType"] = "program" });
        Assert.Equal(1, await Listed());
        await programs.UpdateDeviceProgramList(device);
        Assert.Equal(2, await Listed());
    }

    [Fact]
    public void ScheduleList_AddedScheduleIsReadBack_AndItsNameIsTaken()
    {
        _ = BaseTestFolders.Root;
        var schedules = NormalSingleton<ScheduleListService>.Instance;
        var name = "schedule-" + Guid.NewGuid().ToString("N");
        var schedule = new ScheduleData { Name = name, Width = 1920, Height = 1080 };

        Assert.True(schedules.AddScheduleData(schedule));
        Assert.Equal(name, schedules.GetScheduleDataByUuid(schedule.Uuid)?.Name);
        Assert.True(schedules.CheckScheduleNameIsExists(name));
        Assert.True(schedules.DeleteScheduleData(schedule.Uuid));
        Assert.False(schedules.CheckScheduleNameIsExists(name));
    }

    [Fact]
    public void ScheduleCopy_TakesItsEntries_AndDeletingTheScheduleRemovesThem()
    {
        _ = BaseTestFolders.Root;
        var schedules = NormalSingleton<ScheduleListService>.Instance;
        var entries = NormalSingleton<Schedule2PlayListService>.Instance;
        var schedule = new ScheduleData { Name = "copy-" + Guid.NewGuid().ToString("N"), Width = 1920, Height = 1080 };
        Assert.True(schedules.AddScheduleData(schedule));
        Assert.True(schedules.CheckScheduleIsNull(schedule.Uuid));
        foreach (var playlist in new[] { "program-a", "program-a", "program-b" })
        {
            Assert.True(entries.AddScheduleRelation(new Schedule2Playlist { ScheduleUuid = schedule.Uuid, PlaylistUuid = playlist, ConstraintName = playlist }));
        }
        Assert.Equal(2, schedules.GetPlayListCountByUuid(schedule.Uuid));

        var copy = schedules.GetScheduleDataByUuid(schedule.Uuid);
        Assert.True(schedules.CopyScheduleData(ref copy));
        Assert.NotEqual(schedule.Uuid, copy.Uuid);
        Assert.Equal(3, entries.GetScheduleRelationsByScheduleUuid(copy.Uuid).Count);
        Assert.Equal(3, entries.GetScheduleRelationsByScheduleUuid(schedule.Uuid).Count);

        Assert.True(entries.DeleteScheduleRelationByPlayListUuid(copy.Uuid, "program-a"));
        Assert.Equal(["program-b"], entries.GetScheduleRelationsByScheduleUuid(copy.Uuid).Select(r => r.PlaylistUuid));
        Assert.True(schedules.DeleteScheduleData(schedule.Uuid));
        Assert.Empty(entries.GetScheduleRelationsByScheduleUuid(schedule.Uuid));
        Assert.Null(schedules.GetScheduleDataByUuid(schedule.Uuid));
    }
}
