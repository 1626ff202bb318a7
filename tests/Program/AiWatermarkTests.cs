/*
 * Checks the Normal converter with the AI watermark switched on in CommonAppConfig. When a program
 * has a widget marked AiGenerated, the converter adds an "ai-watermark-window" container to that
 * page alone. The container sits at the configured corner, one z-level above the page's highest
 * window, and the watermark icon is added to the media list. The static switch is reset in
 * finally, so later tests see the watermark disabled.
 */
using Brireria.Core.Program.Convert;
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models.Enums;
using Brireria.Core.Program.Models.JsonModel;
using Brireria.Tests.Base;
using Config;
using Newtonsoft.Json.Linq;

namespace Brireria.Tests.Program;

public class AiWatermarkTests
{
    /// <summary>
    /// Reads BaseTestFolders.Root once, before any test here builds a path from the common folders.
    /// </summary>
    static AiWatermarkTests() => _ = BaseTestFolders.Root;

    [Fact]
    public void PageWithAiMediaGetsTheWatermarkImageOnTopAtTheChosenCorner()
    {
        var icon = CommonFolderHelper.GetStartupPath("AiWatermark.png", "Images");
        // Writes a small file at the icon path so that the converter has a file to list as media.
        File.WriteAllBytes(icon, [0x89, 0x50, 0x4E, 0x47, 9, 9]);
        var generated = ProgramSamples.Widget(MediaTypeEnum.PICTURE, 5000);
        generated.AiGenerated = true;
        var window = new WidgetContainerData { Name = "window", ZOrder = 3, Border = new Border(), Layout = ProgramSamples.Layout("0%", "0%", "50%", "50%") };
        window.Contents.Widgets.Add(generated);
        var aiPage = ProgramSamples.Page("TIMES", 1);
        aiPage.Page.WidgetContainers.Add(window);
        // The second page holds only a plain picture. It is the page that must get no overlay.
        var program = ProgramSamples.Program("ai", aiPage, ProgramSamples.Page("TIMES", 1, ProgramSamples.Widget(MediaTypeEnum.PICTURE, 5000)));
        var media = new List<DesUnit>();
        CommonAppConfig.AiWatermarkEnabled = true;
        CommonAppConfig.AiWatermarkPosition = 2; // bottom right
        try
        {
            var plan = ConvertProtocolFactory.CreateProtocolConvert(ProtocolType.Normal).ToJson(program, ProgramSamples.Device(), ref media);

            var pages = JObject.Parse(plan.Playlists.Single().Protocol)["sceneItems"]!;
            var overlay = pages[0]!["page"]!["widgetContainers"]!.Single(c => (string)c["name"]! == "ai-watermark-window");
            // 1920x1080: 33 px high (3% of 1080), 49 px wide (88:60), 17 px from the right and bottom edges.
            Assert.Equal(new[] { "96.5625%", "95.3704%", "2.5521%", "3.0556%" }, new[] { "x", "y", "width", "height" }.Select(k => (string)overlay["layout"]![k]!));
            // One above the window's ZOrder of 3, so the mark is drawn over the AI widget's
            // window.
            Assert.Equal(4, (int)overlay["zOrder"]!);
            Assert.DoesNotContain(pages[1]!["page"]!["widgetContainers"]!, c => (string)c["name"]! == "ai-watermark-window");
            Assert.Contains(media, m => m.Url == icon);
            // The terminal is not asked to draw its own mark on top of the image.
            Assert.False(plan.AiWaterMark.Visible);
        }
        finally
        {
            CommonAppConfig.AiWatermarkEnabled = false;
        }
    }
}
