/*
 * Exports and imports a device's screen topology for quick configuration: the redundancy (backup
 * port) layout, the receiver card configuration file and the screen connection layout. Export
 * reads link states, asks the device to back up its receiver card settings, downloads that file,
 * then reads the screen config, and keeps whichever pieces succeeded. Import runs in a fixed
 * order: receiver card first (upload, restore request, progress polling), then redundancy, then
 * topology. When the device auto-matches screen resolution, import also fills CompleteActionData
 * so a later CompleteTopologyImportAsync call can check resolution and resend redundancy and
 * topology. Every device call is callback-based and wrapped in a TaskCompletionSource, and all of
 * them share the repository and device fields, which CompleteTopologyImportAsync rebinds.
 */
using Brireria.Base.Log;
using Brireria.Base.Utils.Helper;
using Brireria.Bll.Device.QuickConfig.Models;
using brireria.Core.Device;
using Brireria.Core.Device.Control.ScreenConfig;
using Brireria.Core.Device.Control.ScreenConfig.Model;
using Brireria.Core.Device.Log;
using Brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using brireria.Core.Device.Protocol;
using Config;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Brireria.Base.Network.Http.Interface;

namespace Brireria.Bll.Device.QuickConfig.Handlers
{
    /// <summary>
    /// 屏幕拓扑配置处理器（接收卡配置、拓扑、冗余）
    /// </summary>
    public class ScreenTopologyHandler : IConfigHandler
    {
        /// <summary>
        /// Set in the constructor from the device passed in and replaced by
        /// CompleteTopologyImportAsync, so every later device request goes to the device bound most
        /// recently.
        /// </summary>
        private IScreenControlRepository? _screenControlRepository;
        /// <summary>
        /// Used to build a fresh DeviceControlRepositories when downloading files, and checked
        /// before a receiver card import is attempted.
        /// </summary>
        private DeviceModel? _deviceModel;

        /// <summary>
        /// Written into the export directory, and stored on the config item only as a bare file
        /// name, so import resolves it against whatever import directory it is given.
        /// </summary>
        private const string ReceiverCardFileName = "receiver_card.bin";

        /// <summary>
        /// 快速配置-屏幕拓扑目录（与旧监控/定时任务分开，空间不足时可整目录删除）
        /// </summary>
        private static string QuickConfigTopologyFolder => Path.Combine(CommonFolderHelper.ConfigFolder, "QuickConfigTopology");

        /// <summary>
        /// 初始化处理器
        /// </summary>
        /// <param name="device">设备数据</param>
        public ScreenTopologyHandler(DeviceModel device)
        {
            // Stores the device and takes its screen control repository; both fields can later be
            // replaced by CompleteTopologyImportAsync.
            _deviceModel = device;
            var repositories = new DeviceControlRepositories(device);
            _screenControlRepository = repositories.ScreenControlRepository;
            // Creates the quick-config topology folder under the config folder when it does not
            // exist yet.
            if (!Directory.Exists(QuickConfigTopologyFolder))
            {
                Directory.CreateDirectory(QuickConfigTopologyFolder);
            }
        }

        /// <summary>
        /// 导出屏幕拓扑配置
        /// </summary>
        /// <param name="device">设备数据</param>
        /// <param name="exportDirectory">导出目录（用于保存接收卡配置文件）</param>
        /// <param name="progress">进度回调</param>
        /// <param name="cancellationToken">取消令牌</param>
        /// <returns>配置项</returns>
        public async Task<IConfigItem> ExportAsync(DeviceModel device, string exportDirectory, IProgress<ConfigProgressInfo>? progress, CancellationToken cancellationToken = default)
        {
            // Created before the try so the catch can return whatever sections were already filled
            // in before an exception.
            var configItem = new ScreenTopologyConfigItem();

            try
            {
                // With an empty export directory nothing is created, and Path.Combine below yields
                // just the file name, which is relative to the current working directory.
                if (!string.IsNullOrEmpty(exportDirectory) && !Directory.Exists(exportDirectory))
                {
                    Directory.CreateDirectory(exportDirectory);
                }

                // 1. 导出当前冗余信息（BackupPortsInfo）
                var linkResult = await GetLinkStatesAsync();
                // Only a successful, non-empty link list is converted; otherwise BackupPortsInfo
                // is left as the config item sets it.
                if (linkResult != null && linkResult.IsSuccess && linkResult.Data != null && linkResult.Data.Count > 0)
                {
                    configItem.BackupPortsInfo = ConvertToBackupPortsInfo(linkResult.Data);
                }

                // 2. 导出接收卡配置
                var receiverCardResult = await ExportReceiverCardConfigAsync();
                if (receiverCardResult != null && receiverCardResult.IsSuccess && receiverCardResult.Data != null)
                {
                    // 将接收卡配置数据保存为文件到导出目录
                    var filePath = Path.Combine(exportDirectory, ReceiverCardFileName);
                    // The bytes go to disk, and only the file name is kept on the item, so the
                    // exported folder can be moved as a whole.
                    File.WriteAllBytes(filePath, receiverCardResult.Data);
                    configItem.ReceiverCardFilePath = ReceiverCardFileName;
                }

                // 3. 导出连屏配置信息
                var topologyResult = await ExportTopologyConfigAsync();
                if (topologyResult != null && topologyResult.IsSuccess && topologyResult.Data != null)
                {
                    // The ScreenConfigInfo from the device is stored as is; ImportAsync later
                    // sends this same object back.
                    configItem.TopologyConfig = topologyResult.Data;
                }

                // Returns normally even when some sections were skipped; the caller sees a failure
                // only as a missing section.
                return configItem;
            }
            catch (Exception ex)
            {
                // Any exception is logged and the partly filled item is returned rather than
                // rethrown.
                NLogHelper.LogError($"导出屏幕拓扑配置失败: {ex.Message}", ex, "ExportAsync");
                return configItem;
            }
        }

