/*
 * Keeps a bindable list of pages in step with a playlist's scene items and runs add, copy, delete,
 * select and reorder for those pages. The host supplies the playlist, the device and all
 * notifications through the Func and Action properties, and the stored data changes only through
 * PlayListService. After a change is stored, the list is rebuilt or edited in place, serial
 * numbers are made 1-based again, CanAddPage and PageCount are raised, and the host callbacks run.
 * SelectedPage and _isInternalSetting decide whether a selection change raises OnPageSelected.
 * Add, copy and delete run under _pageLock.
 */
using brireria.Core.Device.Model.Device;
using Brireria.Base;
using Brireria.Base.Uitls.Models;
using Brireria.Base.Utils.Helper;
using Brireria.Core.Program.Model.Data;
using Brireria.UI.Common;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.ViewModel;
using Brireria.UI.Device.ViewModel;
using Brireria.UI.Program.Models;
using Microsoft.Practices.Composite.Presentation.Commands;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Brireria.UI.Common.Component;
using System.Collections.ObjectModel;
using Config;
using Brireria.UI.Common.View;
using Brireria.Base.Utils.Models;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using Brireria.Base.Log;
using BLL.Program;

namespace Brireria.UI.Program.ViewModel.BottomTab
{
    /// <summary>
    /// 微容器设置控件的ViewModel
    /// </summary>
    public class WidContainerSettingControlViewModel : ViewModelBase
    {
        #region 私有字段

        /// <summary>
        /// 页面集合
        /// </summary>
        private ObservableCollection<PageInfo> _currentPages;

        /// <summary>
        /// 选中的页面
        /// </summary>
        private PageInfo _selectedPage;

        /// <summary>
        /// 防止循环设置的标志
        /// </summary>
        private bool _isInternalSetting = false;

        /// <summary>
        /// 是否可以添加新页面
        /// </summary>
        private bool _canAddPage;

        /// <summary>
        /// 添加页面命令
        /// </summary>
        private ICommand? _addPageCommand;

        /// <summary>
        /// 复制页面
        /// </summary>
        private ICommand? _copyPageCommand;

        /// <summary>
        /// 删除页面命令
        /// </summary>
        private ICommand? _deletePageCommand;

        /// <summary>
        /// 用于防止并发添加的锁对象
        /// </summary>
        private readonly object _pageLock = new object();

        /// <summary>
        /// 标记是否正在添加页面
        /// </summary>
        private bool _isAddingPage = false;

        #endregion

        #region 构造函数

        /// <summary>
        /// 构造函数
        /// </summary>
        public WidContainerSettingControlViewModel()
        {
            // Subscribing here sends every DataChanged event from the drop handler to
            // PageDropHandler_DataChanged, which copies the current order of CurrentPages back
            // into the playlist's SceneItems.
            PageDropHandler = new DropHandler<PageInfo>();
            PageDropHandler.DataChanged += PageDropHandler_DataChanged;
        }

        #endregion

        #region 属性

        /// <summary>
        /// 获取当前播放列表模型的回调函数
        /// </summary>
        public Func<PlayListData> GetPlayListModelAction { get; set; }

        /// <summary>
        /// 页面改变时的回调函数
        /// </summary>
        public Action<PageInfo> OnPageChangedAction { get; set; }

        /// <summary>
        /// 页面添加时的回调函数
        /// </summary>
        public Action<Guid, int> OnPageAddedAction { get; set; }

        /// <summary>
        /// 页面删除时的回调函数
        /// </summary>
        public Action<Guid> OnPageDeletedAction { get; set; }

        /// <summary>
        /// 页面复制时的回调函数
        /// </summary>
        public Action<Guid> OnPageCopiedAction { get; set; }

        /// <summary>
        /// 页面排序改变时的回调函数
        /// </summary>
        public Action OnPageOrderChangedAction { get; set; }

        /// <summary>
        /// 播放列表模型更新时的回调函数
        /// </summary>
        public Action<PlayListData> OnPlayListModelUpdatedAction { get; set; }

        /// <summary>
        /// 更新设备关联节目的回调函数
        /// </summary>
        public Action<string, string> UpdateDeviceRelatedProgramsAction { get; set; }

