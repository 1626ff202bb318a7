/*
 * Describes a device's resolution capabilities as independent flags: general support, recommended
 * custom resolution and its reboot variant, a non-list mode, custom video source mode switching,
 * two custom resolution variants and automatic screen matching. As this is a DataContract,
 * Newtonsoft serializes only attributed members, and every flag here is attributed. All of them
 * default to false.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
namespace brireria.Core.Device.Model.Device
{
    [DataContract]
    public class Resolution
    {
        private bool _isSupport = false;
        private bool _recommendCustomResolution = false;
        private bool _recommendCustomResolutionReboot = false;
        private bool _resolutionNonList = false;
        private bool _customVideoSourceModeSwitching = false;
        private bool _customResolution = false;
        private bool _customResolutionV2 = false;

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

        [JsonProperty("RecommendCustomResolution")]
        public bool RecommendCustomResolution
        {
            get
            {
                return _recommendCustomResolution;
            }

            set
            {
                _recommendCustomResolution = value;
            }
        }

        /// <summary>
        /// Stored apart from RecommendCustomResolution; setting one does not change the other.
        /// </summary>
        [JsonProperty("RecommendCustomResolutionReboot")]
        public bool RecommendCustomResolutionReboot
        {
            get
            {
                return _recommendCustomResolutionReboot;
            }

            set
            {
                _recommendCustomResolutionReboot = value;
            }
        }

        /// <summary>
        /// The JSON key "Resolution_Non_List" uses underscores while the property name does not, so
        /// search by the key when matching payloads.
        /// </summary>
        [JsonProperty("Resolution_Non_List")]
        public bool ResolutionNonList
        {
            get
            {
                return _resolutionNonList;
            }

            set
            {
                _resolutionNonList = value;
            }
        }

        [JsonProperty("CustomVideoSourceModeSwitching")]
        public bool CustomVideoSourceModeSwitching
        {
            get
            {
                return _customVideoSourceModeSwitching;
            }

            set
            {
                _customVideoSourceModeSwitching = value;
            }
        }

        [JsonProperty("CustomResolution")]
        public bool CustomResolution
        {
            get
            {
                return _customResolution;
            }

            set
            {
                _customResolution = value;
            }
        }

        /// <summary>
        /// Independent of CustomResolution; a payload can set either one, both or neither, and
        /// nothing here chooses between them.
        /// </summary>
        [JsonProperty("CustomResolutionV2")]
        public bool CustomResolutionV2
        {
            get
            {
                return _customResolutionV2;
            }

            set
            {
                _customResolutionV2 = value;
            }
        }

        /// <summary>
        /// The key "autoScreenMatchingResolution" starts lowercase, unlike the others, and this
        /// auto-property has no backing field.
        /// </summary>
        [JsonProperty("autoScreenMatchingResolution")]
        public bool AutoScreenMatchingResolution { get; set; }
    }
}
