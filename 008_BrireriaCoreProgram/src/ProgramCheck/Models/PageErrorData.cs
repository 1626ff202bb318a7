namespace Brireria.Core.Program.ProgramCheck.Models
{
    /// <summary>
    /// The errors found on one page (scene) of a program by the publish check.
    /// </summary>
    public class PageErrorData
    {
        public Guid SceneUuid { get; set; }

        public List<ErrorContent> Errors { get; set; } = new();
    }
}
