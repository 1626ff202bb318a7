/*
 * Describes the configuration items in a package that a user can choose to import, each with its
 * own sub-items. Every level carries a selection flag, a support flag and an optional reason when
 * it is unsupported. These types only hold data, and nothing here ties an item's selection to the
 * selection of its sub-items.
 */
namespace Brireria.Bll.Device.QuickConfig.Models
{
    /// <summary>
    /// 配置包中可导入的配置项（供界面勾选）
    /// </summary>
    public class ImportableItem
    {
        /// <summary>
        /// 序号（从1开始）
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// 配置项的JsonKey
        /// </summary>
        public string JsonKey { get; set; } = string.Empty;

        public string DisplayName { get; set; } = string.Empty;

        /// <summary>
        /// 子项名称的汇总描述
        /// </summary>
        public string Description { get; set; } = string.Empty;

        public List<ImportableSubItem> SubItems { get; set; } = new List<ImportableSubItem>();

        public bool IsSelected { get; set; }

        public bool IsSupported { get; set; }

        public string? UnsupportedReason { get; set; }
    }

    /// <summary>
    /// 可导入配置项的子项
    /// </summary>
    public class ImportableSubItem
    {
        public string SubKey { get; set; } = string.Empty;

        public string DisplayName { get; set; } = string.Empty;

        public bool IsSelected { get; set; }

        public bool IsSupported { get; set; }

        public string? UnsupportedReason { get; set; }
    }
}
