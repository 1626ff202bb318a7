/*
 * Tests each device control repository against a local TerminalServer that is started for every
 * test and disposed after it, so each test begins with fresh terminal state. A test logs in over
 * the gateway login route to get a DeviceModel carrying a token, builds DeviceControlRepositories
 * from it, sets a value through one repository, then reads it back through the matching getter or
 * checks the server's State directly. Call turns the repositories' callback-style methods into
 * awaitable tasks that complete on the first result. Some tests seed the server first, such as a
 * program through PutProgramOnTerminal, so that play and log actions have something to act on. The
 * Terminal collection stops these tests from running alongside other tests that use a terminal.
 */
using System.IO.Compression;
using System.Text.Json.Nodes;
using brireria.Core.Device;
using brireria.Core.Device.Control.DisplayEcho.Model;
using brireria.Core.Device.Control.Publish;
using brireria.Core.Device.Control.NetWork;
using brireria.Core.Device.Control.PlayControl.Model;
using brireria.Core.Device.Control.VideoSource.Model;
using brireria.Core.Device.Model.Auth;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using brireria.Core.Device.Model.Publish;
using brireria.Core.Device.Model.Publish.Enum;
using brireria.Core.Device.Protocol;
using Brireria.Core.Device.Control.DisplayControl.Model;
using Brireria.Core.Device.Control.ExternalDevice.Model;
using Brireria.Core.Device.Control.NetWork.model;
using Brireria.Core.Device.Control.Power.Model;
using Brireria.Core.Device.Control.TimeManager.Model;
using Brireria.Core.Device.Control.Upgrade.Online;
using Brireria.Core.Device.Model.Upgrade;
using Brireria.Core.Device.Control.ScreenConfig.Model;
using Brireria.Core.Device.Control.ServerConfig;
using Brireria.Core.Device.Control.ServerConfig.Model;
using Brireria.Core.Device.Control.Tools.Model;
using Brireria.Core.Device.DownLoadLog.PlayLog;
using Brireria.Core.Device.Log.Mode;
using Brireria.Core.Device.Log.Model;
using brireria.Core.Device.Control.Brightness.Model;
using Brireria.Core.Device.Program.Model;
using Brireria.Core.Device.SelfCheck.Model;
using TerminalStandIn;
using FileInfo = brireria.Core.Device.Model.Publish.FileInfo;
using ScreenInfo = Brireria.Core.Device.Control.ScreenConfig.Model.ScreenInfo;
using Source = brireria.Core.Device.Model.Publish.Source;
using RebootData = brireria.Core.Device.Control.Reboot.Model.RebootData;
using RebootCondition = brireria.Core.Device.Control.Reboot.Model.Condition;
using ExecutionTypeEnum = brireria.Core.Device.Control.Reboot.Model.ExecutionTypeEnum;

namespace Brireria.Tests.Device;

