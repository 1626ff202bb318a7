/*
 * Chooses the upgrade repository for a device. It returns null for inputs that are not a
 * DeviceModel and a demo repository for virtual devices. Otherwise it returns the gateway or the
 * command-based repository, depending on whether the HTTPS entrance port equals the DeviceModel
 * constant. Unlike the OTA factory, no capability config is consulted, so a device without
 * SFConfig still gets a repository.
 */
using Brireria.Base.Log;
using Brireria.Core.Device.Control.Upgrade.Local;
using Brireria.Core.Device.Model.Device;

namespace Brireria.Core.Device.Control.Upgrade
{
    internal static class UpgradeRepositoryFactory
    {
        public static IUpgradeRepository Create(BaseDeviceModel baseDeviceModel)
        {
            if (baseDeviceModel is not DeviceModel deviceM)
            {
                NLogHelper.LogInfo(LogModuleType.Device, "UpgradeRepositoryFactory 设备类型不一致");
                return null;
            }
            if (deviceM.DeviceType == DeviceType.VirtualDevice)
            {
                return new DemoUpgradeRepository(deviceM);
            }
            if (deviceM.TerminalEntrancePortHttps == DeviceModel.TERMINALENTRANCEPORTHTTPS)
            {
                NLogHelper.LogInfo(LogModuleType.Device, deviceM.Sn + " UpgradeRepositoryFactory 网关");
                return new GatewayUpgradeRepository(deviceM);

            }
            else
            {
                NLogHelper.LogInfo(LogModuleType.Device, deviceM.Sn + " UpgradeRepositoryFactory Command");
                return new CommandUpgradeRepository(deviceM);
            }
        }
    }
}
