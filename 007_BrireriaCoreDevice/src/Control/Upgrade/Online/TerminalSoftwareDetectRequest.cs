/*
 * Builds the JSON body for a detect-version request from a DeviceModel. FromDevice fills
 * terminalInfo from the device and the cloud user, and fills desktopInfo from
 * DesktopUpgradeInfoBuilder. TryFormatTerminalVersion normalises the device's system version
 * string, and TerminalInfoDto fixes the key names and their order in the serialized JSON.
 */
using Newtonsoft.Json;
using Config.Upgrade;
using brireria.Core.Device.Model.Device;

namespace Brireria.Core.Device.Control.Upgrade.Online
{
    /// <summary>
    /// detect-version 请求体。
    /// </summary>
    public class TerminalSoftwareDetectRequest
    {
        /// <summary>
        /// 取设备版本字符串中第一个 "V" 之后的部分，并加上 "V" 前缀
        /// </summary>
        public static bool TryFormatTerminalVersion(string systemVersion, out string formattedVersion)
        {
            formattedVersion = string.Empty;
            // Splits on every capital V (case-sensitive) and keeps only the second piece: "XX
            // V1.2.3" splits into ["XX ", "1.2.3"] and yields "V1.2.3", while "V1.0V2" splits into
            // ["", "1.0", "2"] and yields "V1.0".
            var versionParts = systemVersion?.Split("V");
            // A null string, or one with no V, fails and leaves formattedVersion empty.
            if (versionParts == null || versionParts.Length < 2)
            {
                return false;
            }

            formattedVersion = "V" + versionParts[1];
            return true;
        }

        /// <summary>
        /// Both properties start as new instances, so a default-constructed request serializes
        /// objects rather than nulls.
        /// </summary>
        [JsonProperty("desktopInfo")]
        public DesktopUpgradeInfo DesktopInfo { get; set; } = new();

        [JsonProperty("terminalInfo")]
        public TerminalInfoDto TerminalInfo { get; set; } = new();

        /// <summary>
        /// Returns a request even when the version cannot be formatted; in that case Version is
        /// sent as an empty string.
        /// </summary>
        public static TerminalSoftwareDetectRequest FromDevice(DeviceModel device)
        {
            // When no cloud user is available, userId is sent as an empty string.
            string userId = Config.CommonAppConfig.CloudUserInfo?.UserId ?? string.Empty;
            TryFormatTerminalVersion(device.Version?.SystemVersion, out var formattedVersion);
            return new TerminalSoftwareDetectRequest
            {
                DesktopInfo = DesktopUpgradeInfoBuilder.BuildForDeviceFirmwareDetect(),
                TerminalInfo = new TerminalInfoDto
                {
                    DeviceModel = device.ProductName,
                    DeviceSubModel = string.Empty,
                    OperatingSystem = "Android",
                    Platform = device.Platform,
                    Sn = device.Sn,
                    UpgradePackageType = "3",
                    UserId = userId,
                    Version = formattedVersion
                }
            };
        }
    }

    /// <summary>
    /// detect-version 请求中 terminalInfo（TerminalInfoDto），JSON 字段顺序按字段 Order 串行化。
    /// </summary>
    public class TerminalInfoDto
    {
        /// <summary>
        /// Order values 1 to 8 fix the key sequence, and every property defaults to a non-null
        /// string, so none serializes as null.
        /// </summary>
        [JsonProperty("deviceModel", Order = 1)]
        public string DeviceModel { get; set; } = string.Empty;

        [JsonProperty("deviceSubModel", Order = 2)]
        public string DeviceSubModel { get; set; } = string.Empty;

        [JsonProperty("operatingSystem", Order = 3)]
        public string OperatingSystem { get; set; } = string.Empty;

        [JsonProperty("platform", Order = 4)]
        public string Platform { get; set; } = string.Empty;

        [JsonProperty("sn", Order = 5)]
        public string Sn { get; set; } = string.Empty;

        [JsonProperty("upgradePackageType", Order = 6)]
        public string UpgradePackageType { get; set; } = "3";

        [JsonProperty("userId", Order = 7)]
        public string UserId { get; set; } = string.Empty;

        [JsonProperty("version", Order = 8)]
        public string Version { get; set; } = string.Empty;
    }
}
