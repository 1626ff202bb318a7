/*
 * Checks JtProgram's translation of one DURATION page into traffic-protocol text. The page holds a
 * GIF, a web page and a digital clock. ToTrafficModel returns a JtTranslatorCode, and
 * ToTrafficProtocol then renders the translated model. The expected text pins each widget's line
 * format and numbering. Setting the page duration to null turns the result into
 * PageDurationIsNull.
 */
using Brireria.Core.Program.JtProgram;
using Brireria.Core.Program.Models.Enums;
using Brireria.Core.Program.Models.JsonModel.DigitalClockMedia;
using Brireria.Tests.Base;
using Newtonsoft.Json.Linq;

namespace Brireria.Tests.Program;

public class JtWidgetTests
{
    static JtWidgetTests() => _ = BaseTestFolders.Root;

    [Fact]
    public void GifWebPageAndClockWidgetsTranslateToTheirTrafficLinesInZOrder()
    {
        var clock = ProgramSamples.Widget(MediaTypeEnum.DIGITAL_CLOCK, 10000);
        clock.ZOrder = 2;
        clock.Layout = ProgramSamples.Layout("0", "540", "960", "540");
        clock.BackgroundColor = "#000000";
        var clockInfo = new DigitalClock { Regular = "$yyyy-$MM-$dd\n$HH:$mm:$ss", TimeZone = "Asia/Shanghai", Gmt = "(GMT+08:00) Beijing" };
        clockInfo.TextAttributes.TextColor = "#FF0000";
        clockInfo.TextAttributes.Font.Family.Add("Arial");
        clockInfo.TextAttributes.Font.Size = 24;
        clockInfo.TextAttributes.Font.Style = CustomFontStyle.BOLD;
        clockInfo.TextAttributes.Font.IsUnderline = true;
        clock.Metadata = clockInfo;
        var web = ProgramSamples.Widget(MediaTypeEnum.HTML, 8000, x: "960");
        web.ZOrder = 1;
        web.DataSource = "https://example.org/board";
        web.Metadata = JObject.Parse("{\"refreshPeriod\":50}");
        // The widgets are added as clock, web, GIF, with ZOrders 2, 1 and unset. The output
        // numbers them gif1, webview2, time3, so the lines follow ascending z order, not insertion
        // order.
        var page = ProgramSamples.Page("DURATION", 1, clock, web, ProgramSamples.Widget(MediaTypeEnum.GIF, 5000));
        page.Duration = 10000;
        var program = new JtProgram(1920, 1080);

        Assert.Equal(JtTranslatorCode.Success, program.ToTrafficModel(ProgramSamples.Program("jt-widgets", page)));
        // The webview line carries the refreshPeriod 50 from Metadata. The time line carries the
        // colours without '#', the size 24 and Arial, and "GMT+08:00" taken from inside the Gmt
        // parentheses. The format's line break is written as _n_.
        Assert.Equal("[all]\r\nitems=1\r\n[item1]\r\nparam=10000,1,1,1,0,5,1\r\n"
            + "gif1=0,0,960,540,picture.png,5000,1,00000000\r\n"
            + "webview2=960,0,https://example.org/board,50,960,540\r\n"
            + "time3=0,540,960,540,10000,FF0000,000000,24,Arial,5,0,0,1,1,1,1,1,1,0,0,1,Asia/Shanghai,GMT+08:00,,$yyyy-$MM-$dd_n_$HH:$mm:$ss,,\r\n"
            + "info=1920,1080\r\n", program.ToTrafficProtocol());

        // A traffic page plays for a set time: a page without one stops the translation.
        page.Duration = null;
        Assert.Equal(JtTranslatorCode.PageDurationIsNull, program.ToTrafficModel(ProgramSamples.Program("jt-widgets", page)));
    }
}
