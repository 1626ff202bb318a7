/*
 * Three on/off service flags bound to the JSON keys "SSH_SYS", "SSH" and "MonitorWeb"; the keys
 * drop the "Is" prefix the properties carry. Because the class is a DataContract, Newtonsoft
 * serializes only attributed members, and all three are attributed. Each defaults to false.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
namespace brireria.Core.Device.Model.Device
{
    [DataContract]
    public class DevService
    {
        private bool _isSSH_SYS = false;
        private bool _isSSH = false;
        private bool _isMonitorWeb = false;

        [JsonProperty("SSH_SYS")]
        public bool IsSSH_SYS
        {
            get
            {
                return _isSSH_SYS;
            }

            set
            {
                _isSSH_SYS = value;
            }
        }

        [JsonProperty("SSH")]
        public bool IsSSH
        {
            get
            {
                return _isSSH;
            }

            set
            {
                _isSSH = value;
            }
        }

        [JsonProperty("MonitorWeb")]
        public bool IsMonitorWeb
        {
            get
            {
                return _isMonitorWeb;
            }

            set
            {
                _isMonitorWeb = value;
            }
        }
    }
}
