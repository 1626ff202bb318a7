using Newtonsoft.Json;

namespace Brireria.Core.Device.Model.Upgrade
{
    /// <summary>
    /// 终端检测到的在线升级包
    /// </summary>
    public class VersionResult
    {
        [JsonProperty("version")]
        public string Version { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }

        /// <summary>
        /// A long, so package sizes above int range fit.
        /// </summary>
        [JsonProperty("size")]
        public long Size { get; set; }

        [JsonProperty("pkgType")]
        public string PkgType { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }
    }

    /// <summary>
    /// 终端 OTA 服务直接返回的检测结果（带 code/message/data 外壳）
    /// </summary>
    public class OtaCheckVersionResult
    {
        /// <summary>
        /// Code and message wrap the package details. The package details are read from Data, not
        /// from this object.
        /// </summary>
        [JsonProperty("code")]
        public int Code { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("data")]
        public VersionResult Data { get; set; }
    }

    /// <summary>
    /// OTA 升级状态
    /// </summary>
    public class OtaUpgradeState
    {
        [JsonProperty("status")]
        public int Status { get; set; }

        [JsonProperty("stage")]
        public int Stage { get; set; }

        [JsonProperty("progress")]
        public int Progress { get; set; }

        [JsonProperty("updateType")]
        public string UpdateType { get; set; }
    }

    /// <summary>
    /// 下发 OTA 升级的请求：升级包地址
    /// </summary>
    public class SendOtaUpgradeRequest
    {
        /// <summary>
        /// This is the only constructor; the parameter name url lets Newtonsoft bind it.
        /// </summary>
        public SendOtaUpgradeRequest(string url)
        {
            Url = url;
        }

        [JsonProperty("url")]
        public string Url { get; set; }
    }

    /// <summary>
    /// 下发 OTA 升级的结果
    /// </summary>
    public class SendOtaUpgradeResult
    {
        /// <summary>
        /// The keys here are "msg" and "des", not the "message" used by OtaCheckVersionResult, so
        /// the two result types are not interchangeable.
        /// </summary>
        [JsonProperty("code")]
        public int Code { get; set; }

        [JsonProperty("msg")]
        public string Msg { get; set; }

        [JsonProperty("des")]
        public string Des { get; set; }
    }
}
