using Brireria.Base.Uitls.Models;
using Brireria.Bll.Model.FourG;

namespace Brireria.UI.MonitorControl.ViewModel.FourG
{
    /// <summary>
    /// The 4G status shown on the mobile network page: the status of the last read, and whether an
    /// unrecognized card is reported for an entity SIM (the module panel is hidden then).
    /// </summary>
    public class MobileNetworkStatusInfo : ViewModelBase
    {
        private MobileNetworkStatus _status;
        private bool _isEntitySim;

        public MobileNetworkStatusInfo(MobileNetworkStatus status)
        {
            _status = status;
        }

        public MobileNetworkStatus Status
        {
            get => _status;
            private set => SetProperty(ref _status, value);
        }

        public bool IsEntitySim
        {
            get => _isEntitySim;
            private set => SetProperty(ref _isEntitySim, value);
        }

        /// <summary>
        /// The card of an entity SIM is not recognized.
        /// </summary>
        public void SetSimCardNotRecognizedForEntitySim()
        {
            Status = MobileNetworkStatus.NotRecognizeSimCard;
            IsEntitySim = true;
        }
    }
}
