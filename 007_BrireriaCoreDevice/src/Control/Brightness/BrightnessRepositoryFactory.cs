/*
 * Picks a brightness implementation for a device. Only a DeviceModel whose HTTPS entrance port
 * equals the class constant gets one: V2 when its function config sets the V2 flag, V1 otherwise,
 * including when the config is missing. Anything else gets null, which callers must check.
 */
using brireria.Core.Device.Model.Device;

namespace brireria.Core.Device.Control.Brightness;

/// <summary>
/// 网关端口 16674 的终端：支持功能配置声明亮度 V2 时用 V2 接口，否则用 V1 接口；其余为 null
/// </summary>
internal class BrightnessRepositoryFactory
{
    public static IBrightnessRepository? Create(BaseDeviceModel baseDeviceModel)
    {
        if (baseDeviceModel is DeviceModel deviceModel && deviceModel.TerminalEntrancePortHttps == DeviceModel.TERMINALENTRANCEPORTHTTPS)
        {
            if (deviceModel.SFConfig?.ConfigInfo?.BrightConfig?.V2 == true)
            {
                return new BrightnessNewRepository(deviceModel);
            }
            return new BrightnessRepository(deviceModel);
        }
        return null;
    }
}
