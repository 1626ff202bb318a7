/*
 * Picks the log repository for a device. Virtual devices get DemoLogRepository, and devices whose
 * HTTPS entrance port equals DeviceModel.TERMINALENTRANCEPORTHTTPS get LogRepository.
 */
using brireria.Core.Device.Control;
using brireria.Core.Device.Model.Device;

namespace Brireria.Core.Device.Log
{
    /// <summary>
    /// 日志Repository工厂类，用于创建Demo或线上实现
    /// </summary>
    class LogRepositoryFactory
    {
        /// <summary>
        /// 创建日志Repository实例
        /// </summary>
        /// <param name="baseDeviceModel">设备基础模型</param>
        /// <returns>返回Demo或线上实现</returns>
        public static ILogRepository Create(BaseDeviceModel baseDeviceModel)
        {
            // Models that are not a DeviceModel skip both checks.
            if (baseDeviceModel is DeviceModel deviceModel)
            {
                // 虚拟设备返回Demo实现，避免实际发送网络请求
                if (deviceModel.DeviceType == DeviceType.VirtualDevice)
                {
                    // Checked first, so a virtual device never reaches LogRepository, whatever its
                    // port.
                    return new DemoLogRepository(deviceModel);
                }

                // 线上实现
                if (deviceModel.TerminalEntrancePortHttps == DeviceModel.TERMINALENTRANCEPORTHTTPS)
                {
                    return new LogRepository(deviceModel);
                }
            }

            // Reached by non-DeviceModel input and by unmatched ports; callers must handle null.
            return null;
        }
    }
}