        /// <summary>
        /// 获取设备模型的回调函数
        /// </summary>
        public Func<DeviceModel> GetDeviceModelAction { get; set; }

        /// <summary>
        /// 页面选中、时长修改、时长应用到全部页面、重命名、请求保存时的回调（编辑页设置）
        /// </summary>
        public Action<PageInfo> OnPageSelected { get; set; }

        public Action<Guid, int> OnPageDurationUpdated { get; set; }

        public Action<Guid> OnPageApplyToAll { get; set; }

        public Action<Guid> OnPageRenamed { get; set; }

        public Action OnSaveRequested { get; set; }

        /// <summary>
        /// 拖拽处理器
        /// </summary>
        public DropHandler<PageInfo> PageDropHandler { get; set; }

        /// <summary>
        /// 当前页面集合
        /// </summary>
        public ObservableCollection<PageInfo> CurrentPages
        {
            get { return _currentPages; }
            // UpdatePages replaces the whole collection here instead of clearing it, so views
            // bound to CurrentPages get one change notification for the new list.
            set { SetProperty(ref _currentPages, value); }
        }

        /// <summary>
        /// 选中的页面
        /// </summary>
        public PageInfo SelectedPage
        {
            get { return _selectedPage; }
            set
            {
                // The body runs only when SetProperty reports a change, so assigning the page that
                // is already selected syncs no flags and calls no callback.
                if (SetProperty(ref _selectedPage, value))
                {
                    // 防止循环设置
                    if (!_isInternalSetting && CurrentPages != null)
                    {
                        // While _isInternalSetting is set, SetSelectedPage has already set the
                        // flags by uuid, so they are not synced again here.
                        foreach (var item in CurrentPages)
                        {
                            // Assigning null clears IsSelected on every page.
                            item.IsSelected = (item == value);
                        }
                    }

                    // 只有在非内部设置时才触发回调
                    if (!_isInternalSetting)
                    {
                        // The handler can receive null, for example when UpdatePages clears the
                        // selection for an empty playlist.
                        OnPageSelected?.Invoke(value);
                    }
                }
            }
        }

        /// <summary>
        /// 页面数量
        /// </summary>
        public int PageCount => CurrentPages?.Count ?? 0;

        /// <summary>
        /// 是否可以添加新页面
        /// </summary>
        public bool CanAddPage
        {
            get { return _canAddPage; }
            set { SetProperty(ref _canAddPage, value); }
        }

        #endregion

        #region 命令

        /// <summary>
        /// 添加页面命令
        /// </summary>
        public ICommand AddPageCommand => _addPageCommand ??= new DelegateCommand<object>(
            (obj) => AddPage(),
            (arg) => true);

        /// <summary>
        /// 复制页面命令
        /// </summary>
        public ICommand CopyPageCommand => _copyPageCommand ??= new DelegateCommand<Guid>(
              (uuid) => CopyPage(uuid),
              (arg) => true);

        /// <summary>
        /// 删除页面命令
        /// </summary>
        public ICommand DeletePageCommand => _deletePageCommand ??= new DelegateCommand<Guid>(
            (uuid) => DeletePage(uuid),
            (arg) => CurrentPages != null && CurrentPages.Count > 1);

        #endregion

        #region 公共方法

