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
        public const string BindCalranoServerUrl = "https://download.cloud.example/api_host/host.json";

        /// <summary>
        /// NTP查询地址
        /// </summary>
        public const string NtpCalranoServerUrl = "https://download.cloud.example/api_host/ntp.json";

        /// <summary>
        /// Vnnox智聆平台，AI服务服务器地址
        /// </summary>
        public const string ServiceNodesUrl = "http://care.service.example/api/service/nodes";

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
                // The choice is made on every read, so toggling SetIsShowTestNode changes later
                // requests at once.
                if (!CommonAppConfig.IsShowTestNode) { return _serverNodesUrl; }

                return _serverTestNodesUrl;
            }
        }
    }
}
