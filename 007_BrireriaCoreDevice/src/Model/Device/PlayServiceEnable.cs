/*
 * One support flag under the key "IsSupport", false by default; as this is a DataContract,
 * Newtonsoft reads and writes only this attributed property.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
namespace brireria.Core.Device.Model.Device
{
    [DataContract]
    public class PlayServiceEnable
    {
        private bool _isSupport = false;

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
    }
}
