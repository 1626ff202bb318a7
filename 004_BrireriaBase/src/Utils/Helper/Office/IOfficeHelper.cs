/*
 * Static helpers shared by implementations of the document-to-image contract, whose GetImages
 * returns a list of PNG paths. Images reach disk by three routes: from the Windows clipboard, as a
 * metafile or a bitmap, each read on a dedicated STA thread that the caller waits on; from an
 * existing image file scaled to a fixed width; or from a PDF rendered with PdfiumViewer. Tall
 * results are then cut into fixed-height pages. GetImagesByImage cuts one tall image, and
 * MergeAndSplitImagesByStream streams several images into pages. Each page path is appended to the
 * caller's list, and failures are logged through NLogHelper.
 */
using Newtonsoft.Json;
using Brireria.Base.Log;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using System.Drawing;
using SWF = System.Windows.Forms;
using SD = System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using PdfiumViewer;

namespace Brireria.Base.Utils.Helper.Office
{
    /// <summary>
    /// Only GetImages and ParameterVerification have no body, so an implementer supplies those two
    /// and reuses the protected static helpers for the rest.
    /// </summary>
    public interface IOfficeHelper
    {
        public const int OfflineAndWpsNotInstalledExcetionCode = -2147221164;

        /// <summary>
        /// Fixed file name of the header slice that GetImagesByImage writes, so a second run into
        /// the same directory replaces the earlier header.
        /// </summary>
        private const string HEAD = "Head.png";

        /// <summary>
        /// Converts filePath into images under outputPath, returns the produced paths through
        /// outputImages, and returns the outcome as a result code.
        /// </summary>
        OfficeHelperResultCode GetImages(
            string filePath,
            string outputPath,
            out List<string> outputImages,
            IOfficeConversionParameters conversionParameters);

        /// <summary>
        /// 参数校验，同时设置进程优先级
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="outputPath"></param>
        /// <returns></returns>
        bool ParameterVerification(string filePath,
            string outputPath,
            IOfficeConversionParameters conversionParameters,
            out OfficeHelperResultCode officeHelperResultCode);

        /// <summary>
        /// 基础的参数验证
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="outputPath"></param>
        /// <returns></returns>
        protected static bool ParameterVerificationCommon(string filePath,
            string outputPath,
            IOfficeConversionParameters conversionParameters,
            out OfficeHelperResultCode officeHelperResultCode)
        {
            // Starts as Success so the out parameter is assigned on every path; only the catch
            // below replaces it.
            officeHelperResultCode = OfficeHelperResultCode.Success;
            try
            {
                // CreateDirectory succeeds without change when the directory already exists, so
                // this both creates and checks the output path; filePath and conversionParameters
                // are not examined here.
                Directory.CreateDirectory(outputPath);
            }
            catch (Exception ex)
            {
                NLogHelper.LogDebug("IOfficeHelper ParameterVerificationCommon Exception:" + ex.Message + "\n" + ex.StackTrace);
                // Any exception from CreateDirectory is logged at debug level, mapped to
                // CreateOutputPathFailed, and the method returns false.
                officeHelperResultCode = OfficeHelperResultCode.CreateOutputPathFailed;
                return false;
            }
            return true;
        }

