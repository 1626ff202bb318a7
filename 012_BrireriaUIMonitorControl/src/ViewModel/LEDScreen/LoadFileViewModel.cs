using Brireria.Base.Uitls.Models;
using Brireria.Base.Utils.Helper;
using brireria.Core.Device.Model.Device;

namespace Brireria.UI.MonitorControl.ViewModel.LEDScreen
{
    /// <summary>
    /// The dialog that loads unit-board (scan board) specifications for the screen configuration:
    /// the device it works on, and its title, which says whether the files come from this computer
    /// or from the cloud.
    /// </summary>
    public class LoadFileViewModel : ViewModelBase
    {
        private string _title = string.Empty;
        private bool _isCloud;

        public DeviceModel? TargetDevice { get; set; }

        public string? TargetDeviceSn { get; set; }

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public bool IsCloud
        {
            get => _isCloud;
            set => SetProperty(ref _isCloud, value);
        }

        /// <param name="isCloud">true: the specifications come from the cloud; false: from a local file</param>
        public void UpdateTitle(bool isCloud)
        {
            IsCloud = isCloud;
            Title = isCloud
                ? ResourceDictionaryManager.GetResource("Control_LoadScanBoard_Cloud", "Load from cloud")
                : ResourceDictionaryManager.GetResource("Control_LoadScanBoard_Local", "Load from file");
        }
    }
}
