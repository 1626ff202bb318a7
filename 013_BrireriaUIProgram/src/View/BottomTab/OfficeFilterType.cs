namespace Brireria.UI.Program.View.BottomTab
{
    /// <summary>
    /// 办公文档面板内的二级筛选类型：全部 / Word / PPT / Excel
    /// </summary>
    public enum OfficeFilterType
    {
        /// <summary>
        /// All is both the default and the fallback OfficeFilterTypeEqualsConverter writes back.
        /// </summary>
        All = 0,
        Word = 1,
        Ppt = 2,
        Excel = 3
    }
}
