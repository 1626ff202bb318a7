/*
 * Loads an image file with ImageSharp, applies one operation (rotate 90° clockwise, horizontal or
 * vertical flip, or crop), and saves the result to a destination path after creating its
 * directory. GetImageSize gets dimensions by fully loading the image. Each call loads and disposes
 * its own image, and no state is shared between calls.
 */
using System;
using System.IO;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Processing;

namespace Brireria.Base.Utils.Helper;

public static class ImageEditService
{
    public static void Rotate90Clockwise(string sourcePath, string destPath)
        => TransformAndSave(sourcePath, destPath, x => x.Rotate(RotateMode.Rotate90));
    public static void FlipHorizontal(string sourcePath, string destPath)
        => TransformAndSave(sourcePath, destPath, x => x.Flip(FlipMode.Horizontal));
    public static void FlipVertical(string sourcePath, string destPath) => TransformAndSave(sourcePath, destPath, x => x.Flip(FlipMode.Vertical));

    private static void TransformAndSave(string sourcePath, string destPath, Action<IImageProcessingContext> transform)
    {
        using var img = Image.Load(sourcePath);
        img.Mutate(transform);
        SaveToFile(img, destPath);
    }

    private static void SaveToFile(Image image, string destPath)
    {
        var dir = Path.GetDirectoryName(destPath);
        // A bare file name has an empty directory part, so creating the directory is skipped for
        // it.
        if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
        image.Save(destPath);  // 编码由目标扩展名推断
    }

    /// <summary>裁剪选区。坐标为源图片素材上的像素坐标，裁剪结果覆盖到 destPath。</summary>
    public static void Crop(string sourcePath, string destPath, int x, int y, int width, int height)
    {
        using var img = Image.Load(sourcePath);
        // Clamping keeps the origin inside the image and the size between 1 and the full
        // dimension. Example: a width-800 image with x 750 and width 100 keeps both values here,
        // and the next line trims the width to 50.
        var rect = new Rectangle(
            Math.Clamp(x, 0, Math.Max(0, img.Width - 1)),
            Math.Clamp(y, 0, Math.Max(0, img.Height - 1)),
            Math.Clamp(width, 1, img.Width),
            Math.Clamp(height, 1, img.Height));
        if (rect.X + rect.Width > img.Width) rect.Width = img.Width - rect.X;
        if (rect.Y + rect.Height > img.Height) rect.Height = img.Height - rect.Y;
        img.Mutate(ctx => ctx.Crop(rect));
        Directory.CreateDirectory(Path.GetDirectoryName(destPath) ?? ".");
        img.Save(destPath);
    }

    public static (int width, int height) GetImageSize(string path)
    {
        using var img = Image.Load(path);
        return (img.Width, img.Height);
    }
}
