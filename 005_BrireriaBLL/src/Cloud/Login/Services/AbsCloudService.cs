/*
 * Shared base for cloud services that resolves which server node the signed-in user talks to and
 * keeps the node list cached in a config file. It also edits and persists the cloud user record.
 * GetCurrentServerNodeAsync reads the stored node name, loads the list through GetServerAddress
 * and picks a match by UI language, falling back to node fields saved on the user. UpdateUserInfo
 * and RemoveCloudUserAuth change CommonAppConfig.CloudUserInfo and persist it only when something
 * changed.
 */
using Config;
using Config.Models;
using Newtonsoft.Json;
using Brireria.Base.Log;
using Brireria.Base.Network.Http.Interface;
using Brireria.Base.Utils.Helper;
using Brireria.BLL.Cloud.Login.Models;
using brireria.Core.Device.Protocol;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Brireria.BLL.Cloud.Login.Services
{
    public class AbsCloudService : ICloudService
    {
        internal static ServerNode? ResolveCurrentServerNode(ServerNodeCollection serverNodes, string nodeName, LanguageType currentLanguage)
        {
            // ZH or TW search ZhAddress first and EnAddress second, and every other language does
            // the reverse. A match is the first entry whose Key equals nodeName exactly, and the
            // result is null when neither list has one.
            var primaryList = currentLanguage == LanguageType.ZH || currentLanguage == LanguageType.TW
                ? serverNodes.CalranoConfig?.ZhAddress
                : serverNodes.CalranoConfig?.EnAddress;

            var fallbackList = currentLanguage == LanguageType.ZH || currentLanguage == LanguageType.TW
                ? serverNodes.CalranoConfig?.EnAddress
                : serverNodes.CalranoConfig?.ZhAddress;

            var node = primaryList?.FirstOrDefault(n => n.Key == nodeName);
            if (node == null)
            {
                if (fallbackList == null)
                    return null;

                node = fallbackList.FirstOrDefault(n => n.Key == nodeName);
            }

            return node;
        }

        public async Task<ServerNode?> GetCurrentServerNodeAsync()
        {
            // 获取系统配置，然后取服务器的信息
            var cloudUserInfo = CommonAppConfig.CloudUserInfo;
            if (cloudUserInfo == null || string.IsNullOrEmpty(cloudUserInfo.NodeName)) return null;
            var addressList = await GetServerAddress();

            // 获取当前的服务器节点
            var node = cloudUserInfo.NodeName;
            var serverNode = ResolveCurrentServerNode(addressList, node, CommonAppConfig.AppCurrentLanguage);

            // 都没有的话，那就用本地的当前的信息吧
            if (serverNode == null)
            {
                return new ServerNode()
                {
                    Key = cloudUserInfo.NodeName,
                    Node = cloudUserInfo.NodeHost ?? "",
                    PlatformHost = cloudUserInfo.NodePlatformUrl ?? ""
                };
            }
            return serverNode;
        }

        /// <summary>
        /// 获取服务器地址
        /// </summary>
        /// <returns></returns>
        public async Task<ServerNodeCollection> GetServerAddress()
        {
            // The test node switch picks a separate cache file, so test and production node lists
            // do not overwrite each other.
            var serverNodeFilePath = CommonFolderHelper.GetConfigPath(CommonAppConfig.IsShowTestNode ? "CloudServerNodeTest.cfg" : "CloudServerNode.cfg", "ConfigFiles");
            var serverNodeLocal = FileManager.ObjectFromFile<ServerNodeCollection>(serverNodeFilePath);
            // A cache holding at least one EnAddress entry is returned at once, while an unawaited
            // refresh rewrites the file for the next call. A missing file, or one with no
            // EnAddress entries, waits for the network.
            if (serverNodeLocal != null && serverNodeLocal.CalranoConfig?.EnAddress?.Count > 0)
            {
                _ = FetchAndCacheServerNodes(serverNodeFilePath);
                return serverNodeLocal;
            }
            return await FetchAndCacheServerNodes(serverNodeFilePath);
        }

        private static async Task<ServerNodeCollection> FetchAndCacheServerNodes(string serverNodeFilePath)
        {
            var response = await HttpsProtocol.Instance.GetAsyncTask<string>(CommonRequestUrl.ServerNodesUrl, null, null);
            // Only a 200 with data is cached: the parsed collection is serialized back to the
            // file, and data parsing to null yields an empty collection. On failure the file stays
            // as it was, and an empty, non-null collection is returned.
            if (response.Code == 200 && response.Data != null)
            {
                var result = iJsonConvert.DeserializeObject<ServerNodeCollection>(response.Data.ToString()) ?? new ServerNodeCollection();
                FileManager.WriteToFile(serverNodeFilePath, iJsonConvert.SerializeObject(result));
                return result;
            }
            NLogHelper.LogError(LogModuleType.Cloud, "GetCloudNTPServerList error");
            return new ServerNodeCollection();
        }

        protected static void UpdateUserInfo(string? newToken = null, int? tokenExpiresIn = null, string? newNodeName = null, string? newNodeHost = null, string? newNodePlatformUrl = null, DateTime? newLastRefreshDate = null, CloudUserInfo? newCloudUserInfo = null)
        {

            // Each non-null argument overwrites its field and a null one leaves it unchanged; the
            // record is persisted only if at least one argument was given.
            var hasChanges = false;

            var userInfo = CommonAppConfig.CloudUserInfo ?? new CloudUserInfo();

            // 更新token相关信息
            if (newToken != null)
            {
                userInfo.UserToken ??= new UserTokenModel();
                userInfo.UserToken.AccessToken = newToken;
                // A new token stamps the refresh time with now, but a newLastRefreshDate in the
                // same call is applied later and wins.
                userInfo.UserToken.LastRefreshDate = DateTime.Now;
                hasChanges = true;
            }

            if (tokenExpiresIn != null)
            {
                userInfo.UserToken ??= new UserTokenModel();
                userInfo.UserToken.UpdateExpiresDate(tokenExpiresIn ?? 24 * 60 * 60);
                hasChanges = true;
            }

            if (newNodeName != null)
            {
                userInfo.NodeName = newNodeName;
                hasChanges = true;
            }
            if (newNodeHost != null)
            {
                userInfo.NodeHost = newNodeHost;
                hasChanges = true;
            }
            if (newNodePlatformUrl != null)
            {
                userInfo.NodePlatformUrl = newNodePlatformUrl;
                hasChanges = true;
            }
            // 更新最后刷新时间
            if (newLastRefreshDate != null)
            {
                userInfo.UserToken ??= new UserTokenModel();
                userInfo.UserToken.LastRefreshDate = newLastRefreshDate.Value;
                hasChanges = true;
            }
            if (newCloudUserInfo != null)
            {
                // Only profile and permission fields are copied; the incoming object's token and
                // node fields are ignored.
                userInfo.UserId = newCloudUserInfo.UserId;
                userInfo.Email = newCloudUserInfo.Email;
                userInfo.Oid = newCloudUserInfo.Oid;
                userInfo.Username = newCloudUserInfo.Username;
                userInfo.Name = newCloudUserInfo.Name;
                userInfo.Mobile = newCloudUserInfo.Mobile;
                userInfo.UserType = newCloudUserInfo.UserType;
                userInfo.Wid = newCloudUserInfo.Wid;
                userInfo.AuthList = newCloudUserInfo.AuthList;
                hasChanges = true;
            }
            if (!hasChanges)
            {
                return;
            }
            CommonAppConfig.UpdateCurrentUserInfo(userInfo, true);

        }

        /// <summary>
        /// 从当前云用户的 AuthList 中移除指定权限并持久化。
        /// 用于把服务器返回的 "1001005（用户没有权限）" 应用到本地 UI 状态。
        /// </summary>
        protected static bool RemoveCloudUserAuth(string authName)
        {
            // Returns false without writing for a blank name or one not in AuthList; true means
            // the name was removed and the record persisted.
            if (string.IsNullOrWhiteSpace(authName))
                return false;

            var hasChanges = false;
            var userInfo = CommonAppConfig.CloudUserInfo ?? new CloudUserInfo();

            if (userInfo.AuthList != null && userInfo.AuthList.Contains(authName))
            {
                userInfo.AuthList.Remove(authName);
                hasChanges = true;
            }

            if (!hasChanges)
                return false; 

            CommonAppConfig.UpdateCurrentUserInfo(userInfo, true);
            return true;
        }

        public Task<bool> LogoutAsync()
        {
            // Queues an empty token with expiry input 1 on the UI dispatcher; the returned task is
            // already completed with true and does not wait for that update.
            TaskAsyncHelper.ToUiDispatcher(() =>
            {
                UpdateUserInfo("", 1);
            });
            return Task.FromResult(true);
        }
    }
}
