/*
 * Handles the playlist editor's toolbar and page actions: renaming a page when its name box loses
 * focus, cancelling or deleting the playlist, re-queuing an import task, opening the task center,
 * and positioning or restacking the selected widget container. Commands are exposed as ICommand
 * properties. Most are built once and cached in backing fields, but LostFocusCommand is rebuilt on
 * every get. The handlers share view-model state: PlayListModel/playListModel,
 * SelectedSceneListItem, ContainerSelected and ImportTask. Changes to page data are followed by
 * SaveData(true), and other views are told about changes through MessageCenter messages such as
 * "PlayListRefresh". Layout actions all go through SetSelectWidgetContainerLayout, passing -1 for
 * any coordinate the action does not set, while stacking actions reorder ZOrder values gathered by
 * GetZOrderList.
 */
using BLL.Program;
using Microsoft.Practices.Composite.Presentation.Commands;
using Brireria.Base.Log;
using Brireria.Base.Uitls;
using Brireria.Base.Utils.Helper;
using Brireria.Core.Program.Model.Data;
using Brireria.Core.ProgramImport;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.View;
using Brireria.UI.Common.ViewModel;
using Brireria.UI.Device.ViewModel;
using Brireria.UI.Program.Models;
using Brireria.UI.Program.ViewModel.BottomTab;
using Brireria.UI.Program.ViewModel.RightProperty.Text;
using Brireria.UI.TaskCenter.ViewModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Brireria.UI.Program.qt;
using Path = System.IO.Path;

namespace Brireria.UI.Program.ViewModel;

public partial class PlayListEditViewModel : UiDeviceSelectedViewModel
{
    /// <summary>
    /// The command parameter is expected to be the page-name TextBox, with the page's PageData in
    /// its Tag. A new DelegateCommand is returned on each access, and its can-execute predicate
    /// returns true.
    /// </summary>
    public ICommand LostFocusCommand
    {
        get
        {
            return new DelegateCommand<object>((param) =>
            {
                NLogHelper.LogInfo(LogModuleType.HMI, "焦点丢失开始页面重命名");
                if (SelectedSceneListItem == null)
                {
                    NLogHelper.LogInfo(LogModuleType.HMI, "页面重命名-SelectedSceneListItem == null");
                    return;
                }
                TextBox textBox = param as TextBox;
                if (textBox != null)
                {
                    string oldName = SelectedSceneListItem.Page.Name;
                    // The rename is skipped with no message when the box text equals the current
                    // name or the Tag is not PageData. This comparison uses the untrimmed text.
                    if (textBox == null || oldName == textBox.Text || !(textBox.Tag is PageData))
                    {
                        NLogHelper.LogDebug(LogModuleType.HMI, $"页面重命名- name={oldName}- {textBox == null}");
                        return;
                    }
                    // Whitespace is trimmed before validation, so an entry of only spaces becomes
                    // empty and is rejected by the next check.
                    var newName = textBox.Text.Trim();
                    NLogHelper.LogInfo(LogModuleType.HMI, "页面重命名- newName=" + newName);
                    if (string.IsNullOrEmpty(newName))
                    {
                        NLogHelper.LogInfo(LogModuleType.HMI, "页面重命名- Common_RenameEmpty");
                        ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Common_RenameEmpty"), ResultType.Failure);
                        // Each rejection calls UpdateTarget, which reloads the bound source value
                        // into the TextBox and discards the text the user typed.
                        textBox.GetBindingExpression(TextBox.TextProperty)?.UpdateTarget();
                        return;
                    }
                    else if (!RegexHelper.IsTryMatch(newName, @"^[\p{L}\p{N}\p{M} ~!@#\$^&\-_+=.]{1,64}$"))
                    {
                        // This branch runs when the trimmed name fails the pattern. The pattern
                        // allows letters, digits, combining marks, space and the symbols
                        // ~!@#$^&-_+=. only, with a length of 1 to 64 characters. For example,
                        // "Page/1" fails because of the slash, and a 65-character name fails on
                        // length.
                        NLogHelper.LogInfo(LogModuleType.HMI, "页面重命名- Common_RenameFailed");
                        ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Common_RenameFailed"), ResultType.Failure);
                        textBox.GetBindingExpression(TextBox.TextProperty)?.UpdateTarget();
                        return;
                    }
                    else if (PlayListService.Instance.CheckPageNameIsExists(PlayListModel?.Uuid.ToString(), newName))
                    {
                        // This branch runs when PlayListService finds the name in this playlist,
                        // which is looked up by its Uuid. A null PlayListModel passes null as the
                        // id.
                        NLogHelper.LogInfo(LogModuleType.HMI, "页面重命名- Program_NameExists");
                        ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Program_NameExists"), ResultType.Failure);
                        textBox.GetBindingExpression(TextBox.TextProperty)?.UpdateTarget();
                        return;
                    }
                    else if (SelectedSceneListItem != null)
                    {
                        NLogHelper.LogDebug(LogModuleType.HMI, "页面重命名- SelectedSceneListItem != null");
                        // The page is renamed in place and saved. Then, if the widget container
                        // settings view model exists, it is given the page's Uuid and new name so
                        // its copy matches.
                        SelectedSceneListItem.Page.Name = newName;
                        SaveData(true);
                        if (WidContainerSettingControlViewModel != null && SelectedSceneListItem!=null)
                        {
                            WidContainerSettingControlViewModel.UpdatePageName(SelectedSceneListItem.Uuid, newName);
                        }
                        NLogHelper.LogDebug(LogModuleType.HMI, "页面重命名- Device_RenameSuccess");
                        ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Device_RenameSuccess"), ResultType.Success);
                    }
                    else
                    {
                        NLogHelper.LogDebug(LogModuleType.HMI, "页面重命名- Device_RenameFailed");
                        ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Device_RenameFailed"), ResultType.Failure);
                    }
                }
            }, p => true);
        }
    }

