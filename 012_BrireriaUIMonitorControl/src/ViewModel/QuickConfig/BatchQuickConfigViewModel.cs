/*
 * Runs a batch quick-config window in three views: view 0 (the start) picks a backup file,
 * ImportFile parses it into selectable config items and moves to view 1, and StartBatchImportAsync
 * imports the selected items onto the filtered target devices in view 2, with one progress row per
 * device. The batch run is handed to BatchQuickConfigImportExecutor. Its per-device progress
 * callbacks are moved onto the UI thread and applied to rows only while the batch session id still
 * matches. Retries run per row through QuickConfigDeviceImportSession and are tagged with the
 * row's operation id, so results from a superseded attempt are dropped. One batch cancellation
 * source parents a linked source per row, and a five-slot semaphore throttles retries and is also
 * passed to the executor. Closing cancels outstanding work, waits up to five seconds for tracked
 * tasks, then releases the workspace, semaphore and token sources once.
 */
using Brireria.Base.Log;
using Brireria.Base.Utils.Helper;
using Brireria.Base.Uitls.Models;
using Brireria.Bll.Device.QuickConfig;
using Brireria.Bll.Device.QuickConfig.Batch;
using Brireria.Bll.Device.QuickConfig.Models;
using Config;
using brireria.Core.Device.Model.Device;
using Microsoft.Win32;
using Microsoft.Practices.Composite.Presentation.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Brireria.UI.Common.Component.Windows;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.View;

namespace Brireria.UI.MonitorControl.ViewModel.QuickConfig
{
    /// <summary>
    /// 批量快速配置主窗口 ViewModel，负责文件解析、设备任务列表与批量执行。
    /// </summary>
    public class BatchQuickConfigViewModel : ViewModelBase
    {
        /// <summary>
        /// Only devices that pass BatchQuickConfigHelper.IsDeviceBatchTarget, fixed at
        /// construction. Every batch run creates one row per entry here.
        /// </summary>
        private readonly List<DeviceModel> _targetDevices;
        private readonly QuickConfigService _quickConfigService = QuickConfigService.Instance;
        /// <summary>
        /// Parent of every row's linked source, so cancelling it stops all devices at once. It is
        /// set to null by StopImportOperations and recreated before the next retry or batch.
        /// </summary>
        private CancellationTokenSource _importCts;
        /// <summary>
        /// Shared by the executor and by retries, with five slots. Each retry holds one slot only
        /// while its device is being imported.
        /// </summary>
        private SemaphoreSlim _parallelSemaphore;
        /// <summary>
        /// Kept open after a batch starts so later retries can read the same parsed file. It is
        /// replaced on each batch start and disposed on release.
        /// </summary>
        private QuickConfigImportWorkspace _workspace;
        /// <summary>批量执行窗口最近一次传入的文件路径（兼容调用方）。</summary>
        private string _currentFilePath;
        /// <summary>
        /// Identifies the current batch run for progress callbacks. Guid.Empty means no run accepts
        /// progress, which is the state before the first start and after release.
        /// </summary>
        private Guid _batchImportSessionId = Guid.Empty;
        /// <summary>
        /// Set while OnSelectAllChanged pushes the header checkbox value into every item. It stops
        /// item changes from feeding back into IsSelectAll during that loop.
        /// </summary>
        private bool _isUpdatingSelectAll;
        /// <summary>
        /// Makes ReleaseImportResources run only once, even though both FinalizeClose and Dispose
        /// call it.
        /// </summary>
        private bool _resourcesReleased;
        /// <summary>
        /// The executor task of the latest batch. StartBatchImportAsync clears it only if a newer
        /// batch has not replaced it.
        /// </summary>
        private Task _batchImportTask;
        /// <summary>
        /// Upper bound for how long closing waits on cancelled imports and retries before releasing
        /// resources anyway.
        /// </summary>
        private static readonly TimeSpan BackgroundTaskDrainTimeout = TimeSpan.FromSeconds(5);
        private readonly object _backgroundTasksLock = new object();
        /// <summary>
        /// Fire-and-forget import and retry tasks, guarded by _backgroundTasksLock because they are
        /// added and pruned from different call paths.
        /// </summary>
        private readonly List<Task> _backgroundTasks = new List<Task>();

        /// <summary>
        /// 初始化批量快速配置主窗口 ViewModel。
        /// </summary>
        public BatchQuickConfigViewModel(IReadOnlyList<DeviceModel> targetDevices)
        {
            // The limit check below counts devices after this filter. For example, 250 devices of
            // which 180 pass the filter are accepted, and 201 passing devices throw.
            _targetDevices = targetDevices
                .Where(BatchQuickConfigHelper.IsDeviceBatchTarget)
                .ToList();

            if (_targetDevices.Count > 200)
            {
                throw new ArgumentException("批量快速配置单次最多支持 200 台设备");
            }

            // The returned task is discarded. ImportFile and OnConfirmUploadAsync catch and report
            // their own exceptions.
            ConfirmUploadCommand = new DelegateCommand<object>(
                _ => _ = OnConfirmUploadAsync(),
                _ => CanConfirmUpload);

            CancelDialogCommand = new DelegateCommand<object>(
                _ => OnCancelDialog(),
                _ => true);

            CloseProgressCommand = new DelegateCommand<object>(
                _ => TryCloseProgressDialog(),
                _ => true);

            // Enabled through CanConfirmImport, which the selection handlers keep true only while
            // at least one item is selected.
            ConfirmSelectItemsCommand = new DelegateCommand<object>(
                _ => _ = StartBatchImportAsync(),
                _ => CanConfirmImport);

            CompleteCommand = new DelegateCommand<object>(
                _ => DoClose(),
                _ => CanComplete);

            // Top-bar commands re-query CanExecute through RefreshTopActionButtonState, which runs
            // on tab changes and on every progress update.
            CancelAllCommand = new DelegateCommand<object>(
                _ => OnCancelAll(),
                _ => CanExecuteTopCancelAll());

            RetryAllCommand = new DelegateCommand<object>(
                _ => _ = RetryFailedDevicesAsync(),
                _ => CanExecuteTopRetryAll());

            ClearRecordsCommand = new DelegateCommand<object>(
                _ => ClearFinishedRecords(),
                _ => CanExecuteTopClearRecords());

            CancelDeviceCommand = new DelegateCommand<object>(
                OnCancelDevice,
                _ => true);

            // RetryDeviceAsync returns at once after scheduling the work, so discarding its task
            // here loses nothing. The retry itself is tracked as a background task.
            RetryDeviceCommand = new DelegateCommand<object>(
                o => RetryDeviceAsync(o),
                _ => true);

            ClearDeviceCommand = new DelegateCommand<object>(
                OnClearDevice,
                _ => true);

            ViewDetailsCommand = new DelegateCommand<object>(
                OnViewDetails,
                _ => true);

            SelectAllCommand = new DelegateCommand<object>(
                _ => ToggleSelectAll(),
                _ => true);

            ToggleItemCommand = new DelegateCommand<object>(
                OnToggleItem,
                _ => true);

            // Disabled while any import or retry runs. The IsImportRunning setter raises
            // CanExecuteChanged for this command.
            ImportFileCommand = new DelegateCommand<object>(
                _ => _ = PickAndImportFileAsync(),
                _ => !IsImportRunning);

            // The command parameter arrives as an object, often a string from XAML, so it is
            // parsed. A missing or non-numeric value leaves the tab unchanged.
            SetFilterTabCommand = new DelegateCommand<object>(o =>
            {
                if (o != null && int.TryParse(o.ToString(), out var idx))
                    FilterTab = idx;
            }, _ => true);

            // A static event holds this instance until Dispose unsubscribes. FinalizeClose does
            // not unsubscribe.
            CommonAppConfig.AppLanguageChanged += OnLanguageChanged;
        }

