/*
 * Declares the JSON shapes for the cloud upgrade-package lookup, serialized by Newtonsoft under
 * the camelCase names given in the attributes. The result type initializes nearly every member, so
 * a field absent from the JSON keeps an empty string, an empty list or a fresh nested object
 * instead of null. The desktop-package field is the exception.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Brireria.Core.Device.Control.Upgrade.Online
{
    /// <summary>
    /// The primary constructor's arguments seed settable properties, so a request can be built in
    /// one call and still be edited before serialization.
    /// </summary>
    public class GetUpgradePackageRequest(
        string deviceModel,
        string platform,
        string operatingSystem,
        string version,
        string upgradePackageType,
        string sn)
    {
        [JsonProperty("deviceModel")] public string DeviceModel { get; set; } = deviceModel;

        [JsonProperty("platform")] public string Platform { get; set; } = platform;

        [JsonProperty("operatingSystem")] public string OperatingSystem { get; set; } = operatingSystem;

        [JsonProperty("version")] public string Version { get; set; } = version;

        [JsonProperty("upgradePackageType")] public string UpgradePackageType { get; set; } = upgradePackageType;

        [JsonProperty("sn")] public string Sn { get; set; } = sn;
    }

    public class GetUpgradePackageResult
    {
        /// <summary>
        /// 系统包
        /// </summary>
        public const string SYSTEM_PACKAGE = "3";

        [JsonProperty("deviceModels")] public List<DeviceModels> DeviceModels { get; set; } = new();
        [JsonProperty("platforms")] public List<string> Platforms { get; set; } = new();

        [JsonProperty("operatingSystems")] public List<string> OperatingSystems { get; set; } = new();

        /// <summary>
        /// Defaults to SYSTEM_PACKAGE, so a reply missing this field counts as a system package;
        /// IsSystemPackage compares against the same constant.
        /// </summary>
        [JsonProperty("upgradePackageType")] public string UpgradePackageType { get; set; } = SYSTEM_PACKAGE;

        [JsonProperty("version")] public string Version { get; set; } = string.Empty;

        /// <summary>
        /// 包类型 ios / android / zip
        /// </summary>
        [JsonProperty("packageType")] public string PackageType { get; set; } = string.Empty;

        [JsonProperty("url")] public string Url { get; set; } = string.Empty;

        [JsonProperty("size")] public int Size { get; set; }

        [JsonProperty("versionDescription")] public UGDescription VersionDescription { get; set; } = new();

        [JsonProperty("upgradeType")] public string UpgradeType { get; set; } = string.Empty;

        [JsonProperty("checksum")] public Checksum Checksum { get; set; } = new();

        /// <summary>
        /// This member has no initializer and stays null when absent, so readers must check it;
        /// IsBetaPackage does so with a null-conditional.
        /// </summary>
        [JsonProperty("terminalUpgradePackageDesktop")]
        public TerminalUpgradePackageDesktop TerminalUpgradePackageDesktop { get; set; }

        /// <summary>
        /// The constant pattern is an ordinal string equality test: "3" gives true, while " 3" or
        /// null gives false. JsonIgnore keeps these computed flags out of the JSON.
        /// </summary>
        [JsonIgnore] public bool IsSystemPackage => UpgradePackageType is SYSTEM_PACKAGE;

        /// <summary>
        /// Only a beta value of exactly 1 counts; 0, any other number or a missing desktop object
        /// yields false.
        /// </summary>
        [JsonIgnore] public bool IsBetaPackage => TerminalUpgradePackageDesktop?.Beta == 1;
        
    }

    public class TerminalUpgradePackageDesktop
    {
        /// <summary>
        /// 1-测试版本 0 正式版本
        /// </summary>
        [JsonProperty("beta")]
        public int Beta { get; set; }
    }

    public class DeviceModels
    {
        [JsonProperty("deviceModel")] public string DeviceModel { get; set; } = string.Empty;

        [JsonProperty("deviceSubModel")] public string DeviceSubModel { get; set; } = string.Empty;
    }

    public class Checksum
    {
        [JsonProperty("md5")] public string Md5 { get; set; } = string.Empty;

        [JsonProperty("sha256")] public string Sha256 { get; set; } = string.Empty;
    }

    /// <summary>
    /// Holds one description per language key. zhCN and zh are separate fields, and Korean text is
    /// read from the kp key.
    /// </summary>
    public class UGDescription
    {
        /// <summary>
        /// 中文
        /// </summary>
        [JsonProperty("zhCN")]
        public string Zh { get; set; } = string.Empty;

        /// <summary>
        /// 英文
        /// </summary>
        [JsonProperty("en")]
        public string En { get; set; } = string.Empty;

        /// <summary>
        /// 日文
        /// </summary>
        [JsonProperty("jp")]
        public string Jp { get; set; } = string.Empty;

        /// <summary>
        /// 台文
        /// </summary>
        [JsonProperty("zhTW")]
        public string Zt { get; set; } = string.Empty;

        [JsonProperty("zh")]
        public string ZhSelf { get; set; } = string.Empty;

        [JsonProperty("es")]
        public string Es { get; set; } = string.Empty;
        
        /// <summary>
        /// 韩文
        /// </summary>
        [JsonProperty("kp")]
        public string Kp { get; set; } = string.Empty;
    }
}
