/*
 * Backs up and restores device settings through one handler per settings item, keyed by a JSON
 * key. On export, each registered handler produces an item that is serialized, AES-encrypted and
 * zipped together with a plain metadata.json and an images folder. PrepareImportItemsAsync
 * extracts a backup to list what could be imported, and ImportAllAsync extracts it again to apply
 * the chosen keys. ImportAllFromWorkspaceAsync skips extraction and applies keys from an already
 * extracted workspace with a handler map supplied by the caller. All paths share this singleton's
 * _handlers, which EnsureHandlersRegistered binds to one device, and the fixed _configItemTypes
 * map used to deserialize items.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Config;
using brireria.Core.Device.Model.Device;
using Brireria.Base.Log;
using Brireria.Base.Utils.Helper;
using Brireria.Bll.Device.QuickConfig;
using Brireria.Bll.Device.QuickConfig.Batch;
using Brireria.Bll.Device.QuickConfig.Handlers;
using Brireria.Bll.Device.QuickConfig.Models;
using Brireria.Bll.Device.QuickConfig.Utils;
using ZipHelper = Brireria.Bll.Device.QuickConfig.Utils.ZipHelper;

namespace Brireria.Bll.Device.QuickConfig
{
    /// <summary>
    /// 快捷配置服务类（单例模式）
    /// 提供配置导出和导入功能，协调所有配置处理器的调用
    /// </summary>
    public class QuickConfigService
    {
        /// <summary>
        /// Total simulated import time in demo mode; SimulateImportFromWorkspaceAsync splits it
        /// across the supported items with a floor of 100 ms per item.
        /// </summary>
        private const int DemoModeMockDelayMs = 2000;

        /// <summary>
        /// 单例实例（使用静态初始化保证线程安全）
        /// </summary>
        private static readonly QuickConfigService _instance = new QuickConfigService();

        /// <summary>
        /// 单例实例
        /// </summary>
        public static QuickConfigService Instance => _instance;

        /// <summary>
        /// 配置处理器字典（key=配置项jsonKey, value=处理器实例）
        /// </summary>
        private readonly Dictionary<string, IConfigHandler> _handlers = new Dictionary<string, IConfigHandler>();

        /// <summary>
        /// 配置项类型映射字典（key=配置项jsonKey, value=配置项类型）
        /// 用于反序列化配置文件时确定具体类型
        /// </summary>
        private readonly Dictionary<string, Type> _configItemTypes = new Dictionary<string, Type>();

        /// <summary>
        /// 配置定义管理器
        /// </summary>
        private readonly ConfigDefinitionManager _configDefinitionManager = ConfigDefinitionManager.Instance;

        /// <summary>
        /// 私有构造函数，防止外部实例化
        /// </summary>
        private QuickConfigService()
        {
            // 初始化配置项类型映射
            _configItemTypes["videoSource"] = typeof(VideoSourceConfigItem);
            // These nine keys are the set EnsureHandlersRegistered checks for completeness, and
            // the only keys the import paths can deserialize; a handler registered under any other
            // key can still export, but ImportAllAsync reports QuickConfig_ErrNoConfigType for it.
            _configItemTypes["screenState"] = typeof(ScreenStateConfigItem);
            _configItemTypes["powerManagement"] = typeof(PowerManagementConfigItem);
            _configItemTypes["timeSync"] = typeof(TimeSyncConfigItem);
            _configItemTypes["playConfig"] = typeof(PlayConfigItem);
            _configItemTypes["network"] = typeof(NetworkConfigItem);
            _configItemTypes["screenTopology"] = typeof(ScreenTopologyConfigItem);
            _configItemTypes["cloudServer"] = typeof(CloudServerConfigItem);
            _configItemTypes["peripheral"] = typeof(PeripheralConfigItem);
        }

        /// <summary>
        /// 注册配置项处理器
        /// </summary>
        /// <typeparam name="T">配置项类型</typeparam>
        /// <param name="handler">处理器实例</param>
        public void Register<T>(IConfigHandler handler) where T : IConfigItem
        {
            // The null check comes first, so a bad call never constructs a T.
            if (handler == null)
            {
                throw new ArgumentNullException(nameof(handler));
            }

            // 通过类型获取JsonKey（创建临时实例）
            var tempItem = Activator.CreateInstance<T>();
            // Activator.CreateInstance<T> needs a public parameterless constructor on T. The
            // throwaway instance exists only to read its JsonKey, so any constructor side effects
            // run on every registration.
            string jsonKey = tempItem.JsonKey;

            // A null or empty key from the item type is rejected, because it could not be matched
            // against metadata FileMappings or _configItemTypes.
            if (string.IsNullOrEmpty(jsonKey))
            {
                throw new ArgumentException("配置项的JsonKey不能为空");
            }

            // The indexer replaces an existing handler for the same key instead of throwing, so
            // registering again is how a handler is swapped.
            _handlers[jsonKey] = handler;
        }

        /// <summary>
        /// 注册配置项处理器（通过jsonKey）
        /// </summary>
        /// <param name="jsonKey">配置项的 JSON 键名</param>
        /// <param name="handler">处理器实例</param>
        public void Register(string jsonKey, IConfigHandler handler)
        {
            // An empty key is reported as ArgumentNullException as well, not ArgumentException.
            if (string.IsNullOrEmpty(jsonKey))
            {
                throw new ArgumentNullException(nameof(jsonKey));
            }

            if (handler == null)
            {
                throw new ArgumentNullException(nameof(handler));
            }

            // Same overwrite rule as the generic overload; EnsureHandlersRegistered relies on it
            // to rebind all nine handlers when the device changes.
            _handlers[jsonKey] = handler;
        }

        /// <summary>
        /// 获取处理器
        /// </summary>
        /// <param name="jsonKey">配置项 JSON 键名</param>
        /// <returns>处理器实例，如果不存在则返回 null</returns>
        public IConfigHandler GetHandler(string jsonKey)
        {
            // A null key would make Dictionary.TryGetValue throw ArgumentNullException, so null
            // and empty keys return null first.
            if (string.IsNullOrEmpty(jsonKey))
                return null;

            // On a miss, TryGetValue sets handler to null, so unknown keys return null.
            _handlers.TryGetValue(jsonKey, out var handler);
            return handler;
        }

        /// <summary>
        /// Device instance that the current handlers were built for. It is compared by reference,
        /// so a second DeviceModel object for the same Sn still causes a rebuild.
        /// </summary>
        private DeviceModel _handlersDevice;

        /// <summary>
        /// 确保处理器已注册（如果未注册则自动注册）
        /// </summary>
        /// <param name="device">设备对象</param>
        public void EnsureHandlersRegistered(DeviceModel device)
        {
            // A null device registers nothing and leaves the existing handlers, and whatever
            // device they were bound to, untouched.
            if (device == null)
            {
                return;
            }

            // 检查是否所有处理器都已注册
            var allKeys = _configItemTypes.Keys;
            // Handlers are bound to one device; they are registered again for another device.
            var allRegistered = allKeys.All(key => _handlers.ContainsKey(key));

            // Both conditions are needed. Example: handlers built for device A, then a call with
            // device B: all nine keys are present, but ReferenceEquals fails, so every handler is
            // rebuilt for B.
            if (allRegistered && ReferenceEquals(_handlersDevice, device))
            {
                return; // 所有处理器都已注册，无需再次注册
            }

            // 自动注册所有处理器
            _handlersDevice = device;
            // Each handler receives the device at construction, which makes the handler set per
            // device. Keys added through Register under other names are not removed here and stay
            // bound to the device they were created with.
            Register("videoSource", new VideoSourceHandler(device));
            Register("screenState", new ScreenStateHandler(device));
            Register("timeSync", new TimeSyncHandler(device));
            Register("playConfig", new PlayConfigHandler(device));
            Register("network", new NetworkHandler(device));
            Register("cloudServer", new CloudServerHandler(device));
            Register("peripheral", new PeripheralHandler(device));
            Register("powerManagement", new PowerManagementHandler(device));
            Register("screenTopology", new ScreenTopologyHandler(device));
        }

        /// <summary>
        /// 导出所有配置项（生成zip文件）
        /// </summary>
        /// <param name="device">设备对象</param>
        /// <param name="progress">进度回调</param>
        /// <param name="cancellationToken">取消令牌</param>
        /// <returns>带有 .vnnoxbackup 扩展名的 zip 文件路径</returns>
        public async Task<string> ExportAllAsync(
            DeviceModel device,
            IProgress<ConfigProgressInfo> progress = null,
            CancellationToken cancellationToken = default)
        {
            // A device is required because its Sn, ProductName, ModelId and Version fill the
            // metadata, and every handler exports from it.
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            // A fresh GUID folder per call keeps concurrent exports apart. The zip is written
            // inside this folder and its path is returned, so on success the folder is left in
            // place for the caller.
            string tempDir = Path.Combine(Path.GetTempPath(), "QuickConfig", Guid.NewGuid().ToString());
            string imagesDir = Path.Combine(tempDir, "images");
            Directory.CreateDirectory(tempDir);
            // The images folder is created up front and passed to every handler, so handlers can
            // place image files there for ZipHelper to pack next to the JSON entries.
            Directory.CreateDirectory(imagesDir);

            try
            {
                // 创建元数据
                var metadata = new ConfigMetadata
                {
                    DeviceSn = device.Sn ?? string.Empty,
                    DeviceModel = device.ProductName ?? string.Empty,
                    ModelId = device.ModelId,
                    DeviceVersion = device.Version?.SystemVersion ?? string.Empty,
                    ExportTime = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"),
                    ConfigVersion = "1.0"
                };

                // Maps each zip entry name to its text content: one encrypted JSON per exported
                // item, plus metadata.json added after the loop.
                var files = new Dictionary<string, string>();
                int currentIndex = 0;
                // The denominator is the number of registered handlers, including ones that later
                // skip or fail. With nine handlers and two skipped, progress still runs 1..9 while
                // only seven item files are written.
                int totalCount = _handlers.Count;

                // 遍历所有已注册的处理器
                foreach (var kvp in _handlers)
                {
                    // Checked before each item. A cancellation raised inside a handler's
                    // ExportAsync is caught by the per-item catch below and logged, and only stops
                    // the export here at the next item.
                    cancellationToken.ThrowIfCancellationRequested();

                    var jsonKey = kvp.Key;
                    var handler = kvp.Value;

                    // The index is incremented before reporting, so progress is 1-based and names
                    // the item about to be exported.
                    currentIndex++;

                    // 报告进度
                    progress?.Report(new ConfigProgressInfo
                    {
                        CurrentIndex = currentIndex,
                        TotalCount = totalCount,
                        CurrentItemName = _configDefinitionManager.GetItemDefinition(jsonKey)?.DisplayName ?? jsonKey
                    });

                    // Per-item isolation: a failing handler is logged and left out of
                    // FileMappings, and the remaining items are still exported.
                    try
                    {
                        // 调用处理器的导出方法
                        IConfigItem configItem = await handler.ExportAsync(device, imagesDir, progress, cancellationToken);

                        // 只有当配置项不为null且可以导出时才添加到导出文件中
                        if (configItem != null && configItem.CanExport(device))
                        {
                            // 序列化为JSON
                            string json = iJsonConvert.SerializeObject(configItem, 1);

                            // 生成文件名
                            string fileName = $"{jsonKey}.json";

                            // AES 加密
                            string encryptedJson = AesEncryptionHelper.EncryptJsonFile(json);

                            // 添加到文件列表
                            files[fileName] = encryptedJson;

                            // 记录到元数据
                            metadata.FileMappings[jsonKey] = fileName;
                            // FileMappings lists exactly the items written to the zip.
                            // PrepareImportItemsAsync iterates it, and both import paths look keys
                            // up in it, so an item missing here is either not offered or reported
                            // as QuickConfig_ErrNoConfigItem.
                            metadata.FileVersions[jsonKey] = "1.0";
                        }
                        // 如果配置项为null或不能导出，则跳过（不导出任何情况）
                    }
                    catch (Exception ex)
                    {
                        // Only the message and exception are logged; the item is silently dropped
                        // from the backup.
                        NLogHelper.LogError($"导出配置项 {jsonKey} 失败: {ex.Message}", ex);
                        // 继续处理其他配置项
                    }
                }

                // 添加元数据文件
                string metadataJson = iJsonConvert.SerializeObject(metadata, 1);
                // metadata.json stays unencrypted and is serialized after the loop, so it reflects
                // only the items that succeeded. Both import paths read it with plain
                // File.ReadAllText before any decryption.
                files["metadata.json"] = metadataJson;

                // 创建zip文件（文件名带时间戳，避免重复）
                // 格式：屏幕名称Quickconfig20260203232656.vnnoxbackup
                string fileNamePrefix = device.AliasName ?? device.Sn ?? "屏幕";
                // Each character that is invalid in a file name is replaced with '_'; on Windows,
                // "Hall A/B:1" becomes "Hall A_B_1". Only null falls through the ?? chain, so an
                // empty AliasName stays empty and the name starts with "Quickconfig".
                fileNamePrefix = string.Concat(fileNamePrefix.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));
                // Local time to the second as 14 digits. Two exports of one device within the same
                // second get the same file name, but they land in different GUID folders.
                string timestamp = DateTime.Now.ToString("yyyyMMddHHmmss");
                string zipFileName = $"{fileNamePrefix}Quickconfig{timestamp}.vnnoxbackup";
                string zipPath = Path.Combine(tempDir, zipFileName);
                // The zip is created inside tempDir itself, next to the images folder it packs.
                ZipHelper.CreateZipFile(zipPath, files, imagesDir);

                // The returned path lies inside tempDir, so deleting that folder would delete the
                // backup.
                return zipPath;
            }
            catch (OperationCanceledException)
            {
                // 清理临时目录
                if (Directory.Exists(tempDir))
                {
                    // On cancellation the whole folder, including images and any partial zip, is
                    // removed. The exception is rethrown as is, so callers see a cancellation
                    // rather than a logged error.
                    Directory.Delete(tempDir, true);
                }
                throw;
            }
            catch (Exception ex)
            {
                // 清理临时目录
                if (Directory.Exists(tempDir))
                {
                    Directory.Delete(tempDir, true);
                }
                // Any other failure gets the same cleanup, is logged, and is rethrown unchanged.
                NLogHelper.LogError($"导出配置失败: {ex.Message}", ex);
                throw;
            }
        }

        /// <summary>
        /// 非破坏性预解析指定的快捷配置备份文件（.zip 或 .vnnoxbackup）
        /// 
        /// 功能：解压文件并从 metadata.json 读取元数据，填充 <see cref="ImportableItem"/> 集合，
        /// 但不会写入任何本地缓存或修改现有数据（既不调用 SaveToCache() 也不触发更新事件）。
        /// 
        /// 注意：传入的 <paramref name="device"/> 仅用于设备兼容性检查（传 null 则跳过）。
        /// </summary>
        /// <param name="filePath">配置文件路径</param>
        /// <param name="device">设备对象（用于兼容性检查）</param>
        /// <param name="progress">进度回调（可选）</param>
        /// <param name="cancellationToken">取消令牌（可选）</param>
        /// <param name="applyDeviceCapabilityFilter">是否按当前设备能力过滤配置项（手动快捷配置为 true；批量快捷配置传 false）</param>
        /// <returns>可导入的配置项列表（不含 UI 状态变化）</returns>
        /// <exception cref="ArgumentNullException">文件路径为空</exception>
        /// <exception cref="FileNotFoundException">文件不存在</exception>
        /// <exception cref="Exception">文件无效或缺少 metadata.json</exception>
        public async Task<List<ImportableItem>> PrepareImportItemsAsync(
            string filePath,
            DeviceModel device,
            IProgress<ConfigProgressInfo> progress = null,
            CancellationToken cancellationToken = default,
            bool applyDeviceCapabilityFilter = true)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                // An empty path is reported as ArgumentNullException, the same as null.
                throw new ArgumentNullException(nameof(filePath));
            }

            if (!File.Exists(filePath))
            {
                // The missing path is logged before throwing, so the warning also appears in the
                // log.
                NLogHelper.LogWarn($"配置文件不存在: {filePath}", "PrepareImportItemsAsync");
                throw new FileNotFoundException($"配置文件不存在: {filePath}");
            }

            // A device is needed only when capability filtering is on; batch callers pass false
            // and may pass null.
            if (applyDeviceCapabilityFilter && device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            // The zip is validated before any temp folder exists, so a corrupt file leaves nothing
            // behind on disk.
            if (!ZipHelper.ValidateZipFile(filePath))
            {
                throw new Exception(ResourceDictionaryManager.GetResource("QuickConfig_ErrFileCorrupted"));
            }

            // A separate GUID folder per call; the finally block below deletes it on every exit.
            string tempDir = Path.Combine(Path.GetTempPath(), "QuickConfig", Guid.NewGuid().ToString());
            Directory.CreateDirectory(tempDir);

            try
            {
                // Entries are extracted relative to tempDir, and metadata.json is expected at its
                // root.
                ZipHelper.ExtractZipFile(filePath, tempDir);

                string metadataPath = Path.Combine(tempDir, "metadata.json");
                // The diagnostics below run only on this error path, to record what the archive
                // actually contained before the user-facing error is thrown.
                if (!File.Exists(metadataPath))
                {
                    try
                    {
                        var topLevelFiles = new List<string>();
                        foreach (var f in Directory.GetFiles(tempDir))
                        {
                            topLevelFiles.Add(Path.GetFileName(f));
                            // At most 30 names are kept, to bound the size of the log line.
                            if (topLevelFiles.Count >= 30)
                            {
                                break;
                            }
                        }

                        var zipMatches = new List<string>();
                        int zipMatchCount = 0;
                        foreach (var e in ZipHelper.GetFileListFromZip(filePath))
                        {
                            // A case-insensitive substring match also catches entries such as a
                            // nested "x/metadata.json" or different casing, which explains why no
                            // root-level file was extracted.
                            if (e.IndexOf("metadata.json", StringComparison.OrdinalIgnoreCase) >= 0)
                            {
                                zipMatches.Add(e);
                                zipMatchCount++;
                                if (zipMatchCount >= 30)
                                {
                                    break;
                                }
                            }
                        }

                        NLogHelper.LogWarn($"QuickConfig metadata.json missing (PrepareImportItemsAsync). filePath={filePath}, tempDir={tempDir}, metadataPath={metadataPath}, topLevelFiles=[{string.Join(",", topLevelFiles)}], zipMatches=[{string.Join(",", zipMatches)}]", "PrepareImportItemsAsync");
                    }
                    catch (Exception ex)
                    {
                        // A failure while collecting context is itself only logged, so the user
                        // still gets the missing-metadata error below.
                        NLogHelper.LogWarn($"QuickConfig metadata.json missing (PrepareImportItemsAsync) but failed to log context: {ex.Message}. filePath={filePath}, tempDir={tempDir}, metadataPath={metadataPath}", "PrepareImportItemsAsync");
                    }
                    // The message comes from the resource dictionary, so it is localized text
                    // rather than a fixed string.
                    throw new Exception(ResourceDictionaryManager.GetResource("QuickConfig_ErrMissingMetadata"));
                }

                string metadataJson = File.ReadAllText(metadataPath, Encoding.UTF8);
                // A JSON literal null, or anything the deserializer turns into null, is reported
                // as a parse failure below.
                var rawMetadata = iJsonConvert.DeserializeObject<ConfigMetadata>(metadataJson);
                if (rawMetadata == null)
                {
                    throw new Exception(ResourceDictionaryManager.GetResource("QuickConfig_ErrMetadataParseFailed"));
                }

                if (applyDeviceCapabilityFilter && device != null)
                {
                    // The model check applies only when both sides are non-empty. A mismatch with
                    // ProductName is forgiven when the backup model equals Version.ProductName.
                    // Example: backup "A", ProductName "A-2", Version.ProductName "A" passes; if
                    // Version is null, "A" != null and the import is rejected.
                    if (!string.IsNullOrEmpty(rawMetadata.DeviceModel)
                        && !string.IsNullOrEmpty(device.ProductName)
                        && rawMetadata.DeviceModel != device.ProductName)
                    {
                        if (rawMetadata.DeviceModel != device.Version?.ProductName)
                        {
                            throw new Exception(ResourceDictionaryManager.GetResource("QuickConfig_ErrDeviceModelMismatch"));
                        }
                    }

                    // The firmware check happens only in this preview; ImportAllAsync checks the
                    // model but not the firmware, and the workspace path checks neither.
                    if (!QuickConfigVersionHelper.IsDeviceFirmwareCompatible(device, rawMetadata.DeviceVersion))
                    {
                        throw new Exception(ResourceDictionaryManager.GetResource("QuickConfig_ErrFirmwareTooLow"));
                    }
                }

                var importableItems = new List<ImportableItem>();
                // The loop walks the items recorded in the backup, not the registered handlers, so
                // a handler with nothing in the file never appears.
                foreach (var fileMapping in rawMetadata.FileMappings)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    string jsonKey = fileMapping.Key;
                    string fileName = fileMapping.Value;

                    // A mapping that resolves outside tempDir yields null and is skipped just like
                    // a missing file.
                    string filePath_config = GetPathInsideDirectory(tempDir, fileName);
                    if (filePath_config == null || !File.Exists(filePath_config))
                    {
                        continue;
                    }

                    try
                    {
                        string encryptedJson = File.ReadAllText(filePath_config, Encoding.UTF8);
                        // Decryption happens before the handler lookup, so a decryption failure
                        // for an unknown key still reaches the catch below and is logged as an
                        // error.
                        string json = AesEncryptionHelper.DecryptJsonFile(encryptedJson);

                        // If _handlers is empty, for example because EnsureHandlersRegistered
                        // never ran, every entry is skipped and an empty list is returned.
                        if (!_handlers.TryGetValue(jsonKey, out IConfigHandler handler))
                        {
                            continue;
                        }

                        IConfigItem configItem = null;
                        // A deserialization failure is only logged. configItem then stays null,
                        // and the item can still be listed, because configItem is used only as an
                        // argument further down.
                        if (_configItemTypes.TryGetValue(jsonKey, out Type configType))
                        {
                            try
                            {
                                configItem = iJsonConvert.DeserializeObject(json, configType) as IConfigItem;
                            }
                            catch (Exception ex)
                            {
                                NLogHelper.LogWarn($"反序列化配置项 {jsonKey} 失败: {ex.Message}", "PrepareImportItemsAsync");
                            }
                        }

                        var definition = _configDefinitionManager.GetItemDefinition(jsonKey);

                        // Sub-item definitions come from the handler, not from the file, so the
                        // offered sub-items reflect what the handler knows about.
                        var subDefinitions = handler.GetSubItemDefinitions();
                        var importableSubItems = new List<ImportableSubItem>();
                        foreach (var subDef in subDefinitions)
                        {
                            // With filtering on, sub-items the device cannot support are dropped
                            // entirely rather than shown as disabled.
                            if (applyDeviceCapabilityFilter && !_configDefinitionManager.IsSubItemSupported(jsonKey, subDef.SubKey, device))
                            {
                                continue;
                            }

                            if (!HasSubItemValidData(jsonKey, subDef.SubKey, configItem))
                            {
                                continue;
                            }

                            // Each kept sub-item starts selected and marked supported; the UI
                            // later changes IsSelected.
                            var importableSubItem = new ImportableSubItem
                            {
                                SubKey = subDef.SubKey,
                                DisplayName = subDef.DisplayName,
                                IsSelected = true,
                                IsSupported = true,
                                UnsupportedReason = null
                            };

                            importableSubItems.Add(importableSubItem);
                        }

                        // The item-level support check runs after the sub-item list is built, and
                        // an unsupported item is dropped even if some of its sub-items passed.
                        if (applyDeviceCapabilityFilter && !_configDefinitionManager.IsItemSupported(jsonKey, device))
                        {
                            continue;
                        }

                        // The description joins the sub-item names with a full-width semicolon;
                        // sub-items "A" and "B" give "A；B".
                        string description = string.Join("；", importableSubItems.Select(s => s.DisplayName));
                        // Every kept sub-item has IsSupported set to true, so this in effect drops
                        // items whose sub-item list ended up empty.
                        if (!importableSubItems.Any(s => s.IsSupported))
                        {
                            continue;
                        }

                        // Count + 1 gives 1-based indexes that stay contiguous over the kept
                        // items; the third kept item gets 3 even if earlier file entries were
                        // skipped.
                        var importableItem = new ImportableItem
                        {
                            Index = importableItems.Count + 1,
                            JsonKey = jsonKey,
                            DisplayName = definition?.DisplayName ?? jsonKey,
                            Description = description,
                            SubItems = importableSubItems,
                            IsSelected = true,
                            IsSupported = true,
                            UnsupportedReason = null
                        };

                        importableItems.Add(importableItem);
                    }
                    catch (Exception ex)
                    {
                        // Any failure for one item, such as decryption or reading the definitions,
                        // is logged, and only that item is omitted.
                        NLogHelper.LogError($"解析配置项 {jsonKey} 失败: {ex.Message}", ex);
                    }
                }

                return importableItems;
            }
            finally
            {
                // The extracted files never outlive this call, so a later import has to extract
                // the backup again.
                if (Directory.Exists(tempDir))
                {
                    Directory.Delete(tempDir, true);
                }
            }
        }

        /// <summary>
        /// 导入配置（从 zip 文件）
        /// 
        /// 使用场景：传入文件路径（.zip 或 .vnnoxbackup 后缀）
        /// 
        /// 内部流程：
        /// 1. 验证并解压 zip 文件到临时目录
        /// 2. 读取 metadata.json 元数据
        /// 3. 验证设备型号兼容性
        /// 4. 遍历所有要导入的配置项，按顺序执行专项流程
        /// </summary>
        /// <param name="device">设备对象</param>
        /// <param name="filePath">配置文件路径</param>
        /// <param name="selectedJsonKeys">要导入的配置项 jsonKey 列表</param>
        /// <param name="progress">进度回调</param>
        /// <param name="cancellationToken">取消令牌</param>
        /// <returns>每个配置项的导入结果列表</returns>
        /// <exception cref="ArgumentNullException">设备或文件路径为空</exception>
        /// <exception cref="ArgumentException">未选择任何配置项</exception>
        /// <exception cref="Exception">文件无效、设备不兼容或导入失败</exception>
        public async Task<List<ImportResult>> ImportAllAsync(
            DeviceModel device,
            string filePath,
            List<string> selectedJsonKeys,
            IProgress<ConfigProgressInfo> progress = null,
            Action<int, int, ImportResult> itemCompletedCallback = null,
            CancellationToken cancellationToken = default)
        {
            if (device == null)
            {
                // The device is always required here, because the model check and every handler
                // use it.
                throw new ArgumentNullException(nameof(device));
            }

            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentNullException(nameof(filePath));
            }

            // Both a null list and an empty list are rejected; the warning is logged before the
            // throw.
            if (selectedJsonKeys == null || selectedJsonKeys.Count == 0)
            {
                NLogHelper.LogWarn($"导入配置时未选择任何配置项", "ImportAllAsync");
                throw new ArgumentException($"至少需要选择一个配置项", nameof(selectedJsonKeys));
            }

            // Validation happens before the temp folder exists, so a bad file leaves nothing on
            // disk.
            if (!ZipHelper.ValidateZipFile(filePath))
            {
                throw new Exception(ResourceDictionaryManager.GetResource("QuickConfig_ErrFileCorrupted"));
            }

            // A new extraction folder is used, because PrepareImportItemsAsync has already deleted
            // its own.
            string tempDir = Path.Combine(Path.GetTempPath(), "QuickConfig", Guid.NewGuid().ToString());
            Directory.CreateDirectory(tempDir);

            try
            {
                ZipHelper.ExtractZipFile(filePath, tempDir);

                string metadataPath = Path.Combine(tempDir, "metadata.json");
                // The same missing-metadata diagnostics as in PrepareImportItemsAsync: up to 30
                // root file names and up to 30 matching zip entries.
                if (!File.Exists(metadataPath))
                {
                    try
                    {
                        var topLevelFiles = new List<string>();
                        foreach (var f in Directory.GetFiles(tempDir))
                        {
                            topLevelFiles.Add(Path.GetFileName(f));
                            if (topLevelFiles.Count >= 30)
                            {
                                break;
                            }
                        }

                        var zipMatches = new List<string>();
                        int zipMatchCount = 0;
                        foreach (var e in ZipHelper.GetFileListFromZip(filePath))
                        {
                            if (e.IndexOf("metadata.json", StringComparison.OrdinalIgnoreCase) >= 0)
                            {
                                zipMatches.Add(e);
                                zipMatchCount++;
                                if (zipMatchCount >= 30)
                                {
                                    break;
                                }
                            }
                        }

                        NLogHelper.LogWarn($"QuickConfig metadata.json missing (ImportAllAsync). filePath={filePath}, tempDir={tempDir}, metadataPath={metadataPath}, topLevelFiles=[{string.Join(",", topLevelFiles)}], zipMatches=[{string.Join(",", zipMatches)}]", "ImportAllAsync");
                    }
                    catch (Exception ex)
                    {
                        NLogHelper.LogWarn($"QuickConfig metadata.json missing (ImportAllAsync) but failed to log context: {ex.Message}. filePath={filePath}, tempDir={tempDir}, metadataPath={metadataPath}", "ImportAllAsync");
                    }
                    throw new Exception(ResourceDictionaryManager.GetResource("QuickConfig_ErrMissingMetadata"));
                }

                string metadataJson = File.ReadAllText(metadataPath, Encoding.UTF8);
                // The metadata is needed here only for the model check and for FileMappings
                // lookups.
                ConfigMetadata metadata = iJsonConvert.DeserializeObject<ConfigMetadata>(metadataJson);
                if (metadata == null)
                {
                    throw new Exception(ResourceDictionaryManager.GetResource("QuickConfig_ErrMetadataParseFailed"));
                }

                // 如果设备当前型号为空（尚未初始化），跳过型号检查
                if (!string.IsNullOrEmpty(metadata.DeviceModel)
                    && !string.IsNullOrEmpty(device.ProductName)
                    && metadata.DeviceModel != device.ProductName)
                {
                    // 检查设备版本信息中的产品型号
                    if (metadata.DeviceModel != device.Version?.ProductName)
                    {
                        // The import is rejected only when the backup model differs from both
                        // ProductName and Version.ProductName.
                        throw new Exception(ResourceDictionaryManager.GetResource("QuickConfig_ErrDeviceModelMismatch"));
                    }
                }

                var results = new List<ImportResult>();
                int currentIndex = 0;
                // totalCount counts every selected key, while currentIndex advances only for
                // supported keys. With 5 keys selected and 1 unsupported, the last report reads 4
                // of 5.
                int totalCount = selectedJsonKeys.Count;

                foreach (var jsonKey in selectedJsonKeys)
                {
                    // Cancellation is checked before each key; a cancelled token stops the whole
                    // import with the results collected so far discarded.
                    cancellationToken.ThrowIfCancellationRequested();

                    // 检查设备是否支持该配置项（安全措施，防止传入不支持的配置项）
                    if (!_configDefinitionManager.IsItemSupported(jsonKey, device))
                    {
                        // Unsupported keys add no ImportResult, so the result list can be shorter
                        // than selectedJsonKeys.
                        NLogHelper.LogInfo($"配置项 {jsonKey} 设备不支持，跳过导入", "ImportAllAsync");
                        continue;
                    }

                    // Like the export, the index is 1-based and incremented before the report,
                    // naming the item now being imported.
                    currentIndex++;

                    // 报告进度
                    progress?.Report(new ConfigProgressInfo
                    {
                        CurrentIndex = currentIndex,
                        TotalCount = totalCount,
                        CurrentItemName = _configDefinitionManager.GetItemDefinition(jsonKey)?.DisplayName ?? jsonKey
                    });

                    try
                    {
                        // The start of each item is logged with the key, file and device, so a
                        // failed item can be traced in the log.
                        NLogHelper.LogInfo($"QuickConfig Import start. jsonKey={jsonKey}, filePath={filePath}, tempDir={tempDir}, deviceSn={device?.Sn}, deviceModel={device?.ProductName}", "ImportAllAsync");
                        // The handlers come from the service-wide map. This method does not call
                        // EnsureHandlersRegistered, so they are whatever that method last bound.
                        if (!_handlers.TryGetValue(jsonKey, out IConfigHandler handler))
                        {
                            results.Add(new ImportResult
                            {
                                JsonKey = jsonKey,
                                IsSuccess = false,
                                ErrorMessage = ResourceDictionaryManager.GetResource("QuickConfig_ErrNoHandler")
                            });
                            NLogHelper.LogWarn($"QuickConfig Import skip (no handler). jsonKey={jsonKey}", "ImportAllAsync");
                            continue;
                        }

                        // The key was selected, but this backup has no file mapped for it.
                        if (!metadata.FileMappings.TryGetValue(jsonKey, out string fileName))
                        {
                            results.Add(new ImportResult
                            {
                                JsonKey = jsonKey,
                                IsSuccess = false,
                                ErrorMessage = ResourceDictionaryManager.GetResource("QuickConfig_ErrNoConfigItem")
                            });
                            continue;
                        }

                        // The mapped file name is resolved inside tempDir; a name that points
                        // elsewhere gives null and is reported as file not found.
                        string configFilePath = GetPathInsideDirectory(tempDir, fileName);
                        if (configFilePath == null || !File.Exists(configFilePath))
                        {
                            results.Add(new ImportResult
                            {
                                JsonKey = jsonKey,
                                IsSuccess = false,
                                ErrorMessage = ResourceDictionaryManager.GetResource("QuickConfig_ErrFileNotFound")
                            });
                            continue;
                        }

                        string encryptedJson = File.ReadAllText(configFilePath, Encoding.UTF8);
                        // A decryption error goes to the general catch and is recorded as a failed
                        // result carrying the exception message.
                        string json = AesEncryptionHelper.DecryptJsonFile(encryptedJson);

                        // 根据配置项类型反序列化为具体类型
                        // 如果配置项类型未注册，直接返回错误
                        if (!_configItemTypes.TryGetValue(jsonKey, out Type configType))
                        {
                            // Only keys in _configItemTypes can be deserialized, so a handler
                            // registered under an extra key fails here.
                            results.Add(new ImportResult
                            {
                                JsonKey = jsonKey,
                                IsSuccess = false,
                                ErrorMessage = ResourceDictionaryManager.GetResource("QuickConfig_ErrNoConfigType")
                            });
                            continue;
                        }

                        // The runtime type drives deserialization, and the "as" cast turns an
                        // object of the wrong type into null, which is handled the same way as a
                        // failed parse.
                        IConfigItem configItem = iJsonConvert.DeserializeObject(json, configType) as IConfigItem;
                        if (configItem == null)
                        {
                            results.Add(new ImportResult
                            {
                                JsonKey = jsonKey,
                                IsSuccess = false,
                                ErrorMessage = ResourceDictionaryManager.GetResource("QuickConfig_ErrDeserializeFailed")
                            });
                            NLogHelper.LogWarn($"QuickConfig Import skip (configItem null). jsonKey={jsonKey}, configType={configType}", "ImportAllAsync");
                            continue;
                        }

                        // 调用处理器的导入方法
                        var importResult = await handler.ImportAsync(device, tempDir, configItem, cancellationToken);
                        // Stamped with its key, as the batch path does, so the caller can tell which item failed.
                        importResult.JsonKey = jsonKey;
                        // The key is stamped on the result so callers can match results to keys.
                        results.Add(importResult);
                        // itemCompletedCallback fires only for results returned by a handler;
                        // early failures and exceptions add results without invoking it.
                        NLogHelper.LogInfo($"QuickConfig Import done. jsonKey={jsonKey}, IsSuccess={importResult.IsSuccess}, ErrorMessage={importResult.ErrorMessage}", "ImportAllAsync");

                        // 单个配置项完成时的回调（用于实时 UI 更新）
                        itemCompletedCallback?.Invoke(currentIndex, totalCount, importResult);
                    }
                    catch (OperationCanceledException)
                    {
                        // Cancellation is rethrown before the general catch, so it aborts the
                        // whole import instead of being recorded as one failed item.
                        throw;
                    }
                    catch (Exception ex)
                    {
                        NLogHelper.LogError($"导入配置项 {jsonKey} 失败: {ex.Message}", ex);
                        // Any other exception becomes a failed result for this key, and the loop
                        // moves on to the next key.
                        var failedResult = new ImportResult
                        {
                            JsonKey = jsonKey,
                            IsSuccess = false,
                            ErrorMessage = ex.Message
                        };
                        results.Add(failedResult);
                    }
                }

                // Results come in the order of the keys, one per supported key that was attempted.
                return results;
            }
            finally
            {
                // 清理临时目录
                if (Directory.Exists(tempDir))
                {
                    // A cleanup failure is only logged, so it cannot replace the returned results
                    // or an exception already in flight.
                    try
                    {
                        Directory.Delete(tempDir, true);
                    }
                    catch (Exception ex)
                    {
                        NLogHelper.LogWarn($"清理临时目录失败: {ex.Message}", "ImportAllAsync");
                    }
                }
            }
        }

        /// <summary>
        /// 从已预解压的工作空间导入配置（批量快捷配置优化路径）
        /// 
        /// 该方法与 <see cref="ImportAllAsync(DeviceModel, string, List{string}, IProgress{ConfigProgressInfo}, Action{int, int, ImportResult}, CancellationToken)"/> 
        /// 功能相同，但复用预解压的工作空间（临时目录 + 已解析的 metadata），
        /// 避免对每台设备重复执行 ZIP 解压和 metadata.json 解析，
        /// 大幅降低批量快捷配置的 I/O 开销。
        /// 
        /// 调用场景：批量快捷配置（<see cref="QuickConfigBatchRunner"/>）在预处理阶段预解压 zip，
        /// 后续每台设备通过此方法复用预解压的工作空间进行导入。
        /// 
        /// 核心差异（与原方法对比）：
        /// 1. <b>工作空间复用</b>：直接使用预解压的临时目录和已解析的 metadata.json，
        ///    跳过文件验证、解压、metadata 读取以及设备型号/固件版本兼容性检查
        /// 2. <b>外部传入处理器映射</b>（handlers）：允许传入已预创建的
        ///    处理器映射，避免每台设备都重新创建处理器实例，
        ///    降低对象分配和 GC 压力
        /// </summary>
        /// <param name="device">设备对象</param>
        /// <param name="workspace">预解压的工作空间（由 QuickConfigBatchRunner 预处理生成）</param>
        /// <param name="selectedJsonKeys">要导入的配置项 jsonKey 列表</param>
        /// <param name="handlers">预创建的处理器映射</param>
        /// <param name="progress">进度回调</param>
        /// <param name="selectedSubKeys">选中的子项字典</param>
        /// <param name="itemCompletedCallback">配置项完成回调（用于实时 UI 更新）</param>
        /// <param name="cancellationToken">取消令牌</param>
        /// <returns>每个配置项的导入结果列表</returns>
        /// <exception cref="ArgumentNullException">设备为空</exception>
        /// <exception cref="ArgumentException">未选择任何配置项</exception>
        /// <exception cref="Exception">导入失败</exception>
        public async Task<List<ImportResult>> ImportAllFromWorkspaceAsync(
            DeviceModel device,
            QuickConfigImportWorkspace workspace,
            List<string> selectedJsonKeys,
            IReadOnlyDictionary<string, IConfigHandler> handlers,
            IProgress<ConfigProgressInfo> progress = null,
            Dictionary<string, List<string>> selectedSubKeys = null,
            Action<int, int, ImportResult> itemCompletedCallback = null,
            CancellationToken cancellationToken = default)
        {
            if (device == null)
            {
                // The device is required for the support checks and for every handler call.
                throw new ArgumentNullException(nameof(device));
            }

            if (workspace == null)
            {
                // The workspace supplies both the metadata and the folder of extracted files.
                throw new ArgumentNullException(nameof(workspace));
            }

            if (selectedJsonKeys == null || selectedJsonKeys.Count == 0)
            {
                // Unlike ImportAllAsync, an empty selection is not logged before the throw.
                throw new ArgumentException("至少需要选择一个配置项", nameof(selectedJsonKeys));
            }

            // In demo mode, simulated results are returned before the workspace is read, so no
            // files are touched and no handler runs.
            if (CommonAppConfig.AppCurrentWorkModel == AppWorkModel.Demo)
            {
                return await SimulateImportFromWorkspaceAsync(
                    device,
                    selectedJsonKeys,
                    progress,
                    itemCompletedCallback,
                    cancellationToken).ConfigureAwait(false);
            }

            // The workspace metadata and folder are used as they are: no zip validation, no model
            // or firmware check, and this method never deletes the folder.
            var metadata = workspace.Metadata;
            string tempDir = workspace.TempDir;

            var results = new List<ImportResult>();
            int completedCount = 0;
            // Only supported keys are counted, matching the skip below. Example: 3 selected with 1
            // unsupported gives 2; when none are supported the total is raised to 1, so reports
            // never carry a zero total.
            int totalCount = selectedJsonKeys.Count(jsonKey => _configDefinitionManager.IsItemSupported(jsonKey, device));

            if (totalCount <= 0)
            {
                totalCount = 1;
            }

            foreach (var jsonKey in selectedJsonKeys)
            {
                // Cancellation is checked before each key; a cancelled token ends the whole loop.
                cancellationToken.ThrowIfCancellationRequested();

                if (!_configDefinitionManager.IsItemSupported(jsonKey, device))
                {
                    // Unsupported keys add no result and are not counted in completedCount.
                    NLogHelper.LogInfo($"配置项 {jsonKey} 设备不支持，跳过导入", "ImportAllFromWorkspaceAsync");
                    continue;
                }

                // The first report for an item uses completedCount before the increment, so it
                // reads 0 of 2 while the first item runs.
                progress?.Report(new ConfigProgressInfo
                {
                    CurrentIndex = completedCount,
                    TotalCount = totalCount,
                    CurrentItemName = _configDefinitionManager.GetItemDefinition(jsonKey)?.DisplayName ?? jsonKey
                });

                try
                {
                    // The caller's handler map is used instead of _handlers, so this path does not
                    // depend on EnsureHandlersRegistered; only _configItemTypes still comes from
                    // the service.
                    if (!handlers.TryGetValue(jsonKey, out IConfigHandler handler))
                    {
                        results.Add(new ImportResult
                        {
                            JsonKey = jsonKey,
                            IsSuccess = false,
                            ErrorMessage = ResourceDictionaryManager.GetResource("QuickConfig_ErrNoHandler")
                        });
                        // Early-failure results like this one do not advance completedCount or
                        // fire the callback, so the final count can stay below totalCount.
                        continue;
                    }

                    if (!metadata.FileMappings.TryGetValue(jsonKey, out string fileName))
                    {
                        results.Add(new ImportResult
                        {
                            JsonKey = jsonKey,
                            IsSuccess = false,
                            ErrorMessage = ResourceDictionaryManager.GetResource("QuickConfig_ErrNoConfigItem")
                        });
                        continue;
                    }

                    // The mapped name is resolved inside the workspace folder; a name pointing
                    // outside it gives null and is reported as not found.
                    string configFilePath = GetPathInsideDirectory(tempDir, fileName);
                    if (configFilePath == null || !File.Exists(configFilePath))
                    {
                        results.Add(new ImportResult
                        {
                            JsonKey = jsonKey,
                            IsSuccess = false,
                            ErrorMessage = ResourceDictionaryManager.GetResource("QuickConfig_ErrFileNotFound")
                        });
                        continue;
                    }

                    // The asynchronous read takes the token, so cancelling during a file read
                    // raises OperationCanceledException, which is rethrown below.
                    string encryptedJson = await File.ReadAllTextAsync(configFilePath, Encoding.UTF8, cancellationToken).ConfigureAwait(false);
                    // A decryption failure lands in the general catch and is recorded with the
                    // exception message.
                    string json = AesEncryptionHelper.DecryptJsonFile(encryptedJson);

                    if (!_configItemTypes.TryGetValue(jsonKey, out Type configType))
                    {
                        results.Add(new ImportResult
                        {
                            JsonKey = jsonKey,
                            IsSuccess = false,
                            ErrorMessage = ResourceDictionaryManager.GetResource("QuickConfig_ErrNoConfigType")
                        });
                        continue;
                    }

                    // The "as" cast yields null for an object of the wrong type, handled as a
                    // deserialization failure.
                    IConfigItem configItem = iJsonConvert.DeserializeObject(json, configType) as IConfigItem;
                    if (configItem == null)
                    {
                        results.Add(new ImportResult
                        {
                            JsonKey = jsonKey,
                            IsSuccess = false,
                            ErrorMessage = ResourceDictionaryManager.GetResource("QuickConfig_ErrDeserializeFailed")
                        });
                        continue;
                    }

                    // ConfigureAwait(false) means the rest of the loop, including
                    // itemCompletedCallback, may run on a thread-pool thread rather than the
                    // caller's context.
                    var importResult = await handler.ImportAsync(device, tempDir, configItem, cancellationToken).ConfigureAwait(false);
                    importResult.JsonKey = jsonKey;
                    results.Add(importResult);

                    // Only a result returned by a handler counts as completed here; the catch
                    // below also counts thrown failures.
                    completedCount++;
                    progress?.Report(new ConfigProgressInfo
                    {
                        CurrentIndex = completedCount,
                        TotalCount = totalCount,
                        CurrentItemName = _configDefinitionManager.GetItemDefinition(jsonKey)?.DisplayName ?? jsonKey
                    });
                    itemCompletedCallback?.Invoke(completedCount, totalCount, importResult);
                }
                catch (OperationCanceledException)
                {
                    // Cancellation escapes the loop instead of becoming a failed result.
                    throw;
                }
                catch (Exception ex)
                {
                    NLogHelper.LogError($"导入配置项 {jsonKey} 失败: {ex.Message}", ex);
                    results.Add(new ImportResult
                    {
                        JsonKey = jsonKey,
                        IsSuccess = false,
                        ErrorMessage = ex.Message
                    });
                    // Exceptions advance completedCount and report progress, but, unlike handler
                    // results, do not call itemCompletedCallback.
                    completedCount++;
                    progress?.Report(new ConfigProgressInfo
                    {
                        CurrentIndex = completedCount,
                        TotalCount = totalCount,
                        CurrentItemName = _configDefinitionManager.GetItemDefinition(jsonKey)?.DisplayName ?? jsonKey
                    });
                }
            }

            // Results come in key order, one per supported key that was attempted.
            return results;
        }

        /// <summary>
        /// 模拟导入（仅用于硬件模拟模式）
        /// 
        /// 功能：模拟 2 秒延迟，返回所有选中配置项均成功的结果
        /// </summary>
        /// <param name="device">设备对象</param>
        /// <param name="selectedJsonKeys">选中的配置项列表</param>
        /// <param name="progress">进度回调</param>
        /// <param name="itemCompletedCallback">配置项完成回调</param>
        /// <param name="cancellationToken">取消令牌</param>
        /// <returns>模拟的导入结果列表</returns>
        private async Task<List<ImportResult>> SimulateImportFromWorkspaceAsync(
            DeviceModel device,
            List<string> selectedJsonKeys,
            IProgress<ConfigProgressInfo> progress,
            Action<int, int, ImportResult> itemCompletedCallback,
            CancellationToken cancellationToken)
        {
            var results = new List<ImportResult>();
            // The same support filter as the real path, so simulated totals match what a real
            // import would count.
            var supportedKeys = selectedJsonKeys.Where(jsonKey => _configDefinitionManager.IsItemSupported(jsonKey, device)).ToList();
            // The total is raised to 1 when nothing is supported, matching
            // ImportAllFromWorkspaceAsync.
            int totalCount = supportedKeys.Count > 0 ? supportedKeys.Count : 1;
            // Example: 4 supported keys give 2000 / 4 = 500 ms each; 30 keys give 66, raised to
            // 100 ms. With none supported this is 2000, but the loop never runs.
            int delayPerItem = Math.Max(100, DemoModeMockDelayMs / Math.Max(1, supportedKeys.Count));

            int completedCount = 0;
            foreach (var jsonKey in supportedKeys)
            {
                cancellationToken.ThrowIfCancellationRequested();

                progress?.Report(new ConfigProgressInfo
                {
                    CurrentIndex = completedCount,
                    TotalCount = totalCount,
                    CurrentItemName = _configDefinitionManager.GetItemDefinition(jsonKey)?.DisplayName ?? jsonKey
                });

                // Cancelling during the delay throws TaskCanceledException out of the method, and
                // partial results are discarded.
                await Task.Delay(delayPerItem, cancellationToken).ConfigureAwait(false);

                // Every supported key succeeds; the device is used only for the support check.
                var successResult = new ImportResult
                {
                    JsonKey = jsonKey,
                    IsSuccess = true
                };
                results.Add(successResult);

                completedCount++;
                progress?.Report(new ConfigProgressInfo
                {
                    CurrentIndex = completedCount,
                    TotalCount = totalCount,
                    CurrentItemName = _configDefinitionManager.GetItemDefinition(jsonKey)?.DisplayName ?? jsonKey
                });
                // Unlike the real path, the callback fires for every item, because none can fail.
                itemCompletedCallback?.Invoke(completedCount, totalCount, successResult);
            }

            // When no key is supported, the list is empty.
            return results;
        }

        #region 辅助方法

        /// <summary>
        /// 检查导入包中指定 SubKey 是否存在有效数据（当前均视为存在）
        /// </summary>
        /// <param name="jsonKey">配置项 JSON 键名</param>
        /// <param name="subKey">子项 Key</param>
        /// <param name="configItem">反序列化后的配置项实例</param>
        /// <returns>是否存在有效数据</returns>
        private bool HasSubItemValidData(string jsonKey, string subKey, IConfigItem configItem)
        {
            return true;
        }

        /// <summary>
        /// 将文件名解析为目录内的完整路径，若结果不在该目录内则返回 null
        /// </summary>
        private static string GetPathInsideDirectory(string baseDir, string fileName)
        {
            // GetFullPath resolves relative segments such as "..", so the comparison below works
            // on normalized paths.
            string basePath = Path.GetFullPath(baseDir);
            // If fileName is rooted, Path.Combine returns it unchanged, so an absolute name is
            // also checked against the prefix.
            string fullPath = Path.GetFullPath(Path.Combine(basePath, fileName));
            // The trailing separator stops a sibling folder that shares the prefix from passing;
            // with base "T\abc", "T\abc2\x.json" fails while "T\abc\x.json" passes.
            string prefix = Path.EndsInDirectorySeparator(basePath) ? basePath : basePath + Path.DirectorySeparatorChar;
            // An ordinal, case-insensitive comparison: "images\a.png" resolves inside the folder
            // and is returned, while "..\x.json" resolves outside it and gives null.
            return fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) ? fullPath : null;
        }

        #endregion
    }
}
