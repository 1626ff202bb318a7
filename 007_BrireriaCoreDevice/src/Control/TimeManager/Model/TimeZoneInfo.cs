/*
 * Carries a time zone id and its GMT text as JSON. Under the DataContract opt-in, only the two
 * properties are serialized, and the public timeZone field is just their backing store. The class
 * name shadows System.TimeZoneInfo, so a file importing both namespaces needs a qualifier.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace Brireria.Core.Device.Control.TimeManager.Model
{
    [DataContract]
    public class TimeZoneInfo
    {
        /// <summary>
        /// 时区类型  
        /// </summary>
        public string timeZone;

        /// <summary>
        /// 时区
        /// </summary>
        [JsonProperty("timeZone")]
        public string TimeZone
        { get => timeZone; set => timeZone = value; }

        private string _gmt;
        /// <summary>
        /// 格林威治时间
        /// </summary>
        [JsonProperty("gmt")]
        public string Gmt
        { get => _gmt; set => _gmt = value; }
    }
}
