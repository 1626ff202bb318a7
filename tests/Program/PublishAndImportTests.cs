/*
 * Runs publish and import end to end against a TerminalServer that each test instance starts and
 * disposes. Each test first logs in over GatewayProtocol to get a token. It then converts a
 * program, writes the plan with ConvertToJsonFile, and hands it to Publish.PublishToDevice,
 * awaiting the result callback. Afterwards it inspects the server's State for stored files, the
 * published program and the play state. Imports call ImportFromDeviceTaskExecutor's private
 * DownloadProgram through reflection, with a callback that collects each reported status and fail
 * code in order. The last entry is taken as the outcome.
 */
using System.Text.Json.Nodes;
using brireria.Core.Device.Model.Auth;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using brireria.Core.Device.Model.Publish;
using brireria.Core.Device.Protocol;
using Brireria.Core.Program.Convert;
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models.Enums;
using Brireria.Core.Program.Models.JsonModel;
using Brireria.Core.ProgramImport.Model;
using Brireria.Core.ProgramImport.TaskImpl;
using brireria.Core.Device;
using Config;
using Brireria.Tests.Base;
using Brireria.UI.Program.Helper;
using Brireria.UI.Program.Models;
using TerminalStandIn;
using BLL.Program;
using Brireria.Base.Utils.Models;
using PublishCore = Brireria.Core.Program.Publish.Publish;

namespace Brireria.Tests.Program;

/// <summary>
/// Publish and import against the terminal stand-in. The task executors first look the device up
/// in DeviceManager, which needs WPF, so the tests enter at the step after that lookup.
/// </summary>
[Collection("Terminal")]
public sealed class PublishAndImportTests : IDisposable
{
    static PublishAndImportTests() => _ = BaseTestFolders.Root;

    /// <summary>
    /// xUnit makes one class instance per test, so each test gets its own server and State. Dispose
    /// stops it.
    /// </summary>
    private readonly TerminalServer _terminal = new TerminalServer().Start();

    public void Dispose() => _terminal.Dispose();

    /// <summary>
    /// Points a device at the server's loopback HTTPS port with the server's sn. It logs in as
    /// admin with the server's password and copies the returned token onto the device, which the
    /// later publish, list and import calls carry.
    /// </summary>
    private async Task<DeviceModel> LoggedInDevice()
    {
        var device = new DeviceModel { Sn = _terminal.State.Sn, IpAddress = "127.0.0.1", TerminalEntrancePortHttps = TerminalServer.DefaultHttpsPort, MaxWidth = 3840 };
        var login = await GatewayProtocol.Instance.PostTask<LoginResponseData>(device, "/terminal/core/v1/login",
            data: new LoginRequestData(device.Sn, "admin", _terminal.State.Password, 9, new brireria.Core.Device.Model.Publish.Source()));
        device.Token = login.Data.token;
        return device;
    }

    /// <summary>
    /// RunContinuationsAsynchronously keeps the awaiting test code from running inline inside the
    /// publisher's result callback. The call must return true (publish started). Progress reports
    /// are ignored, and the result is awaited for up to 30 seconds.
    /// </summary>
    private static async Task<ResultData<string>> Publish(DeviceModel device, Planlist plan, List<DesUnit> media, programInfoData info)
    {
        var planFile = new ConvertToJsonFile { Sn = device.Sn }.WriteConvertProtocolToFile(plan);
        var done = new TaskCompletionSource<ResultData<string>>(TaskCreationOptions.RunContinuationsAsynchronously);
        Assert.True(PublishCore.PublishToDevice(device, planFile, plan, [], media, info, new CancellationTokenSource(), (_, _) => { }, r => done.TrySetResult(r)));
        return await done.Task.WaitAsync(TimeSpan.FromSeconds(30));
    }

    /// <summary>
    /// Single throws if no program, or more than one, has the given name, so each test publishes
    /// under a distinct name.
    /// </summary>
    private JsonObject PublishedProgram(string name) => _terminal.State.Programs.Single(p => p["name"]?.ToString() == name);

