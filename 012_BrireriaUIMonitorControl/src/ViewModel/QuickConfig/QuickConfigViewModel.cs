/*
 * Drives one device's quick config dialog through three views held in CurrentView: choosing a
 * backup file (0), choosing items (1), and import progress with failures (2). ImportFile asks the
 * shared QuickConfigService which items of the file the device supports and moves to view 1.
 * StartImportAsync imports the selected keys, streams progress into ProgressInfo and keeps the
 * results so CompleteImportAsync can later send pending screen topology data through
 * ScreenTopologyHandler. HasActiveTask gates every command except item toggling, and any change to
 * it or to the view re-evaluates them. A static, lock-guarded set records which instances are
 * importing, so imports can be queried or cancelled across devices.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Brireria.Base.Log;
using Brireria.Base.Uitls.Models;
using Brireria.Base.Utils.Helper;
using Brireria.Bll.Device.QuickConfig;
using Brireria.Bll.Device.QuickConfig.Handlers;
using Brireria.Bll.Device.QuickConfig.Models;
using brireria.Core.Device.Model.Device;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.View;
using Microsoft.Practices.Composite.Presentation.Commands;
using Microsoft.Win32;

namespace Brireria.UI.MonitorControl.ViewModel.QuickConfig
{
    /// <summary>
    /// Quick config of one terminal: export its configuration to a backup file, or pick a backup
    /// file, choose the items to import, import them and complete the import (the screen topology
    /// is sent last, when the import completes).
    /// Views: 0 = pick a file, 1 = choose items, 2 = import progress and results.
    /// </summary>
    public class QuickConfigViewModel : ViewModelBase
    {
        /// <summary>
        /// The view models whose import is running, across all devices.
        /// </summary>
        private static readonly HashSet<QuickConfigViewModel> _activeImports = new HashSet<QuickConfigViewModel>();
        /// <summary>
        /// Every read or write of _activeImports takes this lock, because the static members look
        /// at the set on behalf of all instances.
        /// </summary>
        private static readonly object _activeImportsLock = new object();

        private readonly DeviceModel _device;
        private readonly QuickConfigService _quickConfigService = QuickConfigService.Instance;
        /// <summary>
        /// Exists only while StartImportAsync runs and is null otherwise, so CancelActiveTask does
        /// nothing outside an import.
        /// </summary>
        private CancellationTokenSource? _cts;
        /// <summary>
        /// Set only after ImportFile finds importable items in a file; StartImportAsync refuses to
        /// run while it is null or empty.
        /// </summary>
        private string? _currentFilePath;
        /// <summary>
        /// Results of the last completed StartImportAsync; CompleteImportAsync reads the entries
        /// that need a completion step and clears the list after sending them.
        /// </summary>
        private List<ImportResult> _importResults = new List<ImportResult>();

        public QuickConfigViewModel(DeviceModel device)
        {
            _device = device;
            // A null device is tolerated here: DeviceSN becomes empty, and RegisterHandlers and
            // ExportAsync skip their work.
            DeviceSN = device?.Sn ?? string.Empty;
            // Each command starts its async method without awaiting it; HasActiveTask, set inside
            // those methods, is what blocks a second run.
            ImportConfigCommand = new DelegateCommand<object>(_ => _ = PickAndImportFileAsync(), _ => !HasActiveTask);
            ExportConfigCommand = new DelegateCommand<object>(_ => _ = ExportAsync(), _ => !HasActiveTask);
            // Selection itself lives on each ImportableItem; this command only re-evaluates
            // CanStartImport and the commands so the start button follows the selection.
            ToggleConfigItemCommand = new DelegateCommand<object>(_ => RefreshCommandStates(), _ => true);
            StartImportCommand = new DelegateCommand<object>(_ => _ = StartImportAsync(), _ => CanStartImport);
            // Completion is offered only on the result view and only while nothing else runs.
            CompleteImportCommand = new DelegateCommand<object>(_ => _ = CompleteImportAsync(), _ => !HasActiveTask && CurrentView == 2);
            RegisterHandlers();
        }

        public string DeviceSN { get; }

        public ICommand ImportConfigCommand { get; }

        public ICommand ExportConfigCommand { get; }

        public ICommand ToggleConfigItemCommand { get; }

        public ICommand StartImportCommand { get; }

        public ICommand CompleteImportCommand { get; }

        private int _currentView;
        public int CurrentView
        {
            get => _currentView;
            set
            {
                // Commands are refreshed only when the view really changes, because the canExecute
                // checks of starting and completing depend on it.
                if (SetProperty(ref _currentView, value))
                {
                    RefreshCommandStates();
                }
            }
        }

        private string _selectedFileName = string.Empty;
        public string SelectedFileName
        {
            get => _selectedFileName;
            set => SetProperty(ref _selectedFileName, value);
        }

        private List<ImportableItem> _configItems = new List<ImportableItem>();
        public List<ImportableItem> ConfigItems
        {
            get => _configItems;
            set
            {
                // Unlike CurrentView, commands are refreshed even when SetProperty reports no
                // change, so assigning the same list again still re-evaluates CanStartImport.
                SetProperty(ref _configItems, value);
                RefreshCommandStates();
            }
        }

        private ConfigProgressInfo? _progressInfo;
        public ConfigProgressInfo? ProgressInfo
        {
            get => _progressInfo;
            set => SetProperty(ref _progressInfo, value);
        }

        private List<ImportResultViewModel> _importResultItems = new List<ImportResultViewModel>();
        /// <summary>
        /// The failed items of the last import, with their reasons.
        /// </summary>
        public List<ImportResultViewModel> ImportResultItems
        {
            get => _importResultItems;
            set => SetProperty(ref _importResultItems, value);
        }

        private bool _hasActiveTask;
        /// <summary>
        /// True while an export, import or completion runs; the dialog is then kept for the device
        /// when the selection moves away.
        /// </summary>
        public bool HasActiveTask
        {
            get => _hasActiveTask;
            private set
            {
                if (SetProperty(ref _hasActiveTask, value))
                {
                    RefreshCommandStates();
                }
            }
        }

        /// <summary>
        /// Needs at least one item that is both selected and supported; for example, three items
        /// where only an unsupported one is selected gives false.
        /// </summary>
        public bool CanStartImport => !HasActiveTask && CurrentView == 1 && ConfigItems != null && ConfigItems.Any(x => x.IsSelected && x.IsSupported);

        /// <summary>
        /// Registers the config handlers for this device with the quick config service (again after
        /// the dialog is restored for the device).
        /// </summary>
        public void RegisterHandlers()
        {
            if (_device != null)
            {
                _quickConfigService.EnsureHandlersRegistered(_device);
            }
        }

        public void RefreshCommandStates()
        {
            // CanStartImport is computed, so its change has to be announced explicitly before each
            // command re-queries its canExecute.
            RaisePropertyChanged(nameof(CanStartImport));
            (ImportConfigCommand as DelegateCommand<object>)?.RaiseCanExecuteChanged();
            (ExportConfigCommand as DelegateCommand<object>)?.RaiseCanExecuteChanged();
            (StartImportCommand as DelegateCommand<object>)?.RaiseCanExecuteChanged();
            (CompleteImportCommand as DelegateCommand<object>)?.RaiseCanExecuteChanged();
        }

        public void CancelActiveTask()
        {
            // Affects only StartImportAsync: ImportFile passes CancellationToken.None, and export
            // and completion take no token.
            _cts?.Cancel();
        }

        /// <summary>
        /// True while the quick config import of any device runs.
        /// </summary>
        public static bool HasAnyActiveTask()
        {
            lock (_activeImportsLock)
            {
                return _activeImports.Count > 0;
            }
        }

        /// <summary>
        /// Cancels the running quick config imports of all devices.
        /// </summary>
        public static void CancelAllActiveTasks()
        {
            List<QuickConfigViewModel> running;
            lock (_activeImportsLock)
            {
                // The set is copied under the lock and cancelled outside it, so CancelActiveTask
                // never runs while the lock is held and finishing imports can still remove
                // themselves.
                running = _activeImports.ToList();
            }
            foreach (var viewModel in running)
            {
                viewModel.CancelActiveTask();
            }
        }

        private async Task PickAndImportFileAsync()
        {
            var dialog = new OpenFileDialog
            {
                Filter = BatchQuickConfigViewModel.BackupFileFilter,
                Title = ResourceDictionaryManager.GetResource("QuickConfig_SelectConfigFile")
            };
            // ShowDialog returns a nullable bool; only an explicit true goes on, not false or
            // null.
            if (dialog.ShowDialog() == true)
            {
                await ImportFile(dialog.FileName);
            }
        }

        /// <summary>
        /// Reads the items of a backup file that this device can take; on success the item page
        /// opens with every supported item selected.
        /// </summary>
        public async Task ImportFile(string filePath)
        {
            // A second call while busy, or an empty or missing path, is silently ignored and
            // leaves the current view untouched.
            if (HasActiveTask || string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
            {
                return;
            }
            try
            {
                HasActiveTask = true;
                // The progress callback is empty and the token is None, so parsing shows no
                // progress and cannot be cancelled.
                var items = await _quickConfigService.PrepareImportItemsAsync(filePath, _device, new Progress<ConfigProgressInfo>(_ => { }), CancellationToken.None);
                if (items == null || items.Count == 0)
                {
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("QuickConfig_ErrNoImportableItems"), ResultType.Warning);
                    return;
                }
                foreach (var item in items)
                {
                    // Unsupported items start unselected; since CanStartImport and
                    // StartImportAsync also check IsSupported, they are never imported even if
                    // selected.
                    item.IsSelected = item.IsSupported;
                }
                // The full path is stored before switching to view 1 because StartImportAsync
                // reads it; SelectedFileName is only for display.
                _currentFilePath = filePath;
                SelectedFileName = Path.GetFileName(filePath);
                ConfigItems = items;
                CurrentView = 1;
            }
            catch (Exception ex)
            {
                NLogHelper.LogError($"快速配置解析失败: {ex.Message}", ex);
                ResultBox.Instance.ShowResult(string.Format(ResourceDictionaryManager.GetResource("QuickConfig_ImportFailed"), ex.Message), ResultType.Error);
            }
            finally
            {
                // Runs on every path, including the early return for no items, so the commands
                // become usable again.
                HasActiveTask = false;
            }
        }

        private async Task StartImportAsync()
        {
            // Repeats the command's own conditions, so a call while busy, off view 1 or without a
            // parsed file does nothing.
            if (!CanStartImport || string.IsNullOrEmpty(_currentFilePath))
            {
                return;
            }
            // Keys are captured before the view switches, so selection changes made later do not
            // affect this import.
            var selectedKeys = ConfigItems.Where(x => x.IsSelected && x.IsSupported).Select(x => x.JsonKey).ToList();
            _cts = new CancellationTokenSource();
            HasActiveTask = true;
            // The view moves to results before the import starts, so progress is visible while it
            // runs; it stays on view 2 after a failure or cancellation too.
            CurrentView = 2;
            lock (_activeImportsLock)
            {
                // HasAnyActiveTask counts only these imports, not exports, file parsing or
                // completion.
                _activeImports.Add(this);
            }
            try
            {
                // Progress<T> posts the callback to the synchronization context captured when it
                // is created, here the context this command started on.
                var progress = new Progress<ConfigProgressInfo>(info => ProgressInfo = info);
                // A null result from the service becomes an empty list, so the next steps and
                // CompleteImportAsync never see null.
                _importResults = await _quickConfigService.ImportAllAsync(_device, _currentFilePath, selectedKeys, progress, null, _cts.Token) ?? new List<ImportResult>();
                // An empty failure list is taken as full success and gets the success message;
                // otherwise a warning is shown.
                ImportResultItems = BatchQuickConfigHelper.BuildFailureDetailViewModels(_importResults, ConfigItems);
                if (ImportResultItems.Count == 0)
                {
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("QuickConfig_ImportCompleted"), ResultType.Success);
                }
                else
                {
                    ResultBox.Instance.ShowResult(BatchQuickConfigHelper.GetImportFailedStatusText(), ResultType.Warning);
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation is only logged, with no message box, and _importResults keeps its
                // previous content because the assignment above never completed.
                NLogHelper.LogInfo("快速配置导入已取消");
            }
            catch (Exception ex)
            {
                NLogHelper.LogError($"快速配置导入失败: {ex.Message}", ex);
                ResultBox.Instance.ShowResult(string.Format(ResourceDictionaryManager.GetResource("QuickConfig_ImportFailed"), ex.Message), ResultType.Error);
            }
            finally
            {
                lock (_activeImportsLock)
                {
                    _activeImports.Remove(this);
                }
                // Disposed and set to null here, so a later CancelActiveTask finds nothing to
                // cancel.
                _cts.Dispose();
                _cts = null;
                HasActiveTask = false;
            }
        }

        /// <summary>
        /// Sends what the import left for the end (the screen topology), then the dialog closes.
        /// </summary>
        private async Task CompleteImportAsync()
        {
            // Only results that are flagged for a completion step and carry topology data are
            // handled; other entries remain until the list is cleared below.
            var pending = _importResults.Where(x => x.RequiresCompleteAction && x.CompleteActionData is ScreenTopologyHandler.CompleteTopologyData).ToList();
            if (pending.Count == 0)
            {
                // With nothing pending, the method returns without touching HasActiveTask or the
                // list.
                return;
            }
            HasActiveTask = true;
            try
            {
                var handler = new ScreenTopologyHandler(_device);
                foreach (var result in pending)
                {
                    // A failed topology send reports the item's key and goes on with the next one;
                    // once the loop ends the list is cleared, so that step is not offered again.
                    if (!await handler.CompleteTopologyImportAsync(_device, (ScreenTopologyHandler.CompleteTopologyData)result.CompleteActionData))
                    {
                        ResultBox.Instance.ShowResult(string.Format(ResourceDictionaryManager.GetResource("QuickConfig_ImportFailed"), result.JsonKey), ResultType.Error);
                    }
                }
                _importResults.Clear();
            }
            finally
            {
                HasActiveTask = false;
            }
        }

        /// <summary>
        /// Exports the device's configuration to a backup file the user names.
        /// </summary>
        private async Task ExportAsync()
        {
            if (_device == null)
            {
                return;
            }
            HasActiveTask = true;
            try
            {
                // The service builds the backup file before the save dialog opens; the dialog only
                // chooses where a copy goes, so the device is read even if the user cancels.
                var zipPath = await _quickConfigService.ExportAllAsync(_device, new Progress<ConfigProgressInfo>(info => ProgressInfo = info));
                var dialog = new SaveFileDialog
                {
                    Filter = $"{ResourceDictionaryManager.GetResource("QuickConfig_ConfigFileFilter")}|*{Path.GetExtension(zipPath)}",
                    FileName = Path.GetFileName(zipPath)
                };
                if (dialog.ShowDialog() == true)
                {
                    // A file that already exists at the chosen name is overwritten.
                    File.Copy(zipPath, dialog.FileName, true);
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("QuickConfig_BackupSuccess"), ResultType.Success);
                }
                // The whole directory holding the generated file is removed, whether or not the
                // user saved a copy.
                var tempDir = Path.GetDirectoryName(zipPath);
                if (!string.IsNullOrEmpty(tempDir) && Directory.Exists(tempDir))
                {
                    Directory.Delete(tempDir, true);
                }
            }
            catch (Exception ex)
            {
                NLogHelper.LogError($"快速配置导出失败: {ex.Message}", ex);
                // Any failure, in building, copying or removing, shows the same backup-failed
                // message; the details go only to the log.
                ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("QuickConfig_ErrTriggerBackupFailed"), ResultType.Error);
            }
            finally
            {
                HasActiveTask = false;
            }
        }
    }
}
