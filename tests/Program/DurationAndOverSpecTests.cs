/*
 * Checks how Utils totals a program's play time under each page rule, how ConvertRuleForDevice
 * maps rule names, and how OverspecManager reports media above 1080p. The duration test traces
 * concrete numbers through a TIMES page and a DURATION page. It then switches the program to a JT
 * program, where a page's set Duration replaces its calculated length. The overspec test builds a
 * minimal ProgramData with one window and checks which media come back as over-spec, and with what
 * capped size and code.
 */
using Brireria.Core.Program;
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models.Enums;
using Brireria.Core.Program.Overspec;
using Brireria.Core.Program.Overspec.DAL;
using MediaInfo = Brireria.Core.Program.Overspec.DAL.MediaInfo;

namespace Brireria.Tests.Program;

public class DurationAndOverSpecTests
{
    [Fact]
    public void TotalDurationFollowsEachPagesRule()
    {
        // A video keeps its own length; a picture shown twice counts twice; the page plays twice.
        var times = ProgramSamples.Page("TIMES", 2,
            ProgramSamples.Widget(MediaTypeEnum.VIDEO, 10000, repeatCount: 3),
            ProgramSamples.Widget(MediaTypeEnum.PICTURE, 4000, repeatCount: 2));
        var duration = ProgramSamples.Page("DURATION", 5, ProgramSamples.Widget(MediaTypeEnum.PICTURE, 1000));
        duration.Duration = 7000;
        var program = ProgramSamples.Program("rules", times, duration);

        // TIMES page: the video counts once at 10000, and the picture counts twice at 4000 × 2 =
        // 8000. The page length is the longer of these, 10000, and it plays twice for 20000. The
        // DURATION page counts its set 7000 and ignores its repeat count of 5 and its widget.
        Assert.Equal(20000 + 7000, Utils.GetTotalDurationByPlayListData(program));
        Assert.Equal(10000, times.CalculatedDuration);

        times.Duration = 3000;
        // For a JT program, the TIMES page's Duration of 3000 is used as is, in place of 10000 ×
        // 2.
        program.ProgramType = ProgramType.JtProgram;
        Assert.Equal(3000 + 7000, Utils.GetTotalDurationByPlayListData(program));

        // "times" with true gives TIMES_COMPLETE, null gives TIMES, and "Duration" is matched
        // regardless of case.
        Assert.Equal(("TIMES_COMPLETE", "TIMES", "DURATION"),
            (Utils.ConvertRuleForDevice("times", true), Utils.ConvertRuleForDevice(null, false), Utils.ConvertRuleForDevice("Duration", false)));
    }

    [Fact]
    public void OverSpecCheckCapsVideosAbove1080pWhenTheRulesLibraryHasNoAnswer()
    {
        // Wraps the given media into one page with one window, which is the whole shape IsOverSpec
        // walks.
        static ProgramData Request(params MediaInfo[] media) => new()
        {
            programUuid = "program",
            PageItems = [new PageItem { PageInfo = new PageInfo { WindowInfoList = [new WindowInfo { MediaInfos = [.. media] }] } }]
        };
        ProgramData result = null;

        Assert.False(new OverspecManager().IsOverSpec(Request(new MediaInfo { Width = "1280", Height = "720" }), ref result));
        // Only the 3840x2160 item is reported. Its entry is capped to 1920x1080, keeps its
        // mediaExtend so it can be matched back, and carries the single code -5.
        Assert.True(new OverspecManager().IsOverSpec(Request(
            new MediaInfo { Width = "3840", Height = "2160", mediaExtend = "big" },
            new MediaInfo { Width = "1280", Height = "720", mediaExtend = "small" }), ref result));

        var over = Assert.Single(result.PageItems.Single().PageInfo.WindowInfoList.Single().OverSpecInfos);
        Assert.Equal(("1920", "1080", "big", -5), (over.Width, over.Height, over.mediaExtend, over.overSpecErrorCode.Single()));
    }
}
