/*
 * Chooses the self-check implementation for a device model. Virtual devices get the canned demo,
 * and other devices get the gateway-backed one only when TerminalEntrancePortHttps equals
 * DeviceModel.TERMINALENTRANCEPORTHTTPS. Anything else, including models that are not DeviceModel,
 * gets null, which callers must handle.
 */
using brireria.Core.Device.Model.Device;

namespace Brireria.Core.Device.SelfCheck
{
    internal class SelfCheckRepositoryFactory
    {
        public static ISelfCheckRepository? Create(BaseDeviceModel baseDeviceModel)
        {
            if (baseDeviceModel is DeviceModel model)
            {
                if (model.DeviceType == DeviceType.VirtualDevice)
                {
                    return new DemoSelfCheckRepository(model);
                }
                else
                {
                    if (model.TerminalEntrancePortHttps == DeviceModel.TERMINALENTRANCEPORTHTTPS)
                    {
                        return new SelfCheckRepository(model);
                    }
                }
            }
            return null;
        }
    }
}
