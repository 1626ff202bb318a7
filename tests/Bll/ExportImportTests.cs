/*
 * Exports playlists built by Sample into a temporary folder and reads them back with
 * PlayListImportBLL. The tests check the round trip and how broken package files are handled.
 * Sample also writes a small thumbnail where CommonFolderHelper places the page thumbnail, so the
 * export finds one beside the program.
 */
using BLL.Program;
using Brireria.Base.Utils.Models;
using Brireria.Bll.ProgramScheduleCommon;
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models.Enums;
using Brireria.Tests.Base;
using Brireria.Tests.Program;
using Config;

namespace Brireria.Tests.Bll;

/// <summary>
/// Playlist export to a folder (as to a USB stick) and import back from it; the schedule's is in
/// ProgramAndScheduleTests' schedule job.
/// </summary>
public class ExportImportTests
{
    /// <summary>
    /// The static constructor touches BaseTestFolders.Root before any test in the class uses the
    /// folder helpers.
    /// </summary>
    static ExportImportTests() => _ = BaseTestFolders.Root;

    /// <summary>A one-page program with the page thumbnail the editor saves beside it.</summary>
    internal static PlayListData Sample(string name, MediaTypeEnum type = MediaTypeEnum.PICTURE)
    {
        var program = ProgramSamples.Program(name, ProgramSamples.Page("TIMES", 1, ProgramSamples.Widget(type, 5000)));
        var thumbnail = CommonFolderHelper.GetThumbnailPath(program.SceneItems[0].Uuid + ".jpg", program.Uuid);
        Directory.CreateDirectory(Path.GetDirectoryName(thumbnail)!);
        File.WriteAllBytes(thumbnail, [0xFF, 0xD8, 0xFF, 0xE0, (byte)name.Length]);
        return program;
    }

    [Fact]
    public void PlaylistExportedToAFolderImportsBackAsANewProgram_AndABrokenPackageIsRefused()
    {
        var folder = Directory.CreateTempSubdirectory("export-playlist-").FullName;
        // Eight hex characters of a GUID keep the program name unique across runs, so the stored
        // program found below is this one.
        var name = "export-" + Guid.NewGuid().ToString("N")[..8];
        var program = Sample(name);
        Assert.True(PlayListExportBLL.ExportPlayList(program, ProgramSamples.Device(), folder, false, null, CancellationToken.None));

        // The program had no always-valid constraint: the import says so and gives it one.
        var (ok, notPermanent, imported) = PlayListImportBLL.ImportPlayList(folder, [], null);
        Assert.True(ok && notPermanent);
        Assert.Equal("4012-01-01T23:59:59Z+08:00", imported.SceneItems.Single().Constraints.Single().EndTime);
        // The import assigns a new Uuid instead of reusing the exported one, and stores the
        // program where the PlayListService singleton finds it by that Uuid.
        Assert.NotEqual(program.Uuid, imported.Uuid);
        var stored = NormalSingleton<PlayListService>.Instance.GetPlayListDataByUuid(imported.Uuid)!;
        Assert.Equal(name, stored.Name);
        // The widget can sit in a container or directly on the page, so both lists are joined and
        // exactly one widget is expected, with the 5000 duration Sample gave it.
        Assert.Equal(5000, stored.SceneItems.Single().Page.WidgetContainers.SelectMany(c => c.Contents.Widgets).Concat(stored.SceneItems.Single().Page.Widgets).Single().Duration);

        var root = ImportExportShared.GetImportPath(folder);
        var info = PlayListImportBLL.GetJsonFileData(Path.Combine(root, "command.json")).ProgramInfos.Single();
        // Corrupting one program's playlist file inside the exported package exercises the
        // per-program import step on its own.
        File.WriteAllText(Path.Combine(root, "program", info.Url, "playlist0.json"), "{ not json");
        // A broken file is an import-file error, not a lack of space.
        var code = ImportErrorCode.Success;
        // code is passed by ref starting at Success, and the check is that a failed StartImport
        // leaves it unchanged.
        Assert.Equal((false, ImportErrorCode.Success), (PlayListImportBLL.StartImport(info, root, [], ref code, null).success, code));
        // With command.json unreadable, the whole import returns a false result rather than
        // throwing.
        File.WriteAllText(Path.Combine(root, "command.json"), "broken");
        Assert.False(PlayListImportBLL.ImportPlayList(folder, [], null).result);
    }

    [Fact]
    public void TwoPlaylistsExportedToOneFolder_BothAreListed_AndTheLatterPlays()
    {
        var folder = Directory.CreateTempSubdirectory("export-two-").FullName;
        string[] names = ["first-" + Guid.NewGuid().ToString("N")[..8], "second-" + Guid.NewGuid().ToString("N")[..8]];
        foreach (var name in names)
            Assert.True(PlayListExportBLL.ExportPlayList(Sample(name), ProgramSamples.Device(), folder, false, null, CancellationToken.None));

        var infos = PlayListImportBLL.GetJsonFileData(Path.Combine(ImportExportShared.GetImportPath(folder), "command.json")).ProgramInfos;
        Assert.Equal(names.Order(), infos.Select(i => i.Name).Order());
        // Of two programs exported into one folder, only the one exported last is marked IsPlay.
        Assert.Equal(names[1], infos.Single(i => i.IsPlay).Name);
    }
}
