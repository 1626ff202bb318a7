/*
 * Edits the widget containers of the selected scene in a play list: it puts widgets into a new or
 * existing container, deletes containers, and reacts to program-check errors and to drag resizes.
 * Each change to the data model (scene pages, container lists, widget lists) is mirrored onto
 * preview objects that PreviewManager looks up by uuid string. Widget data comes from
 * WidgetDataManager. Most edits end with SaveData and ProgramRealTimeCheck, which reruns
 * ProgramCheckManager's check when a device is selected. The check's errors come back through
 * OnProgramCheckDeleteAction, which removes widgets, a page or containers depending on the error
 * type.
 */
using Microsoft.Practices.Composite.Presentation.Commands;
using System;
using Brireria.Base.Log;
using Brireria.Base.TrackingPoint.Models.Enums;
using Brireria.Base.Utils.Helper;
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models.Enums;
using Brireria.Core.Program.Models.JsonModel;
using Brireria.Core.Program.Models.JsonModel.Office;
using Brireria.Core.Program.Models.JsonModel.RichText;
using Brireria.Core.Program.ProgramCheck;
using Brireria.Core.Program.ProgramCheck.Models;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.View;
using Brireria.UI.Common.ViewModel;
using Brireria.UI.Program.Helper;
using Brireria.UI.Program.qt;
using Brireria.UI.Program.qt.widgets;
using Brireria.UI.Program.ViewModel.RightProperty.Office;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Brireria.Core.Program.Models.JsonModel.ColorfulText;
using Brireria.UI.Program.ViewModel.BottomTab;

namespace Brireria.UI.Program.ViewModel;

public partial class PlayListEditViewModel : UiDeviceSelectedViewModel
{
    #region Widget Management - New Methods

    /// <summary> хЖЕхо╣хМ║хЯЯцЦ░хвЮшПЬхНХ </summary>
    public void OnAddWidgetToArea(AddWidgetResult result)
    {
        // Nothing happens without a result or a selected scene, because the target container is
        // looked up in the selected scene's page.
        if (result == null || _selectedSceneListItem == null)
        {
            return;
        }

        bool bNewContainer = false;
        
        // parentUuid names the target container; when no container in the page has that uuid, a
        // new one is created with it, so the string must parse as a Guid.
        string parentUuid = result.ParentUuid;
        
        var containerData = _selectedSceneListItem.Page.WidgetContainers
            .FirstOrDefault(c => parentUuid == c.Uuid.ToString());

        // шО╖хПЦхо╣хЩищвДшзИчкЧхПг
        var containerArea = PreviewManager.Instance.GetContainerPreview(parentUuid);
        
        if (containerData == null)
        {
            // A new container goes above every existing one: existing ZOrders 0, 2 and 5 give 6,
            // and an empty page gives 0.
            int zOrder = 0;
            int containerNum = _selectedSceneListItem.Page.WidgetContainers.Count;
            if (containerNum != 0)
            {
                zOrder = _selectedSceneListItem.Page.WidgetContainers.Max(x => x.ZOrder) + 1;
            }

            // The container layout is stored as strings built from result.Layout, together with
            // the play list's screen width and height.
            containerData = new WidgetContainerData
            {
                Uuid = new Guid(parentUuid),
                ZOrder = zOrder,
                Layout = new Layout
                {
                    x = result.Layout.X.ToString(),
                    y = result.Layout.Y.ToString(),
                    width = result.Layout.Width.ToString(),
                    height = result.Layout.Height.ToString(),
                    screenHeight = playListModel.Height,
                    screenWidth = playListModel.Width
                }
            };

            // хИЫх╗║шзЖшзЙхЕГч┤ахо╣хЩичЪДщвДшзИ
            containerArea = AddWidgetContainerPreview(containerData, isSelect: true);
            
            // х░ЖцЦ░хо╣хЩиц╖╗хКахИ░цХ░цНоцибхЮЛ
            _selectedSceneListItem.Page.WidgetContainers.Add(containerData);
            // Marks the container as created in this call, which skips the single-line font resize
            // for the widgets placed into it below.
            bNewContainer = true;
        }

        // After the loop this holds the last widget that was added, or null when the last one was
        // rejected; the selection step below depends on it.
        WidgetData lastWidget = null;

        foreach (var widget in result.WidgetList)
        {
            lastWidget = WidgetDataManager.Instance.GetWidgetData(widget.Uuid);

            if (lastWidget == null)
            {
                // A widget uuid that WidgetDataManager does not know ends the whole method here,
                // so the remaining widgets, the renumbering, SaveData and the program check below
                // are not run.
                return;
            }

            NormalizeAspectRatioForJtMedia(lastWidget);
            // The widget takes the container's layout, and the metadata manager is given the same
            // layout.
            lastWidget.Layout = containerData.Layout;
            WidgetDataManager.Instance.UpdateMetaData(lastWidget, containerData.Layout);

            // The check runs before the incoming widget is added, so it only sees widgets already
            // in the container. If one of them is an Excel widget with fixed rows, the incoming
            // widget is deleted, a warning is shown and lastWidget is cleared.
            if (CheckContainerHasExcelFixedRowsWidget(containerData))
            {
                DeleteWidgetById(lastWidget.Uuid.ToString(), containerData, SelectedSceneListItem);

                ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("ExcelFixRowsTips"),
                    ResultType.Warning, 3);
                lastWidget = null;
            }
            else
            {
                AddWidgetPreview(containerArea.GetId(), lastWidget, true, false);

                containerData.Contents.Widgets.Add(lastWidget);

                if (!bNewContainer)
                {
                    UpdateSingleLineWidgetFontSize(lastWidget, containerData);
                }
            }
        }

