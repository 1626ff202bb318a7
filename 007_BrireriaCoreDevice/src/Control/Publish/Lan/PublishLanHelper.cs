/*
 * Singleton that records, per language, which localized text was produced for each resource key,
 * so text saved in one language can later be shown in the current one. AddData writes under
 * CommonAppConfig.AppCurrentLanguage. ConvertToCurrentLanguage maps a stored text back to its key
 * across all languages, fetches the current language's resource for that key, and caches it.
 */
using System;
using Config;
using Brireria.Base.Utils.Helper;
using System.Collections.Generic;
using Brireria.Base.Log;
using System.Resources;

namespace Brireria.Core.Device.Control.Publish.Lan
{
    public class PublishLanHelper
    {
        private static readonly Lazy<PublishLanHelper> _instance = new Lazy<PublishLanHelper>(() => new PublishLanHelper());
        public static PublishLanHelper Instance => _instance.Value;
        private PublishLanHelper() { }

        /// <summary>
        /// The outer key is the language, and the inner map goes from resource key to the text
        /// recorded for it. AddData overwrites an existing key.
        /// </summary>
        public Dictionary<LanguageType, Dictionary<string, string>> PublishLangDic { get; set; } = new();

        public void AddData(string key)
        {
            if (key == null)
                return;
            AddData(key, ResourceDictionaryManager.GetResource(key)  );
        }

        public void AddData(string key, string value)
        {
            // The inner map for a language is created on the first write in that language.
            if (PublishLangDic.ContainsKey(CommonAppConfig.AppCurrentLanguage))
            {
                PublishLangDic[CommonAppConfig.AppCurrentLanguage][key] = value;
            }
            else
            {
                PublishLangDic[CommonAppConfig.AppCurrentLanguage] = new(); 
                PublishLangDic[CommonAppConfig.AppCurrentLanguage][key] = value;
            }
        }

        /// <summary>
        /// Example: key K was recorded under one language as "Power", and the app now runs in
        /// another. Passing "Power" finds K, returns the new language's resource for K and records
        /// it as well. Null, empty, unmatched or unresolvable text, and any exception, return the
        /// input unchanged.
        /// </summary>
        public string ConvertToCurrentLanguage(string targetValue)
        {
            try
            {
                if (string.IsNullOrEmpty(targetValue))
                    return targetValue;

                // 在当前结构中查找目标值对应的 Key
                var targetKey = FindKeyByUniqueValue(targetValue);

                if (string.IsNullOrEmpty(targetKey))
                {
                    return targetValue;
                }
                // 获取当前语言的本地化值
                var resource = ResourceDictionaryManager.GetResource(targetKey);
                if (string.IsNullOrEmpty(resource))
                    return targetValue;

                // 顺便填充键值到双层字典中，方便下次使用
                AddData(targetKey, resource);
                return resource;
            }
            catch (Exception)
            {
                return targetValue;
            }
        }

        // 通过值查找key
        private string? FindKeyByUniqueValue(string targetValue)
        {
            // Uses an exact ordinal match over every language. If several keys hold the same text,
            // the first one enumerated wins.
            foreach (var languagePair in PublishLangDic)
            {
                foreach (var keyValuePair in languagePair.Value)
                {
                    if (string.Equals(keyValuePair.Value, targetValue, StringComparison.Ordinal))
                    {
                        return keyValuePair.Key;
                    }
                }
            }
            return null;
        }
    }
}
