/*
 * Runs a device upgrade on top of AbsUpgradeExecuter and decides the outcome by watching the
 * device go offline and come back. CheckIsCanUpgrade gates on product, then version, then
 * Verification. After the command is sent, GetUpgradeProgress polls the device for OTA state when
 * its config allows it for a system package; otherwise it shows a made-up progress bar. Both paths
 * subscribe to a per-device status message and start a timeout loop of up to 1200 one-second
 * steps. The _isUploading flag is shared between that loop and Unsubscribe, so the timeout stops
 * once a success or failure has been reported after the device reconnects.
 */
using Base.MessageCenter;
using Brireria.Base.Log;
using Brireria.Base.Utils.Helper;
using Brireria.Bll.Model.Upgrade;
using brireria.Core.Device;
using Brireria.Core.Device.Control.Upgrade.Local;
using Brireria.Core.Device.Control.Upgrade.Online;
using brireria.Core.Device.Model.Auth;
using brireria.Core.Device.Model.Device;
using Brireria.Core.Device.Model.Upgrade;

namespace Brireria.Bll.Device.Maintenance
{
    /// <summary>
    /// 升级执行器
    /// </summary>
    public class UpgradeExecuter : AbsUpgradeExecuter
    {
        /// <summary>
        /// When true, the timeout loop also emits the made-up progress; it is cleared when the
        /// device first goes offline.
        /// </summary>
        private bool _isUpProgress = false;

        /// <summary>
        /// Keeps the timeout loop running; Unsubscribe clears it once an outcome has been reported.
        /// </summary>
        private bool _isUploading = false;
        /// <summary>
        /// Holds the handler most recently subscribed by CheckUpgradeIsSuccess, so Unsubscribe can
        /// detach it.
        /// </summary>
        private EventHandler<MessageEventArgs> _eventHandler;

        public UpgradeExecuter(DeviceModel deviceModel, Task<string>? getMd5Task = null) : base(deviceModel, getMd5Task)
        {

        }


        /// <summary>
        /// The checks run in order and the first failure is returned; Verification runs only when
        /// product and version both pass.
        /// </summary>
        public async Task<CheckIsCanUpgradeResult> CheckIsCanUpgrade(string version, string descriptionInfo,bool isSystem, List<string> supportProducts)
        {
            if (!CheckProduct(supportProducts))
            {
                return CheckIsCanUpgradeResult.ProductNotSupported;
            }

            if (!CheckVersion(version,isSystem))
            {
                return CheckIsCanUpgradeResult.VersionLower;
            }

            return await Verification(descriptionInfo);
        }

        public override void OnUpgrade(BaseUpgradeRequest baseUpgradeRequest, UpgradeCallback upgradeCallback)
        {
            Upgrade(baseUpgradeRequest, upgradeCallback);
        }

        protected override async Task SendUpgradeCommand(IUpgradeRepository upgradeRepository,
            BaseUpgradeRequest localUpgradeRequest, UpgradeCallback upgradeCallback,bool isOnlineTrigger = false)
        {
            // Forwards to the base overload with UpdateType.UPDATE.
            await SendUpgradeCommand(upgradeRepository, localUpgradeRequest, upgradeCallback, UpdateType.UPDATE, isOnlineTrigger);
        }

