namespace Brireria.Core.Program.Models.JsonModel;

/// <summary>
/// Metadata of a video widget: the playback volume, 0 to 100.
/// </summary>
public class VideoMediaData
{
    public int Volume { get; set; } = 100;
}
