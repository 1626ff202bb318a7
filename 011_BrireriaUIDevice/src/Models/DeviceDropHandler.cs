/*
 * Acts as the drag-and-drop target for a tree of groups and devices built on
 * GongSolutions.Wpf.DragDrop. DragOver inspects the dragged node, the hovered node and the insert
 * position to choose an effect and an adorner. Drop repeats the same classification and hands the
 * actual moves to the DeviceListService singleton. A drag counts as a batch when the attached view
 * model is in multi-select mode with at least two selected devices that include the dragged one.
 * Group nesting depth is checked only at drop time against maxGroupLevel, and over-deep or
 * same-name cases open modal dialogs whose confirm callbacks perform the move.
 */
using GongSolutions.Wpf.DragDrop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.View;
using Brireria.UI.Device.ViewModel;
using Brireria.UI.Device.ViewModel.List;
using Brireria.Bll.Model.Device;
using Brireria.Base.TrackingPoint.Helper;
using Brireria.Base.TrackingPoint.Models.Enums;
using Brireria.Base.Utils.Helper;
using Brireria.Bll.Device;
using Brireria.Base.TrackingPoint;
using Brireria.Base.Log;
using Config;

namespace Brireria.UI.Device.Models
{
    public class DeviceDropHandler : IDropTarget
    {
        /// <summary>
        /// Supplies IsMultiSelectMode and SelectedDevices for batch detection; it stays null when
        /// the parameterless constructor is used, which makes every drag a single-item drag.
        /// </summary>
        private readonly AbsDeviceListViewModel _viewModel;
        /// <summary>
        /// Upper bound on group nesting, shared by the three depth checks in Drop; a move is
        /// refused only when the computed depth exceeds it, so a depth of exactly 2 is still
        /// accepted.
        /// </summary>
        private static readonly int maxGroupLevel = 2;
        public DeviceDropHandler(){}

        public DeviceDropHandler(AbsDeviceListViewModel viewModel)
        {
            _viewModel = viewModel;
        }
        /// <summary>
        /// 拖动中
        /// </summary>
        /// <param name="dropInfo"></param>
        public void DragOver(IDropInfo dropInfo)
        {
            // Without drop or drag info there is nothing to classify, so the method returns
            // without setting Effects.
            if (dropInfo == null || dropInfo?.DragInfo == null)
            {
                NLogHelper.LogDebug($"DragOver参数为空!!!");
                return;
            }
            //拖动到的对象
            var sourceItem = dropInfo.Data as TreeItemModel; //拖动的源
            var targetItem = dropInfo.TargetItem as TreeItemModel; //拖动到目标
            // Data or a target that is not a tree node is ignored the same way.
            if (sourceItem == null || targetItem == null)
            {
                NLogHelper.LogDebug($"DragOver源或目标为空!!!");
                return;
            }

            // 源与目标相同：禁止拖放
            if (sourceItem == targetItem)
            {
                NLogHelper.LogDebug($"DragOver分组【{sourceItem.Name}】拖动到分组【{targetItem.Name}】源与目标相同");
                dropInfo.Effects = DragDropEffects.None;
                return;
            }

            //防止父级拖动到子集
            if (sourceItem.Pid == targetItem.Id)
            {
                NLogHelper.LogDebug($"DragOver分组【{sourceItem.Name}】拖动到分组【{targetItem.Name}】子拖到父禁止");
                dropInfo.Effects = DragDropEffects.None;
                return;
            }
            //防止子集拖动到父级
            if (sourceItem.Id == targetItem.Pid)
            {
                NLogHelper.LogDebug($"DragOver分组【{sourceItem.Name}】拖动到分组【{targetItem.Name}】父拖到子禁止");
                dropInfo.Effects = DragDropEffects.None;
                return;
            }

            //获取选中的设备列表
            var selectedDevices = GetSelectedDevicesForDrag(sourceItem);

            //批量拖动逻辑
            if (selectedDevices.Count > 1)
            {
                // Batch rules replace the per-kind rules below entirely, even when the target is a
                // group.
                BatchDevicesDragOverInfo(selectedDevices, targetItem, dropInfo);
                return;
            }


            // 分组到分组（含降级/升级等跨组拖动）：允许所有跨组拖动，具体规则由 Drop 阶段判断
            if (sourceItem.IsGroup && targetItem.IsGroup)
            {
                GroupToGroupOverInfo(dropInfo, sourceItem, targetItem);
            }
            //分组拖动到设备逻辑
            else if (sourceItem.IsGroup && !targetItem.IsGroup)
            {
                // The casts assume IsGroup agrees with the runtime type: a group source must be a
                // TreeGroupItemModel and a non-group target a TreeDeviceItemModel.
                GroupToDeviceOverInfo((TreeGroupItemModel)sourceItem, (TreeDeviceItemModel)targetItem, dropInfo);
            }
            else if (!sourceItem.IsGroup && targetItem.IsGroup)
            {
                //设备拖动到分组逻辑
                DeviceToGroupOverInfo(dropInfo, sourceItem, targetItem);
            }
            else
            {
                //设备拖动到设备逻辑
                DeviceToDeviceOverInfo((TreeDeviceItemModel)sourceItem, (TreeDeviceItemModel)targetItem, dropInfo);
            }
        }