        /// <summary>
        /// 获取剪切板的图片
        /// </summary>
        /// <param name="outputFilePath"></param>
        protected static bool GetImageByClipboard(string outputFilePath)
        {
            bool getSuccess = false;
            // The clipboard is read on a new thread set to STA, because Windows Forms clipboard
            // calls need a single-threaded apartment. The caller blocks on Join, so the method is
            // synchronous and getSuccess is read only after the thread has ended.
            Thread t = new Thread(() =>
            {
                try
                {
                IDataObject iData = SWF.Clipboard.GetDataObject();
                // The metafile-picture format is only the gate; the picture itself is fetched as
                // an enhanced metafile through ClipboardMetafileHelper, which opens the clipboard
                // with no owner window.
                if (iData != null
                    && iData.GetDataPresent(DataFormats.MetafilePict))
                {
                    object o = iData.GetData(DataFormats.MetafilePict);
                    Metafile metafile = ClipboardMetafileHelper.GetEnhMetafileOnClipboard(IntPtr.Zero);
                    // Null here means the clipboard could not be opened or held no enhanced
                    // metafile, and getSuccess then stays false with nothing logged.
                    if (metafile != null)
                    {
                        int width = metafile.Width;
                        int height = metafile.Height;
                        // The bitmap takes the metafile's own Width and Height. White is filled
                        // first so areas the metafile leaves empty come out white rather than
                        // transparent.
                        Bitmap b = new Bitmap(width, height);
                        using (Graphics graphics = Graphics.FromImage(b))
                        {
                            //设置质量
                            graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
                            graphics.FillRectangle(Brushes.White, 0, 0, width, height);
                            graphics.DrawImage(metafile, 0, 0, width, height);
                        }
                        b.Save(outputFilePath);
                        // Clearing after a successful save keeps a later call from picking up the
                        // same picture again.
                        SWF.Clipboard.Clear();
                        getSuccess = true;
                    }
                }
                }
                catch (Exception ex)
                {
                    // Any exception, including one from Save, is logged and reported as false;
                    // nothing propagates out of the worker thread.
                    getSuccess = false;
                    NLogHelper.LogError("GetImageByClipboard 保存失败", ex);
                }
            });
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            t.Join();
            return getSuccess;
        }

        /// <summary>
        /// 从剪贴板保存原始清晰图片
        /// </summary>
        /// <param name="outputFilePath"></param>
        /// <returns></returns>
        protected static bool SaveClipboardImageOriginalPng(string outputFilePath)
        {
            bool getSuccess = false;
            // Same STA-thread pattern as GetImageByClipboard. Here the clipboard bitmap is saved
            // at its own size as PNG, with no redrawing.
            Thread t = new Thread(() =>
            {
                try
                {
                    // Returning from the lambda when there is no image leaves getSuccess false and
                    // logs nothing.
                    if (!SWF.Clipboard.ContainsImage())
                        return;
                    // The using disposes the clipboard image after saving. A null image is only
                    // logged at info level.
                    using (Image clipboardImage = SWF.Clipboard.GetImage())
                    {
                        if (clipboardImage != null)
                        {
                            clipboardImage.Save(outputFilePath, ImageFormat.Png);
                            getSuccess = true;
                        }
                        else
                        {
                            NLogHelper.LogInfo("SaveClipboardImageOriginalPng: clipboardImage = null");
                        }
                    }
                }
                catch (Exception ex)
                { 
                    getSuccess = false;
                    NLogHelper.LogError("SaveClipboardImageOriginalPng 保存失败", ex);
                }
            });
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            t.Join();
            return getSuccess;
        }

