/*
 * Holds the auto-splice management settings read from and written to JSON, each property mapped to
 * a camel-case key and stored in its own private field written through the inherited SetProperty.
 * SpliceMode and IsMasterDevice are nullable, so they stay null when never set.
 */
using Newtonsoft.Json;
using Brireria.Base.Uitls.Models;

namespace brireria.Core.Device.Control.PlayControl.Model
{
    public class AutoSpliceManageInfo : ViewModelBase
    {
        private bool _enable;
        [JsonProperty("enable")]
        public bool Enable
        {
            get => _enable;
            set => SetProperty(ref _enable, value);
        }

        private AutoSpliceParam? _info;
        [JsonProperty("info")]
        public AutoSpliceParam? Info
        {
            get => _info;
            set => SetProperty(ref _info, value);
        }

        private int? _spliceMode;
        [JsonProperty("spliceMode")]
        public int? SpliceMode
        {
            get => _spliceMode;
            set => SetProperty(ref _spliceMode, value);
        }

        private bool? _isMasterDevice;
        [JsonProperty("isMasterDevice")]
        public bool? IsMasterDevice
        {
            get => _isMasterDevice;
            set => SetProperty(ref _isMasterDevice, value);
        }

        /// <summary>
        /// Starts disabled with a non-null Info, so nested parameters can be read right after
        /// construction unless a later assignment replaces Info.
        /// </summary>
        public AutoSpliceManageInfo()
        {
            _enable = false;
            _info = new AutoSpliceParam();
        }
    }
}
