/*
 * Chooses the IServerConfigRepository for a device. A virtual device gets
 * DemoServerConfigRepository. Any other DeviceModel gets ServerConfigRepository only when its
 * HTTPS terminal entrance port equals the DeviceModel constant.
 */
using Brireria.Core.Device.Control.ScreenConfig;
using Brireria.Core.Device.Control.ScreenConfig.Model;
using Brireria.Core.Device.Model.Device;

namespace Brireria.Core.Device.Control.ServerConfig
{
    /// <summary>
    /// IServerConfigRepository 工厂类
    /// </summary>
    internal static class IServerConfigRepositoryFactory
    {
        /// <summary>
        /// 创建 IServerConfigRepository 对象
        /// </summary>
        public static IServerConfigRepository Create(BaseDeviceModel baseDeviceModel)
        {
            if(baseDeviceModel is DeviceModel deviceModel)
            {
                if(deviceModel.DeviceType == DeviceType.VirtualDevice)
                    return new DemoServerConfigRepository(deviceModel);
                
                else if(deviceModel.TerminalEntrancePortHttps == DeviceModel.TERMINALENTRANCEPORTHTTPS)
                    return new ServerConfigRepository(deviceModel);
            }

            // A base model that is not a DeviceModel, or a real device whose port does not match,
            // gets null, so callers must check the result.
            return null;
        }
    }
}