        /// <summary>
        /// 将PortLinkInfo列表转换为BackupPortsInfo格式
        /// </summary>
        /// <param name="ports">端口列表</param>
        /// <returns>BackupPortsInfo</returns>
        private BackupPortsInfo ConvertToBackupPortsInfo(List<PortLinkInfo> ports)
        {
            // Adds all main ports first, then all backup ports, converting the 0-based PortIndex
            // and BelongPort to 1-based numbers. Example: port 0 main and port 1 backing up port 0
            // give [{portNO 1, main, BelongMainPort -1}, {portNO 2, backup, BelongMainPort 1}]. A
            // null list makes the loop condition i < null false, so an empty info is returned.
            var info = new BackupPortsInfo();

            // 先添加所有主端口
            for (int i = 0; i < ports?.Count; i++)
            {
                if (ports[i].IsMasterPort)
                {
                    var backupPort = new BackupPortInfo
                    {
                        portNO = ports[i].PortIndex + 1,  // PortIndex从0开始，portNO从1开始
                        IsMainPort = true,
                        BelongMainPort = -1
                    };
                    // Main ports use BelongMainPort -1 because they belong to no other port.
                    info.RedundancyPortsInfoList.Add(backupPort);
                }
            }

            // 再添加所有备份端口
            for (int i = 0; i < ports?.Count; i++)
            {
                if (!ports[i].IsMasterPort)
                {
                    var backupPort = new BackupPortInfo
                    {
                        portNO = ports[i].PortIndex + 1,  // PortIndex从0开始，portNO从1开始
                        IsMainPort = false,
                        BelongMainPort = ports[i].BelongPort + 1  // BelongPort也从0开始，需要转换
                    };
                    // Backup ports keep their list order from the input within the second group.
                    info.RedundancyPortsInfoList.Add(backupPort);
                }
            }

            // The list order is mains then backups, whatever order the device reported them in.
            return info;
        }

        /// <summary>
        /// 批量导入队列：先发接收卡配置，再对 BackupPortsInfo / 拓扑发 Set 请求。
        /// </summary>
        /// <param name="device">设备数据</param>
        /// <param name="importDirectory">导入目录（用于读取接收卡配置文件）</param>
        /// <param name="configItem">配置项</param>
        /// <param name="cancellationToken">取消令牌</param>
        /// <returns>导入结果</returns>
        public async Task<ImportResult> ImportAsync(DeviceModel device, string importDirectory, IConfigItem configItem, CancellationToken cancellationToken = default)
        {
            // Starts as success; any failing sub-step sets it to false, while skipped steps still
            // record success with a skip message.
            var result = new ImportResult { IsSuccess = true };

            var topologyConfigItem = configItem as ScreenTopologyConfigItem;
            // A wrong item type returns early with a single screenTopology failure, and nothing is
            // sent to the device.
            if (topologyConfigItem == null)
            {
                result.IsSuccess = false;
                result.SubItemResults = new List<SubItemImportResult>
                {
                    new SubItemImportResult { SubKey = "screenTopology", IsSuccess = false, ErrorMessage = "QuickConfig_ErrConfigTypeMismatch" }
                };
                return result;
            }

            try
            {
                // A missing import directory is created, so the file lookup below simply finds
                // nothing and falls back to the inline data.
                if (!string.IsNullOrEmpty(importDirectory) && !Directory.Exists(importDirectory))
                {
                    Directory.CreateDirectory(importDirectory);
                }

                // 1. 导入接收卡配置（按设备能力检测，不支持则跳过并提示）
                if (ConfigDefinitionManager.Instance.IsSubItemSupported("screenTopology", "receiverCard", device))
                {
                    byte[]? receiverCardData = null;

                    // A file named by the config item is preferred; ReceiverCardConfig bytes
                    // stored inline on the item are only the fallback when no file was read.
                    if (!string.IsNullOrEmpty(topologyConfigItem.ReceiverCardFilePath))
                    {
                        var filePath = Path.Combine(importDirectory, topologyConfigItem.ReceiverCardFilePath);
                        // Rejects names that resolve outside the import directory, for example
                        // "../other.bin"; it only logs a warning, and the inline data below may
                        // still be used.
                        if (!IsPathInsideFolder(importDirectory, filePath))
                        {
                            NLogHelper.LogWarn($"接收卡配置文件路径不在导入目录内: {topologyConfigItem.ReceiverCardFilePath}", "ImportAsync");
                        }
                        else if (File.Exists(filePath))
                        {
                            receiverCardData = File.ReadAllBytes(filePath);
                        }
                    }

                    // The inline bytes are taken only when no file was read and they are
                    // non-empty.
                    if (receiverCardData == null && topologyConfigItem.ReceiverCardConfig != null && topologyConfigItem.ReceiverCardConfig.Length > 0)
                    {
                        receiverCardData = topologyConfigItem.ReceiverCardConfig;
                    }

                    // No bytes from either source means the step is recorded as skipped, still
                    // with success.
                    if (receiverCardData != null && receiverCardData.Length > 0)
                    {
                        // Runs the whole upload, restore and polling sequence, which can take up
                        // to the polling timeout.
                        var receiverCardResult = await ImportReceiverCardConfigAsync(receiverCardData);
                        if (receiverCardResult?.IsSuccess == true)
                        {
                            result.SubItemResults.Add(new SubItemImportResult { SubKey = "receiverCard", IsSuccess = true, ErrorMessage = "QuickConfig_ReceiverCardImportSuccess" });
                        }
                        else
                        {
                            // A receiver card failure marks the whole import failed but does not
                            // stop the redundancy and topology steps below.
                            result.IsSuccess = false;
                            result.SubItemResults.Add(new SubItemImportResult { SubKey = "receiverCard", IsSuccess = false, ErrorMessage = "QuickConfig_ReceiverCardImportFailed" });
                        }
                    }
                    else
                    {
                        // Success with a skip message, so missing receiver card data never fails
                        // the import.
                        result.SubItemResults.Add(new SubItemImportResult { SubKey = "receiverCard", IsSuccess = true, ErrorMessage = "QuickConfig_ReceiverCardSkippedNoData" });
                    }
                }
                else
                {
                    // An unsupported device gets a skip entry marked successful, keyed the same as
                    // a real result.
                    result.SubItemResults.Add(new SubItemImportResult { SubKey = "receiverCard", IsSuccess = true, ErrorMessage = "QuickConfig_ReceiverCardSkippedNotSupported" });
                }

                // 2. 导入连屏配置（topologyConfigItem.TopologyConfig 为 ScreenConfigInfo）
                if (topologyConfigItem.TopologyConfig != null)
                {
                    // 当设备开启自动适配屏幕分辨率配置时方发送
                    int screenWidth = 0;
                    int screenHeight = 0;
                    // With auto resolution matching on, the screen extent is computed from the
                    // layout. Only a positive width and height make the caller run
                    // CompleteTopologyImportAsync later; redundancy and topology are still sent
                    // right away below.
                    if (device?.SFConfig?.ConfigInfo?.Resolution?.AutoScreenMatchingResolution == true)
                    {
                        CalculateScreenMaxInfo(topologyConfigItem.TopologyConfig, out screenWidth, out screenHeight);
                        if (screenWidth > 0 && screenHeight > 0)
                        {
                            result.RequiresCompleteAction = true;
                            result.CompleteActionData = new CompleteTopologyData
                            {
                                TopologyConfig = topologyConfigItem.TopologyConfig,
                                BackupPortsInfo = topologyConfigItem.BackupPortsInfo,
                                Width = screenWidth,
                                Height = screenHeight
                            };
                        }
                    }

                    // 2.1 先导入冗余信息（BackupPortsInfo）
                    var backupPortsResult = await SendBackupPortsInfoFromConfigAsync(topologyConfigItem.BackupPortsInfo);
                    // A redundancy failure does not fail the import; it only switches the topology
                    // message to the "backup failed" variant.
                    bool backupPortsSuccess = backupPortsResult;

                    // 2.2 再导入连屏配置
                    var importResult = await ImportTopologyConfigAsync(topologyConfigItem.TopologyConfig);
                    // A null result, from a null task value, counts as failure here.
                    if (importResult?.IsSuccess == true)
                    {
                        if (!backupPortsSuccess)
                        {
                            result.SubItemResults.Add(new SubItemImportResult { SubKey = "topology", IsSuccess = true, ErrorMessage = "QuickConfig_TopologyImportSuccessBackupFailed" });
                        }
                        else
                        {
                            result.SubItemResults.Add(new SubItemImportResult { SubKey = "topology", IsSuccess = true, ErrorMessage = "QuickConfig_TopologyImportSuccess" });
                        }
                    }
                    else
                    {
                        // Only a topology failure, besides a receiver card failure, sets the
                        // overall result to failed.
                        result.IsSuccess = false;
                        NLogHelper.LogWarn($"连屏配置导入失败: {importResult?.OriginalMessage ?? "未知错误"}", "ImportAsync");
                        result.SubItemResults.Add(new SubItemImportResult { SubKey = "topology", IsSuccess = false, ErrorMessage = "QuickConfig_TopologyImportFailed" });
                    }
                }
                else
                {
                    // No topology also means no redundancy is sent, because both are sent only
                    // inside the branch above.
                    result.SubItemResults.Add(new SubItemImportResult { SubKey = "topology", IsSuccess = true, ErrorMessage = "QuickConfig_TopologySkippedNoData" });
                }

                return result;
            }
            catch (Exception ex)
            {
                // An exception throws away the sub-results gathered so far and replaces them with
                // one screenTopology failure.
                result.IsSuccess = false;
                NLogHelper.LogError($"导入屏幕拓扑配置异常: {ex.Message}", ex, "ImportAsync");
                result.SubItemResults = new List<SubItemImportResult>
                {
                    new SubItemImportResult { SubKey = "screenTopology", IsSuccess = false, ErrorMessage = "QuickConfig_TopologyImportFailed" }

                };
                return result;
            }
        }

