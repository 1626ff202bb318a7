/*
 * Drives the device-control client end to end against a TerminalServer started on loopback for
 * each test. The areas covered are discovery, login, each control repository (brightness, colour
 * temperature, display mode, reboot, time and zone, file transfer, publishing, upgrade), the
 * device database, and the gateway's network-error result. Most tests first call LoggedInDevice,
 * which puts the login token on a DeviceModel, and then build DeviceControlRepositories from that
 * model. Repository calls report through callbacks, so each result is caught in a
 * TaskCompletionSource and awaited through Within. Assertions compare what the client sent with
 * what the server's State reports back.
 */
using brireria.Core.Device;
using brireria.Core.Device.Control.Auth;
using brireria.Core.Device.Control.Publish;
using Brireria.Core.Device.Control.TimeManager.Model;
using Brireria.Core.Device.Model.Upgrade;
using Brireria.Core.Device.Control.DisplayControl.Model;
using brireria.Core.Device.Control.Brightness.Model;
using brireria.Core.Device.Control.ColorTemperature.Model;
using brireria.Core.Device.Discovery;
using brireria.Core.Device.Model.Auth;
using brireria.Core.Device.Model.Publish;
using brireria.Core.Device.Model.Publish.Enum;
using FileInfo = brireria.Core.Device.Model.Publish.FileInfo;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using brireria.Core.Device.Protocol;
using brireria.Core.Device.DAL.DbAccess;
using brireria.Core.Device.Util;
using Brireria.Tests.Base;
using TerminalStandIn;

namespace Brireria.Tests.Device;

