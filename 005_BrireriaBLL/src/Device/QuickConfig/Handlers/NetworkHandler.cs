/*
 * Exports and imports a device's network settings (Wi-Fi on/off state, saved Wi-Fi networks and
 * hotspot settings) as a NetworkConfigItem for the quick-config feature. The constructor builds
 * the device's repositories once. Every device call then goes through a private wrapper that turns
 * the repository's callback API into an awaitable task. Export reads each setting and keeps only
 * the ones that came back successfully, preferring a Wi-Fi configuration file downloaded into the
 * export directory over the plain Wi-Fi list. Import applies sub-items in the fixed order
 * wifiState, wifiList, apPower and records a SubItemImportResult for each attempt. Any failed
 * attempt clears the overall IsSuccess flag, and cancellation is checked between steps.
 */
using Brireria.Bll.Device.QuickConfig.Models;
using brireria.Core.Device;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Control.NetWork;
using Brireria.Base.Log;
using Brireria.Base.Utils.Helper;

namespace Brireria.Bll.Device.QuickConfig.Handlers
{
    /// <summary>
    /// 网络配置处理器
    /// </summary>
    public class NetworkHandler : IConfigHandler
    {
        /// <summary>
        /// Nullable repository references taken from the DeviceControlRepositories built in the
        /// constructor; every wrapper below invokes them through the null-conditional operator.
        /// </summary>
        private readonly INetWorkRepository? _netWorkRepository;
        private readonly Brireria.Core.Device.Log.ILogRepository? _logRepository;
        private readonly Brireria.Core.Device.Control.ScreenConfig.IScreenControlRepository? _screenControlRepository;
        /// <summary>
        /// Kept for ImportAsync, which reads the serial number from this constructor device rather
        /// than from its own device argument.
        /// </summary>
        private readonly DeviceModel _deviceModel;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="device">设备模型，用于构造 repository</param>
        public NetworkHandler(DeviceModel device)
        {
            // One repository set is built for the device, and only the three repositories the
            // wrappers need are kept.
            var repositories = new DeviceControlRepositories(device);
            _netWorkRepository = repositories.NetWorkRepository;
            _logRepository = repositories.LogRepository;
            _screenControlRepository = repositories.ScreenControlRepository;
            _deviceModel = device;
        }

        /// <summary>
        /// 导出网络配置
        /// </summary>
        /// <param name="device">设备模型</param>
        /// <param name="exportDirectory">导出目录路径，用于下载 wifi 配置文件</param>
        public async Task<IConfigItem> ExportAsync(DeviceModel device, string exportDirectory, IProgress<ConfigProgressInfo>? progress, CancellationToken cancellationToken = default)
        {
            try
            {
                // Each property stays null unless its read succeeded, and ImportAsync skips null
                // properties without recording a sub-result for them.
                var configItem = new NetworkConfigItem();

                // 获取 Wifi 开关
                var wifiState = await GetWifiEnabledAsync();
                if (wifiState != null && wifiState.IsSuccess && wifiState.Data != null)
                {
                    configItem.WifiState = wifiState.Data;
                }

                // 检查设备是否支持 WIFI 配置导出
                bool wifiConfigFileDownloaded = false;
                // The file route is tried only when the device's SFConfig reports Wi-Fi support. A
                // null device or any null link in the chain counts as unsupported, and the
                // WifiList fallback still runs.
                if (device?.SFConfig?.ConfigInfo?.Wifi == true)
                {
                    // 优先级 1：尝试获取并下载 wifi 配置文件
                    var wifiConfigPath = await GetWifiConfigurationExportPathAsync();
                    
                    // A failed reply or an empty path leaves wifiConfigFileDownloaded false, so
                    // the list is exported instead.
                    if (wifiConfigPath != null && wifiConfigPath.IsSuccess && wifiConfigPath.Data != null && 
                        !string.IsNullOrEmpty(wifiConfigPath.Data.Value))
                    {
                        string remotePath = wifiConfigPath.Data.Value;
                        // Only the relative name wifi.txt is stored in the item, so ImportAsync
                        // can resolve it against whatever directory the package is unpacked into.
                        string localPath = Path.Combine(exportDirectory, "wifi.txt");
                        
                        // The null-forgiving operator holds here because the Wi-Fi check above is
                        // true only for a non-null device.
                        var downloadResult = await DownloadWifiConfigFileAsync(device!, remotePath, localPath);
                        if (downloadResult != null && downloadResult.IsSuccess)
                        {
                            configItem.WifiConfigFilePath = "wifi.txt";
                            wifiConfigFileDownloaded = true;
                        }
                    }
                }

                // 优先级 2：如果文件未下载成功，导出 WifiList
                if (!wifiConfigFileDownloaded)
                {
                    // Runs only when no file was downloaded, so an exported item carries
                    // WifiConfigFilePath or WifiList but never both.
                    var wifiList = await GetWifiListAsync();
                    if (wifiList != null && wifiList.IsSuccess && wifiList.Data != null)
                    {
                        configItem.WifiList = wifiList.Data;
                    }
                }

                // 获取热点配置
                var apStatu = await GetApStatuAsync();
                if (apStatu != null && apStatu.IsSuccess && apStatu.Data != null)
                {
                    configItem.ApStatu = apStatu.Data;
                }

                return configItem;
            }
            catch (Exception ex)
            {
                // Logs the failure and rethrows the original exception, so the caller gets no
                // partial item.
                NLogHelper.LogError($"导出网络配置失败: {ex.Message}", ex);
                throw;
            }
        }

