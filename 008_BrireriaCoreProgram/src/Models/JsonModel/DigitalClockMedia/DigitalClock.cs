using Brireria.Core.Program.Models.JsonModel.RichText;

namespace Brireria.Core.Program.Models.JsonModel.DigitalClockMedia;

/// <summary>
/// Metadata of a digital clock: the display rule ("$yyyy-$MM-$dd $HH:$mm:$ss $E", lines split by
/// "\n"), the time zone and its GMT offset, and the text style.
/// </summary>
public class DigitalClock
{
    public string Regular { get; set; }

    public string TimeZone { get; set; }

    public string Gmt { get; set; }

    public TextProperty TextAttributes { get; set; } = new();
}
