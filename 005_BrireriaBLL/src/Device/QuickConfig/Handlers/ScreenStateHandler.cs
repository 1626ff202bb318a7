/*
 * Reads a device's power schedule, brightness settings (value, mode, automatic and timed
 * policies), colour temperature and volume into one ScreenStateConfigItem, and writes such an item
 * back. Each device call goes through a private wrapper that turns a callback-style repository
 * method into a Task by completing a TaskCompletionSource from the callback. Export gathers
 * whatever reads succeed and leaves the rest unset. Import applies four sub-items in a fixed order
 * (powerState, brightness, colorTemperature, volume), records a SubItemImportResult for each
 * sub-item it handles, and clears the overall IsSuccess on any failure. The automatic and timed
 * brightness policies are merged into a single BrightSolution before they are written.
 */
using System.Threading;
using Brireria.Bll.Device.QuickConfig.Models;
using brireria.Core.Device;
using brireria.Core.Device.Control.Brightness.Model;
using brireria.Core.Device.Control.ColorTemperature.Model;
using brireria.Core.Device.Control.PlayControl.Model;
using brireria.Core.Device.Control.ScreenStatus.Model;
using brireria.Core.Device.Model.Protocol;
using Brireria.Base.Utils.Helper;

namespace Brireria.Bll.Device.QuickConfig.Handlers;

using Brireria.Base.Utils.Helper;
using brireria.Core.Device;
using brireria.Core.Device.Control.ScreenStatus;
using brireria.Core.Device.Control.Brightness;
using brireria.Core.Device.Control.ColorTemperature;
using brireria.Core.Device.Control.ColorTemperature.Model;
using brireria.Core.Device.Control.PlayControl;
using brireria.Core.Device.Control.PlayControl.Model;
using brireria.Core.Device.Control.ScreenStatus.Model;
using brireria.Core.Device.Control.Brightness.Model;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using Brireria.Bll.Device.QuickConfig.Models;

/// <summary>
/// 屏幕状态配置处理器
/// 管理关机/开机时间配置、当前亮度和当前色温
/// </summary>
public class ScreenStateHandler : IConfigHandler
{
    /// <summary>
    /// The four repositories are assigned only in the constructor, and every wrapper below checks
    /// its repository for null before calling it.
    /// </summary>
    private IScreenStatusRepository _screenStatusRepository;
    private IBrightnessRepository _brightnessRepository;
    private IColorTemperatureRepository _colorTemperatureRepository;
    private IPlayControlRepository _playControlRepository;
    private readonly DeviceModel _device;
    
    public ScreenStateHandler(DeviceModel device)
    {
        _device = device;
        // One DeviceControlRepositories instance supplies all four repositories, so every device
        // call targets the device given here. The device arguments of ExportAsync and ImportAsync
        // do not redirect these calls; ImportAsync uses its argument only for the support checks.
        var repositories = new DeviceControlRepositories(device);

        _screenStatusRepository = repositories.ScreenStatusRepository;
        _brightnessRepository = repositories.BrightnessRepository;
        _colorTemperatureRepository = repositories.ColorTemperatureRepository;
        _playControlRepository = repositories.PlayControlRepository;
    }
    
