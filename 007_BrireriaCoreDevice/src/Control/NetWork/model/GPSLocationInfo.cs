/*
 * Holds one GPS enable switch under the JSON key "enable"; its setter goes through the inherited
 * SetProperty rather than assigning the field directly.
 */
using Newtonsoft.Json;
using NodaTime;
using System.Runtime.Serialization;
using Brireria.Base.Uitls.Models;

namespace Brireria.Core.Device.Control.NetWork.model
{
    [DataContract]
    public class GPSLocationInfo:ViewModelBase
    {
        private bool _enable;
     
        /// <summary>
        /// 是否启用
        /// </summary>
        [JsonProperty("enable")]
        public bool Enable
        {
            get { return _enable; }
            set
            {
                   SetProperty(ref _enable, value, true);
            }
        }

    }
}
