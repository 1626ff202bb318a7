namespace Config
{
    /// <summary>
    /// 域名等常量
    /// </summary>
    public static class CommonUrl
    {
        /// <summary>
        /// 联网域名设置. (完整域名: https://Domain/gateway/apis?calrano=)
        /// </summary>
        public static string? DomainUrl { get; set; }

        /// <summary>
        /// 节点的key. (完整域名: https://Domain/gateway/apis?calrano=)
        /// </summary>
        public static string? NodeKey { get; set; }

        /// <summary>
        /// 服务器管理网址. (完整域名: http://ServerUrl:Port/api/list)
        /// </summary>
        public static string? ManagerUrl { get; set; }

        /// <summary>
        /// OSS对象存储网址. (完整网址: https://OssUrl/Key)
        /// </summary>
        public static string? OssUrl { get; set; }
    }
}