        /// <summary>
        /// 批量拖动逻辑
        /// </summary>
        /// <param name="devices">拖动的设备列表</param>
        /// <param name="targetItem">目标节点</param>
        /// <param name="dropInfo">拖动信息</param>
        private static void BatchDevicesDragOverInfo(List<TreeDeviceItemModel> devices, TreeItemModel targetItem, IDropInfo dropInfo)
        {
            // This is null when the target is a group, and the membership test below then
            // short-circuits.
            var targetDevice = targetItem as TreeDeviceItemModel;

            // 目标设备为批量中的任意设备时，禁止拖入
            if (targetDevice != null && devices.Any(d => string.Equals(d.Id, targetDevice.Id, StringComparison.Ordinal)))
            {
                // Dropping a batch onto one of its own members is refused; devices are matched by
                // ordinal Id comparison, not by reference.
                dropInfo.Effects = DragDropEffects.None;
                return;
            }

            if (targetItem.IsGroup)
            {
                // 批量拖动到分组
                bool shouldCopy = DefaultDropHandler.ShouldCopyData(dropInfo);
                // ShouldCopyData is the library's default copy-versus-move decision for the
                // current drag, so the cursor shows Copy or Move accordingly; Drop itself does not
                // read Effects.
                dropInfo.Effects = shouldCopy ? DragDropEffects.Copy : DragDropEffects.Move;

                // Centre means the pointer is over the middle of the group row, so the inside
                // adorner is used; otherwise a line before or after the row is drawn.
                if (dropInfo.InsertPosition.HasFlag(RelativeInsertPosition.TargetItemCenter))
                {
                    // Adorner types come in light and dark pairs picked by the current app theme;
                    // every branch in this class repeats the same theme test.
                    dropInfo.DropTargetAdorner = CommonAppConfig.AppCurrentThemeType == Config.AppThemeType.Light
                        ? typeof(LightInsideDropTargetAdorner) : typeof(DarkInsideDropTargetAdorner);
                }
                else
                {
                    dropInfo.DropTargetAdorner = CommonAppConfig.AppCurrentThemeType == Config.AppThemeType.Light
                        ? typeof(LightBeforeAfterDropTargetAdorner) : typeof(DarkBeforeAfterDropTargetAdorner);
                }
                // Setting the hint state to Active together with the Hint adorner shows the
                // library's drop hint over the target.
                dropInfo.DropTargetHintState = DropHintState.Active;
                dropInfo.DropTargetHintAdorner = DropTargetAdorners.Hint;
            }
            else
            {
                // 批量拖动到设备
                if (dropInfo.InsertPosition.HasFlag(RelativeInsertPosition.TargetItemCenter))
                {
                    // A batch cannot go inside a device; only positions before or after it are
                    // accepted.
                    dropInfo.Effects = DragDropEffects.None;
                    return;
                }

                bool shouldCopy = DefaultDropHandler.ShouldCopyData(dropInfo);
                dropInfo.Effects = shouldCopy ? DragDropEffects.Copy : DragDropEffects.Move;
                dropInfo.DropTargetAdorner = CommonAppConfig.AppCurrentThemeType == Config.AppThemeType.Light
                    ? typeof(LightBeforeAfterDropTargetAdorner) : typeof(DarkBeforeAfterDropTargetAdorner);
                dropInfo.DropTargetHintState = DropHintState.Active;
                dropInfo.DropTargetHintAdorner = DropTargetAdorners.Hint;
            }
        }

        /// <summary>
        /// 设备拖到分组
        /// </summary>
        /// <param name="dropInfo"></param>
        /// <param name="sourceItem"></param>
        /// <param name="targetItem"></param>
        private static void DeviceToGroupOverInfo(IDropInfo dropInfo, TreeItemModel sourceItem, TreeItemModel targetItem)
        {
            // Both branches allow the drop with the same effect; only the adorner differs, inside
            // for the group's centre and a between-rows line otherwise.
            if (dropInfo.InsertPosition.HasFlag(RelativeInsertPosition.TargetItemCenter))
            {
                var shouldCopy = DefaultDropHandler.ShouldCopyData(dropInfo);
                dropInfo.Effects = shouldCopy ? DragDropEffects.Copy : DragDropEffects.Move;
                dropInfo.DropTargetAdorner = CommonAppConfig.AppCurrentThemeType == Config.AppThemeType.Light
                    ? typeof(LightInsideDropTargetAdorner)
                    : typeof(DarkInsideDropTargetAdorner);
                dropInfo.DropTargetHintState = DropHintState.Active;
                dropInfo.DropTargetHintAdorner = DropTargetAdorners.Hint;
            }
            else
            {
                //拖放到两条线中间
                var shouldCopy = DefaultDropHandler.ShouldCopyData(dropInfo);
                dropInfo.Effects = shouldCopy ? DragDropEffects.Copy : DragDropEffects.Move;
                dropInfo.DropTargetAdorner = CommonAppConfig.AppCurrentThemeType == Config.AppThemeType.Light
                    ? typeof(LightBeforeAfterDropTargetAdorner)
                    : typeof(DarkBeforeAfterDropTargetAdorner);
                dropInfo.DropTargetHintState = DropHintState.Active;
                dropInfo.DropTargetHintAdorner = DropTargetAdorners.Hint;
            }
        }

