namespace Brireria.Bll.Device.QuickConfig.Models
{
    /// <summary>
    /// 导入结果
    /// </summary>
    public class ImportResult
    {
        /// <summary>
        /// 配置项的JsonKey
        /// </summary>
        public string JsonKey { get; set; }

        /// <summary>
        /// 导入是否成功
        /// </summary>
        public bool IsSuccess { get; set; }

        /// <summary>
        /// 错误信息（当IsSuccess为false时有值）
        /// </summary>
        public string? ErrorMessage { get; set; }

        /// <summary>
        /// 子项导入结果列表
        /// </summary>
        public List<SubItemImportResult> SubItemResults { get; set; } = new List<SubItemImportResult>();

        /// <summary>
        /// 是否需要执行完成操作（重启、扫码等）
        /// </summary>
        public bool RequiresCompleteAction { get; set; }

        /// <summary>
        /// 完成操作所需的数据
        /// </summary>
        public object? CompleteActionData { get; set; }
    }

    /// <summary>
    /// 子项导入结果
    /// </summary>
    public class SubItemImportResult
    {
        /// <summary>
        /// 子项Key
        /// </summary>
        public string SubKey { get; set; } = string.Empty;

        /// <summary>
        /// 显示名称
        /// </summary>
        public string DisplayName { get; set; } = string.Empty;

        /// <summary>
        /// 导入是否成功
        /// </summary>
        public bool IsSuccess { get; set; }

        /// <summary>
        /// 错误信息
        /// </summary>
        public string? ErrorMessage { get; set; }
    }
}
