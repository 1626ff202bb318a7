/*
 * Signs a user in to the cloud against a selected server node, by password, by key plus token, or
 * through the browser, and keeps the token and user info current. The chosen node lives in
 * _selectServerNode; methods that need it call CheckSelectServerNode, which falls back to the base
 * class's current node when none is set. Requests go through the shared CloudApisRequest instance,
 * which is re-pointed at the node before each call. Login state and the current user are read from
 * CommonAppConfig and written through UpdateUserInfo. A 401 from the user-info or token-refresh
 * endpoint logs the user out.
 */
using Config;
using Config.Models;
using Newtonsoft.Json;
using Brireria.BLL.Cloud.Login.Models;
using Brireria.Base.Log;
using Brireria.Base.Network.Http.Interface;
using Brireria.Base.Utils.Helper;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Brireria.UI.Cloud.request;

namespace Brireria.BLL.Cloud.Login.Services
{
    public class CloudLoginService : AbsCloudService, ILoginService
    {
        private readonly HttpClient _httpClient;
        private ServerNode? _selectServerNode;
        
        /// <summary>
        /// Valid only after a node is selected; the null-forgiving operator means reading it
        /// earlier throws a NullReferenceException.
        /// </summary>
        private string apisBasePath => _selectServerNode!.PlatformHost + "/apis";

        public CloudLoginService()
        {
            _httpClient = new HttpClient();
        }

        /// <summary>
        /// Besides remembering the node for later requests, this passes the node's Key as the new
        /// node name and its Node and PlatformHost values to the stored user info;
        /// LoginByKeyAndTokenAsync later compares a candidate node's Key against that stored name.
        /// </summary>
        public void UpdateSelectServerNode(ServerNode serverNode)
        {
            _selectServerNode = serverNode;
            var key = serverNode.Key;
            var nodeName = serverNode.Node;
            var node = serverNode.PlatformHost;
            UpdateUserInfo(newNodeHost: nodeName, newNodeName: key, newNodePlatformUrl: node);
        }

        /// <summary>
        /// 账密登录
        /// </summary>
        public async Task<LoginResult> LoginAsync(LoginRequest request)
        {
            try
            {
                var apiResult = await CloudApisRequest.Instance.UpdateServerNode(_selectServerNode).PostAsync<UserInfo>("v1/web-backend-service/authenticate/password/puzzle", content: request);
                if (apiResult.IsSuccess && apiResult.Data != null)
                {
                    // Success requires the detail code to be exactly "0". When the response has no
                    // error details this value is null, which also fails here, with an empty
                    // message.
                    if (apiResult.Data.CloudErrorCode != "0")
                    {
                        return LoginResult.Fail(apiResult.Data.CloudErrorMsg ?? "", apiResult.Data.CloudErrorCode );
                    }

                    // A top-level error with a non-zero code fails even when the detail code was
                    // "0".
                    if (apiResult.Data.Error != null && apiResult.Data.ErrorCode != 0)
                    {
                        return LoginResult.Fail(apiResult.Data.Error.Message ?? "",
                            apiResult.Data.Error.Code.ToString());
                    }
                        
                    return LoginResult.Success(apiResult.Data);
                }
                // Reached when the request itself failed or returned no body; the request's own
                // code and message are passed on.
                return LoginResult.Fail($"网络错误: {apiResult.Message}", apiResult.Code.ToString());
            }
            catch (HttpRequestException ex)
            {
                // Connection failures get code "-1"; every other exception gets "-2" below.
                return LoginResult.Fail($"网络连接失败: {ex.Message}", "-1");
            }
            catch (Exception ex)
            {
                return LoginResult.Fail($"登录异常: {ex.Message}", "-2");
            }
        }


        /// <summary>
        /// 检查登录状态
        /// </summary>
        public bool IsLoggedIn()
        {
            // Reads the shared config flag only; no server call is made.
            return CommonAppConfig.IsCloudUserLogined;
        }

        /// <summary>
        /// 获取当前用户
        /// </summary>
        public CloudUserInfo? GetCurrentUser()
        {
            return CommonAppConfig.CloudUserInfo;
        }

