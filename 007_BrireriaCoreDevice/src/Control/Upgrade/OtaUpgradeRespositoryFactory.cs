/*
 * Chooses which OTA upgrade repository serves a device. Create returns null for inputs that are
 * not a DeviceModel, gives virtual devices a demo repository, and returns null when the capability
 * config is missing. When neither OTA upgrade nor offline upgrade progress is supported, it falls
 * back to the base repository. Otherwise GetOtaUpgradeRespository decides, first by the HTTP
 * server capability and then by the HTTPS entrance port. Most branches log their choice with the
 * serial number.
 */
using Brireria.Base.Log;
using Brireria.Core.Device.Control.Upgrade.Local;
using Brireria.Core.Device.Control.Upgrade.Online;
using Brireria.Core.Device.Model.Device;

namespace Brireria.Core.Device.Control.Upgrade
{
    internal static class OtaUpgradeRespositoryFactory
    {
        public static BaseOtaUpgradeRepository Create(BaseDeviceModel baseDeviceModel)
        {
            if (baseDeviceModel is not DeviceModel deviceModel)
            {
                NLogHelper.LogInfo(LogModuleType.Device, "OtaUpgradeRespositoryFactory 设备型号不一致");
                return null;
            }

            // Virtual devices are checked before SFConfig, so they get a demo repository even
            // without a capability config.
            if (deviceModel.DeviceType == DeviceType.VirtualDevice)
            {
                return new DemoOtaUpgradeRepository(deviceModel);
            }
            // A missing config gives null rather than the base repository, so callers must handle
            // a null result.
            if (deviceModel.SFConfig == null)
            {
                NLogHelper.LogInfo(LogModuleType.Device, deviceModel.Sn + " OtaUpgradeRespositoryFactory 能力集为空");
                return null;
            }
            // Either flag is enough to take the OTA path.
            if (deviceModel.SFConfig.ConfigInfo.UpgradeForOta || deviceModel.SFConfig.ConfigInfo.UpgProgressForOffline)
            {
                return GetOtaUpgradeRespository(deviceModel.SFConfig.ConfigInfo, deviceModel);
            }
            else
            {
                NLogHelper.LogInfo(LogModuleType.Device, deviceModel.Sn + " OtaUpgradeRespositoryFactory 不支持OTA升级 使用网关");
                return new BaseOtaUpgradeRepository(deviceModel);
            }
        }
         
        static BaseOtaUpgradeRepository GetOtaUpgradeRespository(SFConfigInfo sFConfigInfo, DeviceModel deviceModel)
        {
            // HttpServer wins over the port check, so a device with this flag gets the
            // HTTP-service repository whatever its port.
            if (sFConfigInfo.HttpServer)
            {
                NLogHelper.LogInfo(LogModuleType.Device, deviceModel.Sn + " OtaUpgradeRespositoryFactory HttpServer");
                return new HttpServiceOtaUpgradeRepository(deviceModel);
            }

            // Only a port equal to the TERMINALENTRANCEPORTHTTPS constant selects the gateway; any
            // other value selects ApiService.
            if (deviceModel.TerminalEntrancePortHttps == DeviceModel.TERMINALENTRANCEPORTHTTPS)
            {
                NLogHelper.LogInfo(LogModuleType.Device, deviceModel.Sn + " OtaUpgradeRespositoryFactory 网关");
                return new GatewayOtaUpgradeRepository(deviceModel);

            }
            else
            {
                NLogHelper.LogInfo(LogModuleType.Device, deviceModel.Sn + " OtaUpgradeRespositoryFactory ApiService");
                return new ApiServiceOtaUpgradeRepository(deviceModel);
            }
        }
    }
}
