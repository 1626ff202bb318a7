/*
 * Capability flags read from JSON, matched by the names in the JsonProperty attributes and false
 * when absent; Traffic adds one computed flag, and Screenshots holds a single support flag.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace brireria.Core.Device.Model.Device
{
    [DataContract]
    public class Traffic
    {

        private bool _protocolDebugging = false;

        [JsonProperty("Protocol_Debugging")]
        public bool Protocol_Debugging
        {
            get { return _protocolDebugging; }
            set { _protocolDebugging = value; }
        }

        [JsonIgnore]
        public bool IsSupportProtocolDebugging
        {
            get
            {
                // Not serialized; it reports support only when the device flag and the app-wide
                // CommonAppConfig.IsEnableSfConfigGlobalCapabilityGate are both true.
                return _protocolDebugging && Config.CommonAppConfig.IsEnableSfConfigGlobalCapabilityGate;
            }
        }
        [JsonProperty("Monitoring_Control")]
        public bool Monitoring_Control { get; set; } = false;


    }
    [DataContract]
    public class Screenshots
    {

        [JsonProperty("IsSupport")]
        public bool IsSupport { get; set; } = false;
    }
}
