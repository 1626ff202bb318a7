using Newtonsoft.Json;

namespace Config.Upgrade
{
    /// <summary>
    /// 升级信息请求的数据结构
    /// </summary>
    public class DesktopUpgradeInfo
    {
        /// <summary>
        /// 用户名（未登录传空）
        /// </summary>
        [JsonProperty("cloudUsername", Order = 2)]
        public string CloudUsername { get; set; } = string.Empty;

        /// <summary>
        /// OS 区域代码
        /// </summary>
        [JsonProperty("osRegionCode", Order = 3)]
        public string OsRegionCode { get; set; } = string.Empty;

        /// <summary>
        /// OS 类型（如 "windows"）
        /// </summary>
        [JsonProperty("osType", Order = 4)]
        public string OsType { get; set; } = "windows";

        /// <summary>
        /// OS 版本字符串（如 "10.0.19041"）
        /// </summary>
        [JsonProperty("osVersion", Order = 5)]
        public string OsVersion { get; set; } = string.Empty;

        /// <summary>
        /// OS 版本号，长整数，用升级接口
        /// </summary>
        [JsonProperty("osVersionCode", Order = 6)]
        public long OsVersionCode { get; set; }

        /// <summary>
        /// 软件语言（如 "en-US"）
        /// </summary>
        [JsonProperty("softwareLanguage", Order = 7)]
        public string SoftwareLanguage { get; set; } = string.Empty;

        /// <summary>
        /// 当前软件版本字符串（对应 App.VersionCode）
        /// </summary>
        [JsonProperty("softwareVersion", Order = 8)]
        public string SoftwareVersion { get; set; } = string.Empty;

        /// <summary>
        ///  软件 版本号
        /// </summary>
        [JsonProperty("softwareVersionCode", Order = 9)]
        public long SoftwareVersionCode { get; set; }

        /// <summary>
        /// 0 为默认，1 为beta版本
        /// </summary>
        [JsonProperty("beta", Order = 1)]
        public int Beta { get; set; }
    }
}
