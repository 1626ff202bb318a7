using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace Brireria.Base.Utils.Helper.Office.Excel
{
    /// <summary>
    /// Writes a list of objects to a spreadsheet file through NPOI: one column per public property,
    /// headed by the localized text of the property's Description key (the property name when it
    /// has none), then one row per item.
    /// </summary>
    public static class ExcelHelperByNPOI
    {
        /// <summary>
        /// Excel 97-2003 (.xls) file.
        /// </summary>
        public static void ExportXls<T>(IEnumerable<T> items, string filePath, string sheetName)
        {
            Export(new HSSFWorkbook(), items, filePath, sheetName);
        }

        /// <summary>
        /// Excel 2007+ (.xlsx) file.
        /// </summary>
        public static void ExportXlsx<T>(IEnumerable<T> items, string filePath, string sheetName)
        {
            Export(new XSSFWorkbook(), items, filePath, sheetName);
        }

        private static void Export<T>(IWorkbook workbook, IEnumerable<T> items, string filePath, string sheetName)
        {
            // Only readable, non-indexed public instance properties are used. Column order is the
            // order GetProperties returns.
            var properties = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.GetIndexParameters().Length == 0).ToList();
            // A null or empty sheet name falls back to "Sheet1".
            ISheet sheet = workbook.CreateSheet(string.IsNullOrEmpty(sheetName) ? "Sheet1" : sheetName);
            IRow header = sheet.CreateRow(0);
            for (int c = 0; c < properties.Count; c++)
            {
                var key = properties[c].GetCustomAttribute<DescriptionAttribute>()?.Description;
                // The Description text is used as a resource key and is also passed to GetResource
                // as its second argument.
                header.CreateCell(c).SetCellValue(string.IsNullOrEmpty(key) ? properties[c].Name : key.GetResource(key));
            }
            // Data rows start at row 1, directly below the header.
            int r = 1;
            foreach (var item in items)
            {
                IRow row = sheet.CreateRow(r++);
                for (int c = 0; c < properties.Count; c++)
                {
                    object? value = properties[c].GetValue(item);
                    ICell cell = row.CreateCell(c);
                    switch (value)
                    {
                        case null:
                            // A null value leaves the cell created but empty.
                            break;
                        case string s:
                            cell.SetCellValue(s);
                            break;
                        case int or long or short or byte or double or float or decimal:
                            // Numbers are stored as double, so long or decimal values beyond
                            // double precision lose digits.
                            cell.SetCellValue(Convert.ToDouble(value));
                            break;
                        default:
                            // Everything else, including bool and DateTime, is written as its
                            // ToString text.
                            cell.SetCellValue(value.ToString());
                            break;
                    }
                }
            }
            // Missing folders are created. A bare file name has no folder part and is written to
            // the current directory.
            var dir = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrEmpty(dir))
            {
                Directory.CreateDirectory(dir);
            }
            // FileMode.Create overwrites an existing file at the same path.
            using var stream = new FileStream(filePath, FileMode.Create, FileAccess.Write);
            workbook.Write(stream, false);
        }
    }
}
