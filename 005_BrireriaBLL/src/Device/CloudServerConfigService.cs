/*
 * Collects cloud server node lists for binding a device and runs the bind flows through a
 * server-config repository. Node lists come from a remote host file, a JSON cache file on disk and
 * care-service entries stored in the time-manager database. A successful remote fetch rewrites the
 * cache file and replaces the in-memory copy, a per-language lookup picks one list, and database
 * entries are appended to it. Both bind flows request a token first. The account bind then checks
 * the player name and fetches an identifier before sending a bind message built from the config
 * model, reporting each stage through a callback marshalled onto the UI dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brireria.Base.Log;
using Brireria.Base.Network.Http.Interface;
using Brireria.Base.Utils.Helper;
using Brireria.Bll.Model.Control.ServerBind;
using Brireria.Bll.Model.Device;
using Config;
using Brireria.Core.Device;
using brireria.Core.Device;
using Brireria.Core.Device.Control.ServerConfig;
using Brireria.Core.Device.Control.ServerConfig.Model;
using static Brireria.Core.Device.Control.ServerConfig.Model.MessData;
using Brireria.Core.Device.Control.TimeManager;
using Brireria.Core.Device.Control.TimeManager.Model;
using brireria.Core.Device.DAL.DBModel;
using Brireria.Core.Device.DAL.DbAccess;
using Brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using brireria.Core.Device.Protocol;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using System.Web;

namespace Brireria.Bll.Device
{
    public class CloudServerConfigService
    {
        /// <summary>
        /// Set only by the constructors, and stays null when the tree item given is not a device
        /// item; the repositories are then built from a null model.
        /// </summary>
        private readonly DeviceModel _deviceModel;
        /// <summary>
        /// Every call on this repository goes through ?., so if it is null, each call returns null
        /// instead of throwing, and the callers turn that null into an empty model or an error.
        /// </summary>
        private readonly IServerConfigRepository _serverConfigRepository;
        /// <summary>
        /// In-memory node list, filled from the cache file by LoadFromCache or from a successful
        /// remote fetch. Once it is non-null, LoadFromCache no longer reads the file, so it lasts
        /// for the life of this instance.
        /// </summary>
        private ServerAddressList _cachedServerAddressList;
        /// <summary>
        /// Static, so every instance reads and writes the same BindServerNode.json file in the
        /// JsonFile config folder.
        /// </summary>
        private static readonly string _cacheFilePath = CommonFolderHelper.GetConfigPath("BindServerNode.json", "JsonFile");

        public CloudServerConfigService(TreeItemModel treeItemModel)
        {
            // Any other tree item type leaves _deviceModel null, and no exception is raised here.
            if (treeItemModel is TreeDeviceItemModel item)
            {
                _deviceModel = item.DeviceModel;
            }

            DeviceControlRepositories repositories = new DeviceControlRepositories(_deviceModel);
            _serverConfigRepository = repositories.ServerConfigRepository;
        }

        public CloudServerConfigService(DeviceModel model)
        {
            _deviceModel = model;

            DeviceControlRepositories repositories = new DeviceControlRepositories(_deviceModel);
            _serverConfigRepository = repositories.ServerConfigRepository;
        }

        /// <summary>
        /// 删除用户自定义云服务
        /// </summary>
        /// <param name="server"></param>
        /// <param name="action"></param>
        public void DeletedCareServers(ServerAddress server, Action<bool> action)
        {
            // Builds an entity from the server Url, the current time, a null third value and the
            // CareService type, and passes it to DeleteServices. The boolean result goes to the
            // callback on the caller's own thread.
            var result = TimeManagerDBAccess.Instance.DeleteServices(new CustomServerEntity(server.Url, DateTime.Now, null, NTPServiceType.CareService));
            action(result);
        }

        /// <summary>
        /// 获取pc端云服务节点
        /// </summary>
        /// <returns></returns>
        public void GetBoosServers(Action<List<ServerAddress>> onResult)
        {
            // Loading the file cache first lets the block after the request deliver a list at
            // once, without waiting for the network.
            LoadFromCache();

            // The request callback either refreshes the cache from the response or falls back on
            // the cached list. In both cases it appends the database entries before invoking
            // onResult.
            HttpsProtocol.Instance.GetAsync<ServerAddressList>(resultData =>
            {
                var serverList = new List<ServerAddress>();
                if (resultData.Code == 200 && resultData.Data != null)
                {
                    // The response is written to disk before it is used, so a later run can still
                    // show these nodes when the fetch fails.
                    FileManager.WriteToFile(_cacheFilePath, iJsonConvert.SerializeObject(resultData.Data));
                    _cachedServerAddressList = resultData.Data;

                    var languageList = GetServerListForCurrentLanguage(resultData.Data);
                    // Copying the selected list matters: the AddRange below would otherwise append
                    // database entries into the cached list itself, and they would pile up on
                    // every call.
                    serverList = languageList != null ? new List<ServerAddress>(languageList) : new List<ServerAddress>();

                    NLogHelper.LogInfo($"屏老板：从host.json获取服务器节点成功，当前语言：{CommonAppConfig.AppCurrentLanguage}，节点数量：{serverList.Count}");
                }
                else
                {
                    NLogHelper.LogWarn($"屏老板：从host.json获取服务器节点失败，Code：{resultData.Code}，尝试从缓存读取");

                    // With no usable response, the in-memory list (possibly loaded from the file)
                    // is used; if that is also null, only database entries are returned.
                    var cachedList = GetServerListForCurrentLanguage();
                    if (cachedList != null)
                    {
                        serverList = new List<ServerAddress>(cachedList);
                        NLogHelper.LogInfo($"屏老板：从缓存文件读取服务器节点成功，节点数量：{serverList.Count}");
                    }
                }
                // Database entries always come after the cloud nodes, in oldest-first order.
                serverList.AddRange(GetServerListFromDB());
                onResult?.Invoke(serverList);
            }, CommonRequestUrl.Rebase("https://download.cloud-host.example/api_host/host.json"), null, null, null);

            // When a cache exists, onResult is also called from here after GetAsync returns, so
            // callers can get two calls: one with cached data and one from the request callback.
            if (_cachedServerAddressList != null)
            {
                var serverList = GetServerListForCurrentLanguage();
                if (serverList != null)
                {
                    // Copied for the same reason as in the callback: the database entries must not
                    // be added to the cached list.
                    var finalList = new List<ServerAddress>(serverList);
                    finalList.AddRange(GetServerListFromDB());
                    onResult?.Invoke(finalList);
                }
            }
        }

        /// <summary>
        /// 获取pc端云服务节点 缓存
        /// </summary>
        /// <returns></returns>
        public List<ServerAddress> GetBoosCacheCustomServers()
        {
            // Uses only the cache file and the database and makes no network request, so the
            // result is available synchronously.
            LoadFromCache();

            var serverList = new List<ServerAddress>();
            var cachedList = GetServerListForCurrentLanguage();
            if (cachedList != null)
            {
                serverList = new List<ServerAddress>(cachedList);
            }
            serverList.AddRange(GetServerListFromDB());
            return serverList;
        }

        /// <summary>
        /// 从数据库获取云服务节点
        /// </summary>
        /// <returns></returns>
        public List<ServerAddress> GetServerListFromDB()
        {
            // Each stored care-service row becomes an enabled, user-defined address whose Name
            // equals its address, kept in the oldest-first order of QueryCustomServer.
            List<ServerAddress> serverlist = new List<ServerAddress>();
            foreach (var model in QueryCustomServer())
            {
                bool is_user_defined = true; //手动输入
                var name = model.address;
                serverlist.Add(new ServerAddress()
                {
                    Name = name,
                    Url = model.address,
                    IsUserDefined = is_user_defined,
                    IsEnabled = true,
                    DeviceSN = model.DeviceSN
                });
            }
            return serverlist;
        }

        /// <summary>
        /// 云服务绑定状态
        /// </summary>
        /// <returns></returns>
        public CalranoConfigModel GetBindStatus()
        {
            // A missing repository, a failed call or null data all give a fresh empty model rather
            // than null, so callers can read its properties directly. GetCareBindStatus follows
            // the same rule.
            var response = _serverConfigRepository?.GetBindStatus();

            return response?.IsSuccess == true && response.Data != null
                   ? response.Data
                   : new CalranoConfigModel();
        }

        /// <summary>
        /// 可视关怀绑定状态
        /// </summary>
        /// <returns></returns>
        public CareConfigInfo GetCareBindStatus()
        {
            var response = _serverConfigRepository?.GetCareBindStatus();
            // The raw response is logged before the success check, so the log shows a failed
            // call's code and message even though the caller only gets an empty model.
            NLogHelper.LogInfo($"屏老板：GetCareBindStatus仓储返回，sn={_deviceModel?.Sn}，isSuccess={response?.IsSuccess}，code={response?.Code}，msg={response?.OriginalMessage}");
            return response?.IsSuccess == true && response.Data != null
                   ? response.Data
                   : new CareConfigInfo();
        }

        /// <summary>
        /// 绑定可视关怀（先 GetToken，用户名与密码校验失败时不下发绑定）
        /// </summary>
        /// <param name="careBindRequest"></param>
        /// <param name="onResult"></param>
        public void BindCare(CareBindRequest careBindRequest, Action<ResultData<CareBindResponse>> onResult)
        {
            // The token check runs as background work, and the continuation then decides whether
            // to send the bind request.
            TaskAsyncHelper.Run(() =>
                GetPlayerTokenSameAsCalranoBind(careBindRequest.Url, careBindRequest.UserName, careBindRequest.authPassword),
            getTokenResult =>
            {
                // With a non-empty token, the bind request is sent and the repository's result
                // goes straight to onResult.
                if (getTokenResult?.IsSuccess == true && !string.IsNullOrEmpty(getTokenResult.Data))
                {
                    NLogHelper.LogInfo("屏老板：GetToken 成功，下发绑定请求");
                    _serverConfigRepository?.BindCareServer(careBindRequest, info =>
                    {
                        onResult.Invoke(info);
                    });
                }
                else if (getTokenResult?.Code == IServerConfigRepository.RequestFail_PwdFail)
                {
                    // Only a password failure stops the bind; the caller gets an error with the
                    // RequestFail_PwdFail code, and the repository is never asked to bind.
                    NLogHelper.LogError($"屏老板：GetToken 认证失败，Code：{getTokenResult.Code}（与屏精灵 GetToken 一致）");
                    onResult.Invoke(ResultData<CareBindResponse>.Error(IServerConfigRepository.RequestFail_PwdFail, "用户名与密码校验失败"));
                }
                else
                {
                    // Every other outcome still sends the bind request: a null result from a
                    // missing repository, the -1 from empty parameters, or any other failure code.
                    // Validation is then left to the bind call itself.
                    NLogHelper.LogInfo($"屏老板：GetToken 未成功（Code：{getTokenResult?.Code}），交由设备绑定流程处理（与屏精灵一致）");
                    _serverConfigRepository?.BindCareServer(careBindRequest, info =>
                    {
                        onResult.Invoke(info);
                    });
                }
            }, false);
        }

        /// <summary>
        /// 与屏精灵节目端一致：通过 GetToken 校验用户名与密码。
        /// </summary>
        private ResultData<string> GetPlayerTokenSameAsCalranoBind(string baseUrl, string userName, string password)
        {
            // Empty inputs return code -1 without a request; BindCare treats this as "not a
            // password failure" and goes on to bind.
            if (string.IsNullOrEmpty(baseUrl) || string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(password))
            {
                NLogHelper.LogError("GetToken：参数不能为空");
                return ResultData<string>.Error(-1, "参数不能为空");
            }

            // This model exists only to carry BaseUrl into UpdateToken, which reads no other field
            // of it.
            var model = new CalranoConfigModel
            {
                BaseUrl = baseUrl,
                UserName = userName,
                Password = password
            };
            // Built with the same arguments as in Bind, so both flows request the token the same
            // way.
            var info = new GetPlayerInfo(userName, password, 2);
            return UpdateToken(ref model, info);
        }

        /// <summary>
        /// 屏老板绑定云服务
        /// </summary>
        /// <param name="configModel"></param>
        /// <param name="onBinding"></param>
        public void Bind(CalranoConfigModel configModel, Action<ServerBindingStatusCode, ServerBindingState> onBinding)
        {
            //绑定中
            onBinding(ServerBindingStatusCode.Success, ServerBindingState.Init);
            // The work returns the bind result, or null on a path that has already reported its
            // error through onBinding. From the worker, each stage notice goes through
            // Dispatcher.Invoke, which blocks until the UI thread has run it.
            TaskAsyncHelper.Run(() =>
            {
                //1、获取token
                var playerInfo = new GetPlayerInfo(configModel.UserName, configModel.Password, 2);
                //状态通知在UI线程上执行
                Application.Current.Dispatcher.Invoke(() => onBinding(ServerBindingStatusCode.Success, ServerBindingState.GetToken));
                // BaseUrl must be non-null here because UpdateToken trims it.
                var updateTokenResult = UpdateToken(ref configModel, playerInfo);
                if (updateTokenResult?.IsSuccess == true && !string.IsNullOrEmpty(updateTokenResult.Data))
                {
                    // The token is stored on DataModel because CheckPlayerExit, the identifier
                    // request and StartBinding all read it from there; DataModel must therefore be
                    // non-null.
                    configModel.DataModel.Token = updateTokenResult.Data;
                    Application.Current.Dispatcher.Invoke(() => onBinding(ServerBindingStatusCode.Success, ServerBindingState.CheckPlayerName));
                    // The name check needs the token, so it can only come after it.
                    var canBind = CheckPlayerExit(configModel);
                    if (!canBind.IsSuccess)
                    {
                        Application.Current.Dispatcher.Invoke(() => onBinding(ServerBindingStatusCode.Error, ServerBindingState.CheckPlayerName));
                        return null;
                    }

                    //2、获取device sn
                    Application.Current.Dispatcher.Invoke(() => onBinding(ServerBindingStatusCode.Success, ServerBindingState.GetSN));
                    // At least one identifier is needed; a null result, a failure or an empty list
                    // ends the flow with a GetSN error.
                    var identifyResult = _serverConfigRepository?.GetPlayerIdentifierList(configModel.BaseUrl.Trim(), configModel.DataModel.Token, 1);
                    if (identifyResult?.IsSuccess == true && identifyResult?.Data?.Data?.IdentifierList != null && identifyResult?.Data?.Data.IdentifierList.Count != 0)
                    {
                        Application.Current.Dispatcher.Invoke(() => onBinding(ServerBindingStatusCode.Success, ServerBindingState.CheckSupportTcard));
                        // StartBinding uses only the first identifier in the list.
                        return StartBinding(configModel, identifyResult.Data?.Data?.IdentifierList);
                    }
                    Application.Current.Dispatcher.Invoke(() => onBinding(ServerBindingStatusCode.Error, ServerBindingState.GetSN));
                    return null;
                }
                else if (updateTokenResult?.Code == IServerConfigRepository.RequestFail_PwdFail)
                {
                    // A password failure stops the flow; no bind attempt follows.
                    Application.Current.Dispatcher.Invoke(() => onBinding(ServerBindingStatusCode.Error, ServerBindingState.GetToken));
                    return null;
                }

                // For any other token failure the bind is still tried without identifiers, using
                // whatever token DataModel already held.
                return StartBinding(configModel, null);
            }, result =>
            {
                // A null result has already been reported, except when StartBinding returned null
                // because the repository is missing; in that case nothing but this log line
                // follows.
                if (result == null)
                {
                    NLogHelper.LogInfo("bind fail on pc");
                    return;
                }

                //绑定返回 0成功 非0失败
                if (result.IsSuccess && result.Data != null)
                {
                    // A successful reply counts as bound only if playerList holds at least one
                    // player. playerList must be non-null, or this check throws.
                    if (result.Data.playerList.Count != 0)
                    {
                        onBinding(ServerBindingStatusCode.Success, ServerBindingState.Bind);
                    }
                    else
                    {
                        onBinding(ServerBindingStatusCode.Error, ServerBindingState.Bind);
                    }
                }
                else
                {
                    if (result.Code == -1004)
                    {
                        //绑定超时
                        onBinding(ServerBindingStatusCode.Timeout, ServerBindingState.Bind);
                    }
                    else
                    {
                        // Any other failure code is logged with the device serial before the Error
                        // state is reported. This line dereferences _deviceModel, so it must not
                        // be null here.
                        NLogHelper.LogInfo($"{_deviceModel.Sn} bind error code：{result.Code}，data:{result.OriginalData},msg:{result.OriginalMessage} ");
                        onBinding(ServerBindingStatusCode.Error, ServerBindingState.Bind);
                    }
                }
            }, false);
        }

        /// <summary>
        /// 查询自定义服务器
        /// </summary>
        /// <returns></returns>
        private List<CustomServerModel> QueryCustomServer()
        {
            List<CustomServerModel> dataList = new List<CustomServerModel>();

            // Only rows of the CareService type are read; other service types stored in the same
            // table are ignored.
            var data = TimeManagerDBAccess.Instance.Select(x => x.ServiceType == NTPServiceType.CareService);
            if (data != null)
            {
                foreach (var entity in data)
                {
                    // type is always 0 here, and CreatedTime becomes UpdateTime, which is used for
                    // sorting below.
                    dataList.Add(new CustomServerModel()
                    {
                        address = entity.Address,
                        UpdateTime = entity.CreatedTime,
                        type = 0,
                        ServiceType = entity.ServiceType,
                        DeviceSN = entity.DeviceSN
                    });
                }
            }

            List<CustomServerModel> objects = new List<CustomServerModel>();
            // Sorted by creation time, oldest first. OrderBy is stable, so rows with equal times
            // keep the order the database returned.
            foreach (var customServerModel in dataList.OrderBy(model => model.UpdateTime))
            {
                objects.Add(customServerModel);
            }

            return objects;
        }

        /// <summary>
        /// 检查播放器名是否存在
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        private ResultData<bool> CheckPlayerExit(CalranoConfigModel model)
        {
            // A missing repository or empty data both give code -1 with a plain message.
            var response = _serverConfigRepository?.GetPlayerExist(model.BaseUrl, model.ServerPlayerName, model.DataModel.Token);
            if (response == null || response.Data == null)
                return ResultData<bool>.Error(-1, "check player failed");

            var result = response.Data;
            if (result == null || result.Status == null || result.Status.Count == 0)
            {
                return ResultData<bool>.Error(-1, ResourceDictionaryManager.GetResource("SC_CheckPlayerNameError"));
            }
            // Only the first status code decides. An existing name keeps its specific code and
            // localized message; any code other than that and RequestOk gives a generic -1 error.
            if (result.Status[0] == IServerConfigRepository.RequestFail_PlayerNameExsit)
            {
                return ResultData<bool>.Error(IServerConfigRepository.RequestFail_PlayerNameExsit,
                    ResourceDictionaryManager.GetResource("SC_PlayerNameExist"));
            }
            else if (result.Status[0] == IServerConfigRepository.RequestOk)
            {
                return ResultData<bool>.Success(true);
            }
            return ResultData<bool>.Error(-1, ResourceDictionaryManager.GetResource("SC_CheckPlayerNameError"));
        }

        /// <summary>
        /// 更新token
        /// </summary>
        /// <param name="model"></param>
        /// <param name="info"></param>
        /// <returns></returns>
        private ResultData<string> UpdateToken(ref CalranoConfigModel model, GetPlayerInfo info)
        {
            // Reads only BaseUrl, trimmed of whitespace; returns null when the repository is
            // missing, which both callers handle through ?. checks.
            return _serverConfigRepository?.GetPlayerToken(model.BaseUrl.Trim(), info);
        }

        /// <summary>
        /// 转换数据
        /// </summary>
        /// <param name="serverMess"></param>
        /// <returns></returns>
        private MessData TransferData(ServerInfo serverMess)
        {
            // Copies ServerInfo field by field into the MessData shape the repository sends. Any
            // exception during the copy, such as a null PlayerList, is logged and gives null,
            // which StartBinding turns into an error result.
            List<MessData.PlayerData> playerData = new List<MessData.PlayerData>();
            try
            {
                foreach (var playerInfo in serverMess.ServerMessage.PlayerList)
                {
                    MessData.PlayerData player = new MessData.PlayerData();
                    player.identifier = playerInfo.Identifier;
                    player.isUsed = playerInfo.IsUsed;
                    player.name = playerInfo.Name;
                    player.playerIdentifier = playerInfo.PlayerIdentifier;

                    playerData.Add(player);
                }

                var playerListData = new MessData.PlayerListData();
                // A missing token is sent as an empty string rather than null.
                playerListData.token = serverMess.ServerMessage?.Token ?? "";
                playerListData.playerList = playerData;

                var messData = new MessData
                {
                    baseUrl = serverMess.BaseUrl,
                    data = playerListData,
                    password = serverMess.Password,
                    username = serverMess.Username
                };

                return messData;
            }
            catch (Exception ex)
            {
                NLogHelper.LogError(" Cloud server bind TransferData error:", ex);
                return null;
            }
        }

        /// <summary>
        /// 开始绑定
        /// </summary>
        /// <param name="model"></param>
        /// <param name="identifyList"></param>
        private ResultData<PlayerListData> StartBinding(CalranoConfigModel model, List<string> identifyList)
        {
            //绑定
            try
            {
                // Example: identifiers ["ABC"] with player name "Hall 1" give "ABC##Hall+1",
                // because UrlEncode turns the space into a plus sign. The same value goes into
                // both identifier fields.
                PlayerInfo playerData = new PlayerInfo();
                // With no identifiers, which is the path taken after a non-password token failure,
                // both identifier fields keep their defaults.
                if (identifyList != null && identifyList.Count > 0)
                {
                    var identifier = identifyList[0] + "##" + HttpUtility.UrlEncode(model.ServerPlayerName);
                    playerData.PlayerIdentifier = identifier;
                    playerData.Identifier = identifier;
                }

                // The single player is always sent as unused, under the configured server player
                // name.
                playerData.IsUsed = false;
                playerData.Name = model.ServerPlayerName;

                var serverInfo = new ServerInfo();
                serverInfo.BaseUrl = model.BaseUrl;
                serverInfo.Username = model.UserName;
                serverInfo.Password = model.Password;

                serverInfo.ServerMessage = new ServerPlayerList();
                serverInfo.ServerMessage.Token = model.DataModel.Token;
                serverInfo.ServerMessage.PlayerList = new List<PlayerInfo>();
                serverInfo.ServerMessage.PlayerList.Add(playerData);

                var messData = TransferData(serverInfo);
                if (messData == null)
                {
                    return ResultData<PlayerListData>.Error(-1, "Cloud server bind TransferData error");
                }
                // Returns null when the repository is missing; Bind's continuation then only logs.
                return _serverConfigRepository?.BindServer(messData);
            }
            catch (Exception ex)
            {
                // Exceptions become code -1, so Bind reports them as an Error state rather than a
                // Timeout.
                NLogHelper.LogError(ex.Message, ex);
                return ResultData<PlayerListData>.Error(-1, "Cloud server bind error");
            }
        }

        #region ------------------------同步最新host.json------------------------

        private void LoadFromCache()
        {
            // The file is read at most once per instance, so later changes to it are not picked up
            // while the in-memory copy exists.
            if (_cachedServerAddressList != null) return;

            try
            {
                if (!File.Exists(_cacheFilePath))
                {
                    NLogHelper.LogInfo($"屏老板：缓存文件不存在: {_cacheFilePath}");
                    return;
                }
                // The file is read once to test for empty content and again below to deserialize
                // it.
                if (string.IsNullOrEmpty(FileManager.StringFromFile(_cacheFilePath)))
                {
                    NLogHelper.LogInfo($"屏老板：缓存文件内容为空: {_cacheFilePath}");
                    return;
                }

                var cachedData = FileManager.ObjectFromFile<ServerAddressList>(_cacheFilePath);
                if (cachedData != null)
                {
                    _cachedServerAddressList = cachedData;
                    NLogHelper.LogInfo("屏老板：从缓存文件 BindServerNode.json 加载服务节点列表成功");
                }
                else
                {
                    NLogHelper.LogInfo($"屏老板：反序列化结果为空: {_cacheFilePath}");
                }
            }
            catch (Exception ex)
            {
                // On any read or parse failure the in-memory list stays null, and callers fall
                // back to database entries only.
                NLogHelper.LogError("屏老板：读取服务节点缓存文件失败: " + _cacheFilePath, ex);
            }
        }

        /// <summary>
        /// 获取当前语言下的服务器列表
        /// </summary>
        /// <returns></returns>
        public List<ServerAddress> GetServerListForCurrentLanguage()
        {
            // Null when neither the file nor a fetch has filled the cache; every caller checks for
            // null before copying.
            if (_cachedServerAddressList == null) return null;
            return GetServerListForCurrentLanguage(_cachedServerAddressList);
        }

        /// <summary>
        /// 获取当前语言下的服务器列表
        /// </summary>
        /// <param name="cloudServerList">服务器列表</param>
        /// <returns></returns>
        private List<ServerAddress> GetServerListForCurrentLanguage(ServerAddressList cloudServerList)
        {
            // Japanese, Spanish, French and Korean fall back to the English list when their own
            // list is null. ZH has no fallback, so a null Chinese list is returned as null.
            var addressListMap = new Dictionary<string, List<ServerAddress>>
            {
                ["ZH"] = cloudServerList.CnAddressList,
                ["JP"] = cloudServerList.JPAddressList ?? cloudServerList.EnAddressList,
                ["ES"] = cloudServerList.ESAddressList ?? cloudServerList.EnAddressList,
                ["FR"] = cloudServerList.FRAddressList ?? cloudServerList.EnAddressList,
                ["KR"] = cloudServerList.KRAddressList ?? cloudServerList.EnAddressList,
            };

            // Example: a language not among ZH, JP, ES, FR and KR gets EnAddressList; JP with a
            // null JPAddressList also gets EnAddressList. The list returned is the cached instance
            // itself, which is why callers copy it before appending.
            if (!addressListMap.TryGetValue(CommonAppConfig.AppCurrentLanguage.ToString(), out var list))
            {
                return cloudServerList.EnAddressList;
            }
            return list;
        }

        #endregion ------------------------同步最新host.json------------------------
    }
}
