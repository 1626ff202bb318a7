/*
 * Translates display text through the resource dictionary. A direct key match is tried first, then
 * a "QuickConfig_…|value" pair. Plain words without an underscore pass through, lists split by
 * full-width semicolons are translated item by item, and other text goes to TranslateResourceKeys,
 * which replaces each embedded "QuickConfig_" key. A lookup result starting with "Not Found"
 * counts as a miss, and the untranslated key is kept.
 */
using Brireria.Base.Utils.Helper;
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace Brireria.UI.Common.Converters;

public class ResourceKeyConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is string text && !string.IsNullOrEmpty(text))
        {
            // 首先尝试直接查找资源
            if (Application.Current?.Resources.Contains(text) == true)
            {
                var resourceValue = ResourceDictionaryManager.GetResource(text);
                // A direct hit counts only when the key is in the application resources and the
                // lookup does not report "Not Found"; otherwise the later rules still run on the
                // same text.
                if (!resourceValue.StartsWith("Not Found", StringComparison.Ordinal))
                {
                    return resourceValue;
                }
            }

            // 检查前缀格式 "prefix|actualValue"
            if (text.Contains("|"))
            {
                var parts = text.Split('|');
                // Only exactly one pipe qualifies; "a|b|c", or a prefix without "QuickConfig_",
                // falls through to the rules below.
                if (parts.Length == 2)
                {
                    var prefix = parts[0];
                    var actualValue = parts[1];

                    // 尝试查找单个选项的翻译
                    if (prefix.StartsWith("QuickConfig_"))
                    {
                        var optionTranslation = ResourceDictionaryManager.GetResource(prefix);
                        if (optionTranslation.StartsWith("Not Found"))
                        {
                            // Example: "QuickConfig_Speed|5" becomes the translation followed by "
                            // (5)", or "QuickConfig_Speed (5)" when the key is missing.
                            return $"{prefix} ({actualValue})";
                        }
                        else
                        {
                            return $"{optionTranslation} ({actualValue})";
                        }
                    }
                }
            }

            // 既不是QuickConfig资源键也不包含下划线，直接返回原值
            if (!text.StartsWith("QuickConfig_") && !text.Contains("_"))
            {
                // Text such as "Hello" returns here untouched, while "my_text" goes on even
                // without the QuickConfig_ prefix.
                return text;
            }

            // 对于资源键，检查是否包含中文分号分隔符
            if (text.Contains("；"))
            {
                // 包含中文分号分隔符，按中文分号分割每个资源键
                var parts = text.Split('；');
                // Items are trimmed, so spaces around the separators disappear from the joined
                // result; empty items stay empty, which keeps the separator count.
                var convertedParts = parts.Select(part =>
                {
                    part = part.Trim();
                    if (string.IsNullOrEmpty(part)) return part;
                    return TranslateResourceKeys(part);
                });
                return string.Join("；", convertedParts);
            }

            // 默认处理：检查字符串中是否包含QuickConfig_资源键
            return TranslateResourceKeys(text);
        }
        // Null yields an empty string, and non-string values come back as their ToString text.
        return value?.ToString() ?? string.Empty;
    }

    // 获取资源键段（QuickConfig_开头的字母数字下划线连续字符）
    private static string GetResourceKeySegment(string text, int startIndex)
    {
        // Returns empty unless the exact "QuickConfig_" prefix, compared ordinally, starts at
        // startIndex and fits inside the text.
        if (startIndex + "QuickConfig_".Length > text.Length || string.Compare(text, startIndex, "QuickConfig_", 0, "QuickConfig_".Length, StringComparison.Ordinal) != 0) return string.Empty;

        int endIndex = startIndex + "QuickConfig_".Length;
        // The key runs over letters, digits and underscores and stops at the first other
        // character. For "QuickConfig_Mode1 on" from 0 it returns "QuickConfig_Mode1".
        while (endIndex < text.Length && (char.IsLetterOrDigit(text[endIndex]) || text[endIndex] == '_'))
        {
            endIndex++;
        }

        return text.Substring(startIndex, endIndex - startIndex);
    }

    // 翻译字符串中的资源键
    private string TranslateResourceKeys(string text)
    {
        if (string.IsNullOrEmpty(text)) return text;

        // 处理其他包含QuickConfig_的情况 - 使用StringBuilder处理多个资源键和其他文本
        var firstIndex = text.IndexOf("QuickConfig_");
        // This is the single-key path. The text before the key, the translated key and the
        // text after it are returned.
        if (firstIndex >= 0 && text.IndexOf("QuickConfig_", firstIndex + 1) < 0)
        {
            // 只有一个QuickConfig_，可能包含其他文本
            string resourcePart = GetResourceKeySegment(text, firstIndex);
            if (resourcePart.Length == 0) return text;

            string remainingText = firstIndex + resourcePart.Length < text.Length ? text.Substring(firstIndex + resourcePart.Length) : string.Empty;

            var resource = ResourceDictionaryManager.GetResource(resourcePart);
            if (resource.StartsWith("Not Found"))
            {
                // On a miss the key is kept as written, so the result equals the input.
                return text.Substring(0, firstIndex) + resourcePart + remainingText;
            }
            else
            {
                return text.Substring(0, firstIndex) + resource + remainingText;
            }
        }
        else
        {
            // Text with no key at all also lands here and is copied whole on the first pass.
            // Example: "QuickConfig_A, QuickConfig_B!" appends A's translation and ", ", then on
            // the last key B's translation and "!".
            var result = new System.Text.StringBuilder();
            int currentIndex = 0;

            while (currentIndex < text.Length)
            {
                int resourceKeyIndex = text.IndexOf("QuickConfig_", currentIndex);

                if (resourceKeyIndex == -1) // 没有更多资源键
                {
                    // 添加剩余文本
                    if (currentIndex < text.Length)
                    {
                        result.Append(text.Substring(currentIndex));
                    }
                    break;
                }

                // 添加资源键之前的文本
                if (resourceKeyIndex > currentIndex)
                {
                    result.Append(text.Substring(currentIndex, resourceKeyIndex - currentIndex));
                }

                // 处理资源键
                int resourceKeyStart = resourceKeyIndex;
                int nextResourceKeyIndex = text.IndexOf("QuickConfig_", resourceKeyStart + 1);

                // The last key takes everything after it as remaining text and ends the loop.
                if (nextResourceKeyIndex == -1) // 这是最后一个资源键
                {
                    string resourceKey = GetResourceKeySegment(text, resourceKeyStart);
                    string remainingText = resourceKey.Length > 0 && resourceKeyStart + resourceKey.Length < text.Length ?
                        text.Substring(resourceKeyStart + resourceKey.Length) : string.Empty;

                    if (resourceKey.Length > 0)
                    {
                        var translatedKey = ResourceDictionaryManager.GetResource(resourceKey);
                        if (translatedKey.StartsWith("Not Found"))
                        {
                            result.Append(resourceKey);
                        }
                        else
                        {
                            result.Append(translatedKey);
                        }
                    }

                    // 添加剩余文本
                    result.Append(remainingText);
                    break;
                }
                else // 处理中间的资源键
                {
                    string resourceKey = GetResourceKeySegment(text, resourceKeyStart);

                    // 翻译资源键
                    if (resourceKey.Length > 0)
                    {
                        var translatedKey = ResourceDictionaryManager.GetResource(resourceKey);
                        if (translatedKey.StartsWith("Not Found"))
                        {
                            result.Append(resourceKey);
                        }
                        else
                        {
                            result.Append(translatedKey);
                        }
                    }

                    // 更新索引到资源键后的位置
                    int resourceKeyEndPos = resourceKeyStart + resourceKey.Length;

                    // 添加资源键和下一个资源键之间的文本
                    if (resourceKeyEndPos < nextResourceKeyIndex)
                    {
                        // Separators such as commas between two keys are copied verbatim.
                        result.Append(text.Substring(resourceKeyEndPos, nextResourceKeyIndex - resourceKeyEndPos));
                    }

                    // Jumping to the next key's start means the next pass finds it at once and
                    // copies nothing before it.
                    currentIndex = nextResourceKeyIndex;
                }
            }

            return result.ToString();
        }
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
