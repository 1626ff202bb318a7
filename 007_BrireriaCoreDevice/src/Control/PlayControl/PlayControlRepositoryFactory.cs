/*
 * Picks a play-control repository: a demo one for virtual devices, a real one when the HTTPS
 * entrance port matches, otherwise null.
 */
using brireria.Core.Device.Model.Device;

namespace brireria.Core.Device.Control.PlayControl;

internal class PlayControlRepositoryFactory
{
    public static IPlayControlRepository? Create(BaseDeviceModel? baseDeviceModel)
    {
        if (baseDeviceModel is DeviceModel deviceModel)
        {
            if (deviceModel.DeviceType == DeviceType.VirtualDevice) return new DemoPlayControlRepository(deviceModel);
            // Virtual devices are checked first, so they get the demo repository even if the port
            // matches.
            if (deviceModel.TerminalEntrancePortHttps == DeviceModel.TERMINALENTRANCEPORTHTTPS) return new PlayControlRepository(deviceModel);
        }

        return null;
    }
}
