using System;
using System.IO;
using Config;
using Brireria.Base.Utils.Helper;
using Brireria.Core.Program.Model.Data;

namespace Brireria.UI.Program.Helper;

/// <summary>
/// File side of editing a picture widget (crop, rotate, mirror): find the picture file, work on a
/// copy, and store the edited result in the media folder under its MD5 name, as an import does.
/// </summary>
public static class ImageMediaEditHelper
{
    /// <summary>
    /// The picture shown by the widget: its original file when it still exists, else the copy
    /// stored in the media folder (DataSource). Null when the widget names no file.
    /// </summary>
    public static string? ResolvePictureFilePath(WidgetData? widget)
    {
        if (widget == null)
        {
            return null;
        }
        if (!string.IsNullOrEmpty(widget.OriginalDataSource) && File.Exists(widget.OriginalDataSource))
        {
            return widget.OriginalDataSource;
        }
        if (!string.IsNullOrEmpty(widget.DataSource))
        {
            return Path.Combine(CommonFolderHelper.MediaFolder, widget.DataSource);
        }
        return null;
    }

    /// <summary>Copies the picture to a new temp file (same extension) and returns its path.</summary>
    public static string CopyToEditWorkFile(string sourcePath)
    {
        var workPath = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid():N}{Path.GetExtension(sourcePath)}");
        File.Copy(sourcePath, workPath, overwrite: true);
        return workPath;
    }

    /// <summary>
    /// Stores the edited picture as "&lt;md5&gt;.&lt;ext&gt;" in the media folder, points the widget at
    /// it and saves through saveCallback.
    /// </summary>
    public static void ApplyPictureFromFile(WidgetData widget, string outputPath, Action? saveCallback)
    {
        var md5 = FileManager.GetMD5WithFilePath(outputPath);
        if (string.IsNullOrEmpty(md5))
        {
            return;
        }
        var fileName = md5 + Path.GetExtension(outputPath);
        Directory.CreateDirectory(CommonFolderHelper.MediaFolder);
        var storedPath = Path.Combine(CommonFolderHelper.MediaFolder, fileName);
        FileManager.CopyFile(outputPath, storedPath);

        widget.DataSource = fileName;
        widget.OriginalDataSource = storedPath;
        widget.ShowPic = storedPath;
        widget.FileSize = FileManager.GetFileSizeByFilePath(storedPath);
        saveCallback?.Invoke();
    }
}
