/*
 * Loads a scene (page) into the playlist editor, applies template layouts, creates new windows and
 * keeps the selected window and widget in step with the native preview. InitSceneDataImpl and
 * OnAddMediaToEditArea both dispose every preview held by PreviewManager.Instance before
 * rebuilding the page's windows, so previews and data stay one to one. All methods share
 * SelectedSceneListItem, ContainerSelected, SelectedWidgetItem and playListModel, whose Width and
 * Height set each window's screen bounds. Each window's Layout.CallBack is set to
 * RaiseDragHelperAndSelectImage, which copies a changed coordinate into the preview and saves.
 * OnSelectWidget and OnWidgetDoubleClick are entry points called when the preview reports a
 * selection or a double click.
 */
using System.Windows.Controls;
using Brireria.Core.Program;
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models.Enums;
using Brireria.Core.Program.Models.JsonModel;
using Brireria.UI.Common.ViewModel;
using Brireria.UI.Common.Enum;
using Brireria.UI.Program.Models;
using Brireria.UI.Program.qt;
using Brireria.UI.Program.qt.widgets;
using Brireria.UI.Program.ViewModel.RightProperty.Table;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Input;
using static System.Convert;
using System.Windows;
using MediaToolkit.Model;
using Brireria.Core.Device.Models;
using Brireria.UI.Common.View;
using Brireria.Base.Log;
using Brireria.Base.Utils.Models;
using Brireria.Base.Utils.Helper;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using Size = System.Drawing.Size;
using Brireria.UI.Device.ViewModel;
using static Brireria.UI.Program.qt.RtPreviewDll;
using Brireria.UI.Program.Converters;
using Brireria.UI.TaskCenter.ViewModel;

