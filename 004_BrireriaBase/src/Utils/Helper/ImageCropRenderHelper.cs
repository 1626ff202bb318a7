/*
 * Maps a crop rectangle drawn in screen coordinates onto the pixels of the source image, and
 * writes the result to a uniquely named file in the temp work directory. RenderCropOutput shifts
 * the crop so it is measured from the top-left of the displayed image. TryCropWithImageSharp then
 * scales it by the ratio of source size to displayed size, clips it to the image and passes it to
 * ImageEditService.Crop. If either rectangle is too small, the source is copied unchanged. If
 * cropping fails, the method returns null instead of a path.
 */
using System;
using System.IO;
using System.Windows;

namespace Brireria.Base.Utils.Helper;

public static class ImageCropRenderHelper
{
    public static string? RenderCropOutput(string workFilePath, string tempWorkDir, Rect cropRect, Rect imageDisplayRect)
    {
        // The output keeps the source extension so the saved file uses the same encoding, and the
        // "N" Guid format (32 hex digits, no hyphens) stops repeated renders from colliding.
        var output = Path.Combine(tempWorkDir, $"out_{Guid.NewGuid():N}{Path.GetExtension(workFilePath)}");
        if (cropRect.Width > 1 && cropRect.Height > 1 && imageDisplayRect.Width > 1 && imageDisplayRect.Height > 1)
        {
            // Example: a crop at (150,120,200,100) over an image displayed at (50,20,400,300)
            // becomes (100,100,200,100) relative to the image's origin.
            var selectedArea = new Rect(cropRect.X - imageDisplayRect.X, cropRect.Y - imageDisplayRect.Y, cropRect.Width, cropRect.Height);
            var displayGrid = new Rect(0, 0, imageDisplayRect.Width, imageDisplayRect.Height);
            if (!TryCropWithImageSharp(workFilePath, output, selectedArea, displayGrid))
            {
                return null;
            }
        }
        else
        {
            File.Copy(workFilePath, output, true);
        }
        return output;
    }

    private static bool TryCropWithImageSharp(string workFilePath, string output, Rect selectedArea, Rect displayGrid)
    {
        try
        {
            var (srcW, srcH) = ImageEditService.GetImageSize(workFilePath);
            if (srcW <= 0 || srcH <= 0 || displayGrid.Width <= 0 || displayGrid.Height <= 0)
            {
                return false;
            }
            // Example: with a 800x600 source shown at 400x300, the area (100,100,200,100) maps to
            // cropX 200, cropY 200, cropW 400, cropH 200.
            var cropX = (int)(selectedArea.X / displayGrid.Width * srcW);
            var cropY = (int)(selectedArea.Y / displayGrid.Height * srcH);
            // A negative cropX, where the selection starts left of the image, reduces the width by
            // the overhang before X is clamped to 0, so the right edge stays in place: cropX -50
            // with scaled width 300 gives width 250 at X 0.
            var cropW = Math.Min(srcW, (int)(selectedArea.Width / displayGrid.Width * srcW) + Math.Min(0, cropX));
            var cropH = Math.Min(srcH, (int)(selectedArea.Height / displayGrid.Height * srcH) + Math.Min(0, cropY));
            cropX = Math.Max(0, cropX);
            cropY = Math.Max(0, cropY);

            if (cropX + cropW > srcW)
            {
                cropW -= (cropX + cropW) - srcW;
            }
            if (cropY + cropH > srcH)
            {
                cropH -= (cropY + cropH) - srcH;
            }
            // A selection lying wholly outside the image leaves a zero or negative size here.
            if (cropW <= 0 || cropH <= 0)
            {
                return false;
            }
            ImageEditService.Crop(workFilePath, output, cropX, cropY, cropW, cropH);
            return File.Exists(output);
        }
        catch (Exception ex)
        {
            // The file size is read only for the log message, and the empty catch keeps a failure
            // here from hiding the original exception.
            long size = 0L;
            try
            {
                size = new FileInfo(workFilePath).Length;
            }
            catch
            {
            }
            Brireria.Base.Log.NLogHelper.LogError(Log.LogModuleType.Editor, $"[ImageCrop] crop failed path={workFilePath} size={size} area={selectedArea} grid={displayGrid}", ex);
            return false;
        }
    }
}