    /// <summary>
    /// 导出屏幕状态配置
    /// </summary>
    public async Task<IConfigItem> ExportAsync(
        DeviceModel device,
        string exportDirectory,
        IProgress<ConfigProgressInfo> progress,
        CancellationToken cancellationToken = default)
    {
        // A property keeps its default for any read that fails or returns no data, so a device
        // that rejects some reads still yields a partial item rather than an error.
        var configItem = new ScreenStateConfigItem();
        
        try
        {
            // 获取电源状态策略（定时任务的开关配置）
            var powerStatePolicyResult = await GetTimingScreenStateAsync();
            // The property pattern treats a null result, a failed result and a successful result
            // without data the same way: nothing is copied. A null result is what
            // GetTimingScreenStateAsync returns when there is no repository.
            if (powerStatePolicyResult is { IsSuccess: true, Data: not null })
            {
                configItem.PowerStatePolicy = powerStatePolicyResult.Data;
            }
            
            // 获取当前亮度
            var brightnessResult = await GetScreenBrightnessAsync();
            if (brightnessResult is { IsSuccess: true, Data: not null })
            {
                configItem.Brightness = brightnessResult.Data;
            }
            
            // 获取亮度模式
            var brightnessModeResult = await GetBrightnessModeAsync();
            if (brightnessModeResult is { IsSuccess: true, Data: not null })
            {
                configItem.BrightnessMode = brightnessModeResult.Data;
            }
            
            // 获取自动调节策略
            var autoAdjustResult = await GetAutoBrightSolutionAsync();
            if (autoAdjustResult is { IsSuccess: true, Data: not null })
            {
                configItem.AutoBrightPolicy = autoAdjustResult.Data;
            }
            
            // 获取分时调节策略
            var timesAdjustResult = await GetTimesAdjustSolutionAsync();
            if (timesAdjustResult is { IsSuccess: true, Data: not null })
            {
                configItem.TimesBrightPolicy = timesAdjustResult.Data;
            }
            
            // 获取当前色温
            var colorTempResult = await GetColorTemperatureAsync();
            if (colorTempResult is { IsSuccess: true, Data: not null })
            {
                configItem.ColorTemperature = colorTempResult.Data;
            }

            // 获取当前音量
            var volumeResult = await GetVolumeAsync();
            if (volumeResult is { IsSuccess: true, Data: not null })
            {
                // Only the Ratio is exported, and ImportAsync rebuilds a Volume from that single
                // number.
                configItem.Volume = volumeResult.Data.Ratio;
            }
        }
        catch (Exception ex)
        {
            // An exception from any read is logged and rethrown, so the caller gets no item at all
            // instead of the partly filled one.
            Base.Log.NLogHelper.LogError($"导出屏幕状态配置失败: {ex.Message}", ex);
            throw;
        }
        
        return configItem;
    }
    
