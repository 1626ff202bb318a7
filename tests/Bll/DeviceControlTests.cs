/*
 * Provides helpers that other terminal tests import statically. LoggedInDevice builds a
 * DeviceModel carrying a token from the terminal login API. Call and Await turn a callback-style
 * call into a task that times out after 20 seconds. The one test here sets the screen brightness
 * through BrightnessService and reads it back.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Brireria.Bll.Device.Control;
using Brireria.Bll.Model.Device;
using Brireria.Tests.Base;
using brireria.Core.Device.Control.Brightness.Model;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using TerminalStandIn;

namespace Brireria.Tests.Bll;

/// <summary>
/// Device jobs against the terminal stand-in on 127.0.0.1 (gateway port 16674).
/// </summary>
[Collection("Terminal")]
public class DeviceControlTests
{
    internal const string Sn = "STANDIN0000000001";

    /// <summary>
    /// A device record for the stand-in carrying a session token from its login API.
    /// </summary>
    internal static async Task<DeviceModel> LoggedInDevice()
    {
        _ = BaseTestFolders.Root;
        // Certificate validation is turned off for this client, so the HTTPS login post to the
        // local port completes.
        using var http = new HttpClient(new HttpClientHandler { ServerCertificateCustomValidationCallback = (_, _, _, _) => true });
        var reply = await http.PostAsJsonAsync("https://127.0.0.1:16674/terminal/core/v1/login",
            new { sn = Sn, username = "admin", password = "123456" });
        using var json = JsonDocument.Parse(await reply.Content.ReadAsStringAsync());
        // GetProperty throws if the reply has no data.token, which fails the calling test at this
        // point.
        return new DeviceModel
        {
            Sn = Sn,
            AliasName = "stand-in",
            IpAddress = "127.0.0.1",
            TerminalEntrancePortHttps = DeviceModel.TERMINALENTRANCEPORTHTTPS,
            DeviceType = DeviceType.Terminal,
            Status = DeviceStatus.OnlineLogged,
            Token = json.RootElement.GetProperty("data").GetProperty("token").GetString()
        };
    }

    internal static Task<ResultData<T>> Call<T>(Action<Action<ResultData<T>>> call)
    {
        // Unlike the source in Await, this one may run the awaiting continuation inline on the
        // thread that invokes the callback.
        var tcs = new TaskCompletionSource<ResultData<T>>();
        call(r => tcs.TrySetResult(r));
        // WaitAsync turns a callback that never arrives into a TimeoutException after 20 seconds,
        // instead of a test that hangs.
        return tcs.Task.WaitAsync(TimeSpan.FromSeconds(20));
    }

    /// <summary>Waits for the one result of a callback-style call that answers with a plain value.</summary>
    internal static Task<T> Await<T>(Action<Action<T>> start)
    {
        var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        start(r => done.TrySetResult(r));
        return done.Task.WaitAsync(TimeSpan.FromSeconds(20));
    }

    [Fact]
    public async Task Brightness_SetThroughTheService_IsReadBackFromTheTerminal()
    {
        using var terminal = new TerminalServer().Start();
        BrightnessService.Instance.SetDeviceModel(new TreeDeviceItemModel(await LoggedInDevice()));

        var set = await Call<BrightValue>(cb => BrightnessService.Instance.SetScreenBrightness(new BrightValue(40), cb));
        Assert.True(set.IsSuccess, set.OriginalMessage);
        var read = await Call<BrightValue>(cb => BrightnessService.Instance.GetScreenBrightness(cb));
        Assert.True(read.IsSuccess, read.OriginalMessage);
        // A value of 40 that was set is read back as a Ratio of 40.
        Assert.Equal(40f, read.Data.Ratio);
    }
}
