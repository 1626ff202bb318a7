/*
 * Decides whether an upgrade package the host has obtained is the same one a device reports, by
 * comparing versions and then download locations. IsSame requires both URLs and normalizes both
 * versions, for system packages keeping only the text after the first V. When the versions match
 * case-insensitively, it compares URL paths and then bare file names. Query strings and fragments
 * never count toward a match.
 */
using System;
using System.IO;
using Brireria.Core.Device.Control.Upgrade.Online;
using Brireria.Core.Device.Model.Upgrade;

namespace Brireria.Bll.Software.Upgrade
{
    /// <summary>
    /// 上位机升级包比较器
    /// 用于判断获取到的升级包与设备当前版本是否一致，比较版本号及下载地址
    /// </summary>
    public static class UpgradePackageComparer
    {
        /// <summary>
        /// Case-sensitive separator for system-package versions: a lowercase v does not split, and
        /// a version without V is compared whole.
        /// </summary>
        private const string VersionSuffix = "V";

        public static bool IsSame(GetUpgradePackageResult host, VersionResult device, bool isSystemPackage)
        {
            // A missing URL on either side means no match, even if the versions agree.
            if (string.IsNullOrWhiteSpace(host.Url) || string.IsNullOrWhiteSpace(device.Url))
            {
                return false;
            }

            var hostVersion = NormalizeVersion(host.Version, isSystemPackage);
            // Only the device version is null-guarded; host.Version must be non-null or Trim
            // throws.
            var deviceVersion = NormalizeVersion(device.Version ?? string.Empty, isSystemPackage);

            if (!string.Equals(hostVersion, deviceVersion, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            return IsSameDownloadUrl(host.Url, device.Url);
        }

        /// <summary>
        /// Wraps an online upgrade request's version and URL in a package result so both overloads
        /// share one comparison.
        /// </summary>
        public static bool IsSame(OnlineUpgradeRequest host, VersionResult device, bool isSystemPackage)
        {
            return IsSame(new GetUpgradePackageResult { Version = host.Version, Url = host.Url }, device, isSystemPackage);
        }

        private static bool IsSameDownloadUrl(string hostUrl, string deviceUrl)
        {
            var hostPath = GetComparableDownloadPath(hostUrl);
            var devicePath = GetComparableDownloadPath(deviceUrl);

            // Absolute URLs compare by path only, so the same /pkg/x.bin on two different hosts,
            // or with different query strings, matches here.
            if (string.Equals(hostPath, devicePath, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            var hostFileName = GetDownloadFileName(hostUrl);
            var deviceFileName = GetDownloadFileName(deviceUrl);

            // An empty host file name never matches, so two different URLs that both end in a
            // slash are not equated by this fallback.
            return !string.IsNullOrWhiteSpace(hostFileName)
                   && string.Equals(hostFileName, deviceFileName, StringComparison.OrdinalIgnoreCase);
        }

        private static string GetComparableDownloadPath(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return string.Empty;
            }

            var trimmedUrl = url.Trim();
            if (Uri.TryCreate(trimmedUrl, UriKind.Absolute, out var absoluteUri))
            {
                // Trimming the trailing slash makes /pkg/ and /pkg compare equal.
                return absoluteUri.AbsolutePath.TrimEnd('/');
            }

            // Uri.TryCreate rejects relative text, so for those values the raw text without query
            // and fragment is compared instead.
            return StripQueryAndFragment(trimmedUrl);
        }

        private static string GetDownloadFileName(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return string.Empty;
            }

            var trimmedUrl = StripQueryAndFragment(url.Trim());
            if (Uri.TryCreate(trimmedUrl, UriKind.Absolute, out var absoluteUri))
            {
                // LocalPath unescapes percent-encoding, so file names compare in decoded form.
                return Path.GetFileName(absoluteUri.LocalPath);
            }

            // Backslashes become slashes first, so a backslash-separated path yields its last
            // segment on any platform.
            return Path.GetFileName(trimmedUrl.Replace('\\', '/'));
        }

        private static string StripQueryAndFragment(string url)
        {
            var withoutQuery = url;
            // The query is cut before the fragment is looked for, so for a?b#c the first cut
            // already removes the fragment.
            var queryIndex = withoutQuery.IndexOf('?');
            if (queryIndex >= 0)
            {
                withoutQuery = withoutQuery.Substring(0, queryIndex);
            }

            var fragmentIndex = withoutQuery.IndexOf('#');
            if (fragmentIndex >= 0)
            {
                withoutQuery = withoutQuery.Substring(0, fragmentIndex);
            }

            return withoutQuery.Trim();
        }

        private static string NormalizeVersion(string version, bool isSystemPackage)
        {
            var trimmed = version.Trim();
            if (!isSystemPackage)
            {
                return trimmed;
            }

            var parts = trimmed.Split(VersionSuffix, StringSplitOptions.None);
            if (parts.Length < 2)
            {
                return trimmed;
            }

            // Keeps only the segment between the first and second V: XV1.2 gives 1.2, and XV1.2V3
            // also gives 1.2.
            return parts[1].Trim();
        }
    }
}
