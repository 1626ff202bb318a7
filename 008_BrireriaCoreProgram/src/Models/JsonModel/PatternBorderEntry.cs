/*
 * Maps a fixed table of border bitmap files to a hash-based resource name, an integer Mvalue and a
 * border width, and resolves stored border paths to files. When the static class initializes, the
 * table is indexed three ways: by Svalue, by Mvalue and by file name. The TryGet methods read only
 * these dictionaries. ResolveBorderPath uses the Svalue lookup to send a bare hash-named file to
 * the matching default file under the startup folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Brireria.Core.Program.Models.JsonModel;

/// <summary>
/// 描述一个边框款式对应的资源。
/// </summary>
public readonly record struct PatternBorderEntry(string FileName, string Md5, int Mvalue, int BorderWidth)
{
    /// <summary>
    /// Svalue is derived, not stored: Md5 plus ".bmp". This derived string is the key of the Svalue
    /// dictionary.
    /// </summary>
    public string Svalue => $"{Md5}.bmp";
}

/// <summary>
/// 标准边框目录，所有边框信息以及匹配规则在此统一维护。
/// </summary>
public static class PatternBorderCatalog
{
    /// <summary>
    /// 匹配 {md5}.bmp 格式
    /// </summary>
    private static readonly Regex Md5BmpRegex = new(@"^[a-f0-9]{32}\.bmp$", RegexOptions.Compiled);

    /// <summary>
    /// Each row gives FileName, Md5, Mvalue and BorderWidth. Mvalue rises by one per row from 6 to
    /// 69, and widths repeat 4, 6, 8, 10 within each group of four file names. A row whose Svalue,
    /// Mvalue or FileName repeats another makes ToDictionary throw during static initialization,
    /// after which every member of the class throws.
    /// </summary>
    private static readonly PatternBorderEntry[] RawEntries =
    [
        new("1001.bmp", "c2be7c8890dfe0ddbd4d0b577aefa50a", 6, 4),
        new("1002.bmp", "05cf0baf53b5acbea42d38098dfad3b0", 7, 6),
        new("1003.bmp", "16ee48efd98e285d98196678c977f725", 8, 8),
        new("1004.bmp", "05acbe9b1170c1a2cf18bcbe72cf4518", 9, 10),
        new("1011.bmp", "31fa5ee1703880203395bc2370c7130e", 10, 4),
        new("1012.bmp", "64fad52a18530e1fcd630fd5e15af636", 11, 6),
        new("1013.bmp", "2736f75f727e47f3e15cd1cdcd321a38", 12, 8),
        new("1014.bmp", "70f99e72e1cc8562928ea379e95ea963", 13, 10),
        new("1021.bmp", "476c2a1c81feabdb47f9f7a755d7eb74", 14, 4),
        new("1022.bmp", "32029627bc1c45c2fcac009fb4d0d03d", 15, 6),
        new("1023.bmp", "548c66bc66dc092149c2af1dcf8bf830", 16, 8),
        new("1024.bmp", "c040899f32f4d97a0d4365ad245cb94d", 17, 10),
        new("1031.bmp", "4450e669343c00017f9d16929da7ad70", 18, 4),
        new("1032.bmp", "2dc79fc74c1fa9a906d92fb758b0909b", 19, 6),
        new("1033.bmp", "800aaa8267fb0eb5a8b123de5b1addf6", 20, 8),
        new("1034.bmp", "875896352b6fc99d09ebf179521ba6d8", 21, 10),
        new("1041.bmp", "9fcea7798162b20d76617fdc66d44375", 22, 4),
        new("1042.bmp", "e6e01d438494787c66e95f205adf2fd5", 23, 6),
        new("1043.bmp", "987f8aa5e66b778600ceb17a3477d26d", 24, 8),
        new("1044.bmp", "1a5e619163bb123e2b58f0b2879a8495", 25, 10),
        new("1051.bmp", "794723966931cc0b736f719f76213103", 26, 4),
        new("1052.bmp", "a7bbfe22352e2e75032fd72145f828b1", 27, 6),
        new("1053.bmp", "1dc7d53044923085a6b2f23b08b2d0c0", 28, 8),
        new("1054.bmp", "3e03865c576ada67832eeb418c1eb6ee", 29, 10),
        new("1061.bmp", "b510e6a900b6cfd08afc123dd7624224", 30, 4),
        new("1062.bmp", "7439cd86e92eda66c89841968ff48557", 31, 6),
        new("1063.bmp", "cf621e155b5cd32f78fd0289fc5f7fe5", 32, 8),
        new("1064.bmp", "b37db749e951c7ea1da24c4b04ba2540", 33, 10),
        new("1071.bmp", "4938f8d2d04a6176dabf3059ba369df9", 34, 4),
        new("1072.bmp", "bb9d00f69237a044bb2fa7b88db54db8", 35, 6),
        new("1073.bmp", "b0652350753fcd237ee8259f4011da98", 36, 8),
        new("1074.bmp", "2bc4b930d0cf323af18838c2228de2ee", 37, 10),
        new("1081.bmp", "529b0146fb6ad8488f4b70427f6d2531", 38, 4),
        new("1082.bmp", "53ed8a424acf3e36b5d4f5b03396e2c5", 39, 6),
        new("1083.bmp", "7778d7b0b6b05a34e19bdf53560abbcc", 40, 8),
        new("1084.bmp", "4e4bdd2f68b1d8e663446ac04e2a7e5c", 41, 10),
        new("1091.bmp", "abafc82629235065d4b58550ae3d7ec8", 42, 4),
        new("1092.bmp", "c49180febb3a86c9458247fa4d0b526a", 43, 6),
        new("1093.bmp", "2bc47bc1daa475a173b69d104b0ed030", 44, 8),
        new("1094.bmp", "ca20a0c22d8d1a7bced5b5be06778cc4", 45, 10),
        new("1101.bmp", "2024c8b5d64b41e2bdc568f4317ec8e2", 46, 4),
        new("1102.bmp", "a4caf054429d304d1a106d27a94dea73", 47, 6),
        new("1103.bmp", "d84cd47855b6c99c76bf055e15ad24c0", 48, 8),
        new("1104.bmp", "7277cf20e7a21135fa1bdf8d8188f6c4", 49, 10),
        new("1111.bmp", "2906acc2f01e2111532a37061d443b57", 50, 4),
        new("1112.bmp", "2bfacc6e4159a62a8dbf9dcc8a4703b4", 51, 6),
        new("1113.bmp", "db6da63fe540056c0fdcdad83f6d7192", 52, 8),
        new("1114.bmp", "1548bc170846d63dd23ae8f0824fcc58", 53, 10),
        new("1121.bmp", "43b7a6873816de747f7cafff1ee9d3df", 54, 4),
        new("1122.bmp", "a86558963c22d0b2b10db24e197b1ec0", 55, 6),
        new("1123.bmp", "16f9312b059902e13e5ecd35cd26f292", 56, 8),
        new("1124.bmp", "81366f16fabc747da4dbd0c26942005a", 57, 10),
        new("1131.bmp", "b5d241f9ab05b81897e7e5fca0a6ac96", 58, 4),
        new("1132.bmp", "64f4eaa04a2366f35ecc5731b1f24406", 59, 6),
        new("1133.bmp", "fd24fcff1a449d911a0b3b743d1c263a", 60, 8),
        new("1134.bmp", "5dc181b901728835b747d90b672c92e3", 61, 10),
        new("1141.bmp", "b7e62f537a74abfa1af4183830ef35fa", 62, 4),
        new("1142.bmp", "a1e49e2da8b6170ed32d6dd0bda4f0a5", 63, 6),
        new("1143.bmp", "8148a33b4a5ae1fb18653392c77c4ba3", 64, 8),
        new("1144.bmp", "2ada429e520eefd52c70e19f5e415502", 65, 10),
        new("1151.bmp", "1ddb0fc4fed0f2da795b7a4ca110ab1c", 66, 4),
        new("1152.bmp", "f04638b6c6ce305baca0ff1881aebea9", 67, 6),
        new("1153.bmp", "bf337ef2f7a90ecf03c2427cb4119cf5", 68, 8),
        new("1154.bmp", "147cea42d6f96cc8e512d9b975360a30", 69, 10),
    ];

    /// <summary>
    /// 完整边框条目列表。
    /// </summary>
    public static IReadOnlyList<PatternBorderEntry> Entries { get; } = RawEntries;

    /// <summary>
    /// 以 Md5Svalue（含 .bmp 扩展名）检索边框信息。
    /// </summary>
    private static readonly Dictionary<string, PatternBorderEntry>
        ByMd5Svalue = RawEntries.ToDictionary(
            e => e.Svalue,
            StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// 以 Mvalue 检索边框信息。
    /// </summary>
    private static readonly Dictionary<int, PatternBorderEntry> ByMvalue = RawEntries.ToDictionary(e => e.Mvalue);

    /// <summary>
    /// 以默认文件名检索边框信息。
    /// </summary>
    private static readonly Dictionary<string, PatternBorderEntry> ByFileName = RawEntries.ToDictionary(
        e => e.FileName,
        StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// 根据编码资源名称（Md5+Svalue）匹配边框信息。
    /// </summary>
    /// <param name="svalue">资源名称，不包含文件路径。</param>
    /// <param name="entry">返回的条目。</param>
    /// <returns>如果找到返回 <c>true</c>，否则返回 <c>false</c>。</returns>
    public static bool TryGetByMd5Svalue(string svalue, out PatternBorderEntry entry)
    {
        // Null or blank names return false before the lookup, since Dictionary.TryGetValue throws
        // on a null key. The dictionary ignores case, so an upper-case hash name also matches
        // here.
        if (string.IsNullOrWhiteSpace(svalue))
        {
            entry = default;
            return false;
        }

        return ByMd5Svalue.TryGetValue(svalue, out entry);
    }

    /// <summary>
    /// 根据 Mvalue 匹配边框信息。
    /// </summary>
    /// <param name="mvalue">Mvalue 数值。</param>
    /// <param name="entry">返回的条目。</param>
    /// <returns>如果找到返回 <c>true</c>，否则返回 <c>false</c>。</returns>
    public static bool TryGetByMvalue(int mvalue, out PatternBorderEntry entry)
    {
        // An int key cannot be null, so no guard is needed. Any value outside 6 to 69 returns
        // false with a default entry.
        return ByMvalue.TryGetValue(mvalue, out entry);
    }

    /// <summary>
    /// 根据原始边框文件名匹配边框信息。
    /// </summary>
    /// <param name="fileName">原始边框文件名（例如 1001.bmp）。</param>
    /// <param name="entry">返回的条目。</param>
    /// <returns>如果找到返回 <c>true</c>，否则返回 <c>false</c>。</returns>
    public static bool TryGetByFileName(string fileName, out PatternBorderEntry entry)
    {
        // Same null guard as above; matching ignores case, so "1001.BMP" finds the "1001.bmp" row.
        if (string.IsNullOrWhiteSpace(fileName))
        {
            entry = default;
            return false;
        }

        return ByFileName.TryGetValue(fileName, out entry);
    }
    /// <summary>
    /// 根据旧边框路径返回规范化后的边框文件路径处理策略。
    /// </summary>
    /// <param name="borderSource">编码资源边框路径（可能为 Md5+Svalue.bmp）。</param>
    /// <param name="originalBorderSource">原始边框路径。</param>
    /// <returns>优先返回存在的编码资源边框路径，其次为预设目录中的文件，再次为存在的原始边框路径。</returns>
    public static string ResolveBorderPath(string borderSource, string originalBorderSource)
    {
        // First choice: borderSource is returned unchanged whenever a file exists at it, whatever
        // its name.
        if (!string.IsNullOrWhiteSpace(borderSource) && System.IO.File.Exists(borderSource))
        {
            return borderSource;
        }

        // 原有条目如果匹配Md5Svalue名称，对应指向启动目录下预设目录中的具体文件
        if (!string.IsNullOrWhiteSpace(borderSource)
            && Md5BmpRegex.IsMatch(borderSource)
            && TryGetByMd5Svalue(borderSource, out var entry))
        {
            // Reached only when the regex matches a bare lower-case name of 32 hex digits plus
            // ".bmp" with no folder part. A full path or an upper-case name skips this branch even
            // though the dictionary ignores case. The returned file is not checked for existence.
            // Example: the Svalue of the 1001.bmp row, absent on disk, becomes startup
            // folder\Image\Common\D01\1001.bmp.
            var mediaFolder = Config.CommonFolderHelper.DefaultStartupFolder;
            return System.IO.Path.Combine(mediaFolder, "Image", "Common", "D01", entry.FileName);
        }

        // Third choice: the original path, used only if a file exists there.
        if (!string.IsNullOrWhiteSpace(originalBorderSource) && System.IO.File.Exists(originalBorderSource))
        {
            return originalBorderSource;
        }

        // Otherwise borderSource is returned as given, even with no file behind it; null becomes
        // an empty string, so callers never receive null.
        return borderSource ?? string.Empty;
    }


}