/// <summary>
/// The control jobs of part 007 (each through its gateway repository) against the terminal stand-in.
/// </summary>
[Collection("Terminal")]
public sealed class DeviceControlJobTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new class instance for each test, so every test gets its own server and
    /// state.
    /// </summary>
    private readonly TerminalServer _terminal = new TerminalServer().Start();

    /// <summary>
    /// xUnit calls this after each test to stop that test's server.
    /// </summary>
    public void Dispose() => _terminal.Dispose();

    /// <summary>Runs a callback-style repository call and waits for its one result.</summary>
    private static async Task<T> Call<T>(Action<Action<T>> start)
    {
        // Continuations run asynchronously so that the test code after the await does not run
        // inline on whichever thread invokes the repository callback.
        var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        // TrySetResult ignores any later invocation of the callback instead of throwing, so only
        // the first result counts.
        start(r => done.TrySetResult(r));
        // If no callback arrives within 20 seconds, WaitAsync throws a TimeoutException and the
        // test fails instead of hanging.
        return await done.Task.WaitAsync(TimeSpan.FromSeconds(20));
    }

    /// <summary>
    /// Points the device at loopback on the server's default HTTPS port and logs in as admin with
    /// the password the server holds. Every repository built from the returned device uses the
    /// token from this login.
    /// </summary>
    private async Task<DeviceModel> LoggedIn()
    {
        var device = new DeviceModel { Sn = _terminal.State.Sn, IpAddress = "127.0.0.1", TerminalEntrancePortHttps = TerminalServer.DefaultHttpsPort };
        var login = await GatewayProtocol.Instance.PostTask<LoginResponseData>(device, "/terminal/core/v1/login",
            data: new LoginRequestData(device.Sn, "admin", _terminal.State.Password, 9, new Source()));
        // Repositories created later read the token from the device, so it must be stored before
        // DeviceControlRepositories is constructed.
        device.Token = login.Data.token;
        return device;
    }

    /// <summary>
    /// Seeds the program with identifier p1 and name "clip". The play, operation log and play log
    /// tests expect that name to come back.
    /// </summary>
    private void PutProgramOnTerminal() =>
        _terminal.State.AddProgram(new JsonObject { ["identifier"] = "p1", ["name"] = "clip", ["programType"] = "program" });

    [Fact]
    public async Task PowerRelay_SwitchedByNameIsReadBack()
    {
        // The power page names the relay and its status only.
        var power = new DeviceControlRepositories(await LoggedIn()).PowerRepository!;
        // Only the Standby relay is sent.
        var set = await Call<ResultData<List<RelayPower>>>(a => power.SetRelayPowerInfo([new RelayPower { Name = "Standby", Status = 1 }], a));
        Assert.True(set.IsSuccess);
        var relays = await Call<ResultData<RelayPowerInfo>>(power.GetRelayPowerInfo);
        // The test never sends Power, so its expected status of 1 is whatever the server already
        // holds; setting Standby must leave Power as it was.
        Assert.Equal((1, 1), (relays.Data.RelayStatus.Single(r => r.Name == "Power").Status, relays.Data.RelayStatus.Single(r => r.Name == "Standby").Status));
    }

    [Fact]
    public async Task TimedReboot_IsKeptAsThePolicyWithoutRebooting_AndTheNtpTimeSourceIsReadBack()
    {
        var repositories = new DeviceControlRepositories(await LoggedIn());
        var reboot = repositories.RebootRepository!;
        // The reboot count is captured before the policy is saved, so the check at the end shows
        // that saving it caused no reboot.
        var reboots = _terminal.State.RebootCount;
        // The enum name is upper-cased, so Def is sent as "DEF".
        var timed = new RebootData { ExecutionType = ExecutionTypeEnum.Def.ToString().ToUpper() };
        timed.Conditions.Add(new RebootCondition { Cron = ["0 0 3 ? * 1,2,3,4,5,6,7"], Enable = true });
        // The saved cron must come back unchanged as the single condition's single entry.
        Assert.True((await Call<ResultData<RebootData>>(a => reboot.SetRebootSolution(timed, a))).IsSuccess);
        Assert.Equal("0 0 3 ? * 1,2,3,4,5,6,7", (await Call<ResultData<RebootData>>(reboot.GetRebootSolution)).Data.Conditions.Single().Cron.Single());
        Assert.Equal(reboots, _terminal.State.RebootCount);

        var time = repositories.TimeMageManagerRepository!;
        // The NTP server is set to loopback; the read-back checks both the outer Enabled flag and
        // this server address.
        var ntp = new CorrectTimeConfig { Enabled = true, Ntp = new Ntp { Enable = true, Server = "127.0.0.1" } };
        Assert.True((await Call<ResultData<object>>(a => time.SetCorrectTimeConfig(ntp, a))).IsSuccess);
        var read = (await Call<ResultData<CorrectTimeConfig>>(time.GetCorrectTimeInfo)).Data;
        Assert.Equal((true, "127.0.0.1"), (read.Enabled, read.Ntp.Server));
    }

    [Fact]
    public async Task OnlineUpgrade_WithoutAPackageIsRefused_AndAFoundPackageIsInstalled()
    {
        var device = await LoggedIn();
        // UpgradeForOta is set on the device before DeviceControlRepositories is built from it.
        device.SFConfig = new SupportedFunctionConfig("1");
        device.SFConfig.ConfigInfo.UpgradeForOta = true;
        // The cast gives access to the OTA calls through the IOtaUpgradeRespository interface.
        var ota = (IOtaUpgradeRespository)new DeviceControlRepositories(device).OtaUpgradeRespository!;
        // The server has no OtaPackage yet, so version detection must report failure.
        Assert.False((await Call<ResultData<VersionResult>>(ota.DetectVersion)).IsSuccess);

        // Once the server holds a package, detection reports that package's version and url, and
        // the url is passed straight back to SendOtaUpgrade.
        _terminal.State.OtaPackage = new JsonObject { ["version"] = "V5.1.0", ["url"] = "http://127.0.0.1:1/ota.zip", ["size"] = 1024 };
        var found = (await Call<ResultData<VersionResult>>(ota.DetectVersion)).Data;
        Assert.Equal("V5.1.0", found.Version);
        Assert.True((await Call<ResultData<SendOtaUpgradeResult>>(a => ota.SendOtaUpgrade(found.Url, a))).IsSuccess);
        // Polls up to 100 times at 100 ms intervals (about 10 seconds) until Stage is 3. The loop
        // also ends on timeout, and the version check below then decides the result.
        for (var i = 0; i < 100 && (await Call<ResultData<OtaUpgradeState>>(ota.GetUpgradeState)).Data.Stage != 3; i++) await Task.Delay(100);
        Assert.Equal("V5.1.0", _terminal.State.SystemVersion);
    }

    [Fact]
    public async Task Network_WiredWifiAndApnSettingsAreReadBack()
    {
        var network = new DeviceControlRepositories(await LoggedIn()).NetWorkRepository!;
        // A single Ethernet entry is built with true, which the read-back below checks as
        // DHCPEnabled.
        var wired = new EthernetListData([new EthernetConfiguration(true)]);
        Assert.True((await Call<ResultData<EthernetListData>>(a => network.SetNetworkConfiguration(wired, a))).IsSuccess);
        Assert.True((await Call<ResultData<EthernetListData>>(network.GetNetworkConfiguration)).Data.EthernetList.Single().DHCPEnabled);

        Assert.True((await Call<ResultData<object>>(a => network.SetWifiEnabled(true, a))).IsSuccess);
        // Enabling Wi-Fi with true must read back as OpenState 1.
        Assert.Equal(1, (await Call<ResultData<WifiState>>(a => network.GetWifiEnabled(a))).Data.OpenState);

        // One APN entry; only its Apn value is checked on read-back.
        var apns = new APNs { ApnList = [new ApnInfo { Id = "1", CarrierName = "carrier", Apn = "internet" }] };
        Assert.True((await Call<ResultData<object>>(a => network.SetAPNInfo(apns, a))).IsSuccess);
        Assert.Equal("internet", (await Call<ResultData<APNs>>(network.GetAPNInfo)).Data.ApnList.Single().Apn);
    }

    [Fact]
    public async Task VideoSource_SwitchedSourceBecomesTheCurrentOne()
    {
        var video = new DeviceControlRepositories(await LoggedIn()).VideoSourceRepository!;
        Assert.True((await Call<ResultData<object>>(a => video.SwitchSource(1, a))).IsSuccess);
        // After switching, the source passed to SwitchSource must be reported as CurrentSource.
        Assert.Equal(1, (await Call<ResultData<AllVideoSourceInfo>>(video.GetALLVideoSourceInfo)).Data.CurrentSource);
    }

    [Fact]
    public async Task PlayControl_PlayPauseResume_AndVolume()
    {
        // Without a program on the server, the play commands would have nothing to act on.
        PutProgramOnTerminal();
        var repositories = new DeviceControlRepositories(await LoggedIn());
        var play = repositories.PlayControlRepository!;
        var programs = repositories.DeviceProgramRepository!;

        Assert.True((await Call<ResultData<object>>(play.RestartPlayAll)).IsSuccess);
        // As asserted here, statusCode is 1 after a restart and 0 after a pause.
        Assert.Equal(1, (await programs.GetPlayState()).Data.statusCode);
        Assert.True((await Call<ResultData<object>>(play.PausePlayAll)).IsSuccess);
        Assert.Equal(0, (await programs.GetPlayState()).Data.statusCode);
        Assert.True((await Call<ResultData<object>>(play.ResumePlayAll)).IsSuccess);
        // A second resume right after a successful one is expected to fail, because playback is
        // already running.
        Assert.False((await Call<ResultData<object>>(play.ResumePlayAll)).IsSuccess);

        Assert.True((await Call<ResultData<Volume>>(a => play.SetVolume(new Volume(0.25f), a))).IsSuccess);
        // The float 0.25 is compared as a double to 3 decimal places, which absorbs rounding in
        // the float conversion.
        Assert.Equal(0.25, (await Call<ResultData<Volume>>(play.GetVolume)).Data.Ratio, 3);
        // VolumeRepository is awaited directly rather than using a callback, takes a whole number,
        // and reports success as Result 0.
        Assert.Equal(0, (await repositories.VolumeRepository!.SetVolume(50)).Result);
    }

    [Fact]
    public async Task DisplayControl_TestPatternIsSent_AndScreenshotGoesDarkWhenTheScreenIsOff()
    {
        var repositories = new DeviceControlRepositories(await LoggedIn());
        var display = repositories.DisplayControlRepository!;
        Assert.True((await Call<ResultData<object?>>(a => display.SetSolidColorTest(new DisplayControlModel.SolidColorTest { Color = 2 }, a))).IsSuccess);
        // The test pattern is closed again before the screenshots, so the first shot shows normal
        // output.
        Assert.True((await Call<ResultData<object?>>(display.CloseTest)).IsSuccess);

        // Both screenshots use the same 16×9 PNG request, so any difference between them comes
        // from the display mode alone.
        var request = new ScreenShotRequestData(16, 9, "png");
        var lit = await repositories.DisplayEchoRepository!.GetScreenShotV2(request, CancellationToken.None);
        // The result of this mode switch is not asserted; the test only checks that the screenshot
        // taken afterwards differs.
        await Call<ResultData<object?>>(a => display.SetDisplayControlMode(new DisplayControlModel.ControlMode { State = 3 }, a));
        var dark = await repositories.DisplayEchoRepository.GetScreenShotV2(request, CancellationToken.None);
        // The first four bytes must be the PNG file signature 0x89 'P' 'N' 'G'.
        Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, lit![..4]);
        Assert.NotEqual(lit, dark);
    }

    [Fact]
    public async Task ExternalDevice_SensorSettingsAreReadBack()
    {
        var external = new DeviceControlRepositories(await LoggedIn()).ExternalDeviceRepository!;
        var sensors = new SensorList();
        sensors.Sensors.Add(new Sensor { SensorId = 7, Connected = true });
        Assert.True((await Call<ResultData<SensorList>>(a => external.SetSensorInfo(sensors, a))).IsSuccess);
        Assert.Equal(7, (await Call<ResultData<SensorList>>(external.GetSensorInfo)).Data.Sensors.Single().SensorId);
    }

    [Fact]
    public async Task ServerConfig_CalranoAndCareBindingsAreReadBack()
    {
        var server = new DeviceControlRepositories(await LoggedIn()).ServerConfigRepository!;
        // BindServer and GetBindStatus return their results directly, without callbacks.
        Assert.True(server.BindServer(new MessData { baseUrl = "http://127.0.0.1:1/calrano", username = "u", password = "p" }).IsSuccess);
        Assert.Equal("http://127.0.0.1:1/calrano", server.GetBindStatus().Data.BaseUrl);

        // The Care binding reports through a callback, but its status is read synchronously
        // afterwards.
        var care = await Call<ResultData<CareBindResponse>>(a => server.BindCareServer(new CareBindRequest { Url = "http://127.0.0.1:1/care", UserName = "u" }, a));
        Assert.True(care.IsSuccess);
        Assert.Equal("http://127.0.0.1:1/care", server.GetCareBindStatus().Data.Url);
    }

    [Fact]
    public async Task ScreenConfig_TopologyAndRealResolutionAreReadBack()
    {
        var screen = new DeviceControlRepositories(await LoggedIn()).ScreenControlRepository!;
        var config = new ScreenConfigInfo();
        // A single screen with 2 × 3 units; only XCount is checked on read-back.
        config.ScreenAttributes.Add(new ScreenInfo { ID = 1, XCount = 2, YCount = 3 });
        Assert.True((await Call<ResultData<OverLoadInfo>>(a => screen.SetScreenConfigInfo(config, a))).IsSuccess);
        Assert.Equal(2, (await Call<ResultData<ScreenConfigInfo>>(screen.GetScreenConfigInfo)).Data.ScreenAttributes.Single().XCount);

        // The real resolution is set to 640 × 480; only Width is checked on read-back.
        Assert.True((await Call<ResultData<object>>(a => screen.SetRealScreenResolution(640, 480, a))).IsSuccess);
        Assert.Equal(640, (await Call<ResultData<ScreenSize>>(screen.GetRealScreenResolution)).Data.Width);
    }

    [Fact]
    public async Task ToolsAndVersion_FirmwareVersionIsReported_AndAdbStateIsReadBack()
    {
        var repositories = new DeviceControlRepositories(await LoggedIn());
        // The firmware version comes from the network repository and must match the server's
        // serial number and system version.
        var version = await Call<ResultData<FirmwareVersionInfo>>(a => repositories.NetWorkRepository!.GetFirmwareVersion(a));
        Assert.Equal(_terminal.State.Sn, version.Data.Sn);
        Assert.Equal(_terminal.State.SystemVersion, version.Data.SystemVersion);

        var tools = repositories.ToolsRepository!;
        Assert.True((await Call<ResultData<object>>(a => tools.SetADBStateInfo(new ADBModel { Value = ADBModel.USB_AVAILABLE }, a))).IsSuccess);
        Assert.Equal(ADBModel.USB_AVAILABLE, (await Call<ResultData<ADBModel>>(tools.GetADBStateInfo)).Data.Value);
    }

    [Fact]
    public async Task RunningLog_IsZippedOnTheTerminal_AndDownloads()
    {
        var log = new DeviceControlRepositories(await LoggedIn()).LogRepository!;
        // The log path is fetched first because its ZipUrl is the remote source for the download
        // below.
        var path = await Call<ResultData<LogPathMode>>(log.GetRunningLogFtpPath);
        // Result must be true, meaning the running log has been zipped on the terminal.
        Assert.True((await Call<ResultData<LogStateMode>>(log.CheckRunningLogZip)).Data.Result);

        // A fresh temporary folder for each run keeps the download path from colliding with
        // earlier files.
        var local = Path.Combine(Directory.CreateTempSubdirectory("device-log-").FullName, "running.zip");
        Assert.True((await Call<ResultData<GatewayFilePath>>(a => log.DownloadLog(local, path.Data.ZipUrl, a))).IsSuccess);
        using var zip = ZipFile.OpenRead(local);
        using var text = new StreamReader(zip.GetEntry("running.log")!.Open());
        // The login performed by LoggedIn must appear in the running log inside the zip.
        Assert.Contains("login 'admin'", text.ReadToEnd());
    }

    [Fact]
    public async Task OperationLog_RowsCarryWhatWasDone_NewestFirst()
    {
        PutProgramOnTerminal();
        var repositories = new DeviceControlRepositories(await LoggedIn());
        // A brightness change and a play restart produce exactly two operation log rows, in that
        // order.
        Assert.True((await Call<ResultData<BrightValue>>(a => repositories.BrightnessRepository!.SetScreenBrightness(new BrightValue(40), a))).IsSuccess);
        Assert.True((await Call<ResultData<object>>(repositories.PlayControlRepository!.RestartPlayAll)).IsSuccess);

        // With PageSize 1, two rows give two pages; page 1 holds the newest row, which is the play
        // restart.
        var log = (await Call<ResultData<RunRecordQueryResponse>>(a => repositories.LogRepository!.GetRunRecordList(new RunRecordQueryRequest { PageSize = 1 }, a))).Data;
        Assert.Equal((1, 2, 2L), (log.CurrentPage, log.TotalPages, log.TotalCount));
        var played = log.Records.Single();
        // Type, action, detail and result codes are compared exactly as the server records them
        // for a play restart.
        Assert.Equal((107, 12, 8001, 1), (played.Type, played.Action, played.Detail, played.Result));
        Assert.Contains("\"PlayName\":\"clip\"", played.Value);
        // Page 2 holds the older row, the brightness change, whose detail includes the value 40
        // that was sent.
        var brightness = (await Call<ResultData<RunRecordQueryResponse>>(a => repositories.LogRepository!.GetRunRecordList(new RunRecordQueryRequest { Page = 2, PageSize = 1 }, a))).Data.Records.Single();
        Assert.Equal((103, 10, 4003, 3000), (brightness.Type, brightness.Action, brightness.Detail, brightness.SubAction));
        Assert.Contains("\"Brightness\":40", brightness.Value);
    }

    [Fact]
    public async Task PlayLog_TodaysLogIsFound_AndItsEntriesNameTheProgramPlayed()
    {
        // PlayLogDownloadService.ExecuteExportAsync joins these steps, then writes CSV/XLS through WPF resources.
        PutProgramOnTerminal();
        var device = await LoggedIn();
        var repositories = new DeviceControlRepositories(device);
        // Restarting and then pausing playback produces play log entries for the seeded program.
        await Call<ResultData<object>>(repositories.PlayControlRepository!.RestartPlayAll);
        await Call<ResultData<object>>(repositories.PlayControlRepository.PausePlayAll);

        // The range runs from one day before now to one day after now in UTC, and exactly one log
        // date is expected inside it.
        var found = await PlayLogDownloadService.PrefetchLogsInRangeAsync(device, DateTime.UtcNow.AddDays(-1), DateTime.UtcNow.AddDays(1));
        Assert.Equal(PlayLogPrefetchStatus.Success, found.Status);
        var local = Path.Combine(Directory.CreateTempSubdirectory("device-playlog-").FullName, "day.json");
        // The remote path of that day's JSON log is built from the base URL and the date that was
        // found.
        var remote = PlayLogDownloadService.BuildRemoteJsonPath(found.BaseUrl, found.DatesInRange.Single());
        Assert.True((await Call<ResultData<GatewayFilePath>>(a => repositories.LogRepository!.DownloadLog(local, remote, a))).IsSuccess);
        // The downloaded day log must parse to a single entry naming the seeded program "clip".
        Assert.Equal("clip", PlayLogDownloadService.ParseJsonLogFile(local).Single().MediaName);
    }

    /// <summary>
    /// A minimal repository subclass used to call RetryTransferFile directly.
    /// </summary>
    private sealed class Uploader(DeviceModel device) : brireria.Core.Device.Control.BaseRepository(device)
    {
        /// <summary>
        /// Uploads to a fixed remote path, ignores progress, and passes default for the final
        /// argument.
        /// </summary>
        public void Send(string localPath, Action<ResultData<GatewayFilePath>> onResult) => RetryTransferFile(localPath, "/sdcard/program/x", onResult, _ => { }, default);
    }

    [Fact]
    public async Task FileUpload_ThatThrowsOnEveryAttemptIsReportedFailed()
    {
        // The publish's file upload of a path that cannot be opened for reading (here a folder): each attempt throws.
        var uploader = new Uploader(await LoggedIn());
        var done = new TaskCompletionSource<ResultData<GatewayFilePath>>();
        // A folder is passed where a file is expected, so every upload attempt throws.
        uploader.Send(Directory.CreateTempSubdirectory("device-unreadable-").FullName, r => done.TrySetResult(r));
        Assert.False((await done.Task.WaitAsync(TimeSpan.FromSeconds(80))).IsSuccess); // after three retries 15 s apart
    }

    [Fact]
    public async Task SelfCheck_RunsToTheEnd_AndItsReportDownloads()
    {
        var selfCheck = new DeviceControlRepositories(await LoggedIn()).SelfCheckRepository!;
        // Starting the self-check returns its result directly.
        Assert.True(selfCheck.StartTestCore().IsSuccess);
        ResultData<TestInfoResult> status;
        while ((status = selfCheck.GetTestStatusCore()).Data.State != 0) await Task.Delay(100);
        // When State reaches 0, every check must have completed, so both counts are equal.
        Assert.Equal(status.Data.TotalCheckNum, status.Data.CompletedCheckNum);

        // The first call returns only the PDF's remote path; the file itself is downloaded in the
        // next step.
        var report = await Call<ResultData<PdfResult>>(selfCheck.DownloadTestResultCore);
        var local = Path.Combine(Directory.CreateTempSubdirectory("device-selfcheck-").FullName, "report.pdf");
        Assert.True((await Call<ResultData<GatewayFilePath>>(a => selfCheck.DownloadSelfCheckResult(local, report.Data.PdfPath, a))).IsSuccess);
        // A PDF file starts with "%PDF", which shows that a real report arrived.
        Assert.StartsWith("%PDF", await File.ReadAllTextAsync(local));
    }

    [Fact]
    public async Task DeviceProgramList_ListsAPublishedProgram_CountsIt_AndDeletesIt()
    {
        var folder = Directory.CreateTempSubdirectory("device-programs-").FullName;
        var planList = Path.Combine(folder, "planlist.json");
        // A plan list with no pages is enough for the publish to create a program entry.
        await File.WriteAllTextAsync(planList, "{\"pages\":[]}");
        // The md5 field holds a fixed text, while the length is the file's real size.
        var files = new List<FileDetailInfo> { new(FileType.Planlist, new FileInfo(planList, "md5", new System.IO.FileInfo(planList).Length, "planlist.json")) };
        var repositories = new DeviceControlRepositories(await LoggedIn());
        // A new uuid for each run keeps this program distinct.
        var request = new PublishRequest(new programInfoData { uuid = Guid.NewGuid().ToString("N"), programName = "listed" });
        // Publish progress is ignored; only the final result completes the wait.
        await Call<ResultData<string>>(a => repositories.PublishRepository!.Publish((_, _) => { }, r => a(r), files, request));

        var programs = repositories.DeviceProgramRepository!;
        var page = new Dictionary<string, string> { { "pageNo", "1" }, { "pageSize", "10" } };
        // Single requires that the published program is the only one listed.
        var listed = (await Call<ResultData<DevicePlayListData>>(a => programs.GetDeviceProgramList(a, page))).Data.programInfos.Single();
        Assert.Equal(("listed", DeviceProgramType.program), (listed.name, listed.programType));
        Assert.Equal(1, (await Call<ResultData<ProgramCountInfo>>(a => programs.GetDeviceProgramCounts(a, new DeviceProgramCountRequest()))).Data.ProgramCount);

        var delete = new SolutionListData { Solutions = [new SolutionData { identifier = listed.identifier }] };
        Assert.True((await Call<ResultData<object>>(a => programs.Delete(delete, a))).IsSuccess);
        // Deleting by the listed identifier must leave a total of 0 programs.
        Assert.Equal(0, (await Call<ResultData<DevicePlayListData>>(a => programs.GetDeviceProgramList(a, page))).Data.total);
    }
}
