using System.Globalization;

using Config;

namespace Brireria.Base.Utils.Helper;

/// <summary>
/// Detects the system UI language; returns null when it matches none of the supported languages.
/// </summary>
public static class LocalCurrentLanguageHelper
{
    public static LanguageType? GetLocalLanguageType()
    {
        var culture = CultureInfo.CurrentUICulture;

        // 优先使用完整文化名（含国家/地区信息）
        string cultureName = culture.Name.ToUpperInvariant(); // 如 "ZH-CN", "EN-US"
        // Chinese is checked first on the full culture name, because the script or region decides
        // between simplified and traditional.
        if (cultureName.StartsWith("ZH", StringComparison.Ordinal))
        {
            // Taiwan, Hong Kong, Macau or a Hant script means traditional; any other zh culture,
            // including plain "zh", means simplified.
            return cultureName.Contains("TW", StringComparison.Ordinal) ||
                   cultureName.Contains("HK", StringComparison.Ordinal) ||
                   cultureName.Contains("MO", StringComparison.Ordinal) ||
                   cultureName.Contains("HANT", StringComparison.Ordinal)
                   ? LanguageType.Language_Cht
                   : LanguageType.Language_Ch;
        }

        // 双字母代码
        string twoLetter = culture.TwoLetterISOLanguageName.ToUpperInvariant();
        string threeLetter = culture.ThreeLetterISOLanguageName.ToUpperInvariant();

        // 优先使用双字母代码
        switch (twoLetter)
        {
            case "EN": return LanguageType.Language_En;
            case "FR": return LanguageType.Language_Fr;
            case "ES": return LanguageType.Language_Es;
            case "JA": return LanguageType.Language_Jp;
            case "KO": return LanguageType.Language_Kr;
            case "AR": return LanguageType.Language_Ar;
            case "IT": return LanguageType.Language_It;
            case "PT": return LanguageType.Language_Pt;
            case "DE": return LanguageType.Language_De;
            case "TR": return LanguageType.Language_Tr;
        }

        // 使用三字母代码（用于处理特殊语言）
        switch (threeLetter)
        {
            case "ENG": return LanguageType.Language_En;
            case "FRA":
            case "FRE": return LanguageType.Language_Fr;
            case "SPA": return LanguageType.Language_Es;
            case "JPN": return LanguageType.Language_Jp;
            case "KOR": return LanguageType.Language_Kr;
            case "ARA": return LanguageType.Language_Ar;
            case "ITA": return LanguageType.Language_It;
            case "POR": return LanguageType.Language_Pt;
            case "DEU":
            case "GER": return LanguageType.Language_De;
            case "TUR": return LanguageType.Language_Tr;
        }

        return null;
    }
}
