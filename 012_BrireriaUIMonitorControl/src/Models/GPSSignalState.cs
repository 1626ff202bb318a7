/*
 * GPS signal strength levels, numbered 0 to 3 from none to strong.
 */
namespace Brireria.UI.MonitorControl.Models
{
    public enum GPSSignalState
    {
        NoSignal = 0,
        Weak,
        Medium,
        Strong
    }
}
