/*
 * Runs package upgrades for a list of devices through one shared instance, limits how many are in
 * the Transferring state at once, and reports each device's progress back on the UI dispatcher.
 * UpgradeSingle chooses the online or local path from UpgradeMethodType, builds a request and
 * hands it to an executer whose callback always goes through UpdateView. UpdateView applies the
 * reported state, turns failures into display text and, when a slot frees, starts the next Waiting
 * device. Local package MD5s are computed on a background task and cached by path, size and write
 * time. The cache is cleared whenever PkgVersionInfoModel is assigned. APK installs take a
 * separate path that answers through a boolean callback.
 */
using Base.MessageCenter;
using Config;
using brireria.Core.Device.Model.Device;
using Brireria.Core.Device.Model.Upgrade;
using Brireria.Base.Log;
using Brireria.Base.Utils.Helper;
using Brireria.Bll.Model.Upgrade;
using Brireria.UI.Device.Models.Upgrade;
using System.IO;

namespace Brireria.Bll.Device.Maintenance
{
    public class UpgradeService
    {
        /// <summary>
        /// Created lazily by Instance and then shared by every caller.
        /// </summary>
        private static UpgradeService _instance;

        /// <summary>
        /// Limit compared with UpgradingCout; once it is reached, UpgradeSingle parks further
        /// devices as Waiting instead of starting them.
        /// </summary>
        private const int MAX_UPGRADE_COUNT = 5;

        /// <summary>
        /// Stays null until UpgradeDeviceList is first read, and the getter then creates an empty
        /// list.
        /// </summary>
        private List<UpgradeDeviceModel> _upgradeDeviceList;

        /// <summary>
        /// Goes into UpgradeFileName of local requests in SingleUpgrade; online requests take their
        /// file name from the URL instead.
        /// </summary>
        private string _upgradePackageFileName = string.Empty;
        private UpgradeMethodType _upgradeMethodType = UpgradeMethodType.OnLine;

        /// <summary>
        /// Cached hash that GetMd5Task returns, together with the path, size and write time it was
        /// computed for; all four are read and written only under _md5TaskLock.
        /// </summary>
        private string _upgradeFileMd5 = string.Empty;

        private PkgVersionInfoModel? _pkgVersionInfoModel;

        /// <summary>
        /// Null means no snapshot has been taken, or it was cleared; HasUpgradingDevicesWhenClosed
        /// reads null as false.
        /// </summary>
        private bool? _hasUpgradingDevicesWhenClosed;

        private string _cachedFilePath = string.Empty;
        private long _cachedFileSize = 0;
        private DateTime _cachedFileTime = DateTime.MinValue;

        /// <summary>
        /// Serialises MD5 computation and the PkgVersionInfoModel setter's cache reset, so they
        /// never interleave on the four cache fields.
        /// </summary>
        private readonly object _md5TaskLock = new();

        public static UpgradeService Instance
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once the instance exists,
                // and the inner test stops two threads that both passed the outer test from each
                // creating an instance.
                if (_instance == null)
                {
                    lock (_syncRoot)
                    {
                        if (_instance == null)
                        {
                            _instance = new UpgradeService();
                        }
                    }
                }