        /// <summary>
        /// 更新页面数据
        /// </summary>
        public void UpdatePages(PlayListData playListModel)
        {
            // A null playlist, a null scene list or an empty scene list all produce an empty page
            // list with adding disabled.
            if (playListModel?.SceneItems == null || playListModel.SceneItems.Count == 0)
            {
                CurrentPages = new ObservableCollection<PageInfo>();
                CanAddPage = false;
                // This assignment is not internal, so if a page was selected, OnPageSelected is
                // raised with null.
                SelectedPage = null;
                // PageCount is computed and has no setter, so its change must be raised by hand
                // after CurrentPages is replaced.
                RaisePropertyChanged(nameof(PageCount));
                RaisePropertyChanged(nameof(CanAddPage));
                // Asks WPF to re-query command states, so DeletePageCommand sees the new count.
                // Its CanExecute needs more than one page.
                CommandManager.InvalidateRequerySuggested();
                return;
            }

            // Null scenes and scenes without a Page are skipped, so a SerialNumber is a position
            // among the kept scenes, not an index into SceneItems.
            var scenes = playListModel.SceneItems
                .Where(item => item != null && item.Page != null)
                .ToList();

            var pages = new ObservableCollection<PageInfo>();
            int index = 1;
            foreach (var scene in scenes)
            {
                // This writes to the scene object itself. A scene with an empty thumbnail gets its
                // own Uuid as the thumbnail name, and that name is used to build the path.
                if (string.IsNullOrWhiteSpace(scene.Thumbnail))
                {
                    scene.Thumbnail = scene.Uuid.ToString();
                }
                // SerialNumber starts at 1. Three kept scenes become pages numbered 1, 2 and 3.
                pages.Add(new PageInfo(scene.Page.Name, index, scene.Uuid, CommonFolderHelper.GetThumbnailPath(scene.Thumbnail, playListModel.Uuid)));
                index++;
            }

            // SelectedPage is left as it is. Callers that need the selection to point into the new
            // collection assign it afterwards, as AddPage and the copy confirmation do.
            CurrentPages = pages;
            // With 99 pages adding stays enabled. With 100 it is disabled.
            CanAddPage = CurrentPages.Count < 100;
            RaisePropertyChanged(nameof(PageCount));
            RaisePropertyChanged(nameof(CanAddPage));
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// 设置选中的页面
        /// </summary>
        public void SetSelectedPage(Guid pageUuid)
        {
            // The flag has to be set before SelectedPage is assigned. The finally block clears it
            // even if a handler throws, so later user selections still raise OnPageSelected.
            _isInternalSetting = true;
            try
            {
                // The flags are set by uuid here because the SelectedPage setter skips its own
                // sync while _isInternalSetting is true.
                if (CurrentPages != null)
                {
                    foreach (var pageInfo in CurrentPages)
                    {
                        pageInfo.IsSelected = (pageInfo.Uuid == pageUuid);
                    }
                }

                // An unknown uuid gives null, so the selection is cleared without raising
                // OnPageSelected.
                SelectedPage = CurrentPages?.FirstOrDefault(p => p.Uuid == pageUuid);
            }
            finally
            {
                _isInternalSetting = false;
            }
        }

        /// <summary>
        /// 更新页面名称
        /// </summary>
        public void UpdatePageName(Guid pageUuid, string newName)
        {
            // Only the local PageInfo is renamed. Nothing is stored through the service here.
            var pageInfo = CurrentPages?.FirstOrDefault(p => p.Uuid == pageUuid);
            if (pageInfo != null)
            {
                pageInfo.Name = newName;
                // Raised even when the renamed page is not the selected one, so bindings on
                // SelectedPage read its name again.
                RaisePropertyChanged(nameof(SelectedPage));
            }
        }

        /// <summary>
        /// 添加新页面
        /// </summary>
        public void AddPage()
        {
            // 并发保护：防止重复添加
            if (_isAddingPage)
            {
                // This fast exit skips the lock when an add is already under way.
                return;
            }

            // Monitor locks are reentrant on the same thread, so the _isAddingPage flag is what
            // turns away a nested AddPage started by a callback during this add.
            lock (_pageLock)
            {
                if (_isAddingPage)
                {
                    return;
                }

                // If there is no playlist, the add stops and a failure message is shown.
                var playListModel = GetPlayListModelAction?.Invoke();
                if (playListModel == null)
                {
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Device_RenameFailed"), ResultType.Unsuccessful);
                    return;
                }

                // 最后一次检查最大页数
                var tempPlayListModel = NormalSingleton<global::BLL.Program.PlayListService>.Instance.GetPlayListDataByUuid(playListModel.Uuid);
                // The count is read from stored data, not from CurrentPages. At 100 or more
                // scenes, or when the playlist cannot be loaded, the add stops without a message.
                if (tempPlayListModel == null || tempPlayListModel.SceneItems.Count >= 100)
                {
                    return;
                }

                // The flag is set only after the early exits, and the finally block clears it, so
                // a failed add does not block later adds.
                _isAddingPage = true;

                try
                {
                    Guid pageUuid = Guid.Empty;
                    var pageOrder = 0;
                    // The name is built before the add, from the stored scene names.
                    string pageName = CreatePageName(playListModel);

                    // On success the service fills pageUuid and pageOrder, and the rest of this
                    // block uses them.
                    if (NormalSingleton<global::BLL.Program.PlayListService>.Instance.AddNewPage(pageName, playListModel.Uuid, ref pageUuid, ref pageOrder))
                    {
                        // The playlist is read again so the new page arrives with its stored name,
                        // thumbnail and position.
                        var updatedPlayListModel = NormalSingleton<global::BLL.Program.PlayListService>.Instance.GetPlayListDataByUuid(playListModel.Uuid);
                        if (updatedPlayListModel != null)
                        {
                            // 第一处：先通知其他组件更新播放列表
                            OnPlayListModelUpdatedAction?.Invoke(updatedPlayListModel);

                            // 第二处：重新创建页面集合（重要！）
                            UpdatePages(updatedPlayListModel);

                            // 第三处：重新查找并选中新页面
                            var newPageInfo = CurrentPages?.FirstOrDefault(p => p.Uuid == pageUuid);
                            if (newPageInfo != null)
                            {
                                // A public assignment, so OnPageSelected fires for the new page
                                // before OnPageAddedAction.
                                SelectedPage = newPageInfo;
                                OnPageAddedAction?.Invoke(pageUuid, pageOrder);
                            }
                        }
                        else
                        {
                            // 备用方案(如果查询失败)：手动添加
                            if (CurrentPages != null)
                            {
                                // This path is used only when reloading fails. The page is
                                // appended with a thumbnail named after its uuid plus ".jpg". Its
                                // serial number from pageOrder + 1 is replaced by the renumbering
                                // below.
                                var newPageInfo = new PageInfo(pageName, pageOrder + 1, pageUuid, CommonFolderHelper.GetThumbnailPath(pageUuid + ".jpg", playListModel.Uuid));
                                CurrentPages.Add(newPageInfo);

                                // The list is renumbered by position. Appending to pages 1 to 3
                                // gives the new page number 4.
                                for (int i = 0; i < CurrentPages.Count; i++)
                                {
                                    CurrentPages[i].SerialNumber = i + 1;
                                }

                                CanAddPage = CurrentPages.Count < 100;
                                RaisePropertyChanged(nameof(PageCount));
                                RaisePropertyChanged(nameof(CanAddPage));
                                CommandManager.InvalidateRequerySuggested();

                                SelectedPage = newPageInfo;
                                OnPageAddedAction?.Invoke(pageUuid, pageOrder);
                            }
                        }

                        // 添加页面后，更新相关节目时长
                        if (UpdateDeviceRelatedProgramsAction != null && GetDeviceModelAction != null)
                        {
                            // The device relation is refreshed after any successful add, whether
                            // or not the reload worked.
                            var device = GetDeviceModelAction.Invoke();
                            if (device != null)
                            {
                                NLogHelper.LogDebug("添加页面更新关联关系");
                                UpdateDeviceRelatedProgramsAction.Invoke(device.Sn, playListModel.Uuid);
                            }
                        }
                    }
                    else
                    {
                        // The service reported that the add did not succeed.
                        ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Device_RenameFailed"), ResultType.Unsuccessful);
                    }
                }
                finally
                {
                    _isAddingPage = false;
                }
            }
        }

        /// <summary>
        /// 复制页面
        /// </summary>
        public void CopyPage(Guid pageUuid)
        {
            // 并发保护
            lock (_pageLock)
            {
                // The playlist is checked before the dialog opens. The lock is held while the
                // method runs, and that includes the modal dialog.
                var playListModel = GetPlayListModelAction?.Invoke();
                if (playListModel == null)
                {
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Device_RenameFailed"), ResultType.Unsuccessful);
                    return;
                }

                // 出现弹窗
                ShowRenameOrCopyWin(false, true, pageUuid.ToString());
            }
        }

        /// <summary>
        /// 删除页面
        /// </summary>
        public void DeletePage(Guid pageUuid)
        {
            // 并发保护：防止重复删除
            lock (_pageLock)
            {
                // Delete checks, in this order, the playlist, that the page is in the list, that
                // more than one page remains, and whether the page is empty.
                var playListModel = GetPlayListModelAction?.Invoke();
                if (playListModel == null)
                {
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Common_DeleteFailed"), ResultType.Unsuccessful);
                    return;
                }

                var pageToDelete = CurrentPages?.FirstOrDefault(x => x.Uuid == pageUuid);
                if (pageToDelete == null)
                {
                    // The uuid is not in CurrentPages, so nothing is deleted.
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Common_DeleteFailed"), ResultType.Unsuccessful);
                    return;
                }

                // 检查是否只有一个页面
                if (CurrentPages != null && CurrentPages.Count <= 1)
                {
                    // This guard keeps at least one page, matching the CanExecute of
                    // DeletePageCommand.
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("PublishCheck_Tips_PageOnlyOne_CannotDelete"), ResultType.Unsuccessful);
                    return;
                }

                // 检查页面是否包含节目
                var deletePageIsNull = NormalSingleton<global::BLL.Program.PlayListService>.Instance.CheckProgramPageIsNull(pageUuid, playListModel.Uuid);
                // A page with no content is deleted at once, without asking for confirmation.
                if (deletePageIsNull)
                {
                    DeletePageInternal(pageUuid);
                    return;
                }

                // 显示确认删除对话框
                var dialogBox = new DialogWindow(true);
                // If the dialog's DataContext is not a DialogBoxViewModel, no dialog is shown and
                // nothing is deleted.
                if (dialogBox.DataContext is DialogBoxViewModel viewModel)
                {
                    viewModel.SetDialogType(DialogType.Warning, "");
                    // The page name goes into the template in double quotes. A missing template
                    // resource is treated as an empty format string.
                    viewModel.Content = string.Format(ResourceDictionaryManager.GetResource("Page_DeleteTip1") ?? "", $"\"{pageToDelete.Name}\"");
                    viewModel.ContentTip = ResourceDictionaryManager.GetResource("Program_DeleteTip2");
                    viewModel.TipsVisibility = System.Windows.Visibility.Visible;
                    // The deletion runs only through the confirm callback. Closing the dialog any
                    // other way leaves the page in place.
                    viewModel.ConfirmCallback = () => DeletePageInternal(pageUuid);
                    dialogBox.ShowDialog();
                }
            }
        }