namespace Brireria.UI.Program.ViewModel
{
    public partial class PlayListEditViewModel : UiDeviceSelectedViewModel
    {
        #region 通用
        /// <summary>
        /// Makes scData the current scene and rebuilds its previews when addPreview is true; with
        /// addPreview false the existing previews are kept and only the selection state is
        /// refreshed. A null scData clears the selection, runs the real-time check and returns
        /// early.
        /// </summary>
        private void InitSceneDataImpl(SceneData scData, bool addPreview = true)
        {
            // Only used in the timing log lines, to record which path the method took.
            string branch = "normal";
            int sceneWidgetCount = scData?.Page?.WidgetContainers?.Count ?? 0;
            string pageUuid = scData?.Uuid.ToString() ?? "-";
            NLogHelper.LogInfo(LogModuleType.Content, $"[PerfTiming] PlayListEditVM InitSceneDataImpl begin uuid={pageUuid} addPreview={addPreview} widgetCount={sceneWidgetCount}");
            NLogHelper.LogInfo(LogModuleType.ScreenSwitch, $"切换场景InitSceneDataImpl {scData?.Uuid} - {scData?.Page?.Name}");
            SelectedSceneListItem = scData;
            
            // 确保Rules属性有默认值（如果为空）
            if (SelectedSceneListItem != null)
            {
                // 显式移除旧订阅，再添加新订阅（防止重复注册和场景切换后订阅失效）
                SelectedSceneListItem.PropertyChanged -= SelectedSceneListItemPropertyChanged;
                SelectedSceneListItem.PropertyChanged += SelectedSceneListItemPropertyChanged;
                
                if (string.IsNullOrWhiteSpace(SelectedSceneListItem.Rules) || 
                    (!Utils.IsTimesRule(SelectedSceneListItem.Rules) && 
                     !Utils.IsDurationRule(SelectedSceneListItem.Rules)))
                {
                    string defaultRule = "TIMES"; // 默认为按次播放
                    NLogHelper.LogInfo(LogModuleType.ScreenSwitch, 
                        $"播放规则：页面 {SelectedSceneListItem.Page?.Name} (UUID: {SelectedSceneListItem.Uuid}) Rules 为空或无效，设置默认值: {defaultRule}");
                    SelectedSceneListItem.Rules = defaultRule;
                }
            }

            NLogHelper.LogInfo($"InitSceneDataImpl InitQtAction {InitQtAction}");
            InitQtAction?.Invoke();
            // This limit is passed to the native preview library before any container previews are
            // created below: 1 when the program is a Jt program, otherwise 999.
            RtPreviewDll.SetContainerMaxWidget(ProgramType.IsJtProgram() ? 1 : 999);

            if (addPreview)
            {
                // Previews are disposed only when they are about to be rebuilt, so the loop below
                // starts from an empty preview set.
                PreviewManager.Instance.DisposeAll();
            }

            if (scData == null)
            {
                ProgramRealTimeCheck();
                branch = "scDataNull";
                NLogHelper.LogInfo(LogModuleType.Content, $"[PerfTiming] PlayListEditVM InitSceneDataImpl end branch={branch} uuid={pageUuid} addPreview={addPreview} widgetCount={sceneWidgetCount}");
                return;
            }

            foreach (WidgetContainerData container in scData.Page.WidgetContainers)
            {
                // Only IOException is caught, and it is caught per container, so one window
                // failing to load does not stop the other windows; any other exception still
                // propagates out of the method.
                try
                {
                    if (addPreview)
                    {
                        AddWidgetContainerPreview(container, false, true, false);
                    }
                }
                catch (IOException ex)
                {
                    NLogHelper.LogError(LogModuleType.Program, "初始化节目失败!", ex);
                }
            }

            if (addPreview && scData.Page?.WidgetContainers is not null)
            {
                // Hooks each layout to RaiseDragHelperAndSelectImage so that later X/Y/W/H edits
                // on the layout are pushed to its preview and saved.
                foreach (var container in scData.Page.WidgetContainers.Where(container => container.Layout is not null))
                {
                    container.Layout.CallBack = RaiseDragHelperAndSelectImage;
                }
            }

            // Both branches select the first window, refresh its screen bounds and pick its first
            // widget; the second branch also tolerates null Contents or Widgets.
            if (scData.Page.WidgetContainers.Count != 0 && scData.Page?.WidgetContainers[0]?.Uuid != null)
            {
                ContainerSelected = scData.Page.WidgetContainers.FirstOrDefault();
                UpdateContainerSelectedScreenSize();
                SelectedWidgetItem = ContainerSelected?.Contents.Widgets.FirstOrDefault();
            }
            else
            {
                ContainerSelected = scData.Page?.WidgetContainers?.FirstOrDefault();
                UpdateContainerSelectedScreenSize();
                SelectedWidgetItem = ContainerSelected?.Contents?.Widgets?.FirstOrDefault();
            }

            ProgramRealTimeCheck();
            // Recomputes the same condition as above, only to label the timing log entry.
            branch = scData.Page.WidgetContainers.Count == 0
                || scData.Page?.WidgetContainers[0]?.Uuid == null
                ? "emptyOrDefaultFirstWidget"
                : "normal";
            NLogHelper.LogInfo(LogModuleType.Content, $"[PerfTiming] PlayListEditVM InitSceneDataImpl end branch={branch} uuid={pageUuid} addPreview={addPreview} widgetCount={sceneWidgetCount}");
        }
        #endregion
        #region 当用户点击模版中的一个时
        public ICommand AddMediaToEditArea { get; set; }
        /// <summary>
        /// Expects obj to be a string of the form "isDefault,index[,name]". For example, "true,2"
        /// takes DefautLayoutBorders[2], and "false,0,Split" takes the custom layout named "Split".
        /// Anything without a comma, or with an index that does not parse as an int, is ignored.
        /// </summary>
        private void OnAddMediaToEditArea(object obj)
        {
            if (SelectedSceneListItem == null
                || obj == null
                || obj.ToString() == null
                || !obj.ToString().Contains(','))
            {
                return;
            }

            var arr = obj.ToString().Split(',');

            if (arr.Length < 2 || !int.TryParse(arr[1], out var index))
            {
                return;
            }

            var borderModel = GetSelectLayoutBorder(arr, index);

            if (SelectedSceneListItem.Page.WidgetContainers is not null
                && SelectedSceneListItem.Page.WidgetContainers.Count > 0)
            {
                var widgetList = SelectedSceneListItem.Page.WidgetContainers.ToList();

                // Confirmation is asked only when at least one window already holds widgets; empty
                // windows are replaced without asking.
                if (widgetList.Exists(r => r.Contents.Widgets.Count > 0))
                {
                    var replaceTips = ShowReplaceLayoutDialog();
                    if (!replaceTips)
                    {
                        return;
                    }
                }

            }
            // Previews are disposed before the containers are cleared, so no preview is left
            // pointing at a removed window.
            PreviewManager.Instance.DisposeAll();
            // The containers are cleared even when no layout was found. In that case the page ends
            // up with no windows, and the flag set below then marks it as a user custom layout.
            SelectedSceneListItem.Page.WidgetContainers.Clear();
            if (borderModel?.LayoutBorders != null)
            {
                foreach (var border in borderModel.LayoutBorders)
                {
                    // One new window is created per border of the chosen layout, with its position
                    // taken from the border's percentages; addPreview is true, so each gets a
                    // preview at once.
                    AddWidgetConToEditArea(SelectedSceneListItem, MediaTypeEnum.None, null, -1, true, border);
                }
            }
            SetFirstConSelected();
            IsUserCustomerLayout = containerSelected == null;

            // The new layout is saved and the editor switches to the first tab before the
            // real-time check runs.
            SaveData(true, false);
            SelectedTabIndex = 0;
            ProgramRealTimeCheck();
        }
        /// <summary>
        /// Shows a modal confirmation dialog and returns the user's choice. result starts as true,
        /// so it becomes false only when the cancel callback runs; if the dialog's DataContext is
        /// not a DialogBoxViewModel, no dialog is shown and true is returned.
        /// </summary>
        private static bool ShowReplaceLayoutDialog()
        {
            var dialogWindow = new DialogWindow(true);
            bool result = true;
            if (dialogWindow.DataContext is DialogBoxViewModel)
            {
                //替换布局以下信息
                (dialogWindow.DataContext as DialogBoxViewModel).SetDialogType(DialogType.Cover,
                    ResourceDictionaryManager.GetResource("PlayList_ChangeLayoutTips"));
                (dialogWindow.DataContext as DialogBoxViewModel).ContentTip = "";
                (dialogWindow.DataContext as DialogBoxViewModel).TipsVisibility = Visibility.Visible;
                (dialogWindow.DataContext as DialogBoxViewModel).ConfirmCallback = () =>
                {
                    result = true;
                };
                (dialogWindow.DataContext as DialogBoxViewModel).CancelCallback = () =>
                {
                    result = false;
                };
                dialogWindow.ShowDialog();
            }

            return result;
        }
        /// <summary>
        /// arr[0] equal to "true" selects a built-in layout by its position in DefautLayoutBorders.
        /// Otherwise the layout is looked up by name (arr[2]) in CustomLayoutBorders. A custom
        /// request with fewer than three parts resets the tab to 0 and returns null, so the caller
        /// clears the page and adds no windows.
        /// </summary>
        private LayoutBorderModel GetSelectLayoutBorder(string[] arr, int index)
        {
            LayoutBorderModel borderModel = null;
            if ("true".Equals(arr[0]))
            {
                borderModel = DefautLayoutBorders[index];
            }
            else
            {
                if (!(arr.Count() >= 3))
                {
                    SelectedTabIndex = 0;
                    return borderModel;
                }
                borderModel = CustomLayoutBorders.FirstOrDefault(r => r.Name.Equals(arr[2]));

            }
            return borderModel;
        }
        /// <summary>
        /// Selects the first window of the current page, highlights its preview and recalculates
        /// the page duration. An empty or missing list clears ContainerSelected instead.
        /// </summary>
        private void SetFirstConSelected()
        {
            var containerList= SelectedSceneListItem?.Page?.WidgetContainers;
            if (containerList is not null
               && containerList.Count > 0)
            {
                var containerModel = containerList[0];
                string widConUuId = containerModel.Uuid.ToString();
                if (widConUuId != null)
                {
                    PreviewManager.Instance.GetContainerPreview(widConUuId)?.SetWidgetSelect(true);
                    ContainerSelected = containerModel;
                    UpdateContainerSelectedScreenSize();
                    // 选中第一个窗口后也触发时长重排（但不弹提示）
                    if (SelectedSceneListItem != null)
                    {
                        string pageName = SelectedSceneListItem?.Page?.Name ?? "未知页面";
                        Guid pageUuid = SelectedSceneListItem?.Uuid ?? Guid.Empty;
                        long? currentDuration = SelectedSceneListItem?.Duration;
                        NLogHelper.LogInfo(LogModuleType.ScreenSwitch, 
                            $"播放时长：选中第一个窗口 - 页面: {pageName} (UUID: {pageUuid}), 当前Duration: {currentDuration}ms");
                        // Recalculates the page duration for the new window set without showing a
                        // prompt; the Jt flag is passed through to the calculation.
                        Utils.RecalculatePageDurationCalcOnly(SelectedSceneListItem, ProgramType.IsJtProgram());
                    }
                }
            }
            else // 清除残留的ContainerSelected，防止修改为空白页后残留被选中状态
            {
                ContainerSelected = null;
            }
        }
        /// <summary>
        /// 布局添加Widget容器到当前场景
        /// </summary>
        private void AddWidgetConToEditArea(SceneData sceneData, MediaTypeEnum containerType,
            Layout layout = null, int zOrder = -1, bool addPreview = true, LayoutBorder border = null)
        {
            // A null scene adds nothing. Note that the empty-list reset below acts on
            // SelectedSceneListItem, not on sceneData.
            if (sceneData == null)
            {
                return;
            }

            if (SelectedSceneListItem != null)
            {
                if (SelectedSceneListItem?.Page.WidgetContainers is null
                    || SelectedSceneListItem?.Page.WidgetContainers.Count == 0)
                {
                    SelectedSceneListItem.Page.WidgetContainers = [];
                }
            }
            // A zOrder of -1 means "place on top": the highest z-order on the current page plus
            // one. For example, existing windows at 1, 2 and 5 give 6, and an empty page gives 1.
            var widgetContainer = new WidgetContainerData
            {
                Uuid = Guid.NewGuid(),
                WCtype = containerType.ToString(),
                Name = ResourceDictionaryManager.GetResource("GeneralWindow"),
                ZOrder = zOrder == -1 ? GetZorderList() + 1 : zOrder
            };


            if (layout is null)
            {
                // Without an explicit layout, the position comes from the border's percentages of
                // the screen size; if playListModel is null the layout is left as it is.
                SetMediaLayout(widgetContainer.Layout, border);
            }
            else
            {
                widgetContainer.Layout = layout;
            }
            //给widget 设置长宽
            widgetContainer.Layout.screenHeight = playListModel?.Height ?? 0;
            widgetContainer.Layout.screenWidth = playListModel?.Width ?? 0;
            widgetContainer.Layout.CallBack = RaiseDragHelperAndSelectImage;

            AddWidgetContanerData(sceneData, widgetContainer);

            //WPF添加widget容器展示
            if (addPreview)
            {
                AddWidgetContainerPreview(widgetContainer, true, true);
            }
        }

