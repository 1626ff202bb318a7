/*
 * Feeds tree selections from the monitor sidebar into a wrapped DeviceOperationLogBaseViewModel.
 * Picking a single device adds it to the inner device list if its SN is new, then selects it.
 * Picking a device list replaces the inner device list and clears both log lists before selecting
 * the first device. Navigation forwards load and unload to the inner model and applies the tab
 * index and group flag passed as parameters. IsDeviceNull reports whether nothing is selected.
 */
using System.Collections.Generic;
using System.Linq;
using Brireria.Base.FrameRouter.ViewModel;
using Brireria.UI.Common.ViewModel;
using Brireria.UI.MonitorControl.ViewModel.DeviceOperationLog;
using Brireria.Base.Utils.Helper;
using Brireria.Bll.Model.Device;

namespace Brireria.UI.MonitorControl.ViewModel.UserControlViewMode
{
    public class DeviceOperationLogGroupViewModel : UiDeviceSelectedViewModel, IRouterViewModelLifecycle
    {
        private DeviceOperationLogBaseViewModel _viewModel = new DeviceOperationLogBaseViewModel();
        public DeviceOperationLogBaseViewModel ViewModel
        {
            get { return _viewModel; }
            set
            {
                SetProperty(ref _viewModel, value);
            }
        }

        private bool _isDeviceNull;

        public bool IsDeviceNull
        {
            get { return _isDeviceNull; }
            set
            {
                SetProperty(ref _isDeviceNull, value);
            }
        }

        public DeviceOperationLogGroupViewModel() : base(false)
        {

        }
        public bool CanNavigatedAway()
        {
            return true;
        }

        public void OnNavigatedAway()
        {
            ViewModel.OnUnLoad();
        }

        /// <summary>
        /// OnLoaded runs before the parameters are applied. The "index" value must be a boxed int
        /// and "isGroup" a boxed bool, or the unboxing casts throw InvalidCastException.
        /// </summary>
        public void OnNavigatedTo(Dictionary<string, object> parameter = null)
        {
            ViewModel.OnLoaded();
            if (parameter != null)
            {
                if (parameter.TryGetValue("index", out var indexValue))
                {
                    ViewModel.SelectedTabIndex = (int)indexValue;
                }
                if (parameter.TryGetValue("isGroup", out var isGroup))
                {
                    ViewModel.IsGroup = (bool)isGroup;
                }
            }
        }

        public void OnPageHide()
        {

        }

        public void OnPageShow()
        {

        }

        /// <summary>
        /// The inner model is unloaded before the base class unloads, matching OnNavigatedAway.
        /// </summary>
        public override void OnUnLoad()
        {
            ViewModel.OnUnLoad();
            base.OnUnLoad();
        }

        /// <summary>
        /// A selected item that is neither a device nor null, such as a group node, leaves the
        /// current state unchanged.
        /// </summary>
        protected override void OnTreeItemSelectChanged(TreeItemModel model)
        {
            if (model is TreeDeviceItemModel selectedDevice)
            {
                IsDeviceNull = false;
                var isSameSelection = ViewModel.SelectDeviceModel?.SN == selectedDevice.SN;
                // Devices are matched by SN rather than by reference, so a new tree item object
                // for device A does not add A a second time.
                if (!ViewModel.DeviceList.Any(item => item.SN == selectedDevice.SN))
                {
                    ViewModel.DeviceList.Add(selectedDevice);
                }
                ViewModel.SelectDeviceModel = selectedDevice;
                if (isSameSelection)
                {
                    ViewModel.RefreshSelectedDeviceIfCanLoad();
                }
                return;
            }

            if (model == null)
            {
                IsDeviceNull = true;
                ApplyGroupDeviceList(null);
            }
        }

        protected override void OnTreeDeviceItemListSelectChanged(List<TreeDeviceItemModel> treeDeviceModelList)
        {
            base.OnTreeDeviceItemListSelectChanged(treeDeviceModelList);
            // IsDeviceNull is true for both a null list and an empty list, for example when the
            // last checked device is unchecked.
            IsDeviceNull = (treeDeviceModelList?.Count ?? 0) == 0;
            ApplyGroupDeviceList(treeDeviceModelList);
        }

        /// <summary>
        /// Clearing first discards logs from the previous selection. For a list [A, B], A becomes
        /// the selected device. For a null or empty list, the selection becomes null.
        /// </summary>
        private void ApplyGroupDeviceList(List<TreeDeviceItemModel> treeDeviceModelList)
        {
            ViewModel.DeviceList.Clear();
            ViewModel.OperationLogList.Clear();
            ViewModel.AlarmLogList.Clear();
            if (treeDeviceModelList != null && treeDeviceModelList.Count > 0)
            {
                ViewModel.DeviceList.TryAddAll(treeDeviceModelList);
                ViewModel.SelectDeviceModel = ViewModel.DeviceList[0];
                return;
            }

            ViewModel.SelectDeviceModel = null;
        }
    }

}
