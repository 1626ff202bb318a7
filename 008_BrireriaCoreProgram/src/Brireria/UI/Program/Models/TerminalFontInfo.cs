/*
 * A WPF list item for one font. It carries check, recent-use, deletion, visibility and local-add
 * flags, plus a serial number, a path and a type; each is kept in a backing field and set through
 * the base class's SetProperty. FontDisplayName is worked out on every read. A manually set name
 * wins, the default font gets a fixed Chinese or English label chosen by app language, and
 * otherwise the name may come from the FontFamily field's FamilyNames for the current language.
 * IsNameSimilar and ContainsChineseCharacters decide when those FamilyNames are used; when they
 * are not, or the lookup throws, the stored family name is shown.
 */
using System.Windows.Media;
using Brireria.Base.Uitls.Models;

namespace Brireria.UI.Program.Models
{
    public class TerminalFontInfo : ViewModelBase
    {
        public bool IsLocalAdd
        {
            get { return this._isLocalAdd; }
            set { SetProperty(ref this._isLocalAdd, value); }
        }

            /// <summary>
            /// 是否选中
            /// </summary>
            public bool IsChecked
        {
            get { return this._isChecked; }
            set 
            { 
                SetProperty(ref this._isChecked, value);
            }
        }

        /// <summary>
        /// 序号
        /// </summary>
        public int SerialNum 
        {
            get { return this._serialNum; }
            set { SetProperty(ref this._serialNum, value); }
        }

        /// <summary>
        /// 字体家族英文名
        /// </summary>
        public string FontFamilyName
        {
            get { return this._fontFamilyName; }
            set { SetProperty(ref this._fontFamilyName, value); }
        }

        /// <summary>
        /// Plain public field read only by FontDisplayName; while it is null, the display name is
        /// simply the stored family name, or the manual name if one was set.
        /// </summary>
        public FontFamily FontFamily;

