using System.Text.Json.Nodes;
using BLL.Program;
using Brireria.Base.Utils.Models;
using brireria.Core.Device;
using Brireria.Bll.Program;
using Brireria.Bll.ProgramScheduleCommon;
using Brireria.Bll.Schedule;
using Brireria.Base.Utils.Helper;
using brireria.Core.Device.Model.Protocol;
using Brireria.Core.Device.Program.Model;
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models.Enums;
using Brireria.Tests.Base;
using Newtonsoft.Json;
using TerminalStandIn;
using PublishCore = Brireria.Core.Program.Publish.Publish;

namespace Brireria.Tests.Bll;

[Collection("Terminal")]
public class ProgramAndScheduleTests
{
    [Fact]
    public async Task DeviceProgramService_ReadsTheProgramCountsOfTheTerminal()
    {
        using var terminal = new TerminalServer().Start();
        var service = new DeviceProgramService();
        // The service is given the logged-in device before it is asked anything.
        service.SetDeviceModel(await DeviceControlTests.LoggedInDevice());

        // GetDeviceProgramCounts answers through a callback; Call supplies that callback and
        // awaits what it receives.
        var counts = await DeviceControlTests.Call<ProgramCountInfo>(cb => service.GetDeviceProgramCounts(cb, new DeviceProgramCountRequest()));
        Assert.True(counts.IsSuccess, counts.OriginalMessage);
        // The total must be the sum of its parts; for example 2 programs, 1 schedule and 0 partial
        // updates give 3.
        Assert.Equal(counts.Data.ProgramCount + counts.Data.ScheduleCount + counts.Data.PartialUpdateCount, counts.Data.AllCount);
    }

    [Fact]
    public async Task PlaybackResolver_OffersOnlyThePlayingProgram_AndTheProgramListIsCachedUntilUpdated()
    {
        using var terminal = new TerminalServer().Start();
        var device = await DeviceControlTests.LoggedInDevice();
        var play = new DeviceControlRepositories(device).PlayControlRepository!;
        terminal.State.AddProgram(new JsonObject { ["identifier"] = "p1", ["name"] = "clip", ["programType"] = "program" });

        // With nothing playing, there is nothing to offer for download.
        Assert.False((await ProgramProtocolPlaybackResolver.ResolveAsync(device)).CanDownload);
        await DeviceControlTests.Call<object>(play.RestartPlayAll);
        var playing = await ProgramProtocolPlaybackResolver.ResolveAsync(device);
        Assert.Equal((true, "p1", "clip", false), (playing.CanDownload, playing.Identifier, playing.ProgramDisplayName, playing.IsPartialUpdateOnly));
        await DeviceControlTests.Call<object>(play.PausePlayAll);
        // Once paused, the program is no longer offered.
        Assert.False((await ProgramProtocolPlaybackResolver.ResolveAsync(device)).CanDownload);

        var programs = NormalSingleton<DeviceProgramManager>.Instance;
        // The cache is cleared first so that the first listing reads from the terminal.
        programs.ClearDeviceProgramListCache();
        async Task<int> Listed() => (await DeviceControlTests.Call<DevicePlayListData>(cb => programs.GetDeviceProgramList(cb, device))).Data.programInfos.Count;
        Assert.Equal(1, await Listed());
        terminal.State.AddProgram(new JsonObject { ["identifier"] = "p2", ["name"] = "news", ["programType"] = "program" });
        // The second program exists on the terminal, but the cached list still has one entry.
        Assert.Equal(1, await Listed());
        await programs.UpdateDeviceProgramList(device);
        // After the update, the list reflects both programs.
        Assert.Equal(2, await Listed());
    }

    [Fact]
    public void ScheduleList_AddedScheduleIsReadBack_AndItsNameIsTaken()
    {
        _ = BaseTestFolders.Root;
        var schedules = NormalSingleton<ScheduleListService>.Instance;
        // A unique name keeps the name check from matching schedules left by earlier runs.
        var name = "schedule-" + Guid.NewGuid().ToString("N");
        var schedule = new ScheduleData { Name = name, Width = 1920, Height = 1080 };

        Assert.True(schedules.AddScheduleData(schedule));
        Assert.Equal(name, schedules.GetScheduleDataByUuid(schedule.Uuid)?.Name);
        Assert.True(schedules.CheckScheduleNameIsExists(name));
        Assert.True(schedules.DeleteScheduleData(schedule.Uuid));
        // After deletion the name is free again.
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
        // A schedule that has just been added has no entries yet.
        Assert.True(schedules.CheckScheduleIsNull(schedule.Uuid));
        // program-a is added twice, so three entries cover two distinct programs.
        foreach (var playlist in new[] { "program-a", "program-a", "program-b" })
        {
            Assert.True(entries.AddScheduleRelation(new Schedule2Playlist { ScheduleUuid = schedule.Uuid, PlaylistUuid = playlist, ConstraintName = playlist }));
        }
        // The count is 2 for 3 entries, so duplicate playlists are counted once.
        Assert.Equal(2, schedules.GetPlayListCountByUuid(schedule.Uuid));

        var copy = schedules.GetScheduleDataByUuid(schedule.Uuid);
        // The copy is returned through the ref argument, replacing the read-back schedule with a
        // new one under a new uuid.
        Assert.True(schedules.CopyScheduleData(ref copy));
        Assert.NotEqual(schedule.Uuid, copy.Uuid);
        // The copy takes all 3 entries, duplicate included, and the original keeps its own 3.
        Assert.Equal(3, entries.GetScheduleRelationsByScheduleUuid(copy.Uuid).Count);
        Assert.Equal(3, entries.GetScheduleRelationsByScheduleUuid(schedule.Uuid).Count);

        // Deleting by playlist removes both program-a entries from the copy alone, leaving
        // program-b.
        Assert.True(entries.DeleteScheduleRelationByPlayListUuid(copy.Uuid, "program-a"));
        Assert.Equal(["program-b"], entries.GetScheduleRelationsByScheduleUuid(copy.Uuid).Select(r => r.PlaylistUuid));
        Assert.True(schedules.DeleteScheduleData(schedule.Uuid));
        // Deleting the schedule also removes its entries, and the schedule itself can no longer be
        // read back.
        Assert.Empty(entries.GetScheduleRelationsByScheduleUuid(schedule.Uuid));
        Assert.Null(schedules.GetScheduleDataByUuid(schedule.Uuid));
    }

