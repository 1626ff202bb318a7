/*
 * Renders the first worksheet of an Excel workbook into PNG images through Excel COM automation.
 * GetImages validates the request, copies the workbook into the output folder and passes the copy
 * to GetExcelImagesByOfficeInterop. That method opens the copy in its own Excel instance, picks
 * static or scroll mode from ExcelConversionParameters.IsScroll, and closes and releases the
 * workbook and application in a finally block. Both modes find the content area with GetUseRange,
 * cap it at 600 rows, and copy it through the clipboard in 50-row batches saved under a temp_pages
 * folder. Static mode stitches the raw batches with MergePngImagesVertically and scales the result
 * once into Static.png. Scroll mode can first capture a cropped header image, then lets a shared
 * IOfficeHelper routine merge the batches and cut them into pages sized to fit below that header.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Drawing;
using System.Drawing.Imaging;
using System.Diagnostics;
using Brireria.Base.Log;

namespace Brireria.Base.Utils.Helper.Office.Excel
{
    using Excel = Microsoft.Office.Interop.Excel;

    /// <summary>
    /// Excel辅助处理类，用于将Excel文件截取为图片
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class ExcelHelperByOfficeInterop : IOfficeHelper
    {
        /// <summary>
        /// 静态图片名称
        /// </summary>
        private const string STATIC = "Static.png";

        /// <summary>
        /// 裁剪左上各1像素（与 PPT 同种问题：边框/纵向累积误差）
        /// </summary>
        /// <param name="sourceImagePath">源图片路径</param>
        /// <param name="croppedImagePath">裁剪后图片路径</param>
        /// <returns>是否裁剪成功</returns>
        private static bool TryCreateTopLeftCroppedImage(string sourceImagePath, out string croppedImagePath)
        {
            // The out value is set to empty first, so every failure path, including an exception
            // while loading the bitmap, leaves the caller without a path.
            croppedImagePath = string.Empty;

            try
            {
                using (var sourceImage = new Bitmap(sourceImagePath))
                {
                    // Both sides must exceed one pixel because one row and one column are removed;
                    // a one-pixel-high capture would leave nothing to keep.
                    if (sourceImage.Width <= 1 || sourceImage.Height <= 1)
                    {
                        NLogHelper.LogError($"TryCreateTopLeftCroppedImage 尺寸非法: {sourceImage.Width}x{sourceImage.Height}");
                        return false;
                    }

                    // The rectangle starts at (1,1) and keeps everything else, so an 800x120
                    // capture becomes 799x119; the right and bottom edges are untouched.
                    var cropRectangle = new Rectangle(1, 1, sourceImage.Width - 1, sourceImage.Height - 1);
                    using (var croppedBitmap = sourceImage.Clone(cropRectangle, PixelFormat.Format32bppArgb))
                    {
                        var directory = Path.GetDirectoryName(sourceImagePath) ?? string.Empty;
                        var fileName = Path.GetFileNameWithoutExtension(sourceImagePath);
                        // The cropped copy is written beside the source as <name>_cropped.png; the
                        // source file, such as Head.png, stays on disk and only the cropped path
                        // is returned.
                        croppedImagePath = Path.Combine(directory, fileName + "_cropped.png");
                        croppedBitmap.Save(croppedImagePath, ImageFormat.Png);
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                NLogHelper.LogError("TryCreateTopLeftCroppedImage 失败: " + sourceImagePath, ex);
                croppedImagePath = string.Empty;
                return false;
            }
        }

        /// <summary>
        /// 获取Excel文件的图片列表（使用Office.Interop）
        /// </summary>
        /// <param name="filePath">Excel文件路径</param>
        /// <param name="outputPath">输出图片路径</param>
        /// <param name="outputImages">输出图片列表</param>
        /// <param name="conversionParameters">转换参数</param>
        /// <returns>操作结果代码</returns>
        public OfficeHelperResultCode GetImages(string filePath, string outputPath, out List<string> outputImages, IOfficeConversionParameters conversionParameters)
        {
            // The list is created before any check, so callers get an empty, non-null list even
            // when validation fails.
            outputImages = new List<string>();
            if (!ParameterVerification(filePath, outputPath, conversionParameters, out OfficeHelperResultCode result))
                return result;

            // The interface argument must really be ExcelConversionParameters; any other
            // implementation is rejected with its own result code instead of an exception.
            if (!(conversionParameters is ExcelConversionParameters parameters))
                return OfficeHelperResultCode.InconsistentRequestParameterTypes;

            //文件占用时拷贝后再处理
            string cacheFile = Path.Combine(outputPath, Path.GetFileName(filePath));
            try
            {
                // Excel opens only this copy in the output folder, never the caller's file; any
                // copy failure, whatever its cause, is reported as FileOccupied.
                FileManager.CopyFile(filePath, cacheFile);
            }
            catch (Exception e)
            {
                NLogHelper.LogError("文件复制失败 Exception", e);
                return OfficeHelperResultCode.FileOccupied;
            }

            return GetExcelImagesByOfficeInterop(cacheFile, outputPath, outputImages, parameters);
        }

        /// <summary>
        /// 使用Office.Interop获取Excel图片
        /// </summary>
        /// <param name="filePath">Excel文件路径</param>
        /// <param name="outputPath">输出图片路径</param>
        /// <param name="outputImages">输出图片列表</param>
        /// <param name="conversionParameters">转换参数</param>
        /// <returns>操作结果代码</returns>
        private static OfficeHelperResultCode GetExcelImagesByOfficeInterop(string filePath, string outputPath, List<string> outputImages, ExcelConversionParameters conversionParameters)
        {
            // Both references are declared outside the try so the finally block can release
            // whatever was created before an exception.
            Excel.Application? excel = null;
            Excel.Workbook? workbook = null;
            try
            {
                // Each call creates its own Excel application over COM; alerts are turned off so
                // that dialogs cannot block the automation.
                excel = new Excel.Application();
                excel.DisplayAlerts = false;
                workbook = excel.Workbooks.Open(filePath);
                // COM sheet collections are 1-based, so index 1 is the first sheet; only this
                // sheet is rendered, and a first sheet that is not a worksheet, such as a chart
                // sheet, gives null.
                Excel.Worksheet? sheet = workbook.Sheets[1] as Excel.Worksheet;

                // This return still passes through finally, so the workbook and Excel are closed
                // on this path too.
                if (sheet == null) return OfficeHelperResultCode.OfflineAndWpsNotInstalled;

                //获取缩放比例
                Excel.PageSetup pageSetup = sheet.PageSetup;
                dynamic zoomValue = pageSetup.Zoom;
                NLogHelper.LogDebug($"缩放比例{zoomValue}");
                NLogHelper.LogInfo($"PageSetup边距(单位: point) Left:{pageSetup.LeftMargin}, Right:{pageSetup.RightMargin}, " +
                    $"Top:{pageSetup.TopMargin}, Bottom:{pageSetup.BottomMargin}, " +
                    $"Header:{pageSetup.HeaderMargin}, Footer:{pageSetup.FooterMargin}");
                // Static mode yields a single Static.png; scroll mode yields an optional header
                // image followed by page images.
                if (!conversionParameters.IsScroll)
                {
                    return GetStaticExcelImagesByRows(sheet, outputPath, outputImages, conversionParameters);
                }
                else
                {
                    return GetScrollExcelImagesByRows(sheet, outputPath, outputImages, conversionParameters);
                }
            }
            catch (COMException comEx)
            {
                // Only the single HRESULT checked below maps to OfflineAndWpsNotInstalled; every
                // other COM failure becomes OtherError.
                NLogHelper.LogError("GetImagesByOfficeInterop COMException", comEx);
                // 检查是否是 WPS 未安装或 Excel 未安装的错误
                if (comEx.ErrorCode == unchecked((int)0x80040154))
                {
                    return OfficeHelperResultCode.OfflineAndWpsNotInstalled;
                }
                return OfficeHelperResultCode.OtherError;
            }
            catch (Exception e)
            {
                NLogHelper.LogError("GetImagesByOfficeInterop Exception", e);
                return OfficeHelperResultCode.OtherError;
            }
            finally
            {
                // Cleanup closes the workbook first and quits the application second; each step
                // has a null check because Open or the Application constructor may have thrown
                // before assignment.
                if (workbook != null)
                {
                    // Missing.Value is passed for SaveChanges, Filename and RouteWorkbook, so each
                    // of them keeps Excel's default.
                    object saveChangesOptionNo = Missing.Value;
                    workbook.Close(saveChangesOptionNo, saveChangesOptionNo, saveChangesOptionNo);
                    Marshal.ReleaseComObject(workbook);
                }

                if (excel != null)
                {
                    excel.Quit();
                    Marshal.ReleaseComObject(excel);
                }
            }
        }

        /// <summary>
        /// 获取正确的使用范围（排除列格式设置影响）
        /// </summary>
        /// <param name="worksheet">工作表对象</param>
        /// <returns>实际有内容的范围</returns>
        private static Excel.Range GetUseRange(Excel.Worksheet worksheet)
        {
            // The stopwatch only feeds the timing figures in the log lines.
            var timer = System.Diagnostics.Stopwatch.StartNew();
            try
            {
                // 从第1行、第1列开始，只搜索前 600 行和前 50 列
                int lastRow = 1;
                int lastColumn = 1;

                // 获取 UsedRange 用于性能优化参考
                var usedRange = worksheet.UsedRange;
                int usedRows = usedRange.Rows.Count;
                int usedCols = usedRange.Columns.Count;

                // 计算搜索范围（不超过 UsedRange）
                int searchRows = Math.Min(600, usedRange.Row + usedRows - 1);
                // Row + Count - 1 is the absolute last row of UsedRange, because UsedRange need
                // not start at row 1: a UsedRange at C3 with 10 rows gives 12. Math.Min then caps
                // the search at 600 rows and 50 columns.
                int searchCols = Math.Min(50, usedRange.Column + usedCols - 1);

                NLogHelper.LogInfo($"GetUseRange - UsedRange: {usedRows}行×{usedCols}列, 搜索范围: {searchRows}行×{searchCols}列");

                // 只在搜索范围内查找内容和公式
                var searchRange = worksheet.get_Range(
                    worksheet.Cells[1, 1],
                    worksheet.Cells[searchRows, searchCols]);

                // 查找最后一行（内容或公式）
                var lastRowWithValue = searchRange.Find(
                    What: "*",
                    LookIn: Excel.XlFindLookIn.xlValues,
                    SearchOrder: Excel.XlSearchOrder.xlByRows,
                    SearchDirection: Excel.XlSearchDirection.xlPrevious);

                // A backward Find for "*" in row order returns the last cell holding a displayed
                // value, so its Row is the last used row; null means no cell in the search range
                // has a value.
                if (lastRowWithValue != null)
                {
                    lastRow = lastRowWithValue.Row;
                    NLogHelper.LogInfo($"GetUseRange - 值的最后行: {lastRowWithValue.Row}");
                }
                else
                {
                    // 查找公式
                    var lastRowWithFormula = searchRange.Find(
                        What: "*",
                        LookIn: Excel.XlFindLookIn.xlFormulas,
                        SearchOrder: Excel.XlSearchOrder.xlByRows,
                        SearchDirection: Excel.XlSearchDirection.xlPrevious);

                    // Formulas are searched only when no value at all was found; a formula showing
                    // an empty string would be missed by the value search.
                    if (lastRowWithFormula != null)
                    {
                        lastRow = lastRowWithFormula.Row;
                        NLogHelper.LogInfo($"GetUseRange - 公式的最后行: {lastRowWithFormula.Row}");
                    }
                }

                // 查找最后一列（内容或公式）
                var lastColumnWithValue = searchRange.Find(
                    What: "*",
                    LookIn: Excel.XlFindLookIn.xlValues,
                    SearchOrder: Excel.XlSearchOrder.xlByColumns,
                    SearchDirection: Excel.XlSearchDirection.xlPrevious);

                // The same backward search in column order gives the rightmost column that holds a
                // value.
                if (lastColumnWithValue != null)
                {
                    lastColumn = lastColumnWithValue.Column;
                    NLogHelper.LogInfo($"GetUseRange - 值的最后列: {lastColumnWithValue.Column}");
                }
                else
                {
                    // 查找公式
                    var lastColumnWithFormula = searchRange.Find(
                        What: "*",
                        LookIn: Excel.XlFindLookIn.xlFormulas,
                        SearchOrder: Excel.XlSearchOrder.xlByColumns,
                        SearchDirection: Excel.XlSearchDirection.xlPrevious);

                    if (lastColumnWithFormula != null)
                    {
                        lastColumn = lastColumnWithFormula.Column;
                        NLogHelper.LogInfo($"GetUseRange - 公式的最后列: {lastColumnWithFormula.Column}");
                    }
                }

                // 如果没有找到任何内容，返回默认的 UsedRange
                if (lastRow == 1 && lastColumn == 1)
                {
                    // Reaching here means nothing was found, or the only content sits in A1;
                    // either way the sheet's UsedRange is returned, which may start elsewhere and
                    // include cells that are only formatted.
                    timer.Stop();
                    NLogHelper.LogInfo($"GetUseRange - 未找到任何内容，使用默认 UsedRange, 耗时: {timer.ElapsedMilliseconds}ms");
                    return worksheet.UsedRange;
                }

                // 创建精确的范围
                var actualRange = worksheet.get_Range(
                    worksheet.Cells[1, 1],
                    worksheet.Cells[lastRow, lastColumn]);

                // The returned range always starts at A1, so its Rows.Count equals the last
                // content row, which callers use as a worksheet row number.
                timer.Stop();
                NLogHelper.LogInfo($"GetUseRange - 最终范围: 行 1-{lastRow}, 列 1-{lastColumn}, 耗时: {timer.ElapsedMilliseconds}ms");
                return actualRange;
            }
            catch (Exception ex)
            {
                timer.Stop();
                NLogHelper.LogError($"GetUseRange 异常，使用默认 UsedRange, 耗时: {timer.ElapsedMilliseconds}ms", ex);
                // Any COM failure during the search falls back to UsedRange instead of failing the
                // render.
                return worksheet.UsedRange;
            }
        }

        /// <summary>
        /// 分页截取Excel表格（滚动模式，动态按实际行数截取）
        /// </summary>
        /// <param name="worksheet">工作表对象</param>
        /// <param name="outputPath">输出路径</param>
        /// <param name="outputImages">输出图片列表</param>
        /// <param name="conversionParameters">转换参数</param>
        /// <returns>操作结果</returns>
        private static OfficeHelperResultCode GetScrollExcelImagesByRows(Excel.Worksheet worksheet, string outputPath, List<string> outputImages, ExcelConversionParameters conversionParameters)
        {
            // 动态获取表格信息
            var usedRange = GetUseRange(worksheet);
            // FixedRows counts only when IsFixedRows is set; otherwise no header image is made and
            // data batches start at row 1.
            int fixedRows = conversionParameters.IsFixedRows ? conversionParameters.FixedRows : 0;
            // The row count doubles as the last worksheet row index and is capped at 600, so row
            // 601 onward is never captured.
            int totalRows = Math.Min(usedRange.Rows.Count, 600); // 限制最大行数
            int totalColumns = usedRange.Columns.Count;

            if (usedRange.Rows.Count > 600)
            {
                NLogHelper.LogInfo($"警告: 表格总行数({usedRange.Rows.Count})超过最大限制(600)，仅处理前600行");
            }

            NLogHelper.LogInfo($"开始分页截取Excel - 总行数:{totalRows}, 总列数:{totalColumns}, 固定行数:{fixedRows}, 每次截取行数:50, 图片高度限制:8000px");

            // newH ends up as the header's final pixel height and stays 0 without a header, so the
            // page height computed later is then the full requested height.
            int newH = 0;
            try
            {
                // 创建临时目录用于保存分页图片
                string tempFolder = Path.Combine(outputPath, "temp_pages");
                Directory.CreateDirectory(tempFolder);

                // 截取固定表头（动态获取固定行数）
                if (fixedRows > 0)
                {
                    var headRange = worksheet.get_Range(
                        worksheet.Cells[1, 1],
                        worksheet.Cells[fixedRows, totalColumns]);
                    if (headRange != null)
                    {
                        // CopyPicture puts a screen-appearance bitmap of the range on the
                        // clipboard; it must be saved right away, before another copy replaces it.
                        headRange.CopyPicture(Excel.XlPictureAppearance.xlScreen, Excel.XlCopyPictureFormat.xlBitmap);

                        string headPath = Path.Combine(outputPath, "Head.png");
                        // The header is scaled to the requested width; the newH from this call is
                        // replaced below by the height read back from the cropped file.
                        if (IOfficeHelper.CompressClipboardImage(headPath, conversionParameters.Width, 0, out newH))
                        {
                            // A failed crop aborts the whole conversion instead of falling back to
                            // the uncropped header.
                            if (!TryCreateTopLeftCroppedImage(headPath, out var croppedHeadPath))
                            {
                                NLogHelper.LogError("Head.png 裁剪失败（左上各1像素）");
                                return OfficeHelperResultCode.OtherError;
                            }

                            using (var headImg = new Bitmap(croppedHeadPath))
                            {
                                newH = headImg.Height;
                                // The header is the first entry in outputImages, ahead of every
                                // page.
                                outputImages.Add(croppedHeadPath);

                                // 检查头部图片高度
                                if (newH > 8000)
                                {
                                    NLogHelper.LogInfo($"警告: Head.png 高度({newH}px)超过安全限制(8000px)，可能导致显示异常");
                                }

                                NLogHelper.LogInfo($"Head.png 生成成功，行范围: 1-{fixedRows}（共{fixedRows}行），列范围: 1-{totalColumns}，高度: {newH}px");
                            }
                        }
                        else
                        {
                            NLogHelper.LogError("Head.png 生成失败（可能是固定行数太多导致图片高度超限）");
                            return OfficeHelperResultCode.OtherError;
                        }
                    }
                }

                // 分页截取主体数据（动态计算起始行）
                List<string> listCache = new List<string>();
                // Data starts right after the header rows: with 2 fixed rows and 120 total rows
                // the batches are 3-52, 53-102 and 103-120, saved as batch_0 to batch_2.
                int startRow = fixedRows + 1;
                //数据从startRow行开始，直到表格结束
                int j = 0;
                // When fixedRows is at least totalRows the loop body never runs, and listCache
                // reaches the merge step empty.
                for (int row = startRow; row <= totalRows; row += 50, j++)
                {
                    int endRow = Math.Min(row + 50 - 1, totalRows);

                    NLogHelper.LogInfo($"截取批次 {j}，行范围: {row}-{endRow}（共{endRow - row + 1}行），列范围: 1-{totalColumns}");

                    var currentRange = worksheet.get_Range(
                        worksheet.Cells[row, 1],
                        worksheet.Cells[endRow, totalColumns]);

                    if (currentRange != null)
                    {
                        currentRange.CopyPicture(Excel.XlPictureAppearance.xlScreen, Excel.XlCopyPictureFormat.xlBitmap);

                        // 将图片保存到临时文件，避免剪贴板冲突
                        string tempPath = Path.Combine(tempFolder, $"batch_{j}.png");
                        int tempH;
                        // tempH is overwritten below by the height read back from the saved file.
                        if (IOfficeHelper.CompressClipboardImage(tempPath, conversionParameters.Width, 0, out tempH))
                        {
                            using var tempImg = new Bitmap(tempPath);
                            tempH = tempImg.Height;
                            listCache.Add(tempPath);

                            // 检查图片高度是否接近限制
                            if (tempH > 8000)
                            {
                                NLogHelper.LogInfo($"警告: 批次 {j} 图片高度({tempH}px)超过安全限制(8000px)，可能导致显示不完整");
                            }

                            NLogHelper.LogInfo($"批次 {j} 临时图片生成成功，高度: {tempH}px");
                        }
                        else
                        {
                            NLogHelper.LogError($"批次 {j} 临时图片生成失败（可能是图片高度超限或剪贴板限制）");
                            // A single failed batch aborts the run; the header and the batch files
                            // already written stay on disk.
                            return OfficeHelperResultCode.OtherError;
                        }
                    }
                }

                // 计算目标图片高度
                int targetHeight = conversionParameters.Height - newH;
                // Pages are shorter than the requested height by the header's height; a 1080px
                // request with a 40px header gives 1040px pages.
                NLogHelper.LogInfo($"分页目标高度: {targetHeight}px (原始高度: {conversionParameters.Height}px - Head高度: {newH}px)");

                // 合并并分页处理
                return MergeAndSplitImages(listCache, outputPath, outputImages, conversionParameters.Width, targetHeight, tempFolder);
            }
            catch (Exception ex)
            {
                NLogHelper.LogError($"GetScrollExcelImagesByRows 异常", ex);
                return OfficeHelperResultCode.OtherError;
            }
        }

        /// <summary>
        /// 静态 Excel：按与动态相同的行批次用 Range.CopyPicture(Bitmap) 截取，垂直合并后高度不限，写入 Static.png。
        /// </summary>
        private static OfficeHelperResultCode GetStaticExcelImagesByRows(Excel.Worksheet worksheet, string outputPath, List<string> outputImages, ExcelConversionParameters conversionParameters)
        {
            // Static mode has no header handling: all rows from 1 to totalRows end up in one
            // image.
            var usedRange = GetUseRange(worksheet);
            int totalRows = Math.Min(usedRange.Rows.Count, 600);
            int totalColumns = usedRange.Columns.Count;
            if (usedRange.Rows.Count > 600)
            {
                NLogHelper.LogInfo($"警告: 表格总行数({usedRange.Rows.Count})超过最大限制(600)，仅处理前600行");
            }

            NLogHelper.LogInfo($"开始静止分页截取Excel - 总行数:{totalRows}, 总列数:{totalColumns}, 每次截取行数:50, 图片高度限制:8000px");

            try
            {
                string tempFolder = Path.Combine(outputPath, "temp_pages");
                Directory.CreateDirectory(tempFolder);
                List<string> listCache = new List<string>();
                int startRow = 1;
                int j = 0;
                // Same 50-row stepping as scroll mode: 120 rows give batches 1-50, 51-100 and
                // 101-120.
                while (startRow <= totalRows)
                {
                    int endRow = Math.Min(startRow + 50 - 1, totalRows);

                    NLogHelper.LogInfo($"[静止] 截取批次 {j}，行范围: {startRow}-{endRow}（共{endRow - startRow + 1}行），列范围: 1-{totalColumns}");

                    var currentRange = worksheet.get_Range(
                        worksheet.Cells[startRow, 1],
                        worksheet.Cells[endRow, totalColumns]);

                    // A null range skips the batch, but j still advances, so batch file numbers
                    // can have gaps.
                    if (currentRange != null)
                    {
                        currentRange.CopyPicture(Excel.XlPictureAppearance.xlScreen, Excel.XlCopyPictureFormat.xlBitmap);

                        string tempPath = Path.Combine(tempFolder, $"batch_{j}.png");
                        // Unlike scroll mode, batches are saved at their original size, so no
                        // scaling happens before the merge.
                        if (!IOfficeHelper.SaveClipboardImageOriginalPng(tempPath))
                        {
                            NLogHelper.LogError($"[静止] 批次 {j} 临时图片保存失败（剪贴板无图像或保存失败）");
                            return OfficeHelperResultCode.OtherError;
                        }

                        try
                        {
                            using (var tempImg = new Bitmap(tempPath))
                            {
                                listCache.Add(tempPath);
                                if (tempImg.Height > 8000)
                                {
                                    NLogHelper.LogInfo($"警告: [静止] 批次 {j} 图片高度({tempImg.Height}px)超过安全限制(8000px)，可能导致显示不完整");
                                }

                                NLogHelper.LogInfo($"[静止] 批次 {j} 临时图片生成成功（原始尺寸），尺寸: {tempImg.Width}x{tempImg.Height}");
                            }
                        }
                        catch (Exception ex)
                        {
                            NLogHelper.LogError($"[静止] 批次 {j} 临时图片读取失败", ex);
                            return OfficeHelperResultCode.OtherError;
                        }
                    }

                    startRow = endRow + 1;
                    j++;
                }

                // An empty list means totalRows was below 1 or every range came back null;
                // Static.png is then never written.
                if (listCache.Count == 0)
                {
                    NLogHelper.LogError("[静止] 分页截取失败：未生成任何批次图片");
                    return OfficeHelperResultCode.OtherError;
                }

                // 合并前不要先 Compress/Resize，否则边框在压缩阶段被抹掉
                string mergedRawPath = Path.Combine(tempFolder, "MergedRaw.png");
                if (!MergePngImagesVertically(listCache, mergedRawPath, out int rawW, out int rawH))
                {
                    NLogHelper.LogError("[静止] 合并分页原图失败");
                    return OfficeHelperResultCode.OtherError;
                }

                NLogHelper.LogInfo($"[静止] MergedRaw 合并完成，尺寸: {rawW}x{rawH}");

                // 压缩/缩放放到最后一步
                string staticPath = Path.Combine(outputPath, STATIC);
                // The merged image is scaled once to the requested width and height; outH reports
                // the resulting height, which is only logged.
                if (!IOfficeHelper.CompressImageFile(mergedRawPath, staticPath, conversionParameters.Width, conversionParameters.Height, out int outH))
                {
                    NLogHelper.LogError("[静止] 合并图压缩失败");
                    return OfficeHelperResultCode.OtherError;
                }

                // On success exactly one path is added, and that path is Static.png.
                outputImages.Add(staticPath);
                NLogHelper.LogInfo($"[静止] 生成 {staticPath}，尺寸约: {conversionParameters.Width}x{outH}");
                return OfficeHelperResultCode.Success;
            }
            catch (Exception ex)
            {
                NLogHelper.LogError("GetStaticExcelImagesByRows 异常", ex);
                return OfficeHelperResultCode.OtherError;
            }
        }

        /// <summary>
        /// 合并并分页处理图片
        /// </summary>
        /// <param name="sourceImages">源图片列表</param>
        /// <param name="outputPath">输出路径</param>
        /// <param name="outputImages">输出图片列表</param>
        /// <param name="targetWidth">目标宽度</param>
        /// <param name="targetHeight">目标高度</param>
        /// <param name="tempFolder">临时文件夹</param>
        /// <returns>操作结果</returns>
        private static OfficeHelperResultCode MergeAndSplitImages(List<string> sourceImages, string outputPath, List<string> outputImages, int targetWidth, int targetHeight, string tempFolder)
        {
            return IOfficeHelper.MergeAndSplitImagesByStream(sourceImages, outputPath, outputImages, targetWidth, targetHeight, Color.Transparent, true, "Excel");
        }

        /// <summary>
        /// 将多张 PNG 纵向拼接为一张图（保留顶边/底边各 1 行像素，与分批 Range 截图现象一致）
        /// </summary>
        private static bool MergePngImagesVertically(IReadOnlyList<string> imagePaths, string outputPath, out int outWidth, out int outHeight)
        {
            // The outputs are zeroed first, so every false return reports 0x0.
            outWidth = 0;
            outHeight = 0;
            if (imagePaths.Count == 0) return false;

            int maxWidth = 0;
            int totalHeight = 0;
            var trims = new List<Size>(imagePaths.Count);
            // The first pass only measures, so the canvas can be allocated once at its final size;
            // the images are opened again for drawing rather than kept in memory.
            for (int i = 0; i < imagePaths.Count; i++)
            {
                using var img = new Bitmap(imagePaths[i]);
                maxWidth = Math.Max(maxWidth, img.Width);
                int topTrim = 0;
                int h = img.Height;
                // Every image after the first overlaps the previous one by one row, so heights
                // 500, 480 and 300 give 500 + 479 + 299 = 1278. The topTrim branch applies only
                // while the running total is still 0, which happens only when earlier images added
                // no height.
                if (i > 0 && totalHeight == 0 && h > 1)
                {
                    topTrim = 1;
                    h -= 1;
                }
                totalHeight += h;
                if (i > 0 && h > 0) totalHeight = totalHeight > 0 ? totalHeight - 1 : totalHeight;
                // Size is used here as a pair: Width holds the number of top rows to skip and
                // Height the number of rows to draw.
                trims.Add(new Size(topTrim, h));
            }

            try
            {
                // The canvas takes the width of the widest batch; narrower batches leave the white
                // background showing on their right.
                using var merged = new Bitmap(maxWidth, totalHeight);
                using (var g = Graphics.FromImage(merged))
                {
                    g.Clear(Color.White);
                    // Nearest-neighbour sampling with no pixel offset means a same-size draw
                    // copies pixels without smoothing one-pixel borders.
                    g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                    g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.None;
                    int y = 0;
                    for (int i = 0; i < imagePaths.Count; i++)
                    {
                        using var img = new Bitmap(imagePaths[i]);
                        int topTrim = trims[i].Width;
                        int drawH = trims[i].Height;
                        if (drawH <= 0) continue;

                        // Moving y back one row makes this image's first row overwrite the
                        // previous image's last row, which matches the one-row overlap counted in
                        // the first pass.
                        if (i > 0 && y > 0)
                            y--;
                        else if (i > 0 && y == 0 && drawH > 1)
                        {
                            // If y is still 0 for a later image, one more top row is skipped
                            // instead of overlapping.
                            topTrim++;
                            drawH--;
                        }

                        // Source and destination rectangles are the same size, so rows are copied
                        // one to one without scaling.
                        g.DrawImage(img,
                            new Rectangle(0, y, img.Width, drawH),
                            new Rectangle(0, topTrim, img.Width, drawH),
                            GraphicsUnit.Pixel);
                        y += drawH;
                    }
                    merged.Save(outputPath, ImageFormat.Png);
                }
                // The reported size is the first-pass total, which equals the final y in the usual
                // overlap case.
                outWidth = maxWidth;
                outHeight = totalHeight;
                return true;
            }
            catch (Exception ex)
            {
                NLogHelper.LogError("MergePngImagesVertically 失败", ex);
                return false;
            }
        }


        /// <summary>
        /// 验证参数的合法性
        /// </summary>
        /// <param name="filePath">文件路径</param>
        /// <param name="outputPath">输出路径</param>
        /// <param name="conversionParameters">转换参数</param>
        /// <param name="officeHelperResultCode">结果代码</param>
        /// <returns>参数是否合法</returns>
        public bool ParameterVerification(string filePath, string outputPath, IOfficeConversionParameters conversionParameters, out OfficeHelperResultCode officeHelperResultCode)
        {
            // The shared check decides validity and sets the result code that GetImages returns
            // when validation fails.
            return IOfficeHelper.ParameterVerificationCommon(filePath, outputPath, conversionParameters, out officeHelperResultCode);
        }
    }
}