        /// <summary>
        /// 字体家族显示的中文名(受APP语言影响)
        /// </summary>
        public string FontDisplayName
        {
            // Order of precedence: a non-empty manual name, then the default-font label, then a
            // FamilyNames lookup, then the stored family name.
            get {
                // 检查是否有手动设置的名称
                if (!string.IsNullOrEmpty(this._fontDisplayName))
                {
                    // 如果是默认字体，根据语言返回相应名称
                    if (this.FontFamilyName == Brireria.Core.Program.Helper.CustomFontManager.DefaultFontName)
                    {
                        // Even a manually set name is replaced for the default font, so its label
                        // always follows the current app language: ZH gives the Chinese label, any
                        // other language gives the English one.
                        return Config.CommonAppConfig.AppCurrentLanguage == Config.LanguageType.ZH ? "默认字体" : "Default Font";
                    }
                    return this._fontDisplayName;
                }

                // 优先使用FontFamily的FamilyNames中的名称
                string fallback = this._fontFamilyName;
                // Every path that finds no better name leaves this value, so an item whose
                // FamilyNames never qualify shows its family name, which is empty until
                // FontFamilyName is set.
                string result = fallback;

                if (this.FontFamily != null)
                {
                    // Any exception thrown while building the language or reading FamilyNames is
                    // swallowed, and the family name is shown instead.
                    try
                    {
                        // 检查是否是默认字体，如果是则根据语言返回相应名称
                        if (this.FontFamilyName == Brireria.Core.Program.Helper.CustomFontManager.DefaultFontName)
                        {
                            // 根据当前应用语言返回相应的默认字体名称
                            if (Config.CommonAppConfig.AppCurrentLanguage == Config.LanguageType.ZH)
                            {
                                result = "默认字体";
                            }
                            else
                            {
                                result = "Default Font";
                            }
                        }
                        else
                        {
                            // 根据当前应用语言获取对应的字体名称
                            var xmlLanguage = System.Windows.Markup.XmlLanguage.GetLanguage(Base.Utils.Helper.LanguageHelper.GetIetfLanguageTag(Config.CommonAppConfig.AppCurrentLanguage));

                            // 检查字体名称与Source是否相似
                            var fontSource = this.FontFamily.Source;
                            // The flag name is inverted relative to its use: it is true when the
                            // two names are not similar, and FamilyNames are read below only while
                            // it is false. For example, family name "SimHei" with Source "黑体" is
                            // not similar, so the lookup is skipped and "SimHei" is shown.
                            var shouldUseFontFamilyNames = !IsNameSimilar(fallback, fontSource);

                            // 特殊处理Arial字体：Source为Arial但字体名称不是Arial时（可能是Windows fallback），不读取FontFamilyNames
                            if (!shouldUseFontFamilyNames && string.Equals(fontSource, "Arial", System.StringComparison.OrdinalIgnoreCase) &&
                                !string.Equals(fallback, "Arial", System.StringComparison.OrdinalIgnoreCase))
                            {
                                // Example: family name "Arial Black" with Source "Arial" counts as
                                // similar by substring, but this check sets the flag, so the
                                // lookup is skipped and "Arial Black" stays.
                                shouldUseFontFamilyNames = true;
                            }

                            if (!shouldUseFontFamilyNames)
                            {
                                // Exact match on the app language only. The found name is used
                                // only if it is non-empty, differs case-insensitively from both
                                // the family name and Source, and is not "Arial" unless the family
                                // name itself is Arial.
                                if (this.FontFamily.FamilyNames.TryGetValue(xmlLanguage, out string full))
                                {
                                    // Additional check: avoid using Windows fallback fonts that don't match the actual font
                                    if (!string.IsNullOrEmpty(full) &&
                                        !string.Equals(full, fallback, System.StringComparison.OrdinalIgnoreCase) &&          // 避免与字体名称(1)相同
                                        !string.Equals(full, fontSource, System.StringComparison.OrdinalIgnoreCase) &&      // 避免与字体名称(2)相同
                                        // 特殊处理Arial：如果FontFamilyNames返回Arial但字体实际名称不是Arial，则不使用
                                        !(string.Equals(full, "Arial", System.StringComparison.OrdinalIgnoreCase) && !string.Equals(fallback, "Arial", System.StringComparison.OrdinalIgnoreCase)))
                                    {
                                        // 特殊处理：如果当前语言是英文（en-US），但FontFamilyNames中的名称是中文字符
                                        // 则不使用FontFamilyNames的名称，因为FontFamily的显示名称不跟随当前语言
                                        var containsChinese = TerminalFontInfo.ContainsChineseCharacters(full);

                                        // With English as the app language, a name containing CJK
                                        // ideographs is dropped, and the result stays the family
                                        // name.
                                        bool shouldSkipChineseName = Config.CommonAppConfig.AppCurrentLanguage == Config.LanguageType.EN &&
                                                                    containsChinese;
                                        if (!shouldSkipChineseName)
                                        {
                                            result = full;
                                        }
                                        // 对于英文语言，如果中文名称被跳过，result保持为fallback（即_fontFamilyName）
                                    }
                                }
                                else if (Config.CommonAppConfig.AppCurrentLanguage == Config.LanguageType.ZH)
                                {
                                    // 只有当当前语言是中文时才回退到中文名称
                                    // 寻找简体中文（zh）相关的名称，避免使用fallback（FontFamilyName）
                                    if (this.FontFamily.FamilyNames.Count > 0)
                                    {
                                        // Reached only when the exact language key is missing and
                                        // the app language is ZH; stays null if no entry
                                        // qualifies, which keeps the family name.
                                        string chineseName = null;

                                        foreach (var kvp in this.FontFamily.FamilyNames)
                                        {
                                            // Tags are lowercased so they can be compared with the
                                            // literal lowercase tags below; a tag such as zh-tw
                                            // passes the prefix test but is never assigned.
                                            var languageTag = kvp.Key.IetfLanguageTag.ToLowerInvariant();
                                            // 只选择简体中文（zh-CN, zh-Hans, zh-SG）名称
                                            if (languageTag.StartsWith("zh", System.StringComparison.OrdinalIgnoreCase) &&
                                                !string.IsNullOrEmpty(kvp.Value) &&
                                                !string.Equals(kvp.Value, fallback, System.StringComparison.OrdinalIgnoreCase) &&  // 避免使用FontFamilyName
                                                !string.Equals(kvp.Value, fontSource, System.StringComparison.OrdinalIgnoreCase) && // 避免使用Source
                                                !string.Equals(kvp.Value, "Arial", System.StringComparison.OrdinalIgnoreCase)) // 避免使用Arial
                                            {
                                                // 优先选择简体中文
                                                if (languageTag == "zh-cn" || languageTag == "zh-hans" || languageTag == "zh-sg")
                                                {
                                                    // Later zh-hans or zh-sg entries overwrite earlier
                                                    // ones. For example, zh-hans "A" followed by zh-sg
                                                    // "B" yields "B", and zh-hans "A" followed by zh-cn
                                                    // "C" yields "C".
                                                    chineseName = kvp.Value;
                                                    if (languageTag == "zh-cn")
                                                    {
                                                        // zh-cn ends the scan, so once it is reached no
                                                        // later entry can replace it.
                                                        break; // 找到zh-CN就直接使用
                                                    }
                                                }
                                            }
                                        }

                                        if (chineseName != null)
                                        {
                                            result = chineseName;
                                        }
                                        // 如果没有找到中文名称，保持result为fallback
                                    }
                                }
                            }
                            // 其他情况均回退到fallback（_fontFamilyName）
                        }
                    }
                    catch
                    {
                        result = fallback;
                    }
                }

                return result;
            }
            // Stores a manual override; setting it back to an empty string makes the getter
            // compute the name again.
            set { SetProperty(ref this._fontDisplayName, value); }
        }