        /// <summary>请求关闭批量快速配置窗口</summary>
        public event EventHandler CloseRequested;

        public ICommand ConfirmUploadCommand { get; }
        public ICommand CancelDialogCommand { get; }
        public ICommand CloseProgressCommand { get; }
        public ICommand ConfirmSelectItemsCommand { get; }
        public ICommand CompleteCommand { get; }

        /// <summary>任务中心同款：标签右侧「全部取消」。</summary>
        public ICommand CancelAllCommand { get; }

        /// <summary>任务中心同款：标签右侧「全部重试」。</summary>
        public ICommand RetryAllCommand { get; }

        /// <summary>任务中心同款：标签右侧「清除记录」。</summary>
        public ICommand ClearRecordsCommand { get; }

        public ICommand CancelDeviceCommand { get; }
        public ICommand RetryDeviceCommand { get; }

        public ICommand ClearDeviceCommand { get; }

        public ICommand ViewDetailsCommand { get; }

        public ICommand SelectAllCommand { get; }
        public ICommand ToggleItemCommand { get; }

        public ICommand ImportFileCommand { get; }

        public ICommand SetFilterTabCommand { get; }

        /// <summary>
        /// The tab labels are computed properties with no backing field. RefreshTabLabels raises
        /// them after every count change and row update, and after a language switch only if
        /// something else raises them.
        /// </summary>
        public string TabAllLabel =>
            $"{ResourceDictionaryManager.GetResource("TaskCenter_All")} {AllCount}";

        public string TabRunningLabel =>
            $"{ResourceDictionaryManager.GetResource("TaskCenter_Running")} {RunningCount}";

        public string TabFailedLabel =>
            $"{ResourceDictionaryManager.GetResource("TaskCenter_Failed")} {FailedCount}";

        public string TabSuccessLabel =>
            $"{ResourceDictionaryManager.GetResource("TaskCenter_Completed")} {SuccessCount}";

        public string FailureDetailDialogTitle =>
            BatchQuickConfigHelper.GetFailureDetailDialogTitle();

        /// <summary>
        /// 0 is the file view, 1 the item selection view and 2 the progress view. CanComplete and
        /// OnCancelDialog both depend on the value 2.
        /// </summary>
        private int _currentView = 0;
        public int CurrentView
        {
            get => _currentView;
            set => SetProperty(ref _currentView, value);
        }

        private string _selectedFileName;
        public string SelectedFileName
        {
            get => _selectedFileName;
            set
            {
                // CanConfirmUpload reads _currentFilePath rather than this name, but both change
                // together in ImportFile and SetUploadedFilePath, so the change is announced here.
                if (SetProperty(ref _selectedFileName, value))
                    RaisePropertyChanged(nameof(CanConfirmUpload));
            }
        }

        /// <summary>
        /// This checks the disk on every read, so a file deleted after selection turns the upload
        /// button off on the next re-query.
        /// </summary>
        public bool CanConfirmUpload =>
            !string.IsNullOrEmpty(_currentFilePath) && File.Exists(_currentFilePath);

        private List<ImportableItem> _configItems;
        public List<ImportableItem> ConfigItems
        {
            get => _configItems;
            set => SetProperty(ref _configItems, value);
        }

        public ObservableCollection<BatchQuickConfigDeviceTaskViewModel> DeviceTasks { get; } =
            new ObservableCollection<BatchQuickConfigDeviceTaskViewModel>();

        /// <summary>
        /// Starts true because ImportFile selects every parsed item.
        /// </summary>
        private bool _isSelectAll = true;
        public bool IsSelectAll
        {
            get => _isSelectAll;
            set
            {
                // Fires while OnSelectAllChanged is looping. It only notifies, so the loop is not
                // restarted from inside itself.
                if (_isUpdatingSelectAll)
                {
                    _isSelectAll = value;
                    RaisePropertyChanged(nameof(IsSelectAll));
                    return;
                }

                // A real user toggle of the header checkbox copies the new value to every item.
                if (SetProperty(ref _isSelectAll, value))
                    OnSelectAllChanged();
            }
        }

        private bool _canConfirmImport;
        public bool CanConfirmImport
        {
            get => _canConfirmImport;
            set
            {
                // The command's CanExecute reads this property, so the command must be told when
                // it flips.
                if (SetProperty(ref _canConfirmImport, value))
                    (ConfirmSelectItemsCommand as DelegateCommand<object>)?.RaiseCanExecuteChanged();
            }
        }

        private int _filterTab = 0;
        public int FilterTab
        {
            get => _filterTab;
            set
            {
                // A new tab changes which rows are listed and which top buttons show or are
                // enabled.
                if (SetProperty(ref _filterTab, value))
                {
                    RaisePropertyChanged(nameof(FilteredDeviceTasks));
                    RefreshTabCounts();
                    RefreshTopActionButtonState();
                }
            }
        }

        /// <summary>
        /// Tab 1 covers queued and running rows, tab 2 the states the helper counts as failed, and
        /// tab 3 successes. Any other value, including 0, lists all rows. The results are lazy LINQ
        /// queries over DeviceTasks.
        /// </summary>
        public IEnumerable<BatchQuickConfigDeviceTaskViewModel> FilteredDeviceTasks =>
            FilterTab switch
            {
                1 => DeviceTasks.Where(t =>
                    t.State == BatchQuickConfigDeviceTaskState.Importing || t.State == BatchQuickConfigDeviceTaskState.Pending),
                2 => DeviceTasks.Where(t => BatchQuickConfigHelper.IsFailedTabState(t.State)),
                3 => DeviceTasks.Where(t => t.State == BatchQuickConfigDeviceTaskState.Success),
                _ => DeviceTasks
            };

        /// <summary>
        /// Each count re-scans DeviceTasks on every read. With at most 200 rows this is cheap
        /// enough to re-raise on each progress callback.
        /// </summary>
        public int AllCount => DeviceTasks.Count;

        public int RunningCount =>
            DeviceTasks.Count(t => t.State == BatchQuickConfigDeviceTaskState.Importing || t.State == BatchQuickConfigDeviceTaskState.Pending);

        public int FailedCount =>
            DeviceTasks.Count(t => BatchQuickConfigHelper.IsFailedTabState(t.State));

        public int SuccessCount =>
            DeviceTasks.Count(t => t.State == BatchQuickConfigDeviceTaskState.Success);