        /// <summary>
        /// With a token, sends it as the authorization header and stores that token and its expiry
        /// together with the fetched user info. Without a token, the header dictionary is sent
        /// empty and only the user info is stored. Returns null on every failure.
        /// </summary>
        private async Task<CloudUserInfo?> GetAndUpdateUserInfo(Config.Models.UserTokenModel? userToken = null)
        {
            if (!await CheckSelectServerNode())
            {
                NLogHelper.LogInfo(LogModuleType.Cloud,
                     "GetUserInfo failed: select node is null");
                return null;
            }
            Dictionary<string, string> headers = new Dictionary<string, string>();
            if (userToken != null)
            {
                headers.Add("authorization", userToken.AccessToken);
            }
            var apiResult = await CloudApisRequest.Instance.UpdateServerNode(_selectServerNode).GetAsync<UserInfo>("v1/web-backend-service/account/token", headers: headers);
            if (apiResult != null && apiResult.IsSuccess && apiResult.Data != null)
            {
                var userInfo = apiResult.Data.ToCloudUserInfo(_selectServerNode!);
                if (userToken != null)
                {
                    UpdateUserInfo(userToken.AccessToken, userToken.ExpiresIn, newCloudUserInfo: userInfo);
                }
                else
                {
                    UpdateUserInfo(newCloudUserInfo: userInfo);
                }
                return userInfo;
            }
            else
            {
                // An unauthorized answer clears the login before the failure is logged.
                if (apiResult?.Code == 401)
                {
                    LogoutAsync();
                }
                NLogHelper.LogInfo(LogModuleType.Cloud,
                    $"GetUserInfo failed: userToken==null {userToken == null}" + apiResult?.Code + "," + apiResult?.Message);
            }

            return null;
        }

        /// <summary>
        /// Fills the node lazily, only when none is selected; a node that is already selected is
        /// never replaced here.
        /// </summary>
        private async Task<bool> CheckSelectServerNode()
        {
            if (_selectServerNode == null)
            {
                var nodeServer = await GetCurrentServerNodeAsync();
                if (nodeServer != null)
                {
                    UpdateSelectServerNode(nodeServer);
                }
            }

            return _selectServerNode != null;
        }

        /// <summary>
        /// Exchanges the given token at the refresh endpoint, passing it as the authorization
        /// header. It returns the new token model without storing it; LoginByKeyAndTokenAsync
        /// stores it through GetAndUpdateUserInfo.
        /// </summary>
        private async Task<Config.Models.UserTokenModel?> UpdateExpressTokenAsync(string token)
        {
            if (!await CheckSelectServerNode())
            {
                NLogHelper.LogInfo(LogModuleType.Cloud,
                     "UpdateExpressTokenAsync failed: select node is null");
                return null;
            }
            NLogHelper.LogInfo(LogModuleType.Cloud,
                     "Token will update");
            Dictionary<string, string> headers = new Dictionary<string, string>()
            {
                {"authorization",token}
            };
            var response = await CloudApisRequest.Instance.UpdateServerNode(_selectServerNode).PostAsync<Config.Models.UserTokenModel>("v1/web-backend-service/authorize/refresh", headers: headers);
            if (response.IsSuccess && response.Data != null)
            {
                return response.Data;
            }
            else
            {
                if (response.Code == 401)
                {
                    LogoutAsync();
                }
                NLogHelper.LogWarn(LogModuleType.Cloud,
                    $"Token update failed ，code:{response.Code} ,msg:{response.Message}");
                return null;
            }
        }