        protected override void GetUpgradeProgress(UpgradeCallback upgradeCallback, bool isSystemPackage,
            string version, bool isOnlineTrigger = false,bool isLocalUpgrade=true)
        {
            // Real progress comes from the device only when SFConfig exists, UpgProgressForOffline
            // is set and the package is a system package; any other case uses the made-up
            // progress.
            if (_deviceModel.SFConfig != null && _deviceModel.SFConfig.ConfigInfo.UpgProgressForOffline && isSystemPackage)//需要从设备获取进度
            {
                var otaTask = new DeviceControlRepositories(this._deviceModel).OtaUpgradeRespository as IOtaUpgradeRespository;
                // The as-cast yields null when the repository is not an IOtaUpgradeRespository;
                // this reports UnknownFailed and sets up neither the status subscription nor the
                // timeout.
                if (otaTask == null)
                {
                    NLogHelper.LogInfo(LogModuleType.Device, $"{_deviceModel.Sn} GetLocalUpgradeProgress OtaUpgradeRespository 为空");
                    upgradeCallback(UpgradeState.UnknownFailed);
                    return;
                }
                StartOtaUpgradeStatePolling(otaTask, upgradeCallback, isSystemPackage, version, isLocalUpgrade, isOnlineTrigger,
                    cb =>
                    {
                        //绑定设备连接状态改变状态事件
                        CheckUpgradeIsSuccess(cb, isSystemPackage, version); 
                        // Passes false because the polled device state supplies the progress, so
                        // the loop only counts toward the timeout.
                        CheckIsTimeOut(cb, isSystemPackage, false, isOnlineTrigger);
                    });
            }
            else
            {
                NLogHelper.LogInfo(LogModuleType.Device, $"{_deviceModel.Sn} 不支持获取进度，人造进度");
                CheckUpgradeIsSuccess(upgradeCallback, isSystemPackage, version); //绑定设备连接状态改变状态事件
                // Passes true, so the timeout loop also drives the made-up progress bar.
                CheckIsTimeOut(upgradeCallback, isSystemPackage, true, isOnlineTrigger);//人造进度检测升级超时
            }
        }

        /// <summary>
        /// 超过升级超时时间视为升级失败
        /// </summary>
        /// <param name="upgradeCallback"></param>
        /// <param name="isSystemPackage"></param>
        private void CheckIsTimeOut(UpgradeCallback upgradeCallback, bool isSystemPackage,bool isUpProgress, bool isOnlineTrigger = false)
        {
            // Both flags are set before the loop starts, because the loop reads them on its first
            // pass. The task is not awaited, so GetUpgradeProgress returns at once.
            _isUpProgress = isUpProgress;
            _isUploading = true; // 标记为上传中
            _ = ReportUpgradeTimeoutAsync(upgradeCallback, isSystemPackage,isOnlineTrigger);
        }

        /// <summary>
        /// 异步上传超时检测
        /// </summary>
        /// <param name="upgradeCallback"></param>
        /// <param name="isSystemPackage"></param>
        /// <returns></returns>
        private async Task ReportUpgradeTimeoutAsync(UpgradeCallback upgradeCallback, bool isSystemPackage,bool isOnlineTrigger)
        {
            // The value is in seconds of made-up progress: SYSTEM_TIME for system packages,
            // otherwise 60.
            var totalProgress = isSystemPackage ? SYSTEM_TIME : 60; // 总秒数
            var currentProgress = 0L;
            var timeOutProgress = 0L;
            // 检测
            while (_isUploading && timeOutProgress < 1200)
            {
                ReportUpProgress(upgradeCallback, ref currentProgress, totalProgress, isOnlineTrigger);
                timeOutProgress++;
                await Task.Delay(1000).ConfigureAwait(false); // 等待1秒
            }

            NLogHelper.LogInfo(LogModuleType.Device, $"{_deviceModel.Sn} 升级超时检测结果 timeOutProgress {timeOutProgress} _isUploading {_isUploading}");

            // Failure is reported only when the full count is reached; a loop stopped by
            // Unsubscribe reports nothing, since the outcome was already sent.
            if (timeOutProgress == 1200)  // 特别注意，在连接设备的时候，如果升级过程中断电重启，也是会出现在设备上线后自动登录的情况
            {
                upgradeCallback(UpgradeState.UpgradeFailed);
            }
        }