        /// <summary>
        /// 生成并保存定宽清晰图片 - 支持从剪贴板读取
        /// </summary>
        /// <param name="outputFilePath">输出文件路径</param>
        /// <param name="targetWidth">目标宽度</param>
        /// <param name="targetHeight">目标高度</param>
        /// <param name="actualHeight">实际生成的图片高度</param>
        /// <returns></returns>
        public static bool CompressClipboardImage(string outputFilePath, int targetWidth, int targetHeight, out int actualHeight)
        {
            bool getSuccess = false;
            int resultHeight = 0;
            // This runs on an STA thread like the other clipboard helpers. resultHeight is
            // captured by the lambda and copied to the out parameter after Join, because an out
            // parameter cannot be used inside a lambda.
            Thread t = new Thread(() =>
            {
                try
                {
                    if (SWF.Clipboard.ContainsImage())
                    {
                        Image clipboardImage = SWF.Clipboard.GetImage();
                        if (clipboardImage == null)
                        {
                            NLogHelper.LogInfo("CompressClipboardImage: clipboardImage = null");
                            return;
                        }
                        int originalWidth = clipboardImage.Width;
                        int originalHeight = clipboardImage.Height;

                        // A non-positive width aborts before any bitmap is made, and the method
                        // returns false with actualHeight 0.
                        if (targetWidth <= 0)
                        {
                            NLogHelper.LogInfo("CompressClipboardImage: targetWidth is invalid");
                            getSuccess = false;
                            return;
                        }

                        // Height follows the source aspect ratio at the target width, and the cast
                        // truncates toward zero. Example: a 2000x1000 image with targetWidth 800
                        // gives scale 0.5 and calcHeight 400.
                        double scale = (double)originalHeight / (double)originalWidth;
                        int calcHeight = (int)(targetWidth * scale);

                        int finalWidth = targetWidth;
                        int finalHeight;
                        // With no height limit the canvas is exactly calcHeight tall. Otherwise
                        // the canvas takes targetHeight whether it is shorter or taller than
                        // calcHeight, and that choice decides between cropping and padding at the
                        // bottom.
                        if (targetHeight <= 0)
                        {
                            finalHeight = calcHeight;
                            NLogHelper.LogInfo($"CompressClipboardImage 原始尺寸 - Width:{originalWidth} Height:{originalHeight}, " +
                                $"目标宽度 - {targetWidth}, 未指定高度限制, " +
                                $"最终尺寸 - Width:{finalWidth} Height:{finalHeight}");
                        }
                        else
                        {
                            finalHeight = targetHeight;
                            NLogHelper.LogInfo($"CompressClipboardImage 原始尺寸 - Width:{originalWidth} Height:{originalHeight}, " +
                                $"目标尺寸 - Width:{targetWidth} Height:{targetHeight}, 计算高度 - {calcHeight}, " +
                                $"最终尺寸 - Width:{finalWidth} Height:{finalHeight}");
                        }

                        using (Bitmap resizedImage = new Bitmap(finalWidth, finalHeight))
                        {
                            using (Graphics graphics = Graphics.FromImage(resizedImage))
                            {
                                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                                graphics.SmoothingMode = SmoothingMode.HighQuality;
                                graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
                                graphics.CompositingQuality = CompositingQuality.HighQuality;
                                // Clearing to transparent matters when targetHeight exceeds
                                // calcHeight, because the rows below the drawn image stay
                                // transparent in the PNG.
                                graphics.Clear(SD.Color.Transparent);

                                // Drawing never stretches vertically. The destination height is
                                // capped at the canvas, and the source height is worked back at
                                // the same scale, so cropping keeps only the top of the image.
                                // Example: a 2000x1000 source with targetWidth 800 and
                                // targetHeight 300 gives actualDrawHeight 300 and
                                // sourceHeightToUse 300*2000/800 = 750, so the top 750 of 1000
                                // rows fill the canvas. With targetHeight 600, actualDrawHeight is
                                // 400, all 1000 rows are drawn, and 200 transparent rows remain.
                                int actualDrawHeight = Math.Min(calcHeight, finalHeight);
                                int sourceHeightToUse = originalWidth > 0 ? (int)((double)(actualDrawHeight * originalWidth) / (double)targetWidth) : originalHeight;
                                // Clamped so rounding never asks for rows past the bottom of the
                                // source.
                                sourceHeightToUse = Math.Min(sourceHeightToUse, originalHeight);

                                graphics.DrawImage(clipboardImage,
                                    new SD.Rectangle(0, 0, finalWidth, actualDrawHeight),
                                    new SD.Rectangle(0, 0, originalWidth, sourceHeightToUse),
                                    SD.GraphicsUnit.Pixel);
                            }
                            resizedImage.Save(outputFilePath, ImageFormat.Png);
                            // actualHeight reports the canvas height, which is targetHeight when
                            // one was given, not the height of the drawn content.
                            resultHeight = finalHeight;
                        }
                        NLogHelper.LogInfo($"CompressClipboardImage: 图片压缩成功，保存至 {outputFilePath}，高度: {resultHeight}px");
                        getSuccess = true;
                    }
                    else
                    {
                        NLogHelper.LogInfo("CompressClipboardImage: 剪贴板中没有图像数据");
                    }
                }
                catch (Exception ex)
                {
                    getSuccess = false;
                    NLogHelper.LogError("CompressClipboardImage 生成错误", ex);
                }
            });

            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            t.Join();
            actualHeight = resultHeight;
            return getSuccess;
        }

