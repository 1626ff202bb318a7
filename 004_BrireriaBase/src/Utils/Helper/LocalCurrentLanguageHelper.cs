/*
 * Picks the app's LanguageType from the thread's CurrentUICulture and returns null when no
 * supported language matches, leaving the fallback to the caller. Chinese is decided from the full
 * culture name; every other language is matched on the two-letter ISO code first, then on the
 * three-letter code.
 */
using System.Globalization;

using Config;

namespace Brireria.Base.Utils.Helper;

public static class LocalCurrentLanguageHelper
{
    public static LanguageType? GetLocalLanguageType()
    {
        var culture = CultureInfo.CurrentUICulture;

        // 优先使用完整文化名（含国家/地区信息）
        string cultureName = culture.Name.ToUpperInvariant(); // 如 "ZH-CN", "EN-US"
        // A Chinese culture naming Taiwan, Hong Kong, Macau or the Hant script maps to Traditional
        // Chinese. So "zh-Hant" and "zh-HK" give TW, while "zh-CN" and "zh-Hans" give ZH.
        if (cultureName.StartsWith("ZH", StringComparison.Ordinal))
        {
            return cultureName.Contains("TW", StringComparison.Ordinal) ||
                   cultureName.Contains("HK", StringComparison.Ordinal) ||
                   cultureName.Contains("MO", StringComparison.Ordinal) ||
                   cultureName.Contains("HANT", StringComparison.Ordinal)
                   ? LanguageType.TW
                   : LanguageType.ZH;
        }

        // 双字母代码
        string twoLetter = culture.TwoLetterISOLanguageName.ToUpperInvariant();
        string threeLetter = culture.ThreeLetterISOLanguageName.ToUpperInvariant();

        // 优先使用双字母代码
        switch (twoLetter)
        {
            case "EN": return LanguageType.EN;
            case "FR": return LanguageType.FR;
            case "ES": return LanguageType.ES;
            case "JA": return LanguageType.JP;
            case "KO": return LanguageType.KO;
            case "AR": return LanguageType.AR;
            case "IT": return LanguageType.IT;
            case "PT": return LanguageType.PT;
            case "DE": return LanguageType.DE;
            case "TR": return LanguageType.TR;
        }

        // 使用三字母代码（用于处理特殊语言）
        switch (threeLetter)
        {
            case "ENG": return LanguageType.EN;
            // Both the terminology and the bibliographic three-letter codes are accepted for
            // French and German.
            case "FRA":
            case "FRE": return LanguageType.FR;
            case "SPA": return LanguageType.ES;
            case "JPN": return LanguageType.JP;
            case "KOR": return LanguageType.KO;
            case "ARA": return LanguageType.AR;
            case "ITA": return LanguageType.IT;
            case "POR": return LanguageType.PT;
            case "DEU":
            case "GER": return LanguageType.DE;
            case "TUR": return LanguageType.TR;
        }

        return null;
    }
}