        /// <summary>
        /// 分组拖动到分组
        /// </summary>
        /// <param name="dropInfo"></param>
        /// <param name="sourceItem"></param>
        /// <param name="targetItem"></param>  
        private static void GroupToGroupOverInfo(IDropInfo dropInfo, TreeItemModel sourceItem, TreeItemModel targetItem)
        {
            // Any group may hover over any other group at any position that passed the checks in
            // DragOver; depth and name conflicts are settled later in Drop.
            if (dropInfo.InsertPosition.HasFlag(RelativeInsertPosition.TargetItemCenter))
            {
                var shouldCopy = DefaultDropHandler.ShouldCopyData(dropInfo);
                dropInfo.Effects = shouldCopy ? DragDropEffects.Copy : DragDropEffects.Move;
                dropInfo.DropTargetAdorner = CommonAppConfig.AppCurrentThemeType == Config.AppThemeType.Light ? typeof(LightInsideDropTargetAdorner) : typeof(DarkInsideDropTargetAdorner);
                dropInfo.DropTargetHintState = DropHintState.Active;
                dropInfo.DropTargetHintAdorner = DropTargetAdorners.Hint;
            }
            else
            {
                var shouldCopy = DefaultDropHandler.ShouldCopyData(dropInfo);
                dropInfo.Effects = shouldCopy ? DragDropEffects.Copy : DragDropEffects.Move;
                dropInfo.DropTargetAdorner = CommonAppConfig.AppCurrentThemeType == Config.AppThemeType.Light
                    ? typeof(LightBeforeAfterDropTargetAdorner)
                    : typeof(DarkBeforeAfterDropTargetAdorner);
                dropInfo.DropTargetHintState = DropHintState.Active;
                dropInfo.DropTargetHintAdorner = DropTargetAdorners.Hint;
            }
        }

        /// <summary>
        /// 设备拖动到设备
        /// </summary>
        /// <param name="sourceItem"></param>
        /// <param name="targetItem"></param>
        /// <param name="dropInfo"></param>
        private static void DeviceToDeviceOverInfo(TreeItemModel sourceItem, TreeItemModel targetItem, IDropInfo dropInfo)
        {
            // Devices cannot contain items, so the centre is refused and only reordering before or
            // after another device is offered.
            if (dropInfo.InsertPosition.HasFlag(RelativeInsertPosition.TargetItemCenter))
            {
                dropInfo.Effects = DragDropEffects.None;
            }
            else
            {
                var shouldCopy = DefaultDropHandler.ShouldCopyData(dropInfo);
                dropInfo.Effects = shouldCopy ? DragDropEffects.Copy : DragDropEffects.Move;
                dropInfo.DropTargetAdorner = CommonAppConfig.AppCurrentThemeType == Config.AppThemeType.Light
                    ? typeof(LightBeforeAfterDropTargetAdorner)
                    : typeof(DarkBeforeAfterDropTargetAdorner);
                dropInfo.DropTargetHintState = DropHintState.Active;
                dropInfo.DropTargetHintAdorner = DropTargetAdorners.Hint;
            }
        }

        /// <summary>
        /// 分组拖动到设备
        /// </summary>
        /// <param name="sourceItem"></param>
        /// <param name="targetItem"></param>
        /// <param name="dropInfo"></param>
        private static void GroupToDeviceOverInfo(TreeItemModel sourceItem, TreeItemModel targetItem, IDropInfo dropInfo)
        {
            if (dropInfo.InsertPosition.HasFlag(RelativeInsertPosition.TargetItemCenter))
            {
                //防止groupA只隔一级再拖到A下边的groupB里边（groupB未展开）。
                dropInfo.Effects = DragDropEffects.None;
            }
            else
            {
                // Placing a group beside a device is allowed here; Drop later checks depth against
                // the device's Level and looks for a same-name group under the new parent.
                var shouldCopy = DefaultDropHandler.ShouldCopyData(dropInfo);
                dropInfo.Effects = shouldCopy ? DragDropEffects.Copy : DragDropEffects.Move;
                dropInfo.DropTargetAdorner = CommonAppConfig.AppCurrentThemeType == Config.AppThemeType.Light
                    ? typeof(LightBeforeAfterDropTargetAdorner)
                    : typeof(DarkBeforeAfterDropTargetAdorner);
                dropInfo.DropTargetHintState = DropHintState.Active;
                dropInfo.DropTargetHintAdorner = DropTargetAdorners.Hint;
            }
        }

