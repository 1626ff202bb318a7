/*
 * Bindable state for a master port and an optional slave port. It holds a port number, a
 * link-enabled flag and a selected flag for each, plus a slave-present flag and a load percentage.
 * Every property stores its value through SetProperty.
 */
using Brireria.Base.Uitls.Models;

namespace Brireria.UI.MonitorControl.Models
{
    public class PortUIMode : ViewModelBase
    {

        /// <summary>
        /// Both port numbers start at 1 rather than 0. Every flag starts false and the load starts
        /// at 0.
        /// </summary>
        private int _masterPortInt = 1;

        public int MasterPortInt
        {
            get { return _masterPortInt; }
            set { SetProperty(ref _masterPortInt, value); }
        }

        private bool _masterLinkEnable;

        public bool MasterLinkEnable
        {
            get { return _masterLinkEnable; }
            set { SetProperty(ref _masterLinkEnable, value); }
        }

        private double _portPercent;

        /// <summary>
        /// Stored in _portPercent exactly as given; nothing here limits it to a range.
        /// </summary>
        public double PortLoadPercent
        {
            get { return _portPercent; }
            set { SetProperty(ref _portPercent, value); }
        }

        private bool _isMasterSelected;

        public bool IsMasterSelected
        {
            get { return _isMasterSelected; }
            set { SetProperty(ref _isMasterSelected, value); }
        }

        private bool haveSlavePort;

        public bool HaveSlavePort
        {
            get { return haveSlavePort; }
            set { SetProperty(ref haveSlavePort, value); }
        }

        private int _slavePortInt = 1;

        public int SlavePortInt
        {
            get { return _slavePortInt; }
            set { SetProperty(ref _slavePortInt, value); }
        }

        private bool _slaveLinkEnable;

        public bool SlaveLinkEnable
        {
            get { return _slaveLinkEnable; }
            set { SetProperty(ref _slaveLinkEnable, value); }
        }

        private bool _isSlaveSelected;

        public bool IsSlaveSelected
        {
            get { return _isSlaveSelected; }
            set { SetProperty(ref _isSlaveSelected, value); }
        }
    }
}
