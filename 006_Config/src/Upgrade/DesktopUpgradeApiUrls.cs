/*
 * Holds the gateway endpoint paths for the upgrade check and terminal software calls, and combines
 * a domain with an endpoint into a full gateway URL.
 */
using System;
using System.Text;

namespace Config.Upgrade
{
    /// <summary>桌面端 Upgrade 模块统一网关接口路径。</summary>
    public static class DesktopUpgradeApiUrls
    {
        /// <summary>云端升级检查。</summary>
        public const string CheckEndpoint = "v1/web-backend-service/calrano-desktop-software/check";

        /// <summary>云端终端软件接口。</summary>
        public const string TerminalSoftwareEndpoint =
            "v1/web-backend-service/calrano-desktop-software/terminal-software";

        /// <summary>将域名与网关路径组装为完整请求地址。</summary>
        /// <param name="domainUrl">桌面端域名。</param>
        /// <param name="endpoint">网关相对路径。</param>
        /// <returns>完整请求地址。</returns>
        public static string BuildGatewayUrl(string domainUrl, string endpoint)
        {
            var host = domainUrl.Trim().TrimEnd('/');
            var calrano = Convert.ToBase64String(Encoding.UTF8.GetBytes(endpoint));
            return CommonRequestUrl.Rebase("https://" + host + "/gateway/apis?calrano=" + calrano);
        }
    }
}
