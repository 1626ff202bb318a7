/*
 * Exercises terminal control jobs through the services and repositories the monitor view models
 * use, and in one case PowerCommonViewModel itself, against a TerminalServer. Most tests log in
 * and issue the job. They check the result by reading it back through the same service or by
 * inspecting terminal.State, which holds what the terminal was sent. Some checks need no terminal:
 * splice-mode normalisation, a custom time server in the local database, and the port-load
 * calculation.
 */
using System.Text.Json.Nodes;
using Brireria.Base.Utils.Helper;
using Brireria.Bll.Device;
using Brireria.Bll.Device.Control;
using Brireria.Bll.Device.Model.AMT.Enums;
using Brireria.Bll.Model.Device;
using Brireria.Bll.Model.FourG;
using Brireria.Bll.Model.ScreenConfig;
using Brireria.Core.Device.Control.NetWork.model;
using Brireria.Core.Device.Control.ScreenConfig;
using Brireria.Core.Device.Control.ScreenConfig.Model;
using Brireria.Core.Device.Model.Device;
using Brireria.Core.Device.Model.FourG;
using Brireria.UI.MonitorControl.Models;
using Brireria.UI.MonitorControl.ViewModel.UserControlViewMode;
using brireria.Core.Device;
using brireria.Core.Device.Control;
using brireria.Core.Device.Control.Brightness.Model;
using brireria.Core.Device.Control.ColorTemperature.Model;
using brireria.Core.Device.Control.Reboot;
using brireria.Core.Device.Control.Reboot.Model;
using Condition = brireria.Core.Device.Control.Reboot.Model.Condition;
using RotationData = Brireria.Core.Device.Control.PlayControl.Model.RotationData;
using brireria.Core.Device.Control.ScreenStatus.Model;
using brireria.Core.Device.Control.VideoSource.Model;
using brireria.Core.Device.DAL.DBModel;
using TerminalStandIn;
using static Brireria.Tests.Bll.DeviceControlTests;

namespace Brireria.Tests.Bll;

/// <summary>
/// The terminal control jobs of part 012 through the services and repositories its view models
/// call (the view models themselves are WPF types), against the terminal stand-in.
/// </summary>
[Collection("Terminal")]
public class MonitorControlJobTests
{
    [Fact]
    public async Task HomeProgramList_PlaysTheClickedProgram_ThenPausesAndResumesIt()
    {
        using var terminal = new TerminalServer().Start();
        // Two programs are added, so that playing "p2" shows the service starts the one asked for
        // rather than the first in the list.
        terminal.State.AddProgram(new JsonObject { ["identifier"] = "p1", ["name"] = "first", ["programType"] = "program" });
        terminal.State.AddProgram(new JsonObject { ["identifier"] = "p2", ["name"] = "second", ["programType"] = "program" });
        PlayControlService.Instance.SetDeviceModel(await LoggedInDevice());

        Assert.True((await Call<object>(cb => PlayControlService.Instance.StartPlay(cb, "p2"))).IsSuccess);
        // PlayingIdentifier and PlayState are read straight from the terminal's state, so they
        // reflect what it was told.
        Assert.Equal(("p2", "playing"), (terminal.State.PlayingIdentifier, terminal.State.PlayState));
        Assert.True((await Call<object>(cb => PlayControlService.Instance.PausePlay(cb, "p2"))).IsSuccess);
        Assert.Equal("paused", terminal.State.PlayState);
        // Resume must keep the same program and bring the state back to playing.
        Assert.True((await Call<object>(cb => PlayControlService.Instance.ResumePlay(cb, "p2"))).IsSuccess);
        Assert.Equal(("p2", "playing"), (terminal.State.PlayingIdentifier, terminal.State.PlayState));
    }

    [Fact]
    public async Task ScreenStateCard_BlackScreenIsReadBack()
    {
        using var terminal = new TerminalServer().Start();
        ScreenStatusService.Instance.SetDeviceModel(new TreeDeviceItemModel(await LoggedInDevice()));

        var set = await Call<ScreenStatusData>(cb => ScreenStatusService.Instance.SetScreenState(new ScreenStatusData { Status = "BLACK" }, cb));
        Assert.True(set.IsSuccess, set.OriginalMessage);
        Assert.Equal("BLACK", (await Call<ScreenStatusData>(ScreenStatusService.Instance.GetScreenState)).Data.Status);
    }

