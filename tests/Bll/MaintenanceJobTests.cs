/*
 * Drives terminal maintenance jobs against a TerminalServer and records the states each job
 * reports through UpgradeCallback. Package writes a 64 KiB file, Request wraps it as a local
 * upgrade request, and Md5 supplies its checksum as a completed task. Run queues every callback
 * and returns at progress 1000 or at the first state whose name contains "Fail". The online test
 * reuses Run by invoking the non-public Upgrade method through reflection.
 */
using System.Collections.Concurrent;
using System.Security.Cryptography;
using Brireria.Bll.Device.Maintenance;
using Brireria.Bll.Model.Upgrade;
using Brireria.Core.Device.Model.Upgrade;
using Brireria.Tests.Base;
using Brireria.Core.Device.Control.Upgrade.Online;
using brireria.Core.Device.Model.Auth;
using brireria.Core.Device.Model.Protocol;
using brireria.Core.Device.Protocol;
using CloudStandIn;
using Config;
using brireria.Core.Device.Model.Device;
using TerminalStandIn;
using static Brireria.Tests.Bll.DeviceControlTests;

namespace Brireria.Tests.Bll;

/// <summary>
/// Terminal upgrade, downgrade and app install (Device/Maintenance) against the terminal stand-in.
/// </summary>
[Collection("Terminal")]
public class MaintenanceJobTests
{
    private static string Package(string name)
    {
        var path = Path.Combine(BaseTestFolders.Root, name);
        // The cast keeps the low byte, so byte i equals i mod 256; index 300, for example, gives
        // 44. The file therefore has known, non-empty content.
        File.WriteAllBytes(path, Enumerable.Range(0, 64 * 1024).Select(i => (byte)i).ToArray());
        return path;
    }

    private static LocalUpgradeRequest Request(string path, bool system) => new()
    {
        LocalPath = path, UpgradeFileName = Path.GetFileName(path), Version = "V5.1.0",
        Size = new FileInfo(path).Length, IsSystemPackage = system
    };

    /// <summary>
    /// Lowercase hex of the MD5 over the whole file, wrapped in a finished Task because the
    /// executers take the checksum as a Task&lt;string&gt;.
    /// </summary>
    private static Task<string> Md5(string path) => Task.FromResult(Convert.ToHexStringLower(MD5.HashData(File.ReadAllBytes(path))));

    /// <summary>Runs an executer until the terminal reports the reboot stage (progress 1000) or a failure.</summary>
    private static Task<List<(UpgradeState State, long? Progress)>> Run(AbsUpgradeExecuter executer, LocalUpgradeRequest request) =>
        Run(callback => executer.OnUpgrade(request, callback));

    internal static async Task<List<(UpgradeState State, long? Progress)>> Run(Action<UpgradeCallback> start)
    {
        var states = new ConcurrentQueue<(UpgradeState, long?)>();
        var done = new TaskCompletionSource();
        start((state, result) =>
        {
            states.Enqueue((state, (result as UpgradeProgress)?.Progress));
            // The match is on the state's name, so any UpgradeState whose name contains Fail ends
            // the wait, as does progress 1000; TrySetResult lets later matches pass without
            // throwing.
            if ((result as UpgradeProgress)?.Progress == 1000 || state.ToString().Contains("Fail")) done.TrySetResult();
        });
        // Task.WhenAny with a delay is used instead of WaitAsync, so a timeout fails with the
        // states seen so far in its message.
        if (await Task.WhenAny(done.Task, Task.Delay(TimeSpan.FromSeconds(30))) != done.Task)
            Assert.Fail("no reboot stage after " + string.Join(", ", states));
        return states.ToList();
    }