                return _instance;
            }
        }

        private UpgradeService()
        {
        }

        /// <summary>
        /// APK安装结果码
        /// </summary>
        public const int SETTING_OTHER_LOGINED = 10001;

        public List<UpgradeDeviceModel> UpgradeDeviceList
        {
            get
            {
                // The ??= means readers and the LINQ queries below never see null; if null is
                // assigned through the setter, the next read replaces it with a new empty list.
                return _upgradeDeviceList ??= [];
            }

            set
            {
                _upgradeDeviceList = value;
            }
        }

        public PkgVersionInfoModel? PkgVersionInfoModel
        {
            get
            {
                return _pkgVersionInfoModel;
            }

            set
            {
                _pkgVersionInfoModel = value;
                // The reset waits for any running hash computation to finish, and then clears its
                // result, so the next GetMd5Task recomputes even for a file with the same path,
                // size and write time.
                lock (_md5TaskLock)
                {
                    _upgradeFileMd5 = string.Empty;
                    _cachedFilePath = string.Empty;
                    _cachedFileSize = 0;
                    _cachedFileTime = DateTime.MinValue;
                }
            }
        }

        public string UpgradePackageFileName
        {
            get
            {
                return _upgradePackageFileName;
            }

            set
            {
                _upgradePackageFileName = value;
            }
        }

        /// <summary>
        /// Invoked from UpdateView after each failure and each success; it may be left null.
        /// </summary>
        public Action? RefreshUpgradeCount { get; set; }

        public UpgradeMethodType UpgradeMethodType
        {
            get
            {
                return _upgradeMethodType;
            }

            set
            {
                _upgradeMethodType = value;
            }
        }
        /// <summary>
        /// 设备升级正在进行
        /// </summary>
        public bool HasUpgradingDevices
        {
            get
            {
                // 只要有一台设备正在升级中，即认为升级正在进行
                return UpgradeDeviceList.Any(x => x.UpgradeState.IsUpgrading());
            }
        }

        /// <summary>
        /// 是否在窗口关闭时发现正在升级的设备
        /// </summary>
        public bool HasUpgradingDevicesWhenClosed
        {
            get
            {
                // Reads false both before RecordClosingState has run and after ClearClosingState.
                return _hasUpgradingDevicesWhenClosed ?? false;
            }
        }

        /// <summary>
        /// 记录窗口关闭时的升级状态
        /// </summary>
        public void RecordClosingState()
        {
            // A snapshot taken at call time; later state changes do not alter it until this method
            // runs again.
            _hasUpgradingDevicesWhenClosed = UpgradeDeviceList.Any(x => x.UpgradeState.IsUpgrading());
            NLogHelper.LogInfo(LogModuleType.Upgrade, $"记录关闭窗口时的升级状态：HasUpgradingDevicesWhenClosed = {_hasUpgradingDevicesWhenClosed.Value}");
        }

        /// <summary>
        /// 清除窗口关闭时的升级状态记录
        /// </summary>
        public void ClearClosingState()
        {
            // After this the property reads false until the next RecordClosingState.
            _hasUpgradingDevicesWhenClosed = null;
        }

        /// <summary>
        /// 是否已完成升级设备列表中的部分设备
        /// </summary>
        public bool HasCompletedUpgradeDevices
        {
            get
            {
                // True as soon as one device counts as complete, even while others are still
                // running.
                return UpgradeDeviceList.Any(x => x.UpgradeState.IsUpgradeComplete());
            }
        }

        /// <summary>
        /// 列表中存在升级记录
        /// </summary>
        public bool HasUpgradeRecords
        {
            get
            {
                // Any entry counts, whatever its state.
                return UpgradeDeviceList.Any();
            }
        }

        public bool IsDeviceUpgrading(string deviceSn)
        {
            // A null or blank serial returns false without searching the list.
            if (string.IsNullOrWhiteSpace(deviceSn))
            {
                return false;
            }

            // If several entries share a serial, only the first one found is checked.
            var upgradeDevice = UpgradeDeviceList.FirstOrDefault(x => x.DeviceModel.Sn == deviceSn);

            return upgradeDevice != null && upgradeDevice.UpgradeState.IsUpgrading();
        }

        /// <summary>
        /// 升级完成/失败视为空闲，监视\等待，触发下一个任务的升级.
        /// </summary>
        private void GetWaitingStartUpgradeDevice()
        {
            // Starts at most one device per call, and only one that is both Waiting and whose
            // Status is OnlineLogged.
            var upgradeDeviceModel = UpgradeDeviceList.FirstOrDefault(x => x.UpgradeState == UpgradeState.Waiting && x.Status == DeviceStatus.OnlineLogged);

            // When no device qualifies nothing happens; Waiting devices with another status stay
            // Waiting until a later call finds them logged in.
            if (upgradeDeviceModel != null)
            {
                UpgradeSingle(upgradeDeviceModel);
            }
        }

        private void SingleOnlineUpgrade(UpgradeDeviceModel upgradeDevice)
        {
            // Requires UpgradePackageInfo to be set on the device, since the null-forgiving
            // operator bypasses the check.
            var onlineUpgradeUrl = upgradeDevice.UpgradePackageInfo!.GetUpgradePackageResult1.Url;

            if (!TryGetOnlineUpgradeFileName(onlineUpgradeUrl, out var onlineUpgradeFileName))
            {
                FailInvalidOnlinePackage(upgradeDevice);
                return;
            }

            // From here the device leaves the Transferring state that UpgradingCout counts, and
            // the new state is broadcast before the executer starts.
            upgradeDevice.UpgradeState = UpgradeState.DownLoading;

            NotifyUpgradeStateChanged();

            // No MD5 task is passed on this path; the expected hash travels in the request's MD5
            // field, taken from the package info.
            UpgradeExecuter upgradeExcuter = new(upgradeDevice.DeviceModel, null);

            // The download target is the common upgrade folder joined with the file name taken
            // from the URL, so two packages whose URLs end in the same name share one local path.
            OnlineUpgradeRequest onlineUpgradeRequest = new()
            {
                LocalPath = Path.Combine(CommonFolderHelper.UpgradePackageFolder, onlineUpgradeFileName),
                UpgradeFileName = onlineUpgradeFileName,
                MD5 = upgradeDevice.UpgradePackageInfo.GetUpgradePackageResult1.Checksum.Md5,
                Version = upgradeDevice.UpgradePackageInfo.GetUpgradePackageResult1.Version,
                Size = upgradeDevice.UpgradePackageInfo.GetUpgradePackageResult1.Size,
                Url = onlineUpgradeUrl,
                IsSystemPackage = upgradeDevice.UpgradePackageInfo.GetUpgradePackageResult1.IsSystemPackage
            };

            NLogHelper.LogInfo(LogModuleType.Upgrade, upgradeDevice.DeviceModel.Sn + " SingleOnlineUpgrade url: " + onlineUpgradeRequest.Url);

            // Every state the executer reports goes through UpdateView, which moves the work onto
            // the UI thread.
            upgradeExcuter.OnlineUpgrade(onlineUpgradeRequest, (state, result) => UpdateView(upgradeDevice, state, result));
        }

        private void FailInvalidOnlinePackage(UpgradeDeviceModel upgradeDevice)
        {
            NLogHelper.LogInfo(LogModuleType.Upgrade, upgradeDevice.DeviceModel.Sn + " SingleOnlineUpgrade error");

            // Setting the text first makes AnalysisUpgradeFailed return early, so this message is
            // kept rather than overwritten.
            upgradeDevice.UpgradeFailedText = ResourceDictionaryManager.GetResource("Upgrade_Error1008");
            // UpgradeFailed takes UpdateView's failure branch: progress reset, count refresh,
            // start of the next Waiting device, and both notifications.
            UpdateView(upgradeDevice, UpgradeState.UpgradeFailed);
        }

        private static bool TryGetOnlineUpgradeFileName(string? url, out string fileName)
        {
            fileName = string.Empty;

            if (string.IsNullOrWhiteSpace(url))
            {
                return false;
            }

            try
            {
                // Only the part before the first '?' is kept, so query parameters never reach the
                // file name.
                var withoutQuery = url.Contains('?') ? url.Split('?')[0] : url;
                // LastIndexOf returns -1 when there is no slash, and +1 makes it 0, so the whole
                // string is used; for "dir/pkg.zip?v=3" the index is 4 and the name is "pkg.zip".
                var lastSlashIndex = withoutQuery.LastIndexOf('/') + 1;
                fileName = withoutQuery[lastSlashIndex..];
                // A URL that ends in a slash gives an empty name and is rejected.
                return !string.IsNullOrWhiteSpace(fileName);
            }
            catch (Exception ex)
            {
                // Any exception is logged and treated the same as an unusable name.
                NLogHelper.LogInfo(LogModuleType.Upgrade, "TryGetOnlineUpgradeFileName ex:" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// A new list is built on every read, and only Transferring is in it, so this is the only
        /// state that counts toward MAX_UPGRADE_COUNT.
        /// </summary>
        private static List<UpgradeState> Upgradings
        {
            get
            {
                return
                [
                    UpgradeState.Transferring
                ];
            }
        }

        private int UpgradingCout
        {
            get
            {
                // Example: with five devices Transferring the count is 5, so the sixth
                // UpgradeSingle call parks its device as Waiting.
                return UpgradeDeviceList.Count(x => Upgradings.Contains(x.UpgradeState));
            }
        }

        /// <summary>
        /// Starts one device. When the number of transferring devices has reached the cap, the
        /// device is set Waiting (the page marks it Upgrading before the call) and is picked up later
        /// by GetWaitingStartUpgradeDevice when a slot frees.
        /// </summary>
        public void UpgradeSingle(UpgradeDeviceModel upgradeDevice)
        {
            // The Waiting path returns without publishing UpgradeStateChanged.
            if (UpgradingCout >= MAX_UPGRADE_COUNT)
            {
                upgradeDevice.UpgradeState = UpgradeState.Waiting;
                return;
            }

            // The online URL is checked before the device is marked Transferring, so a bad package
            // fails without taking a slot.
            if (UpgradeMethodType == UpgradeMethodType.OnLine &&
                !TryGetOnlineUpgradeFileName(upgradeDevice.UpgradePackageInfo!.GetUpgradePackageResult1.Url, out _))
            {
                FailInvalidOnlinePackage(upgradeDevice);
                return;
            }

            // The slot is taken here, before the mode is checked, so the cap counts this device at
            // once.
            upgradeDevice.UpgradeState = UpgradeState.Transferring;

            NotifyUpgradeStateChanged();

            // The online mode does not need local package info; only the two local modes fail
            // here, after the device has already been marked Transferring.
            if (PkgVersionInfoModel == null)
            {
                if (UpgradeMethodType is UpgradeMethodType.LocalUpgrade or UpgradeMethodType.LocalDegrade)
                {
                    NLogHelper.LogInfo(LogModuleType.Upgrade, upgradeDevice.DeviceModel.Sn + " 升级包信息为空");
                    UpdateView(upgradeDevice, UpgradeState.UpgradeFailed);
                    return;
                }
            }

            // Both executers get an MD5 task that starts on the thread pool straight away, while
            // the request is still being built.
            if (UpgradeMethodType is UpgradeMethodType.LocalUpgrade or UpgradeMethodType.LocalDegrade)
            {
                if (PkgVersionInfoModel != null)
                {
                    AbsUpgradeExecuter upgradeExcuter;
                    if (UpgradeMethodType == UpgradeMethodType.LocalDegrade)
                    {
                        upgradeExcuter = new DegradeExecuter(upgradeDevice.DeviceModel, GetMd5Task(PkgVersionInfoModel.Path));
                    }
                    else
                    {
                        upgradeExcuter = new UpgradeExecuter(upgradeDevice.DeviceModel, GetMd5Task(PkgVersionInfoModel.Path));
                    }
                    SingleUpgrade(upgradeDevice, PkgVersionInfoModel, upgradeExcuter!);
                }
            }
            else if (UpgradeMethodType == UpgradeMethodType.OnLine)
            {
                SingleOnlineUpgrade(upgradeDevice);
            }
            else
            {
                // Any method type other than the two local ones and OnLine fails the device at
                // once.
                NLogHelper.LogInfo(LogModuleType.Upgrade, $"{upgradeDevice.DeviceModel.Sn} UpgradeCommand error _upgradeMethodType:{UpgradeMethodType}");
                UpdateView(upgradeDevice, UpgradeState.UpgradeFailed);
            }
        }

        /// <summary>
        /// 单机本地一键升级/降级
        /// </summary>
        /// <param name="upgradeDevice"></param>
        /// <param name="pkgVersionInfoModel"></param>
        private void SingleUpgrade(UpgradeDeviceModel upgradeDevice, PkgVersionInfoModel pkgVersionInfoModel, AbsUpgradeExecuter upgradeExcuter)
        {
            // Path, version, size and system-package flag come from the package model, but the
            // file name comes from UpgradePackageFileName.
            LocalUpgradeRequest clientRequest = new()
            {
                LocalPath = pkgVersionInfoModel.Path,
                UpgradeFileName = UpgradePackageFileName,
                Version = pkgVersionInfoModel.PkgVersion,
                Size = pkgVersionInfoModel.Size,
                IsSystemPackage = pkgVersionInfoModel.IsSystemPackage
            };
            upgradeExcuter!.OnUpgrade(clientRequest, (state, result) => UpdateView(upgradeDevice, state, result));
        }

        /// <summary>
        /// Returns a task that is already running; the executer receives it and can use the hash
        /// once the task completes.
        /// </summary>
        private Task<string> GetMd5Task(string filePath)
        {
            return Task.Run(() =>
            {
                // 使用全局同步锁避免并发计算MD5
                lock (_md5TaskLock)
                {
                    try
                    {
                        // FileInfo reads the file's length and write time on demand, so a missing
                        // file throws here and ends in the catch block.
                        FileInfo fileInfo = new(filePath);

                        // 检查缓存是否有效
                        bool cacheInvalid = string.IsNullOrWhiteSpace(_upgradeFileMd5) ||
                                          _cachedFilePath != filePath ||
                                          _cachedFileSize != fileInfo.Length ||
                                          _cachedFileTime != fileInfo.LastWriteTime;

                        // Recomputes when there is no cached hash, the path differs, or the size
                        // or write time changed; for example, the same file saved again at the
                        // same size still recomputes because its write time differs.
                        if (cacheInvalid)
                        {
                            // 重新计算MD5并更新缓存
                            _upgradeFileMd5 = FileManager.GetMD5WithFilePath(filePath);
                            _cachedFilePath = filePath;
                            _cachedFileSize = fileInfo.Length;
                            _cachedFileTime = fileInfo.LastWriteTime;

                            NLogHelper.LogInfo(LogModuleType.Upgrade, $"重新计算MD5，文件：{filePath}，大小：{fileInfo.Length}，修改时间：{fileInfo.LastWriteTime}");
                        }
                        else
                        {
                            NLogHelper.LogDebug(LogModuleType.Upgrade, $"使用缓存的MD5，文件：{filePath}");
                        }

                        // Returns the shared cached value, so every task asking for an unchanged
                        // file gets the same hash without reading the file again.
                        return _upgradeFileMd5;
                    }
                    catch (Exception ex)
                    {
                        NLogHelper.LogError(LogModuleType.Upgrade, "GetMd5Task 计算MD5失败：" + filePath, ex);
                        // On any failure the task completes with null instead of faulting.
                        return null;
                    }
                }
            });
        }

        private void UpdateView(UpgradeDeviceModel upgradeDeviceModel, UpgradeState upgradeState, BaseUpgradeResult? baseUpgradeResult = null)
        {
            // All writes to the device model happen on the UI dispatcher at Normal priority, so
            // callbacks from executer threads never touch the bound model directly.
            TaskAsyncHelper.ToUiDispatcher(() =>
            {
                try
                {
                    // The raw state is stored first; the failure cases below then overwrite it
                    // with UpgradeFailed.
                    upgradeDeviceModel.UpgradeState = upgradeState;

                    switch (upgradeState)
                    {
                        case UpgradeState.DownLoadFailed:
                        case UpgradeState.DeviceDownloadFailed:
                        case UpgradeState.TransferFailed:
                        case UpgradeState.SendUpgradeCommandFailed:
                        case UpgradeState.SendOtaUpgradeCommandFailed:
                        case UpgradeState.GetOTAUpgradeStateFailed:
                        case UpgradeState.UpgradeFailed:
                        case UpgradeState.UnknownFailed:
                        case UpgradeState.FailUpgrading:
                            NLogHelper.LogInfo(LogModuleType.Upgrade, $"{upgradeDeviceModel.DeviceModel.Sn} 升级失败 {upgradeState}");

                            // Analysis needs the original failure state, so it runs before the
                            // state is collapsed into UpgradeFailed.
                            AnalysisUpgradeFailed(upgradeDeviceModel, upgradeState, baseUpgradeResult);

                            upgradeDeviceModel.UpgradeState = UpgradeState.UpgradeFailed;
                            upgradeDeviceModel.Progress = 0;

                            RefreshUpgradeCount?.Invoke();

                            // The device no longer counts as Transferring, so a freed slot can go
                            // to the next Waiting device.
                            GetWaitingStartUpgradeDevice();

                            // 通知全局升级状态发生变化
                            NotifyUpgradeStateChanged();
                            // 通知单个升级设备结果发生变化，用于关闭单个设备的 OTA 升级锁
                            NotifyUpgradeDeviceResultChanged(upgradeDeviceModel.DeviceModel.Sn);

                            break;

                        case UpgradeState.DownLoading:
                        case UpgradeState.DeviceDownloading:
                        case UpgradeState.Transferring:
                        case UpgradeState.Upgrading:
                        case UpgradeState.OtaUpgrading:
                            // Progress only changes when the payload is an UpgradeProgress; any
                            // other payload is logged and the last progress value is kept.
                            if (baseUpgradeResult is UpgradeProgress upgradeProgress)
                            {
                                upgradeDeviceModel.Progress = upgradeProgress.Progress;
                            }
                            else
                            {
                                NLogHelper.LogInfo(LogModuleType.Upgrade, $"{upgradeDeviceModel.DeviceModel.Sn} {upgradeDeviceModel.UpgradeState} not upgradeProgress");
                            }
                            break;

                        case UpgradeState.TransferCompleted:
                            // Leaving Transferring frees a slot, so the next Waiting device is
                            // started, but no notification is published for this step.
                            GetWaitingStartUpgradeDevice();
                            break;

                        case UpgradeState.Restarting:
                            // Progress restarts from zero for the restart phase.
                            upgradeDeviceModel.Progress = 0;
                            break;

                        case UpgradeState.UpgradeSuccessed:
                            // Same follow-up as the failure branch, without error analysis or
                            // progress reset.
                            RefreshUpgradeCount?.Invoke();
                            GetWaitingStartUpgradeDevice();

                            // 通知全局升级状态发生变化
                            NotifyUpgradeStateChanged();
                            // 通知单个升级设备结果发生变化，用于关闭单个设备的 OTA 升级锁
                            NotifyUpgradeDeviceResultChanged(upgradeDeviceModel.DeviceModel.Sn);
                            break;

                        case UpgradeState.Waiting:
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are logged with serial and state and are not rethrown.
                    NLogHelper.LogError(LogModuleType.Upgrade, $"{upgradeDeviceModel.DeviceModel.Sn} 升级异常 {upgradeState} ", ex);
                }
            }, false, System.Windows.Threading.DispatcherPriority.Normal);
        }

        /// <summary>
        /// 通知升级状态发生变化
        /// </summary>
        private void NotifyUpgradeStateChanged()
        {
            // The flag is computed on the calling thread and published at DataBind priority.
            bool hasUpgradingDevices = HasUpgradingDevices;
            MessageCenter.Instance.Publish(this, new MessageEventArgs("UpgradeStateChanged", hasUpgradingDevices),
                System.Windows.Threading.DispatcherPriority.DataBind);
        }

        /// <summary>
        /// 通知升级设备结果发生变化
        /// </summary>
        private void NotifyUpgradeDeviceResultChanged(string deviceSn)
        {
            // Carries only the device serial, so listeners act on that one device.
            MessageCenter.Instance.Publish(this, new MessageEventArgs("UpgradeDeviceResultChanged", deviceSn),
                System.Windows.Threading.DispatcherPriority.DataBind);
        }

        private static void AnalysisUpgradeFailed(UpgradeDeviceModel upgradeDeviceModel, UpgradeState upgradeState, BaseUpgradeResult? baseUpgradeResult)
        {
            // 如果已经事先赋值，不赋值
            // 升级失败的情况下，可能已经设置UpgradeFailedText（如10.11工控机电脑自动更新的情况），这时候需要跳过解析逻辑
            if (!string.IsNullOrWhiteSpace(upgradeDeviceModel.UpgradeFailedText))
            {
                return;
            }

            // The first case applies only when the payload is an UpgradeFailedResult; without one,
            // those three states fall through to the default text.
            switch (upgradeState)
            {
                case UpgradeState.SendUpgradeCommandFailed
                or UpgradeState.SendOtaUpgradeCommandFailed
                or UpgradeState.GetOTAUpgradeStateFailed
                when baseUpgradeResult is UpgradeFailedResult upgradeFailedResult:
                    if (AnalysisUpgradeErrorCode(upgradeFailedResult.ErrorCode, out string errorMsg))
                    {
                        upgradeDeviceModel.UpgradeFailedText = errorMsg;
                    }
                    else if (!string.IsNullOrWhiteSpace(upgradeFailedResult.Description) &&
                        int.TryParse(upgradeFailedResult.Description, out int errorCode) &&
                        AnalysisUpgradeErrorCode(errorCode, out errorMsg))
                    {
                        upgradeDeviceModel.UpgradeFailedText = errorMsg;
                    }
                    else
                    {
                        // The fallback when neither code maps to a known message.
                        upgradeDeviceModel.UpgradeFailedText = ResourceDictionaryManager.GetResource("Common_NetWorkTimeOut");
                    }
                    break;

                case UpgradeState.FailUpgrading:
                    upgradeDeviceModel.UpgradeFailedText = ResourceDictionaryManager.GetResource("Upgrade_FailUpgradingMsg");
                    break;

                default:
                    upgradeDeviceModel.UpgradeFailedText = ResourceDictionaryManager.GetResource("Common_NetWorkTimeOut");
                    break;
            }
        }

        /// <summary>
        /// Returns true only for the codes listed; for any other code errorMsg stays empty and the
        /// result is false.
        /// </summary>
        private static bool AnalysisUpgradeErrorCode(int errorCode, out string errorMsg)
        {
            errorMsg = string.Empty;
            bool result = true;

            switch (errorCode)
            {
                case 1001:
                    errorMsg = ResourceDictionaryManager.GetResource("Upgrade_Error1001");
                    break;
                case 1002:
                    errorMsg = ResourceDictionaryManager.GetResource("Upgrade_Error1002");
                    break;
                case 1003:
                    errorMsg = ResourceDictionaryManager.GetResource("Upgrade_Error1003");
                    break;
                case 1004:
                    errorMsg = ResourceDictionaryManager.GetResource("Upgrade_Error1004");
                    break;
                case 1005:
                    errorMsg = ResourceDictionaryManager.GetResource("Upgrade_Error1005");
                    break;
                case 1006:
                    errorMsg = ResourceDictionaryManager.GetResource("Upgrade_Error1006");
                    break;
                case 1007:
                    errorMsg = ResourceDictionaryManager.GetResource("Upgrade_Error1007");
                    break;
                case 1008:
                    errorMsg = ResourceDictionaryManager.GetResource("Upgrade_Error1008");
                    break;
                case 1009:
                    errorMsg = ResourceDictionaryManager.GetResource("Upgrade_Error1009");
                    break;
                case 1010:
                    errorMsg = ResourceDictionaryManager.GetResource("Upgrade_Error1010");
                    break;
                case 1012:
                    errorMsg = ResourceDictionaryManager.GetResource("Upgrade_Error1012");
                    break;
                case 1013:
                    errorMsg = ResourceDictionaryManager.GetResource("Upgrade_Error1013");
                    break;
                case 1014:
                    errorMsg = ResourceDictionaryManager.GetResource("Upgrade_Error1014");
                    break;
                case 1015:
                    errorMsg = ResourceDictionaryManager.GetResource("Upgrade_Error1015");
                    break;
                case 1016:
                    errorMsg = ResourceDictionaryManager.GetResource("Upgrade_Error1016");
                    break;
                case 1017:
                    errorMsg = ResourceDictionaryManager.GetResource("Upgrade_Error1017");
                    break;
                case 1018:
                    errorMsg = ResourceDictionaryManager.GetResource("Upgrade_Error1018");
                    break;
                case 1019:
                    errorMsg = ResourceDictionaryManager.GetResource("Upgrade_Error1019");
                    break;
                case 1020:
                    errorMsg = ResourceDictionaryManager.GetResource("Upgrade_Error1020");
                    break;
                case 1023:
                    errorMsg = ResourceDictionaryManager.GetResource("Upgrade_Error1023");
                    break;
                // The short codes and their 2000-range counterparts all map to one shared message.
                case 1 or 4 or 5 or 6 or 7 or 8 or 9 or 10 or 11 or 12 or 51 or 52 or 60 or 61 or// 20xx设备下降包失败
                2001 or 2004 or 2005 or 2006 or 2007 or 2008 or 2009 or 2010 or 2011 or 2012 or 2051 or 2052 or 2060 or 2061:
                    errorMsg = ResourceDictionaryManager.GetResource("Upgrade_Error20XX");
                    break;
                // The constant declared above maps to the port-occupied resource text.
                case SETTING_OTHER_LOGINED:
                    errorMsg = ResourceDictionaryManager.GetResource("Sys_port_occupied");
                    break;
                default:
                    result = false;
                    break;
            }

            return result;
        }

        /// <summary>
        /// 关键
        /// </summary>
        private static readonly object _syncRoot = new object();

        /// <summary>
        /// APK更新方法
        /// </summary>
        /// <param name="deviceModel"></param>
        /// <param name="file"></param>
        /// <param name="isAutoRun"></param>
        /// <param name="isAutoStart"></param>
        /// <param name="callback"></param>
        public void UpgradeApk(brireria.Core.Device.Model.Device.DeviceModel deviceModel, string file, bool isAutoRun, bool isAutoStart, Action<bool> callback)
        {
            // When the file is missing the method reports failure through the callback and returns.
            if (!File.Exists(file))
            {
                // A missing file is reported through the callback as false, and no executer is
                // created.
                NLogHelper.LogWarn(LogModuleType.Upgrade, $"APK文件不存在: {file}");
                callback.Invoke(false);
                return;
            }

            FileInfo fileInfo = new FileInfo(file);

            // Uses the same MD5 cache as local upgrades, so hashing an APK replaces the cached
            // package hash, and the next package request recomputes because the path differs.
            ApkInstallExecuter up = new(deviceModel, GetMd5Task(file!));
            // The request has an empty version and the ApkInstall type; the two flags control
            // start after install and start after boot.
            var cmd = new LocalUpgradeRequest
            {
                LocalPath = file!,
                UpgradeFileName = Path.GetFileName(file),
                Version = "",
                Size = fileInfo.Length,
                IsSystemPackage = false,
                PackageType = PackageType.ApkInstall,
                StartupAfterInstalled = isAutoRun,
                StartupAfterBoot = isAutoStart
            };
            // This path does not touch UpgradeDeviceList or UpdateView; only success and
            // SendUpgradeCommandFailed invoke the callback, and every other state is only logged.
            up.OnUpgrade(cmd, (state, result) =>
            {
                NLogHelper.LogInfo(LogModuleType.Upgrade, $"{deviceModel.Sn} APK安装状态: {state}");

                // 安装成功
                if (state == UpgradeState.UpgradeSuccessed)
                {
                    callback.Invoke(true);
                }
                // 所有发送命令失败的统一处理
                else if (state == UpgradeState.SendUpgradeCommandFailed)
                {
                    callback.Invoke(false);
                }
            });
        }
    }
}
