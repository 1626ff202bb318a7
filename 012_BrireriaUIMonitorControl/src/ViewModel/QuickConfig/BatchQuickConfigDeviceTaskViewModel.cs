/*
 * Tracks one device's row in a batch quick-config import and provides static rules for the import
 * results. ApplyProgress takes each progress update, sets state, counters and results, then picks
 * the localized status text and whether an inline reason or a details link shows. BeginOperation
 * and MarkUserCancelled each bump an epoch counter and replace an operation id. After a user
 * cancel, only Cancelled updates are applied until BeginOperation clears the flag. The helper
 * class decides which states allow retry, clearing or cancelling. It also turns results into
 * failure-detail rows, retry key lists and merged results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using brireria.Core.Device.Model.Device;
using Brireria.Bll.Device.QuickConfig;
using Brireria.Bll.Device.QuickConfig.Batch;
using Brireria.Bll.Device.QuickConfig.Models;
using Brireria.Base.Utils.Helper;
using Brireria.Base.Uitls.Models;

namespace Brireria.UI.MonitorControl.ViewModel.QuickConfig
{
    public class BatchQuickConfigDeviceTaskViewModel : ViewModelBase
    {
        /// <summary>
        /// ScreenName falls back to the serial number only when AliasName is null, so an empty
        /// alias is kept. TimeText is stamped once, here, with local time as month-day hour:minute.
        /// </summary>
        public BatchQuickConfigDeviceTaskViewModel(DeviceModel device)
        {
            Device = device;
            ScreenName = device.AliasName ?? device.Sn;
            TimeText = DateTime.Now.ToString("MM-dd HH:mm");
        }

        public DeviceModel Device { get; }

        public string ScreenName { get; }

        /// <summary>
        /// Set from outside; MarkUserCancelled cancels it when present and does nothing to it when
        /// null.
        /// </summary>
        public CancellationTokenSource? Cts { get; set; }

        private bool _isUserCancelled;

        public bool IsUserCancelled
        {
            get => _isUserCancelled;
            set => SetProperty(ref _isUserCancelled, value);
        }

        /// <summary>
        /// The epoch starts at 1 and each BeginOperation or MarkUserCancelled adds one, so after
        /// one start and one cancel it reads 3.
        /// </summary>
        public const int BatchImportOperationEpoch = 1;
        private int _operationEpoch = BatchImportOperationEpoch;

        public int OperationEpoch => _operationEpoch;

        /// <summary>
        /// Replaced with a fresh Guid by every BeginOperation and MarkUserCancelled call.
        /// </summary>
        private Guid _operationId = Guid.NewGuid();

        public Guid OperationId => _operationId;

        /// <summary>
        /// Clearing the cancel flag first lets ApplyProgress accept non-cancelled updates again;
        /// the new id is returned to the caller.
        /// </summary>
        public Guid BeginOperation()
        {
            IsUserCancelled = false;
            _operationEpoch++;
            _operationId = Guid.NewGuid();
            return _operationId;
        }

        private BatchQuickConfigDeviceTaskState _state = BatchQuickConfigDeviceTaskState.NotStarted;

        public BatchQuickConfigDeviceTaskState State
        {
            get => _state;
            set
            {
                // The Can* properties depend only on State, so their notifications are raised only
                // when SetProperty reports an actual change.
                if (SetProperty(ref _state, value))
                {
                    RaisePropertyChanged(nameof(CanRetry));
                    RaisePropertyChanged(nameof(CanClear));
                    RaisePropertyChanged(nameof(CanClearRow));
                    RaisePropertyChanged(nameof(CanCancelRow));
                }
            }
        }

        private int _progress;

        /// <summary>
        /// A 0–100 percentage computed only by UpdateProgressValue, hence the private setter.
        /// </summary>
        public int Progress
        {
            get => _progress;
            private set => SetProperty(ref _progress, value);
        }

        private string _statusText = string.Empty;

        public string StatusText
        {
            get => _statusText;
            set => SetProperty(ref _statusText, value);
        }

        private string _failureReason = string.Empty;

        public string FailureReason
        {
            get => _failureReason;
            set => SetProperty(ref _failureReason, value);
        }

        private bool _showFailureReason;

        public bool ShowFailureReason
        {
            get => _showFailureReason;
            set => SetProperty(ref _showFailureReason, value);
        }

        private string _timeText = string.Empty;

        public string TimeText
        {
            get => _timeText;
            set => SetProperty(ref _timeText, value);
        }

        private bool _showViewDetails;

        public bool ShowViewDetails
        {
            get => _showViewDetails;
            set => SetProperty(ref _showViewDetails, value);
        }

        private int _progressCurrent;

        public int ProgressCurrent
        {
            get => _progressCurrent;
            set
            {
                // Changing either counter recomputes Progress at once; ProgressTotal does the
                // same.
                if (SetProperty(ref _progressCurrent, value))
                    UpdateProgressValue();
            }
        }

        private int _progressTotal;

        public int ProgressTotal
        {
            get => _progressTotal;
            set
            {
                if (SetProperty(ref _progressTotal, value))
                    UpdateProgressValue();
            }
        }

        private IReadOnlyList<ImportResult>? _importResults;

        public IReadOnlyList<ImportResult>? ImportResults
        {
            get => _importResults;
            set => SetProperty(ref _importResults, value);
        }

        public bool CanRetry => BatchQuickConfigHelper.IsRetryableState(State);

        public bool CanClear => BatchQuickConfigHelper.IsClearableState(State);

        public bool CanClearRow => BatchQuickConfigHelper.IsClearableState(State);

        /// <summary>
        /// Only Pending and Importing rows can be cancelled, which is the exact opposite of what
        /// IsClearableState allows among those two.
        /// </summary>
        public bool CanCancelRow => State switch
        {
            BatchQuickConfigDeviceTaskState.Pending => true,
            BatchQuickConfigDeviceTaskState.Importing => true,
            _ => false
        };

        /// <summary>
        /// The flag is set before ApplyProgress so the Cancelled update below passes the guard,
        /// while later non-cancelled updates from the still-running work are dropped.
        /// </summary>
        public void MarkUserCancelled()
        {
            IsUserCancelled = true;
            _operationEpoch++;
            _operationId = Guid.NewGuid();
            Cts?.Cancel();
            // This update carries only Device and State. Because results are applied only when
            // non-null, existing ImportResults stay, and UpdateProgressValue yields 0 for
            // Cancelled.
            ApplyProgress(new BatchQuickConfigDeviceProgress
            {
                Device = Device,
                State = BatchQuickConfigDeviceTaskState.Cancelled
            });
        }

        public void ApplyProgress(BatchQuickConfigDeviceProgress progress)
        {
            // After a user cancel, a late Importing or Success update from the worker is ignored;
            // only Cancelled gets through.
            if (IsUserCancelled && progress.State != BatchQuickConfigDeviceTaskState.Cancelled)
                return;

            State = progress.State;
            ProgressCurrent = progress.ProgressCurrent;
            ProgressTotal = progress.ProgressTotal;
            // A progress without results keeps the earlier list instead of wiping it.
            if (progress.ImportResults != null)
                ImportResults = progress.ImportResults;

            // Reason and details flags are reset so each state starts hidden. A state the switch
            // does not list, such as NotStarted, leaves StatusText unchanged.
            FailureReason = string.Empty;
            ShowFailureReason = false;
            ShowViewDetails = false;
                switch (progress.State)
                {
                    case BatchQuickConfigDeviceTaskState.Pending:
                        StatusText = ResourceDictionaryManager.GetResource("QuickConfig_ImportStatus_Pending");
                        break;
                    case BatchQuickConfigDeviceTaskState.Importing:
                        StatusText = ResourceDictionaryManager.GetResource("QuickConfig_ImportStatus_Importing");
                        break;
                    case BatchQuickConfigDeviceTaskState.Success:
                        StatusText = ResourceDictionaryManager.GetResource("Program_Import_SuccessTip");
                        break;
                    case BatchQuickConfigDeviceTaskState.PreCheckFailed:
                        StatusText = BatchQuickConfigHelper.GetImportFailedStatusText();
                        FailureReason = progress.StatusMessage ?? string.Empty;
                        ShowFailureReason = true;
                        break;
                    case BatchQuickConfigDeviceTaskState.ImportFailed:
                        StatusText = BatchQuickConfigHelper.GetImportFailedStatusText();
                        // With results, the failure is shown through the details link; without
                        // them, the StatusMessage is shown inline.
                        if (progress.ImportResults != null)
                        {
                            ShowViewDetails = true;
                        }
                        else
                        {
                            FailureReason = progress.StatusMessage ?? string.Empty;
                            ShowFailureReason = true;
                        }
                        break;
                    case BatchQuickConfigDeviceTaskState.Cancelled:
                        StatusText = BatchQuickConfigHelper.GetImportFailedStatusText();
                        // The localized cancellation message is shown as the inline reason.
                        FailureReason = ResourceDictionaryManager.GetResource("QuickConfig_ImportCancelled");
                        ShowFailureReason = true;
                        // The details link appears only if some result or any of its sub-items
                        // failed. A cancel after all-successful partial results shows just the
                        // cancel message.
                        if (progress.ImportResults != null)
                        {
                            var hasResultFailure = progress.ImportResults.Any(r =>
                                !r.IsSuccess || (r.SubItemResults != null &&
                                    r.SubItemResults.Any(sr => !sr.IsSuccess)));
                            if (hasResultFailure)
                                ShowViewDetails = true;
                        }
                        break;
                }

            // Counter setters recompute only when a counter changes, so this call makes Progress
            // follow a new State even when the counters are the same.
            UpdateProgressValue();
        }

        /// <summary>
        /// Success gives 100. Importing with a total above 0 gives the truncated percentage clamped
        /// to 0–99: 7 of 8 gives 87, and 8 of 8 gives 100 clamped to 99, so only Success reaches
        /// 100. Every other case gives 0.
        /// </summary>
        private void UpdateProgressValue()
        {
            int calculated = 0;

            if (_state == BatchQuickConfigDeviceTaskState.Success)
            {
                calculated = 100;
            }
            else if (_state == BatchQuickConfigDeviceTaskState.Importing && _progressTotal > 0)
            {
                calculated = (int)((_progressCurrent / (double)_progressTotal) * 100);
                calculated = Math.Clamp(calculated, 0, 99);
            }

            Progress = calculated;
        }
    }

    internal static class BatchQuickConfigHelper
    {
        public static string GetImportFailedStatusText()
        {
            string template = ResourceDictionaryManager.GetResource("QuickConfig_ImportFailed");
            // With a placeholder, the template is formatted with an empty string, then trailing
            // full-width or ASCII colons and whitespace are trimmed, e.g. "Failed：{0}" becomes
            // "Failed". Colons are trimmed before spaces, so "Failed: {0}" ends as "Failed:".
            if (template.Contains("{0}", StringComparison.Ordinal))
                return string.Format(template, string.Empty).TrimEnd('：', ':').TrimEnd();
            return template;
        }

        public static string GetFailureDetailDialogTitle() => GetImportFailedStatusText();

        /// <summary>
        /// Null-safe chain; true only when IsSupportBackAndRecover is exactly true.
        /// </summary>
        public static bool IsDeviceSupportQuickConfig(DeviceModel device) =>
            device?.SFConfig?.ConfigInfo?.ConfigParam?.IsSupportBackAndRecover == true;

        /// <summary>
        /// Any non-null device qualifies.
        /// </summary>
        public static bool IsDeviceBatchTarget(DeviceModel device) =>
            device != null;

        /// <summary>
        /// 批量导入任务卡片展示的终态（失败、异常处理、已取消）。与「导入失败」筛选页签口径一致。
        /// </summary>
        public static bool IsFailedTabState(BatchQuickConfigDeviceTaskState state) =>
            state is BatchQuickConfigDeviceTaskState.PreCheckFailed
                or BatchQuickConfigDeviceTaskState.ImportFailed
                or BatchQuickConfigDeviceTaskState.Cancelled;

        /// <summary>
        /// 对齐 program-npoi §3.2.2：仅异常处理与已取消可在块工具栏上点击「重试」。
        /// </summary>
        public static bool IsRetryableState(BatchQuickConfigDeviceTaskState state) =>
            state is BatchQuickConfigDeviceTaskState.ImportFailed or BatchQuickConfigDeviceTaskState.Cancelled;

        /// <summary>
        /// 对齐 program-npoi §3.2.2：非导入中且非空闲（含待导入）方可整行「清空」。
        /// </summary>
        public static bool IsClearableState(BatchQuickConfigDeviceTaskState state) =>
            state != BatchQuickConfigDeviceTaskState.NotStarted &&
            state != BatchQuickConfigDeviceTaskState.Importing &&
            state != BatchQuickConfigDeviceTaskState.Pending;

        /// <summary>
        /// 根据导入结果和配置项定义，构建失败详情的 ViewModel 列表。
        /// 每个失败的 JsonKey 生成一条记录，失败的子项合并到同一条的错误条目中。
        /// </summary>
        public static List<ImportResultViewModel> BuildFailureDetailViewModels(
            IReadOnlyList<ImportResult> results,
            IReadOnlyList<ImportableItem> configItems)
        {
            var items = new List<ImportResultViewModel>();
            // Null inputs give an empty list, never null.
            if (results == null || configItems == null)
                return items;

            // The loop walks configItems, so output order follows the config definitions. Results
            // whose key is absent from configItems never appear, and only the first result per key
            // is used.
            foreach (var configItem in configItems)
            {
                var result = results.FirstOrDefault(r => r.JsonKey == configItem.JsonKey);
                if (result == null)
                    continue;

                // 仅收集失败条目
                if (result.IsSuccess && (result.SubItemResults == null ||
                    !result.SubItemResults.Any(sr => !sr.IsSuccess)))
                    continue;

                // 合并失败原因：顶层 + 所有失败子项
                var combinedError = BuildCombinedErrorMessage(result, configItem);

                // 只在存在错误信息时才添加
                if (!string.IsNullOrWhiteSpace(combinedError))
                {
                    // Index counts only added rows from 1, so skipped items leave no gaps.
                    items.Add(new ImportResultViewModel
                    {
                        Index = items.Count + 1,
                        JsonKey = configItem.JsonKey,
                        DisplayName = configItem.DisplayName,
                        Description = configItem.Description,
                        IsSuccess = false,
                        ShowResult = true,
                        ErrorMessage = combinedError
                    });
                }
            }

            return items;
        }

        /// <summary>
        /// 用于重试：从导入结果中收集失败或部分成功的 JsonKey，用于重试导入
        /// </summary>
        public static List<string> CollectFailedJsonKeys(
            IReadOnlyList<ImportResult> results,
            IReadOnlyList<string> selectedJsonKeys)
        {
            // A result counts as failed when its top level fails or any sub-item fails; a
            // successful top level with one failed sub-item is included. Empty keys are dropped
            // and duplicates removed.
            return results
                .Where(r => !r.IsSuccess || (r.SubItemResults != null &&
                    r.SubItemResults.Any(sr => !sr.IsSuccess)))
                .Where(r => !string.IsNullOrEmpty(r.JsonKey))
                .Select(r => r.JsonKey)
                .Distinct()
                .ToList();
        }

        /// <summary>
        /// 收集每个 JsonKey 下的失败子项 SubKey
        /// </summary>
        public static Dictionary<string, List<string>> CollectFailedSubKeys(
            IReadOnlyList<ImportResult> results,
            IReadOnlyList<string> selectedJsonKeys)
        {
            // Only failed sub-items are recorded, so a top-level failure with no failed sub-items
            // gets no entry. A later result with the same key overwrites an earlier one.
            var failedSubKeys = new Dictionary<string, List<string>>();

            foreach (var result in results)
            {
                if (string.IsNullOrEmpty(result.JsonKey))
                    continue;

                if (result.SubItemResults != null)
                {
                    var subKeys = result.SubItemResults
                        .Where(sr => !sr.IsSuccess)
                        .Select(sr => sr.SubKey)
                        .ToList();

                    if (subKeys.Count > 0)
                    {
                        failedSubKeys[result.JsonKey] = subKeys;
                    }
                }
            }

            return failedSubKeys;
        }

        /// <summary>
        /// 检查是否有需要重试的项
        /// </summary>
        public static bool HasImportFailure(
            IReadOnlyList<ImportResult>? results,
            IReadOnlyList<string> selectedJsonKeys)
        {
            // Missing or empty results count as a failure needing retry. Non-empty results with no
            // selected keys return false.
            if (results == null || results.Count == 0)
                return true;

            foreach (var jsonKey in selectedJsonKeys)
            {
                // A selected key with no matching result counts as failed.
                var result = results.FirstOrDefault(r => r.JsonKey == jsonKey);
                if (result == null || !result.IsSuccess)
                    return true;

                if (result.SubItemResults != null && result.SubItemResults.Any(sr => !sr.IsSuccess))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// 合并重试结果，保留历史成功记录
        /// </summary>
        public static List<ImportResult> MergeRetryResults(
            IReadOnlyList<ImportResult>? previousResults,
            IReadOnlyList<ImportResult> retryResults)
        {
            // With no history, the retry list is copied as is, including entries with empty keys;
            // in the merge below, such entries are skipped.
            if (previousResults == null || previousResults.Count == 0)
                return retryResults.ToList();

            var merged = previousResults.ToList();
            foreach (var newResult in retryResults)
            {
                if (string.IsNullOrEmpty(newResult.JsonKey))
                    continue;

                // A match is replaced in place, keeping order, and new keys are appended. For
                // example, previous A(ok), B(failed) with retry B(ok), C gives A, B(new), C.
                var existingIndex = merged.FindIndex(r => r.JsonKey == newResult.JsonKey);
                if (existingIndex >= 0)
                {
                    merged[existingIndex] = newResult;
                }
                else
                {
                    merged.Add(newResult);
                }
            }

            return merged;
        }

        /// <summary>
        /// 合并错误信息：顶层错误 + 所有失败子项的错误
        /// </summary>
        private static string BuildCombinedErrorMessage(ImportResult result, ImportableItem configItem)
        {
            var errors = new List<string>();

            // The top-level message is included only when the top level failed and has text.
            if (!result.IsSuccess && !string.IsNullOrWhiteSpace(result.ErrorMessage))
                errors.Add(result.ErrorMessage);

            if (result.SubItemResults != null)
            {
                foreach (var sub in result.SubItemResults.Where(sr => !sr.IsSuccess))
                {
                    if (string.IsNullOrWhiteSpace(sub.ErrorMessage))
                        continue;

                    // The label prefers the definition's DisplayName looked up by JsonKey and
                    // SubKey, and falls back to the result's own DisplayName.
                    var subDisplayName = sub.DisplayName;
                    if (!string.IsNullOrEmpty(sub.SubKey))
                    {
                        var defDisplay = ConfigDefinitionManager.Instance.GetSubItemDefinition(configItem.JsonKey, sub.SubKey)?.DisplayName;
                        if (!string.IsNullOrEmpty(defDisplay))
                            subDisplayName = defDisplay;
                    }

                    errors.Add($"{subDisplayName}：{sub.ErrorMessage}");
                }
            }

            // Parts are joined with a full-width semicolon. No parts yields an empty string, which
            // BuildFailureDetailViewModels then skips.
            return string.Join("；", errors);
        }
    }
}
