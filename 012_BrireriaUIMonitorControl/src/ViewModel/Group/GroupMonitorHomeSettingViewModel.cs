/*
 * Coordinates the group setting list page: it keeps the card view models that the page hands over
 * and forwards each device-tree selection to the cards that implement IDeviceChangedViewModel. The
 * last selection is remembered, so cards supplied after a selection still receive it. It also
 * passes the batch quick-config dialog action to the quick-config cards and builds the dialog's
 * view model. Leaving the page or unloading drops the cards.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;
using Brireria.Base.FrameRouter.ViewModel;
using Brireria.Base.Uitls.Models;
using Brireria.Base.Utils.Helper;
using Brireria.Bll.Model.Device;
using brireria.Core.Device.Model.Device;
using Brireria.UI.Common.ViewModel;
using Brireria.UI.MonitorControl.ViewModel.Group.SettingItem;
using Brireria.UI.MonitorControl.ViewModel.Home;
using Brireria.UI.MonitorControl.ViewModel.QuickConfig;

namespace Brireria.UI.MonitorControl.ViewModel.Group
{
    /// <summary>
    /// 群控设置列表页：把分组的选择转给各设置卡片，并为批量快速配置卡片提供弹窗。
    /// </summary>
    public class GroupMonitorHomeSettingViewModel : UiDeviceSelectedViewModel, IRouterViewModelLifecycle
    {
        /// <summary>
        /// Cards registered by InitializeAllViewModels; empty until then, so earlier notifications
        /// reach no one.
        /// </summary>
        private List<ViewModelBase> _viewModelList = new List<ViewModelBase>();
        /// <summary>
        /// The last selection, kept so that cards registered later can be brought up to date.
        /// </summary>
        private TreeItemModel? _currentTreeItemModel;

        public GroupMonitorHomeSettingViewModel() : base(false)
        {
        }

        /// <summary>
        /// The cards found in the page; the current selection is handed to them at once.
        /// </summary>
        public void InitializeAllViewModels(List<ViewModelBase> viewModelList)
        {
            // A null list is stored as empty, so NotifyChildren and the other loops never see
            // null.
            _viewModelList = viewModelList ?? new List<ViewModelBase>();
            if (_currentTreeItemModel != null)
            {
                NotifyChildren(_currentTreeItemModel);
            }
        }

        /// <summary>
        /// Only cards already in _viewModelList get the action, so this has to run after
        /// InitializeAllViewModels.
        /// </summary>
        public void SetBatchQuickConfigDialogAction(Action<IReadOnlyList<DeviceModel>> action)
        {
            foreach (var viewModel in _viewModelList)
            {
                if (viewModel is GroupQuickConfigSettingItemViewModel quickConfigVM)
                {
                    quickConfigVM.SetShowBatchQuickConfigDialogAction(action);
                }
            }
        }

        /// <summary>
        /// The batch dialog's view model for the given devices; null when there is none to configure.
        /// </summary>
        public BatchQuickConfigViewModel? CreateBatchQuickConfigViewModel(IReadOnlyList<DeviceModel> devices)
        {
            // A null or empty list yields null, so the caller can skip opening the dialog.
            if (devices == null || devices.Count == 0)
            {
                return null;
            }
            return new BatchQuickConfigViewModel(devices);
        }

        protected override void OnTreeItemSelectChanged(TreeItemModel? treeItemModel)
        {
            // Stored even when null, so a later InitializeAllViewModels does not resend a
            // selection that has been cleared.
            _currentTreeItemModel = treeItemModel;
            if (treeItemModel == null)
            {
                return;
            }
            // Posted at Background priority, so the cards are notified after pending
            // higher-priority UI work; the item passed is the one captured here, not whatever
            // _currentTreeItemModel holds when the post runs.
            UiDispatcherHelper.Post(() => NotifyChildren(treeItemModel), DispatcherPriority.Background);
        }

        private void NotifyChildren(TreeItemModel treeItemModel)
        {
            foreach (var viewModel in _viewModelList)
            {
                if (viewModel is IDeviceChangedViewModel deviceChangedViewModel)
                {
                    deviceChangedViewModel.OnTreeItemModelChanged(treeItemModel);
                }
            }
        }

        public void OnNavigatedTo(Dictionary<string, object> parameter = null)
        {
        }

        public void OnPageShow()
        {
        }

        public void OnPageHide()
        {
        }

        public bool CanNavigatedAway()
        {
            return true;
        }

        public void OnNavigatedAway()
        {
            // The selection is kept, but the cards are gone: notifications reach nothing until
            // InitializeAllViewModels is called again.
            _viewModelList.Clear();
        }

        /// <summary>
        /// Unlike OnNavigatedAway, this also forgets the selection, so cards registered afterwards
        /// receive nothing until the tree selection changes again.
        /// </summary>
        public override void OnUnLoad()
        {
            _viewModelList = new List<ViewModelBase>();
            _currentTreeItemModel = null;
            base.OnUnLoad();
        }
    }
}
