/*
 * Runs the device control services against a TerminalServer started for each test, each service
 * first given a DeviceModel from LoggedInDevice. Most tests set a value through a service and read
 * it back through the service or a DeviceControlRepositories for the same device. They wait
 * through Call or a TaskCompletionSource limited to 20 seconds. Error callbacks put the terminal's
 * code into an exception message.
 */
using System.Net.Sockets;
using Brireria.Bll.Device;
using Brireria.Bll.Device.Control;
using Brireria.Bll.Device.Log;
using Brireria.Bll.Device.Monitor;
using Brireria.Bll.Device.RealTimeLog;
using Brireria.Bll.Model.Device;
using Brireria.Core.Device.Control.TimeManager.Model;
using Brireria.Core.Device.Log.Mode;
using Brireria.Core.Device.SelfCheck.Model;
using Brireria.Tests.Base;
using brireria.Core.Device;
using brireria.Core.Device.Control.ColorTemperature.Model;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using brireria.Core.Device.Protocol;
using TerminalStandIn;
using static Brireria.Tests.Bll.DeviceControlTests;

namespace Brireria.Tests.Bll;

/// <summary>
/// Device control services of 005 against the terminal stand-in.
/// </summary>
[Collection("Terminal")]
public class DeviceServiceJobTests
{
    [Fact]
    public async Task ColorTemperature_SetThroughTheService_IsReadBack_AndOutOfRangeIsRefused()
    {
        using var terminal = new TerminalServer().Start();
        var service = ColorTemperatureService.Instance;
        service.SetDeviceModel(new TreeDeviceItemModel(await LoggedInDevice()));

        // The range is fetched first, so the refused value comes from the terminal's own maximum
        // rather than a fixed number.
        var range = await Call<ColorTemperatureDataRange>(service.GetColorTemperatureRange);
        Assert.True(range.IsSuccess, range.OriginalMessage);
        var set = await Call<ColorTemperatureData>(cb => service.SetColorTemperature(new ColorTemperatureData { Value = 4000 }, cb));
        Assert.True(set.IsSuccess, set.OriginalMessage);
        Assert.Equal(4000, (await Call<ColorTemperatureData>(service.GetColorTemperature)).Data.Value);
        // MaxValue + 1 is the smallest value past the range, so a refusal shows that the upper
        // bound is enforced.
        var refused = await Call<ColorTemperatureData>(cb => service.SetColorTemperature(new ColorTemperatureData { Value = range.Data.MaxValue + 1 }, cb));
        Assert.False(refused.IsSuccess);
    }

    [Fact]
    public async Task DisplayControl_ScreenOffModeReachesTheTerminal()
    {
        using var terminal = new TerminalServer().Start();
        var device = await LoggedInDevice();
        DisplayControlService.Instance.SetDeviceModel(new TreeDeviceItemModel(device));

        var set = await Call<object>(cb => DisplayControlService.Instance.SetDisplayControlMode(3, cb));
        Assert.True(set.IsSuccess, set.OriginalMessage);
        // The mode is read through the repository rather than the service under test, so the check
        // goes to what the terminal holds.
        var read = await Call<Brireria.Core.Device.Control.DisplayControl.Model.DisplayControlModel.ControlMode>(
            cb => new DeviceControlRepositories(device).DisplayControlRepository!.GetDisplayControlMode(cb));
        Assert.Equal(3, read.Data.State);
    }

    [Fact]
    public async Task ExternalDevice_RfSettingsAreStoredAndReadBack()
    {
        using var terminal = new TerminalServer().Start();
        var service = new ExternalDeviceService();
        service.SetDeviceModel(await LoggedInDevice());

        var stored = new TaskCompletionSource<object>();
        // The error callback supplies only a code; wrapping it in an exception makes the awaited
        // task fault with that code.
        service.SetRFInfo(new RFManageInfo { Enable = true, Channel = 7, GroupID = "g1" }, d => stored.TrySetResult(d), e => stored.TrySetException(new Exception("code " + e)));
        await stored.Task.WaitAsync(TimeSpan.FromSeconds(20));
        var read = new TaskCompletionSource<RFManageInfo>();
        service.GetRFInfo(d => read.TrySetResult(d), e => read.TrySetException(new Exception("code " + e)));
        var info = await read.Task.WaitAsync(TimeSpan.FromSeconds(20));
        Assert.True(info.Enable);
        Assert.Equal(7, info.Channel);
    }

    [Fact]
    public async Task TimeManager_CalibrateMovesTheTerminalClock()
    {
        using var terminal = new TerminalServer().Start();
        var service = new TimeManagerService(await LoggedInDevice());
        // A target three days back is far from the current clock, so a reading near it can only
        // come from the calibration.
        var target = DateTimeOffset.UtcNow.AddDays(-3).ToUnixTimeMilliseconds();

        var set = new TaskCompletionSource<object>();
        service.CalibrateTime<object>(d => set.TrySetResult(d!), e => set.TrySetException(new Exception("code " + e)), target);
        await set.Task.WaitAsync(TimeSpan.FromSeconds(20));
        var read = new TaskCompletionSource<TimeAndZone>();
        service.GetZone(d => read.TrySetResult(d), e => read.TrySetException(new Exception("code " + e)));
        var zone = await read.Task.WaitAsync(TimeSpan.FromSeconds(20));
        // The clock read back must be at or after the target and at most one minute past it, which
        // allows for the time between the set and the read.
        Assert.InRange(zone.UtcTimeMillis - target, 0, 60_000);
    }

