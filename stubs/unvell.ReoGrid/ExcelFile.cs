// Part of the unvell.ReoGrid stand-in: moves a worksheet between the stand-in's model and an Excel
// file through NPOI. Read: first sheet of .xlsx or .xls, with the text each cell shows. Write: .xlsx.
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel.Extensions;
using NPOI.XSSF.UserModel;
using unvell.ReoGrid.Graphics;

namespace unvell.ReoGrid
{
    internal static class ExcelFile
    {
        private const double PixelsPerPoint = 96.0 / 72.0;
        private const double PixelsPerCharacter = 7.0017;

        private static readonly (BorderStyle Excel, BorderLineStyle Grid)[] Borders =
        {
            (BorderStyle.None, BorderLineStyle.None),
            (BorderStyle.Thin, BorderLineStyle.Solid),
            (BorderStyle.Dotted, BorderLineStyle.Dotted),
            (BorderStyle.Hair, BorderLineStyle.Dotted),
            (BorderStyle.Dashed, BorderLineStyle.Dashed),
            (BorderStyle.Double, BorderLineStyle.DoubleLine),
            (BorderStyle.DashDot, BorderLineStyle.DashDot),
            (BorderStyle.DashDotDot, BorderLineStyle.DashDotDot),
            (BorderStyle.Medium, BorderLineStyle.BoldSolid),
            (BorderStyle.MediumDashed, BorderLineStyle.BoldDashed),
            (BorderStyle.Thick, BorderLineStyle.BoldSolidStrong)
        };

        public static Worksheet Read(string path)
        {
            using var stream = File.OpenRead(path);
            using var workbook = WorkbookFactory.Create(stream);
            var sheet = workbook.GetSheetAt(0);
            var worksheet = new Worksheet(sheet.SheetName);
            var formatter = new DataFormatter();
            var evaluator = workbook.GetCreationHelper().CreateFormulaEvaluator();
            var maxCol = -1;
            for (var r = 0; r <= sheet.LastRowNum; r++)
            {
                var row = sheet.GetRow(r);
                worksheet.SetRowsHeight(r, 1, ToPixels((row?.HeightInPoints ?? sheet.DefaultRowHeightInPoints) * PixelsPerPoint));
                if (row == null) continue;
                for (var c = 0; c < row.LastCellNum; c++)
                {
                    var excelCell = row.GetCell(c);
                    if (excelCell == null) continue;
                    maxCol = Math.Max(maxCol, c);
                    var cell = worksheet.CreateCell(r, c);
                    var text = formatter.FormatCellValue(excelCell, evaluator);
                    cell.Data = excelCell.CellType == CellType.Blank || text.Length == 0 ? null : text;
                    ReadStyle(workbook, excelCell.CellStyle, cell);
                }
            }
            for (var c = 0; c <= maxCol; c++)
            {
                worksheet.SetColumnsWidth(c, 1, ToPixels(sheet.GetColumnWidthInPixels(c)));
            }
            for (var i = 0; i < sheet.NumMergedRegions; i++)
            {
                var region = sheet.GetMergedRegion(i);
                worksheet.MergeRange(region.FirstRow, region.FirstColumn, region.LastRow - region.FirstRow + 1, region.LastColumn - region.FirstColumn + 1);
            }
            worksheet.SetSize(Math.Max(sheet.LastRowNum + 1, 1), Math.Max(maxCol + 1, 1));
            return worksheet;
        }

        public static void Write(Worksheet worksheet, string path)
        {
            using var workbook = new XSSFWorkbook();
            var sheet = workbook.CreateSheet(worksheet.Name);
            var styles = new Dictionary<string, ICellStyle>();
            for (var c = 0; c < worksheet.ColumnCount; c++)
            {
                sheet.SetColumnWidth(c, Math.Min(255 * 256, (int)Math.Round(worksheet.GetColumnWidth(c) * 256 / PixelsPerCharacter)));
            }
            for (var r = 0; r < worksheet.RowCount; r++)
            {
                (sheet.GetRow(r) ?? sheet.CreateRow(r)).HeightInPoints = (float)(worksheet.GetRowHeight(r) / PixelsPerPoint);
            }
            foreach (var cell in worksheet.Cells)
            {
                var excelCell = sheet.GetRow(cell.Row).CreateCell(cell.Column);
                switch (cell.Data)
                {
                    case null: break;
                    case double number: excelCell.SetCellValue(number); break;
                    case bool flag: excelCell.SetCellValue(flag); break;
                    default: excelCell.SetCellValue(cell.Data.ToString()); break;
                }
                excelCell.CellStyle = WriteStyle(workbook, styles, cell);
                if (cell.IsMergedCell)
                {
                    sheet.AddMergedRegion(new CellRangeAddress(cell.Row, cell.Row + cell.GetRowspan() - 1, cell.Column, cell.Column + cell.GetColspan() - 1));
                }
            }
            using var stream = File.Create(path);
            workbook.Write(stream, false);
        }