    private static async Task<DeviceModel> DeviceWithProgressReport()
    {
        var device = await LoggedInDevice();
        // A new SupportedFunctionConfig with UpgProgressForOffline set marks the device as one
        // that reports upgrade progress.
        device.SFConfig = new SupportedFunctionConfig("1");
        device.SFConfig.ConfigInfo.UpgProgressForOffline = true;
        return device;
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task UpgradeAndDegrade_TransferThePackage_AndFollowTheTerminalProgressToTheReboot(bool degrade)
    {
        using var terminal = new TerminalServer().Start();
        var path = Package("package-" + Guid.NewGuid().ToString("N") + ".nuzip");
        var device = await DeviceWithProgressReport();
        // The theory runs once with each executer; the package, the device and the checks are the
        // same for both.
        AbsUpgradeExecuter executer = degrade ? new DegradeExecuter(device, Md5(path)) : new UpgradeExecuter(device, Md5(path));

        var states = await Run(executer, Request(path, true));

        Assert.DoesNotContain(states, s => s.State.ToString().Contains("Fail"));
        Assert.Contains(states, s => s.State == UpgradeState.TransferCompleted);
        // Progress values during Upgrading must never decrease and must end at 1000; for example
        // 200, 600, 1000 passes, while 600, 200, 1000 fails.
        var upgrading = states.Where(s => s.State == UpgradeState.Upgrading).Select(s => s.Progress!.Value).ToList();
        Assert.Equal(upgrading.Order(), upgrading);
        Assert.Equal(1000, upgrading.Last());
        // For both executers the terminal ends up recording the request's version, V5.1.0.
        Assert.Equal("V5.1.0", terminal.State.SystemVersion);
    }

    [Fact]
    public async Task ApkInstall_UploadsTheAppAndReportsSuccess()
    {
        using var terminal = new TerminalServer().Start();
        var device = await LoggedInDevice();
        var installed = new TaskCompletionSource<bool>();

        UpgradeService.Instance.UpgradeApk(device, Package("app-" + Guid.NewGuid().ToString("N") + ".apk"), true, false, ok => installed.TrySetResult(ok));

        Assert.True(await installed.Task.WaitAsync(TimeSpan.FromSeconds(30)));
    }
}

/// <summary>Needs both stand-ins and the process-wide BRIRERIA_CLOUD_BASE, so it runs alone, after the parallel collections.</summary>
[CollectionDefinition("TerminalAndCloud", DisableParallelization = true)]
public class TerminalAndCloudCollection;

[Collection("TerminalAndCloud")]
public class OnlineUpgradeJobTests
{
    [Fact]
    public async Task HostDownloadUpgrade_FetchesTheCloudPackage_AndTheTerminalRunsIt()
    {
        _ = BaseTestFolders.Root;
        using var cloud = new CloudServer();
        cloud.Start();
        Environment.SetEnvironmentVariable("BRIRERIA_CLOUD_BASE", cloud.BaseUrl);
        using var terminal = new TerminalServer().Start();
        var device = await LoggedInDevice();
        // The version and supported-function config come from the terminal's own endpoints, and
        // the product name is copied from that version, before the cloud is asked for a package.
        device.Version = GatewayProtocol.Instance.Get<FirmwareVersionInfo>(device, "/terminal/core/v1/version").Data;
        device.SFConfig = GatewayProtocol.Instance.Get<SupportedFunctionConfig>(device, "/terminal/core/v1/support/function/config").Data;
        device.ProductName = device.Version.ProductName;
        var executer = new UpgradeExecuter(device);

        // UpgradeService.SingleOnlineUpgrade: the package the cloud offers for this terminal, to be downloaded into the upgrade folder.
        var offered = new TaskCompletionSource<ResultData<GetUpgradePackageResult>>();
        executer.GetUpgradePackafeInfo("cloud.example", r => offered.TrySetResult(r));
        var package = (await offered.Task.WaitAsync(TimeSpan.FromSeconds(20))).Data;
        // The local file name is the last URL segment; a URL ending in /pkg/a.nuzip gives a.nuzip.
        var name = package.Url[(package.Url.LastIndexOf('/') + 1)..];
        var request = new OnlineUpgradeRequest
        {
            LocalPath = Path.Combine(CommonFolderHelper.UpgradePackageFolder, name), UpgradeFileName = name, MD5 = package.Checksum.Md5,
            Version = package.Version, Size = package.Size, Url = package.Url, IsSystemPackage = package.IsSystemPackage
        };
        // Deleting any earlier copy makes the download below fetch the file again.
        File.Delete(request.LocalPath);

        // AbsUpgradeExecuter.DownloadFile: the host downloads and checks the package, then goes on (through the WPF
        // task helper, entered here directly) with Upgrade(request, callback, isOnlineTrigger: true).
        var outcomes = new System.Collections.Concurrent.ConcurrentDictionary<string, TaskCompletionSource<DownloadType>>();
        DownloadUpgradeFileHelper.Instance.OnDownloadComplete += (path, type, _) =>
        {
            // Transferring events only report progress. The first other outcome for a path
            // completes that path's waiter, and outcomes for paths nobody waits for are dropped.
            if (type != DownloadType.Transferring && outcomes.TryGetValue(path, out var done)) done.TrySetResult(type);
        };
        Task<DownloadType> Download(string path, string md5)
        {
            // The waiter is registered before StartDownload, so an outcome that arrives at once is
            // not missed.
            var done = outcomes.GetOrAdd(path, _ => new TaskCompletionSource<DownloadType>());
            DownloadUpgradeFileHelper.Instance.StartDownload(path, new DownloadRequest { Url = request.Url, MD5 = md5, LocalPath = path });
            return done.Task.WaitAsync(TimeSpan.FromSeconds(20));
        }
        // A package whose checksum differs is reported failed (the upgrade page stops waiting).
        File.Delete(request.LocalPath + ".bad");
        // An MD5 of "0" cannot match, so this download ends Failed; the separate .bad path keeps
        // it apart from the real download.
        Assert.Equal(DownloadType.Failed, await Download(request.LocalPath + ".bad", "0"));
        Assert.Equal(DownloadType.Success, await Download(request.LocalPath, request.MD5));
        var upgrade = typeof(AbsUpgradeExecuter).GetMethod("Upgrade", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!;
        // The arguments are the request, the callback, isOnlineTrigger true and a final false.
        var states = await MaintenanceJobTests.Run(callback => upgrade.Invoke(executer, [request, callback, true, false]));

        Assert.DoesNotContain(states, s => s.State.ToString().Contains("Fail"));
        Assert.Contains(states, s => s.State == UpgradeState.TransferCompleted);
        // The terminal ends up on the version the cloud offered.
        Assert.Equal(package.Version, terminal.State.SystemVersion);
    }
}