        /// <summary>
        /// 从图片文件中读取并压缩生成图片 - 不依赖剪贴板
        /// </summary>
        /// <param name="inputFilePath">输入图片文件路径</param>
        /// <param name="outputFilePath">输出文件路径</param>
        /// <param name="targetWidth">目标宽度</param>
        /// <param name="targetHeight">目标高度</param>
        /// <param name="actualHeight">实际生成的图片高度</param>
        /// <returns></returns>
        public static bool CompressImageFile(string inputFilePath, string outputFilePath, int targetWidth, int targetHeight, out int actualHeight)
        {
            // Same sizing rules as CompressClipboardImage, applied to an image file on disk and
            // run on the calling thread. actualHeight is assigned first so every early return
            // reports 0.
            actualHeight = 0;
            
            try
            {
                if (!File.Exists(inputFilePath))
                {
                    NLogHelper.LogInfo($"CompressImageFile: input file not found {inputFilePath}");
                    return false;
                }

                // Image.FromFile keeps the file locked until disposal, so the using block releases
                // the input once the PNG is written.
                using (Image sourceImage = Image.FromFile(inputFilePath))
                {
                    int originalWidth = sourceImage.Width;
                    int originalHeight = sourceImage.Height;

                    if (targetWidth <= 0)
                    {
                        NLogHelper.LogInfo("CompressImageFile: targetWidth is invalid");
                        return false;
                    }

                    // Same aspect computation as the clipboard variant. Example: a 1200x900 image
                    // with targetWidth 600 gives calcHeight 450.
                    double scale = (double)originalHeight / (double)originalWidth;
                    int calcHeight = (int)(targetWidth * scale);

                    int finalWidth = targetWidth;
                    int finalHeight;
                    if (targetHeight <= 0)
                    {
                        finalHeight = calcHeight;
                        NLogHelper.LogInfo($"CompressImageFile 原始尺寸 - Width:{originalWidth} Height:{originalHeight}, " +
                            $"目标宽度 - {targetWidth}, 未指定高度限制, " +
                            $"最终尺寸 - Width:{finalWidth} Height:{finalHeight}");
                    }
                    else
                    {
                        finalHeight = targetHeight;
                        NLogHelper.LogInfo($"CompressImageFile 原始尺寸 - Width:{originalWidth} Height:{originalHeight}, " +
                            $"目标尺寸 - Width:{targetWidth} Height:{targetHeight}, 计算高度 - {calcHeight}, " +
                            $"最终尺寸 - Width:{finalWidth} Height:{finalHeight}");
                    }

                    using (Bitmap resizedImage = new Bitmap(finalWidth, finalHeight))
                    {
                        using (Graphics graphics = Graphics.FromImage(resizedImage))
                        {
                            graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                            graphics.SmoothingMode = SmoothingMode.HighQuality;
                            graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
                            graphics.CompositingQuality = CompositingQuality.HighQuality;
                            graphics.Clear(SD.Color.Transparent);

                            // Same crop-or-pad rule as the clipboard variant. The drawn height is
                            // min(calcHeight, finalHeight), and the source rows are scaled back by
                            // originalWidth/targetWidth and capped at the source height.
                            int actualDrawHeight = Math.Min(calcHeight, finalHeight);
                            int sourceHeightToUse = originalWidth > 0 ? (int)((double)(actualDrawHeight * originalWidth) / (double)targetWidth) : originalHeight;
                            sourceHeightToUse = Math.Min(sourceHeightToUse, originalHeight);

                            graphics.DrawImage(sourceImage,
                                new SD.Rectangle(0, 0, finalWidth, actualDrawHeight),
                                new SD.Rectangle(0, 0, originalWidth, sourceHeightToUse),
                                SD.GraphicsUnit.Pixel);
                        }
                        resizedImage.Save(outputFilePath, ImageFormat.Png);
                        // Set only after Save returns, so a failed save leaves actualHeight at 0,
                        // and the catch returns false.
                        actualHeight = finalHeight;
                    }
                    NLogHelper.LogInfo($"CompressImageFile: 图片压缩成功，保存至 {outputFilePath}，高度: {actualHeight}px");
                    return true;
                }
            }
            catch (Exception ex)
            {
                NLogHelper.LogError("CompressImageFile 生成错误", ex);
                return false;
            }
        }

