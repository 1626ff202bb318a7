namespace Brireria.UI.MonitorControl.Models.ScreenConfig
{
    /// <summary>
    /// One output port (master or slave) while the port list is rebuilt for a redundancy type.
    /// </summary>
    public class PortBaeInfo
    {
        public int PortInt { get; set; }

        public bool PortLink { get; set; }

        public double PortLoadPercent { get; set; }

        public bool IsSelected { get; set; }
    }
}
