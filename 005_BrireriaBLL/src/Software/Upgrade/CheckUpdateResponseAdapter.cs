/*
 * Maps a cloud desktop update-check response into a CheckUpdateResult, returning null when the
 * response offers nothing to download.
 */
using Config.Upgrade;
using Brireria.Base.Log;
using Brireria.Bll.Model.CheckUpdate;

namespace Brireria.Bll.Software.Upgrade
{
    /// <summary>AC2 检查更新响应 → CheckUpdateResult。</summary>
    public static class CheckUpdateResponseAdapter
    {
        public static CheckUpdateResult? ToCheckUpdateResult(CloudDesktopCheckResponse? cloud)
        {
            // A response without a URL is treated like no response: with no download address there
            // is no usable update, so the caller gets null.
            if (cloud == null || string.IsNullOrWhiteSpace(cloud.Url))
            {
                NLogHelper.LogInfo(LogModuleType.Upgrade, $"上位机自升级 cloud:{cloud} url:{cloud?.Url}");
                return null;
            }

            // The version description text is turned into the structured upgrade description
            // before the result is built.
            var upgradeDescription = UGDescription.FromVersionDesc(cloud.VersionDesc);

            NLogHelper.LogInfo(LogModuleType.Upgrade, "AC2 响应映射成功 版本=" +
                                                      (cloud.Version ?? "") + " versionCode=" + (cloud.VersionCode ?? ""));

            // The package name fills both product type and product model, and the version string
            // is reused as the annex version name alongside the version code.
            return new CheckUpdateResult
            {
                ProductType = cloud.PackageName,
                ProductModel = cloud.PackageName,
                ProductVersion = cloud.Version,
                DownloadAddress = cloud.Url,
                Md5 = cloud.Md5,
                Size = cloud.Size,
                UpgradeDescription = upgradeDescription,
                AnnexesDescription = new AnnexesDescription
                {
                    VersionName = cloud.Version,
                    VersionCode = cloud.VersionCode
                }
            };
        }
    }
}