        private bool _isImportRunning;
        public bool IsImportRunning
        {
            get => _isImportRunning;
            set
            {
                // Completion, close, cancel-all and file import all depend on whether work is
                // running, so their bindings and commands are refreshed together.
                if (SetProperty(ref _isImportRunning, value))
                {
                    RaisePropertyChanged(nameof(CanComplete));
                    RaisePropertyChanged(nameof(HasCancellableDevices));
                    (CompleteCommand as DelegateCommand<object>)?.RaiseCanExecuteChanged();
                    (CloseProgressCommand as DelegateCommand<object>)?.RaiseCanExecuteChanged();
                    (CancelAllCommand as DelegateCommand<object>)?.RaiseCanExecuteChanged();
                    (ImportFileCommand as DelegateCommand<object>)?.RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Completing is offered only on the progress view and only after SyncImportRunningState
        /// finds no queued or importing rows.
        /// </summary>
        public bool CanComplete => !IsImportRunning && CurrentView == 2;

        public bool HasRetryableDevices =>
            DeviceTasks.Any(t => t.CanRetry);

        public bool HasClearableRecords =>
            DeviceTasks.Any(t => t.CanClear);

        public bool HasCancellableDevices =>
            DeviceTasks.Any(t => t.CanCancelRow);

        public bool HasRetryableDevicesForCurrentTab =>
            GetRetryableTasksForCurrentTab().Any();

        public bool HasClearableRecordsForCurrentTab =>
            GetClearableTasksForCurrentTab().Any();

        /// <summary>任务中心「全部取消」：全部 / 进行中标签。</summary>
        public bool ShowTopCancelAllButton =>
            FilterTab is 0 or 1;

        /// <summary>任务中心「全部重试」：全部 / 未完成标签。</summary>
        public bool ShowTopRetryAllButton =>
            FilterTab is 0 or 2;

        /// <summary>任务中心「清除记录」：全部 / 未完成 / 已完成标签。</summary>
        public bool ShowTopClearRecordsButton =>
            FilterTab is 0 or 2 or 3;

        /// <summary>
        /// On the All tab the button stays enabled even with nothing to cancel, and OnCancelAll
        /// then does nothing. On other tabs it needs matching rows.
        /// </summary>
        private bool CanExecuteTopCancelAll() =>
            ShowTopCancelAllButton && (FilterTab == 0 || HasCancellableDevices);

        private bool CanExecuteTopRetryAll() =>
            ShowTopRetryAllButton && (FilterTab == 0 || HasRetryableDevicesForCurrentTab);

        private bool CanExecuteTopClearRecords() =>
            ShowTopClearRecordsButton && (FilterTab == 0 || HasClearableRecordsForCurrentTab);

        private List<ImportResultViewModel> _failureDetailItems;
        public List<ImportResultViewModel> FailureDetailItems
        {
            get => _failureDetailItems;
            set => SetProperty(ref _failureDetailItems, value);
        }

        private bool _isFailureDetailVisible;
        public bool IsFailureDetailVisible
        {
            get => _isFailureDetailVisible;
            set => SetProperty(ref _isFailureDetailVisible, value);
        }

        /// <summary>
        /// 解析并导入备份文件，将设备列表填充到配置项列表。
        /// </summary>
        public async Task ImportFile(string filePath)
        {
            try
            {
                if (!File.Exists(filePath))
                    return;

                if (_targetDevices.Count == 0)
                {
                    ResultBox.Instance.ShowResult(
                        ResourceDictionaryManager.GetResource("SearchByIPNoScreen"),
                        ResultType.Warning);
                    return;
                }

                ConfigMetadata metadata;
                // The workspace is opened only to read the file's metadata and is disposed right
                // away. StartBatchImportAsync opens it again for the real run.
                using (var workspace = await QuickConfigImportWorkspace.OpenAsync(filePath).ConfigureAwait(true))
                    metadata = workspace.Metadata;

                // Devices whose model does not match the file are left out of this check only.
                // Every target device still gets a row when the batch starts.
                var modelCompatibleDevices = _targetDevices
                    .Where(d => BatchQuickConfigPreCheck.IsDeviceModelCompatible(d, metadata.DeviceModel))
                    .ToList();

                if (modelCompatibleDevices.Count == 0)
                {
                    ResultBox.Instance.ShowResult(
                        ResourceDictionaryManager.GetResource("QuickConfig_ErrDeviceModelMismatch"),
                        ResultType.Error);
                    return;
                }

                // Prefers an online, logged-in device as the template for registering handlers and
                // falls back to the first compatible one. For example, with devices A (offline)
                // and B (OnlineLogged), B is used.
                var referenceDevice = modelCompatibleDevices.FirstOrDefault(d => d.Status == DeviceStatus.OnlineLogged)
                    ?? modelCompatibleDevices.First();

                // Must come before PrepareImportItemsAsync, which depends on the handlers
                // registered for this device.
                _quickConfigService.EnsureHandlersRegistered(referenceDevice);

                // Parsing progress is discarded because this view shows no progress bar.
                var progress = new Progress<ConfigProgressInfo>(_ => { });

                // No single terminal at this step, so the items are not filtered by one terminal's capabilities.
                var items = await _quickConfigService.PrepareImportItemsAsync(
                    filePath,
                    null,
                    progress,
                    CancellationToken.None,
                    applyDeviceCapabilityFilter: false).ConfigureAwait(true);

                // On this and the earlier early returns the previous file path, name and items
                // stay as they were.
                if (items == null || items.Count == 0)
                {
                    ResultBox.Instance.ShowResult(
                        ResourceDictionaryManager.GetResource("QuickConfig_ErrNoImportableItems"),
                        ResultType.Warning);
                    return;
                }

                // The path, name and items are stored only after a successful parse, so a failed
                // parse never leaves the view pointing at a file that has no items.
                _currentFilePath = filePath;
                SelectedFileName = Path.GetFileName(filePath);
                ConfigItems = items;

                // Every item starts selected, which matches IsSelectAll = true below. The setter
                // would not propagate if the flag was already true.
                foreach (var item in items)
                    item.IsSelected = true;

                IsSelectAll = true;
                CanConfirmImport = true;
                RaisePropertyChanged(nameof(CanConfirmUpload));

                // Moves to item selection. ImportFile reaches this line only after metadata, model
                // check and item preparation all succeed.
                CurrentView = 1;
            }
            catch (Exception ex)
            {
                NLogHelper.LogError($"批量快速配置解析失败: {ex.Message}", ex);
                ResultBox.Instance.ShowResult(
                    string.Format(ResourceDictionaryManager.GetResource("QuickConfig_ImportFailed"), ex.Message),
                    ResultType.Error);
            }
        }

        /// <summary>The open-file filter of quick-config backup files; the one-terminal quick config uses it too.</summary>
        internal static string BackupFileFilter => $"{ResourceDictionaryManager.GetResource("QuickConfig_ConfigFileFilter")}|*.vnnoxbackup|{ResourceDictionaryManager.GetResource("QuickConfig_AllFilesFilter")}|*.*";

        /// <summary>文件页「选择文件」：与整首页「上传配置」选文件一致，解析并进入项目选择。</summary>
        private async Task PickAndImportFileAsync()
        {
            // Uses the same filter as the single-terminal flow. Cancelling the dialog leaves the
            // current file untouched.
            var dialog = new OpenFileDialog
            {
                Filter = BackupFileFilter,
                Title = ResourceDictionaryManager.GetResource("QuickConfig_SelectConfigFile")
            };

            if (dialog.ShowDialog() == true)
                await ImportFile(dialog.FileName);
        }

        /// <summary>
        /// 点击「上传配置」按钮：若尚未解析则先解析文件，解析成功后进入项目选择页。
        /// </summary>
        private async Task OnConfirmUploadAsync()
        {
            // Parses the file only if it has not been parsed yet. This covers a path handed in
            // through SetUploadedFilePath, which stores the path without parsing.
            if (string.IsNullOrEmpty(_currentFilePath))
                return;

            try
            {
                if (ConfigItems == null || ConfigItems.Count == 0)
                {
                    await ImportFile(_currentFilePath).ConfigureAwait(true);
                }

                // Re-checked because ImportFile reports its own errors and returns silently on
                // failure, and the view must then stay where it is.
                if (ConfigItems != null && ConfigItems.Count > 0)
                    CurrentView = 1;
            }
            catch (Exception ex)
            {
                NLogHelper.LogError($"批量快速配置确认上传失败: {ex.Message}", ex);
                ResultBox.Instance.ShowResult(
                    string.Format(ResourceDictionaryManager.GetResource("QuickConfig_ImportFailed"), ex.Message),
                    ResultType.Error);
            }
        }

        /// <summary>设置已上传的文件路径（供主窗口传递 File 对象时使用）</summary>
        public void SetUploadedFilePath(string filePath)
        {
            // Only records the file. The items are parsed later, when the upload is confirmed.
            _currentFilePath = filePath;
            SelectedFileName = Path.GetFileName(filePath);
            RaisePropertyChanged(nameof(CanConfirmUpload));
        }

        /// <summary>
        /// With no items, the header checkbox cannot enable the import, whatever its value.
        /// </summary>
        private void OnSelectAllChanged()
        {
            if (ConfigItems == null || ConfigItems.Count == 0)
            {
                CanConfirmImport = false;
                return;
            }

            // The flag is reset in finally so that an exception from an item setter cannot leave
            // IsSelectAll permanently in notify-only mode.
            _isUpdatingSelectAll = true;
            try
            {
                foreach (var item in ConfigItems)
                    item.IsSelected = IsSelectAll;
            }
            finally
            {
                _isUpdatingSelectAll = false;
            }

            // Recomputed rather than copied from IsSelectAll, so an empty selection always
            // disables the import button.
            CanConfirmImport = ConfigItems.Any(i => i.IsSelected);
        }

        private void OnToggleItem(object obj)
        {
            if (ConfigItems == null)
                return;

            // Runs after the item's own binding has already changed IsSelected. This command only
            // re-derives the header state and the import button from the items.
            UpdateSelectAllState();
            CanConfirmImport = ConfigItems.Any(i => i.IsSelected);
        }

        private void ToggleSelectAll()
        {
            if (ConfigItems == null || ConfigItems.Count == 0)
                return;

            // Only switches the header from partial to all. When everything is already selected,
            // this command leaves the selection as it is.
            if (IsSelectAll)
                return;

            IsSelectAll = true;
        }

        private void UpdateSelectAllState()
        {
            if (ConfigItems == null || _isUpdatingSelectAll)
                return;

            // An empty list counts as not all selected. The backing field is written directly so
            // that OnSelectAllChanged does not re-apply the header value to every item. For
            // example, unticking one of three items clears the header without unticking the other
            // two.
            var allSelected = ConfigItems.Count > 0 && ConfigItems.All(i => i.IsSelected);
            if (_isSelectAll != allSelected)
            {
                _isSelectAll = allSelected;
                RaisePropertyChanged(nameof(IsSelectAll));
            }
        }

        private async Task StartBatchImportAsync()
        {
            if (string.IsNullOrEmpty(_currentFilePath) || ConfigItems == null)
                return;

            // JsonKey identifies each selected item to the executor and, later, to retries and
            // failure details.
            var selectedKeys = ConfigItems
                .Where(i => i.IsSelected)
                .Select(i => i.JsonKey)
                .ToList();

            if (selectedKeys.Count == 0)
                return;

            try
            {
                // A fresh workspace is opened for each batch. It stays open after the run so
                // retries can use it, and it is disposed only on the next start or on release.
                _workspace?.Dispose();
                _workspace = await QuickConfigImportWorkspace.OpenAsync(_currentFilePath).ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                ResultBox.Instance.ShowResult(
                    string.Format(ResourceDictionaryManager.GetResource("QuickConfig_ImportFailed"), ex.Message),
                    ResultType.Error);
                return;
            }

            // The old row token sources are disposed before the rows are dropped, because nothing
            // else references them afterwards.
            DisposeDeviceCts();
            DeviceTasks.Clear();
            _importCts?.Dispose();
            // Every batch gets a new parent source, so a cancellation from the previous run does
            // not carry over.
            _importCts = new CancellationTokenSource();

            foreach (var device in _targetDevices)
            {
                // Linking each row to the batch token lets one row be cancelled alone, while
                // cancelling the batch cancels all rows.
                DeviceTasks.Add(new BatchQuickConfigDeviceTaskViewModel(device)
                {
                    Cts = CancellationTokenSource.CreateLinkedTokenSource(_importCts.Token)
                });
            }

            RefreshTabCounts();
            // A new five-slot semaphore for each batch. Any retry still holding the old one finds
            // it disposed, and SafeReleaseSemaphore ignores that.
            ResetParallelSemaphore();
            IsImportRunning = true;
            CurrentView = 2;
            // Set after the rows exist, so any progress accepted for this session always finds its
            // row.
            _batchImportSessionId = Guid.NewGuid();

            var executor = new BatchQuickConfigImportExecutor();
            var runTask = executor.RunAsync(
                _workspace,
                _targetDevices,
                selectedKeys,
                _parallelSemaphore,
                OnDeviceProgress,
                GetDeviceToken);
            // Tracked so that closing the window can cancel it and wait for it.
            TrackBackgroundTask(runTask);
            _batchImportTask = runTask;

            try
            {
                await runTask.ConfigureAwait(true);
            }
            catch (OperationCanceledException)
            {
                NLogHelper.LogInfo("批量快速配置导入已取消");
            }
            finally
            {
                // The reference check keeps a newer batch's task when an older run finishes late.
                if (ReferenceEquals(_batchImportTask, runTask))
                    _batchImportTask = null;

                // Derived from the rows rather than set to false, because retries started during
                // the run may still be queued or importing.
                SyncImportRunningState();
                RefreshTabCounts();
                (CompleteCommand as DelegateCommand<object>)?.RaiseCanExecuteChanged();
            }
        }

        private CancellationToken GetDeviceToken(DeviceModel device)
        {
            // Looks the row up by serial number. A row that was cleared, or that has no source,
            // falls back to the batch token and then to None.
            var task = DeviceTasks.FirstOrDefault(t => t.Device.Sn == device.Sn);
            return task?.Cts?.Token ?? _importCts?.Token ?? CancellationToken.None;
        }

        private void DisposeDeviceCts()
        {
            // Also used on release. Clearing the references lets GetDeviceToken fall back to the
            // batch token.
            foreach (var task in DeviceTasks)
            {
                task.Cts?.Dispose();
                task.Cts = null;
            }
        }

        private static void ApplyRetryProgressIfCurrent(
            BatchQuickConfigDeviceTaskViewModel row,
            Guid operationId,
            BatchQuickConfigDeviceProgress progress)
        {
            // 上一轮操作已被新的重试覆盖
            if (row.OperationId != operationId)
                return;

            row.ApplyProgress(progress);
        }

        private void OnDeviceProgress(BatchQuickConfigDeviceProgress progress)
        {
            // The session id is read on the calling thread, so a callback raised before a restart
            // or a close is recognised as stale once it reaches the UI thread.
            var importSessionId = _batchImportSessionId;
            if (importSessionId == Guid.Empty)
                return;

            void ApplyProgress()
            {
                // Drops progress from a batch that has since been replaced, or released (the id is
                // then Empty).
                if (importSessionId != _batchImportSessionId)
                    return;

                var row = DeviceTasks.FirstOrDefault(t => t.Device.Sn == progress.Device.Sn);
                // Rows the user cancelled or removed ignore batch progress, so a cancelled row is
                // not shown as importing again.
                if (row == null || row.IsUserCancelled)
                    return;

                // Batch progress applies only while the row's OperationEpoch equals 1. Rows with
                // any other epoch ignore executor callbacks and take state only from their retry
                // path.
                if (row.OperationEpoch != 1)
                    return;

                // A late Importing report must not reopen a row that has already reached a final
                // state.
                if (ShouldIgnoreStaleBatchProgress(row.State, progress))
                    return;

                var previousState = row.State;
                row.ApplyProgress(progress);
                RefreshTabLabels();
                // The list is rebuilt only when the row moves between tab groups. The counts and
                // labels are refreshed on every callback.
                if (previousState != row.State && DoesStateAffectFilter(previousState, row.State))
                    RaisePropertyChanged(nameof(FilteredDeviceTasks));
            }

            // Final states are delivered with Invoke and intermediate ones with Post, both at
            // Normal priority.
            if (IsTerminalProgressState(progress.State))
                UiDispatcherHelper.Invoke(ApplyProgress, DispatcherPriority.Normal);
            else
                UiDispatcherHelper.Post(ApplyProgress, DispatcherPriority.Normal);
        }

        /// <summary>
        /// These four states are final for a row. ShouldIgnoreStaleBatchProgress below uses the
        /// same four.
        /// </summary>
        private static bool IsTerminalProgressState(BatchQuickConfigDeviceTaskState state) =>
            state == BatchQuickConfigDeviceTaskState.Success
            || state == BatchQuickConfigDeviceTaskState.PreCheckFailed
            || state == BatchQuickConfigDeviceTaskState.Cancelled
            || state == BatchQuickConfigDeviceTaskState.ImportFailed;

        /// <summary>行已处于终态时，忽略残留的 Running 回调。</summary>
        private static bool ShouldIgnoreStaleBatchProgress(
            BatchQuickConfigDeviceTaskState currentRowState,
            BatchQuickConfigDeviceProgress progress) =>
            progress.State == BatchQuickConfigDeviceTaskState.Importing
            && (currentRowState == BatchQuickConfigDeviceTaskState.Success
                || currentRowState == BatchQuickConfigDeviceTaskState.PreCheckFailed
                || currentRowState == BatchQuickConfigDeviceTaskState.Cancelled
                || currentRowState == BatchQuickConfigDeviceTaskState.ImportFailed);

        private static bool DoesStateAffectFilter(BatchQuickConfigDeviceTaskState previous, BatchQuickConfigDeviceTaskState current)
        {
            // Pending and Importing both belong to the running tab, so moving between them does
            // not change which tab lists the row.
            static bool IsRunning(BatchQuickConfigDeviceTaskState s) =>
                s == BatchQuickConfigDeviceTaskState.Importing || s == BatchQuickConfigDeviceTaskState.Pending;

            static bool IsFailedTab(BatchQuickConfigDeviceTaskState s) =>
                BatchQuickConfigHelper.IsFailedTabState(s);

            // True when the row enters or leaves any tab group. For example, Pending to Importing
            // returns false, and Importing to Success returns true because both the running and
            // success groups change.
            return IsRunning(previous) != IsRunning(current)
                || (previous == BatchQuickConfigDeviceTaskState.Success) != (current == BatchQuickConfigDeviceTaskState.Success)
                || IsFailedTab(previous) != IsFailedTab(current);
        }

        private void RefreshTabLabels()
        {
            // These computed properties have no backing field, so bindings update only when they
            // are raised here.
            RaisePropertyChanged(nameof(AllCount));
            RaisePropertyChanged(nameof(RunningCount));
            RaisePropertyChanged(nameof(FailedCount));
            RaisePropertyChanged(nameof(SuccessCount));
            RaisePropertyChanged(nameof(TabAllLabel));
            RaisePropertyChanged(nameof(TabRunningLabel));
            RaisePropertyChanged(nameof(TabFailedLabel));
            RaisePropertyChanged(nameof(TabSuccessLabel));
            RefreshTopActionButtonState();
            RaisePropertyChanged(nameof(CanComplete));
            (RetryDeviceCommand as DelegateCommand<object>)?.RaiseCanExecuteChanged();
        }

        private void RefreshTopActionButtonState()
        {
            RaisePropertyChanged(nameof(HasRetryableDevices));
            RaisePropertyChanged(nameof(HasClearableRecords));
            RaisePropertyChanged(nameof(HasCancellableDevices));
            RaisePropertyChanged(nameof(HasRetryableDevicesForCurrentTab));
            RaisePropertyChanged(nameof(HasClearableRecordsForCurrentTab));
            RaisePropertyChanged(nameof(ShowTopCancelAllButton));
            RaisePropertyChanged(nameof(ShowTopRetryAllButton));
            RaisePropertyChanged(nameof(ShowTopClearRecordsButton));
            (CancelAllCommand as DelegateCommand<object>)?.RaiseCanExecuteChanged();
            (RetryAllCommand as DelegateCommand<object>)?.RaiseCanExecuteChanged();
            (ClearRecordsCommand as DelegateCommand<object>)?.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Only the All and failed tabs offer retry, and both select by the row's CanRetry. Tabs 1
        /// and 3 yield nothing, which disables Retry All there.
        /// </summary>
        private IEnumerable<BatchQuickConfigDeviceTaskViewModel> GetRetryableTasksForCurrentTab() =>
            FilterTab switch
            {
                0 => DeviceTasks.Where(t => t.CanRetry),
                2 => DeviceTasks.Where(t => t.CanRetry),
                _ => Enumerable.Empty<BatchQuickConfigDeviceTaskViewModel>()
            };

        /// <summary>
        /// On the All tab rows are chosen by CanClear. The failed and success tabs remove every row
        /// shown in that tab, and the running tab clears nothing.
        /// </summary>
        private IEnumerable<BatchQuickConfigDeviceTaskViewModel> GetClearableTasksForCurrentTab() =>
            FilterTab switch
            {
                0 => DeviceTasks.Where(t => t.CanClear),
                2 => DeviceTasks.Where(t => BatchQuickConfigHelper.IsFailedTabState(t.State)),
                3 => DeviceTasks.Where(t => t.State == BatchQuickConfigDeviceTaskState.Success),
                _ => Enumerable.Empty<BatchQuickConfigDeviceTaskViewModel>()
            };

        /// <summary>
        /// Counts, labels and button states are refreshed together with the filtered list, because
        /// the row set or a row's group may have changed.
        /// </summary>
        private void RefreshTabCounts()
        {
            RefreshTabLabels();
            RaisePropertyChanged(nameof(FilteredDeviceTasks));
        }

        /// <summary>关闭按钮/取消按钮：进度页弹确认框，其他页直接关闭。</summary>
        private void OnCancelDialog()
        {
            // Only the progress view may need a confirmation. The other views have no work running
            // and close at once.
            if (CurrentView == 2)
                TryCloseProgressDialog();
            else
                DoClose();
        }

        /// <summary>
        /// 关闭进度页：导入已完成或无进行中操作直接关闭，否则弹确认框（确定取消全部操作）。
        /// </summary>
        private void TryCloseProgressDialog()
        {
            // The first close request while the failure detail is open only hides it. A second
            // request then goes on to close the window.
            if (IsFailureDetailVisible)
            {
                IsFailureDetailVisible = false;
                return;
            }

            if (!IsImportRunning)
            {
                DoClose();
                return;
            }

            // The confirm action goes through DoCloseAsync, which cancels all work and waits for
            // it before closing. The second action dismisses the dialog and changes nothing.
            WindowManagement.ShowDialogWindow(
                DialogType.Remove,
                Visibility.Collapsed,
                ResourceDictionaryManager.GetResource("QuickConfig_CancelInfo"),
                ResourceDictionaryManager.GetResource("Control_ProgramDeleteTips"),
                () => { _ = DoCloseAsync(); },
                () => { });
        }

        /// <summary>任务中心同款「全部取消」：取消全部标签下仍可执行的记录，保留已完成、已取消记录。</summary>
        private void OnCancelAll()
        {
            // CanCancelRow selects queued or importing rows. If none exist, the batch source is
            // left alone so retries can still use it.
            var pending = DeviceTasks.Where(t => t.CanCancelRow).ToList();
            if (pending.Count == 0)
                return;

            // The rows are marked first so that the callbacks which follow the cancellation are
            // ignored by OnDeviceProgress's IsUserCancelled check.
            foreach (var task in pending)
                task.MarkUserCancelled();

            // Cancelling the parent source also cancels every row's linked source, including rows
            // of in-flight retries.
            StopImportOperations();
            RefreshTabCounts();
        }

        private void OnCancelDevice(object obj)
        {
            if (obj is not BatchQuickConfigDeviceTaskViewModel task)
                return;

            // Only queued or importing rows can be cancelled here. The batch source is not
            // touched, so other devices keep running.
            if (task.State == BatchQuickConfigDeviceTaskState.Importing || task.State == BatchQuickConfigDeviceTaskState.Pending)
            {
                task.MarkUserCancelled();
                RefreshTabCounts();
            }
        }

        private void OnClearDevice(object obj)
        {
            // CanClearRow decides whether this row may be removed. The row's token source is
            // disposed because nothing references it after removal.
            if (obj is not BatchQuickConfigDeviceTaskViewModel task || !task.CanClearRow)
                return;

            task.Cts?.Dispose();
            task.Cts = null;
            DeviceTasks.Remove(task);
            RefreshTabCounts();
        }

        /// <summary>
        /// 任务中心「全部重试」：重试当前列表区可重试的设备。
        /// </summary>
        private Task RetryFailedDevicesAsync()
        {
            // Takes the rows the current tab allows. RetryDevicesAsync then filters them again for
            // rows still running.
            var rows = GetRetryableTasksForCurrentTab().ToList();
            return RetryDevicesAsync(rows);
        }

        private Task RetryDeviceAsync(object obj)
        {
            if (obj is not BatchQuickConfigDeviceTaskViewModel task)
                return Task.CompletedTask;

            return RetryDevicesAsync(new[] { task });
        }

        private Task RetryDevicesAsync(IReadOnlyList<BatchQuickConfigDeviceTaskViewModel> rows)
        {
            // A retry needs the batch workspace and parsed items, so nothing can be retried before
            // the first batch start.
            if (_workspace == null || ConfigItems == null || rows.Count == 0)
                return Task.CompletedTask;

            // Rows still queued or importing are excluded even if CanRetry reports true, which
            // prevents two imports from running on the same device.
            var retryableRows = rows
                .Where(r => r.CanRetry
                            && r.State != BatchQuickConfigDeviceTaskState.Pending
                            && r.State != BatchQuickConfigDeviceTaskState.Importing)
                .ToList();

            if (retryableRows.Count == 0)
                return Task.CompletedTask;

            // A cancel-all may have nulled or cancelled the batch source. This step restores a
            // usable one before any retry links to it.
            PrepareRetryOperations();

            // The current item selection is read once and shared by every retry in this call.
            var selectedKeys = ConfigItems
                .Where(i => i.IsSelected)
                .Select(i => i.JsonKey)
                .ToList();

            // Each device retries independently. Its task is tracked for closing, and this method
            // returns without waiting.
            foreach (var row in retryableRows)
            {
                TrackBackgroundTask(RetrySingleDeviceAsync(row, selectedKeys));
            }

            return Task.CompletedTask;
        }

        private async Task RetrySingleDeviceAsync(
            BatchQuickConfigDeviceTaskViewModel row,
            IReadOnlyList<string> selectedKeys)
        {
            // A no-op unless a close has already released the semaphore. The instance is captured
            // once so that acquiring and releasing always use the same semaphore.
            EnsureParallelSemaphore();
            var semaphore = _parallelSemaphore;
            // The id from BeginOperation tags every later update. ApplyRetryProgressIfCurrent then
            // drops updates from attempts superseded by a newer retry of this row.
            var operationId = row.BeginOperation();

            row.Cts?.Dispose();
            // Links to the batch source, so cancel-all still reaches this retry. This relies on
            // PrepareRetryOperations having set _importCts.
            row.Cts = CancellationTokenSource.CreateLinkedTokenSource(_importCts.Token);
            var token = row.Cts.Token;

            var previousState = row.State;
            IReadOnlyList<ImportResult> previousResults = row.ImportResults;
            List<string> failedKeys;
            Dictionary<string, List<string>> subKeys;

            // After a cancel, or with no earlier results, every selected key is imported again.
            if (previousState == BatchQuickConfigDeviceTaskState.Cancelled || previousResults == null)
            {
                failedKeys = selectedKeys.ToList();
                subKeys = null;
            }
            else
            {
                // Otherwise only the keys the helper reports as failed are retried. For example,
                // with A, B and C selected and only B failed, failedKeys is [B]. If no key is
                // reported failed, all keys are retried.
                failedKeys = BatchQuickConfigHelper.CollectFailedJsonKeys(previousResults, selectedKeys);
                if (failedKeys.Count == 0)
                    failedKeys = selectedKeys.ToList();

                // Sub-keys narrow the retry further within each failed key. They are null on the
                // full-retry path above.
                subKeys = BatchQuickConfigHelper.CollectFailedSubKeys(previousResults, selectedKeys);
            }

            try
            {
                // The row shows Pending only when no slot is free straight away, so a retry that
                // starts immediately goes directly to Importing.
                var queued = await WaitForParallelSlotAsync(semaphore, token, () =>
                {
                    UiDispatcherHelper.Invoke(
                        () =>
                        {
                            ApplyRetryProgressIfCurrent(row, operationId, new BatchQuickConfigDeviceProgress
                            {
                                Device = row.Device,
                                State = BatchQuickConfigDeviceTaskState.Pending,
                                ImportResults = previousResults
                            });
                            RefreshTabCounts();
                        },
                        DispatcherPriority.Normal);
                }).ConfigureAwait(false);

                // A cancellation or disposal while waiting means no slot is held. The row returns
                // to Cancelled with its earlier results, and the semaphore is not released.
                if (!queued)
                {
                    UiDispatcherHelper.Invoke(
                        () =>
                        {
                            ApplyRetryProgressIfCurrent(row, operationId, new BatchQuickConfigDeviceProgress
                            {
                                Device = row.Device,
                                State = BatchQuickConfigDeviceTaskState.Cancelled,
                                ImportResults = previousResults
                            });
                        },
                        DispatcherPriority.Normal);
                    return;
                }

                try
                {
                    // A slot can be granted just as cancellation arrives. The check stops the
                    // import from starting in that case.
                    token.ThrowIfCancellationRequested();

                    UiDispatcherHelper.Invoke(
                        () =>
                        {
                            ApplyRetryProgressIfCurrent(row, operationId, new BatchQuickConfigDeviceProgress
                            {
                                Device = row.Device,
                                State = BatchQuickConfigDeviceTaskState.Importing,
                                ProgressCurrent = 0,
                                ProgressTotal = failedKeys.Count
                            });
                        },
                        DispatcherPriority.Normal);

                    // Only the failed keys and sub-keys are sent to the device. The total shown is
                    // failedKeys.Count, not the full selection.
                    var session = new QuickConfigDeviceImportSession(row.Device);
                    var retryResults = await session.RetryFailedAsync(
                        _workspace,
                        failedKeys,
                        subKeys,
                        new Progress<ConfigProgressInfo>(info =>
                        {
                            UiDispatcherHelper.Post(
                                () =>
                                {
                                    // Progress from a superseded attempt is ignored, so two
                                    // retries of one row never both update its counters.
                                    if (row.OperationId != operationId)
                                        return;

                                    row.ProgressCurrent = info.CurrentIndex;
                                    row.ProgressTotal = info.TotalCount;
                                },
                                DispatcherPriority.Normal);
                        }),
                        token).ConfigureAwait(false);

                    // The retry results are merged into the earlier ones, so keys that succeeded
                    // before keep their success. The failure check then covers the whole
                    // selection.
                    var mergedResults = BatchQuickConfigHelper.MergeRetryResults(previousResults, retryResults);
                    // The final state is decided from the merged results. For example, if B now
                    // succeeds and A and C succeeded earlier, the row becomes Success.
                    var hasFailure = BatchQuickConfigHelper.HasImportFailure(mergedResults, selectedKeys);

                    UiDispatcherHelper.Invoke(
                        () =>
                        {
                            // The counters are set to the full selection so the finished row reads
                            // complete, whatever part was retried.
                            ApplyRetryProgressIfCurrent(row, operationId, new BatchQuickConfigDeviceProgress
                            {
                                Device = row.Device,
                                State = hasFailure ? BatchQuickConfigDeviceTaskState.ImportFailed : BatchQuickConfigDeviceTaskState.Success,
                                ProgressCurrent = selectedKeys.Count,
                                ProgressTotal = selectedKeys.Count,
                                ImportResults = mergedResults
                            });
                        },
                        DispatcherPriority.Normal);
                }
                finally
                {
                    // Released only after a slot was acquired. SafeReleaseSemaphore ignores the
                    // case where a new batch or a close has disposed it meanwhile.
                    SafeReleaseSemaphore(semaphore);
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation keeps the earlier results, so the failure details stay viewable.
                UiDispatcherHelper.Invoke(
                    () =>
                    {
                        ApplyRetryProgressIfCurrent(row, operationId, new BatchQuickConfigDeviceProgress
                        {
                            Device = row.Device,
                            State = BatchQuickConfigDeviceTaskState.Cancelled,
                            ImportResults = previousResults
                        });
                    },
                    DispatcherPriority.Normal);
            }
            catch (ObjectDisposedException)
            {
                UiDispatcherHelper.Invoke(
                    () =>
                    {
                        ApplyRetryProgressIfCurrent(row, operationId, new BatchQuickConfigDeviceProgress
                        {
                            Device = row.Device,
                            State = BatchQuickConfigDeviceTaskState.Cancelled,
                            ImportResults = previousResults
                        });
                    },
                    DispatcherPriority.Normal);
            }
            catch (Exception ex)
            {
                // Any other error becomes ImportFailed with the exception message, again keeping
                // the earlier results.
                NLogHelper.LogError($"批量快速配置重试异常，设备 {row.Device.Sn}：{ex}");
                UiDispatcherHelper.Invoke(
                    () =>
                    {
                        ApplyRetryProgressIfCurrent(row, operationId, new BatchQuickConfigDeviceProgress
                        {
                            Device = row.Device,
                            State = BatchQuickConfigDeviceTaskState.ImportFailed,
                            StatusMessage = ex.Message,
                            ImportResults = previousResults
                        });
                    },
                    DispatcherPriority.Normal);
            }
            finally
            {
                UiDispatcherHelper.Invoke(
                    () =>
                    {
                        // Only the latest attempt for this row refreshes the running state. An
                        // attempt superseded by a newer retry skips it.
                        if (row.OperationId == operationId)
                        {
                            SyncImportRunningState();
                            RefreshTabCounts();
                        }
                    },
                    DispatcherPriority.Normal);
            }
        }

        private void EnsureParallelSemaphore()
        {
            // Created only if missing, unlike ResetParallelSemaphore, so retries running alongside
            // a batch share that batch's slots.
            _parallelSemaphore ??= new SemaphoreSlim(5, 5);
        }

        private void ResetParallelSemaphore()
        {
            _parallelSemaphore?.Dispose();
            // Disposing the old semaphore makes any waiter on it fail with
            // ObjectDisposedException, which WaitForParallelSlotAsync turns into "not queued".
            _parallelSemaphore = new SemaphoreSlim(5, 5);
        }

        private static async Task<bool> WaitForParallelSlotAsync(
            SemaphoreSlim semaphore,
            CancellationToken cancellationToken,
            Action onQueued)
        {
            try
            {
                // A zero-timeout attempt first, so the onQueued callback runs only when the caller
                // really has to wait.
                if (await semaphore.WaitAsync(0, cancellationToken).ConfigureAwait(false))
                    return true;

                onQueued?.Invoke();
                await semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
                return true;
            }
            catch (OperationCanceledException)
            {
                // Returning false instead of throwing lets the caller tell "never got a slot"
                // apart from a failure after acquiring one.
                return false;
            }
            catch (ObjectDisposedException)
            {
                return false;
            }
        }

        private static void SafeReleaseSemaphore(SemaphoreSlim semaphore)
        {
            try
            {
                semaphore.Release();
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private void EnsureImportCancellationSource()
        {
            // Tokens linked to an already cancelled source start out cancelled, so retries need a
            // fresh parent.
            if (_importCts == null || _importCts.IsCancellationRequested)
            {
                _importCts?.Dispose();
                _importCts = new CancellationTokenSource();
            }
        }

        private void StopImportOperations()
        {
            // Nulling the source makes the next retry build a new one through
            // EnsureImportCancellationSource.
            _importCts?.Cancel();
            _importCts?.Dispose();
            _importCts = null;
            SyncImportRunningState();
        }

        private void PrepareRetryOperations()
        {
            // The running flag is raised before the retries are scheduled, so closing sees work
            // pending.
            EnsureImportCancellationSource();
            EnsureParallelSemaphore();
            IsImportRunning = true;
        }

        private void SyncImportRunningState()
        {
            // Running means any row is queued or importing. Rows that are finished or removed do
            // not count.
            IsImportRunning = DeviceTasks.Any(t =>
                t.State == BatchQuickConfigDeviceTaskState.Importing
                || t.State == BatchQuickConfigDeviceTaskState.Pending);
        }

        /// <summary>
        /// 批量快速配置：清除记录（与任务中心「清除记录」语义一致）。
        /// 仅清除已完成设备行（成功/失败/已取消/超时等），保留进行中的设备行。
        /// </summary>
        private void ClearFinishedRecords()
        {
            // Which rows are removed depends on the current tab, following
            // GetClearableTasksForCurrentTab.
            var finished = GetClearableTasksForCurrentTab().ToList();

            if (finished.Count == 0)
                return;

            foreach (var task in finished)
            {
                task.Cts?.Dispose();
                task.Cts = null;
                DeviceTasks.Remove(task);
            }

            RefreshTabCounts();
        }

        private void OnViewDetails(object obj)
        {
            // Rows that have no results yet have nothing to show.
            if (obj is not BatchQuickConfigDeviceTaskViewModel task || task.ImportResults == null)
                return;

            if (ConfigItems == null)
                return;

            // Details are built against the items currently selected, which are also the keys
            // retries use.
            var selectedItems = ConfigItems.Where(i => i.IsSelected).ToList();
            FailureDetailItems = BatchQuickConfigHelper.BuildFailureDetailViewModels(
                task.ImportResults,
                selectedItems);
            IsFailureDetailVisible = true;
        }

        /// <summary>
        /// 完成关闭。若仍有导入后台工作，先异步排空再释放资源。
        /// </summary>
        private void DoClose()
        {
            // Closing with work outstanding goes through the asynchronous drain, so resources are
            // not disposed under running tasks.
            if (HasPendingBackgroundTasks())
            {
                _ = DoCloseAsync();
                return;
            }

            FinalizeClose();
        }

        /// <summary>
        /// 异步关闭：等待导入与重试任务结束（或超时）后，再释放工作区。
        /// </summary>
        private async Task DoCloseAsync()
        {
            // Resumes on the captured context, so FinalizeClose and its property changes run on
            // the same thread that started the close.
            await DrainBackgroundTasksAsync(BackgroundTaskDrainTimeout).ConfigureAwait(true);
            FinalizeClose();
        }

        /// <summary>
        /// 通知宿主窗口关闭并释放资源。
        /// </summary>
        private void FinalizeClose()
        {
            // Resources are released before the rows are cleared, so late callbacks see the Empty
            // session id and are dropped.
            ReleaseImportResources();
            DeviceTasks.Clear();
            ConfigItems = null;
            _currentFilePath = null;
            SelectedFileName = null;

            // Raised last, after all state is reset, so the host closes a window that is already
            // empty.
            CloseRequested?.Invoke(this, EventArgs.Empty);
        }

        private void ReleaseImportResources()
        {
            if (_resourcesReleased)
                return;

            _resourcesReleased = true;
            // Cleared first, so any progress callback still queued on the dispatcher is ignored.
            _batchImportSessionId = Guid.Empty;
            IsImportRunning = false;
            IsFailureDetailVisible = false;

            // Cancelled before disposal so that linked row tokens and awaiting tasks are notified,
            // and not merely left waiting on a disposed source.
            _importCts?.Cancel();
            _importCts?.Dispose();
            _importCts = null;

            // Waiters on this semaphore get ObjectDisposedException, which the retry path handles
            // as Cancelled.
            _parallelSemaphore?.Dispose();
            _parallelSemaphore = null;

            DisposeDeviceCts();

            _workspace?.Dispose();
            _workspace = null;
        }

        private bool HasPendingBackgroundTasks()
        {
            if (IsImportRunning)
                return true;

            // Read into a local because StartBatchImportAsync's finally can null the field between
            // the check and the use.
            var batchTask = _batchImportTask;
            if (batchTask != null && !batchTask.IsCompleted)
                return true;

            // Any tracked import or retry that has not completed still counts as pending.
            lock (_backgroundTasksLock)
                return _backgroundTasks.Any(t => !t.IsCompleted);
        }

        private void TrackBackgroundTask(Task task)
        {
            lock (_backgroundTasksLock)
            {
                // Completed tasks are pruned on every add, so the list does not grow across many
                // retries.
                PruneCompletedBackgroundTasks();
                _backgroundTasks.Add(task);
            }
        }

        private void PruneCompletedBackgroundTasks()
        {
            _backgroundTasks.RemoveAll(t => t.IsCompleted);
        }

        private async Task DrainBackgroundTasksAsync(TimeSpan timeout)
        {
            // Cancellation comes first so the tasks awaited below are already stopping.
            _importCts?.Cancel();
            foreach (var task in DeviceTasks)
                task.Cts?.Cancel();

            List<Task> snapshot;
            lock (_backgroundTasksLock)
            {
                PruneCompletedBackgroundTasks();
                snapshot = _backgroundTasks.Where(t => !t.IsCompleted).ToList();
            }

            var batchTask = _batchImportTask;
            // The batch task is added only if it is not already in the snapshot, so it is never
            // awaited twice.
            if (batchTask != null && !batchTask.IsCompleted && !snapshot.Contains(batchTask))
                snapshot.Add(batchTask);

            if (snapshot.Count == 0)
                return;

            try
            {
                // WaitAsync bounds the wait without cancelling the tasks. On timeout they keep
                // running, and closing continues anyway.
                await Task.WhenAll(snapshot).WaitAsync(timeout).ConfigureAwait(false);
            }
            catch (TimeoutException)
            {
                // Closing goes ahead after this warning, and commands already sent to a device may
                // have partly applied.
                NLogHelper.LogWarn(
                    $"批量快速配置：等待后台任务结束超时（{timeout.TotalSeconds:F0}s），已发出取消信号；进行中的设备命令可能已部分生效");
            }
            catch (OperationCanceledException)
            {
                NLogHelper.LogInfo("批量快速配置后台任务已取消");
            }
            catch (Exception ex)
            {
                NLogHelper.LogError($"批量快速配置：等待后台任务结束时异常: {ex.Message}", ex);
            }
        }

        private void OnLanguageChanged(object sender, LanguageType e)
        {
            // Each row's current values are passed back through ApplyProgress, so any text it
            // derives from them is rebuilt in the new language.
            foreach (var task in DeviceTasks)
            {
                task.ApplyProgress(new BatchQuickConfigDeviceProgress
                {
                    Device = task.Device,
                    State = task.State,
                    StatusMessage = task.FailureReason,
                    ProgressCurrent = task.ProgressCurrent,
                    ProgressTotal = task.ProgressTotal,
                    ImportResults = task.ImportResults
                });
            }
        }

        public void Dispose()
        {
            // Removes the subscription made in the constructor, so the static event no longer
            // keeps this instance alive.
            CommonAppConfig.AppLanguageChanged -= OnLanguageChanged;

            // Dispose cannot await, so it only signals cancellation and then releases resources
            // under any task still finishing.
            if (HasPendingBackgroundTasks())
            {
                _importCts?.Cancel();
                foreach (var task in DeviceTasks)
                    task.Cts?.Cancel();

                NLogHelper.LogWarn("BatchQuickConfigViewModel 在未等待后台任务结束时释放，已发送取消信号");
            }

            // Does nothing if FinalizeClose has already released the resources.
            ReleaseImportResources();
            DeviceTasks.Clear();
        }
    }
}
