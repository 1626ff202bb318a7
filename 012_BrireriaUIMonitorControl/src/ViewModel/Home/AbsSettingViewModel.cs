/*
 * Tracks which tree node is selected and keeps a list of the devices under it for derived setting
 * views. OnTreeItemModelChanged is the entry point. A device node yields a one-item list through
 * OnUpdateDeviceModel. A group node is flattened recursively into its descendant devices and then
 * watched, with PropertyChanged and Children CollectionChanged handlers attached to every node
 * beneath it. When children are added, removed or reset, those handlers adjust the subscriptions
 * and rebuild the list from the still-selected group, and OnUnLoad detaches every handler and
 * clears the selection state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Timers;
using Brireria.Base.Log;
using Brireria.Base.Uitls.Models;
using Brireria.Bll.Model.Device;
using brireria.Core.Device.Model.Device;
using Brireria.UI.Common.ViewModel;
using Brireria.UI.MonitorControl.Models;
using Path = System.IO.Path;

namespace Brireria.UI.MonitorControl.ViewModel.Home
{
    public abstract class AbsSettingViewModel : LifecycleViewModelBase, IDeviceChangedViewModel
    {
        protected DeviceModel? amt = null;
        private List<DeviceModel> _trackedDeviceModels;
        protected IReadOnlyList<DeviceModel> TrackedDeviceModels => _trackedDeviceModels;
        /// <summary>
        /// This is the node whose subtree currently holds handlers; it must be unsubscribed before
        /// being replaced, or the old tree would keep triggering refreshes.
        /// </summary>
        private TreeItemModel _lastSelectedModel = null;
        
        public override void OnLoaded()
        {
            
            base.OnLoaded();
        }

        public override void OnUnLoad()
        {
            // Handlers are detached before the reference is dropped, since afterwards nothing
            // could reach the old tree to remove them.
            UnsubscribeNestedChildren(_lastSelectedModel);
            _lastSelectedModel = null;
            _trackedDeviceModels = null;
            amt = null;
            base.OnUnLoad();
        }

        public virtual void OnTreeItemModelChanged(TreeItemModel model)
        {
            // This runs against the previous node before the field is overwritten; a group
            // selection resubscribes below, so reselecting the same group ends with a single set
            // of handlers.
            UnsubscribeNestedChildren(_lastSelectedModel);
            _lastSelectedModel = model;
            switch (model)
            {
                case TreeDeviceItemModel deviceItem:
                    amt = deviceItem.DeviceModel;
                    OnUpdateDeviceModel(amt);
                    break;
                case TreeGroupItemModel groupItem:
                    UpdateChildrenDevices(groupItem);
                    SubscribeNestedChildren(groupItem);
                    break;
                // Any other node type clears amt but leaves the tracked list unchanged.
                default:
                    amt = null;
                    break;
            }
        }

        /// <summary>
        /// 更新子分组设备
        /// </summary>
        /// <param name="treeItemModel"></param>
        private void UpdateChildrenDevices(TreeGroupItemModel? treeItemModel)
        {
            // A null group yields an empty list rather than null, unlike
            // OnUpdateTreeDeviceModelList given null.
            if (treeItemModel == null)
            {
                OnUpdateDeviceModelList(new List<DeviceModel>());
                return;
            }
            List<TreeDeviceItemModel> deviceModelList = new List<TreeDeviceItemModel>();
            GetAllDeviceModel(treeItemModel, deviceModelList);
            OnUpdateTreeDeviceModelList(deviceModelList);
        }
        /// <summary>
        /// 递归得到所有子孙后辈节点
        /// </summary>
        /// <param name="treeItemModel"></param>
        /// <param name="deviceModelList"></param>
        private void GetAllDeviceModel(TreeGroupItemModel treeItemModel,List<TreeDeviceItemModel> deviceModelList)
        {
            if(treeItemModel?.Children == null)
                return;
            // Children are visited by OrderIndex and nested groups are recursed in place, so the
            // output is depth-first in display order: a group holding device d2 (index 2) and
            // subgroup B (index 1) containing d1 produces [d1, d2].
            foreach (var children in treeItemModel.Children.OrderBy(x=>x.OrderIndex).ToList())
            {
                switch (children)
                {
                    case TreeDeviceItemModel deviceItem:
                        deviceModelList.Add(deviceItem);
                        break;
                    case TreeGroupItemModel groupItem:
                        GetAllDeviceModel(groupItem, deviceModelList);
                        break;
                }
            }
        }

        public virtual void OnUpdateTreeDeviceModelList(List<TreeDeviceItemModel>? treeDeviceModelList)
        {
            // A null input passes through as null, leaving TrackedDeviceModels null.
            OnUpdateDeviceModelList(treeDeviceModelList?.Select(x=>x.DeviceModel).ToList());
        }
        protected virtual void OnUpdateDeviceModelList(List<DeviceModel>? deviceModelList)
        {
            // The list is stored by reference as given, and TrackedDeviceModels reads this same
            // field.
            _trackedDeviceModels = deviceModelList;
        }

        /// <summary>
        /// 以子类型的DeviceModel需要在子类型内进行类型转换
        /// </summary>
        /// <param name="deviceModel"></param>
        protected virtual void OnUpdateDeviceModel(DeviceModel? deviceModel)
        {
            // A single device becomes a one-element list and null clears the list, so
            // TrackedDeviceModels has the same shape for device and group selections.
            _trackedDeviceModels =deviceModel == null?null:new List<DeviceModel>{deviceModel};
        }

        /// <summary>
        /// 递归订阅当前对象及所有后代对象
        /// </summary>
        /// <param name="node"></param>
        private void SubscribeNestedChildren(TreeItemModel node)
        {
            if (node == null) return;

            // 订阅当前节点的 PropertyChanged 事件
            node.PropertyChanged -= OnSelectGroupPropertyChanged;
            // Because -= runs before +=, a node that is already subscribed, for example after a
            // Children property change, still ends up with exactly one handler.
            node.PropertyChanged += OnSelectGroupPropertyChanged;

            // 订阅当前节点的 Children 集合变化
            node.Children.CollectionChanged -= OnChildrenCollectionChanged;
            node.Children.CollectionChanged += OnChildrenCollectionChanged;

            // 递归订阅子节点（避免重复订阅）
            foreach (var child in node.Children)
            {
                SubscribeNestedChildren(child);
            }
        }
        private void UnsubscribeNestedChildren(TreeItemModel? node)
        {
            if (node == null) return;

            // 取消订阅当前节点
            node.PropertyChanged -= OnSelectGroupPropertyChanged;
            node.Children.CollectionChanged -= OnChildrenCollectionChanged;

            // 递归取消子节点订阅
            foreach (var child in node.Children)
            {
                UnsubscribeNestedChildren(child);
            }
        }
        /// <summary>
        /// 绑定的内部节点属性改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSelectGroupPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (sender is TreeGroupItemModel model)
            {
                // 检查变更属性是否为 Children
                if (e.PropertyName == nameof(TreeGroupItemModel.Children))
                {
                    // 取消旧 Children 的 CollectionChanged 订阅
                    if (model.Children != null)
                    {
                        // Removing and then re-adding handlers over the whole subtree attaches
                        // them to whatever Children now holds, down through its descendants.
                        UnsubscribeNestedChildren(model);
                    }

                    // 绑定新 Children 的 CollectionChanged
                    if (model.Children != null)
                    {
                        SubscribeNestedChildren(model);
                    }
                }
            }
        }
        /// <summary>
        /// 当children列表属性改变时
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnChildrenCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            // Only collections of TreeItemModel are handled; any other sender is ignored.
            if (sender is not ObservableCollection<TreeItemModel> item) return;

            bool needUpdate = false; // 标记需要刷新设备列表

            // 确定是否需要刷新新节点订阅事件
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    if (e.NewItems != null)
                    {
                        foreach (TreeItemModel newItem in e.NewItems)
                        {
                            SubscribeNestedChildren(newItem); // 动态递归订阅新增节点及其子节点
                        }
                    } else  NLogHelper.LogDebug($"OnChildrenCollectionChanged, but e.NewItems is null");

                    needUpdate = true;
                    break;

                case NotifyCollectionChangedAction.Remove:
                    if (e.OldItems != null)
                    {
                        foreach (TreeItemModel oldItem in e.OldItems)
                        {
                            UnsubscribeNestedChildren(oldItem); // 动态递归取消订阅移除节点及其子节点
                        }
                    } else NLogHelper.LogDebug($"OnChildrenCollectionChanged, but e.OldItems is null");
                    needUpdate = true;
                    break;
                
                // For Reset, handlers are removed from the nodes the collection holds when the
                // event is raised, and the rebuild below then reads the group afresh.
                case NotifyCollectionChangedAction.Reset:
                    foreach (var child in item)
                    {
                        UnsubscribeNestedChildren(child);
                    }
                    needUpdate = true;
                    break;
            }

            // Replace and Move have no case, so they leave needUpdate false and the device list is
            // not rebuilt.
            if (needUpdate)
            {
                // 刷新当前选中分组的子设备
                if (_lastSelectedModel is TreeGroupItemModel groupItemModel)
                {
                    // The rebuild always starts from the selected group rather than from the
                    // collection that changed, so a change at any depth refreshes the whole
                    // flattened list.
                    UpdateChildrenDevices(groupItemModel);
                }  
            }
        }
    }
}
