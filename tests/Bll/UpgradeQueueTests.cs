using Brireria.Bll.Device.Maintenance;
using Brireria.Bll.Model.Upgrade;
using Brireria.UI.Device.Models.Upgrade;
using brireria.Core.Device.Model.Device;

namespace Brireria.Tests.Bll;

/// <summary>
/// Batch upgrade (Device/Maintenance): the service transfers to five terminals at a time.
/// </summary>
[Collection("Terminal")]
public class UpgradeQueueTests
{
    [Fact]
    public void BatchUpgradeOfSix_TheSixthWaits_SoItIsStartedWhenASlotFrees()
    {
        var service = UpgradeService.Instance;
        var rows = Enumerable.Range(1, 6)
            .Select(i => new UpgradeDeviceModel(new DeviceModel { Sn = "UPGRADEQUEUE00000" + i, Status = DeviceStatus.OnlineLogged }))
            .ToList();
        try
        {
            foreach (var row in rows.Take(5))
            {
                row.UpgradeState = UpgradeState.Transferring;
                service.UpgradeDeviceList.Add(row);
            }

            // UpgradeViewModel.AddUpgrading: the row is marked Upgrading, listed, then started.
            var sixth = rows[5];
            sixth.UpgradeState = UpgradeState.Upgrading;
            service.UpgradeDeviceList.Add(sixth);
            service.UpgradeSingle(sixth);

            // Only Waiting rows are started again when a transfer ends.
            Assert.Equal(UpgradeState.Waiting, sixth.UpgradeState);
        }
        finally
        {
            service.UpgradeDeviceList = null!;
        }
    }
}
