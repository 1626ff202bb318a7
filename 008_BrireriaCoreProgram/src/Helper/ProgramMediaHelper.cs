/*
 * Registers program media files in the local media library, skipping any entry whose path is
 * blank, missing on disk or already stored. Both public entry points funnel into one private
 * Import that checks, builds and inserts a single MediaStore row.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brireria.Base.DB.DAL.DBModels;
using Brireria.Base.Log;
using Brireria.Core.Program.DbAccess.Media;
using Brireria.Core.Program.Models.JsonModel;

namespace Brireria.Core.Program.Helper;

/// <summary>
/// Puts media files of programs (imported from a terminal or older versions) into the local media
/// library (table MediaStore), once per file path.
/// </summary>
public static class ProgramMediaHelper
{
    /// <param name="progress">Called after each file with the share done, 0-100.</param>
    public static void ImportMediumFileInfos(List<DesUnit> mediaList, Action<double>? progress = null)
    {
        var access = new MediaStoreDataAccess();
        // A null list becomes empty, so the loop never runs and progress is never called, which
        // also avoids dividing by a zero count.
        var list = mediaList ?? [];
        for (int i = 0; i < list.Count; i++)
        {
            Import(access, list[i]);
            // This is the share done after this file. With 4 files it reports 25, 50, 75 and 100;
            // skipped files still advance it.
            progress?.Invoke((i + 1) * 100.0 / list.Count);
        }
    }

    public static void ImportMediumFileInfo(DesUnit media) => Import(new MediaStoreDataAccess(), media);

    private static void Import(MediaStoreDataAccess access, DesUnit media)
    {
        if (string.IsNullOrWhiteSpace(media?.Url) || !File.Exists(media.Url))
        {
            return;
        }
        // Duplicates are found by matching FilePath against stored paths.
        if (access.Count(x => x.FilePath == media.Url) > 0)
        {
            return;
        }
        var file = new FileInfo(media.Url);
        var entity = new MediaStoreEntity
        {
            Uuid = Guid.NewGuid().ToString(),
            Name = string.IsNullOrWhiteSpace(media.Name) ? file.Name : media.Name,
            MediaType = media.Type,
            FilePath = media.Url,
            FileSize = file.Length,
            Md5 = media.Md5,
            IsAiGenerated = media.AiGenerated,
            LastWriteTime = file.LastWriteTime
        };
        // File size and last write time come from disk, while Md5 is taken from the DesUnit as
        // given. A failed insert is only logged, not thrown, so a batch continues.
        if (access.Insert(entity) == null)
        {
            NLogHelper.LogWarn($"ImportMediumFileInfo failed: {media.Url}");
        }
    }
}
