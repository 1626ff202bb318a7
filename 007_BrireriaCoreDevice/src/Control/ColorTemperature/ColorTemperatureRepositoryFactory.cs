/*
 * Picks the colour temperature repository for a device. Virtual devices get the demo one. Devices
 * on the HTTPS entrance port get the new or older one by CSC flag. All others, including
 * non-DeviceModel input, get null.
 */
using brireria.Core.Device.Model.Device;


namespace brireria.Core.Device.Control.ColorTemperature;

internal class ColorTemperatureRepositoryFactory
{
    public static IColorTemperatureRepository Create(BaseDeviceModel baseDeviceModel)
    {
        if (baseDeviceModel is DeviceModel deviceModel)
        {
            if (deviceModel.DeviceType == DeviceType.VirtualDevice)
            {
                return new DemoColorTemperatureRepository(deviceModel);
            }
            else if (deviceModel.TerminalEntrancePortHttps == DeviceModel.TERMINALENTRANCEPORTHTTPS)
            {
                // The new repository needs non-null CscParameters with ColorTemperature true; a
                // null SFConfig falls back to ColorTemperatureRepository.
                if (deviceModel.SFConfig?.ConfigInfo.CscParameters != null && deviceModel.SFConfig?.ConfigInfo.CscParameters.ColorTemperature == true)
                {
                    return new ColorTemperatureNewRepository(deviceModel);
                }
                else
                {
                    return new ColorTemperatureRepository(deviceModel);
                }
            }
        }
        return null;
    }
}