        /// <summary>
        /// Virtual so a subclass can replace the drop behaviour; it repeats the null checks and
        /// batch detection because nothing computed in DragOver is kept in fields.
        /// </summary>
        public virtual void Drop(IDropInfo dropInfo)
        {
            if (dropInfo == null || dropInfo?.DragInfo == null)
            {
                NLogHelper.LogDebug($"Drop 对象为空!!!");
                return;
            }

            var sourceItem = dropInfo.Data as TreeItemModel; //拖动的源
            var targetItem = dropInfo.TargetItem as TreeItemModel; //拖动到目标
            if (sourceItem == null || targetItem == null)
            {
                NLogHelper.LogDebug($"Drop 源或目标为空!!!");
                return;
            }
            // Logs source, target and insert position at info level so each completed drop can be
            // traced.
            NLogHelper.LogInfo($"[DropTrace] Drop source={sourceItem.Name}({sourceItem.Id}) target={targetItem.Name}({targetItem.Id}) insertPos={dropInfo.InsertPosition}");

            // Everything below runs inside the try, so a failed cast or an exception from the
            // service or a dialog is logged instead of leaving the handler.
            try
            {
                // ✅ 检查是否是批量拖动
                var selectedDevices = GetSelectedDevicesForDrag(sourceItem);
                // This is the same batch test as in DragOver; a non-empty list always has at least
                // two entries.
                if (selectedDevices.Count > 1)
                {
                    // 批量拖动逻辑
                    DropBatchDevices(selectedDevices, targetItem, dropInfo);
                    return;
                }

                //分组拖动到分组
                if (sourceItem.IsGroup && targetItem.IsGroup)
                {
                    DropGroupToGroup((TreeGroupItemModel)sourceItem, (TreeGroupItemModel)targetItem, dropInfo);
                }
                else if (sourceItem.IsGroup && !targetItem.IsGroup)
                {
                    //分组拖动到设备
                    DropGroupToDevice((TreeGroupItemModel)sourceItem, (TreeDeviceItemModel)targetItem, dropInfo);
                }
                else if (!sourceItem.IsGroup && targetItem.IsGroup)
                {
                    //设备拖动到分组
                    DropDeviceToGroup((TreeDeviceItemModel)sourceItem, (TreeGroupItemModel)targetItem, dropInfo);
                }
                else
                {
                    //设备拖动到设备
                    DropDeviceToDevice((TreeDeviceItemModel)sourceItem, (TreeDeviceItemModel)targetItem, dropInfo);
                }

            }
            catch (System.Exception exception)
            {
                // The exception is only logged, and the drop ends silently for the user.
                NLogHelper.LogError($"Drop 异常!!!", exception);
            }
        }

        /// <summary>
        /// 批量拖动设备
        /// </summary>
        /// <param name="devices">被拖动设备列表</param>
        /// <param name="targetItem">目标节点</param>
        /// <param name="dropInfo">拖动信息</param>
        private void DropBatchDevices(List<TreeDeviceItemModel> devices, TreeItemModel targetItem, IDropInfo dropInfo)
        {
            // Batch drops skip the depth and same-name checks because they move only devices.
            if (targetItem.IsGroup)
            {
                // 批量拖入分组
                var targetGroup = (TreeGroupItemModel)targetItem;
                // Centre is tested first, so a position carrying the centre flag never reaches the
                // before/after branches; a position with none of the three flags does nothing.
                if (dropInfo.InsertPosition.HasFlag(RelativeInsertPosition.TargetItemCenter))
                {
                    // 拖入分组内部
                    BatchMoveDevicesToGroup(devices, targetGroup);
                }
                else if (dropInfo.InsertPosition.HasFlag(RelativeInsertPosition.BeforeTargetItem))
                {
                    // Before or after a group places the devices beside the group row rather than
                    // inside it, through the service's ordering methods.
                    BatchMoveDevicesBefore(devices, targetGroup);
                }
                else if (dropInfo.InsertPosition.HasFlag(RelativeInsertPosition.AfterTargetItem))
                {
                    BatchMoveDevicesAfter(devices, targetGroup);
                }
            }
            else
            {
                // 批量拖入设备（设备前后）
                var targetDevice = (TreeDeviceItemModel)targetItem;
                // This mirrors the refusal in BatchDevicesDragOverInfo in case a drop still
                // arrives with a centre position.
                if (dropInfo.InsertPosition.HasFlag(RelativeInsertPosition.TargetItemCenter))
                {
                    // 拖入设备里边（不支持）
                    NLogHelper.LogDebug($"批量拖拽到设备【{targetDevice.Name}】内不支持");
                    return;
                }
                else if (dropInfo.InsertPosition.HasFlag(RelativeInsertPosition.BeforeTargetItem))
                {
                    BatchMoveDevicesBefore(devices, targetDevice);
                }
                else if (dropInfo.InsertPosition.HasFlag(RelativeInsertPosition.AfterTargetItem))
                {
                    BatchMoveDevicesAfter(devices, targetDevice);
                }
            }
        }

