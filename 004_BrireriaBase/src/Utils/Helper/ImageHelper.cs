/*
 * Measures, resizes, crops, thumbnails and encodes image files, and also reads video resolution
 * and offers WPF geometry, visual-tree and transform helpers. Sizes come from GetPicSize, which
 * reads ICO headers directly or asks ImageSharp's Identify and then swaps width and height for
 * rotated EXIF orientations. That size feeds GetTargetPicSize, and its result in turn drives
 * ResizeImage. Thumbnails are cached in the media thumbnail folder under a hashed file name and
 * are produced by ImageSharp for pictures, by the WebP converter for .webp files, or by an ffmpeg
 * command through MediaToolkit for videos. The resize and thumbnail paths bake the EXIF
 * orientation into the pixels and drop the tag. Many failures are logged and come back as false,
 * null, Size.Empty or an empty string instead of being thrown.
 */
using MediaToolkit;
using MediaToolkit.Model;
using Newtonsoft.Json;
using Brireria.Base.Log;
using Brireria.Base.Uitls;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats.Jpeg;
using SixLabors.ImageSharp.Formats.Png;
using SixLabors.ImageSharp.Metadata.Profiles.Exif;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection.Metadata;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Color = System.Drawing.Color;
using Convert = System.Convert;
using Image = System.Drawing.Image;
using Size = System.Drawing.Size;

namespace Brireria.Base.Utils.Helper
{
    /// <summary>
    /// Static helper class with no mutable state, so its methods can be called from any thread,
    /// apart from the WPF members that touch UI objects.
    /// </summary>
    public static class ImageHelper
    {
        /// <summary>
        /// Case-insensitive set of extensions that the import limits apply to, so "PHOTO.JPG"
        /// matches ".jpg"; any other extension is never checked against the limits.
        /// </summary>
        private static readonly HashSet<string> ImportLimitPictureExtensions = new(StringComparer.OrdinalIgnoreCase)
        {
            ".jpg", ".jpeg", ".png", ".ico", ".bmp", ".webp"
        };

        /// <summary>
        /// Upper bound on width times height for an importable picture, compared as a long.
        /// </summary>
        public const long MaxImportPixelCount = 79700000L;
        /// <summary>
        /// Upper bound in bytes on an importable picture file; it is checked before any decoding.
        /// </summary>
        public const long MaxImportFileSizeBytes = 314572800L;

        /// <summary>
        /// Path.GetExtension includes the leading dot, which matches the dotted entries in the set;
        /// a path with no extension yields "" and is not matched.
        /// </summary>
        public static bool IsImportLimitPictureFile(string filePath)
        {
            return ImportLimitPictureExtensions.Contains(Path.GetExtension(filePath));
        }

        /// <summary>
        /// Checks are cheapest first: the extension filter, then the file length, then header-based
        /// dimensions, so an oversized file is rejected without being decoded.
        /// </summary>
        public static bool IsImageExceedsImportLimit(string filePath)
        {
            if (!IsImportLimitPictureFile(filePath))
            {
                return false;
            }

            // A file larger than MaxImportFileSizeBytes exceeds the limit whatever its dimensions.
            var fileSize = FileManager.GetFileSizeByFilePath(filePath);
            if (fileSize > MaxImportFileSizeBytes)
            {
                return true;
            }

            // Size.Empty means the dimensions could not be read; such a file is reported as within
            // limits rather than rejected here.
            var picSize = GetPicSize(filePath);
            if (Size.Empty == picSize)
            {
                return false;
            }

            // The long cast keeps large dimensions from overflowing int, e.g. 10000 × 8000 =
            // 80,000,000, which is above 79,700,000 and so is rejected.
            return (long)picSize.Width * picSize.Height > MaxImportPixelCount;
        }

        /// <summary>
        /// Either resizes the temporary file into imagefile or, when no downscale is needed, moves
        /// it there; the temporary file is consumed only on the move path.
        /// </summary>
        public static void ResizeImage(string imageFileTemp, string imagefile)
        {
            // Size.Empty here means the picture already fits within 4096 × 2160 worth of pixels
            // (or could not be measured), so the file is kept as it is.
            var targetSize = GetTargetPicSize(imageFileTemp);
            if (Size.Empty != targetSize)
            {
                ResizeImage(imageFileTemp, imagefile, targetSize.Width, targetSize.Height);
                return;
            }

            // File.Move does not overwrite an existing destination in this overload, so any old
            // file is deleted first.
            if (File.Exists(imagefile))
            {
                File.Delete(imagefile);
            }

            // Moving rather than copying leaves no temporary file behind on this path.
            File.Move(imageFileTemp, imagefile);
        }