        private void ReportUpProgress(UpgradeCallback upgradeCallback, ref long currentProgress, long totalProgress, bool isOnlineTrigger = false)
        {
            if (_isUpProgress)
            {
                // Progress stops rising at 95%. With a total of 60, 56/60 is below 0.95 and steps
                // to 57, while 57/60 equals 0.95, so the bar holds at 57 until a real outcome
                // arrives.
                if ((double)currentProgress / totalProgress < 0.95)
                {
                    currentProgress++;
                }

                var result = new TransferringResult(totalProgress, currentProgress);
                // Online-triggered upgrades report through AnalysisOnlineOtaUpgrading, and all
                // others through AnalysisUpgrading.
                if (isOnlineTrigger)
                {
                    AnalysisOnlineOtaUpgrading(upgradeCallback, result, UpgradeState.Upgrading);
                }
                else
                {
                    AnalysisUpgrading(upgradeCallback, result, UpgradeState.Upgrading);
                }
            }
        }

        /// <summary>
        /// The message name includes the serial number, so each executer hears only status changes
        /// of its own device.
        /// </summary>
        private string DeviceStatusChangedMessageType => $"DeviceStatusChanged{_deviceModel.Sn}";

        /// <summary>
        /// 取消升级检测设备问题
        /// </summary>
        private void Unsubscribe()
        {
            // Stops the timeout loop before detaching the status handler.
            _isUploading = false; // 离线状态变更，取消超时计时
            NLogHelper.LogInfo(LogModuleType.Device, $"{_deviceModel.Sn} 升级中状态变更，不再继续检测是否升级超时");
            if (_eventHandler != null)
                MessageCenter.Instance.Unsubscribe(DeviceStatusChangedMessageType, _eventHandler);
        }

        /// <summary>
        /// 离线又上线，判断版本是否升级成功
        /// </summary>
        /// <param name="upgradeCallback"></param>
        /// <param name="isSystemPackage"></param>
        /// <param name="version"></param>
        private void CheckUpgradeIsSuccess(UpgradeCallback upgradeCallback, bool isSystemPackage, string version)
        {
            NLogHelper.LogInfo(LogModuleType.Device, $"{_deviceModel.Sn} CheckUpgradeIsSuccess start");
            // The closure captures isOffline, and each handler run stores the value returned by
            // CheckUpgradeIsSuccessByLoginAsync, so the offline state carries from one status
            // message to the next.
            var isOffline = false;

            // 订阅设备连接状态，变更时回调，注意将数据线连出并插入设备时，本地已经有登录的device对象，所以设备状态改变是通过eventbus的方式
            _eventHandler = (_, message) =>
            {
                // Messages whose Data is not a DeviceModel are ignored; the check runs as a
                // separate task through TaskAsyncHelper.RunAsync.
                if (message.Data is DeviceModel device)
                    TaskAsyncHelper.RunAsync(async () =>
                    {
                        isOffline = await CheckUpgradeIsSuccessByLoginAsync(device, upgradeCallback, isSystemPackage, isOffline, version).ConfigureAwait(false);
                    });
            };

            MessageCenter.Instance.Subscribe(DeviceStatusChangedMessageType, _eventHandler);
        }

