/*
 * Static string helpers for padding dotted IP text, comparing three-part version strings,
 * reformatting a system version string built around a "CN" marker, and lowering a first character.
 * FormatSystemVersion relies on the private FormatVersionSegment to turn runs of digits into
 * dotted numbers.
 */
using Brireria.Base.Log;
using System.Linq;
using System.Text;

namespace Brireria.Base.Utils.Helper;

public static class StringHelper
{
    public static string FixIPAddressEmptySegments(string ipAddress)
    {
        if (string.IsNullOrWhiteSpace(ipAddress)) return ipAddress;

        var segments = ipAddress.Split('.');
        var fixedSegments = new List<string>();

        // 处理现有的各个部分
        foreach (var segment in segments)
        {
            var trimmedSegment = segment.Trim();
            fixedSegments.Add(string.IsNullOrEmpty(trimmedSegment) ? "0" : trimmedSegment);
        }

        // 确保始终有4个部分（标准IP地址格式）
        while (fixedSegments.Count < 4)
        {
            fixedSegments.Add("0");
        }

        return string.Join(".", fixedSegments);
    }

    /// <summary>
    /// Compares only the first three dot-separated parts as integers. Equal versions also return
    /// true, so "1.2.3" against "1.2.3" is true, and a non-numeric part makes int.Parse throw.
    /// </summary>
    public static bool IsVersionGreater(this string version1, string version2)
    {
        if (string.IsNullOrEmpty(version1) || string.IsNullOrEmpty(version2))
        {
            NLogHelper.LogError($"Invalid version version1={version1} version2={version2}");
            return false;
        }

        var parts1 = version1.Split('.');
        var parts2 = version2.Split('.');

        if (parts1.Length < 3 || parts2.Length < 3)
        {
            NLogHelper.LogError($"Invalid version version1={version1} version2={version2}");
            return false;
        }

        for (var i = 0; i < 3; i++)
        {
            var v1 = int.Parse(parts1[i]);
            var v2 = int.Parse(parts2[i]);

            if (v1 > v2) return true;

            if (v1 < v2) return false;
        }

        return true;
    }

    /// <summary>
    /// Example: "V0102CN12345CTM0305" splits at CN into "V0102" and "12345CTM0305". The text after
    /// the last V, "0102", becomes "1.2"; the first four characters after CN give "1234"; and the
    /// part after the last CTM becomes "3.5". The result is "1.2.1234.CTM3.5". Any exception
    /// returns the input unchanged.
    /// </summary>
    public static string FormatSystemVersion(string systemVersion)
    {
        if (string.IsNullOrEmpty(systemVersion)) return systemVersion;

        if (!systemVersion.Contains("CN")) return systemVersion;

        try
        {
            // 提取版本号
            var cnParts = systemVersion.Split(new[] { "CN" }, StringSplitOptions.None);
            var vPart = cnParts[0]; // 包含版本号的部分
            var cnPart = cnParts.Length > 1 ? cnParts[1] : string.Empty; // CN后面的部分

            // 获取版本号部分 - 处理不同格式
            var versionStr = vPart.Split('V').LastOrDefault() ?? string.Empty;

            // 从版本号提取所有数字
            var formattedVersion = FormatVersionSegment(versionStr);

            // 获取CN后面的四位数字
            var buildNumber = cnPart.Length >= 4 ? cnPart.Substring(0, 4) : cnPart;

            // 组合最终结果
            var result = $"{formattedVersion}.{buildNumber}";

            // 检查是否有CTM部分并添加
            if (systemVersion.Contains("CTM"))
            {
                var ctmParts = systemVersion.Split(new[] { "CTM" }, StringSplitOptions.None);
                var ctmPart = FormatVersionSegment(ctmParts.LastOrDefault() ?? string.Empty);
                if (!string.IsNullOrEmpty(ctmPart)) result += $".CTM{ctmPart.TrimEnd('.')}";
            }

            return result;
        }
        catch (Exception)
        {
            return systemVersion; // 如果解析失败，返回原始字符串
        }
    }

    /// <summary>
    /// Reads the text two characters at a time and keeps each pair that parses as an integer, so
    /// "0102" gives "1.2" while a pair such as "ab" is dropped. An odd last character is read on
    /// its own.
    /// </summary>
    private static string FormatVersionSegment(string version)
    {
        if (string.IsNullOrEmpty(version)) return string.Empty;

        var result = new StringBuilder();

        // 按每两位切分并转换为数字
        for (var i = 0; i < version.Length; i += 2)
        {
            var segment = version.Substring(i, Math.Min(2, version.Length - i));
            if (int.TryParse(segment, out var num)) result.Append($"{num}.");
        }

        return result.ToString().TrimEnd('.');
    }

    public static string FirstCharToLower(this string input)
    {
        if (string.IsNullOrEmpty(input))
            return input;

        return char.ToLower(input[0]) + input.Substring(1);
    }
}