        /// <summary>
        /// 删除页面
        /// </summary>
        private void DeletePageInternal(Guid pageUuid)
        {
            // The playlist is fetched again because this method can run from the dialog callback
            // as well as directly.
            var playListModel = GetPlayListModelAction?.Invoke();
            if (playListModel == null) return;

            // The stored page is deleted first. The local list changes only if that succeeds.
            if (NormalSingleton<global::BLL.Program.PlayListService>.Instance.DeletePage(pageUuid, playListModel.Uuid))
            {
                var pageToRemove = CurrentPages?.FirstOrDefault(p => p.Uuid == pageUuid);
                if (pageToRemove != null)
                {
                    CurrentPages?.Remove(pageToRemove);

                    // The list is renumbered after removal. Removing page 2 of pages 1 to 4 leaves
                    // 1, 3, 4, which become 1, 2, 3.
                    for (int i = 0; i < (CurrentPages?.Count ?? 0); i++)
                    {
                        CurrentPages[i].SerialNumber = i + 1;
                    }

                    CanAddPage = (CurrentPages?.Count ?? 0) < 100;
                    RaisePropertyChanged(nameof(PageCount));
                    RaisePropertyChanged(nameof(CanAddPage));
                    CommandManager.InvalidateRequerySuggested();
                }

                // 保存当前选中的页面引用
                var currentSelectedPage = SelectedPage;
                // If the deleted page was selected, the first remaining page becomes selected.
                // Otherwise the current selection stays. For example, deleting selected page 3
                // selects page 1, and deleting unselected page 3 while page 2 is selected keeps
                // page 2.
                PageInfo newSelectedPage = null;

                // 如果删除的页面是当前选中的页面
                if (currentSelectedPage != null && currentSelectedPage.Uuid == pageUuid)
                {
                    // 选择第一个可用的页面
                    newSelectedPage = CurrentPages?.FirstOrDefault();
                }
                else
                {
                    // 否则保持原选中状态
                    newSelectedPage = currentSelectedPage;
                }

                // The host is told about the deletion before the new selection is set. The new
                // selection then raises OnPageSelected as a user change, because
                // _isInternalSetting is false.
                OnPageDeletedAction?.Invoke(pageUuid);

                // 删除页面后，更新设备关联节目时长
                if (UpdateDeviceRelatedProgramsAction != null && GetDeviceModelAction != null)
                {
                    // After a successful delete the device relation is refreshed when the host
                    // supplies both callbacks and a device.
                    var device = GetDeviceModelAction.Invoke();
                    if (device != null)
                    {
                        NLogHelper.LogDebug("删除页面更新关联关系");
                        UpdateDeviceRelatedProgramsAction.Invoke(device.Sn, playListModel.Uuid);
                    }
                }

                // 只在选中对象真正改变时才触发PropertyChanged（优化性能）
                if (SelectedPage != newSelectedPage)
                {
                    // This assignment is public, so OnPageSelected fires for the replacement page
                    // after OnPageDeletedAction.
                    SelectedPage = newSelectedPage;
                }

                // The success message is shown even if the page was not found in CurrentPages,
                // because the stored delete succeeded.
                ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Common_DeleteSuccess"), ResultType.Successful);
            }
            else
            {
                // The service reported that the delete did not succeed, so the list and selection
                // stay as they were.
                ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Common_DeleteFailed"), ResultType.Unsuccessful);
            }
        }

