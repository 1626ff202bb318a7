/*
 * Every setting is stored as a string under its own key, and the typed getters parse it back:
 * enums through Enum.TryParse and switches through bool.TryParse. A value that fails to parse
 * therefore reads exactly like a missing one. Writers store ToString() output, which those parsers
 * accept again. The instance is created on the first GetInstance call.
 */
using Brireria.Base.Utils.Helper;
using Config;

namespace Brireria.Core.CommonConfig.Config
{
    /// <summary>
    /// 应用设置（主题、语言、截图、ARP、DistinctId、设备筛选、升级包/日志目录），存于 SpConfig/CommonConfig.json。
    /// A setting never saved reads as null for the enums, an empty string for the texts, and the
    /// CommonAppConfig default for the switches. Each update is on disk when it returns, so a
    /// setting changed just before the app closes is kept.
    /// </summary>
    public class CommonConfigSp : SharePreference
    {
        private const string CurAppThemeKey = "CurAppTheme";
        private const string CurLanguageKey = "CurLanguage";
        private const string IsLanguageFollowSystemKey = "IsLanguageFollowSystem";
        private const string IsAutoScreenShotKey = "IsAutoScreenShot";
        private const string IsStartArpKey = "IsStartArp";
        private const string DistinctIdKey = "DistinctId";
        private const string DeviceFilterTypeKey = "DeviceFilterType";
        private const string UpgradePathKey = "UpgradePath";
        private const string LogPathKey = "LogPath";

        private static readonly Lazy<CommonConfigSp> _instance = new(() => new CommonConfigSp());

        private CommonConfigSp() : base("CommonConfig.json")
        {
        }

        public static CommonConfigSp GetInstance() => _instance.Value;

        /// <summary>
        /// Enum.TryParse here is case-sensitive and also accepts a numeric string, so a stored "7"
        /// yields (AppThemeType)7 even if no member has that value.
        /// </summary>
        public AppThemeType? GetCurAppTheme() => Enum.TryParse(GetValue(CurAppThemeKey), out AppThemeType theme) ? theme : null;

        public void UpdateCurAppTheme(AppThemeType theme) => SetValueSync(CurAppThemeKey, theme.ToString());

        public LanguageType? GetCurLanguage() => Enum.TryParse(GetValue(CurLanguageKey), out LanguageType language) ? language : null;

        public void UpdateCurLanguage(LanguageType language) => SetValueSync(CurLanguageKey, language.ToString());

        public bool GetIsLanguageFollowSystem() => GetBool(IsLanguageFollowSystemKey, false);

        public void UpdateIsLanguageFollowSystem(bool isFollowSystem) => SetValueSync(IsLanguageFollowSystemKey, isFollowSystem.ToString());

        /// <summary>
        /// Defaults to true, unlike the language switch, so screenshots and ARP stay on until they
        /// are turned off.
        /// </summary>
        public bool IsAutoScreenShot() => GetBool(IsAutoScreenShotKey, true);

        public void UpdateAutoScreenShot(bool isAuto) => SetValueSync(IsAutoScreenShotKey, isAuto.ToString());

        public bool IsStartArp() => GetBool(IsStartArpKey, true);

        public void UpdateIsStartArp(bool isStartArp) => SetValueSync(IsStartArpKey, isStartArp.ToString());

        public string GetDistinctId() => GetValue(DistinctIdKey);

        /// <summary>
        /// GetDistinctId only reads back what was saved here; nothing in this class creates the id.
        /// </summary>
        public void SaveDistinctId(string distinctId) => SetValueSync(DistinctIdKey, distinctId);

        /// <summary>
        /// "All", "Online" or "Offline"; "All" until a filter is saved.
        /// </summary>
        public string GetDeviceFilterType() => TryGetValue(DeviceFilterTypeKey, out var filterType) ? filterType : "All";

        /// <summary>
        /// Any string is stored as given, and GetDeviceFilterType returns it unchecked, so a value
        /// outside the three names reaches callers as is.
        /// </summary>
        public void UpdateDeviceFilterType(string filterType) => SetValueSync(DeviceFilterTypeKey, filterType);

        public string GetUpgradePath() => GetValue(UpgradePathKey);

        public void UpdateUpgradePath(string path) => SetValueSync(UpgradePathKey, path);

        public string GetLogPath() => GetValue(LogPathKey);

        public void UpdateLogPath(string path) => SetValueSync(LogPathKey, path);

        /// <summary>
        /// bool.TryParse ignores case, so both "True" from ToString and a hand-written "true"
        /// parse; other text, such as "1", gives defaultValue.
        /// </summary>
        private bool GetBool(string key, bool defaultValue) => bool.TryParse(GetValue(key), out var value) ? value : defaultValue;
    }
}