    public ICommand CancelCommand
    {
        get
        {
            // The command is cached in _CancelCommand, so the same instance is returned on every
            // access. The can-execute predicate returns true, and the commands below follow the
            // same pattern.
            return _CancelCommand ??= new DelegateCommand<object>(OnCancelCommand, p => true);
        }
    }

    public void OnCancelCommand(object obj)
    {
        // The id and name are captured before the dialog opens, so the confirm callback uses these
        // values. Each falls back to an empty string when there is no model.
        var playListId = PlayListModel?.Uuid ?? "";
        var playListName = PlayListModel?.Name ?? "";

        DialogWindow dialog = new DialogWindow(true);
        var viewModel = dialog.DataContext as DialogBoxViewModel;
        if (viewModel != null)
        {
            viewModel.SetDialogType(DialogType.Edit);
            // The resource is used as a format string with the quoted name as argument {0}; a
            // playlist named Demo supplies "\"Demo\"". A missing resource gives an empty format
            // string, so Content is empty.
            viewModel.Content = string.Format(ResourceDictionaryManager.GetResource("Program_CancelTip1") ?? "", "\"" + playListName + "\"");
            viewModel.ContentTip = ResourceDictionaryManager.GetResource("Program_CancelTip2");
            viewModel.TipsVisibility = Visibility.Visible;
            viewModel.ConfirmCallback = () =>
            {
                // Nothing below runs unless the user confirms. Any import task is cancelled before
                // the playlist is deleted.
                if (ImportTask != null)
                {//取消导入任务
                    ProgramImportFromDeviceTaskManager.Instance.CancelTask(ImportTask);
                }
                //删除节目
                var deleteResult = PlayListService.Instance.DeletePlayList(playListId);
                if (deleteResult)
                {
                    // The temp folder removed is TempFolder combined with the playlist name, so it
                    // is keyed by name rather than by Uuid. This cleanup and the messages run only
                    // when DeletePlayList reports success.
                    FileHelper.DeleteDirectory(Path.Combine(Config.CommonFolderHelper.TempFolder, playListName));
                    NLogHelper.LogDebug(LogModuleType.HMI, "节目测试：OnCancelCommand");
                    // The refresh message carries the deleted playlist's id, and a second message,
                    // DeleteLocalMedia, follows it. Both are published at DataBind dispatcher
                    // priority.
                    global::Base.MessageCenter.MessageCenter.Instance.Publish(this, new global::Base.MessageCenter.MessageEventArgs("PlayListRefresh", playListId, true), System.Windows.Threading.DispatcherPriority.DataBind);
                    global::Base.MessageCenter.MessageCenter.Instance.Publish(this, new global::Base.MessageCenter.MessageEventArgs("DeleteLocalMedia"), System.Windows.Threading.DispatcherPriority.DataBind);
                }
            };
            dialog.ShowDialog();
        }
    }

