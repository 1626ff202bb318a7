namespace Brireria.UI.MonitorControl.Models.ScreenConfig
{
    /// <summary>
    /// Implicit values 0 to 2; appending is safe, reordering changes the stored numbers.
    /// </summary>
    public enum TreeNodeType
    {
        /// <summary>
        /// 文件夹
        /// </summary>
        Directory,
        /// <summary>
        /// Rcfgx配置文件
        /// </summary>
        RcfgxFile,
        /// <summary>
        /// Bin升级文件
        /// </summary>
        UpdateFile,
    }
}
