using System.Text;
using Base.MessageCenter;
using BLL.Program;
using Brireria.Bll.JTTraffic;
using Brireria.Bll.OldVersionUpgrade;
using Brireria.Base.Utils.Helper;
using Brireria.Core.Device.Model.JTTraffic;
using Brireria.Base.Utils.Models;
using Brireria.Core.Program.Convert;
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models.Enums;
using Brireria.Core.Program.Models.JsonModel;
using Brireria.Core.Program.Models.JsonModel.Office;
using Brireria.Core.Program.Models.JsonModel.RichText;
using Brireria.Core.Program.Models.JsonModel.WeatherMedia;
using Brireria.Core.Program.Models.JsonModel.WeatherMedia.RealTimeMedia;
using Brireria.Core.Program.ProgramCheck;
using Brireria.Core.Program.ProgramCheck.Models;
using Brireria.Core.TaskCenter;
using Brireria.Tests.Base;
using Config;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TerminalStandIn;
using Brireria.UI.Program.DataAccess;
using Brireria.UI.Program.Models;
using static Brireria.Tests.Bll.DeviceControlTests;

namespace Brireria.Tests.Program;

/// <summary>
/// Program editor jobs (013) through the program core and business-layer calls its view models make.
/// </summary>
public class EditorJobTests
{
    /// <summary>
    /// The value is discarded; only the access to BaseTestFolders.Root matters, and it happens
    /// before any test in the class runs.
    /// </summary>
    static EditorJobTests() => _ = BaseTestFolders.Root;

    /// <summary>
    /// Every test here goes through this one shared instance, so each test builds programs with
    /// their own names and uuids.
    /// </summary>
    private static PlayListService Service => NormalSingleton<PlayListService>.Instance;

    [Fact]
    public void PlaylistEdit_PagesAreAddedCopiedAndDeletedInOrder_AndACopiedProgramGetsANewIdAndName()
    {
        var program = ProgramSamples.Program("pages", ProgramSamples.Page("TIMES", 1, ProgramSamples.Widget(MediaTypeEnum.PICTURE, 5000)));
        Assert.True(Service.AddPlayList(program));
        var first = program.SceneItems[0].Uuid;
        // AddNewPage and CopyPage hand back the new page's uuid, and AddNewPage also its order
        // number, through these ref variables.
        Guid added = Guid.Empty, copy = Guid.Empty;
        int order = -1;
        Assert.True(Service.AddNewPage("P2", program.Uuid, ref added, ref order));
        // The program already holds one page at order 0, so the added page gets order 1.
        Assert.Equal(1, order);
        // True for the new page, which has no widgets; false for the first page, which holds a
        // picture widget.
        Assert.True(Service.CheckProgramPageIsNull(added, program.Uuid));
        Assert.False(Service.CheckProgramPageIsNull(first, program.Uuid));

        // A copied page goes right after its source, with new ids for it and its widgets.
        Assert.True(Service.CopyPage(first, "P1 copy", program.Uuid, ref copy));
        var stored = Service.GetPlayListDataByUuid(program.Uuid)!;
        // The copy is inserted straight after its source, so the page added earlier moves from
        // second to third place.
        Assert.Equal([first, copy, added], stored.SceneItems.Select(s => s.Uuid));
        Assert.Equal(("P1 copy", 1), (stored.SceneItems[1].Page.Name, stored.SceneItems[1].OrderNumber));
        // Both pages are read back from the store, so differing widget uuids show the copy's
        // widgets were given fresh ids.
        Assert.NotEqual(stored.SceneItems[0].Page.Widgets[0].Uuid, stored.SceneItems[1].Page.Widgets[0].Uuid);
        Assert.True(Service.DeletePage(copy, program.Uuid));
        stored = Service.GetPlayListDataByUuid(program.Uuid)!;
        // After the copy is deleted, order numbers are renumbered without a gap: the added page
        // goes back from 2 to 1.
        Assert.Equal([(first, 0), (added, 1)], stored.SceneItems.Select(s => (s.Uuid, s.OrderNumber)));
        // The added page converts for publishing: its page border holds the page's music list.
        var media = new List<DesUnit>();
        // The media list is passed by ref so the converter can fill it with the files the program
        // needs.
        var plan = ConvertProtocolFactory.CreateProtocolConvert(ProtocolType.Normal).ToJson(stored, ProgramSamples.Device(), ref media);
        // Only the two pages left after the delete appear in the first playlist's sceneItems.
        Assert.Equal(2, JObject.Parse(plan.Playlists.Single(p => p.FileName == "playlist0.json").Protocol)["sceneItems"]!.Count());

        var data = program;
        // Before the call, data and program point to the same object; the differing uuid
        // afterwards shows that data now refers to a separate copy.
        Assert.True(Service.CopyPlayList(ref data));
        Assert.NotEqual(program.Uuid, data.Uuid);
        // The copy's name is the source name with "(1)" appended, so "pages" becomes "pages(1)".
        Assert.Equal("pages(1)", data.Name);
        Assert.Equal(2, Service.GetPlayListDataByUuid(data.Uuid)!.SceneItems.Count);
        Assert.False(Service.CheckProgramIsNull(data.Uuid));
        // A freshly generated uuid matches no stored program, so the check reports it as absent.
        Assert.True(Service.CheckProgramIsNull(Guid.NewGuid().ToString()));
        Assert.True(Service.CheckProgramNameIsExists(ProgramType.Common, "pages(1)"));
        // Name lookup is scoped to the program type: "pages(1)" exists as a Common program, but
        // not as a JtProgram.
        Assert.False(Service.CheckProgramNameIsExists(ProgramType.JtProgram, "pages(1)"));
    }