        /// <summary>
        /// 添加Widget容器信息
        /// </summary>
        /// <param name="sceneData"></param>
        /// <param name="widgetContainer"></param>
        private static void AddWidgetContanerData(SceneData sceneData, WidgetContainerData widgetContainer)
        {
            if (sceneData == null)
            {
                return;
            }

            int containerCount = 0;
            // The one-second timeout bounds each match on the name strings.
            var r = new Regex(@"\d+", RegexOptions.None, TimeSpan.FromSeconds(1));
            if (r.IsTryMatch(widgetContainer.Name))
            {
                // Replace removes every occurrence of the matched digits, not only the first
                // position.
                widgetContainer.Name = widgetContainer.Name.Replace(r.Match(widgetContainer.Name).Value, "");
            }
            if (sceneData.Page.WidgetContainers.Count > 0)
            {
                if (sceneData.Page.WidgetContainers.Any(x => x.Name.Contains(widgetContainer.Name)))
                {
                    containerCount = sceneData.Page.WidgetContainers.Max(x => x.Name.Contains(widgetContainer.Name) ?
                   (r.Match(x.Name).Value == "" ? 0 : Convert.ToInt32(r.Match(x.Name).Value)) : 0);
                    widgetContainer.Name += (containerCount + 1).ToString();
                }
                else
                {
                    widgetContainer.Name += 1.ToString();
                }
            }
            else
            {
                widgetContainer.Name += 1.ToString();
            }

            sceneData.Page.WidgetContainers.Add(widgetContainer);
        }

