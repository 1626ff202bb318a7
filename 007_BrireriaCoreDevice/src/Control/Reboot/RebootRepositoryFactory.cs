/*
 * Picks the reboot repository for a device. Virtual devices get the demo version, a DeviceModel
 * whose HTTPS entrance port equals TERMINALENTRANCEPORTHTTPS gets the gateway one, and anything
 * else yields null.
 */
using brireria.Core.Device.Model.Device;

namespace brireria.Core.Device.Control.Reboot
{
    class RebootRepositoryFactory
    {
        public static IRebootRepository Create(BaseDeviceModel baseDeviceModel)
        {
            if (baseDeviceModel is DeviceModel deviceModel)
            {
                if (deviceModel.DeviceType == DeviceType.VirtualDevice)
                {
                    return new DemoRebootRepository(deviceModel);
                }
                else if (deviceModel.TerminalEntrancePortHttps == DeviceModel.TERMINALENTRANCEPORTHTTPS)
                {
                    return new RebootRepository(deviceModel);
                }
            }

            return default;
        }
    }
}
