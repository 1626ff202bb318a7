/*
 * Editor for a spreadsheet file: loads it into a ReoGrid control, copies the current worksheet's
 * cell text into a DataTable shown in the grid, and on save writes the table back and saves as
 * .xlsx. A static field keeps only the latest editor; opening another closes the previous one, and
 * the Closed handler clears the field.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Windows;
using Brireria.Base.Log;
using Brireria.Base.Utils.Helper;
using unvell.ReoGrid;

namespace Brireria.UI.Program.View
{
    /// <summary>
    /// 表格编辑：把表格文件第一个工作表的单元格文字列成表，保存后写回 .xlsx 并回调保存路径
    /// （.xls 另存为同名 .xlsx）。同一时间只开一个。
    /// </summary>
    public partial class TableEditWindow : Window
    {
        /// <summary>可编辑的表格文件扩展名</summary>
        public static readonly List<string> Excel = new() { ".xlsx", ".xls" };

        private static TableEditWindow? _instance;

        private readonly ReoGridControl _grid = new();
        private readonly string _filePath;
        private readonly Action<string> _saved;
        private readonly DataTable _table = new();

        /// <summary>磅转像素（96 dpi）</summary>
        public static double PtToPx(double pt) => pt * 96 / 72;

        /// <summary>
        /// 打开表格编辑；已开着的编辑窗口先关闭。width/height 为组件窗口大小（像素）。
        /// </summary>
        public static TableEditWindow GetInstance(int width, int height, string filePath, Action<string> saved)
        {
            // Closing the previous editor runs its Closed handler, which clears _instance before
            // the new editor is stored.
            _instance?.Close();
            _instance = new TableEditWindow(width, height, filePath, saved);
            return _instance;
        }

        /// <summary>交通屏节目的表格</summary>
        public bool IsJt { get; set; }

        private TableEditWindow(int width, int height, string filePath, Action<string> saved)
        {
            InitializeComponent();
            _filePath = filePath;
            _saved = saved;
            Title = $"{Path.GetFileName(filePath)} ({width}*{height})";
            SaveButton.Content = ResourceDictionaryManager.GetResource("Save", "Save");
            CancelButton.Content = ResourceDictionaryManager.GetResource("Cancel", "Cancel");
            Closed += (_, _) =>
            {
                // Checked so that an older editor closing late does not clear the field after a
                // newer one has replaced it.
                if (_instance == this)
                {
                    _instance = null;
                }
            };

            _grid.Load(filePath, unvell.ReoGrid.IO.FileFormat._Auto, Encoding.UTF8);
            var sheet = _grid.CurrentWorksheet;
            for (int col = 0; col <= sheet.MaxContentCol; col++)
            {
                // DataTable column names must be unique: 0 to 25 give A to Z, then 26 gives A1, 27
                // gives B1 and 52 gives A2.
                _table.Columns.Add(((char)('A' + col % 26)).ToString() + (col >= 26 ? (col / 26).ToString() : ""));
            }
            // Both bounds are inclusive, so content ending at row 4, column 2 yields 5 rows of 3
            // columns; missing cells or data become empty strings.
            for (int row = 0; row <= sheet.MaxContentRow; row++)
            {
                var values = new object[_table.Columns.Count];
                for (int col = 0; col < values.Length; col++)
                {
                    values[col] = sheet.GetCell(row, col)?.Data?.ToString() ?? string.Empty;
                }
                _table.Rows.Add(values);
            }
            CellGrid.ItemsSource = _table.DefaultView;
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var sheet = _grid.CurrentWorksheet;
                for (int row = 0; row < _table.Rows.Count; row++)
                {
                    for (int col = 0; col < _table.Columns.Count; col++)
                    {
                        var text = _table.Rows[row][col]?.ToString();
                        // Empty text is written as null, clearing the cell instead of storing an
                        // empty string.
                        sheet.SetCellData(row, col, string.IsNullOrEmpty(text) ? null : text);
                    }
                }
                // An .xls input is saved beside it as an .xlsx of the same name, e.g. data.xls to
                // data.xlsx, and the callback receives that path.
                var savePath = Path.GetExtension(_filePath).Equals(".xlsx", StringComparison.OrdinalIgnoreCase)
                    ? _filePath
                    : Path.ChangeExtension(_filePath, ".xlsx");
                _grid.Save(savePath);
                _saved?.Invoke(savePath);
                Close();
            }
            catch (Exception ex)
            {
                // On failure the error is logged and the window stays open with the edits kept.
                NLogHelper.LogError(LogModuleType.UI界面, "表格保存失败", ex);
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
