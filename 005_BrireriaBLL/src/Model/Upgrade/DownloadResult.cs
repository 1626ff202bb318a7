/*
 * An extension maps an upgrade-check outcome to localized display text, and a small request record
 * describes one download. Only two check outcomes get resource text; any other value yields an
 * empty string.
 */
using Brireria.Base.Utils.Helper;

namespace Brireria.Bll.Model.Upgrade
{
    /// <summary>
    /// 检查结果扩展
    /// </summary>
    public static class CheckIsCanUpgradeResultExtend
    {
        /// <summary>
        /// 转化为可供界面显示的数据
        /// </summary>
        /// <param name="checkIsCanUpgradeResult"></param>
        /// <returns></returns>
        public static string ConvertToInterfaceDisplay(this CheckIsCanUpgradeResult checkIsCanUpgradeResult)
        {
            // Callers should treat an empty string as nothing to display.
            return checkIsCanUpgradeResult switch
            {
                CheckIsCanUpgradeResult.InsufficientStorageSpace =>
                    ResourceDictionaryManager.GetResource("CacheInsufficientStorageSpace"),

                CheckIsCanUpgradeResult.StorageDirectoryAccessCheckFailed =>
                    ResourceDictionaryManager.GetResource("Upgrade_Error1014"),

                _ => string.Empty
            };
        }
    }

    public class DownloadRequest
    {
        /// <summary>
        /// Each field starts as an empty string rather than null; nothing here validates the MD5 or
        /// the URL.
        /// </summary>
        public string MD5 { get; set; } = string.Empty;
        public string Url { get; set; } = string.Empty;
        public string LocalPath { get; set; } = string.Empty;
    }
}