        /// <summary>
        /// Order matters: pick the node for the key, exchange the token on that node, fetch and
        /// store user info with the new token, then confirm that the stored user's token is valid.
        /// Any failure or exception returns false.
        /// </summary>
        public async Task<bool> LoginByKeyAndTokenAsync(string key, string token)
        {
            try
            {
                key = key?.Trim();
                if (string.IsNullOrEmpty(token))
                {
                    NLogHelper.LogWarn(LogModuleType.Cloud,"Token is null");
                    return false;
                }
                ServerNodeCollection serverNodeCollection = await GetServerAddress();
                ServerNode? serverNode = null;
                if (!string.IsNullOrEmpty(key))
                {
                    List<ServerNode>? serverNodeList = null;
                    // Keys equal to "cn" or containing "dev" or "sit", in any case, search the Zh
                    // address list; all others search the En list. For example, "SIT-2" lowercases
                    // to "sit-2" and so uses ZhAddress.
                    if (key.ToLowerInvariant() == "cn"||(key.ToLowerInvariant().Contains("dev") || key.ToLower().Contains("sit")) || key.ToLowerInvariant()=="cn")
                    {
                        serverNodeList = serverNodeCollection.CalranoConfig?.ZhAddress;
                    }
                    else
                    {
                        serverNodeList = serverNodeCollection.CalranoConfig?.EnAddress;
                    }
                    NLogHelper.LogInfo(LogModuleType.Cloud,
                        $"LoginByKeyAndTokenAsync key: {key} serverNodeList:{serverNodeList?.Count}");
                    if (serverNodeList != null)
                    {
                        // An exact case-insensitive key match wins. Otherwise the first node whose
                        // key contains the given key is taken, so "us" would match a node keyed
                        // "US-East" only if no node is keyed "us".
                        serverNode = serverNodeList.FirstOrDefault(n =>
                            string.Equals(n.Key, key, StringComparison.OrdinalIgnoreCase)) ?? serverNodeList.FirstOrDefault(n => 
                                !string.IsNullOrEmpty(n.Key) && n.Key.IndexOf(key, StringComparison.OrdinalIgnoreCase) >= 0);
                    }
                        

                }

                var oldNodeKey = Config.CommonAppConfig.CloudUserInfo?.NodeName;
                // The node is switched only when it differs from the stored node name. If nothing
                // matched, the current selection stays, and CheckSelectServerNode may fill it from
                // the default later.
                if (serverNode != null && serverNode.Key != oldNodeKey)
                {
                    UpdateSelectServerNode(serverNode);
                    NLogHelper.LogInfo(LogModuleType.Cloud, "服务器节点已更新为: " + serverNode.Key);
                }
                else if(serverNode == null)
                {
                    NLogHelper.LogWarn(LogModuleType.Cloud, "未找到匹配的服务器节点: " + key + " ,使用默认节点："+_selectServerNode?.Key);
                }
                
                var tempToken = await UpdateExpressTokenAsync(token);
                // A null token model also fails here, because only an explicit true passes.
                if (tempToken?.IsTokenValid != true)
                {
                    NLogHelper.LogInfo(LogModuleType.Cloud, "Key+Token 登录失败，token获取失败");
                    return false;
                }
                NLogHelper.LogInfo(LogModuleType.Cloud, "Key+Token 登录成功，即将获取信息");
                var userInfo = await GetAndUpdateUserInfo(tempToken);
                if (userInfo == null)
                {
                    NLogHelper.LogWarn(LogModuleType.Cloud, "Key+Token 登录失败：无法获取信息");
                    return false;
                }
                // 验证登录状态
                var user = GetCurrentUser();
                // Re-reads the stored user to confirm that the token saved by GetAndUpdateUserInfo
                // is valid.
                if (user?.IsUserTokenValid == true)
                {
                    NLogHelper.LogInfo(LogModuleType.Cloud, "Key+Token 登录成功");
                    return true;
                }
                else
                {
                    NLogHelper.LogWarn(LogModuleType.Cloud, "Key+Token 登录失败：用户信息检查失败");
                    return false;
                }
            }
            catch (Exception ex)
            {
                NLogHelper.LogError(LogModuleType.Cloud, "Key+Token 登录失败: " + ex.Message, ex);
                return false;
            }
        }

        /// <summary>
        /// 跳转浏览器登录页
        /// </summary>
        public void GotoBrowserLoginPage(ServerNode serverNode)
        {
            UpdateSelectServerNode(serverNode);
            // Takes the first 8 hex characters of a new GUID; "N" formatting drops the hyphens.
            var rId = System.Guid.NewGuid().ToString("N").Substring(0, 8);
            // 构建URL，满足后端匹配
            var directArgs = $"/#/viplex-login?source=brireria-pc&rId={rId}";
            OpenBrowser(serverNode, directArgs);
        }
        
        public async Task<bool> RefreshUserInfoAsync(bool forceUpdate = false)
        {
            // True when user info was fetched and stored; the token already held in the request
            // layer is used.
            return await GetAndUpdateUserInfo() != null ;
        }
        