    public ICommand AgainImportCommand
    {
        get
        {
            return _againImportCommand ??= new DelegateCommand<object>(OnAgainImportCommand, p => true);
        }
    }

    /// <summary>
    /// The same task object is restarted rather than replaced. It is removed from the manager,
    /// reset, and then added back, so the manager receives it only after Reset has run. A null
    /// ImportTask is logged and ignored.
    /// </summary>
    public void OnAgainImportCommand(object obj)
    {
        if (ImportTask == null)
        {
            NLogHelper.LogInfo(LogModuleType.HMI, "OnAgainImportCommand ImportTask is null");
            return;
        }
        ProgramImportFromDeviceTaskManager.Instance.RemoveTask(ImportTask);
        ImportTask.Reset();
        ProgramImportFromDeviceTaskManager.Instance.AddTask(ImportTask);
    }

    public ICommand DeleteCommand
    {
        get
        {
            return _deleteCommand ??= new DelegateCommand<object>(OnDeleteCommand, p => true);
        }
    }

    /// <summary>
    /// Follows the same delete path as the cancel confirmation, but with no dialog, no import
    /// cancellation and no DeleteLocalMedia message.
    /// </summary>
    public void OnDeleteCommand(object obj)
    {
        var playListId = PlayListModel?.Uuid ?? "";
        var playListName = playListModel?.Name ?? "";

        var deleteResult = PlayListService.Instance.DeletePlayList(playListId);
        if (deleteResult)
        {
            FileHelper.DeleteDirectory(Path.Combine(Config.CommonFolderHelper.TempFolder, playListName));
            NLogHelper.LogDebug(LogModuleType.HMI, "节目测试：OnDeleteCommand");
            global::Base.MessageCenter.MessageCenter.Instance.Publish(this, new global::Base.MessageCenter.MessageEventArgs("PlayListRefresh", playListId, true), System.Windows.Threading.DispatcherPriority.DataBind);
        }
    }

    public ICommand PublishingTaskCenterClickCommand
    {
        get
        {
            return _publishingTaskCenterClickCommand ??=
                        new DelegateCommand<object>(OnPublishingTaskCenterClickCommand, p => true);
        }
    }

    /// <summary>
    /// Publishes TaskCenterShowMessage with the Publishing tab index.
    /// </summary>
    public void OnPublishingTaskCenterClickCommand(object obj)
    {
        global::Base.MessageCenter.MessageCenter.Instance.Publish(this, new global::Base.MessageCenter.MessageEventArgs("TaskCenterShowMessage", TableItemIndex.Publishing), System.Windows.Threading.DispatcherPriority.DataBind);
    }
    public ICommand PublishErrorTaskCenterClickCommand
    {
        get
        {
            return _publisherrorTaskCenterClickCommand ??=
                        new DelegateCommand<object>(OnPublishErrorTaskCenterClickCommand, p => true);
        }
    }
    /// <summary>
    /// Hides the task error indicator and shows the scene toolbar again before publishing
    /// TaskCenterShowMessage with the Failure tab index.
    /// </summary>
    public void OnPublishErrorTaskCenterClickCommand(object obj)
    {
        IsShowTaskError = false;
        IsShowSenceToolBar = true;
        global::Base.MessageCenter.MessageCenter.Instance.Publish(this, new global::Base.MessageCenter.MessageEventArgs("TaskCenterShowMessage", TableItemIndex.Failure), System.Windows.Threading.DispatcherPriority.DataBind);
    }

    public ICommand ToolbarCommand
    {
        get
        {
            return _toolbarCommand ??= new DelegateCommand<object>(OnToolbar, p => true);
        }
    }

