/*
 * Drives the edit side of the program editor: it reacts to tab and device selection, turns picked
 * media and widgets into windows, publishes the open program singly or in batch, splits, deletes
 * and resizes widgets, and saves. Picked items flow through PickedItems, then CreateWidgetData,
 * then AddWidgetsToWindow, which hands them to OnAddWidgetToArea. Deletion runs DeleteWidget, then
 * DeleteWidgetById, which removes an emptied window or else saves. Publishing links the device to
 * the program, waits for a thumbnail, starts the publish and disables the publish buttons. The
 * methods share _deviceModel, playListModel, ContainerSelected and the IsDruging and IsUpdating
 * drag flags.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Practices.Composite.Presentation.Commands;
using BLL.Program;
using Config;
using Brireria.Base.Log;
using Brireria.Base.TrackingPoint.Models.Enums;
using Brireria.Base.Utils.Helper;
using Brireria.Base.Utils.Models;
using Brireria.Bll.Model.Device;
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models;
using Brireria.Core.Program.Models.JsonModel;
using Brireria.Core.Program.Models.Enums;
using Base.MessageCenter;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.View;
using Brireria.UI.Common.ViewModel;
using Brireria.UI.Program.Models;
using Brireria.UI.Program.qt;
using Brireria.UI.Program.View.BottomTab;
using Brireria.UI.Program.ViewModel.BottomTab;
using Brireria.UI.Program.ViewModel.RightProperty.Text;
using brireria.Core.Device.Model.Device;
using Brireria.UI.Program.Helper;
using Window = System.Windows.Window;
using PlayListData = Brireria.Core.Program.Model.Data.PlayListData;

namespace Brireria.UI.Program.ViewModel
{
    public partial class PlayListEditViewModel : UiDeviceSelectedViewModel
    {
        /// <summary>
        /// Sets which panel header is shown from SelectedTabIndex: 9 shows only the layout header,
        /// 0 shows only the medium header, and any other index hides both. It then asks the list
        /// view model of the newly shown tab to reload its items.
        /// </summary>
        private void MediumTabControlChanged(object parameter)
        {
            //媒体面板
            if (SelectedTabIndex == 9)
            {
                MediumHeaderVisibility = false;
                LayoutHeaderVisibility = true;
            }
            else if (SelectedTabIndex == 0)   //布局面板
            {
                MediumHeaderVisibility = true;
                LayoutHeaderVisibility = false;
            }
            else
            {
                MediumHeaderVisibility = false;
                LayoutHeaderVisibility = false;
            }

            // The refresh needs the TabControl passed as the command parameter, a selected content
            // that is a FileDragUserControl, and a DataContext of type
            // AbsTabWidgetListControlViewModel; if any of these is missing, only the header flags
            // change.
            if (parameter is TabControl selectedTabControl)
            {
                if (selectedTabControl.SelectedContent is FileDragUserControl control)
                {
                    if (control.With(it => it.DataContext as AbsTabWidgetListControlViewModel) is
                        { } viewModel)
                    {
                        viewModel.OnRefreshList();
                    }
                }
            }
        }

        /// <summary>
        /// Only device tree items are handled, and devices still without an IP or waiting for one
        /// are skipped. A change of device is found by comparing serial numbers, so choosing the
        /// same device again only refreshes the flags and panels below. The first selection counts
        /// as a change when the new serial is not null, because _deviceModel is still null then.
        /// </summary>
        protected override void OnTreeItemSelectChanged(TreeItemModel model)
        {
            if (model is not TreeDeviceItemModel treeDeviceItem)
                return;

            // 过滤新发现无需处理的设备
            if (treeDeviceItem.Status == DeviceStatus.IPNotSet || treeDeviceItem.Status == DeviceStatus.IpWaiting)
                return;

            // 提取设备切换判断和抑制逻辑
            bool isDeviceChanged = _deviceModel?.Sn != treeDeviceItem.DeviceModel.Sn;
            if (isDeviceChanged)
            {
                NLogHelper.LogDebug(LogModuleType.DeviceConnection,
                    $"分辨率闪烁: 设备切换开始，从设备 {(_deviceModel != null ? $"{_deviceModel.Sn}({_deviceModel.Width}x{_deviceModel.Height})" : "null")} 切换到 {treeDeviceItem.DeviceModel.Sn}({treeDeviceItem.DeviceModel.Width}x{treeDeviceItem.DeviceModel.Height})");
                CheckIsSuperWideProgram(treeDeviceItem.DeviceModel);
            }

            // The suppress flag is raised only for a real device switch, and the finally block
            // clears it. An exception in the body therefore cannot leave it set.
            if (isDeviceChanged)
                _suppressDeviceRelatedProgramOnSave = true;

            try
            {
                _deviceModel = treeDeviceItem.DeviceModel;

                // 设备特性配置
                if (DeviceModelExtension.GetIsSupportProtocolDebugging(treeDeviceItem.DeviceModel))
                {
                    // Devices that support protocol debugging put the editor in JT mode and close
                    // the AI agent window if one is open.
                    IsJT = true;
                    IsJtProgram = true;
                    aiAgentWindow?.Close();
                }
                else
                {
                    IsJT = false;
                    IsJtProgram = false;
                }
                IsHDMIInSupport = DeviceModelExtension.IsHDMIInSupport(treeDeviceItem.DeviceModel);
                IsEnvironmentMediaSupport = DeviceModelExtension.IsEnvironmentMediaSupport(treeDeviceItem.DeviceModel);
                // Page duration support is read from the device's SF config and falls back to
                // false when the config or its info is missing.
                if (_deviceModel?.SFConfig?.ConfigInfo != null)
                {
                    IsSupportPageDuration = _deviceModel.SFConfig.ConfigInfo.PlayManager.IsSupportPageDuration;
                }
                else
                {
                    IsSupportPageDuration = false;
                }

                // The property panel currently shown receives the DeviceModel property so its
                // options can match the new device.
                if (CurrentControl is { } ctrl)
                    if (ctrl.DataContext is WidgetPropertyBaseViewModel dataContext)
                    {
                        dataContext.OnSetDeviceModel(DeviceModel);
                    }

                // After every handled selection the program is checked again and the tab goes back
                // to index 0. ClearIsEnabled is raised again because it depends on the device. The
                // AI watermark preview is told only when the device really changed.
                ProgramRealTimeCheck();
                SelectedTabIndex = 0;
                RaisePropertyChanged(nameof(ClearIsEnabled));
                if (isDeviceChanged)
                    DeviceChangedForAiWatermarkPreview?.Invoke();
            }
            finally
            {
                if (isDeviceChanged)
                    _suppressDeviceRelatedProgramOnSave = false;
            }
        }

        /// <summary>
        /// The setter gives the same collection to the drop handler and the drag handler. A new
        /// collection must therefore be assigned through this property, or the handlers keep the
        /// old list.
        /// </summary>
        public ObservableCollection<WidgetMediaStore> FileItems
        {
            get => _fileItems;
            set
            {
                _fileItems = value;
                MediumDropHandler.AllFileItems = _fileItems;
                MediumDragHandler.AllFileItems = _fileItems;
                RaisePropertyChanged(nameof(FileItems));
            }
        }

        /// <summary>素材库页签（图片、视频、GIF）与文档页签的列表</summary>
        public MediaListControlViewModel MediaListViewModel { get; } = new();

        public DocumentWidgetListControlViewModel DocumentListViewModel { get; } = new();

        /// <summary>组件栏：文本、时钟、天气、环境监测</summary>
        public List<DragWidgetItem<DragItemData>> WidgetItems { get; } = new[]
        {
            MediaTypeEnum.RICH_TEXT, MediaTypeEnum.DIGITAL_CLOCK, MediaTypeEnum.ANALOG_CLOCK, MediaTypeEnum.SIMPLE_WEATHER, MediaTypeEnum.RT_MEDIA
        }.Select(type => new DragWidgetItem<DragItemData>(WidgetTabType.Other, new DragItemData { MediaType = type })).ToList();

        /// <summary>
        /// 添加为新窗口，如添加素材消息：参数为素材列表（取其勾选项）、列表项、素材记录或组件栏项
        /// </summary>
        public ICommand AddMediaToScreenCommand => _addMediaToScreenCommand ??= new DelegateCommand<object>(obj =>
        {
            // Each picked item is sent as its own AddMediaToScreenMessage. Three checked media
            // files give three messages, so each one becomes a separate new window.
            foreach (var item in PickedItems(obj))
            {
                OnAddMediaToScreenAction(this, new MessageEventArgs("AddMediaToScreenMessage", item));
            }
        });

        /// <summary>添加到所选窗口，参数同上</summary>
        public ICommand AddMediaToWindowCommand => _addMediaToWindowCommand ??= new DelegateCommand<object>(obj =>
        {
            // Does nothing when no window is selected. Items that CreateWidgetData cannot convert
            // come back as null and are dropped before the list is added.
            if (ContainerSelected != null)
            {
                AddWidgetsToWindow(ContainerSelected, PickedItems(obj).Select(CreateWidgetData).Where(w => w != null).ToList());
            }
        });

        /// <summary>窗口列表的拖入：落在窗口上放进该窗口，落在空白处放进新窗口</summary>
        public WidgetContainerDropHandler ContainerDropHandler => _containerDropHandler ??= new WidgetContainerDropHandler { Dropped = AddWidgetsToWindow };

        /// <summary>
        /// Backing fields for the lazily created commands and drop handler above; each is built on
        /// first read through ??=.
        /// </summary>
        private ICommand _addMediaToScreenCommand;
        private ICommand _addMediaToWindowCommand;
        private WidgetContainerDropHandler _containerDropHandler;

        /// <summary>
        /// Turns a command parameter into the items to add. A media list gives the ItemData of its
        /// checked entries only, so five entries with two checked give two items. A media drag item
        /// gives its store, null gives an empty list, and any other object is passed through as a
        /// single item.
        /// </summary>
        private static List<object> PickedItems(object obj) => obj switch
        {
            MediaListControlViewModel list => list.MediaItems.Where(x => x.IsChecked).Select(x => (object)x.ItemData).ToList(),
            DragWidgetItem<WidgetMediaStore> item => [item.ItemData],
            null => [],
            _ => [obj],
        };

        /// <summary>
        /// Media stores are wrapped as Media tab drag items. A widget bar item needs a loaded
        /// program, because its size comes from the program's dimensions. It receives the smaller
        /// side of the program, 1080 for a 1920x1080 program, and the height part of the computed
        /// size. Anything else returns null.
        /// </summary>
        private WidgetData CreateWidgetData(object item)
        {
            if (item is WidgetMediaStore store)
            {
                return WidgetDataManager.Instance.CreateWidgetData(new DragWidgetItem<WidgetMediaStore>(WidgetTabType.Media, store));
            }
            if (item is DragWidgetItem<DragItemData> { ItemData: not null } widget && playListModel != null)
            {
                var size = WidgetDataManager.Instance.GetWidgetWidthAndHeight(widget.ItemData.MediaType, (int)playListModel.Width, (int)playListModel.Height);
                return WidgetDataManager.Instance.CreateWidgetData(widget, (int)Math.Min(playListModel.Width, playListModel.Height), ProgramType, size.Item2);
            }
            return null;
        }

        /// <summary>组件放进窗口（为 null 时放进半个节目大小的新窗口），如预览区的拖入</summary>
        private void AddWidgetsToWindow(WidgetContainerData container, List<WidgetData> widgets)
        {
            // An empty widget list or no loaded program adds nothing.
            if (widgets.Count == 0 || playListModel == null)
            {
                return;
            }
            // When no container is given, a new Guid becomes the parent id, so OnAddWidgetToArea
            // gets an id that matches no existing window. The layout is always half the program
            // size after an int cast and integer division: 1920x1080 gives 960x540, and a height
            // of 1081 gives 540.
            OnAddWidgetToArea(new AddWidgetResult
            {
                ParentUuid = (container?.Uuid ?? Guid.NewGuid()).ToString(),
                Layout = new WidgetLayout { Width = (int)playListModel.Width / 2, Height = (int)playListModel.Height / 2 },
                WidgetList = widgets,
            });
        }

        /// <summary>
        /// Change notification is raised only when the index really changes, so setting the same
        /// tab again does not fire bindings.
        /// </summary>
        public int SelectedTabIndex
        {
            get => _selectedTabIndex;
            set
            {
                if (_selectedTabIndex != value)
                {
                    _selectedTabIndex = value;
                    RaisePropertyChanged(nameof(SelectedTabIndex));
                }
            }
        }

        /// <summary>
        /// A tracking event is recorded only when a program with a non-blank name is open and the
        /// index moves to 0 or 1. Moving to any other index changes the value without tracking.
        /// </summary>
        public int SelectedPropertySettingIndex
        {
            get => _selectedPropertySettingIndex;
            set
            {
                if (_selectedPropertySettingIndex != value)
                {
                    var oldValue = _selectedPropertySettingIndex;
                    _selectedPropertySettingIndex = value;
                    RaisePropertyChanged(nameof(SelectedPropertySettingIndex));

                    if (!string.IsNullOrWhiteSpace(PlayListModel?.Name))
                    {
                        if (value == 0 && oldValue != 0)
                        {
                            TrackMediaEdit(MediaTypeManagerOperationType.ClickPropertyTab);
                        }
                        else if (value == 1 && oldValue != 1)
                        {
                            TrackMediaEdit(MediaTypeManagerOperationType.ClickPropertyTab);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 选择节目列表时，切换tab
        /// </summary>
        public ICommand TabSelectionChangedCommand
        {
            get
            {
                // Built once on first read and reused after that.
                if (tabSelectionChangedCommand == null)
                {
                    tabSelectionChangedCommand = new DelegateCommand<object>(MediumTabControlChanged);
                }
                return tabSelectionChangedCommand;
            }
        }

        /// <summary>
        /// 发布节目
        /// </summary>
        public ICommand PublishCommand
        {
            get
            {
                if (publishCommand == null)
                {
                    // Created once on first read; the command goes through the login check before
                    // publishing.
                    publishCommand = new DelegateCommand<object>(OnPublishCommand);
                }
                return publishCommand;
            }
        }
        /// <summary>
        /// 批量发布节目
        /// </summary>
        public ICommand BatchPublishCommand
        {
            get
            {
                if (batchPublishCommand == null)
                {
                    // Created once on first read; OnBatchPublishCommand opens the batch dialog.
                    batchPublishCommand = new DelegateCommand<object>(OnBatchPublishCommand);
                }
                return batchPublishCommand;
            }
        }

        //编辑区被动截图
        public async Task OnScreenShot()
        {
            // All three of scene, screenshot action and program must exist, or nothing is
            // captured. The thumbnail is named after the scene Uuid and stored under the program
            // Uuid. The fixed 160 ms wait runs before control returns to the publish paths that
            // await this method.
            if (SelectedSceneListItem != null &&
                ScenePageScreenShotAction != null &&
                PlayListModel != null)
            {
                var path = CommonFolderHelper.GetThumbnailPath($"{SelectedSceneListItem.Uuid}.jpg", PlayListModel.Uuid);
                ScenePageScreenShotAction(path);
                await Task.Delay(160);
                NLogHelper.LogInfo(LogModuleType.DeviceConnection, $"ScenePageScreenShotAction task await:{path}");
            }
        }
        /// <summary>
        /// If _deviceModel is offline or DeviceModel is online but not logged in, the login action
        /// is raised and nothing is published. Otherwise the open program is published; with no
        /// program open, the call is only logged.
        /// </summary>
        private void OnPublishCommand(object obj)
        {
            if (_deviceModel?.Status == DeviceStatus.Offline || DeviceModel?.Status == DeviceStatus.OnlineNotLogged)
            {
                LoginAction?.Invoke();
            }
            else if(PlayListModel != null)
            {
                OnPublishCommand(PlayListModel);
            }
            else
            {
                NLogHelper.LogInfo(LogModuleType.File,"PlayListModel is null");
                return;
            }
        }

        /// <summary>
        /// The order of steps matters. Related programs are cleared and the current one is moved to
        /// the top. The device-to-program link is written before the stored copy is read back, and
        /// the thumbnail is awaited before the publish starts. This method is async void, so
        /// callers cannot await it or catch its exceptions.
        /// </summary>
        private async void OnPublishCommand(PlayListData playListData)
        {
            if (SelectedTreeItemModel == null)
            {
                return;
            }

            DeviceModel deviceModel = SelectedTreeItemModel?.DeviceModel;
            if (deviceModel == null)
            {
                return;
            }
            ClearRelatedProgramsAction?.Invoke();
            TopSelectedRelatedProgramAction?.Invoke(playListData.Uuid);
            NLogHelper.LogDebug(LogModuleType.DeviceConnection, "发布节目，更新关联关系Sn" + deviceModel.Sn + ", Uuid=" + playListData.Uuid);
            NormalSingleton<PlayListService>.Instance.UpdateDeviceRelatedProgram(deviceModel.Sn, playListData.Uuid, 0);
            var dbModel = NormalSingleton<PlayListService>.Instance.GetPlayListDataByUuid(playListData.Uuid);
            // For JT programs the JT program id is copied from the stored record into the edited
            // data, and the partial-update flags go the other way. Both copies therefore agree
            // whichever one is published.
            if (playListData is JtPlayListData jtPlayListData)
            {
                if (dbModel is JtPlayListData dbJtPlayListData)
                {
                    jtPlayListData.JTProgramId = dbJtPlayListData.JTProgramId;
                    dbJtPlayListData.IsPartialUpdate = jtPlayListData.IsPartialUpdate;
                    dbJtPlayListData.PartialUpdateID = jtPlayListData.PartialUpdateID;
                }
            }


            await OnScreenShot();

            //开启发布
            var guid = Guid.NewGuid().ToString();
            // Each publish gets a new Guid. The stored record is published when one exists, and
            // the edited in-memory data only when it does not.
            Brireria.Core.Program.Publish.Publish.StartPublish(deviceModel, dbModel ?? playListData, guid);
            TrackPublishMediaType(dbModel ?? playListData);

            NLogHelper.LogInfo(LogModuleType.File, $"------------------------------------------{dbModel?.SceneItems[0].Page.Name} = {playListData?.SceneItems[0].Page.Name} ");
            // Once publishing has started, the error flag is cleared and both publish buttons are
            // disabled; this method does not enable them again.
            IsExsitPublishError = false;
            IsPublishButtonEnabled = false;
            IsBatchPublishButtonEnabled = false;
        }
        /// <summary>
        /// Needs a selected device and an open program. The related program list is updated and the
        /// thumbnail taken before the modal batch window opens.
        /// </summary>
        private async void OnBatchPublishCommand(object obj)
        {
            if (SelectedTreeItemModel == null)
            {
                return;
            }
            DeviceModel deviceModel = SelectedTreeItemModel?.DeviceModel;
            if (deviceModel == null || PlayListModel == null)
            {
                return;
            }

            ClearRelatedProgramsAction?.Invoke();
            TopSelectedRelatedProgramAction?.Invoke(PlayListModel.Uuid);

            await OnScreenShot();

            Window batchPublishWindow = new Brireria.UI.Program.View.BatchPublishWindow(deviceModel, PlayListModel);
            // The dialog is owned by the main window, so it stays in front of it and blocks it
            // while open.
            batchPublishWindow.Owner = System.Windows.Application.Current.MainWindow;
            batchPublishWindow.Closed += new EventHandler(batchPublishWindow_Close);
            var result = batchPublishWindow.ShowDialog();
            // The buttons are disabled only when the dialog returns true. The Closed handler still
            // runs on every close, whatever the result.
            if (result == true)
            {
                IsExsitPublishError = false;
                IsPublishButtonEnabled = false;
                IsBatchPublishButtonEnabled = false;
            }
        }
        private void batchPublishWindow_Close(object sender, EventArgs e)
        {
            // Raised on every close of the batch window, whether or not a publish was confirmed.
            if (PopupPublishAction != null)
            {
                PopupPublishAction();
            }
        }
        
        /// <summary>
        /// Paths that are not fully qualified are treated as local. A fully qualified path is local
        /// only when its root matches the name of a fixed drive. For "D:\media\a.mp4" on a fixed D
        /// drive, the root "D:\" matches and the result is true. A removable drive, or a UNC root
        /// such as "\\server\share", gives false.
        /// </summary>
        public static bool IsPathOnCurrentDevice(string path)
        {
            // 非绝对路径默认认为在当前设备（相对路径）
            if (!System.IO.Path.IsPathFullyQualified(path))
                return true;

            var pathRoot = System.IO.Path.GetPathRoot(path); // e.g. "C:\"

            // 获取当前所有固定磁盘的根路径
            var drives = System.IO.DriveInfo.GetDrives();
            // Only fixed drives are collected, so removable, network and optical drive roots never
            // count as local.
            var localRoots = new System.Collections.Generic.HashSet<string>();
            foreach (var d in drives)
            {
                if (d.DriveType == System.IO.DriveType.Fixed)
                    localRoots.Add(d.Name);
            }

            return localRoots.Contains(pathRoot);
        }
        #region 编辑区：拖拽功能

        public ICommand DeleteWidgetCommand { get; set; }
        public ICommand DivideWidgetCommand { get; set; }

        /// <summary>
        /// These commands are created here and not lazily, so their properties stay null until this
        /// method has run.
        /// </summary>
        private void BindingCommand()
        {
            AddMediaToEditArea = new DelegateCommand<object>(OnAddMediaToEditArea, (arg) => true);
            BorderDrawCommand = new DelegateCommand<object>(OnBorderDraw);
            DeleteWidgetCommand = new DelegateCommand<object>(DeleteWidget);
            DivideWidgetCommand = new DelegateCommand<object>(DivideWidget);
        }

        /// <summary>
        /// Moves one widget out of a window that holds several into a new window of its own. A
        /// window with one widget has nothing to split off. A page may hold at most 20 windows, and
        /// at that limit a warning is shown instead.
        /// </summary>
        private void DivideWidget(object obj)
        {
            if (containerSelected == null)
                return;

            if (containerSelected.Contents.Widgets.Count <= 1)
                return;

            if (SelectedSceneListItem?.Page.WidgetContainers.Count >= 20)
            {
                ResultBox.Instance.ShowResult(string.Format(ResourceDictionaryManager.GetResource("Program_MaxWindowCount", null), 20), ResultType.Warning);
                return;
            }
            // The new window is half the program size and starts at the origin.
            var screenLayout = new Layout()
            {
                x = "0",
                y = "0",
                width = (this.playListModel.Width / 2.0).ToString(),
                height = (this.playListModel.Height / 2.0).ToString(),
                screenHeight = this.playListModel.Height,
                screenWidth = this.playListModel.Width,
            };
            // If the selected window sits at the origin, the new one is placed at 12,12 so that
            // its corner does not land exactly on the selected window's corner.
            if (ContainerSelected.Layout.xNum == 0 && ContainerSelected.Layout.yNum == 0)
            {
                screenLayout = new Layout()
                {
                    x = "12",
                    y = "12",
                    width = (this.playListModel.Width / 2.0).ToString(),
                    height = (this.playListModel.Height / 2.0).ToString(),
                    screenHeight = this.playListModel.Height,
                    screenWidth = this.playListModel.Width,
                };
            }

            // A ZOrder one above the highest on the page puts the new window in front of all
            // others.
            WidgetContainerData newContainer = new WidgetContainerData()
            {
                Uuid = Guid.NewGuid(),
                ZOrder = _selectedSceneListItem.Page.WidgetContainers.Max(r => r.ZOrder) + 1,
                Layout = screenLayout
            };

            if (obj is not ListViewItem listViewItem)
            {
                return;
            }
            if (listViewItem.DataContext is not WidgetData dataContext) return;
            // The widget is put into the new window before DeleteWidget runs. DeleteWidget still
            // uses the old ContainerSelected, so it removes the widget from the old window only.
            // Assigning ContainerSelected any earlier would make it delete from the new window.
            newContainer.Contents.Widgets.Add(dataContext);
            dataContext.ZOrder = 1;
            _selectedSceneListItem.Page.WidgetContainers.Add(newContainer);

            DeleteWidget(obj);
            //增加预览
            AddWidgetContainerPreview(newContainer, false, true);
            ContainerSelected = newContainer;
            UpdateContainerSelectedScreenSize();
        }

        /// <summary>
        /// 增加容器的预览（同时增加widget预览）
        /// </summary>
        /// <param name="wcData">窗口容器数据</param>
        /// <param name="isSelect">是否选中（从文件添加或者从文件夹添加是选中的）</param>
        /// <param name="isCreate">是否是首次创建</param>
        private ContainerPreview AddWidgetContainerPreview(WidgetContainerData wcData, bool isSelect = false, bool isCreate = true, bool bindLayoutCallback = true)
        {
            //先给布局绑定回调函数
            if (bindLayoutCallback && wcData.Layout != null)
            {
                // The layout callback is bound first, so layout changes made while the preview is
                // built already reach RaiseDragHelperAndSelectImage.
                wcData.Layout.CallBack = RaiseDragHelperAndSelectImage;
            }
            //添加窗口预览
            ContainerPreview wcPreview = new ContainerPreview(wcData, isCreate);
            // Container previews are registered under the container Uuid string. This is the id
            // the widget previews below are attached to.
            PreviewManager.Instance.AddContainerPreview(wcData.Uuid.ToString(), wcPreview);

            //初始化窗口中包含的媒体预览
            for (int i = 0; i < wcData.Contents.Widgets.Count; i++)
            {
                // Widget previews that already exist are only initialised again. Missing ones are
                // created under this container's preview id.
                WidgetData wData = wcData.Contents.Widgets[i];
                //判断预览是否已存在，存在则直接初始化预览
                WidgetPreviewBase widgetPreview = PreviewManager.Instance.GetWidgetPreview(wData.Uuid.ToString());
                if (widgetPreview == null)
                {
                    AddWidgetPreview(wcPreview.GetId(), wData);
                }
                else
                {
                    widgetPreview.InitWidget();
                }
            }
            // 选中容器加边框
            if (isSelect)
            {
                // A selected container gets the selection border and is not started here; an
                // unselected one starts previewing at once.
                wcPreview.SetWidgetSelect(true);
            }
            else
            {
                wcPreview.StartPreview();
            }

            //设置为可操作
            wcPreview.SetWidgetContainerEnable(true);
            //设置窗口层级
            wcPreview.SetWidgetZ(wcData.ZOrder);

            return wcPreview;
        }
        public void SetTextAction(WidgetPropertyBaseViewModel widget)
        {
            // Only text property view models are hooked, so their edit action opens the shared
            // text editor through the overload below. Any other view model passes through
            // unchanged.
            if (widget is TextPropertyBaseViewModel viewModel)
            {
                viewModel.EditTextAction = SetTextAction;
            }
        }
        public void SetTextAction(TextPropertyBaseViewModel text)
        {
            // The editor is shown first. The widget it was editing is exited before it is loaded
            // with this text's content and settings.
            IsShowTextEdit = true;
            if (TextEdit != null)
            {
                TextEdit.ExitWidget();
                // Single-line mode falls back to false when no widget is selected. onConfirm
                // receives the value returned by text.OnConfirm() at this moment, not the method
                // itself.
                TextEdit.InitTextEditControl(
                    text,
                    textInfo: text.TextInfo,
                    isSingleLine: text.SelectWidget?.singleLine ?? false,
                    isJT: IsJT,
                    background: System.Windows.Media.Brushes.Black,
                    onConfirm: text.OnConfirm());
                // The alignment values and their change callbacks are copied over, so alignment
                // set in the editor goes back to the text view model.
                TextEdit.VerticalAliment = text.VerticalAliment;
                TextEdit.VerticalAlimentAction = text.VerAction;
                TextEdit.HorizontalAliment = text.HorizontalAliment;
                TextEdit.HorizontalAlimentAction = text.HorAction;
            }
        }
        public void SetExitTextAction()
        {
            // Closing text editing only hides the shared editor.
            HideTextEdit();
        }

        /// <summary>
        /// 删除控件
        /// </summary>
        public void DeleteWidget(object  obj)
        {

            // The parameter must be a ListViewItem whose DataContext is a WidgetData; anything
            // else is ignored.
            if (obj is not ListViewItem listViewItem)
            {
                return;
            }
            if (listViewItem.DataContext is not WidgetData dataContext) return;
            //1.清除预览。
            DeleteWidgetById(dataContext.Uuid.ToString(), ContainerSelected, SelectedSceneListItem);
            //2.清除数据
            if (ContainerSelected != null && ContainerSelected.Contents.Widgets.Count > 0)
            {
                // After the removal, the first widget still in the selected window becomes
                // selected. If the window is now empty, the selection is left as it was.
                SelectedWidgetItem = ContainerSelected.Contents.Widgets[0];
            }
            // The program is checked again after each deletion.
            ProgramRealTimeCheck();
        }

        /// <summary>
        /// 删除控件并移除预览
        /// </summary>
        /// <param name="uuid">WidgetData Uuid</param>
        /// <param name="widgetContainer">所属容器</param>
        /// <param name="sceneData">所属场景(为空使用当前选中场景)</param>
        private void DeleteWidgetById(string uuid, WidgetContainerData widgetContainer, SceneData sceneData = null)
        {
            // Without a widget id or a container, nothing is removed.
            if (string.IsNullOrEmpty(uuid) || widgetContainer == null)
            {
                return;
            }
            //1.清除预览
            PreviewManager.Instance.DisposeWidgetPreview(uuid, widgetContainer.Uuid.ToString());
            //2.清除数据
            var widget = widgetContainer.Contents.Widgets.FirstOrDefault(r => r.Uuid.ToString() == uuid);
            if (widget != null)
            {
                // If the deleted widget is the selected one, the text editor is hidden first, so
                // it is not left editing a widget that no longer exists.
                if (widget.Uuid == SelectedWidgetItem?.Uuid)
                {
                    HideTextEdit();
                }
                // Table media linked to the widget are removed before the widget leaves its
                // container.
                DeleteTableMedia(widget);
                widgetContainer.Contents?.Widgets?.Remove(widget);
            }

            //没有控件了，删除容器
            if (widgetContainer.Contents?.Widgets == null || widgetContainer.Contents.Widgets.Count == 0)
            {
                // An emptied window is deleted from the given scene, or from the selected scene
                // when none is given. This method calls SaveData only when the window is not
                // deleted, or when no scene is available to delete it from.
                var targetScene = sceneData ?? SelectedSceneListItem;
                if (targetScene != null)
                {
                    DeleteWidgetContainerById(widgetContainer.Uuid.ToString(), targetScene);
                }
                else
                {
                    SaveData(true);
                }
            }
            else
            {
                SaveData(true);
            }
        }

        /// <summary>
        /// AI水印节目预览删除按钮专用删除方法
        /// </summary>
        private void DeleteAllPlaylistWidgetById(string sceneUuid, string widgetContainerUuid, string widgetUuid)
        {
            // Used by the AI watermark preview. All three ids must be non-empty strings.
            if (string.IsNullOrEmpty(sceneUuid) || string.IsNullOrEmpty(widgetContainerUuid) || string.IsNullOrEmpty(widgetUuid))
                return;

            // The scene is found by Uuid in the open program, not taken from the selection, so a
            // widget on a scene that is not shown can be deleted.
            var sceneData = PlayListModel?.SceneItems.FirstOrDefault(x => x.Uuid.ToString() == sceneUuid);
            if (sceneData?.Page == null) return;

            var widgetContainer = sceneData.Page.WidgetContainers.FirstOrDefault(x => x.Uuid.ToString() == widgetContainerUuid);
            if (widgetContainer == null) return;

            // The resolved scene is passed on, so an emptied window is removed from that scene and
            // not from the selected one.
            DeleteWidgetById(widgetUuid, widgetContainer, sceneData);
        }

        public void OnWidgetRectChanged(PreviewWidgetRect rect)
        {
            // A rect with isDrag false that arrives while a drag is under way ends the drag. The
            // last rect is applied, the height handler runs if the height changed, IsDruging is
            // cleared and the program is saved, all on the dispatcher. A rect with isDrag false
            // when no drag is under way is ignored.
            if (IsDruging && !rect.isDrag)
            {

                NLogHelper.LogDebug(LogModuleType.HSerial,
                                   $"OnWidgetRectChanged:[id]{rect.id} [x]{rect.x} [y]{rect.y} [height]{rect.height} [width]{rect.width}");
                IsDruging = true;
                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    OnWidgetRectChangeImpl(rect);
                    // _conHeight holds the last height passed on, so the height handler runs only
                    // when the height really changes between drags.
                    if (_conHeight != rect.heightNum)
                    {
                        OnContainerLayoutHeightPropertyChanged((int)rect.height);
                        _conHeight = rect.heightNum;
                    }

                    IsDruging = false;
                    SaveData(true);
                });
            }
            else
            {
                // 拖拽中
                if (rect.isDrag)
                {
                    // During a drag, updates are throttled. While one dispatched update is still
                    // pending, IsUpdating is true and later rects are dropped. For rects r1, r2
                    // and r3 arriving before r1 is applied, only r1 is used, and the final rect
                    // with isDrag false still sets the exact end position.
                    IsDruging = rect.isDrag;
                    if (IsUpdating)
                    {
                        return;
                    }

                    IsUpdating = true;
                    Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        OnWidgetRectChangeImpl(rect);
                        IsUpdating = false;
                    });
                }
            }
        }

        private void OnWidgetRectChangeImpl(PreviewWidgetRect rect)
        {
            // The preview is looked up by the rect's id. A window preview and a widget preview
            // both update their ContainerLayout, and unknown ids are ignored.
            MediaWidgetBase widgetPreview = PreviewManager.Instance.GetWidgetPreviewById(rect.id);
            if (widgetPreview != null)
            {
                //容器的尺寸改变，仅仅是layout（包含窗口0的大小和位置layout）
                if (widgetPreview is ContainerPreview containerPreview)
                {
                    UpdateWidgetLayout(rect, containerPreview.ContainerLayout);
                }
                //窗口1：大小和位置，包括窗口1里面的元素大小一起改变的layout
                else if (widgetPreview is WidgetPreviewBase widgetPreviewBase)
                {
                    UpdateWidgetLayout(rect, widgetPreviewBase.ContainerLayout);
                }
            }
        }

        private void UpdateWidgetLayout(PreviewWidgetRect rect, Layout widgetLayout)
        {
            // The program size is copied into the layout first, so its numeric values are taken
            // relative to the current screen.
            widgetLayout.screenHeight = this.playListModel.Height;
            widgetLayout.screenWidth = this.playListModel.Width;
            // A coordinate string is overwritten only when its truncated integer differs. If
            // layout x is 100.4 and the rect x is 100.7, both truncate to 100 and nothing changes.
            // A rect x of 101.2 stores "101.2". Sub-pixel jitter therefore does not rewrite the
            // layout.
            if ((int)widgetLayout.xNum != (int)rect.xNum)
            {
                widgetLayout.x = rect.x.ToString();
            }

            if ((int)widgetLayout.yNum != (int)rect.yNum)
            {
                widgetLayout.y = rect.y.ToString();
            }

            if ((int)widgetLayout.widthNum != (int)rect.widthNum)
            {
                widgetLayout.width = rect.width.ToString();
            }

            if ((int)widgetLayout.heightNum != (int)rect.heightNum)
            {
                widgetLayout.height = rect.height.ToString();
            }
        }

        #endregion

        public ICommand SaveProgramCommand
        {
            get
            {
                // A new command object is returned on each read, not a cached one.
                return new DelegateCommand<object>(OnSaveProgram);
            }
        }
        private void OnSaveProgram(object obj)
        {
            // Saves with a page check and page duration recalculation. The edit is tracked only
            // when a program is loaded, and the success message is shown in every case.
            ForceSaveData(true);
            if (playListModel != null)
            {
                TrackProgramManagement(ProgramManagementOperationType.EditProgram, playListModel.Name, true);
            }
            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Program_SaveSuccess", null), ResultType.Success);
        }

        private void ForceSaveData(bool checkCurrentPage = true, bool recalculatePageDuration = true)
        {
            // Passes both flags straight to SaveData.
            SaveData(checkCurrentPage, recalculatePageDuration);
        }

        /// <summary>
        /// 保存节目数据
        /// </summary>
        public void SaveData(bool checkCurrentPage = true, bool recalculatePageDuration = true)
        {
            // The actual save work is done in SaveDataCore.
            SaveDataCore(checkCurrentPage, recalculatePageDuration);
        }
    }
}
