using System.Collections.Generic;
using Brireria.Core.Program.Models.JsonModel.RichText;

namespace Brireria.Core.Program.Models.JsonModel.Table;

/// <summary>
/// Metadata of a table widget; the content says how it is shown.
/// </summary>
public class TableInfo
{
    public TableContent Content { get; set; } = new();
}

/// <summary>
/// A table: row heights, column widths, cells (text and the index of their style in
/// TextAttributes), merged ranges and the border drawn around all cells.
/// </summary>
public class TableContent
{
    public DisplayStyle DisplayStyle { get; set; }

    public List<TextAttribute> TextAttributes { get; set; } = new();

    public List<TableRow> Rows { get; set; } = new();

    public List<TableColumn> Columns { get; set; } = new();

    public List<Cell> Cells { get; set; } = new();

    public List<MultiCell> MultiCells { get; set; } = new();

    public CellBorder Border { get; set; } = new();
}

public class TableRow
{
    public TableRow(int index, double height)
    {
        Index = index;
        Height = height;
    }

    public int Index { get; set; }

    public double Height { get; set; }
}

public class TableColumn
{
    public TableColumn(int index, double width)
    {
        Index = index;
        Width = width;
    }

    public int Index { get; set; }

    public double Width { get; set; }
}

public class Cell
{
    public Cell(int rowIndex, int colIndex)
    {
        RowIndex = rowIndex;
        ColIndex = colIndex;
    }

    public int RowIndex { get; set; }

    public int ColIndex { get; set; }

    public string Content { get; set; }

    public int TextAttributeIndex { get; set; }
}

/// <summary>
/// Cells merged into one, from (RowIndex, ColumnIndex) over RowSpan rows and ColumnSpan columns.
/// </summary>
public class MultiCell
{
    public int RowIndex { get; set; }

    public int ColumnIndex { get; set; }

    public int RowSpan { get; set; }

    public int ColumnSpan { get; set; }
}

/// <summary>
/// The line around the cells: colour ("#AARRGGBB") and style ("Solid", ...).
/// </summary>
public class CellBorder
{
    public string Color { get; set; }

    public string Style { get; set; }
}
