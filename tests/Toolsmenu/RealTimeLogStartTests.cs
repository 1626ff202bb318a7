using System.Net;
using System.Net.Sockets;
using Brireria.Bll.Device.RealTimeLog;
using brireria.Core.Device.Model.Device;
using static Brireria.Tests.Bll.DeviceControlTests;

namespace Brireria.Tests.Toolsmenu;

/// <summary>
/// Real-time log (015 tools): the start command goes to the terminal's traffic port, then through the gateway.
/// </summary>
[Collection("Terminal")]
public class RealTimeLogStartTests
{
    [Fact]
    public async Task StartLog_ATerminalThatNeverAnswers_IsReportedAsAFailure()
    {
        // The datagram reaches the traffic port, but nothing answers and no gateway runs.
        using var trafficPort = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        RealTimeLogService.Instance.SetDeviceModel(new DeviceModel
        {
            Sn = "SILENT0000000001",
            IpAddress = "127.0.0.1",
            TerminalEntrancePortHttps = DeviceModel.TERMINALENTRANCEPORTHTTPS,
            DeviceType = DeviceType.Terminal,
            Status = DeviceStatus.OnlineLogged,
            TrafficPort = ((IPEndPoint)trafficPort.Client.LocalEndPoint!).Port
        });

        var result = await Call<bool>(cb => RealTimeLogService.Instance.SendStartLogSocketCommand("127.0.0.1", 9000, cb));

        Assert.False(result.IsSuccess);
        Assert.Equal(34, (await trafficPort.ReceiveAsync()).Buffer[0]);
    }
}
