/*
 * Holds a device's hardware identity as exchanged in JSON: a status code with the MAC address,
 * name and serial number. Every setter goes through ViewModelBase's SetProperty. The three strings
 * stay null until set, so consumers should test them before use.
 */
using Newtonsoft.Json;
using Brireria.Base.Uitls.Models;
using System.Runtime.Serialization;

namespace Brireria.Core.Device.Control.TimeManager.Model
{
    [DataContract]
    public class HardwareInfo : ViewModelBase
    {
        private int _statusCode;
        private string _mac;
        private string _name;
        private string _sn;

        [JsonProperty("statusCode")]
        public int StatusCode
        {
            get => _statusCode;
            set => SetProperty(ref _statusCode, value);
        }

        [JsonProperty("mac")]
        public string Mac
        {
            get => _mac;
            set => SetProperty(ref _mac, value);
        }

        [JsonProperty("name")]
        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        [JsonProperty("sn")]
        public string Sn
        {
            get => _sn;
            set => SetProperty(ref _sn, value);
        }
    }

}
