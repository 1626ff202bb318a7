/*
 * Decides whether a connected device's firmware may accept an exported configuration by comparing
 * its version text with the version recorded in the export. The device side uses the terminal main
 * version if present, otherwise a formatted system version. Both strings are normalized before
 * StringHelper.IsVersionGreater compares them.
 */
using Brireria.Base.Utils.Helper;
using Brireria.Core.Device.Model.Device;

namespace Brireria.Bll.Device.QuickConfig
{
    /// <summary>
    /// 快捷配置版本校验辅助。
    /// </summary>
    public static class QuickConfigVersionHelper
    {
        /// <summary>
        /// 判断设备固件版本是否兼容导出文件版本。
        /// </summary>
        /// <param name="device">已连接的设备。</param>
        /// <param name="exportedDeviceVersion">导出文件中设备固件版本采样。</param>
        /// <returns>所有检查通过返回 true；否则 false。</returns>
        public static bool IsDeviceFirmwareCompatible(DeviceModel device, string exportedDeviceVersion)
        {
            // An export that records no version puts no restriction on the device, so it is
            // accepted.
            if (string.IsNullOrWhiteSpace(exportedDeviceVersion))
            {
                return true;
            }

            string deviceVersion = GetDeviceFirmwareVersionString(device);
            if (string.IsNullOrWhiteSpace(deviceVersion))
            {
                // A device with no readable version is rejected, because there is nothing to
                // compare.
                return false;
            }

            string normalizedExported = NormalizeVersion(exportedDeviceVersion);
            // The device version is passed first and the exported one second, so the result
            // depends on how the device's version ranks against the file's.
            return StringHelper.IsVersionGreater(NormalizeVersion(deviceVersion), normalizedExported);
        }

        /// <summary>
        /// 读取设备固件版本文本（终端版本优先）。
        /// </summary>
        public static string GetDeviceFirmwareVersionString(DeviceModel device)
        {
            // The terminal version is returned as it is and is only reformatted later by
            // NormalizeVersion, if it matches that rule.
            if (!string.IsNullOrWhiteSpace(device.Version?.TerminalMainVersion))
            {
                return device.Version.TerminalMainVersion;
            }

            if (!string.IsNullOrWhiteSpace(device.Version?.SystemVersion))
            {
                return StringHelper.FormatSystemVersion(device.Version.SystemVersion);
            }

            return string.Empty;
        }

        /// <summary>
        /// 归一化为 V-xxxx-yyyymmdd 比较格式。
        /// </summary>
        private static string NormalizeVersion(string version)
        {
            // Only text that contains "CN" or starts with "V", ignoring case, is reformatted. Any
            // other text is compared exactly as given.
            if (version.Contains("CN", StringComparison.OrdinalIgnoreCase) || version.StartsWith("V", StringComparison.OrdinalIgnoreCase))
            {
                return StringHelper.FormatSystemVersion(version);
            }

            return version;
        }
    }
}