        /// <summary>
        /// 按照图片的大小自动分割页面
        /// </summary>
        protected static void GetImagesByImage(
            string inputFilePath,
            string outputPath,
            List<string> outputImages,
            int width,
            int height,
            int headHeight = 0)
        {
            // The source is read at 1:1 scale and only its leftmost width columns are copied;
            // nothing is resized.
            using (Bitmap s = new Bitmap(inputFilePath))
            {
                // With a header, the top headHeight rows go to Head.png once. Every later page
                // starts below them and is only height - headHeight tall, so the header is not
                // repeated in the page images.
                if (headHeight != 0)
                {
                    using (Bitmap headImage = new Bitmap(width, headHeight))
                    {
                        using (Graphics g = Graphics.FromImage(headImage))
                        {
                            g.DrawImage(s,
                                new SD.Rectangle(0, 0, width, headHeight),
                                new SD.Rectangle(0, 0, width, headHeight),
                                GraphicsUnit.Pixel);
                        }
                        var outputHeadPath = Path.Combine(outputPath, HEAD);
                        headImage.Save(outputHeadPath, ImageFormat.Png);
                        outputImages.Add(outputHeadPath);
                    }
                }
                // Pages step down the source by the body height, starting at headHeight, until a
                // start row reaches the bottom. Example: source height 2500, height 1000 and
                // headHeight 100 give a body of 900 and starts at 100, 1000 and 1900, so three
                // pages are written.
                for (int i = 0; i * (height - headHeight) + headHeight < s.Height; i++)
                {
                    using (Bitmap ret = new Bitmap(width, height - headHeight))
                    {
                        using (Graphics g = Graphics.FromImage(ret))
                        {
                            // Only the last page can run past the bottom of the source. It is
                            // cleared to transparent so rows beyond the image stay empty.
                            if ((i + 1) * (height - headHeight) + headHeight > s.Height)
                            {
                                g.Clear(SD.Color.Transparent);
                            }
                            g.DrawImage(s,
                                new SD.Rectangle(0, 0, width, height - headHeight),
                                new SD.Rectangle(0, i * (height - headHeight) + headHeight, width, height - headHeight),
                                GraphicsUnit.Pixel);
                        }
                        // Page files are numbered from 1 in the order they are appended to
                        // outputImages, and Save replaces any file of the same name.
                        var outputFile = Path.Combine(outputPath, $"{i + 1}.png");
                        ret.Save(outputFile, ImageFormat.Png);
                        outputImages.Add(outputFile);
                    }
                }
            }
        }