        /// <summary>
        /// 验证导入数据是否与设备匹配
        /// </summary>
        /// <param name="device">设备数据</param>
        /// <param name="configItem">配置项</param>
        /// <returns>验证结果</returns>
        public bool Validate(DeviceModel device, IConfigItem configItem)
        {
            // Only the item type is checked; device-specific support is decided per sub-item
            // inside ImportAsync.
            if (configItem is not ScreenTopologyConfigItem)
            {
                return false;
            }

            return true;
        }

        /// <inheritdoc />
        public List<ConfigSubItemDefinition> GetSubItemDefinitions()
        {
            // These SubKey values match the keys ImportAsync uses in its sub-results and the
            // support check.
            return new List<ConfigSubItemDefinition>
            {
                new ConfigSubItemDefinition { SubKey = "receiverCard", DisplayName = "QuickConfig_ReceiverCard" },
                new ConfigSubItemDefinition { SubKey = "topology", DisplayName = "QuickConfig_Topology" }
            };
        }

        #region 私有方法

        /// <summary>
        /// 判断文件路径是否位于指定目录之内
        /// </summary>
        /// <param name="folder">目录</param>
        /// <param name="filePath">文件路径</param>
        /// <returns>是否位于目录内</returns>
        private static bool IsPathInsideFolder(string folder, string filePath)
        {
            // An empty folder is treated as the current directory. A trailing separator is added
            // so that a folder "C:\a" does not accept "C:\ab\file".
            var baseFull = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            if (!baseFull.EndsWith(Path.DirectorySeparatorChar) && !baseFull.EndsWith(Path.AltDirectorySeparatorChar))
            {
                baseFull += Path.DirectorySeparatorChar;
            }
            var fullPath = Path.GetFullPath(filePath);
            // Both paths are fully resolved first, so ".." segments are collapsed before the
            // prefix test, which ignores case.
            return fullPath.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 导出接收卡配置
        /// </summary>
        /// <returns>接收卡配置数据</returns>
        private async Task<ResultData<byte[]>> ExportReceiverCardConfigAsync()
        {
            // Two device steps run in order: trigger a backup that yields a file path on the
            // device, then download that file; either failure returns null data with the device's
            // code and message when it has them.
            try
            {
                // 1. 触发接收卡配置回读
                var triggerResult = await TriggerReceiverCardBackupAsync();
                if (triggerResult == null || !triggerResult.IsSuccess || triggerResult.Data == null)
                {
                    NLogHelper.LogWarn($"触发接收卡配置回读失败: {triggerResult?.OriginalMessage ?? "未知错误"}", "ExportReceiverCardConfigAsync");
                    // When the trigger returns no result, code 0 and a localized message are used.
                    return ResultData<byte[]>.Create(triggerResult?.Code ?? 0, null,
                        triggerResult?.OriginalMessage ?? ResourceDictionaryManager.GetResource("QuickConfig_ErrTriggerBackupFailed"));
                }

                ReceiveCardBackupFileBean backupFileBean = triggerResult.Data;
                // A response is accepted only when the device reports the backup itself succeeded
                // and gives a non-blank file path.
                if (backupFileBean.IsSuccess != true || string.IsNullOrWhiteSpace(backupFileBean.BackupFilePath))
                {
                    NLogHelper.LogWarn("接收卡配置回读未完成或文件路径为空", "ExportReceiverCardConfigAsync");
                    return ResultData<byte[]>.Create(0, null, ResourceDictionaryManager.GetResource("QuickConfig_ErrBackupIncomplete"));
                }

                // 2. 从设备下载接收卡配置文件
                var downloadResult = await DownloadReceiverCardConfigAsync(backupFileBean.BackupFilePath);
                if (downloadResult == null || !downloadResult.IsSuccess || downloadResult.Data == null)
                {
                    NLogHelper.LogWarn($"下载接收卡配置文件失败: {downloadResult?.OriginalMessage ?? "未知错误"}", "ExportReceiverCardConfigAsync");
                    return ResultData<byte[]>.Create(downloadResult?.Code ?? 0, null,
                        downloadResult?.OriginalMessage ?? ResourceDictionaryManager.GetResource("QuickConfig_ErrDownloadFailed"));
                }

                // Returns the downloaded bytes with code 0 and a localized success message.
                return ResultData<byte[]>.Create(0, downloadResult.Data, ResourceDictionaryManager.GetResource("QuickConfig_BackupSuccess"));
            }
            catch (Exception ex)
            {
                NLogHelper.LogError($"导出接收卡配置异常: {ex.Message}", ex, "ExportReceiverCardConfigAsync");
                // Exceptions become a result with null data and the exception message, so
                // ExportAsync just skips the receiver card file.
                return ResultData<byte[]>.Create(0, null, ex.Message);
            }
        }

        /// <summary>
        /// 触发接收卡配置回读
        /// </summary>
        /// <returns>回读文件响应</returns>
        private Task<ResultData<ReceiveCardBackupFileBean>> TriggerReceiverCardBackupAsync()
        {
            var tcs = new TaskCompletionSource<ResultData<ReceiveCardBackupFileBean>>();

            // The device callback completes the task; SetResult is called once per request.
            _screenControlRepository?.BackupFirstReceiveCardInfo(result =>
            {
                tcs.SetResult(result);
            });

            return tcs.Task;
        }

        /// <summary>
        /// 从设备下载接收卡配置文件
        /// </summary>
        /// <param name="remoteFilePath">远程文件路径</param>
        /// <returns>文件数据</returns>
        private async Task<ResultData<byte[]>> DownloadReceiverCardConfigAsync(string remoteFilePath)
        {
            try
            {
                // Downloads need the device model because a new repository set is built from it
                // here rather than reusing the stored screen repository.
                if (_deviceModel == null)
                {
                    return ResultData<byte[]>.Create(0, null, "DeviceModel为空，无法下载文件");
                }

                // 创建临时文件路径
                var tempFilePath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".bin");

                // 使用DeviceControlRepositories的LogRepository下载文件
                var repositories = new DeviceControlRepositories(_deviceModel);
                // The log repository's DownloadLog is used to fetch the receiver card backup file.
                var logRepository = repositories.LogRepository;
                
                if (logRepository == null)
                {
                    return ResultData<byte[]>.Create(0, null, "LogRepository为空，无法下载文件");
                }

                // Completed from inside the download callback on every branch, so the await below
                // resumes whatever the outcome.
                var tcsDownload = new TaskCompletionSource<ResultData<byte[]>>();
                var cancellationTokenSource = new CancellationTokenSource();

                // Downloads the remote file into a random temp file; the result is the file
                // contents, not the path.
                logRepository.DownloadLog(
                    tempFilePath,
                    remoteFilePath,
                    result =>
                    {
                        try
                        {
                            // On success the temp file is read fully into memory and then deleted;
                            // a failed delete is only logged and the data is still returned.
                            if (result.IsSuccess)
                            {
                                if (File.Exists(tempFilePath))
                                {
                                    var fileData = File.ReadAllBytes(tempFilePath);
                                    try
                                    {
                                        File.Delete(tempFilePath);
                                    }
                                    catch (Exception ex)
                                    {
                                        NLogHelper.LogWarn($"删除临时文件失败: {ex.Message}", "DownloadReceiverCardConfigAsync");
                                    }
                                    tcsDownload.SetResult(ResultData<byte[]>.Create(0, fileData, "下载成功"));
                                }
                                else
                                {
                                    // A reported success with no local file still completes with
                                    // null data, which ExportReceiverCardConfigAsync treats as a
                                    // failed download.
                                    tcsDownload.SetResult(ResultData<byte[]>.Create(0, null, "下载的文件不存在"));
                                }
                            }
                            else
                            {
                                NLogHelper.LogWarn($"下载接收卡配置文件失败: {result.Message}", "DownloadReceiverCardConfigAsync");
                                // The device's own code and message are passed through on failure.
                                tcsDownload.SetResult(ResultData<byte[]>.Create(result.Code, null, result.Message));
                            }
                        }
                        catch (Exception ex)
                        {
                            NLogHelper.LogError($"下载接收卡配置文件回调异常: {ex.Message}", ex, "DownloadReceiverCardConfigAsync");
                            // Exceptions inside the callback still complete the task, so the await
                            // does not wait on an error.
                            tcsDownload.SetResult(ResultData<byte[]>.Create(0, null, ex.Message));
                        }
                    },
                    (bytesTransferred, totalBytes) =>
                    {
                        // 进度回调（可选，这里不输出日志避免日志过多）
                    },
                    cancellationTokenSource.Token);

                // Blocks this method until the callback has run.
                return await tcsDownload.Task;
            }
            catch (Exception ex)
            {
                NLogHelper.LogError($"下载接收卡配置文件异常: {ex.Message}", ex, "DownloadReceiverCardConfigAsync");
                return ResultData<byte[]>.Create(0, null, ex.Message);
            }
        }

