namespace Brireria.Base.Utils.Helper.Office.Excel
{
    /// <summary>
    /// Spreadsheet conversion settings: output width and height, scroll (paged) or static mode,
    /// and the number of header rows kept on every page.
    /// </summary>
    public class ExcelConversionParameters : IOfficeConversionParameters
    {
        public ExcelConversionParameters(int width, int height, bool isScroll, int fixedRows)
        {
            this.Width = width;
            this.Height = height;
            this.IsScroll = isScroll;
            this.FixedRows = fixedRows;
        }

        public int Width { get; set; }

        public int Height { get; set; }

        /// <summary>
        /// 是否滚动（分页）显示
        /// </summary>
        public bool IsScroll { get; set; }

        /// <summary>
        /// 固定表头行数
        /// </summary>
        public int FixedRows { get; set; }

        /// <summary>
        /// 是否有固定表头
        /// </summary>
        public bool IsFixedRows => FixedRows > 0;
    }
}