        /// <summary>
        /// 设备拖动到设备
        /// </summary>
        /// <param name="sourceItem"></param>
        /// <param name="targetItem"></param>
        /// <param name="dropInfo"></param>
        private static void DropDeviceToDevice(TreeItemModel sourceItem, TreeItemModel targetItem, IDropInfo dropInfo)
        {
            // Centre drops on a device are only logged; no move happens.
            if (dropInfo.InsertPosition.HasFlag(RelativeInsertPosition.TargetItemCenter))
            {
                // 拖入设备里边不支持
                NLogHelper.LogDebug($"Drop 设备【{sourceItem.Name}】拖动到设备【{targetItem.Name}】内不支持");
            }
            else
            {
                // Reorders the device next to the target device through MoveToBeforeOrAfter.
                MoveToBeforeOrAfter(sourceItem, targetItem, dropInfo);
            }
        }

        /// <summary>
        /// 分组拖动到设备
        /// </summary>
        /// <param name="sourceItem"></param>
        /// <param name="targetItem"></param>
        /// <param name="dropInfo"></param>
        private static void DropGroupToDevice(TreeItemModel sourceItem, TreeItemModel targetItem, IDropInfo dropInfo)
        {
            if (dropInfo.InsertPosition.HasFlag(RelativeInsertPosition.TargetItemCenter))
            {
                //防止groupA只隔一级再拖到A下边的groupB里边（groupB未展开）。
                NLogHelper.LogDebug($"Drop 分组【{sourceItem.Name}】拖动到设备【{targetItem.Name}】内,不支持");
            }
            else
            {
                // This is the depth of the dragged group counting itself; for example, a group
                // holding one subgroup returns 2.
                var levelCount = GetLevelCount(sourceItem);
                // A Level below 1 is only logged; the depth check below still runs with that
                // value.
                if (targetItem.Level < 1)
                {
                    NLogHelper.LogWarn($"Drop 目标分组的层级不正确(小于1)");
                }
                //判断是否超出层级 当前层级=TargetItem(设备父级)的Level-1+自身的子集层级

                if (targetItem.Level - 1 + levelCount > maxGroupLevel)
                {
                    // Example: a target device at Level 2 and a source of depth 2 give 2 - 1 + 2 =
                    // 3, which is above maxGroupLevel, so the warning dialog opens and nothing
                    // moves; a childless source gives 2 and passes.
                    ShowGroupOverLevelDialog();
                    return;
                }

                //进一步处理合并同名分组或before，after的逻辑
                HandleGroupToBeforeOrAfter(sourceItem, targetItem, dropInfo);
            }
        }

        /// <summary>
        /// 设备拖动到分组
        /// </summary>
        /// <param name="sourceItem"></param>
        /// <param name="targetItem"></param>
        /// <param name="dropInfo"></param>
        private static void DropDeviceToGroup(TreeDeviceItemModel sourceItem, TreeGroupItemModel targetItem, IDropInfo dropInfo)
        {
            if (dropInfo.InsertPosition.HasFlag(RelativeInsertPosition.TargetItemCenter))
            {
                //DropTrace: 拖入分组日志
                NLogHelper.LogInfo($"DropInTrace 触发拖入分组 sourceSn={sourceItem.SN}, sourceName={sourceItem.Name}, sourcePid={sourceItem.Pid}, targetGroupId={targetItem.Id}, targetGroupName={targetItem.Name}");
                // Moves the device into the group through the service; the tracking check below
                // reads sourceItem.Pid only after this call.
                DeviceListService.Instance.MoveSourceToGroup(sourceItem, targetItem);
                // 拖入同组时发 ModifyGroup，服务端才会以本地组序刷新置顶
                if (string.Equals(sourceItem.Pid, targetItem.Id, StringComparison.Ordinal) && !string.IsNullOrWhiteSpace(sourceItem.SN))
                    TrackingPointManager.Instance.TryTrackScreenGroup(ScreenGroupOperationType.ModifyGroup, () => TrackingPointBuilder.BuildScreenGroupProperties(ScreenGroupOperationType.ModifyGroup, targetItem.Name, sourceItem.SN));
                // Returning here keeps the centre case from also reaching the before/after move.
                return;
            }
            else
            {
                //拖放到两条线中间
                MoveToBeforeOrAfter(sourceItem, targetItem, dropInfo);
            }
        }