    [Fact]
    public void ProgramLists_ListEachProgramTypeApart_AndADeviceKeepsItsLastProgram()
    {
        var common = ProgramSamples.Program("list-common", ProgramSamples.Page("TIMES", 1));
        var jt = ProgramSamples.Program("list-jt", ProgramSamples.Page("TIMES", 1));
        jt.ProgramType = ProgramType.JtProgram;
        Assert.True(Service.AddPlayList(common) && Service.AddPlayList(jt));

        // The type filter includes the JT program and leaves out the common one, even though both
        // were stored in the same call.
        Assert.Contains(Service.GetPlayListMetaListByProgramType(ProgramType.JtProgram), p => p.Uuid == jt.Uuid);
        Assert.DoesNotContain(Service.GetPlayListMetaListByProgramType(ProgramType.JtProgram), p => p.Uuid == common.Uuid);

        Assert.True(Service.UpdateDeviceRelatedProgram("SN-LIST", common.Uuid));
        // A second update for the same serial replaces the first link rather than adding a second
        // one.
        Assert.True(Service.UpdateDeviceRelatedProgram("SN-LIST", jt.Uuid));
        Assert.Equal(jt.Uuid, Service.QueryDeviceRelatedProgram("SN-LIST")!.ProgramId);
    }

    [Fact]
    public void PublishCheck_FindsAnEmptyPageAnEmptyWindowAMissingMediaFileAndAnEmptyWebAddress()
    {
        var missing = ProgramSamples.Widget(MediaTypeEnum.PICTURE, 5000);
        (missing.OriginalDataSource, missing.DataSource) = ("/nowhere/x.png", "nothere.png");
        var web = ProgramSamples.Widget(MediaTypeEnum.HTML, 5000);
        // A whitespace-only address counts as empty.
        web.DataSource = " ";
        var window = new WidgetContainerData { Border = new Border(), Layout = ProgramSamples.Layout("0%", "0%", "50%", "50%") };
        window.Contents.Widgets.Add(ProgramSamples.Widget(MediaTypeEnum.PICTURE, 5000));
        window.Contents.Widgets.Add(missing);
        window.Contents.Widgets.Add(web);
        var empty = new WidgetContainerData { Border = new Border(), Layout = ProgramSamples.Layout("0%", "0%", "50%", "50%") };
        // This page holds a window with three widgets (one valid, one with missing media, one with
        // a blank address) and a window with no widgets.
        var page = ProgramSamples.Page("TIMES", 1);
        page.Page.WidgetContainers.Add(window);
        page.Page.WidgetContainers.Add(empty);
        var blank = ProgramSamples.Page("TIMES", 1);

        // The check returns one result per page, in page order, and within a page its errors come
        // in the order asserted below.
        var result = ProgramCheckManager.GetInstance().ProgramCheck(ProgramSamples.Program("check", page, blank), null);

        Assert.Equal([page.Uuid, blank.Uuid], result.Select(p => p.SceneUuid));
        Assert.Equal([PublishErrorType.WidgetExistEmpty, PublishErrorType.MediaNotExist, PublishErrorType.HtmlAddressIsEmpty],
            result[0].Errors.Select(e => e.PublishErrorType));
        // The empty-window error identifies the offending container by uuid, and the missing-media
        // error identifies the widget.
        Assert.Equal(empty.Uuid, result[0].Errors[0].ErrorDataLists.Single().WidgetContainerUuid);
        Assert.Equal(missing.Uuid, result[0].Errors[1].ErrorDataLists.Single().WidgetUuid);
        // A page with no windows at all gives a single PageExistEmpty error.
        Assert.Equal(PublishErrorType.PageExistEmpty, result[1].Errors.Single().PublishErrorType);
    }

