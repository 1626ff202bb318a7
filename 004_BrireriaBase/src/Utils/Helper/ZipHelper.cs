/*
 * Writes one zip archive entry to a file path and replaces any existing file there. It reports
 * success as a bool, and errors are logged rather than thrown.
 */
using Brireria.Base.Log;
using Brireria.Base.Uitls;
using System;
using System.IO;
using System.IO.Compression;

namespace Brireria.Base.Utils.Helper;

public static class ZipHelper
{
    public static bool ExtractZipEntry(this ZipArchiveEntry entry, string destinationPath)
    {
        try
        {
            if (FileHelper.IsExistFile(destinationPath))
                FileHelper.TryDeleteFile(destinationPath);

            using (var stream = entry.Open())
            {
                // FileMode.Create truncates any file that the earlier delete did not remove.
                using (var fileStream = new FileStream(destinationPath, FileMode.Create))
                {
                    stream.CopyTo(fileStream);
                    return true;
                }
            }
        }
        catch (Exception ex)
        {
            NLogHelper.LogError($"解压文件异常，exception", ex);
        }

        return false;
    }
}
