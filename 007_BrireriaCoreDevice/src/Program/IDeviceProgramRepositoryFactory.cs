/*
 * Picks the program repository for a device. Virtual devices get the demo repository, and devices
 * whose HTTPS entrance port equals DeviceModel.TERMINALENTRANCEPORTHTTPS get the gateway-backed
 * one. Any other device, a null argument or a model that is not a DeviceModel gets null after a
 * log entry.
 */
using Brireria.Base.Log;
using Brireria.Base.Network.Http.Interface;
using brireria.Core.Device.Control;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Publish;
namespace Brireria.Core.Device.Program
{
    /// <summary>
    /// 设备节目请求对象工厂类
    /// </summary>
    class IDeviceProgramRepositoryFactory
    {
        public static IDeviceProgramRepository Create(BaseDeviceModel? baseDeviceModel)
        {
            if (baseDeviceModel is DeviceModel deviceModel)
            {
                // The device type is checked first, so a virtual device gets the demo repository
                // whatever its port.
                if (deviceModel.DeviceType == DeviceType.VirtualDevice)
                    return new DemoDeviceProgramRepository(deviceModel);
                else if (deviceModel.TerminalEntrancePortHttps == DeviceModel.TERMINALENTRANCEPORTHTTPS)
                    return new DeviceProgramRepository(deviceModel);
                else NLogHelper.LogInfo($"IDeviceProgramRepositoryFactory.Create error: deviceModel:{deviceModel.Sn} {deviceModel.TerminalEntrancePortHttps} is null");
            }
            NLogHelper.LogInfo("IDeviceProgramRepositoryFactory.Create error: deviceModel is null");
            return null;
        }
    }
}
