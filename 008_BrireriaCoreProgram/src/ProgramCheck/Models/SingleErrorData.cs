namespace Brireria.Core.Program.ProgramCheck.Models
{
    /// <summary>
    /// Where one publish error was found: the widget, its container (none for a widget placed
    /// directly on the page) and the media file concerned.
    /// </summary>
    public class SingleErrorData
    {
        public Guid? WidgetContainerUuid { get; set; }

        public Guid WidgetUuid { get; set; }

        public string FilePath { get; set; }
    }
}
