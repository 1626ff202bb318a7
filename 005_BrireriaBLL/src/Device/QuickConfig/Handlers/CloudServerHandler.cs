/*
 * Copies a device's cloud-platform bindings (Calrano and Care) into a CloudServerConfigItem on
 * export, and binds a device with such an item on import. Both directions go through the
 * server-config repository that the constructor builds from one device. Export keeps only the
 * platforms that look bound. Import first checks each platform's current status and binds only the
 * ones that don't already look bound, with the Calrano step always running before the Care step.
 * Bind failures come back as per-platform SubItemImportResult entries rather than exceptions.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Brireria.Base.Log;
using Brireria.Core.Device.Control.ServerConfig;
using Brireria.Core.Device.Control.ServerConfig.Model;
using Brireria.Bll.Device.QuickConfig.Models;
using Brireria.Base.Utils.Helper;
using brireria.Core.Device;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;

namespace Brireria.Bll.Device.QuickConfig.Handlers
{
    /// <summary>
    /// 云服务器配置处理器
    /// 处理屏精灵（屏王）和屏老板两种云平台的绑定配置
    /// </summary>
    public class CloudServerHandler : IConfigHandler
    {
        #region 子配置项Key定义

        /// <summary>屏精灵绑定子配置项Key</summary>
        private const string SUB_KEY_CALRANO = "calranoBind";

        /// <summary>屏老板绑定子配置项Key</summary>
        private const string SUB_KEY_CARE = "careBind";

        #endregion

        #region 字段

        /// <summary>
        /// Every query and bind in this class goes through this repository. The helper methods call
        /// it with ?., so when it is null they get null, which callers treat as "no data" or "not
        /// bound".
        /// </summary>
        private IServerConfigRepository _serverConfigRepository;

        #endregion

        #region 构造函数

        /// <summary>
        /// The repository is tied to the device given here. Later ExportAsync/ImportAsync calls
        /// read their device argument only for AliasName, so the handler must be built for the same
        /// device it is used on.
        /// </summary>
        public CloudServerHandler(DeviceModel device)
        {
            var repositories = new DeviceControlRepositories(device);
            _serverConfigRepository = repositories.ServerConfigRepository;
        }

        #endregion

        #region IConfigHandler 实现

        /// <summary>
        /// 导出云服务器配置
        /// </summary>
        public async Task<IConfigItem> ExportAsync(DeviceModel device, string exportDirectory,
            IProgress<ConfigProgressInfo> progress, CancellationToken cancellationToken = default)
        {
            // Both platform configs start null, and export sets only the ones found bound.
            var configItem = new CloudServerConfigItem();

            try
            {
                // 1. 查询屏精灵（屏王）绑定状态和配置
                var calranoResult = await Task.Run(() => GetCalranoBindStatus());
                // A failed or empty query leaves CalranoConfig null, and import then skips this
                // platform.
                if (calranoResult != null && calranoResult.IsSuccess && calranoResult.Data != null)
                {
                    // A bound device exports the full queried model, credentials included, so
                    // import can replay the bind elsewhere.
                    if (calranoResult.Data.IsBind)
                    {
                        configItem.CalranoConfig = calranoResult.Data;
                    }
                    else if (!string.IsNullOrEmpty(calranoResult?.Data?.BaseUrl) && !string.IsNullOrEmpty(calranoResult?.Data?.UserName) && !string.IsNullOrEmpty(calranoResult?.Data?.Password))
                    {
                        // 账密信息么读出来，暂且认为已绑定
                        configItem.CalranoConfig = calranoResult.Data;
                    }
                }

                // 2. 查询屏老板绑定信息
                var careResult = await Task.Run(() => GetCareBindStatus());
                // Only the exact string "0" means unbound here. Any other BindState, including
                // null, counts as bound and is exported.
                if (careResult != null && careResult.IsSuccess && careResult.Data != null && careResult.Data.BindState != "0")
                {
                    configItem.CareConfig = careResult.Data;
                }
            }
            catch (Exception ex)
            {
                NLogHelper.LogError($"导出云服务器配置失败: {ex.Message}", ex);
                // The error is logged and rethrown, so the caller never gets a partially filled
                // item.
                throw;
            }

            return configItem;
        }

        /// <summary>
        /// 导入云服务器配置（自动执行绑定）
        /// </summary>
        public async Task<ImportResult> ImportAsync(DeviceModel device, string importDirectory,
            IConfigItem configItem, CancellationToken cancellationToken = default)
        {
            // Only a CloudServerConfigItem is accepted. Any other item type is a caller error and
            // throws instead of producing a failed result.
            var cloudConfig = configItem as CloudServerConfigItem;
            if (cloudConfig == null)
            {
                throw new ArgumentException(ResourceDictionaryManager.GetResource("QuickConfig_ErrConfigTypeMismatch"), nameof(configItem));
            }

            // The result starts as success. It gets at most one sub-item entry per platform, and
            // none for a platform whose config is null.
            var result = new ImportResult
            {
                IsSuccess = true,
                SubItemResults = new List<SubItemImportResult>()
            };

            try
            {
                // Cancellation is checked only between the two platform steps, never during a
                // bind. These checks sit outside the inner try blocks, so they reach the outer
                // OperationCanceledException handler.
                cancellationToken.ThrowIfCancellationRequested();

                // 1. 绑定屏精灵（屏王）
                try
                {
                    if (cloudConfig.CalranoConfig != null)
                    {
                        var statusResult = await Task.Run(() => GetCalranoBindStatus());
                        // && binds tighter than ||, so this reads as IsBind, or else all three of
                        // BaseUrl, UserName and Password are non-empty. It is the same test export
                        // uses, and an already-bound target is reported as success without
                        // rebinding.
                        bool isBinded = statusResult?.Data?.IsBind == true ||
                            !string.IsNullOrEmpty(statusResult?.Data?.BaseUrl)&&
                            !string.IsNullOrEmpty(statusResult?.Data?.UserName) &&
                            !string.IsNullOrEmpty(statusResult?.Data?.Password);

                        if (!isBinded)
                        {
                            // The target's alias overwrites the player name in the imported item,
                            // so each device registers under its own name. The item is changed in
                            // place.
                            cloudConfig.CalranoConfig.ServerPlayerName = device.AliasName;
                            // BindCalranoServer catches its own exceptions, so a failed bind
                            // appears as IsSuccess false in this entry and never reaches the catch
                            // below.
                            var calranoBindResult = await Task.Run(() => BindCalranoServer(cloudConfig.CalranoConfig));
                            result.SubItemResults.Add(new SubItemImportResult
                            {
                                SubKey = SUB_KEY_CALRANO,
                                DisplayName = "QuickConfig_CalranoBind",
                                IsSuccess = calranoBindResult.IsSuccess,
                                ErrorMessage = calranoBindResult.IsSuccess ? null : calranoBindResult.ErrorMessage
                            });
                        }
                        else
                        {
                            result.SubItemResults.Add(new SubItemImportResult
                            {
                                SubKey = SUB_KEY_CALRANO,
                                DisplayName = "QuickConfig_CalranoBind",
                                IsSuccess = true
                            });
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Only an exception marks the whole import as failed. The Care step below
                    // still runs after a Calrano error.
                    result.IsSuccess = false;
                    result.SubItemResults.Add(new SubItemImportResult
                    {
                        SubKey = SUB_KEY_CALRANO,
                        DisplayName = "QuickConfig_CalranoBind",
                        IsSuccess = false,
                        ErrorMessage = ex.Message
                    });
                }

                // A cancellation after the Calrano step stops the import before Care, and the
                // result collected so far is discarded because the exception propagates.
                cancellationToken.ThrowIfCancellationRequested();

                // 2. 绑定屏老板
                try
                {
                    if (cloudConfig.CareConfig != null)
                    {
                        var statusResult = await Task.Run(() => GetCareBindStatus());
                        var bindState = statusResult?.Data?.BindState;
                        // The device counts as bound only when the query succeeded with data and
                        // the state is not "0". A failed or empty query leads to a bind.
                        bool isBinded = statusResult != null && statusResult.IsSuccess && statusResult.Data != null && bindState != "0";
                        if (!isBinded)
                        {
                            // BindCareServer blocks for up to 30 seconds, which is why it runs on
                            // the thread pool.
                            var careBindResult = await Task.Run(() => BindCareServer(cloudConfig.CareConfig));
                            result.SubItemResults.Add(new SubItemImportResult
                            {
                                SubKey = SUB_KEY_CARE,
                                DisplayName = "QuickConfig_CareBind",
                                IsSuccess = careBindResult.IsSuccess,
                                ErrorMessage = careBindResult.IsSuccess ? null : careBindResult.ErrorMessage
                            });
                        }
                        else
                        {
                            result.SubItemResults.Add(new SubItemImportResult
                            {
                                SubKey = SUB_KEY_CARE,
                                DisplayName = "QuickConfig_CareBind",
                                IsSuccess = true
                            });
                        }
                    }
                }
                catch (Exception ex)
                {
                    result.IsSuccess = false;
                    result.SubItemResults.Add(new SubItemImportResult
                    {
                        SubKey = SUB_KEY_CARE,
                        DisplayName = "QuickConfig_CareBind",
                        IsSuccess = false,
                        ErrorMessage = ex.Message
                    });
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation propagates to the caller rather than being folded into a failed
                // ImportResult.
                throw;
            }
            catch (Exception ex)
            {
                // This only sees exceptions raised outside the two per-platform try blocks.
                NLogHelper.LogError($"导入云服务器配置失败: {ex.Message}", ex);
                result.IsSuccess = false;
                result.ErrorMessage = ex.Message;
            }

            return result;
        }

        /// <summary>
        /// 验证云服务器配置是否适用于目标设备
        /// </summary>
        public bool Validate(DeviceModel device, IConfigItem configItem)
        {
            // 云服务器配置可以应用到任何设备
            return true;
        }

        /// <summary>
        /// 获取子配置项定义列表
        /// </summary>
        public List<ConfigSubItemDefinition> GetSubItemDefinitions()
        {
            // These SubKey and DisplayName values match the ones ImportAsync writes into its
            // sub-item results.
            return new List<ConfigSubItemDefinition>
            {
                new ConfigSubItemDefinition { SubKey = SUB_KEY_CALRANO, DisplayName = "QuickConfig_CalranoBind" },
                new ConfigSubItemDefinition { SubKey = SUB_KEY_CARE, DisplayName = "QuickConfig_CareBind" }
            };
        }

        #endregion

        #region 私有辅助方法

        /// <summary>获取屏精灵绑定状态</summary>
        private ResultData<CalranoConfigModel> GetCalranoBindStatus()
        {
            // A null repository yields null, which both export and import treat as "not bound".
            return _serverConfigRepository?.GetBindStatus();
        }

        /// <summary>获取屏老板绑定状态</summary>
        private ResultData<CareConfigInfo> GetCareBindStatus()
        {
            return _serverConfigRepository?.GetCareBindStatus();
        }

        /// <summary>绑定屏精灵（屏王）</summary>
        private BindResult BindCalranoServer(CalranoConfigModel config)
        {
            try
            {
                // Binding needs three repository calls in order: get a token, use it to fetch
                // player identifiers, then bind with the token and a player entry.
                var tokenResult = _serverConfigRepository?.GetPlayerToken(
                    config.BaseUrl,
                    new GetPlayerInfo(config.UserName, config.Password, 2));

                // Without a non-empty token the later calls can't be made, so the method stops
                // here.
                if (tokenResult == null || !tokenResult.IsSuccess || string.IsNullOrEmpty(tokenResult.Data))
                {
                    return new BindResult { IsSuccess = false, ErrorMessage = "QuickConfig_ErrBindFailed" };
                }

                var listBindResult = _serverConfigRepository?.GetPlayerIdentifierList(
                    config.BaseUrl, tokenResult.Data, 1);

                // An empty or missing identifier list fails the bind, because the player
                // identifier is built from its first element.
                if (listBindResult?.IsSuccess != true ||
                    listBindResult?.Data?.Data?.IdentifierList == null ||
                    listBindResult.Data?.Data?.IdentifierList.Count == 0)
                {
                    return new BindResult { IsSuccess = false, ErrorMessage = "QuickConfig_ErrGetPlayerIdFailed" };
                }

                var identifierList = listBindResult.Data.Data.IdentifierList;
                var playerInfo = new PlayerInfo();
                if (identifierList?.Count > 0)
                {
                    // The identifier joins the first listed identifier and the URL-encoded player
                    // name. For example, "abc" and "Hall A" give "abc##Hall+A", since
                    // HttpUtility.UrlEncode turns a space into +.
                    var playerIdentifier = identifierList[0] + "##" + System.Web.HttpUtility.UrlEncode(config.ServerPlayerName);
                    playerInfo.PlayerIdentifier = playerIdentifier;
                    playerInfo.Identifier = playerIdentifier;
                }
                playerInfo.IsUsed = false;
                playerInfo.Name = config.ServerPlayerName;

                // One request carries the credentials, the token and a single-player list holding
                // the entry built above.
                var bindData = new MessData
                {
                    baseUrl = config.BaseUrl,
                    username = config.UserName,
                    password = config.Password,
                    data = new MessData.PlayerListData
                    {
                        token = tokenResult.Data,
                        playerList = new List<MessData.PlayerData>
                        {
                            new MessData.PlayerData
                            {
                                identifier = playerInfo.Identifier,
                                name = playerInfo.Name,
                                playerIdentifier = playerInfo.PlayerIdentifier,
                                isUsed = playerInfo.IsUsed
                            }
                        }
                    }
                };

                var bindResult = _serverConfigRepository?.BindServer(bindData);
                // A null result and an unsuccessful result both count as failure.
                if (bindResult?.IsSuccess == true)
                {
                    return new BindResult { IsSuccess = true };
                }
                return new BindResult { IsSuccess = false, ErrorMessage = "QuickConfig_ErrBindFailed" };
            }
            catch (Exception ex)
            {
                // Exceptions become a failed BindResult, so ImportAsync records them as a failed
                // sub-item without setting its overall IsSuccess to false.
                NLogHelper.LogError($"屏精灵绑定失败: {ex.Message}", ex);
                return new BindResult { IsSuccess = false, ErrorMessage = "QuickConfig_ErrBindFailed" };
            }
        }

        /// <summary>绑定屏老板（异步方式，带超时）</summary>
        private BindResult BindCareServer(CareConfigInfo config)
        {
            try
            {
                var bindRequest = new CareBindRequest
                {
                    Url = config.Url ?? string.Empty,
                    Node = config.Node ?? config.Url ?? string.Empty,
                    ICareNode = config.ICareNode ?? config.Node ?? config.Url ?? string.Empty,
                    UserName = config.UserName ?? string.Empty,
                    authPassword = config.AuthPassword ?? string.Empty,
                    PlayerName = config.PlayerName ?? string.Empty,
                    IsAsync = true
                };

                // The repository reports through a callback, and this event lets the calling
                // thread block until that callback has set bindResult.
                var resetEvent = new ManualResetEvent(false);
                BindResult? bindResult = null;

                // With no repository this call is skipped and nothing sets the event, so the
                // method returns the timeout result after the full wait.
                _serverConfigRepository?.BindCareServer(bindRequest, result =>
                {
                    if (result != null && result.IsSuccess)
                    {
                        bindResult = new BindResult { IsSuccess = true };
                    }
                    else
                    {
                        bindResult = new BindResult { IsSuccess = false, ErrorMessage = "QuickConfig_ErrBindFailed" };
                    }
                    resetEvent.Set();
                });

                // The wait lasts at most 30000 ms (30 s). If the callback hasn't run by then,
                // bindResult is still null and the timeout key is returned below.
                resetEvent.WaitOne(30000);

                // Null here means the callback never ran in time, which is reported as a timeout
                // rather than a bind failure.
                return bindResult ?? new BindResult { IsSuccess = false, ErrorMessage = "QuickConfig_ErrBindTimeout" };
            }
            catch (Exception ex)
            {
                // An exception thrown while sending the request is logged and returned as a
                // failure, like the other failure paths.
                NLogHelper.LogError($"屏老板绑定失败: {ex.Message}", ex);
                return new BindResult { IsSuccess = false, ErrorMessage = "QuickConfig_ErrBindFailed" };
            }
        }

        #endregion

        #region 内部类

        /// <summary>绑定结果内部类</summary>
        private class BindResult
        {
            public bool IsSuccess { get; set; }
            public string? ErrorMessage { get; set; }
        }

        #endregion
    }
}
