/*
 * Checks ImportProgram.GetMediaFiles on a program in the shape a terminal sends back. It must list
 * only the real picture as a file to download. It also rewrites that widget for local use:
 * duration in milliseconds, and OriginalDataSource pointing at the local media path. Finally, it
 * must drop the AI watermark window and the empty page from the program.
 */
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models.Enums;
using Brireria.Core.Program.Models.JsonModel;
using Brireria.Core.ProgramImport.Common;
using Brireria.Tests.Base;
using Config;

namespace Brireria.Tests.Program;

public class ImportTests
{
    static ImportTests() => _ = BaseTestFolders.Root;

    /// <summary>
    /// Builds a container covering the top-left quarter of the sample screen and holding the given
    /// widgets.
    /// </summary>
    private static WidgetContainerData Window(string name, params WidgetData[] widgets)
    {
        var window = new WidgetContainerData { Name = name, Border = new Border(), Layout = ProgramSamples.Layout("0%", "0%", "50%", "50%") };
        foreach (var widget in widgets)
        {
            window.Contents.Widgets.Add(widget);
        }
        return window;
    }

    [Fact]
    public void ProgramReadBackFromATerminalListsTheMediaToDownload()
    {
        // As the terminal sends it back: durations in seconds, media named by their md5, the
        // source paths of another computer, an AI watermark window and an empty page.
        var picture = new WidgetData { Type = MediaTypeEnum.PICTURE.ToString(), Duration = 5, DataSource = "0a1b2c.png", OriginalDataSource = "/elsewhere/holiday.png" };
        var page = ProgramSamples.Page("TIMES", 1);
        page.Page.WidgetContainers.Add(Window("window", picture));
        // This window's picture has no DataSource, and the window is removed rather than listed.
        page.Page.WidgetContainers.Add(Window("ai-watermark-window", new WidgetData { Type = MediaTypeEnum.PICTURE.ToString(), Duration = 5000 }));
        var program = ProgramSamples.Program("readback", page, ProgramSamples.Page("TIMES", 1));

        var files = ImportProgram.GetMediaFiles(program)!;

        var file = Assert.Single(files);
        // The md5 is the file name without its extension, and the URL is where that file goes in
        // the local media folder.
        Assert.Equal(("0a1b2c.png", "0a1b2c", CommonFolderHelper.GetMediaPath("0a1b2c.png")), (file.FileName, file.Md5, file.Url));
        // Duration 5 (seconds) becomes 5000 ms, and OriginalDataSource is replaced by the local
        // path.
        Assert.Equal((5000L, file.Url), (picture.Duration, picture.OriginalDataSource));
        // Only one page and one container remain: both the empty page and the watermark window are
        // gone.
        Assert.Equal("window", Assert.Single(Assert.Single(program.SceneItems).Page.WidgetContainers).Name);
    }
}
