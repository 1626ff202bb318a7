/*
 * Shows screenshots for the devices of the tree group that is currently selected. When a group is
 * selected, the change handlers move from the previous group to the new one, and every nested
 * child is walked so that property and collection changes anywhere in the subtree reach this view
 * model. When the base class delivers a device list, the old devices are cleared, the new ones are
 * loaded, the page information is refreshed and screenshots are requested. Unloading detaches the
 * handlers from the selected group. GetDevicesFromGroup turns a group into a flat device list
 * ordered by OrderIndex, with each subgroup's devices placed where the subgroup sits.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Brireria.Base.Log;
using Brireria.Base.Uitls.Models;
using brireria.Core.Device.Model.Device;
using Brireria.Bll.Model.Device;

namespace Brireria.UI.Common.ViewModel.Child
{
    public class GroupScreenShotViewModel : ScreenShotViewModel
    {
        public GroupScreenShotViewModel() : base(false)
        {
        }
        
        /// <summary>
        /// The group whose subtree carries the handlers, kept so the next selection or unload can
        /// detach from exactly that subtree.
        /// </summary>
        private TreeGroupItemModel? _selectGroup;

        protected override void OnTreeItemSelectChanged(TreeItemModel? model)
        {
            NLogHelper.LogInfo(LogModuleType.ScreenshotPage, $"开始切换截图 {this.GetHashCode()}");
            base.OnTreeItemSelectChanged(model);
            if (model is TreeGroupItemModel group)
            {
                NLogHelper.LogInfo(LogModuleType.ScreenshotPage, $"选中分组 {group.Name}");
                // The old subtree is detached before the field is replaced, so it no longer calls
                // back into this view model after a switch.
                UnsubscribeNestedChildren(_selectGroup);
                _selectGroup = group;
                SubscribeNestedChildren(_selectGroup);
            }
            else
            {
                // A selection that is not a group leaves _selectGroup and its handlers as they
                // were.
                NLogHelper.LogInfo(LogModuleType.ScreenshotPage, $"其他类型，理论不应该出现 {model} {this.GetHashCode()}");
            }
            NLogHelper.LogInfo(LogModuleType.ScreenshotPage, $"完成截图切换 {this.GetHashCode()}");
        }

        protected override void OnUpdateDeviceModelList(List<DeviceModel> deviceModelList)
        {
            base.OnUpdateDeviceModelList(deviceModelList);
            GroupModelOnGetScreenShot(deviceModelList);
        }
        
        private void GroupModelOnGetScreenShot(List<DeviceModel> deviceModelList)
        {
            // An empty or null list clears the devices, page and screenshots from the last refresh.
            if (deviceModelList == null || deviceModelList.Count == 0)
            {
                NLogHelper.LogInfo(LogModuleType.ScreenshotPage, "分组为空");
                Clear();
                UpdatePageInfo();
                OnGetScreenShot();
                return;
            }

            // Clear runs first so the list holds only this refresh's devices, and the page
            // information is updated before screenshots are requested for the refilled list.
            Clear();
            _deviceModels.AddRange(deviceModelList);
            UpdatePageInfo();
            OnGetScreenShot();
        }

        public override void OnUnLoad()
        {
            // The flag is lowered before the base unload runs, and the handlers are removed
            // afterwards.
            IsOnLoaded = false;
            base.OnUnLoad();
            NLogHelper.LogInfo(LogModuleType.ScreenshotPage, $"{GetHashCode()} OnUnLoad");
            UnsubscribeNestedChildren(_selectGroup);
        }
        private void SubscribeNestedChildren(TreeItemModel? node)
        {
            if (node is null)
            {
                return;
            }

            // Removing before adding means a repeated subscribe on the same node still leaves a
            // single handler, so an event is never handled twice.
            node.PropertyChanged -= OnSelectGroupPropertyChanged;
            node.PropertyChanged += OnSelectGroupPropertyChanged;
            node.Children.CollectionChanged -= OnChildrenCollectionChanged;
            node.Children.CollectionChanged += OnChildrenCollectionChanged;

            // Recursion reaches every depth. For example, a group holding a subgroup with two
            // devices gets handlers on all four nodes.
            foreach (var item in node.Children)
            {
                SubscribeNestedChildren(item);
            }
        }

        private void UnsubscribeNestedChildren(TreeItemModel? node)
        {
            if (node is null)
            {
                return;
            }

            node.PropertyChanged -= OnSelectGroupPropertyChanged;
            node.Children.CollectionChanged -= OnChildrenCollectionChanged;

            foreach (var item in node.Children)
            {
                UnsubscribeNestedChildren(item);
            }
        }
      
        private void OnSelectGroupPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Only changes to the Children property of group nodes are handled. Device nodes and
            // other properties are ignored.
            if (sender is TreeGroupItemModel g && e.PropertyName == nameof(TreeItemModel.Children))
            {
                // 先取消旧Children的监听
                if (g.Children != null)
                {
                    // Walking g again after its Children property changes attaches the handlers to
                    // the collection the property now returns and to its nested items.
                    UnsubscribeNestedChildren(g);
                }

                // 再监听新的Children集合
                if (g.Children != null)
                {
                    SubscribeNestedChildren(g);
                }
            }
        }

// 集合变更事件（递归订阅/OnChildrenCollectionChanged）
        private void OnChildrenCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            if (sender is not ObservableCollection<TreeItemModel> collection)
            {
                return;
            }

            switch (e.Action)
            {
                // Added nodes may bring their own subtrees, so each one is subscribed recursively.
                case NotifyCollectionChangedAction.Add:
                    NLogHelper.LogInfo(LogModuleType.ScreenshotPage, "新增节点时，递归订阅其所有子节点的Children集合");
                    if (e.NewItems != null)
                    {
                        foreach (TreeItemModel newItem in e.NewItems)
                        {
                            SubscribeNestedChildren(newItem);
                        }
                    }

                    break;
                case NotifyCollectionChangedAction.Remove:
                    NLogHelper.LogInfo(LogModuleType.ScreenshotPage, "移除节点时，递归取消其所有子节点的监听");
                    if (e.OldItems != null)
                    {
                        foreach (TreeItemModel oldItem in e.OldItems)
                        {
                            UnsubscribeNestedChildren(oldItem);
                        }
                    }

                    break;
                case NotifyCollectionChangedAction.Reset:
                    NLogHelper.LogInfo(LogModuleType.ScreenshotPage, "清空集合时，递归取消所有子节点的监听");
                    foreach (var item in collection)
                    {
                        UnsubscribeNestedChildren(item);
                    }

                    break;
                // Replace and Move actions only log and change no subscriptions.
                default:
                    NLogHelper.LogInfo(LogModuleType.ScreenshotPage, $"分组其他操作类型 {e.Action}");
                    break;
            }
        }
        
        /// <summary>
        /// Recursive, so subgroup children are also sorted. For example, device A with OrderIndex 2
        /// and a subgroup with OrderIndex 1 holding B and C give B, C, A. Nodes that are neither
        /// devices nor groups are skipped.
        /// </summary>
        public static List<DeviceModel> GetDevicesFromGroup(TreeGroupItemModel groupItem)
        {
            var list = new List<DeviceModel>();
            // Sorting a copy leaves the order of the tree's own collection untouched.
            var children = groupItem.Children.ToList();
            // List.Sort is not stable, so children with equal OrderIndex may come out in any
            // order.
            children.Sort((x, y) => x.OrderIndex.CompareTo(y.OrderIndex));
            foreach (var item in children)
            {
                if (item is TreeDeviceItemModel deviceItem)
                {
                    list.Add(deviceItem.DeviceModel);
                    continue;
                }

                if (item is TreeGroupItemModel subGroupItem)
                {
                    list.AddRange(GetDevicesFromGroup(subGroupItem));
                }
            }

            return list;
        }
    }
    
}