    [Fact]
    public void PropertyPanels_EditTheTypedMetadataOfALoadedWidget_AndTheEditIsSaved()
    {
        var office = ProgramSamples.Widget(MediaTypeEnum.OfficeControl, 5000);
        office.Metadata = new OfficeData { OfficeType = OfficeDataType.Excel, OnePageDuration = 3000 };
        var weather = ProgramSamples.Widget(MediaTypeEnum.SIMPLE_WEATHER, 5000);
        weather.Metadata = new WeatherMediaInfo { CityNewCode = "101010100" };
        var program = ProgramSamples.Program("panels", ProgramSamples.Page("TIMES", 1, office, weather));
        Assert.True(Service.AddPlayList(program));

        // The panels read the metadata of the loaded widget in its type and edit that object.
        var loaded = Service.GetPlayListDataByUuid(program.Uuid)!;
        var widgets = loaded.SceneItems.Single().Page.Widgets;
        // The returned object is the one held by the loaded widget, so setting a field on it is
        // enough for UpdatePlayList to save it.
        var officeData = widgets[0].GetMetadata<OfficeData>();
        officeData.InAnimationType = 3;
        var weatherInfo = widgets[1].GetMetadata<WeatherMediaInfo>();
        // Expected result: selected items become "label:key" lines, using NewName when set and
        // Name otherwise, and unselected items are left out. Here that gives
        // "Temp:$t\nHumidity:$h\n"; Weather is dropped.
        weatherInfo.SetRegular([
            new EnvironmentDataItem { Key = "$t", Name = "Temperature", NewName = "Temp", IsSelected = true },
            new EnvironmentDataItem { Key = "$w", Name = "Weather", IsSelected = false },
            new EnvironmentDataItem { Key = "$h", Name = "Humidity", IsSelected = true }], false);
        Assert.True(Service.UpdatePlayList(loaded));

        widgets = Service.GetPlayListDataByUuid(program.Uuid)!.SceneItems.Single().Page.Widgets;
        Assert.Equal((OfficeDataType.Excel, 3), (widgets[0].GetMetadata<OfficeData>().OfficeType, widgets[0].GetMetadata<OfficeData>().InAnimationType));
        // CityNewCode was not touched by the edit, so it is checked to make sure the rest of the
        // metadata survived the save.
        Assert.Equal(("Temp:$t\nHumidity:$h\n", "101010100"), (widgets[1].GetMetadata<WeatherMediaInfo>().Regular, widgets[1].GetMetadata<WeatherMediaInfo>().CityNewCode));

        // Preview scroll speed: a pixel speed is kept, a level maps to pixels (default level 3).
        Assert.Equal((25, 160, 0), (AbsWidgetMetadata.GetPreviewSpeedByPix(true, 25), AbsWidgetMetadata.GetPreviewSpeedByPix(false, 3), AbsWidgetMetadata.GetPreviewSpeedByPix(false, 0)));
    }