        private static void ReadStyle(IWorkbook workbook, ICellStyle excelStyle, Cell cell)
        {
            var style = cell.Style;
            var font = excelStyle.GetFont(workbook);
            style.FontName = font.FontName;
            style.FontSize = (float)font.FontHeightInPoints;
            style.Bold = font.IsBold;
            style.Italic = font.IsItalic;
            style.Underline = font.Underline != FontUnderlineType.None;
            style.TextColor = font switch
            {
                XSSFFont xssfFont => ToColor(xssfFont.GetXSSFColor()),
                HSSFFont hssfFont => ToColor(hssfFont.GetHSSFColor((HSSFWorkbook)workbook)),
                _ => null
            } ?? SolidColor.Black;
            style.BackColor = excelStyle.FillPattern == FillPattern.SolidForeground
                ? ToColor(excelStyle.FillForegroundColorColor) ?? SolidColor.Transparent
                : SolidColor.Transparent;
            style.HAlign = excelStyle.Alignment switch
            {
                HorizontalAlignment.Left => ReoGridHorAlign.Left,
                HorizontalAlignment.Center or HorizontalAlignment.CenterSelection => ReoGridHorAlign.Center,
                HorizontalAlignment.Right => ReoGridHorAlign.Right,
                _ => ReoGridHorAlign.General
            };
            style.VAlign = excelStyle.VerticalAlignment switch
            {
                VerticalAlignment.Top => ReoGridVerAlign.Top,
                VerticalAlignment.Bottom => ReoGridVerAlign.Bottom,
                _ => ReoGridVerAlign.Middle
            };
            cell.Border.Top = ReadBorder(workbook, excelStyle, excelStyle.BorderTop, BorderSide.TOP, excelStyle.TopBorderColor);
            cell.Border.Bottom = ReadBorder(workbook, excelStyle, excelStyle.BorderBottom, BorderSide.BOTTOM, excelStyle.BottomBorderColor);
            cell.Border.Left = ReadBorder(workbook, excelStyle, excelStyle.BorderLeft, BorderSide.LEFT, excelStyle.LeftBorderColor);
            cell.Border.Right = ReadBorder(workbook, excelStyle, excelStyle.BorderRight, BorderSide.RIGHT, excelStyle.RightBorderColor);
        }

        private static RangeBorderStyle ReadBorder(IWorkbook workbook, ICellStyle style, BorderStyle border, BorderSide side, short colorIndex)
        {
            var lineStyle = Borders.Where(b => b.Excel == border).Select(b => b.Grid).DefaultIfEmpty(BorderLineStyle.Solid).First();
            var color = style is XSSFCellStyle xssfStyle
                ? ToColor(xssfStyle.GetBorderColor(side))
                : ToColor((workbook as HSSFWorkbook)?.GetCustomPalette().GetColor(colorIndex));
            return new RangeBorderStyle(color ?? SolidColor.Black, lineStyle);
        }

        /// <summary>One Excel style per distinct look, so big tables stay under Excel's style limit.</summary>
        private static ICellStyle WriteStyle(XSSFWorkbook workbook, Dictionary<string, ICellStyle> styles, Cell cell)
        {
            var s = cell.Style;
            var b = cell.Border;
            var key = string.Join("|", s.FontName, s.FontSize, s.Bold, s.Italic, s.Underline, s.TextColor, s.BackColor, s.HAlign, s.VAlign, b.Top, b.Bottom, b.Left, b.Right);
            if (styles.TryGetValue(key, out var existing)) return existing;

            var font = (XSSFFont)workbook.CreateFont();
            font.FontName = s.FontName;
            font.FontHeightInPoints = s.FontSize;
            font.IsBold = s.Bold;
            font.IsItalic = s.Italic;
            font.Underline = s.Underline ? FontUnderlineType.Single : FontUnderlineType.None;
            font.SetColor(ToXssf(s.TextColor));
            var style = (XSSFCellStyle)workbook.CreateCellStyle();
            style.SetFont(font);
            if (s.BackColor.A != 0)
            {
                style.SetFillForegroundColor(ToXssf(s.BackColor));
                style.FillPattern = FillPattern.SolidForeground;
            }
            style.Alignment = s.HAlign switch
            {
                ReoGridHorAlign.Left => HorizontalAlignment.Left,
                ReoGridHorAlign.Center => HorizontalAlignment.Center,
                ReoGridHorAlign.Right => HorizontalAlignment.Right,
                _ => HorizontalAlignment.General
            };
            style.VerticalAlignment = s.VAlign switch
            {
                ReoGridVerAlign.Top => VerticalAlignment.Top,
                ReoGridVerAlign.Bottom => VerticalAlignment.Bottom,
                _ => VerticalAlignment.Center
            };
            style.BorderTop = ToExcel(b.Top.Style);
            style.SetTopBorderColor(ToXssf(b.Top.Color));
            style.BorderBottom = ToExcel(b.Bottom.Style);
            style.SetBottomBorderColor(ToXssf(b.Bottom.Color));
            style.BorderLeft = ToExcel(b.Left.Style);
            style.SetLeftBorderColor(ToXssf(b.Left.Color));
            style.BorderRight = ToExcel(b.Right.Style);
            style.SetRightBorderColor(ToXssf(b.Right.Color));
            styles[key] = style;
            return style;
        }

        private static BorderStyle ToExcel(BorderLineStyle style) => Borders.First(b => b.Grid == style).Excel;

        private static XSSFColor ToXssf(SolidColor color) => new(new[] { color.R, color.G, color.B });

        /// <summary>Excel colours are opaque whatever alpha the file stores.</summary>
        private static SolidColor? ToColor(IColor? color)
        {
            var rgb = color switch
            {
                XSSFColor xssfColor => xssfColor.RGB,
                HSSFColor hssfColor => hssfColor.RGB,
                _ => null
            };
            return rgb is { Length: >= 3 } ? new SolidColor(255, rgb[^3], rgb[^2], rgb[^1]) : null;
        }

        private static ushort ToPixels(double pixels) => (ushort)Math.Clamp(Math.Round(pixels), 0, ushort.MaxValue);
    }
}
