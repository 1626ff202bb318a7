/*
 * Decides whether a device can take a batch import, using only cached device state. The checks run
 * in a fixed order: login status, model match, back-and-recover support, firmware version. The
 * first failing check is returned, or None if all pass. GetResourceKey turns the failure into the
 * UI text key that the executor reports.
 */
using Brireria.Bll.Device.QuickConfig.Models;
using brireria.Core.Device.Model.Device;

namespace Brireria.Bll.Device.QuickConfig.Batch
{
    /// <summary>
    /// 批量快速配置导入前的软预检（复用生产 IsDeviceModelCompatible / 固件版本规则）
    /// </summary>
    public static class BatchQuickConfigPreCheck
    {
        public static BatchQuickConfigPreCheckFailure Validate(DeviceModel device, ConfigMetadata metadata)
        {
            // OnlineNotLogged is a connected state that has not finished login; every other
            // status but OnlineLogged is reported as Offline.
            if (device.Status != DeviceStatus.OnlineLogged)
            {
                return device.Status == DeviceStatus.OnlineNotLogged
                    ? BatchQuickConfigPreCheckFailure.NotLoggedIn
                    : BatchQuickConfigPreCheckFailure.Offline;
            }

            // Runs only for logged-in devices, so a model mismatch is never reported for an
            // offline device.
            if (!IsDeviceModelCompatible(device, metadata.DeviceModel))
            {
                return BatchQuickConfigPreCheckFailure.ModelMismatch;
            }

            if (!IsDeviceSupportBackAndRecover(device))
            {
                return BatchQuickConfigPreCheckFailure.Unsupported;
            }

            // The firmware rule lives in QuickConfigVersionHelper, and a device reaches it only
            // after the support check passes.
            if (!QuickConfigVersionHelper.IsDeviceFirmwareCompatible(device, metadata.DeviceVersion))
            {
                return BatchQuickConfigPreCheckFailure.FirmwareTooLow;
            }

            return BatchQuickConfigPreCheckFailure.None;
        }

        /// <summary>
        /// True only when every link of the config chain is present and the flag is true. A missing
        /// SFConfig counts as unsupported.
        /// </summary>
        private static bool IsDeviceSupportBackAndRecover(DeviceModel device)
        {
            return device.SFConfig?.ConfigInfo?.ConfigParam?.IsSupportBackAndRecover == true;
        }

        /// <summary>
        /// An empty exported model or device product name is treated as compatible. Otherwise
        /// either name may match. For example, export "X" with ProductName "Y" and
        /// Version.ProductName "X" is compatible.
        /// </summary>
        public static bool IsDeviceModelCompatible(DeviceModel device, string exportedDeviceModel)
        {
            if (string.IsNullOrEmpty(exportedDeviceModel) || string.IsNullOrEmpty(device.ProductName))
            {
                return true;
            }

            return exportedDeviceModel == device.ProductName
                   || exportedDeviceModel == device.Version?.ProductName;
        }

        /// <summary>
        /// None, and any value without a mapping, gives an empty string.
        /// </summary>
        public static string GetResourceKey(BatchQuickConfigPreCheckFailure failure) => failure switch
        {
            BatchQuickConfigPreCheckFailure.NotLoggedIn => "Device_Operation_Device_Online_NotLogin",
            BatchQuickConfigPreCheckFailure.Offline => "ScreenShotText_Offline",
            BatchQuickConfigPreCheckFailure.ModelMismatch => "QuickConfig_ErrDeviceModelMismatch",
            BatchQuickConfigPreCheckFailure.Unsupported => "Device_Operation_NotSupport",
            BatchQuickConfigPreCheckFailure.FirmwareTooLow => "QuickConfig_ErrFirmwareTooLow",
            _ => string.Empty
        };
    }
}
