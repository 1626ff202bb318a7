/*
 * Input source modes numbered 0 to 2, matched against RadioButton parameters.
 */
namespace Brireria.UI.MonitorControl.Models
{
    public enum InputSourceType
    {
        HDMIFirst = 0,
        Manual = 1,
        Automatic = 2
    }
}
