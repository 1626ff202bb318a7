/*
 * Carries a single integer protocol selector.
 */
namespace Brireria.Core.Device.Model.JTTraffic
{
    public class SwitchingProtocol
    {
        public int Protocol { get; set; }

    }
}
