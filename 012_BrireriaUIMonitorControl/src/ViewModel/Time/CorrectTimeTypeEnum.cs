/*
 * Time correction sources: manual, NTP, Lora or GPS, numbered 0 to 3.
 */
namespace Brireria.UI.MonitorControl.ViewModel.Time
{
    public enum CorrectTimeTypeEnum
    {
        Manual = 0,
        NTP,
        Lora,
        GPS
    }
}