/// <summary>
/// Each test runs against its own terminal stand-in on the fixed device ports (gateway 16674,
/// discovery 16601); the "Terminal" collection keeps the tests that use those ports sequential.
/// </summary>
[Collection("Terminal")]
public sealed class DeviceJobTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new class instance for every test, so each test gets a freshly started server
    /// and Dispose stops it. Its State holds the serial number, password, reboot count and stored
    /// programs that the assertions read.
    /// </summary>
    private readonly TerminalServer _terminal = new TerminalServer().Start();

    public void Dispose() => _terminal.Dispose();

    /// <summary>
    /// Gives a model with no token, addressed to the server's HTTPS port on loopback and carrying
    /// the server's own serial; LoggedInDevice adds the token to it.
    /// </summary>
    private DeviceModel NewDeviceModel() => new()
    {
        Sn = _terminal.State.Sn,
        IpAddress = "127.0.0.1",
        TerminalEntrancePortHttps = TerminalServer.DefaultHttpsPort
    };

    /// <summary>
    /// WaitAsync throws a TimeoutException after 20 seconds, so a callback that never fires fails
    /// the test instead of hanging it.
    /// </summary>
    private static async Task<T> Within<T>(TaskCompletionSource<T> tcs) =>
        await tcs.Task.WaitAsync(TimeSpan.FromSeconds(20));

    [Fact]
    public async Task Discovery_FindsTheTerminalByIp()
    {
        // RunContinuationsAsynchronously keeps the rest of the test from running inline on the
        // discovery callback's thread. TrySetResult ignores any later report of the same device.
        var found = new TaskCompletionSource<DeviceModel>(TaskCreationOptions.RunContinuationsAsynchronously);
        // Both address arguments are the loopback address, so the search is aimed only at the
        // local server.
        DeviceDiscovery.Instance.StartSearchByIps(model => found.TrySetResult(model), "127.0.0.1", "127.0.0.1");

        // The model must come back with the serial, address and HTTPS port that NewDeviceModel
        // would otherwise fill in by hand.
        var model = await Within(found);
        Assert.Equal(_terminal.State.Sn, model.Sn);
        Assert.Equal("127.0.0.1", model.IpAddress);
        Assert.Equal(TerminalServer.DefaultHttpsPort, model.TerminalEntrancePortHttps);
    }

    [Fact]
    public async Task Login_RefusesAWrongPassword_AndGivesATokenForTheRightOne()
    {
        // DeviceManager (which Connect updates) uses WPF types, so the login request and its
        // failure mapping are exercised directly, as GatewayAuthRespository.Connect uses them.
        var device = NewDeviceModel();
        // A local function that builds the login body; only the password differs between the two
        // attempts.
        LoginRequestData Login(string password) => new(device.Sn, "admin", password, 9, new Source { type = 0, platform = 2 });

        var refused = await GatewayProtocol.Instance.PostTask<LoginResponseData>(device, "/terminal/core/v1/login", data: Login("wrong-password"));
        // HandleLoginFailure maps a failed response to a result object, here with the identity
        // lambda as its second argument. A wrong password must map to the PasswordFail case.
        Assert.IsType<PasswordFail>(AuthRepositoryUtil.HandleLoginFailure(refused, r => r));

        var accepted = await GatewayProtocol.Instance.PostTask<LoginResponseData>(device, "/terminal/core/v1/login", data: Login(_terminal.State.Password));
        // A good login must set both logined and validition and return a non-empty token.
        Assert.True(accepted.IsSuccess && accepted.Data.logined && accepted.Data.validition);
        Assert.False(string.IsNullOrEmpty(accepted.Data.token));
    }

    private async Task<DeviceModel> LoggedInDevice()
    {
        var device = NewDeviceModel();
        // The same request as the login test, with a default Source and the server's real
        // password.
        var login = await GatewayProtocol.Instance.PostTask<LoginResponseData>(device, "/terminal/core/v1/login",
            data: new LoginRequestData(device.Sn, "admin", _terminal.State.Password, 9, new Source()));
        // The token travels on the model that DeviceControlRepositories later receives.
        device.Token = login.Data.token;
        return device;
    }

    [Fact]
    public async Task Brightness_SetValueIsReadBack_AndAnOutOfRangeValueIsRefused()
    {
        // The repository property is nullable; the ! asserts that it is set for a logged-in model.
        var brightness = new DeviceControlRepositories(await LoggedInDevice()).BrightnessRepository!;

        var set = new TaskCompletionSource<ResultData<BrightValue>>();
        brightness.SetScreenBrightness(new BrightValue(42), r => set.TrySetResult(r));
        Assert.True((await Within(set)).IsSuccess);

        var get = new TaskCompletionSource<ResultData<BrightValue>>();
        brightness.GetScreenBrightness(r => get.TrySetResult(r));
        // Reading back must return the exact value just set, 42, as Ratio.
        Assert.Equal(42, (await Within(get)).Data.Ratio);

        var refused = new TaskCompletionSource<ResultData<BrightValue>>();
        // 150 is outside the range the server accepts, so the callback reports failure instead of
        // the call throwing.
        brightness.SetScreenBrightness(new BrightValue(150), r => refused.TrySetResult(r));
        Assert.False((await Within(refused)).IsSuccess);
    }

    [Fact]
    public async Task ColourTemperature_SetWithinTheReportedRangeIsReadBack()
    {
        var repository = new DeviceControlRepositories(await LoggedInDevice()).ColorTemperatureRepository!;
        var range = new TaskCompletionSource<ResultData<ColorTemperatureDataRange>>();
        repository.GetColorTemperatureRange(r => range.TrySetResult(r));
        // The value to set is derived from the range the server reports rather than fixed. For
        // example, a MinValue of 2000 gives 2100, which must then read back unchanged.
        var min = (await Within(range)).Data.MinValue;

        var set = new TaskCompletionSource<ResultData<ColorTemperatureData>>();
        repository.SetColorTemperature(new ColorTemperatureData { Value = min + 100 }, r => set.TrySetResult(r));
        Assert.True((await Within(set)).IsSuccess);
        var get = new TaskCompletionSource<ResultData<ColorTemperatureData>>();
        repository.GetColorTemperature(r => get.TrySetResult(r));
        Assert.Equal(min + 100, (await Within(get)).Data.Value);
    }

    [Fact]
    public async Task ScreenOff_IsReadBack_AndRebootNowReachesTheTerminal()
    {
        var repositories = new DeviceControlRepositories(await LoggedInDevice());
        var off = new TaskCompletionSource<ResultData<object?>>();
        // State 3 is the value this test treats as screen off. It must then read back as 3 from
        // GetDisplayControlMode.
        repositories.DisplayControlRepository!.SetDisplayControlMode(new DisplayControlModel.ControlMode { State = 3 }, r => off.TrySetResult(r));
        Assert.True((await Within(off)).IsSuccess);
        var mode = new TaskCompletionSource<ResultData<DisplayControlModel.ControlMode>>();
        repositories.DisplayControlRepository.GetDisplayControlMode(r => mode.TrySetResult(r));
        Assert.Equal(3, (await Within(mode)).Data.State);

        // The count is captured before the reboot so the check is relative. A rise of exactly one
        // shows the request reached the server, not just that it was answered.
        var reboots = _terminal.State.RebootCount;
        var reboot = new TaskCompletionSource<ResultData<object>>();
        repositories.RebootRepository!.Reboot(r => reboot.TrySetResult(r));
        Assert.True((await Within(reboot)).IsSuccess);
        Assert.Equal(reboots + 1, _terminal.State.RebootCount);
    }

    [Fact]
    public async Task TimeAndZone_SetMovesTheTerminalClock_AndIsReadBack()
    {
        var time = new DeviceControlRepositories(await LoggedInDevice()).TimeMageManagerRepository!;
        // The target is one hour ahead of now, in Unix milliseconds, so a clock that was set is
        // told apart from one left alone.
        var target = DateTimeOffset.UtcNow.AddHours(1).ToUnixTimeMilliseconds();

        var set = new TaskCompletionSource<ResultData<object>>();
        // A single request carries both an absolute UTC time and a zone name.
        time.SetZone<object>(new TimeAndZone { UtcTimeMillis = target, TimeZone = "Asia/Shanghai" }, r => set.TrySetResult(r));
        Assert.True((await Within(set)).IsSuccess);

        var get = new TaskCompletionSource<ResultData<TimeAndZone>>();
        time.GetZone(r => get.TrySetResult(r));
        var zone = (await Within(get)).Data;
        Assert.Equal("Asia/Shanghai", zone.TimeZone);
        // The 60 000 ms margin allows for the clock running between set and get. A target T may
        // read back anywhere from T minus 60 s to T plus 60 s.
        Assert.InRange(zone.UtcTimeMillis, target - 60_000, target + 60_000);
    }

    [Fact]
    public async Task FileTransfer_UploadedFileDownloadsBack_AndAMissingFileIsAnError()
    {
        var repositories = new DeviceControlRepositories(await LoggedInDevice());
        // A GUID in the name keeps repeated runs from reusing an old file.
        var local = Path.Combine(Path.GetTempPath(), "device-upload-" + Guid.NewGuid().ToString("N") + ".bin");
        // The 200 000 bytes cycle through 0 to 255, so any lost, doubled or shifted byte shows up
        // in the byte-for-byte comparison below.
        var bytes = Enumerable.Range(0, 200_000).Select(i => (byte)i).ToArray();
        await File.WriteAllBytesAsync(local, bytes);

        var uploaded = new TaskCompletionSource<ResultData<GatewayFilePath>>();
        repositories.ScreenControlRepository!.UploadFile(local, "/sdcard/test/upload.bin", r => uploaded.TrySetResult(r));
        Assert.True((await Within(uploaded)).IsSuccess);

        var back = local + ".back";
        var downloaded = new TaskCompletionSource<ResultData<GatewayFilePath>>();
        // The download goes through a different repository, LogRepository, but uses the same
        // remote path as the upload, so the round trip covers both directions.
        repositories.LogRepository!.DownloadLog(back, "/sdcard/test/upload.bin", r => downloaded.TrySetResult(r));
        Assert.True((await Within(downloaded)).IsSuccess);
        Assert.Equal(bytes, await File.ReadAllBytesAsync(back));

        var missing = new TaskCompletionSource<ResultData<GatewayFilePath>>();
        // A remote path that was never uploaded must fail through the callback, not by throwing.
        repositories.LogRepository.DownloadLog(back + ".missing", "/sdcard/test/none.bin", r => missing.TrySetResult(r));
        Assert.False((await Within(missing)).IsSuccess);
    }

    [Fact]
    public async Task Publish_UploadsThePlanListAndMedia_AndTheTerminalKeepsTheProgram()
    {
        var folder = Directory.CreateTempSubdirectory("device-publish-").FullName;
        var planList = Path.Combine(folder, "planlist.json");
        var media = Path.Combine(folder, "clip.png");
        await File.WriteAllTextAsync(planList, "{\"pages\":[]}");
        await File.WriteAllBytesAsync(media, new byte[1024]);
        // The plan list takes its size from the file on disk. The media entry states 1024, which
        // matches the bytes written above.
        var files = new List<FileDetailInfo>
        {
            new(FileType.Planlist, new FileInfo(planList, "planlist-md5", new System.IO.FileInfo(planList).Length, "planlist.json")),
            new(FileType.Media, new FileInfo(media, "media-md5", 1024, "clip.png"))
        };
        var request = new PublishRequest(new programInfoData { uuid = Guid.NewGuid().ToString("N"), programName = "job-test" });

        var done = new TaskCompletionSource<ResultData<string>>();
        // The first callback is ignored, so only the final result is awaited.
        new DeviceControlRepositories(await LoggedInDevice()).PublishRepository!
            .Publish((_, _) => { }, r => done.TrySetResult(r), files, request);

        // Success here is judged by Code 0. The server's Programs must then hold an entry whose
        // name matches programName.
        Assert.Equal(0, (await Within(done)).Code);
        Assert.Contains(_terminal.State.Programs, p => p["name"]?.ToString() == "job-test");
    }

    [Fact]
    public async Task LocalUpgrade_UploadedPackageIsAccepted_AndAWrongMd5IsRefused()
    {
        var upgrade = new DeviceControlRepositories(await LoggedInDevice()).UpgradeRepository!;
        var package = Path.Combine(Directory.CreateTempSubdirectory("device-upgrade-").FullName, "update.zip");
        // Multiplying by 7 and truncating to a byte gives varied content. The MD5 of these exact
        // bytes, as lower-case hex, is the digest the accepted request carries.
        var bytes = Enumerable.Range(0, 4096).Select(i => (byte)(i * 7)).ToArray();
        await File.WriteAllBytesAsync(package, bytes);
        var md5 = Convert.ToHexString(System.Security.Cryptography.MD5.HashData(bytes)).ToLowerInvariant();

        var uploaded = new TaskCompletionSource<ResultData<bool>>();
        // The package is uploaded first, under the same file name that both SendUpgrade calls
        // refer to.
        upgrade.UploadFile("update.zip", package, bytes.Length, r => uploaded.TrySetResult(r), (_, _) => { });
        Assert.True((await Within(uploaded)).IsSuccess);

        var refused = new TaskCompletionSource<ResultData<bool>>();
        // "0000" does not match the package's MD5, so the server must refuse. The next call
        // differs only in the digest, which shows that the digest alone decides acceptance.
        upgrade.SendUpgrade(new UpgradeParameter(), new UpgradeTask("V9", bytes.Length, "0000", "update.zip"), bytes.Length, r => refused.TrySetResult(r));
        Assert.False((await Within(refused)).IsSuccess);

        var sent = new TaskCompletionSource<ResultData<bool>>();
        upgrade.SendUpgrade(new UpgradeParameter(), new UpgradeTask("V9", bytes.Length, md5, "update.zip"), bytes.Length, r => sent.TrySetResult(r));
        Assert.True((await Within(sent)).IsSuccess);
    }

    [Fact]
    public void DeviceDatabase_AddOrUpdateKeepsOneRowPerSn_AndReadsBackAsOffline()
    {
        // The property is read only for its side effect before DeviceModelDBAccess is used; its
        // value is discarded.
        _ = BaseTestFolders.Root;
        var device = NewDeviceModel();
        // A unique serial keeps this row apart from rows left by other runs in the same database.
        device.Sn = "DAL-" + Guid.NewGuid().ToString("N");
        device.AliasName = "first";
        Assert.True(DeviceModelDBAccess.Instance.AddOrUpdate(DeviceModelConvert.DeviceModelToDB(device)));
        device.AliasName = "second";
        // The second save for the same serial must update the existing row, which the Single call
        // below checks.
        Assert.True(DeviceModelDBAccess.Instance.AddOrUpdate(DeviceModelConvert.DeviceModelToDB(device)));

        var stored = DeviceModelConvert.DeviceModelByDB(DeviceModelDBAccess.Instance.Select(x => x.Sn == device.Sn).Single());
        Assert.Equal("second", stored.AliasName);
        Assert.Equal("127.0.0.1", stored.IpAddress);
        // A model rebuilt from the database is expected to report Offline.
        Assert.Equal(DeviceStatus.Offline, stored.Status);
    }

    [Fact]
    public async Task Gateway_ReportsTheNetworkErrorCode_WhenNoTerminalAnswers()
    {
        // Login retries only on this code, so an unreachable terminal must produce it.
        var absent = new DeviceModel { Sn = "ABSENT", IpAddress = "127.0.0.1", TerminalEntrancePortHttps = 1 };
        // Port 1 on loopback has no listener here, so the connection fails. The gateway must
        // return NetworkErrorCode as a result rather than throw.
        var result = await GatewayProtocol.Instance.GetTask<object>(absent, "/terminal/core/v1/version");
        Assert.Equal(GatewayProtocol.NetworkErrorCode, result.Code);
    }
}