        // Renumbers the widgets' z-order by list position starting at 1, so three widgets get 1, 2
        // and 3 whatever they held before; both the data and the previews are updated.
        for (int i = 0; i < containerData.Contents.Widgets.Count; i++)
        {
            UpdateWidgetZOrder(containerData.Contents.Widgets[i], i + 1);
        }

        // An accepted last widget becomes the selection along with its container. Otherwise the
        // widget that was selected before, if any, is highlighted again and the container preview
        // is restarted.
        if (lastWidget != null)
        {
            ContainerSelected = containerData;
            SelectedWidgetItem = lastWidget;
        }
        else if (SelectedWidgetItem != null)
        {
            containerArea?.StartPreview();
            PreviewManager.Instance.GetWidgetPreview(SelectedWidgetItem?.Uuid.ToString())
                ?.SetWidgetSelect(true);
        }

        // Pushes each container's stored ZOrder onto its preview so that all container previews
        // match the data after a container has been added.
        for (int i = 0; i < _selectedSceneListItem.Page.WidgetContainers.Count; i++)
        {
            UpdateWidgetContainerZOrder(_selectedSceneListItem.Page.WidgetContainers[i],
                _selectedSceneListItem.Page.WidgetContainers[i].ZOrder);
        }

        SetJtProgramWidgetDuration();

        SaveData(checkCurrentPage: true);

        ProgramRealTimeCheck();

