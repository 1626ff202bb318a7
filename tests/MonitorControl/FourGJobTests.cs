using Brireria.Bll.Device;
using Brireria.Bll.Model.FourG;
using TerminalStandIn;
using static Brireria.Tests.Bll.DeviceControlTests;

namespace Brireria.Tests.MonitorControl;

/// <summary>
/// The 4G tab's airplane-mode switch (FourGViewModel.ApplyAirplaneModeCommand) through the
/// service it calls, read back the way the tab reads it, against the terminal stand-in.
/// </summary>
[Collection("Terminal")]
public class FourGJobTests
{
    [Fact]
    public async Task FourG_AirplaneModeSwitchedOnIsReadBack()
    {
        using var terminal = new TerminalServer().Start();
        NetWorkService.Instance.SetDeviceModel(await LoggedInDevice());

        Assert.True(await Await<bool>(cb => NetWorkService.Instance.SetFligthMode(true, cb)));
        var (_, info) = await Await<(MobileNetworkStatus, GetFourGInfoBaseResult)>(cb => NetWorkService.Instance.GetFourGInfo((s, r) => cb((s, r))));

        Assert.True(Assert.IsType<AllInfoResult>(info).MobileNetworkConfigInfo.IsAirplaneModeEnable);
    }
}