    [Fact]
    public async Task GroupPicture_BrightnessManualAutoTimedAndColourPresetAreSetPerDevice()
    {
        // GroupScreenStateViewModel sends these per device and counts result 0 as success; its
        // colour presets are 4700/6500/9300 K (a value of 0 is outside the terminal's range and refused).
        using var terminal = new TerminalServer().Start();
        var device = await LoggedInDevice();
        var repositories = new DeviceControlRepositories(device);
        var brightness = repositories.BrightnessRepository!;

        // Each repository call returns the device paired with a result code, and (device, 0) is a
        // success.
        Assert.Equal((device, 0), await brightness.SetBrightness(new BrightValue(35)));
        var auto = new AutoBrightSolution { SegmentList = [new Segment { EnvironmentBrightness = 10, ScreenBrightness = 20 }, new Segment { EnvironmentBrightness = 500, ScreenBrightness = 100 }] };
        Assert.Equal((device, 0), await brightness.SetBrightnessAuto(auto, new BrightnessAcquicent { Interval = 5, Times = 3 }));
        var timed = new TimesBrightSolution { Conditions = [new TimeCondition { Cron = ["0 0 8 * * ? *"], ScreenBrightness = 60, Enable = true }] };
        Assert.Equal((device, 0), await brightness.SetBrightnessTime(timed));
        Assert.Equal((device, 0), await repositories.ColorTemperatureRepository!.SetColorTemperature(new ColorTemperatureData { Value = 4700 }));

        // After the auto and timed settings, the screen brightness read back is still the manual
        // 35, and the timed condition keeps its 60.
        Assert.Equal(35f, (await Call<BrightValue>(brightness.GetScreenBrightness)).Data.Ratio);
        Assert.Equal(60f, (await Call<TimesBrightSolution>(brightness.GetTimesAdjustSolution)).Data.Conditions.Single().ScreenBrightness);
        Assert.Equal(4700, (await Call<ColorTemperatureData>(repositories.ColorTemperatureRepository.GetColorTemperature)).Data.Value);
    }

    [Fact]
    public async Task GroupRestart_NowRebootsTheTerminal_AndTimedIsKeptWithoutRebooting()
    {
        using var terminal = new TerminalServer().Start();
        var device = await LoggedInDevice();
        // The count is taken first, so the checks below are relative to any reboots earlier work
        // caused.
        var reboots = terminal.State.RebootCount;

        // The immediate restart returns 0 and raises the terminal's reboot count by exactly one.
        Assert.Equal(0, await device.ControlRun<RestartControlManager, RestartCtrlParam>(new RestartCtrlParam { StartCode = 0 }));
        Assert.Equal(reboots + 1, terminal.State.RebootCount);

        // ExecutionTypeEnum.Def, upper-cased, is the execution type sent with the timed policy.
        var timed = new RebootData { ExecutionType = ExecutionTypeEnum.Def.ToString().ToUpper() };
        timed.Conditions.Add(new Condition { Cron = ["0 30 2 ? * 1,7"], Enable = true });
        Assert.Equal(0, await device.ControlRun<ScheduleRestartControlManager, RebootData>(timed));
        // An unchanged count shows that the timed policy is stored but not run.
        Assert.Equal(reboots + 1, terminal.State.RebootCount);
        // The cron the terminal stored under the reboot policy path must equal the one sent.
        Assert.Equal("0 30 2 ? * 1,7", terminal.State.GetSetting("/terminal/core/v1/reboot/policy")!["conditions"]![0]!["cron"]![0]!.ToString());
    }

    [Fact]
    public async Task PowerSwitches_AreReadFromThePowerModeRelaysAndFunctionCard()
    {
        using var terminal = new TerminalServer().Start();
        PowerService.Instance.SetDeviceModel(await LoggedInDevice());

        var power = await PowerService.Instance.GetSwitchUserData(SwitchType.Power);
        Assert.True(power.IsSuccess, power.OriginalMessage);
        // Exactly one power option is returned, and it is marked current; the single standby
        // option is not.
        Assert.True(power.Data.Single().IsCurrent);
        Assert.False((await PowerService.Instance.GetSwitchUserData(SwitchType.Standby)).Data.Single().IsCurrent);

        var relays = (await PowerService.Instance.GetSwitchData(SwitchType.RelayPower))!;
        // The relays read power ON and standby OFF, while the current-power reading is OFF.
        Assert.Equal(("ON", "OFF"), (relays.Power, relays.Standby));
        Assert.Equal("OFF", (await PowerService.Instance.GetSwitchData(SwitchType.CurPower))!.CurrentPower);
    }

