using System.IO;

namespace Brireria.UI.Program.Helper;

/// <summary>
/// Which file a picture preview shows.
/// </summary>
public static class MediaPreviewSourceHelper
{
    /// <summary>
    /// The picture itself while it exists, else its thumbnail; empty when neither is on disk.
    /// </summary>
    public static string ResolvePicturePreviewSource(string? filePath, string? thumbnailPath)
    {
        if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
        {
            return filePath;
        }
        if (!string.IsNullOrEmpty(thumbnailPath) && File.Exists(thumbnailPath))
        {
            return thumbnailPath;
        }
        return string.Empty;
    }
}
