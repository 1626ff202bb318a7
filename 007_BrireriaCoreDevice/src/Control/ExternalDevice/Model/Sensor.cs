/*
 * Holds the bindable, JSON-serializable sensor models and the payloads for sensor lists, update
 * configuration and the sensor directory. In Sensor, only Connected, PreviewUnit and PreviewValue
 * go through ViewModelBase.SetProperty; the other properties are plain auto-properties filled from
 * JSON. Constructors start strings as empty and collections as empty, so the nullable properties
 * stay non-null unless the JSON assigns null explicitly.
 */
using Newtonsoft.Json;
using Brireria.Base.Uitls.Models;
using System.Collections.ObjectModel;
using Brireria.Base.Network.WebSocket;


namespace Brireria.Core.Device.Control.ExternalDevice.Model
{
    public class Sensor : ViewModelBase
    {
        public Sensor()
        {
            // PreviewValue is set through its notifying setter, while VendorAliasName is a plain
            // property with no notification.
            PreviewValue = "";
            VendorAliasName = "";
        }

        [JsonProperty("baudRate")]
        public int BaudRate { get; set; }

        private bool _connected;
        [JsonProperty("connected")]
        public bool Connected { get { return _connected; } set { SetProperty(ref _connected, value); } }

        [JsonProperty("functionId")]
        public int FunctionId { get; set; }

        private int _previewUnit;
        [JsonProperty("previewUnit")]
        public int PreviewUnit { get { return _previewUnit; } set { SetProperty(ref _previewUnit, value); } }

        private string? _previewValue;
        [JsonProperty("previewValue")]
        public string? PreviewValue { get { return _previewValue; } set { SetProperty(ref _previewValue, value); } }

        [JsonProperty("sensorId")]
        public int SensorId { get; set; }

        [JsonProperty("vendor")]
        public int Vendor { get; set; }

        [JsonProperty("vendorAliasName")]
        public string? VendorAliasName { get; set; }
    }

    public class SensorList : WSBaseData
    {
        public SensorList()
        {
            // The collection starts empty so bindings and loops work before any sensorInfos
            // arrive.
            Sensors = new ObservableCollection<Sensor>();
        }

        [JsonProperty("sensorInfos")]
        public ObservableCollection<Sensor> Sensors { get; set; }
    }

    public class SensorUpdateConfig : WSBaseData
    {
        public SensorUpdateConfig()
        {
            // Both strings start empty so a new config serializes as empty strings instead of
            // nulls.
            FilePath = "";
            Md5 = "";
        }

        /// <summary>
        /// 下载文件的路径
        /// </summary>
        [JsonProperty("filePath")]
        public string? FilePath { get; set; }

        /// <summary>
        /// 下载文件的MD5
        /// </summary>
        [JsonProperty("md5")]
        public string? Md5 { get; set; }
    }


    public class SensorCheckPath : WSBaseData
    {
        public SensorCheckPath()
        {
            // SensorDir starts empty, so reading it before the JSON arrives gives an empty string
            // instead of null.
            SensorDir = "";
        }

        [JsonProperty("sensorDir")]
        public string? SensorDir { get; set; }
    }
}
