namespace Brireria.UI.MonitorControl.Models.ScreenConfig
{
    /// <summary>
    /// One choice of the redundancy and display-control drop-downs: the shown text and the value
    /// sent to the device (-1 is the "please select" placeholder).
    /// </summary>
    public class ComboBoxReduType
    {
        public string Name { get; set; } = string.Empty;

        public int Value { get; set; }
    }
}