        /// <summary>
        /// 通过流操作合并并生成图片 - 适用于
        /// </summary>
        protected static OfficeHelperResultCode MergeAndSplitImagesByStream(
            List<string> sourceImages,
            string outputPath,
            List<string> outputImages,
            int targetWidth,
            int targetHeight,
            SD.Color backgroundColor,
            bool enableBoundaryFix,
            string logTag)
        {
            try
            {
                // An empty source list counts as success, with no pages written.
                if (sourceImages.Count == 0)
                {
                    NLogHelper.LogInfo("[" + logTag + "] 没有源图片需要处理");
                    return OfficeHelperResultCode.Success;
                }

                // These variables carry the read position from one output page to the next: the
                // open source bitmap, its index and the rows already consumed. That is what lets
                // one tall source span several pages.
                int currentSourceIndex = 0;
                int currentSourceHeightOffset = 0;
                int pageNumber = 1;
                int currentSourceHeight = 0;
                // needBoundaryFix is set for every source after the first when enableBoundaryFix
                // is on, and boundaryFixed makes the one-row adjustment happen once per source.
                bool needBoundaryFix = false;
                bool boundaryFixed = false;
                Bitmap currentSourceBitmap = null;

                while (currentSourceIndex < sourceImages.Count)
                {
                    bool shouldBreakOuterLoop = false;
                    // Each page is a fresh targetWidth x targetHeight canvas filled with
                    // backgroundColor, so a partly filled last page shows that color below the
                    // content.
                    using (Bitmap resultBitmap = new Bitmap(targetWidth, targetHeight))
                    {
                        using (Graphics graphics = Graphics.FromImage(resultBitmap))
                        {
                            graphics.Clear(backgroundColor);
                            // Nearest-neighbour with no smoothing or pixel offset avoids blending
                            // where two sources meet. Only the width is rescaled, because source
                            // rows map 1:1 to target rows.
                            graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
                            graphics.SmoothingMode = SmoothingMode.None;
                            graphics.PixelOffsetMode = PixelOffsetMode.None;

                            int currentTargetHeight = 0;

                            while (currentTargetHeight < targetHeight && currentSourceIndex < sourceImages.Count)
                            {
                                // A source bitmap is opened only once the previous one is used up,
                                // and its offset and boundary flags are reset at that point.
                                if (currentSourceBitmap == null)
                                {
                                    currentSourceBitmap = new Bitmap(sourceImages[currentSourceIndex]);
                                    currentSourceHeight = currentSourceBitmap.Height;
                                    needBoundaryFix = enableBoundaryFix && currentSourceIndex > 0;
                                    boundaryFixed = false;
                                    currentSourceHeightOffset = 0;
                                }

                                // The boundary fix overlaps consecutive sources by one row.
                                // Mid-page, the new source starts one row higher and overwrites
                                // the previous source's last row. At the top of a page, the first
                                // source row is skipped instead, provided more than one row
                                // remains.
                                if (needBoundaryFix && !boundaryFixed)
                                {
                                    if (currentTargetHeight > 0)
                                    {
                                        currentTargetHeight--;
                                    }
                                    else
                                    {
                                        if (currentSourceHeight - currentSourceHeightOffset > 1)
                                        {
                                            currentSourceHeightOffset++;
                                        }
                                    }
                                    boundaryFixed = true;
                                }

                                int remainingSourceHeight = currentSourceHeight - currentSourceHeightOffset;
                                int remainingTargetHeight = targetHeight - currentTargetHeight;

                                // A source with no rows left, such as a zero-height image, is
                                // closed and skipped without drawing.
                                if (remainingSourceHeight <= 0)
                                {
                                    currentSourceBitmap.Dispose();
                                    currentSourceBitmap = null;
                                    currentSourceIndex++;
                                    currentSourceHeightOffset = 0;
                                    needBoundaryFix = false;
                                    boundaryFixed = false;
                                    continue;
                                }

                                // If the rest of the source fits, it is drawn whole and the next
                                // source starts on the same page. Otherwise the page is filled
                                // with as many rows as fit, and the offset advances so the
                                // remainder begins the next page. Example: with targetHeight 1000,
                                // sources of 600 and 700 rows and the fix on, page 1 takes 600
                                // rows, steps back to 599, then takes 401 rows of the second
                                // source; page 2 takes its last 299 rows and stops.
                                if (remainingSourceHeight <= remainingTargetHeight)
                                {
                                    graphics.DrawImage(currentSourceBitmap,
                                        new SD.Rectangle(0, currentTargetHeight, targetWidth, remainingSourceHeight),
                                        new SD.Rectangle(0, currentSourceHeightOffset, currentSourceBitmap.Width, remainingSourceHeight),
                                        GraphicsUnit.Pixel);

                                    currentTargetHeight += remainingSourceHeight;

                                    currentSourceBitmap.Dispose();
                                    currentSourceBitmap = null;
                                    currentSourceIndex++;
                                    currentSourceHeightOffset = 0;
                                    needBoundaryFix = false;
                                    boundaryFixed = false;

                                    // Once the last source is drawn, the page is saved at whatever
                                    // height it reached and the outer loop stops after that save.
                                    if (currentSourceIndex >= sourceImages.Count)
                                    {
                                        shouldBreakOuterLoop = true;
                                        break;
                                    }
                                }
                                else
                                {
                                    graphics.DrawImage(currentSourceBitmap,
                                        new SD.Rectangle(0, currentTargetHeight, targetWidth, remainingTargetHeight),
                                        new SD.Rectangle(0, currentSourceHeightOffset, currentSourceBitmap.Width, remainingTargetHeight),
                                        GraphicsUnit.Pixel);

                                    currentSourceHeightOffset += remainingTargetHeight;
                                    currentTargetHeight = targetHeight;
                                }
                            }
                        }

                        // Pages are named 1.png, 2.png and so on in outputPath, and each is
                        // appended to outputImages as it is saved.
                        string outputFile = Path.Combine(outputPath, $"{pageNumber}.png");
                        resultBitmap.Save(outputFile, ImageFormat.Png);
                        outputImages.Add(outputFile);
                    }
                    pageNumber++;
                    if (shouldBreakOuterLoop)
                    {
                        break;
                    }
                }

                // A source bitmap still open when the loops end is released here.
                if (currentSourceBitmap != null)
                {
                    currentSourceBitmap.Dispose();
                }

                NLogHelper.LogInfo($"[{logTag}] 分页处理完成，共生成 {outputImages.Count} 张图片");
                return OfficeHelperResultCode.Success;
            }
            catch (Exception ex)
            {
                NLogHelper.LogError("[" + logTag + "] MergeAndSplitImagesByStream 异常", ex);
                // Any exception ends processing with OtherError, and pages saved before it remain
                // in outputImages and on disk.
                return OfficeHelperResultCode.OtherError;
            }
        }

