/*
 * Holds one numeric ADB state, serialized under the JSON key "value", for comparison against
 * USB_UNAVAILABLE and USB_AVAILABLE.
 */
using Brireria.Base.Uitls.Models;
using Newtonsoft.Json;

namespace Brireria.Core.Device.Control.Tools.Model
{
    public class ADBModel : ViewModelBase
    {
        /// <summary>
        /// 1：ADB不可用，2：ADB可用
        /// </summary>
        public static readonly double USB_UNAVAILABLE = 1.0;

        public static readonly double USB_AVAILABLE = 2.0;

        [JsonProperty("value")]
        public double Value { set; get; }
    }
}
