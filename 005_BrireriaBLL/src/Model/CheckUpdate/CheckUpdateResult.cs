/*
 * Models the data part of an update-check reply and decides from it whether a newer build exists.
 * HasNewVersion compares the numeric versionCode in AnnexesDescription with the caller's code, or
 * with the app's configured one when the caller has none. UGDescription turns a JSON map of locale
 * to text, which may be HTML-encoded, into a case-insensitive dictionary. GetDescriptionString
 * then picks the text for the current UI language, falling back to en-us, then zh-cn, then any
 * non-blank entry. UpdateConfig carries the update URL and the check interval in hours.
 */
using Brireria.Base.Utils.Helper;
using Config;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Brireria.Bll.Model.CheckUpdate;

/// <summary>
/// 检查更新接口返回的结果（data内部存储）
/// </summary>
public class CheckUpdateResult
{
    public static int ErrorCodeConfigNull = 1;

    /// <summary>
    /// 检查更新的接口的code=0 时，data是空时会构造一个data
    /// </summary>
    public static CheckUpdateResult UpToDate { get; } = new CheckUpdateResult()
    {
        UpgradeDescription = new UGDescription()
    };

    /// <summary>
    ///
    /// 产品类型
    /// </summary>
    [JsonProperty("productType")]
    public string? ProductType { get; set; }


    /// <summary>
    /// 产品型号
    /// </summary>
    [JsonProperty("productModel")]
    public string? ProductModel { get; set; }


    /// <summary>
    ///产品版本
    /// </summary>
    [JsonProperty("productVersion")]
    public string? ProductVersion { get; set; }

    /// <summary>
    /// 由product_version 转变而来， 意味着是系统更新的描述信息
    /// {
    ///     "EN":"English",
    ///     "CN":"Chinese"
    /// }
    /// </summary>
    [JsonProperty("upgradeDescription")]
    public UGDescription? UpgradeDescription { get; set; }

    /// <summary>
    /// md5值
    /// </summary>
    [JsonProperty("md5")]
    public string? Md5 { get; set; }


    /// <summary>
    /// 升级包大小（kb）
    /// </summary>
    [JsonProperty("size")]
    public string? Size { get; set; }

    /// <summary>
    /// 下载地址
    /// </summary>
    [JsonProperty("downloadAddress")]
    public string? DownloadAddress { get; set; }

    /// <summary>
    /// 由附加项组成的数组
    /// </summary>
    [JsonProperty("annexesDescription")]
    public AnnexesDescription? AnnexesDescription { get; set; }

    /// <summary>
    /// Returns false when there is no annexes block, which is always the case for the shared
    /// UpToDate instance. A null, zero or negative currentVersionCode is replaced by
    /// CommonAppConfig.VersionCode before comparing.
    /// </summary>
    public bool HasNewVersion(long? currentVersionCode)
    {
        if (AnnexesDescription == null)
        {
            return false;
        }
        if (currentVersionCode == null || currentVersionCode <= 0)
        {
            currentVersionCode = Config.CommonAppConfig.VersionCode;
        }

        // Convert.ToInt64 turns a null VersionCode into 0 and throws FormatException for
        // non-numeric text such as "1.2.3". Example: VersionCode "120" against a current code of
        // 115 gives true, but against 120 gives false, since only a strictly greater code counts.
        var newVersionCode = Convert.ToInt64(AnnexesDescription.VersionCode);

        // 不使用Name避免出现 V1.2.3与v1.2.3不同的问题
        // 新的VersionCode与未来烧录进UD其他主程序的AppConfig.VersionCode作比较
        // 互相更新才有意义
        return newVersionCode > currentVersionCode;
    }
}

#nullable enable

