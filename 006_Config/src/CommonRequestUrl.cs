/*
 * Supplies the cloud addresses the app requests, each passed through Rebase so that an environment
 * override can redirect them to another host. ServerNodesUrl reads CommonAppConfig.IsShowTestNode
 * on every access, so changing that flag changes the node list address for all later reads.
 */
namespace Config
{
    /// <summary>
    /// 域名等常量
    /// </summary>
    public static class CommonRequestUrl
    {
        /// <summary>
        /// 远程绑定的服务器地址来源文件
        /// </summary>
        public static string BindCalranoServerUrl => Rebase("https://download.cloud.example/api_host/host.json");

        /// <summary>
        /// NTP查询地址
        /// </summary>
        public static string NtpCalranoServerUrl => Rebase("https://download.cloud.example/api_host/ntp.json");

        /// <summary>
        /// Vnnox智聆平台，AI服务服务器地址
        /// </summary>
        public static string ServiceNodesUrl => Rebase("http://care.service.example/api/service/nodes");

        /// <summary>
        /// 云端接收卡配置文件（单元板规格）目录
        /// </summary>
        public static string ScanBoardCloudFileUrl => Rebase("https://download.cloud.example/api_host/rcfgx.json");

        /// <summary>
        /// 测试节点的请求地址
        /// </summary>
        private const string _serverTestNodesUrl = "https://download.cloud.example/api_host/nodes_test.json";

        /// <summary>
        /// 正式的节点的请求地址
        /// </summary>
        private const string _serverNodesUrl = "https://download.cloud.example/api_host/nodes.json";

        /// <summary>
        /// 返回节点路径
        /// </summary>
        public static string ServerNodesUrl
        {
            get
            {
                if (!CommonAppConfig.IsShowTestNode) { return Rebase(_serverNodesUrl); }

                return Rebase(_serverTestNodesUrl);
            }
        }

        /// <summary>
        /// 环境变量 BRIRERIA_CLOUD_BASE（如 http://127.0.0.1:5080）设定时，云服务地址的协议和主机换成它，
        /// 路径和查询保留；未设定时地址不变。"https://a.example/x?y=1" gives "http://127.0.0.1:5080/x?y=1".
        /// </summary>
        public static string Rebase(string url)
        {
            var cloudBase = Environment.GetEnvironmentVariable("BRIRERIA_CLOUD_BASE");
            // An unset or blank override, or an empty url, returns url unchanged.
            if (string.IsNullOrWhiteSpace(cloudBase) || string.IsNullOrEmpty(url)) { return url; }

            var schemeEnd = url.IndexOf("://", StringComparison.Ordinal);
            // Without a scheme, the whole url is treated as host plus path.
            var rest = schemeEnd < 0 ? url : url.Substring(schemeEnd + 3);
            var pathStart = rest.IndexOfAny(new[] { '/', '?' });
            return cloudBase.Trim().TrimEnd('/') + (pathStart < 0 ? string.Empty : rest.Substring(pathStart));
        }
    }
}
