/*
 * Holds the container layering, layout, preview, partial-update and resolution logic of the
 * program editing view model. Z-order swaps update both the data and the matching Qt previews, and
 * can also swap the containers' places in the list. When the program and the device differ in
 * size, CheckResolutionIsAdaptive sets IsShowResolutionTip, and a device resolution message runs
 * that check again. ChangeResolution takes width and height ratios from the old program size,
 * writes the device size into the program, and scales every container layout through UpdateXYWH
 * and SetXYWH. It then saves, raises ProgramChanged and reloads only if the save succeeded, and
 * refreshes the related-program link either way.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using BLL.Program;
using Config.Messages;
using Microsoft.Practices.Composite.Presentation.Commands;
using Microsoft.WindowsAPICodePack.Dialogs;
using Newtonsoft.Json;
using Brireria.Base.Log;
using Brireria.Base.Utils.Helper;
using Brireria.Base.Utils.Models;
using Brireria.Core.Device;
using brireria.Core.Device.Model.Device;
using Brireria.Core.Program;
using Brireria.Core.Program.Model;
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models;
using Brireria.Core.Program.Models.JsonModel;
using Brireria.Core.Program.Models.JsonModel.DigitalClockMedia;
using Brireria.Core.Program.Models.JsonModel.WeatherMedia;
using Brireria.Core.Program.Models.JsonModel.WeatherMedia.RealTimeMedia;
using Brireria.UI.Common.Helper;
using Brireria.UI.Common.ViewModel;
using Brireria.UI.Program.Helper;
using Brireria.UI.Program.Models;
using Brireria.UI.Program.View.PartialUpdate;
using Brireria.UI.Program.ViewModel.PartialUpdate;
using Brireria.UI.Program.qt;
using Point = System.Windows.Point;
using Brireria.Core.ProgramImport.Model;
using PlayListData = Brireria.Core.Program.Model.Data.PlayListData;

#pragma warning disable SYSLIB1054

namespace Brireria.UI.Program.ViewModel
{
    /// <summary>
    /// 编辑节目 的ViewModel
    /// </summary>
    public partial class PlayListEditViewModel : UiDeviceSelectedViewModel
    {
        #region 界面交互命令

        /// <summary>
        /// For each listed z-order value, finds the first container that now has that value and
        /// swaps z-orders with newWC. Each lookup sees the earlier swaps: with newWC at 5, A at 3,
        /// B at 4 and list [3,4], the result is A=5, B=3, newWC=4.
        /// </summary>
        private static void ExchangeZOrderList(List<int> zOrderListTemp, WidgetContainerData newWC, ObservableCollection<WidgetContainerData> widgetContainerDatas)
        {
            foreach (var zOrder in zOrderListTemp)
            {
                var wc = widgetContainerDatas.FirstOrDefault(i => i.ZOrder == zOrder);
                if (wc != null)
                {
                    // Uses the overload without a collection, so list positions are not swapped
                    // one by one; the sort below restores the order instead.
                    ExchangeZOrder(wc, newWC);
                }
            }
            // Reorders the collection by the ZOrder key once all swaps are done, so list order
            // again follows layering.
            widgetContainerDatas.Sort(x => x.ZOrder);
        }

        /// <summary>
        /// 交换两个容器大小 zorder 
        /// </summary>
        /// <param name="oldWC"></param>
        /// <param name="newWC"></param>
        private static void ExchangeZOrder(WidgetContainerData oldWC, WidgetContainerData newWC, ObservableCollection<WidgetContainerData> containers = null)
        {
            (newWC.ZOrder, oldWC.ZOrder) = (oldWC.ZOrder, newWC.ZOrder);

            // 同步更新容器预览层级
            Brireria.UI.Program.qt.PreviewManager.Instance.GetContainerPreview(oldWC.Uuid.ToString())?.SetWidgetZ(oldWC.ZOrder);
            // The null-conditional skips containers that have no preview; the data swap above
            // still stands.
            Brireria.UI.Program.qt.PreviewManager.Instance.GetContainerPreview(newWC.Uuid.ToString())?.SetWidgetZ(newWC.ZOrder);

            // List positions are swapped only when the caller passes the collection; otherwise
            // only the z-order values change.
            if (containers != null)
            {
                ExchangeContainerPosition(oldWC, newWC, containers);
            }
        }

        /// <summary>
        /// 交换两个容器元素的位置
        /// </summary>
        /// <param name="container1">容器1</param>
        /// <param name="container2">容器2</param>
        /// <param name="containers">容器集合</param>
        private static void ExchangeContainerPosition(WidgetContainerData container1, WidgetContainerData container2, ObservableCollection<WidgetContainerData> containers)
        {
            // Missing arguments only log at debug level and leave the collection untouched.
            if (container1 == null || container2 == null || containers == null)
            {
                NLogHelper.LogDebug(LogModuleType.Project, $"交换容器位置失败: 参数为空 - container1={container1 != null}, container2={container2 != null}, containers={containers != null}");
                return;
            }

            // IndexOf finds each container's current slot; the two Move calls below need both
            // slots.
            int index1 = containers.IndexOf(container1);
            int index2 = containers.IndexOf(container2);

            // A container that is not in the collection ends the swap with no change.
            if (index1 == -1 || index2 == -1)
            {
                NLogHelper.LogDebug(LogModuleType.Project, $"交换容器位置失败: 容器不在集合中 - index1={index1}, index2={index2}, container1.Uuid={container1.Uuid}, container2.Uuid={container2.Uuid}");
                return;
            }

            // Swapping an element with itself would be a no-op, so it returns early.
            if (index1 == index2)
            {
                NLogHelper.LogDebug(LogModuleType.Project, $"交换容器位置取消: 同一元素无需交换 - index={index1}, container.Uuid={container1.Uuid}");
                return;
            }

            // 检查集合状态，避免并发修改导致的问题
            int originalCount = containers.Count;
            // The count taken just above is compared again before each Move, so the swap stops if
            // the collection changed size in between.
            NLogHelper.LogDebug(LogModuleType.Project, $"开始交换容器位置: index1={index1}, index2={index2}, count={originalCount}, container1.Uuid={container1.Uuid}, container2.Uuid={container2.Uuid}");

            // ObservableCollection has no swap, so two Move calls do it, each raising its own
            // change notification.
            try
            {
                // Example with index1=4 and index2=1: Move(4,1) puts container1 at 1 and pushes
                // container2 to 2, then Move(2,4) sends container2 to 4.
                if (index1 > index2)
                {
                    // index1 > index2 的情况
                    if (index1 >= containers.Count || index2 >= containers.Count || containers.Count != originalCount)
                    {
                        // Returning here leaves the collection unchanged.
                        NLogHelper.LogInfo(LogModuleType.Project, $"交换容器位置失败: 第一次 Move 前检查失败 - index1={index1}, index2={index2}, currentCount={containers.Count}, originalCount={originalCount}");
                        return;
                    }
                    // After this move, every item from index2 up to index1-1 sits one slot further
                    // right, container2 among them.
                    containers.Move(index1, index2);
                    NLogHelper.LogDebug(LogModuleType.Project, $"第一次 Move 完成: ({index1} -> {index2})");

                    // If this check returns, only the first move has been applied.
                    if (index1 >= containers.Count || containers.Count != originalCount)
                    {
                        NLogHelper.LogInfo(LogModuleType.Project, $"交换容器位置失败: 第二次 Move 前检查失败 - index1={index1}, currentCount={containers.Count}, originalCount={originalCount}");
                        return;
                    }
                    // index2+1 is container2's slot after the shift caused by the first move.
                    containers.Move(index2 + 1, index1);
                    NLogHelper.LogDebug(LogModuleType.Project, $"第二次 Move 完成: ({index2 + 1} -> {index1}), 交换成功");
                }
                else
                {
                    // index1 < index2 的情况
                    if (index2 >= containers.Count || index1 >= containers.Count || containers.Count != originalCount)
                    {
                        NLogHelper.LogInfo(LogModuleType.Project, $"交换容器位置失败: 第一次 Move 前检查失败 - index1={index1}, index2={index2}, currentCount={containers.Count}, originalCount={originalCount}");
                        return;
                    }
                    // Example with index1=1 and index2=4: Move(4,1) puts container2 at 1 and
                    // pushes container1 to 2, then Move(2,4) sends container1 to 4.
                    containers.Move(index2, index1);
                    NLogHelper.LogDebug(LogModuleType.Project, $"第一次 Move 完成: ({index2} -> {index1})");

                    if (index2 >= containers.Count || containers.Count != originalCount)
                    {
                        NLogHelper.LogInfo(LogModuleType.Project, $"交换容器位置失败: 第二次 Move 前检查失败 - index2={index2}, currentCount={containers.Count}, originalCount={originalCount}");
                        return;
                    }
                    // index1+1 is container1's slot after the first move shifted it right.
                    containers.Move(index1 + 1, index2);
                    NLogHelper.LogDebug(LogModuleType.Project, $"第二次 Move 完成: ({index1 + 1} -> {index2}), 交换成功");
                }
            }
            catch (ArgumentOutOfRangeException ex)
            {
                // Only out-of-range errors are caught and logged; any other exception from Move
                // propagates to the caller.
                NLogHelper.LogError(LogModuleType.Project, $"交换容器位置时索引越界: index1={index1}, index2={index2}, count={containers.Count}", ex);
            }
        }
        /// <summary>
        /// 获取zOrder列表用于比较
        /// </summary>
        private static void GetZOrderList(List<int> zOrderList, SceneData sceneData)
        {
            // Appends to the caller's list without clearing it, in the scene's container order.
            foreach (var item in sceneData.Page.WidgetContainers)
            {
                // Null container entries are skipped, so the list can be shorter than the
                // container collection.
                if (item != null)
                {
                    zOrderList.Add(item.ZOrder);
                }
            }
        }

        /// <summary>
        /// 设置大小坐标，播控内容发生变化，需要重新加载
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        private void SetSelectWidgetContainerLayout(int x = -1, int y = -1, int width = -1, int height = -1)
        {
            // With no selected container nothing is changed or saved.
            if (ContainerSelected is null)
            {
                return;
            }
            // The preview may be missing; the data fields are still updated and only the preview
            // calls are skipped.
            ContainerPreview containerPreview = PreviewManager.Instance.GetContainerPreview(ContainerSelected.Uuid.ToString());
            // -1 means leave this value as it is, so a coordinate of -1 can never be set through
            // this method.
            if (x != -1)
            {
                ContainerSelected.Layout.x = x.ToString();
                containerPreview?.SetWidgetX(x);
            }

            if (y != -1)
            {
                ContainerSelected.Layout.y = y.ToString();
                containerPreview?.SetWidgetY(y);
            }

            if (width != -1)
            {
                ContainerSelected.Layout.width = width.ToString();
                containerPreview?.SetWidgetWidth(width);
            }

            if (height != -1)
            {
                ContainerSelected.Layout.height = height.ToString();
                containerPreview?.SetWidgetHeight(height);
            }
            // Saves after all fields are written, before the layout change is announced.
            SaveData();
            // Rebuilds the layout from the stored strings, not from the arguments, so values that
            // were not changed are included too. Each one is parsed as a float and truncated, for
            // example "12.7" becomes 12.
            WidgetLayout widgetLayout = new WidgetLayout();
            widgetLayout.X = (int)Convert.ToSingle(ContainerSelected.Layout.x);
            widgetLayout.Y = (int)Convert.ToSingle(ContainerSelected.Layout.y);
            widgetLayout.Width = (int)Convert.ToSingle(ContainerSelected.Layout.width);
            widgetLayout.Height = (int)Convert.ToSingle(ContainerSelected.Layout.height);
            // Passes the same layout as both pressed and released, so listeners see the final
            // position with no drag offset.
            OnDragInfoChanged(new DragInfoChangedResult()
            {
                Id = ContainerSelected.Uuid.ToString(),
                Released = widgetLayout,
                Pressed = widgetLayout
            });
        }
        #endregion 界面交互命令

        #region 绑定命令

        /// <summary>
        /// 播放预览节目
        /// </summary>
        public ICommand ProgramPreviewCommand => _programPreviewCommand ?? (_programPreviewCommand = new DelegateCommand<object>(OnProgramProgramPreviewCommand));

        /// <summary>
        /// Returns with no tracking and no preview when no program or scene is selected.
        /// </summary>
        private void OnProgramProgramPreviewCommand(object obj)
        {
            if (playListModel == null || SelectedSceneListItem == null) return;

            // Records the preview in tracking before the preview window is started or brought to
            // the front.
            TrackProgramManagement(Base.TrackingPoint.Models.Enums.ProgramManagementOperationType.PreviewProgram, playListModel.Name, true, string.Empty);

            //用于直接预览播放按钮
            Brireria.Core.Program.Publish.Preview.TryStartOrActivatePreview(playListModel, DeviceModel, _selectSceneIndex);
        }

        #endregion 绑定命令

        /// <summary>
        /// Always reports true, and any value that is set is ignored.
        /// </summary>
        public bool PreviewingIsEnabled
        {
            get { return true; }
            set { }
        }
        /// <summary>
        /// Raises a change notification through SetProperty when the value changes.
        /// </summary>
        public bool IsJT
        {
            get => _isJT;
            set => SetProperty(ref _isJT, value);
        }


        /// <summary>
        /// 局部更新
        /// </summary>
        public ICommand PartialUpdateCommand =>
            _partialUpdateCommand ?? (_partialUpdateCommand = new DelegateCommand<object>(OnPartialUpdateCommand));

        /// <summary>
        /// Checks Offline on the field and OnlineNotLogged on the property. Either state runs the
        /// login action and skips the dialog.
        /// </summary>
        private void OnPartialUpdateCommand(object obj)
        {
            if (_deviceModel?.Status == DeviceStatus.Offline || DeviceModel?.Status == DeviceStatus.OnlineNotLogged)
            {
                LoginAction?.Invoke();
                return;
            }
            // The dialog only opens if its DataContext is a PartialUpdateViewModel; otherwise the
            // command does nothing.
            PartialUpdateView view = new PartialUpdateView();
            if (view.DataContext is PartialUpdateViewModel vm)
            {
                // The dialog's own publish button sends this program straight to the chosen slot.
                vm.PlayListModel = PlayListModel;
                // Modal: the code below runs after the dialog closes.
                view.ShowDialog();
                // Publishing from here happens only when the dialog closed with a true result.
                if (view.DialogResult == true)
                {
                    //执行选中的snIndex内容
                    if (this.PlayListModel != null)
                    {
                        // Only JtPlayListData programs are published after the dialog; other
                        // program types publish nothing here.
                        if (this.PlayListModel is JtPlayListData jtPlayListData)
                        {

                            // Sets the partial-update flags on a copy, so the program being edited
                            // keeps its own values.
                            JtPlayListData pllData = jtPlayListData.CopyObject();
                            pllData.IsPartialUpdate = true;
                            // The partial-update ID is the count returned by GetCheckedCount on
                            // the dialog's view model.
                            pllData.PartialUpdateID = vm.GetCheckedCount();
                            OnPublishCommand(pllData);
                        }
                    }
                }
            }
        }

        #region 分辨率调整

        /// <summary>
        /// A change is logged only when the value actually differs, but SetProperty runs every
        /// time.
        /// </summary>
        public bool IsShowResolutionTip
        {
            get { return this._isShowResolutionTip; }
            set
            {
                if (this._isShowResolutionTip != value)
                {
                    NLogHelper.LogDebug(LogModuleType.Project, $"分辨率闪烁: IsShowResolutionTip 状态变化，从 {this._isShowResolutionTip} 变为 {value}");
                }
                SetProperty(ref _isShowResolutionTip, value);
            }
        }
        /// <summary>
        /// 检查分辨率与设备分辨率是否一致
        /// </summary>
        /// <param name="playListData">可选节目；未传则使用当前编辑的 <see cref="PlayListModel"/>，避免发布回调时误用仍为旧库尺寸的内存节目</param>
        public void CheckResolutionIsAdaptive(DeviceModel deviceModel, PlayListData playListData = null)
        {
            // An explicit program takes priority; otherwise the program currently being edited is
            // checked.
            var playList = playListData ?? PlayListModel;
            NLogHelper.LogDebug(LogModuleType.Project, $"分辨率闪烁: 开始检查分辨率，DeviceModel={(deviceModel != null ? $"{deviceModel.Sn}({deviceModel.Width}x{deviceModel.Height})" : "null")}，使用的节目数据={(playList != null ? $"{playList.Uuid}({playList.Width}x{playList.Height})" : "null")}，传入的playListData={(playListData != null ? $"{playListData.Uuid}({playListData.Width}x{playListData.Height})" : "null")}，当前PlayListModel={(PlayListModel != null ? $"{PlayListModel.Uuid}({PlayListModel.Width}x{PlayListModel.Height})" : "null")}");

            // With no device or no program the tip keeps its current state.
            if (deviceModel == null || playList == null)
            {
                NLogHelper.LogDebug(LogModuleType.Project, $"分辨率闪烁: CheckResolutionIsAdaptive DeviceModel or playList is null，DeviceModel={deviceModel != null}，playList={playList != null}");
                return;
            }

            // A difference in either width or height counts as a mismatch.
            bool resolutionMismatch = (deviceModel.Width != playList.Width || deviceModel.Height != playList.Height);
            // The tip is shown only for programs whose import status is ImportSuccess. For
            // example, a 1920x1080 device and a 1280x720 program with that status show it; equal
            // sizes hide it.
            bool canShow = resolutionMismatch && (playList.ImportTaskStatus == (int)ProgramImportFromDeviceTaskStatus.ImportSuccess);

            NLogHelper.LogDebug(LogModuleType.Project, $"分辨率闪烁: CheckResolutionIsAdaptive 结果 resolutionMismatch={resolutionMismatch}(设备:{deviceModel.Width}x{deviceModel.Height}，节目:{playList.Width}x{playList.Height})，ImportTaskStatus={playList.ImportTaskStatus}，canShow={canShow}");
            // Also writes false when there is no mismatch, which hides a tip shown earlier.
            IsShowResolutionTip = canShow;
            NLogHelper.LogDebug(LogModuleType.Project, $"分辨率闪烁: 分辨率检查完成，IsShowResolutionTip={IsShowResolutionTip}");
        }

        /// <summary>
        /// 设备分辨率变更：重新检查分辨率提示
        /// </summary>
        private void OnDeviceScreenResolutionChanged(object sender, global::Base.MessageCenter.MessageEventArgs message)
        {
            // Messages whose data is not a resolution change are ignored.
            if (!(message.Data is DeviceResolutionChangedMessage msg))
            {
                return;
            }
            NLogHelper.LogDebug(LogModuleType.Project, $"分辨率提示刷新: 收到设备分辨率变更消息 sn={msg.Sn} size={msg.Width}x{msg.Height} 当前设备={_deviceModel?.Sn ?? "null"}");

            // Without a device or a program there is nothing to compare against.
            if (_deviceModel == null || PlayListModel == null)
            {
                return;
            }
            // Exact ordinal Sn match: changes from other devices leave this editor alone.
            if (!string.Equals(_deviceModel.Sn, msg.Sn, StringComparison.Ordinal))
            {
                return;
            }
            NLogHelper.LogDebug(LogModuleType.Project, "分辨率提示刷新: 命中当前设备，执行 CheckResolutionIsAdaptive sn=" + _deviceModel.Sn);
            // The device model is passed as it is; this code does not write the message's size
            // into it.
            CheckResolutionIsAdaptive(_deviceModel, PlayListModel);
        }

        /// <summary>
        /// Builds a new command on every get, and it can always run. It only hides the tip and
        /// leaves the program as it is.
        /// </summary>
        public ICommand CloseResolutionTip
        {
            get
            {
                return new DelegateCommand<object>(
                                obj =>
                                {
                                    NLogHelper.LogDebug(LogModuleType.Project, $"分辨率闪烁: 用户关闭分辨率提示，PlayListModel={(PlayListModel == null ? "null" : PlayListModel.Uuid ?? "")}");
                                    IsShowResolutionTip = false;
                                },
                                arg => true
                            );
            }
        }

        /// <summary>
        /// ChangeResolution raises this only after the program was saved successfully, passing the
        /// updated program.
        /// </summary>
        public event Action<PlayListData> ProgramChanged;

        /// <summary>
        /// 修改节目分辨率
        /// </summary>

        public ICommand ChangeResolution
        {
            // Builds a new command on every get, and it can always run.
            get
            {
                return new DelegateCommand<object>(
                                obj =>
                                {
                                    // The tip is hidden first, so it stays hidden even if the
                                    // method returns early below.
                                    IsShowResolutionTip = false;
                                    if (DeviceModel == null || PlayListModel == null)
                                    {
                                        NLogHelper.LogInfo(LogModuleType.Project, "ChangeResolution DeviceModel or PlayListModel is null");
                                        return;
                                    }

                                    // 计算最新偏移量
                                    double offsethronew = Convert.ToDouble(DeviceModel.Height) / Convert.ToDouble(PlayListModel.Height);
                                    // Both ratios are taken before the program size is
                                    // overwritten. For example, a 1920x1080 device and a 1280x720
                                    // program give 1.5 and 1.5.
                                    double offsetwronew = Convert.ToDouble(DeviceModel.Width) / Convert.ToDouble(PlayListModel.Width);
                                    // Writes the new size before UpdateXYWH, which reads the
                                    // program's size as the new screen size for every layout.
                                    PlayListModel.Height = Convert.ToDouble(DeviceModel.Height);
                                    PlayListModel.Width = Convert.ToDouble(DeviceModel.Width);
                                    NLogHelper.LogInfo(LogModuleType.Project, $"DeviceModel.Height={DeviceModel.Height},DeviceModel.Width={DeviceModel.Width} ");

                                    // 更新xywh
                                    UpdateXYWH(PlayListModel, offsetwronew, offsethronew);
                                    string changeDiagnostics = $"ChangeResolution Uuid={PlayListModel.Uuid} 目标分辨率={PlayListModel.Width}x{PlayListModel.Height} 设备={DeviceModel.Width}x{DeviceModel.Height}";
                                    NLogHelper.LogInfo(LogModuleType.Project, $"{changeDiagnostics} | 步骤1 UpdateXYWH 后内存分辨率={PlayListModel.Width}x{PlayListModel.Height}");

                                    // Saves the scaled program; whether ProgramChanged is raised
                                    // and LoadParams runs depends on the result.
                                    bool ok_saveUpdatePlayList = UpdatePlayList();
                                    NLogHelper.LogInfo(LogModuleType.Project, $"{changeDiagnostics} | 步骤2 UpdatePlayList 结果={(ok_saveUpdatePlayList ? "成功" : "失败")} 当前内存分辨率={PlayListModel?.Width}x{PlayListModel?.Height}");

                                    if (!ok_saveUpdatePlayList)
                                    {
                                        NLogHelper.LogInfo(LogModuleType.Project, $"实时更新节目数据失败");
                                    }
                                    else
                                    {
                                        // Listeners are told only when the save succeeded.
                                        ProgramChanged?.Invoke(PlayListModel);
                                    }

                                    if (ok_saveUpdatePlayList)
                                    {
                                        TrackMediaEdit(Base.TrackingPoint.Models.Enums.MediaTypeManagerOperationType.ChangeScreenResolution, string.Empty, $"{PlayListModel.Width}x{PlayListModel.Height}");
                                        NLogHelper.LogInfo(LogModuleType.Project, $"{changeDiagnostics} | 步骤3 调用 LoadParams(index={_selectSceneIndex})（库已为新分辨率后再合并）");
                                        // Reloads the current scene from the saved data, which now
                                        // holds the new resolution.
                                        LoadParams(PlayListModel, _selectSceneIndex);
                                        NLogHelper.LogInfo(LogModuleType.Project, $"{changeDiagnostics} | 步骤4 收尾前内存分辨率={PlayListModel?.Width}x{PlayListModel?.Height}");
                                    }
                                    else
                                    {
                                        NLogHelper.LogWarn(LogModuleType.Project, $"{changeDiagnostics} | 步骤3 跳过 LoadParams：保存失败时合并库数据会用旧分辨率覆盖当前内存");
                                    }

                                    // 切换完分辨率之后，更新关联节目，避免ChangeResolution后未重新选择节目时，无法更新关联节目
                                    if (PlayListModel != null)
                                    {
                                        // Runs whether or not the save succeeded. It clears the
                                        // related programs, puts this program on top and records
                                        // it for the device with 0 as the last argument.
                                        NLogHelper.LogInfo(LogModuleType.Project, $"修改节目分辨率，更新关联关系Sn=" + DeviceModel.Sn + ",Uuid=" + PlayListModel.Uuid);
                                        ClearRelatedProgramsAction?.Invoke();
                                        TopSelectedRelatedProgramAction?.Invoke(PlayListModel.Uuid);
                                        NormalSingleton<PlayListService>.Instance.UpdateDeviceRelatedProgram(DeviceModel.Sn, PlayListModel.Uuid, 0);
                                    }
                                },
                                arg => true
                            );
            }
        }

        /// <summary>
        /// Walks copies of the scene, container and widget lists and scales each container layout.
        /// The program's Height and Width are passed as the screen size, and they already hold the
        /// device size.
        /// </summary>
        private static void UpdateXYWH(PlayListData playListData, double offsetw, double offseth)
        {
            List<SceneData> sceneDatas = playListData.SceneItems.ToList();
            foreach (var sceneData in sceneDatas)
            {
                List<WidgetContainerData> containerDatas = sceneData.Page.WidgetContainers.ToList();
                foreach (WidgetContainerData containerData in containerDatas)
                {
                    SetXYWH(containerData.Layout, offsetw, offseth, playListData.Height, playListData.Width);
                    var widgets = containerData.Contents.Widgets.ToList();
                    foreach (var widget in widgets)
                    {
                        // Real-time media widgets take the scaled container height and then
                        // recalculate their visibility; other widget types are left as they are.
                        var rt = widget.Metadata as RealTimeMediaInfo;
                        if (rt != null)
                        {
                            rt._height = Convert.ToInt32(containerData.Layout.height);
                            rt.CalcRTVisible();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 更新xywh的值
        /// </summary>
        private static void SetXYWH(Layout layout, double offsetw, double offseth, double height, double width)
        {
            // The limits below use the new screen size but the old x, y, width and height, because
            // Setxyzwh scales those last; RefreshMax then recomputes them from the scaled values.
            layout.screenHeight = height;
            layout.screenWidth = width;
            // Example: a new screen 1920 wide and an old width of 400 give an XMax of 1520.
            layout.XMax = Convert.ToInt32(Math.Ceiling(layout.screenWidth - Convert.ToDouble(layout.width)));
            layout.YMax = Convert.ToInt32(Math.Ceiling(layout.screenHeight - Convert.ToDouble(layout.height)));
            layout.WMax = Convert.ToInt32(Math.Ceiling(layout.screenWidth - Convert.ToDouble(layout.x)));
            layout.HMax = Convert.ToInt32(Math.Ceiling(layout.screenHeight - Convert.ToDouble(layout.y)));
            // Each value is multiplied by its ratio and converted to an integer with
            // Convert.ToInt32, which rounds to the nearest value with ties going to even. For
            // example, x 100 at 1.5 becomes 150 and y 75 at 1.5 becomes 112.
            layout.Setxyzwh((Convert.ToInt32(Convert.ToDouble(layout.x) * offsetw)).ToString().Replace(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, "."),
                            (Convert.ToInt32(Convert.ToDouble(layout.y) * offseth)).ToString().Replace(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, "."),
                            (Convert.ToInt32(Convert.ToDouble(layout.width) * offsetw)).ToString().Replace(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, "."),
                            (Convert.ToInt32(Convert.ToDouble(layout.height) * offseth)).ToString().Replace(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, "."));
            layout.RefreshMax();
        }

        #endregion 分辨率调整

        #region 滚动条

        /// <summary>
        /// Passes the value to SetBorderScrollSpeed only when SetProperty reports that it changed.
        /// </summary>
        public double BorderScrollSpeed
        {
            get { return _borderScrollSpeed; }
            set
            {
                if (SetProperty(ref _borderScrollSpeed, value))
                {
                    SetBorderScrollSpeed(value);
                }
            }
        }

        /// <summary>
        /// Passes the value to SetBorderWidth only when SetProperty reports that it changed.
        /// </summary>
        public double BorderWidth
        {
            get { return _borderWidth; }
            set
            {
                if (SetProperty(ref _borderWidth, value))
                {
                    SetBorderWidth(value);
                }
            }
        }

        #endregion 滚动条
    }
}