        /// <summary>
        /// 选择页面
        /// </summary>
        public void SelectPage(PageInfo pageInfo)
        {
            // Null is ignored, so this method cannot clear the selection. Assigning SelectedPage
            // directly can.
            if (pageInfo == null) return;
            SelectedPage = pageInfo;
        }

        #endregion

        #region 私有方法

        /// <summary>
        /// 创建页面名称
        /// </summary>
        private string CreatePageName(PlayListData playListModel)
        {
            // The new name is the localized prefix plus one more than the largest trailing number
            // among the stored page names.
            string prefix = ResourceDictionaryManager.GetResource("Program_Page");
            List<int> nums = new List<int>();

            // Stored scenes are read here, not CurrentPages, so pages that UpdatePages skipped
            // still count.
            var models = NormalSingleton<global::BLL.Program.PlayListService>.Instance.GetPlayListDataByUuid(playListModel.Uuid);
            if (models?.SceneItems != null)
            {
                foreach (var item in models.SceneItems)
                {
                    if (item != null)
                    {
                        if (item.Page?.Name != null)
                        {
                            // Any trailing digits count, whatever the rest of the name is. With
                            // names "P3" and "Intro12", the largest number is 12, so the new name
                            // is the prefix plus "13".
                            if (GetStrLastInt(item.Page.Name, out int defaultValue))
                            {
                                nums.Add(defaultValue);
                            }
                        }
                    }
                }
            }

            if (nums.Count > 0)
            {
                prefix += (nums.Max() + 1).ToString();
            }
            else
            {
                // With no numbered names, or no stored scenes, the name is the prefix plus "1".
                prefix += 1.ToString();
            }
            return prefix;
        }