    [Fact]
    public async Task PowerRow_OnCardsOfTwoPorts_SendsEachCardItsOwnChannels()
    {
        using var terminal = new TerminalServer().Start();
        PowerService.Instance.SetDeviceModel(await LoggedInDevice());
        // Both power modes share ConnectIndex 0 but sit on ports 0 and 1, with power indices 0 and
        // 1.
        var row = new PowerButtonModel();
        row.PowerModeList.Add(new OnePowerMode { ConnectIndex = 0, PortIndex = 0, Type = "POWER", PowerIndex = 0 });
        row.PowerModeList.Add(new OnePowerMode { ConnectIndex = 0, PortIndex = 1, Type = "POWER", PowerIndex = 1 });

        Assert.True(await new PowerCommonViewModel().SetFunPowerInfo(row, 0));
        var sent = terminal.State.GetSetting("/terminal/core/v1/power/function/status")!.AsArray();
        // The terminal must receive one card per port, each carrying only its own channel: port 0
        // with power index 0 and port 1 with power index 1.
        Assert.Equal([(0, 0), (1, 1)], sent.Select(c => ((int)c!["portIndex"]!, (int)c["conditions"]![0]!["powerIndex"]!)));
    }

    [Fact]
    public async Task FourG_ModuleAndLinkAreRead_AndAnApnWrittenIsReadBack()
    {
        using var terminal = new TerminalServer().Start();
        NetWorkService.Instance.SetDeviceModel(await LoggedInDevice());
        // One APN entry is written first and must come back inside the combined 4G info read
        // afterwards.
        var config = new MobileNetworkConfigInfo { ApnInfos = [new ApnInfo { Id = "1", CarrierName = "carrier", Apn = "internet" }] };

        Assert.True(await Await<bool>(cb => NetWorkService.Instance.SetAPNInfo(config, cb)));
        // GetFourGInfo answers with two values, so the lambda packs them into one tuple for Await.
        var (status, info) = await Await<(MobileNetworkStatus, GetFourGInfoBaseResult)>(cb => NetWorkService.Instance.GetFourGInfo((s, r) => cb((s, r))));

        Assert.Equal(MobileNetworkStatus.LinkOK, status);
        // IsType checks that the result is the full AllInfoResult and returns it cast for the
        // checks below.
        var all = Assert.IsType<AllInfoResult>(info);
        Assert.Equal("860000000000001", all.MobileNetworkModuleInfo.IMEI);
        Assert.True(all.IsEntitySim);
        Assert.Equal("internet", all.MobileNetworkConfigInfo.ApnInfos.Single().Apn);
    }

    [Fact]
    public async Task PlayControl_RotationIsReadBack_AndAnUnknownSpliceModeFallsBackToClosed()
    {
        using var terminal = new TerminalServer().Start();
        PlayControlService.Instance.SetDeviceModel(await LoggedInDevice());

        Assert.True((await Call<RotationData>(cb => PlayControlService.Instance.SetRotation(270, cb))).IsSuccess);
        Assert.Equal(270, (await Call<RotationData>(PlayControlService.Instance.ReadRotation)).Data.RotationValue);
        // NormalizeAutoSpliceMode keeps 2 and maps both 5 and null to 0, the closed mode named in
        // the test.
        Assert.Equal((2, 0, 0), (PlayControlService.Instance.NormalizeAutoSpliceMode(2), PlayControlService.Instance.NormalizeAutoSpliceMode(5), PlayControlService.Instance.NormalizeAutoSpliceMode(null)));
    }

