/*
 * Derives local file paths for downloaded media from the MD5 of the source URL with its query
 * removed, so one resource requested with different query strings maps to one file. Images get
 * their extension from a caller hint, the decoded file content or the URL, with .png as the
 * fallback; other media get .mp4. TryGetExistingAiImagePath probes the known image extensions in
 * the output folder, and FinalizeAiImageDownload copies a finished download to the path for its
 * resolved extension.
 */
using Config;
using Brireria.Base.Uitls;
using System;
using System.IO;
using System.Linq;
using WinForms = System.Windows.Forms;

namespace Brireria.Base.Utils.Helper;

public static class DownloadHelper
{
    private static readonly string[] AiImageSearchExtensions = { ".png", ".jpg", ".jpeg", ".webp", ".bmp", ".gif", ".ico" };

    public static string GetAiMediaDownloadPath(string mediaType, string sourceUrl, string imageFileExtension = null)
    {
        // mediaType is compared case-insensitively; anything other than image, including null, is
        // given .mp4.
        var extension = string.Equals(mediaType, "image", StringComparison.OrdinalIgnoreCase)
            ? NormalizeImageFileExtension(imageFileExtension) ?? ".png"
            : ".mp4";

        return CommonFolderHelper.GetAiMediaPath(
            FileManager.GetMD5WithString(NormalizeImageUrl(sourceUrl)) + extension, "output");
    }

    public static string GetStableCacheDownloadPath(string sourceUrl)
    {
        return CommonFolderHelper.GetCachePath(
            FileManager.GetMD5WithString(NormalizeImageUrl(sourceUrl)) + ".tmp",
            "imgCache/httpsDownloads");
    }

    public static string TryGetExistingAiImagePath(string sourceUrl)
    {
        var url = NormalizeImageUrl(sourceUrl);
        var md5Name = FileManager.GetMD5WithString(url);
        // The folder comes from the same path builder used for saving, so the probe looks where
        // FinalizeAiImageDownload writes.
        var folder = Path.GetDirectoryName(GetAiMediaDownloadPath("image", sourceUrl, ".png")) ?? string.Empty;

        // Extensions are tried in array order, so if both name.png and name.jpg exist the .png
        // path is returned.
        foreach (var extension in AiImageSearchExtensions)
        {
            var filePath = Path.Combine(folder, md5Name + extension);
            if (FileHelper.IsExistFile(filePath))
            {
                return filePath;
            }
        }

        return null;
    }

    public static string FinalizeAiImageDownload(string sourceUrl, string downloadedFilePath)
    {
        var extension = ResolveAiImageExtension(sourceUrl, downloadedFilePath);
        var finalPath = GetAiMediaDownloadPath("image", sourceUrl, extension);

        // When the download already sits at the final path no copy is made; otherwise an existing
        // final file is overwritten and the downloaded file is left in place.
        if (!string.Equals(downloadedFilePath, finalPath, StringComparison.OrdinalIgnoreCase))
        {
            File.Copy(downloadedFilePath, finalPath, true);
        }

        return finalPath;
    }

    public static string ResolveAiImageExtension(string sourceUrl, string downloadedFilePath)
    {
        // The content wins over the URL: a URL ending in .jpg whose bytes are identified as
        // another format yields that format's extension.
        var detectedExtension = TryDetectImageExtensionFromContent(downloadedFilePath);
        if (!string.IsNullOrEmpty(detectedExtension))
        {
            return detectedExtension;
        }

        // The URL's extension, e.g. /a/b.JPG?x=1 giving .jpg, is used only if it is a known
        // picture or GIF extension.
        var urlExtension = Path.GetExtension(NormalizeImageUrl(sourceUrl)).ToLowerInvariant();
        if (IsNormalPictureExtension(urlExtension))
        {
            return urlExtension;
        }

        return ".png";
    }

    private static string TryDetectImageExtensionFromContent(string filePath)
    {
        if (!FileHelper.IsExistFile(filePath))
        {
            return null;
        }

        try
        {
            // Identify reads the format from the file without decoding the whole image; any
            // failure yields null, so the caller falls back to the URL.
            var imageInfo = SixLabors.ImageSharp.Image.Identify(filePath, out var imageFormat);
            var extension = imageInfo != null ? imageFormat?.FileExtensions.FirstOrDefault() : null;
            if (string.IsNullOrEmpty(extension))
            {
                return null;
            }

            if (!extension.StartsWith('.'))
            {
                extension = "." + extension;
            }

            return extension.ToLowerInvariant();
        }
        catch
        {
            return null;
        }
    }

    private static bool IsNormalPictureExtension(string extension)
    {
        if (string.IsNullOrEmpty(extension))
        {
            return false;
        }

        return FileHelper.PictureTypes.ContainsIgnoreCase(extension) ||
               FileHelper.Gif.ContainsIgnoreCase(extension);
    }

    private static string NormalizeImageFileExtension(string extension)
    {
        if (string.IsNullOrWhiteSpace(extension))
        {
            return null;
        }

        var normalized = extension.Trim().ToLowerInvariant();
        // A hint such as " JPG " becomes .jpg.
        if (!normalized.StartsWith('.'))
        {
            normalized = "." + normalized;
        }

        return normalized;
    }

    private static string NormalizeImageUrl(string sourceUrl)
    {
        // GetLeftPart(UriPartial.Path) keeps scheme, authority and path and drops query and
        // fragment; strings that are not absolute URIs are cut at the first '?'.
        if (Uri.TryCreate(sourceUrl, UriKind.Absolute, out var uri))
        {
            return uri.GetLeftPart(UriPartial.Path);
        }

        var queryIndex = sourceUrl.IndexOf('?');
        return queryIndex >= 0 ? sourceUrl[..queryIndex] : sourceUrl;
    }
}