    /// <summary>
    /// The parameter's string form is parsed, so either a string such as "HCenter" or the enum
    /// value itself works. Enum.TryParse also accepts numeric strings, so "999" parses even when no
    /// member has that value and lands in the default branch. Any exception from an action is
    /// logged here and does not leave the command.
    /// </summary>
    private void OnToolbar(object obj)
    {
        if (obj == null || playListModel == null)
        {
            NLogHelper.LogError(LogModuleType.HMI, "ProgramEdit OnToolbar obj or playListModel is null");
            return;
        }

        if (!Enum.TryParse(obj.ToString(), out ProgramEditToolbarType toolbarType))
        {
            NLogHelper.LogError(LogModuleType.HMI, $"ProgramEdit OnToolbar invalid enum value: {obj}");
            return;
        }

        try
        {
            switch (toolbarType)
            {
                case ProgramEditToolbarType.Clear:
                    ClearWidgetContainers();
                    break;

                case ProgramEditToolbarType.Delete:
                    OnDeleteWidgetContainer();
                    break;

                case ProgramEditToolbarType.UpZorder:
                    UpSelectWidgetContainer();
                    break;

                case ProgramEditToolbarType.DownZorder:
                    DownSelectWidgetContainer();
                    break;

                case ProgramEditToolbarType.TopZorder:
                    TopSelectWidgetContainer();
                    break;

                case ProgramEditToolbarType.BottomZorder:
                    BottomSelectWidgetContainer();
                    break;

                case ProgramEditToolbarType.Full:
                    // Full places the container at 0,0 with the playlist's width and height,
                    // truncated to int. It then forwards the new height to the open text property
                    // panel.
                    SetSelectWidgetContainerLayout(0, 0, (int)playListModel.Width, (int)playListModel.Height);
                    OnContainerLayoutHeightPropertyChanged((int)playListModel.Height);
                    break;

                case ProgramEditToolbarType.VFull:
                    // VFull sets only y = 0 and the full height, and also forwards the height.
                    // HFull below sets x and width only, so it does not forward a height.
                    SetSelectWidgetContainerLayout(-1, 0, -1, (int)playListModel.Height);
                    OnContainerLayoutHeightPropertyChanged((int)playListModel.Height);
                    break;

                case ProgramEditToolbarType.HFull:
                    SetSelectWidgetContainerLayout(0, -1, (int)playListModel.Width, -1);
                    break;

                case ProgramEditToolbarType.VTop:
                    SetSelectWidgetContainerLayout(-1, 0, -1, -1);
                    break;

                case ProgramEditToolbarType.VCenter:
                    HandleVerticalCenter();
                    break;

                case ProgramEditToolbarType.VBottom:
                    HandleVerticalBottom();
                    break;

                case ProgramEditToolbarType.HLeft:
                    SetSelectWidgetContainerLayout(0, -1, -1, -1);
                    break;

                case ProgramEditToolbarType.HCenter:
                    HandleHorizontalCenter();
                    break;

                case ProgramEditToolbarType.HRight:
                    HandleHorizontalRight();
                    break;

                // Less, More, OriginalSize and AutoFit parse successfully but perform no action
                // here.
                case ProgramEditToolbarType.Less:
                    break;

                case ProgramEditToolbarType.More:
                    break;

                case ProgramEditToolbarType.OriginalSize:
                    break;

                case ProgramEditToolbarType.AutoFit:
                    break;

                default:
                    NLogHelper.LogError(LogModuleType.HMI, $"ProgramEdit OnToolbar unknown toolbar type: {toolbarType}");
                    break;
            }
        }
        catch (Exception ex)
        {
            NLogHelper.LogError(LogModuleType.HMI, "ProgramEdit OnToolbar exception: " + ex.Message, ex);
        }
    }

    private void OnContainerLayoutHeightPropertyChanged(int height)
    {
        // Only the two text property view models receive the height. Any other DataContext, or a
        // null CurrentControl, is ignored, and TextPropertyBaseViewModel is checked first.
        if (CurrentControl?.DataContext is TextPropertyBaseViewModel textVm)
        {
            textVm.OnContainerLayoutHeightPropertyChanged(height);
        }
        else if (CurrentControl?.DataContext is ColorTextPropertyControlViewModel colorTextVm)
        {
            colorTextVm.OnContainerLayoutHeightPropertyChanged(height);
        }
    }
    private void HandleVerticalCenter()
    {

        // Layout.height is stored as a string. A value that does not parse as an int aborts the
        // alignment with a warning and no change.
        if (ContainerSelected == null || playListModel == null || !int.TryParse(ContainerSelected.Layout.height, out var height))
        {
            NLogHelper.LogWarn(LogModuleType.HMI, "ProgramEdit HandleVerticalCenter ContainerSelected or playListModel is null or Layout.height is invalid");
            return;
        }

        // The canvas half uses double division while height / 2 uses integer division. For
        // example, a 1080 canvas and a 301 container give 540 - 150 = 390. A container taller than
        // the canvas gives a negative y.
        var y = (int)(playListModel.Height / 2d - height / 2);
        SetSelectWidgetContainerLayout(-1, y, -1, -1);
    }

