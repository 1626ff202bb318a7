using System.Collections.Concurrent;
using System.Security.Cryptography;
using Brireria.Bll.Device.Maintenance;
using Brireria.Bll.Model.Upgrade;
using Brireria.Core.Device.Model.Upgrade;
using Brireria.Tests.Base;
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
        File.WriteAllBytes(path, Enumerable.Range(0, 64 * 1024).Select(i => (byte)i).ToArray());
        return path;
    }

    private static LocalUpgradeRequest Request(string path, bool system) => new()
    {
        LocalPath = path, UpgradeFileName = Path.GetFileName(path), Version = "V5.1.0",
        Size = new FileInfo(path).Length, IsSystemPackage = system
    };

    private static Task<string> Md5(string path) => Task.FromResult(Convert.ToHexStringLower(MD5.HashData(File.ReadAllBytes(path))));

    /// <summary>Runs an executer until the terminal reports the reboot stage (progress 1000) or a failure.</summary>
    private static async Task<List<(UpgradeState State, long? Progress)>> Run(AbsUpgradeExecuter executer, LocalUpgradeRequest request)
    {
        var states = new ConcurrentQueue<(UpgradeState, long?)>();
        var done = new TaskCompletionSource();
        executer.OnUpgrade(request, (state, result) =>
        {
            states.Enqueue((state, (result as UpgradeProgress)?.Progress));
            if ((result as UpgradeProgress)?.Progress == 1000 || state.ToString().Contains("Fail")) done.TrySetResult();
        });
        if (await Task.WhenAny(done.Task, Task.Delay(TimeSpan.FromSeconds(30))) != done.Task)
            Assert.Fail("no reboot stage after " + string.Join(", ", states));
        return states.ToList();
    }

    private static async Task<DeviceModel> DeviceWithProgressReport()
    {
        var device = await LoggedInDevice();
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
        AbsUpgradeExecuter executer = degrade ? new DegradeExecuter(device, Md5(path)) : new UpgradeExecuter(device, Md5(path));

        var states = await Run(executer, Request(path, true));

        Assert.DoesNotContain(states, s => s.State.ToString().Contains("Fail"));
        Assert.Contains(states, s => s.State == UpgradeState.TransferCompleted);
        var upgrading = states.Where(s => s.State == UpgradeState.Upgrading).Select(s => s.Progress!.Value).ToList();
        Assert.Equal(upgrading.Order(), upgrading);
        Assert.Equal(1000, upgrading.Last());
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