        private void OpenBrowser(ServerNode serverNode, string subPathParam)
        {
            // Builds the base from the node's Node host over https, and joins the sub path with
            // exactly one slash.
            var url = CommonRequestUrl.Rebase("https://" + serverNode?.Node);
            var currentLanguage = LanguageHelper.GetCurrentCloudLanguageTag();
            var urlWithoutParam = subPathParam.StartsWith("/") ? url + subPathParam : url + "/" + subPathParam;
            string param = "lang=" + currentLanguage;
            var fullUrl = "";
            // Appends the language tag with "&" when a query already exists. For example,
            // "/#/viplex-login?source=brireria-pc&rId=…" already contains "?", so "&lang=…" is
            // added.
            if (urlWithoutParam.Contains("?"))
            {
                fullUrl = urlWithoutParam + "&" + param;
            }
            else
            {
                fullUrl = urlWithoutParam + "?" + param;
            }
            NLogHelper.LogInfo(LogModuleType.Cloud, "login action go to browser " + fullUrl);
            // UseShellExecute must be true for a bare URL to open in the default browser; without
            // it, Process.Start treats the URL as an executable path.
            Process.Start(new ProcessStartInfo(fullUrl) { UseShellExecute = true });
        }
        
        /// <summary>
        /// 刷新Token
        /// </summary>
        public async Task<bool> RefreshTokenIfNeededAsync(bool forceUpdate = false)
        {
            if (!IsLoggedIn())
            {
                NLogHelper.LogWarn(LogModuleType.Cloud,$"刷新Token失败：用户未登录");
                return false;
            }

            var currentUser = GetCurrentUser();
            if (currentUser == null || !currentUser.IsUserTokenValid)
            {
                NLogHelper.LogWarn(LogModuleType.Cloud,$"刷新Token失败：Token无效");
                return false;
            }

            // 非强制刷新时，检查是否已经刷新过
            if (!forceUpdate && currentUser.UserToken?.CanRefreshToken==false)
            {
                NLogHelper.LogWarn(LogModuleType.Cloud, $"刷新Token失败：非强制刷新且今日已刷新或刷新间隔不足1小时");
                return false;
            }
            NLogHelper.LogInfo(LogModuleType.Cloud,$"刷新Token：强制刷新{forceUpdate},是否可以刷新{currentUser.UserToken?.CanRefreshToken}");

            try
            {
                if (!await CheckSelectServerNode())
                {
                    NLogHelper.LogInfo(LogModuleType.Cloud, $"Token刷新失败 节点检查失败");
                    return false;
                }
                var apiResult = await CloudApisRequest.Instance.UpdateServerNode(_selectServerNode).PostAsync<Config.Models.UserTokenModel>("v1/web-backend-service/authorize/refresh");
                if (apiResult.IsSuccess && apiResult.Data != null)
                {
                    var refreshResponse = apiResult.Data;
                    // 使用新的统一接口更新UserToken
                    UpdateUserInfo(newToken:refreshResponse.AccessToken, tokenExpiresIn:refreshResponse.ExpiresIn, newLastRefreshDate:DateTime.Today);

                    NLogHelper.LogInfo(LogModuleType.Cloud,$"Token刷新成功");
                    return true;
                }
                else
                {
                    // An unauthorized answer logs the user out; other failures only log a warning.
                    if (apiResult?.Code == 401)
                    {
                        LogoutAsync();
                        NLogHelper.LogWarn(LogModuleType.Cloud,$"Token刷新失败 token 失效：{apiResult.Message}");
                        return false;
                    }
                    NLogHelper.LogWarn(LogModuleType.Cloud,$"Token刷新失败：{apiResult.Message}");
                    return false;
                }
            }
            catch (Exception ex)
            {
                NLogHelper.LogError(LogModuleType.Cloud,$"Token刷新异常：{ex.Message}", ex);
                return false;
            }
        }
    }

    /// <summary>
    /// Request and response shapes for a refresh exchange keyed "refreshToken", with a "code",
    /// "message" and "data" envelope.
    /// </summary>
    internal class RefreshTokenRequest
    {
        [JsonProperty("refreshToken")]
        public string RefreshToken { get; set; } = string.Empty;
    }

    internal class RefreshTokenResponse
    {
        [JsonProperty("code")]
        public int Code { get; set; }
        
        [JsonProperty("message")]
        public string? Message { get; set; }
        
        [JsonProperty("data")]
        public UserInfo? Data { get; set; }
    }
}
