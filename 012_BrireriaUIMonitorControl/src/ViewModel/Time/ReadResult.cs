/*
 * Carries a read outcome keyed by Sn: a success flag that starts true, completion flags for the
 * time, config and RF reads, and error text.
 */
namespace Brireria.UI.MonitorControl.ViewModel.Time
{
    public class ReadResult
    {
        public string Sn { get; set; }
        public bool IsReadSuccess { get; set; } = true;
        public bool IsReadTimeComplete { get; set; }
        public bool IsReadConfigComplete { get; set; }
        public bool IsReadRFComplete { get; set; }
        public string ErrorInfo { get; set; }

    }
}
