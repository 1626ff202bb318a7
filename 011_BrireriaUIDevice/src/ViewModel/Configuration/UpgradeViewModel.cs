/*
 * Drives a device firmware upgrade screen: it takes the devices that are online and logged in,
 * decides which can take an upgrade, and lists them as UpgradeDeviceModel rows. The upgrade can
 * come from a cloud query or from a local .nuzip package. Users start rows one at a time or all at
 * once. Eligibility checks run on background tasks, up to 50 devices at a time, and each scan owns
 * a CancellationTokenSource, so switching method, refreshing or picking another package drops the
 * earlier scan's results. Started upgrades go to the shared UpgradeService singleton, which also
 * keeps the package info, file name and device list, so SwitchUpgradeMethod with isNotRefresh set
 * can restore them later. RefreshUpgradeCount recomputes the counts, the in-progress flag and
 * sleep prevention, and the service can also call it back.
 */
using Base.MessageCenter;
using Config;
using Microsoft.Practices.Composite.Presentation.Commands;
using Brireria.Base.Log;
using Brireria.Base.TrackingPoint.Helper;
using Brireria.Base.TrackingPoint.Models.Enums;
using Brireria.Base.Uitls;
using Brireria.Base.Uitls.Models;
using Brireria.Base.Utils.Helper;
using Brireria.Bll.Device.Maintenance;
using Brireria.Bll.Model.Upgrade;
using Brireria.Core.CommonConfig.Config;
using Brireria.Core.Device.Control.Upgrade.Online;
using Brireria.UI.Common.Converters;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.View;
using Brireria.UI.Device.Models.Upgrade;
using Brireria.UI.Device.View.Configuration;
using brireria.Core.Device;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using GetUpgradePackageResult = Brireria.Core.Device.Control.Upgrade.Online.GetUpgradePackageResult;

namespace Brireria.UI.Device.ViewModel.Configuration
{
    /// <summary>
    /// State shared between the UI thread and the background scans. _deviceModels is the
    /// online-device snapshot taken by SwitchUpgradeMethod, and each new scan replaces
    /// _cancellationTokenSource. _upgradeTrackingTypeBySn keeps, per serial number, the tracking
    /// type in effect when an upgrade started. _noUpgradingStateList holds the states that do not
    /// count as in progress, so any other state, such as Upgrading, keeps IsNotUpgrading false.
    /// </summary>
    public class UpgradeViewModel : ViewModelBase
    {
        /// <summary>
        /// 最大并发数
        /// </summary>
        private const int MAX_CONCURRENCY = 50;
        /// <summary>
        /// 升级设备列表
        /// </summary>
        private ObservableCollection<UpgradeDeviceModel> _upgradeDeviceList;
        /// <summary>
        /// 是否显示升级包检查
        /// </summary>
        private bool _isShowUpgradePackageCheck;
        /// <summary>
        /// 是否显示降级提示
        /// </summary>
        private bool _isShowDegradeToolTip;
        /// <summary>
        /// 是否显示非标版本的tip
        /// </summary>
        private bool _isShowCustomVersionToolTip;
        /// <summary>
        /// 升级成功的文字
        /// </summary>
        private string _upgradeSuccessText;
        /// <summary>
        /// 是否可操作
        /// </summary>
        private bool _isOperational;
        /// <summary>
        /// 升级内容显示类型
        /// </summary>
        private UpgradeContentShowType _upgradeContentShowType;
        /// <summary>
        /// 升级包文件名称
        /// </summary>
        private string _upgradePackageFileName;
        /// <summary>
        /// 是否正在检查升级包
        /// </summary>
        private bool _isCheckingUpgradePackage;
        /// <summary>
        /// 检查升级包是否错误
        /// </summary>
        private bool _isCheckPackageError;
        /// <summary>
        /// 没有正在升级
        /// </summary>
        private bool _isNotUpgrading;
        /// <summary>
        /// 升级包信息数据模型
        /// </summary>
        private PkgVersionInfoModel _pkgVersionInfoModel;
        /// <summary>
        /// 升级任务数总量
        /// </summary>
        private int _upgradeTotalCount;
        /// <summary>
        /// 升级成功数量
        /// </summary>
        private int _upgradeSuccessCount;
        /// <summary>
        /// 升级失败数量
        /// </summary>
        private int _upgradeFailedCount;
        /// <summary>
        /// 查询文本
        /// </summary>
        private string _searchText;
        /// <summary>
        /// 升级文件过滤器
        /// </summary>
        private const string UPGRADE_FILE_FILTER = "(*.nuzip)|*.nuzip";
        /// <summary>
        /// 升级服务
        /// </summary>
        private readonly UpgradeService _upgradeService;
        /// <summary>
        /// 取消任务
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// 阻止休眠
        /// </summary>
        private readonly SleepPreventer _sleepPreventer;
        /// <summary>
        /// 在线设备
        /// </summary>
        private List<DeviceModel> _deviceModels;
        /// <summary>
        /// 升级方式
        /// </summary>
        private UpgradeMethodType _upgradeMethodType;
        /// <summary>
        /// 各升级设备最初使用的埋点业务类型
        /// </summary>
        private readonly Dictionary<string, SettingsOperationType> _upgradeTrackingTypeBySn =
            new Dictionary<string, SettingsOperationType>();
        /// <summary>
        /// 非升级状态
        /// </summary>
        private readonly List<UpgradeState> _noUpgradingStateList = new()
            {
                 UpgradeState.NotStart,
                 UpgradeState.UpgradeFailed,
                 UpgradeState.UpgradeSuccessed
            };
        /// <summary>
        /// Starts in online mode with empty search text and package name and in the not-upgrading
        /// state; no device list is loaded until SwitchUpgradeMethod is called.
        /// </summary>
        public UpgradeViewModel()
        {
            _upgradeSuccessText = ResourceDictionaryManager.GetResource("Upgrade_SuccessText");
            _isOperational = true;
            _upgradePackageFileName = string.Empty;
            _isNotUpgrading = true;
            _searchText = string.Empty;
            _cancellationTokenSource = new CancellationTokenSource();
            _deviceModels = new List<DeviceModel>();
            _upgradeMethodType = UpgradeMethodType.OnLine;

            NLogHelper.LogInfo(LogModuleType.Device, "UpgradeViewModel 构造");
            // Both handlers find rows by serial number, so these messages only affect devices that
            // are already listed.
            MessageCenter.Instance.Subscribe("DeviceStatusChanged", DeviceModelChanged);
            MessageCenter.Instance.Subscribe("UpgradeDeviceResultChanged", OnUpgradeDeviceResultChanged);
            _upgradeService = UpgradeService.Instance;
            // Registers RefreshUpgradeCount as the service's callback, so whenever the service
            // invokes it the visible counts and IsNotUpgrading are recomputed here.
            _upgradeService.RefreshUpgradeCount = RefreshUpgradeCount;
            _sleepPreventer = new SleepPreventer();
            CommonAppConfig.AppLanguageChanged += LanguageChanged;
        }

