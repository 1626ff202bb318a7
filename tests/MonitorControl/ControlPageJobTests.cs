/*
 * Tests the services behind the terminal control pages by starting a TerminalServer inside each
 * test and pointing a service at a device that LoggedInDevice has logged in. Each test sets values
 * through the service and reads them back through the same service's getters. Call and Await come
 * from the static import of DeviceControlTests. PlayControlService, VideoSourceService and
 * NetWorkService are shared Instance singletons, so SetDeviceModel redirects them for every user,
 * and the Terminal collection keeps these tests from running at the same time.
 */
using Brireria.Bll.Device;
using Brireria.Bll.Device.Control;
using Brireria.Bll.Model.Device;
using Brireria.Core.Device.Control.TimeManager.Model;
using brireria.Core.Device.Control.NetWork;
using brireria.Core.Device.Control.Play;
using brireria.Core.Device.Control.PlayControl.Model;
using brireria.Core.Device.Control.VideoSource.Model;
using brireria.Core.Device.Model.Device;
using TerminalStandIn;
using static Brireria.Tests.Bll.DeviceControlTests;

namespace Brireria.Tests.MonitorControl;

/// <summary>
/// The calls the terminal control pages of part 012 make (picture and sound, play management,
/// input source, network, time) through the services their view models use, against the
/// terminal stand-in; each value set is read back the way the page reads it.
/// </summary>
[Collection("Terminal")]
public class ControlPageJobTests
{
    [Fact]
    public async Task PlayManagement_VolumeSyncPlayAndStandAlonePlayAreReadBack()
    {
        // The volume slider of both pages sends a whole percentage and shows the ratio read back as one.
        using var terminal = new TerminalServer().Start();
        // This shared instance must be rebound to the current test's device before any call.
        var play = PlayControlService.Instance;
        play.SetDeviceModel(await LoggedInDevice());

        Assert.True((await Call<Volume>(cb => play.SetVolume(37, cb))).IsSuccess);
        // The cast to int truncates, so a read-back just under 37 would show as 36 and fail.
        Assert.Equal(37, (int)(await Call<Volume>(play.GetVolume)).Data.Ratio);
        Assert.True((await Call<SyncPlay>(cb => play.SetSyncPlay(true, cb))).IsSuccess);
        Assert.True((await Call<SyncPlay>(play.GetSyncPlay)).Data.enable);
        var single = new StandAlonePlayManageInfo { Enable = true, Duration = 15, FileMode = "ORIGINAL_RATIO", InAnimation = 2 };
        Assert.True((await Call<StandAlonePlayManageInfo>(cb => play.SetStandAlonePlayInfo(single, cb))).IsSuccess);
        var read = (await Call<StandAlonePlayManageInfo>(play.GetStandAlonePlayInfo)).Data;
        Assert.Equal((true, 15L, "ORIGINAL_RATIO", 2), (read.Enable, read.Duration, read.FileMode, read.InAnimation));
    }

    [Fact]
    public async Task InputSource_TimedModeAndTheSwitchedSourceAreReadBack()
    {
        using var terminal = new TerminalServer().Start();
        var video = VideoSourceService.Instance;
        // VideoSourceService takes the device wrapped in a TreeDeviceItemModel.
        video.SetDeviceModel(new TreeDeviceItemModel(await LoggedInDevice()));

        Assert.True((await Call<object>(cb => video.SetVideoMode(new VideoMode { VideoModeType = 1 }, cb))).IsSuccess);
        Assert.Equal(1, (await Call<VideoMode>(video.GetVideoMode)).Data.VideoModeType);
        Assert.True((await Call<object>(cb => video.SwitchSource(1, cb))).IsSuccess);
        Assert.Equal(1, (await Call<AllVideoSourceInfo>(video.GetALLVideoSourceInfo)).Data.CurrentSource);
    }

    [Fact]
    public async Task Network_WifiJoinReachesTheTerminal_AndTheHotspotSwitchIsReadBack()
    {
        // NetworkControlVM switches Wi-Fi on, joins an open network of the list by name and security, and reads the list again.
        using var terminal = new TerminalServer().Start();
        var network = NetWorkService.Instance;
        network.SetDeviceModel(await LoggedInDevice());

        Assert.True((await Call<object>(cb => network.SetWifiEnabled(true, cb))).IsSuccess);
        // An open network is joined with an empty password, false, and security "NONE".
        Assert.True((await Call<object>(cb => network.TryConnect("standin-guest", "", false, "NONE", cb))).IsSuccess);
        // Single fails if no network, or more than one, is reported as Connected.
        var joined = (await Call<WifiDescriptionList>(network.GetWifiList)).Data.WifiList.Single(w => w.State == AccessPointState.Connected);
        Assert.Equal("standin-guest", joined.SSID);
        Assert.True((await Call<APStatu>(cb => network.SetApStatu(new APStatu { enable = true }, cb))).IsSuccess);
        Assert.True((await Call<APStatu>(network.GetApStatu)).Data.enable);
    }

    [Fact]
    public async Task TimeSync_ManualTimeWithItsZone_ThenAnNtpServer_AreReadBack()
    {
        // ScreenCtrlTimeSettingViewMode applies through ApplyTimeConfigAsync: the terminal's time correction read, then written.
        using var terminal = new TerminalServer().Start();
        var device = await LoggedInDevice();
        var time = new TimeManagerService(device);
        // The success callback reports null and the failure callback reports its code, so
        // asserting null means the apply succeeded.
        async Task Apply(TimeConfigOptions options) =>
            Assert.Null(await Await<int?>(done => time.ApplyTimeConfigAsync(device, options, () => done(null), code => done(code))));

        // A target 30 days ahead is far from the real clock, so the read-back shows the manual
        // time was applied.
        var target = DateTimeOffset.UtcNow.AddDays(30).ToUnixTimeMilliseconds();
        await Apply(new TimeConfigOptions { CorrectTimeType = TimeSyncType.Manual, UtcTimeMillis = target, TimeZoneId = "Asia/Tokyo", TimeZoneGmt = "GMT+09:00", UseReadAndSetConfig = true });
        // The failure callback completes with an empty TimeAndZone, so a failed read fails the
        // assertions instead of hanging.
        var zone = await Await<TimeAndZone>(cb => time.GetZone(cb, _ => cb(new TimeAndZone())));
        Assert.Equal("Asia/Tokyo", zone.TimeZone);
        // Up to 60 seconds of difference is allowed, since the terminal clock keeps running after
        // it is set.
        Assert.InRange(zone.UtcTimeMillis - target, 0, 60_000);

        await Apply(new TimeConfigOptions { CorrectTimeType = TimeSyncType.NTP, NtpEnable = true, NtpServer = "127.0.0.1", TimeZoneId = "Asia/Tokyo", TimeZoneGmt = "GMT+09:00", UseReadAndSetConfig = true });
        var config = await Await<CorrectTimeConfig>(cb => time.GetCorrectTimeInfo(cb, _ => cb(new CorrectTimeConfig())));
        Assert.Equal((true, "127.0.0.1"), (config.Ntp.Enable, config.Ntp.Server));
    }
}