    [Fact]
    public void MediaLibrary_AddingAFileAlreadyStored_ReportsThatNothingWasAdded()
    {
        // A random file name gives each run its own media entry.
        var store = WidgetMediaStore.CreateByFile(Path.Combine(BaseTestFolders.Root, Guid.NewGuid() + ".png"));
        Assert.True(MediaStoreManager.GetInstance().AddMediaStore(store));
        // The same store added a second time returns false, meaning nothing was added.
        Assert.False(MediaStoreManager.GetInstance().AddMediaStore(store));
    }
}

/// <summary>Shares the task centre with TaskCenterRetryTests.</summary>
[Collection("TaskCenter")]
public class EditorPublishProgressTests
{
    /// <summary>
    /// Only the access to BaseTestFolders.Root matters; the value is thrown away.
    /// </summary>
    static EditorPublishProgressTests() => _ = BaseTestFolders.Root;

    /// <summary>Waits for the gate, then reports half way and done.</summary>
    private sealed class GatedExecutor(ManualResetEventSlim gate) : ITaskExecutor
    {
        /// <summary>
        /// Each task run first blocks until the test opens the gate, then reports 40% and success.
        /// If the gate is not opened within ten seconds, it reports anyway.
        /// </summary>
        public void ExecuteAsync(TaskMetadata task, Action<(CustomTaskStatus status, int percent, string note)> onUpdate)
        {
            gate.Wait(TimeSpan.FromSeconds(10));
            onUpdate((CustomTaskStatus.Loading, 40, ""));
            onUpdate((CustomTaskStatus.Success, 100, ""));
        }
    }

    [Fact]
    public void PublishToTwoTerminals_TheEditorIsToldTheMeanProgressAndTheFinishedCount()
    {
        // An executor for TASK_CENTER download-log tasks is registered on the publish manager, so
        // its task group reports progress through the gated executor.
        var manager = PublichTaskManager.GetInstance();
        var gate = new ManualResetEventSlim();
        manager.AddTaskExecutor(TaskType.DOWNLOAD_LOG, new GatedExecutor(gate));
        var progress = new List<(int, int, int)>();
        var done = new ManualResetEventSlim();
        // The handler runs on the task thread. Filtering on the task name drops messages from
        // other groups, and the lock guards the list the test reads.
        using var subscription = MessageCenter.Instance.Subscribe(MessageType.TASK_CENTER_TASK_GROUP_PROGRESS_CHANGED, (_, e) =>
        {
            if (e.Data is not TaskGroupProgressInfo p || p.TaskName != "group-progress") return;
            lock (progress) progress.Add((p.TotalProgress, p.CompletedCount, p.TaskCount));
            if (p.CompletedCount == 2) done.Set();
        });

        // Both tasks share one TaskName, so they form a single group of two. The gate holds them
        // until both are queued.
        var tasks = new[] { "SN-A", "SN-B" }.Select(sn => manager.AddTask(new CustomTask { TaskType = TaskType.DOWNLOAD_LOG, TaskName = "group-progress", DeviceSn = sn, TaskContent = "{}" })).ToList();
        gate.Set();

        Assert.True(done.Wait(TimeSpan.FromSeconds(10)));
        // Traced with one task at a time: A at 40 with B at 0 gives 20; A done gives 50 with one
        // finished; B at 40 gives (100+40)/2 = 70; B done gives 100 with both finished.
        Assert.Equal([(20, 0, 2), (50, 1, 2), (70, 1, 2), (100, 2, 2)], progress);
        // The tasks are removed so they do not remain in the task centre shared with other tests.
        tasks.ForEach(manager.RemoveTask);
    }
}

