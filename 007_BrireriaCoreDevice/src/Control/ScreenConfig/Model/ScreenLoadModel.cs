/*
 * Models for port load results. OverLoadInfo pairs per-port load figures with an error code,
 * PortsLoad carries the same list alone, and ScaBoradFileSendResult wraps a single boolean reply.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Runtime.Serialization;

// ReSharper disable once CheckNamespace
namespace Brireria.Core.Device.Control.ScreenConfig.Model
{
    [DataContract]
    public class OverLoadInfo
    {
        /// <summary>
        /// Initialized to an empty list, so a reply that lacks this key still leaves a usable empty
        /// list.
        /// </summary>
        [JsonProperty("portsLoadInfo")]
        public List<PortLoadInfo> portsLoadInfo { get; set; } = new List<PortLoadInfo>();
        [JsonProperty("errorCode")]
        public int ErrorCode { get; set; }
    }

    [DataContract]
    public class PortLoadInfo
    {
        [JsonProperty("portIndex")]
        public int PortIndex { get; set; }
        /// <summary>
        /// LoadRate is a float, while the size and maximum load next to it are integers.
        /// </summary>
        [JsonProperty("loadRate")]
        public float LoadRate { get; set; }
        [JsonProperty("portLoadSize")]
        public int PortLoadSize { get; set; }
        [JsonProperty("portMaxLoad")]
        public int PortMaxLoad { get; set; }
    }

    [DataContract]
    public class PortsLoad
    {
        [JsonProperty("portsLoadInfo")]
        public List<PortLoadInfo> portsLoadInfo { get; set; } = new List<PortLoadInfo>();
    }

    [DataContract]
    public class ScaBoradFileSendResult
    {
        [JsonProperty("value")]
        public bool Value { get; set; }
    }
}