        /// <summary>
        /// Reads the mode stored by ShowUpgrade to choose the degrade or upgrade resource key, so a
        /// language switch reloads the success text in the new language for the current mode.
        /// </summary>
        private void LanguageChanged(object? sender, LanguageType e)
        {
            UpgradeSuccessText =
                ResourceDictionaryManager.GetResource(_upgradeMethodType == UpgradeMethodType.LocalDegrade ? "Degrade_SuccessText" : "Upgrade_SuccessText");
        }

        /// <summary>
        /// Runs only when the instance is finalized; it unsubscribes from device status messages
        /// and disposes whichever token source is current at that time.
        /// </summary>
        ~UpgradeViewModel()
        {
            NLogHelper.LogInfo(LogModuleType.Device, "UpgradeViewModel 析构");
            MessageCenter.Instance.Unsubscribe("DeviceStatusChanged", DeviceModelChanged);
            _cancellationTokenSource.Dispose();
        }

        /// <summary>
        /// 切换升级方式
        /// </summary>
        /// <param name="upgradeMethodType"></param>
        /// <param name="isNotRefresh">true:不刷新列表 false:刷新列表</param>
        public void SwitchUpgradeMethod(UpgradeMethodType upgradeMethodType, bool isNotRefresh = false)
        {
            SearchText = string.Empty;
            _deviceModels.Clear();
            UpgradeDeviceList.Clear();
            // With both lists emptied, this recount sets every count to 0 and IsNotUpgrading to
            // true, which also lets the machine sleep again before any new rows arrive.
            RefreshUpgradeCount();
            //获取在线设备
            var devices = DeviceManager.Instance.QueryDeviceModels(x => x.Status == DeviceStatus.OnlineLogged);
            // The query result is copied into a fresh list so _deviceModels is a stable snapshot
            // for later scans; a null result leaves an empty list, so later scans find nothing to
            // check.
            if (devices != null)
            {
                var onlineDevices = new List<DeviceModel>();
                foreach (var device in devices)
                {
                    onlineDevices.Add(device);
                }

                _deviceModels = onlineDevices;
                NLogHelper.LogInfo(LogModuleType.Device, $"获取到在线设备数量：{_deviceModels.Count}");
            }
            else
            {
                NLogHelper.LogInfo(LogModuleType.Device, "没有获取到在线设备");
                _deviceModels = new List<DeviceModel>();
            }

            // The degrade tooltip is shown only in LocalDegrade mode, and the same flag chooses
            // the resource key for the success text.
            IsShowDegradeToolTip = upgradeMethodType == UpgradeMethodType.LocalDegrade;
            UpgradeSuccessText =
                ResourceDictionaryManager.GetResource(IsShowDegradeToolTip ? "Text_Degrade_Success" : "Upgrade_SuccessText");
            // With isNotRefresh false the devices are always rescanned; with true the screen first
            // tries to restore what the service kept from an earlier session.
            if (!isNotRefresh)
            {
                NLogHelper.LogInfo(LogModuleType.Device, "刷新界面，刷新可以升级的设备");
                ShowUpgrade(upgradeMethodType);
            }
            else
            {
                var hasUpgradeRecords = _upgradeService.HasUpgradeRecords;
                var hasUpgradingDevicesWhenClosed = _upgradeService.HasUpgradingDevicesWhenClosed;
                NLogHelper.LogInfo(LogModuleType.Device,
                    $"切换升级方式，是否有正在升级的设备：{hasUpgradeRecords}，关闭窗口时是否有升级的设备：{hasUpgradingDevicesWhenClosed}");
                // Restoring needs both service flags: it holds upgrade records, and devices were
                // still upgrading when the window closed. Otherwise the stored package and file
                // name are dropped below and a fresh scan starts.
                if (hasUpgradeRecords && hasUpgradingDevicesWhenClosed)
                {
                    PkgVersionInfoModel = _upgradeService.PkgVersionInfoModel;
                    UpgradePackageFileName = _upgradeService.UpgradePackageFileName;
                    // De-duplicates by serial number, keeping the last entry but the order of
                    // first appearance: [A1, B, A2] becomes [A2, B]. The service list is rewritten
                    // in place so later restores see the same rows.
                    var list = _upgradeService.UpgradeDeviceList.GroupBy(x => x.DeviceModel.Sn).Select(g => g.Last())
                        .ToList();
                    _upgradeService.UpgradeDeviceList.Clear();
                    _upgradeService.UpgradeDeviceList.AddRange(list);

                    //添加升级设备
                    foreach (var device in _upgradeService.UpgradeDeviceList)
                    {
                        UpgradeDeviceList.Add(device);
                    }

                    // Local modes show the package area again, because the restored rows came from
                    // a package chosen earlier; restored rows are listed as they are, without
                    // re-checking eligibility.
                    if (upgradeMethodType != UpgradeMethodType.OnLine)
                    {
                        IsShowUpgradePackageCheck = true;
                    }

                    RefreshUpgradeCount();
                    NLogHelper.LogInfo(LogModuleType.Device,
                        $"恢复升级状态，设备数量：{UpgradeDeviceList.Count}，关闭时有正在升级的设备：{hasUpgradingDevicesWhenClosed}");
                    return;
                }

                NLogHelper.LogInfo(LogModuleType.Device, "切换升级方式，刷新可以升级的设备");
                // These setters also clear the service's copies, so a later restore cannot bring
                // the old package back.
                PkgVersionInfoModel = null;
                UpgradePackageFileName = string.Empty;
                ShowUpgrade(upgradeMethodType);
            }
        }

