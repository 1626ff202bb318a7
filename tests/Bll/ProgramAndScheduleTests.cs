using Brireria.Base.Utils.Models;
using Brireria.Bll.Program;
using Brireria.Bll.Schedule;
using Brireria.Core.Device.Program.Model;
using Brireria.Core.Program.Model.Data;
using Brireria.Tests.Base;
using TerminalStandIn;

namespace Brireria.Tests.Bll;

[Collection("Terminal")]
public class ProgramAndScheduleTests
{
    [Fact]
    public async Task DeviceProgramService_ReadsTheProgramCountsOfTheTerminal()
    {
        using var terminal = new TerminalServer().Start();
        var service = new DeviceProgramService();
        service.SetDeviceModel(await DeviceControlTests.LoggedInDevice());

        var counts = await DeviceControlTests.Call<ProgramCountInfo>(cb => service.GetDeviceProgramCounts(cb, new DeviceProgramCountRequest()));
        Assert.True(counts.IsSuccess, counts.OriginalMessage);
        Assert.Equal(counts.Data.ProgramCount + counts.Data.ScheduleCount + counts.Data.PartialUpdateCount, counts.Data.AllCount);
    }

    [Fact]
    public void ScheduleList_AddedScheduleIsReadBack_AndItsNameIsTaken()
    {
        _ = BaseTestFolders.Root;
        var schedules = NormalSingleton<ScheduleListService>.Instance;
        var name = "schedule-" + Guid.NewGuid().ToString("N");
        var schedule = new ScheduleData { Name = name, Width = 1920, Height = 1080 };

        Assert.True(schedules.AddScheduleData(schedule));
        Assert.Equal(name, schedules.GetScheduleDataByUuid(schedule.Uuid)?.Name);
        Assert.True(schedules.CheckScheduleNameIsExists(name));
        Assert.True(schedules.DeleteScheduleData(schedule.Uuid));
        Assert.False(schedules.CheckScheduleNameIsExists(name));
    }
}
