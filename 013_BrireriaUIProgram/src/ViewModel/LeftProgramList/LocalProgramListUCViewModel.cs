/*
 * Drives the left-hand program list for the selected device. Program metadata is loaded off the UI
 * thread and bound as ProgramModel items behind a filtered collection view, and the selected
 * program's playlist data is handed to an editor through LoadEditPageAction. A device switch runs
 * OnTreeItemSelectChanged and then LoadPlayListFromDB, which starts a list track and an optional
 * edit track in parallel. Both tracks drop late results by comparing the device Sn captured at the
 * start with the current one and by checking the shared _editLoadGeneration counter.
 * _allProgramModel and PlayLists hold the same instances, and add, copy and delete update both.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using BLL.Program;
using Config;
using GongSolutions.Wpf.DragDrop;
using Microsoft.WindowsAPICodePack.Dialogs;
using Brireria.Base.Log;
using Base.MessageCenter;
using Brireria.Base.Uitls;
using Brireria.Base.Uitls.Models;
using Brireria.UI.Program.View.LeftProgramList;
using Brireria.Base.Utils.Models;
using Brireria.Base.Utils.Helper;
using Brireria.Base.TrackingPoint;
using Brireria.Base.TrackingPoint.Models.Enums;
using Brireria.Base.TrackingPoint.Models.Properties;
using Brireria.Base.TrackingPoint.Helper;
using Brireria.Bll.Model.Device;
using Brireria.Bll.ProgramScheduleCommon;
using Brireria.Core.Device.Model.Device;
using Brireria.Core.Device.DAL.DBModel;
using Brireria.Core.ProgramImport;
using Brireria.Core.ProgramImport.Model;
using Brireria.UI.Common.Component.Controls;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.View;
using Brireria.UI.Common.ViewModel;
using brireria.Core.Device;
using brireria.Core.Device.Model.Device;
using Brireria.UI.Device.ViewModel;
using Brireria.UI.Program.Models;
using System.Diagnostics;
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models;
using Brireria.Core.Program.Models.Enums;
using Microsoft.Practices.Composite.Presentation.Commands;
using Brireria.Bll.JTTraffic;
using Brireria.Base.Utils.Concurrency;
using Brireria.UI.Common.Helper;
using System.Threading;
using Brireria.Bll.Schedule;

namespace Brireria.UI.Program.ViewModel.LeftProgramList
{
    /// <summary>
    /// Derived classes supply the database query through GetPlayListMetaFromDB, set IsJT, and call
    /// EnsurePlayListRefreshSubscription. LoadEditPageAction and CheckResolutionIsAdaptiveAction
    /// must be assigned before the first load, because LoadEditPage returns without doing anything
    /// while LoadEditPageAction is null.
    /// </summary>
    public abstract class LocalProgramListUCViewModel : ViewModelBase
    {
        /// <summary>
        /// Preference key for the last folder chosen in the import, export and UDisk dialogs.
        /// Import and export read and write the same key, so each dialog opens where the previous
        /// one ended.
        /// </summary>
        public const string ConfigKey_LastProgramExportPath = "LastProgramExportPath";

        /// <summary>
        /// Unfiltered master list in display order. PlayLists is a separate collection holding the
        /// same ProgramModel instances, so IsSelected, Name and size changes show up in both.
        /// Inserts and removals must be applied to each collection.
        /// </summary>
        protected List<ProgramModel> _allProgramModel { get; set; } = new List<ProgramModel>();

        /// <summary>
        /// Called from InitPlayLists on the background queue, so an override must not touch UI
        /// objects. A null or empty result becomes an empty program list.
        /// </summary>
        protected abstract List<PlayListData> GetPlayListMetaFromDB(ProgramType programType);

        /// <summary>
        /// Starts true so the first bind shows every program whatever its resolution.
        /// </summary>
        private bool _isAll = true;
        /// <summary>
        /// 全部
        /// </summary>
        public bool IsAll
        {
            get { return _isAll; }
            set
            {
                // Turning All on clears Current and Other. Turning it off sets neither of them, so
                // all three flags can be false; the filter then hides every program, because its
                // category test is IsAll || (IsOther && ...) || (IsCurrent && ...).
                if (SetProperty(ref _isAll, value))
                {
                    if (value)
                    {
                        if (SetProperty(ref _isCurrent, false))
                            RaisePropertyChanged(nameof(IsCurrent));
                        if (SetProperty(ref _isOther, false))
                            RaisePropertyChanged(nameof(IsOther));
                    }
                    RaisePropertyChanged(nameof(IsCurrent));
                    RaisePropertyChanged(nameof(IsOther));
                    // Re-runs the view filter and then re-selects the same program by uuid, which
                    // also goes through SelectionChanged.
                    RefreshPlaylists();
                }
            }
        }
        private bool _isCurrent;
        /// <summary>
        /// 当前
        /// </summary>
        public bool IsCurrent
        {
            get { return _isCurrent; }
            set
            {
                // Current means the program's width and height both equal the device's width and
                // height. See SetProgramModelVisibility.
                if (SetProperty(ref _isCurrent, value))
                {
                    if (value)
                    {
                        // Mutual exclusion: Current turns off All and Other, but turning Current
                        // off does not turn All back on.
                        if (SetProperty(ref _isAll, false))
                            RaisePropertyChanged(nameof(IsAll));
                        if (SetProperty(ref _isOther, false))
                            RaisePropertyChanged(nameof(IsOther));
                    }
                    RefreshPlaylists();
                }
            }
        }

        private bool _isOther;
        /// <summary>
        /// 其他
        /// </summary>
        public bool IsOther
        {
            get { return _isOther; }
            set
            {
                // Other is the complement of Current: programs whose width or height differs from
                // the device's.
                if (SetProperty(ref _isOther, value))
                {
                    if (value)
                    {
                        if (SetProperty(ref _isAll, false))
                            RaisePropertyChanged(nameof(IsAll));
                        if (SetProperty(ref _isCurrent, false))
                            RaisePropertyChanged(nameof(IsCurrent));
                    }
                    RefreshPlaylists();
                }
            }
        }

        #region 订阅放到后台不节目 LIsit刷新
        /// <summary>
        /// Makes Ensure and Remove idempotent, so repeated loads do not register
        /// OnPlayListRefreshMessage more than once.
        /// </summary>
        private bool _playListRefreshSubscribed;

        /// <summary>
        /// Selects ProgramType.JtProgram instead of Common for the list query, and decides whether
        /// a device selection reloads the list at all.
        /// </summary>
        private bool _isJT;
        // 判断是否JT节目的

        /// <summary>
        /// 订阅控件列表更新
        /// </summary>
        protected void EnsurePlayListRefreshSubscription()
        {
            // Derived classes call this on load, and OnUnLoad undoes it, so the subscription
            // follows the view's lifetime.
            if (_playListRefreshSubscribed)
                return;
            MessageCenter.Instance.Subscribe("PlayListRefresh", OnPlayListRefreshMessage);
            _playListRefreshSubscribed = true;
        }
        /// <summary>
        /// 取消订阅控件列表更新，释放内存
        /// </summary>
        protected void RemovePlayListRefreshSubscription()
        {
            if (!_playListRefreshSubscribed)
                return;
            MessageCenter.Instance.Unsubscribe("PlayListRefresh", OnPlayListRefreshMessage);
            _playListRefreshSubscribed = false;
        }
        /// <summary>
        /// One "PlayListRefresh" message can carry two payloads. OldData == true triggers a full
        /// list reload. A string in Data names one program whose duration, size and resolution are
        /// refreshed in place. RefreshMediaList is published on every path.
        /// </summary>
        private async void OnPlayListRefreshMessage(object sender, MessageEventArgs message)
        {
            // The reload is awaited, but LoadPlayListFromDB only starts the list and edit tracks,
            // so the list may still be rebinding when the uuid branch below runs.
            if (message.OldData is bool isRefresh && isRefresh)//OldData里面带true
            {
                NLogHelper.LogInfo($"节目测试：SubscribePlayListRefresh isRefresh={isRefresh} IsJT={IsJT} DeviceSn={DeviceModel?.Sn} SelectedUuid={SelectedProgram?.Uuid} selectedCount={PlayLists?.Count(r => r.IsSelected)}");
                await LoadPlayListFromDB();
            }
            if (message.Data is string uuid)
            {
                // When the refreshed program is the selected one, SelectionChanged re-sends its
                // data to the editor. LoadEditPage skips the send if uuid, screen and import
                // status all match the previous load.
                if (SelectedProgram != null && uuid == SelectedProgram.Uuid)
                {
                    NLogHelper.LogDebug($"节目测试：导入成功 SubscribePlayListRefresh {uuid} 选中的节目一致 {SelectedProgram.Uuid} {SelectedProgram.Name}");
                    UpdateImportDeviceProgram(uuid);
                    SelectionChanged();
                    MessageCenter.Instance.Publish(this, new MessageEventArgs("RefreshMediaList"));
                    return;
                }
                // Holds the same one-slot semaphore as CreateNewProgramAction, so this in-place
                // update cannot interleave with that reload-and-select sequence.
                await _importSemaphore.WaitAsync();
                try
                {
                    UpdateImportDeviceProgram(uuid);
                }
                finally
                {
                    _importSemaphore.Release();
                    NLogHelper.LogDebug($"节目测试：导入成功 end {uuid}");
                }
            }
            // Also reached when Data is not a string, for example a reload-only message.
            MessageCenter.Instance.Publish(this, new MessageEventArgs("RefreshMediaList"));
        }
        /// <summary>
        /// Mutates the existing ProgramModel instead of replacing it, so bindings and the selected
        /// instance stay valid. Only duration, width, height and size are copied; name and
        /// timestamps keep their old values. When the program or its stored data is missing, the
        /// call only logs.
        /// </summary>
        private void UpdateImportDeviceProgram(string uuid)
        {
            var program = _allProgramModel.FirstOrDefault(x => x.Uuid == uuid);
            var playListData = NormalSingleton<PlayListService>.Instance.GetPlayListDataByUuid(uuid);
            if (program != null && playListData != null)
            {
                NLogHelper.LogDebug($"节目测试：导入成功 SubscribePlayListRefresh {uuid} {program.Name}");
                // ConvertToProgramModel can also register an import task record as a side effect,
                // see its body.
                var newModel = ConvertToProgramModel(playListData);
                program.TotalDuration = newModel.TotalDuration;
                program.Width = newModel.Width;
                program.Height = newModel.Height;
                program.Size = newModel.Size;
                return;
            }
            NLogHelper.LogDebug($"节目测试：导入成功 SubscribePlayListRefresh {uuid}|{program?.Uuid}|{playListData?.Uuid}");
        }
        #endregion

        ~LocalProgramListUCViewModel()
        {
            // Detaches the handler added in the constructor from the static theme event.
            CommonAppConfig.AppThemeTypeChanged -= OnAppThemeTypeChanged;
        }

        public ProgramModel ScheduleProgramModel { get; set; }

        protected LocalProgramListUCViewModel()
        {
            // The event is static, so the handler ties this instance to CommonAppConfig until the
            // finalizer removes it.
            CommonAppConfig.AppThemeTypeChanged += OnAppThemeTypeChanged;
        }

        /// <summary>
        /// Re-applies per-item text colours after a theme switch. PlayLists holds filtered-out
        /// items too, because filtering happens only in the view.
        /// </summary>
        private void OnAppThemeTypeChanged(object sender, AppThemeType e)
        {
            if (PlayLists == null) return;
            foreach (ProgramModel program in PlayLists)
            {
                program.UpdateTextBoxForeground();
            }
        }

        private void _itemsView_CurrentChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Changing IsJT alone reloads nothing. It takes effect at the next OnTreeItemSelectChanged
        /// or LoadPlayListFromDB.
        /// </summary>
        public bool IsJT
        {
            get
            {
                return _isJT;
            }
            set
            {
                SetProperty(ref _isJT, value);
            }
        }

        /// <summary>
        /// 登录委托，用于点击
        /// </summary>
        public System.Action LoginAction { get; set; }

        /// <summary>
        /// Set in OnTreeItemSelectChanged from the device's ProgramImport configuration flag; it is
        /// Visible only when that flag is exactly true.
        /// </summary>
        private Visibility _deviceImportBtnVisibility;
        /// <summary>
        /// 节目中心导入按钮
        /// </summary>
        public Visibility DeviceImportBtnVisibility
        {
            get { return _deviceImportBtnVisibility; }
            set { SetProperty(ref _deviceImportBtnVisibility, value); }
        }

        private ICommand _importLocalProgramCommand;
        /// <summary>
        /// 节目导入
        /// </summary>
        public ICommand ImportLocalProgramCommand => _importLocalProgramCommand ?? (_importLocalProgramCommand = new DelegateCommand<object>(OnImportLocalProgram, (arg) => true));
        // 跨线程访问控制
        private readonly SemaphoreSlim _importSemaphore = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Lets the user pick a folder to import a program from. The dialog starts at the last
        /// saved folder, or the desktop if that folder no longer exists.
        /// </summary>
        public void OnImportLocalProgram(object obj)
        {
            var dialog = new CommonOpenFileDialog
            {
                AllowNonFileSystemItems = true,
                IsFolderPicker = true,
                Multiselect = false,
                Title = ResourceDictionaryManager.GetResource("Program_EditImport")
            };

            var lastPath = GetLastExportPath();
            dialog.InitialDirectory = lastPath;

            // Cancel or close ends the import without saving a path.
            if (dialog.ShowDialog() != CommonFileDialogResult.Ok)
                return;

            var selectedPath = dialog.FileName;
            // A folder that vanished between picking and returning is rejected here, and the path
            // is not saved.
            if (string.IsNullOrEmpty(selectedPath) || !System.IO.Directory.Exists(selectedPath))
            {
                NLogHelper.LogError("selectedPath unvalid");
                return;
            }
            //记录上次导出路径
            SaveLastExportPath(selectedPath);
            //开始运行
            ExcuteImportPlayList(selectedPath);
        }


        /// <summary>
        /// Always reports the Tplayer terminal type in tracking events.
        /// </summary>
        private string GetTerminalType()
        {
            return OperationTypeConverter.ToTerminalTypeString(TerminalType.Tplayer);
        }


        /// <summary>
        /// Tracking wrapper. The properties are passed as a factory lambda, so DeviceModel is read
        /// when TryTrackProgramManagement invokes it, not at this call. Missing device data is sent
        /// as empty strings.
        /// </summary>
        private void TrackProgramManagement(ProgramManagementOperationType operationType, string programName, bool success, string reason = "", string value = "", int solutionHeight = 0, int solutionWidth = 0, string solutionSizeType = "自定义")
        {
            TrackingPointManager.Instance.TryTrackProgramManagement(operationType, () =>
                TrackingPointBuilder.BuildProgramManagementProperties(
                    operationType,
                    GetTerminalType(),
                    DeviceModel?.Sn ?? "",
                    programName,
                    success,
                    reason,
                    DeviceModel?.ModelId.ToString() ?? "",
                    value,
                    solutionHeight,
                    solutionWidth,
                    solutionSizeType));
        }

        //开始导入
        private void ExcuteImportPlayList(string selectedPath)
        {
            //progress
            ProgressWindow progressWindow = new ProgressWindow();
            // Runs the import on a worker through TaskAsyncHelper.RunWithParam and shows a modal
            // progress window until the completion callback closes it.
            progressWindow.WindowTitle = ResourceDictionaryManager.GetResource("Program_EditImport");
            progressWindow.StaticText = ResourceDictionaryManager.GetResource("Program_Import_Running");
            // Import has no cancel button and no cancellation token; once started, it runs to
            // completion or failure.
            progressWindow.IsCancelButtonVisible = false;
            // Progress reports come from the worker thread. Dispatcher.Invoke blocks the worker
            // until the UI thread has applied each report.
            Action<ProgressStatus, int, string> progressChanged = (ProgressStatus taskStatus, int progress, string errorMsg) =>
            {
                progressWindow.Dispatcher.Invoke(new Action(() =>
                {
                    // A failure shows an error but leaves the bar and the window as they are. The
                    // completion callback is what closes the window.
                    if (taskStatus == ProgressStatus.Failed)
                    {
                        //错误弹出提示
                        if (!string.IsNullOrEmpty(errorMsg))
                        {
                            ResultBox.Instance.ShowResult(errorMsg, ResultType.Error);
                        }
                        else
                        {
                            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Program_Import_Failed_Retry"), ResultType.Error);
                        }
                        return;
                    }
                    // ImportExportShared maps a stage and that stage's percentage to one overall
                    // percentage, and the cast truncates it; for example 42.9 becomes 42.
                    double overallProgress = ImportExportShared.CalculateOverallProgress(taskStatus, progress);
                    progressWindow.ProgressValue = (int)overallProgress;
                }));
            };
            //Task
            Brireria.Base.Utils.Helper.TaskAsyncHelper.RunWithParam<(bool, bool, PlayListData), Action<ProgressStatus, int, string>>(
                (param) =>
                {
                    // The current list's names are handed to the import, so it can see which names
                    // already exist locally.
                    var playListNames = PlayLists?.Select(program => program.Name).ToList() ?? new List<string>();
                    return PlayListImportBLL.ImportPlayList(selectedPath, playListNames, param);
                },
                progressChanged,
                (result) =>
                {
                    progressWindow.Close();
                    // Result tuple: Item1 is success, Item2 switches the success tip to an upgrade
                    // warning, Item3 is the imported playlist data and may be null. A failed
                    // import is tracked but shows no tip here; errors come through
                    // progressChanged.
                    TrackProgramManagement(ProgramManagementOperationType.ImportProgram, result.Item3?.Name ?? "", result.Item1, result.Item1 ? "" : "导入失败");
                    if (result.Item1)
                    {
                        NLogHelper.LogDebug($"节目测试：导入完成");
                        if (DeviceModel != null && result.Item3 != null)
                        {
                            NLogHelper.LogDebug($"节目导入更新关联关系Sn={DeviceModel.Sn},Uuid={result.Item3.Uuid}");
                            // The imported program is related to the device before reloading. The
                            // reload's related query then finds it: BuildRelatedLoadPlan pins it
                            // to the top, and the list track selects it.
                            NormalSingleton<PlayListService>.Instance.UpdateDeviceRelatedProgram(DeviceModel.Sn, result.Item3.Uuid, 0);
                        }
                        // Not awaited, so the result tip and the refresh messages go out while the
                        // list is still reloading.
                        LoadPlayListFromDB();
                        if (result.Item2)
                        {
                            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("SelfProgramUpgradeTooltip"), ResultType.Warn);
                        }
                        else
                        {
                            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Program_Import_SuccessTip"), ResultType.Success);
                        }
                        MessageCenter.Instance.Publish(this, new MessageEventArgs("RefreshMediaList"));
                        MessageCenter.Instance.Publish(this, new MessageEventArgs("RefreshDocumentList"));
                    }

                });
            // Modal. It returns only after the completion callback calls Close.
            progressWindow.ShowDialog();
        }
        #region 设备节目管理
        /// <summary>
        /// Lazily created and cached. Opens the device-side program window for the current device.
        /// </summary>
        public ICommand OpenDeviceProgramWindowCommand => _OpenDeviceProgramWindowCommand ?? (_OpenDeviceProgramWindowCommand = new DelegateCommand<object>(OnOpenDeviceProgramWindow, (arg) => true));
        private ICommand _OpenDeviceProgramWindowCommand;

        /// <summary>
        /// 显示设备中的节目
        /// </summary>
        /// <param name="obj"></param>
        public void OnOpenDeviceProgramWindow(object obj)
        {
            // Reads the backing field, so the device is whatever OnTreeItemSelectChanged or
            // ResolveAuthoritativeDeviceModel stored last.
            if (_deviceModel == null)
            {
                NLogHelper.LogError("DeviceModel is null");
                return;
            }
            // An offline or not-logged-in device starts the host's login flow through LoginAction
            // instead of opening the window. A null LoginAction makes the click do nothing.
            if (_deviceModel.Status == DeviceStatus.Offline || DeviceModel.Status == DeviceStatus.OnlineNotLogged)
            {
                LoginAction?.Invoke();
                return;
            }

            var window = new DeviceProgramWindow(_deviceModel);

            if (window.DataContext is DeviceProgramWindowViewModel vm)
            {
                // Called back when the device window has produced a local program. programId is
                // related to the device, the list is reloaded, and then the program with uuid res
                // is selected and opened.
                vm.CreateNewProgramAction = async (res, downStatus, refresh, programId) =>
                {
                    NLogHelper.LogDebug($"节目测试：CreateNewProgramAction start {res} {refresh}");
                    try
                    {
                        if (DeviceModel != null)
                        {
                            NLogHelper.LogDebug($"播放盒导入更新关联关系Sn={DeviceModel.Sn},Uuid={programId}");
                            // Relation is written before reloading, so the reload's
                            // BuildRelatedLoadPlan pins programId.
                            NormalSingleton<PlayListService>.Instance.UpdateDeviceRelatedProgram(DeviceModel.Sn, programId, 0);
                        }
                        // Taken inside try, so finally's Release pairs with it even if the reload
                        // throws.
                        await _importSemaphore.WaitAsync();
                        await LoadPlayListFromDB();

                        var oldSelectedProgram = SelectedProgram;
                        // FirstOrDefault yields null when res is not in _allProgramModel.
                        // SelectionChanged then clears the editor only if the list is empty, and
                        // otherwise just logs.
                        SelectedProgram = _allProgramModel.FirstOrDefault(x => x.Uuid == res);
                        OnProgramSelectedChanged(oldSelectedProgram, SelectedProgram);
                    }
                    finally
                    {
                        _importSemaphore.Release();
                        NLogHelper.LogDebug($"节目测试：CreateNewProgramAction end {res} {refresh}");
                    }
                };
            }
            window.ShowDialog();
        }
        #endregion

        #region 搜索框
        public ICommand ShowSearchTextCommand => _showSearchTextCommand ?? (_showSearchTextCommand = new DelegateCommand<object>(OnShowSearchTextCommand, (arg) => true));
        private ICommand _showSearchTextCommand;
        /// <summary>
        /// Search mode swaps the button for the text box. Hiding it leaves SearchText and the
        /// current filter unchanged.
        /// </summary>
        public void OnShowSearchTextCommand(object obj)
        {
            IsShowSearchText = true;
            IsShowSearchBtn = false;
        }

        public ICommand HiddenSearchTextCommand => _hiddenSearchTextCommand ?? (_hiddenSearchTextCommand = new DelegateCommand<object>(OnHiddenSearchTextCommand, (arg) => true));
        private ICommand _hiddenSearchTextCommand;
        public void OnHiddenSearchTextCommand(object obj)
        {
            IsShowSearchText = false;
            IsShowSearchBtn = true;
        }
        #endregion
        // 将相同的请求合并并缓存后续的请求结果
        private Task<List<ProgramModel>> _programListDataLoadTask;
        /// <summary>
        /// Guards _programListDataLoadTask and _programListDataLoadProgramType together, because
        /// callers come from the UI thread and from thread-pool continuations.
        /// </summary>
        private readonly object _programListDataLoadLock = new object();
        private ProgramType? _programListDataLoadProgramType;

        /// <summary>
        /// The three _lastLoad fields record what LoadEditPage last sent to the editor. An
        /// identical next request is skipped. ClearLoadRecord resets them.
        /// </summary>
        private Guid? _lastLoadScreenUuid;
        private string _lastLoadProgramUuid = string.Empty;
        private int? _lastLoadImportStatus;
        private DeviceModel? _oldDeviceModel;
        /// <summary>
        /// Current device. It is set by OnTreeItemSelectChanged and may be swapped for the registry
        /// instance by ResolveAuthoritativeDeviceModel.
        /// </summary>
        private DeviceModel? _deviceModel;
        /// <summary>
        /// Sn of the device whose list was last bound. It lets a switch back to the same device
        /// skip the database round trip.
        /// </summary>
        private string? _lastLoadedProgramListSn;
        /// <summary>
        /// Monotonic edit-load ticket. Each edit load captures the value when it starts and gives
        /// up if the value has moved by the time data is ready. Increments use Interlocked; off-UI
        /// reads use Volatile.Read.
        /// </summary>
        private int _editLoadGeneration;

        /// <summary>
        /// Completes once both tracks have been started, not when the list is bound or the editor
        /// is loaded; awaiting it does not wait for them. Any exception before that point is logged
        /// and swallowed.
        /// </summary>
        protected async Task LoadPlayListFromDB()
        {
            // snTag uses "-" for logging and as a no-device sentinel, while snAtStart keeps null
            // so the ordinal comparisons below treat "no device" as a value of its own.
            string snTag = DeviceModel?.Sn ?? "-";
            string? snAtStart = DeviceModel?.Sn;
            NLogHelper.LogInfo(LogModuleType.App, "[PerfTiming] LocalProgramList LoadPlayListFromDB begin sn=" + snTag);
            try
            {
                // With no device the related query is skipped. ConfigureAwait(false) means
                // everything after this await may run on a pool thread, which is why UI work below
                // goes through dispatcher calls.
                var related = await (string.IsNullOrEmpty(snTag) || snTag == "-"
                    ? Task.FromResult<DeviceRelatedProgramsEntity?>(null)
                    : Task.Run(() => NormalSingleton<PlayListService>.Instance.QueryDeviceRelatedProgram(snTag))).ConfigureAwait(false);
                // Example: loading starts for device A, the user switches to B during the query,
                // and Sn now differs, so A's results are discarded before anything is bound.
                if (!string.Equals(snAtStart, DeviceModel?.Sn, StringComparison.Ordinal))
                {
                    NLogHelper.LogInfo(LogModuleType.App, "[PerfTiming] LocalProgramList LoadPlayListFromDB end sn=" + snTag + " outcome=snChanged");
                    return;
                }
                NLogHelper.LogInfo(LogModuleType.App,
                    $"[PerfTiming] LocalProgramList LoadPlayListFromDB phase=related hasRelated={related != null} programId={related?.ProgramId ?? "-"} sn={snTag}");

                // Invalidates every edit load started earlier, such as a pending
                // StartEditLoadCoreAsync for the previous device. The new value becomes this
                // load's ticket.
                int loadGeneration = BumpEditLoadGeneration();
                Task<PlayListData?>? parallelEditDataTask = null;
                // The related program's data is fetched before it is known to be in the list. The
                // list track cancels it by bumping the generation if it turns out to be missing.
                if (related != null && !string.IsNullOrWhiteSpace(related.ProgramId))
                {
                    string editUuid = related.ProgramId;
                    parallelEditDataTask = BackgroundTaskQueue.Instance.RunAsync(
                        _ => NormalSingleton<PlayListService>.Instance.GetPlayListDataByUuid(editUuid),
                        TaskPriority.High);
                }

                var targetDataType = IsJT ? ProgramType.JtProgram : ProgramType.Common;
                // Reuses a preload started by PreloadProgramListDataCore for the same type, or
                // starts a new background query.
                var initMetaTask = GetOrStartProgramListDataLoadTask(targetDataType);

                // Fire-and-forget. Its returned Task is discarded, so its failures are not
                // observed here.
                RunDeviceSwitchListTrackAsync(snTag, snAtStart, related, initMetaTask);
                NLogHelper.LogInfo(LogModuleType.App,
                    $"[PerfTiming] LocalProgramList LoadPlayListFromDB RunDeviceSwitchListTrackAsyncd end sn=" + snTag);

                if (related != null && parallelEditDataTask != null
                    && !string.IsNullOrWhiteSpace(related.ProgramId))
                {
                    // Runs alongside the list track. The editor can show the related program
                    // before the list has finished binding.
                    RunDeviceSwitchEditTrackAsync(snTag, snAtStart, related.ProgramId, loadGeneration, parallelEditDataTask);
                }

                NLogHelper.LogInfo(LogModuleType.App, $"[PerfTiming] LocalProgramList LoadPlayListFromDB end sn=" + snTag);
            }
            catch (Exception ex)
            {
                NLogHelper.LogError(
                    LogModuleType.App,
                    "[PerfTiming] LocalProgramList LoadPlayListFromDB end sn=" + snTag + " outcome=exception",
                    ex);
            }
        }

        /// <summary>
        /// List track: waits for the metadata, plans pinning or creation, prepares the ordered list
        /// off the UI thread, then binds and selects on the UI thread. The finally block releases
        /// the cached load task even when an exception propagates.
        /// </summary>
        private async Task RunDeviceSwitchListTrackAsync(
            string snTag,
            string? snAtStart,
            DeviceRelatedProgramsEntity? related,
            Task<List<ProgramModel>> initMetaTask)
        {
            try
            {
                var meta = await initMetaTask.ConfigureAwait(false);
                if (meta is null)
                {
                    NLogHelper.LogInfo(LogModuleType.App, "[PerfTiming] LocalProgramList LoadPlayListFromDB end sn=" + snTag + " outcome=nullPlaylists");
                    return;
                }
                NLogHelper.LogInfo(LogModuleType.App,
                    $"[PerfTiming] LocalProgramList LoadPlayListFromDB phase=listMeta count={meta.Count} sn={snTag}");

                // Decides, from the device's related program, whether to pin it or create a
                // default program. See BuildRelatedLoadPlan.
                var plan = BuildRelatedLoadPlan(meta, related);
                // The related id points to a program missing from this list, so the edit track
                // started in parallel would open a program that is not shown. Bumping the
                // generation makes that track drop its result.
                if (!plan.CanParallelEdit && related != null && !string.IsNullOrWhiteSpace(related.ProgramId))
                {
                    BumpEditLoadGeneration();
                }

                // Done before the UI hop. The copy and reorder do not touch the bound collection,
                // but each item's IsRelatedPrograms flag is reset here.
                var displayList = PrepareDisplayListForBind(meta, plan);

                // The returned task is discarded, so finally can run before this lambda has
                // executed.
                _ = UiDispatcherHelper.InvokeAsync(() =>
                {
                    // Second device check, on the UI thread. A switch made while the metadata
                    // loaded or while this call waited in the queue cancels the bind.
                    if (!string.Equals(snAtStart, DeviceModel?.Sn, StringComparison.Ordinal))
                        return;
                    // Search and filter are reset before the new collection is bound, so the new
                    // view starts unfiltered. Each setter may first refresh the old view.
                    _allProgramModel = displayList;
                    SearchText = string.Empty;
                    IsAll = true;

                    // PlayLists gets its own collection holding the same instances, so later
                    // PlayLists removals do not change _allProgramModel.
                    var liteList = new ObservableCollection<ProgramModel>();
                    foreach (var item in _allProgramModel)
                        liteList.Add(item);
                    // The setter attaches the search and resolution filter to the new collection's
                    // default view.
                    PlayLists = liteList;
                    NLogHelper.LogInfo(LogModuleType.App,
                        $"[PerfTiming] LocalProgramList LoadPlayListFromDB phase=bindLists count={displayList.Count} sn={snTag}");

                    string? targetUuid = plan.PinUuid;
                    bool createdNew = false;
                    // Taken when the device has no related program or the related one is missing.
                    // A default program sized to the device is created, inserted at the top and
                    // related; false keeps it out of rename mode. If creation fails, newUuid is
                    // null and the first item is selected.
                    if (plan.CreateDefaultProgram)
                    {
                        createdNew = TryAddPlayListFromDeviceLoad(false, out string? newUuid);
                        targetUuid = newUuid;
                    }

                    ApplyListSelection(targetUuid);

                    var selectedUuid = SelectedProgram?.Uuid;
                    // No edit track is running in this case, so the editor is loaded here for
                    // whatever was selected, using the generation current at this moment.
                    if (!plan.CanParallelEdit && !string.IsNullOrEmpty(selectedUuid))
                    {
                        StartEditLoadAsync(selectedUuid, _editLoadGeneration);
                    }

                    // Recorded only after a successful bind.
                    // ShouldSkipProgramListReloadForCurrentDevice compares against it.
                    _lastLoadedProgramListSn = DeviceModel?.Sn;
                    NLogHelper.LogInfo(LogModuleType.App,
                        $"[PerfTiming] LocalProgramList LoadPlayListFromDB phase=applySelection sn={snAtStart ?? "-"} createdNew={createdNew} parallelEdit={plan.CanParallelEdit} selected={selectedUuid ?? "-"}");
                }, DispatcherPriority.Normal);
            }
            finally
            {
                // Cleared only if the cache still holds this task, so a newer load for another
                // type keeps its cache.
                ClearProgramListDataPreloadIfSame(initMetaTask);
            }
        }

        /// <summary>
        /// Edit track. The generation is checked before waiting, after the data arrives and again
        /// on the UI thread, so any newer load, selection change or missing related program
        /// suppresses this result. It never changes SelectedProgram.
        /// </summary>
        private async Task RunDeviceSwitchEditTrackAsync(
            string snTag,
            string? snAtStart,
            string editUuid,
            int generation,
            Task<PlayListData?> parallelEditDataTask)
        {
            if (generation != Volatile.Read(ref _editLoadGeneration))
                return;

            var playListData = await parallelEditDataTask.ConfigureAwait(false);
            NLogHelper.LogInfo(LogModuleType.App,
                $"[PerfTiming] LocalProgramList LoadPlayListFromDB phase=editDbLoad hasData={playListData != null} uuid={editUuid} sn={snTag}");
            // A missing playlist row leaves the editor as it is rather than clearing it.
            if (playListData is null)
                return;

            if (generation != Volatile.Read(ref _editLoadGeneration))
                return;

            await UiDispatcherHelper.InvokeAsync(() =>
            {
                if (!string.Equals(snAtStart, DeviceModel?.Sn, StringComparison.Ordinal))
                    return;
                if (generation != _editLoadGeneration)
                    return;
                // Always page index 0 with no screen uuid. LoadEditPage may still skip if this is
                // what the editor already shows.
                LoadEditPage(playListData, SceneDataChanged);
                NLogHelper.LogInfo(LogModuleType.App,
                    $"[PerfTiming] LocalProgramList LoadPlayListFromDB phase=editUi uuid={editUuid} sn={snTag}");
            }, DispatcherPriority.Normal).ConfigureAwait(false);
        }

        /// <summary>
        /// Only two shapes are produced: pin an existing related program and edit it in parallel,
        /// or create a default program and load the editor after binding.
        /// </summary>
        private readonly record struct RelatedLoadPlan(
            bool PinRelatedToTop,
            string? PinUuid,
            bool CreateDefaultProgram,
            bool CanParallelEdit);

        /// <summary>
        /// Example: related.ProgramId = "X". If the metadata contains "X", the plan pins "X" and
        /// allows the parallel edit. If it does not, or the device has no related id, the plan
        /// creates a default program and allows no parallel edit.
        /// </summary>
        private static RelatedLoadPlan BuildRelatedLoadPlan(
            IReadOnlyList<ProgramModel> metaList,
            DeviceRelatedProgramsEntity? related)
        {
            if (related != null && !string.IsNullOrWhiteSpace(related.ProgramId))
            {
                if (metaList.Any(x => x.Uuid == related.ProgramId))
                    return new RelatedLoadPlan(PinRelatedToTop: true, PinUuid: related.ProgramId, CreateDefaultProgram: false, CanParallelEdit: true);
                return new RelatedLoadPlan(PinRelatedToTop: false, PinUuid: null, CreateDefaultProgram: true, CanParallelEdit: false);
            }

            return new RelatedLoadPlan(PinRelatedToTop: false, PinUuid: null, CreateDefaultProgram: true, CanParallelEdit: false);
        }

        /// <summary>
        /// Copies the list so the reorder does not touch the source list. Every item's related flag
        /// is reset and only the pinned item's flag is set. Example: [A, B, C] with pin C becomes
        /// [C, A, B], and the other items keep their order.
        /// </summary>
        private static List<ProgramModel> PrepareDisplayListForBind(
            List<ProgramModel> source,
            RelatedLoadPlan plan)
        {
            var list = new List<ProgramModel>(source);
            foreach (var program in list)
                program.IsRelatedPrograms = false;

            // Without a pin the list keeps the source order, which is DesktopUpdatetime descending
            // from ProgramModelsByDB.
            if (!plan.PinRelatedToTop || string.IsNullOrEmpty(plan.PinUuid))
                return list;

            int index = list.FindIndex(x => x.Uuid == plan.PinUuid);
            if (index < 0)
                return list;

            list[index].IsRelatedPrograms = true;
            if (index > 0)
            {
                var related = list[index];
                list.RemoveAt(index);
                list.Insert(0, related);
            }

            return list;
        }

        /// <summary>
        /// 下拉切换设备时，若该设备列表已载入则跳过重复 IO（与设备管理树详情 SwitchAsync 逻辑一致）
        /// </summary>
        private bool ShouldSkipProgramListReloadForCurrentDevice()
        {
            // The reload is skipped only when the device Sn equals the last bound Sn and the bound
            // list is non-empty; an empty or missing list always reloads. ClearLoadRecord forces
            // the next switch to reload.
            string? sn = _deviceModel?.Sn;
            if (string.IsNullOrEmpty(sn) || !string.Equals(sn, _lastLoadedProgramListSn, StringComparison.Ordinal))
                return false;
            if (PlayLists == null || PlayLists.Count == 0)
                return false;
            NLogHelper.LogInfo(LogModuleType.App,
                "[PerfTiming] LocalProgramList skip LoadPlayListFromDB sn=" + sn + " reason=alreadyLoadedForDevice");
            return true;
        }

        /// <summary>
        /// Runs on the background queue. Query and conversion are timed separately for the
        /// performance logs.
        /// </summary>
        private List<ProgramModel> InitPlayLists(ProgramType programType)
        {
            var fetchSw = Stopwatch.StartNew();
            // Device Sn in the log is read at this moment and may already belong to a newer
            // selection.
            List<PlayListData> playListDatas = GetPlayListMetaFromDB(programType);
            fetchSw.Stop();
            NLogHelper.LogInfo(LogModuleType.App,
                $"[PerfTiming] LocalProgramList InitPlayLists segment=queryMetaList count={playListDatas?.Count ?? 0} elapsedMs={fetchSw.ElapsedMilliseconds} sn={DeviceModel?.Sn ?? "-"}");

            var convertSw = Stopwatch.StartNew();
            var playLists = ProgramModelsByDB(playListDatas);
            convertSw.Stop();
            NLogHelper.LogInfo(LogModuleType.App,
                $"[PerfTiming] LocalProgramList InitPlayLists segment=convertProgramModels count={playLists.Count} elapsedMs={convertSw.ElapsedMilliseconds} sn={DeviceModel?.Sn ?? "-"}");

            return playLists;
        }

        /// <summary>
        /// Lets derived classes warm the list cache early. A later LoadPlayListFromDB for the same
        /// type awaits the same task instead of querying again.
        /// </summary>
        protected void PreloadProgramListDataCore(ProgramType programType)
        {
            GetOrStartProgramListDataLoadTask(programType);
        }

        private Task<List<ProgramModel>> GetOrStartProgramListDataLoadTask(ProgramType programType)
        {
            lock (_programListDataLoadLock)
            {
                // A running or completed task for the same type is reused; a canceled or faulted
                // one is replaced. Asking for the other type replaces the cache entry, and the old
                // task keeps running but is no longer shared.
                if (_programListDataLoadTask is { IsCanceled: false, IsFaulted: false }
                    && _programListDataLoadProgramType == programType)
                    return _programListDataLoadTask;

                _programListDataLoadProgramType = programType;
                _programListDataLoadTask = BackgroundTaskQueue.Instance.RunAsync(
                    _ => InitPlayLists(programType),
                    TaskPriority.High);
                return _programListDataLoadTask;
            }
        }

        private void ClearProgramListDataPreloadIfSame(Task<List<ProgramModel>> loadTask)
        {
            lock (_programListDataLoadLock)
            {
                // Reference check: clears only the exact task the caller consumed, so a task
                // started after it survives.
                if (!ReferenceEquals(_programListDataLoadTask, loadTask))
                    return;
                _programListDataLoadTask = null;
                _programListDataLoadProgramType = null;
            }
        }

        /// <summary>
        /// 加载编辑页
        /// </summary>
        public System.Action<Brireria.Core.Program.Model.Data.PlayListData, System.Action, int, Guid?> LoadEditPageAction { get; set; }

        public System.Action<Brireria.Core.Program.Model.Data.PlayListData> UpdatePlayListModelAction { get; set; }

        public Func<Task> OnScreenShot { get; set; }

        /// <summary>
        /// 节目重命名通知左侧节目栏
        /// </summary>
        public Action<string, string> RenamePlayListNameAction { get; set; }

        /// <summary>
        /// 分辨率修改直接调用分辨率检查判断，需要在最开头设置，开始加载会使用
        /// </summary>
        public Action<DeviceModel, PlayListData> CheckResolutionIsAdaptiveAction { get; set; }

        /// <summary>
        /// Sends playlist data to the editor through LoadEditPageAction after running the
        /// resolution check against the registry device. The send is skipped when uuid, screen uuid
        /// and import status all equal the last send. A null playListData is passed through and
        /// records an empty uuid.
        /// </summary>
        private void LoadEditPage(Brireria.Core.Program.Model.Data.PlayListData playListData, System.Action screenDataChange, int index = 0, Guid? screenUuid = null)
        {
            NLogHelper.LogDebug($"节目测试：LoadEditPage 开始");
            // With no editor hooked up, nothing runs: no resolution check and no record update.
            if (LoadEditPageAction == null)
            {
                NLogHelper.LogDebug($"节目测试：LoadEditPage LoadEditPageAction == null");
                return;
            }
            NLogHelper.LogDebug($"节目测试：LoadEditPage _lastLoadProgramUuid:{_lastLoadProgramUuid};playListData.Uuid:{playListData?.Uuid};\n" +
                                $"_lastLoadScreenUuid:{_lastLoadScreenUuid};screenUuid:{screenUuid};\n_lastLoadImportStatus:{_lastLoadImportStatus};" +
                                $"importStatus:{playListData?.ImportTaskStatus}\n" +
                                $"playListData?.SceneItems.Count:{playListData?.SceneItems.Count}\n" +
                                $"Index:{index}");
            if (playListData == null)
            {
                NLogHelper.LogDebug($"节目测试：LoadEditPage playListData == null");
            }
            if (playListData?.SceneItems.Count == 0)
            {
                NLogHelper.LogDebug($"节目测试：LoadEditPage playListData.SceneItems.Count == 0");
            }
            // May replace _deviceModel with the registry instance, so the check uses current width
            // and height.
            var authoritativeDevice = ResolveAuthoritativeDeviceModel(nameof(LoadEditPage));
            NLogHelper.LogDebug(LogModuleType.App,
                "[ScreenResolution] 分辨率闪烁: LocalProgramListUCViewModel 调用分辨率检查，DeviceModel=" +
                (authoritativeDevice == null ? "null" : $"{authoritativeDevice.Sn}({authoritativeDevice.Width}x{authoritativeDevice.Height})") +
                "，playListData=" +
                (playListData == null ? "null" : $"{playListData.Uuid}({playListData.Width}x{playListData.Height})"));
            CheckResolutionIsAdaptiveAction?.Invoke(authoritativeDevice, playListData);
            // An empty record always lets the send through. The first load, and any load after
            // ClearLoadRecord, reaches the editor even if it repeats.
            if (playListData != null && !string.IsNullOrEmpty(_lastLoadProgramUuid))
            {
                //判断上下文匹配确实不用再刷新一遍
                if (_lastLoadProgramUuid == (playListData?.Uuid ?? string.Empty) &&
                    _lastLoadScreenUuid == screenUuid &&
                    _lastLoadImportStatus == playListData?.ImportTaskStatus)
                {
                    NLogHelper.LogDebug($"节目测试：选中的节目一致，不用更新");
                    return;
                }
            }
            // Recorded before invoking the editor. If the editor throws, the same request is still
            // treated as already sent.
            _lastLoadScreenUuid = screenUuid;
            _lastLoadProgramUuid = playListData?.Uuid ?? string.Empty;
            _lastLoadImportStatus = playListData?.ImportTaskStatus;
            LoadEditPageAction(playListData, screenDataChange, index, screenUuid);
            NLogHelper.LogDebug($"节目测试：LoadEditPage 完成");
        }

        /// <summary>
        /// Fire-and-forget wrapper. Failures in the core task are not observed.
        /// </summary>
        private void StartEditLoadAsync(string uuid, int generation, int pageIndex = 0, Guid? pageUuid = null)
        {
            _ = StartEditLoadCoreAsync(uuid, generation, pageIndex, pageUuid);
        }

        /// <summary>
        /// Loads one program's data on the background queue and sends it to the editor unless the
        /// generation has moved or the program is no longer in PlayLists. It does not compare
        /// against SelectedProgram.
        /// </summary>
        private async Task StartEditLoadCoreAsync(
            string uuid,
            int generation,
            int pageIndex,
            Guid? pageUuid)
        {
            string snTag = DeviceModel?.Sn ?? "-";
            NLogHelper.LogInfo(LogModuleType.App,
                $"[PerfTiming] LocalProgramList StartEditLoad begin sn={snTag} progUuid={uuid} gen={generation}");

            if (generation != Volatile.Read(ref _editLoadGeneration))
            {
                NLogHelper.LogInfo(LogModuleType.App,
                    $"[PerfTiming] LocalProgramList StartEditLoad cancelled sn={snTag} reason=generationBeforeDb gen={generation}");
                return;
            }

            // A null result from the service still goes on to LoadEditPage.
            var playListData = await BackgroundTaskQueue.Instance.RunAsync(
                    _ => NormalSingleton<PlayListService>.Instance.GetPlayListDataByUuid(uuid),
                    TaskPriority.High)
                .ConfigureAwait(false);
            NLogHelper.LogInfo(LogModuleType.App,
                $"[PerfTiming] LocalProgramList StartEditLoad phase=dbLoad hasData={playListData != null} sn={snTag} progUuid={uuid} gen={generation}");

            if (generation != Volatile.Read(ref _editLoadGeneration))
            {
                NLogHelper.LogInfo(LogModuleType.App,
                    $"[PerfTiming] LocalProgramList StartEditLoad cancelled sn={snTag} reason=generationAfterDb gen={generation}");
                return;
            }

            await UiDispatcherHelper.InvokeAsync(() =>
            {
                if (generation != _editLoadGeneration)
                {
                    NLogHelper.LogInfo(LogModuleType.App,
                        $"[PerfTiming] LocalProgramList StartEditLoad cancelled sn={snTag} reason=generationUi gen={generation}");
                    return;
                }

                // Covers a program deleted while its data was loading.
                if (PlayLists == null || !PlayLists.Any(x => x.Uuid == uuid))
                {
                    NLogHelper.LogInfo(LogModuleType.App,
                        "[PerfTiming] LocalProgramList StartEditLoad end outcome=skipNotInList sn=" + snTag + " progUuid=" + uuid);
                    return;
                }

                LoadEditPage(playListData, SceneDataChanged, pageIndex, pageUuid);
                NLogHelper.LogInfo(LogModuleType.App,
                    $"[PerfTiming] LocalProgramList StartEditLoad end sn={snTag} progUuid={uuid} gen={generation}");
            }, DispatcherPriority.Normal).ConfigureAwait(false);
        }

        /// <summary>
        /// Selects targetUuid, or the first item when targetUuid is blank or absent, and updates
        /// IsSelected flags. It does not call SelectionChanged, so the caller decides how the
        /// editor is loaded.
        /// </summary>
        private void ApplyListSelection(string? targetUuid, bool updateSearchEmptyText = true)
        {
            if (PlayLists?.Count > 0)
            {
                SelectedProgram = !string.IsNullOrWhiteSpace(targetUuid)
                    ? PlayLists.FirstOrDefault(x => x.Uuid == targetUuid) ?? PlayLists[0]
                    : PlayLists[0];
                if (SelectedProgram != null)
                    SelectedProgramModel(SelectedProgram);
            }
            else
            {
                SelectedProgram = null;
            }

            // The empty-search hint tests each item's Visibility property, not the view filter. An
            // item hidden only by the filter still counts as visible here.
            if (updateSearchEmptyText)
                IsShowSearchNoneText = !string.IsNullOrWhiteSpace(SearchText) && PlayLists?.Any(x => x.Visibility == Visibility.Visible) != true;
        }

        /// <summary>
        /// 使用上次加载的记录
        /// </summary>
        public void ClearLoadRecord()
        {
            // Resets both the editor record and the last bound device Sn, so the next LoadEditPage
            // and the next device switch both run in full.
            _lastLoadProgramUuid = string.Empty;
            _lastLoadScreenUuid = null;
            _lastLoadImportStatus = null;
            _lastLoadedProgramListSn = null;
        }

        /// <summary>
        /// 节目发生变化的时候（根据uuid发现是当前选中的节目），重置节目缩略图左侧节目栏的缩略图
        /// </summary>
        /// <param name="model"></param>
        public void ProgramChanged(Brireria.Core.Program.Model.Data.PlayListData model)
        {
            // Example: the editor changes the selected program to 1080x1920; the model takes the
            // new size, and the refresh moves it between Current and Other. Width and Height are
            // cast to int, dropping any fraction.
            if (SelectedProgram != null && SelectedProgram.Uuid == model.Uuid)
            {
                SelectedProgram.Height = (int)model.Height;
                SelectedProgram.Width = (int)model.Width;

                RefreshPlaylists();
            }
        }

        /// <summary>
        /// 当前设备model
        /// </summary>
        protected DeviceModel? DeviceModel => _deviceModel;

        /// <summary>
        /// Looks the Sn up in DeviceManager and adopts the registry instance when the reference or
        /// the width or height differs. Example: cached 1920x1080 and registry 1080x1920 means
        /// _deviceModel is replaced and the registry model is returned. An empty Sn or a registry
        /// miss returns the cached model unchanged.
        /// </summary>
        private DeviceModel? ResolveAuthoritativeDeviceModel(string scene)
        {
            var local = _deviceModel;
            var sn = local?.Sn;
            if (string.IsNullOrEmpty(sn))
            {
                NLogHelper.LogDebug(LogModuleType.App,
                    $"[ScreenResolution] ResolveAuthoritativeDeviceModel scene={scene} sn=empty vmHash={GetHashCode()}");
                return local;
            }

            // 以设备管理树注册表为尺寸/状态唯一真源，避免 DeviceModel 引用停留在旧快照（设置里改了预览仍显示旧尺寸）。
            if (!DeviceManager.Instance.QueryDeviceModelsBySn(sn, out var authoritative) || authoritative == null)
            {
                NLogHelper.LogWarn(LogModuleType.App,
                    $"[ScreenResolution] ResolveAuthoritativeDeviceModel scene={scene} sn={sn} authorityMiss=true cached={FormatDeviceResolutionSnapshot(local)} vmHash={GetHashCode()}");
                return local;
            }

            // Different instances with the same size still trigger the swap.
            var refDiverged = !ReferenceEquals(local, authoritative);
            var resolutionDiverged = local != null
                && (local.Width != authoritative.Width || local.Height != authoritative.Height);

            if (refDiverged || resolutionDiverged)
            {
                NLogHelper.LogInfo(LogModuleType.App,
                    $"[ScreenResolution] ResolveAuthoritativeDeviceModel scene={scene} sn={sn} refDiverged={refDiverged} resolutionDiverged={resolutionDiverged} " +
                    $"cachedRef={local?.GetHashCode()} authRef={authoritative.GetHashCode()} " +
                    $"cached={FormatDeviceResolutionSnapshot(local)} authoritative={FormatDeviceResolutionSnapshot(authoritative)} vmHash={GetHashCode()}");
                if (refDiverged || resolutionDiverged)
                    _deviceModel = authoritative;
            }
            else
            {
                NLogHelper.LogDebug(LogModuleType.App,
                    $"[ScreenResolution] ResolveAuthoritativeDeviceModel scene={scene} sn={sn} ok {FormatDeviceResolutionSnapshot(authoritative)} vmHash={GetHashCode()}");
            }

            return authoritative;
        }

        /// <summary>
        /// Used when a device switch skips the reload. The resolution tip is re-checked against the
        /// newly selected device for the program already shown.
        /// </summary>
        private void RefreshResolutionTipForCurrentSelection()
        {
            if (SelectedProgram == null || CheckResolutionIsAdaptiveAction == null)
                return;
            var playListData = NormalSingleton<PlayListService>.Instance.GetPlayListDataByUuid(SelectedProgram.Uuid);
            if (playListData == null)
                return;
            CheckResolutionIsAdaptiveAction(ResolveAuthoritativeDeviceModel(nameof(RefreshResolutionTipForCurrentSelection)), playListData);
        }

        /// <summary>
        /// Log text with all three width and height pairs, to trace which size a resolution
        /// decision used.
        /// </summary>
        private static string FormatDeviceResolutionSnapshot(DeviceModel? deviceModel)
        {
            if (deviceModel == null)
                return "null";
            return $"{deviceModel.Sn}(W={deviceModel.Width}x{deviceModel.Height},SW={deviceModel.ScreenWidth}x{deviceModel.ScreenHeight},DW={deviceModel.DisplayWidth}x{deviceModel.DisplayHeight})";
        }

        /// <summary>
        /// Returns the new value. Callers that keep it hold a ticket; callers that ignore it only
        /// invalidate older tickets.
        /// </summary>
        private int BumpEditLoadGeneration()
        {
            return Interlocked.Increment(ref _editLoadGeneration);
        }

        /// <summary>
        /// 节目列表
        /// </summary>
        public ObservableCollection<ProgramModel> PlayLists
        {
            get
            {
                return _playLists;
            }
            // Each non-null assignment takes the new collection's default view and attaches the
            // filter and the change handler. Assigning null leaves _itemsView pointing at the
            // previous view.
            set
            {
                SetProperty(ref _playLists, value);

                if (value != null)
                {
                    _itemsView = CollectionViewSource.GetDefaultView(PlayLists);
                    _itemsView.Filter = SetProgramModelVisibility;
                    _itemsView.CollectionChanged += _itemsView_CollectionChanged;
                }
            }
        }
        private void _itemsView_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // An empty view under an active search shows the no-result hint. Otherwise the hint
            // follows the item Visibility flags, as in ApplyListSelection.
            if (_itemsView.Cast<object>().Count() == 0 && !string.IsNullOrEmpty(SearchText))
            {
                IsShowSearchNoneText = true;
            }
            else
            {
                IsShowSearchNoneText = !string.IsNullOrWhiteSpace(SearchText) && PlayLists?.Any(x => x.Visibility == Visibility.Visible) != true;
            }
        }
        private ObservableCollection<ProgramModel> _playLists;

        /// <summary>
        /// 搜索条件改变或导入的时候刷新
        /// </summary>
        ICollectionView _itemsView;

        private ProgramModel? _selectedProgram;
        /// <summary>
        /// 当前选中的节目
        /// </summary>
        public ProgramModel? SelectedProgram
        {
            get { return _selectedProgram; }
            set
            {

                // Leaving a program ends its inline rename mode. Setting the property does not run
                // SelectionChanged; callers pair it with OnProgramSelectedChanged.
                if (value != _selectedProgram && _selectedProgram != null)
                {
                    _selectedProgram.IsEdit = false;
                }
                NLogHelper.LogDebug("节目测试：SelectedProgram 变化旧：" + _selectedProgram?.Name + "；新：" + value?.Name);
                SetProperty(ref _selectedProgram, value);
            }
        }

        /// <summary>
        /// Both arguments are ignored. The current SelectedProgram drives SelectionChanged.
        /// </summary>
        internal void OnProgramSelectedChanged(ProgramModel? oldProgram, ProgramModel? newProgram)
        {
            SelectionChanged();
        }

        private bool _isMultiSelect = false;
        /// <summary>
        /// 节目列表IsSelected等于true的数量是否大于1
        /// </summary>
        public bool IsMultiSelect
        {
            get => _isMultiSelect;
            set
            {
                // Raises PropertyChanged on every assignment, even when the value is unchanged.
                _isMultiSelect = value;
                RaisePropertyChanged(nameof(IsMultiSelect));
            }
        }
        public void CheckIsMultiSelect()
        {
            // With PlayLists null the comparison is on a null count, so the result is false.
            IsMultiSelect = PlayLists?.Where(r => r.IsSelected).Count() >= 2;
        }

        /// <summary>
        /// 切换节目触发
        /// </summary>
        private void SelectionChanged()
        {
            // Validates the selection synchronously, updates the IsSelected flags, then posts the
            // editor load at Background priority. If nothing is selected and the list is empty,
            // the editor gets null and the record is cleared; nothing selected in a non-empty list
            // leaves the editor alone.
            var swTotal = Stopwatch.StartNew();
            string snTag = DeviceModel?.Sn ?? "-";
            if (SelectedProgram == null)
            {
                if (PlayLists == null || PlayLists.Count == 0)
                {
                    ClearLoadRecord();
                    LoadEditPage(null, SceneDataChanged);
                }
                NLogHelper.LogInfo(LogModuleType.App,
                    $"[PerfTiming] LocalProgramList SelectionChanged end outcome=selectedNull elapsedMs={swTotal.ElapsedMilliseconds} sn={snTag}");
                return;
            }
            if (PlayLists == null || !PlayLists.Any(x => x.Uuid == SelectedProgram.Uuid))
            {
                NLogHelper.LogInfo(LogModuleType.App,
                    $"[PerfTiming] LocalProgramList SelectionChanged end outcome=selectedNotInList elapsedMs={swTotal.ElapsedMilliseconds} sn={snTag}");
                return;
            }

            // This read only checks that data exists. The posted callback reads it again, so it
            // sends the latest data.
            var playListData = NormalSingleton<PlayListService>.Instance.GetPlayListDataByUuid(SelectedProgram.Uuid);
            NLogHelper.LogInfo(LogModuleType.App,
                $"[PerfTiming] LocalProgramList SelectionChanged segment=afterGetPlayListDataByUuid hasData={playListData != null} elapsedMs={swTotal.ElapsedMilliseconds} sn={snTag} progUuid={SelectedProgram.Uuid}");
            //根据节目列表刷新选中状态
            SelectedProgramModel(SelectedProgram);
            NLogHelper.LogInfo(LogModuleType.App,
                $"[PerfTiming] LocalProgramList SelectionChanged segment=afterSelectedProgramModel elapsedMs={swTotal.ElapsedMilliseconds} sn={snTag} progUuid={SelectedProgram.Uuid}");

            if (playListData == null)
            {
                NLogHelper.LogInfo(LogModuleType.App,
                    $"[PerfTiming] LocalProgramList SelectionChanged end outcome=noPlayListData elapsedMs={swTotal.ElapsedMilliseconds} sn={snTag} progUuid={SelectedProgram.Uuid}");
                return;
            }

            // Always page 0 with no screen uuid, so a reselect reopens the first page.
            int pageIndex = 0;
            Guid? pageUuid = null;
            // 将 LoadEditPage 推迟到列表已更新选中状态之后再执行，避免与 StartEditLoadCoreAsync 的 SelectedProgram 竞态。
            var scheduledUuid = SelectedProgram.Uuid;
            // With no Application.Current nothing is scheduled, and the editor keeps its previous
            // program.
            _ = Application.Current?.Dispatcher.InvokeAsync(() =>
            {
                NLogHelper.LogInfo(
                    LogModuleType.App,
                    $"[PerfTiming] LocalProgramList SelectionChanged LoadEditPage begin sn={DeviceModel?.Sn ?? "-"} progUuid={SelectedProgram?.Uuid ?? "-"} scheduledUuid={scheduledUuid}");
                // Example: the user clicks A and then B before this callback runs. A's callback
                // finds B selected and returns, so only B reaches the editor.
                if (SelectedProgram?.Uuid != scheduledUuid)
                {
                    NLogHelper.LogInfo(
                        LogModuleType.App,
                        $"[PerfTiming] LocalProgramList SelectionChanged LoadEditPage end outcome=skipStaleSelection sn={DeviceModel?.Sn ?? "-"} scheduledUuid={scheduledUuid} currentUuid={SelectedProgram?.Uuid ?? "-"}");
                    return;
                }
                if (PlayLists == null || !PlayLists.Any(x => x.Uuid == scheduledUuid))
                {
                    NLogHelper.LogInfo(
                        LogModuleType.App,
                        "[PerfTiming] LocalProgramList SelectionChanged LoadEditPage end outcome=skipNoProgram sn=" + (DeviceModel?.Sn ?? "-"));
                    return;
                }
                var playListFresh = NormalSingleton<PlayListService>.Instance.GetPlayListDataByUuid(scheduledUuid);
                if (playListFresh == null)
                {
                    NLogHelper.LogInfo(
                        LogModuleType.App,
                        "[PerfTiming] LocalProgramList SelectionChanged LoadEditPage end outcome=noPlayListData sn=" + (DeviceModel?.Sn ?? "-") + " progUuid=" + scheduledUuid);
                    return;
                }

                // Cancels any pending StartEditLoadCoreAsync or edit track, so they cannot
                // overwrite this selection afterwards.
                BumpEditLoadGeneration();
                LoadEditPage(playListFresh, SceneDataChanged, pageIndex, pageUuid);
                NLogHelper.LogInfo(
                    LogModuleType.App,
                    "[PerfTiming] LocalProgramList SelectionChanged LoadEditPage end sn=" + (DeviceModel?.Sn ?? "-") + " progUuid=" + scheduledUuid);
            }, DispatcherPriority.Background);
            NLogHelper.LogInfo(LogModuleType.App,
                $"[PerfTiming] LocalProgramList SelectionChanged segment=afterScheduleLoadEditPage elapsedMs={swTotal.ElapsedMilliseconds} sn={snTag} progUuid={SelectedProgram.Uuid}");
        }

        private bool _isShowSearchNoneText = false;
        /// <summary>
        /// Shows the no-result text when a search is active and nothing visible matches. Several
        /// methods recompute it.
        /// </summary>
        public bool IsShowSearchNoneText
        {
            get => _isShowSearchNoneText;
            set => SetProperty(ref _isShowSearchNoneText, value);
        }

        private bool _isShowSearchBtn = true;
        /// <summary>
        /// Swapped with IsShowSearchText by the show and hide search commands.
        /// </summary>
        public bool IsShowSearchBtn
        {
            get => _isShowSearchBtn;
            set => SetProperty(ref _isShowSearchBtn, value);
        }

        private bool _isShowSearchText = false;
        public bool IsShowSearchText
        {
            get => _isShowSearchText;
            set => SetProperty(ref _isShowSearchText, value);
        }

        private bool _isShowProgramNone = false;
        public bool IsShowProgramNone
        {
            get => _isShowProgramNone;
            set => SetProperty(ref _isShowProgramNone, value);
        }

        private bool _isShowOtherProgram = false;
        public bool IsShowOtherProgram
        {
            get => _isShowOtherProgram;
            set => SetProperty(ref _isShowOtherProgram, value);
        }

        private bool _isShowCurrentProgram = false;
        public bool IsShowCurrentProgram
        {
            get => _isShowCurrentProgram;
            set => SetProperty(ref _isShowCurrentProgram, value);
        }

        /// <summary>
        /// AddPlayList turns this off for about one second after each click.
        /// </summary>
        private bool _addButtonIsEnable = true;
        public bool AddButtonIsEnable
        {
            get => _addButtonIsEnable;
            set => SetProperty(ref _addButtonIsEnable, value);
        }

        /// <summary>
        /// 搜索节目
        /// </summary>
        private string _searchText;
        public string SearchText
        {
            get { return _searchText; }
            set
            {
                // Every change re-filters and re-runs SelectionChanged for the current program
                // through RefreshPlaylists.
                if (SetProperty(ref _searchText, value))
                {
                    RefreshPlaylists();
                }
            }
        }

        /// <summary>
        /// Keeps the selection by uuid across a filter refresh, even when the selected program is
        /// now filtered out of view. Every call runs SelectionChanged, so search typing re-requests
        /// the editor load, which LoadEditPage usually skips as unchanged.
        /// </summary>
        public void RefreshPlaylists()
        {
            var selectURuid = SelectedProgram?.Uuid;
            _itemsView?.Refresh();
            if (selectURuid != null)
            {
                var oldSelectedProgram = SelectedProgram;
                SelectedProgram = PlayLists?.FirstOrDefault(r => r.Uuid == selectURuid);
                OnProgramSelectedChanged(oldSelectedProgram, SelectedProgram);
            }
        }

        /// <summary>
        /// Collection view filter. A program passes when it matches the search and its resolution
        /// category is enabled. Non-ProgramModel items always pass.
        /// </summary>
        private bool SetProgramModelVisibility(object obj)
        {
            if (obj is not ProgramModel program)
            {
                return true;
            }

            var visibility = true;
            if (!string.IsNullOrEmpty(SearchText))
            {
                // Name matching ignores case under the current culture; width and height match as
                // digit substrings. Example: search "1080" matches a 1920*1080 program through its
                // height and through "1920*1080".
                visibility = program.Name.Contains(SearchText, StringComparison.CurrentCultureIgnoreCase) ||
                        program.Width.ToString().Contains(SearchText) ||
                        program.Height.ToString().Contains(SearchText) ||
                        $"{program.Width}*{program.Height}".Contains(SearchText);

            }

            // With no device both comparisons against null are false, so Current shows nothing and
            // Other shows every program.
            bool isSelected = (program.Width == DeviceModel?.Width && program.Height == DeviceModel?.Height);
            var isAll = IsAll || (IsOther && !isSelected) || (IsCurrent && isSelected);
            return visibility && isAll;
        }

        private async Task RightButtonPlayList(string uuid, int type, string name)
        {
            // Context-menu codes: 0 copy, 1 delete, 2 rename, 4 export, 5 UDisk play. Any other
            // code goes to RightButtonPlayListAction.
            if (type == 2)
            {
                //重命名
                RenamePlayList(uuid, name);
            }
            else if (type == 1)
            {
                //删除
                if (IsMultiSelect && CheckIsMultiSelected(uuid))
                {
                    DeletePlayLists();
                }
                else
                {
                    DeletePlayList(uuid, name);
                }
            }
            else if (type == 0)
            {
                //复制 
                CopyPlayList(uuid, name);
            }
            else if (type == 4)
            {
                //导出
                await ExportPlayList(uuid, name);
            }
            else if (type == 5)
            {
                UDiskPlay(uuid, name);
            }
            else
            {
                RightButtonPlayListAction?.Invoke(uuid, type, name);
            }
        }

        /// <summary>
        /// Set by derived classes for menu codes handled outside this class. Null makes those codes
        /// do nothing.
        /// </summary>
        protected Action<string, int, string> RightButtonPlayListAction;
        /// <summary>
        /// 设备过去节目开始重命名的名称
        /// </summary>
        private string? _renamePlayListName;
        /// <summary>
        /// 设置中设置之前节目的名称
        /// </summary>
        private ProgramModel? _renameProgramModel;

        /// <summary>
        /// Undoes the on-screen name after a failed rename validation. Only the ProgramModel is
        /// restored; stored data is untouched.
        /// </summary>
        private void ResetPlayListName()
        {
            // 判断非null，且之前的名称不为空
            if (_renameProgramModel != null
                && !string.IsNullOrWhiteSpace(_renamePlayListName))
            {
                // 重制之前的名称
                _renameProgramModel.Name = _renamePlayListName;
            }
        }

        /// <summary>
        /// Only enters rename mode and records the current name. The new name is saved later
        /// through RenameSaveAction, which is RenamePlayListModel.
        /// </summary>
        public void RenamePlayList(string uuid, string name)
        {
            var program = PlayLists?.FirstOrDefault(x => x.Uuid == uuid);
            if (program != null)
            {
                //设置进入重命名状态
                program.IsEdit = true;
                _renamePlayListName = name;
                _renameProgramModel = program;
            }
        }

        /// <summary>
        /// Saves an inline rename. An unchanged name or a missing row returns silently. The name is
        /// then checked in this order: not empty, allowed characters, not already used within the
        /// program type, not only symbols. A failed check restores the old on-screen name.
        /// </summary>
        private void RenamePlayListModel(string Uuid, string newName)
        {
            var playList = NormalSingleton<PlayListService>.Instance.GetPlayListDataByUuid(Uuid);
            if (playList == null || playList.Name == newName)
            {
                return;
            }

            NLogHelper.LogInfo("重命名节目更新关联关系");
            // Runs before validation, so even a rejected rename relates the program to the device
            // and moves it to the top.
            RelatedProgram(DeviceModel!.Sn, Uuid);

            if (string.IsNullOrEmpty(newName))
            {
                ResetPlayListName();
                ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Common_RenameEmpty"), ResultType.Error);
                return;
            }

            // Allows 1 to 64 letters, digits, combining marks, spaces and the listed symbols.
            // Example: "my show" passes, "a/b" fails because "/" is not listed.
            if (!RegexHelper.IsTryMatch(newName, "^[\\p{L}\\p{N}\\p{M} ~!@#\\$^&\\-_+=.]{1,64}$"))
            {
                ResetPlayListName();
                ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Common_RenameFailed"), ResultType.Error);
                return;
            }

            if (NormalSingleton<PlayListService>.Instance.CheckProgramNameIsExists(playList.ProgramType, newName))
            {
                ResetPlayListName();
                ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Program_NameExists"), ResultType.Error);
                return;
            }
            // Catches names such as "!!!" that pass the character set but contain only punctuation
            // or symbols.
            if (RegexHelper.IsTryMatch(newName, "^[\\p{P}\\p{S}]+$"))
            {
                ResetPlayListName();
                ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("PureSymbolsNotAllowed"), ResultType.Error);
                return;
            }
            playList.Name = newName;

            if (NormalSingleton<PlayListService>.Instance.UpdatePlayList(playList))
            {
                // Schedule entries keep a copy of the program name and are updated after the
                // playlist. If this step fails, the new playlist name has already been stored.
                bool isSuccess = NormalSingleton<Schedule2PlayListService>.Instance.UpdateScheduleNamesByPlaylistUuid(playList.Uuid, playList.Name);
                if (isSuccess)
                {
                    RenamePlayListNameAction?.Invoke(playList.Uuid, playList.Name);
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Device_RenameSuccess"), ResultType.Success);
                }
                else
                {
                    NLogHelper.LogError("Device_RenameFailed！UpdateScheduleNamesByPlaylistUuid error");
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Device_RenameFailed"), ResultType.Error);
                }
            }
            else
            {
                NLogHelper.LogError("Device_RenameFailed！UpdatePlayList error");
                ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Device_RenameFailed"), ResultType.Error);
            }
        }

        /// <summary>
        /// Opens the name dialog in copy mode, prefilled with a unique copy name.
        /// </summary>
        public void CopyPlayList(string uuid, string name)
        {
            ShowRenameOrCopyWin(false, false, uuid, name);
        }

        /// <summary>
        /// Same folder-picking flow as import. The chosen folder is saved before exporting.
        /// </summary>
        public async Task ExportPlayList(string uuid, string name)
        {
            var dialog = new CommonOpenFileDialog
            {
                AllowNonFileSystemItems = true,
                IsFolderPicker = true,
                Multiselect = false,
                Title = ResourceDictionaryManager.GetResource("Program_EditExport")
            };

            var lastPath = GetLastExportPath();
            dialog.InitialDirectory = lastPath;

            if (dialog.ShowDialog() != CommonFileDialogResult.Ok)
                return;

            var selectedPath = dialog.FileName;
            if (string.IsNullOrEmpty(selectedPath) || !System.IO.Directory.Exists(selectedPath))
            {
                NLogHelper.LogError("selectedPath unvalid");
                return;
            }
            //记录上次导出路径
            SaveLastExportPath(selectedPath);
            //开始运行
            await ExcuteExportPlayList(uuid, selectedPath);
        }

        /// <summary>
        /// Exports one program to a folder on a worker with a cancelable progress window. If the
        /// program being exported is the selected one, a screenshot is awaited first so the current
        /// editor view is captured.
        /// </summary>
        private async Task ExcuteExportPlayList(string uuid, string selectedPath)
        {
            var playlistData = NormalSingleton<PlayListService>.Instance.GetPlayListDataByUuid(uuid);
            if (playlistData == null)
                return;
            //截图
            if (SelectedProgram?.Uuid == uuid && OnScreenShot != null)
            {
                await OnScreenShot();
            }
            //progress
            ProgressWindow progressWindow = new ProgressWindow();
            progressWindow.WindowTitle = ResourceDictionaryManager.GetResource("Program_EditExport");
            progressWindow.StaticText = ResourceDictionaryManager.GetResource("Program_Export_Running");
            progressWindow.IsCancelButtonVisible = true;
            //取消
            CancellationTokenSource cts = new CancellationTokenSource();
            progressWindow.CancelCommand = new RelayCommand(_ =>
            {
                DialogWindow dialog = new DialogWindow(true);
                if (dialog.DataContext is DialogBoxViewModel viewModel)
                {
                    viewModel.SetDialogType(DialogType.Confirm, "");
                    viewModel.Content = string.Format(ResourceDictionaryManager.GetResource("Program_Export_CancelConfirmTip"), playlistData.Name);
                    viewModel.ConfirmCallback = () =>
                    {
                        cts.Cancel();
                    };
                    dialog.ShowDialog();
                }
            });

            Action<ProgressStatus, int, string> progressChanged = (ProgressStatus taskStatus, int progress, string errorMsg) =>
            {
                progressWindow.Dispatcher.Invoke(new Action(() =>
                {
                    // A failure shows an error but does not close the window. The completion
                    // callback closes it.
                    if (taskStatus == ProgressStatus.Failed)
                    {
                        //错误弹出提示
                        if (!string.IsNullOrEmpty(errorMsg))
                        {
                            ResultBox.Instance.ShowResult(errorMsg, ResultType.Error);
                        }
                        else
                        {
                            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Program_Export_Failed"), ResultType.Error);
                        }
                    }
                    else
                    {
                        double overallProgress = ImportExportShared.CalculateOverallProgress(taskStatus, progress);
                        progressWindow.ProgressValue = (int)overallProgress;
                    }
                }));
            };
            //Task
            Brireria.Base.Utils.Helper.TaskAsyncHelper.RunWithParam(
                (param) =>
                {
                    var result = PlayListExportBLL.ExportPlayList(playlistData, DeviceModel!, selectedPath, false, param, cts.Token);
                    return result;
                },
                progressChanged,
                (result) =>
                {
                    progressWindow.Close();
                    TrackingPointManager.Instance.TryTrackProgramManagement(ProgramManagementOperationType.ExportProgram, () =>
                        TrackingPointBuilder.BuildExportProgramProperties(
                            GetTerminalType(),
                            DeviceModel?.Sn ?? "",
                            playlistData.Name,
                            result,
                            result ? "" : "导出失败",
                            DeviceModel?.ModelId.ToString() ?? ""));
                    // Success shows a tip; failure and cancel only record tracking here.
                    if (result)
                    {
                        ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Program_Export_SuccessTip"), ResultType.Success);
                    }
                },
                false,
                DispatcherPriority.Normal,
                cts);

            progressWindow.ShowDialog();
        }

        private string GetLastExportPath()
        {
            // Falls back to the desktop when no folder is stored or the stored folder has since
            // been deleted.
            var lastPath = SharePreference.GetInstance("EvtavoSharePreference.json")
                .GetValue(ConfigKey_LastProgramExportPath);
            if (string.IsNullOrEmpty(lastPath) || !System.IO.Directory.Exists(lastPath))
                lastPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            return lastPath;
        }

        private void SaveLastExportPath(string path)
        {
            SharePreference.GetInstance("EvtavoSharePreference.json")
                .SetValue(ConfigKey_LastProgramExportPath, path);
        }

        /// <summary>
        /// Program uuid the open UDisk dialog was started for. It is set only while the modal
        /// dialog is open and cleared after it closes.
        /// </summary>
        private string? _uDiskPlayUuid;

        /// <summary>
        /// Opens the UDisk dialog prefilled with the device password; the confirm command then runs
        /// the export.
        /// </summary>
        private void UDiskPlay(string uuid, string name)
        {
            _uDiskPlayUuid = uuid;
            var dialog = new UDiskPlayWindow
            {
                WindowTitle = ResourceDictionaryManager.GetResource("Program_UDiskPlay"),
                ConfirmCommand = UDiskPlayConfirmCommand,
                PlayPassword = GetPlayPassword()
            };
            dialog.ShowDialog();
            _uDiskPlayUuid = null;
        }

        private string GetPlayPassword()
        {
            // A missing device or password prefills an empty string, which the confirm command
            // rejects.
            if (DeviceModel == null || DeviceModel.Password == null)
            {
                return string.Empty;
            }
            else
            {
                return DeviceModel.Password;
            }
        }

        public ICommand UDiskPlayConfirmCommand
        {
            get
            {
                // A new command instance is built on every get.
                return new DelegateCommand<object>(async res =>
                {
                    if (res is UDiskPlayWindow window)
                    {
                        bool playmode = window.PlayMode;
                        bool copymode = window.CopyMode;
                        string playpassword = window.PlayPassword;
                        string selectedPath = window.SelectedPath;
                        // An empty password keeps the dialog open with an error, so the user can
                        // enter one.
                        if (string.IsNullOrEmpty(playpassword))
                        {
                            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("UDiskPlay_PleaseInputDevicePwd"), ResultType.Error);
                            return;
                        }
                        window.Close();
                        // Exports the program the window was opened for, or the selected program
                        // when none was given.
                        var exportUuid = _uDiskPlayUuid ?? SelectedProgram?.Uuid;
                        if (string.IsNullOrEmpty(exportUuid))
                            return;
                        await UDiskExportPlayList(exportUuid, selectedPath, playmode, copymode, playpassword);
                    }
                }, (arg) => true);
            }
        }

        /// <summary>
        /// Same as the folder export with the UDisk flag set. After a successful export,
        /// command.json is written into the export folder with the play mode, copy mode and
        /// password. Tracking records play mode ahead of copy mode when both are set.
        /// </summary>
        private async Task UDiskExportPlayList(string uuid, string selectedPath, bool playmode, bool copymode, string password)
        {
            var playlistData = NormalSingleton<PlayListService>.Instance.GetPlayListDataByUuid(uuid);
            if (playlistData == null)
                return;
            //截图
            if (SelectedProgram?.Uuid == uuid && OnScreenShot != null)
            {
                await OnScreenShot();
            }
            //progress
            ProgressWindow progressWindow = new ProgressWindow();
            progressWindow.WindowTitle = ResourceDictionaryManager.GetResource("Program_EditExport");
            progressWindow.StaticText = ResourceDictionaryManager.GetResource("Program_Export_Running");
            progressWindow.IsCancelButtonVisible = true;
            //取消
            CancellationTokenSource cts = new CancellationTokenSource();
            progressWindow.CancelCommand = new RelayCommand(_ =>
            {
                DialogWindow dialog = new DialogWindow(true);
                if (dialog.DataContext is DialogBoxViewModel viewModel)
                {
                    viewModel.SetDialogType(DialogType.Confirm, "");
                    viewModel.Content = string.Format(ResourceDictionaryManager.GetResource("Program_Export_CancelConfirmTip"), playlistData.Name);
                    viewModel.ConfirmCallback = () =>
                    {
                        cts.Cancel();
                    };
                    dialog.ShowDialog();
                }
            });

            Action<ProgressStatus, int, string> progressChanged = (ProgressStatus taskStatus, int progress, string errorMsg) =>
            {
                progressWindow.Dispatcher.Invoke(new Action(() =>
                {
                    if (taskStatus == ProgressStatus.Failed)
                    {
                        //错误弹出提示
                        if (!string.IsNullOrEmpty(errorMsg))
                        {
                            ResultBox.Instance.ShowResult(errorMsg, ResultType.Error);
                        }
                        else
                        {
                            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Program_Export_Failed"), ResultType.Error);
                        }
                    }
                    else
                    {
                        double overallProgress = ImportExportShared.CalculateOverallProgress(taskStatus, progress);
                        progressWindow.ProgressValue = (int)overallProgress;
                    }
                }));
            };
            //Task
            Brireria.Base.Utils.Helper.TaskAsyncHelper.RunWithParam(
                (param) =>
                {
                    var result = PlayListExportBLL.ExportPlayList(playlistData, DeviceModel!, selectedPath, true, param, cts.Token);
                    if (result)
                    {
                        // Runs on the worker, only after a successful export. A cancelled or
                        // failed export writes no command file.
                        PlayListExportBLL.SetUDiskPlayCommandFile(System.IO.Path.Combine(ImportExportShared.GetExportPath(selectedPath, ""), "command.json"), playmode, copymode, password);
                    }
                    return result;
                },
                progressChanged,
                (result) =>
                {
                    progressWindow.Close();
                    var value = playmode ? "即插即播" : (copymode ? "拷贝播放" : "");
                    TrackProgramManagement(ProgramManagementOperationType.UsbPlay, playlistData.Name, result, result ? "" : "U盘播放失败", value);
                    if (result)
                    {
                        ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Program_Export_SuccessTip"), ResultType.Success);
                    }
                },
                false,
                DispatcherPriority.Normal,
                cts);

            progressWindow.ShowDialog();
        }


        /// <summary>
        /// Clicking an item always re-runs SelectionChanged, even for the program already selected.
        /// </summary>
        public ICommand ItemClickCommand => _itemClickCommand ?? (_itemClickCommand = new DelegateCommand<object>(res =>
        {
            if (res is ProgramModel program)
            {
                var oldSelected = SelectedProgram;
                SelectedProgram = program;
                OnProgramSelectedChanged(oldSelected, program);
            }
        }, (arg) => true));
        private ICommand _itemClickCommand;


        /// <summary>
        /// Bulk delete of every IsSelected program. A new command instance is built on every get.
        /// </summary>
        public ICommand DeleteCommand => new DelegateCommand<object>(res =>
        {
            if (PlayLists == null || PlayLists.Count == 0)
            {
                return;
            }
            var removedPrograms = PlayLists?.Where(r => r.IsSelected).ToList();
            if (removedPrograms?.Count == 0)
            {
                return;
            }
            DeletePlayLists();
        }, (arg) => true);
        /// <summary>
        /// When CheckProgramIsNull returns true and the delete succeeds, the program is removed
        /// without confirmation. Otherwise, including when that first delete fails, a confirmation
        /// dialog offers the delete again.
        /// </summary>
        public void DeletePlayList(string uuid, string name)
        {
            if (NormalSingleton<PlayListService>.Instance.CheckProgramIsNull(uuid)
                && NormalSingleton<PlayListService>.Instance.DeletePlayList(uuid))
            {
                TrackProgramManagement(ProgramManagementOperationType.DeleteProgram, name, true);
                PostDeletionProcessingOfPrograms(uuid);
                ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Common_DeleteSuccess"), ResultType.Success);
            }
            else
            {
                DialogWindow dialog = new DialogWindow(true);
                if (dialog.DataContext is DialogBoxViewModel viewModel)
                {
                    viewModel.SetDialogType(DialogType.Delete, "");
                    // The program name is wrapped in double quotes before formatting.
                    viewModel.Content = string.Format(ResourceDictionaryManager.GetResource("Program_DeleteTip1") ?? "", '"' + name + '"');
                    viewModel.ContentTip = ResourceDictionaryManager.GetResource("Program_DeleteTip2");
                    viewModel.TipsVisibility = Visibility.Visible;
                    viewModel.ConfirmCallback = () =>
                    {
                        if (NormalSingleton<PlayListService>.Instance.DeletePlayList(uuid))
                        {
                            TrackProgramManagement(ProgramManagementOperationType.DeleteProgram, name, true);
                            PostDeletionProcessingOfPrograms(uuid);
                            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Common_DeleteSuccess"), ResultType.Success);
                        }
                        else
                        {
                            TrackProgramManagement(ProgramManagementOperationType.DeleteProgram, name, false, "删除节目失败");
                        }
                    };
                    dialog.ShowDialog();
                }
            }
        }

        /// <summary>
        /// True only when uuid belongs to the current IsSelected set. Used to decide whether a
        /// context-menu delete applies to the whole selection.
        /// </summary>
        public bool CheckIsMultiSelected(string uuid)
        {
            if (PlayLists == null || PlayLists.Count == 0)
            {
                return false;
            }
            var programs = PlayLists!.ToList().FindAll(r => r.IsSelected).ToList();
            if (programs == null || programs.Count == 0)
            {
                return false;
            }
            return programs.Exists(r => r.Uuid == uuid);
        }

        /// <summary>
        /// Confirms and deletes every selected program one by one. Failed deletes stay in both
        /// lists and are tracked as failures. Afterwards the selection is moved only if the
        /// selected program is gone, and an empty list clears the editor.
        /// </summary>
        public void DeletePlayLists()
        {
            if (PlayLists == null || PlayLists.Count == 0)
            {
                return;
            }
            var programModels = PlayLists!.ToList().FindAll(r => r.IsSelected).ToList();
            if (programModels == null || programModels.Count == 0)
            {
                return;
            }
            string tip = ResourceDictionaryManager.GetResource("Program_DeleteTip3");
            // A single program gets the named message; several get the generic one.
            if (programModels.Count == 1)
            {
                tip = string.Format(ResourceDictionaryManager.GetResource("Program_DeleteTip1"), programModels[0].Name);
            }
            var uuids = programModels.Select(r => r.Uuid).ToList();
            DialogWindow dialog = new DialogWindow(true);
            if (dialog.DataContext is DialogBoxViewModel viewModel)
            {
                viewModel.SetDialogType(DialogType.Delete, "");
                viewModel.Content = tip;
                viewModel.ContentTip = ResourceDictionaryManager.GetResource("Program_DeleteTip2");
                viewModel.TipsVisibility = Visibility.Visible;
                viewModel.ConfirmCallback = () =>
                {
                    foreach (var uuid in uuids)
                    {
                        string name = programModels.FirstOrDefault(p => p.Uuid == uuid)?.Name ?? "";
                        if (NormalSingleton<PlayListService>.Instance.DeletePlayList(uuid))
                        {
                            TrackProgramManagement(ProgramManagementOperationType.DeleteProgram, name, true);
                            var program = _playLists?.FirstOrDefault(x => x.Uuid == uuid);
                            if (program != null && _playLists != null)
                            {
                                _playLists?.Remove(program);
                            }
                            _allProgramModel.RemoveAll(x => x.Uuid == uuid);
                        }
                        else
                        {
                            TrackProgramManagement(ProgramManagementOperationType.DeleteProgram, name, false, "删除节目失败");
                        }
                    }
                    RaisePropertyChanged(nameof(PlayLists));
                    //处理选中节目在删除之中的处理，和列表传递
                    bool isSelected = SelectedProgram == null || !_allProgramModel.Exists(x => x.Uuid == SelectedProgram?.Uuid);

                    // An empty list clears the selection and the record, so SelectionChanged sends
                    // null to the editor.
                    if (PlayLists?.Count == 0)
                    {
                        var oldProgramModel = SelectedProgram;
                        SelectedProgram = null;
                        ClearLoadRecord();
                        OnProgramSelectedChanged(oldProgramModel, null);
                    }
                    else
                    {
                        RefreshInterfaceDisplay(isSelected);
                    }

                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Common_DeleteSuccess"), ResultType.Success);
                };
                dialog.ShowDialog();
            }
        }


        /// <summary>
        /// Removes one deleted program from both lists. The selection is reset only if the deleted
        /// program was selected or nothing was selected.
        /// </summary>
        private void PostDeletionProcessingOfPrograms(string uuid, bool refresh = true)
        {

            var program = PlayLists?.FirstOrDefault(x => x.Uuid == uuid);
            if (program != null && PlayLists != null)
            {
                PlayLists?.Remove(program);
            }
            _allProgramModel.RemoveAll(x => x.Uuid == uuid);
            if (refresh)
            {
                RefreshInterfaceDisplay(SelectedProgram == null || SelectedProgram.Uuid == uuid);
            }
        }

        public ICommand AddPlayListCommand => _addPlayListCommand ?? (_addPlayListCommand = new DelegateCommand<object>(AddPlayList, (arg) => true));
        private ICommand _addPlayListCommand;

        /// <summary>
        /// The button is disabled for about one second as a click debounce and re-enabled from a
        /// pool thread. A non-bool command parameter makes the new program start in rename mode.
        /// </summary>
        public void AddPlayList(object obj)
        {
            NLogHelper.LogDebug("开始添加节目AddPlayList");
            AddButtonIsEnable = false;
            Task.Run(async () =>
            {
                await Task.Delay(1000);
                AddButtonIsEnable = true;
            });
            if (TryAddPlayListFromDeviceLoad(obj, out _))
            {
                // The new program is at index 0, so the default RefreshInterfaceDisplay selects it
                // and opens it in the editor.
                RefreshInterfaceDisplay();
                NLogHelper.LogDebug("添加节目成功AddPlayList");
            }
        }

        /// <summary>
        /// 添加新节目并插入列表。<paramref name="newUuid"/> 为新节目 Uuid（供首次 LoadPlayListFromDB 选中）。
        /// </summary>
        private bool TryAddPlayListFromDeviceLoad(object obj, out string? newUuid)
        {
            newUuid = null;
            if (ResolveAuthoritativeDeviceModel(nameof(TryAddPlayListFromDeviceLoad)) is not { } device)
            {
                NLogHelper.LogDebug("未选择设备");
                ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Device_RenameFailed"), ResultType.Error);
                return false;
            }

            if (!NormalSingleton<PlayListService>.Instance.CreateDefaultPlayList(device.Width, device.Height, out PlayListData? playListData, out Guid id, IsJT))
            {
                NLogHelper.LogDebug("创建节目列表CreateDefaultPlayList失败");
                TrackProgramManagement(ProgramManagementOperationType.NewProgram, "", false, "创建节目失败", solutionHeight: device.Height, solutionWidth: device.Width, solutionSizeType: "指定终端");
                ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Device_RenameFailed"), ResultType.Error);
                return false;
            }

            playListData!.GroupType = ProgramGroupEnum.Other;//与场景编辑器一致：默认节目归属未使用编组
            var newProgramModel = new ProgramModel(
                playListData.Name,
                playListData.DesktopUpdatetime,
                (int)playListData.Width,
                (int)playListData.Height,
                playListData.Uuid,
                playListData.DesktopCreatetime,
                playListData.OwnFileSize)
            {
                Pages = new ObservableCollection<PageInfo>(),
                Size = playListData.OwnFileSize,
                DesktopUpdatetime = playListData.DesktopUpdatetime,
                RightButtonAction = RightButtonPlayList,
                RenameSaveAction = RenamePlayListModel,
                IsJTProgram = (playListData.ProgramType.IsJtProgram()),
                ImportTask = NormalSingleton<ProgramImportFromDeviceTaskManager>.Instance.FindTask(playListData.Uuid)
            };
            if (playListData is JtPlayListData jtdata)
            {
                newProgramModel.JTProgramId = jtdata.JTProgramId;
            }
            // A bool argument sets rename mode directly; anything else starts in rename mode.
            newProgramModel.IsEdit = obj is bool b ? b : true;
            // Set before RelatedProgram runs. ClearRelatedPrograms only walks PlayLists, and the
            // new item is not in it yet, so its flag survives.
            newProgramModel.IsRelatedPrograms = true;
            newProgramModel.Visibility = Visibility.Visible;
            // Sets the rename baseline, so a failed first rename restores the generated name.
            _renamePlayListName = newProgramModel.Name;
            _renameProgramModel = newProgramModel;

            NLogHelper.LogDebug("添加节目更新关联关系");
            string solutionSizeType = "指定终端";
            TrackingPointManager.Instance.TryTrackProgramManagement(ProgramManagementOperationType.NewProgram, () =>
                TrackingPointBuilder.BuildNewProgramProperties(
                    GetTerminalType(),
                    DeviceModel?.Sn ?? "",
                    playListData.Name,
                    (int)playListData.Height,
                    (int)playListData.Width,
                    solutionSizeType,
                    true,
                    "",
                    DeviceModel?.ModelId.ToString() ?? ""));
            // isTop false: the new item is placed at index 0 by the inserts below rather than by
            // TopSelectedRelatedProgram.
            RelatedProgram(DeviceModel!.Sn, newProgramModel.Uuid, false);

            PlayLists?.Insert(0, newProgramModel);
            _allProgramModel.Insert(0, newProgramModel);
            // Clears the search so a new name that would not match it is still visible.
            ClearSearch();
            IsShowCurrentProgram = true;
            newUuid = newProgramModel.Uuid;
            return true;
        }

        /// <summary>
        /// Marks only this program as selected in both lists, which ends any multi-selection. A
        /// device import task still waiting for this program is removed from the manager first.
        /// </summary>
        private void SelectedProgramModel(Brireria.UI.Program.Models.ProgramModel programModel)
        {
            if (programModel.ImportTask != null && programModel.ImportTask.Status == Brireria.Core.ProgramImport.Model.ProgramImportFromDeviceTaskStatus.Wait)
            {
                //停止下载播放盒节目
                NormalSingleton<ProgramImportFromDeviceTaskManager>.Instance.RemoveTask(programModel.ImportTask);
                programModel.ImportTask = null;
            }
            if (PlayLists != null)
            {
                foreach (var program in PlayLists)
                {
                    program.IsSelected = (program.Uuid == programModel.Uuid);
                }
            }

            foreach (var program in _allProgramModel)
            {
                program.IsSelected = (program.Uuid == programModel.Uuid);
            }
        }

        /// <summary>
        /// 易显节目：工作栏选择设备
        /// </summary>
        /// <param name="model"></param>
        protected void OnTreeItemSelectChanged(TreeItemModel model)
        {
            // Non-device tree items are ignored and leave the current device unchanged.
            if (model is not TreeDeviceItemModel deviceItemModel)
            {
                return;
            }

            _deviceModel = deviceItemModel.DeviceModel;
            PartialUpdateService.Instance.SetDeviceModel(_deviceModel);
            // Visible only when the device configuration's ProgramImport flag is exactly true; a
            // missing config hides the button.
            DeviceImportBtnVisibility = _deviceModel?.SFConfig?.ConfigInfo?.PlayManager?.ProgramImport == true ? Visibility.Visible : Visibility.Collapsed;

            ResolveAuthoritativeDeviceModel(nameof(OnTreeItemSelectChanged));
            var isJTSupport = deviceItemModel.DeviceModel.GetIsSupportProtocolDebugging();
            NLogHelper.LogDebug($"{GetHashCode()} 节目测试：OnTreeItemSelectChanged {_deviceModel?.Sn} device is JT: {isJTSupport}, IsJT: {IsJT}");
            // Computed before the program-type check. A skip also skips the resolution tip refresh
            // inside the load, so it is refreshed separately below.
            bool listSwitchNeedsReload = !ShouldSkipProgramListReloadForCurrentDevice();
            // Loads run only when the device's support and IsJT agree. A supporting device with
            // IsJT off, or the reverse, changes the device but keeps the old list.
            if (isJTSupport && IsJT)
            {
                UpdataPorgramList();
                if (listSwitchNeedsReload)
                    LoadPlayListFromDB();
            }
            if (!isJTSupport && !IsJT)
            {
                if (listSwitchNeedsReload)
                    LoadPlayListFromDB();
            }

            // Reached for a skipped reload, whatever the program-type match.
            if (!listSwitchNeedsReload)
                RefreshResolutionTipForCurrentSelection();
        }

        /// <summary>
        /// 登录之前根据uuid查询
        /// </summary>
        protected List<ProgramModel>? ProgramModelsByDB(List<PlayListData>? playListDatas)
        {
            if (playListDatas == null || playListDatas.Count == 0)
            {
                return new List<ProgramModel>();
            }
            return playListDatas.AsParallel()
                .Select(ConvertToProgramModel)
                .OrderByDescending(x => x.DesktopUpdatetime)
                .ToList();
        }

        /// <summary>
        /// Builds a list item from stored data. If the manager has no task for this program but the
        /// row carries a non-zero import status and an importing Sn, a task record is rebuilt from
        /// the row and registered.
        /// </summary>
        private ProgramModel ConvertToProgramModel(PlayListData playListData)
        {
            //导入导出任务
            var task = NormalSingleton<ProgramImportFromDeviceTaskManager>.Instance.FindTask(playListData.Uuid);
            if (task == null && playListData.ImportTaskStatus != 0 && !string.IsNullOrEmpty(playListData.ImportBySn))
            {
                task = new ProgramImportFromDeviceTask(playListData.ImportBySn!, playListData.Uuid, playListData, playListData.ProgramId,
                    (ProgramImportFromDeviceTaskStatus)playListData.ImportTaskStatus!, (ProgramImportFromDeviceFailCode)playListData.ImportTaskFailCode!);
                // Rows stored with status 1 or 2 are recorded as ImportFailed with TaskInterrupt
                // rather than with their stored state.
                if (playListData.ImportTaskStatus == 1 || playListData.ImportTaskStatus == 2)
                {
                    task.Status = ProgramImportFromDeviceTaskStatus.ImportFailed;
                    task.FailCode = ProgramImportFromDeviceFailCode.TaskInterrupt;
                }
                NormalSingleton<ProgramImportFromDeviceTaskManager>.Instance.AddTaskRecord(task);
            }
            var model = new ProgramModel(
               playListData.Name,
               playListData.DesktopUpdatetime,
               (int)playListData.Width,
               (int)playListData.Height,
               playListData.Uuid,
               playListData.DesktopCreatetime,
               playListData.OwnFileSize)
            {
                Size = playListData.OwnFileSize,
                DesktopUpdatetime = playListData.DesktopUpdatetime,
                RightButtonAction = RightButtonPlayList,
                RenameSaveAction = RenamePlayListModel,
                IsJTProgram = (playListData.ProgramType.IsJtProgram()),
                ImportTask = task
            };

            if (playListData is JtPlayListData jtdata)
            {
                model.JTProgramId = jtdata.JTProgramId;
            }

            model.TotalDuration = playListData.TotalDuration;

            return model;
        }

        /// <summary>
        /// 刷新 节目界面
        /// </summary>
        /// <param name="isSelected"></param>
        protected void RefreshInterfaceDisplay(bool isSelected = true, string? oldSelectedProgramUuid = null)
        {
            var swTotal = Stopwatch.StartNew();
            string snTag = DeviceModel?.Sn ?? "-";
            if (isSelected)
            {
                if (PlayLists?.Count > 0)
                {
                    var oldSelected = SelectedProgram;
                    if (string.IsNullOrWhiteSpace(oldSelectedProgramUuid))
                    {
                        SelectedProgram = PlayLists[0];
                    }
                    else
                    {
                        SelectedProgram = PlayLists.FirstOrDefault(x => x.Uuid == oldSelectedProgramUuid) ?? PlayLists.FirstOrDefault();
                    }
                    NLogHelper.LogInfo(LogModuleType.App,
                        $"[PerfTiming] LocalProgramList RefreshInterfaceDisplay segment=afterResolveSelection elapsedMs={swTotal.ElapsedMilliseconds} sn={snTag} selectedUuid={SelectedProgram?.Uuid ?? "-"}");
                    OnProgramSelectedChanged(oldSelected, SelectedProgram);
                    NLogHelper.LogInfo(LogModuleType.App,
                        $"[PerfTiming] LocalProgramList RefreshInterfaceDisplay segment=afterOnProgramSelectedChanged elapsedMs={swTotal.ElapsedMilliseconds} sn={snTag} selectedUuid={SelectedProgram?.Uuid ?? "-"}");
                }
                else
                {
                    var oldSelected = SelectedProgram;
                    SelectedProgram = null;
                    NLogHelper.LogInfo(LogModuleType.App,
                        $"[PerfTiming] LocalProgramList RefreshInterfaceDisplay segment=afterResolveSelection elapsedMs={swTotal.ElapsedMilliseconds} sn={snTag} selectedUuid=-");
                    OnProgramSelectedChanged(oldSelected, null);
                    NLogHelper.LogInfo(LogModuleType.App,
                        $"[PerfTiming] LocalProgramList RefreshInterfaceDisplay segment=afterOnProgramSelectedChanged elapsedMs={swTotal.ElapsedMilliseconds} sn={snTag} selectedUuid=-");
                }
            }
            IsShowSearchNoneText = !string.IsNullOrWhiteSpace(SearchText) && PlayLists?.Any(x => x.Visibility == Visibility.Visible) != true;
            NLogHelper.LogInfo(LogModuleType.App,
                $"[PerfTiming] LocalProgramList RefreshInterfaceDisplay end elapsedMs={swTotal.ElapsedMilliseconds} sn={snTag} isSelected={isSelected}");
        }
        #region 弹框

        /// <summary>
        /// 场景编辑器数据更改，节目列表“更改时间”改变,编辑器中改变名称属性 时的的回调
        /// </summary>
        public void SceneDataChanged()
        {
            if (SelectedProgram == null) return;
            PlayListData playListData = NormalSingleton<PlayListService>.Instance.GetPlayListDataByUuid(SelectedProgram.Uuid);
            if (playListData != null)
            {
                SelectedProgram.DesktopUpdatetime = playListData.DesktopUpdatetime;
                playListData.UpdateOwnFileSize();
                SelectedProgram.Size = playListData.OwnFileSize;
                SelectedProgram.TotalDuration = Core.Program.Utils.GetTotalDurationByPlayListData(playListData);
            }
        }
        /// <summary>
        /// Shared name dialog sized to the main window. Rename mode accepts the program's current
        /// name; copy mode rejects every name already in _allProgramModel. isPage true only shows
        /// an error.
        /// </summary>
        private void ShowRenameOrCopyWin(bool isRename = true, bool isPage = false, string uuid = "", string programName = "")
        {
            if (isPage)
            {
                ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Device_RenameFailed"), ResultType.Error);
                return;
            }
            GeneralPromptBox box = new GeneralPromptBox
            {
                Owner = Application.Current.MainWindow,
                ResizeMode = ResizeMode.CanResize,
                Width = Application.Current.MainWindow.ActualWidth,
                Height = Application.Current.MainWindow.ActualHeight
            };
            if (box.DataContext is GeneralPromptBoxViewModel viewModel)
            {
                // One result object is reused and overwritten on each validation call.
                var customVerificationResult = new CustomVerificationResult
                {
                    ReminderInformation = ResourceDictionaryManager.GetResource("Program_NameExists")
                };
                if (isRename)
                {
                    viewModel.Title = ResourceDictionaryManager.GetResource("Text_Device_Rename");
                    viewModel.TextBoxText = programName;
                    viewModel.TextBoxCustomVerification = new Func<string, CustomVerificationResult>((res) =>
                    {
                        customVerificationResult.IsVerificationPassed = !ProgramNameIsExist(res, programName);
                        return customVerificationResult;
                    });
                }
                else
                {
                    viewModel.Title = ResourceDictionaryManager.GetResource("Common_Copy_Text");
                    viewModel.SecondTitle = ResourceDictionaryManager.GetResource("DeviceProgram_Name");
                    viewModel.SecondHeadVisibility = true;
                    viewModel.TextBoxText = CreateCopyPlayListDataName(programName);
                    viewModel.TextBoxCustomVerification = new Func<string, CustomVerificationResult>((res) =>
                    {
                        customVerificationResult.IsVerificationPassed = !ProgramNameIsExist(res);
                        return customVerificationResult;
                    });
                }
                viewModel.CallBack = res =>
                {
                    if (res == GeneralPromptBoxResultType.Cofirm)
                        ShowRenameOrCopyWinConfirm(uuid, viewModel.TextBoxText, isRename, isPage);
                };
            }
            box.ShowDialog();
        }

        /// <summary>
        /// Exact, case-sensitive match against the in-memory list, without regard to program type.
        /// Example: name "A" with rename "A" returns false, so keeping the current name is allowed.
        /// </summary>
        private bool ProgramNameIsExist(string name, string rename = "")
        {
            return _allProgramModel.Any(x => x.Name == name) && (name != rename);
        }

        private void ShowRenameOrCopyWinConfirm(string uuid, string newName, bool isRename = true, bool isPage = false)
        {
            if (isPage)
            {
                ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Device_RenameFailed"), ResultType.Error);
                return;
            }
            if (!string.IsNullOrEmpty(uuid))
            {
                bool result = RenameOrCopyPlayListData(uuid, newName, isRename);
                if (result)
                {
                    return;
                }
            }
            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Device_RenameFailed"), ResultType.Error);
        }

        /// <summary>
        /// Re-reads the stored data and assigns the new name before branching. Copy uses it as the
        /// copy's name. The source is looked up in PlayLists, so a program no longer in PlayLists
        /// fails.
        /// </summary>
        private bool RenameOrCopyPlayListData(string uuid, string newName, bool isRename)
        {
            var playlist = PlayLists?.FirstOrDefault(x => x.Uuid == uuid);
            if (playlist != null && !string.IsNullOrEmpty(newName))
            {
                var playListData = NormalSingleton<PlayListService>.Instance.GetPlayListDataByUuid(playlist.Uuid);
                if (playListData != null)
                {
                    playListData.Name = newName;
                    if (isRename)
                    {
                        return RenamePlayListData(playListData, playlist, newName);
                    }
                    else
                    {
                        return CopyPlayListData(playListData, playlist);
                    }
                }
            }
            return false;
        }


        private bool RenamePlayListData(PlayListData playListData, ProgramModel playlist, string newName)
        {
            if (NormalSingleton<PlayListService>.Instance.UpdatePlayList(playListData))
            {
                playlist.Name = newName;
                // After a rename the item is removed from PlayLists, though not from
                // _allProgramModel, when neither its name nor its "W*H" text matches the active
                // search.
                if (!string.IsNullOrWhiteSpace(SearchText) && !playlist.Name.Contains(SearchText, StringComparison.CurrentCultureIgnoreCase))
                {
                    if (!$"{playlist.Width}*{playlist.Height}".Contains(SearchText))
                        PlayLists?.Remove(playlist);
                }
                ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Device_RenameSuccess"), ResultType.Success);
                return true;
            }
            return false;
        }

        /// <summary>
        /// CopyPlayList takes the data by ref, and its Uuid afterwards is used to re-read the copy.
        /// The new item reuses the source's width, height and duration, is related to the device
        /// and inserted first, and then becomes the selection.
        /// </summary>
        private bool CopyPlayListData(PlayListData playListData, ProgramModel playlist)
        {
            if (NormalSingleton<PlayListService>.Instance.CopyPlayList(ref playListData))
            {
                PlayListData copyPlayListData = NormalSingleton<PlayListService>.Instance.GetPlayListDataByUuid(playListData.Uuid);
                if (copyPlayListData != null)
                {
                    TrackProgramManagement(ProgramManagementOperationType.CopyProgram, copyPlayListData.Name, true);
                    var newPlaylist = new ProgramModel(copyPlayListData.Name, copyPlayListData.DesktopUpdatetime, playlist.Width, playlist.Height, copyPlayListData.Uuid,
                        copyPlayListData.DesktopCreatetime, playlist.Size)
                    {
                        TotalDuration = playlist.TotalDuration,
                        Size = copyPlayListData.OwnFileSize,
                        DesktopUpdatetime = copyPlayListData.DesktopUpdatetime,
                        RightButtonAction = RightButtonPlayList,
                        RenameSaveAction = RenamePlayListModel,
                        ImportTask = NormalSingleton<ProgramImportFromDeviceTaskManager>.Instance.FindTask(copyPlayListData.Uuid)
                    };
                    // The JT flag is set only for JtPlayListData, unlike ConvertToProgramModel,
                    // which reads it from ProgramType.
                    if (copyPlayListData is JtPlayListData jtdata)
                    {
                        newPlaylist.IsJTProgram = true;
                        newPlaylist.JTProgramId = jtdata.JTProgramId;
                    }

                    newPlaylist.IsRelatedPrograms = true;
                    NLogHelper.LogInfo("复制节目更新关联关系");
                    RelatedProgram(DeviceModel!.Sn, newPlaylist.Uuid, false);

                    PlayLists?.Insert(0, newPlaylist);
                    _allProgramModel.Insert(0, newPlaylist);
                    //拷贝节目缩略图
                    CopyThumbnail(playlist.Uuid, copyPlayListData.Uuid);
                    ClearSearch();
                    // The copy sits at index 0, so the default RefreshInterfaceDisplay selects it.
                    RefreshInterfaceDisplay();
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Device_RenameSuccess"), ResultType.Success);
                    return true;
                }
            }
            // Reached when the copy or its re-read fails; tracked under the source name.
            TrackProgramManagement(ProgramManagementOperationType.CopyProgram, playlist.Name, false, "复制节目失败");
            return false;
        }
        private void CopyThumbnail(string oldProgramUuid, string newProgramUuid)
        {
            //拷贝节目
            FileHelper.CopyFolder(CommonFolderHelper.GetProgramThumbnailPath(oldProgramUuid), CommonFolderHelper.GetProgramThumbnailPath(newProgramUuid));
        }
        /// <summary>
        /// 不存在同名的节目名称就创建一个名称
        /// </summary>
        /// <param name="name">原名称</param>
        private string CreateCopyPlayListDataName(string name)
        {
            if (PlayLists != null)
            {
                name = name + "_" + ResourceDictionaryManager.GetResource("Program_DuplicateText");
                // 获取节目列表中所属原节目名称，已有的名称最大值
                List<int> intList = new List<int>();
                foreach (ProgramModel model in _allProgramModel)
                {
                    if (int.TryParse(GetSuffixAfterPrefix(model.Name, name), out int n) && n > 0)
                    {
                        intList.Add(n);
                    }
                }
                if (intList.Count > 0)
                {
                    name += (intList.Max() + 1).ToString();
                }
                else
                {
                    name += 1.ToString();
                }
            }
            return name;
        }
        /// <summary>
        /// 是否有原名称的名称
        /// </summary>
        /// <param name="input">字符串</param>
        /// <param name="prefix">字符串内容</param>
        /// <returns>是否有指定名称，有的话返回指定名称后的内容，没有的话返回空</returns>
        public static string GetSuffixAfterPrefix(string input, string prefix)
        {
            // 构建正则表达式，匹配前缀后的所有内容
            string pattern = "^" + Regex.Escape(prefix) + "(.*)";
            // The prefix is escaped, so it matches literally. A one-second timeout bounds the
            // match; a timeout or any other exception is logged and yields an empty string.
            try
            {
                Match match = Regex.Match(input, pattern, RegexOptions.None, TimeSpan.FromSeconds(1));
                // Example: "Show_T12" with prefix "Show_T" returns "12". No match returns empty,
                // which int.TryParse in CreateCopyPlayListDataName rejects.
                if (match.Success && match.Groups.Count > 1)
                {
                    string suffix = match.Groups[1].Value;// 前缀后的内容
                    return suffix;
                }
            }
            catch (Exception ex)
            {
                NLogHelper.LogError("GetSuffixAfterPrefix Exception", ex);
            }

            return string.Empty;
        }
        #endregion

        private void ClearSearch()
        {
            // Triggers a refilter only if the text was not already empty.
            SearchText = string.Empty;
        }

        /// <summary>
        /// Hook for derived classes, called before the list reload when a supporting device is
        /// selected with IsJT on.
        /// </summary>
        public virtual void UpdataPorgramList() { }

        public virtual void OnLoaded(TreeDeviceItemModel deviceItemModel)
        {
            // Entry point when the view appears; the tree item passed in sets the device and may
            // trigger a reload.
            OnTreeItemSelectChanged(deviceItemModel);
        }
        public virtual void OnUnLoad()
        {
            // Pairs with EnsurePlayListRefreshSubscription, which derived classes call.
            RemovePlayListRefreshSubscription();
        }

        public void ClearRelatedPrograms()
        {
            // Clears flags in PlayLists only; items that exist solely in _allProgramModel keep
            // theirs.
            PlayLists?.Where(x => x.IsRelatedPrograms).ToList().ForEach(x => { x.IsRelatedPrograms = false; });
        }

        /// <summary>
        /// 将选中的关联节目置顶并移动到最顶部
        /// </summary>
        /// <param name="related"></param>
        public void TopSelectedRelatedProgram(ProgramModel related)
        {
            NLogHelper.LogInfo("置顶移动关联节目" + related.Uuid);
            // Runs through TaskAsyncHelper.ToUiDispatcher. It moves the item within PlayLists
            // only, and sets SelectedProgram and the IsSelected flags without running
            // SelectionChanged, so the editor is not reloaded here.
            TaskAsyncHelper.ToUiDispatcher(() =>
            {
                related.IsRelatedPrograms = true;
                PlayLists?.Move(PlayLists.IndexOf(related), 0);
                SelectedProgram = related;
                SelectedProgramModel(related);
            });
        }

        /// <summary>
        /// （在已成功加载创建出匹配的节目列表UI）关联uuid到节目列表并置顶节目
        /// </summary>
        /// <param name="sn"></param>
        /// <param name="uuid"></param>
        /// <param name="isTop"></param>
        public void RelatedProgram(string sn, string uuid, bool isTop = true)
        {
            // Clears every related flag, optionally moves uuid to the top and selects it, and
            // always stores the device relation. LoadPlayListFromDB reads this relation to pin
            // that program the next time the device loads.
            NLogHelper.LogDebug($"关联节目sn={sn},uuid={uuid},isTop={isTop}");
            ClearRelatedPrograms();
            if (isTop)
            {
                var related = PlayLists?.FirstOrDefault(x => x.Uuid == uuid);
                // When uuid is not in PlayLists, nothing moves, but the relation is still stored
                // below.
                if (related != null)
                {
                    TopSelectedRelatedProgram(related);
                }
            }
            NormalSingleton<PlayListService>.Instance.UpdateDeviceRelatedProgram(sn, uuid, 0);
        }
    }
}
