namespace Brireria.Core.Program.Models.JsonModel.DigitalClockMedia;

public class DigitalClock
{
}