/// <summary>
/// 升级包介绍信息（后台下发的序列化字符串）
/// </summary>
public class UGDescription
{
    /// <summary>
    /// A blank input, JSON that is not a flat string-to-string map, an empty map or any exception
    /// all yield an empty UGDescription. The method never returns null and never throws.
    /// </summary>
    public static UGDescription FromVersionDesc(string? versionDesc)
    {
        if (string.IsNullOrWhiteSpace(versionDesc))
        {
            return new UGDescription();
        }

        // Trimming and then HTML-decoding lets entity-escaped JSON such as
        // {&quot;EN&quot;:&quot;Fixes&quot;} parse as {"EN":"Fixes"}.
        var normalized = WebUtility.HtmlDecode(versionDesc.Trim());
        try
        {
            var map = JsonConvert.DeserializeObject<Dictionary<string, string>>(normalized);
            if (map == null || map.Count == 0)
            {
                return new UGDescription();
            }

            // Copies into a case-insensitive dictionary and skips blank values, so keys "EN" and
            // "en" collide and the later one in the JSON wins. A description stored here is never
            // blank.
            var localeMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var kv in map)
            {
                if (string.IsNullOrWhiteSpace(kv.Value))
                {
                    continue;
                }

                localeMap[kv.Key] = kv.Value;
            }

            return new UGDescription
            {
                LocaleDescriptions = localeMap
            };
        }
        catch
        {
            return new UGDescription();
        }
    }

    public Dictionary<string, string> LocaleDescriptions { get; set; } = new();

    public string GetDescriptionString()
    {
        // Lookup order is every key for the current language, then en-us, then zh-cn, then the
        // first non-blank value in enumeration order. Example: with language ZH and entries EN-US
        // and ZH-HK, zh-cn misses and zh-hk returns the ZH-HK text.
        if (LocaleDescriptions.Count == 0)
        {
            return string.Empty;
        }

        foreach (var key in GetLocaleKeysForCurrentLanguage())
        {
            if (TryGetLocale(LocaleDescriptions, key, out var value))
            {
                return value;
            }
        }

        foreach (var key in new[] { "en-us", "zh-cn" })
        {
            if (TryGetLocale(LocaleDescriptions, key, out var value))
            {
                return value;
            }
        }

        return LocaleDescriptions.Values.FirstOrDefault(v => !string.IsNullOrWhiteSpace(v)) ?? string.Empty;
    }

    /// <summary>
    /// Maps the configured language to locale keys that are tried in order, so Chinese tries zh-cn
    /// before zh-hk. Languages not listed use the single tag from
    /// LanguageHelper.GetCloudLanguageTag.
    /// </summary>
    private static IEnumerable<string> GetLocaleKeysForCurrentLanguage()
    {
        return Config.CommonAppConfig.AppCurrentLanguage switch
        {
            LanguageType.ZH => ["zh-cn", "zh-hk"],
            LanguageType.EN => ["en-us"],
            LanguageType.JP => ["ja-jp"],
            LanguageType.ES => ["es-es"],
            LanguageType.KO => ["ko-kr"],
            LanguageType.FR => ["fr-fr"],
            LanguageType.IT => ["it"],
            LanguageType.AR => ["ar"],
            LanguageType.PT => ["pt-br"],
            _ => [Base.Utils.Helper.LanguageHelper.GetCloudLanguageTag(Config.CommonAppConfig.AppCurrentLanguage)]
        };
    }

    /// <summary>
    /// Tries a direct lookup first, then a case-insensitive scan over every entry. The scan matters
    /// when LocaleDescriptions has been replaced through its setter by a dictionary with a
    /// case-sensitive comparer. A blank value counts as a miss in both passes.
    /// </summary>
    private static bool TryGetLocale(IReadOnlyDictionary<string, string> map, string key, out string value)
    {
        if (map.TryGetValue(key, out value!) && !string.IsNullOrWhiteSpace(value))
        {
            return true;
        }

        foreach (var kv in map)
        {
            if (string.Equals(kv.Key, key, StringComparison.OrdinalIgnoreCase) &&
                !string.IsNullOrWhiteSpace(kv.Value))
            {
                value = kv.Value;
                return true;
            }
        }

        value = string.Empty;
        return false;
    }
}

/// <summary>
/// 附加说明，附件
/// </summary>
public class AnnexesDescription
{
    [JsonProperty("description")]
    public string? Description { get; set; }

    [JsonProperty("version")]
    public string? VersionName { get; set; }

    /// <summary>
    /// Carried as a string in the JSON but compared as a number by HasNewVersion.
    /// </summary>
    [JsonProperty("versionCode")]
    public string? VersionCode { get; set; }
}

/// <summary>
/// 更新接口内部的是业务配置
/// </summary>
public class UpdateConfig
{
    [JsonProperty("updateUrl")]
    public string? UpdateUrl { get; set; }

    /// <summary>
    /// 下一次检查间隔小时
    /// </summary>
    [JsonProperty(("checkCycle"))]
    public int? CheckCycle { get; set; }
}
#nullable restore
