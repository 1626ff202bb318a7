/*
 * Holds one package lookup result so it can be passed around as a single object.
 */
namespace Brireria.Core.Device.Control.Upgrade.Online
{
    public class UpgradePackageInfo
    {
        public GetUpgradePackageResult GetUpgradePackageResult1 { get; set; }

        public UpgradePackageInfo(GetUpgradePackageResult getUpgradePackageResult)
        {
            GetUpgradePackageResult1 = getUpgradePackageResult;
        }
    }
}