        /// <summary>
        /// 获取字符串末尾的整数
        /// </summary>
        private static bool GetStrLastInt(string str, out int defaultValue)
        {
            defaultValue = 0;
            if (string.IsNullOrEmpty(str))
            {
                return false;
            }
            try
            {
                // \d+$ matches only the digits at the end of the name. The one-second timeout
                // stops a long match, which throws and is caught below.
                Match match = Regex.Match(str, @"\d+$", RegexOptions.None, TimeSpan.FromSeconds(1));
                if (match.Success)
                {
                    // A digit run too large for int makes int.Parse throw. The exception is logged
                    // and the name is treated as unnumbered.
                    defaultValue = int.Parse(match.Value);
                    return true;
                }
            }
            catch (Exception ex)
            {
                NLogHelper.LogError("GetStrLastInt Exception", ex);
            }
            return false;
        }

        /// <summary>
        /// 显示重命名或复制窗口
        /// </summary>
        private void ShowRenameOrCopyWin(bool isRename, bool isPage, string uuid)
        {
            // For page actions a playlist is required. Without one the dialog does not open.
            if (isPage)
            {
                var model = GetPlayListModelAction?.Invoke();
                if (model == null)
                {
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Device_RenameFailed"), ResultType.Unsuccessful);
                    return;
                }
            }

            // The prompt box is owned by the main window and given the main window's current size.
            GeneralPromptBox generalPromptBox = new GeneralPromptBox
            {
                Owner = Application.Current.MainWindow,
                ResizeMode = ResizeMode.CanResize,
                Width = Application.Current.MainWindow.ActualWidth,
                Height = Application.Current.MainWindow.ActualHeight
            };

            if (generalPromptBox.DataContext is GeneralPromptBoxViewModel viewModel)
            {
                CustomVerificationResult customVerificationResult = new CustomVerificationResult
                {
                    ReminderInformation = ResourceDictionaryManager.GetResource("Program_NameExists")
                };

                // The title, starting text and name check are set here only for a page copy.
                if (!isRename && isPage)
                {
                    // At the page cap the method returns before ShowDialog, so only the message
                    // appears.
                    if (!CanAddPage)
                    {
                        ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("OverMaxPageCount"), ResultType.Unsuccessful);
                        return;
                    }
                    viewModel.Title = ResourceDictionaryManager.GetResource("Common_Copy_Text");
                    viewModel.TextBoxText = CreateCopyPageName(uuid);
                    viewModel.TextBoxCustomVerification = (res) =>
                    {
                        // A name passes only if no page already has exactly that name, compared
                        // case-sensitively. It also fails when CurrentPages is null.
                        customVerificationResult.IsVerificationPassed = CurrentPages != null && !CurrentPages.Any(x => x.Name == res);
                        return customVerificationResult;
                    };
                }

                // TextBoxText is read when the user confirms, so the name as the user edited it is
                // the one used.
                viewModel.CallBack = (res) =>
                {
                    if (res == GeneralPromptBoxResultType.Determine)
                    {
                        ShowRenameOrCopyWinConfirm(uuid, viewModel.TextBoxText, isRename, isPage);
                    }
                };
            }

