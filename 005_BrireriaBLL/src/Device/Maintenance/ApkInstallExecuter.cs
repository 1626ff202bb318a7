/*
 * Sends a package-install command to a device, with no progress tracking after the send. OnUpgrade
 * hands the request to the inherited Upgrade flow. The SendUpgradeCommand override forwards to a
 * typed overload with UpdateType.REPLACE. For locally triggered runs, that overload first waits
 * for the MD5 task given to the constructor and stops with a failure if it yields nothing. It then
 * builds an UpgradeTask, copies any optional package settings, sends it through the repository and
 * maps the reply to success or SendUpgradeCommandFailed.
 */
using Brireria.Core.Device.Control.Upgrade.Local;
using brireria.Core.Device.Model.Device;
using Brireria.Base.Log;
using Brireria.Bll.Model.Upgrade;
using brireria.Core.Device.Model.Protocol;
using Brireria.Core.Device.Model.Upgrade;
using System;
using System.Threading.Tasks;
using static Brireria.Core.Device.Model.Upgrade.UpgradeParameter;

namespace Brireria.Bll.Device.Maintenance;

public class ApkInstallExecuter : AbsUpgradeExecuter
{
    /// <summary>
    /// If getMd5Task is left null, every locally triggered send fails, because md5 stays empty and
    /// the check below rejects it.
    /// </summary>
    public ApkInstallExecuter(DeviceModel deviceModel, Task<string>? getMd5Task = null) : base(deviceModel, getMd5Task)
    {
    }

    public override void OnUpgrade(BaseUpgradeRequest baseUpgradeRequest, UpgradeCallback upgradeCallback)
    {
        // Both trailing flags are false here; DegradeExecuter passes true for the second one.
        Upgrade(baseUpgradeRequest, upgradeCallback, false, false);
    }

    /// <summary>
    /// No progress is gathered, so the outcome comes from the reply handled at the end of
    /// SendUpgradeCommand.
    /// </summary>
    protected override void GetUpgradeProgress(UpgradeCallback upgradeCallback, bool isSystemPackage, string version, bool isOnlineTrigger = false, bool isLocalUpgrade = true)
    {
        // 不需要实现升级进度查询
    }

    /// <summary>
    /// Reuses the typed overload with UpdateType.REPLACE, so app installs go out with the OS update
    /// type.
    /// </summary>
    protected override async Task SendUpgradeCommand(IUpgradeRepository upgradeRepository, BaseUpgradeRequest localUpgradeRequest, UpgradeCallback upgradeCallback, bool isOnlineTrigger = false)
    {
        await this.SendUpgradeCommand(upgradeRepository, localUpgradeRequest, upgradeCallback, UpdateType.REPLACE, isOnlineTrigger);
    }

    protected async Task SendUpgradeCommand(IUpgradeRepository upgradeRepository, BaseUpgradeRequest localUpgradeRequest, UpgradeCallback upgradeCallback, UpdateType updateType, bool isOnlineTrigger = false)
    {
        // Online-triggered runs skip the MD5 step and keep whatever MD5 the request already
        // carries.
        if (!isOnlineTrigger)
        {
            string md5 = string.Empty;
            if (_getMd5Task != null) // 系统升级包MD5由传入的任务获得
            {
                md5 = await _getMd5Task;
            }
            // An empty or whitespace MD5 reports UpgradeFailed and returns before any command
            // reaches the device.
            if (string.IsNullOrWhiteSpace(md5))
            {
                NLogHelper.LogInfo(LogModuleType.Device, _deviceModel.Sn + " 升级包MD5为空 " + localUpgradeRequest.LocalPath);
                upgradeCallback.Invoke(UpgradeState.UpgradeFailed);
                return;
            }
            localUpgradeRequest.MD5 = md5;
        }
        NLogHelper.LogInfo(LogModuleType.Device, $"{_deviceModel.Sn} 发送【{updateType}】命令 升级包MD5【{localUpgradeRequest.MD5}】文件大小【{localUpgradeRequest.Size}】升级版本【{localUpgradeRequest.Version}】升级包路径【{localUpgradeRequest.UpgradeFileName}】isOnlineUpgrade【{isOnlineTrigger}】");
        UpgradeParameter upgradeParameter = new UpgradeParameter();
        // A null UpgradeFileName is sent as an empty string.
        UpgradeTask upgradeTask = new UpgradeTask(localUpgradeRequest.Version, localUpgradeRequest.Size, localUpgradeRequest.MD5, localUpgradeRequest.UpgradeFileName ?? "")
        {
            UpdataType = updateType,
            IsOnlineUpgrade = isOnlineTrigger
        };

        // Only a LocalUpgradeRequest carries these optional fields, and each is copied only when
        // set; otherwise UpgradeTask keeps its own value.
        if (localUpgradeRequest is LocalUpgradeRequest localUpgradeRequest2)
        {
            if (localUpgradeRequest2.PackageType.HasValue)
            {
                upgradeTask.PackageType = localUpgradeRequest2.PackageType.Value;
            }
            if (localUpgradeRequest2.StartupAfterInstalled.HasValue)
            {
                upgradeTask.StartupAfterInstalled = localUpgradeRequest2.StartupAfterInstalled.Value;
            }
            if (localUpgradeRequest2.StartupAfterBoot.HasValue)
            {
                upgradeTask.StartupAfterBoot = localUpgradeRequest2.StartupAfterBoot.Value;
            }
        }
        upgradeRepository.SendUpgrade(upgradeParameter, upgradeTask, TryGetLocalUpgradePackageFileSize(localUpgradeRequest), res =>
        {
            NLogHelper.LogInfo(LogModuleType.Device, $"{_deviceModel.Sn} SendUpgradeAPKCommand result {res.Code} {res.OriginalMessage} {res.OriginalData}");
            // Reply codes 4 and -1004 count as success alongside IsSuccess; for example IsSuccess
            // false with Code 4 still reports UpgradeSuccessed.
            if (res.IsSuccess || res.Code == 4 || res.Code == -1004)
            {
                upgradeCallback.Invoke(UpgradeState.UpgradeSuccessed);
            }
            else
            {
                // Any other reply reports SendUpgradeCommandFailed with the reply code and raw
                // data.
                upgradeCallback.Invoke(UpgradeState.SendUpgradeCommandFailed, new UpgradeFailedResult(res.Code == 10001 ? 10001 : res.Code, res.OriginalData));
            }
        });
    }
}
