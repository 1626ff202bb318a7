/*
 * Part of the playlist edit view model that reports tracking events, opens the AI image window and
 * wires the page-setting panel to the model. TrackPublishMediaType turns each scene of a playlist
 * into a page name plus a small JSON of duration and repeat count, and passes the list to the
 * publish tracking helper. OnAiEditAction reports the AI request and checks cloud login and image
 * permission. It then takes a size from the selected container or the program, and opens or reuses
 * the one shared aiAgentWindow, whose add-to-canvas callback leads to OnAiAddToCanvasCallback.
 * InitializePageSettingCallbacks gives a page-setting panel delegates that read PlayListModel and
 * DeviceModel, change _selectedSceneListItem, reload parameters through LoadParams, save, and
 * record edit events.
 */
using System;
using System.Buffers.Text;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using BLL.Program;
using Config;
using GongSolutions.Wpf.DragDrop;
using log4net;
using Newtonsoft.Json;
using brireria.Core.Device.Model.Device;
using Brireria.Base.Log;
using Brireria.Base.Network;
using Brireria.Base.TrackingPoint;
using Brireria.Base.TrackingPoint.Helper;
using Brireria.Base.TrackingPoint.Models.Enums;
using Brireria.Base.TrackingPoint.Models.Properties;
using Brireria.Base.Utils.Helper;
using Brireria.Base.Utils.Models;
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models.JsonModel;
using Brireria.Core.Program.ProgramCheck;
using Brireria.Core.Program.ProgramCheck.Models;
using Brireria.UI.Cloud.AIAgent;
using Brireria.UI.Cloud.Login;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.View;
using Brireria.UI.Common.ViewModel;
using Brireria.UI.Program.Helper;
using Brireria.UI.Program.Models;
using Brireria.UI.Program.ViewModel.BottomTab;
using Brireria.UI.Program.View;
using Window = System.Windows.Window;
using DataFormats = System.Windows.DataFormats;
using Grid = System.Windows.Controls.Grid;
using IDropTarget = GongSolutions.Wpf.DragDrop.IDropTarget;
using ListView = System.Windows.Controls.ListView;
using MessageBox = System.Windows.MessageBox;
using Path = System.IO.Path;
using Point = System.Windows.Point;
using Size = System.Drawing.Size;
using Vector = System.Windows.Vector;
using brireria.Core.Device.Model.Device;
using System.Windows.Shapes;
using BLL;
using Config;
using MediaToolkit.Model;
using Brireria.Base.Log;
using Brireria.Core.Program.Model.Data;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.View;
using Brireria.UI.Program.Helper;
using Brireria.UI.Program.ViewModel.BottomTab;
using PlayListData = Brireria.Core.Program.Model.Data.PlayListData;
using RectangleF = System.Drawing.RectangleF;

namespace Brireria.UI.Program.ViewModel
{
    public partial class PlayListEditViewModel : UiDeviceSelectedViewModel
    {
        #region UI交互

        /// <summary>
        /// Holds a number together with the text placed before and after it.
        /// </summary>
        public class CountdownResult
        {
            public int Number { get; set; }
            public string BeforeNumber { get; set; }
            public string AfterNumber { get; set; }
        }

        /// <summary>
        /// 发布成功上报：按页统计页面时长与重复次数。
        /// </summary>
        private static void TrackPublishMediaType(PlayListData playListData)
        {
            // A null playlist or one without scenes returns here, so no publish event is sent for
            // it.
            if (playListData?.SceneItems == null || playListData.SceneItems.Count == 0)
            {
                return;
            }

            var items = new List<PublishPageMediaTrackItem>();
            var pageIndex = 0;
            foreach (var scene in playListData.SceneItems)
            {
                // The counter is raised before use, so page numbers start at 1: an unnamed third
                // scene is reported as "页面3".
                pageIndex++;
                // A name that is null, empty or only whitespace counts as missing and gets the
                // numbered fallback.
                string pageName = string.IsNullOrWhiteSpace(scene.Page?.Name) ? $"页面{pageIndex}" : scene.Page.Name;
                // A null Duration is sent as 0. For Duration 15 and RepeatCount 2 the serialized
                // value is {"duration":15,"repeatCount":2}.
                var sceneValue = new { duration = scene.Duration ?? 0, repeatCount = scene.RepeatCount };
                string valueJson = Newtonsoft.Json.JsonConvert.SerializeObject(sceneValue);
                items.Add(new PublishPageMediaTrackItem
                {
                    PageName = pageName,
                    Value = valueJson
                });
            }

            // Pages are sent in scene order, and a null playlist name is sent as an empty string.
            PublishMediaTypeTrackingHelper.TrackOnPublish(
                playListData.Name ?? string.Empty,
                items);
        }

