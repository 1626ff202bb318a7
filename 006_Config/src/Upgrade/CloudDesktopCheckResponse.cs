/*
 * Receives the decoded data of an upgrade check. Every field, including versionCode and size, is a
 * string that defaults to empty, so a missing field reads as "" rather than null.
 */
using System;
using Newtonsoft.Json;

namespace Config.Upgrade
{
    /// <summary>网关解码后的 data 字段结构。</summary>
    public class CloudDesktopCheckResponse
    {
        [JsonProperty("version")]
        public string Version { get; set; } = string.Empty;

        [JsonProperty("versionCode")]
        public string VersionCode { get; set; } = string.Empty;

        [JsonProperty("url")]
        public string Url { get; set; } = string.Empty;

        [JsonProperty("md5")]
        public string Md5 { get; set; } = string.Empty;

        [JsonProperty("size")]
        public string Size { get; set; } = string.Empty;

        [JsonProperty("versionDesc")]
        public string VersionDesc { get; set; } = string.Empty;

        [JsonProperty("packageName")]
        public string PackageName { get; set; } = string.Empty;
    }
}
