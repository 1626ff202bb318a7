/*
 * Holds the values a LoRa sync carries along: time, brightness, volume and the ambient-light
 * reading. All four flags start false, so the fresh instance that RFManageInfo's constructor makes
 * syncs nothing until a flag is set. Each setter goes through SetProperty.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Brireria.Base.Uitls.Models;

namespace Brireria.Core.Device.Control.TimeManager.Model
{
    [DataContract]
    public class SynchroEnable : ViewModelBase
    {
        private bool _timeEnable;
        private bool _brightnessEnable;
        private bool _volumeEnable;
        private bool _environmentalMonitoring;

        [JsonProperty("timeEnable")]
        public bool TimeEnable { get => _timeEnable; set => SetProperty(ref _timeEnable, value); }

        [JsonProperty("brightnessEnable")]
        public bool BrightnessEnable { get => _brightnessEnable; set => SetProperty(ref _brightnessEnable, value); }

        [JsonProperty("volumeEnable")]
        public bool VolumeEnable { get => _volumeEnable; set => SetProperty(ref _volumeEnable, value); }

        [JsonProperty("environmentalMonitoring")]
        public bool EnvironmentalMonitoring { get => _environmentalMonitoring; set => SetProperty(ref _environmentalMonitoring, value); }
    }
}