        /// <summary>
        /// 分组拖动到分组
        /// </summary>
        /// <param name="sourceItem"></param>
        /// <param name="targetItem"></param>
        /// <param name="dropInfo"></param>
        private static void DropGroupToGroup(TreeGroupItemModel sourceItem, TreeGroupItemModel targetItem, IDropInfo dropInfo)
        {
            // Reference comparison that repeats the self-drop refusal at drop time.
            if (sourceItem != targetItem)
            {
                if (dropInfo.InsertPosition.HasFlag(RelativeInsertPosition.TargetItemCenter))
                {
                    // Inside drops use a different depth formula, which is handled in
                    // DropGroupToGroupInner.
                    DropGroupToGroupInner(sourceItem, targetItem);
                }
                else
                {
                    // Placing a group beside another makes it a sibling of the target, hence the
                    // Level - 1 below.
                    var levelCount = GetLevelCount(sourceItem);
                    if (targetItem.Level < 1)
                    {
                        NLogHelper.LogWarn($"Drop 目标分组的层级不正确(小于1)");
                    }
                    //判断是否超出层级 当前层级=TargetItem(设备父级)的Level-1+自身的子集层级

                    if (targetItem.Level - 1 + levelCount > maxGroupLevel)
                    {
                        // Example: a target group at Level 1 with a childless source gives 1 - 1 +
                        // 1 = 1, which is allowed; a source three groups deep gives 3 and is
                        // refused.
                        ShowGroupOverLevelDialog();
                        return;
                    }

                    // Same-name detection and the actual move happen under the target's parent;
                    // see HandleGroupToBeforeOrAfter.
                    HandleGroupToBeforeOrAfter(sourceItem, targetItem, dropInfo);
                }
            }
            else
            {
                //分组拖动到自身，不处理
                NLogHelper.LogWarn($"Drop 分组自己拖拽到自己内部，不支持");
            }
        }

        /// <summary>
        /// 分组拖动到目标分组前后
        /// </summary>
        /// <param name="sourceItem"></param>
        /// <param name="targetItem"></param>
        /// <param name="dropInfo"></param>
        public static void HandleGroupToBeforeOrAfter(TreeItemModel sourceItem, TreeItemModel targetItem, IDropInfo dropInfo)
        {
            // The moved node ends up beside the target, under the target's parent, so that parent
            // is looked up by targetItem.Pid and its children are searched for a name clash.
            var pidNode = DeviceListService.Instance.FindPidById(targetItem.Pid);
            if (pidNode != null)
            {
                //拖动后的层级为当前pidNode的子集
                //判断被拖动节点下是否有同名的节点，有则提示合并
                if (HasSameNameGroup(sourceItem, pidNode))
                {
                    // Modal confirmation: the move runs only in ConfirmCallback, and the cancel
                    // callback is empty, so declining performs no move.
                    var dialog = new DialogWindow(true);
                    var viewModel = dialog.DataContext as DialogBoxViewModel;
                    // If the dialog's DataContext is not a DialogBoxViewModel, no dialog is shown
                    // and no move is made.
                    if (viewModel != null)
                    {
                        // The tip text comes from the resource dictionary; a missing key becomes
                        // an empty string before it is passed through Format with no arguments.
                        viewModel.SetDialogType(DialogType.DialogTypeTopCenter, string.Format(ResourceDictionaryManager.GetResource("Device_GroupMergeTipTitle") ?? "", new object[] { }));
                        viewModel.TipsVisibility = Visibility.Visible;
                        viewModel.CancelCallback = () => { };
                        viewModel.ConfirmCallback = () =>
                        {
                            MoveToBeforeOrAfter(sourceItem, targetItem, dropInfo);
                        };
                        dialog.ShowDialog();
                    }
                }
                else
                {
                    MoveToBeforeOrAfter(sourceItem, targetItem, dropInfo);
                }
            }
            else
            {
                //这个Pid的节点没有 说明分组的Pid找不到了。
                NLogHelper.LogWarn($"Drop 分组拖拽,分组{targetItem.Name}的父节点不存在");
            }
        }

        /// <summary>
        /// 移动到目标对象的前后
        /// </summary>
        /// <param name="sourceItem"></param>
        /// <param name="targetItem"></param>
        /// <param name="dropInfo"></param>
        private static void MoveToBeforeOrAfter(TreeItemModel sourceItem, TreeItemModel targetItem, IDropInfo dropInfo)
        {
            // Before is tested first; if neither before nor after is set, the method does nothing.
            if (dropInfo.InsertPosition.HasFlag(RelativeInsertPosition.BeforeTargetItem))
            {
                DeviceListService.Instance.MoveSourceToGroupBefore(sourceItem, targetItem);
            }
            else if (dropInfo.InsertPosition.HasFlag(RelativeInsertPosition.AfterTargetItem))
            {
                DeviceListService.Instance.MoveSourceToGroupAfter(sourceItem, targetItem);
            }
        }

