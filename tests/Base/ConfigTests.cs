using Config;
using Config.Upgrade;

namespace Brireria.Tests.Base;

// In the cloud collection: sign-in tests change the cloud user name this test reads.
[Collection("Cloud")]
public class ConfigTests
{
    static ConfigTests() => _ = BaseTestFolders.Root;

    [Fact]
    public void CommonFolderHelper_CreatesFoldersUnderTheAppDataFolder()
    {
        var appData = Path.Combine(BaseTestFolders.Root, CommonAppConfig.DefaultAppDataFolderName);

        Assert.Equal(Path.Combine(appData, "LogFiles"), CommonFolderHelper.LogFilesFolder);
        Assert.True(Directory.Exists(CommonFolderHelper.LogFilesFolder));
        Assert.Equal(Path.Combine(appData, "Config", "DB", "DBV2.sqlite"), CommonFolderHelper.DbPath);
        Assert.True(Directory.Exists(CommonFolderHelper.DbFolder));
    }

    [Fact]
    public void CommonAppConfig_LanguageAndThemeUpdatesNotify()
    {
        var languages = new List<LanguageType>();
        var themes = new List<AppThemeType>();
        EventHandler<LanguageType> onLanguage = (_, l) => languages.Add(l);
        EventHandler<AppThemeType> onTheme = (_, t) => themes.Add(t);
        var oldLanguage = CommonAppConfig.AppCurrentLanguage;
        var oldTheme = CommonAppConfig.AppCurrentThemeType;
        CommonAppConfig.AppLanguageChanged += onLanguage;
        CommonAppConfig.AppThemeTypeChanged += onTheme;
        try
        {
            CommonAppConfig.UpdateCurrentLanguage(CommonAppConfig.GetLanguageByStr("EN"));
            CommonAppConfig.UpdateCurrentThemeType(AppThemeType.Light);
            CommonAppConfig.UpdateCurrentThemeType(AppThemeType.Light);

            Assert.Equal(LanguageType.EN, CommonAppConfig.AppCurrentLanguage);
            Assert.Equal("GB", CommonAppConfig.AppCurrentLanguage.GetRegion());
            Assert.Equal(LanguageType.ZH, CommonAppConfig.GetLanguageByStr("klingon"));
            Assert.Equal(new[] { LanguageType.EN }, languages);
            Assert.Equal(new[] { AppThemeType.Light }, themes);
        }
        finally
        {
            CommonAppConfig.AppLanguageChanged -= onLanguage;
            CommonAppConfig.AppThemeTypeChanged -= onTheme;
            CommonAppConfig.UpdateCurrentLanguage(oldLanguage);
            CommonAppConfig.UpdateCurrentThemeType(oldTheme);
        }
    }

    [Fact]
    public void DesktopUpgradeInfoBuilder_ReportsVersionAndHostOsCode()
    {
        Assert.Equal(1000019041L, DesktopOsVersionCodeCalculator.Calculate(10, 0, 19041));
        Assert.Equal("10.0.19041", DesktopOsVersionCodeCalculator.FormatOsVersion(10, 0, 19041));

        DesktopHostEnvironmentCache.Initialize();
        var host = DesktopHostEnvironmentCache.Instance;
        var info = DesktopUpgradeInfoBuilder.BuildForDesktopSelfUpdate();

        var os = Environment.OSVersion.Version;
        Assert.Equal(DesktopOsVersionCodeCalculator.Calculate(os.Major, os.Minor, os.Build), info.OsVersionCode);
        Assert.Equal(host.OsVersion, info.OsVersion);
        Assert.Equal(CommonAppConfig.VersionName, info.SoftwareVersion);
        Assert.Equal(CommonAppConfig.VersionCode, info.SoftwareVersionCode);
        Assert.Equal(CommonAppConfig.IsReleaseVersion ? 0 : 1, info.Beta);
        Assert.Equal(string.Empty, info.CloudUsername);
    }
}
