using Brireria.Bll.Model.Device;

namespace Brireria.UI.MonitorControl.ViewModel.Home
{
    /// <summary>
    /// A view model that follows the device (or group) selected in the device tree.
    /// </summary>
    public interface IDeviceChangedViewModel
    {
        void OnTreeItemModelChanged(TreeItemModel model);
    }
}