        /// <summary>
        /// 导入接收卡配置
        /// </summary>
        /// <param name="configData">配置数据</param>
        /// <returns>操作结果</returns>
        private async Task<ResultData<bool>> ImportReceiverCardConfigAsync(byte[] configData)
        {
            try
            {
                // Either missing field returns a localized failure without touching the file
                // system.
                if (_deviceModel == null || _screenControlRepository == null)
                {
                    return ResultData<bool>.Create(0, false, ResourceDictionaryManager.GetResource("QuickConfig_ReceiverCardImportFailed"));
                }

                // Empty data is rejected here even though ImportAsync already filters it.
                if (configData == null || configData.Length == 0)
                {
                    return ResultData<bool>.Create(0, false, ResourceDictionaryManager.GetResource("QuickConfig_ErrReceiverCardDataEmpty"));
                }

                // 1. 将配置数据保存为本地文件（服务器端）
                string tempFilePath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".bin");
                try
                {
                    // A write failure returns here, before the try whose finally removes the temp
                    // file.
                    File.WriteAllBytes(tempFilePath, configData);
                }
                catch (Exception ex)
                {
                    NLogHelper.LogError($"保存临时文件失败: {ex.Message}", ex, "ImportReceiverCardConfigAsync");
                    return ResultData<bool>.Create(0, false, $"{ResourceDictionaryManager.GetResource("QuickConfig_ErrSaveTempFileFailed")}: {ex.Message}");
                }

                try
                {
                    // 2. 计算文件的 MD5 校验值
                    string md5Value = FileManager.GetMD5WithFilePath(tempFilePath);
                    // A blank MD5 aborts before the upload, because the restore request below must
                    // carry it.
                    if (string.IsNullOrWhiteSpace(md5Value))
                    {
                        return ResultData<bool>.Create(0, false, ResourceDictionaryManager.GetResource("QuickConfig_ErrMD5CalculationFailed"));
                    }

                    // 3. 生成远程文件路径
                    string fileName = Path.GetFileName(tempFilePath);
                    // The remote name reuses the random temp file name, so each import uploads to
                    // a new file in a fixed device folder.
                    string remoteFilePath = $"/sdcard/nova/viplex_terminal/receive_card/recover/recover_local/{fileName}";

                    // 4. 上传文件到设备
                    var uploadResult = await UploadReceiverCardConfigFileAsync(tempFilePath, remoteFilePath);
                    // Upload failure returns the device code and message, falling back to a
                    // localized upload error.
                    if (uploadResult == null || !uploadResult.IsSuccess)
                    {
                        NLogHelper.LogWarn($"上传接收卡配置文件失败: {uploadResult?.OriginalMessage ?? "未知错误"}", "ImportReceiverCardConfigAsync");
                        return ResultData<bool>.Create(uploadResult?.Code ?? 0, false,
                            uploadResult?.OriginalMessage ?? ResourceDictionaryManager.GetResource("QuickConfig_ErrUploadFailed"));
                    }

                    // 5. 配置恢复请求（使用FilePath和Md5方式）
                    var configRequest = new ReceiveCardConfigRequest
                    {
                        ResolveType = 1, // 纯数据解析物理接收卡
                        SolidityRequired = true, // 固化配置
                        RcParamBackUpList = new List<RcParamBackUpItem>
                        {
                            new RcParamBackUpItem
                            {
                                // The restore request points at the uploaded file and carries its
                                // MD5, so the device restores exactly that upload.
                                FilePath = remoteFilePath,
                                Md5 = md5Value,
                                PortIndex = 255, // 默认值
                                ConnectedIndex = 65535 // 默认值
                            }
                        }
                    };

                    // 6. 设置接收卡配置
                    var restoreResult = await RestoreReceiveCardConfigAsync(configRequest);
                    // A rejected restore request returns before any polling.
                    if (restoreResult == null || !restoreResult.IsSuccess)
                    {
                        NLogHelper.LogWarn($"接收卡配置恢复失败: {restoreResult?.OriginalMessage ?? "未知错误"}", "ImportReceiverCardConfigAsync");
                        return ResultData<bool>.Create(restoreResult?.Code ?? 0, false,
                            restoreResult?.OriginalMessage ?? ResourceDictionaryManager.GetResource("QuickConfig_ErrRestoreFailed"));
                    }

                    // 7. 轮询恢复进度
                    var pollResult = await PollRecoverProgressAsync();
                    // The final outcome comes from polling, since the restore request only starts
                    // the process on the device.
                    return pollResult;
                }
                finally
                {
                    // 清理临时文件
                    try
                    {
                        // This cleanup runs on every path after the temp file was written: early
                        // returns, success and exceptions.
                        if (File.Exists(tempFilePath))
                        {
                            File.Delete(tempFilePath);
                        }
                    }
                    catch (Exception ex)
                    {
                        NLogHelper.LogWarn($"删除临时文件失败: {ex.Message}", "ImportReceiverCardConfigAsync");
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions, including those from the awaited steps, become a failed result with
                // the exception message.
                NLogHelper.LogError($"导入接收卡配置异常: {ex.Message}", ex, "ImportReceiverCardConfigAsync");
                return ResultData<bool>.Create(0, false, ex.Message);
            }
        }


        /// <summary>
        /// 上传接收卡配置文件
        /// </summary>
        /// <param name="localPath">本地文件路径</param>
        /// <param name="remotePath">远程文件路径</param>
        /// <returns>上传结果</returns>
        private Task<ResultData<GatewayFilePath>> UploadReceiverCardConfigFileAsync(string localPath, string remotePath)
        {
            var tcs = new TaskCompletionSource<ResultData<GatewayFilePath>>();

            // The cast on null selects the UploadFile overload that takes an HttpProgressCallback,
            // so no upload progress is reported.
            _screenControlRepository?.UploadFile(localPath, remotePath, result =>
            {
                tcs.SetResult(result);
            }, (HttpProgressCallback?)null);

            return tcs.Task;
        }

        /// <summary>
        /// 恢复接收卡配置
        /// </summary>
        /// <param name="configRequest">配置恢复请求</param>
        /// <returns>操作结果</returns>
        private Task<ResultData<object>> RestoreReceiveCardConfigAsync(ReceiveCardConfigRequest configRequest)
        {
            var tcs = new TaskCompletionSource<ResultData<object>>();

            // The callback's result, success or failure, completes the task as is.
            _screenControlRepository?.RestoreReceiveCardConfig(configRequest, result =>
            {
                tcs.SetResult(result);
            });

            return tcs.Task;
        }

        /// <summary>
        /// 轮询恢复进度
        /// </summary>
        /// <returns>操作结果</returns>
        private async Task<ResultData<bool>> PollRecoverProgressAsync()
        {
            // Polls every 1.5 s for at most 120 s, so roughly 80 polls at most, fewer when
            // requests are slow.
            const int pollIntervalMs = 1500;
            const int timeoutMs = 120000;

            var sw = Stopwatch.StartNew();
            // Elapsed time when the current run of "not started" replies began; null while the
            // restore is running or before any such reply.
            long? lastNotStartedAt = null;
            while (sw.ElapsedMilliseconds < timeoutMs)
            {
                var progressResult = await GetRecoverProgressAsync();
                // A failed progress request ends polling at once instead of retrying.
                if (progressResult is null || !progressResult.IsSuccess)
                {
                    NLogHelper.LogWarn($"获取恢复进度失败: {progressResult?.OriginalMessage ?? "未知错误"}", "PollRecoverProgressAsync");
                    return ResultData<bool>.Create(progressResult?.Code ?? 0, false, progressResult?.OriginalMessage ?? ResourceDictionaryManager.GetResource("QuickConfig_ErrGetProgressFailed"));
                }

                ReceiveCardRecoverProgressResponse? response = progressResult.Data;
                // A successful reply without data is treated as "no news" and polled again.
                if (response is null)
                {
                    await Task.Delay(pollIntervalMs);
                    continue;
                }

                // 1：恢复成功
                if (response.Status == 1)
                {
                    // Success is checked first, so status 1 wins even if an error message is also
                    // present.
                    return ResultData<bool>.Create(0, true, ResourceDictionaryManager.GetResource("QuickConfig_ReceiverCardImportSuccess"));
                }

                // 3：恢复失败
                if (response.Status == 3 || !string.IsNullOrEmpty(response.ErrorMsg))
                {
                    // Any non-empty ErrorMsg counts as failure, not only status 3; the device text
                    // is preferred over the localized fallback.
                    string err = string.IsNullOrEmpty(response.ErrorMsg) ? ResourceDictionaryManager.GetResource("QuickConfig_ErrRestoreFailed") : response.ErrorMsg!;
                    NLogHelper.LogWarn($"接收卡配置恢复失败: {err}", "PollRecoverProgressAsync");
                    return ResultData<bool>.Create(0, false, err);
                }

                // 0：未开始；2：恢复中
                if (response.Status == 0)
                {
                    // The ??= keeps the time of the first status 0 in a run. Example: status 0 at
                    // 3000 ms and again at every poll fails once elapsed reaches 33000 ms; a
                    // status 2 in between clears the timer.
                    lastNotStartedAt ??= sw.ElapsedMilliseconds;
                    if (sw.ElapsedMilliseconds - lastNotStartedAt.Value >= 30000)
                    {
                        NLogHelper.LogWarn("接收卡配置恢复未启动，超时", "PollRecoverProgressAsync");
                        return ResultData<bool>.Create(0, false, ResourceDictionaryManager.GetResource("QuickConfig_ErrRestoreNotStarted"));
                    }
                }
                else if (response.Status == 2)
                {
                    // Reaching "in progress" resets the not-started timer, so a later status 0
                    // gets a fresh 30 s.
                    lastNotStartedAt = null;
                }

                // Other status values fall through and are simply polled again.
                await Task.Delay(pollIntervalMs);
            }

            // Reached only when the 120 s budget runs out without a final status.
            NLogHelper.LogWarn("接收卡配置恢复超时", "PollRecoverProgressAsync");
            return ResultData<bool>.Create(0, false, ResourceDictionaryManager.GetResource("QuickConfig_ErrRestoreTimeout"));
        }

        /// <summary>
        /// 获取恢复进度
        /// </summary>
        /// <returns>恢复进度响应</returns>
        private Task<ResultData<ReceiveCardRecoverProgressResponse>> GetRecoverProgressAsync()
        {
            var tcs = new TaskCompletionSource<ResultData<ReceiveCardRecoverProgressResponse>>();

            // Each call issues one progress request; PollRecoverProgressAsync calls this on every
            // loop.
            _screenControlRepository?.GetRecoverProgress(result =>
            {
                tcs.SetResult(result);
            });

            return tcs.Task;
        }

        /// <summary>
        /// 按顺序发 Set：最大快选/冗余/拓扑。分辨率检查需要重启时不再发最大快选，待冗余与拓扑发送成功后触发设备重启。
        /// </summary>
        public async Task<bool> CompleteTopologyImportAsync(DeviceModel device, CompleteTopologyData completeData, Action? onNeedReboot = null, CancellationToken cancellationToken = default)
        {
            try
            {
                // Without topology data nothing is sent and false is returned.
                if (completeData == null || completeData.TopologyConfig == null)
                {
                    NLogHelper.LogWarn("快速配置-屏幕拓扑完成时发送，数据为空", "CompleteTopologyImportAsync");
                    return false;
                }

                // Rebinds the shared fields to this device, so all requests below, and later
                // calls, go to it rather than the constructor's device.
                _deviceModel = device;
                var repositories = new DeviceControlRepositories(device);
                _screenControlRepository = repositories.ScreenControlRepository;

                // Set when the resolution check says the device must reboot; it suppresses the
                // real resolution send and triggers the reboot action at the end.
                bool sentOperationForReceiver = false;
                // 0. 设置最大快选（仅开启自动适配屏幕分辨率时；先查 checkResolutionStatus）
                if (device?.SFConfig?.ConfigInfo?.Resolution?.AutoScreenMatchingResolution == true
                    && _screenControlRepository != null
                    && completeData.Width > 0
                    && completeData.Height > 0)
                {
                    // The resolution step runs only with auto matching on, a repository, and a
                    // positive extent.
                    try
                    {
                        // Status 3 or 6 means a reboot is needed: onNeedReboot is invoked right
                        // away and the real resolution is not sent. Any other status sends the
                        // real resolution, and its failure is only logged.
                        var statusResult = await CheckResolutionStatusAsync(completeData.Width, completeData.Height, completeData.TopologyConfig);
                        // A missing status is logged as -1.
                        NLogHelper.LogInfo($"快速配置-屏幕拓扑完成时发送，分辨率适配检查，width={completeData.Width}, height={completeData.Height}, status={statusResult?.Data?.status ?? -1}", "CompleteTopologyImportAsync");
                        if (statusResult?.IsSuccess == true && statusResult.Data != null &&
                            (statusResult.Data.status == 3 || statusResult.Data.status == 6))
                        {
                            // LCD Resolution Match / RC Resolution Match：需要重启
                            sentOperationForReceiver = true;
                            onNeedReboot?.Invoke();
                        }
                        else
                        {
                            // Sends the screen extent computed by CalculateScreenMaxInfo during
                            // ImportAsync.
                            var screenResult = await SendRealScreenResolutionAsync(completeData.Width, completeData.Height);
                            if (!screenResult.IsSuccess)
                            {
                                NLogHelper.LogWarn($"快速配置-屏幕拓扑完成时发送，发送分辨率设置失败: {screenResult.OriginalMessage}", "CompleteTopologyImportAsync");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors here, including a faulted check task from a null callback result,
                        // are logged and the redundancy and topology steps still run.
                        NLogHelper.LogWarn($"快速配置-屏幕拓扑完成时发送，分辨率适配检查失败: {ex.Message}", "CompleteTopologyImportAsync");
                    }
                }

                // 1. 发送冗余信息（BackupPortsInfo）
                var backupPortsResult = await SendBackupPortsInfoFromConfigAsync(completeData.BackupPortsInfo);
                // A redundancy failure is logged only; the method continues to the topology step.
                if (!backupPortsResult)
                {
                    NLogHelper.LogWarn("快速配置-屏幕拓扑完成时发送，冗余信息发送失败", "CompleteTopologyImportAsync");
                }

                // 2. 再发送配屏信息（连屏配置）
                var importResult = await ImportTopologyConfigAsync(completeData.TopologyConfig);
                // A topology failure returns false and skips the reboot action even if the check
                // asked for one.
                if (importResult?.IsSuccess != true)
                {
                    NLogHelper.LogWarn($"快速配置-屏幕拓扑完成时发送，配屏信息发送失败: {importResult?.OriginalMessage ?? "未知错误"}", "CompleteTopologyImportAsync");
                    return false;
                }
                if (sentOperationForReceiver)
                {
                    // The reboot action is queued only after redundancy and topology were sent, so
                    // the device does not restart mid-sequence.
                    DeviceManager.Instance.UpdateDeviceAction(device.Sn, DeviceAction.Reboot);
                    NLogHelper.LogInfo("快速配置-屏幕拓扑完成时发送，冗余与配屏已发完，触发设备重启", "CompleteTopologyImportAsync");
                }
                NLogHelper.LogInfo($"快速配置-屏幕拓扑完成时发送，所有接口发送完成，是否触发重启: {sentOperationForReceiver}", "CompleteTopologyImportAsync");
                // True means the topology was accepted; resolution and redundancy failures are not
                // reflected in it.
                return true;
            }
            catch (Exception ex)
            {
                NLogHelper.LogError($"快速配置-屏幕拓扑完成时发送异常: {ex.Message}", ex, "CompleteTopologyImportAsync");
                return false;
            }
        }

        /// <summary>
        /// 发送配置文件中的冗余信息（BackupPortsInfo）
        /// </summary>
        /// <param name="backupPortsInfo">冗余端口信息</param>
        /// <returns>是否成功</returns>
        private async Task<bool> SendBackupPortsInfoFromConfigAsync(BackupPortsInfo? backupPortsInfo)
        {
            try
            {
                // No redundancy data counts as success, so callers treat a missing section as
                // nothing to send.
                if (backupPortsInfo == null || backupPortsInfo.RedundancyPortsInfoList == null || backupPortsInfo.RedundancyPortsInfoList.Count == 0)
                {
                    NLogHelper.LogInfo("配置文件中无冗余信息，跳过发送", "SendBackupPortsInfoFromConfigAsync");
                    return true;
                }

                // Completed from the callback with true only for a non-null successful result.
                var tcs = new TaskCompletionSource<bool>();

                _screenControlRepository?.SetBackupPortsInfo(backupPortsInfo, result =>
                {
                    if (result != null && result.IsSuccess)
                    {
                        tcs.SetResult(true);
                    }
                    else
                    {
                        NLogHelper.LogWarn($"发送冗余信息失败: {result?.OriginalMessage ?? "未知错误"}", "SendBackupPortsInfoFromConfigAsync");
                        tcs.SetResult(false);
                    }
                });

                // Returns once the device has answered the SetBackupPortsInfo request.
                return await tcs.Task;
            }
            catch (Exception ex)
            {
                NLogHelper.LogError($"发送冗余信息异常: {ex.Message}", ex, "SendBackupPortsInfoFromConfigAsync");
                return false;
            }
        }

        /// <summary>
        /// 获取设备链接状态
        /// 调用ScreenControlRepository的GetLinkStates方法
        /// </summary>
        /// <returns>端口链接状态列表</returns>
        private Task<ResultData<List<PortLinkInfo>>> GetLinkStatesAsync()
        {
            var tcs = new TaskCompletionSource<ResultData<List<PortLinkInfo>>>();

            // The raw result is passed through; ExportAsync checks success, data and count itself.
            _screenControlRepository?.GetLinkStates(result =>
            {
                tcs.SetResult(result);
            });

            return tcs.Task;
        }

        /// <summary>
        /// 导出连屏配置信息
        /// 调用ScreenControlRepository的GetScreenConfigInfo方法
        /// </summary>
        /// <returns>连屏配置信息</returns>
        private Task<ResultData<ScreenConfigInfo>> ExportTopologyConfigAsync()
        {
            var tcs = new TaskCompletionSource<ResultData<ScreenConfigInfo>>();

            // The returned ScreenConfigInfo becomes the TopologyConfig stored on the export item.
            _screenControlRepository?.GetScreenConfigInfo(result =>
            {
                tcs.SetResult(result);
            });

            return tcs.Task;
        }

        /// <summary>
        /// 导入连屏配置（接受 ScreenConfigInfo）
        /// </summary>
        /// <param name="configData">连屏配置数据</param>
        /// <returns>操作结果</returns>
        private Task<ResultData<OverLoadInfo>> ImportTopologyConfigAsync(ScreenConfigInfo configData)
        {
            // Sets port load checking on the caller's own object, so the config item's
            // TopologyConfig keeps this flag after the call.
            configData.IsCheckPortLoad = true;
            var tcs = new TaskCompletionSource<ResultData<OverLoadInfo>>();

            // The result carries OverLoadInfo; only its IsSuccess is checked by the callers.
            _screenControlRepository?.SetScreenConfigInfo(configData, result =>
            {
                tcs.SetResult(result);
            });

            return tcs.Task;
        }

        /// <summary>
        /// 从连屏配置中提取画面的最大坐标（计算屏体最大坐标信息）
        /// </summary>
        /// <param name="configData">连屏配置信息</param>
        /// <param name="width">输出：屏体宽度</param>
        /// <param name="height">输出：屏体高度</param>
        private void CalculateScreenMaxInfo(ScreenConfigInfo configData, out int width, out int height)
        {
            // Both outputs start at zero, and empty or missing layouts leave them zero, which
            // ImportAsync treats as no resolution step.
            width = 0;
            height = 0;
            if (configData?.ScreenAttributes == null || configData.ScreenAttributes.Count == 0)
            {
                return;
            }
            // Takes the largest right edge (X+Width) and bottom edge (Y+Height) over all scan
            // areas of all screens. Example: areas at X=0,W=128 and X=128,W=128,Y=64,H=64 give
            // width 256 and height 128.
            foreach (var screenInfo in configData.ScreenAttributes)
            {
                // Screens without scan areas are skipped instead of ending the scan.
                if (screenInfo?.ScanInfos == null || screenInfo.ScanInfos.Count == 0)
                {
                    continue;
                }

                foreach (var scanInfo in screenInfo.ScanInfos)
                {
                    int maxX = scanInfo.X + scanInfo.Width;
                    if (width < maxX)
                    {
                        width = maxX;
                    }

                    int maxY = scanInfo.Y + scanInfo.Height;
                    if (height < maxY)
                    {
                        height = maxY;
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// 快速配置-屏幕拓扑完成时发送的数据
        /// </summary>
        public class CompleteTopologyData
        {
            /// <summary>
            /// Carries what ImportAsync collected to CompleteTopologyImportAsync; these are the
            /// same objects as on the config item, not copies.
            /// </summary>
            public ScreenConfigInfo? TopologyConfig { get; set; }
            public BackupPortsInfo? BackupPortsInfo { get; set; }
            /// <summary>
            /// Filled from CalculateScreenMaxInfo; ImportAsync creates this data only when both are
            /// positive.
            /// </summary>
            public int Width { get; set; }
            public int Height { get; set; }
        }

        #region 最大快选（checkResolutionStatus / setRealScreenResolutionSupport）

        /// <summary>
        /// 查检查分辨率适配状态（与 setRealScreenResolution 配对，发送前建议先查）
        /// </summary>
        private Task<ResultData<ResolutionCheckStatus>> CheckResolutionStatusAsync(int width, int height, ScreenConfigInfo configData)
        {
            if (_screenControlRepository == null)
            {
                // Without a repository an already completed error result with code 4 is returned
                // instead of a request.
                return Task.FromResult(ResultData<ResolutionCheckStatus>.Error(4, originalMessage: null));
            }

            var tcs = new TaskCompletionSource<ResultData<ResolutionCheckStatus>>();
            // A null callback result faults the task with InvalidOperationException; TrySet calls
            // ignore any second callback.
            _screenControlRepository.CheckResolutionStatus(width, height, configData, result =>
            {
                if (result == null)
                {
                    tcs.TrySetException(new InvalidOperationException("分辨率检查结果为空"));
                    return;
                }
                tcs.TrySetResult(result);
            });
            return tcs.Task;
        }

        /// <summary>
        /// 设置真实分辨率（最大快选，setRealScreenResolutionSupport）
        /// </summary>
        private Task<ResultData<object>> SendRealScreenResolutionAsync(int width, int height)
        {
            if (_screenControlRepository == null)
            {
                // Same early error result as the resolution check when no repository is bound.
                return Task.FromResult(ResultData<object>.Error(4, originalMessage: null));
            }

            var tcs = new TaskCompletionSource<ResultData<object>>();
            // Sends the width and height as the real screen resolution; a null result faults the
            // task and is caught in CompleteTopologyImportAsync.
            _screenControlRepository.SetRealScreenResolution(width, height, result =>
            {
                if (result == null)
                {
                    tcs.TrySetException(new InvalidOperationException("设置真实分辨率结果为空"));
                    return;
                }
                tcs.TrySetResult(result);
            });
            return tcs.Task;
        }

        #endregion
    }
}