        /// <summary>
        /// Returns the highest z-order on the current page rather than a list; null windows count
        /// as 0, and an empty or missing page returns 0.
        /// </summary>
        private int GetZorderList()
        {
            List<int> zorderList = [];
            if (SelectedSceneListItem?.Page != null)
            {
                var localZorderList = SelectedSceneListItem.Page.WidgetContainers.Select(x => x?.ZOrder ?? 0).ToList();

                zorderList.TryAddAll(localZorderList);
            }
            if (zorderList.Count == 0)
            {
                return 0;
            }
            return zorderList.Max();
        }

        /// <summary>
        /// 设置布局
        /// </summary>
        /// <param name="layout"></param>
        ///   <param name="border"></param>
        private void SetMediaLayout(Brireria.Core.Program.Models.JsonModel.Layout layout, LayoutBorder border)
        {
            if (playListModel == null)
            {
                return;
            }

            layout.screenHeight = playListModel.Height;
            layout.screenWidth = playListModel.Width;
            layout.x = ((int)(border.PercentX * playListModel.Width / 100d)).ToString();
            layout.y = ((int)(border.PercentY * playListModel.Height / 100d)).ToString();
            layout.width = ((int)(border.PercentWidth * playListModel.Width / 100d)).ToString();
            layout.height = ((int)(border.PercentHeight * playListModel.Height / 100d)).ToString();

            //保证布局，大于显示屏，不会溢出
            layout.XMax = Convert.ToInt32((layout.screenWidth - Convert.ToInt32(layout.width)));
            layout.YMax = Convert.ToInt32((layout.screenHeight - Convert.ToInt32(layout.height)));
            layout.WMax = Convert.ToInt32((layout.screenWidth - 0));
            layout.HMax = Convert.ToInt32((layout.screenHeight - 0));
        }
        #endregion
        #region 节目编辑窗口预览区显示
        /// <summary>
        /// Copies the playlist's screen size into the selected window's layout so that its limits
        /// match the current screen; it does nothing when either one is missing.
        /// </summary>
        private void UpdateContainerSelectedScreenSize()
        {
            if (ContainerSelected?.Layout is not null && playListModel is not null)
            {
                ContainerSelected.Layout.screenHeight = playListModel.Height;
                ContainerSelected.Layout.screenWidth = playListModel.Width;
            }
        }
        /// <summary>
        /// 当SDK中的容器被选择时触发
        /// </summary>
        /// <param name="selectWidgetContainerId"></param>
        /// <param name="selectWidgetId"></param>
        public void OnSelectWidget(string selectWidgetContainerId, string selectWidgetId)
        {
            // Nothing is selected and no id was given, so there is nothing to change.
            if (ContainerSelected == null && string.IsNullOrEmpty(selectWidgetContainerId))
            {
                return;
            }

            // Kept false while the selection is being changed and set back to true at the end of
            // the method.
            isSelectRelated = false;

            // 1. 处理当前选中的容器：如果是旧容器，恢复其预览并取消选中
            if (ContainerSelected != null)
            {
                if (ContainerSelected.Uuid.ToString() != selectWidgetContainerId)
                {
                    var previewOld = PreviewManager.Instance.GetContainerPreview(ContainerSelected.Uuid.ToString());
                    previewOld?.StartPreview();

                    ContainerSelected = null;
                }
            }

            // 2. 处理新容器：查找并设置为当前选中
            if (SelectedSceneListItem != null)
            {
                var wConSelected = SelectedSceneListItem.Page.WidgetContainers.FirstOrDefault(x =>
                    x.Uuid.ToString() == selectWidgetContainerId ||
                    selectWidgetContainerId == Marshal.PtrToStringAnsi(x.WinId));

                if (wConSelected != null)
                {
                    ContainerSelected = wConSelected;
                    UpdateContainerSelectedScreenSize();
                    // Falls back to the window's first widget when selectWidgetId matches none of
                    // them.
                    SelectedWidgetItem = ContainerSelected.Contents.Widgets.FirstOrDefault(x =>
                        x.Uuid.ToString() == selectWidgetId) ?? ContainerSelected.Contents.Widgets.FirstOrDefault();
                    GetJtProtocolModels();
                }
            }

            // Caches the selected window's height, or 0 when nothing is selected.
            _conHeight = ContainerSelected?.Layout.heightNum ?? 0;

            ProgramRealTimeCheck();

            isSelectRelated = true;
        }