            generalPromptBox.ShowDialog();
        }

        /// <summary>
        /// 创建复制页面名称
        /// </summary>
        private string CreateCopyPageName(string uuid)
        {
            // Without a playlist, or when the uuid is not a known page, the method falls back to a
            // fresh page name.
            var emProgramUuid = GetPlayListModelAction?.Invoke();
            if (emProgramUuid != null)
            {
                if (Guid.TryParse(uuid, out Guid pageUuid))
                {
                    var pageInfo = CurrentPages?.FirstOrDefault(p => p.Uuid == pageUuid);
                    if (pageInfo != null)
                    {
                        var prefix = pageInfo.Name;
                        if (CurrentPages != null)
                        {
                            // The copy prefix is the source name, an underscore, and the localized
                            // duplicate text. Call it P.
                            prefix += "_" + ResourceDictionaryManager.GetResource("Program_DuplicateText");
                            var nums = new List<int>();

                            foreach (var item in CurrentPages)
                            {
                                // Only names that are exactly P followed by a positive integer
                                // count. The source name itself leaves an empty suffix and does
                                // not parse, and P0 is excluded by num > 0.
                                if (item?.Name != null && int.TryParse(GetSuffixAfterPrefix(item.Name, prefix), out int num) && num > 0)
                                {
                                    nums.Add(num);
                                }
                            }

                            if (nums.Count > 0)
                            {
                                // With existing names P1 and P3, the copy is named P4. With none,
                                // it is named P1.
                                prefix += (nums.Max() + 1).ToString();
                            }
                            else
                            {
                                prefix += 1.ToString();
                            }
                        }
                        return prefix;
                    }
                }
            }
            // Reached when the uuid does not parse, the page is not found, or there is no
            // playlist.
            return CreatePageName(emProgramUuid);
        }

        /// <summary>
        /// 获取前缀后的后缀
        /// </summary>
        private static string GetSuffixAfterPrefix(string input, string prefix)
        {
            // 构造正则表达式：以 prefix 开头，后面跟任意内容 (.*)
            string pattern = @"^" + Regex.Escape(prefix) + "(.*)";

            // Regex.Escape makes the page name match as literal text even if it contains regex
            // characters. The .* stops at the first newline.
            try
            {
                Match match = Regex.Match(input, pattern, RegexOptions.None, TimeSpan.FromSeconds(1));

                if (match.Success && match.Groups.Count > 1)
                {
                    return match.Groups[1].Value; // 返回捕获的部分
                }
            }
            catch (Exception ex)
            {
                NLogHelper.LogError("GetSuffixAfterPrefix Exception", ex);
            }

            // A name that does not start with the prefix gives an empty suffix, which int.TryParse
            // rejects.
            return string.Empty; // 如果没有匹配到
        }