        /// <summary>
        /// 通过PdfiumViewer渲染pdf
        /// </summary>
        protected static void GetImagesByPdf(string inputFilePath, string outputImagePath, int width)
        {
            using (var document = PdfiumViewer.PdfDocument.Load(inputFilePath))
            {
                // Only the first page's size sets the layout. Later pages add only their height to
                // pdfHeight, and every page is drawn in a slot as tall as the first page's scaled
                // height.
                float pageWidth = 0, pageHeight = 0, pdfHeight = 0;
                foreach (SD.SizeF item in document.PageSizes)
                {
                    int itemWidth = (int)item.Width;
                    int itemHeight = (int)item.Height;
                    if (pageWidth == 0 || pageHeight == 0)
                    {
                        pageWidth = itemWidth;
                        pageHeight = itemHeight;
                    }
                    pdfHeight += itemHeight;
                }
                // A width of 0 keeps the first page's own width, which makes dpi exactly 300.
                if (width == 0)
                {
                    width = (int)pageWidth;
                }
                // Resolution and heights all scale by width / pageWidth. Example: three 600x800
                // pages with width 1200 give dpi 600, a total height of 4800 and a slot height of
                // 1600.
                int dpi = (int)(300 * width / pageWidth);
                var height = (int)(pdfHeight * width / pageWidth);
                var singlePageHeight = (int)(pageHeight * width / pageWidth);
                NLogHelper.LogInfo($"GetImagesByPdf-Width:{width},Height:{height},pageWidth:{pageWidth},pdfHeight:{pdfHeight}");
                if (width < 0 || height < 0)
                {
                    throw new ArgumentOutOfRangeException("width，height");
                }
                using (var result = new System.Drawing.Bitmap(width, height))
                {
                    using (System.Drawing.Graphics graph = System.Drawing.Graphics.FromImage(result))
                    {
                        graph.Clear(System.Drawing.Color.White);
                        graph.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                        graph.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                        int pageCount = document.PageCount;
                        for (int index = 0; index < pageCount; index++)
                        {
                            using (System.Drawing.Image PDFPageImage = document.Render(index, width, singlePageHeight, dpi, dpi, true))
                            {
                                //draw PDF page images into one image 
                                graph.DrawImage(PDFPageImage, 0, index * singlePageHeight, width, Math.Min(singlePageHeight, height - index * singlePageHeight));
                            }
                        }
                    }
                    result.Save(outputImagePath, System.Drawing.Imaging.ImageFormat.Png);
                }
            }
        }

