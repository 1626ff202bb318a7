/*
 * Wraps a DeviceOperationLogBaseViewModel for a single-terminal page. It passes its load and
 * unload on to the inner model, and turns each tree selection of a device into the inner model's
 * selected device.
 */
using System.Linq;
using Brireria.Bll.Model.Device;
using Brireria.UI.Common.ViewModel;

namespace Brireria.UI.MonitorControl.ViewModel.DeviceOperationLog
{
    /// <summary>
    /// The device operation log page of one terminal: it shows the logs of the device selected in
    /// the tree.
    /// </summary>
    public class DeviceOperationLogViewModel : UiDeviceSelectedViewModel
    {
        public DeviceOperationLogBaseViewModel ViewModel { get; } = new DeviceOperationLogBaseViewModel();

        public DeviceOperationLogViewModel() : base(false)
        {
        }

        public override void OnLoaded()
        {
            base.OnLoaded();
            ViewModel.OnLoaded();
        }

        public override void OnUnLoad()
        {
            ViewModel.OnUnLoad();
            base.OnUnLoad();
        }

        protected override void OnTreeItemSelectChanged(TreeItemModel? model)
        {
            // Selecting a tree item that is not a device keeps the previous device and its logs.
            if (model is not TreeDeviceItemModel selectedDevice)
            {
                return;
            }
            // Devices are matched by SN, so selecting a device again does not add it to the inner
            // list a second time.
            if (!ViewModel.DeviceList.Any(item => item.SN == selectedDevice.SN))
            {
                ViewModel.DeviceList.Add(selectedDevice);
            }
            ViewModel.SelectDeviceModel = selectedDevice;
        }
    }
}
