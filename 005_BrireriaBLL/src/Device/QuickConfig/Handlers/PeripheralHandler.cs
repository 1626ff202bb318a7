/*
 * Reads a device's peripheral settings into a PeripheralConfigItem and writes them back to a
 * device during quick configuration. The settings are the multifunction card delay time, function
 * power and multifunction sensor labels, the sensor list and selected vendor, and RF settings.
 * Capability flags in the device's SFConfig decide which parts are read on export and written on
 * import, and a Lora probe decides the RF part. Each device request is a callback API wrapped into
 * a Task by a TaskCompletionSource. A custom sensor vendor's JSON file is copied into the export
 * folder. On import it is merged with the default support config, uploaded through
 * PlayControlService, and announced to the device with an MD5.
 */
using Config;
using Newtonsoft.Json;
using Brireria.Base.Log;
using Brireria.Base.Utils.Helper;
using Brireria.Bll.Device.Control;
using Brireria.Bll.Device.QuickConfig.Models;
using brireria.Core.Device;
using Brireria.Core.Device.Control.ExternalDevice;
using Brireria.Core.Device.Control.ExternalDevice.Model;
using Brireria.Core.Device.Control.Power;
using Brireria.Core.Device.Control.Power.Model;
using Brireria.Core.Device.Control.TimeManager.Model;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using brireria.Core.Device.Protocol;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Brireria.Bll.Device.QuickConfig.Handlers
{
    /// <summary>
    /// Sends every request to the device given to the constructor; the device passed to ExportAsync
    /// and ImportAsync only supplies the capability flags.
    /// </summary>
    public class PeripheralHandler : IConfigHandler
    {
        /// <summary>
        /// Serves delay time, function power state, power labels and per-power detection
        /// conditions.
        /// </summary>
        private Core.Device.Control.Power.IPowerRepository _powerRepository;
        /// <summary>
        /// Serves the sensor list, sensor path and update notice, multifunction sensor state, the
        /// Lora probe and RF settings.
        /// </summary>
        private brireria.Core.Device.Control.ExternalDevice.IExternalDeviceRepository _externalDeviceRepository;

        /// <summary>传感器厂商配置导出时的文件名（与还原时匹配）</summary>
        public const string SensorVendorConfigPath = "sensorVendorConfig.json";

        /// <summary>
        /// Kept so that PlayControlService can be pointed at this device before a sensor config
        /// file is uploaded.
        /// </summary>
        private brireria.Core.Device.Model.Device.DeviceModel _deviceModel;

        /// <summary>
        /// Builds both repositories from one DeviceControlRepositories bound to this device, so
        /// every later request goes to this device.
        /// </summary>
        public PeripheralHandler(brireria.Core.Device.Model.Device.DeviceModel device)
        {
            _deviceModel = device;
            var repositories = new DeviceControlRepositories(device);
            _powerRepository = repositories.PowerRepository;
            _externalDeviceRepository = repositories.ExternalDeviceRepository;
        }

        /// <summary>
        /// 导出外设配置
        /// </summary>
        public async Task<IConfigItem> ExportAsync(brireria.Core.Device.Model.Device.DeviceModel device, string exportDirectory, IProgress<ConfigProgressInfo> progress, CancellationToken cancellationToken = default)
        {
            var configItem = new PeripheralConfigItem();

            try
            {
                // A null or empty directory is passed over here, while a non-empty one must exist
                // before the vendor file is copied into it below.
                if (!string.IsNullOrEmpty(exportDirectory) && !Directory.Exists(exportDirectory))
                {
                    Directory.CreateDirectory(exportDirectory);
                }

                // A null device or SFConfig makes powerManager null, so the whole power branch is
                // skipped and those properties stay null.
                var powerManager = device?.SFConfig?.ConfigInfo.PowerManager;
                if (powerManager?.FunctionPower == true)
                {
                    // A failed, null or empty response leaves the property null, which import
                    // treats as nothing to write and reports as success.
                    if (powerManager.FunctionDelayTime)
                    {
                        var res = await GetFunDelayTimeAsync();
                        if (res != null && res.IsSuccess == true && res.Data != null)
                        {
                            NLogHelper.LogInfo($@"导出支持GetFunDelayTimeAsync");
                            configItem.FunctionDelayTime = res.Data;
                        }
                    }
                    // Both reads below are needed because import merges the function power state
                    // and the multifunction sensor list into one label request.
                    if (powerManager.FunctionSensorConfig)
                    {
                        var res = await GetFunpowerInfo();
                        if (res != null && res.IsSuccess == true && res.Data != null)
                        {
                            NLogHelper.LogInfo($@"导出支持GetFunpowerInfo");
                            configItem.FunPowerInfo = res.Data;
                        }
                        var res2 = await GetMFNSensorInfo();
                        if (res2 != null && res2.IsSuccess == true && res2.Data != null)
                        {
                            NLogHelper.LogInfo($@"导出支持GetMFNSensorInfo");
                            configItem.MFNSensorList = res2.Data;
                        }
                    }
                }

                if (device?.SFConfig?.ConfigInfo.SensorBoard.IsSupportProduct == true)
                {
                    // The sensor list is stored even if no vendor turns out to be selected; import
                    // still writes it back in that case.
                    var result = await GetSensorInfo();
                    if (result != null && result.IsSuccess == true && result.Data != null)
                    {
                        NLogHelper.LogInfo($@"导出支持GetSensorInfo");
                        configItem.SensorList = result.Data;
                        // This is the VendorAliasName of the first sensor marked Connected, or
                        // null when none is connected.
                        var selectedVendor = GetSelectedSensorVendor(result.Data);
                        if (!string.IsNullOrEmpty(selectedVendor))
                        {
                            configItem.SelectedSensorVendor = selectedVendor;

                            // 判断是否为自定义厂商（非SDK标准厂商）
                            var defaultVendors = new HashSet<string> { "NovaStar", "Nenghui", "JXCT" };
                            // Only a vendor outside this set gets a local file exported; for
                            // example, a selected "NovaStar" copies nothing and leaves
                            // NeedUploadSensorConfig false.
                            bool isCustomVendor = !defaultVendors.Contains(selectedVendor);
                            if (isCustomVendor)
                            {
                                // Returns null unless a file named after the vendor exists in the
                                // sensor config folder, so the existence check below repeats that
                                // test.
                                string vendorConfigPath = GetSensorVendorConfigPath(selectedVendor);
                                if (!string.IsNullOrEmpty(vendorConfigPath) && File.Exists(vendorConfigPath))
                                {
                                    try
                                    {
                                        // Uses the public constant as the file name so that
                                        // ImportAsync can rebuild the same path from its import
                                        // directory.
                                        string exportedConfigPath = Path.Combine(exportDirectory, SensorVendorConfigPath);
                                        File.Copy(vendorConfigPath, exportedConfigPath, true);
                                        // Set only after the copy succeeds, so import tries an
                                        // upload only when the file was really placed in the
                                        // export folder.
                                        configItem.NeedUploadSensorConfig = true;
                                        NLogHelper.LogInfo($"导出传感器厂商配置文件成功: {exportedConfigPath}");
                                    }
                                    catch (Exception ex)
                                    {
                                        // A failed copy is logged and not rethrown, so the export
                                        // keeps the sensor list and vendor name with the upload
                                        // flag still false.
                                        NLogHelper.LogError($"复制传感器厂商配置文件失败: {ex.Message}", ex);
                                    }
                                }
                            }
                        }
                    }
                }

                // RF settings are read only when the probe reports that a Lora module exists;
                // otherwise RfConfig stays null.
                var data = await GetIsSupportLora();
                if (data != null && data.IsSuccess == true && data.Data != null && data.Data.IsExisted)
                {
                    var res = await GetRFInfoAsync();
                    if (res != null && res.IsSuccess == true && res.Data != null)
                    {
                        NLogHelper.LogInfo($@"导出支持GetRFInfoAsync");
                        configItem.RfConfig = res.Data;
                    }
                }

            }
            catch (Exception ex)
            {
                NLogHelper.LogError($"导出外设配置失败: {ex.Message}", ex);
                // Rethrows after logging, so the caller receives no partly filled item when any
                // step fails.
                throw;
            }

            return configItem;
        }

        /// <summary>
        /// 导入外设配置
        /// </summary>
        public async Task<ImportResult> ImportAsync(brireria.Core.Device.Model.Device.DeviceModel device, string importDirectory, IConfigItem configItem, CancellationToken cancellationToken = default)
        {
            // A wrong item type is rejected before any device request is made.
            var peripheralItem = configItem as PeripheralConfigItem;
            if (peripheralItem == null)
            {
                throw new ArgumentException(ResourceDictionaryManager.GetResource("QuickConfig_ErrConfigTypeMismatch"), nameof(configItem));
            }

            // Starts as success; the line before the return combines this with every sub-result.
            var result = new ImportResult
            {
                IsSuccess = true,
                SubItemResults = new List<SubItemImportResult>()
            };

            try
            {
                // 获取电源管理器配置
                var powerManager = device?.SFConfig?.ConfigInfo.PowerManager;
                if (powerManager?.FunctionPower == true)
                {
                    if (powerManager.FunctionDelayTime)
                    {
                        // Cancellation is checked only between sub-items, so a request already
                        // sent is awaited to the end.
                        cancellationToken.ThrowIfCancellationRequested();
                        result.SubItemResults.Add(await ImportFunctionDelayTimeAsync(peripheralItem.FunctionDelayTime));
                    }

                    if (powerManager.FunctionSensorConfig)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        // Both lists are passed together because one label request is built from
                        // their union of cards.
                        result.SubItemResults.Add(await ImportFunPowerInfoAsync(peripheralItem.FunPowerInfo, peripheralItem.MFNSensorList));
                    }
                }

                // 传感器配置（仅传感器板卡产品支持）
                if (device?.SFConfig?.ConfigInfo.SensorBoard.IsSupportProduct == true)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    // The vendor file is expected under the fixed export name in the import
                    // folder; without the flag the path is null and no upload is attempted.
                    string vendorConfigPath = peripheralItem.NeedUploadSensorConfig ? Path.Combine(importDirectory, SensorVendorConfigPath) : null;
                    result.SubItemResults.Add(await ImportSensorInfoAsync(peripheralItem.SensorList, peripheralItem.SelectedSensorVendor, vendorConfigPath, peripheralItem.NeedUploadSensorConfig));
                }

                // RF配置
                var data = await GetIsSupportLora();
                if (data != null && data.IsSuccess == true && data.Data != null && data.Data.IsExisted)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    result.SubItemResults.Add(await ImportRFConfigAsync(peripheralItem.RfConfig));
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation propagates to the caller and is not turned into a failed result.
                throw;
            }
            catch (Exception ex)
            {
                NLogHelper.LogError($"导入外设配置失败: {ex.Message}", ex);
                result.IsSuccess = false;
                // A resource key is stored as the message, as the sub-item results do.
                result.ErrorMessage = "QuickConfig_ErrSetFailed";
            }

            // Combined with the outcome of the catch, so an exception that interrupts the steps
            // still reports failure. An empty list counts as success.
            result.IsSuccess = result.IsSuccess && (result.SubItemResults.Count == 0 || result.SubItemResults.TrueForAll(r => r.IsSuccess));
            return result;
        }

        /// <summary>
        /// 验证配置
        /// </summary>
        public bool Validate(brireria.Core.Device.Model.Device.DeviceModel device, IConfigItem configItem)
        {
            return true;
        }

        /// <summary>
        /// 获取子项定义列表
        /// </summary>
        public List<ConfigSubItemDefinition> GetSubItemDefinitions()
        {
            // These SubKey values match the ones set in the import results; "multiFunctionCard"
            // covers both the delay result and the power label result, which differ only in
            // display name.
            return new List<ConfigSubItemDefinition>
            {
                new ConfigSubItemDefinition { SubKey = "multiFunctionCard", DisplayName = "QuickConfig_MultiFunctionCard" },
                new ConfigSubItemDefinition { SubKey = "sensorConfig", DisplayName = "QuickConfig_SensorConfig" },
                new ConfigSubItemDefinition { SubKey = "rfConfig", DisplayName = "QuickConfig_RfConfig" }
            };
        }

        #region 子项导入方法

        /// <summary>
        /// 导入RF配置
        /// </summary>
        private async Task<SubItemImportResult> ImportRFConfigAsync(RFManageInfo? rfConfig)
        {
            try
            {
                // A null config means export did not read it, so nothing is written and the part
                // counts as successful.
                if (rfConfig == null)
                {
                    return new SubItemImportResult { SubKey = "rfConfig", DisplayName = "QuickConfig_RfConfig", IsSuccess = true };
                }

                // When the response is null, IsSuccess becomes false while ErrorMessage stays
                // null, because the message is set only for an explicit failure.
                var res = await SetRFConfigAsync(rfConfig);
                return new SubItemImportResult
                {
                    SubKey = "rfConfig",
                    DisplayName = "QuickConfig_RfConfig",
                    IsSuccess = res?.IsSuccess == true,
                    ErrorMessage = res?.IsSuccess == false ? "QuickConfig_ErrSetFailed" : null
                };
            }
            catch (Exception)
            {
                // Any exception becomes a failed sub-result, so ImportAsync's own catch is not
                // reached from this part.
                return new SubItemImportResult { SubKey = "rfConfig", DisplayName = "QuickConfig_RfConfig", IsSuccess = false, ErrorMessage = "QuickConfig_ErrSetFailed" };
            }
        }

        /// <summary>
        /// 导入功能延时时间
        /// </summary>
        private async Task<SubItemImportResult> ImportFunctionDelayTimeAsync(FunctionDelayTime? functionDelayTime)
        {
            try
            {
                // Null means the delay time was not exported, so nothing is written and the part
                // counts as successful.
                if (functionDelayTime == null)
                {
                    return new SubItemImportResult { SubKey = "multiFunctionCard", DisplayName = "QuickConfig_MultiFunctionCardDelay", IsSuccess = true };
                }

                // Mapping follows the RF import: a null response gives IsSuccess false with no
                // message, and an explicit failure gives the resource key.
                var res = await SetFunDelayTime(functionDelayTime);
                return new SubItemImportResult
                {
                    SubKey = "multiFunctionCard",
                    DisplayName = "QuickConfig_MultiFunctionCardDelay",
                    IsSuccess = res?.IsSuccess == true,
                    ErrorMessage = res?.IsSuccess == false ? "QuickConfig_ErrSetFailed" : null
                };
            }
            catch (Exception)
            {
                return new SubItemImportResult { SubKey = "multiFunctionCard", DisplayName = "QuickConfig_MultiFunctionCardDelay", IsSuccess = false, ErrorMessage = "QuickConfig_ErrSetFailed" };
            }
        }

        /// <summary>
        /// 导入电源信息
        /// </summary>
        private async Task<SubItemImportResult> ImportFunPowerInfoAsync(FunPowerInfo? funPowerInfo, List<MFNSensorList>? mfnSensorList)
        {
            try
            {
                // The part is skipped only when both inputs are absent; either one alone still
                // leads to a label request.
                if (funPowerInfo == null && (mfnSensorList == null || mfnSensorList.Count == 0))
                {
                    return new SubItemImportResult { SubKey = "multiFunctionCard", DisplayName = "QuickConfig_MultiFunctionCard", IsSuccess = true };
                }

                // The conversion checks both arguments for null, so one of them may be absent
                // here.
                var funPowerInfoLCT = ConvertToFunPowerInfoForLCT(funPowerInfo!, mfnSensorList!);
                // Labels are written before the per-power conditions; only an explicit failure
                // stops here, and a null response falls through to the next step.
                var res = await SetFunPowerLable(funPowerInfoLCT);
                if (res?.IsSuccess == false)
                {
                    return new SubItemImportResult { SubKey = "multiFunctionCard", DisplayName = "QuickConfig_MultiFunctionCard", IsSuccess = false, ErrorMessage = "QuickConfig_ErrSetFailed" };
                }

                // When only sensors were exported, labels are written and no conditions are sent.
                if (funPowerInfo != null)
                {
                    var resSet = await SetFunPowerInfoByPowerIndex(funPowerInfo);
                    if (resSet?.IsSuccess == false)
                    {
                        return new SubItemImportResult { SubKey = "multiFunctionCard", DisplayName = "QuickConfig_MultiFunctionCard", IsSuccess = false, ErrorMessage = "QuickConfig_ErrSetFailed" };
                    }
                }

                // Reaching this point means neither request reported an explicit failure.
                return new SubItemImportResult { SubKey = "multiFunctionCard", DisplayName = "QuickConfig_MultiFunctionCard", IsSuccess = true };
            }
            catch (Exception)
            {
                return new SubItemImportResult { SubKey = "multiFunctionCard", DisplayName = "QuickConfig_MultiFunctionCard", IsSuccess = false, ErrorMessage = "QuickConfig_ErrSetFailed" };
            }
        }

        /// <summary>
        /// 将FunPowerInfo和MFNSensorList转换为FunPowerInfoForLCT
        /// </summary>
        /// <param name="funPowerInfo">FunPowerInfo对象</param>
        /// <param name="mfnSensorList">MFNSensorList列表</param>
        /// <returns>FunPowerInfoForLCT对象</returns>
        private FunPowerInfoForLCT ConvertToFunPowerInfoForLCT(FunPowerInfo funPowerInfo, List<MFNSensorList> mfnSensorList)
        {
            var result = new FunPowerInfoForLCT();
            // Keys are "ConnectIndex_PortIndex" strings so that one card seen in both sources
            // gives one entry. For example, power infos at (0,1) and (0,2) and sensors at (0,2)
            // and (1,0) give three cards: 0_1, 0_2 and 1_0.
            var cardGroupings = new Dictionary<string, (int connectIndex, int portIndex)>();
            if (funPowerInfo?.FunStatusInfos != null)
            {
                foreach (var data in funPowerInfo.FunStatusInfos)
                {
                    var key = $"{data.ConnectIndex}_{data.PortIndex}";
                    // Duplicate cards in the power list land on the same key with the same tuple,
                    // so they collapse into one entry.
                    cardGroupings[key] = (data.ConnectIndex, data.PortIndex);
                }
            }
            if (mfnSensorList != null)
            {
                foreach (var sensor in mfnSensorList)
                {
                    var key = $"{sensor.ConnectIndex}_{sensor.PortIndex}";
                    // Cards known only from the sensor list are added; cards already present are
                    // left as they are.
                    if (!cardGroupings.ContainsKey(key))
                    {
                        cardGroupings[key] = (sensor.ConnectIndex, sensor.PortIndex);
                    }
                }
            }
            foreach (var cardIndex in cardGroupings.Values)
            {
                var funPowerDataForLCT = new FunPowerDataForLCT
                {
                    ConnectIndex = cardIndex.connectIndex,
                    PortIndex = cardIndex.portIndex,
                    DelayTime = 0
                };
                if (funPowerInfo?.FunStatusInfos != null)
                {
                    // If the power list holds several entries for one card, only the first
                    // contributes power beans.
                    var originalCard = funPowerInfo.FunStatusInfos.FirstOrDefault(x =>
                        x.ConnectIndex == cardIndex.connectIndex && x.PortIndex == cardIndex.portIndex);
                    if (originalCard?.PowesrInfo != null)
                    {
                        foreach (var power in originalCard.PowesrInfo)
                        {
                            // The power Type is carried into the label as PowerType, unlike the
                            // condition request, which keeps only index and status.
                            funPowerDataForLCT.PowerBeanList.Add(new PowerBeanInfo
                            {
                                PowerIndex = power.PowerIndex,
                                PowerType = power.Type,
                                PowerState = power.Status
                            });
                        }
                    }
                }
                if (mfnSensorList != null)
                {
                    // As with power entries, only the first sensor entry for a card contributes
                    // devices.
                    var originalSensor = mfnSensorList.FirstOrDefault(x =>
                        x.ConnectIndex == cardIndex.connectIndex && x.PortIndex == cardIndex.portIndex);
                    if (originalSensor?.SensorData != null)
                    {
                        foreach (var sensor in originalSensor.SensorData)
                        {
                            funPowerDataForLCT.ExDeviceBeanList.Add(new DeviceBeanInfo
                            {
                                DeviceIndex = sensor.DeviceIndex,
                                DeviceType = sensor.DeviceType
                            });
                        }
                    }
                }

                // A card with neither power nor sensor data still gets an entry with empty bean
                // lists.
                result.FunCardList.Add(funPowerDataForLCT);
            }

            return result;
        }

        /// <summary>
        /// 导入传感器配置（厂商选择和配置文件上传）
        /// </summary>
        private async Task<SubItemImportResult> ImportSensorInfoAsync(SensorList? sensorList, string? selectedVendor = null, string? vendorConfigPath = null, bool needUploadConfig = false)
        {
            try
            {
                // With no sensor list nothing is written, including any flagged vendor file, and
                // the part counts as successful.
                if (sensorList == null)
                {
                    return new SubItemImportResult { SubKey = "sensorConfig", DisplayName = "QuickConfig_SensorConfig", IsSuccess = true };
                }

                // The upload runs only when the flag, the file path and the vendor name are all
                // present.
                if (needUploadConfig && !string.IsNullOrEmpty(vendorConfigPath) && !string.IsNullOrEmpty(selectedVendor))
                {
                    var pathResult = await GetSensorPath();
                    if (pathResult == null || !pathResult.IsSuccess || pathResult.Data == null)
                    {
                        // Messages in this method's early failures are literal texts, while the
                        // other results use resource keys.
                        return new SubItemImportResult { SubKey = "sensorConfig", DisplayName = "QuickConfig_SensorConfig", IsSuccess = false, ErrorMessage = "获取终端传感器配置文件路径失败" };
                    }

                    var uploadSuccess = await UploadSensorVendorConfig(vendorConfigPath, pathResult.Data.SensorDir, selectedVendor);
                    if (!uploadSuccess)
                    {
                        return new SubItemImportResult { SubKey = "sensorConfig", DisplayName = "QuickConfig_SensorConfig", IsSuccess = false, ErrorMessage = "上传传感器厂商配置文件失败" };
                    }

                    // 设置传感器更新配置（通知终端重新加载）
                    string updateFilePath = pathResult.Data.SensorDir.Substring(5) + "/supportSensorConfig.json";
                    // The MD5 is taken from the cache file that MergeSensorConfigs wrote and
                    // SetFile uploaded, so this step must follow a successful upload.
                    string md5 = FileManager.GetMD5WithFilePath(CommonFolderHelper.GetCachePath("supportSensorConfig.json", ""), false);
                    var updateConfig = new SensorUpdateConfig { FilePath = updateFilePath, Md5 = md5 };
                    var updateRes = await SetSensorUpdateConfig(updateConfig);
                    if (updateRes == null || !updateRes.IsSuccess)
                    {
                        return new SubItemImportResult { SubKey = "sensorConfig", DisplayName = "QuickConfig_SensorConfig", IsSuccess = false, ErrorMessage = "设置传感器配置文件路径失败" };
                    }
                }

                // Exactly the sensors whose VendorAliasName equals the vendor become Connected and
                // all others become disconnected. For example, sensors A, B and C with vendor "B"
                // leave only B connected. An empty vendor keeps the exported Connected flags.
                if (!string.IsNullOrEmpty(selectedVendor))
                {
                    foreach (var sensor in sensorList.Sensors)
                    {
                        sensor.Connected = (sensor.VendorAliasName == selectedVendor);
                    }
                }

                // The sensor list is written last, after any vendor file is on the device and
                // announced.
                var setRes = await SetSensorInfo(sensorList);
                return new SubItemImportResult
                {
                    SubKey = "sensorConfig",
                    DisplayName = "QuickConfig_SensorConfig",
                    IsSuccess = setRes?.IsSuccess == true,
                    ErrorMessage = setRes?.IsSuccess == false ? "QuickConfig_ErrSetFailed" : null
                };
            }
            catch (Exception)
            {
                return new SubItemImportResult { SubKey = "sensorConfig", DisplayName = "QuickConfig_SensorConfig", IsSuccess = false, ErrorMessage = "QuickConfig_ErrSetFailed" };
            }
        }

        #endregion

        #region 传感器厂商配置文件上传

        /// <summary>
        /// 上传传感器厂商配置文件到终端设备
        /// 使用 CachePath 中厂商配置与默认配置合并后的文件上传
        /// </summary>
        private async Task<bool> UploadSensorVendorConfig(string localFilePath, string remoteDir, string vendorName)
        {
            try
            {
                // 使用 CachePath 中的合并文件而非导出的原始厂商配置文件
                string mergedFilePath = MergeSensorConfigs(localFilePath);
                if (string.IsNullOrEmpty(mergedFilePath))
                {
                    NLogHelper.LogError("传感器厂商配置文件合并失败");
                    return false;
                }
                // The service instance is given this handler's device before the transfer, so the
                // file is sent to the configured device.
                if (_deviceModel != null)
                {
                    PlayControlService.Instance.SetDeviceModel(_deviceModel);
                }
                // The remote name is fixed, so the upload replaces the device's support config
                // file in SensorDir.
                string remoteFilePath = remoteDir.Substring(5) + "/supportSensorConfig.json";
                // The callback completes the task once, with true only for a non-null successful
                // result and false otherwise.
                var uploadTcs = new TaskCompletionSource<bool>();
                PlayControlService.Instance.SetFile(mergedFilePath, remoteFilePath, (result) =>
                {
                    if (result != null && result.IsSuccess)
                    {
                        NLogHelper.LogDebug("上传自定义传感器配置文件成功");
                        uploadTcs.SetResult(true);
                        return;
                    }

                    NLogHelper.LogError("上传自定义传感器配置文件失败！");
                    uploadTcs.SetResult(false);
                    return;
                });
                // Awaiting here keeps the import from moving on to the update notice before the
                // transfer reports back.
                return await uploadTcs.Task;
            }
            catch (Exception ex)
            {
                NLogHelper.LogError($"上传传感器厂商配置文件失败: {ex.Message}", ex);
                return false;
            }
        }

        /// <summary>
        /// 合并导出的厂商配置文件与默认支持配置中的自定义厂商
        /// 返回合并后的文件路径，用于上传
        /// </summary>
        private string MergeSensorConfigs(string configFilePath)
        {
            try
            {
                // 读取默认支持配置
                var defaultConfig = FileManager.ObjectFromFile<SupportSensorConfigModel>(CommonFolderHelper.DefaultSupportSensorPath);
                // Both files are read as SupportSensorConfigModel; if either yields null, no
                // merged file is produced and the upload is reported as failed.
                var exportedConfig = FileManager.ObjectFromFile<SupportSensorConfigModel>(configFilePath);

                if (defaultConfig == null || exportedConfig == null)
                {
                    return null;
                }

                // 合并传感器列表：以默认配置为基础，追加导出配置中的自定义厂商
                var defaultVendors = new HashSet<string> { "NovaStar", "Nenghui", "JXCT" };
                var mergedSensors = new List<SensorInfo>();

                // 添加默认配置中的所有传感器
                if (defaultConfig.Sensors != null)
                {
                    mergedSensors.AddRange(defaultConfig.Sensors);
                }

                // 添加导出配置中的自定义厂商传感器（排除同名厂商，避免重复）
                if (exportedConfig.Sensors != null)
                {
                    mergedSensors.AddRange(exportedConfig.Sensors.Where(s => !defaultVendors.Contains(s.VendorAliasName)));
                }

                var mergedConfig = new SupportSensorConfigModel
                {
                    OsFileNodePath = defaultConfig.OsFileNodePath,
                    Sensors = mergedSensors
                };

                // 使用 CachePath，复用 supportSensorConfig.json 文件名
                string outputPath = CommonFolderHelper.GetCachePath("supportSensorConfig.json", "");
                // The path is returned only when the write reports success, so callers treat null
                // as a failed merge.
                if (FileManager.WriteJsonToFile(outputPath, mergedConfig))
                {
                    return outputPath;
                }

                return null;
            }
            catch (Exception ex)
            {
                NLogHelper.LogError($"合并传感器配置文件失败: {ex.Message}", ex);
                return null;
            }
        }

        #endregion

        #region 接口请求方法

        /// <summary>
        /// 设置功能输出对应的实体标签
        /// </summary>
        public Task<ResultData<FunPowerInfoForLCT>?> SetFunPowerLable(FunPowerInfoForLCT infoLCT)
        {
            // Every request wrapper below has this shape: the repository callback completes the
            // task with the raw result, which may be null, and callers check IsSuccess and Data
            // themselves.
            var tcs = new TaskCompletionSource<ResultData<FunPowerInfoForLCT>?>();
            _powerRepository?.SetFunPowerLable(infoLCT, result =>
            {
                tcs.SetResult(result);
                return;
            });
            return tcs.Task;
        }

        /// <summary>
        /// 获取级联通信卡采集状态
        /// </summary>
        public Task<ResultData<List<MFNSensorList>>?> GetMFNSensorInfo()
        {
            // The result lists sensor devices per card by ConnectIndex and PortIndex, which export
            // stores as MFNSensorList.
            var tcs = new TaskCompletionSource<ResultData<List<MFNSensorList>>?>();
            _externalDeviceRepository?.GetMFNSensorInfo(result =>
            {
                tcs.SetResult(result);
                return;
            });
            return tcs.Task;
        }

        /// <summary>
        /// 获取底板功能状态
        /// </summary>
        public Task<ResultData<FunPowerInfo>?> GetFunpowerInfo()
        {
            // Export stores Data as FunPowerInfo, whose FunStatusInfos feed both the label request
            // and the condition request on import.
            var tcs = new TaskCompletionSource<ResultData<FunPowerInfo>?>();
            _powerRepository?.GetFunpowerInfo(result =>
            {
                tcs.SetResult(result);
                return;
            });
            return tcs.Task;
        }

        /// <summary>
        /// 设置底板功能
        /// </summary>
        public Task<ResultData<List<FunPowerDataForSet>>?> SetFunpowerInfo(List<FunPowerDataForSet> dataSet)
        {
            var tcs = new TaskCompletionSource<ResultData<List<FunPowerDataForSet>>?>();
            _powerRepository?.SetFunpowerInfo(dataSet, result =>
            {
                tcs.SetResult(result);
                return;
            });
            return tcs.Task;
        }

        /// <summary>
        /// 获取多功能卡延时时间
        /// </summary>
        private Task<ResultData<FunctionDelayTime>?> GetFunDelayTimeAsync()
        {
            var tcs = new TaskCompletionSource<ResultData<FunctionDelayTime>?>();
            _powerRepository?.GetFunDelayTime(result =>
            {
                tcs.SetResult(result);
                return;
            });
            return tcs.Task;
        }

        /// <summary>
        /// 设置功能延时时间
        /// </summary>
        public Task<ResultData<FunctionDelayTime>?> SetFunDelayTime(FunctionDelayTime functionDelayTime)
        {
            var tcs = new TaskCompletionSource<ResultData<FunctionDelayTime>?>();
            _powerRepository?.SetFunDelayTime(functionDelayTime, result =>
            {
                tcs.SetResult(result);
                return;
            });
            return tcs.Task;
        }

        /// <summary>
        /// 设置底板在线卡型以及检测条件
        /// </summary>
        public Task<ResultData<List<FunPowerInfoSet>>?> SetFunPowerInfoByPowerIndex(FunPowerInfo funPowerInfo)
        {
            // The model is first converted into per-card condition lists before the request is
            // sent.
            var tcs = new TaskCompletionSource<ResultData<List<FunPowerInfoSet>>?>();
            // Null or empty input is answered at once with an empty success result, and no request
            // is sent.
            if (funPowerInfo?.FunStatusInfos == null || funPowerInfo.FunStatusInfos.Count == 0)
            {
                tcs.SetResult(ResultData<List<FunPowerInfoSet>>.Success(new List<FunPowerInfoSet>()));
                return tcs.Task;
            }

            var funPowerInfoSetList = new List<FunPowerInfoSet>();
            foreach (var funStatusInfo in funPowerInfo.FunStatusInfos)
            {
                // Each card keeps its ConnectIndex and PortIndex, and every power becomes a
                // condition with only PowerIndex and Status.
                var funPowerInfoSet = new FunPowerInfoSet
                {
                    ConnectIndex = funStatusInfo.ConnectIndex,
                    PortIndex = funStatusInfo.PortIndex,
                    Conditions = new List<OnePower>()
                };
                if (funStatusInfo.PowesrInfo != null)
                {
                    foreach (var onePower in funStatusInfo.PowesrInfo)
                    {
                        funPowerInfoSet.Conditions.Add(new OnePower
                        {
                            PowerIndex = onePower.PowerIndex,
                            Status = onePower.Status
                        });
                    }
                }
                // A card without power entries is still sent, with an empty condition list.
                funPowerInfoSetList.Add(funPowerInfoSet);
            }

            _powerRepository?.SetFunPowerInfoByPowerIndex(funPowerInfoSetList, result =>
            {
                tcs.SetResult(result);
                return;
            });
            return tcs.Task;
        }

        /// <summary>
        /// 获取是否支持Lora模块
        /// </summary>
        private Task<ResultData<LoraInfo>?> GetIsSupportLora()
        {
            // Both export and import use Data.IsExisted from this probe to decide whether the RF
            // part applies.
            var tcs = new TaskCompletionSource<ResultData<LoraInfo>?>();
            _externalDeviceRepository?.IsSupportLora(result =>
            {
                tcs.SetResult(result);
                return;
            });
            return tcs.Task;
        }

        /// <summary>
        /// 获取RF配置信息
        /// </summary>
        private Task<ResultData<RFManageInfo>?> GetRFInfoAsync()
        {
            var tcs = new TaskCompletionSource<ResultData<RFManageInfo>?>();
            _externalDeviceRepository?.GetRFInfo(result =>
            {
                tcs.SetResult(result);
                return;
            });
            return tcs.Task;
        }

        /// <summary>
        /// 设置RF配置信息
        /// </summary>
        private Task<ResultData<object>?> SetRFConfigAsync(RFManageInfo rfConfig)
        {
            var tcs = new TaskCompletionSource<ResultData<object>?>();
            _externalDeviceRepository?.SetRFInfo(rfConfig, result =>
            {
                tcs.SetResult(result);
                return;
            });
            return tcs.Task;
        }

        /// <summary>
        /// 获取传感器配置信息
        /// </summary>
        private Task<ResultData<SensorList>?> GetSensorInfo()
        {
            var tcs = new TaskCompletionSource<ResultData<SensorList>?>();
            _externalDeviceRepository?.GetSensorInfo(result =>
            {
                tcs.SetResult(result);
                return;
            });
            return tcs.Task;
        }

        /// <summary>
        /// 设置传感器配置信息
        /// </summary>
        private Task<ResultData<SensorList>?> SetSensorInfo(SensorList reqData)
        {
            var tcs = new TaskCompletionSource<ResultData<SensorList>?>();
            _externalDeviceRepository?.SetSensorInfo(reqData, result =>
            {
                tcs.SetResult(result);
                return;
            });
            return tcs.Task;
        }

        /// <summary>
        /// 获取当前选中的传感器厂商
        /// </summary>
        private string GetSelectedSensorVendor(SensorList sensorList)
        {
            // A null list or an empty sensor collection means no vendor is selected.
            if (sensorList?.Sensors == null || sensorList.Sensors.Count == 0)
            {
                return null;
            }

            // Only the first connected sensor counts, even if several are marked Connected.
            var selectedSensor = sensorList.Sensors.FirstOrDefault(s => s.Connected);
            return selectedSensor?.VendorAliasName;
        }

        private string GetSensorVendorConfigPath(string vendorName)
        {
            if (string.IsNullOrEmpty(vendorName))
            {
                return null;
            }
            // The expected file is the vendor name plus ".json" in the sensor config folder; null
            // is returned when it is absent.
            string filePath = Path.Combine(Path.Combine(CommonFolderHelper.SensorConfigFolder, vendorName + ".json"));
            if (File.Exists(filePath))
            {
                return filePath;
            }
            return null;
        }

        private string GetSensorConfigFolderPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "NovaIPC", "SensorConfig");
        }

        /// <summary>
        /// Data.SensorDir serves both as the upload target directory and as the base of the update
        /// notice path.
        /// </summary>
        private Task<ResultData<SensorCheckPath>?> GetSensorPath()
        {
            var tcs = new TaskCompletionSource<ResultData<SensorCheckPath>?>();
            _externalDeviceRepository?.GetSensorPath(result =>
            {
                tcs.SetResult(result);
                return;
            });
            return tcs.Task;
        }

        /// <summary>
        /// Carries the remote file path and the MD5 of the uploaded file so the device can match
        /// the notice to the upload.
        /// </summary>
        private Task<ResultData<SensorUpdateConfig>?> SetSensorUpdateConfig(SensorUpdateConfig reqData)
        {
            var tcs = new TaskCompletionSource<ResultData<SensorUpdateConfig>?>();
            _externalDeviceRepository?.SetSensorUpdateConfig(reqData, result =>
            {
                tcs.SetResult(result);
                return;
            });
            return tcs.Task;
        }
        #endregion
    }
}
