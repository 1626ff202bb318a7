namespace Brireria.UI.Program.ViewModel.RightProperty.Table
{
    /// <summary>
    /// 数据库组件属性面板：数据库组件发布时按表格下发，面板与表格相同（双击编辑其数据文件）。
    /// </summary>
    public class DataBasePropertyControlViewModel : TablePropertyControlViewModel
    {
    }
}
