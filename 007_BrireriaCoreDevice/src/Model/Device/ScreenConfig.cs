/*
 * Screen configuration capabilities: several flags plus a nested ConfigParam. The flags default to
 * false except IsSupportFreeTrack, and ConfigParam stays null when the payload has no
 * "ConfigParam" object.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
namespace brireria.Core.Device.Model.Device
{
    [DataContract]
    public class ScreenConfig
    {
        private bool _isSupport = false;
        private bool _autoSplice = false;

        [JsonProperty("PortInfoConfiguration")]
        public bool PortInfoConfiguration { get; set; }

        [JsonProperty("IsSupport")]
        public bool IsSupport
        {
            get
            {
                return _isSupport;
            }

            set
            {
                _isSupport = value;
            }
        }

        [JsonProperty("autoSplice")]
        public bool AutoSplice
        {
            get
            {
                return _autoSplice;
            }

            set
            {
                _autoSplice = value;
            }
        }

        [JsonProperty("Redundancy")]
        public bool Redundancy { get; set; }

        [JsonProperty("LongScreen")]
        public bool LongScreen { get; set; }

        /// <summary>
        /// The backup-and-recover flag inside this object is also gated within ConfigParam.
        /// </summary>
        [JsonProperty("ConfigParam")]
        public ConfigParam ConfigParam { get; set; }

        [JsonProperty("RealScreenResolution")]
        public bool RealScreenResolution { get; set; }

        /// <summary>
        /// Read and written under the key "AutoFolded", not a key matching the property name.
        /// </summary>
        [JsonProperty("AutoFolded")]
        public bool IsSupportAutoDiscount { get; set; }

        /// <summary>
        /// The initializer keeps this true when the payload omits the key; only an explicit false
        /// turns it off.
        /// </summary>
        [JsonProperty("IsSupportFreeTrack")]
        public bool IsSupportFreeTrack { get; set; } = true;
    }
}
