using Config;

namespace Brireria.Base.Utils.Helper;

/// <summary>
/// Maps the app's LanguageType to the different language tag spellings each consumer expects; the
/// tables differ on purpose per target, so keep each one's casing and region as it is.
/// </summary>
public static class LanguageHelper
{
    /// <summary>
    /// 获取国际化文件路径
    /// </summary>
    /// <param name="lanuage"></param>
    /// <returns></returns>
    public static string GetLanguageConversion(LanguageType lanuage)
    {
        // Returns lowercase culture codes used to locate localization files; unknown values fall
        // back to simplified Chinese.
        return lanuage switch
        {
            LanguageType.Language_Ch => "zh-cn", //简体中文
            LanguageType.Language_Cht => "zh-tw", //繁体中文
            LanguageType.Language_En => "en-us", //英文
            LanguageType.Language_Jp => "ja-jp", //日文
            LanguageType.Language_Es => "es-es", //西班牙
            LanguageType.Language_Fr => "fr-fr", //法语
            LanguageType.Language_Kr => "ko-kr", //朝鲜语
            LanguageType.Language_It => "it-it", //意大利语
            LanguageType.Language_Ar => "ar-sa", //阿拉伯语
            LanguageType.Language_Pt => "pt-pt", //葡萄牙语
            LanguageType.Language_De => "de", //德语
            LanguageType.Language_Tr => "tr", //土耳其
            _ => "zh-cn"
        };
    }
    public static string GetIetfLanguageTag(LanguageType lanuage)
    {
        // Unlike the file-path table, unknown values fall back to "en-US" here, and several
        // languages map to a bare language tag without a region.
        return lanuage switch
        {
            LanguageType.Language_Ch => "zh-CN",  // 简体中文（中国）
            LanguageType.Language_Cht => "zh-TW", // 繁体中文（台湾）
            LanguageType.Language_En => "en-US",  // 英语（美国）
            LanguageType.Language_Jp => "ja",     // 日语
            LanguageType.Language_Es => "es",     // 西班牙语
            LanguageType.Language_Fr => "fr",     // 法语
            LanguageType.Language_Kr => "ko",     // 韩语
            LanguageType.Language_It => "it",     // 意大利语
            LanguageType.Language_Ar => "ar",     // 阿拉伯语
            LanguageType.Language_Pt => "pt",     // 葡萄牙语
            LanguageType.Language_De => "de",     // 德语
            LanguageType.Language_Tr => "tr",     // 土耳其语
            _ => "en-US"
        };
    }
    /// <summary>
    /// 云服务使用的当前语言类型
    /// </summary>
    /// <returns></returns>
    public static string GetCurrentCloudLanguageTag()
    {
        return GetCloudLanguageTag(CommonAppConfig.AppCurrentLanguage);
    }

    /// <summary>
    /// Only simplified Chinese gets its own tag; every other language, including traditional
    /// Chinese, is sent as "en".
    /// </summary>
    public static string GetOtaUpgradeLanguage()
    {
        if (CommonAppConfig.AppCurrentLanguage == LanguageType.Language_Ch)
            return "zh-CN";
        else
        {
            return "en";
        }
    }
    /// <summary>
    /// 云服务使用的语言类型
    /// </summary>
    /// <param name="lanuage"></param>
    /// <returns></returns>
    public static string GetCloudLanguageTag(LanguageType lanuage)
    {
        // Cloud tags differ from the file-path table: traditional Chinese maps to "zh-hk" and
        // Portuguese to "pt-br", and the fallback is "en-us".
        return lanuage switch
        {
            LanguageType.Language_Ch => "zh-cn",
            LanguageType.Language_Cht => "zh-hk",
            LanguageType.Language_En => "en-us",
            LanguageType.Language_Fr => "fr-fr",
            LanguageType.Language_Es => "es-es",
            LanguageType.Language_Jp => "ja-jp",
            LanguageType.Language_Kr => "ko-kr",
            LanguageType.Language_Ar => "ar",
            LanguageType.Language_It => "it",
            LanguageType.Language_Pt => "pt-br",
            LanguageType.Language_De => "de",
            LanguageType.Language_Tr => "tr",
            _ => "en-us"
        };
    }
    /// <summary>
    /// 获取CMS使用的语言字符串
    /// </summary>
    /// <returns></returns>
    public static string GetCloudLangeStr()
    {
        // Similar to GetCloudLanguageTag but with mixed casing ("fr-FR", "ja-JP") and bare "ko"
        // and "pt", and a "zh-cn" fallback, so the two tables are not interchangeable.
        var lang = string.Empty;
        var appType = CommonAppConfig.AppCurrentLanguage;
        switch (appType)
        {
            case LanguageType.Language_Ch:
                lang = "zh-cn";
                break;
            case LanguageType.Language_Cht:
                lang = "zh-hk";
                break;
            case LanguageType.Language_En:
                lang = "en-us";
                break;
            case LanguageType.Language_Ar:
                lang = "ar";
                break;
            case LanguageType.Language_Fr:
                lang = "fr-FR";
                break;
            case LanguageType.Language_Es:
                lang = "es-ES";
                break;
            case LanguageType.Language_Jp:
                lang = "ja-JP";
                break;
            case LanguageType.Language_Kr:
                lang = "ko";
                break;
            case LanguageType.Language_It:
                lang = "it";
                break;
            case LanguageType.Language_Pt:
                lang = "pt";
                break;
            case LanguageType.Language_De:
                lang = "de";
                break;
            case LanguageType.Language_Tr:
                lang = "tr";
                break;
            default:
                lang = "zh-cn";
                break;
        }
        return lang;
    }
    /// <summary>
    /// 获取自检协议的语言标签
    /// </summary>
    /// <param name="languageType"></param>
    /// <returns></returns>
    public static int GetSelfCheckLanguageCode(LanguageType languageType)
    {
        // Only simplified Chinese and English have codes; every other language yields 0x00.
        return languageType switch
        {
            LanguageType.Language_Ch => 0x01,
            LanguageType.Language_En => 0x02,
            _ => 0x00
        };
    }
}