        /// <summary>
        /// 通过PdfiumViewer渲染pdf - 生成多张单页图片
        /// </summary>
        /// <param name="inputFilePath">输入PDF文件路径</param>
        /// <param name="outputDirectory">输出目录</param>
        /// <param name="width">输出图片宽度</param>
        /// <param name="tempDirectory">临时目录（用于存放单页图片）</param>
        /// <returns>单页图片文件路径列表</returns>
        protected static List<string> GetImagesByPdfPerPage(string inputFilePath, string outputDirectory, int width, out string tempDirectory)
        {
            var outputFiles = new List<string>();
            // Each call gets its own temp folder under outputDirectory, named with a GUID in N
            // format (32 hex digits, no hyphens). It is assigned and created before the PDF is
            // loaded, so it exists even if loading throws.
            tempDirectory = Path.Combine(outputDirectory, $"pdf_pages_temp_{Guid.NewGuid():N}");
            Directory.CreateDirectory(tempDirectory);

            using (var document = PdfiumViewer.PdfDocument.Load(inputFilePath))
            {
                int pageCount = document.PageCount;
                for (int index = 0; index < pageCount; index++)
                {
                    SD.SizeF pageSize = document.PageSizes[index];
                    float pageWidth = pageSize.Width;
                    float pageHeight = pageSize.Height;
                    // Pages with a non-positive size are logged and skipped, so the returned list
                    // can be shorter than the page count.
                    if (pageWidth <= 0 || pageHeight <= 0)
                    {
                        NLogHelper.LogInfo($"GetImagesByPdfPerPage invalid page size. index:{index} width:{pageWidth} height:{pageHeight}");
                        continue;
                    }
                    // Unlike GetImagesByPdf, each page is sized on its own and values are rounded
                    // up. Example: a 600x800 page with width 900 gives targetHeight 1200 and dpi
                    // 450; with width 0 it stays 600x800 at dpi 300.
                    int targetWidth = width > 0 ? width : (int)Math.Ceiling(pageWidth);
                    int targetHeight = (int)Math.Ceiling((pageHeight * targetWidth) / pageWidth);
                    int dpi = (int)Math.Ceiling((300d * targetWidth) / pageWidth);
                    if (targetWidth <= 0 || targetHeight <= 0 || dpi <= 0)
                    {
                        NLogHelper.LogInfo($"GetImagesByPdfPerPage invalid render args. index:{index} width:{targetWidth} height:{targetHeight} dpi:{dpi}");
                        continue;
                    }
                    // File numbers follow the page index from 1, so skipped pages leave gaps in
                    // the names.
                    string outputFilePath = Path.Combine(tempDirectory, $"pdf_page_{index + 1}.png");
                    using (System.Drawing.Image pageImage = document.Render(index, targetWidth, targetHeight, dpi, dpi, true))
                    {
                        pageImage.Save(outputFilePath, System.Drawing.Imaging.ImageFormat.Png);
                    }
                    outputFiles.Add(outputFilePath);
                }
            }
            NLogHelper.LogInfo($"GetImagesByPdfPerPage pageCount:{outputFiles.Count}, width:{width}, inputFilePath:{inputFilePath}, tempDirectory:{tempDirectory}");
            return outputFiles;
        }
    }
}
