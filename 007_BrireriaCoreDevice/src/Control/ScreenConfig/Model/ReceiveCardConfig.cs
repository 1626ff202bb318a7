/*
 * Data contracts for the receive card backup setting and for the recovery progress reply. Each
 * member has the same name for both Newtonsoft.Json and DataContract serialization.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace Brireria.Core.Device.Control.ScreenConfig.Model
{
    [DataContract]
    public class ReceiveCardConfig
    {
        /// <summary>
        /// Defaults to true, so an unset instance or a reply without this key means true.
        /// </summary>
        [JsonProperty("BackupEx")]
        [DataMember(Name = "BackupEx")]
        public bool BackupEx { get; set; } = true;
    }

    [DataContract]
    public class ReceiveCardRecoverProgressResponse
    {
        [JsonProperty("rcTotal")]
        [DataMember(Name = "rcTotal")]
        public int RcTotal { get; set; }


        [JsonProperty("rcCompleted")]
        [DataMember(Name = "rcCompleted")]
        public int RcCompleted { get; set; }


        [JsonProperty("status")]
        [DataMember(Name = "status")]
        public int Status { get; set; }

        [JsonProperty("errorMsg")]
        [DataMember(Name = "errorMsg")]
        public string ErrorMsg { get; set; }


        /// <summary>
        /// Nested object with no default, so it is null when the reply omits it.
        /// </summary>
        [JsonProperty("rcExecuting")]
        [DataMember(Name = "rcExecuting")]
        public RcExecutingInfo RcExecuting { get; set; }
    }

    [DataContract]
    public class RcExecutingInfo
    {
        [JsonProperty("portIndex")]
        [DataMember(Name = "portIndex")]
        public int PortIndex { get; set; }
        [JsonProperty("connectedIndex")]
        [DataMember(Name = "connectedIndex")]
        public int ConnectedIndex { get; set; }
    }
}
