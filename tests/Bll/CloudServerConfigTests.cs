/*
 * Checks that CloudServerConfigService fetches its server list from the cloud named by
 * BRIRERIA_CLOUD_BASE and reports it through the GetBoosServers callback.
 */
using Brireria.Bll.Device;
using Brireria.Tests.Base;
using brireria.Core.Device.Model.Device;
using CloudStandIn;

namespace Brireria.Tests.Bll;

[Collection("Cloud")]
public class CloudServerConfigTests
{
    [Fact]
    public async Task CloudNodes_AreFetchedFromTheCloudHostList()
    {
        _ = BaseTestFolders.Root;
        using var cloud = new CloudServer();
        cloud.Start();
        Environment.SetEnvironmentVariable("BRIRERIA_CLOUD_BASE", cloud.BaseUrl);
        var service = new CloudServerConfigService(new DeviceModel { Sn = DeviceControlTests.Sn, IpAddress = "127.0.0.1" });
        var fetched = new TaskCompletionSource<List<string>>();

        // The list may first come from the disk cache; the cloud's answer names this server.
        service.GetBoosServers(list =>
        {
            // The callback can run more than once, so TrySetResult keeps only the first list that
            // contains this server's URL.
            if (list.Any(s => s.Url == cloud.BaseUrl)) fetched.TrySetResult(list.Select(s => s.Url).ToList());
        });

        Assert.Contains(cloud.BaseUrl, await fetched.Task.WaitAsync(TimeSpan.FromSeconds(20)));
    }
}