    [Fact]
    public void TimeSync_ACustomServerAddedWithoutADeviceIsListed()
    {
        // No terminal is started here; the custom server is kept only in the local database.
        _ = Brireria.Tests.Base.BaseTestFolders.Root;
        var address = "ntp-" + Guid.NewGuid().ToString("N") + ".test";
        // A random address keeps this entry distinct from entries left by earlier runs, since
        // Single below fails on a duplicate.
        Assert.True(new TimeManagerService().AddCustomServer(new CustomServerEntity(address, DateTime.Now, null, NTPServiceType.Service)));

        var listed = new TimeManagerService().GetServerListFromDB().Single(s => s.Url == address);
        // A server added this way is listed as user-defined and named by its address.
        Assert.True(listed.IsUserDefined);
        Assert.Equal(address, listed.Name);
    }

    [Fact]
    public async Task ScreenConfig_AssignedCabinetsBecomeTheTopology_AndPortOverloadIsAbove650000Pixels()
    {
        using var terminal = new TerminalServer().Start();
        ScreenControlService.Instance.SetDeviceModel(await LoggedInDevice());
        var cabinets = new List<CabnietData>
        {
            new() { PortIndex = 0, ColIndex = 0, RowIndex = 0, Width = 128, Height = 128 },
            new() { PortIndex = 0, ColIndex = 1, RowIndex = 1, X = 128, Y = 128, Width = 128, Height = 128 },
            new() { ColIndex = 5, RowIndex = 5, Width = 128, Height = 128 }, // no port (0xFE): not on the screen
        };

        var set = await Call<OverLoadInfo>(cb => ScreenControlService.Instance.SetScreenConfigInfo(cabinets, cb, isCheckPortLoad: false));
        Assert.True(set.IsSuccess, set.OriginalMessage);
        var screen = (await Call<ScreenConfigInfo>(ScreenControlService.Instance.GetScreenConfigInfo)).Data.ScreenAttributes.Single();
        // Only the two placed cabinets count. They span columns 0–1 and rows 0–1, which gives
        // XCount 2, YCount 2 and two scan entries; the portless cabinet adds nothing.
        Assert.Equal((2, 2, 2), (screen.XCount, screen.YCount, screen.ScanInfos.Count));
        // The isCheckPortLoad false passed to the service is found in the screen config the
        // terminal stored.
        Assert.False((bool)terminal.State.GetSetting("/terminal/core/v1/screen/config")!["isCheckPortLoad"]!);

        ScanBoardInfo Card(int port, int width, int height) => new() { PortIndex = port, Width = width, Height = height };
        // Port 0 carries two cards of 1000×325, 650000 pixels in all, which is not an overload;
        // cards on ports 254 and 255 are left out however large they are.
        Assert.False(DemoPortLoadCalculator.HasAnyPortOverload([Card(0, 1000, 325), Card(0, 1000, 325), Card(254, 5000, 5000), Card(255, 5000, 5000)]));
        // Port 0 at 1000×650 is exactly 650000 and passes, but port 1 sums 325000 + 326000 =
        // 651000, one pixel over the limit, so the result is true.
        Assert.True(DemoPortLoadCalculator.HasAnyPortOverload([Card(0, 1000, 650), Card(1, 1000, 325), Card(1, 1000, 326)]));
    }

    [Fact]
    public async Task InputSource_CustomResolutionAndOutputEdidAreKeptByTheTerminal()
    {
        using var terminal = new TerminalServer().Start();
        VideoSourceService.Instance.SetDeviceModel(new TreeDeviceItemModel(await LoggedInDevice()));

        // ImmediatelySetUp is set, and the reply echoes width 1280 and rate 50.
        var custom = await Call<RecCustomResolution>(cb => VideoSourceService.Instance.SetRecCustomResolution(new RecCustomResolution { Width = 1280, Height = 720, Rate = 50, ImmediatelySetUp = true }, cb));
        Assert.Equal((1280, 50), (custom.Data.Width, custom.Data.Rate));
        Assert.True((await Call<object>(cb => VideoSourceService.Instance.SetEDIDConfig(new EDIDConfig { EDIDWidth = 1920, EDIDHeight = 1080, FieldRate = 60, sourceIndex = 1 }, cb))).IsSuccess);
        var edid = (await Call<EDIDConfig>(VideoSourceService.Instance.GetEDIDConfig)).Data;
        // The EDID settings read back match those sent, including sourceIndex 1.
        Assert.Equal((1920, 60, 1), (edid.EDIDWidth, edid.FieldRate, edid.sourceIndex));
    }
}