        #endregion
        #region 错误核查相关

        //判断错误信息是否属于当前选中的组件容器
        private bool IsErrorOfSelectedContainer(SingleErrorData y) =>
            y.WidgetContainerUuid == ContainerSelected?.Uuid;
        //根据场景ListItem,查找SceneBoardMap中的元素
        private bool IsSelectedScene(SceneData r) => r.Page.Name.Equals(_selectedSceneListItem.Page.Name);

        #endregion

        #region AI生图

        /// <summary>
        /// AI生图按钮点击事件（打开对应的Window并传入当前的配置信息，参数的数值基于播放模型数据修改）
        /// </summary>
        private async Task OnAiEditAction(string id)
        {
            // The name is read once, so the tracking call and the AI window get the same value.
            // Without a model it is empty.
            var programName = PlayListModel?.Name ?? string.Empty;

            #region report AI绘图

            // The tracking call is not awaited. Only exceptions thrown while it is being started
            // are caught and logged here, and they never stop the AI flow.
            try
            {
                // An empty or whitespace id is reported as a new AI creation; any other id is
                // reported as editing an existing widget.
                TrackingPointManager.Instance.TrackAiCreationAsync(
                    string.IsNullOrWhiteSpace(id)
                        ? CloudLoginServiceType.AiCreation
                        : CloudLoginServiceType.AiEditing,
                    () => AiCreationTrackingHelper.TryCreateProperties(programName, null, true));
            }
            catch (Exception ex)
            {
                NLogHelper.LogError(LogModuleType.LogCloudAiAssistant, "report TrackAiCreationAsync error ", ex);
            }

            #endregion

            // AI绘图功能需要云账号和权限检查
            if (!CommonAppConfig.IsCloudUserLogined)
            {
                // The session is logged out before the login window opens. The login call is not
                // awaited and no AI window opens, so the user must start the action again after
                // logging in.
                CloudLoginManager.Instance?.Logout();
                CloudLoginManager.Instance?.ShowLoginWindowAsync();
                return;
            }

            // 检查生成图像的用户权限 
            if (!(CommonAppConfig.CloudUserInfo?.HaveAigcGenerateImage ?? false))
            {
                // Missing user info counts the same as lacking the image-generation permission.
                ResultBox.Instance.ShowResult(
                    ResourceDictionaryManager.GetResource("Cloud_user_not_permission"),
                    ResultType.WARNING);
                return;
            }

            // The id may match either the widget's Uuid text or the ANSI string read from its
            // native widgetId pointer, and the first match wins. With no selected container the
            // result is null.
            var widgetItem = ContainerSelected?.Contents.Widgets
                .FirstOrDefault(x => x.Uuid.ToString() == id || Marshal.PtrToStringAnsi(x.widgetId) == id);

            // 默认尺寸为节目尺寸
            double w = PlayListModel?.Width ?? 1920;
            // Without a playlist model both sides fall back to 1920, so the request is square.
            double h = PlayListModel?.Height ?? 1920;

            // 如果有选中的组件容器且存在布局信息
            if (ContainerSelected?.Layout != null && widgetItem != null)
            {
                // The container's size replaces the program size only when a layout exists and the
                // id matched a widget. Example: a 1920x1080 program with a matched widget in a
                // 640x360 container requests 640x360; if no widget matches, 1920x1080 is kept.
                w = ContainerSelected.Layout.widthNum;
                h = ContainerSelected.Layout.heightNum;
            }

            // AddToCanvas captures ContainerSelected as a variable, not its current value. If the
            // selection changes before the window calls back, the callback receives the newer
            // container.
            void AddToCanvas(string type, string path, bool isAiGenerated) =>
                OnAiAddToCanvasCallback(type, path, ContainerSelected, widgetItem, isAiGenerated);

            // 如果已存在窗体，则重用
            if (aiAgentWindow != null)
            {
                // The int casts drop any fraction, so 640.7 becomes 640. The reused window
                // receives the new size, source, callback and name before it is shown again, and
                // it gets no extra Closed subscription.
                await aiAgentWindow.ApplyReferenceContextAsync(
                    (int)w, (int)h, widgetItem?.OriginalDataSource, AddToCanvas, programName);
                aiAgentWindow.ShowForReuse();
                return;
            }

            // A new window is built only when no window is held in the field.
            aiAgentWindow = new AiAgentWindow(
                (int)w, (int)h, widgetItem?.OriginalDataSource, AddToCanvas, programName);

            // Removing the handler before adding it leaves exactly one OnAiAgentWindowClosed
            // subscription on this window.
            aiAgentWindow.Closed -= OnAiAgentWindowClosed;
            aiAgentWindow.Closed += OnAiAgentWindowClosed;
            // Show is non-modal, so this method returns while the window stays open.
            aiAgentWindow.Show();
        }

