using Brireria.Bll.Device.Log;
using Brireria.Core.Device.DownLoadLog.PlayLog;
using Brireria.Core.Device.Log.Mode;
using Brireria.Core.Device.Log.Model;
using Brireria.Core.Device.Model.JTTraffic;
using Brireria.Tests.Base;
using brireria.Core.Device;
using TerminalStandIn;
using static Brireria.Tests.Bll.DeviceControlTests;

namespace Brireria.Tests.Toolsmenu;

/// <summary>
/// Tools-menu jobs (015) through the device core they call, against the terminal stand-in.
/// </summary>
[Collection("Terminal")]
public class ToolsmenuJobTests
{
    // The JT repository calls that the Encryption window (SetEncryption), the PublicSDK window
    // (GetPublicSDK, SetPublicSDK) and the SwitchingProtocol window (GetSwitchingProtocol,
    // SetSwitchingProtocol) make from their code-behind; the windows are WPF and are not run here.
    [Fact]
    public async Task JtRepository_EncryptionPublicSdkAndProtocolReachTheTerminal_AndAWrongOldKeyIsRefused()
    {
        using var terminal = new TerminalServer().Start();
        var jt = new DeviceControlRepositories(await LoggedInDevice()).JTRepository!;

        var encrypt = new Encryption { Encry = 2, Password = "pass", PasswordKey = "abcd1234" };
        Assert.True((await Call<Encryption>(cb => jt.SetEncryption(encrypt, cb))).IsSuccess);
        Assert.Equal(2, (await Call<Encryption>(jt.GetEncryption)).Data.Encry);
        // The old key given here differs from the key set just above, so the terminal refuses the
        // change.
        var wrongOldKey = new Encryption { Encry = 0, Password = "pass", OldPasswordKey = "zzzz9999" };
        Assert.False((await Call<Encryption>(cb => jt.SetEncryption(wrongOldKey, cb))).IsSuccess);

        var sdk = new PublicSdk { IsClient = 2, IP = "127.0.0.1", Port = 9000 };
        Assert.True((await Call<PublicSdk>(cb => jt.SetPublicSDK(sdk, cb))).IsSuccess);
        var readSdk = (await Call<PublicSdk>(jt.GetPublicSDK)).Data;
        // All three fields are compared after reading back, so a value lost on either the write or
        // the read fails the test.
        Assert.Equal((2, "127.0.0.1", 9000), (readSdk.IsClient, readSdk.IP, readSdk.Port));

        Assert.True((await Call<SwitchingProtocol>(cb => jt.SetSwitchingProtocol(new SwitchingProtocol { Protocol = 3 }, cb))).IsSuccess);
        Assert.Equal(3, (await Call<SwitchingProtocol>(jt.GetSwitchingProtocol)).Data.Protocol);
    }

    [Fact]
    public async Task SysLogConfig_LogSizeLimitIsStoredOnTheTerminal()
    {
        using var terminal = new TerminalServer().Start();
        // LogService is a singleton, so it is pointed at the logged-in device before any call.
        LogService.Instance.SetDeviceModel(await LoggedInDevice());

        var set = await Call<SysLogConfigPara>(cb => LogService.Instance.SetSysLogConfig(new SetSysLogConfigPara { Mode = "Android", TotalLimitSize = 2048 }, cb));
        // If the call fails, the terminal's message is shown in the assertion output.
        Assert.True(set.IsSuccess, set.OriginalMessage);
        Assert.Equal(2048, (await Call<SysLogConfigPara>(LogService.Instance.GetSysLogConfig)).Data.TotalLimitSize);
    }

    [Fact]
    public async Task DebugToolsSysLogDownload_ZippedOnTheTerminal_AndFetchedThroughLogServiceDownLoad()
    {
        using var terminal = new TerminalServer().Start();
        LogService.Instance.SetDeviceModel(await LoggedInDevice());

        // DebugToolsViewModel's system-log download: the zip path from the terminal, then the blocking DownLoad.
        var path = await Call<LogPathMode>(LogService.Instance.GetSysLogFtpPath);
        // A fresh file name for each run keeps downloads from overwriting one another.
        var local = Path.Combine(BaseTestFolders.Root, "syslog-" + Guid.NewGuid().ToString("N") + ".zip");
        // DownLoad blocks its thread, so it runs on the thread pool; WaitAsync throws if it takes
        // longer than 20 seconds.
        var result = await Task.Run(() => LogService.Instance.DownLoad(local, path.Data.Path, null)).WaitAsync(TimeSpan.FromSeconds(20));
        Assert.True(result.Result, result.Message);
        // The opened file is result.Path, the path the download reports. It must be a readable zip
        // with at least one entry.
        using var zip = System.IO.Compression.ZipFile.OpenRead(result.Path);
        Assert.NotEmpty(zip.Entries);
    }

    // DebugToolsViewModel's 4G log recording: start and stop go out as the request model's realtime operations (4, 5).
    [Fact]
    public async Task FourGLogRecording_StartAndStopSendTheRealtimeOperations()
    {
        using var terminal = new TerminalServer().Start();
        var log = new DeviceControlRepositories(await LoggedInDevice()).LogRepository!;
        int Sent() => (int)terminal.State.GetSetting("/terminal/core/v1/log/4g/operation")!["operationType"]!;

        Assert.True((await Call<FourGLogOperationResponse>(cb => log.FourGLogOperation(FourGLogOperationType.StartRecord, 60, cb))).IsSuccess);
        Assert.Equal(4, Sent());
        Assert.True((await Call<FourGLogOperationResponse>(cb => log.FourGLogOperation(FourGLogOperationType.StopRecord, null, cb))).IsSuccess);
        Assert.Equal(5, Sent());
    }

    [Fact]
    public async Task PlayLogExport_RangeWithoutLogsIsRefusedAsEmpty()
    {
        using var terminal = new TerminalServer().Start();
        // The only play-log file holds an empty array and is dated today (UTC). The January 2020
        // range below therefore matches no logs.
        terminal.State.PutFile($"{TerminalState.PlayLogDir}/{DateTime.UtcNow:yyyy-MM-dd}.json", "[]"u8.ToArray());

        var found = await PlayLogDownloadService.PrefetchLogsInRangeAsync(await LoggedInDevice(), new DateTime(2020, 1, 1), new DateTime(2020, 1, 31));
        Assert.Equal(PlayLogPrefetchStatus.Empty, found.Status);
    }
}