    [Fact]
    public async Task LogService_ZipsTheRunningLogAndDownloadsIt()
    {
        using var terminal = new TerminalServer().Start();
        LogService.Instance.SetDeviceModel(await LoggedInDevice());

        var path = await Call<LogPathMode>(LogService.Instance.GetRunningLogFtpPath);
        Assert.True(path.IsSuccess, path.OriginalMessage);
        // A GUID in the file name keeps a file from an earlier run from being mistaken for this
        // download.
        var local = Path.Combine(BaseTestFolders.Root, "running-" + Guid.NewGuid().ToString("N") + ".zip");
        var download = await Call<GatewayFilePath>(cb => LogService.Instance.DownloadLog(local, path.Data.ZipUrl, cb));
        Assert.True(download.IsSuccess, download.OriginalMessage);
        Assert.True(new FileInfo(local).Length > 0);
    }

    [Fact]
    public async Task SelfCheck_RunsToTheEnd_AndItsReportDownloads()
    {
        using var terminal = new TerminalServer().Start();
        SelfCheckService.Instance.SetDeviceModel(await LoggedInDevice());

        // StartTestCore and GetTestStatusCore return their results directly instead of through a
        // callback.
        Assert.True(SelfCheckService.Instance.StartTestCore()!.IsSuccess);
        var status = SelfCheckService.Instance.GetTestStatusCore()!;
        // Polls up to 100 more times until State is 0. The Task.Delay(100) in the increment step
        // runs after each poll, so the wait lasts about ten seconds at most.
        for (var i = 0; i < 100 && status.Data.State != 0; i++, await Task.Delay(100))
            status = SelfCheckService.Instance.GetTestStatusCore()!;
        Assert.Equal(0, status.Data.State);
        var report = await Call<PdfResult>(SelfCheckService.Instance.GetCheckInfoCore);
        Assert.True(report.IsSuccess, report.OriginalMessage);
        var local = Path.Combine(BaseTestFolders.Root, "selfcheck-" + Guid.NewGuid().ToString("N") + ".pdf");
        var download = await Call<GatewayFilePath>(cb => SelfCheckService.Instance.DownloadReport(local, report.Data.PdfPath, cb));
        Assert.True(download.IsSuccess, download.OriginalMessage);
        // The downloaded report must begin with the PDF file signature.
        Assert.StartsWith("%PDF", File.ReadAllText(local));
    }

    [Fact]
    public async Task RealTimeLog_AfterDiagnosticsOnTheTerminalSendsItsTrafficLines()
    {
        using var terminal = new TerminalServer().Start();
        // "Diagnostics on" goes straight to UDP port 5000 (JtUdpProtocolUtils); another program holding that port gets it instead.
        if (terminal.TrafficPort == 0) return;
        var device = await LoggedInDevice();
        var service = RealTimeLogService.Instance;
        var lines = new System.Collections.Concurrent.BlockingCollection<(string Sn, RealTimeLogEntry Entry)>();
        // The callback is set before the log server exists, so no early line is lost;
        // BlockingCollection lets the test wait for each line with a timeout.
        service.SetLogReceivedCallback((sn, entry) => lines.Add((sn, entry)));
        // A listener on port 0 gets a free port from the OS; it is stopped at once so that
        // CreateTcpServerForDevice can bind the same port.
        var listener = new TcpListener(System.Net.IPAddress.Loopback, 0);
        listener.Start();
        var port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        Assert.NotNull(service.CreateTcpServerForDevice(Sn, "127.0.0.1", port));
        try
        {
            // Lines from this address are tagged with the registered serial number, which the
            // assertions below compare to Sn.
            service.RegisterDevice(Sn, "127.0.0.1");
            service.SetDeviceModel(device);
            Assert.True((await Call<bool>(cb => service.SendStartLogSocketCommand("127.0.0.1", port, cb))).IsSuccess);
            (string Sn, RealTimeLogEntry Entry) Next() => lines.TryTake(out var line, TimeSpan.FromSeconds(20)) ? line : throw new TimeoutException();

            // The terminal's answer to "diagnostics on" (34 1), then a command sent after it (get protocol, 6) and its answer.
            Assert.EndsWith("22 01 ", Next().Entry.Message);
            // The command's result is ignored; only the traffic line it produces is checked.
            new DeviceControlRepositories(device).JTRepository!.GetSwitchingProtocol(_ => { });
            var (sn, entry) = Next();
            Assert.Equal(Sn, sn);
            Assert.Equal(LogType.UDP, entry.Type);
            Assert.EndsWith("06 ", entry.Message);
            Assert.Contains("] UDP: ", entry.FullText);
            // A freshly built Info entry shows that FullText labels it "] INFO: ", just as UDP
            // lines get "] UDP: ".
            Assert.Contains("] INFO: ", new RealTimeLogEntry { Type = LogType.Info, Message = "started" }.FullText);
        }
        finally
        {
            // Runs even when an assertion or a timeout ends the test early.
            service.UnregisterDevice(Sn);
        }
    }
}
