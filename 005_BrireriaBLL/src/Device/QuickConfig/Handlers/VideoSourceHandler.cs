/*
 * Exports and imports a device's video-source schedule (VideoConditions) through
 * IVideoSourceRepository. GetVideoPolicyAsync and SetVideoPolicyAsync wrap the repository's
 * callback-style calls in Tasks with TaskCompletionSource. Export fills ScheduleTask only when the
 * read succeeds. Import always reports one "scheduleTask" sub-item. Skipped cases count as
 * success, set failures become failed results, and cancellation before the device call is
 * rethrown.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Brireria.Base.Utils.Helper;
using Brireria.Base.Log;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using brireria.Core.Device.Control.VideoSource.Model;
using Brireria.Bll.Device.QuickConfig.Models;
using brireria.Core.Device;
using brireria.Core.Device.Control.VideoSource;

namespace Brireria.Bll.Device.QuickConfig.Handlers
{
    /// <summary>
    /// 视频源配置处理器
    /// </summary>
    public class VideoSourceHandler : IConfigHandler
    {
        /// <summary>
        /// Taken from a DeviceControlRepositories built for the device passed to the constructor.
        /// That device, not the one passed to each method, decides which repository is used.
        /// </summary>
        private IVideoSourceRepository _repository;

        public VideoSourceHandler(DeviceModel device)
        {
            var repositories = new DeviceControlRepositories(device);
            _repository = repositories.VideoSourceRepository;
        }

        /// <summary>
        /// 导出视频源配置
        /// </summary>
        public async Task<IConfigItem> ExportAsync(DeviceModel device, string exportDirectory,
            IProgress<ConfigProgressInfo> progress, CancellationToken cancellationToken = default)
        {
            if (_repository == null)
            {
                throw new InvalidOperationException("VideoSourceRepository未初始化");
            }

            var configItem = new VideoSourceConfigItem();

            try
            {
                // Completes only when the repository calls back. There is no timeout, and the
                // cancellation token does not apply to this wait.
                var scheduleResult = await GetVideoPolicyAsync();

                // A failed or empty read leaves ScheduleTask null, and import later treats that as
                // a skip, not an error.
                if (scheduleResult != null && scheduleResult.IsSuccess && scheduleResult.Data != null)
                {
                    configItem.ScheduleTask = scheduleResult.Data;
                }
            }
            catch (Exception ex)
            {
                NLogHelper.LogError("导出视频源配置失败: " + ex.Message, ex);
                throw;
            }

            return configItem;
        }
        public async Task<ImportResult> ImportAsync(
            DeviceModel device,
            string importDirectory,
            IConfigItem configItem,
            CancellationToken cancellationToken = default)
        {
            // Unlike export, a missing repository gives a successful result with a success
            // sub-item instead of throwing.
            if (_repository == null)
            {
                await Task.CompletedTask;
                NLogHelper.LogWarn("快速配置-视频源：VideoSourceRepository 未初始化，跳过 scheduleTask 下发。");
                return new ImportResult
                {
                    IsSuccess = true,
                    SubItemResults = new List<SubItemImportResult>
                    {
                        new SubItemImportResult
                        {
                            SubKey = "scheduleTask",
                            DisplayName = "QuickConfig_ScheduleTask",
                            IsSuccess = true
                        }
                    }
                };
            }

            // This check sits outside the try, so the ArgumentException reaches the caller
            // directly.
            if (configItem is not VideoSourceConfigItem videoConfig)
            {
                throw new ArgumentException(
                    ResourceDictionaryManager.GetResource("QuickConfig_ErrConfigTypeMismatch"),
                    nameof(configItem));
            }

            var result = new ImportResult
            {
                IsSuccess = true,
                SubItemResults = new List<SubItemImportResult>()
            };

            try
            {
                // This check is in the outer try, so its OperationCanceledException is rethrown
                // below. Cancellation raised inside the inner try is instead caught as a failed
                // sub-item.
                cancellationToken.ThrowIfCancellationRequested();
                try
                {
                    // An unsupported sub-item is reported as success, with ErrorMessage carrying
                    // the skip reason key. A successful result can therefore still have a non-null
                    // ErrorMessage.
                    if (!ConfigDefinitionManager.Instance.IsSubItemSupported(
                            "videoSource",
                            "scheduleTask",
                            device))
                    {
                        result.SubItemResults.Add(new SubItemImportResult
                        {
                            SubKey = "scheduleTask",
                            DisplayName = "QuickConfig_ScheduleTask",
                            IsSuccess = true,
                            ErrorMessage = "QuickConfig_ScheduleTaskSkippedNotSupported"
                        });

                        return result;
                    }

                    // A backup whose export read failed arrives here with no schedule, and it
                    // counts as success without a device write.
                    if (videoConfig.ScheduleTask == null)
                    {
                        NLogHelper.LogInfo("快速配置-视频源：备份中无定时任务对象，跳过 scheduleTask 下发。");
                        result.SubItemResults.Add(new SubItemImportResult
                        {
                            SubKey = "scheduleTask",
                            DisplayName = "QuickConfig_ScheduleTask",
                            IsSuccess = true
                        });
                        return result;
                    }

                    // A null or zero-count list also counts as success, so the executor reports
                    // the device as Success.
                    if (videoConfig.ScheduleTask.conditions == null
                        || videoConfig.ScheduleTask.conditions.Count == 0)
                    {
                        NLogHelper.LogWarn("快速配置-视频源：定时任务列表为空，跳过 scheduleTask 下发，避免覆盖设备端已有策略。");
                        result.SubItemResults.Add(new SubItemImportResult
                        {
                            SubKey = "scheduleTask",
                            DisplayName = "QuickConfig_ScheduleTask",
                            IsSuccess = true
                        });
                        return result;
                    }

                    var setResult = await SetVideoPolicyAsync(videoConfig.ScheduleTask);

                    // A null result or IsSuccess false marks both the sub-item and the whole
                    // result failed with the QuickConfig_ErrSetFailed key.
                    if (setResult != null && setResult.IsSuccess)
                    {
                        result.SubItemResults.Add(new SubItemImportResult
                        {
                            SubKey = "scheduleTask",
                            DisplayName = "QuickConfig_ScheduleTask",
                            IsSuccess = true
                        });
                        return result;
                    }
                    else
                    {
                        result.IsSuccess = false;
                        result.SubItemResults.Add(new SubItemImportResult
                        {
                            SubKey = "scheduleTask",
                            DisplayName = "QuickConfig_ScheduleTask",
                            IsSuccess = false,
                            ErrorMessage = "QuickConfig_ErrSetFailed"
                        });
                        return result;
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from the support check or the set call becomes a failed
                    // sub-item carrying the exception's message, not an exception for the caller.
                    result.IsSuccess = false;
                    result.SubItemResults.Add(new SubItemImportResult
                    {
                        SubKey = "scheduleTask",
                        DisplayName = "QuickConfig_ScheduleTask",
                        IsSuccess = false,
                        ErrorMessage = ex.Message
                    });
                    return result;
                }
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                NLogHelper.LogError("导入视频源配置失败: " + ex.Message, ex);
                result.IsSuccess = false;
                result.ErrorMessage = ex.Message;
            }

            return result;
        }

        /// <summary>
        /// 验证视频源配置是否可导入
        /// </summary>
        public bool Validate(DeviceModel device, IConfigItem configItem)
        {
            // Accepts every device and item. The type check and the support checks happen in
            // ImportAsync.
            return true;
        }

        /// <summary>
        /// The single SubKey defined here matches the key used in every sub-item result built by
        /// ImportAsync.
        /// </summary>
        public List<ConfigSubItemDefinition> GetSubItemDefinitions()
        {
            return new List<ConfigSubItemDefinition>
            {
                new ConfigSubItemDefinition
                {
                    SubKey = "scheduleTask",
                    DisplayName = "QuickConfig_ScheduleTask"
                },
            };
        }

        /// <summary>
        /// Completes with whatever ResultData the repository passes to its callback, and
        /// ExportAsync checks it.
        /// </summary>
        private Task<ResultData<VideoConditions>> GetVideoPolicyAsync()
        {
            var tcs = new TaskCompletionSource<ResultData<VideoConditions>>();
            _repository?.GetVideoPolicy((result) =>
            {
                tcs.SetResult(result);
            });
            return tcs.Task;
        }

        /// <summary>
        /// Returns the repository's result unchanged, and ImportAsync decides success from it.
        /// </summary>
        private Task<ResultData<VideoConditions>> SetVideoPolicyAsync(VideoConditions conditions)
        {
            var tcs = new TaskCompletionSource<ResultData<VideoConditions>>();
            _repository?.SetVideoPolicy(conditions, (result) =>
            {
                tcs.SetResult(result);
            });
            return tcs.Task;
        }
    }
}