        RaisePropertyChanged(nameof(ClearIsEnabled));
    }

    /// <summary>
    /// Only single-line RICH_TEXT or COLORFUL_TEXT widgets whose metadata has IsAutoFontSize set
    /// are resized. Their font size is 72% of the container's heightNum, truncated and clamped to
    /// 8..512. For example, height 100 gives 72, height 10 gives 7 and is raised to 8, and height
    /// 1000 gives 720 and is capped at 512.
    /// </summary>
    private static void UpdateSingleLineWidgetFontSize(WidgetData lastWidget, WidgetContainerData widgetContainerData)
    {
        if (lastWidget.Type == nameof(MediaTypeEnum.RICH_TEXT) ||
            lastWidget.Type == nameof(MediaTypeEnum.COLORFUL_TEXT))
        {
            if (lastWidget.singleLine)
            {
                var widget =
                    PreviewManager.Instance.GetWidgetPreview(lastWidget?.Uuid.ToString());
                if (lastWidget?.Type == nameof(MediaTypeEnum.RICH_TEXT))
                {
                    var customArgs = lastWidget.GetMetadata<RichTextInfo>(); //customArgs
                    if (customArgs?.IsAutoFontSize == true)
                    {
                        var sourceData = customArgs?.Content;
                        // Only the first text attribute's font is changed, and only a
                        // TextWidgetPreview receives the updated content.
                        if (sourceData?.TextAttributes.FirstOrDefault()?.TextInfo?.Font != null)
                        {
                            customArgs.Content.TextAttributes.FirstOrDefault().TextInfo.Font.Size =
                                Math.Max(8, Math.Min(512, (int)(widgetContainerData.Layout.heightNum * 0.72)));
                            if (widget is TextWidgetPreview textWidgetPreview)
                            {
                                textWidgetPreview.setSource(customArgs.Content);
                            }
                        }
                    }
                }
                else if (lastWidget?.Type == nameof(MediaTypeEnum.COLORFUL_TEXT))
                {
                    var customArgs = lastWidget.GetMetadata<ColorfulTextMediaInfo>(); //customArgs
                    if (customArgs?.IsAutoFontSize == true)
                    {
                        if (customArgs?.ContentInfo?.TextProperty.Font != null)
                        {
                            customArgs.ContentInfo.TextProperty.Font.Size =
                                Math.Max(8, Math.Min(512, (int)(widgetContainerData.Layout.heightNum * 0.72)));

                            // A ColorTextWidgetPreview is given only the new size, not the whole
                            // content.
                            if (widget is ColorTextWidgetPreview colorPreview)
                            {
                                colorPreview.SetFontSize(customArgs.ContentInfo.TextProperty.Font.Size);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sets the stored z-order, then the preview's z-order; a container without a registered
    /// preview is skipped.
    /// </summary>
    private void UpdateWidgetContainerZOrder(WidgetContainerData pageWidgetContainer, int zOrder)
    {
        pageWidgetContainer.ZOrder = zOrder;
        PreviewManager.Instance.GetContainerPreview(pageWidgetContainer.Uuid.ToString())
            ?.SetWidgetZ(zOrder);
    }

    /// <summary>
    /// Same as for containers: the data always gets the value, and the preview only when one is
    /// found by uuid.
    /// </summary>
    private void UpdateWidgetZOrder(WidgetData widget, int zOrder)
    {
        widget.ZOrder = zOrder;
        PreviewManager.Instance.GetWidgetPreview(widget.Uuid.ToString())
            ?.SetWidgetZ(zOrder);
    }

    /// <summary> хИдцЦнхо╣хЩиф╕нцШпхРжхнШхЬихЫ║хоЪшбМцХ░чЪД Excel Widget </summary>
    private bool CheckContainerHasExcelFixedRowsWidget(WidgetContainerData widgetContainerData)
    {
        // A widget whose OfficeData metadata is missing counts as having zero fixed rows, so it
        // does not block the container.
        return widgetContainerData.Contents.Widgets.Any(n => n.Type == nameof(MediaTypeEnum.OfficeControl) &&
            ((n.GetMetadata<OfficeData>()?.FixedRows ?? 0) > 0));
    }

    public void OnDeleteWidgetContainer()
    {
        // Acts only on the selected container; after deletion it reruns the check, refreshes
        // ClearIsEnabled and hides the text editor.
        if (ContainerSelected == null)
        {
            return;
        }

        DeleteWidgetContainerById(ContainerSelected.Uuid.ToString(), SelectedSceneListItem);

        ProgramRealTimeCheck();
        RaisePropertyChanged(nameof(ClearIsEnabled));
        HideTextEdit();
    }

    /// <summary>
    /// Order of steps: table media files are removed first, while the container's widgets are still
    /// reachable, then the container data is removed, then its preview is disposed. Selection
    /// changes only when the scene is the selected one.
    /// </summary>
    private void DeleteWidgetContainerById(string uuid, SceneData sceneData)
    {
        if (string.IsNullOrEmpty(uuid) || sceneData == null)
        {
            return;
        }

        // The uuid is compared as a string against each container's Guid formatted by ToString.
        var widgetContainer = sceneData.Page.WidgetContainers.FirstOrDefault(x => x.Uuid.ToString() == uuid);
        if (widgetContainer == null)
        {
            return;
        }

        DeleteWidgetData(widgetContainer);

        // чз╗щЩд Widget Container цХ░цНо
        sceneData.Page.WidgetContainers.Remove(widgetContainer);

        PreviewManager.Instance.DisposeWidgetContainerPreview(uuid);

        if (sceneData.Uuid == SelectedSceneListItem?.Uuid)
        {
            // Falls back to the last container in the list. If that container has no widgets,
            // SelectedWidgetItem is cleared.
            ContainerSelected = sceneData.Page.WidgetContainers.LastOrDefault();
            if (ContainerSelected != null)
            {
                SelectedWidgetItem = ContainerSelected.Contents.Widgets.FirstOrDefault();
                PreviewManager.Instance.GetContainerPreview(ContainerSelected.Uuid.ToString()).SetWidgetSelect(true);
            }
            else
            {
                SelectedWidgetItem = null;
            }
        }

        // Saves with checkCurrentPage true whether or not the scene is the selected one.
        SaveData(checkCurrentPage: true);
    }

    private void DeleteWidgetData(WidgetContainerData container)
    {
        if (container == null)
        {
            return;
        }

        foreach (var widget in container.Contents.Widgets)
        {
            DeleteTableMedia(widget);
        }
    }

    /// <summary>
    /// A TABLE widget's OriginalDataSource is treated as a file path and deleted from disk. Any
    /// exception is logged at info level and swallowed, so deleting the container continues.
    /// </summary>
    private static void DeleteTableMedia(WidgetData widgetData)
    {
        try
        {
            if (widgetData.Type == nameof(MediaTypeEnum.TABLE) && widgetData?.OriginalDataSource != null)
            {
                File.Delete(widgetData.OriginalDataSource);
            }
        }
        catch (Exception ex)
        {
            NLogHelper.LogInfo(LogModuleType.ProgramModule,
                $"DeleteTableMedia {widgetData.OriginalDataSource} error:{ex.Message}");
        }
    }


    /// <summary>
    /// Looks the scene up across the whole play list rather than only the selected scene, because
    /// program-check errors can point at any page.
    /// </summary>
    private void DeleteAllWidgetContainerById(string sceneUuid, string widgetContainerUuid)
    {
        if (string.IsNullOrEmpty(sceneUuid) || string.IsNullOrEmpty(widgetContainerUuid))
        {
            return;
        }

        SceneData sceneData = PlayListModel?.SceneItems.FirstOrDefault(x => x.Uuid.ToString() == sceneUuid);
        if (sceneData == null || sceneData.Page == null)
        {
            return;
        }

        DeleteWidgetContainerById(widgetContainerUuid, sceneData);
    }

    /// <summary>
    /// A new DelegateCommand is built on every read of the property.
    /// </summary>
    public ICommand GoToTodayCommand => new DelegateCommand<object>(GoToToday);

    #region MVVMшзЖхйЪчнЙшЗ│ЯП╣ 

    /// <summary>
    /// The setter raises the change notification on every assignment, even when the value is
    /// unchanged.
    /// </summary>
    public DateTime DatePickerTime
    {
        set
        {
            _datePickerTime = value;
            RaisePropertyChanged(nameof(DatePickerTime));
        }
        get => _datePickerTime;
    }


    private void GoToToday(Object obj)
    {
        // DateTime.Today is the current local date with a midnight time of day.
        DatePickerTime = DateTime.Today;
    }

    #endregion

    #endregion

    #region Program ViewModel


    /// <summary>
    /// Message-center handler that runs the same check as the direct calls.
    /// </summary>
    private void OnProgramRealTimeCheckAction(object sender, global::Base.MessageCenter.MessageEventArgs e)
    {
        ProgramRealTimeCheck();
    }

    /// <summary>
    /// The widget-enable callback runs even without a device; the program check itself needs a
    /// selected device tree item and checks the whole play list against that device's model.
    /// </summary>
    private void ProgramRealTimeCheck()
    {
        CheckWidgetEnable();
        
        var deviceItem = SelectedTreeItemModel;
        if (deviceItem != null)
        {
            ProgramCheckManager.GetInstance().ProgramCheck(playListModel, deviceItem.DeviceModel);
        }
    }

    private void CheckWidgetEnable()
    {
        // With no selected scene, null is passed to the callback.
        var pageWidgetContainer = _selectedSceneListItem?.Page.WidgetContainers;
        OnWidgetChangedCallback?.Invoke(pageWidgetContainer);
    }

    /// <summary>
    /// Error types fall into four groups: no action (UnSupportHDMI, OfficeAnalysisInProgress,
    /// ScheduleProgramNotExist), widget removal, page removal and container removal. Any type not
    /// listed also does nothing.
    /// </summary>
    public void OnProgramCheckDeleteAction(ErrorContent errorContent)
    {
        var sceneUuid = errorContent.PageErrorData.SceneUuid;
        switch (errorContent.PublishErrorType)
        {
            case PublishErrorType.UnSupportHDMI:
            case PublishErrorType.OfficeAnalysisInProgress:
                break;
            case PublishErrorType.MediaNotExist:
            case PublishErrorType.HtmlAddressIsEmpty:
            case PublishErrorType.StreamMediaAddressIsEmpty:
            case PublishErrorType.RssAddressIsEmpty:
            case PublishErrorType.OfficeAnalysisFailed:
                PublishCheck_DeleteWidget(sceneUuid, errorContent);
                break;
            case PublishErrorType.PageExistEmpty:
                PublishCheck_DeletePage(sceneUuid, errorContent);
                break;
            case PublishErrorType.UnSupportNoEnvironmentMedia:
                PublishCheck_DeleteWidgetContainer(sceneUuid, errorContent);
                break;
            case PublishErrorType.WidgetExistEmpty:
            case PublishErrorType.OverSpec:
                PublishCheck_DeleteWidgetContainer(sceneUuid, errorContent);
                break;
            case PublishErrorType.ScheduleProgramNotExist:
                break;
        }
    }

    /// <summary>
    /// Each error entry names one widget inside one container. All the listed widgets are removed
    /// first, and the check is rerun once at the end.
    /// </summary>
    private void PublishCheck_DeleteWidget(Guid sceneUuid, ErrorContent errorContent)
    {
        foreach (var error in errorContent.ErrorDataLists)
        {
            var containerUuid = error.WidgetContainerUuid;
            var widgetUuid = error.WidgetUuid;

            DeleteAllPlaylistWidgetById(sceneUuid.ToString(), containerUuid.ToString(), widgetUuid.ToString());
        }

        ProgramRealTimeCheck();
    }

    private void PublishCheck_DeletePage(Guid sceneUuid, ErrorContent errorContent)
    {
        // Repeats the caller's routing so that only PageExistEmpty can delete a page.
        if (errorContent.PublishErrorType != PublishErrorType.PageExistEmpty)
        {
            return;
        }

        // Treated as not the current page when no scene is selected.
        var isCurrentPage = SelectedSceneListItem?.Uuid == sceneUuid;
        if (PlayListModel != null)
        {
            if (isCurrentPage && SelectedSceneListItem != null)
            {
                // The last remaining page is never deleted when it is the current page; a warning
                // is shown instead and nothing else runs.
                if (PlayListModel.SceneItems.Count <= 1)
                {
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("PublishCheck_Tips_PageOnlyOne_CannotDelete"),
                        ResultType.Warning, 3);
                    return;
                }
                else
                {
                    DeletePageByUuid(sceneUuid);
                    // Deleting the current page saves with checkCurrentPage false, and deleting
                    // another page saves with true.
                    SaveData(checkCurrentPage: false);
                }
            }
            else
            {
                DeletePageByUuid(sceneUuid);
                SaveData(checkCurrentPage: true);
            }

            // The container-setting view model rebuilds its page list. If its selected page was
            // the deleted one, selection moves to the first remaining page; otherwise the earlier
            // selection is restored by uuid.
            if (WidContainerSettingControlViewModel != null)
            {
                var prevSelectedPageUuid = WidContainerSettingControlViewModel.SelectedPage?.Uuid;
                
                WidContainerSettingControlViewModel.UpdatePages(PlayListModel);
                
                if (prevSelectedPageUuid == sceneUuid ||
                    prevSelectedPageUuid.HasValue && prevSelectedPageUuid == sceneUuid)
                {
                    WidContainerSettingControlViewModel.SelectedPage =
                        WidContainerSettingControlViewModel.CurrentPages?.FirstOrDefault();
                }
                else if (prevSelectedPageUuid.HasValue)
                {
                    WidContainerSettingControlViewModel.SetSelectedPage(prevSelectedPageUuid.Value);
                }
            }

            ProgramRealTimeCheck();
        }
    }

    /// <summary>
    /// An unknown uuid does nothing. A removed page is tracked as DeletePage under its page name,
    /// or an empty name when it has none.
    /// </summary>
    private void DeletePageByUuid(Guid sceneUuid)
    {
        var sceneData = PlayListModel?.SceneItems.FirstOrDefault(x => x.Uuid == sceneUuid);
        if (sceneData != null)
        {
            PlayListModel?.SceneItems.Remove(sceneData);
            TrackMediaEdit(MediaTypeManagerOperationType.DeletePage, sceneData.Page?.Name ?? string.Empty,
                "");
        }
    }

    private void PublishCheck_DeleteWidgetContainer(Guid sceneUuid, ErrorContent errorContent)
    {
        if (errorContent.PublishErrorType != PublishErrorType.UnSupportNoEnvironmentMedia &&
            errorContent.PublishErrorType != PublishErrorType.WidgetExistEmpty &&
            errorContent.PublishErrorType != PublishErrorType.OverSpec)
        {
            return;
        }

        // Each error entry contributes its container uuid. A repeated uuid finds nothing the
        // second time and returns early inside DeleteWidgetContainerById.
        var widgetContainerUuidList = errorContent.ErrorDataLists.Select(x => x.WidgetContainerUuid).ToList();
        foreach (var uuid in widgetContainerUuidList)
        {
            DeleteAllWidgetContainerById(sceneUuid.ToString(), uuid.ToString());
        }

        ProgramRealTimeCheck();
    }

    /// <summary>
    /// The container is matched by result.Id within the selected scene; when none matches, null is
    /// passed on and ignored.
    /// </summary>
    public void OnDragInfoChanged(DragInfoChangedResult result)
    {
        if (result == null || SelectedSceneListItem == null)
        {
            return;
        }

        WidgetContainerData currentContainer = SelectedSceneListItem.Page.WidgetContainers.FirstOrDefault(
            container => container.Uuid.ToString() == result.Id);
        UpdateOfficeLayoutReload(currentContainer, result);
    }

    private void UpdateOfficeLayoutReload(WidgetContainerData currentContainer, DragInfoChangedResult result)
    {
        // Only a finished drag, one with Released set, triggers any work.
        if (currentContainer == null || result.Released == null)
        {
            return;
        }

        foreach (var widget in currentContainer.Contents.Widgets)
        {
            if (widget.Type != nameof(MediaTypeEnum.OfficeControl))
            {
                continue;
            }

            // The screen size falls back to 0 when no play list is loaded.
            widget.Layout.screenWidth = PlayListModel?.Width ?? 0;
            widget.Layout.screenHeight = PlayListModel?.Height ?? 0;

            // A release whose width and height equal OldLayout's is treated as a move without a
            // resize. The widget's layout is left unchanged and nothing is reloaded, so pure moves
            // do not rebuild the office pictures.
            if (widget.OldLayout.width == result.Released.Width.ToString() &&
                widget.OldLayout.height == result.Released.Height.ToString())
            {
                widget.OldLayout.width = result.Released.Width.ToString();
                widget.OldLayout.height = result.Released.Height.ToString();
                continue;
            }

            // OldLayout records the new size so that the next comparison is made against it; the
            // widget's layout then takes the released position and size.
            widget.OldLayout.width = result.Released.Width.ToString();
            widget.OldLayout.height = result.Released.Height.ToString();
            widget.Layout.Setxyzwh(result.Released.X.ToString(), result.Released.Y.ToString(),
                result.Released.Width.ToString(),
                result.Released.Height.ToString());

            var officeData = widget.GetMetadata<OfficeData>();
            // PPT documents are excluded. For Word and Excel widgets the picture list is reloaded
            // through the matching property view model, and any other DataContext is ignored.
            if (officeData != null && officeData.OfficeType != OfficeDataType.Ppt)
            {
                var control = RightPropertyControlManager.Instance.GetOrCreatePropertyControl(
                    widget, ProgramRealTimeCheck, false);
                switch (control?.DataContext)
                {
                    case WordPropertyControlViewModel wordPropertyControlViewModel:
                        wordPropertyControlViewModel.ReloadOfficePictureList();
                        break;
                    case ExcelPropertyControlViewModel excelPropertyControlViewModel:
                        excelPropertyControlViewModel.ReloadOfficePictureList();
                        break;
                }
            }
        }
    }

    #endregion
}