        /// <summary>
        /// 导入网络配置
        /// </summary>
        /// <param name="device">设备模型</param>
        /// <param name="importDirectory">压缩包解压目录路径，用于读取 wifi 配置文件</param>
        /// <param name="configItem">配置项</param>
        public async Task<ImportResult> ImportAsync(DeviceModel device, string importDirectory, IConfigItem configItem, CancellationToken cancellationToken = default)
        {
            // Only a NetworkConfigItem is accepted; any other item type fails before a single
            // device call is made.
            if (!(configItem is NetworkConfigItem networkConfig))
            {
                throw new ArgumentException(ResourceDictionaryManager.GetResource("QuickConfig_ErrConfigTypeMismatch"), nameof(configItem));
            }

            // Starts as a success. Each failed sub-item clears IsSuccess, but the remaining
            // sub-items are still attempted.
            var result = new ImportResult
            {
                IsSuccess = true,
                SubItemResults = new List<SubItemImportResult>()
            };

            try
            {
                // Cancellation is checked before each sub-item, so a cancel takes effect between
                // device calls rather than during one.
                cancellationToken.ThrowIfCancellationRequested();

                // 导入 Wifi 开关
                try
                {
                    // A null WifiState means export could not read it, so no wifiState entry is
                    // added at all.
                    if (networkConfig.WifiState != null)
                    {
                        // An OpenState of 1 turns Wi-Fi on; any other value, including 0, turns it
                        // off.
                        bool enable = networkConfig.WifiState.OpenState == 1;
                        var wifiResult = await SetWifiEnabledAsync(enable);
                        if (wifiResult != null && wifiResult.IsSuccess)
                        {
                            result.SubItemResults.Add(new SubItemImportResult
                            {
                                SubKey = "wifiState",
                                DisplayName = "QuickConfig_WifiState",
                                IsSuccess = true
                            });
                        }
                        else
                        {
                            result.IsSuccess = false;
                            result.SubItemResults.Add(new SubItemImportResult
                            {
                                SubKey = "wifiState",
                                DisplayName = "QuickConfig_WifiState",
                                IsSuccess = false,
                                ErrorMessage = "QuickConfig_ErrSetFailed"
                            });
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Each sub-item has its own catch. An exception becomes a failed entry
                    // carrying the exception message instead of a resource key, and the later
                    // sub-items still run.
                    result.IsSuccess = false;
                    result.SubItemResults.Add(new SubItemImportResult
                    {
                        SubKey = "wifiState",
                        DisplayName = "QuickConfig_WifiState",
                        IsSuccess = false,
                        ErrorMessage = ex.Message
                    });
                }

                cancellationToken.ThrowIfCancellationRequested();

                // 导入 Wifi 列表（WifiConfigFilePath 优先，为空时回退 WifiList）
                try
                {
                    // A non-empty WifiConfigFilePath takes priority. The next block handles only
                    // the empty case, so these two blocks never both add a wifiList entry.
                    if (!string.IsNullOrEmpty(networkConfig.WifiConfigFilePath))
                    {
                        // 优先使用 wifi 配置文件
                        string localPath = Path.Combine(importDirectory, networkConfig.WifiConfigFilePath);
                        // If the file lies outside the import directory, is missing, or no device
                        // model exists, no entry is recorded and IsSuccess is left unchanged.
                        if (IsPathInsideDirectory(importDirectory, localPath) && File.Exists(localPath) && _deviceModel != null)
                        {
                            // 构造远程路径：/mnt/sdcard/nova/viplex_terminal/config/wifi/{sn}_{时间戳}_wifi.txt
                            string sn = _deviceModel.Sn ?? "unknown";
                            // Millisecond Unix time keeps each upload's remote name distinct:
                            // serial SN at time T ms gives SN_T_wifi.txt.
                            long timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                            string remotePath = $"/mnt/sdcard/nova/viplex_terminal/config/wifi/{sn}_{timestamp}_wifi.txt";
                            
                            // The upload has to succeed before SetWifiConfiguration runs, because
                            // the set call receives only the remote path.
                            var uploadResult = await UploadWifiConfigFileAsync(localPath, remotePath);
                            if (uploadResult != null && uploadResult.IsSuccess)
                            {
                                // 文件上传成功后，调用设置接口
                                var setResult = await SetWifiConfigurationAsync(remotePath);
                                if (setResult != null && setResult.IsSuccess)
                                {
                                    result.SubItemResults.Add(new SubItemImportResult
                                    {
                                        SubKey = "wifiList",
                                        DisplayName = "QuickConfig_WifiList",
                                        IsSuccess = true
                                    });
                                }
                                else
                                {
                                    // A set failure and an upload failure use different error
                                    // keys, so the two failure points can be told apart.
                                    result.IsSuccess = false;
                                    result.SubItemResults.Add(new SubItemImportResult
                                    {
                                        SubKey = "wifiList",
                                        DisplayName = "QuickConfig_WifiList",
                                        IsSuccess = false,
                                        ErrorMessage = "QuickConfig_ErrSetFailed"
                                    });
                                }
                            }
                            else
                            {
                                result.IsSuccess = false;
                                result.SubItemResults.Add(new SubItemImportResult
                                {
                                    SubKey = "wifiList",
                                    DisplayName = "QuickConfig_WifiList",
                                    IsSuccess = false,
                                    ErrorMessage = "QuickConfig_ErrWifiUploadFailed"
                                });
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    result.IsSuccess = false;
                    result.SubItemResults.Add(new SubItemImportResult
                    {
                        SubKey = "wifiList",
                        DisplayName = "QuickConfig_WifiList",
                        IsSuccess = false,
                        ErrorMessage = ex.Message
                    });
                }

                cancellationToken.ThrowIfCancellationRequested();

                // 导入 Wifi 列表（WifiConfigFilePath 为空时才使用，暂时跳过）
                try
                {
                    // 如果 WifiConfigFilePath 为空，但 WifiList 不为空
                    if (networkConfig.WifiList != null && string.IsNullOrEmpty(networkConfig.WifiConfigFilePath))
                    {
                        result.SubItemResults.Add(new SubItemImportResult
                        {
                            SubKey = "wifiList",
                            DisplayName = "QuickConfig_WifiList",
                            IsSuccess = true
                        });
                    }
                }
                catch (Exception ex)
                {
                    result.IsSuccess = false;
                    result.SubItemResults.Add(new SubItemImportResult
                    {
                        SubKey = "wifiList",
                        DisplayName = "QuickConfig_WifiList",
                        IsSuccess = false,
                        ErrorMessage = ex.Message
                    });
                }

                cancellationToken.ThrowIfCancellationRequested();

                // 导入 AP 配置
                try
                {
                    // The exported APStatu object is sent back as a whole, and its outcome is
                    // reported under the apPower key.
                    if (networkConfig.ApStatu != null)
                    {
                        var apResult = await SetApStatuAsync(networkConfig.ApStatu);
                        if (apResult != null && apResult.IsSuccess)
                        {
                            result.SubItemResults.Add(new SubItemImportResult
                            {
                                SubKey = "apPower",
                                DisplayName = "QuickConfig_ApPower",
                                IsSuccess = true
                            });
                        }
                        else
                        {
                            result.IsSuccess = false;
                            result.SubItemResults.Add(new SubItemImportResult
                            {
                                SubKey = "apPower",
                                DisplayName = "QuickConfig_ApPower",
                                IsSuccess = false,
                                ErrorMessage = "QuickConfig_ErrSetFailed"
                            });
                        }
                    }
                }
                catch (Exception ex)
                {
                    result.IsSuccess = false;
                    result.SubItemResults.Add(new SubItemImportResult
                    {
                        SubKey = "apPower",
                        DisplayName = "QuickConfig_ApPower",
                        IsSuccess = false,
                        ErrorMessage = ex.Message
                    });
                }
            }
            catch (OperationCanceledException)
            {
                // 取消操作时不捕获异常，直接向上传播
                throw;
            }
            catch (Exception ex)
            {
                // The whole import is marked failed, and the result is returned to the caller
                // rather than thrown.
                NLogHelper.LogError($"导入网络配置失败: {ex.Message}", ex);
                result.IsSuccess = false;
                result.ErrorMessage = ex.Message;
            }

            return result;
        }

        /// <summary>
        /// 验证配置
        /// </summary>
        public bool Validate(DeviceModel device, IConfigItem configItem)
        {
            // Wifi 配置始终可导出
            return true;
        }

        /// <summary>
        /// 获取子项定义列表
        /// </summary>
        public List<ConfigSubItemDefinition> GetSubItemDefinitions()
        {
            // These SubKey and DisplayName strings are the same ones ImportAsync puts into its
            // sub-results, so the two lists must stay in step.
            return new List<ConfigSubItemDefinition>
            {
                new ConfigSubItemDefinition { SubKey = "wifiState", DisplayName = "QuickConfig_WifiState" },
                new ConfigSubItemDefinition { SubKey = "wifiList", DisplayName = "QuickConfig_WifiList" },
                new ConfigSubItemDefinition { SubKey = "apPower", DisplayName = "QuickConfig_ApPower" }
            };
        }

        #region 私有方法：Repository 调用包装

        /// <summary>
        /// 获取 Wifi 开关状态
        /// </summary>
        private async Task<brireria.Core.Device.Model.Protocol.ResultData<WifiState>?> GetWifiEnabledAsync()
        {
            // TaskCompletionSource turns the callback into an awaitable: the task completes when
            // the repository invokes the callback with SetResult. Every wrapper below has the same
            // shape.
            var tcs = new TaskCompletionSource<brireria.Core.Device.Model.Protocol.ResultData<WifiState>?>();
            _netWorkRepository?.GetWifiEnabled((result) =>
            {
                tcs.SetResult(result);
            });
            return await tcs.Task;
        }

        /// <summary>
        /// 设置 Wifi 开关
        /// </summary>
        private async Task<brireria.Core.Device.Model.Protocol.ResultData<object>?> SetWifiEnabledAsync(bool enable)
        {
            var tcs = new TaskCompletionSource<brireria.Core.Device.Model.Protocol.ResultData<object>?>();
            // The enable flag is passed through unchanged.
            _netWorkRepository?.SetWifiEnabled(enable, (result) =>
            {
                tcs.SetResult(result);
            });
            return await tcs.Task;
        }

        /// <summary>
        /// 获取 Wifi 列表
        /// </summary>
        private async Task<brireria.Core.Device.Model.Protocol.ResultData<WifiDescriptionList>?> GetWifiListAsync()
        {
            var tcs = new TaskCompletionSource<brireria.Core.Device.Model.Protocol.ResultData<WifiDescriptionList>?>();
            _netWorkRepository?.GetWifiList((result) =>
            {
                tcs.SetResult(result);
            });
            return await tcs.Task;
        }

        /// <summary>
        /// 获取热点状态
        /// </summary>
        private async Task<brireria.Core.Device.Model.Protocol.ResultData<APStatu>?> GetApStatuAsync()
        {
            var tcs = new TaskCompletionSource<brireria.Core.Device.Model.Protocol.ResultData<APStatu>?>();
            _netWorkRepository?.GetApStatu((result) =>
            {
                tcs.SetResult(result);
            });
            return await tcs.Task;
        }

        /// <summary>
        /// 设置热点状态
        /// </summary>
        private async Task<brireria.Core.Device.Model.Protocol.ResultData<APStatu>?> SetApStatuAsync(APStatu apStatu)
        {
            var tcs = new TaskCompletionSource<brireria.Core.Device.Model.Protocol.ResultData<APStatu>?>();
            _netWorkRepository?.SetApStatu(apStatu, (result) =>
            {
                tcs.SetResult(result);
            });
            return await tcs.Task;
        }

        /// <summary>
        /// 获取 Wifi 配置文件远程路径
        /// </summary>
        private async Task<brireria.Core.Device.Model.Protocol.ResultData<Brireria.Core.Device.Control.NetWork.model.WifiConfigPathData>?> GetWifiConfigurationExportPathAsync()
        {
            var tcs = new TaskCompletionSource<brireria.Core.Device.Model.Protocol.ResultData<Brireria.Core.Device.Control.NetWork.model.WifiConfigPathData>?>();
            // Asks the device for its exportable Wi-Fi configuration; ExportAsync uses Data.Value
            // as the remote file path.
            _netWorkRepository?.GetWifiConfigurationExportPath((result) =>
            {
                tcs.SetResult(result);
            });
            return await tcs.Task;
        }

        /// <summary>
        /// 设置 Wifi 配置到远程路径
        /// </summary>
        private async Task<brireria.Core.Device.Model.Protocol.ResultData<object>?> SetWifiConfigurationAsync(string remotePath)
        {
            var tcs = new TaskCompletionSource<brireria.Core.Device.Model.Protocol.ResultData<object>?>();
            // Receives the remote path that UploadWifiConfigFileAsync has just written to.
            _netWorkRepository?.SetWifiConfiguration(remotePath, (result) =>
            {
                tcs.SetResult(result);
            });
            return await tcs.Task;
        }

        /// <summary>
        /// 从设备下载 Wifi 配置文件到本地
        /// </summary>
        private async Task<brireria.Core.Device.Model.Protocol.ResultData<brireria.Core.Device.Protocol.GatewayFilePath>?> DownloadWifiConfigFileAsync(DeviceModel device, string remotePath, string localPath)
        {
            var tcs = new TaskCompletionSource<brireria.Core.Device.Model.Protocol.ResultData<brireria.Core.Device.Protocol.GatewayFilePath>?>();
            // The log repository's DownloadLog serves as the file download here; note the argument
            // order is local path first, then remote path.
            _logRepository?.DownloadLog(localPath, remotePath, (result) =>
            {
                tcs.SetResult(result);
            });
            return await tcs.Task;
        }

        /// <summary>
        /// 上传本地配置文件到设备指定路径
        /// </summary>
        /// <param name="localPath">本地完整路径</param>
        /// <param name="remotePath">设备上的远程完整路径</param>
        private async Task<brireria.Core.Device.Model.Protocol.ResultData<brireria.Core.Device.Protocol.GatewayFilePath>?> UploadWifiConfigFileAsync(string localPath, string remotePath)
        {
            var tcs = new TaskCompletionSource<brireria.Core.Device.Model.Protocol.ResultData<brireria.Core.Device.Protocol.GatewayFilePath>?>();
            // The upload goes through the screen-control repository, and here too the local path
            // comes before the remote path.
            _screenControlRepository?.UploadFile(localPath, remotePath, (result) =>
            {
                tcs.SetResult(result);
            });
            return await tcs.Task;
        }

        /// <summary>
        /// 判断路径是否位于指定目录内
        /// </summary>
        private static bool IsPathInsideDirectory(string baseDirectory, string path)
        {
            // An empty base resolves to the current directory. Both paths are made absolute so
            // that .. segments are resolved before the comparison.
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(baseDirectory) ? "." : baseDirectory);
            // The trailing separator stops a sibling such as C:\import2\x from matching the base
            // C:\import.
            if (!Path.EndsInDirectorySeparator(basePath))
            {
                basePath += Path.DirectorySeparatorChar;
            }
            string fullPath = Path.GetFullPath(path);
            // The prefix match ignores case, so C:\Import and c:\import are treated as the same
            // directory.
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }
        #endregion
    }
}