        /// <summary>
        /// 显示重命名或复制窗口确认
        /// </summary>
        private void ShowRenameOrCopyWinConfirm(string uuid, string newName, bool isRename, bool isPage)
        {
            // Only page copies are handled. Any other combination, an unparsable uuid or a failed
            // copy ends at the failure message below.
            if (!string.IsNullOrEmpty(uuid) && isPage)
            {
                if (Guid.TryParse(uuid, out Guid pageUuid))
                {
                    Guid newPageUuid = Guid.Empty;
                    var emProgramUuid = GetPlayListModelAction?.Invoke();
                    // On success the service fills newPageUuid with the uuid of the copy.
                    if (emProgramUuid != null && NormalSingleton<global::BLL.Program.PlayListService>.Instance.CopyPage(pageUuid, newName, emProgramUuid.Uuid, ref newPageUuid))
                    {
                        var updatedPlayListModel = NormalSingleton<global::BLL.Program.PlayListService>.Instance.GetPlayListDataByUuid(emProgramUuid.Uuid);
                        if (updatedPlayListModel != null)
                        {
                            // As in AddPage, the editor gets the program with the copy first.
                            OnPlayListModelUpdatedAction?.Invoke(updatedPlayListModel);

                            // The list is rebuilt from stored data, so the copy appears at the
                            // position the service gave it.
                            UpdatePages(updatedPlayListModel);

                            var newPageInfo = CurrentPages?.FirstOrDefault(p => p.Uuid == newPageUuid);
                            if (newPageInfo != null)
                            {
                                // A public assignment, so OnPageSelected fires before
                                // OnPageCopiedAction.
                                SelectedPage = newPageInfo;
                                OnPageCopiedAction?.Invoke(newPageUuid);
                            }

                            // 复制页面后，更新相关节目时长
                            if (UpdateDeviceRelatedProgramsAction != null && GetDeviceModelAction != null)
                            {
                                var device = GetDeviceModelAction.Invoke();
                                if (device != null)
                                {
                                    NLogHelper.LogDebug("复制页面更新关联关系");
                                    UpdateDeviceRelatedProgramsAction.Invoke(device.Sn, emProgramUuid.Uuid);
                                }
                            }

                            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Device_RenameSuccess"), ResultType.Successful);
                            return;
                        }
                    }
                }
            }
            // Also reached when the copy was stored but reloading the playlist returned null.
            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Device_RenameFailed"), ResultType.Unsuccessful);
        }

        /// <summary>
        /// 拖拽处理器
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PageDropHandler_DataChanged(object sender, EventArgs e)
        {
            // Without a page list or a way to get the playlist, the new order is not applied.
            if (CurrentPages == null || GetPlayListModelAction == null)
            {
                return;
            }

            var playListData = GetPlayListModelAction.Invoke();

            if (playListData == null)
            {
                return;
            }

            // Serial numbers follow the new visual order and start at 1.
            for (int i = 0; i < CurrentPages.Count; i++)
            {
                CurrentPages[i].SerialNumber = i + 1;
            }

            // The snapshot keeps the lookups stable while SceneItems is removed from and inserted
            // into below.
            var scenes = playListData.SceneItems.ToList();

            for (var i = 0; i < CurrentPages.Count; i++)
            {
                var pageInfo = CurrentPages[i];
                // Each matched scene is moved to index i and given OrderNumber i, which starts at
                // 0. For pages [B, A] and scenes [A, B], B moves to 0 and A ends at 1. Scenes
                // without a page drift to the end.
                var scene = scenes.FirstOrDefault(s => s.Uuid == pageInfo.Uuid);
                if (scene != null)
                {
                    scene.OrderNumber = i;
                    playListData.SceneItems.Remove(scene);
                    playListData.SceneItems.Insert(i, scene);
                }
            }

            // The model is only reordered in memory here. Anything further is left to the host
            // through this callback.
            OnPageOrderChangedAction?.Invoke();
        }

        #endregion
    }
}