    [Fact]
    public async Task PlaylistIsPublishedWithItsMediaAndKeptByTheTerminal()
    {
        var device = await LoggedInDevice();
        var program = ProgramSamples.Program("publish", ProgramSamples.Page("TIMES", 1, ProgramSamples.Widget(MediaTypeEnum.PICTURE, 5000)));
        var media = new List<DesUnit>();
        var plan = ConvertProtocolFactory.CreateProtocolConvert(ProtocolType.Normal).ToJson(program, device, ref media);

        var result = await Publish(device, plan, media, new programInfoData { uuid = program.Uuid, programName = program.Name, isSchedule = false });

        Assert.Equal(0, result.Code);
        var published = PublishedProgram("publish");
        var folder = published["uploadUrl"]!.ToString();
        // The playlist is stored under the program's uploadUrl folder. The picture is stored under
        // its md5 with a .png extension.
        Assert.Contains(folder + "/playlist0.json", _terminal.State.FilePaths);
        Assert.Contains(_terminal.State.FilePaths, p => p.EndsWith("/" + media.Single().Md5 + ".png"));
        Assert.False((bool)published["programBaseInfo"]!["isSchedule"]!);
    }

    [Fact]
    public async Task NewProgramWithTwoDroppedPicturesATextAndAClock_ArrivesWithBothPicturesAndPlays()
    {
        var device = await LoggedInDevice();
        var service = NormalSingleton<PlayListService>.Instance;
        // As "New" makes it (less the titles it looks up in the WPF resources): a stored program
        // whose one page is made as New and Add page make it.
        var program = new PlayListData { Name = "new-program", Width = 1920, Height = 1080 };
        Guid pageId = Guid.Empty;
        int order = 0;
        // AddNewPage fills in pageId and order through ref. The program is then reloaded so that
        // it holds the new page.
        Assert.True(service.AddPlayList(program) && service.AddNewPage("page 1", program.Uuid, ref pageId, ref order));
        program = service.GetPlayListDataByUuid(program.Uuid);
        // Two pictures dropped on the media list, a text and a clock from the widget bar; the page
        // adds each as a window of its own.
        var widgets = new[] { "first", "second" }.Select((name, i) =>
        {
            var path = Path.Combine(BaseTestFolders.Root, $"dropped-{name}.png");
            File.WriteAllBytes(path, [0x89, 0x50, 0x4E, 0x47, (byte)i, 9, 9]);
            return WidgetDataManager.Instance.CreateWidgetData(new DragWidgetItem<WidgetMediaStore>(WidgetTabType.Media, MediumDropHandler.StoreFile(path)))!;
        }).Concat(new[] { MediaTypeEnum.RICH_TEXT, MediaTypeEnum.DIGITAL_CLOCK }.Select(type =>
            WidgetDataManager.Instance.CreateWidgetData(new DragWidgetItem<DragItemData>(WidgetTabType.Other, new DragItemData { MediaType = type }), 1080, ProgramType.Common, 540)!)).ToList();
        foreach (var widget in widgets)
        {
            widget.Layout = ProgramSamples.Layout("0", "0", "960", "540");
            var window = new WidgetContainerData { Layout = ProgramSamples.Layout("0", "0", "960", "540") };
            window.Contents.Widgets.Add(widget);
            program!.SceneItems.Single().Page.WidgetContainers.Add(window);
        }
        // The widgets' own layouts are replaced so that each one and its window cover the top-left
        // quarter.
        Assert.True(service.UpdatePlayList(program));

        var stored = service.GetPlayListDataByUuid(program!.Uuid)!;
        var media = new List<DesUnit>();
        var plan = ConvertProtocolFactory.CreateProtocolConvert(ProtocolType.Normal).ToJson(stored, device, ref media);
        var result = await Publish(device, plan, media, new programInfoData { uuid = stored.Uuid, programName = stored.Name });

        Assert.Equal(0, result.Code);
        var pictures = widgets.Take(2).Select(w => w.DataSource).ToList();
        Assert.Equal(2, pictures.Distinct().Count());
        Assert.All(pictures, name => Assert.Contains(_terminal.State.FilePaths, p => p.EndsWith("/" + name)));
        var published = PublishedProgram(stored.Name);
        // After publishing, the terminal plays the program: its playing identifier is the
        // published one, and its state is "playing".
        Assert.Equal((published["identifier"]!.ToString(), "playing"), (_terminal.State.PlayingIdentifier, _terminal.State.PlayState));
        // The clock keeps the settings it was added with.
        var playlist = System.Text.Encoding.UTF8.GetString(_terminal.State.GetFile(published["uploadUrl"] + "/playlist0.json")!);
        // The clock's format string in the playlist is the one CreateWidgetData gave it.
        Assert.Contains("$yyyy-$MM-$dd $HH:$mm:$ss $E", playlist);
    }

