using Newtonsoft.Json;
using System;

namespace Config
{
    /// <summary>
    /// 版本号数据实体
    /// </summary>
    public class SoftVersion
    {
        /// <summary>
        /// 版本名称
        /// </summary>
        [JsonProperty("Version")]
        public string VersionName { get; set; } = "V4.0.0.0101";

        /// <summary>
        /// 版本号码
        /// </summary>
        [JsonProperty("VersionCode")]
        public string VersionCode { get; set; } = "4000000101";

        /// <summary>
        /// 版本号码
        /// </summary>
        public long VersionCodeInt { get; set; } = 4000000101;

        /// <summary>
        /// CTM版本码
        /// </summary>
        public long CTMCodeInt { get; set; } = 0;
    }
}