    private void HandleVerticalBottom()
    {
        if (ContainerSelected == null || playListModel == null || !int.TryParse(ContainerSelected.Layout.height, out var height))
        {
            NLogHelper.LogWarn(LogModuleType.HMI, "ProgramEdit HandleVerticalBottom ContainerSelected or playListModel is null or Layout.height is invalid");
            return;
        }

        // The bottom edge is aligned by subtracting the container height from the canvas height;
        // for example, 1080 - 200 = 880.
        var y = (int)(playListModel.Height - height);
        SetSelectWidgetContainerLayout(-1, y, -1, -1);
    }


    private void HandleHorizontalCenter()
    {
        if (ContainerSelected == null || playListModel == null || !int.TryParse(ContainerSelected.Layout.width, out var width))
        {
            NLogHelper.LogWarn(LogModuleType.HMI, "ProgramEdit HandleHorizontalCenter ContainerSelected or playListModel is null or Layout.width is invalid");
            return;
        }

        // Follows the same rounding as vertical centering. For example, a 1920 canvas and a 301
        // container give 960 - 150 = 810.
        var x = (int)(playListModel.Width / 2d - width / 2);
        SetSelectWidgetContainerLayout(x, -1, -1, -1);
    }


    private void HandleHorizontalRight()
    {
        if (ContainerSelected == null || playListModel == null || !int.TryParse(ContainerSelected.Layout.width, out var width))
        {
            NLogHelper.LogWarn(LogModuleType.HMI, "ProgramEdit HandleHorizontalRight ContainerSelected or playListModel is null or Layout.width is invalid");
            return;
        }

        // The right edge is aligned; for example, 1920 - 400 = 1520.
        var x = (int)(playListModel.Width - width);
        SetSelectWidgetContainerLayout(x, -1, -1, -1);
    }

    private void ClearWidgetContainers()
    {
        if (SelectedSceneListItem == null) return;
        // The page is cleared only when confirmed, and nothing happens when no scene item is
        // selected.
        DialogWindow dialog = new DialogWindow(true);
        var viewModel = dialog.DataContext as DialogBoxViewModel;
        if (viewModel != null)
        {
            viewModel.SetDialogType(DialogType.Delete);
            viewModel.Content = ResourceDictionaryManager.GetResource("PlayList_Edit_ClearTip");
            viewModel.ConfirmCallback = () =>
            {
                foreach (var widget in SelectedSceneListItem.Page.WidgetContainers)
                {
                    // Previews are disposed while the containers are still in the collection,
                    // because after Clear their Uuids can no longer be enumerated.
                    PreviewManager.Instance.DisposeWidgetContainerPreview(widget.Uuid.ToString());
                }
                SelectedSceneListItem.Page.WidgetContainers.Clear();
                // Both selection references are reset so nothing points at a removed container.
                // The page is then saved, rechecked, and text editing is hidden.
                SelectedWidgetItem = null;
                ContainerSelected = null;
                SaveData(true);
                ProgramRealTimeCheck();
                HideTextEdit();
            };
            dialog.ShowDialog();
        }
        // ShowDialog blocks until the dialog closes, so ClearIsEnabled is raised afterwards
        // whether or not the user confirmed.
        RaisePropertyChanged("ClearIsEnabled");
    }

