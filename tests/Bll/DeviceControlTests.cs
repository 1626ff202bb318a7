using Brireria.Bll.Device;
using Brireria.Bll.Device.Control;
using Brireria.Bll.Model.Device;
using Brireria.Tests.Base;
using brireria.Core.Device;
using brireria.Core.Device.Control.Auth;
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
    /// A device record for the stand-in, known to the device manager, logged in through the
    /// device list service.
    /// </summary>
    internal static DeviceModel LoggedInDevice()
    {
        _ = BaseTestFolders.Root;
        var device = new DeviceModel
        {
            Sn = Sn,
            AliasName = "stand-in",
            IpAddress = "127.0.0.1",
            TerminalEntrancePortHttps = DeviceModel.TERMINALENTRANCEPORTHTTPS,
            DeviceType = DeviceType.Terminal,
            Status = DeviceStatus.OnlineNotLogged
        };
        DeviceManager.Instance.AddOrUpdateDeviceModel(device);
        DeviceManager.Instance.QueryDeviceModelsBySn(Sn, out var known);
        var result = DeviceListService.Instance.Connect(false, "123456", known, false);
        Assert.IsType<ConnectSuccess>(result);
        return known;
    }

    internal static Task<ResultData<T>> Call<T>(Action<Action<ResultData<T>>> call)
    {
        var tcs = new TaskCompletionSource<ResultData<T>>();
        call(r => tcs.TrySetResult(r));
        return tcs.Task.WaitAsync(TimeSpan.FromSeconds(20));
    }

    [Fact]
    public async Task Brightness_SetThroughTheService_IsReadBackFromTheTerminal()
    {
        using var terminal = new TerminalServer().Start();
        var device = LoggedInDevice();
        BrightnessService.Instance.SetDeviceModel(new TreeDeviceItemModel(device));

        var set = await Call<BrightValue>(cb => BrightnessService.Instance.SetScreenBrightness(new BrightValue(40), cb));
        Assert.True(set.IsSuccess, set.OriginalMessage);
        var read = await Call<BrightValue>(cb => BrightnessService.Instance.GetScreenBrightness(cb));
        Assert.True(read.IsSuccess, read.OriginalMessage);
        Assert.Equal(40f, read.Data.Ratio);
    }

    [Fact]
    public void Connect_WithAWrongPassword_IsRefused()
    {
        using var terminal = new TerminalServer().Start();
        _ = BaseTestFolders.Root;
        var device = new DeviceModel
        {
            Sn = Sn, AliasName = "stand-in", IpAddress = "127.0.0.1",
            TerminalEntrancePortHttps = DeviceModel.TERMINALENTRANCEPORTHTTPS, DeviceType = DeviceType.Terminal
        };
        DeviceManager.Instance.AddOrUpdateDeviceModel(device);

        var result = DeviceListService.Instance.Connect(false, "wrong-password", device, false);
        Assert.IsNotType<ConnectSuccess>(result);
    }
}