        /// <summary>
        /// 分组内部进行数据判断
        /// </summary>
        /// <param name="sourceItem"></param>
        /// <param name="targetItem"></param>
        private static void DropGroupToGroupInner(TreeGroupItemModel sourceItem, TreeGroupItemModel targetItem)
        {
            // An inside drop makes the source a child of the target, so the target's own Level is
            // added without subtracting one. For a target at Level 1, a childless source gives 2
            // and is allowed, while a source with one subgroup gives 3 and is refused.
            int levelCount = GetLevelCount(sourceItem);
            //判断是否超出层级 当前层级=被拖动分组层级+新的父级层级
            if (targetItem.Level + levelCount > maxGroupLevel)
            {
                ShowGroupOverLevelDialog();
                return;
            }

            // This is reached only when the depth fits; the name check looks at the target's own
            // children because they become the source's siblings.
            CheckSameNameAndMerge(sourceItem, targetItem);
        }

        /// <summary>
        /// 判断是否有同名分组并进行合并处理
        /// </summary>
        /// <param name="sourceItem"></param>
        /// <param name="targetItem"></param>
        private static void CheckSameNameAndMerge(TreeGroupItemModel sourceItem, TreeGroupItemModel targetItem)
        {
            //判断被拖动节点下是否有同名的节点，有则提示合并
            if (HasSameNameGroup(sourceItem, targetItem))
            {
                // 确认合并则直接把设备和子集移动到其同名节点下
                ShowGroupMergeDialog(sourceItem, targetItem);
            }
            else
            {
                // With no clash, the group moves straight into the target.
                DeviceListService.Instance.MoveSourceToGroup(sourceItem, targetItem);
            }
        }

        /// <summary>
        /// 获取拖动节点的层级
        /// </summary>
        /// <param name="sourceItem"></param>
        /// <returns></returns>
        private static int GetLevelCount(TreeItemModel sourceItem)
        {
            // The node itself counts as one level; devices among the children add nothing.
            var levelCount = 1;
            if (sourceItem.Children != null && sourceItem.Children.Count > 0)
            {
                var childLevel = 0;

                foreach (var item in sourceItem.Children)
                {
                    //只统计子分组的层级
                    var group = item as TreeGroupItemModel;
                    if (group != null)
                    {
                        // Takes the deepest subgroup branch, not a sum, so children of depths 1
                        // and 2 add 2, not 3. For A containing B containing C, C gives 1, B gives
                        // 2 and A gives 3.
                        childLevel = Math.Max(childLevel, GetLevelCount(group));
                    }
                }

                levelCount += childLevel;
            }

            // This is logged on every recursive call, so one drag can produce several lines.
            NLogHelper.LogDebug($"Drop 分组【{sourceItem.Name}】的层级为{levelCount}");
            return levelCount;
        }

        /// <summary>
        /// 分组超出层级的弹框提示
        /// </summary>
        private static void ShowGroupOverLevelDialog()
        {
            // Information-only dialog: both callbacks are empty, so closing it either way just
            // ends the drop.
            var dialog = new DialogWindow(true);
            var viewModel = dialog.DataContext as DialogBoxViewModel;
            if (viewModel != null)
            {
                viewModel.SetDialogType(DialogType.DialogTypeTopCenter, string.Format(ResourceDictionaryManager.GetResource("Device_GroupOverLevel") ?? "", new object[] { }));
                viewModel.CancelCallback = () => { };
                viewModel.ConfirmCallback = () => { };
                dialog.ShowDialog();
            }
        }

