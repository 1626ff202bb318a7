/*
 * Builds WidgetData records from spreadsheet templates and media files, and writes table metadata
 * back into a spreadsheet. To import a table, the code copies a template workbook to a file named
 * by the widget Uuid and loads it into an off-screen ReoGrid control. It then reads row heights,
 * column widths, every cell in the used rectangle and the top-left border into a TableInfo or
 * DataBaseInfos. While cells are read, two static lists collect deduplicated text styles and
 * merged ranges; each cell refers to its style by an index into the first list. Callers must clear
 * both lists before reading cells and copy them afterwards, so table builds must not run
 * concurrently. InitTableFileFromTableInfo does the reverse: it resizes, styles, fills and saves a
 * sheet from stored metadata.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Config;
using Brireria.Base.Log;
using Brireria.Base.Utils.Helper;
using Brireria.Base.Utils.Models.Enum;
using Brireria.Core.Program.Helper;
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models.Enums;
using Brireria.Core.Program.Models.JsonModel.DataBase;
using Brireria.Core.Program.Models.JsonModel.Table;
using Brireria.Core.Program.Models.JsonModel.RichText;
using Brireria.UI.Program.Models;
using Brireria.UI.Program.View;
using unvell.ReoGrid;
using unvell.ReoGrid.Graphics;

namespace Brireria.UI.Program.Helper;

/// <summary>
/// Exposes one lazily created instance through GetInstance, but most members are static; only the
/// WidgetMediaStore overload of InitWidgetDataByFilePath and GetGif need the instance.
/// </summary>
public class WidgetDataOperationHelper
{
    private static WidgetDataOperationHelper _instance;

    /// <summary>
    /// Private so that instances can only come from GetInstance.
    /// </summary>
    private WidgetDataOperationHelper()
    {
    }

    public static WidgetDataOperationHelper GetInstance()
    {
        // Created on first call; every later call returns that same object.
        if (_instance == null) _instance = new WidgetDataOperationHelper();
        return _instance;
    }


    //初始化表格
    public static WidgetData InitTableWidgetDataByFilePath(WidgetData widget, string templateExcelPath, bool isImport = false)
    {
        // The cell readers append to these shared lists. Without clearing them, styles and merges
        // from the previous table would be copied into this widget's metadata.
        multiCells.Clear();
        textAttributes.Clear();
        LogTableImportInfo($"[TableImport] begin widgetUuid={widget.Uuid} template={Path.GetFileName(templateExcelPath)} {GetTableImportMemSnapshot()}");
        // The name depends only on the Uuid, and CreateTableFile copies with overwrite, so
        // importing again for the same widget replaces its earlier file.
        string targetName = $"{widget.Uuid}.xlsx";
        //得到用户创建的excel文件路径
        string filePath = CreateTableFile(targetName, templateExcelPath);
        // CreateTableFile signals failure with an empty string rather than null.
        if (string.IsNullOrEmpty(filePath))
        {
            LogTableImportWarn($"[TableImport] CreateTableFile failed widgetUuid={widget.Uuid} targetName={targetName}");
            return null;
        }

        var tableInfo = new TableInfo();
        var tableContent = tableInfo.Content;
        var tableControl = GetTableControl(filePath);
        if (tableControl == null)
        {
            LogTableImportError($"[TableImport] GetTableControl failed widgetUuid={widget.Uuid} file={Path.GetFileName(filePath)}", null);
            return null;
        }

        try
        {
            int rowCount = GetRowCount(tableControl);
            int colCount = isImport ? GetImportColCount(tableControl) : GetColCount(tableControl);
            // Multiplied as long so the logged figure cannot overflow int; for example, 100000
            // rows × 30000 columns is 3,000,000,000, which is above int.MaxValue.
            long estimatedSlots = (long)rowCount * colCount;
            LogTableImportInfo($"[TableImport] reogrid bounds widgetUuid={widget.Uuid} file={Path.GetFileName(filePath)} rows={rowCount} cols={colCount} estimatedCellSlots={estimatedSlots} {GetTableImportMemSnapshot()}");

            // Row definitions always use GetRowCount, in both import and normal mode.
            tableContent.Rows = GetRowList(tableControl);
            tableContent.Columns = isImport ? GetImportColumnList(tableControl, colCount) : GetColumnList(tableControl);
            // Cells must be read before the two list copies below, because reading each cell adds
            // entries to textAttributes and multiCells.
            tableContent.Cells = isImport ? GetImportCellsList(tableControl, rowCount, colCount) : GetCellsList(tableControl);
            tableContent.Border = GetTableBorder(tableControl);
            // New lists are made so the widget keeps its entries when the static lists are cleared
            // by the next build.
            tableContent.TextAttributes = new List<TextAttribute>(textAttributes);
            tableContent.MultiCells = new List<MultiCell>(multiCells);
            tableInfo.Content = tableContent;
            widget.Metadata = tableInfo;
            widget.OriginalDataSource = filePath;
            LogTableImportInfo($"[TableImport] built TableInfo widgetUuid={widget.Uuid} cells={tableContent.Cells.Count} textAttributes={tableContent.TextAttributes.Count} multiCells={tableContent.MultiCells.Count} rowDefs={tableContent.Rows.Count} colDefs={tableContent.Columns.Count} {GetTableImportMemSnapshot()}");

            // Resizing the sheet to the definition counts before saving keeps the saved file the
            // same size as the metadata. Without it, the extra empty rows and columns of the
            // template would stay in the file.
            tableControl.CurrentWorksheet.SetRows(tableContent.Rows.Count);
            tableControl.CurrentWorksheet.SetCols(tableContent.Columns.Count);
            tableControl.Save(filePath);
            LogTableImportInfo($"[TableImport] end Save ok widgetUuid={widget.Uuid} {GetTableImportMemSnapshot()}");
        }
        catch (Exception ex)
        {
            LogTableImportError($"[TableImport] exception widgetUuid={widget.Uuid}", ex);
            // A bare throw keeps the original stack trace, so the caller sees the real failure;
            // the earlier copy and load failures return null instead.
            throw;
        }

        return widget;
    }

    /// <summary>
    /// Each message is written to both the large-file log module and the UI module, so an import
    /// can be followed in either log.
    /// </summary>
    private static void LogTableImportInfo(string msg)
    {
        NLogHelper.LogInfo(LogModuleType.大文件, msg);
        NLogHelper.LogInfo(LogModuleType.UI界面, msg);
    }

    private static void LogTableImportWarn(string msg)
    {
        NLogHelper.LogWarn(LogModuleType.大文件, msg);
        NLogHelper.LogWarn(LogModuleType.UI界面, msg);
    }

    private static void LogTableImportError(string msg, Exception ex)
    {
        NLogHelper.LogError(LogModuleType.大文件, msg, ex);
        NLogHelper.LogError(LogModuleType.UI界面, msg, ex);
    }

    /// <summary>
    /// Both figures are in megabytes (1048576 = 1024 × 1024). GC.GetTotalMemory(false) reads the
    /// managed heap without forcing a collection. If the process query throws, only the
    /// private-memory part is shown as N/A.
    /// </summary>
    private static string GetTableImportMemSnapshot()
    {
        long gc = GC.GetTotalMemory(false) / 1048576L;
        try
        {
            using var p = Process.GetCurrentProcess();
            p.Refresh();
            long pm = p.PrivateMemorySize64 / 1048576L;
            return $"GCHeap≈{gc}MB PrivateMemory≈{pm}MB";
        }
        catch (Exception e)
        {
            NLogHelper.LogDebug("[TableImport] GetTableImportMemSnapshot PrivateMemory failed: " + e.Message);
            return $"GCHeap≈{gc}MB PrivateMemory=N/A";
        }
    }

    //创建表格文件
    private static string CreateTableFile(string targetName, string templateExcelPath)
    {
        // The template path is combined with the table media folder, and the copy overwrites any
        // existing target. Any failure is logged and turned into an empty string, which the caller
        // checks.
        try
        {
            var current = Path.Combine(CommonFolderHelper.TableMediaFolder, templateExcelPath);
            // 创建文件
            var file = Path.Combine(CommonFolderHelper.TableMediaFolder, targetName);
            // 复制文件
            File.Copy(current, file, true);
            return file;
        }
        catch (Exception exception)
        {
            NLogHelper.LogError(LogModuleType.UI界面, "表格文档创建文件失败", exception);
            return "";
        }
    }

    //获取表格边框
    private static CellBorder GetTableBorder(ReoGridControl tableControl)
    {
        // The border for the whole table is taken from the top border of cell (0,0) alone. Black
        // or transparent colours are replaced by "#FFFF0000", and a style of None becomes "Solid".
        // A null control also gives red Solid, but a control with no worksheet returns the border
        // with nothing set.
        var tableInfoBorder = new CellBorder();
        if (tableControl == null)
        {
            tableInfoBorder.Color = "#FFFF0000";
            tableInfoBorder.Style = "Solid";
            return tableInfoBorder;
        }

        if (tableControl.CurrentWorksheet == null)
            return tableInfoBorder;

        // The 1×1 range visits only the top-left position. Because empty cells are not skipped,
        // the callback can receive null, which gets the red Solid default.
        tableControl.CurrentWorksheet.IterateCells(0, 0, 1, 1, false, (row, col, cell) =>
        {
            if (cell != null)
            {
                tableInfoBorder.Color = (cell.Border.Top.Color == SolidColor.Black ||
                                         cell.Border.Top.Color == SolidColor.Transparent)
                    ? "#FFFF0000"
                    : "#" + cell.Border.Top.Color.ToStringHex();
                tableInfoBorder.Style = (cell.Border.Top.Style != BorderLineStyle.None)
                    ? cell.Border.Top.Style.ToString()
                    : "Solid";
            }
            else
            {
                tableInfoBorder.Color = "#FFFF0000";
                tableInfoBorder.Style = "Solid";
            }

            return true;
        });
        return tableInfoBorder;
    }

    //得到合并的单元格
    private static void GetMultiCells(unvell.ReoGrid.Cell cell)
    {
        // Only cells whose IsMergedCell is true are recorded, with their own position and spans,
        // in the shared multiCells list. InitTableFileFromTableInfo later passes these values to
        // MergeRange.
        if (cell.IsMergedCell)
        {
            var multiCell = new MultiCell();

            multiCell.RowIndex = cell.Row;
            multiCell.ColumnIndex = cell.Column;
            multiCell.RowSpan = cell.GetRowspan();
            multiCell.ColumnSpan = cell.GetColspan();

            multiCells.Add(multiCell);
        }
    }

    //获取总行数
    public static int GetRowCount(ReoGridControl tableControl)
    {
        // MaxContentRow is an index, so one is added only when the last content row really holds a
        // cell object. For example, MaxContentRow 9 with a cell at (9,2) gives 10. If no column in
        // that row has a cell, the result stays 9. A null control gives 0.
        if (tableControl == null) return 0;
        var worksheet = tableControl.CurrentWorksheet;
        int num = worksheet.MaxContentRow;
        for (int c = 0; c <= worksheet.MaxContentCol; c++)
        {
            if (worksheet.GetCell(worksheet.MaxContentRow, c) != null)
            {
                num += 1;
                break;
            }
        }

        return num;
    }

    //获取总列数
    public static int GetColCount(ReoGridControl tableControl)
    {
        // Mirrors GetRowCount for columns. MaxContentCol is taken as an index, and one is added if
        // any row has a cell in that last column.
        if (tableControl == null) return 0;
        var worksheet = tableControl.CurrentWorksheet;
        int num = worksheet.MaxContentCol;
        for (int r = 0; r <= worksheet.MaxContentRow; r++)
        {
            if (worksheet.GetCell(r, worksheet.MaxContentCol) != null)
            {
                num += 1;
                break;
            }
        }

        return num;
    }

    /// <summary>
    /// 导入专用：在 ReoGrid 边界内扫描有文本或数据的最大列下标 +1，避免对 MaxContentCol（可能为 -1）做数组更新范围。
    /// </summary>
    private static int GetImportColCount(ReoGridControl tableControl)
    {
        // Scans columns from the right and stops at the first one where some row has non-blank
        // Data or DisplayText. For example, MaxContentCol 5 where columns 4 and 5 only carry
        // styles but column 3 has text gives 4. Negative bounds, or no text at all, give 0.
        if (tableControl == null) return 0;
        var ws = tableControl.CurrentWorksheet;
        if (ws == null) return 0;
        int maxRowIdx = ws.MaxContentRow;
        int maxColIdx = ws.MaxContentCol;
        if (maxColIdx < 0 || maxRowIdx < 0) return 0;
        for (int c = maxColIdx; c >= 0; c--)
        {
            for (int r = 0; r <= maxRowIdx; r++)
            {
                var cell = ws.GetCell(r, c);
                if (cell == null) continue;
                if (!string.IsNullOrWhiteSpace(cell.Data?.ToString()) || !string.IsNullOrWhiteSpace(cell.DisplayText))
                    return c + 1;
            }
        }

        return 0;
    }

    //得到表格的所有单元格
    private static List<Brireria.Core.Program.Models.JsonModel.Table.Cell> GetCellsList(ReoGridControl tableControl)
    {
        // Produces one JSON cell for each position the iterator visits inside the rectangle from
        // GetRowCount and GetColCount. Positions without a cell object get empty content and a
        // style index taken from the sheet's style there. Real cells get their text and a style
        // index, and merged cells are also recorded in multiCells.
        if (tableControl == null) return new List<Brireria.Core.Program.Models.JsonModel.Table.Cell>();
        //用于存储单元格
        var cellList = new List<Brireria.Core.Program.Models.JsonModel.Table.Cell>();
        var sheet = tableControl.CurrentWorksheet;
        if (sheet == null) return new List<Brireria.Core.Program.Models.JsonModel.Table.Cell>();
        int rowCount = GetRowCount(tableControl);
        int colCount = GetColCount(tableControl);

        // Empty cells are not skipped, so blank positions still get an entry and keep their
        // formatting in the metadata.
        sheet.IterateCells(0, 0, rowCount,
            colCount, false, (r, c, cell) =>
            {
                if (cell == null)
                {
                    var style = sheet.GetCellStyles(r, c);
                    var cellInfo = new Brireria.Core.Program.Models.JsonModel.Table.Cell(r, c)
                    {
                        RowIndex = r,
                        ColIndex = c,
                        Content = string.Empty,
                        TextAttributeIndex = GetTextAttributeIndexByStyle(style)
                    };
                    cellList.Add(cellInfo);
                    return true;
                }

                // For real cells, the position comes from the ReoGrid cell itself rather than from
                // the callback's r and c.
                var cellInfo2 = new Brireria.Core.Program.Models.JsonModel.Table.Cell(cell.Position.Row,
                    cell.Position.Col)
                {
                    RowIndex = cell.Row,
                    ColIndex = cell.Column,
                    TextAttributeIndex = GetTextAttributeList(cell),
                    Content = string.Empty
                };
                if (cell.Data != null)
                {
                    // Only trailing carriage returns and line feeds are removed; inner line breaks
                    // and other trailing whitespace stay.
                    cellInfo2.Content = cell.Data.ToString()?.TrimEnd(new[] { '\r', '\n' }) ?? string.Empty;
                }

                cellList.Add(cellInfo2);
                GetMultiCells(cell);
                return true;
            });
        return cellList;
    }

    /// <summary>仅扫描 [0,rowCount)×[0,colCount) 逻辑矩形（超大表导入专用，避免依赖 MaxContentRow/Col 与 IterateCells 的越界）。</summary>
    private static List<Brireria.Core.Program.Models.JsonModel.Table.Cell> GetImportCellsList(ReoGridControl tableControl, int rowCount, int colCount)
    {
        // Unlike GetCellsList, the rectangle comes from the caller, so the cells match the counts
        // already used for the row and column definitions. A zero or negative count gives an empty
        // list.
        if (tableControl == null || rowCount <= 0 || colCount <= 0) return new List<Brireria.Core.Program.Models.JsonModel.Table.Cell>();
        var cellList = new List<Brireria.Core.Program.Models.JsonModel.Table.Cell>();
        var sheet = tableControl.CurrentWorksheet;
        if (sheet == null) return new List<Brireria.Core.Program.Models.JsonModel.Table.Cell>();
        sheet.IterateCells(0, 0, rowCount, colCount, false, (r, c, cell) =>
        {
            if (cell == null)
            {
                var style = sheet.GetCellStyles(r, c);
                var cellInfo = new Brireria.Core.Program.Models.JsonModel.Table.Cell(r, c)
                {
                    RowIndex = r,
                    ColIndex = c,
                    Content = string.Empty,
                    TextAttributeIndex = GetTextAttributeIndexByStyle(style)
                };
                cellList.Add(cellInfo);
                return true;
            }

            var cellInfo2 = new Brireria.Core.Program.Models.JsonModel.Table.Cell(cell.Position.Row, cell.Position.Col)
            {
                RowIndex = cell.Row,
                ColIndex = cell.Column,
                TextAttributeIndex = GetTextAttributeList(cell),
                Content = string.Empty
            };
            if (cell.Data != null)
                cellInfo2.Content = cell.Data.ToString()?.TrimEnd(new[] { '\r', '\n' }) ?? string.Empty;
            cellList.Add(cellInfo2);
            GetMultiCells(cell);
            return true;
        });
        return cellList;
    }

    //根据json初始化表格文件
    public static bool InitTableFileFromTableInfo(WidgetData widget, string filePath)
    {
        // Applies steps in order: sheet size, row heights, column widths, merges, one border over
        // the whole rectangle, then each cell's data and style. It saves to the same path it
        // loaded. It returns false when there is no TableInfo, the file cannot be loaded, or any
        // step throws; the exception is only logged.
        try
        {
            var tableInfo = widget.GetMetadata<TableInfo>();
            if (tableInfo == null) return false;
            var tableContent = tableInfo.Content;
            var reoGridControl = GetTableControl(filePath);
            if (reoGridControl == null || reoGridControl.CurrentWorksheet == null) return false;
            var worksheet = reoGridControl.CurrentWorksheet;
            worksheet.SetRows(tableContent.Rows.Count);
            worksheet.SetCols(tableContent.Columns.Count);
            foreach (var row in tableContent.Rows)
            {
                // Heights and widths are cast to ushort, so any fractional part is dropped before
                // they are applied.
                worksheet.SetRowsHeight(row.Index, 1, (ushort)row.Height);
            }

            foreach (var column in tableContent.Columns)
            {
                worksheet.SetColumnsWidth(column.Index, 1, (ushort)column.Width);
            }

            foreach (var multiCell in tableContent.MultiCells)
            {
                worksheet.MergeRange(multiCell.RowIndex, multiCell.ColumnIndex, multiCell.RowSpan,
                    multiCell.ColumnSpan);
            }

            var borderStyle = BorderLineStyle.Solid;
            // The overload used is case-sensitive, so a style string such as "solid" fails to
            // parse and the Solid default is kept.
            if (Enum.TryParse<BorderLineStyle>(tableContent.Border.Style, out var parsedStyle))
            {
                borderStyle = parsedStyle;
            }

            // Every edge of every cell in the rows × columns rectangle gets the single stored
            // colour and style.
            worksheet.SetRangeBorders(new RangePosition(0, 0, tableContent.Rows.Count,
                    tableContent.Columns.Count), BorderPositions.All,
                new RangeBorderStyle(new SolidColor(tableContent.Border.Color), borderStyle));
            foreach (var cell in tableContent.Cells)
            {
                worksheet.SetCellData(cell.RowIndex, cell.ColIndex, cell.Content);
                // The data is written before this check, so a cell with an index outside the style
                // list keeps its content but gets no styling.
                if (cell.TextAttributeIndex < 0 || cell.TextAttributeIndex >= tableInfo.Content.TextAttributes.Count) continue;
                var textAttribute = tableInfo.Content.TextAttributes[cell.TextAttributeIndex];
                var reoGridRangePosition = new RangePosition(cell.RowIndex, cell.ColIndex, 1, 1);

                ReoGridHorAlign hAlign;
                // Matches the uppercase strings that GetTextAttributeList writes. "CENTER" and
                // "RIGHT" are mapped, and anything else, including "LEFT", falls to Left.
                switch (textAttribute.HorizontalAlignment.ToUpper())
                {
                    case "CENTER":
                        hAlign = ReoGridHorAlign.Center;
                        break;
                    case "RIGHT":
                        hAlign = ReoGridHorAlign.Right;
                        break;
                    default:
                        hAlign = ReoGridHorAlign.Left;
                        break;
                }

                // 设置垂直对齐
                ReoGridVerAlign vAlign;
                // The reader stores any vertical alignment other than Top or Bottom as "CENTER".
                // Here that becomes Middle, so a middle-aligned cell comes back as Middle.
                switch (textAttribute.VertialAlignment.ToUpper())
                {
                    case "CENTER":
                        vAlign = ReoGridVerAlign.Middle;
                        break;
                    case "BOTTOM":
                        vAlign = ReoGridVerAlign.Bottom;
                        break;
                    default:
                        vAlign = ReoGridVerAlign.Top;
                        break;
                }

                // Only the properties named in Flag are applied. The font is the first family
                // entry, or null if the family list is empty.
                var reoGridTableStyle = new WorksheetRangeStyle()
                {
                    BackColor = new SolidColor(textAttribute.BackgroundColor),
                    TextColor = new SolidColor(textAttribute.TextColor),
                    FontName = textAttribute.Font.Family.FirstOrDefault(),
                    FontSize = textAttribute.Font.Size,
                    HAlign = hAlign,
                    VAlign = vAlign,
                    Bold = textAttribute.Font.IsBold,
                    Italic = textAttribute.Font.IsItalic,
                    Underline = textAttribute.Font.IsUnderLine,
                    Flag = PlainStyleFlag.FontAll | PlainStyleFlag.TextColor | PlainStyleFlag.BackColor |
                           PlainStyleFlag.HAlign | PlainStyleFlag.VAlign,
                };
                worksheet.SetRangeStyles(reoGridRangePosition, reoGridTableStyle);
            }

            reoGridControl.Save(filePath);
            return true;
        }
        catch (Exception e)
        {
            NLogHelper.LogError(LogModuleType.UI界面, "表格文档初始化失败", e);
            return false;
        }
    }

    //得到CellSty
    private static int GetTextAttributeList(unvell.ReoGrid.Cell cell)
    {
        // Returns the index of the cell's style in the shared textAttributes list, adding the
        // style if it is new. Before that it resets an unknown font on the live cell to the
        // default font and trims trailing line breaks from its data.
        var family = CustomFontManager.Instance.AllFontList.FirstOrDefault(x => x.FontFamilyName == cell.Style.FontName);
        if (family == null)
        {
            cell.Style.FontName = CustomFontManager.DefaultFontName;
        }

        if (cell.Data != null)
        {
            cell.Data = cell.Data.ToString()?.TrimEnd(new[] { '\r', '\n' }) ?? string.Empty;
        }
        int index = 0;

        var textColor = cell.Style.TextColor;
        // A cell that is dark or invisible in both background and text gets red text. For example,
        // a transparent background with black text gives TextColor "#ffff0000".
        if (cell.Style.BackColor == SolidColor.Black || cell.Style.BackColor == SolidColor.Transparent)
        {
            if (cell.Style.TextColor == SolidColor.Black || cell.Style.TextColor == SolidColor.Transparent)
            {
                textColor = SolidColor.Red;
            }
        }
        var textAttributes1 = new TextAttribute()
        {
            Font = new CellFont()
            {
                Family = new List<string>
                {
                    cell.Style.FontName
                },
                IsBold = cell.Style.Bold,
                IsItalic = cell.Style.Italic,
                IsUnderLine = cell.Style.Underline,
                Size = (float)TableEditWindow.PtToPx(cell.Style.FontSize),
            },
            TextColor = $"#{255:x2}{textColor.R:x2}{textColor.G:x2}{textColor.B:x2}",
        };
        var verticalAlignmentStr = cell.Style.VAlign.ToString();
        var horizontalAlignmentStr = cell.Style.HAlign.ToString();
        // Vertical alignment keeps only Top or Bottom and writes everything else as "CENTER".
        // Horizontal alignment keeps Left, Right or Center and writes anything else, such as
        // General, as "LEFT".
        textAttributes1.VertialAlignment = verticalAlignmentStr is "Top" or "Bottom"
            ? verticalAlignmentStr.ToUpper()
            : "CENTER";
        textAttributes1.HorizontalAlignment = horizontalAlignmentStr is "Left" or "Right" or "Center"
            ? horizontalAlignmentStr.ToUpper()
            : "LEFT";
        textAttributes1.BackgroundColor = "#" + cell.Style.BackColor.ToStringHex();
        // The presence check uses TextAttributeComparer. The position is then found by comparing
        // each field, with font sizes treated as equal within 0.0001, since sizes are converted
        // floats.
        if (!textAttributes.Contains(textAttributes1, TextAttributeComparer.Default))
        {
            textAttributes.Add(textAttributes1);
            index = textAttributes.Count - 1;
        }
        else
        {
            const double epsilon = 0.0001;
            index = textAttributes.FindIndex(x =>
                x.BackgroundColor == textAttributes1.BackgroundColor &&
                x.HorizontalAlignment == textAttributes1.HorizontalAlignment &&
                x.TextColor == textAttributes1.TextColor && x.VertialAlignment == textAttributes1.VertialAlignment &&
                x.Font.Family.SequenceEqual(textAttributes1.Font.Family) && x.Font.IsBold == textAttributes1.Font.IsBold &&
                x.Font.IsItalic == textAttributes1.Font.IsItalic &&
                x.Font.IsUnderLine == textAttributes1.Font.IsUnderLine &&
                Math.Abs(x.Font.Size - textAttributes1.Font.Size) < epsilon);
        }

        return index;
    }

    // 根据单元格样式获取文本属性索引
    private static int GetTextAttributeIndexByStyle(WorksheetRangeStyle style)
    {
        // Same style-to-index mapping as GetTextAttributeList, used for positions with no cell
        // object. It works on a style value, so no live cell is changed; only the shared list may
        // grow.
        var fontName = style.FontName;
        var family = CustomFontManager.Instance.AllFontList.FirstOrDefault(x => x.FontFamilyName == fontName);
        if (family == null)
        {
            fontName = CustomFontManager.DefaultFontName;
        }

        var textColor = style.TextColor;
        if (style.BackColor == SolidColor.Black || style.BackColor == SolidColor.Transparent)
        {
            if (style.TextColor == SolidColor.Black || style.TextColor == SolidColor.Transparent)
            {
                textColor = SolidColor.Red;
            }
        }

        var textAttributeFinal = new TextAttribute()
        {
            Font = new CellFont()
            {
                Family = new List<string> { fontName },
                IsBold = style.Bold,
                IsItalic = style.Italic,
                IsUnderLine = style.Underline,
                Size = (float)TableEditWindow.PtToPx(style.FontSize),
            },
            TextColor = $"#{255:x2}{textColor.R:x2}{textColor.G:x2}{textColor.B:x2}",
        };
        var verticalAlignmentStr = style.VAlign.ToString();
        var horizontalAlignmentStr = style.HAlign.ToString();
        textAttributeFinal.VertialAlignment = verticalAlignmentStr is "Top" or "Bottom" ? verticalAlignmentStr.ToUpper() : "CENTER";
        textAttributeFinal.HorizontalAlignment = horizontalAlignmentStr is "Left" or "Right" or "Center" ? horizontalAlignmentStr.ToUpper() : "LEFT";
        textAttributeFinal.BackgroundColor = "#" + style.BackColor.ToStringHex();

        if (!textAttributes.Contains(textAttributeFinal, TextAttributeComparer.Default))
        {
            textAttributes.Add(textAttributeFinal);
            return textAttributes.Count - 1;
        }
        else
        {
            const double epsilon = 0.0001;
            return textAttributes.FindIndex(x =>
                x.BackgroundColor == textAttributeFinal.BackgroundColor &&
                x.HorizontalAlignment == textAttributeFinal.HorizontalAlignment &&
                x.TextColor == textAttributeFinal.TextColor &&
                x.VertialAlignment == textAttributeFinal.VertialAlignment &&
                x.Font.Family.SequenceEqual(textAttributeFinal.Font.Family) &&
                x.Font.IsBold == textAttributeFinal.Font.IsBold &&
                x.Font.IsItalic == textAttributeFinal.Font.IsItalic &&
                x.Font.IsUnderLine == textAttributeFinal.Font.IsUnderLine &&
                Math.Abs(x.Font.Size - textAttributeFinal.Font.Size) < epsilon);
        }
    }

    //初始化表格控件
    private static ReoGridControl GetTableControl(string file)
    {
        // Each call makes a new off-screen control with sheet tabs and scrollbars hidden. The file
        // format is detected automatically. Any load failure is logged and returns null, which
        // every caller checks or passes to helpers that treat null as empty.
        var reoGridControl = new ReoGridControl();
        try
        {
            reoGridControl.SetSettings(WorkbookSettings.View_ShowSheetTabControl, false);
            reoGridControl.SetSettings(WorkbookSettings.View_ShowHorScroll, false);
            reoGridControl.SetSettings(WorkbookSettings.View_ShowVerScroll, false);
            reoGridControl.SetSettings(WorkbookSettings.View_ShowScrolls, false);
            reoGridControl.Load(file, unvell.ReoGrid.IO.FileFormat._Auto, System.Text.Encoding.UTF8);
        }
        catch (Exception e)
        {
            NLogHelper.LogError("表格文件加载失败：", e);

            return null;
        }

        return reoGridControl;
    }

    /// <summary>
    /// 导入模板前：读取工作表边界，判断单元格数是否在上限之内。
    /// </summary>
    public static bool IsTableSizeWithinLimit(string filePath, int maxCells, out int rows, out int cols)
    {
        // The out values are zero when the path is blank, the file is missing, or it cannot be
        // loaded. Rows come from GetRowCount and columns from GetImportColCount, the same counts
        // the import uses. For example, 2000 × 60 = 120000 cells against a limit of 100000 returns
        // false. The path is used as given, not combined with a media folder.
        rows = 0;
        cols = 0;
        if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath))
            return false;
        var reoGridControl = GetTableControl(filePath);
        if (reoGridControl == null)
            return false;
        rows = GetRowCount(reoGridControl);
        cols = GetImportColCount(reoGridControl);
        long cells = (long)rows * cols;
        var ok = cells <= maxCells;
        NLogHelper.LogInfo(LogModuleType.UI界面,
            $"[TableImport] size check file={Path.GetFileName(filePath)} rows={rows} cols={cols} cells={cells} limitCells={maxCells} withinLimit={ok}");
        return ok;
    }

    //得到表格的行数组
    private static List<TableRow> GetRowList(ReoGridControl tableControl)
    {
        // Makes one definition per row index from 0 up to the count, each with the sheet's current
        // height for that row.
        if (tableControl == null) return new List<TableRow>();
        int rowCount = GetRowCount(tableControl);
        var rows = new List<TableRow>();
        var worksheet = tableControl.CurrentWorksheet;
        if (worksheet == null) return new List<TableRow>();
        for (int i = 0; i < rowCount; i++)
        {
            var row = new TableRow(i, worksheet.GetRowHeight(i));
            rows.Add(row);
        }

        return rows;
    }

    //得到表格的列数组
    private static List<TableColumn> GetColumnList(ReoGridControl tableControl)
    {
        // Counts columns with GetColCount, the non-import rule, and reads each column's current
        // width.
        if (tableControl == null) return new List<TableColumn>();
        var columns = new List<TableColumn>();
        int colCount = GetColCount(tableControl);
        var worksheet = tableControl.CurrentWorksheet;
        if (worksheet == null) return new List<TableColumn>();
        for (int i = 0; i < colCount; i++)
        {
            var column = new TableColumn(i, worksheet.GetColumnWidth(i));
            columns.Add(column);
        }

        return columns;
    }

    private static List<TableColumn> GetImportColumnList(ReoGridControl tableControl, int columnCount)
    {
        // Uses the caller's column count so the widths line up with GetImportColCount; a zero or
        // negative count gives an empty list.
        if (tableControl == null || columnCount <= 0) return new List<TableColumn>();
        var columns = new List<TableColumn>();
        var worksheet = tableControl.CurrentWorksheet;
        if (worksheet == null) return new List<TableColumn>();
        for (int i = 0; i < columnCount; i++)
        {
            columns.Add(new TableColumn(i, worksheet.GetColumnWidth(i)));
        }

        return columns;
    }

    //初始化数据表格
    public static WidgetData InitDataBaseWidgetDataByFilePath(WidgetData widget, string templateExcelPath)
    {
        // Follows the same steps as the non-import table path, but uses the database media folder
        // and DataBaseInfos. It does not resize or save the copied file. If the workbook cannot be
        // loaded, the helpers see a null control, so the widget gets empty rows, columns and cells
        // with a red Solid border instead of a null result.
        multiCells.Clear();
        textAttributes.Clear();
        //得到用户创建的excel文件路径
        string filePath = CreateDataBaseFile($"{widget.Uuid}.xlsx", templateExcelPath);
        if (string.IsNullOrEmpty(filePath))
        {
            return null;
        }

        var dataBaseInfos = new DataBaseInfos();
        var dataBaseContent = dataBaseInfos.Content;
        var tableControl = GetTableControl(filePath);
        dataBaseContent.Rows = GetRowList(tableControl);
        dataBaseContent.Columns = GetColumnList(tableControl);
        dataBaseContent.Cells = GetCellsList(tableControl);
        dataBaseContent.Border = GetTableBorder(tableControl);
        dataBaseContent.TextAttributes = new List<TextAttribute>(textAttributes);
        dataBaseContent.MultiCells = new List<MultiCell>(multiCells);
        dataBaseInfos.Content = dataBaseContent;
        widget.Metadata = dataBaseInfos;
        widget.OriginalDataSource = filePath;
        return widget;
    }

    //创建表格文件
    private static string CreateDataBaseFile(string targetName, string templateExcelPath)
    {
        // Same as CreateTableFile but under the database media folder: it overwrites the target
        // and returns an empty string on failure.
        try
        {
            var current = Path.Combine(CommonFolderHelper.DataBaseMediaFolder, templateExcelPath);
            // 创建文件
            var file = Path.Combine(CommonFolderHelper.DataBaseMediaFolder, targetName);
            // 复制文件
            File.Copy(current, file, true);
            return file;
        }
        catch (Exception exception)
        {
            NLogHelper.LogError(LogModuleType.UI界面, "数据库文档创建文件失败", exception);
            return "";
        }
    }

    //初始化小部件数据
    public static WidgetData InitWidgetDataByFilePath(string filePath, MediaTypeEnum type)
    {
        // The extension is the text after the last dot, and the name is the text after the last
        // backslash. For example, "C:\media\a.b.png" gives "png" and "a.b.png". A path with no dot
        // gives the whole path as the extension.
        string[] extArr = filePath.Split('.');
        string ext = extArr[extArr.Length - 1]; //获取格式
        string[] filePathArr = filePath.Split('\\');
        string fileName = filePathArr[filePathArr.Length - 1]; //获取名称

        WidgetData data = new WidgetData();
        data.Name = fileName;
        data.OriginalDataSource = filePath;
        data.Type = type.ToString();

        string path = CommonFolderHelper.MediaFolder;
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }

        // Pictures and audio get a 10000 duration and are copied into the media folder under their
        // MD5 name. Video gets the same MD5 name and size but no copy and no duration. Any other
        // type keeps only name, source and type.
        switch (type)
        {
            case MediaTypeEnum.PICTURE:
                data.DataSource = FileManager.GetMD5WithFilePath(filePath, true) + "." + ext;
                data.Duration = 10000;
                data.FileSize = FileManager.GetFileSizeByFilePath(filePath);
                data.RepeatCount = 1;
                FileManager.CopyFile(filePath, path + "\\" + data.DataSource);
                break;
            case MediaTypeEnum.VIDEO:
                string fileMd5 = FileManager.GetMD5WithFilePath(filePath, true);
                data.FileSize = FileManager.GetFileSizeByFilePath(filePath);
                data.DataSource = fileMd5 + "." + ext;
                data.RepeatCount = 1;

                break;
            case MediaTypeEnum.AUDIO:
                data.DataSource = FileManager.GetMD5WithFilePath(filePath, true) + "." + ext;
                data.FileSize = FileManager.GetFileSizeByFilePath(filePath);
                data.Duration = 10000;
                data.RepeatCount = 1;
                FileManager.CopyFile(filePath, path + "\\" + data.DataSource);
                break;
        }

        return data;
    }

    //用于存储合并的单元格（多选后读取，全局复用静态集合请在 InitTableWidgetDataByFilePath 首部 Clear）
    private static List<MultiCell> multiCells = new();
    private static List<TextAttribute> textAttributes = new();

    //初始化小部件数据MDN
    public WidgetData InitWidgetDataByFilePath(WidgetMediaStore item)
    {
        // Unlike the static overload, this one reads nothing from disk. It takes MD5, size and
        // thumbnail from the store item, copies no file and creates no folder, and it also carries
        // over the AI-generated flag.
        MediaStoreType type = item.FileExtendType;
        string filePath = item.FilePath;
        string[] extArr = filePath.Split('.');
        string ext = extArr[extArr.Length - 1]; //获取格式
        string[] fileArr = filePath.Split('\\');
        string fileName = fileArr[fileArr.Length - 1]; //获取名称

        WidgetData data = new WidgetData();
        data.Name = fileName;
        data.OriginalDataSource = filePath;
        data.Type = type.ToString();
        data.AiGenerated = item.IsAiGenerated;

        switch (type)
        {
            case MediaStoreType.PICTURE:
                data.DataSource = item.Md5 + "." + ext;
                data.Duration = 10000;
                data.FileSize = item.FileSize;
                data.RepeatCount = 1;
                data.ShowPic = item.ThumbnailPath;
                break;
            case MediaStoreType.VIDEO:
                string fileMd5 = item.Md5;
                data.FileSize = item.FileSize;
                data.DataSource = fileMd5 + "." + ext;
                data.RepeatCount = 1;
                data.ShowPic = item.ThumbnailPath;
                break;
            case MediaStoreType.AUDIO:
                data.DataSource = item.Md5 + "." + ext;
                data.FileSize = item.FileSize;
                data.Duration = 10000;
                data.RepeatCount = 1;
                data.ShowPic = item.ThumbnailPath;
                break;
        }

        return data;
    }

    //获取gif尺寸
    public bool GetGif(string _imgPath, ref int width, ref int height)
    {
        // Reads the whole file into memory, then checks the first three bytes for "gif" regardless
        // of case. Width and height are the 16-bit values at byte offsets 6 and 8, where the GIF
        // logical screen descriptor stores them. BitConverter reads in machine byte order, which
        // matches the little-endian GIF layout on little-endian hosts. On a failed signature check
        // it returns false and leaves width and height unchanged.
        FileStream fs = new FileStream(_imgPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        MemoryStream buffer = new MemoryStream();
        fs.CopyTo(buffer);
        fs.Close();

        byte[] _wirdth = new byte[buffer.Length];
        buffer.Position = 0;
        buffer.Read(_wirdth, 0, Convert.ToInt32(buffer.Length));
        if (!System.Text.Encoding.ASCII.GetString(_wirdth, 0, 3).ToLower().Equals("gif"))
        {
            buffer.Dispose();
            buffer.Close();
            return false;
        }

        width = BitConverter.ToUInt16(_wirdth, 6);
        height = BitConverter.ToUInt16(_wirdth, 8);

        buffer.Dispose();
        buffer.Close();
        return true;
    }
}
