/*
 * Screen state: black output is 0, normal display is 1.
 */
namespace Brireria.UI.MonitorControl.Models
{
    public enum BlackScreen
    {
        BlackScreen = 0,

        NomalScreen = 1
    }
}