        /// <summary>
        /// Starts a fresh scan for the given method, replacing whatever the previous mode had
        /// collected.
        /// </summary>
        private void ShowUpgrade(UpgradeMethodType upgradeMethodType)
        {
            // After this clear, a reopened window has nothing to restore until new upgrades are
            // started through AddUpgrading.
            _upgradeService.UpgradeDeviceList.Clear();
            // Both the service and this instance get the new method before the background task
            // starts, so ExecuterCheckUpgrade and tracking read the new mode.
            _upgradeService.UpgradeMethodType = _upgradeMethodType = upgradeMethodType;
            // The work runs through TaskAsyncHelper.RunAsync. It first cancels the current source
            // so any scan still running sees cancellation and stops adding rows. ShowLocalUpgrade
            // or ShowOnlineUpgrade then installs a new source for this scan.
            TaskAsyncHelper.RunAsync(async () =>
            {
                try
                {
                    await _cancellationTokenSource.CancelAsync();
                }
                catch (Exception e)
                {
                    NLogHelper.LogError(LogModuleType.Device, "取消任务的异常：", e);
                }

                if (_upgradeMethodType == UpgradeMethodType.LocalUpgrade || _upgradeMethodType == UpgradeMethodType.LocalDegrade)
                {
                    await ShowLocalUpgrade();
                }
                else if (_upgradeMethodType == UpgradeMethodType.OnLine)
                {
                    await ShowOnlineUpgrade();
                }
                else
                {
                    // Any other method value only logs, so the list stays empty.
                    NLogHelper.LogInfo(LogModuleType.Device, "错误的升级类型");
                }
            });
        }

        /// <summary>
        /// Handler for DeviceStatusChanged: puts the updated DeviceModel into the row with the same
        /// serial number. Messages that do not carry a DeviceModel, or name a device that is not
        /// listed, are ignored.
        /// </summary>
        private void DeviceModelChanged(object? data, MessageEventArgs message)
        {
            var deviceObj = message.Data;
            if (deviceObj is DeviceModel device)
            {
                var upgradeDevice = UpgradeDeviceList.FirstOrDefault(x => x.DeviceModel.Sn == device.Sn);
                if (upgradeDevice != null)
                {
                    upgradeDevice.DeviceModel = device;
                }
            }
        }

        /// <summary>
        /// 升级设备列表
        /// </summary>
        public ObservableCollection<UpgradeDeviceModel> UpgradeDeviceList
        {
            // Created on first read with the collection-changed handler attached, so the
            // custom-version tooltip follows every add, remove and clear from the start.
            get
            {
                if (_upgradeDeviceList == null)
                {
                    _upgradeDeviceList = new ObservableCollection<UpgradeDeviceModel>();
                    _upgradeDeviceList.CollectionChanged += UpgradeDeviceList_CollectionChanged;
                }

                return _upgradeDeviceList;
            }
            // The handler moves from the old collection to the new one, so only the current
            // collection drives the tooltip; after assigning null, the next read builds a new
            // empty collection with the handler attached.
            set
            {
                if (_upgradeDeviceList != null)
                {
                    _upgradeDeviceList.CollectionChanged -= UpgradeDeviceList_CollectionChanged;
                }

                SetProperty(ref _upgradeDeviceList, value);
                if (_upgradeDeviceList != null)
                {
                    _upgradeDeviceList.CollectionChanged += UpgradeDeviceList_CollectionChanged;
                }
            }
        }

        private void UpgradeDeviceList_CollectionChanged(object? sender,
            System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Replace and Move actions are ignored, so swapping a row in place does not
            // re-evaluate the tooltip.
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add ||
                e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove ||
                e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
            {
                UpdateCustomVersionToolTip();
            }
        }