        #endregion

        /// <summary>
        /// 播放器埋点：节目管理类操作（发布、保存、升级、转换、同步等）。
        /// </summary>
        private void TrackProgramManagement(
            ProgramManagementOperationType operationType,
            string programName,
            bool success,
            string reason = "",
            string terminalType = "")
        {
            // The event is queued, so this call never blocks the caller and never reports
            // tracking failures back to it. The size type is always sent as "自定义".
            TrackingPointManager.Instance.TryTrackProgramManagement(operationType, () =>
                TrackingPointBuilder.BuildProgramManagementProperties(
                    operationType,
                    terminalType,
                    DeviceModel?.Sn ?? "",
                    programName,
                    success,
                    reason,
                    DeviceModel?.ModelId.ToString() ?? "",
                    solutionSizeType: "自定义"
                ));
        }

        #region 方法

        /// <summary>
        /// 初始化页面设置面板回调
        /// </summary>
        private void InitializePageSettingCallbacks(WidContainerSettingControlViewModel vm)
        {
            // Both getters read the property on each call rather than a value captured now, so the
            // panel sees later replacements of PlayListModel and DeviceModel.
            vm.GetPlayListModelAction = () => PlayListModel;
            vm.GetDeviceModelAction = () => DeviceModel;
            // A null page or a Uuid with no matching scene does nothing, and no tracking event is
            // sent.
            vm.OnPageSelected = pageInfo =>
            {
                if (pageInfo != null && PlayListModel != null)
                {
                    var scene = PlayListModel.SceneItems.FirstOrDefault(s => s.Uuid == pageInfo.Uuid);
                    if (scene != null)
                    {
                        // The backing field is assigned and the change notification is raised by
                        // hand, then parameters are loaded for the scene's position in SceneItems.
                        _selectedSceneListItem = scene;
                        RaisePropertyChanged("SelectedSceneListItem");
                        var index = PlayListModel.SceneItems.IndexOf(scene);
                        LoadParams(PlayListModel, index, _sceneDataChanged, _sceneDataQtChanged);

                        // 追踪页面选择操作
                        TrackMediaEdit(MediaTypeManagerOperationType.SwitchPage, pageInfo.Name, "");
                    }
                }
            };
            // The index passed by the panel goes straight to LoadParams. It is not checked against
            // the position of pageUuid, so the two must agree.
            vm.OnPageDurationUpdated = (pageUuid, pageIndex) =>
            {
                if (PlayListModel != null)
                {
                    var updatedScene = PlayListModel.SceneItems.FirstOrDefault(s => s.Uuid == pageUuid);
                    if (updatedScene != null)
                    {
                        _selectedSceneListItem = updatedScene;
                        RaisePropertyChanged("SelectedSceneListItem");
                        LoadParams(PlayListModel, pageIndex, _sceneDataChanged, _sceneDataQtChanged);

                        // 追踪页面时长调整操作
                        var pageData = PlayListModel.SceneItems.FirstOrDefault(s => s.Uuid == pageUuid);
                        // The value reported for a duration change is the page's RepeatCount.
                        // pageData is the same scene as updatedScene.
                        var durationStr = pageData != null ? pageData.RepeatCount.ToString() : string.Empty;
                        TrackMediaEdit(MediaTypeManagerOperationType.AdjustPageDuration,
                            pageData?.Page?.Name ?? string.Empty, durationStr);
                    }
                }
            };
            // Whether the changed page is the selected one is read before the reload, because the
            // reload replaces PlayListModel.
            vm.OnPageApplyToAll = pageUuid =>
            {
                if (PlayListModel != null)
                {
                    var isCurrentPage = SelectedSceneListItem?.Uuid == pageUuid;

                    // The model is fetched again from the service by Uuid. If the service returns
                    // null, nothing is reloaded, saved or tracked.
                    var playListDataTemp = PlayListService.Instance.GetPlayListDataByUuid(PlayListModel.Uuid);
                    if (playListDataTemp != null)
                    {
                        PlayListModel = playListDataTemp;
                        // The panel's page list is rebuilt from the fresh data before any
                        // reselection, so CurrentPages reflects the reloaded model.
                        vm.UpdatePages(playListDataTemp);

                        //是当前页面
                        if (isCurrentPage)
                        {
                            // If the edited page was the selected one, the panel selects its first
                            // page and that page's parameters are loaded. Otherwise the earlier
                            // selection is restored by Uuid.
                            var firstPage = vm.CurrentPages?.FirstOrDefault();
                            if (firstPage != null)
                            {
                                vm.SetSelectedPage(firstPage.Uuid);
                                var firstScene = PlayListModel.SceneItems.FirstOrDefault(s => s.Uuid == firstPage.Uuid);
                                if (firstScene != null)
                                {
                                    //如果是应用到全部，则选中第一个
                                    var firstSceneIndex = PlayListModel.SceneItems.IndexOf(firstScene);
                                    LoadParams(PlayListModel, firstSceneIndex, _sceneDataChanged, _sceneDataQtChanged);
                                }
                            }
                        }
                        else if (SelectedSceneListItem != null)
                        {
                            vm.SetSelectedPage(SelectedSceneListItem.Uuid);
                        }
                        // The save runs only after the model has been reloaded and a page
                        // reselected.
                        SaveData(false, false);

                        // 追踪应用时长到全部页面操作
                        TrackMediaEdit(MediaTypeManagerOperationType.ApplyDurationToAll, "", "");
                    }
                }
            };
            vm.OnPageRenamed = pageUuid =>
            {
                if (PlayListModel != null)
                {
                    // Renaming follows the same reload and rebuild steps as apply-to-all. A null
                    // result from the service skips reselection, saving and tracking.
                    var playListDataTemp = PlayListService.Instance.GetPlayListDataByUuid(PlayListModel.Uuid);
                    if (playListDataTemp != null)
                    {
                        PlayListModel = playListDataTemp;
                        vm.UpdatePages(playListDataTemp);
                        var page = vm.CurrentPages?.FirstOrDefault(p => p.Uuid == pageUuid);
                        if (page != null)
                        {
                            // The renamed page is selected again by Uuid. If it is not found, the
                            // panel's selection is left as it is.
                            vm.SelectedPage = page;
                        }
                        SaveData(false, false);

                        // 追踪页面重命名操作
                        var renamedPage = vm.CurrentPages?.FirstOrDefault(p => p.Uuid == pageUuid);
                        // The name is read from the rebuilt page list, so the event carries the
                        // page's new name.
                        TrackMediaEdit(MediaTypeManagerOperationType.RenamePage,
                            renamedPage?.Name ?? string.Empty, "");
                    }
                }
            };

            vm.UpdateDeviceRelatedProgramsAction = (sn, uuid) =>
            {
                if (DeviceModel != null)
                {
                    // Nothing is updated while no device is loaded. The serial number and program
                    // Uuid come from the panel as given.
                    PlayListService.Instance.UpdateDeviceRelatedProgram(sn, uuid, 0);
                }
            };
            vm.OnSaveRequested = () =>
            {
                // A save requested by the panel uses the same flags as the saves after
                // apply-to-all and rename.
                SaveData(false, false);
            };
            vm.OnPlayListModelUpdatedAction = updatedData =>
            {
                // The panel's data replaces the model directly, with no reload from the service
                // and no save.
                PlayListModel = updatedData;
            };
        }

        #endregion
    }
}