        /// <summary>
        /// 检查拖动节点下是否有和目标节点同名的分组
        /// </summary>
        /// <param name="sourceItem">被拖动的节点</param>
        /// <param name="targetItem">目标节点</param>
        /// <returns></returns>
        private static bool HasSameNameGroup(TreeItemModel sourceItem, TreeGroupItemModel targetItem)
        {
            // Only direct child groups of the target are checked; devices and deeper groups are
            // ignored.
            if (targetItem.Children != null && targetItem.Children.Count > 0)
            {
                foreach (var item in targetItem.Children)
                {
                    if (item is TreeGroupItemModel group)
                    {
                        // Names are compared with ordinal, case-sensitive string equality.
                        if (group.Name!= sourceItem.Name) continue;
                        // The source itself is skipped by Id, so a group already under that parent
                        // does not clash with itself.
                        if(group.Id == sourceItem.Id) continue;
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Confirmation dialog for inside drops that hit a name clash; the move runs only from
        /// ConfirmCallback, and cancel makes no change.
        /// </summary>
        private static void ShowGroupMergeDialog(TreeItemModel sourceItem, TreeGroupItemModel targetItem)
        {
            var dialog = new DialogWindow(true);
            var viewModel = dialog.DataContext as DialogBoxViewModel;
            if (viewModel != null)
            {
                viewModel.SetDialogType(DialogType.DialogTypeTopCenter, string.Format(ResourceDictionaryManager.GetResource("Device_GroupMergeTipTitle") ?? "", new object[] { }));
                viewModel.TipsVisibility = Visibility.Visible;
                viewModel.CancelCallback = () => { };
                viewModel.ConfirmCallback = () =>
                {
                    // This code does no merging itself; it passes the source and target to
                    // MoveSourceToGroup exactly as the no-clash path does.
                    DeviceListService.Instance.MoveSourceToGroup(sourceItem, targetItem);
                };
                dialog.ShowDialog();
            }
        }

        /// <summary>
        /// Any tree node, group or device, may start a drag; other data types are refused.
        /// </summary>
        public bool CanStartDrag(IDragInfo dragInfo)
        {
            if (dragInfo.Data is TreeItemModel)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 获取批量拖动的设备列表
        /// </summary>
        /// <param name="sourceItem">拖动的源对象</param>
        /// <returns>设备列表（单设备拖动时返回空列表）</returns>
        private List<TreeDeviceItemModel> GetSelectedDevicesForDrag(TreeItemModel sourceItem)
        {
            // 只有多选模式且源对象是设备时才启用批量拖动
            if (sourceItem.IsGroup)
                return new List<TreeDeviceItemModel>();

            // A handler built with the parameterless constructor never batches.
            if (_viewModel == null)
                return new List<TreeDeviceItemModel>();

            // ToList copies the selection into a new list, so later changes to SelectedDevices
            // during the drag do not alter it; a null selection becomes empty.
            var selectedDevices = _viewModel.SelectedDevices?.ToList() ?? new List<TreeDeviceItemModel>();

            // 单设备模式或没有选中设备时，走普通单设备拖动逻辑
            if (!_viewModel.IsMultiSelectMode || selectedDevices.Count <= 1)
                return new List<TreeDeviceItemModel>();

            // 如果拖动的源设备不在已选择列表中，认为是单设备拖动
            if (sourceItem is TreeDeviceItemModel device && !selectedDevices.Any(d => string.Equals(d.Id, device.Id, StringComparison.Ordinal)))
            {
                // A drag started on an unselected device moves only that device, even in
                // multi-select mode; membership is matched by ordinal Id.
                return new List<TreeDeviceItemModel>();
            }

            // The full selection is returned in the view model's enumeration order, with the
            // dragged device somewhere inside it.
            return selectedDevices;
        }

        /// <summary>
        /// 批量拖动到分组
        /// </summary>
        /// <param name="devices">被拖动设备列表</param>
        /// <param name="targetGroup">目标分组</param>
        private void BatchMoveDevicesToGroup(List<TreeDeviceItemModel> devices, TreeGroupItemModel targetGroup)
        {
            // 批量移动
            DeviceListService.Instance.BatchMoveDevicesToGroup(devices, targetGroup);

            // 拖入同组时发 ModifyGroup（释放点位），与单设备行为一致
            if (devices.Count > 0 && devices.All(d => string.Equals(d.Pid, targetGroup.Id, StringComparison.Ordinal)))
            {
                // The Count guard matters because All returns true for an empty list; as in the
                // single-device case, Pid is read after the service move.
                TrackModifyGroupForBatchMove(devices, targetGroup.Name);
            }
        }

        /// <summary>
        /// 批量拖动到目标前
        /// </summary>
        private void BatchMoveDevicesBefore(List<TreeDeviceItemModel> devices, TreeItemModel target)
        {
            // Thin wrapper that leaves the placement of every device relative to the target to the
            // service.
            DeviceListService.Instance.BatchMoveDevicesToGroupBefore(devices, target);
        }

        /// <summary>
        /// 批量拖动到目标后
        /// </summary>
        private void BatchMoveDevicesAfter(List<TreeDeviceItemModel> devices, TreeItemModel target)
        {
            // Same as the before case, for the position after the target.
            DeviceListService.Instance.BatchMoveDevicesToGroupAfter(devices, target);
        }

        /// <summary>
        /// 批量拖动到同组时发 ModifyGroup
        /// </summary>
        private static void TrackModifyGroupForBatchMove(List<TreeDeviceItemModel> devices, string targetGroupName)
        {
            // Blank SNs are dropped before joining, so SNs "A", "" and "B" give "A,B".
            var snList = string.Join(",", devices.Select(d => d.SN).Where(sn => !string.IsNullOrWhiteSpace(sn)));
            // If every SN is blank, no tracking event is sent.
            if (string.IsNullOrEmpty(snList))
                return;
            // One ModifyGroup event covers the whole batch, with all SNs in one comma-separated
            // string; the properties are supplied as a delegate rather than built up front.
            TrackingPointManager.Instance.TryTrackScreenGroup(ScreenGroupOperationType.ModifyGroup, () => TrackingPointBuilder.BuildScreenGroupProperties(ScreenGroupOperationType.ModifyGroup, targetGroupName, snList));
        }
    }
}
