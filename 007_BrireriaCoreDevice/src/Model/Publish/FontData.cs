/*
 * Newtonsoft.Json shapes for fonts exchanged with a terminal. They cover the list of supported
 * fonts with optional sizes, a single font path, and an update request listing fonts with their
 * styles and files plus an auto-clean flag.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Brireria.Core.Device.Model.Publish
{
    // 对应最外层 "supportFonts" 数组
    public class FontData
    {
        /// <summary>
        /// Starts as an empty list, so a document that omits supportFonts still yields a non-null
        /// list.
        /// </summary>
        [JsonProperty("supportFonts")]
        public List<FontItem> SupportFonts { get; set; } = new List<FontItem>();
    }

    // 对应数组中的每个字体项
    public class FontItem
    {
        /// <summary>
        /// Nullable, so a missing size stays null instead of becoming 0.
        /// </summary>
        [JsonProperty("size")]
        public long? Size { get; set; }

        [JsonProperty("name")]
        public string FontName { get; set; } = string.Empty;
    }


    public class FontPathData
    {
        [JsonProperty("fontPath")]
        public string FontPath { get; set; } = string.Empty;
    }

    public class FontUpdateModel
    {

        [JsonProperty("fonts")] public List<FontUpdateItem> FontList { get; set; }

        [JsonProperty("supportAutoClean")] public bool SupportAutoClean { get; set; } = true;


        /// <summary>
        /// The only constructor; it stores the list as given, including null.
        /// </summary>
        public FontUpdateModel(List<FontUpdateItem> fontList, bool supportAutoClean = true)
        {
            FontList = fontList;
            SupportAutoClean = supportAutoClean;
        }
    }

    public class FontUpdateItem
    {
        public FontUpdateItem()
        {
        }

        /// <summary>
        /// 一个字体及其在终端上的文件
        /// </summary>
        public FontUpdateItem(string name, string file)
        {
            // Wraps the single file in a new list; Style stays null unless set.
            Name = name;
            File = new List<string> { file };
        }

        [JsonProperty("name")] public string Name { get; set; }

        [JsonProperty("style")] public List<string> Style { get; set; }

        [JsonProperty("file")] public List<string> File { get; set; }
    }
}
