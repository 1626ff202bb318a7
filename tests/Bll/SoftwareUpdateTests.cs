using System.Text.Json.Nodes;
using Brireria.Base.Utils.Models;
using Brireria.Bll.Model.CheckUpdate;
using Brireria.Bll.Software.CheckUpdate;
using Brireria.Tests.Base;
using brireria.Core.Device.Model.Protocol;
using CloudStandIn;
using Config;

namespace Brireria.Tests.Bll;

[Collection("Cloud")]
public class SoftwareUpdateTests
{
    [Fact]
    public async Task CheckUpdate_ReportsAReleaseNewerThanTheProgram()
    {
        _ = BaseTestFolders.Root;
        // The stand-in's data with a release whose version code is above the program's.
        var data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "cloud-data.json")))!;
        data["desktopRelease"]!["version"] = "9.0.0";
        // One above the program's own code, so the release always counts as newer.
        data["desktopRelease"]!["versionCode"] = (CommonAppConfig.VersionCode + 1).ToString();
        var dataPath = Path.Combine(BaseTestFolders.Root, "cloud-data-newer.json");
        File.WriteAllText(dataPath, data.ToJsonString());
        using var cloud = new CloudServer(dataPath);
        cloud.Start();
        Environment.SetEnvironmentVariable("BRIRERIA_CLOUD_BASE", cloud.BaseUrl);
        // The update check is expected to return this cycle, which the test later checks as 720.
        File.WriteAllText(CommonFolderHelper.GetStartupPath("SoftwareConfig.json", "Config"), "{\"updateUrl\":\"\",\"checkCycle\":720}");
        CommonUrl.DomainUrl = "cloud.example";

        var reply = new TaskCompletionSource<ResultData<CheckUpdateResult>>();
        var cycle = await NormalSingleton<CheckUpdateService>.Instance.CheckUpdate(r => reply.TrySetResult(r));
        // The wait is capped at 20 seconds so that a lost reply fails the test instead of hanging
        // it.
        var result = await reply.Task.WaitAsync(TimeSpan.FromSeconds(20));

        Assert.Equal(720, cycle);
        Assert.True(result.IsSuccess, result.OriginalMessage);
        Assert.Equal("9.0.0", result.Data.ProductVersion);
    }
}