        /// <summary>
        /// 是否可以删除(查阅表的系统字可以删除，字体文件的预置字体不允许删除)
        /// </summary>
        public bool IsCanDelete
        {
            get { return this._isCanDelete; }
            set { SetProperty(ref this._isCanDelete, value); }
        }

        /// <summary>
        /// 字体类型
        /// </summary>
        public FontType FontType
        {
            get { return this._fontType; }
            set { SetProperty(ref this._fontType, value); }
        }

        /// <summary>
        /// 是否使用过最近
        /// </summary>
        public bool IsRecent
        {
            get { return this._isRecent; }
            set { SetProperty(ref this._isRecent, value); }
        }

        /// <summary>
        /// 最近使用过的先后顺序
        /// </summary>
        public int RecentOrder
        {
            get { return this._recentOrder; }
            set { SetProperty(ref this._recentOrder, value); }
        }

        /// <summary>
        /// 字体文件路径
        /// </summary>
        public string FontPath
        {
            get { return this._fontPath; }
            set { SetProperty(ref this._fontPath, value); }
        }

        /// <summary>
        /// 可视性
        /// </summary>
        public bool Visibility
        {
            get { return this._visibility; }
            set { SetProperty(ref this._visibility, value); }
        }

        private bool _isChecked = false;
        private int _serialNum;
        private bool _isCanDelete;
        private bool _isRecent;
        /// <summary>
        /// Starts at the largest int, so an item with no recorded recent order compares after every
        /// item that has one.
        /// </summary>
        private int _recentOrder = int.MaxValue;
        private FontType _fontType;
        private string _fontFamilyName = string.Empty;
        private string _fontPath = string.Empty;
        private string _fontDisplayName = string.Empty;
        private bool _visibility = true;
        private bool _isLocalAdd;

        /// <summary>
        /// 检查文本是否包含中文字符
        /// </summary>
        private static bool ContainsChineseCharacters(string text)
        {
            // Null or empty text has no CJK characters. Only the CJK Unified Ideographs block
            // U+4E00 to U+9FFF counts, so "黑体" returns true, while "Arial" and fullwidth
            // punctuation alone return false.
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }

            foreach (char c in text)
            {
                // 中文字符主要在Unicode范围 \u4e00-\u9fff
                if (c >= '\u4e00' && c <= '\u9fff')
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 检查两个字体名称是否相似（处理别名情况）
        /// 例如 "Arial Unicode MS" 和 "Arial" 相似，"黑体" 和 "SimHei" 不相似
        /// </summary>
        private static bool IsNameSimilar(string name1, string name2)
        {
            // An empty name on either side is never similar, so an empty family name always makes
            // FontDisplayName skip the FamilyNames lookup.
            if (string.IsNullOrEmpty(name1) || string.IsNullOrEmpty(name2))
                return false;

            var clean1 = name1.ToLowerInvariant().Trim();
            var clean2 = name2.ToLowerInvariant().Trim();

            if (string.Equals(clean1, clean2, System.StringComparison.Ordinal))
                return true;

            // Substring either way counts as similar, so "Arial Unicode MS" and "Arial" match
            // after lowercasing.
            if (clean1.Contains(clean2, System.StringComparison.Ordinal) || clean2.Contains(clean1, System.StringComparison.Ordinal))
                return true;

            // 去掉括号内容和数字，处理 OBELIX Pro IT and Greek (8,9,35) 情况
            var core1 = System.Text.RegularExpressions.Regex.Replace(clean1, @"\s*\([^)]*\)\s*|\s*\d+[,\s]*\d*\s*", "").Trim();
            var core2 = System.Text.RegularExpressions.Regex.Replace(clean2, @"\s*\([^)]*\)\s*|\s*\d+[,\s]*\d*\s*", "").Trim();

            if (core1 == core2)
                return true;

            // If a name is only digits or brackets, its core becomes empty, and an empty core is
            // contained in any string, so "(1)" is treated as similar to "Arial".
            if (core1.Contains(core2, System.StringComparison.Ordinal) || core2.Contains(core1, System.StringComparison.Ordinal))
                return true;

            return false;
        }
    }
}
