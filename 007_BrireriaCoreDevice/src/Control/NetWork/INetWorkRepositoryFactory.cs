/*
 * Picks a network repository for a device model: the demo one for virtual devices, or the real one
 * when the HTTPS entrance port equals the class constant.
 */
using brireria.Core.Device.Model.Device;

namespace brireria.Core.Device.Control.NetWork;

internal class INetWorkRepositoryFactory
{
    public static INetWorkRepository? Create(BaseDeviceModel baseDeviceModel)
    {
        if (baseDeviceModel is DeviceModel deviceModel)
        {
            // Checked first, so a virtual device gets the demo repository even if its port
            // matches; other inputs fall through to null.
            if (deviceModel.DeviceType == DeviceType.VirtualDevice)
            {
                return new DemoNetWorkRepository(deviceModel);
            }
            else if (deviceModel.TerminalEntrancePortHttps == DeviceModel.TERMINALENTRANCEPORTHTTPS)
            {
                return new NetWorkRepository(deviceModel);
            }

        }
        return null;


    }

}
