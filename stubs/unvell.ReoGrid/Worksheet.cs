// Stand-in for ReoGrid's workbook control and worksheet (unvell.ReoGrid, not served here), as the
// table and data-table widgets (013) use them off screen: load an Excel file, read its cells, styles,
// borders, merges, row heights and column widths, change them, and save the sheet as .xlsx. No view
// is drawn. Files are read and written with NPOI; sizes are pixels at 96 dpi, font sizes points.
using System.Text;
using unvell.ReoGrid.Graphics;

namespace unvell.ReoGrid
{
    /// <summary>Holds the first worksheet of the loaded file (a new control has one empty sheet).</summary>
    public class ReoGridControl
    {
        private readonly Dictionary<WorkbookSettings, bool> _settings = new();

        public Worksheet CurrentWorksheet { get; private set; } = new Worksheet("Sheet1");

        /// <summary>Only kept: the stand-in shows no view, so view settings change nothing else.</summary>
        public void SetSettings(WorkbookSettings settings, bool value) => _settings[settings] = value;

        /// <summary>Reads .xlsx or .xls (format _Auto finds out which); encoding is for text formats only.</summary>
        public void Load(string path, IO.FileFormat format, Encoding encoding)
        {
            CurrentWorksheet = ExcelFile.Read(path);
        }

        /// <summary>Writes the current worksheet as .xlsx.</summary>
        public void Save(string path) => ExcelFile.Write(CurrentWorksheet, path);
    }

    public class Worksheet
    {
        internal const ushort DefaultRowHeight = 20;
        internal const ushort DefaultColumnWidth = 70;

        private readonly Dictionary<(int Row, int Col), Cell> _cells = new();
        private readonly Dictionary<int, ushort> _rowHeights = new();
        private readonly Dictionary<int, ushort> _columnWidths = new();
        private readonly List<Cell> _mergedCells = new();

        internal Worksheet(string name)
        {
            Name = name;
        }

        internal string Name { get; }

        internal int RowCount { get; private set; } = 200;

        internal int ColumnCount { get; private set; } = 100;

        internal IEnumerable<Cell> Cells => _cells.Values;

        /// <summary>Largest row index holding a cell (data or style); -1 for an empty sheet.</summary>
        public int MaxContentRow => _cells.Count == 0 ? -1 : _cells.Keys.Max(k => k.Row);

        /// <summary>Largest column index holding a cell (data or style); -1 for an empty sheet.</summary>
        public int MaxContentCol => _cells.Count == 0 ? -1 : _cells.Keys.Max(k => k.Col);

        /// <summary>Null where no cell was read or set.</summary>
        public Cell? GetCell(int row, int col) => _cells.TryGetValue((row, col), out var cell) ? cell : null;

        /// <summary>
        /// Visits rows × cols cells from (row, col), row by row, until the iterator returns false.
        /// Cells covered by a merged cell are not visited; missing cells are visited as null unless
        /// skipEmptyCells.
        /// </summary>
        public void IterateCells(int row, int col, int rows, int cols, bool skipEmptyCells, Func<int, int, Cell?, bool> iterator)
        {
            for (var r = row; r < row + rows; r++)
            {
                for (var c = col; c < col + cols; c++)
                {
                    if (IsCoveredByMerge(r, c)) continue;
                    var cell = GetCell(r, c);
                    if (cell == null && skipEmptyCells) continue;
                    if (!iterator(r, c, cell)) return;
                }
            }
        }

        /// <summary>A copy of the style at the position: the cell's, or the default one.</summary>
        public WorksheetRangeStyle GetCellStyles(int row, int col) => (GetCell(row, col)?.Style ?? new WorksheetRangeStyle()).Clone();

        /// <summary>Cells, heights and merges past the new count are dropped.</summary>
        public void SetRows(int rows)
        {
            RowCount = rows;
            Trim();
        }

        public void SetCols(int cols)
        {
            ColumnCount = cols;
            Trim();
        }

        public void SetRowsHeight(int row, int count, ushort height)
        {
            for (var r = row; r < row + count; r++) _rowHeights[r] = height;
        }

        public void SetColumnsWidth(int col, int count, ushort width)
        {
            for (var c = col; c < col + count; c++) _columnWidths[c] = width;
        }

        public ushort GetRowHeight(int row) => _rowHeights.TryGetValue(row, out var height) ? height : DefaultRowHeight;

        public ushort GetColumnWidth(int col) => _columnWidths.TryGetValue(col, out var width) ? width : DefaultColumnWidth;