        private async Task<bool> CheckUpgradeIsSuccessByLoginAsync(DeviceModel device, UpgradeCallback upgradeCallback, bool isSystemPackage, bool isOffline, string version)
        {
            // Only the first offline message takes this branch. It stops the made-up progress,
            // reports full progress, waits one second, reports Restarting and marks the device
            // action as Upgrade.
            if (!isOffline && device.Status == DeviceStatus.Offline) //设备离线
            {
                isOffline = true;
                _isUpProgress = false;//进度不再刷新
                NLogHelper.LogInfo(LogModuleType.Device, $"{device.Sn} 设备离线 状态改变为：{device.Status} 自动登录：{device.AutoLogin}");
                upgradeCallback(UpgradeState.Upgrading, new UpgradeProgress(TOTAL_PROGRESS));
                await Task.Delay(1000).ConfigureAwait(false);
                upgradeCallback(UpgradeState.Restarting);
                //普通升级时需要手动更新设备状态
                DeviceManager.Instance.UpdateDeviceAction(_deviceModel.Sn, DeviceAction.Upgrade);
            }
            else if (isOffline && device.Status == DeviceStatus.OnlineNotLogged && !device.AutoLogin) //设备离线在上线
            {
                // The device is back online but neither logged in nor auto-logging in, so it is
                // logged in here and the outcome is decided in the login callback.
                NLogHelper.LogInfo(LogModuleType.Device, $"{device.Sn} 设备离线在上线 CheckAndAutoLogin start");
                AutoLoginHelper.Instance.CheckAndAutoLogin(device, false, loginSuccess =>
                {
                    NLogHelper.LogInfo(LogModuleType.Device, $"{device.Sn} 设备离线在上线 CheckAndAutoLogin end TcpPort:{device.TcpPort} AutoLogin:{device.AutoLogin} loginSuccess:{loginSuccess}");
                    // Success needs both a successful login and a version check that passes;
                    // anything else is reported as UpgradeFailed.
                    if (loginSuccess && CheckVersoin(device.Version, isSystemPackage, version))
                    {
                        upgradeCallback(UpgradeState.UpgradeSuccessed);
                    }
                    else
                    {
                        upgradeCallback(UpgradeState.UpgradeFailed);
                    }
                    Unsubscribe();//连接成功才取消检测，否则继续检测是否升级超时
                }, "upgrade");//升级时的自动登录，用的固定账户密码，超时时间60秒
            }
            else if (isOffline && device.Status == DeviceStatus.OnlineLogged)//设备离线在上线（自动登录）
            {
                // The device logged in by itself after coming back, so only the version is
                // checked.
                NLogHelper.LogInfo(LogModuleType.Device, $"{device.Sn} 设备离线在上线（自动登录） OnlineLogged 自动登录：{device.AutoLogin}");
                if (CheckVersoin(device.Version, isSystemPackage, version))
                {
                    upgradeCallback(UpgradeState.UpgradeSuccessed);
                }
                else
                {
                    upgradeCallback(UpgradeState.UpgradeFailed);
                }
                Unsubscribe();//连接成功才取消检测，否则继续检测是否升级超时
            }
            else
            {
                // Covers status changes before any offline message and repeated offline messages;
                // nothing is reported and the timeout keeps running.
                NLogHelper.LogInfo(LogModuleType.Device, $"{device.Sn} 其他情况,状态改变为：{device.Status} 自动登录：{device.AutoLogin} 是否离线过：{isOffline}");
            }
            // The returned value becomes the captured isOffline used for the next status message.
            return isOffline;
        }

        private bool CheckVersoin(FirmwareVersionInfo version, bool isSystemPackage, string versionStr)
        {
            // A device without version info counts as a failed upgrade.
            if (version == null)
            {
                NLogHelper.LogInfo(LogModuleType.Device, $"{_deviceModel.Sn} 版本为空，无法判断升级是否成功");
                return false;
            }

            NLogHelper.LogInfo(LogModuleType.Device, $"{_deviceModel.Sn} 新上线设备版本：{version.SystemVersion} {version.TerminalMainVersion} 升级时设备版本：{_systemVersion} {_mainVersion} 升级目标版本：{versionStr}");
            //上线的设备，本地重复登录
            if (isSystemPackage)
            {
                //因为好老设备的v后是小写的，为了方便升级判断，这里捞出纯数字判断System升级是否成功 
                var tempSystemVersionArr = version.SystemVersion.Split(new[] { 'V', 'v' });
                // The device version is split on 'V' or 'v', but the target only on 'V'. Both must
                // give exactly two parts with equal tails: "v1.2.3" against "V1.2.3" gives "1.2.3"
                // on both sides, so it returns true.
                var tempVersionArr = versionStr.Split("V");
                return tempSystemVersionArr.Length == 2 && tempVersionArr.Length == 2 && tempSystemVersionArr[1] == tempVersionArr[1];
            }

            // For non-system packages this passes if the main version equals the target or simply
            // differs from _mainVersion, the value recorded when the upgrade started.
            return version.TerminalMainVersion == versionStr || version.TerminalMainVersion != _mainVersion;
        }
    }
}
