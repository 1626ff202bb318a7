/*
 * Simulates the OTA flow for a demo system without contacting any device or server. Package lookup
 * always fails with code -700. Version detection and sending succeed at once, with canned results
 * delivered through the UI-thread helper. Status polling fakes a reboot: the device goes offline,
 * comes back logged in, and only then is a completed state reported.
 */
using System;
using System.Threading.Tasks;
using Brireria.Base.Utils.Helper;
using brireria.Core.Device;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using Brireria.Core.Device.Model.Upgrade;

namespace Brireria.Core.Device.Control.Upgrade.Online
{
    /// <summary>
    /// 演示系统，不走OTA检测，更升级
    /// </summary>
    internal class DemoOtaUpgradeRepository(brireria.Core.Device.Model.Device.DeviceModel deviceModel)
        : BaseOtaUpgradeRepository(deviceModel), IOtaUpgradeRespository
    {
        public override void GetOnlineUpgradePackage(string node,
            Action<ResultData<GetUpgradePackageResult>> getUpgradePackageResultAction)
        {
            getUpgradePackageResultAction.Invoke(ResultData<GetUpgradePackageResult>.Error(-700));
        }

        public void DetectVersion(Action<ResultData<VersionResult>> onResult)
        {
            // The offered version is the device's own OS version, so the demo presents the current
            // version as the upgrade target.
            brireria.Core.Device.Control.BaseRepository.ToUiThread(onResult,
                ResultData<VersionResult>.Success(new VersionResult
                {
                    Description = "",
                    PkgType = "zip",
                    Size = 0,
                    Url = "https://downloads.example/ota/demo_1.0.0.zip",
                    Version = DeviceModel.Version?.OsVersion,
                }));
        }

        public void GetUpgradeState(Action<ResultData<OtaUpgradeState>> action)
        {
            //3秒后
            TaskAsyncHelper.RunAsync(async () =>
            {
                //3秒后，设备状态下线
                await Task.Delay(3000);
                // Eight seconds pass before the callback runs: three until the device is marked
                // offline, then five more until it is back online and logged in.
                DeviceManager.Instance.UpdateDeviceStatusInfo(DeviceModel.Sn,
                    new DeviceUpdateModel(DeviceStatus.Offline));
                //5秒后，设备状态在线 且为已登录状态
                await Task.Delay(5000);
                DeviceManager.Instance.UpdateDeviceStatusInfo(DeviceModel.Sn,
                    new DeviceUpdateModel(DeviceStatus.OnlineLogged));
                // The callback is invoked from the background task rather than through ToUiThread,
                // unlike the other demo methods; progress 100 reports the upgrade as finished.
                action.Invoke(ResultData<OtaUpgradeState>.Success(new OtaUpgradeState
                {
                    Progress = 100,
                    Status = 0,
                    Stage = 3
                }));
            });
        }

        public void SendOtaUpgrade(string pageUrl, Action<ResultData<SendOtaUpgradeResult>> onResult)
        {
            brireria.Core.Device.Control.BaseRepository.ToUiThread(onResult, ResultData<SendOtaUpgradeResult>.Success(new SendOtaUpgradeResult
            {
                Code = 0,
                Des = "success",
                Msg = "success"
            }));
        }
    }
}