        /// <summary>The top-left cell takes the span; the other cells of the range are covered.</summary>
        public void MergeRange(int row, int col, int rows, int cols)
        {
            var cell = CreateCell(row, col);
            cell.Rowspan = rows;
            cell.Colspan = cols;
            if (!_mergedCells.Contains(cell)) _mergedCells.Add(cell);
        }

        public void SetRangeBorders(RangePosition range, BorderPositions positions, RangeBorderStyle style)
        {
            for (var r = range.Row; r < range.Row + range.Rows; r++)
            {
                for (var c = range.Col; c < range.Col + range.Cols; c++)
                {
                    var border = CreateCell(r, c).Border;
                    var top = r == range.Row ? BorderPositions.Top : BorderPositions.InsideHorizontal;
                    var bottom = r == range.Row + range.Rows - 1 ? BorderPositions.Bottom : BorderPositions.InsideHorizontal;
                    var left = c == range.Col ? BorderPositions.Left : BorderPositions.InsideVertical;
                    var right = c == range.Col + range.Cols - 1 ? BorderPositions.Right : BorderPositions.InsideVertical;
                    if ((positions & top) != 0) border.Top = style;
                    if ((positions & bottom) != 0) border.Bottom = style;
                    if ((positions & left) != 0) border.Left = style;
                    if ((positions & right) != 0) border.Right = style;
                }
            }
        }

        public void SetCellData(int row, int col, object? data) => CreateCell(row, col).Data = data;

        /// <summary>Applies the members that style.Flag names to every cell of the range.</summary>
        public void SetRangeStyles(RangePosition range, WorksheetRangeStyle style)
        {
            for (var r = range.Row; r < range.Row + range.Rows; r++)
            {
                for (var c = range.Col; c < range.Col + range.Cols; c++)
                {
                    CreateCell(r, c).Style.CopyFrom(style);
                }
            }
        }

        internal Cell CreateCell(int row, int col)
        {
            if (!_cells.TryGetValue((row, col), out var cell))
            {
                cell = new Cell(row, col);
                _cells[(row, col)] = cell;
            }
            return cell;
        }

        internal void SetSize(int rows, int cols)
        {
            RowCount = rows;
            ColumnCount = cols;
        }

        private bool IsCoveredByMerge(int row, int col) => _mergedCells.Any(m => m.IsMergedCell
            && row >= m.Row && row < m.Row + m.Rowspan && col >= m.Column && col < m.Column + m.Colspan
            && (row != m.Row || col != m.Column));

        private void Trim()
        {
            foreach (var key in _cells.Keys.Where(k => k.Row >= RowCount || k.Col >= ColumnCount).ToList()) _cells.Remove(key);
            _mergedCells.RemoveAll(m => m.Row >= RowCount || m.Column >= ColumnCount);
            foreach (var row in _rowHeights.Keys.Where(r => r >= RowCount).ToList()) _rowHeights.Remove(row);
            foreach (var col in _columnWidths.Keys.Where(c => c >= ColumnCount).ToList()) _columnWidths.Remove(col);
            foreach (var cell in _cells.Values)
            {
                cell.Rowspan = Math.Min(cell.Rowspan, RowCount - cell.Row);
                cell.Colspan = Math.Min(cell.Colspan, ColumnCount - cell.Column);
            }
        }
    }

    public class Cell
    {
        internal Cell(int row, int column)
        {
            Row = row;
            Column = column;
        }

        public int Row { get; }

        public int Column { get; }

        public CellPosition Position => new(Row, Column);

        public object? Data { get; set; }

        public string DisplayText => Data?.ToString() ?? string.Empty;

        public WorksheetRangeStyle Style { get; } = new();

        public CellBorders Border { get; } = new();

        public bool IsMergedCell => Rowspan > 1 || Colspan > 1;

        internal int Rowspan { get; set; } = 1;

        internal int Colspan { get; set; } = 1;

        public int GetRowspan() => Rowspan;

        public int GetColspan() => Colspan;
    }

    public readonly record struct CellPosition(int Row, int Col);

    public readonly record struct RangePosition(int Row, int Col, int Rows, int Cols);

    /// <summary>The four edges of one cell; an edge never set has style None.</summary>
    public class CellBorders
    {
        public RangeBorderStyle Top { get; set; } = RangeBorderStyle.Empty;

        internal RangeBorderStyle Bottom { get; set; } = RangeBorderStyle.Empty;

