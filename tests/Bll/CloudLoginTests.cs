/*
 * Checks cloud sign-in against a CloudServer started for each test, whose BaseUrl is published
 * through the process-wide BRIRERIA_CLOUD_BASE variable before any service call. The first test
 * drives CloudLoginService directly with a wrong password and then the right one. The second takes
 * the RequestToken from a password sign-in and hands it to the CloudLoginManager singleton. It
 * then expects PointsService and CloudAiAgentService to act on that signed-in account.
 */
using Brireria.BLL.Cloud.Login.Models;
using Brireria.BLL.Cloud.Login.Services;
using Brireria.Tests.Base;
using Brireria.UI.Cloud.Login;
using CloudStandIn;
using Config;

namespace Brireria.Tests.Bll;

/// <summary>
/// The collection groups the tests that rewrite BRIRERIA_CLOUD_BASE, so xUnit runs them one after
/// another instead of letting one test point another at its own server.
/// </summary>
[Collection("Cloud")]
public class CloudLoginTests
{
    [Fact]
    public async Task SignIn_AcceptsTheAccountPassword_AndRefusesAWrongOne()
    {
        // Touching BaseTestFolders.Root runs that type's static initialisation before any service
        // below is built; the value itself is discarded.
        _ = BaseTestFolders.Root;
        using var cloud = new CloudServer();
        cloud.Start();
        // Set only after Start, because BaseUrl is taken from the running server, and before the
        // login calls that must reach it.
        Environment.SetEnvironmentVariable("BRIRERIA_CLOUD_BASE", cloud.BaseUrl);
        ILoginService login = new CloudLoginService();
        login.UpdateSelectServerNode(new ServerNode { Key = "global", Node = "cloud.example", PlatformHost = "https://cloud.example" });

        // The refused attempt comes first, so the passing attempt afterwards also shows that a
        // failure does not block a later sign-in.
        var refused = await login.LoginAsync(new LoginRequest { Username = "demo@example.com", Password = "wrong-pass" });
        Assert.False(refused.IsSuccess);

        var signedIn = await login.LoginAsync(new LoginRequest { Username = "demo@example.com", Password = "demo-pass" });
        // ErrorMessage is the assertion message, so a failed run shows the reason the service
        // gave.
        Assert.True(signedIn.IsSuccess, signedIn.ErrorMessage);
        Assert.Equal("demo", signedIn.UserInfo.Name);
    }

    [Fact]
    public async Task TokenFromTheBrowserSignsIn_ThenPointsWatermarkAndAiQueueAreTheAccounts()
    {
        _ = BaseTestFolders.Root;
        using var cloud = new CloudServer();
        cloud.Start();
        Environment.SetEnvironmentVariable("BRIRERIA_CLOUD_BASE", cloud.BaseUrl);
        // Removes any saved CloudServerNode.cfg, so the test starts without a node kept from an
        // earlier run.
        File.Delete(CommonFolderHelper.GetConfigPath("CloudServerNode.cfg", "ConfigFiles"));
        ILoginService login = new CloudLoginService();
        login.UpdateSelectServerNode(new ServerNode { Key = "global", Node = "cloud.example", PlatformHost = "https://cloud.example" });
        // Only the RequestToken of this password sign-in is kept; it takes the place of the token
        // a browser sign-in returns.
        var token = (await login.LoginAsync(new LoginRequest { Username = "demo@example.com", Password = "demo-pass" })).UserInfo.RequestToken;

        var manager = CloudLoginManager.Instance;
        // The key passed with the token comes back below as the current user's NodeName.
        Assert.True(await manager.LoginByKeyAndTokenAsync("us", token));
        Assert.True(manager.IsLoggedIn());
        Assert.Equal(("demo@example.com", "us"), (manager.GetCurrentUser()!.Email, manager.GetCurrentUser()!.NodeName));
        Assert.Contains("aigc_generateImage", manager.GetCurrentUser()!.AuthList);

        var points = new PointsService();
        Assert.Equal(120, await points.GetBalanceAsync("UTC"));
        // With top 1 and skip 1 only the second entry is returned: TotalCount still reports both
        // entries (2), while Items holds that single entry, an amount of -80.
        var detail = (await points.GetDetailAsync(top: 1, skip: 1))!.Value;
        Assert.Equal((2, -80), (detail.TotalCount, detail.Items.Single().Amount));
        // Position 4 is refused and position 2 accepted; RefreshWatermarkConfigAsync then copies
        // the account's stored setting into CommonAppConfig, which the next assertion reads.
        Assert.False(await points.SetWatermarkEnabledAsync(true, 4));
        Assert.True(await points.SetWatermarkEnabledAsync(false, 2));
        await manager.RefreshWatermarkConfigAsync();
        Assert.Equal((false, 2), (CommonAppConfig.AiWatermarkEnabled, CommonAppConfig.AiWatermarkPosition));

        var agent = new CloudAiAgentService();
        // The account starts with a queued AIGC task; after cancelling, the next query reports
        // none.
        Assert.True((await agent.QueryAigcWaitStatus())!.HasQueuedTask);
        Assert.True(await agent.CancelWaitAgicTask());
        Assert.False((await agent.QueryAigcWaitStatus())!.HasQueuedTask);
    }
}
