/*
 * Runs a device package upgrade from start to finish and reports it through an UpgradeCallback as
 * UpgradeState values plus a progress number on a 0 to 1000 scale. A local upgrade goes Upgrade,
 * CheckUploadFileIsExist, UploadFile, then the subclass's SendUpgradeCommand and
 * GetUpgradeProgress. An online upgrade either lets the device fetch the package over OTA or
 * downloads it on this host through DownloadUpgradeFileHelper and then re-enters Upgrade. OTA
 * state is polled in PollOtaUpgradeStateAsync and mapped to states and progress by the two
 * CheckOtaUpgradeState overloads. All phase progress passes through UploadProgress, which keeps
 * the instance-wide _progress high-water mark. CheckVersion and CheckProduct decide whether a
 * package may be applied at all.
 */
using Brireria.Base.Log;
using Brireria.Base.Utils.Helper;
using Brireria.Bll.Model.Upgrade;
using Brireria.Bll.Software.Upgrade;
using brireria.Core.Device;
using Brireria.Core.Device.Control.Upgrade.Local;
using Brireria.Core.Device.Control.Upgrade.Online;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using Brireria.Core.Device.Model.Upgrade;
using Polly;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Brireria.Bll.Device.Maintenance
{
    /// <summary>
    /// Subclasses supply OnUpgrade, the four-argument SendUpgradeCommand and GetUpgradeProgress;
    /// the shared flow here handles file presence, transfer, OTA polling and progress scaling. One
    /// instance holds its progress in _progress and its download handler in _downloadCallback, so
    /// two upgrades run on the same instance would share that state.
    /// </summary>
    public abstract class AbsUpgradeExecuter
    {
        //需要进行升级平台校验的平台
        protected static readonly List<string> _needToVerifyPlatforms = new()
        {
            "T1-4G", "T2-4G", "TC300", "DS-D43T01", "DS-D43T01-N", "T1", "T2", "T3", "T4", "T6", "T8"
        };
        /// <summary>
        /// Threshold for OS versions: CheckOsIsPkgOverN compares it with the six-digit integer cut
        /// from an OS version string, so a digit run 020301 parses to 20301, which is above it.
        /// </summary>
        protected const int OS_TRANSITIONAL_VERSION = 20300;
        /// <summary>
        /// App threshold; CheckAppIsPkgOverN compares only its first two dot-separated parts, so
        /// the parts after the second dot have no effect.
        /// </summary>
        protected const string APP_TRANSITIONAL_VERSION = "2.3.0.0601";
        /// <summary>
        /// Default marker that CheckOsIsPkgOverN strips from an OS version string before reading
        /// the next six characters as digits.
        /// </summary>
        protected const string VERSION_PREFIX = "TAURUSV";
        /// <summary>
        /// Appended to the product name to form the alternative marker when a version string lacks
        /// VERSION_PREFIX but contains the product name.
        /// </summary>
        protected const string VERSION_SUFFIX = "V";
        /// <summary>
        /// Passed to String.Split as a literal string, not a pattern.
        /// </summary>
        protected const string APP_VERSION_SEPARATION = ".";
        //系统相关时间
        protected const int SYSTEM_TIME = 300;
        protected const int SCREEN_TIME = 60;
        protected const int UPGRADE_TIMEOUT = 1200;
        //升级文件相关
        protected const string UPGRADE_DEFAULT_FILENAME = "UPDATE.nuzip";
        //获取ota升级状态轮询 间隔/超时/重试参数
        protected const int OTA_POLL_INTERVAL_MS = 500;
        /// <summary>
        /// Wait before a slow retry in PollOtaUpgradeStateAsync; cancellations and codes -1004 and
        /// -998 use a zero wait instead.
        /// </summary>
        protected const int OTA_POLL_RETRY_DELAY_SECONDS = 5;
        //OTA升级阶段 升级中
        protected const int OTA_STAGE_UPGRADING = 2;
        //OTA升级 进度>=此值且设备不可达 视为升级重启中
        protected const int OTA_REBOOT_INFER_PROGRESS_THRESHOLD = 50;
        //retry policy 配置默认参数
        protected const int RETRY_COUNT = 2;   
        /// <summary>
        /// Source of the serial number used in logs and of ProductName, Version and SFConfig, which
        /// pick the upgrade path; each method that needs repositories builds a fresh
        /// DeviceControlRepositories from it.
        /// </summary>
        protected readonly DeviceModel _deviceModel;
        /// <summary>
        /// Supplies the package MD5 for local upgrades only; the concrete SendUpgradeCommand awaits
        /// it and fails the upgrade when it is null or its result is blank.
        /// </summary>
        protected readonly Task<string> _getMd5Task;
        //获取ota状态接口  code=1021 正在升级中
        private const int OTA_SEND_UPGRADING_CODE = 1021;

        //进度相关
        private const long DEVICE_TOTAL_PROGRESS = 100;//OTA过程中设备下载进度
        /// <summary>
        /// Scale for all reported progress, 1000 meaning complete. Phases split it by the shares
        /// below: local transfer 0 to 500 then upgrading 500 to 1000; host download 0 to 500,
        /// transfer 500 to 700, then OTA upgrading 700 to 1000; device OTA download 0 to 700 then
        /// upgrading 700 to 1000.
        /// </summary>
        protected const long TOTAL_PROGRESS = 1000;//进度总值
        /// <summary>
        /// Smallest rise UploadProgress will report, and also the value sent with the first
        /// DownLoading state.
        /// </summary>
        private const long PROGRESS_CHANAGE = 1;//变化量
        /// <summary>
        /// Local shares: transfer fills the first half and device upgrading the second, so
        /// AnalysisUpgrading reaches exactly 1000 at full device progress.
        /// </summary>
        private const double LOCAL_UPGRADING_PROGRESS = 0.5;   //本地升级进度
        private const double LOCAL_TRANSFER_PROGRESS = 0.5;//本地传输文件进度
        /// <summary>
        /// OTA shares: device download covers 0 to 700 and upgrading adds 0 to 300 on top of 700,
        /// summing to the full 1000.
        /// </summary>
        private const double OTA_UPGRADING_PROGRESS = 0.3;//OTA升级进度
        private const double OTA_DOWNLOADING_PROGRESS = 0.7;//OTA升级下载文件进度
        /// <summary>
        /// Host download covers 0 to 500; the 0.2 transfer share is added to a fixed half of
        /// TOTAL_PROGRESS in AnalysisOnlineTransferring, giving 500 to 700.
        /// </summary>
        private const double ONLINE_DOWNLOADING_PROGRESS = 0.5;//在线升级下载文件进度
        private const double ONLINE_TRANSFER_PROGRESS = 0.2;//在线升级传输文件进度

        //版本信息
        protected readonly string _mainVersion = string.Empty;
        /// <summary>
        /// Both version fields keep their empty defaults when the device model has no Version.
        /// </summary>
        protected readonly string _systemVersion = string.Empty;

        //下载回调
        private DownloadUpgradeFileHelper.DownloadCallback? _downloadCallback;

        /// <summary>
        /// High-water mark of the last reported progress, shared by every phase of this instance;
        /// no method in this class resets it, so a later phase whose value is not at least 1 above
        /// it stays silent.
        /// </summary>
        protected double _progress;

        /// <summary>
        /// 升级
        /// </summary>
        /// <param name="baseUpgradeRequest"></param>
        /// <param name="upgradeCallback"></param>
        public abstract void OnUpgrade(BaseUpgradeRequest baseUpgradeRequest, UpgradeCallback upgradeCallback);

        /// <summary>
        /// Four-argument form reached once a file is confirmed or transferred; a bool does not
        /// convert to UpdateType, so calls passing isOnlineTrigger bind here rather than to the
        /// concrete overload that takes an UpdateType.
        /// </summary>
        protected abstract Task SendUpgradeCommand(IUpgradeRepository upgradeRepository, BaseUpgradeRequest localUpgradeRequest, UpgradeCallback upgradeCallback, bool isOnlineTrigger = false);

        /// <summary>
        /// 获取升级进度
        /// </summary>
        /// <param name="upgradeCallback"></param>
        /// <param name="isSystemPackage"></param>
        /// <param name="version"></param>
        protected abstract void GetUpgradeProgress(UpgradeCallback upgradeCallback, bool isSystemPackage, string version, bool isOnlineTrigger = false, bool isLocalUpgrade = true);

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="deviceModel"></param>
        /// <param name="getMd5Task"></param>
        protected AbsUpgradeExecuter(DeviceModel deviceModel, Task<string>? getMd5Task = null)
        {
            _deviceModel = deviceModel;
            // The null-forgiving operator only silences the compiler warning; the field still
            // holds null when no task is passed.
            _getMd5Task = getMd5Task!;

            if (deviceModel.Version != null)
            {
                _mainVersion = deviceModel.Version.TerminalMainVersion;
                _systemVersion = deviceModel.Version.SystemVersion;
            }
        }

        /// <summary>
        /// 获取升级包信息
        /// </summary>
        /// <returns></returns>
        public void GetUpgradePackafeInfo(string node, Action<ResultData<GetUpgradePackageResult>> getUpgradePackageResultAction)
        {
            // Builds the repositories for this device on each call; a device with no OTA
            // repository gets Error(-1) back synchronously instead of a query.
            var upgradeReponsitoryComponents = new DeviceControlRepositories(_deviceModel);
            var otaUpgradeRsponsitory = upgradeReponsitoryComponents.OtaUpgradeRespository;
            if (otaUpgradeRsponsitory == null)
            {
                getUpgradePackageResultAction.Invoke(ResultData<GetUpgradePackageResult>.Error(-1));
                return;
            }

            otaUpgradeRsponsitory.GetOnlineUpgradePackage(node, getUpgradePackageResultAction);
        }


        /// <summary>
        /// Entry for a local upgrade and re-entry after a host download, with isOnlineTrigger true.
        /// A missing request or upgrade repository ends with UnknownFailed. When the device can
        /// report offline progress, its current OTA state is asked first, so an upgrade already
        /// running on it is followed instead of sending the package again; otherwise the package
        /// goes straight to the file existence check.
        /// </summary>
        protected void Upgrade(BaseUpgradeRequest? baseUpgradeRequest, UpgradeCallback upgradeCallback, bool isOnlineTrigger = false, bool isDegrade = false)
        {
            var localUpgradeRequest = baseUpgradeRequest;
            if (localUpgradeRequest == null)
            {
                NLogHelper.LogInfo(LogModuleType.EquipmentManager, $"{_deviceModel.Sn} LocalUpgradeRequest is not");
                upgradeCallback.Invoke(UpgradeState.UnknownFailed);
                return;
            }

            var deviceControlRepositories = new DeviceControlRepositories(_deviceModel);
            if (deviceControlRepositories.UpgradeRepository == null)
            {
                NLogHelper.LogInfo(LogModuleType.EquipmentManager, $"{_deviceModel.Sn} deviceControlRepositories.UpgradeRepository == null");
                upgradeCallback.Invoke(UpgradeState.UnknownFailed);
                return;
            }

            //固定文件名logo或logoterminal将由网关自动修改为对应名字  其他设备需要强制修改文件名
            if (deviceControlRepositories.UpgradeRepository is not GatewayUpgradeRepository)
            {
                // Non-gateway devices get the package under UPDATE.nuzip; the request's file name
                // is overwritten in place, so the existence check, delete, upload and upgrade
                // command below all use this name.
                localUpgradeRequest.UpgradeFileName = UPGRADE_DEFAULT_FILENAME;
            }

            //获取升级进度显示text文案  目前仅支持OTA升级模式获取升级进度
            if (_deviceModel.SFConfig != null && _deviceModel.SFConfig.ConfigInfo.UpgProgressForOffline)
            {
                // The state check gets a no-op callback, so a failed query or an unusual stage is
                // not shown to the user; only its boolean chooses between following the running
                // upgrade and starting a transfer.
                if (deviceControlRepositories.OtaUpgradeRespository is IOtaUpgradeRespository otaUpgradeRespository)
                {
                    var isSystemPackage = localUpgradeRequest.IsSystemPackage;
                    var version = localUpgradeRequest.Version;
                    otaUpgradeRespository.GetUpgradeState(res =>
                    {
                        // isOk is true only for a successful reply with Status 0 or 1021 and stage
                        // 1, 2 or 5; stages 3 and 4, any other stage and failed queries all lead
                        // to the upload path.
                        var (isOk, updateType) = CheckOtaUpgradeState(res, (_, _) => { }, true, isOnlineTrigger);
                        if (isOk)
                        {
                            CheckIsGetOTAUpgradeState(upgradeCallback, isSystemPackage, version, updateType, isOnlineTrigger, isDegrade);
                        }
                        else
                        {
                            CheckUploadFileIsExist(deviceControlRepositories.UpgradeRepository!, localUpgradeRequest, upgradeCallback, isOnlineTrigger);
                        }
                    });
                    // Returns at once; the rest of the flow continues inside the state callback.
                    return;
                }
            }
            CheckUploadFileIsExist(deviceControlRepositories.UpgradeRepository, localUpgradeRequest, upgradeCallback, isOnlineTrigger);
        }

        /// <summary>
        /// Follows an upgrade already running on the device only when its reported update type
        /// matches the requested direction, a missing type matching both. The is-pattern binds
        /// tighter than &amp;&amp;, so each half reads as direction flag and type in {null,
        /// expected}. Example: isDegrade false with type DEMOTE gives FailUpgrading.
        /// </summary>
        private void CheckIsGetOTAUpgradeState(UpgradeCallback upgradeCallback, bool isSystemPackage, string version, UpdateType? updateType, bool isOnlineTrigger ,bool isDegrade)
        {
            //升级时设备为升级类型、降级时设备为降级类型 才可继续获取进度
            if (!isDegrade && updateType is null or UpdateType.UPDATE ||
                isDegrade && updateType is null or UpdateType.DEMOTE
                )
            {
                GetUpgradeProgress(upgradeCallback, isSystemPackage, version, isOnlineTrigger);
            }
            else
            {
                upgradeCallback.Invoke(UpgradeState.FailUpgrading);
            }
        }

        /// <summary>
        /// 尝试获取升级包文件大小；若获取失败则返回 null，由传输层按文件存在性判断
        /// </summary>
        protected static long? TryGetLocalUpgradePackageFileSize(BaseUpgradeRequest request)
        {
            // Null comes back for a null request, a blank path, an absent file or any IO error;
            // the catch logs and returns null, so an unreadable file does not stop the flow here.
            if (request == null || string.IsNullOrWhiteSpace(request.LocalPath)) return null;
            try { return File.Exists(request.LocalPath) ? new FileInfo(request.LocalPath).Length : null; }
            catch (Exception ex) { NLogHelper.LogInfo(LogModuleType.EquipmentManager, $"TryGetLocalUpgradePackageFileSize 读取失败 Path:{request.LocalPath} {ex.Message}"); return null; }
        }

        /// <summary>
        /// Asks the device whether a file with this name, MD5 and size is already there. Present:
        /// skip the transfer and send the command. Reported absent: delete any same-named file,
        /// then upload even if the delete failed. Query failed: upload directly without deleting.
        /// </summary>
        private void CheckUploadFileIsExist(IUpgradeRepository upgradeRepository, BaseUpgradeRequest localUpgradeRequest, UpgradeCallback upgradeCallback, bool isOnlineTrigger)
        {
            var packageFileSize = TryGetLocalUpgradePackageFileSize(localUpgradeRequest);
            upgradeRepository.FileIsExist(localUpgradeRequest.UpgradeFileName, localUpgradeRequest.MD5, packageFileSize, async res =>
            {
                NLogHelper.LogInfo(LogModuleType.EquipmentManager, $"{_deviceModel.Sn} FileIsExist {res.Code} {res.Data}");
                if (res.IsSuccess)
                {
                    if (res.Data)
                    {
                        await SendUpgradeCommand(upgradeRepository, localUpgradeRequest, upgradeCallback, isOnlineTrigger);
                    }
                    else
                    {
                        upgradeRepository.DeleteFile(localUpgradeRequest.UpgradeFileName, packageFileSize, res =>
                        {
                            if (!res.IsSuccess)
                            {
                                NLogHelper.LogInfo(LogModuleType.EquipmentManager, $"{_deviceModel.Sn} 删除文件失败: {res.Code};{res.OriginalData}");
                            }
                            UploadFile(upgradeRepository, localUpgradeRequest, upgradeCallback, isOnlineTrigger);
                        });
                    }
                }
                else
                {
                    UploadFile(upgradeRepository, localUpgradeRequest, upgradeCallback, isOnlineTrigger);
                }
            });
        }

        /// <summary>
        /// 在线升级开始
        /// </summary>
        /// <param name="baseUpgradeRequest"></param>
        /// <param name="upgradeCallback"></param>
        public void OnlineUpgrade(BaseUpgradeRequest? baseUpgradeRequest, UpgradeCallback upgradeCallback)
        {
            // Only OnlineUpgradeRequest instances continue; null or any other request type fails
            // with UnknownFailed.
            if (baseUpgradeRequest is not OnlineUpgradeRequest onlineUpgradeRequest)
            {
                NLogHelper.LogInfo(LogModuleType.EquipmentManager, $"{_deviceModel.Sn} OnlineUpgradeRequest is not");
                upgradeCallback.Invoke(UpgradeState.UnknownFailed);
                return;
            }
            // The capability set is required because UpgradeForOta below chooses the path.
            if (_deviceModel.SFConfig == null)
            {
                NLogHelper.LogInfo(LogModuleType.EquipmentManager, $"{_deviceModel.Sn} 能力集为空");
                upgradeCallback.Invoke(UpgradeState.UnknownFailed);
                return;
            }

            // With UpgradeForOta the device is asked to fetch the package itself, which may still
            // fall back to a host download; without it the package is downloaded on this host and
            // then sent like a local one.
            if (_deviceModel.SFConfig.ConfigInfo.UpgradeForOta)
            {
                NLogHelper.LogInfo(LogModuleType.EquipmentManager, $"{_deviceModel.Sn} 支持OTA升级;走OTA升级流程");
                OtaUpgrade(onlineUpgradeRequest, upgradeCallback);
            }
            else
            {
                NLogHelper.LogInfo(LogModuleType.EquipmentManager, $"{_deviceModel.Sn} 不支持OTA升级;走离线升级流程");
                DownloadFile(onlineUpgradeRequest, upgradeCallback);
            }
        }

        /// <summary>
        /// The command is sent only after TransferCompleted has been reported; a failed transfer
        /// reports TransferFailed and stops.
        /// </summary>
        protected void UploadFile(IUpgradeRepository upgradeRepository, BaseUpgradeRequest localUpgradeRequest, UpgradeCallback upgradeCallback, bool isOnlineTrigger = false)
        {
            var packageFileSize = TryGetLocalUpgradePackageFileSize(localUpgradeRequest);
            upgradeRepository.UploadFile(localUpgradeRequest.UpgradeFileName, localUpgradeRequest.LocalPath, packageFileSize, async res =>
            {
                NLogHelper.LogInfo(LogModuleType.EquipmentManager, $"{_deviceModel.Sn} 升级文件【{localUpgradeRequest.LocalPath}】传输至【{localUpgradeRequest.UpgradeFileName}】完成 {res.Code} {res.OriginalData}");
                if (res.IsSuccess)
                {
                    upgradeCallback.Invoke(UpgradeState.TransferCompleted);
                    await SendUpgradeCommand(upgradeRepository, localUpgradeRequest, upgradeCallback, isOnlineTrigger);
                }
                else
                {
                    upgradeCallback.Invoke(UpgradeState.TransferFailed);
                }
            }, (nowSize, totalSize) =>
            {
                // The ratio uses the request's Size as the total, not the totalSize the repository
                // passes. Example with Size 200 and nowSize 50: a local upgrade gives 0.25 × 0.5 ×
                // 1000 = 125, an online one 500 + 0.25 × 200 = 550.
                var transferringResult = new TransferringResult(localUpgradeRequest.Size, nowSize);
                if (isOnlineTrigger)
                {
                    AnalysisOnlineTransferring(upgradeCallback, transferringResult, UpgradeState.Transferring);
                }
                else
                {
                    AnalysisLocalTransferring(upgradeCallback, transferringResult, UpgradeState.Transferring);
                }
            });
        }

        /// <summary>
        /// 发送升级命令
        /// </summary>
        protected async Task SendUpgradeCommand(IUpgradeRepository upgradeRepository, BaseUpgradeRequest localUpgradeRequest, UpgradeCallback upgradeCallback, UpdateType updateType, bool isOnlineTrigger = false)
        {
            // Only local uploads need the MD5 from _getMd5Task; online requests keep the MD5 they
            // arrived with.
            if (!isOnlineTrigger)
            {
                string md5 = string.Empty;
                if (_getMd5Task != null)
                {
                    md5 = await _getMd5Task;
                }
                // A blank MD5 ends the upgrade with UpgradeFailed before any command reaches the
                // device.
                if (string.IsNullOrWhiteSpace(md5))
                {
                    NLogHelper.LogInfo(LogModuleType.EquipmentManager, $"{_deviceModel.Sn} 升级包MD5为空 {localUpgradeRequest.LocalPath}");
                    upgradeCallback.Invoke(UpgradeState.UpgradeFailed);
                    return;
                }
                // The awaited MD5 overwrites the request's MD5, and it is this value that goes
                // into UpgradeTask and the log line.
                localUpgradeRequest.MD5 = md5;
            }
            NLogHelper.LogInfo(LogModuleType.EquipmentManager, $"{_deviceModel.Sn} 发送【{updateType}】命令 升级包MD5【{localUpgradeRequest.MD5}】文件大小【{localUpgradeRequest.Size}】升级版本【{localUpgradeRequest.Version}】升级包路径【{localUpgradeRequest.UpgradeFileName}】isOnlineUpgrade【{isOnlineTrigger}】");
            var upgradeParameter = new UpgradeParameter();
            // A null UpgradeFileName is passed as an empty string.
            var upgradeTask = new UpgradeTask(localUpgradeRequest.Version, localUpgradeRequest.Size, localUpgradeRequest.MD5, localUpgradeRequest.UpgradeFileName ?? "")
            {
                UpdataType = updateType,
                IsOnlineUpgrade = isOnlineTrigger
            };
            // The local file size is read again here, so it reflects the file at the moment the
            // command is sent.
            upgradeRepository.SendUpgrade(upgradeParameter, upgradeTask, TryGetLocalUpgradePackageFileSize(localUpgradeRequest), res =>
            {
                NLogHelper.LogInfo(LogModuleType.EquipmentManager, $"{_deviceModel.Sn} SendUpgradeCommand result {res.Code} {res.OriginalMessage} {res.OriginalData}");
                // Codes 4 and -1004 are handled like success and start progress polling; -1004 is
                // the code the OTA poll treats as a failed request. This path always passes
                // isLocalUpgrade true.
                if (res.IsSuccess || res.Code == 4 || res.Code == -1004)
                {
                    GetUpgradeProgress(upgradeCallback, localUpgradeRequest.IsSystemPackage, localUpgradeRequest.Version, isOnlineTrigger, true);
                }
                else
                {
                    // Any other code is reported as SendUpgradeCommandFailed together with the
                    // code and the raw reply data.
                    upgradeCallback.Invoke(UpgradeState.SendUpgradeCommandFailed, new UpgradeFailedResult(res.Code == 10001 ? 10001 : res.Code, res.OriginalData));
                }
            });
        }

        /// <summary>
        /// Asks the device which package it can fetch and lets it download that package itself only
        /// when UpgradePackageComparer finds it the same as the requested one. A failed check, a
        /// null reply, an empty URL or a different package all fall back to DownloadFile on this
        /// host.
        /// </summary>
        private void OtaUpgrade(OnlineUpgradeRequest onlineUpgradeRequest, UpgradeCallback upgradeCallback)
        {
            var upgradeRepositoryComponents = new DeviceControlRepositories(_deviceModel);
            // The as-cast turns a repository of another type into null, which is treated like a
            // missing one.
            var otaUpgradeRsponsitory = upgradeRepositoryComponents.OtaUpgradeRespository as IOtaUpgradeRespository;
            if (otaUpgradeRsponsitory == null)
            {
                NLogHelper.LogInfo(LogModuleType.EquipmentManager, $"{_deviceModel.Sn} OtaUpgradeRespository 为空");
                upgradeCallback.Invoke(UpgradeState.UnknownFailed);
                return;
            }

            otaUpgradeRsponsitory.DetectVersion(res =>
            {
                if (res.IsSuccess)
                {
                    if (res.Data != null && !string.IsNullOrWhiteSpace(res.Data.Url))
                    {
                        if (UpgradePackageComparer.IsSame(onlineUpgradeRequest, res.Data, onlineUpgradeRequest.IsSystemPackage))
                        {
                            NLogHelper.LogInfo(LogModuleType.EquipmentManager, $"{_deviceModel.Sn} OTA 双端包一致 version={onlineUpgradeRequest.Version}，走设备 OTA 下载");
                            SendOtaUpgradeCommand(res.Data.Url, onlineUpgradeRequest.IsSystemPackage, upgradeCallback, otaUpgradeRsponsitory, onlineUpgradeRequest.Version);
                        }
                        else
                        {
                            NLogHelper.LogInfo(LogModuleType.EquipmentManager,
                                $"{_deviceModel.Sn} OTA 双端包不一致 " +
                                $"上位机版本={onlineUpgradeRequest.Version} 上位机url={onlineUpgradeRequest.Url} " +
                                $"设备版本={res.Data.Version} 设备url={res.Data.Url}，fallback 上位机下载");
                            //OTA下载的url无法下载用户定制升级包
                            DownloadFile(onlineUpgradeRequest, upgradeCallback);
                        }
                    }
                    else
                    {
                        NLogHelper.LogInfo(LogModuleType.EquipmentManager, $"{_deviceModel.Sn} OTA 设备 DetectVersion 无有效包 code={res.Code}，fallback 上位机下载");
                        //OTA下载的url无法下载用户定制升级包
                        DownloadFile(onlineUpgradeRequest, upgradeCallback);
                    }
                }
                else
                {
                    NLogHelper.LogInfo(LogModuleType.EquipmentManager, $"{_deviceModel.Sn} OTA 设备 DetectVersion 无有效包 code={res.Code}，fallback 上位机下载");
                    //OTA下载的url无法下载用户定制升级包
                    DownloadFile(onlineUpgradeRequest, upgradeCallback);
                }
            });
        }

        /// <summary>
        /// Success with no data, code 0 or code 1021 all count as the OTA having started; progress
        /// is then followed with isOnlineTrigger true and isLocalUpgrade false. A failed call or
        /// any other code reports SendOtaUpgradeCommandFailed with the outer result's code.
        /// </summary>
        private void SendOtaUpgradeCommand(string pageUrl, bool isSystemPackage, UpgradeCallback upgradeCallback, IOtaUpgradeRespository otaUpgradeRespository, string version)
        {
            otaUpgradeRespository.SendOtaUpgrade(pageUrl, res =>
            {
                if (res.IsSuccess)
                {
                    if (res.Data == null || res.Data.Code == 0|| res.Data.Code == OTA_SEND_UPGRADING_CODE)
                    {
                        NLogHelper.LogInfo(LogModuleType.EquipmentManager, $"{_deviceModel.Sn} 发送OTA升级命令成功返回");
                        GetUpgradeProgress(upgradeCallback, isSystemPackage, version, true,false);
                        return;
                    }
                }
                NLogHelper.LogInfo(LogModuleType.EquipmentManager, $"{_deviceModel.Sn} 发送OTA升级命令失败返回");
                upgradeCallback.Invoke(UpgradeState.SendOtaUpgradeCommandFailed, new UpgradeFailedResult(res.Code, res.OriginalData));
            });
        }

        /// <summary>
        /// Starts polling without awaiting it; the discarded task does not fault, because
        /// PollOtaUpgradeStateAsync catches and logs any exception.
        /// </summary>
        protected void StartOtaUpgradeStatePolling(IOtaUpgradeRespository otaUpgradeRespository, UpgradeCallback upgradeCallback, bool isSystemPackage, string version, bool isLocalUpgrade, bool isOnlineTrigger, Action<UpgradeCallback> onRestarting)
        {
            _ = this.PollOtaUpgradeStateAsync(otaUpgradeRespository, upgradeCallback, isSystemPackage, version, isLocalUpgrade, isOnlineTrigger, onRestarting);
        }

        /// <summary>
        /// Queries OTA state every 500 ms until a state check ends the loop or a query still fails
        /// after retries. Stage and progress of the last Status 0 reply are remembered, so a final
        /// -1004 after stage 2 at progress 50 or more is handed to onRestarting instead of being
        /// reported as failure. Example: last reply stage 2 at 80, then three -1004 replies in one
        /// round, and onRestarting runs.
        /// </summary>
        protected async Task PollOtaUpgradeStateAsync(IOtaUpgradeRespository otaUpgradeRespository, UpgradeCallback upgradeCallback, bool isSystemPackage, string version, bool isLocalUpgrade, bool isOnlineTrigger, Action<UpgradeCallback> onRestarting)
        {
            try
            {
                int? lastStage = null;
                int lastProgress = 0;
                while (true)
                {
                    // Reset each round; the onRetry handler writes it and the sleep-duration
                    // lambda reads it, so a wait comes from the value set by the most recent
                    // onRetry call.
                    var nextRetryDelay = TimeSpan.Zero;
                    // Non-success results and exceptions are retried RETRY_COUNT times, so a round
                    // makes up to three queries. A final non-success result is returned; an
                    // exception on the last attempt propagates to the catch below, which logs it
                    // and ends polling without invoking upgradeCallback.
                    var res = await Policy
                        .Handle<Exception>()
                        .OrResult<ResultData<OtaUpgradeState>>(r => !r.IsSuccess)
                        .WaitAndRetryAsync(RETRY_COUNT,
                            _ => nextRetryDelay,
                            (outcome, delay, retryCount, _) =>
                            {
                                // Cancellation and codes -1004 and -998 retry with no wait; other
                                // failures wait OTA_POLL_RETRY_DELAY_SECONDS.
                                bool isFastRetry = outcome.Exception is TaskCanceledException ||
                                    outcome.Result?.Code == -1004 || outcome.Result?.Code == -998;
                                nextRetryDelay = isFastRetry ? TimeSpan.Zero : TimeSpan.FromSeconds(OTA_POLL_RETRY_DELAY_SECONDS);
                                var resLog = outcome.Result != null ? $"Result:{outcome.Result.Message}" : $"Exception:{outcome.Exception?.Message}";
                                NLogHelper.LogInfo(LogModuleType.EquipmentManager, $"RetryGetUpgradeState Retry {retryCount} after {delay.TotalSeconds}s. {resLog}");
                            })
                        .ExecuteAsync(async () =>
                        {
                            // Each attempt enqueues a check with the UpgradeProgressCheck
                            // singleton and awaits the TaskCompletionSource its callback
                            // completes, turning the callback into an awaitable result.
                            var tcs = new TaskCompletionSource<ResultData<OtaUpgradeState>>();
                            UpgradeProgressCheck.Instance.AddUpgradeProgressCheckTask(otaUpgradeRespository, r => tcs.SetResult(r));
                            return await tcs.Task.ConfigureAwait(false);
                        })
                        .ConfigureAwait(false);

                    if (!res.IsSuccess)
                    {
                        // 收尾判断: -1004请求失败 + 最后一次收到的阶段为2(升级中) + 最后进度>=阈值
                        // 才把"设备连接中断"误判为"升级正常重启中";其他错误保持原"获取升级状态失败"结论
                        if (res.Code == -1004
                            && lastStage == OTA_STAGE_UPGRADING
                            && lastProgress >= OTA_REBOOT_INFER_PROGRESS_THRESHOLD)
                        {
                            onRestarting.Invoke(upgradeCallback);
                        }
                        else
                        {
                            // Any other final failure goes through CheckOtaUpgradeState, which
                            // reports GetOTAUpgradeStateFailed because the result is not a
                            // success.
                            CheckOtaUpgradeState(res, upgradeCallback, isLocalUpgrade, isOnlineTrigger);
                        }
                        break;
                    }
                    var otaUpgradeState = res.Data;
                    // Only Status 0 replies update the remembered stage and progress; a 1021 reply
                    // keeps the previous values.
                    if (otaUpgradeState != null && otaUpgradeState.Status == 0)
                    {
                        lastStage = otaUpgradeState.Stage;
                        lastProgress = otaUpgradeState.Progress;
                    }
                    // Restarting is diverted to onRestarting; all other states pass through to
                    // upgradeCallback. A false result, given for stages 3 and 4, unknown stages or
                    // a bad status, ends the loop, so onRestarting runs at most once per poll.
                    if (!CheckOtaUpgradeState(res, (upgradeState, state) =>
                    {
                        if (upgradeState == UpgradeState.Restarting)
                        {
                            // 状态机发现重启状态 放出轮询交由外部 onRestarting 处理
                            onRestarting.Invoke(upgradeCallback);
                            return;
                        }
                        upgradeCallback.Invoke(upgradeState, state);
                    }, isLocalUpgrade, isOnlineTrigger).Item1)
                    {
                        break;
                    }
                    await Task.Delay(OTA_POLL_INTERVAL_MS).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                NLogHelper.LogError(LogModuleType.EquipmentManager, $"PollOtaUpgradeStateAsync 异常: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Validates a raw state reply and returns whether polling should continue plus the parsed
        /// update type. A failed query or null data reports GetOTAUpgradeStateFailed and returns
        /// (false, null); a Status other than 0 or 1021 reports the same state carrying that
        /// status.
        /// </summary>
        protected (bool, UpdateType?) CheckOtaUpgradeState(ResultData<OtaUpgradeState> res, UpgradeCallback upgradeCallback, bool isLocalUpgrade = false, bool isOnlineTrigger = false)
        {
            if (res.IsSuccess && res.Data != null)
            {
                var otaUpgradeState = res.Data;
                if (otaUpgradeState.Status is not 0 and not OTA_SEND_UPGRADING_CODE)
                {
                    upgradeCallback.Invoke(UpgradeState.GetOTAUpgradeStateFailed, new UpgradeFailedResult(otaUpgradeState.Status));
                    NLogHelper.LogInfo(LogModuleType.EquipmentManager, $"{_deviceModel.Sn} 获取OTA升级状态接口返回升级失败 Status:{otaUpgradeState.Status}");
                    return (false, default);
                }
                // Stage handling and progress reports happen here before the update type is
                // parsed. Enum.TryParse accepts a member name or a numeric string; a null or
                // unparsable value leaves the type null.
                var retur = CheckOtaUpgradeState(otaUpgradeState, upgradeCallback, isLocalUpgrade, isOnlineTrigger);
                //升级类型：0表示升级，2表示降级的情况下需要客户端设置状态车机号降级
                if (otaUpgradeState.UpdateType != null && Enum.TryParse(otaUpgradeState.UpdateType, out UpdateType ut))
                {
                    return (retur, ut);
                }

                return (retur, default);
            }

            NLogHelper.LogInfo(LogModuleType.EquipmentManager, $"{_deviceModel.Sn} 获取OTA升级状态失败 code:{res.Code};{res.OriginalData}");
            upgradeCallback.Invoke(UpgradeState.GetOTAUpgradeStateFailed);
            return (default, default);
        }


        /// <summary>
        /// Maps a reply's Stage to progress and states: 1 is device download, 2 and 5 are
        /// upgrading, 3 and 4 mean the device is restarting, and any other stage reports
        /// GetOTAUpgradeStateFailed. Returns true only for stages 1, 2 and 5, which is what keeps
        /// the poll loop running.
        /// </summary>
        private bool CheckOtaUpgradeState(OtaUpgradeState otaUpgradeState, UpgradeCallback upgradeCallback, bool isLocalUpgrade = false, bool isOnlineTrigger = false)
        {
            var isTrue = true;
            if (otaUpgradeState.Status is 0 or OTA_SEND_UPGRADING_CODE)
            {
                switch (otaUpgradeState.Stage)
                {
                    case 1:
                        if (isOnlineTrigger)
                        {
                            // Only an online-triggered OTA shows device download as its own phase
                            // of 0 to 700; otherwise stage 1 is mapped like the upgrading stages.
                            // Example: Progress 40 gives 40 / 100 × 0.7 × 1000 = 280.
                            AnalysisDeviceDownloading(upgradeCallback, new TransferringResult(DEVICE_TOTAL_PROGRESS, otaUpgradeState.Progress), UpgradeState.DeviceDownloading);
                        }
                        else
                        {
                            CheckOtaUpgradingProcess(upgradeCallback, new TransferringResult(DEVICE_TOTAL_PROGRESS, otaUpgradeState.Progress), isLocalUpgrade, isOnlineTrigger);
                        }
                        break;
                    case 2:  //OTA规格v1.2版本差异： 新增 升级中/处理中 文案:设备OTA升级中、客户端显示升级中的进度条
                    case 5:  //设备处理中，前端直接跳转到OTA升级中
                        CheckOtaUpgradingProcess(upgradeCallback, new TransferringResult(DEVICE_TOTAL_PROGRESS, otaUpgradeState.Progress), isLocalUpgrade, isOnlineTrigger);
                        break;
                    case 3:
                    case 4:
                        NLogHelper.LogInfo(LogModuleType.EquipmentManager, $"{_deviceModel.Sn} 获取OTA升级状态接口返回状态[设备重启]");
                        // Passing 100 of 100 pushes the bar to 1000 before Restarting is raised;
                        // for a local upgrade that is 500 + 1 × 0.5 × 1000 = 1000.
                        CheckOtaUpgradingProcess(upgradeCallback, new TransferringResult(DEVICE_TOTAL_PROGRESS, DEVICE_TOTAL_PROGRESS), isLocalUpgrade, isOnlineTrigger);
                        upgradeCallback.Invoke(UpgradeState.Restarting);
                        isTrue = false;
                        break;
                    default:
                        NLogHelper.LogInfo(LogModuleType.EquipmentManager, $"{_deviceModel.Sn} 获取OTA升级状态接口返回初始状态，继续获取升级状态 stage:{otaUpgradeState.Stage}");
                        upgradeCallback.Invoke(UpgradeState.GetOTAUpgradeStateFailed);
                        isTrue = false;
                        break;
                }
            }
            else
            {
                upgradeCallback.Invoke(UpgradeState.GetOTAUpgradeStateFailed);
                NLogHelper.LogInfo(LogModuleType.EquipmentManager, $"{_deviceModel.Sn} 获取OTA升级状态接口返回初始状态，继续获取升级状态 Status:{otaUpgradeState.Status}");
                isTrue = false;
            }

            return isTrue;
        }

        /// <summary>
        /// Local, non-online upgrades map device progress into 500 to 1000; every other combination
        /// uses 700 to 1000. Example with Progress 60: local gives 500 + 0.6 × 500 = 800, otherwise
        /// 700 + 0.6 × 300 = 880.
        /// </summary>
        private void CheckOtaUpgradingProcess(UpgradeCallback upgradeCallback, TransferringResult transferringResult, bool isLocalUpgrade = false, bool isOnlineTrigger = false)
        {
            if (isLocalUpgrade && !isOnlineTrigger)
            {
                AnalysisUpgrading(upgradeCallback, transferringResult, UpgradeState.Upgrading);
                return;
            }
            //改为 在线升级-2的状态（外网）和 在线升级-4的状态（内网）都要提示成OTA升级中
            AnalysisOnlineOtaUpgrading(upgradeCallback, transferringResult, UpgradeState.OtaUpgrading);
        }

        /// <summary>
        /// Downloads the package on this host, then re-enters Upgrade with isOnlineTrigger true so
        /// it is transferred and installed like a local one. The download event carries every
        /// download of the helper, so the handler acts only on this request's LocalPath and
        /// unsubscribes itself on success, failure or an event with neither status nor progress.
        /// </summary>
        private void DownloadFile(OnlineUpgradeRequest onlineUpgradeRequest, UpgradeCallback upgradeCallback)
        {
            // This first report goes straight to the callback with 1, bypassing UploadProgress, so
            // _progress is not raised by it.
            upgradeCallback.Invoke(UpgradeState.DownLoading, new UpgradeProgress(PROGRESS_CHANAGE));
            //下载回调
            _downloadCallback = (loaclPath, downloadType, transferringResult) =>
            {
                //对应下载文件更新下载状态
                if (loaclPath == onlineUpgradeRequest.LocalPath)
                {
                    if (downloadType == DownloadType.Success)
                    {
                        // Upgrade runs through TaskAsyncHelper.RunAsync rather than inline in the
                        // download event handler.
                        TaskAsyncHelper.RunAsync(() =>
                        {
                            Upgrade(onlineUpgradeRequest, upgradeCallback, true);
                        });
                        DownloadUpgradeFileHelper.Instance.OnDownloadComplete -= _downloadCallback;
                    }
                    else if (downloadType == DownloadType.Failed)
                    {
                        NLogHelper.LogInfo(LogModuleType.EquipmentManager, $"{_deviceModel.Sn} 下载失败 url:{onlineUpgradeRequest.Url}");
                        upgradeCallback.Invoke(UpgradeState.DownLoadFailed);
                        DownloadUpgradeFileHelper.Instance.OnDownloadComplete -= _downloadCallback;
                    }
                    else if (transferringResult != null)
                    {
                        // Progress events map the host download to 0 to 500. Example: 30 of 120
                        // bytes gives 0.25 × 500 = 125.
                        AnalysisDownLoading(upgradeCallback, new TransferringResult(transferringResult.TotalSize, transferringResult.TransferSize), UpgradeState.DownLoading);
                    }
                    else
                    {
                        NLogHelper.LogInfo(LogModuleType.EquipmentManager, $"{_deviceModel.Sn} 其他情况 url:{onlineUpgradeRequest.Url}");
                        DownloadUpgradeFileHelper.Instance.OnDownloadComplete -= _downloadCallback;
                    }
                }
            };
            // Subscribing before StartDownload means events raised while the download starts still
            // reach the handler.
            DownloadUpgradeFileHelper.Instance.OnDownloadComplete += _downloadCallback;
            DownloadUpgradeFileHelper.Instance.StartDownload(onlineUpgradeRequest.LocalPath, new DownloadRequest
            {
                Url = onlineUpgradeRequest.Url,
                MD5 = onlineUpgradeRequest.MD5,
                LocalPath = onlineUpgradeRequest.LocalPath
            });

        }

        /// <summary>
        /// Returns false only for a platform in _needToVerifyPlatforms when the package is above
        /// the transitional version but the device is below it or has no Version info; otherwise
        /// true. The list match is exact and case-sensitive on the untrimmed ProductName. Example:
        /// package 20301 on a device at 20200 gives false; a device at exactly 20300 passes.
        /// </summary>
        protected bool CheckVersion(string version, bool isSystem)
        {
            //判断是否需要进行平台校验
            if (!_needToVerifyPlatforms.Contains(_deviceModel.ProductName))
            {
                return true;
            }

            //过渡包校验
            if (isSystem && !CheckOsIsPkgOverN(version, OS_TRANSITIONAL_VERSION, _deviceModel.ProductName, out _))
            {
                return true;
            }
            if (!isSystem && !CheckAppIsPkgOverN(version, APP_TRANSITIONAL_VERSION, out _))
            {
                return true;
            }

            if (_deviceModel.Version != null)
            {
                // isOsEqual and isAppEqual let a device exactly at the threshold pass as well as
                // one above it.
                if ((isSystem && (CheckOsIsPkgOverN(_deviceModel.Version.SystemVersion, OS_TRANSITIONAL_VERSION, _deviceModel.ProductName, out var isOsEqual) || isOsEqual))
                    || (!isSystem && (CheckAppIsPkgOverN(_deviceModel.Version.TerminalMainVersion, APP_TRANSITIONAL_VERSION, out var isAppEqual) || isAppEqual)))
                {
                    return true;
                }
            }
            NLogHelper.LogInfo(LogModuleType.EquipmentManager, $"{_deviceModel.Sn} UpgradeViewModel CheckIsPkgOverN 设备版本 {_deviceModel.Version?.SystemVersion} 升级包版本{version}");

            return false;
        }

        /// <summary>
        /// 检测可行性（是否匹配型号）
        /// </summary>
        /// <param name="supportProducts"></param>
        /// <returns></returns>
        protected bool CheckProduct(List<string> supportProducts)
        {
            // Without an upgrade config only the product match counts. With one, a non-matching
            // product is refused unless custom updates are supported, and device-side feasibility
            // checking makes the result true whatever the match. Example: custom updates
            // supported, feasibility checking not supported, no match gives false.
            var supportedFunctionConfig = _deviceModel.SFConfig;
            // ProductName is trimmed here but the list entries are compared as given with exact
            // string equality.
            var matchProduct = supportProducts.Any(x => x == _deviceModel.ProductName.Trim());
            if (supportedFunctionConfig == null || supportedFunctionConfig.ConfigInfo.UGConfig == null)
            {
                NLogHelper.LogInfo(LogModuleType.EquipmentManager, $"{_deviceModel.Sn} 能力集为空，或者能力集里没有配置升级能力，匹配型号结果：{matchProduct}");
                return matchProduct;
            }

            //客户定制升级
            if (!supportedFunctionConfig.ConfigInfo.UGConfig.IsSupportCustomUpdate && !matchProduct)
            {
                NLogHelper.LogInfo(LogModuleType.EquipmentManager, $"{_deviceModel.Sn} 不支持定制型号升级且匹配型号失败，匹配型号结果：{matchProduct}");
                return false;
            }

            //设备侧检查可行性
            if (!supportedFunctionConfig.ConfigInfo.UGConfig.IsSupportCheckValid)
            {
                NLogHelper.LogInfo(LogModuleType.EquipmentManager, $"{_deviceModel.Sn} 不支持升级可行性校验通过匹配型号校验，匹配型号结果：{matchProduct}");
                return matchProduct;
            }

            return true;
        }

        /// <summary>
        /// 可行性校验
        /// </summary>
        /// <param name="descriptionInfo"></param>
        /// <returns></returns>
        protected async Task<CheckIsCanUpgradeResult> Verification(string descriptionInfo)
        {
            // A device without an upgrade repository gets FeasibilityVerificationError without
            // being asked.
            var result = new DeviceControlRepositories(_deviceModel);
            if (result.UpgradeRepository == null)
            {
                return CheckIsCanUpgradeResult.FeasibilityVerificationError;
            }
            var resultData = await result.UpgradeRepository.FeasibilityVerification(descriptionInfo);
            NLogHelper.LogInfo(LogModuleType.EquipmentManager, _deviceModel?.Sn + " 设备可行性校验结果：" + resultData.Message);
            return CheckFeasibilityVerificationResult(resultData);
        }

        protected static CheckIsCanUpgradeResult CheckFeasibilityVerificationResult(ResultData<bool> resultData)
        {
            // Only a successful reply whose data is true means Can; a successful false reply falls
            // through to the checks on OriginalMessage, where the device's reason code is compared
            // as text.
            if (resultData.IsSuccess && resultData.Data)
            {
                return CheckIsCanUpgradeResult.Can;
            }

            if (resultData.OriginalMessage == "1013")       // 系统存储空间不足提示升级失败
            {
                return CheckIsCanUpgradeResult.InsufficientStorageSpace;
            }
            if (resultData.OriginalMessage == "1014")       // 存储路径权限校验失败
            {
                return CheckIsCanUpgradeResult.StorageDirectoryAccessCheckFailed;
            }
            return CheckIsCanUpgradeResult.FeasibilityVerificationError;
        }



        /// <summary>
        /// 进度回调
        /// </summary>
        /// <param name="upgradeCallback"></param>
        /// <param name="progress"></param>
        /// <param name="upgradeState"></param>
        protected void UploadProgress(UpgradeCallback upgradeCallback, double progress, UpgradeState upgradeState)
        {
            // Reports only when progress rose by at least 1 over the last reported value and lies
            // in (0, 1000]; the sent value is truncated while _progress keeps the fraction.
            // Example: last 500.4, new 501.2 is sent as 501, and a following 501.9 is skipped. A
            // zero total makes the ratio NaN or infinity, which fails these tests, so nothing is
            // sent.
            if (progress - _progress >= PROGRESS_CHANAGE && progress > 0 && progress <= TOTAL_PROGRESS)
            {
                _progress = progress;
                upgradeCallback.Invoke(upgradeState, new UpgradeProgress((long)progress));
            }
        }
        /// <summary> 升级正在进行中进度解析 </summary>
        protected void AnalysisUpgrading(UpgradeCallback upgradeCallback, TransferringResult transferringResult, UpgradeState upgradeState)
        {
            // Local upgrading starts after the full transfer share: 500 + ratio × 500.
            double upgradeProgress = (transferringResult.TransferSize / (double)transferringResult.TotalSize) * LOCAL_UPGRADING_PROGRESS * TOTAL_PROGRESS;
            var progress = LOCAL_TRANSFER_PROGRESS * TOTAL_PROGRESS + upgradeProgress;
            UploadProgress(upgradeCallback, progress, upgradeState);
        }

        /// <summary> 传输文件进度解析 </summary>
        protected void AnalysisLocalTransferring(UpgradeCallback upgradeCallback, TransferringResult transferringResult, UpgradeState upgradeState)
        {
            // Ratio × 500, so a finished local transfer ends exactly where AnalysisUpgrading
            // begins.
            double upgradeProgress = (transferringResult.TransferSize / (double)transferringResult.TotalSize) * LOCAL_TRANSFER_PROGRESS * TOTAL_PROGRESS;
            var progress = upgradeProgress;
            UploadProgress(upgradeCallback, progress, upgradeState);
        }

        /// <summary> 升级中进度解析 </summary>
        protected void AnalysisOnlineOtaUpgrading(UpgradeCallback upgradeCallback, TransferringResult transferringResult, UpgradeState upgradeState)
        {
            // 700 + ratio × 300, starting where device download or the online transfer ends.
            double upgradeProgress = (transferringResult.TransferSize / (double)transferringResult.TotalSize) * OTA_UPGRADING_PROGRESS * TOTAL_PROGRESS;
            var progress = OTA_DOWNLOADING_PROGRESS * TOTAL_PROGRESS + upgradeProgress;
            UploadProgress(upgradeCallback, progress, upgradeState);
        }

        /// <summary> 传输文件进度解析 </summary>
        protected void AnalysisOnlineTransferring(UpgradeCallback upgradeCallback, TransferringResult transferringResult, UpgradeState upgradeState)
        {
            // The base TOTAL_PROGRESS / 2 is integer division of the long, 500, plus ratio × 200,
            // so the online transfer ends at 700 where OTA upgrading starts.
            double upgradeProgress = (transferringResult.TransferSize / (double)transferringResult.TotalSize) * ONLINE_TRANSFER_PROGRESS * TOTAL_PROGRESS;
            var progress = TOTAL_PROGRESS / 2 + upgradeProgress;
            UploadProgress(upgradeCallback, progress, upgradeState);
        }

        /// <summary> OTA升级设备下载进度解析 </summary>
        protected void AnalysisDeviceDownloading(UpgradeCallback upgradeCallback, TransferringResult transferringResult, UpgradeState upgradeState)
        {
            // Ratio × 700 with no base; device progress 100 of 100 gives 700.
            double upgradeProgress = (transferringResult.TransferSize / (double)transferringResult.TotalSize) * OTA_DOWNLOADING_PROGRESS * TOTAL_PROGRESS;
            UploadProgress(upgradeCallback, upgradeProgress, upgradeState);
        }

        /// <summary> 上位机下载文件进度解析 </summary>
        protected void AnalysisDownLoading(UpgradeCallback upgradeCallback, TransferringResult transferringResult, UpgradeState upgradeState)
        {
            // Ratio × 500; a finished host download reaches 500, where AnalysisOnlineTransferring
            // starts.
            double downLoadProgress = (transferringResult.TransferSize / (double)transferringResult.TotalSize) * ONLINE_DOWNLOADING_PROGRESS * TOTAL_PROGRESS;
            UploadProgress(upgradeCallback, downLoadProgress, upgradeState);
        }

        /// <summary>
        /// Returns true when the six characters after the prefix form a number above pkgN, and also
        /// for a blank version; isEqual is set only when the number equals pkgN. TAURUSV is used if
        /// present, else product name plus V when the string contains the product name. Example:
        /// TAURUSV020301 gives 20301, above 20300. No marker gives false; too few characters or
        /// non-digits also give false through the catch.
        /// </summary>
        protected static bool CheckOsIsPkgOverN(string versionCode, int pkgN, string productName, out bool isEqual)
        {
            isEqual = false;
            try
            {
                if (string.IsNullOrWhiteSpace(versionCode))
                {
                    return true;
                }

                var versionPrefix = VERSION_PREFIX;
                if (!versionCode.Contains(versionPrefix))
                {
                    if (!string.IsNullOrWhiteSpace(productName) && versionCode.Contains(productName))
                    {
                        versionPrefix = productName + VERSION_SUFFIX;
                    }
                }

                if (versionCode.Contains(versionPrefix))
                {
                    // Replace removes every occurrence of the marker before the first six
                    // remaining characters are parsed.
                    int v = Convert.ToInt32(versionCode.Replace(versionPrefix, "").Substring(0, 6));
                    if (v > pkgN)
                    {
                        return true;
                    }
                    else if (v == pkgN)
                    {
                        //是否相等
                        isEqual = true;
                    }
                }
                return false;
            }
            catch (Exception)
            {
                NLogHelper.LogInfo(LogModuleType.EquipmentManager, "版本号有问题:" + versionCode + " " + productName);
                return false;
            }
        }

        /// <summary>
        /// Compares only the first two dot-separated parts as integers: a higher first part wins,
        /// and with equal first parts a higher second part wins, while an equal second part sets
        /// isEqual. Example against 2.3.0.0601: 2.4.1 gives true, 2.3.9 gives false with isEqual
        /// true, 1.9 gives false. Fewer than two parts on either side gives false.
        /// </summary>
        protected static bool CheckAppIsPkgOverN(string versionCode, string pkgN, out bool isEqual)
        {
            isEqual = false;
            var versionCodeArray = versionCode.Split(APP_VERSION_SEPARATION);
            if (versionCodeArray.Length < 2)
            {
                return false;
            }
            //分割
            var pkgN_arry = pkgN.Split(APP_VERSION_SEPARATION);
            if (pkgN_arry.Length < 2)
            {
                return false;
            }
            var pkgN_pre = 0;
            //X.
            if (int.TryParse(versionCodeArray[0], out int current_first) && int.TryParse(pkgN_arry[0], out pkgN_pre) && current_first > pkgN_pre)
            {
                return true;
            }
            //X.X
            if (current_first == pkgN_pre && int.TryParse(versionCodeArray[1], out int current) && int.TryParse(pkgN_arry[1], out int next))
            {
                if (current > next)
                {
                    return true;
                }
                else if (current == next)
                {
                    isEqual = true;
                }
            }
            return false;
        }
    }
}
