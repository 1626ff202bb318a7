/*
 * Checks that the common settings and the cloud user info start from their defaults in a fresh
 * data folder, change through their setters, and are written to CommonConfig.json and
 * CloudConfig.json, so that a separate SharePreference reader of each file gets the same key-value
 * pairs.
 */
using Brireria.Base.Utils.Helper;
using Brireria.Core.CommonConfig.Config;
using Config;
using Config.Models;

namespace Brireria.Tests.Base;

public class CommonConfigSpTests
{
    /// <summary>
    /// Reading Root first points XDG_DATA_HOME at the temporary folder before any config singleton
    /// is created, so the test never reads or writes the real settings.
    /// </summary>
    static CommonConfigSpTests() => _ = BaseTestFolders.Root;

    [Fact]
    public void SettingsAndCloudUser_AreOnDiskAndReadBack()
    {
        var sp = CommonConfigSp.GetInstance();
        Assert.Null(sp.GetCurAppTheme());
        Assert.True(sp.IsStartArp());
        Assert.Equal("All", sp.GetDeviceFilterType());
        Assert.False(CloudConfigSp.GetInstance().GetUserInfo().IsUserTokenValid);

        sp.UpdateCurAppTheme(AppThemeType.Light);
        sp.UpdateCurLanguage(LanguageType.DE);
        sp.UpdateIsStartArp(false);
        sp.UpdateDeviceFilterType("Offline");
        var user = new CloudUserInfo { Username = "amy", UserId = "u1", UserToken = new UserTokenModel { AccessToken = "t" } };
        CloudConfigSp.GetInstance().SaveUserInfo(user);

        Assert.Equal(AppThemeType.Light, sp.GetCurAppTheme());
        Assert.Equal(LanguageType.DE, sp.GetCurLanguage());
        Assert.False(sp.IsStartArp());
        Assert.Equal("Offline", sp.GetDeviceFilterType());
        // A second reader of the same files sees what was saved, as the next start does.
        Assert.Equal(sp.GetAllKeyValue(), SharePreference.GetInstance("CommonConfig.json").GetAllKeyValue());
        Assert.Equal(CloudConfigSp.GetInstance().GetAllKeyValue(), SharePreference.GetInstance("CloudConfig.json").GetAllKeyValue());
        var restored = CloudConfigSp.GetInstance().GetUserInfo();
        Assert.Equal(user.DistinctId, restored.DistinctId);
        Assert.True(restored.IsUserTokenValid);
    }
}
