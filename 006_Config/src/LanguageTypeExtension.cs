namespace Config
{
    /// <summary>
    /// App 语言类型扩展变量
    /// </summary>
    public static class LanguageTypeExtension
    {
        /// <summary>
        /// 获取语言国家或地区
        /// </summary>
        /// <param name="languageType"></param>
        /// <returns></returns>
        public static string GetRegion(this LanguageType languageType)
        {
            switch (languageType)
            {
                case LanguageType.ZH:
                    // The region code is not always the language name: English maps to GB, Korean
                    // to KR, Arabic to SA. Other languages fall back to the enum name.
                    return "CN";
                case LanguageType.TW:
                    return "TW";
                case LanguageType.EN:
                    return "GB";
                case LanguageType.KO:
                    return "KR";
                case LanguageType.AR:
                    return "SA";
                default:
                    return languageType.ToString();
            }
        }
    }
}