        internal RangeBorderStyle Left { get; set; } = RangeBorderStyle.Empty;

        internal RangeBorderStyle Right { get; set; } = RangeBorderStyle.Empty;
    }

    public readonly record struct RangeBorderStyle(SolidColor Color, BorderLineStyle Style)
    {
        internal static readonly RangeBorderStyle Empty = new(SolidColor.Black, BorderLineStyle.None);
    }

    /// <summary>
    /// A cell's style, or a style to apply: SetRangeStyles copies only the members Flag names.
    /// Defaults: Calibri 11 pt, black text, no fill, general/middle alignment.
    /// </summary>
    public class WorksheetRangeStyle
    {
        public PlainStyleFlag Flag { get; set; }

        public SolidColor BackColor { get; set; } = SolidColor.Transparent;

        public SolidColor TextColor { get; set; } = SolidColor.Black;

        public string FontName { get; set; } = "Calibri";

        public float FontSize { get; set; } = 11f;

        public bool Bold { get; set; }

        public bool Italic { get; set; }

        public bool Underline { get; set; }

        public ReoGridHorAlign HAlign { get; set; } = ReoGridHorAlign.General;

        public ReoGridVerAlign VAlign { get; set; } = ReoGridVerAlign.Middle;

        internal WorksheetRangeStyle Clone() => (WorksheetRangeStyle)MemberwiseClone();

        internal void CopyFrom(WorksheetRangeStyle style)
        {
            if ((style.Flag & PlainStyleFlag.BackColor) != 0) BackColor = style.BackColor;
            if ((style.Flag & PlainStyleFlag.TextColor) != 0) TextColor = style.TextColor;
            if ((style.Flag & PlainStyleFlag.HAlign) != 0) HAlign = style.HAlign;
            if ((style.Flag & PlainStyleFlag.VAlign) != 0) VAlign = style.VAlign;
            if ((style.Flag & PlainStyleFlag.FontAll) == PlainStyleFlag.FontAll)
            {
                FontName = style.FontName;
                FontSize = style.FontSize;
                Bold = style.Bold;
                Italic = style.Italic;
                Underline = style.Underline;
            }
        }
    }

    [Flags]
    public enum PlainStyleFlag
    {
        BackColor = 0x1,
        TextColor = 0x2,
        HAlign = 0x4,
        VAlign = 0x8,
        FontAll = 0x10
    }

    public enum ReoGridHorAlign
    {
        General,
        Left,
        Center,
        Right
    }

    public enum ReoGridVerAlign
    {
        General,
        Top,
        Middle,
        Bottom
    }

    public enum BorderLineStyle
    {
        None,
        Solid,
        Dotted,
        Dashed,
        DoubleLine,
        DashDot,
        DashDotDot,
        BoldSolid,
        BoldDashed,
        BoldSolidStrong
    }

    [Flags]
    public enum BorderPositions
    {
        Top = 0x1,
        Bottom = 0x2,
        Left = 0x4,
        Right = 0x8,
        InsideHorizontal = 0x10,
        InsideVertical = 0x20,
        All = Top | Bottom | Left | Right | InsideHorizontal | InsideVertical
    }

    public enum WorkbookSettings
    {
        View_ShowSheetTabControl,
        View_ShowHorScroll,
        View_ShowVerScroll,
        View_ShowScrolls
    }
}

namespace unvell.ReoGrid.IO
{
    public enum FileFormat
    {
        /// <summary>Found from the file's content.</summary>
        _Auto
    }
}

namespace unvell.ReoGrid.Graphics
{
    public readonly record struct SolidColor(byte A, byte R, byte G, byte B)
    {
        public static readonly SolidColor Black = new(255, 0, 0, 0);
        public static readonly SolidColor Transparent = new(0, 0, 0, 0);
        public static readonly SolidColor Red = new(255, 255, 0, 0);

        /// <summary>"#AARRGGBB" or "#RRGGBB" (opaque); the '#' may be left out.</summary>
        public SolidColor(string hex) : this(Parse(hex))
        {
        }

        private SolidColor(uint argb) : this((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb)
        {
        }

        /// <summary>"AARRGGBB", without '#'.</summary>
        public string ToStringHex() => $"{A:X2}{R:X2}{G:X2}{B:X2}";

        private static uint Parse(string hex)
        {
            var digits = hex.Trim().TrimStart('#');
            var value = Convert.ToUInt32(digits, 16);
            return digits.Length <= 6 ? 0xFF000000 | value : value;
        }
    }
}
