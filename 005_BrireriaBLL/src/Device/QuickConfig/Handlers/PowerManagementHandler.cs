/*
 * Exports a device's power-label schedule policy and scheduled reboot task into a
 * PowerManagementConfigItem, and writes them back on import. The callback-based PowerService and
 * RebootService calls are turned into awaitable tasks through TaskCompletionSource wrappers. Both
 * services come from shared Instance properties, so every export or import first points them at
 * the target device with SetDeviceModel before any request. Import handles relay control and then
 * the reboot task, each in its own try block, so a failure in one is recorded while the other
 * still runs. Missing or empty data is not sent and is reported as a successful sub-item.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Brireria.Base.Log;
using Brireria.Base.Utils.Helper;
using Brireria.Bll.Device.Control;
using Brireria.Bll.Device.QuickConfig.Models;
using Brireria.Bll.Model.Device;
using Brireria.Core.Device.Control.Power.Model;
using brireria.Core.Device.Control.Reboot.Model;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;

namespace Brireria.Bll.Device.QuickConfig.Handlers
{
    /// <summary>
    /// 电源管理处理器
    /// </summary>
    public class PowerManagementHandler : IConfigHandler
    {
        /// <summary>
        /// Taken from the shared instance in the constructor, so the device it targets is whatever
        /// the last SetDeviceModel call set.
        /// </summary>
        private readonly PowerService _powerService;
        private readonly RebootService _rebootService;
        private readonly DeviceModel _device;

        public PowerManagementHandler(DeviceModel device)
        {
            _device = device;
            _powerService = PowerService.Instance;
            _rebootService = RebootService.Instance;
        }

        /// <summary>
        /// 导出配置
        /// </summary>
        public async Task<IConfigItem> ExportAsync(DeviceModel device, string exportDirectory, IProgress<ConfigProgressInfo> progress, CancellationToken cancellationToken = default)
        {
            // Wraps the device for the services; both must be retargeted here because the service
            // instances are shared between calls.
            var deviceModel = new TreeDeviceItemModel(device, 1);
            _powerService.SetDeviceModel(deviceModel);
            _rebootService.SetDeviceModel(deviceModel);

            var configItem = new PowerManagementConfigItem();

            try
            {
                // 导出电源标签配置策略（电源标签定时任务）
                var configResult = await GetPowerLabelConfigPolicyAsync();
                // A null, failed or data-less reply leaves PowerLabelConfigPolicy null, so the
                // backup simply omits it and import later skips it.
                if (configResult != null && configResult.IsSuccess && configResult.Data != null)
                {
                    configItem.PowerLabelConfigPolicy = configResult.Data;
                }

                // 导出定时重启任务
                var rebootResult = await GetRebootDataAsync();
                // The reboot data is kept only when its Conditions list has at least one entry; a
                // null or empty list leaves RebootData null in the backup.
                if (rebootResult != null && rebootResult.IsSuccess && rebootResult.Data != null)
                {
                    // 只有当有任务时才导出（空任务不导出）
                    if (rebootResult.Data.Conditions != null && rebootResult.Data.Conditions.Count > 0)
                    {
                        configItem.RebootData = rebootResult.Data;
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged and rethrown, so the caller sees the failure instead of a half-filled
                // item.
                NLogHelper.LogError($"导出电源管理配置失败: {ex.Message}", ex);
                throw;
            }

            return configItem;
        }

        /// <summary>
        /// 导入配置
        /// </summary>
        public async Task<ImportResult> ImportAsync(DeviceModel device, string importDirectory, IConfigItem configItem, CancellationToken cancellationToken = default)
        {
            var deviceModel = new TreeDeviceItemModel(device, 1);
            _powerService.SetDeviceModel(deviceModel);
            _rebootService.SetDeviceModel(deviceModel);

            // Any other IConfigItem type is rejected before any sub-item is touched, so nothing is
            // sent to the device.
            if (configItem is not PowerManagementConfigItem powerConfig)
            {
                throw new ArgumentException(ResourceDictionaryManager.GetResource("QuickConfig_ErrConfigTypeMismatch"), nameof(configItem));
            }

            // Starts as successful; each failing sub-item clears IsSuccess, so one failure marks
            // the whole import as failed while the other sub-item results are still listed.
            var result = new ImportResult
            {
                IsSuccess = true,
                SubItemResults = new List<SubItemImportResult>()
            };

            try
            {
                // Cancellation is checked before each sub-item; it sits outside the inner try
                // blocks, so OperationCanceledException reaches the outer handler and is rethrown.
                cancellationToken.ThrowIfCancellationRequested();

                // 导入电源标签配置策略（电源标签定时任务）
                try
                {
                    if (powerConfig.PowerLabelConfigPolicy != null)
                    {
                        // 判断是否含电源标签定时任务：列表内任一标签的 Conditions 不为空即视为"有任务"
                        var hasAnyCondition = false;
                        // Example: labels [null, {Conditions: []}, {Conditions: [x]}] skip the
                        // null and empty entries and set hasAnyCondition on the third one. A null
                        // LabelConfigs counts as no tasks.
                        var configsList = powerConfig.PowerLabelConfigPolicy.LabelConfigs;
                        if (configsList != null)
                        {
                            foreach (var item in configsList)
                            {
                                if (item?.Conditions != null && item.Conditions.Count > 0)
                                {
                                    hasAnyCondition = true;
                                    break;
                                }
                            }
                        }

                        // With no conditions the policy is not sent, and the sub-item is still
                        // reported as a success so the skip does not fail the import.
                        if (!hasAnyCondition)
                        {
                            // 无任务：跳过下发，避免覆盖设备端已有策略
                            NLogHelper.LogWarn("快速配置-电源管理：电源标签定时任务列表为空，跳过 relayControl 下发，避免覆盖设备端已有策略。");
                            result.SubItemResults.Add(new SubItemImportResult
                            {
                                SubKey = "relayControl",
                                DisplayName = "QuickConfig_RelayControl",
                                IsSuccess = true
                            });
                        }
                        else
                        {
                            // The wrapper turns a failed or null device reply into a result with
                            // IsSuccess false, which the else branch records under the error
                            // resource key.
                            var configRes = await SetPowerLabelConfigPolicyAsync(powerConfig.PowerLabelConfigPolicy);
                            if (configRes != null && configRes.IsSuccess)
                            {
                                result.SubItemResults.Add(new SubItemImportResult
                                {
                                    SubKey = "relayControl",
                                    DisplayName = "QuickConfig_RelayControl",
                                    IsSuccess = true
                                });
                            }
                            else
                            {
                                result.IsSuccess = false;
                                result.SubItemResults.Add(new SubItemImportResult
                                {
                                    SubKey = "relayControl",
                                    DisplayName = "QuickConfig_RelayControl",
                                    IsSuccess = false,
                                    ErrorMessage = "QuickConfig_ErrSetFailed"
                                });
                            }
                        }
                    }
                    else
                    {
                        // 备份文件里没有该字段，视为不存在，跳过不下发（避免覆盖设备端为空）
                        NLogHelper.LogInfo("快速配置-电源管理：备份中无电源标签定时任务数据，跳过 relayControl 下发。");
                        // A backup without this field is treated as nothing to restore and
                        // reported as a success.
                        result.SubItemResults.Add(new SubItemImportResult
                        {
                            SubKey = "relayControl",
                            DisplayName = "QuickConfig_RelayControl",
                            IsSuccess = true
                        });
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions from the relay step are recorded against relayControl only, so
                    // the reboot step below still runs.
                    result.IsSuccess = false;
                    result.SubItemResults.Add(new SubItemImportResult
                    {
                        SubKey = "relayControl",
                        DisplayName = "QuickConfig_RelayControl",
                        IsSuccess = false,
                        ErrorMessage = ex.Message
                    });
                }

                // Second checkpoint: cancelling between the two steps leaves relay control applied
                // and the reboot task untouched.
                cancellationToken.ThrowIfCancellationRequested();

                // 导入定时重启任务
                try
                {
                    // Example: Conditions null or Count 0 gives hasTasks false and nothing is
                    // sent; one or more conditions sends the whole RebootData.
                    if (powerConfig.RebootData != null)
                    {
                        // 判断是否为空任务：列表为空或 josn==null 则跳过
                        var hasTasks = powerConfig.RebootData.Conditions != null
                                       && powerConfig.RebootData.Conditions.Count > 0;

                        if (!hasTasks)
                        {
                            // 空列表/空 josn：跳过下发，保证设备端原有定时重启任务不被覆盖
                            NLogHelper.LogWarn("快速配置-电源管理：定时重启任务列表为空，跳过 rebootTask 下发，避免覆盖设备端已有策略。");
                            result.SubItemResults.Add(new SubItemImportResult
                            {
                                SubKey = "rebootTask",
                                DisplayName = "QuickConfig_RebootTask",
                                IsSuccess = true
                            });
                        }
                        else
                        {
                            // The returned result is passed through from RebootService unchanged;
                            // only its IsSuccess is read here.
                            var rebootRes = await SetRebootDataAsync(powerConfig.RebootData);
                            if (rebootRes != null && rebootRes.IsSuccess)
                            {
                                result.SubItemResults.Add(new SubItemImportResult
                                {
                                    SubKey = "rebootTask",
                                    DisplayName = "QuickConfig_RebootTask",
                                    IsSuccess = true
                                });
                            }
                            else
                            {
                                result.IsSuccess = false;
                                result.SubItemResults.Add(new SubItemImportResult
                                {
                                    SubKey = "rebootTask",
                                    DisplayName = "QuickConfig_RebootTask",
                                    IsSuccess = false,
                                    ErrorMessage = "QuickConfig_ErrSetFailed"
                                });
                            }
                        }
                    }
                    else
                    {
                        // Mirrors the relay branch: missing reboot data is skipped and counted as
                        // a success.
                        NLogHelper.LogInfo("快速配置-电源管理：备份中无定时重启任务数据，跳过 rebootTask 下发。");
                        result.SubItemResults.Add(new SubItemImportResult
                        {
                            SubKey = "rebootTask",
                            DisplayName = "QuickConfig_RebootTask",
                            IsSuccess = true
                        });
                    }
                }
                catch (Exception ex)
                {
                    // The error message of the exception is stored as the sub-item error.
                    result.IsSuccess = false;
                    result.SubItemResults.Add(new SubItemImportResult
                    {
                        SubKey = "rebootTask",
                        DisplayName = "QuickConfig_RebootTask",
                        IsSuccess = false,
                        ErrorMessage = ex.Message
                    });
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation is not turned into a failed result; it propagates to the caller.
                throw;
            }
            catch (Exception ex)
            {
                // Reached only by non-cancellation errors outside the two inner try blocks; the
                // message goes on the overall result.
                NLogHelper.LogError($"导入电源管理配置失败: {ex.Message}", ex);
                result.IsSuccess = false;
                result.ErrorMessage = ex.Message;
            }

            return result;
        }

        /// <summary>
        /// 验证配置数据
        /// </summary>
        public bool Validate(DeviceModel device, IConfigItem configItem)
        {
            // Accepts every device and item, so mismatched types are caught only by the check in
            // ImportAsync.
            return true;
        }

        /// <summary>
        /// 获取配置项的子项定义列表（供界面层使用）
        /// </summary>
        public List<ConfigSubItemDefinition> GetSubItemDefinitions()
        {
            // The SubKey and DisplayName values match the ones ImportAsync writes into
            // SubItemResults, so each result lines up with its definition by key.
            return new List<ConfigSubItemDefinition>
            {
                new ConfigSubItemDefinition { SubKey = "relayControl", DisplayName = "QuickConfig_RelayControl" },
                new ConfigSubItemDefinition { SubKey = "rebootTask", DisplayName = "QuickConfig_RebootTask" }
            };
        }

        #region 私有方法

        private Task<ResultData<PowerLabelConfigPolicy>> GetPowerLabelConfigPolicyAsync()
        {
            var tcs = new TaskCompletionSource<ResultData<PowerLabelConfigPolicy>>();
            // The task completes only when the service calls back; there is no timeout and the
            // cancellation token is not passed in.
            _powerService.GetPowerLabelConfigPolicy((result) =>
            {
                tcs.SetResult(result);
            });
            return tcs.Task;
        }

        private Task<ResultData<RebootData>> GetRebootDataAsync()
        {
            var tcs = new TaskCompletionSource<ResultData<RebootData>>();
            _rebootService.GetRebootSolution((result) =>
            {
                tcs.SetResult(result);
            });
            return tcs.Task;
        }

        /// <summary>
        /// Normalises the service reply into a ResultData of the policy type for ImportAsync.
        /// </summary>
        private Task<ResultData<PowerLabelConfigPolicy>> SetPowerLabelConfigPolicyAsync(PowerLabelConfigPolicy policy)
        {
            var tcs = new TaskCompletionSource<ResultData<PowerLabelConfigPolicy>>();
            _powerService.SetPowerLabelConfigPolicy(policy, (result) =>
            {
                if (result != null && result.IsSuccess)
                {
                    // On success the policy that was sent is attached as Data, and the code,
                    // original message, original data and Sn of the reply are kept.
                    tcs.SetResult(ResultData<PowerLabelConfigPolicy>.Create(result.Code, policy, result.OriginalMessage, result.OriginalData, result.Sn));
                }
                else
                {
                    // On failure Data is null; if the reply itself is null the code becomes -1 and
                    // the other fields are null, so callers always get a non-null result.
                    tcs.SetResult(ResultData<PowerLabelConfigPolicy>.Create(result?.Code ?? -1, null, result?.OriginalMessage, result?.OriginalData, result?.Sn));
                }
            });
            return tcs.Task;
        }

        /// <summary>
        /// Same pattern as the getters: the reply is handed through as is, so a null reply reaches
        /// ImportAsync, which treats it as a failure.
        /// </summary>
        private Task<ResultData<RebootData>> SetRebootDataAsync(RebootData data)
        {
            var tcs = new TaskCompletionSource<ResultData<RebootData>>();
            _rebootService.SetRebootSolution(data, (result) =>
            {
                tcs.SetResult(result);
            });
            return tcs.Task;
        }

        #endregion
    }
}
