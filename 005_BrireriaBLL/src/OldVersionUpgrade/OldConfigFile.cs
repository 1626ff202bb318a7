/*
 * Shapes for reading an old configuration file as a flat list of string key/value pairs; the list
 * and both strings start non-null.
 */
namespace Brireria.Bll.OldVersionUpgrade
{
    /// <summary>
    /// 旧版本配置文件（ViPlexExpressConfig.json）：键值项列表
    /// </summary>
    public class OldConfigFile
    {
        public List<OldConfigItem> Items { get; set; } = new List<OldConfigItem>();
    }

    /// <summary>
    /// 旧版本配置文件中的一项
    /// </summary>
    public class OldConfigItem
    {
        public string ItemNameKey { get; set; } = string.Empty;

        public string ItemValue { get; set; } = string.Empty;
    }
}
