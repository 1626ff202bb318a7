/*
 * Exports and imports a device's clock settings as one quick-config item: the time-sync mode, the
 * current time with its zone, and the synchronized-playback switch. Each device call takes a
 * callback, and a TaskCompletionSource turns it into a Task; the calls go through repositories
 * built once in the constructor. Export reads the three values into a TimeSyncConfigItem. Import
 * applies them in a fixed order: mode, then time and zone, then NTP service off, then sync play.
 * Each step records its own sub-result and clears the overall success flag on failure, but later
 * steps still run; cancellation is checked between steps and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Brireria.Bll.Device.QuickConfig.Models;
using Brireria.Base.Log;
using Brireria.Core.Device;
using brireria.Core.Device.Control.PlayControl;
using Brireria.Base.Utils.Helper;
using brireria.Core.Device.Control.TimeManager;
using Brireria.Core.Device.Control.TimeManager.Model;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using Brireria.Bll.Model.Device;

namespace Brireria.Bll.Device.QuickConfig.Handlers
{
    /// <summary>
    /// 对时同步配置项
    /// </summary>
    public class TimeSyncConfigItem : IConfigItem
    {
        public string JsonKey => "timeSync";
        /// <summary>
        /// Left null on export when the device read fails; import then skips the mode step and
        /// treats sync as disabled when calibrating the time.
        /// </summary>
        public CorrectTimeConfig TimeSyncMode { get; set; }
        /// <summary>
        /// Left null on export when the read fails, in which case import skips setting the time and
        /// zone.
        /// </summary>
        public TimeAndZone TimeAndZone { get; set; }
        /// <summary>
        /// Nullable so import can tell an absent value from false: null skips the sync-play step,
        /// while export always fills it in, falling back to false when the read fails.
        /// </summary>
        public bool? SyncPlay { get; set; }

        /// <summary>
        /// Both checks return true, so this item is offered for every device model in either
        /// direction.
        /// </summary>
        public bool CanExport(DeviceModel device) => true;
        public bool CanImport(DeviceModel device) => true;
    }

    /// <summary>
    /// 对时同步处理器
    /// </summary>
    public class TimeSyncHandler : IConfigHandler
    {
        /// <summary>
        /// Serves the mode, time-and-zone and NTP calls below.
        /// </summary>
        private ITimeMageManagerRepository _timeManagerRepository;
        /// <summary>
        /// Used only to read the sync-play switch; writing it goes through _playControlRepository.
        /// </summary>
        private brireria.Core.Device.Control.Play.IPlayRepository _playRepository;
        private IPlayControlRepository _playControlRepository;

        /// <summary>
        /// Keeps the three repositories of one DeviceControlRepositories for this device. The
        /// device later passed to ExportAsync and ImportAsync is not used to reach the hardware, so
        /// the handler stays bound to this one.
        /// </summary>
        public TimeSyncHandler(DeviceModel device)
        {
            var repositories = new brireria.Core.Device.DeviceControlRepositories(device);
            _timeManagerRepository = repositories.TimeMageManagerRepository;
            _playRepository = repositories.PlayRepository;
            _playControlRepository = repositories.PlayControlRepository;
        }

        /// <summary>
        /// Reads mode, time and zone, and sync play one after another; exportDirectory, progress
        /// and cancellationToken are not consulted. A failed or empty read leaves a field unset and
        /// does not fail the export, but an exception is logged and rethrown.
        /// </summary>
        public async Task<IConfigItem> ExportAsync(DeviceModel device, string exportDirectory,
            IProgress<ConfigProgressInfo> progress, CancellationToken cancellationToken = default)
        {
            var configItem = new TimeSyncConfigItem();

            try
            {
                // 获取对时方式配置
                var timeSyncResult = await GetCorrectTimeInfoAsync();
                // A result counts only when it is non-null, successful and carries data; otherwise
                // TimeSyncMode stays null.
                if (timeSyncResult != null && timeSyncResult.IsSuccess && timeSyncResult.Data != null)
                {
                    configItem.TimeSyncMode = timeSyncResult.Data;
                }

                // 获取时间和时区
                var timeZoneResult = await GetZoneAsync();
                if (timeZoneResult != null && timeZoneResult.IsSuccess && timeZoneResult.Data != null)
                {
                    configItem.TimeAndZone = timeZoneResult.Data;
                }

                // 获取同步播放开关
                var syncPlayResult = await GetSyncPlayAsync();
                if (syncPlayResult != null && syncPlayResult.IsSuccess && syncPlayResult.Data != null)
                {
                    // Only the enable flag of the device's SyncPlay object is exported.
                    configItem.SyncPlay = syncPlayResult.Data.enable;
                }
                else
                {
                    // Unlike the other two fields, a failed read is exported as an explicit false,
                    // so a later import will switch sync play off.
                    configItem.SyncPlay = false;
                }
            }
            catch (Exception ex)
            {
                NLogHelper.LogError("导出对时同步配置失败: " + ex.Message, ex);
                // Rethrown after logging so the caller sees the failure instead of a partly filled
                // item.
                throw;
            }

            return configItem;
        }

        public async Task<ImportResult> ImportAsync(DeviceModel device, string importDirectory, IConfigItem configItem, CancellationToken cancellationToken = default)
        {
            // A null item or one of another type is rejected before any device call.
            var config = configItem as TimeSyncConfigItem;
            if (config == null)
            {
                throw new ArgumentException(ResourceDictionaryManager.GetResource("QuickConfig_ErrConfigTypeMismatch"), nameof(configItem));
            }
            // Starts as successful; each failing step sets IsSuccess to false and appends its own
            // entry, so one result can mix successes and failures.
            var result = new ImportResult { IsSuccess = true, SubItemResults = new List<SubItemImportResult>() };

            try
            {
                // Checked before each step so that cancellation stops between device calls; the
                // outer handler rethrows it and the sub-results gathered so far are not returned.
                cancellationToken.ThrowIfCancellationRequested();

                // 子项1：对时方式
                try
                {
                    // A null mode skips this step and adds no sub-result.
                    if (config.TimeSyncMode != null)
                    {
                        // Adjusts the imported object in place before sending it, so the second
                        // send below reuses the same adjusted config.
                        EnsureNonBaseDeviceMode(config.TimeSyncMode);
                        var timeSyncResult = await SetCorrectTimeConfigAsync(config.TimeSyncMode);
                        if (timeSyncResult != null && timeSyncResult.IsSuccess)
                        {
                            result.SubItemResults.Add(new SubItemImportResult
                            {
                                SubKey = "timeSyncMode",
                                DisplayName = "QuickConfig_TimeSyncMode",
                                IsSuccess = true
                            });
                        }
                        else
                        {
                            result.IsSuccess = false;
                            result.SubItemResults.Add(new SubItemImportResult
                            {
                                SubKey = "timeSyncMode",
                                DisplayName = "QuickConfig_TimeSyncMode",
                                IsSuccess = false,
                                ErrorMessage = "QuickConfig_ErrSetFailed"
                            });
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception from this step is reported under timeSyncMode with its message
                    // and does not stop the time-and-zone step.
                    result.IsSuccess = false;
                    result.SubItemResults.Add(new SubItemImportResult
                    {
                        SubKey = "timeSyncMode",
                        DisplayName = "QuickConfig_TimeSyncMode",
                        IsSuccess = false,
                        ErrorMessage = ex.Message
                    });
                }

                cancellationToken.ThrowIfCancellationRequested();

                // 子项2：时间和时区
                try
                {
                    if (config.TimeAndZone != null)
                    {
                        // The mode counts as enabled only when Enabled is exactly true; for
                        // example, Enabled = null or false both give timeSyncDisabled = true.
                        bool timeSyncDisabled = config.TimeSyncMode == null || config.TimeSyncMode.Enabled != true;
                        // Time and zone are calibrated whether sync is enabled or not; for an
                        // enabled mode, the mode is sent again after a successful calibration.
                        var timeZoneResult = await CalibrateTimeAsync(config.TimeAndZone);
                        if (timeZoneResult != null && timeZoneResult.IsSuccess)
                        {
                            result.SubItemResults.Add(new SubItemImportResult
                            {
                                SubKey = "timeAndZone",
                                DisplayName = "QuickConfig_TimeAndZone",
                                IsSuccess = true
                            });

                            // The second send runs only after calibration succeeds and only for an
                            // enabled mode. If it fails, a second timeSyncMode entry is added, so
                            // that key can appear twice, once successful and once failed.
                            if (!timeSyncDisabled && config.TimeSyncMode != null)
                            {
                                EnsureNonBaseDeviceMode(config.TimeSyncMode);
                                var timeSyncResult = await SetCorrectTimeConfigAsync(config.TimeSyncMode);
                                if (timeSyncResult == null || !timeSyncResult.IsSuccess)
                                {
                                    result.IsSuccess = false;
                                    result.SubItemResults.Add(new SubItemImportResult
                                    {
                                        SubKey = "timeSyncMode",
                                        DisplayName = "QuickConfig_TimeSyncMode",
                                        IsSuccess = false,
                                        ErrorMessage = "QuickConfig_ErrSetFailed"
                                    });
                                }
                            }
                        }
                        else
                        {
                            // A failed calibration also skips the repeated mode send.
                            result.IsSuccess = false;
                            result.SubItemResults.Add(new SubItemImportResult
                            {
                                SubKey = "timeAndZone",
                                DisplayName = "QuickConfig_TimeAndZone",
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
                        SubKey = "timeAndZone",
                        DisplayName = "QuickConfig_TimeAndZone",
                        IsSuccess = false,
                        ErrorMessage = ex.Message
                    });
                }

                cancellationToken.ThrowIfCancellationRequested();

                // 导入时关闭NTP服务（不向日志输出）
                try
                {
                    // The NTP service is switched off on every import, whatever the item holds,
                    // and before sync play is set.
                    var ntpResult = await SetNTPServiceInfoAsync(false);
                    if (ntpResult == null || !ntpResult.IsSuccess)
                    {
                        // A failure here is filed under the timeSyncMode key, since
                        // GetSubItemDefinitions defines no sub-item of its own for NTP.
                        result.IsSuccess = false;
                        result.SubItemResults.Add(new SubItemImportResult
                        {
                            SubKey = "timeSyncMode",
                            DisplayName = "QuickConfig_TimeSyncMode",
                            IsSuccess = false,
                            ErrorMessage = "QuickConfig_ErrSetFailed"
                        });
                    }
                }
                catch (Exception ex)
                {
                    result.IsSuccess = false;
                    result.SubItemResults.Add(new SubItemImportResult
                    {
                        SubKey = "timeSyncMode",
                        DisplayName = "QuickConfig_TimeSyncMode",
                        IsSuccess = false,
                        ErrorMessage = ex.Message
                    });
                }

                cancellationToken.ThrowIfCancellationRequested();

                // 子项3：同步播放
                try
                {
                    // Skipped only when SyncPlay is null; an exported item always carries a value,
                    // so this sends true or false.
                    if (config.SyncPlay.HasValue)
                    {
                        var syncPlayResult = await SetSyncPlayAsync(config.SyncPlay.Value);
                        if (syncPlayResult != null && syncPlayResult.IsSuccess)
                        {
                            result.SubItemResults.Add(new SubItemImportResult
                            {
                                SubKey = "syncPlay",
                                DisplayName = "QuickConfig_SyncPlay",
                                IsSuccess = true
                            });
                        }
                        else
                        {
                            result.IsSuccess = false;
                            result.SubItemResults.Add(new SubItemImportResult
                            {
                                SubKey = "syncPlay",
                                DisplayName = "QuickConfig_SyncPlay",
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
                        SubKey = "syncPlay",
                        DisplayName = "QuickConfig_SyncPlay",
                        IsSuccess = false,
                        ErrorMessage = ex.Message
                    });
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation reaches the caller as an exception instead of becoming a failed
                // result.
                throw;
            }
            catch (Exception ex)
            {
                // Catches errors outside the per-step blocks and stores the message on the overall
                // result; the sub-results gathered so far are still returned.
                NLogHelper.LogError($"导入对时同步配置失败: {ex.Message}", ex);
                result.IsSuccess = false;
                result.ErrorMessage = ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Accepts every item; the type check happens in ImportAsync.
        /// </summary>
        public bool Validate(DeviceModel device, IConfigItem configItem) => true;

        /// <summary>
        /// Lists the three sub-items with the same keys and resource names that ImportAsync uses in
        /// its results.
        /// </summary>
        public List<ConfigSubItemDefinition> GetSubItemDefinitions()
        {
            return new List<ConfigSubItemDefinition>
            {
                new ConfigSubItemDefinition { SubKey = "timeSyncMode", DisplayName = "QuickConfig_TimeSyncMode" },
                new ConfigSubItemDefinition { SubKey = "timeAndZone", DisplayName = "QuickConfig_TimeAndZone" },
                new ConfigSubItemDefinition { SubKey = "syncPlay", DisplayName = "QuickConfig_SyncPlay" }
            };
        }

        #region 设备接口包装

        /// <summary>
        /// Each wrapper completes its Task from the repository's callback with the raw ResultData;
        /// callers check for null and IsSuccess themselves.
        /// </summary>
        private Task<ResultData<CorrectTimeConfig>> GetCorrectTimeInfoAsync()
        {
            var tcs = new TaskCompletionSource<ResultData<CorrectTimeConfig>>();
            _timeManagerRepository?.GetCorrectTimeInfo(result => tcs.SetResult(result));
            return tcs.Task;
        }

        private Task<ResultData<SetResult>> SetCorrectTimeConfigAsync(CorrectTimeConfig config)
        {
            var tcs = new TaskCompletionSource<ResultData<SetResult>>();
            _timeManagerRepository?.SetCorrectTimeConfig<SetResult>(config, result => tcs.SetResult(result));
            return tcs.Task;
        }

        private Task<ResultData<TimeAndZone>> GetZoneAsync()
        {
            var tcs = new TaskCompletionSource<ResultData<TimeAndZone>>();
            _timeManagerRepository?.GetZone(result => tcs.SetResult(result));
            return tcs.Task;
        }

        private Task<ResultData<SetResult>> CalibrateTimeAsync(TimeAndZone timeAndZone)
        {
            var tcs = new TaskCompletionSource<ResultData<SetResult>>();
            _timeManagerRepository?.CalibrateTime<SetResult>(timeAndZone, result => tcs.SetResult(result));
            return tcs.Task;
        }

        private Task<ResultData<brireria.Core.Device.Control.Play.SyncPlay>> GetSyncPlayAsync()
        {
            var tcs = new TaskCompletionSource<ResultData<brireria.Core.Device.Control.Play.SyncPlay>>();
            _playRepository?.GetSyncPlay(result => tcs.SetResult(result));
            return tcs.Task;
        }

        private Task<ResultData<brireria.Core.Device.Control.Play.SyncPlay>> SetSyncPlayAsync(bool enable)
        {
            var tcs = new TaskCompletionSource<ResultData<brireria.Core.Device.Control.Play.SyncPlay>>();
            _playControlRepository?.SetSyncPlay(enable, result => tcs.SetResult(result));
            return tcs.Task;
        }

        /// <summary>
        /// Sends an NTPServiceInfo with only Enable set; the import path always passes false.
        /// </summary>
        private Task<ResultData<int>> SetNTPServiceInfoAsync(bool enable)
        {
            var tcs = new TaskCompletionSource<ResultData<int>>();
            var service = new Brireria.Core.Device.Control.NetWork.model.NTPServiceInfo { Enable = enable };
            _timeManagerRepository?.SetNTPServiceInfo(service, result => tcs.SetResult(result));
            return tcs.Task;
        }

        /// <summary>
        /// Makes an imported mode safe for this device to act on: it never acts as an NTP server
        /// and never as LoRa ModeType.MASTER; 主机 is switched to 从机 and other modes are kept.
        /// </summary>
        private static void EnsureNonBaseDeviceMode(Brireria.Core.Device.Control.TimeManager.Model.CorrectTimeConfig config)
        {
            // Changes the passed object in place, so the caller's config item keeps the adjusted
            // values; null sub-objects are left alone.
            if (config.NtpServer != null)
            {
                config.NtpServer.Enable = false;
            }
            if (config.Lora != null && config.Lora.Mode == Brireria.Core.Device.Control.TimeManager.Model.ModeType.MASTER)
            {
                config.Lora.Mode = Brireria.Core.Device.Control.TimeManager.Model.ModeType.SLAVE;
            }
        }

        #endregion
    }
}
