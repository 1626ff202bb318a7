/*
 * Three checks on converters from ConvertProtocolFactory. The first turns a one-page program into
 * playlist JSON, a schedule-constraint file and a media list. It then writes the plan through
 * ConvertToJsonFile and reads the plan list back from disk. The second compares the JT converter's
 * text output character for character. The third converts a schedule with two relations, checks
 * that the constraints are ordered and numbered by descending priority, and checks that each
 * relation points at the playlist file of its own program.
 */
using Brireria.Core.Program.Convert;
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models.Enums;
using Brireria.Core.Program.Models.JsonModel;
using Brireria.Tests.Base;
using Config;
using Newtonsoft.Json.Linq;

namespace Brireria.Tests.Program;

public class ConvertTests
{
    static ConvertTests() => _ = BaseTestFolders.Root;

    [Fact]
    public void ProgramConvertsToTheTerminalFilesAndIsWrittenAsAPlanList()
    {
        var program = ProgramSamples.Program("convert", ProgramSamples.Page("TIMES", 1,
            ProgramSamples.Widget(MediaTypeEnum.PICTURE, 5000),
            ProgramSamples.Widget(MediaTypeEnum.PICTURE, 8000, x: "960")));
        var media = new List<DesUnit>();

        var plan = ConvertProtocolFactory.CreateProtocolConvert(ProtocolType.Normal).ToJson(program, ProgramSamples.Device(), ref media);

        var playlist = JObject.Parse(plan.Playlists.Single(p => p.FileName == "playlist0.json").Protocol);
        var page = playlist["sceneItems"]![0]!;
        // Free widgets are sent in windows of their own; the page keeps none.
        Assert.Empty(page["page"]!["widgets"]!);
        // The second widget was made with x "960", which becomes 50% on the 1920-wide sample
        // layout. Each window takes its position from its widget.
        Assert.Equal(new[] { "0%", "50%" }, page["page"]!["widgetContainers"]!.Select(c => (string)c["layout"]!["x"]!));
        // A TIMES page with no schedule of its own gets this every-day cron, and the test pins the
        // exact string.
        Assert.Equal("0 0 0 ? * 1,2,3,4,5,6,7", (string)page["constraints"]![0]!["cron"]![0]!);
        Assert.Equal("schedule_constraint.json", plan.ScheduleConstraints.Single().FileName);
        // The media entry points at the widget's OriginalDataSource file and carries the type
        // name, not the terminal-side DataSource name.
        Assert.Contains(media, m => m.Url == ProgramSamples.Picture() && m.Type == "PICTURE");

        // Returns the path of the written plan list. The playlist files are written into the same
        // folder, as the last assertion checks.
        var planFile = new ConvertToJsonFile { Sn = "SN-TEST" }.WriteConvertProtocolToFile(plan);
        var written = JObject.Parse(File.ReadAllText(planFile));
        Assert.Equal("playlist0.json", (string)written["playlists"]![0]!["fileName"]!);
        Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(planFile)!, "playlist0.json")));
    }

    [Fact]
    public void JtProgramConvertsToTheTrafficProtocolText()
    {
        var empty = ProgramSamples.Page("DURATION", 1);
        empty.Duration = 1000;
        var page = ProgramSamples.Page("DURATION", 1, ProgramSamples.Widget(MediaTypeEnum.PICTURE, 4000));
        page.Duration = 4000;
        var program = ProgramSamples.Program("jt", empty, page);
        var media = new List<DesUnit>();

        // The picture's 4000 ms appears twice, as the page duration in param and again in
        // imgparam1. info= carries the program's 1920x1080. The section is named item2 because the
        // empty first page took number 1.
        var plan = ConvertProtocolFactory.CreateProtocolConvert(ProtocolType.JT).ToJson(program, ProgramSamples.Device(), ref media);

        // An empty page counts in items= and in the numbering but gets no section.
        Assert.Equal("[all]\r\nitems=2\r\n[item2]\r\nparam=4000,1,1,1,0,5,1\r\nimg1=0,0,picture.png,0,960,540\r\nimgparam1=4000\r\ninfo=1920,1080\r\n",
            plan.Playlists.Single().Protocol);
    }

    [Fact]
    public void ScheduleConstraintsAreNumberedByPriorityAndLinkedToTheirPrograms()
    {
        var low = ProgramSamples.Program("low", ProgramSamples.Page("TIMES", 1, ProgramSamples.Widget(MediaTypeEnum.PICTURE, 5000)));
        var high = ProgramSamples.Program("high", ProgramSamples.Page("TIMES", 1, ProgramSamples.Widget(MediaTypeEnum.PICTURE, 5000)));
        var schedule = new ScheduleData { Name = "week" };
        // Priority 10 here and 80 for the next relation. Only the high relation is all-day.
        schedule.RelationList.Add(new Schedule2Playlist { PlaylistUuid = low.Uuid, ConstraintName = "low", ConstraintPriority = 10, ConstraintCron = "0 0 8 ? * 1", ConstraintStartTime = "2025-01-01T00:00:00Z+08:00", ConstraintEndTime = "2030-01-01T00:00:00Z+08:00" });
        schedule.RelationList.Add(new Schedule2Playlist { PlaylistUuid = high.Uuid, ConstraintName = "high", ConstraintPriority = 80, ConstraintCron = "0 0 9 ? * 2", ConstraintStartTime = "2025-01-01T00:00:00Z+08:00", ConstraintEndTime = "2030-01-01T00:00:00Z+08:00", ConstraintIsCheckAllDay = true });
        var media = new List<DesUnit>();

        var plan = ConvertProtocolFactory.CreateProtocolConvert(ProtocolType.Normal).ToJson(schedule, ProgramSamples.Device(), [low, high], ref media);

        var constraints = JObject.Parse(plan.ScheduleConstraints.Single().Protocol)["constraints"]!;
        // The higher priority (80) gets constraint id 1 and comes first, so low gets 2. isAllDay
        // is compared with true, so a missing field counts as false.
        Assert.Equal(new[] { ("high", 1, true), ("low", 2, false) },
            constraints.Select(c => ((string)c["name"]!, (int)c["priority"]!, (bool?)c["isAllDay"] == true)));
        var relations = JObject.Parse(plan.PlayRelations.Single().Protocol)["relations"]!;
        // The relation is found by constraint id 1, meaning high. It uses playlist1.json because
        // playlist files follow the order of the program list [low, high], not the priority.
        var highRelation = relations.Single(r => (int)r["scheduleConstraints"]![0]!["constraintId"]! == 1);
        Assert.Equal("playlist1.json", (string)highRelation["scheduleConstraints"]![0]!["playlistRelations"]![0]!["playlistSource"]!);
        Assert.Equal(new[] { "playlist0.json", "playlist1.json" }, plan.Playlists.Select(p => p.FileName));
    }
}