[Collection("Terminal")]
public class EditorPartialUpdateTests
{
    [Fact]
    public async Task PartialUpdate_SentToASlotIsListedByTheTerminal_AndRemovedFromTheJtList()
    {
        using var terminal = new TerminalServer().Start();
        var service = PartialUpdateService.Instance;
        service.SetDeviceModel(await LoggedInDevice());
        // PartialUpdateViewModel sends the whole JT program as indented JSON to the checked slot.
        var program = new JtPlayListData { Name = "partial", ProgramType = ProgramType.JtProgram };
        // The program is sent as UTF-8 bytes of indented JSON.
        var content = Encoding.UTF8.GetBytes(iJsonConvert.SerializeObject(program, Formatting.Indented));

        // Call wraps the callback result: the outer result reports the call, and Data carries the
        // service's own bool.
        Assert.True((await Call<bool>(cb => service.SetPartialUpdate(3, content, cb))).Data);
        var listed = await Call<JtFileInfo>(service.GetPartialUpdate);
        Assert.True(listed.IsSuccess && listed.Data.IsSuccess);
        // The terminal lists stored partial updates by slot number, so slot 3 appears as the file
        // name "3".
        Assert.Equal(["3"], listed.Data.FileNames);

        Assert.True((await Call<bool>(cb => service.RemovePartialUpdate(3, cb))).Data);
        // After removal, the listing for the same terminal is empty.
        Assert.Empty((await Call<JtFileInfo>(service.GetPartialUpdate)).Data.FileNames);
    }
}

/// <summary>
/// The rules the first start applies to page-switching texts of the previous program's database
/// (MainWindowViewModel runs them on each migrated rich-text widget).
/// </summary>
public class OldPageSwitchTextDurationTests
{
    [Fact]
    public void OldPageSwitchText_PerPageTimeIsClampedToMilliseconds_AndAZeroDurationBecomesPerPageTimesPages()
    {
        // Expected values: a negative per-page time becomes 0, and a very large one is held at
        // int.MaxValue rather than overflowing.
        Assert.Equal(0, OldDbDurationMigrationPolicy.NormalizeArchTextPageSwitchRemainDurationMillis(-5, "V1.2.0.S3.M10"));
        Assert.Equal(int.MaxValue, OldDbDurationMigrationPolicy.NormalizeArchTextPageSwitchRemainDurationMillis(3_000_000, "V1.2.0.S3.M9"));

        // A legacy text marked page-switching only at the top gets the page-switch structure it lacks.
        var text = new RichTextInfo { Type = SwitchingType.PAGE_SWITCH, Content = new RichTextContent { Paragraphs = [new(), new(), new(), new()] } };
        // Without this call the text has no PageSwitchAttributes, and the next line would have
        // nothing to set.
        OldDbDurationMigrationPolicy.EnsureLegacyPageSwitchRichTextStructure(text);
        text.Content.DisplayStyle.PageSwitchAttributes.RemainDuration = 3000;
        var (empty, longer) = (new WidgetData { Duration = 0 }, new WidgetData { Duration = 20000 });
        OldDbDurationMigrationPolicy.FillWidgetTotalDurationIfZero(empty, text);
        OldDbDurationMigrationPolicy.FillWidgetTotalDurationIfZero(longer, text);
        // Four paragraphs at 3000 ms each fill the zero duration with 12000. The widget that
        // already has 20000 is left unchanged, because only a zero duration is filled.
        Assert.Equal((12000L, 20000L), (empty.Duration, longer.Duration));

        // An explicit scrolling style wins over the top-level type: no duration is derived.
        var scrolling = new RichTextInfo { Type = SwitchingType.PAGE_SWITCH, Content = new RichTextContent { DisplayStyle = new DisplayStyle { Type = SwitchingType.SCROLL } } };
        var widget = new WidgetData();
        OldDbDurationMigrationPolicy.FillWidgetTotalDurationIfZero(widget, scrolling);
        // Besides leaving the duration at 0, the widget's page-switch attributes are never
        // created.
        Assert.Equal((0L, null), (widget.Duration, scrolling.Content.DisplayStyle.PageSwitchAttributes));
    }
}