    /// <summary>
    /// 将选中的控件指定索引上移，互相交换索引位置
    /// </summary>
    internal void UpSelectWidgetContainer()
    {
        // Stacking needs both a selected page and a selected container; otherwise nothing changes.
        // A larger ZOrder is higher.
        if (SelectedSceneListItem == null || ContainerSelected == null) return;
        //控件排序顺序及所有层级
        List<int> ZorderList = new List<int>();
        GetZOrderList(ZorderList, SelectedSceneListItem);

        //如果已经在顶层 就返回
        if (ZorderList.Max() == ContainerSelected.ZOrder)
        {
            // The selection is already topmost, so nothing is swapped or saved.
            return;
        }

        //调整上个级别的zorder
        int UpWmZorder = ZorderList.Where(x => x > ContainerSelected.ZOrder).Min();
        // The layer above is the smallest ZOrder greater than the selected one, so gaps are
        // skipped. With layers 1, 4 and 7 and the selection at 4, the target is 7, and
        // ExchangeZOrder swaps the two containers' values. If no container has that ZOrder,
        // nothing is saved.
        WidgetContainerData UpWm = SelectedSceneListItem.Page.WidgetContainers.FirstOrDefault(i => i.ZOrder == UpWmZorder);
        if (UpWm != null)
        {
            ExchangeZOrder(UpWm, ContainerSelected, SelectedSceneListItem.Page.WidgetContainers);
            SaveData(true);
        }
    }

    /// <summary>
    /// 将选中的控件指定索引下移，互相交换索引位置
    /// </summary>
    internal void DownSelectWidgetContainer()
    {
        if (SelectedSceneListItem == null || ContainerSelected == null) return;
        //控件排序顺序及所有层级
        List<int> ZorderList = new List<int>();
        GetZOrderList(ZorderList, SelectedSceneListItem);
        //如果已经在底层 就返回
        if (ZorderList.Min() == ContainerSelected.ZOrder)
        {
            return;
        }

        //调整下个级别的zorder
        int DownWmZorder = ZorderList.Where(x => x < ContainerSelected.ZOrder).Max();
        // The layer below is the largest ZOrder smaller than the selected one. With layers 1, 4
        // and 7 and the selection at 4, the target is 1.
        WidgetContainerData DownWm = SelectedSceneListItem.Page.WidgetContainers.FirstOrDefault(i => i.ZOrder == DownWmZorder);
        if (DownWm != null)
        {
            ExchangeZOrder(DownWm, ContainerSelected, SelectedSceneListItem.Page.WidgetContainers);
            SaveData(true);
        }
    }
    /// <summary>
    /// 将选中控件置顶 交换ZOrder
    /// </summary>
    internal void TopSelectWidgetContainer()
    {
        if (SelectedSceneListItem == null || ContainerSelected == null) return;
        //控件排序顺序及所有层级
        List<int> ZorderList = new List<int>();
        GetZOrderList(ZorderList, SelectedSceneListItem);

        //如果已经在顶层 就返回
        //ZOrder规则由小到大就是由底到上
        if (ZorderList.Max() == ContainerSelected.ZOrder)
        {
            return;
        }

        // Every ZOrder above the selection is collected in ascending order, from the nearest layer
        // to the topmost. For example, a selection at 2 among 1, 2, 5 and 8 gives [5, 8].
        // ExchangeZOrderList then receives this list, the selected container and the page's
        // containers.
        List<int> NewLayerList = new List<int>();
        //从小到大排序 
        foreach (int zorder in (from x in ZorderList where (x > ContainerSelected.ZOrder) orderby x ascending select x))
        {
            NewLayerList.Add(zorder);
        }
        ExchangeZOrderList(NewLayerList, ContainerSelected, SelectedSceneListItem.Page.WidgetContainers);

        SaveData(true);
    }

    /// <summary>
    /// 将选中控件置底 交换ZOrder
    /// </summary>
    internal void BottomSelectWidgetContainer()
    {
        if (SelectedSceneListItem == null || ContainerSelected == null) return;
        //控件排序顺序及所有层级
        List<int> ZorderList = new List<int>();
        GetZOrderList(ZorderList, SelectedSceneListItem);

        //如果已经在底层 就返回
        if (ZorderList.Min() == ContainerSelected.ZOrder)
        {
            return;
        }

        //重新计算ZOrder
        List<int> NewLayerList = new List<int>();
        //从大到小排序 
        foreach (int zorder in (from x in ZorderList where (x < ContainerSelected.ZOrder) orderby x descending select x))
        {
            NewLayerList.Add(zorder);
        }
        // The layers below are listed in descending order, nearest first. For example, a selection
        // at 5 among 1, 2, 5 and 8 gives [2, 1]. The page is saved once after ExchangeZOrderList
        // returns.
        ExchangeZOrderList(NewLayerList, ContainerSelected, SelectedSceneListItem.Page.WidgetContainers);

        SaveData(true);
    }
}
