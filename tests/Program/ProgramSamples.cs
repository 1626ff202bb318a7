/*
 * Builds small programs for the tests: pages of free widgets laid out on a 1920x1080 screen, and a
 * device with a fixed sn. Every widget points at one real picture file under the test root. The
 * widget's DataSource is the short name "picture.png", while OriginalDataSource is the full local
 * path. Positions are given in pixels and passed through Layout.Setxyzwh.
 */
using brireria.Core.Device.Model.Device;
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models.Enums;
using Brireria.Core.Program.Models.JsonModel;
using Brireria.Tests.Base;

namespace Brireria.Tests.Program;

/// <summary>
/// Small programs made as the editor makes them: pages with free widgets on a 1920x1080 screen.
/// </summary>
internal static class ProgramSamples
{
    /// <summary>
    /// Lazy makes sure the picture file is written once, on the first use of Picture().
    /// </summary>
    private static readonly Lazy<string> PicturePath = new(() =>
    {
        var path = Path.Combine(BaseTestFolders.Root, "picture.png");
        File.WriteAllBytes(path, [0x89, 0x50, 0x4E, 0x47, 1, 2, 3, 4]);
        return path;
    });

    public static string Picture() => PicturePath.Value;

    /// <summary>
    /// The name is the type and duration, as in "PICTURE-5000". Each widget is 540 high at y 0. x
    /// and w default to the left half, so x "960" puts a widget on the right half.
    /// </summary>
    public static WidgetData Widget(MediaTypeEnum type, long duration, long repeatCount = 1, string x = "0", string w = "960") => new()
    {
        Name = type + "-" + duration,
        Type = type.ToString(),
        Duration = duration,
        RepeatCount = repeatCount,
        OriginalDataSource = Picture(),
        DataSource = "picture.png",
        Layout = Layout(x, "0", w, "540"),
        Border = new Border()
    };

    /// <summary>
    /// The screen size is set before Setxyzwh, so the pixel values can be expressed against
    /// 1920x1080. The tests read "960" back as "50%".
    /// </summary>
    public static Layout Layout(string x, string y, string w, string h)
    {
        var layout = new Layout { screenWidth = 1920, screenHeight = 1080 };
        layout.Setxyzwh(x, y, w, h);
        return layout;
    }

    public static PlayListData Program(string name, params SceneData[] pages)
    {
        var program = new PlayListData { Name = name, Width = 1920, Height = 1080 };
        foreach (var page in pages)
        {
            program.SceneItems.Add(page);
        }
        return program;
    }

    /// <summary>
    /// The rules string is a page rule such as "TIMES" or "DURATION". repeatCount is how many times
    /// the page plays.
    /// </summary>
    public static SceneData Page(string rules, long repeatCount, params WidgetData[] widgets)
    {
        var page = new SceneData { Rules = rules, RepeatCount = repeatCount, Page = new PageData { Name = "page", Border = new Border() } };
        foreach (var widget in widgets)
        {
            page.Page.Widgets.Add(widget);
        }
        return page;
    }

    /// <summary>
    /// MaxWidth is 3840. The sn matches the one the tests pass to ConvertToJsonFile.
    /// </summary>
    public static DeviceModel Device() => new() { Sn = "SN-TEST", MaxWidth = 3840 };
}
