/*
 * Wraps one 485 serial setting sent as JSON "value": the constants give 1 for enable and 2 for
 * disable, and a new instance holds 0, which is neither.
 */
using Brireria.Base.Uitls.Models;
using Newtonsoft.Json;

namespace Brireria.Core.Device.Control.Tools.Model
{
    public class Serial485Model : ViewModelBase
    {
        public static readonly int SERIAL_485_ENABLE = 1;
        public static readonly int SERIAL_485_DISABLE = 2;



        [JsonProperty("value")]
        public int Value { get; set; }

        public Serial485Model()
        {
        }
    }
}
