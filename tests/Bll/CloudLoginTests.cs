using Brireria.BLL.Cloud.Login.Models;
using Brireria.BLL.Cloud.Login.Services;
using Brireria.Tests.Base;
using CloudStandIn;

namespace Brireria.Tests.Bll;

[Collection("Cloud")]
public class CloudLoginTests
{
    [Fact]
    public async Task SignIn_AcceptsTheAccountPassword_AndRefusesAWrongOne()
    {
        _ = BaseTestFolders.Root;
        using var cloud = new CloudServer();
        cloud.Start();
        Environment.SetEnvironmentVariable("BRIRERIA_CLOUD_BASE", cloud.BaseUrl);
        ILoginService login = new CloudLoginService();
        login.UpdateSelectServerNode(new ServerNode { Key = "global", Node = "cloud.example", PlatformHost = "https://cloud.example" });

        var refused = await login.LoginAsync(new LoginRequest { Username = "demo@example.com", Password = "wrong-pass" });
        Assert.False(refused.IsSuccess);

        var signedIn = await login.LoginAsync(new LoginRequest { Username = "demo@example.com", Password = "demo-pass" });
        Assert.True(signedIn.IsSuccess, signedIn.ErrorMessage);
        Assert.Equal("demo", signedIn.UserInfo.Name);
    }
}
