namespace Brireria.Core.Program.Model.Data;

/// <summary>
/// Where a media file of a program lies on the terminal: its folder and name.
/// </summary>
public class MediaPath
{
    public string FolderPath { get; set; }

    public string FileName { get; set; }
}
