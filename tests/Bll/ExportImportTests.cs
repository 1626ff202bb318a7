using BLL.Program;
using Brireria.Base.Utils.Models;
using Brireria.Bll.ProgramScheduleCommon;
using Brireria.Bll.Schedule;
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models.Enums;
using Brireria.Tests.Base;
using Brireria.Tests.Program;
using Config;

namespace Brireria.Tests.Bll;

/// <summary>
/// Playlist and schedule export to a folder (as to a USB stick) and import back from it.
/// </summary>
public class ExportImportTests
{
    static ExportImportTests() => _ = BaseTestFolders.Root;

    /// <summary>A one-page program with the page thumbnail the editor saves beside it.</summary>
    private static PlayListData Sample(string name)
    {
        var program = ProgramSamples.Program(name, ProgramSamples.Page("TIMES", 1, ProgramSamples.Widget(MediaTypeEnum.PICTURE, 5000)));
        var thumbnail = CommonFolderHelper.GetThumbnailPath(program.SceneItems[0].Uuid + ".jpg", program.Uuid);
        Directory.CreateDirectory(Path.GetDirectoryName(thumbnail)!);
        File.WriteAllBytes(thumbnail, [0xFF, 0xD8, 0xFF, 0xE0, (byte)name.Length]);
        return program;
    }

    [Fact]
    public void PlaylistExportedToAFolderImportsBackAsANewProgram_AndABrokenPackageIsRefused()
    {
        var folder = Directory.CreateTempSubdirectory("export-playlist-").FullName;
        var name = "export-" + Guid.NewGuid().ToString("N")[..8];
        var program = Sample(name);
        Assert.True(PlayListExportBLL.ExportPlayList(program, ProgramSamples.Device(), folder, false, null, CancellationToken.None));

        // The program had no always-valid constraint: the import says so and gives it one.
        var (ok, notPermanent, imported) = PlayListImportBLL.ImportPlayList(folder, [], null);
        Assert.True(ok && notPermanent);
        Assert.Equal("4012-01-01T23:59:59Z+08:00", imported.SceneItems.Single().Constraints.Single().EndTime);
        Assert.NotEqual(program.Uuid, imported.Uuid);
        var stored = NormalSingleton<PlayListService>.Instance.GetPlayListDataByUuid(imported.Uuid)!;
        Assert.Equal(name, stored.Name);
        Assert.Equal(5000, stored.SceneItems.Single().Page.WidgetContainers.SelectMany(c => c.Contents.Widgets).Concat(stored.SceneItems.Single().Page.Widgets).Single().Duration);

        var root = ImportExportShared.GetImportPath(folder);
        var info = PlayListImportBLL.GetJsonFileData(Path.Combine(root, "command.json")).ProgramInfos.Single();
        File.WriteAllText(Path.Combine(root, "program", info.Url, "playlist0.json"), "{ not json");
        // A broken file is an import-file error, not a lack of space.
        var code = ImportErrorCode.Success;
        Assert.Equal((false, ImportErrorCode.Success), (PlayListImportBLL.StartImport(info, root, [], ref code, null).success, code));
        File.WriteAllText(Path.Combine(root, "command.json"), "broken");
        Assert.False(PlayListImportBLL.ImportPlayList(folder, [], null).result);
    }

    [Fact]
    public void ScheduleExportedWithItsProgramsImportsBackAsANewScheduleWithBothEntries()
    {
        var schedules = NormalSingleton<ScheduleListService>.Instance;
        var entries = NormalSingleton<Schedule2PlayListService>.Instance;
        var name = "week-" + Guid.NewGuid().ToString("N")[..8];
        var schedule = new ScheduleData { Name = name, Width = 1920, Height = 1080 };
        Assert.True(schedules.AddScheduleData(schedule));
        foreach (var (program, cron) in new[] { (Sample(name + "-am"), "0 0 8 ? * 1"), (Sample(name + "-pm"), "0 0 18 ? * 1") })
        {
            Assert.True(NormalSingleton<PlayListService>.Instance.AddPlayList(program));
            Assert.True(entries.AddScheduleRelation(new Schedule2Playlist
            {
                ScheduleUuid = schedule.Uuid, PlaylistUuid = program.Uuid, ConstraintName = program.Name, ConstraintCron = cron,
                ConstraintStartTime = "2025-01-01T00:00:00Z+08:00", ConstraintEndTime = "2030-01-01T00:00:00Z+08:00"
            }));
        }
        var folder = Directory.CreateTempSubdirectory("export-schedule-").FullName;
        Assert.True(ScheduleExportBLL.ExportSchedule(schedules.GetScheduleDataByUuid(schedule.Uuid), ProgramSamples.Device(), folder, false, null, CancellationToken.None));

        Assert.True(ScheduleImportBLL.ImportSchedule(folder, [], [], null));
        var imported = schedules.GetScheduleDatas().Single(s => s.Name == name && s.Uuid != schedule.Uuid);
        Assert.Equal(2, schedules.GetPlayListCountByUuid(imported.Uuid));
        Assert.Equal(["0 0 18 ? * 1 *", "0 0 8 ? * 1 *"], entries.GetScheduleRelationsByScheduleUuid(imported.Uuid).Select(r => r.ConstraintCron).Order());
    }
}