    /// <summary>
    /// 导入屏幕状态配置
    /// </summary>
    public async Task<ImportResult> ImportAsync(
        DeviceModel device,
        string importDirectory,
        IConfigItem configItem,
        CancellationToken cancellationToken = default)
    {
        // A wrong item type is treated as a caller error and throws before any device write.
        // Device failures, by contrast, are reported through the returned result.
        if (configItem is not ScreenStateConfigItem screenStateConfig)
        {
            throw new ArgumentException(ResourceDictionaryManager.GetResource("QuickConfig_ErrConfigTypeMismatch"), nameof(configItem));
        }
        
        // IsSuccess starts true and is only ever cleared. Each sub-item block below has its own
        // catch, so one failing sub-item does not stop the later ones.
        var result = new ImportResult { IsSuccess = true, SubItemResults = new() };
        
        try
        {
            // Cancellation is checked only between sub-items. A write that is already waiting for
            // its callback is not interrupted, because the token is never passed to the
            // repositories.
            cancellationToken.ThrowIfCancellationRequested();
            
            // powerState：空 Conditions 时设备固件以 isConditionEnable=False 写回，若仍下发空表会覆盖现有策略
            try
            {
                // meaningfulPower needs a policy with at least one condition, and a null
                // Conditions list counts the same as an empty one.
                var meaningfulPower = screenStateConfig.PowerStatePolicy is { } pwr &&
                                      pwr.Conditions is { Count: > 0 };

                // There are three outcomes here. A null policy adds no powerState entry at all. A
                // policy with zero conditions is reported as a success without any write.
                // Otherwise the policy is written and the callback's IsSuccess decides the entry.
                if (screenStateConfig.PowerStatePolicy != null && !meaningfulPower)
                {
                    Base.Log.NLogHelper.LogWarn(
                        "快速配置-屏幕状态：定时任务列表为空，跳过 powerState 下发，避免覆盖设备端已有策略。");
                    result.SubItemResults.Add(new SubItemImportResult
                    {
                        SubKey = "powerState",
                        DisplayName = "QuickConfig_PowerState",
                        IsSuccess = true
                    });
                }
                else if (screenStateConfig.PowerStatePolicy != null)
                {
                    var setResult = await SetTimingScreenStateAsync(screenStateConfig.PowerStatePolicy);
                    if (setResult is { IsSuccess: true })
                    {
                        result.SubItemResults.Add(new SubItemImportResult
                        {
                            SubKey = "powerState",
                            DisplayName = "QuickConfig_PowerState",
                            IsSuccess = true
                        });
                    }
                    else
                    {
                        // A null callback result also lands in this branch, because the pattern
                        // above requires a non-null result.
                        result.IsSuccess = false;
                        result.SubItemResults.Add(new SubItemImportResult
                        {
                            SubKey = "powerState",
                            DisplayName = "QuickConfig_PowerState",
                            IsSuccess = false,
                            ErrorMessage = "QuickConfig_ErrSetFailed"
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                // The raw exception message is stored here, while the set-failure branch stores a
                // resource key, so ErrorMessage can hold either form.
                result.IsSuccess = false;
                result.SubItemResults.Add(new SubItemImportResult
                {
                    SubKey = "powerState",
                    DisplayName = "QuickConfig_PowerState",
                    IsSuccess = false,
                    ErrorMessage = ex.Message
                });
            }
            
            cancellationToken.ThrowIfCancellationRequested();
            
            // 亮度配置（亮度模式和亮度值）
            try
            {
                // brightOk stays true when neither mode nor value is present, so an item that
                // carries only policies, or nothing at all, still reports the brightness sub-item
                // as successful.
                var brightOk = true;
                if (screenStateConfig.BrightnessMode != null)
                {
                    // Results for the mode and brightness-value writes decide whether the
                    // brightness sub-item is marked as failed, as does an exception thrown here.
                    brightOk &= (await SetBrightnessModeAsync(screenStateConfig.BrightnessMode)) is { IsSuccess: true };
                }
                
                // Both writes run even if the mode write failed. On bool, &= evaluates its right
                // side every time, so either failure clears brightOk without skipping the other
                // call.
                if (screenStateConfig.Brightness != null)
                {
                    brightOk &= (await SetScreenBrightnessAsync(screenStateConfig.Brightness)) is { IsSuccess: true };
                }

                // Auto and timed policies are merged into one write. If only one of them is
                // present, the other simply adds no conditions to the merged solution. A failed
                // write clears the overall IsSuccess, but does not change the brightness sub-item
                // below.
                if (screenStateConfig.AutoBrightPolicy != null || screenStateConfig.TimesBrightPolicy != null)
                {
                    if (!await SetBrightnessSolutionsAsync(screenStateConfig.AutoBrightPolicy, screenStateConfig.TimesBrightPolicy))
                    {
                        result.IsSuccess = false;
                    }
                }
                
                if (!brightOk)
                {
                    result.IsSuccess = false;
                }
                // This entry is added whenever the block finishes without an exception, so every
                // import result that gets this far contains a brightness entry, whatever the item
                // holds.
                result.SubItemResults.Add(new SubItemImportResult
                {
                    SubKey = "brightness",
                    DisplayName = "QuickConfig_BrightnessDetail",
                    IsSuccess = brightOk,
                    ErrorMessage = brightOk ? null : "QuickConfig_ErrSetFailed"
                });
            }
            catch (Exception ex)
            {
                // Because this catch surrounds the policy write too, a failure there is recorded
                // as a failed brightness entry.
                result.IsSuccess = false;
                result.SubItemResults.Add(new SubItemImportResult
                {
                    SubKey = "brightness",
                    DisplayName = "QuickConfig_BrightnessDetail",
                    IsSuccess = false,
                    ErrorMessage = ex.Message
                });
            }
            
            cancellationToken.ThrowIfCancellationRequested();
            
            // 色温配置（若设备 JSON 中無 colorTemperature 则跳过，视为成功）
            try
            {
                // Support is looked up in the configuration definitions for the target device,
                // under the screenState item and the colorTemperature sub-key.
                bool color_supported = ConfigDefinitionManager.Instance.IsSubItemSupported("screenState", "colorTemperature", device);
                // A supported device with no value in the item gets no entry. An unsupported
                // device gets a success entry with a skip message key, even when the item has a
                // value.
                if (color_supported && screenStateConfig.ColorTemperature != null)
                {
                    var colorResult = await SetColorTemperatureAsync(screenStateConfig.ColorTemperature);
                    if (colorResult is { IsSuccess: true })
                    {
                        result.SubItemResults.Add(new SubItemImportResult
                        {
                            SubKey = "colorTemperature",
                            DisplayName = "QuickConfig_CurrentColorTemperature",
                            IsSuccess = true
                        });
                    }
                    else
                    {
                        result.IsSuccess = false;
                        result.SubItemResults.Add(new SubItemImportResult
                        {
                            SubKey = "colorTemperature",
                            DisplayName = "QuickConfig_CurrentColorTemperature",
                            IsSuccess = false,
                            ErrorMessage = "QuickConfig_ErrSetFailed"
                        });
                    }
                }
                else if (!color_supported)
                {
                    // This skip entry and the catch below use the QuickConfig_ColorTemperature
                    // display key, while the entries for a written value use
                    // QuickConfig_CurrentColorTemperature.
                    result.SubItemResults.Add(new SubItemImportResult
                    {
                        SubKey = "colorTemperature",
                        DisplayName = "QuickConfig_ColorTemperature",
                        IsSuccess = true,
                        ErrorMessage = "QuickConfig_ColorTemperatureSkippedNotSupported"
                    });
                }
            }
            catch (Exception ex)
            {
                result.IsSuccess = false;
                result.SubItemResults.Add(new SubItemImportResult
                {
                    SubKey = "colorTemperature",
                    DisplayName = "QuickConfig_ColorTemperature",
                    IsSuccess = false,
                    ErrorMessage = ex.Message
                });
            }
            
            cancellationToken.ThrowIfCancellationRequested();

            // 音量配置（若设备 JSON 中無 volume 则跳过，视为成功）
            try
            {
                // The same three cases apply as for colour temperature. A supported device with a
                // volume has it written, a supported device without one gets no entry, and an
                // unsupported device gets a successful skip entry.
                bool volume_supported = ConfigDefinitionManager.Instance.IsSubItemSupported("screenState", "volume", device);
                if (volume_supported)
                {
                    if (screenStateConfig.Volume != null)
                {
                    // The model is rebuilt from the bare exported ratio. For example, a ratio of
                    // 40 is sent as a Volume whose Ratio is 40, with every other member left as
                    // constructed.
                    var volumeModel = new Volume { Ratio = screenStateConfig.Volume ?? 0 };
                    var volumeResult = await SetVolumeAsync(volumeModel);
                    if (volumeResult is { IsSuccess: true })
                    {
                        result.SubItemResults.Add(new SubItemImportResult
                        {
                            SubKey = "volume",
                            DisplayName = "QuickConfig_CurrentVolume",
                            IsSuccess = true
                        });
                    }
                    else
                    {
                        result.IsSuccess = false;
                        result.SubItemResults.Add(new SubItemImportResult
                        {
                            SubKey = "volume",
                            DisplayName = "QuickConfig_CurrentVolume",
                            IsSuccess = false,
                            ErrorMessage = "QuickConfig_ErrSetFailed"
                        });
                    }
                    }
                }
                else
                {
                    // As with colour temperature, the skip and exception entries use the
                    // QuickConfig_Volume display key instead of QuickConfig_CurrentVolume.
                    result.SubItemResults.Add(new SubItemImportResult
                    {
                        SubKey = "volume",
                        DisplayName = "QuickConfig_Volume",
                        IsSuccess = true,
                        ErrorMessage = "QuickConfig_VolumeSkippedNotSupported"
                    });
                }
            }
            catch (Exception ex)
            {
                result.IsSuccess = false;
                result.SubItemResults.Add(new SubItemImportResult
                {
                    SubKey = "volume",
                    DisplayName = "QuickConfig_Volume",
                    IsSuccess = false,
                    ErrorMessage = ex.Message
                });
            }
        }
        catch (OperationCanceledException)
        {
            // Catching cancellation first keeps it out of the generic catch below, so it
            // propagates to the caller instead of becoming a failed result.
            throw; // 重新抛出取消异常
        }
        catch (Exception ex)
        {
            // Entries already added for earlier sub-items stay in SubItemResults alongside this
            // top-level message.
            Base.Log.NLogHelper.LogError($"导入屏幕状态配置失败: {ex.Message}", ex);
            result.IsSuccess = false;
            result.ErrorMessage = ex.Message;
        }
        
        return result;
    }
    
    /// <summary>
    /// 校验屏幕状态配置
    /// </summary>
    public bool Validate(DeviceModel device, IConfigItem configItem)
    {
        // Every item is accepted for every device here; the only type check happens in
        // ImportAsync.
        return true;
    }
    
    /// <summary>
    /// 获取子项定义列表
    /// </summary>
    public List<ConfigSubItemDefinition> GetSubItemDefinitions()
    {
         // The four sub-keys appear in the order ImportAsync applies them, and their display keys
         // match the entries ImportAsync writes after a normal set.
         return
        [new ConfigSubItemDefinition { SubKey = "powerState", DisplayName = "QuickConfig_PowerState" },
            new ConfigSubItemDefinition { SubKey = "brightness", DisplayName = "QuickConfig_BrightnessDetail" },
            new ConfigSubItemDefinition { SubKey = "colorTemperature", DisplayName = "QuickConfig_CurrentColorTemperature" },
            new ConfigSubItemDefinition { SubKey = "volume", DisplayName = "QuickConfig_CurrentVolume" }
        ];
    }
    
    // ========== 辅助方法：调用Repository ==========
    
    private Task<ResultData<ScreenStatusData>>? GetScreenStateAsync()
    {
        // Each repository call is wrapped in a TaskCompletionSource that completes when the
        // callback fires. If the repository field is null, the call is skipped, the callback never
        // runs, and in most wrappers awaiting the returned task never completes.
        TaskCompletionSource<ResultData<ScreenStatusData>> tcs = new();
        // The callback must fire only once, because a second call makes SetResult throw
        // InvalidOperationException. With default options, the awaiting code may continue
        // synchronously on whichever thread invokes the callback.
        _screenStatusRepository?.GetScreenState(result => tcs.SetResult(result));
        return tcs.Task;
    }
    
    private Task<ResultData<ScreenStatusData>>? SetScreenStateAsync(ScreenStatusData state)
    {
        TaskCompletionSource<ResultData<ScreenStatusData>> tcs = new();
        _screenStatusRepository?.SetScreenState(state, result => tcs.SetResult(result));
        return tcs.Task;
    }
    
    private Task<ResultData<ScreenStatusSolution>>? GetTimingScreenStateAsync()
    {
        TaskCompletionSource<ResultData<ScreenStatusSolution>> tcs = new();
        // Unlike the other wrappers, this one completes the task at once with a null result when
        // there is no repository, and ExportAsync's pattern check treats that as no data.
        if (_screenStatusRepository == null)
        {
            tcs.SetResult(null!);
        }
        _screenStatusRepository?.GetTimingScreenState(result => tcs.SetResult(result));
        return tcs.Task;
    }
    
    /// <summary>
    /// The declared Task type is nullable, but this and every other wrapper always returns
    /// tcs.Task, so callers await it without a null check.
    /// </summary>
    private Task<ResultData<object>>? SetTimingScreenStateAsync(ScreenStatusSolution solution)
    {
        TaskCompletionSource<ResultData<object>> tcs = new();
        _screenStatusRepository?.SetTimingScreenState(solution, result =>
        {
            tcs.SetResult(result);
        });
        return tcs.Task;
    }
    
    private Task<ResultData<BrightValue>>? GetScreenBrightnessAsync()
    {
        TaskCompletionSource<ResultData<BrightValue>> tcs = new();
        _brightnessRepository?.GetScreenBrightness(result => tcs.SetResult(result));
        return tcs.Task;
    }
    
    private Task<ResultData<BrightValue>>? SetScreenBrightnessAsync(BrightValue brightValue)
    {
        TaskCompletionSource<ResultData<BrightValue>> tcs = new();
        _brightnessRepository?.SetScreenBrightness(brightValue, result => tcs.SetResult(result));
        return tcs.Task;
    }
    
    private Task<ResultData<BrightnessMode>>? GetBrightnessModeAsync()
    {
        TaskCompletionSource<ResultData<BrightnessMode>> tcs = new();
        _brightnessRepository?.GetModel(result => tcs.SetResult(result));
        return tcs.Task;
    }
    
    private Task<ResultData<BrightnessMode>>? SetBrightnessModeAsync(BrightnessMode mode)
    {
        TaskCompletionSource<ResultData<BrightnessMode>> tcs = new();
        _brightnessRepository?.SetModel(mode, result => tcs.SetResult(result));
        return tcs.Task;
    }
    
    private Task<ResultData<AutoBrightSolution>>? GetAutoBrightSolutionAsync()
    {
        TaskCompletionSource<ResultData<AutoBrightSolution>> tcs = new();
        _brightnessRepository?.GetAutoAdjustSolution(result => tcs.SetResult(result));
        return tcs.Task;
    }
    
    /// <summary>
    ///     亮度策略统一入口：自动调节 + 分时调节 合并为一个 BrightSolution 一次性写入设备。
    ///     固件底层会把 Conditions[0] 视为「亮度策略对象」，若拆成两次写入会先被覆盖一次。
    /// </summary>
    private async Task<bool> SetBrightnessSolutionsAsync(AutoBrightSolution? autoPolicy, TimesBrightSolution? timesPolicy)
    {
        // Conditions are added in a fixed order. The automatic condition, when present, comes
        // first at index 0, followed by each timed condition in its list order.
        var solution = new BrightSolution();

        // ---- 自动调节条件 ----
        if (autoPolicy is { SegmentList.Count: > 0 })
        {
            // Args summarises the segments as five floats: highest and lowest environment
            // brightness, highest and lowest screen brightness, then the segment count. For two
            // segments with environment values 10 and 500 and screen values 20 and 80, Args is
            // [500, 10, 80, 20, 2]. A null policy or an empty SegmentList adds no automatic
            // condition and leaves SegmentConfig as the new solution built it.
            var argsValueList = new List<float>
            {
                autoPolicy.SegmentList.Max(x => x.EnvironmentBrightness),
                autoPolicy.SegmentList.Min(x => x.EnvironmentBrightness),
                autoPolicy.SegmentList.Max(x => x.ScreenBrightness),
                autoPolicy.SegmentList.Min(x => x.ScreenBrightness),
                autoPolicy.SegmentList.Count
            };

            // The automatic condition uses a fixed cron entry and is always enabled. Missing
            // optical-failure info becomes a new OpticalFailureInfo, and missing start or end
            // times are replaced by fixed default strings.
            solution.Conditions.Add(new Condition
            {
                ConditionType = ConditionType.Automatic,
                Cron = ["0 0 0 * * ? *"],
                Args = argsValueList,
                OpticalFailureInfo = autoPolicy.OpticalFailureInfo ?? new OpticalFailureInfo(),
                StartTime = autoPolicy.StartTime ?? "2025-01-01 00:00:00",
                EndTime = autoPolicy.EndTime ?? "4016-06-06 23:59:59",
                Segments = autoPolicy.SegmentList,
                IsConditionEnable = true
            });

            // SegmentConfig holds the same SegmentList and Args list instances as the condition
            // above. Each of the two receives its own new OpticalFailureInfo when the policy has
            // none.
            solution.SegmentConfig = new SegmentConfig
            {
                OpticalFailureInfo = autoPolicy.OpticalFailureInfo ?? new OpticalFailureInfo(),
                Segments = autoPolicy.SegmentList,
                Args = argsValueList
            };
        }

        // ---- 分时调节条件 ----
        if (timesPolicy?.Conditions != null)
        {
            // A timed policy whose Conditions list is null adds nothing. Otherwise its conditions
            // are copied one for one, and each keeps its own Enable flag.
            foreach (var cond in timesPolicy.Conditions)
            {
                // A null Cron becomes an empty list, and a null Args becomes a one-element list
                // holding ScreenBrightness. For example, a condition with ScreenBrightness 60 and
                // no Args is sent with Args [60].
                solution.Conditions.Add(new Condition
                {
                    ConditionType = ConditionType.Period,
                    Cron = cond.Cron ?? [],
                    StartTime = cond.StartTime,
                    EndTime = cond.EndTime,
                    IsConditionEnable = cond.Enable,
                    Args = cond.Args ?? [cond.ScreenBrightness]
                });
            }
        }

        // The solution is built before this check. With no repository nothing is sent and true is
        // returned, so ImportAsync records no failure for the policies.
        if (_brightnessRepository == null)
        {
            Base.Log.NLogHelper.LogWarn("快速配置-屏幕状态：BrightnessRepository 未初始化，跳过亮度策略下发。");
            return true;
        }

        var tcs = new TaskCompletionSource<ResultData<object>>();
        _brightnessRepository.SetBrightnessPolicy(solution, result => tcs.SetResult(result));
        // ConfigureAwait(false) lets the continuation run off the caller's context. A null
        // callback result would throw here, and ImportAsync's brightness catch records that as a
        // failed brightness entry.
        return (await tcs.Task.ConfigureAwait(false)).IsSuccess;
    }
    
    private Task<ResultData<TimesBrightSolution>>? GetTimesAdjustSolutionAsync()
    {
        TaskCompletionSource<ResultData<TimesBrightSolution>> tcs = new();
        _brightnessRepository?.GetTimesAdjustSolution(result => tcs.SetResult(result));
        return tcs.Task;
    }
    
    /// <summary>
    /// This wrapper writes a timed policy on its own, whereas ImportAsync sends timed conditions
    /// through SetBrightnessSolutionsAsync together with the automatic policy.
    /// </summary>
    private Task<ResultData<TimesBrightSolution>>? SetTimesAdjustSolutionAsync(TimesBrightSolution policy)
    {
        TaskCompletionSource<ResultData<TimesBrightSolution>> tcs = new();
        _brightnessRepository?.SetTimesAdjustSolution(policy, result => tcs.SetResult(result));
        return tcs.Task;
    }
    
    private Task<ResultData<ColorTemperatureData>>? GetColorTemperatureAsync()
    {
        TaskCompletionSource<ResultData<ColorTemperatureData>> tcs = new();
        _colorTemperatureRepository?.GetColorTemperature(result => tcs.SetResult(result));
        return tcs.Task;
    }
    
    private Task<ResultData<ColorTemperatureData>>? SetColorTemperatureAsync(ColorTemperatureData colorTemperatureData)
    {
        TaskCompletionSource<ResultData<ColorTemperatureData>> tcs = new();
        _colorTemperatureRepository?.SetColorTemperature(colorTemperatureData, result => tcs.SetResult(result));
        return tcs.Task;
    }

    /// <summary>
    /// Volume reads and writes go through the play-control repository rather than the screen-status
    /// one.
    /// </summary>
    private Task<ResultData<Volume>>? GetVolumeAsync()
    {
        TaskCompletionSource<ResultData<Volume>> tcs = new();
        _playControlRepository?.GetVolume(result => tcs.SetResult(result));
        return tcs.Task;
    }

    private Task<ResultData<Volume>>? SetVolumeAsync(Volume volume)
    {
        TaskCompletionSource<ResultData<Volume>> tcs = new();
        _playControlRepository?.SetVolume(volume, result => tcs.SetResult(result));
        return tcs.Task;
    }
}
