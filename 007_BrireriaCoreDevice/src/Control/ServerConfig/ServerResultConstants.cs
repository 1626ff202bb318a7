/*
 * Constants for getting a player token from the binding server: the request path, the status
 * codes, and user warning texts resolved from resource keys.
 */
using Brireria.Base.Utils.Helper;

namespace Brireria.Core.Device.Control.ServerConfig
{
    /// <summary>
    /// 绑定服务器 REST 接口的地址
    /// </summary>
    public static class UrlResourceConstant
    {
        /// <summary>
        /// 取播放器 token：{"username","password","playerType"}
        /// </summary>
        public const string PlayersUrl = "/Rest/players";
    }

    /// <summary>
    /// 绑定服务器的状态码（服务器返回的 status），以及客户端取 token 失败的原因
    /// </summary>
    public enum ResultServer
    {
        RequestOk = 10000,
        RequestFail_PwdFail = 10001,
        RequestFail_OrgFail = 10002,
        /// <summary>
        /// Client-side failures are negative, so they cannot clash with the server's positive codes
        /// such as 10000.
        /// </summary>
        GetTokenFail_TimeOut = -10001,
        GetTokenFail_Unknown = -10002
    }

    /// <summary>
    /// 取 token 失败时给用户的提示
    /// </summary>
    public static class WarningMsgExportUtil
    {
        /// <summary>
        /// Expression-bodied, so the resource lookup runs again on every read instead of once.
        /// </summary>
        public static string GetTokenTimeOut => ResourceDictionaryManager.GetResource("Cloud_GetTokenTimeOut", "获取token超时");

        public static string GetTokenFail => ResourceDictionaryManager.GetResource("Cloud_GetTokenFail", "用户名或密码错误");

        public static string RequestFail => ResourceDictionaryManager.GetResource("Cloud_RequestFail", "请求失败");
    }
}