        /// <summary>
        /// 根据 EXIF 自动旋正后缩放保存（用于导入与缓存）。
        /// </summary>
        public static bool ResizeImage(string sourcePath, string destinationPath, int width, int height)
        {
            // A missing source or a non-positive target returns false before any decoding and
            // without logging.
            if (!File.Exists(sourcePath))
            {
                return false;
            }

            if (width <= 0 || height <= 0)
            {
                return false;
            }

            try
            {
                // Image.Load picks the decoder from the file content, and the result is written by
                // image.Save, which picks the encoder from the destination extension.
                using var image = SixLabors.ImageSharp.Image.Load(sourcePath);
                // The orientation is applied to the pixels so that the target size, which
                // GetPicSize computed with width and height already swapped for orientations 5 to
                // 8, matches the upright image.
                if (image.Metadata.ExifProfile != null && image.Metadata.ExifProfile.GetValue(ExifTag.Orientation) is { } orientationValue)
                {
                    switch (orientationValue.Value)
                    {
                        // Each case undoes one EXIF orientation; ImageSharp's Rotate angles are
                        // clockwise, so 90 and 270 correct the two rotated cases and the flip
                        // variants add a mirror.
                        case ExifOrientationMode.TopRight:
                            image.Mutate(x => x.Flip(FlipMode.Horizontal));
                            break;
                        case ExifOrientationMode.BottomRight:
                            image.Mutate(x => x.Rotate(180f));
                            break;
                        case ExifOrientationMode.BottomLeft:
                            image.Mutate(x => x.Flip(FlipMode.Vertical));
                            break;
                        case ExifOrientationMode.LeftTop:
                            image.Mutate(x => x.Rotate(90f).Flip(FlipMode.Horizontal));
                            break;
                        case ExifOrientationMode.RightTop:
                            image.Mutate(x => x.Rotate(90f));
                            break;
                        case ExifOrientationMode.RightBottom:
                            image.Mutate(x => x.Rotate(270f).Flip(FlipMode.Horizontal));
                            break;
                        case ExifOrientationMode.LeftBottom:
                            image.Mutate(x => x.Rotate(270f));
                            break;
                        default:
                            break;
                    }

                    // The tag is removed after rotating so that viewers do not rotate the saved
                    // image a second time.
                    image.Metadata.ExifProfile.RemoveValue(ExifTag.Orientation);
                }

                // Resize stretches to exactly width × height; keeping the aspect ratio is up to
                // the caller, as GetTargetPicSize does by scaling both sides by the same factor.
                image.Mutate(x => x.Resize(width, height));
                image.Save(destinationPath);
            }
            catch (Exception ex)
            {
                NLogHelper.LogError(LogModuleType.UI, "ResizeImage Failed！", ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// 将WebP图片转成可直接写入缓存的PNG内存流，为CachedImage提供可控的数据源。
        /// </summary>
        public static BitmapImage LoadWebPAsBitmapImage(string webpPath)
        {
            // Decodes to Rgba32 and re-encodes as PNG in memory, so WPF only has to decode PNG.
            using var img = SixLabors.ImageSharp.Image.Load<Rgba32>(webpPath);
            using var ms = new MemoryStream();
            img.SaveAsPng(ms);
            ms.Position = 0;

            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.StreamSource = ms;
            // OnLoad makes EndInit read the whole stream, so the MemoryStream can be disposed
            // after return; Freeze then lets the bitmap cross threads. Decoding errors are not
            // caught here.
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.EndInit();
            bitmap.Freeze();

            return bitmap;
        }

        /// <summary>
        /// Fits the WebP into a width × height box with GetImageSizeOnScale (images smaller than
        /// the box are enlarged) and writes PNG data to outPath, whatever outPath's extension is.
        /// </summary>
        public static string ConvertWebPToCachePng(string webpPath, string outPath, int width = 1080, int height = 1080)
        {
            try
            {
                string outPutPicPath = outPath;
                using var image = SixLabors.ImageSharp.Image.Load<Rgba32>(webpPath);
                (int adjustedWidth, int adjustedHeight) = GetImageSizeOnScale(image.Width, image.Height, width, height);
                image.Mutate(x => { x.Resize(adjustedWidth, adjustedHeight); });
                image.Save(outPutPicPath, new PngEncoder
                {
                    CompressionLevel = PngCompressionLevel.DefaultCompression
                });
                return outPutPicPath;
            }
            catch (Exception e)
            {
                NLogHelper.LogError(LogModuleType.UI, $"ConvertWebPToCachePng Failed！ {webpPath}", e);
                // On failure the same outPath is returned, so the return value alone does not show
                // success; GenerateWebpThumbnail checks that the file exists instead.
                return outPath;
            }
        }

        /// <summary>
        /// Produces a data URI: PNG and JPEG files are embedded byte for byte, and every other
        /// format is decoded, auto-oriented and re-encoded as PNG.
        /// </summary>
        public static async Task<string> ImageToBase64Async(string imagePath, CancellationToken cancellationToken = default)
        {
            // This check sits outside the try, so a null or blank path throws to the caller
            // instead of returning an empty string.
            ArgumentException.ThrowIfNullOrWhiteSpace(imagePath);

            try
            {
                cancellationToken.ThrowIfCancellationRequested();

                // On the direct path the original bytes are kept, so a JPEG's EXIF orientation
                // travels in the data and is not applied to the pixels.
                if (TryGetDirectBase64MimeType(imagePath, out var mimeType))
                {
                    var sourceBytes = await File.ReadAllBytesAsync(imagePath, cancellationToken).ConfigureAwait(false);
                    return $"data:{mimeType};base64,{Convert.ToBase64String(sourceBytes)}";
                }

                await using var inputStream = File.Open(imagePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                using var image = await SixLabors.ImageSharp.Image.LoadAsync(inputStream, cancellationToken).ConfigureAwait(false);
                // AutoOrient applies the EXIF orientation to the pixels, so the PNG, which carries
                // no such tag here, shows upright.
                image.Mutate(x => x.AutoOrient());

                await using var outputStream = new MemoryStream();
                await image.SaveAsPngAsync(outputStream, new PngEncoder
                {
                    CompressionLevel = PngCompressionLevel.DefaultCompression
                }, cancellationToken).ConfigureAwait(false);

                // TryGetBuffer exposes the MemoryStream's internal array, avoiding the extra copy
                // that ToArray makes; only buffer.Count bytes from buffer.Offset are valid.
                var pngBase64 = outputStream.TryGetBuffer(out var buffer)
                    ? Convert.ToBase64String(buffer.Array!, buffer.Offset, buffer.Count)
                    : Convert.ToBase64String(outputStream.ToArray());
                return $"data:image/png;base64,{pngBase64}";
            }
            catch (OperationCanceledException ex)
            {
                // Cancellation returns an empty string with a warning, the same return value as
                // other failures but logged at a lower level.
                NLogHelper.LogWarn(LogModuleType.UI, $"ImageToBase64Async canceled. imagePath={imagePath}, message={ex.Message}");
                return string.Empty;
            }
            catch (Exception ex)
            {
                NLogHelper.LogError(LogModuleType.UI, $"ImageToBase64Async failed. imagePath={imagePath}", ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Lists the extensions whose raw bytes can be embedded directly, matched after
        /// lower-casing, e.g. "scan.JFIF" gives "image/jpeg" and ".webp" gives false.
        /// </summary>
        private static bool TryGetDirectBase64MimeType(string imagePath, out string mimeType)
        {
            switch (Path.GetExtension(imagePath).ToLowerInvariant())
            {
                case ".png":
                    mimeType = "image/png";
                    return true;
                case ".jpg":
                case ".jpeg":
                case ".jpe":
                case ".jfif":
                    mimeType = "image/jpeg";
                    return true;
                default:
                    mimeType = string.Empty;
                    return false;
            }
        }

        /// <summary>
        /// 根据目标内容区尺寸计算适配后的图片尺寸。
        /// </summary>
        private static (int Width, int Height) GetImageSizeOnScale(int width, int height, int scaleMaxWidth, int scaleMaxHeight)
        {
            // Holds the width/height ratio; a zero height is treated as square. Example: 1920 ×
            // 1080 into a 1080 box gives a ratio of about 1.778, so the result is 1080 × 607.
            var tHeight = height == 0 ? 1.0 : ((double)width) / height;
            var adjustedWidth = 0;
            var adjustedHeight = 0;
            // Only a ratio strictly above 1 takes the landscape branch; a square or portrait image
            // is fitted by height, e.g. 1080 × 1920 gives 607 × 1080.
            if (tHeight > 1)
            {
                adjustedWidth = scaleMaxWidth;
                adjustedHeight = (int)(scaleMaxWidth / tHeight);
            }
            else
            {
                adjustedWidth = (int)(scaleMaxHeight * tHeight);
                adjustedHeight = scaleMaxHeight;
            }

            return (adjustedWidth, adjustedHeight);
        }

        /// <summary>
        /// 获得降采样后的 图片 可能会丢失文件格式信息,比如 gif
        /// </summary>
        /// <param name="picPath"></param>
        /// <returns></returns>
        public static Size GetTargetPicSize(string picPath)
        {
            // Measures the picture (orientation-adjusted) and returns the shrunken size, or
            // Size.Empty when no shrinking below 4096 × 2160 worth of pixels is needed.
            Size resolution = GetPicSize(picPath);
            return GetTargetPicSize(resolution, 4096, 2160);
        }

        /// <summary>
        /// 获得图片尺寸,ico取其中最大尺寸
        /// </summary>
        /// <param name="picPath"></param>
        /// <returns></returns>
        public static Size GetPicSize(string picPath)
        {
            // A missing file returns Size.Empty without logging.
            if (!FileHelper.IsExistFile(picPath))
            {
                return Size.Empty;
            }

            try
            {
                // The ".ico" match is case-sensitive, so a name ending in ".ICO" is measured by
                // GetImageDimensionsWithRotation instead of the icon header parser.
                if (picPath.EndsWith(".ico"))
                {
                    using var fileStream = new FileStream(picPath, FileMode.Open, FileAccess.Read);
                    using var icon = new Icon(fileStream);
                    // Any exception from opening the icon or parsing its header falls to the
                    // catch, is logged and yields Size.Empty.
                    return GetLargestIconSize(picPath);
                }

                return GetImageDimensionsWithRotation(picPath);
            }
            catch (Exception ex)
            {
                NLogHelper.LogError("GetPicSize Failed！", ex);
            }

            return Size.Empty;
        }

        /// <summary>
        /// Identify reads the header instead of decoding the pixels, so measuring a large file
        /// stays cheap; the reported size is the upright size after the EXIF orientation is
        /// applied.
        /// </summary>
        public static Size GetImageDimensionsWithRotation(string imagePath)
        {
            try
            {
                // 获取图像信息
                var imageInfo = SixLabors.ImageSharp.Image.Identify(imagePath);
                if (imageInfo == null)
                {
                    return Size.Empty;
                }

                // 获取原始尺寸
                var width = imageInfo.Width;
                var height = imageInfo.Height;

                // 获取EXIF方向信息
                var orientation = GetExifOrientation(imageInfo);

                // 根据方向调整尺寸
                return AdjustDimensionsByOrientation(width, height, orientation);
            }
            catch (Exception ex)
            {
                // Errors here go to the console rather than to the log, and yield Size.Empty,
                // which callers treat as "unknown size".
                Console.WriteLine($"获取图像尺寸失败: {ex.Message}");
                return Size.Empty;
            }
        }

        /// <summary>
        /// 获取图片的EXIF方向信息
        /// </summary>
        private static ExifOrientation GetExifOrientation(IImageInfo imageInfo)
        {
            try
            {
                // EXIF方向值含义：
                // 1: 正常 (0度)
                // 2: 水平翻转
                // 3: 180度旋转
                // 4: 垂直翻转
                // 5: 垂直翻转 + 90度逆时针旋转
                // 6: 90度顺时针旋转
                // 7: 水平翻转 + 90度逆时针旋转
                // 8: 90度逆时针旋转
                if (imageInfo.Metadata?.ExifProfile == null)
                {
                    return ExifOrientation.Unknown;
                }

                // The tag's value is converted to its numeric string, e.g. "6", and Enum.TryParse
                // accepts numeric strings, so 6 becomes RightTop; a value such as 9 also parses,
                // to an unnamed enum value.
                if (imageInfo.Metadata.ExifProfile.GetValue(ExifTag.Orientation) is { } orientationValue)
                {
                    // 尝试解析方向值
                    return Enum.TryParse(orientationValue.GetValue()?.ToString(), out ExifOrientation orientation)
                        ? orientation
                        : ExifOrientation.Unknown;
                }
            }
            catch (Exception e)
            {
                NLogHelper.LogError(LogModuleType.UI, "GetExifOrientation Failed！", e);
            }

            return ExifOrientation.Unknown;
        }


        /// <summary>
        /// EXIF方向值枚举
        /// </summary>
        public enum ExifOrientation
        {
            /// <summary>
            /// Unknown is used when there is no EXIF profile or no orientation tag, and it leaves
            /// dimensions unchanged.
            /// </summary>
            Unknown = 0,
            TopLeft = 1, // 正常
            TopRight = 2, // 水平翻转
            BottomRight = 3, // 180度旋转
            BottomLeft = 4, // 垂直翻转
            LeftTop = 5, // 垂直翻转 + 90度逆时针旋转
            RightTop = 6, // 90度顺时针旋转
            RightBottom = 7, // 水平翻转 + 90度逆时针旋转
            LeftBottom = 8 // 90度逆时针旋转
        }

        /// <summary>
        /// 根据EXIF方向信息调整尺寸
        /// </summary>
        private static Size AdjustDimensionsByOrientation(int width, int height, ExifOrientation orientation)
        {
            // Only orientations 5 to 8 involve a quarter turn, so only they swap the sides, e.g.
            // 4000 × 3000 with RightTop gives 3000 × 4000; unnamed values take the default arm.
            return orientation switch
            {
                // 正常方向或水平翻转 - 尺寸不变
                ExifOrientation.TopLeft => new Size(width, height),
                ExifOrientation.TopRight => new Size(width, height),

                // 180度旋转或垂直翻转 - 尺寸不变（宽高不交换）
                ExifOrientation.BottomRight => new Size(width, height),
                ExifOrientation.BottomLeft => new Size(width, height),

                // 需要交换宽高的情况：90度或270度旋转
                ExifOrientation.LeftTop => new Size(height, width), // 垂直翻转 + 90度逆时针旋转
                ExifOrientation.RightTop => new Size(height, width), // 90度顺时针旋转
                ExifOrientation.RightBottom => new Size(height, width), // 水平翻转 + 90度逆时针旋转
                ExifOrientation.LeftBottom => new Size(height, width), // 90度逆时针旋转

                _ => new Size(width, height)
            };
        }

        /// <summary>
        /// 获取ico最大尺寸
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        private static Size GetLargestIconSize(string filePath)
        {
            // Scans the ICO directory entries and returns the largest one; zero means no valid
            // entry was found.
            int maxWidth = 0;
            int maxHeight = 0;

            using var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read);
            using var reader = new BinaryReader(fs);
            // 读取ICO文件头
            short idReserved = reader.ReadInt16(); // 应为0
            short idType = reader.ReadInt16(); // 应为1
            short idCount = reader.ReadInt16(); // 图标数量

            // BinaryReader reads little-endian, which matches the ICO header; a bad header throws,
            // and GetPicSize turns that into Size.Empty.
            if (idReserved != 0 || idType != 1 || idCount <= 0)
            {
                throw new InvalidDataException("不是有效的ICO文件!");
            }

            // 遍历所有图标
            for (int i = 0; i < idCount; i++)
            {
                // Each entry is read as a width byte and a height byte, after which 12 bytes are
                // skipped before the next entry.
                byte width = reader.ReadByte();
                byte height = reader.ReadByte();
                // 跳过不需要的字段
                reader.ReadBytes(12); // 跳过剩余12字节字段

                // In ICO entries a size byte of 0 stands for 256, since a byte cannot hold 256.
                int actualWidth = width == 0 ? 256 : width;
                int actualHeight = height == 0 ? 256 : height;

                // Both values are replaced together when either one grows, so the result is always
                // one entry's pair, e.g. entries 32 × 32 then 0 × 0 give 256 × 256.
                if (actualWidth > maxWidth || actualHeight > maxHeight)
                {
                    maxWidth = actualWidth;
                    maxHeight = actualHeight;
                }
            }

            return new Size(maxWidth, maxHeight);
        }


        /// <summary>
        /// 获得压缩后的尺寸
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="scaleMaxWidth"></param>
        /// <param name="scaleMaxHeight"></param>
        /// <returns></returns>
        public static (int, int) GetPicSize(int width, int height, int scaleMaxWidth = 4096, int scaleMaxHeight = 2160)
        {
            // Size.Empty from the shrink calculation comes out as (0, 0), meaning no shrinking is
            // needed rather than a real size.
            Size resolution = GetTargetPicSize(new Size(width, height), scaleMaxWidth, scaleMaxHeight);
            return (resolution.Width, resolution.Height);
        }


        /// <summary>
        /// Returns Size.Empty unless the pixel area exceeds scaleMaxWidth × scaleMaxHeight, in
        /// which case both sides are shrunk by the same growing factor until the area fits.
        /// </summary>
        private static Size GetTargetPicSize(Size resolution, int scaleMaxWidth = 4096, int scaleMaxHeight = 2160)
        {
            var desiredSize = Size.Empty;
            // The products are int, so they are exact only while width × height stays within int
            // range.
            if (resolution.Width * resolution.Height > scaleMaxWidth * scaleMaxHeight)
            {
                var scaleWidth = resolution.Width;
                var scaleHeigth = resolution.Height;
                var index = 1;
                // Each pass multiplies both sides by (1000 − index)/1000, with integer truncation,
                // and index rises by one per pass, so the steps get larger. Example: 4200 × 2200 =
                // 9,240,000 > 8,847,360; the passes give 4195 × 2197, 4186 × 2192, 4173 × 2185,
                // 4156 × 2176, 4135 × 2165 and 4110 × 2152 = 8,844,720, which fits.
                while (scaleHeigth * scaleWidth > scaleMaxWidth * scaleMaxHeight)
                {
                    scaleWidth = scaleWidth * (1000 - index) / 1000;
                    scaleHeigth = scaleHeigth * (1000 - index) / 1000;
                    index++;
                }

                desiredSize = new (scaleWidth, scaleHeigth);
            }

            return desiredSize;
        }

        /// <summary>
        /// 裁剪图片
        /// </summary>
        /// <param name="bitmapSource">图像源路径链表</param>
        /// <param name="cutR">本地截取大小</param>
        /// <returns>切割图像路径链表</returns>
        public static List<string> CutImageLiast(List<string> bitmapSource, Rect cutR)
        {
            // Each path is cropped in place through CutImageString; the method returns null, so
            // the only results are the overwritten files.
            for (int i = 0; i < bitmapSource.Count; i++)
            {
                CutImageString(bitmapSource[i], cutR);
            }

            return null;
        }

        /// <summary>
        /// 裁剪图片
        /// </summary>
        /// <param name="bitmapSource">图像源路径</param>
        /// <param name="cutR">本地截取大小</param>
        /// <returns>切割图像路径</returns>
        public static string CutImageString(string bitmapSource, Rect cutR)
        {
            // Loads, crops and then overwrites the same file; the encoder is chosen from the
            // file's extension by GetBitmapEncoder.
            SaveImageToFile(CutImage(FileManager.GetImage(bitmapSource), cutR), bitmapSource);
            return bitmapSource;
        }

        /// <summary>
        /// 裁剪图片
        /// </summary>
        /// <param name="bitmapSource">图像源路径</param>
        /// <param name="cutR">本地截取大小</param>
        /// <returns>切割图像路径</returns>
        public static string CutImageString(string bitmapSource, string desSource, Rect cutR)
        {
            // Same crop, but the result is written to desSource and the source file is left
            // untouched.
            SaveImageToFile(CutImage(FileManager.GetImage(bitmapSource), cutR), desSource);
            return bitmapSource;
        }

        /// <summary>
        /// 高精度裁剪图像
        /// </summary>
        /// <param name="bitmapSource">图片源</param>
        /// <param name="cutArea">切割区域</param>
        /// <returns>返回bitmap</returns>
        public static BitmapSource CutImage(BitmapSource bitmapSource, Rect cutArea)
        {
            // The double rectangle is truncated to whole pixels, e.g. X = 10.9 becomes 10; the
            // rectangle is in the bitmap's pixel space with no scaling.
            Int32Rect cut = new Int32Rect();
            cut.X = (int)cutArea.X;
            cut.Y = (int)cutArea.Y;
            cut.Width = (int)cutArea.Width;
            cut.Height = (int)cutArea.Height;
            // Wrapping the CroppedBitmap in a BitmapFrame gives the encoder in SaveImageToFile a
            // frame it can add directly.
            return System.Windows.Media.Imaging.BitmapFrame.Create(new CroppedBitmap(bitmapSource, cut));
        }

        public static void SaveImageToFile1(BitmapSource image, string filePath)
        {
            var encoder = GetBitmapEncoder(filePath);
            encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(image));
            using (var stream = new FileStream(filePath, FileMode.Create))
            {
                encoder.Save(stream);
            }

            int width = (int)image.Width;
            int height = (int)image.Height;
            using var bmp = new System.Drawing.Bitmap(width, height);
            using (var gphs = System.Drawing.Graphics.FromImage(bmp))
            {
                gphs.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
                gphs.FillRectangle(System.Drawing.Brushes.White, 0, 0, width, height);
            }

            bmp.Save(filePath);
        }

        /// <summary>
        /// 将图像对象保存到文件
        /// </summary>
        /// <param name="image">保存的图像对象</param>
        /// <param name="filePath">文件所在文件夹路径</param>
        public static void SaveImageToFile(BitmapSource image, string filePath)
        {
            // Only a ".png" extension produces PNG data; every other extension is written as JPEG.
            var encoder = GetBitmapEncoder(filePath);
            encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(image));
            // FileMode.Create truncates an existing file, so the target is fully replaced.
            using (var stream = new FileStream(filePath, FileMode.Create))
            {
                encoder.Save(stream);
            }
        }

        /// <summary>
        /// 将图像对象保存到文件
        /// </summary>
        /// <param name="image">保存的图像对象</param>
        /// <param name="filePath">文件所在文件夹路径</param>
        public static void SaveImageToFile(Bitmap image, string filePath, BitmapEncoder inEncoder = null)
        {
            // A caller-supplied encoder overrides the extension-based choice; a WPF BitmapEncoder
            // can be saved only once, so each call needs a fresh encoder.
            BitmapEncoder encoder = null;
            if (inEncoder == null)
            {
                encoder = GetBitmapEncoder(filePath);
            }
            else
            {
                encoder = inEncoder;
            }

            // The GDI+ Bitmap is converted to a WPF BitmapSource first; if the conversion fails,
            // ToBitmapSource returns null.
            encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(ToBitmapSource(image)));
            using (var stream = new FileStream(filePath, FileMode.Create))
            {
                encoder.Save(stream);
            }
        }

        /// <summary>
        /// 根据文件后缀得到合适的编码器
        /// </summary>
        /// <param name="filePath">文件路径</param>
        /// <returns></returns>
        public static BitmapEncoder GetBitmapEncoder(string filePath)
        {
            // The extension is compared after lower-casing, so ".PNG" gives a PngBitmapEncoder,
            // while ".bmp" or an empty extension falls through to JPEG.
            return Path.GetExtension(filePath).ToLower().Equals(".png")
                ? new PngBitmapEncoder()
                : new JpegBitmapEncoder();
        }

        /// <summary>
        /// 裁剪BitmapImage里面的图。兼容不同屏幕缩放比例（用PPI会有误差，不便换算，只能用区域占用率计算）
        /// 返回值为用户截取的区域
        /// </summary>
        /// <param name="bmpGrid">参与截取的bmpGrid区域</param>
        /// <param name="selectedArea">被用户选中的区域</param>
        /// <returns></returns>
        public static BitmapSource CutImage(string bmpPath, Rect selectedArea, Rect bmpGrid)
        {
            // A missing file returns null. Otherwise the bitmap is loaded from the path as a URI
            // and the crop is mapped proportionally by CutImage.
            if (!File.Exists(bmpPath))
            {
                return null;
            }

            BitmapImage bmp = new BitmapImage(new Uri(bmpPath, UriKind.RelativeOrAbsolute));
            return CutImage(bmp, selectedArea, bmpGrid);
        }

        /// <summary>
        /// Maps a selection made on a displayed area of size bmpGrid onto the image's real pixels,
        /// then shrinks the crop so that it ends inside the image.
        /// </summary>
        public static BitmapSource CutImageClamped(string bmpPath, Rect selectedArea, Rect bmpGrid)
        {
            if (!File.Exists(bmpPath))
            {
                return null;
            }

            try
            {
                using (var stream = File.OpenRead(bmpPath))
                {
                    // OnLoad decodes everything before the using block closes the stream;
                    // IgnoreColorProfile skips color-profile handling during decoding.
                    var decoder = BitmapDecoder.Create(stream, BitmapCreateOptions.IgnoreColorProfile, BitmapCacheOption.OnLoad);
                    var img = decoder.Frames[0];
                    double width = selectedArea.Width;
                    double height = selectedArea.Height;
                    double usableScreenWidth = bmpGrid.Width;
                    double usableScreenHeight = bmpGrid.Height;

                    // Each coordinate is scaled by pixels per display unit. Example: a 2000 × 1000
                    // image shown in a 400 × 200 grid with selection (300,150,200,100) gives width
                    // 1000, height 500, X 1500 and Y 750.
                    var newWidth = Math.Min(img.PixelWidth, (int)(width * 1.0 / usableScreenWidth * img.PixelWidth));
                    var newHeight = Math.Min(img.PixelHeight, (int)(height * 1.0 / usableScreenHeight * img.PixelHeight));
                    var X = (int)(selectedArea.X * 1.0 / usableScreenWidth * img.PixelWidth);
                    var Y = (int)(selectedArea.Y * 1.0 / usableScreenHeight * img.PixelHeight);
                    // Continuing the example, X + width = 2500 overruns 2000 by 500, so the width
                    // becomes 500, and Y + height = 1250 overruns by 250, so the height becomes
                    // 250, giving a crop of (1500,750,500,250).
                    if (X + newWidth > img.PixelWidth)
                    {
                        newWidth -= X + newWidth - img.PixelWidth;
                    }

                    if (Y + newHeight > img.PixelHeight)
                    {
                        newHeight -= Y + newHeight - img.PixelHeight;
                    }

                    return BitmapFrame.Create(new CroppedBitmap(img, new System.Windows.Int32Rect(X, Y, newWidth, newHeight)));
                }
            }
            catch (Exception ex)
            {
                // The file size is added to the log on a best-effort basis; a failure to read it
                // is swallowed so that the original error is still logged.
                long fileSize = 0;
                try { fileSize = new FileInfo(bmpPath).Length; } catch { }
                NLogHelper.LogError(LogModuleType.UI, $"CutImageClamped failed path={bmpPath} size={fileSize} area={selectedArea} grid={bmpGrid}", ex);
                return null;
            }
        }

        /// <summary>
        /// 裁剪BitmapImage里面的图。兼容不同屏幕缩放比例（用PPI会有误差，不便换算，只能用区域占用率计算）
        /// 返回值为用户截取的区域
        /// </summary>
        /// <param name="bmp">参与截取的BitmapImage区域(传进来的图片有可能本身就经过了缩放，大小不等于原图，故此处使用ScaleMaxRealPixel，而不是实际分辨率）</param>
        /// <param name="selectedArea">被用户选中的区域</param>
        /// <param name="bmpGrid"></param>
        /// <returns></returns>
        public static BitmapSource CutImage(BitmapSource bmp, Rect selectedArea, Rect bmpGrid)
        {
            // A null bitmap or any failure while copying pixels returns null.
            if (bmp != null)
            {
                try
                {
                    double width = selectedArea.Width;
                    double height = selectedArea.Height;
                    double usableScreenWidth = bmpGrid.Width;
                    double usableScreenHeight = bmpGrid.Height;
                    // The same proportional mapping as CutImageClamped, without clamping. A rectangle
                    // outside the bitmap makes CopyPixels throw, which returns null.
                    int newWidth = (int)(width * 1.0 / usableScreenWidth * bmp.PixelWidth);
                    int newHeight = (int)(height * 1.0 / usableScreenHeight * bmp.PixelHeight);
                    int X = (int)(selectedArea.X * 1.0 / usableScreenWidth * bmp.PixelWidth);
                    int Y = (int)(selectedArea.Y * 1.0 / usableScreenHeight * bmp.PixelHeight);

                    //根据实际的Pixel长宽截取图片区域
                    Int32Rect cutRect = new Int32Rect(X, Y, newWidth, newHeight);

                    // Bytes per row: bits per pixel times crop width, divided by 8, e.g. 32 bpp ×
                    // 500 px gives 2000 bytes; the buffer holds one such row per cropped line.
                    int stride = bmp.Format.BitsPerPixel * cutRect.Width / 8;
                    byte[] srcPixels = new byte[cutRect.Height * stride];
                    bmp.CopyPixels(cutRect, srcPixels, stride, 0);
                    // The new bitmap is labelled Bgr32 with DPI arguments of 0, whatever the
                    // source's pixel format.
                    return BitmapSource.Create(newWidth, newHeight, 0, 0, PixelFormats.Bgr32, null, srcPixels, stride);
                }
                catch (Exception)
                {
                    return null;
                }
            }

            return null;
        }

        // 判断一个矩形是否在另一个矩形内。判断标准：右X>左X,下Y>上Y
        public static Boolean IsInRect(Rect r1, Rect r2)
        {
            // Only r2's width and height are used, not its position, so r1 is tested as if r2
            // started at (0,0); e.g. r1 (10,10,50,50) inside a 100 × 100 r2 gives true.
            if (r1.X + r1.Width > r2.Width)
            {
                return false;
            }

            if (r1.Y + r1.Height > r2.Height)
            {
                return false;
            }

            if (r1.Width > r2.Width)
            {
                return false;
            }

            if (r1.Height > r2.Height)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 转换
        /// </summary>
        /// <param name="rectangle"></param>
        /// <returns></returns>
        public static System.Windows.Rect ToRect(this System.Drawing.Rectangle rectangle)
        {
            // Converts a GDI rectangle to a WPF Rect exactly, since int values fit in a double.
            return new Rect(rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height);
        }

        /// <summary>
        /// The double values are truncated toward zero, e.g. a width of 10.7 becomes 10.
        /// </summary>
        public static System.Drawing.Rectangle ToRectangle(this System.Windows.Rect rect)
        {
            return new System.Drawing.Rectangle((int)rect.X, (int)rect.Y, (int)rect.Width, (int)rect.Height);
        }

        /// <summary>
        /// 获取一个完全包含当前所有屏幕的矩形
        /// </summary>
        /// <returns></returns>
        public static Rect GetRectContainsAllScreens()
        {
            // Rect is a struct, so Union changes this local; starting from Rect.Empty, the first
            // Union yields that screen's bounds. Example: two 1920 × 1080 screens at x 0 and x
            // 1920 give (0,0,3840,1080).
            Rect tWindowHdpiSize = Rect.Empty;
            foreach (System.Windows.Forms.Screen tScreen in System.Windows.Forms.Screen.AllScreens)
            {
                // Screen.Bounds comes from Windows Forms in device pixels, not WPF
                // device-independent units.
                tWindowHdpiSize.Union(tScreen.Bounds.ToRect());
            }

            return tWindowHdpiSize;
        }

        /// <summary>
        /// Imported so that the GDI bitmap handle made by GetHbitmap can be released.
        /// </summary>
        [DllImport("gdi32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Converts through a GDI HBITMAP; WPF copies the pixels, so the handle can be freed in the
        /// finally block. It returns null if the conversion throws.
        /// </summary>
        public static BitmapSource ToBitmapSource(this Bitmap bmp)
        {
            IntPtr hBitmap = IntPtr.Zero;
            try
            {
                hBitmap = bmp.GetHbitmap();
                return System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitmap,
                    IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
            catch (Exception e)
            {
                // do nothing
            }
            finally
            {
                // Every handle created by GetHbitmap must be deleted, otherwise each call leaks a
                // GDI object.
                if (hBitmap != IntPtr.Zero)
                {
                    DeleteObject(hBitmap);
                }
            }

            return null;
        }

        
        /// <summary>
        /// Walks up the visual tree from the element itself, so an element that is already a T is
        /// returned; if no ancestor matches, default(T) is returned.
        /// </summary>
        public static T GetAncestor<T>(this DependencyObject element) 
        {
            // VisualTreeHelper.GetParent returns null at the root, which ends the loop.
            while (element != null && !(element is T))
            {
                element = VisualTreeHelper.GetParent(element);
            }

            if (element != null && element is T)
            {
                return (T)(object)element;
            }

            return default(T);
        }

        
        public static T GetRenderTransform<T>(this UIElement element) where T : Transform
        {
            // A transform that is still identity, including the default one, is replaced by a
            // group holding all four transform kinds, so the first call can always find one.
            if (element.RenderTransform.Value.IsIdentity)
            {
                element.RenderTransform = CreateSimpleTransformGroup();
            }

            if (element.RenderTransform is T)
            {
                return (T)(object)element.RenderTransform;
            }

            // Only the direct children of a TransformGroup are searched, and the first match is
            // returned.
            if (element.RenderTransform is TransformGroup)
            {
                foreach (var item in ((TransformGroup)(object)element.RenderTransform).Children)
                {
                    if (item is T)
                    {
                        return (T)(object)item;
                    }
                }
            }

            // Reached when the element already has a non-identity transform that is neither a T
            // nor a group containing a T.
            throw new NotSupportedException($"Can not get instance of {typeof(T).Name} from {element}'s RenderTransform : {element.RenderTransform}");
        }

        
        /// <summary>
        /// The children are applied in order: rotate, translate, scale, skew. Callers that get one
        /// child through GetRenderTransform change it in place.
        /// </summary>
        public static TransformGroup CreateSimpleTransformGroup()
        {
            var group = new TransformGroup();
            group.Children.Add(new RotateTransform());
            group.Children.Add(new TranslateTransform());
            group.Children.Add(new ScaleTransform());
            group.Children.Add(new SkewTransform());
            return group;
        }

        /// <summary>
        /// Returns false for NaN and for either infinity, and true for every finite double,
        /// including zero and negative values.
        /// </summary>
        public static bool IsNormalNumber(this double d)
        {
            return !double.IsInfinity(d) && !double.IsNaN(d) && !double.IsNegativeInfinity(d) && !double.IsPositiveInfinity(d);
        }

        /// <summary>
        /// 获取文件的分辨率,并返回 宽*高格式的字符串
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static string GetResolution(string filePath)
        {
            // Returns "width*height", with the video branch giving MediaToolkit's frame size text;
            // a missing extension gives "" and an unmatched type gives the "Resolution_None"
            // resource.
            var extension = Path.GetExtension(filePath);
            if (string.IsNullOrEmpty(extension))
            {
                return "";
            }

            extension = extension.ToLower();
            if (FileHelper.PictureTypes.Contains(extension))
            {
                using var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                // DelayCreation together with OnLoad reads the pixel size from the stream before
                // the using block disposes it; no EXIF rotation is applied here, unlike
                // GetIntResolution.
                var frame = BitmapFrame.Create(stream, BitmapCreateOptions.DelayCreation, BitmapCacheOption.OnLoad);
                return $@"{frame.PixelWidth}*{frame.PixelHeight}";
            }

            if (FileHelper.VideoTypes.Contains(extension))
            {
                // Returns MediaToolkit's frame-size string on success, or the "Resolution_None"
                // resource on failure.
                return GetVideoResolution(filePath);
            }

            if (FileHelper.Gif.Contains(extension))
            {
                using var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                // Width and Height are device-independent units of the first frame, equal to
                // pixels only at 96 DPI.
                var frame = new GifBitmapDecoder(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default).Frames[0];
                var pw = (int)frame.Width;
                var ph = (int)frame.Height;
                return $@"{pw}*{ph}";
            }

            // Files with an extension that none of the lists contains get the localized "no
            // resolution" text.
            return ResourceDictionaryManager.GetResource("Resolution_None");
        }

        /// <summary>
        /// 获取文件分辨率int格式
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static (int, int) GetIntResolution(string filePath)
        {
            // Returns (0, 0) for a missing file, a missing extension, an unknown type or
            // unparsable video metadata.
            var width = 0;
            var height = 0;
            var extension = Path.GetExtension(filePath);
            if (string.IsNullOrEmpty(extension) || !File.Exists(filePath))
            {
                return (width, height);
            }

            extension = extension.ToLower();
            if (FileHelper.PictureTypes.Contains(extension))
            {
                var resolution = GetPicSize(filePath);
                return (resolution.Width, resolution.Height);
            }

            if (FileHelper.VideoTypes.Contains(extension))
            {
                // Splits a frame size such as "1920x1080" into (1920, 1080); the fallback resource
                // text fails int.Parse and gives (0, 0).
                var splits = GetVideoResolution(filePath).Split('x');
                try
                {
                    // A single part, such as text without an 'x' that still parses as a number,
                    // makes the index [1] throw, which the same catch turns into (0, 0).
                    var resolutionValues = Array.ConvertAll(splits, int.Parse);
                    return (resolutionValues[0], resolutionValues[1]);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                    return (width, height);
                }
            }

            if (FileHelper.Gif.Contains(extension))
            {
                using var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                var frame = new GifBitmapDecoder(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default).Frames[0];
                width = (int)frame.Width;
                height = (int)frame.Height;
                return (width, height);
            }

            return (width, height);
        }

        /// <summary>
        /// Reads the video metadata through MediaToolkit's Engine; any failure is logged and gives
        /// the "Resolution_None" resource.
        /// </summary>
        private static string GetVideoResolution(string videoPath)
        {
            try
            {
                var mediafile = new MediaFile { Filename = videoPath };
                using (var engine = new Engine())
                {
                    engine.GetMetadata(mediafile);
                }

                var metadata = mediafile.Metadata;
                var video = metadata.VideoData;
                if (null != video)
                {
                    // FrameSize is returned as MediaToolkit reports it; GetIntResolution expects
                    // the "WxH" form.
                    return video.FrameSize;
                }
            }
            catch (Exception ex)
            {
                NLogHelper.LogError($"获取视频信息时出错: {ex.Message}");
            }

            // Also reached when the file has no video stream, without any log entry.
            return ResourceDictionaryManager.GetResource("Resolution_None");
        }

        /// <summary>
        /// 获得文件缩略图
        /// </summary>
        /// <param name="filePath">文件路径</param>
        /// <param name="timeSpan">视频截取时间点</param>
        /// <param name="width">缩略图宽度</param>
        /// <param name="height">缩略图高度</param>
        /// <returns></returns>
        public static string GetThumbnail(string filePath, TimeSpan timeSpan, int width = 360, int height = 360)
        {
            // Returns "" for a missing file, a file without an extension or an unsupported type;
            // for pictures the return value is the thumbnail path or, on failure, the original
            // file.
            if (!FileHelper.IsExistFile(filePath))
            {
                return "";
            }

            var extension = Path.GetExtension(filePath);
            if (string.IsNullOrEmpty(extension))
            {
                return "";
            }

            extension = extension.ToLower();
            if (FileHelper.PictureTypes.Contains(extension) || FileHelper.Gif.Contains(extension))
            {
                // The cache name comes from FileManager.GetMD5WithFilePath, so a file whose
                // thumbnail already exists is never regenerated.
                string imagePath = Config.CommonFolderHelper.GetMediasThumbnailPath($"{FileManager.GetMD5WithFilePath(filePath)}.jpg");
                if (File.Exists(imagePath))
                {
                    return imagePath;
                }
                bool result;
                // The extension was lower-cased above, so ".WEBP" also takes this branch; the file
                // named .jpg then holds PNG data written by ConvertWebPToCachePng.
                if (extension == ".webp")
                {
                    result = GenerateWebpThumbnail(filePath, imagePath, width, height);
                }
                else
                {
                    result = GenerateImageThumbnailV2(filePath, imagePath, width, height);
                }

                // Falling back to the source path lets a picture be shown even when no thumbnail
                // could be written.
                return result ? imagePath : filePath;
            }

            if (FileHelper.VideoTypes.Contains(extension))
            {
                string imagePath = Config.CommonFolderHelper.GetMediasThumbnailPath($"{FileManager.GetMD5WithFilePath(filePath)}.jpg");
                if (File.Exists(imagePath))
                {
                    return imagePath;
                }

                // With the default 360 these arguments give 1920 and 1080, so a video thumbnail is
                // at least that size box.
                return GenerateVideoThumbnail(filePath, imagePath, timeSpan, Math.Max(1920,width), Math.Max(1080,width));
            }

            return "";
        }

        /// <summary>
        /// Success is judged by whether the file exists afterwards, because ConvertWebPToCachePng
        /// returns the output path even when it fails.
        /// </summary>
        private static bool GenerateWebpThumbnail(string filePath, string imagePath,int width,int height)
        {
            string result = ConvertWebPToCachePng(filePath, imagePath, width, height);
            return File.Exists(result);
        }

        /// <summary>
        /// Fits the image into width × height with the same ratio rule as GetImageSizeOnScale and
        /// saves JPEG through GDI+; unlike GenerateImageThumbnailV2, it applies no EXIF
        /// orientation.
        /// </summary>
        private static bool GenerateImageThumbnail(string inputPath, string outputPath, int width, int height)
        {
            if (!File.Exists(inputPath))
            {
                return false;
            }

            using var image = Image.FromFile(inputPath);
            // A zero height would make the ratio infinite; Image.FromFile and this calculation are
            // outside the try, so their exceptions reach the caller.
            double aspectRatio = (double)image.Width / image.Height;
            
            int newWidth = 0; int newHeight = 0;
            if (aspectRatio > 1)
            {
                newWidth = width;
                newHeight = (int)(width / aspectRatio);
            }
            else
            {
                newWidth = (int)(height * aspectRatio);
                newHeight = height;
            }
            
            try
            {
                using var thumbnail = new Bitmap(newWidth, newHeight);
                using (var graphics = Graphics.FromImage(thumbnail))
                {
                    graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                    graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                    graphics.DrawImage(image, 0, 0, newWidth, newHeight);
                }

                // Saves JPEG whatever outputPath's extension is.
                thumbnail.Save(outputPath, ImageFormat.Jpeg);
                return true;
            }
            catch (Exception ex)
            {
                NLogHelper.LogError(LogModuleType.UI, "GenerateGifThumbnail Failed！", ex);

            }
            return false;

        }
        
        /// <summary>
        /// Applies the EXIF orientation, fits the image into width × height by aspect ratio
        /// (smaller images are enlarged) and saves a quality-100 JPEG.
        /// </summary>
        private static bool GenerateImageThumbnailV2(string inputPath, string outputPath, int width, int height)
        {
            if (!File.Exists(inputPath))
            {
                return false;
            }

            try
            {
                using var image = SixLabors.ImageSharp.Image.Load(inputPath);
                // The same orientation correction as ResizeImage, done before measuring, so the
                // aspect ratio below is that of the upright image.
                if (image.Metadata.ExifProfile != null && image.Metadata.ExifProfile.GetValue(ExifTag.Orientation) is { } orientationValue)
                {
                    switch (orientationValue.Value)
                    {
                        case ExifOrientationMode.TopRight:// 水平翻转
                            image.Mutate(x => x.Flip(FlipMode.Horizontal));
                            break;
                        case ExifOrientationMode.BottomRight: // 180度旋转
                            image.Mutate(x => x.Rotate(180f));
                            break;
                        case ExifOrientationMode.BottomLeft: // 垂直翻转
                            image.Mutate(x => x.Flip(FlipMode.Vertical));
                            break;
                        case ExifOrientationMode.LeftTop: // 垂直翻转 + 90度逆时针旋转
                            image.Mutate(x => x.Rotate(90f).Flip(FlipMode.Horizontal));
                            break;
                        case ExifOrientationMode.RightTop: // 90度顺时针旋转
                            image.Mutate(x => x.Rotate(90f));
                            break;
                        case ExifOrientationMode.RightBottom: // 水平翻转 + 90度逆时针旋转
                            image.Mutate(x => x.Rotate(270f).Flip(FlipMode.Horizontal));
                            break;
                        case ExifOrientationMode.LeftBottom: // 90度逆时针旋转
                            image.Mutate(x => x.Rotate(270f));
                            break;
                        default:
                            break;
                    }

                    // Dropping the tag keeps viewers from rotating the thumbnail again.
                    image.Metadata.ExifProfile.RemoveValue(ExifTag.Orientation);
                }
                
                // Calculate appropriate dimensions
                double aspectRatio = (double)image.Width / image.Height;
                
                int newWidth = 0; int newHeight = 0;
                // A ratio of exactly 1 goes to the height branch, e.g. a 500 × 500 image with a
                // 360 box gives 360 × 360.
                if (aspectRatio > 1)
                {
                    newWidth = width;
                    newHeight = (int)(width / aspectRatio);
                }
                else
                {
                    newWidth = (int)(height * aspectRatio);
                    newHeight = height;
                }

                // Resize the image
                image.Mutate(x => x.Resize(newWidth, newHeight));

                // Save the image
                string? ext = Path.GetExtension(outputPath).ToLower();
                // JPEG encoding is used regardless of the extension; the thumbnail paths built in
                // GetThumbnail end in .jpg.
                image.Save(outputPath, new JpegEncoder { Quality = 100 });

                return true;
            }
            catch (Exception ex)
            {
                NLogHelper.LogError(LogModuleType.UI, "GenerateImageThumbnail Failed!", ex);
                return false;
            }
        }

        /// <summary>
        /// Runs ffmpeg through MediaToolkit to write one frame; the result is the output path if
        /// the file exists, otherwise "".
        /// </summary>
        private static string GenerateVideoThumbnail(string filePath, string imagePath, TimeSpan timeSpan, int width, int height)
        {
            if (!File.Exists(filePath)) return string.Empty;
            var inputFile = filePath;
            var outputFile = imagePath;
            using var engine = new MediaToolkit.Engine();
            // The requested time is reduced to two options: 5 seconds if it is over 5 seconds,
            // otherwise 0, e.g. 12 s gives 5 and 3 s gives 0.
            TimeSpan tTimeSpan = timeSpan.TotalSeconds > 5 ? TimeSpan.FromSeconds(5) : TimeSpan.FromSeconds(0);
            try
            {
                // force_original_aspect_ratio=decrease scales the frame to fit inside width ×
                // height without distortion; -ss after -i seeks in the output, so frames up to
                // that point are decoded.
                engine.CustomCommand($"-i \"{inputFile}\" -vf \"scale={width}:{height}:force_original_aspect_ratio=decrease\" -ss {tTimeSpan.TotalSeconds} -vframes 1 \"{outputFile}\"");
                return FileHelper.IsExistFile(outputFile) ? outputFile : "";
            }
            catch (Exception e)
            {
                NLogHelper.LogError(LogModuleType.UI, "UpdateWidgetDurationAndthumb Failed！", e);
                return "";
            }
        }
    }
}