    /// <summary>
    /// Invokes DownloadProgram with the device's program repository, the device, the task and the
    /// report callback. The progress integer is dropped, and the reports come back in the order
    /// they were made.
    /// </summary>
    private static List<(ProgramImportFromDeviceTaskStatus Status, ProgramImportFromDeviceFailCode Fail)> Import(DeviceModel device, ProgramImportFromDeviceTask task)
    {
        var reports = new List<(ProgramImportFromDeviceTaskStatus, ProgramImportFromDeviceFailCode)>();
        Action<ProgramImportFromDeviceTaskStatus, int, ProgramImportFromDeviceFailCode> report = (status, _, fail) => reports.Add((status, fail));
        typeof(ImportFromDeviceTaskExecutor).GetMethod("DownloadProgram", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!
            .Invoke(new ImportFromDeviceTaskExecutor(), [new DeviceControlRepositories(device).DeviceProgramRepository, device, task, report]);
        return reports;
    }

    [Fact]
    public async Task ProgramIsImportedFromTheTerminal_AndAMediaFileItLostIsReportedAsAFailedDownload()
    {
        var device = await LoggedInDevice();
        // Published from a picture that this computer no longer has, named by its md5 as the editor names it.
        var source = Path.Combine(BaseTestFolders.Root, "import-picture.png");
        File.WriteAllBytes(source, [0x89, 0x50, 0x4E, 0x47, 7, 7, 7]);
        var picture = ProgramSamples.Widget(MediaTypeEnum.PICTURE, 5000);
        picture.OriginalDataSource = source;
        // The DataSource is the file's md5 plus ".png", so the terminal stores the picture under
        // that name, which is the name the import must later download.
        picture.DataSource = Brireria.Base.Utils.Helper.FileManager.GetMD5WithFilePath(source) + ".png";
        var program = ProgramSamples.Program("import", ProgramSamples.Page("TIMES", 1, picture));
        var media = new List<DesUnit>();
        var plan = ConvertProtocolFactory.CreateProtocolConvert(ProtocolType.Normal).ToJson(program, device, ref media);
        Assert.Equal(0, (await Publish(device, plan, media, new programInfoData { uuid = program.Uuid, programName = program.Name })).Code);
        // The id as the terminal's program list hands it to the program page (DeviceProgramWindowViewModel).
        var programs = new Brireria.Bll.Program.DeviceProgramService();
        programs.SetDeviceModel(device);
        var listed = new TaskCompletionSource<ResultData<Brireria.Core.Device.Program.Model.DevicePlayListData>>();
        // Asks for the first page of up to 20 programs. The id is then taken from the entry named
        // "import".
        programs.GetDeviceProgramList(r => listed.TrySetResult(r), new Dictionary<string, string> { { "page", "1" }, { "pageSize", "20" } });
        var id = (await listed.Task.WaitAsync(TimeSpan.FromSeconds(20))).Data.programInfos.Single(p => p.name == "import").id;
        var fileName = picture.DataSource;
        // The source is deleted, so the imported picture can only come from the terminal.
        File.Delete(source);

        var imported = new ProgramImportFromDeviceTask(device.Sn, "import-1", new PlayListData { Name = "import" }, id);
        Assert.Equal((ProgramImportFromDeviceTaskStatus.ImportSuccess, ProgramImportFromDeviceFailCode.None), Import(device, imported).Last());
        var widget = imported.ProgramListData.SceneItems.Single().Page.WidgetContainers.Single().Contents.Widgets.Single();
        // The imported widget keeps the terminal-side name and a duration of 5000 ms. The
        // downloaded file holds the original bytes.
        Assert.Equal((fileName, 5000L), (widget.DataSource, widget.Duration));
        Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47, 7, 7, 7 }, File.ReadAllBytes(CommonFolderHelper.GetMediaPath(fileName)));

        // The file is removed on the terminal and in the local media folder, so the second import
        // has to download it and cannot.
        Assert.True(_terminal.State.DeleteFile("/sdcard/program/media/" + fileName));
        File.Delete(CommonFolderHelper.GetMediaPath(fileName));
        var failed = new ProgramImportFromDeviceTask(device.Sn, "import-2", new PlayListData { Name = "import" }, id);
        Assert.Equal((ProgramImportFromDeviceTaskStatus.ImportFailed, ProgramImportFromDeviceFailCode.DownloadMediaFail), Import(device, failed).Last());
        // An id the terminal does not know ends the import at the program fetch, with a single
        // GetProgramFail report.
        Assert.Equal((ProgramImportFromDeviceTaskStatus.ImportFailed, ProgramImportFromDeviceFailCode.GetProgramFail),
            Import(device, new ProgramImportFromDeviceTask(device.Sn, "import-3", new PlayListData(), "no-such-program")).Single());
    }
}