        /// <summary>
        /// 更新自定义版本提示
        /// </summary>
        private void UpdateCustomVersionToolTip()
        {
            // True when any row's terminal main version or system version contains "CTM" in any
            // letter case, e.g. "V1.2_ctm" matches; null or empty versions are skipped.
            IsShowCustomVersionToolTip = UpgradeDeviceList.Any(item =>
                (!string.IsNullOrEmpty(item.TerminalMainVersion) &&
                 item.TerminalMainVersion.Contains("CTM", StringComparison.OrdinalIgnoreCase)) ||
                (!string.IsNullOrEmpty(item.SystemVersion) &&
                 item.SystemVersion.Contains("CTM", StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>
        /// 是否显示升级包检查
        /// </summary>
        public bool IsShowUpgradePackageCheck
        {
            get => _isShowUpgradePackageCheck;
            set => SetProperty(ref _isShowUpgradePackageCheck, value);
        }

        /// <summary>
        /// 是否显示降级提示
        /// </summary>
        public bool IsShowDegradeToolTip
        {
            get => _isShowDegradeToolTip;
            set => SetProperty(ref _isShowDegradeToolTip, value);
        }

        /// <summary>
        /// 是否显示非标版本的tip
        /// </summary>
        public bool IsShowCustomVersionToolTip
        {
            get => _isShowCustomVersionToolTip;
            set => SetProperty(ref _isShowCustomVersionToolTip, value);
        }

        /// <summary>
        /// 升级成功的文字
        /// </summary>
        public string UpgradeSuccessText
        {
            get => _upgradeSuccessText;
            set => SetProperty(ref _upgradeSuccessText, value);
        }

        /// <summary>
        /// 是否可操作
        /// </summary>
        public bool IsOperational
        {
            get => _isOperational;
            set => SetProperty(ref _isOperational, value);
        }

        /// <summary>
        /// 升级内容显示类型
        /// </summary>
        public UpgradeContentShowType UpgradeContentShowType
        {
            get => _upgradeContentShowType;
            set => SetProperty(ref _upgradeContentShowType, value);
        }

        /// <summary>
        /// 升级包文件名称
        /// </summary>
        public string UpgradePackageFileName
        {
            get => _upgradePackageFileName;
            set
            {
                // Writes through to the service so the name outlives this view and
                // SwitchUpgradeMethod can restore it.
                SetProperty(ref _upgradePackageFileName, value);
                _upgradeService.UpgradePackageFileName = value;
            }
        }

        /// <summary>
        /// 是否正在检查升级包
        /// </summary>
        public bool IsCheckingUpgradePackage
        {
            get => _isCheckingUpgradePackage;
            set => SetProperty(ref _isCheckingUpgradePackage, value);
        }

        /// <summary>
        /// 检查升级包是否错误
        /// </summary>
        public bool IsCheckPackageError
        {
            get => _isCheckPackageError;
            set => SetProperty(ref _isCheckPackageError, value);
        }

        /// <summary>
        /// 没有正在升级
        /// </summary>
        public bool IsNotUpgrading
        {
            get => _isNotUpgrading;
            set
            {
                SetProperty(ref _isNotUpgrading, value);
                // This runs on every assignment, even when the value is unchanged, so each
                // RefreshUpgradeCount call repeats either PreventSleep or RecoverSleep.
                OnUpgradeStateChanaged();
            }
        }

        /// <summary>
        /// 升级包信息数据模型
        /// </summary>
        public PkgVersionInfoModel PkgVersionInfoModel
        {
            get => _pkgVersionInfoModel;
            set
            {
                SetProperty(ref _pkgVersionInfoModel, value);
                // Mirrored into the service like the file name, so a restore can bring back the
                // package info.
                _upgradeService.PkgVersionInfoModel = value;
            }
        }

        /// <summary>
        /// 升级任务数总量
        /// </summary>
        public int UpgradeTotalCount
        {
            get => _upgradeTotalCount;
            set => SetProperty(ref _upgradeTotalCount, value);
        }

        /// <summary>
        /// 升级成功数量
        /// </summary>
        public int UpgradeSuccessCount
        {
            get => _upgradeSuccessCount;
            set => SetProperty(ref _upgradeSuccessCount, value);
        }

        /// <summary>
        /// 升级失败数量
        /// </summary>
        public int UpgradeFailedCount
        {
            get => _upgradeFailedCount;
            set => SetProperty(ref _upgradeFailedCount, value);
        }

        /// <summary>
        /// 查询文本
        /// </summary>
        public string SearchText
        {
            get => _searchText;
            set
            {
                SetProperty(ref _searchText, value);
                // Every change of the search text re-filters the rows and then recounts.
                RefreshUpgradeList();
            }
        }

        /// <summary>
        /// 刷新升级列表
        /// </summary>
        private void RefreshUpgradeList()
        {
            // A null, empty or whitespace search shows every row. Otherwise a row is visible only
            // if its alias contains the text with an ordinal, case-sensitive match: "Room" matches
            // "Room 2" but not "room 2". Because the counts use only visible rows, filtering
            // changes the totals shown.
            var isEmpty = string.IsNullOrWhiteSpace(SearchText);
            foreach (var upgrade in UpgradeDeviceList)
            {
                upgrade.IsVisibility = isEmpty || upgrade.AliasName.Contains(SearchText);
            }

            RefreshUpgradeCount();
        }

        public ICommand UpgradeCommand
        {
            // Each read builds a new command that can always execute; its parameter is expected to
            // be the device serial number as a string.
            get { return new DelegateCommand<object>(Upgrade, _ => true); }
        }

        /// <summary>
        /// Starts one device's upgrade, found by serial number; a non-string parameter or an
        /// unknown serial number is only logged.
        /// </summary>
        private void Upgrade(object obj)
        {
            if (obj is string sn)
            {
                var upgradeDevice = UpgradeDeviceList.FirstOrDefault(x => x.DeviceModel.Sn == sn);
                if (upgradeDevice != null)
                {
                    AddUpgrading(upgradeDevice);
                }
                else
                {
                    NLogHelper.LogInfo(LogModuleType.Device, "UpgradeCommand error sn:" + sn);
                }
            }
            else
            {
                NLogHelper.LogInfo(LogModuleType.Device, $"UpgradeCommand error obj:{obj}");
            }
        }

        private void AddUpgrading(UpgradeDeviceModel upgradeDevice)
        {
            // The row is marked Upgrading and recounted before it reaches the service, so the
            // in-progress flag and sleep prevention are set before the upgrade runs.
            upgradeDevice.UpgradeState = UpgradeState.Upgrading;
            RefreshUpgradeCount();
            // Stores the tracking type now, per serial number, so a success reported after the
            // user switches method is still tracked under the method that started it.
            _upgradeTrackingTypeBySn[upgradeDevice.DeviceModel.Sn] = GetSettingsOperationType(_upgradeMethodType);
            // Removing any entry with the same serial number first keeps one entry per device in
            // the list the service uses to restore the screen.
            _upgradeService.UpgradeDeviceList.RemoveAll(x => x.DeviceModel.Sn == upgradeDevice.DeviceModel.Sn);
            _upgradeService.UpgradeDeviceList.Add(upgradeDevice); // 通告中心，用于退出窗口恢复升级状态
            _upgradeService.UpgradeSingle(upgradeDevice);
        }

        public ICommand CancelUpgradeCommand
        {
            get { return new DelegateCommand<object>(CancelUpgrade, _ => true); }
        }

        /// <summary>
        /// Sets the matching row back to NotStart, which makes it eligible again for AllUpgrade. An
        /// unknown serial number is ignored silently, while a non-string parameter is logged.
        /// </summary>
        private void CancelUpgrade(object obj)
        {
            if (obj is string sn)
            {
                var upgradeDevice = UpgradeDeviceList.FirstOrDefault(x => x.DeviceModel.Sn == sn);
                if (upgradeDevice != null)
                {
                    upgradeDevice.UpgradeState = UpgradeState.NotStart;
                }
            }
            else
            {
                NLogHelper.LogInfo(LogModuleType.Device, $"CancelUpgradeCommand error obj:{obj}");
            }
        }

        public ICommand AllUpgradeCommand
        {
            get { return new DelegateCommand<object>(AllUpgrade, _ => true); }
        }

        private void AllUpgrade(object obj)
        {
            var window = new DialogWindow(true);
            // resetResult starts true and only the cancel callback sets it false. So if the
            // dialog's DataContext is not a DialogBoxViewModel, no dialog is shown and every
            // eligible device is started.
            var resetResult = true;
            if (window.DataContext is DialogBoxViewModel dbVm)
            {
                dbVm.SetDialogType(DialogType.Confirm, ResourceDictionaryManager.GetResource("Upgrade_AllTip1"));
                dbVm.TipsVisibility = Visibility.Visible;
                dbVm.ContentTip = ResourceDictionaryManager.GetResource("Upgrade_AllTip2");
                dbVm.ConfirmCallback = () => resetResult = true;
                dbVm.CancelCallback = () => resetResult = false;
                window.ShowDialog();
            }

            if (!resetResult)
            {
                return;
            }

            // Includes only rows that are not started, online and logged in, checked as plain Can,
            // and visible under the current search; Repeat, Restricted and transitional-version
            // rows are left to be started one by one. ToList takes a snapshot because AddUpgrading
            // changes each row's state while the loop runs.
            var array = UpgradeDeviceList
                .Where(x => x.UpgradeState is UpgradeState.NotStart && x.Status is DeviceStatus.OnlineLogged &&
                            x.CheckIsCanUpgradeResult is CheckIsCanUpgradeResult.Can && x.IsVisibility).ToList();
            foreach (var device in array)
            {
                AddUpgrading(device);
            }
        }

        public ICommand RefreshCommand
        {
            get { return new DelegateCommand<object>(Refresh, _ => true); }
        }

        /// <summary>
        /// Calls SwitchUpgradeMethod with the current method and isNotRefresh false, so it always
        /// rescans rather than restoring.
        /// </summary>
        private void Refresh(object obj)
        {
            SwitchUpgradeMethod(_upgradeMethodType);
        }

        public ICommand ShowUpdateExplanationCommand
        {
            get { return new DelegateCommand<object>(ShowUpdateExplanation, _ => true); }
        }

        /// <summary>
        /// Opens the release-notes dialog for the row whose serial number is passed; other
        /// parameters or unknown serial numbers are only logged.
        /// </summary>
        private void ShowUpdateExplanation(object obj)
        {
            if (obj is string sn)
            {
                var upgradeDevice = UpgradeDeviceList.FirstOrDefault(x => x.DeviceModel.Sn == sn);
                if (upgradeDevice != null)
                {
                    ShowUpdateExplanation(upgradeDevice);
                }
                else
                {
                    NLogHelper.LogInfo(LogModuleType.Device, "ShowUpdateExplanation error sn:" + sn);
                }
            }
            else
            {
                NLogHelper.LogInfo(LogModuleType.Device, $"ShowUpdateExplanation error obj:{obj}");
            }
        }

        private void ShowUpdateExplanation(UpgradeDeviceModel upgradeDevice)
        {
            // The dialog is owned by and centred on the main window, sized to two fifths of its
            // width and three fifths of its height: a 1200x800 window gives 480x480. It shows the
            // Zh description and the version from the row's package info.
            var window = new UpdateExplanationWindow()
            {
                Owner = Application.Current.MainWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Width = Application.Current.MainWindow!.Width * 2 / 5,
                Height = Application.Current.MainWindow!.Height * 3 / 5,
                ConentText = { Text = upgradeDevice.UpgradePackageInfo.GetUpgradePackageResult1.VersionDescription.Zh },
                VersionText = { Text = upgradeDevice.UpgradePackageInfo.GetUpgradePackageResult1.Version }
            };
            // The converter is called outside a binding with null target type, parameter and
            // culture, and its result is shown as text.
            var convert = new ByteToShowConverter();
            window.SizeText.Text = convert.Convert(upgradeDevice.UpgradePackageInfo.GetUpgradePackageResult1.Size,
                null, null, null)!.ToString();
            // Confirm is enabled only for rows that are not started or have failed and whose
            // device is OnlineLogged. Confirming runs AddUpgrading, the same path as the row's
            // upgrade button.
            window.ConfirmButton.IsEnabled =
                (upgradeDevice.UpgradeState is UpgradeState.NotStart or UpgradeState.UpgradeFailed) &&
                upgradeDevice.Status is DeviceStatus.OnlineLogged;
            window.UpgradeAction = () => { AddUpgrading(upgradeDevice); };
            window.ShowDialog();
        }

        /// <summary>
        /// 获取本地升级显示的信息
        /// </summary>
        private async Task ShowLocalUpgrade()
        {
            // Locks the screen while checking. With no package yet, the upload prompt stays,
            // because CheckUpgradePackageInfo returns at once on a null package; otherwise the
            // kept package is re-checked against the new device snapshot.
            IsShowUpgradePackageCheck = true;
            IsOperational = false;
            //在设置页面，打开升级页面
            if (PkgVersionInfoModel == null)
            {
                UpgradeContentShowType = UpgradeContentShowType.UploadPackage;
            }

            // A new source for each run is passed in explicitly, so this run checks its own token
            // even after a later scan replaces the field.
            var cancellationTokenSource = new CancellationTokenSource();
            _cancellationTokenSource = cancellationTokenSource;
            await CheckUpgradePackageInfo(cancellationTokenSource);
            IsOperational = true;
        }

        /// <summary>
        /// 选择升级文件
        /// </summary>
        public ICommand SelectedUpgradeFileCommand
        {
            get { return new DelegateCommand<object>(SelectedUpgradeFile, _ => true); }
        }

        private void SelectedUpgradeFile(object obj)
        {
            NLogHelper.LogInfo(LogModuleType.Device, "点击选择升级包");
            // 优先使用缓存的升级包目录，否则使用桌面
            var initialDir = ResolveUpgradeFileDialogInitialDirectory(CommonConfigSp.GetInstance().GetUpgradePath());
            // The dialog opens in the cached package folder when that is usable, or on the desktop
            // otherwise.
            var openFileDialog = new Microsoft.Win32.OpenFileDialog
            {
                Filter = UPGRADE_FILE_FILTER,
                InitialDirectory = initialDir
            };
            var dialogResult = openFileDialog.ShowDialog();
            if (dialogResult == true)
            {
                var pathFolder = Path.GetDirectoryName(openFileDialog.FileName);
                // The chosen folder is cached for the next dialog only when it is not a UNC or
                // network-mapped path; such paths are only logged.
                if (!string.IsNullOrEmpty(pathFolder) && !FileHelper.IsUncOrNetworkMappedPath(pathFolder))
                {
                    CommonConfigSp.GetInstance().UpdateUpgradePath(pathFolder);
                }
                else if (!string.IsNullOrEmpty(pathFolder))
                {
                    NLogHelper.LogInfo(LogModuleType.Device, $"跳过缓存网络路径 UpgradePath: {pathFolder}");
                }
                // Everything from the previous package is reset before parsing: rows cleared,
                // error flag off, busy flags on, and the package cleared, which also clears the
                // service copy. The service's closing state is cleared so a later reopen does not
                // restore the old session.
                UpgradeDeviceList.Clear();
                IsCheckPackageError = false;
                UpgradePackageFileName = Path.GetFileName(openFileDialog.FileName);
                IsCheckingUpgradePackage = true;
                IsOperational = false;
                PkgVersionInfoModel = null;
                _upgradeService.ClearClosingState();
                PkgVersionInfoModel? pkgVersionInfoModel = null;
                // The previous scan is cancelled and the new source is kept in a local, so the
                // completion callback checks this selection's own token. If the user picks another
                // file meanwhile, this callback skips applying its result but still clears the
                // busy flags.
                _cancellationTokenSource.Cancel();
                var cancellationTokenSource = new CancellationTokenSource();
                _cancellationTokenSource = cancellationTokenSource;
                // Analysis runs through TaskAsyncHelper.RunWithParam and fills the captured local
                // through its out parameter. The callback then either adopts the package, records
                // its full path and checks the devices, or sets the error flag when parsing
                // failed.
                TaskAsyncHelper.RunWithParam<bool, object>(_ => Analysis(openFileDialog.FileName, out pkgVersionInfoModel),
                    null, async void (result) =>
                    {
                        if (!cancellationTokenSource.IsCancellationRequested)
                        {
                            if (result && pkgVersionInfoModel != null)
                            {
                                PkgVersionInfoModel = pkgVersionInfoModel;
                                PkgVersionInfoModel.Path = openFileDialog.FileName;
                                await CheckUpgradePackageInfo(cancellationTokenSource);
                            }
                            else
                            {
                                IsCheckPackageError = true;
                            }
                        }

                        IsCheckingUpgradePackage = false;
                        IsOperational = true;
                    });
            }

            NLogHelper.LogInfo(LogModuleType.Device, "点击选择升级包完成");
        }

        private async Task CheckUpgradePackageInfo(CancellationTokenSource cancellationTokenSource)
        {
            // Without a package there is nothing to compare, so the current view, such as the
            // upload prompt, stays as it is.
            if (PkgVersionInfoModel == null)
            {
                NLogHelper.LogError(LogModuleType.Device, "CheckUpgradePackageInfo PkgVersionInfoModel 为空");
                return;
            }

            UpgradeContentShowType = UpgradeContentShowType.Loading;
            // One result object built from the package is shared by every row this scan adds, so
            // all rows show the same version and size; the package size is cast to int here.
            var getUpgradePackageResult = new GetUpgradePackageResult()
            {
                Version = PkgVersionInfoModel.PkgVersion,
                Size = (int)PkgVersionInfoModel.Size,
                UpgradePackageType = PkgVersionInfoModel.IsSystemPackage ? "3" : string.Empty
            };
            // 获取指定并发数筛选出可以升级的设备
            var options = new ParallelOptions
            {
                MaxDegreeOfParallelism = MAX_CONCURRENCY,
                CancellationToken = cancellationTokenSource.Token
            };
            // Up to 50 devices are checked at once. Cancelling the token makes ForEachAsync stop
            // starting checks and throw, and the catch below then returns early without changing
            // the view.
            try
            {
                // ToList iterates a snapshot, because SwitchUpgradeMethod clears and replaces
                // _deviceModels while a scan may still be running.
                await Parallel.ForEachAsync(_deviceModels.ToList(), options, async (item, ct) =>
                {
                    var checkIsCanUpgradeResult =
                        await ExecuterCheckUpgrade(item, PkgVersionInfoModel);

                    // The token is tested after each check completes, so a check that finishes
                    // after cancellation adds no row.
                    if (!cancellationTokenSource.IsCancellationRequested)
                    {
                        // Can, NeedUpgradeTransitionalVersion, Repeat and Restricted devices are
                        // listed, and each row keeps its result so the dialog logic and AllUpgrade
                        // can tell them apart; every other result drops the device.
                        switch (checkIsCanUpgradeResult)
                        {
                            // 可以升级，需要兼容
                            case CheckIsCanUpgradeResult.Can:
                            case CheckIsCanUpgradeResult.NeedUpgradeTransitionalVersion:
                            // 重复升级
                            case CheckIsCanUpgradeResult.Repeat:
                            // 限制升级
                            case CheckIsCanUpgradeResult.Restricted:
                                // 添加到升级设备列表
                                AddUpgradeDevice(item, getUpgradePackageResult,
                                    checkIsCanUpgradeResult);
                                break;
                            // 其他情况
                            default:
                                break;
                        }
                    }
                    else
                    {
                        NLogHelper.LogInfo(LogModuleType.Device, $"CheckUpgradePackageInfo {item.Sn} 任务已取消");
                    }
                });
                if (cancellationTokenSource.IsCancellationRequested)
                {
                    NLogHelper.LogInfo(LogModuleType.Device, "CheckUpgradePackageInfo 任务已取消");
                    return;
                }
            }
            catch (Exception e)
            {
                // Errors other than cancellation are logged, and the method still sets the final
                // view from whatever rows were added.
                NLogHelper.LogError(LogModuleType.Device, "CheckUpgradePackageInfo 取消任务的异常：", e);
                if (cancellationTokenSource.IsCancellationRequested)
                {
                    return;
                }
            }

            // An empty list means no device accepted the package, so the up-to-date view shows;
            // otherwise the device list shows.
            if (!UpgradeDeviceList.Any())
            {
                UpgradeContentShowType = UpgradeContentShowType.UpToDate;
            }
            else
            {
                UpgradeContentShowType = UpgradeContentShowType.None;
            }
        }

        /// <summary>
        /// Chooses the upgrade or degrade check from the current mode; any other mode, including
        /// online, yields Failed, which CheckUpgradePackageInfo drops.
        /// </summary>
        private async Task<CheckIsCanUpgradeResult> ExecuterCheckUpgrade(DeviceModel item,
            PkgVersionInfoModel pkgVersionInfoModel)
        {
            if (_upgradeMethodType == UpgradeMethodType.LocalUpgrade)
            {
                return await ExecuterCheckIsCanUpgrade(item, pkgVersionInfoModel);
            }

            if (_upgradeMethodType == UpgradeMethodType.LocalDegrade)
            {
                return await ExecuterCheckIsCanDegrade(item, pkgVersionInfoModel);
            }

            NLogHelper.LogError(LogModuleType.Device, $"ExecuterCheckUpgrade {item.Sn} 错误的升级类型");
            return CheckIsCanUpgradeResult.Failed;
        }

        /// <summary>
        /// 执行置顶命令，点对点检查升级结果
        /// </summary>
        /// <param name="item">设备</param>
        /// <param name="pkgVersionInfoModel">上传包版本</param>
        /// <returns></returns>
        private static Task<CheckIsCanUpgradeResult> ExecuterCheckIsCanUpgrade(DeviceModel item,
            PkgVersionInfoModel pkgVersionInfoModel)
        {
            // Builds an executor for this one device and passes it the package version, the raw
            // description JSON, the system-package flag and the supported products.
            var bll = new UpgradeExecuter(item);
            return bll.CheckIsCanUpgrade(pkgVersionInfoModel.PkgVersion, pkgVersionInfoModel.Content,
                pkgVersionInfoModel.IsSystemPackage, pkgVersionInfoModel.CommonSupportProducts);
        }

        /// <summary>
        /// 执行置顶命令，点对点检查是否可以降级
        /// </summary>
        /// <param name="item">当前设备</param>
        /// <param name="pkgVersionInfoModel">上传包版本</param>
        /// <returns></returns>
        private static async Task<CheckIsCanUpgradeResult> ExecuterCheckIsCanDegrade(DeviceModel item,
            PkgVersionInfoModel pkgVersionInfoModel)
        {
            // Unlike the upgrade check, the degrade check receives only the raw description JSON
            // and the supported products.
            var bll = new DegradeExecuter(item);
            return await bll.CheckIsCanDegrade(pkgVersionInfoModel.Content,
                pkgVersionInfoModel.CommonSupportProducts);
        }

        /// <summary>
        /// 解析升级包 package_description.json
        /// </summary>
        /// <param name="filePath">文件路径</param>
        /// <param name="pkgVersionInfoModel"></param>
        /// <returns>true:解析成功 false:解析失败</returns>
        private static bool Analysis(string filePath, out PkgVersionInfoModel? pkgVersionInfoModel)
        {
            // The out value starts as an empty model and stays that way on failure, so callers
            // must test the returned bool, as SelectedUpgradeFile does.
            pkgVersionInfoModel = new PkgVersionInfoModel();
            //获取ZIP文件是否包含特定文件
            if (GetZipContent(filePath, "package_description.json", out var content))
            {
                //反序列化json
                var result = iJsonConvert.DeserializeObject<PkgVersionInfoModel>(content);
                // On success the model keeps the raw JSON text in Content, which the upgrade and
                // degrade checks pass on to their executors.
                if (result != null)
                {
                    pkgVersionInfoModel = result;
                    pkgVersionInfoModel.Content = content;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 显示在线升级器
        /// </summary>
        private async Task ShowOnlineUpgrade()
        {
            // Hides the package area, locks the screen and shows loading before the cloud query;
            // IsOperational is set back to true at the end on every path, including after
            // exceptions.
            IsShowUpgradePackageCheck = false;
            IsOperational = false;
            UpgradeContentShowType = UpgradeContentShowType.Loading;
            try
            {
                var cancellationTokenSource = new CancellationTokenSource();
                _cancellationTokenSource = cancellationTokenSource;
                // An empty or whitespace domain URL skips the cloud query and shows the no-network
                // view.
                var node = CommonUrl.DomainUrl;
                if (!cancellationTokenSource.IsCancellationRequested)
                {
                    if (!string.IsNullOrWhiteSpace(node))
                    {
                        await GetOnlineUpgradePackage(node, cancellationTokenSource);
                    }
                    else
                    {
                        NLogHelper.LogInfo(LogModuleType.Device, $"设备固件检测 跳过：云端节点未就绪");
                        UpgradeContentShowType = UpgradeContentShowType.NotNetwork;
                    }
                }
            }
            catch (Exception e)
            {
                // A TaskCanceledException is only logged and leaves the current view unchanged;
                // any other error shows the no-network view.
                if (e is TaskCanceledException)
                {
                    NLogHelper.LogError(LogModuleType.Device, $"{GetHashCode()} ShowOnlineUpgrade 任务取消的异常:", e);
                }
                else
                {
                    NLogHelper.LogError(LogModuleType.Device, $"{GetHashCode()} ShowOnlineUpgrade 其他异常:", e);
                    UpgradeContentShowType = UpgradeContentShowType.NotNetwork;
                }
            }

            IsOperational = true;
        }

        /// <summary>
        /// 从云端获取升级包
        /// </summary>
        private async Task GetOnlineUpgradePackage(string node, CancellationTokenSource cancellationTokenSource)
        {
            // Asks the cloud node for each device's package, up to 50 devices at a time, with the
            // same cancellation rules as the local check.
            if (_deviceModels.Count == 0)
                return;
            var options = new ParallelOptions()
            {
                MaxDegreeOfParallelism = MAX_CONCURRENCY,
                CancellationToken = cancellationTokenSource.Token
            };
            try
            {
                // Each device's callback-based package query is awaited through RunWithParamSync
                // with the loop's token. A device is listed only if the result reports success
                // with data and this scan is not cancelled, and it gets the default Can result.
                await Parallel.ForEachAsync(_deviceModels.ToList(), options, async (item, ct) =>
                {
                    var updateData = await
                        TaskAsyncHelper.RunWithParamSync<ResultData<GetUpgradePackageResult>>(req =>
                        {
                            ExecuterGetUpgradePackafeInfo(req, item, node);
                        }, ct);
                    if (!cancellationTokenSource.IsCancellationRequested)
                    {
                        NLogHelper.LogInfo(LogModuleType.Device, $"{item.Sn} 获取升级包信息：{updateData?.Message}");
                        if (updateData != null && updateData.IsSuccess &&
                            updateData.Data != null)
                        {
                            // 添加到升级设备列表
                            AddUpgradeDevice(item, updateData.Data);
                        }
                    }
                });
            }
            catch (Exception e)
            {
                // Cancellation surfaces here from ForEachAsync and is only logged; the token check
                // below then skips setting the final view.
                NLogHelper.LogError(LogModuleType.Device, "取消任务的异常：", e);
            }

            NLogHelper.LogInfo(LogModuleType.Device,
                $"GetOnlineUpgradePackage 任务是否取消：{cancellationTokenSource.IsCancellationRequested} 可以在线升级的设备数量：{UpgradeDeviceList.Count}");
            // A cancelled scan leaves the view to the scan that replaced it.
            if (cancellationTokenSource.IsCancellationRequested)
            {
                return;
            }

            if (!UpgradeDeviceList.Any())
            {
                UpgradeContentShowType = UpgradeContentShowType.UpToDate;
            }
            else
            {
                UpgradeContentShowType = UpgradeContentShowType.None;
            }
        }

        /// <summary>
        /// 执行获取升级包信息
        /// </summary>
        /// <param name="action">回调函数</param>
        /// <param name="item">设备</param>
        /// <param name="node">节点</param>
        private static void ExecuterGetUpgradePackafeInfo(
            Action<ResultData<GetUpgradePackageResult>> action, DeviceModel item, string node)
        {
            // Creates an executor for the device and hands it the callback; the result is
            // delivered only through action.
            var bll = new UpgradeExecuter(item);
            bll.GetUpgradePackafeInfo(node, action);
        }

        /// <summary>
        /// 添加升级设备，可以升级的设备
        /// </summary>
        /// <param name="deviceModel">设备</param>
        /// <param name="getUpgradePackageResult">GetUpgradePackage 结果内容</param>
        /// <param name="checkIsCanUpgradeResult">CheckIsCanUpgradeResult</param>
        private void AddUpgradeDevice(DeviceModel deviceModel, GetUpgradePackageResult getUpgradePackageResult,
            CheckIsCanUpgradeResult checkIsCanUpgradeResult = CheckIsCanUpgradeResult.Can)
        {
            // Rows are built and added through the dispatcher because the parallel scans call this
            // from worker threads and the collection is bound to the view. Invoke blocks the
            // worker until the row is added, and the add re-evaluates the custom-version tooltip.
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                var upgradeDevice = new UpgradeDeviceModel(deviceModel,
                    new UpgradePackageInfo(getUpgradePackageResult))
                {
                    IsNeedUpgradeTransitionalVersion = checkIsCanUpgradeResult is CheckIsCanUpgradeResult
                        .NeedUpgradeTransitionalVersion,
                    CheckIsCanUpgradeResult = checkIsCanUpgradeResult
                };
                UpgradeDeviceList.Add(upgradeDevice);
            }));
        }

        /// <summary>
        /// 升级结果发生变化
        /// </summary>
        private void OnUpgradeDeviceResultChanged(object? sender, MessageEventArgs e)
        {
            // Handler for UpgradeDeviceResultChanged. It acts only when the message carries the
            // serial number of a listed row that is now UpgradeSuccessed; for other states, the
            // buffered tracking type stays in place.
            if (e.Data is not string sn)
            {
                return;
            }

            var upgradeDevice =
                UpgradeDeviceList.FirstOrDefault(x => x.DeviceModel.Sn == sn);
            if (upgradeDevice == null)
            {
                return;
            }

            if (upgradeDevice.UpgradeState != UpgradeState.UpgradeSuccessed)
            {
                return;
            }

            // Falls back to the current method's type when no type was stored, for example for a
            // row whose upgrade was not started through AddUpgrading on this instance.
            var trackingType = _upgradeTrackingTypeBySn.TryGetValue(sn, out var bufferedType)
                ? bufferedType
                : GetSettingsOperationType(_upgradeMethodType);
            var value = BuildUpgradeTrackValue(upgradeDevice);
            SettingsTrackingHelper.Track(trackingType, value);
            // Removing the entry after tracking means each stored type is used for at most one
            // success report.
            _upgradeTrackingTypeBySn.Remove(sn);
        }

        private static string BuildUpgradeTrackValue(UpgradeDeviceModel upgradeDevice)
        {
            // Serializes to compact JSON such as {"P":"X1","SV":"1.0","TV":"2.0"}; null parts
            // become empty strings, so all three keys are always present.
            var data = new
            {
                P = upgradeDevice.ProductName ?? string.Empty,
                SV = upgradeDevice.TerminalMainVersion ?? string.Empty,
                TV = upgradeDevice.UpgradePackageInfo?.GetUpgradePackageResult1?.Version ?? string.Empty
            };

            return Newtonsoft.Json.JsonConvert.SerializeObject(data);
        }

        private static SettingsOperationType GetSettingsOperationType(UpgradeMethodType upgradeMethodType)
        {
            // Maps the screen's method to its tracking type; any method not listed falls back to
            // LocalUpgrade.
            return upgradeMethodType switch
            {
                UpgradeMethodType.LocalUpgrade => SettingsOperationType.LocalUpgrade,
                UpgradeMethodType.OnLine => SettingsOperationType.OnlineUpgrade,
                UpgradeMethodType.LocalDegrade => SettingsOperationType.OnlineDowngrade,
                _ => SettingsOperationType.LocalUpgrade
            };
        }


        /// <summary>
        /// 当升级状态发生变化
        /// </summary>
        private void OnUpgradeStateChanaged()
        {
            // While an upgrade is in progress the machine is kept awake; once nothing is
            // upgrading, sleep is allowed again.
            if (!IsNotUpgrading)
            {
                NLogHelper.LogInfo(LogModuleType.Device, $"阻止休眠");
                _sleepPreventer.PreventSleep();
            }
            else
            {
                NLogHelper.LogInfo(LogModuleType.Device, $"恢复休眠");
                _sleepPreventer.RecoverSleep();
            }
        }

        /// <summary>
        /// 计算升级数量
        /// </summary>
        private void RefreshUpgradeCount()
        {
            // Counts use only visible rows, but IsNotUpgrading looks at all rows. Visible rows
            // NotStart, NotStart, Upgrading, UpgradeFailed and UpgradeSuccessed give total 3,
            // failed 1 and success 1, and the Upgrading row makes IsNotUpgrading false. A hidden
            // Upgrading row would keep it false too.
            var visibilityItem = UpgradeDeviceList.Where(x => x.IsVisibility).ToList();
            UpgradeTotalCount = visibilityItem.Count(x => x.UpgradeState != UpgradeState.NotStart);
            UpgradeFailedCount = visibilityItem.Count(x => x.UpgradeState == UpgradeState.UpgradeFailed);
            UpgradeSuccessCount = visibilityItem.Count(x => x.UpgradeState == UpgradeState.UpgradeSuccessed);
            IsNotUpgrading = !UpgradeDeviceList.Any(x => !_noUpgradingStateList.Contains(x.UpgradeState));
        }

        /// <summary>
        /// 选择升级包文件时的初始目录：优先可用的缓存路径，否则桌面
        /// </summary>
        private static string ResolveUpgradeFileDialogInitialDirectory(string cachedPath)
        {
            // Falls back to the desktop when the cached path is blank, is a UNC or network-mapped
            // path, or no longer exists; a cached local folder that was deleted opens the dialog
            // on the desktop.
            var desktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            if (string.IsNullOrWhiteSpace(cachedPath))
            {
                return desktop;
            }
            if (FileHelper.IsUncOrNetworkMappedPath(cachedPath))
            {
                return desktop;
            }
            if (!Directory.Exists(cachedPath))
            {
                return desktop;
            }
            return cachedPath;
        }

        /// <summary>
        /// 获取Zip文件中指定的文件数据
        /// </summary>
        /// <param name="zipPath">Zip文件路径</param>
        /// <param name="fileName">指定的文件名</param>
        /// <param name="content">结果文本</param>
        /// <returns>true:有这个文件 false:没有这个文件</returns>
        private static bool GetZipContent(string zipPath, string fileName, out string content)
        {
            // content is empty on every false return. GetEntry matches the entry's full path
            // inside the archive, so the description file must sit at the archive root. A missing,
            // unreadable or non-zip file is caught and reported as false.
            content = string.Empty;
            try
            {
                using ZipArchive archive = ZipFile.OpenRead(zipPath);
                // 查找与传入文件名匹配的条目
                var entry = archive.GetEntry(fileName);
                if (entry != null)
                {
                    // The entry is read as text with StreamReader's default encoding, which is
                    // UTF-8 unless a byte order mark indicates otherwise.
                    using var reader = new StreamReader(entry.Open());
                    content = reader.ReadToEnd();
                }
                else
                {
                    NLogHelper.LogInfo(LogModuleType.Device, $"文件{fileName}不存在");
                    return false;
                }
            }
            catch (Exception e)
            {
                NLogHelper.LogError(LogModuleType.Device, "读取ZIP文件过程中发生错误: ", e);
                return false;
            }

            return true;
        }
    }
}
