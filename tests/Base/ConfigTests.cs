/*
 * Checks the shared application settings: changing language and theme raises change events, an
 * unknown language string falls back to ZH, and languages map to their country regions. The test
 * changes process-wide state, so it puts the earlier values back at the end.
 */
using Config;

namespace Brireria.Tests.Base;

// In the cloud collection: the cloud calls read the language this test changes.
[Collection("Cloud")]
public class ConfigTests
{
    /// <summary>
    /// Reading Root before any test runs points the program's data folder at a temporary directory,
    /// so settings saved here never reach the user's real folder.
    /// </summary>
    static ConfigTests() => _ = BaseTestFolders.Root;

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
            // Setting the same theme a second time is expected to raise no further event, since
            // themes must end up holding a single Light.
            CommonAppConfig.UpdateCurrentThemeType(AppThemeType.Light);

            Assert.Equal(LanguageType.EN, CommonAppConfig.AppCurrentLanguage);
            Assert.Equal("GB", CommonAppConfig.AppCurrentLanguage.GetRegion());
            Assert.Equal(LanguageType.ZH, CommonAppConfig.GetLanguageByStr("klingon"));
            Assert.Equal(new[] { LanguageType.EN }, languages);
            Assert.Equal(new[] { AppThemeType.Light }, themes);
        }
        finally
        {
            // The handlers come off before the old values are restored, so the restoring calls are
            // not recorded.
            CommonAppConfig.AppLanguageChanged -= onLanguage;
            CommonAppConfig.AppThemeTypeChanged -= onTheme;
            CommonAppConfig.UpdateCurrentLanguage(oldLanguage);
            CommonAppConfig.UpdateCurrentThemeType(oldTheme);
        }
    }

    [Fact]
    public void GetRegion_GivesTheCountryCodesOfKoreanAndArabic()
    {
        Assert.Equal("KR", LanguageType.KO.GetRegion());
        Assert.Equal("SA", LanguageType.AR.GetRegion());
    }
}
