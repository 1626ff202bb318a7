/*
 * Starts a local CloudServer and points BRIRERIA_CLOUD_BASE at it. Then checks that a connect-list
 * event is queued and sent to a path ending in /sa, with the event name, the serial and the
 * operation label in its JSON.
 */
using Brireria.Base.TrackingPoint;
using Brireria.Base.TrackingPoint.Helper;
using Brireria.Base.TrackingPoint.Models.Enums;
using CloudStandIn;

namespace Brireria.Tests.Base;

/// <summary>
/// Tests in the Cloud collection run one after another, so they never share the cloud environment
/// variable at once.
/// </summary>
[Collection("Cloud")]
public class TrackingTests
{
    [Fact]
    public async Task TrackingPointManager_QueuesAndUploadsTheBuiltEvent()
    {
        using var cloud = new CloudServer();
        cloud.Start();
        Environment.SetEnvironmentVariable("BRIRERIA_CLOUD_BASE", cloud.BaseUrl);

        TrackingPointManager.Instance.TryTrackConnectList(ConnectListOperationType.DeviceStatusReport,
            () => TrackingPointBuilder.BuildConnectListProperties("[{\"sn\":\"SN-ONLINE-1\"}]", "[]"));

        var deadline = DateTime.UtcNow.AddSeconds(15);
        // The upload runs in the background, so the test polls every 100 ms for up to 15 seconds.
        while (!cloud.TrackingEvents.Any(e => e.Contains("SN-ONLINE-1")) && DateTime.UtcNow < deadline)
        {
            await Task.Delay(100);
        }

        var json = Assert.Single(cloud.TrackingEvents, e => e.Contains("SN-ONLINE-1"));
        Assert.Contains("pjlpc_connect_list", json);
        Assert.Contains("设备状态上报", System.Text.RegularExpressions.Regex.Unescape(json));
        Assert.Equal("/sa", cloud.Requests.First(r => r.Path.EndsWith("/sa")).Path);
    }
}
