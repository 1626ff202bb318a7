/*
 * Maps the LanguageType enum to the language strings that different consumers expect: resource
 * file names, IETF tags, cloud and CMS tags, an OTA upgrade tag and a numeric self-check code.
 * Most mappings are plain switches over their argument. The ones without a parameter read
 * CommonAppConfig.AppCurrentLanguage, so their results follow that setting at call time. The
 * mappings disagree on the same language: Traditional Chinese gives "zh-tw" here, "zh-TW" as an
 * IETF tag and "zh-hk" for the cloud. Callers must therefore pick the method that matches their
 * consumer rather than reuse one result.
 */
using Config;

namespace Brireria.Base.Utils.Helper;

public static class LanguageHelper
{
    /// <summary>
    /// 获取国际化文件路径
    /// </summary>
    /// <param name="lanuage"></param>
    /// <returns></returns>
    public static string GetLanguageConversion(LanguageType lanuage)
    {
        // Lower-case culture-folder style names. Unlisted values fall back to Simplified Chinese
        // ("zh-cn"), unlike the IETF and cloud mappings, which fall back to English.
        return lanuage switch
        {
            LanguageType.ZH => "zh-cn", //简体中文
            LanguageType.TW => "zh-tw", //繁体中文
            LanguageType.EN => "en-us", //英文
            LanguageType.JP => "ja-jp", //日文
            LanguageType.ES => "es-es", //西班牙
            LanguageType.FR => "fr-fr", //法语
            LanguageType.KO => "ko-kr", //朝鲜语
            LanguageType.IT => "it-it", //意大利语
            LanguageType.AR => "ar-sa", //阿拉伯语
            LanguageType.PT => "pt-pt", //葡萄牙语
            LanguageType.DE => "de", //德语
            LanguageType.TR => "tr", //土耳其
            _ => "zh-cn"
        };
    }
    /// <summary>
    /// Mixed-case tags in which only Chinese and English carry a region and the rest are bare
    /// language subtags such as "ja". Unlisted values give "en-US".
    /// </summary>
    public static string GetIetfLanguageTag(LanguageType lanuage)
    {
        return lanuage switch
        {
            LanguageType.ZH => "zh-CN",  // 简体中文（中国）
            LanguageType.TW => "zh-TW", // 繁体中文（台湾）
            LanguageType.EN => "en-US",  // 英语（美国）
            LanguageType.JP => "ja",     // 日语
            LanguageType.ES => "es",     // 西班牙语
            LanguageType.FR => "fr",     // 法语
            LanguageType.KO => "ko",     // 韩语
            LanguageType.IT => "it",     // 意大利语
            LanguageType.AR => "ar",     // 阿拉伯语
            LanguageType.PT => "pt",     // 葡萄牙语
            LanguageType.DE => "de",     // 德语
            LanguageType.TR => "tr",     // 土耳其语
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

    public static string GetOtaUpgradeLanguage()
    {
        // Only Simplified Chinese gets a Chinese tag; every other language, Traditional Chinese
        // included, is sent as "en".
        if (CommonAppConfig.AppCurrentLanguage == LanguageType.ZH)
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
        // Portuguese maps to the Brazilian variant "pt-br" and Traditional Chinese to "zh-hk".
        // Unlisted values give "en-us".
        return lanuage switch
        {
            LanguageType.ZH => "zh-cn",
            LanguageType.TW => "zh-hk",
            LanguageType.EN => "en-us",
            LanguageType.FR => "fr-fr",
            LanguageType.ES => "es-es",
            LanguageType.JP => "ja-jp",
            LanguageType.KO => "ko-kr",
            LanguageType.AR => "ar",
            LanguageType.IT => "it",
            LanguageType.PT => "pt-br",
            LanguageType.DE => "de",
            LanguageType.TR => "tr",
            _ => "en-us"
        };
    }
    /// <summary>
    /// 获取CMS使用的语言字符串
    /// </summary>
    /// <returns></returns>
    public static string GetCloudLangeStr()
    {
        var lang = string.Empty;
        var appType = CommonAppConfig.AppCurrentLanguage;
        // Close to GetCloudLanguageTag but not equal: French, Spanish and Japanese use an
        // upper-case region, Korean is just "ko", Portuguese is "pt", and the fallback is "zh-cn"
        // rather than "en-us".
        switch (appType)
        {
            case LanguageType.ZH:
                lang = "zh-cn";
                break;
            case LanguageType.TW:
                lang = "zh-hk";
                break;
            case LanguageType.EN:
                lang = "en-us";
                break;
            case LanguageType.AR:
                lang = "ar";
                break;
            case LanguageType.FR:
                lang = "fr-FR";
                break;
            case LanguageType.ES:
                lang = "es-ES";
                break;
            case LanguageType.JP:
                lang = "ja-JP";
                break;
            case LanguageType.KO:
                lang = "ko";
                break;
            case LanguageType.IT:
                lang = "it";
                break;
            case LanguageType.PT:
                lang = "pt";
                break;
            case LanguageType.DE:
                lang = "de";
                break;
            case LanguageType.TR:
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
        // Only Simplified Chinese (1) and English (2) have codes; every other language,
        // Traditional Chinese included, gives 0.
        return languageType switch
        {
            LanguageType.ZH => 0x01,
            LanguageType.EN => 0x02,
            _ => 0x00
        };
    }
}
