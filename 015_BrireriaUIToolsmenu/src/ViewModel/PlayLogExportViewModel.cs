/*
 * Collects a device's play-log export settings (save folder, an inclusive date range and an Xls or
 * Csv format) and, on confirm, runs a remote prefetch instead of writing any files. The date
 * setters quietly revert any invalid pick. Confirm first checks the range and the folder, then
 * sets IsBusy and awaits PlayLogDownloadService.PrefetchLogsInRangeAsync. On success it stores
 * ExportResult and raises RequestClose(true). Cancel raises RequestClose(false), so ExportResult
 * is only meaningful to the caller after a true close.
 */
using Microsoft.Practices.Composite.Presentation.Commands;
using Brireria.Base.Log;
using Brireria.Base.Uitls.Models;
using Brireria.Base.Utils.Helper;
using Brireria.Core.Device.DownLoadLog.PlayLog;
using brireria.Core.Device.Model.Device;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.View;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Brireria.UI.Toolsmenu.ViewModel
{
    /// <summary>
    /// 播放日志导出 - ViewModel。
    /// 点击「确定」后只做预检，不立即写盘；由调用方
    /// 在本窗口关闭后读取 <see cref="ExportResult"/> 触发事务。
    /// </summary>
    public class PlayLogExportViewModel : ViewModelBase
    {
        /// <summary>
        /// Inclusive day count, enforced only in ValidateDateRange. The date setters do not cap the
        /// span, so a longer range is rejected only when the user clicks Confirm.
        /// </summary>
        private const int MaxDateRangeDays = 30;

        private readonly DeviceModel _device;
        private string _savePath = string.Empty;
        /// <summary>
        /// Each original date holds the value the date had before its latest change, and the setter
        /// falls back to it when the new pick is rejected.
        /// </summary>
        private DateTime? _originalStartDate;
        private DateTime? _originalEndDate;
        private DateTime? _startDate;
        private DateTime? _endDate;
        private bool _isXlsFormat = true;
        private bool _isCsvFormat;
        private bool _isBusy;

        public PlayLogExportViewModel(DeviceModel device)
        {
            _device = device;
            // Defaults to the desktop so CanConfirm starts out true.
            SavePath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

            var today = DateTime.Today;
            // Writes the backing fields directly so the setters' checks against DateTime.Today and
            // the other date are skipped during construction.
            _startDate = today;
            _endDate = today;
            _originalStartDate = today;
            _originalEndDate = today;

            IsXlsFormat = true;
        }

        /// <summary>
        /// 请求关闭窗口事件；<c>true</c>表示校验通过（结果已就绪），<c>false</c>表示用户取消。
        /// </summary>
        public event Action<bool> RequestClose;

        /// <summary>
        /// 窗口关闭后由调用方读取的导出参数快照。
        /// 仅在 <see cref="RequestClose"/> 收到 <c>true</c> 时有效。
        /// </summary>
        public PlayLogExportResult ExportResult { get; private set; }

        public string SavePath
        {
            get { return _savePath; }
            set
            {
                SetProperty(ref _savePath, value);
            }
        }

        public DateTime? StartDate
        {
            get { return _startDate; }
            set
            {
                // A null from the picker is ignored, so StartDate never becomes null after
                // construction.
                if (!value.HasValue)
                {
                    return;
                }

                var date = value.Value.Date;
                // Remembers the old value only when the date actually changes, so picking the same
                // date again does not overwrite the fallback.
                if (!_startDate.HasValue || _startDate.Value != date)
                {
                    _originalStartDate = _startDate;
                }

                _startDate = date;

                // Example: with start on the 10th and end on the 12th, picking the 13th stores the
                // 10th as the original, then fails the end check and reverts to the 10th. A date
                // after today reverts the same way.
                if (_startDate.Value.Date > DateTime.Today)
                {
                    _startDate = _originalStartDate;
                }
                else if (_endDate.HasValue && _startDate.Value.Date > _endDate.Value.Date)
                {
                    _startDate = _originalStartDate;
                }

                // Raised even when the value was reverted, so a picker showing the rejected date
                // is reset to the kept value.
                RaisePropertyChanged(nameof(StartDate));
            }
        }

        public DateTime? EndDate
        {
            get { return _endDate; }
            set
            {
                if (!value.HasValue)
                {
                    return;
                }

                // Mirrors StartDate: a null is ignored, any time part is dropped, and a date after
                // today or before the start falls back to the previous end.
                var date = value.Value.Date;
                if (!_endDate.HasValue || _endDate.Value != date)
                {
                    _originalEndDate = _endDate;
                }

                _endDate = date;

                if (_endDate.Value.Date > DateTime.Today)
                {
                    _endDate = _originalEndDate;
                }
                else if (_startDate.HasValue && _endDate.Value.Date < _startDate.Value.Date)
                {
                    _endDate = _originalEndDate;
                }

                RaisePropertyChanged(nameof(EndDate));
            }
        }

        public bool IsXlsFormat
        {
            get { return _isXlsFormat; }
            set
            {
                // Setting one format to true clears the other, which keeps the two flags mutually
                // exclusive. Setting a flag to false does not touch the other flag, so the two
                // setters do not call each other endlessly.
                if (SetProperty(ref _isXlsFormat, value) && value)
                {
                    IsCsvFormat = false;
                }
            }
        }

        public bool IsCsvFormat
        {
            get { return _isCsvFormat; }
            set
            {
                if (SetProperty(ref _isCsvFormat, value) && value)
                {
                    IsXlsFormat = false;
                }
            }
        }

        /// <summary>
        /// 表示是否正在预检。
        /// 期间禁用「确定」与「取消」按钮，避免重复点击。
        /// </summary>
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                if (SetProperty(ref _isBusy, value))
                {
                    // CanConfirm has no backing field, so bindings to it refresh only through this
                    // notification.
                    RaisePropertyChanged(nameof(CanConfirm));
                }
            }
        }

        public bool CanConfirm => !IsBusy && !string.IsNullOrWhiteSpace(SavePath);

        public ICommand ConfirmCommand
        {
            get
            {
                // The command's CanExecute reads CanConfirm. The returned Task is discarded, so
                // OnConfirmAsync handles its own errors.
                return new DelegateCommand<object>(
                    _ => OnConfirmAsync(),
                    _ => CanConfirm);
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                return new DelegateCommand<object>(
                    _ => RequestClose?.Invoke(false),
                    _ => !IsBusy);
            }
        }

        /// <summary>
        /// 先跑一次预检（远端清单拉取）；
        /// 成功则构造 <see cref="ExportResult"/> 并通知窗口关闭，把真正的导出留给调用方。
        /// </summary>
        private async Task OnConfirmAsync()
        {
            // The date range is checked first, then the folder. Each failure shows a message box
            // and keeps the window open.
            if (!ValidateDateRange())
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(SavePath) || !Directory.Exists(SavePath))
            {
                ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("DeviceLog_Export_SelectSavePath"), ResultType.Wrong);
                return;
            }

            IsBusy = true;
            try
            {
                NLogHelper.LogInfo($"播放日志：开始预检，设备SN: {_device.Sn}，起止: {StartDate:yyyy-MM-dd} ~ {EndDate:yyyy-MM-dd}");

                // 把预检结果塞进 ExportResult 让下游复用。
                PlayLogPrefetchResult prefetch = await PlayLogDownloadService
                    .PrefetchLogsInRangeAsync(_device, StartDate.Value, EndDate.Value)
                    .ConfigureAwait(true);

                // Empty, Timeout and Failed each show a message and return without setting
                // ExportResult. Any other status falls through as success.
                switch (prefetch.Status)
                {
                    case PlayLogPrefetchStatus.Empty:
                        ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("PlayLog_Empty"), ResultType.Wrong);
                        return;
                    case PlayLogPrefetchStatus.Timeout:
                        ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("PlayLog_RequestTimeout"), ResultType.Wrong);
                        return;
                    case PlayLogPrefetchStatus.Failed:
                        ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("PlayLog_DownloadFailed"), ResultType.Error);
                        return;
                }

                // Dates are stored without a time part. DatesInRange and BaseUrl are handed over
                // from the prefetch so the caller can reuse them.
                ExportResult = new PlayLogExportResult
                {
                    SaveFolder = SavePath,
                    StartDate = StartDate.Value.Date,
                    EndDate = EndDate.Value.Date,
                    ExportFormat = IsCsvFormat ? PlayLogExportFormat.Csv : PlayLogExportFormat.Xls,
                    DatesInRange = prefetch.DatesInRange,
                    BaseUrl = prefetch.BaseUrl,
                };

                NLogHelper.LogInfo($"播放日志：预检成功，设备SN: {_device.Sn}，命中日期数: {prefetch.DatesInRange.Count}");
                RequestClose?.Invoke(true);
            }
            catch (Exception ex)
            {
                // Any exception thrown by the prefetch is logged and shown as a download failure.
                // The window stays open so the user can retry.
                NLogHelper.LogError($"播放日志：预检异常，设备SN: {_device.Sn}", ex);
                ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("PlayLog_DownloadFailed"), ResultType.Error);
            }
            finally
            {
                // Runs on every path, including the early returns in the switch, so the buttons
                // are always enabled again.
                IsBusy = false;
            }
        }

        private bool ValidateDateRange()
        {
            // The setters never store null, but this check still guards both Value reads below.
            if (StartDate == null || EndDate == null)
            {
                ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("PlayLog_DateRangeInvalid"), ResultType.Wrong);
                return false;
            }

            var startDate = StartDate.Value.Date;
            var endDate = EndDate.Value.Date;
            if (endDate < startDate)
            {
                ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("PlayLog_DateRangeInvalid"), ResultType.Wrong);
                return false;
            }

            // The count includes both ends: the 1st to the 30th gives 29 + 1 = 30 days and is
            // allowed, while the 1st to the 31st gives 31 days and is rejected.
            var totalDays = (endDate - startDate).Days + 1;
            if (totalDays > MaxDateRangeDays)
            {
                ResultBox.Instance.ShowResult(
                    string.Format(ResourceDictionaryManager.GetResource("PlayLog_DateRangeExceedDays") ?? "日期跨度不能超过{0}天", MaxDateRangeDays),
                    ResultType.Wrong);
                return false;
            }

            return true;
        }
    }
}