    /// <summary>
    /// The schedule editor's job through the services it calls: a schedule of two programs is
    /// saved, published to the terminal (the task's content from the step after the executor's
    /// device lookup, which needs WPF), where its files arrive and it plays, then exported to a
    /// folder and imported back as a new schedule with both entries. The programs show GIFs: a
    /// picture is first sized through WPF's imaging, which does not load here.
    /// </summary>
    [Fact]
    public async Task ScheduleOfTwoPrograms_IsPublishedAndPlays_AndExportsAndImportsBack()
    {
        using var terminal = new TerminalServer().Start();
        var device = await DeviceControlTests.LoggedInDevice();
        var schedules = NormalSingleton<ScheduleListService>.Instance;
        var entries = NormalSingleton<Schedule2PlayListService>.Instance;
        var name = "week-" + Guid.NewGuid().ToString("N")[..8];
        var schedule = new ScheduleData { Name = name, Width = 1920, Height = 1080 };
        Assert.True(schedules.AddScheduleData(schedule));
        // Two GIF sample programs with the same weekday field, one at 08:00 and one at 18:00
        // (seconds, minutes, hours, …).
        foreach (var (program, cron) in new[] { (ExportImportTests.Sample(name + "-am", MediaTypeEnum.GIF), "0 0 8 ? * 1"), (ExportImportTests.Sample(name + "-pm", MediaTypeEnum.GIF), "0 0 18 ? * 1") })
        {
            Assert.True(NormalSingleton<PlayListService>.Instance.AddPlayList(program));
            // The end time lies far in the future, so both constraints stay in force while the
            // test runs.
            Assert.True(entries.AddScheduleRelation(new Schedule2Playlist
            {
                ScheduleUuid = schedule.Uuid, PlaylistUuid = program.Uuid, ConstraintName = program.Name, ConstraintCron = cron,
                ConstraintStartTime = "2025-01-01T00:00:00Z+08:00", ConstraintEndTime = "4012-01-01T23:59:59Z+08:00"
            }));
        }

        // A round trip through JSON gives publishing a separate copy of the stored schedule rather
        // than the stored object.
        var content = iJsonConvert.SerializeObject(schedules.GetScheduleDataByUuid(schedule.Uuid));
        // Continuations run asynchronously, so the awaiting test does not resume inline on the
        // thread that delivers the publish result.
        var done = new TaskCompletionSource<ResultData<string>>(TaskCreationOptions.RunContinuationsAsynchronously);
        // The return value only says that publishing started; progress reports are ignored, and
        // the outcome arrives through the last callback.
        Assert.True(PublishCore.PublishSchedule(JsonConvert.DeserializeObject<ScheduleData>(content)!, device, new CancellationTokenSource(), (_, _) => { }, r => done.TrySetResult(r)));
        // The wait is capped at 30 seconds so that a lost callback fails the test instead of
        // hanging it.
        var result = await done.Task.WaitAsync(TimeSpan.FromSeconds(30));
        Assert.True(result.Code == 0, result.OriginalMessage);
        // The terminal lists the published schedule under the schedule's own name.
        var published = terminal.State.Programs.Single(p => p["name"]?.ToString() == name);
        var folder = published["uploadUrl"]!.ToString();
        // The upload folder holds the first playlist file and a schedule constraint file, and a
        // .png media file sits under the upload directory's media folder.
        Assert.Contains(folder + "/playlist1.json", terminal.State.FilePaths);
        Assert.Contains(terminal.State.FilePaths, p => p.StartsWith(folder + "/schedule_constraint"));
        Assert.Contains(terminal.State.FilePaths, p => p.StartsWith(TerminalState.UploadDir + "/media/") && p.EndsWith(".png"));
        Assert.True((bool)published["programBaseInfo"]!["isSchedule"]!);
        // The terminal is playing exactly the published identifier.
        Assert.Equal((published["identifier"]!.ToString(), "playing"), (terminal.State.PlayingIdentifier, terminal.State.PlayState));

        var export = Directory.CreateTempSubdirectory("export-schedule-").FullName;
        Assert.True(ScheduleExportBLL.ExportSchedule(schedules.GetScheduleDataByUuid(schedule.Uuid), device, export, false, null, CancellationToken.None));
        // Importing the exported folder adds a second schedule with the same name and a new uuid.
        Assert.True(ScheduleImportBLL.ImportSchedule(export, [], [], null));
        var imported = schedules.GetScheduleDatas().Single(s => s.Name == name && s.Uuid != schedule.Uuid);
        Assert.Equal(2, schedules.GetPlayListCountByUuid(imported.Uuid));
        // The crons come back with a seventh field "*" added. Sorted as strings, "0 0 18" precedes
        // "0 0 8" because '1' sorts before '8'.
        Assert.Equal(["0 0 18 ? * 1 *", "0 0 8 ? * 1 *"], entries.GetScheduleRelationsByScheduleUuid(imported.Uuid).Select(r => r.ConstraintCron).Order());
    }
}
