/*
 * Holds the JSON models for MFN sensor readings, grouped by connection index and port index, where
 * each reading is a bindable MFNSensor. A new MFNSensorList starts with an empty collection, so
 * SensorData is non-null before JSON fills it.
 */
namespace Brireria.Core.Device.Control.ExternalDevice.Model
{
    using Newtonsoft.Json;
    using System.Collections.ObjectModel;


    public class MFNSensorList
    {
        public MFNSensorList()
        {
            SensorData = new ObservableCollection<MFNSensor>();
        }

        [JsonProperty("connectIndex")]
        public int ConnectIndex { get; set; }

        [JsonProperty("portIndex")]
        public int PortIndex { get; set; }

        [JsonProperty("sensorData")]
        public ObservableCollection<MFNSensor> SensorData { get; set; }

    }


    public class MFNSensor : Brireria.Base.Uitls.Models.ViewModelBase
    {
        [JsonProperty("deviceIndex")]
        public int DeviceIndex { get; set; }

        public int _deviceType = 0;
        /// <summary>
        /// Writes the backing field directly, so unlike the DeviceType setter it raises no
        /// PropertyChanged and bound views keep the old value.
        /// </summary>
        public void SetDeviceType(int deviceType)
        {
            _deviceType = deviceType;
        }
        [JsonProperty("deviceType")]
        public int DeviceType { get => _deviceType; set { _deviceType = value; RaisePropertyChanged(nameof(DeviceType)); } }
        public double _data;
        /// <summary>
        /// SetProperty from ViewModelBase stores the value and handles change notification for
        /// Data.
        /// </summary>
        [JsonProperty("data")]
        public double Data { get { return _data; } set { SetProperty(ref _data, value); } }
    }
}
