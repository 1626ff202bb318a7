/*
 * Plain data holder pairing an input index and name with a selection flag.
 */
namespace Brireria.UI.MonitorControl.Models
{
    public class InputTimeTempData
    {
        public int index { get; set; } 
        public string InputName { get; set; } 
        public bool IsSelected { get; set; } 
    }
}