        /// <summary>
        /// 在检查器列表的当前项发生改变时触发
        /// </summary>
        /// <param name="id"></param>
        public void OnCurrentWidgetChanged(string id)
        {
            if (!string.IsNullOrEmpty(id))
            {
                _ = ContainerSelected;
            }
        }

        /// <summary>
        /// 双击控件，触发全屏操作
        /// </summary>
        public void OnWidgetDoubleClick(string selectedWidgetId)
        {
            if (playListModel is null)
            {
                return;
            }
            if (CurrentControl?.DataContext is WidgetPropertyBaseViewModel w)
            {
                if (w is DataBasePropertyControlViewModel
                    || w is TablePropertyControlViewModel
                    || w is Brireria.UI.Program.ViewModel.RightProperty.Text.TextPropertyBaseViewModel)
                {
                    (w).OnWidgetDoubleClick();
                    return;
                }
            }

            SetSelectWidgetContainerLayout(0, 0, (int)playListModel.Width, (int)playListModel.Height);
            OnContainerLayoutHeightPropertyChanged((int)playListModel.Height);
        }
        /// <summary>
        /// 拖拽 图片选中
        /// </summary>
        private void RaiseDragHelperAndSelectImage(string Type, int Value)
        {
            //WPF 添加布局的处理
            MediaWidgetBase containWidget = null;
            if (ContainerSelected?.Layout == null)
            {
                return;
            }
            containWidget = PreviewManager.Instance.GetContainerPreview(ContainerSelected.Uuid.ToString());
            Layout layout = ContainerSelected.Layout;

            if (IsDruging)
            {
                return;
            }

            switch (Type.ToUpper())
            {
                case "X":
                    containWidget?.SetWidgetX((float)layout.xNum);
                    break;
                case "Y":
                    containWidget?.SetWidgetY((float)layout.yNum);
                    break;
                case "W":
                    containWidget?.SetWidgetWidth((float)layout.widthNum);
                    break;
                case "H":
                    containWidget?.SetWidgetHeight((float)layout.heightNum);
                    break;
            }
            //保存数据，发送QT
            SaveData(true, false);
        }
        #endregion
        /// <summary>
        /// 添加到widget源文件
        /// </summary>
        private void AddWidgetPreview(nint containerId, WidgetData widget, bool isSelect = false, bool isCreate = true)
        {
            WidgetPreviewBase widgetPreview = null;

            Enum.TryParse(widget.Type, out MediaTypeEnum mtype);
            switch (mtype)
            {
                case MediaTypeEnum.PICTURE:
                    {
                        widgetPreview = new PictureWidgetPreview(containerId, widget, isCreate);
                        break;
                    }
                case MediaTypeEnum.VIDEO:
                    {
                        widgetPreview = new VideoThumbWidgetPreview(containerId, widget, isCreate);
                        break;
                    }
                case MediaTypeEnum.GIF:
                    {
                        widgetPreview = new GifWidgetPreview(containerId, widget, isCreate);
                        break;
                    }
                case MediaTypeEnum.RT_MEDIA:
                    {
                        widgetPreview = new RealTimeWidgetPreview(containerId, widget, isCreate);
                        break;
                    }
                case MediaTypeEnum.SIMPLE_WEATHER:
                    {
                        widgetPreview = new SimpleWeatherWidgetPreview(containerId, widget, isCreate);
                        break;
                    }
                case MediaTypeEnum.RICH_TEXT:
                    {
                        // Rich text uses a separate preview class for Jt programs.
                        widgetPreview = IsJtProgram ?
                            new JtTextWidgetPreview(containerId, widget, isCreate) :
                            new TextWidgetPreview(containerId, widget, isCreate);
                        break;
                    }
                case MediaTypeEnum.OfficeControl:
                    {
                        widgetPreview = new DocumentWidgetPreview(containerId, widget, isCreate);
                        break;
                    }
                case MediaTypeEnum.COLORFUL_TEXT:
                    {
                        widgetPreview = new ColorTextWidgetPreview(containerId, widget, isCreate);
                        break;
                    }
                case MediaTypeEnum.HTML:
                    {
                        widgetPreview = new HtmlWidgetPreview(containerId, widget, isCreate);
                        break;
                    }
                case MediaTypeEnum.HDMI:
                    {
                        widgetPreview = new HdmiWidgetPreview(containerId, widget, isCreate);
                        break;
                    }
                case MediaTypeEnum.STREAM_MEDIA:
                    {
                        widgetPreview = new StreamMediaWidgetPreview(containerId, widget, isCreate);
                        break;
                    }
                case MediaTypeEnum.SIMPLE_RSS:
                    {
                        widgetPreview = new RssWidgetPreview(containerId, widget, isCreate);
                        break;
                    }
                case MediaTypeEnum.COUNT_DOWNER:
                    {
                        widgetPreview = new CountdownWidgetPreview(containerId, widget, isCreate);
                        break;
                    }
                case MediaTypeEnum.TABLE:
                    {
                        widgetPreview = new TableWidgetPreview(containerId, widget, isCreate);
                        break;
                    }
                case MediaTypeEnum.DATABASE:
                    {
                        widgetPreview = new DataBaseWidgetPreview(containerId, widget, isCreate);
                        break;
                    }
                case MediaTypeEnum.ANALOG_CLOCK:
                    {
                        widgetPreview = new AnalogClockWidgetPreview(containerId, widget, isCreate);
                        break;
                    }
                case MediaTypeEnum.DIGITAL_CLOCK:
                    {
                        widgetPreview = new DigitalClockWidgetPreview(containerId, widget, isCreate);
                        break;
                    }
                case MediaTypeEnum.COUNT_TIMER:
                    {
                        widgetPreview = new TimerMediaWidgetPreview(containerId, widget, isCreate);
                        break;
                    }

            }

            if (widgetPreview != null)
            {
                PreviewManager.Instance.AddWidgetPreview(widget.Uuid.ToString(), widgetPreview);
                // Highlights the new preview only when the caller asks for it to be selected.
                if (isSelect)
                {
                    widgetPreview.SetWidgetSelect(true);
                }
            }

        }
    }
}
