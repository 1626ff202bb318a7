/*
 * Drives a 4G mobile-network panel for the device picked in the tree: it reads module, status and
 * configuration data through NetWorkService.Instance, shows them, and sends the user's changes
 * back. Read asks the service for the data and hands the answer to UpdateView on the WPF
 * dispatcher, which resets the panel flags and fills MobileNetworkModuleInfo and
 * MobileNetworkConfigInfo. Assigning MobileNetworkConfigInfo rebuilds ApnInfoComboBoxList, which
 * mirrors ConfigInfo.ApnInfos; the APN commands keep the two in step. Most write operations change
 * local state first, send the whole configuration, and undo the local change when the service
 * callback reports false. _isInit, _selectedApnInfoTemp and _originalDeviceKey are shared between
 * the setters, the commands and UpdateView.
 */
using Microsoft.Practices.Composite.Presentation.Commands;
using Brireria.Base.Log;
using Brireria.Base.Utils.Helper;
using Brireria.Bll.Device;
using Brireria.Bll.Model.Device;
using Brireria.Bll.Model.FourG;
using Brireria.Core.Device.Control.NetWork.model;
using Brireria.Core.Device.Model.FourG;
using Brireria.UI.Common.Component.Controls;
using Brireria.UI.Common.ViewModel;
using Brireria.UI.Device.ViewModel;
using Brireria.UI.MonitorControl.ViewModel.FourG;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Brireria.Base.Utils.Helper.Office;
using Brireria.Base.Utils.Helper.Office.Excel;
using Brireria.UI.MonitorControl.View.FourG;
using Task = System.Threading.Tasks.Task;
using FolderBrowserDialog = System.Windows.Forms.FolderBrowserDialog;

namespace Brireria.UI.MonitorControl.ViewModel.UserControlViewMode
{
    /// <summary>
    /// View model for the 4G page; it reacts to tree selection through OnTreeItemSelectChanged and
    /// exposes commands whose can-execute delegates all return true.
    /// </summary>
    public class FourGViewModel : Brireria.UI.Common.ViewModel.UiDeviceSelectedViewModel
    {
        /// <summary>
        /// Set by Read and cleared at the end of UpdateView, so it stays true from the request
        /// until the dispatcher has applied the answer.
        /// </summary>
        private bool _isReading = false;

        public bool IsReading
        {
            get { return _isReading; }
            set { SetProperty(ref _isReading, value); }
        }

        /// <summary>
        /// Replaced with a new instance on each UpdateView rather than mutated, except for the
        /// SetSimCardNotRecognizedForEntitySim call on the unrecognised-SIM path.
        /// </summary>
        private MobileNetworkStatusInfo _mobileNetworkStatusInfo = null;

        public MobileNetworkStatusInfo MobileNetworkStatusInfo
        {
            get { return _mobileNetworkStatusInfo; }
            set { SetProperty(ref _mobileNetworkStatusInfo, value); }
        }


        /// <summary>
        /// Taken from MobileNetworkModuleInfo.IsShowSelf on each successful read;
        /// ApplyDeviceKeyCommand does nothing while it is false.
        /// </summary>
        private bool _isShowModuleInfo = false;

        public bool IsShowModuleInfo
        {
            get { return _isShowModuleInfo; }
            set { SetProperty(ref _isShowModuleInfo, value); }
        }

        /// <summary>
        /// Comes either from a SimCardNotRecognizedResult or from an AllInfoResult; the device-key
        /// text the user edits lives on this object.
        /// </summary>
        private MobileNetworkModuleInfo _mobileNetworkModuleInfo = null;

        public MobileNetworkModuleInfo MobileNetworkModuleInfo
        {
            get { return _mobileNetworkModuleInfo; }
            set { SetProperty(ref _mobileNetworkModuleInfo, value); }
        }
        
        /// <summary>
        /// Device key as last read from the device or last written successfully;
        /// ApplyDeviceKeyCommand compares against it to skip sending an unchanged key.
        /// </summary>
        private string _originalDeviceKey = null;

        /// <summary>
        /// True while a SetDeviceKey request is outstanding; it is cleared in the callback on both
        /// the success and failure paths.
        /// </summary>
        private bool _deviceKeyIsSetting = false;

        public bool DeviceKeyIsSetting
        {
            get { return _deviceKeyIsSetting; }
            set { SetProperty(ref _deviceKeyIsSetting, value); }
        }

        /// <summary>
        /// Only UpdateView(AllInfoResult) sets this to true; every UpdateView call first resets it
        /// to false.
        /// </summary>
        private bool _isShowMobileNetworkInfo = false;

        public bool IsShowMobileNetworkInfo
        {
            get { return _isShowMobileNetworkInfo; }
            set { SetProperty(ref _isShowMobileNetworkInfo, value); }
        }

        /// <summary>
        /// Holds the APN list, airplane-mode and mobile-data flags; the APN, airplane and
        /// mobile-data commands all send this same object to the service.
        /// </summary>
        private MobileNetworkConfigInfo _mobileNetworkConfigInfo = null;

        /// <summary>
        /// Raised only while the config setter selects the current APN, so the SelectedApnInfo
        /// setter skips ConnectApn for a selection that the device already uses.
        /// </summary>
        private bool _isInit = false;

        /// <summary>
        /// Setting this replaces the whole drop-down list, so any ComboBoxMenuItem references held
        /// elsewhere stop matching items in ApnInfoComboBoxList.
        /// </summary>
        public MobileNetworkConfigInfo MobileNetworkConfigInfo
        {
            get { return _mobileNetworkConfigInfo; }
            set
            {
                // Notification goes out before the list is rebuilt, so bindings to the config see
                // the new object while the drop-down still holds the old items for a moment.
                SetProperty(ref _mobileNetworkConfigInfo, value);
                // Clearing on every assignment, including null, means a null config leaves an
                // empty drop-down.
                ApnInfoComboBoxList.Clear();
                if (value?.ApnInfos != null)
                {
                    // User-defined entries can be edited and deleted; built-in entries can only be
                    // probed, so each item has either CanEdit and CanDelete set or CanProbe set,
                    // never both.
                    foreach (var apnInfo in value.ApnInfos)
                    {
                        ApnInfoComboBoxList.Add(new ComboBoxMenuItem()
                        {
                            Name = apnInfo.CarrierName,
                            Data = apnInfo,
                            Value = apnInfo.Apn,
                            CanDelete = apnInfo.IsUserDefined,
                            CanEdit = apnInfo.IsUserDefined,
                            IsCustom = true,
                            CanProbe = !apnInfo.IsUserDefined
                        });
                    }
                }

                // The current APN is matched with == against each item's Data; when nothing
                // matches, SelectedApnInfo becomes null and UsedApnName shows "--". When
                // value.ApnInfo is null the selection is left as it was.
                if (value?.ApnInfo != null)
                {
                    // The flag is set and cleared around a single assignment, so only this
                    // selection bypasses ConnectApn.
                    _isInit = true;
                    SelectedApnInfo = ApnInfoComboBoxList.FirstOrDefault(x => x.Data == value.ApnInfo);
                    _isInit = false;
                }
            }
        }

        /// <summary>
        /// Mirror of MobileNetworkConfigInfo.ApnInfos for the drop-down; each item keeps its
        /// ApnInfo in Data, and the APN commands find entries through that reference.
        /// </summary>
        private ObservableCollection<Brireria.UI.Common.Component.Controls.ComboBoxMenuItem>
            _apnInfoComboBoxList =
                new ObservableCollection<Brireria.UI.Common.Component.Controls.ComboBoxMenuItem>();

        public ObservableCollection<Brireria.UI.Common.Component.Controls.ComboBoxMenuItem> ApnInfoComboBoxList
        {
            get { return _apnInfoComboBoxList; }
            set { SetProperty(ref _apnInfoComboBoxList, value); }
        }

        /// <summary>
        /// Bound selection; a change made by the user sends an APN switch to the device and is
        /// rolled back if the switch fails.
        /// </summary>
        private Brireria.UI.Common.Component.Controls.ComboBoxMenuItem _selectedApnInfo = null;
        /// <summary>
        /// Selection held before the latest user change; the rollback delegate given to ConnectApn
        /// restores it.
        /// </summary>
        private Brireria.UI.Common.Component.Controls.ComboBoxMenuItem _selectedApnInfoTemp = null;

        /// <summary>
        /// In the non-init path the new item shows at once and the device is asked to use it; on
        /// failure the rollback puts the old item back.
        /// </summary>
        public Brireria.UI.Common.Component.Controls.ComboBoxMenuItem SelectedApnInfo
        {
            get { return _selectedApnInfo; }
            set
            {
                // UsedApnName is updated before the _isInit check, so a programmatic selection
                // also refreshes the label; a null item shows "--".
                UsedApnName = value?.Name ?? "--";
                if (_isInit)
                {
                    SetProperty(ref _selectedApnInfo, value);
                    return;
                }

                // Captured before SetProperty overwrites the field; otherwise the rollback could
                // not find the previous selection.
                _selectedApnInfoTemp = _selectedApnInfo;

                SetProperty(ref _selectedApnInfo, value);

                // The rollback writes the field through SetProperty rather than through this
                // setter, so restoring the old item does not start another ConnectApn.
                ConnectApn(value, () =>
                {
                    // Example: A is selected, the user picks B and the device rejects it; the
                    // field goes back to A and UsedApnName shows A's CarrierName again.
                    SetProperty(ref _selectedApnInfo, _selectedApnInfoTemp);
                    UsedApnName = _selectedApnInfoTemp?.Name ?? "--";
                });
            }
        }
        
        /// <summary>
        /// Recomputed from MobileNetworkConfigInfo.IsCanAddApn after each read, add and delete,
        /// whatever the outcome of the request.
        /// </summary>
        private bool _isShowAddApn = false;

        public bool IsShowAddApn
        {
            get { return _isShowAddApn; }
            set { SetProperty(ref _isShowAddApn, value); }
        }

        /// <summary>
        /// Text label of the active APN, kept apart from SelectedApnInfo so it can show "--" when
        /// no item is selected.
        /// </summary>
        private string _usedApnName;

        public string UsedApnName
        {
            get { return _usedApnName; }
            set { SetProperty(ref _usedApnName, value); }
        }
        
        /// <summary>
        /// Cleared by ConnectApn and DeleteApnInfo before the request and set again in their
        /// callbacks; the add and edit paths leave it unchanged.
        /// </summary>
        private bool _isApnsEnabled = true;

        /// <summary>
        /// Apn是否可用（设置中时禁用）
        /// </summary>
        public bool IsApnsEnabled
        {
            get { return _isApnsEnabled; }
            set { SetProperty(ref _isApnsEnabled, value); }
        }

       
        /// <summary>
        /// Copied from AllInfoResult.IsEntitySim and passed to GetFourGMobileNetStatus during
        /// detection.
        /// </summary>
        private bool _isEntitySim = false;

        public bool IsEntitySim
        {
            get { return _isEntitySim; }
            set { SetProperty(ref _isEntitySim, value); }
        }
        
        /// <summary>
        /// Covers the time between OnDetection sending its request and its callback showing the
        /// result.
        /// </summary>
        private bool _isDetecting = false;

        public bool IsDetecting
        {
            get { return _isDetecting; }
            set { SetProperty(ref _isDetecting, value); }
        }
        
        /// <summary>
        /// The status starts as None so bindings have a non-null object before the first read.
        /// </summary>
        public FourGViewModel() : base(false)
        {
            this.MobileNetworkStatusInfo = new MobileNetworkStatusInfo( MobileNetworkStatus.None);
        }


        /// <summary>
        /// Triggers a full read when the view loads; each get of this and the other command
        /// properties builds a new DelegateCommand.
        /// </summary>
        public System.Windows.Input.ICommand LoadedCommand
        {
            get
            {
                return new Microsoft.Practices.Composite.Presentation.Commands.DelegateCommand<object>(
                    delegate(object res)
                    {
                        Read();
                    }, delegate(object arg)
                    {
                        return true;
                    });
            }
        }


        /// <summary>
        /// Exports the module IMEI with its alias to an Excel file in a folder the user chooses,
        /// and reports success or failure through ResultBox.
        /// </summary>
        public System.Windows.Input.ICommand CopyIMEICommand
        {
            get
            {
                return new Microsoft.Practices.Composite.Presentation.Commands.DelegateCommand<object>(
                    delegate(object res)
                    {
                        // A null module and a blank IMEI both take the else branch, which logs and
                        // shows the copy-failed message without opening a dialog.
                        if (!string.IsNullOrWhiteSpace(MobileNetworkModuleInfo?.MobileImei))
                        {
                            try
                            {
                                // Cancelling the folder dialog ends the command with no message,
                                // because only DialogResult.OK leads to the export.
                                var folderBrowserDialog = new FolderBrowserDialog();

                                if (folderBrowserDialog.ShowDialog() ==
                                    System.Windows.Forms.DialogResult.OK)
                                {
                                    // The file name carries a 14-digit local timestamp down to the
                                    // second, so two exports within the same second target the
                                    // same path.
                                    string filePath =
                                        $@"{folderBrowserDialog.SelectedPath}\IMEI_{DateTime.Now:yyyyMMddHHmmss}.xlsx";

                                    // A one-row collection is exported; the last argument is
                                    // passed as an empty string.
                                    ExcelHelperByNPOI.ExportXlsx(
                                        new ObservableCollection<ExportModuleInfo>()
                                        {
                                            new ExportModuleInfo(MobileNetworkModuleInfo.MobileImei,MobileNetworkModuleInfo.AliasName)
                                        }, filePath, string.Empty);

                                    Common.View.ResultBox.Instance.ShowResult(
                                        ResourceDictionaryManager.GetResource(
                                            "MobileNetwork_CopySuccess"),
                                        UI.Common.Enum.ResultType.Success, 3);
                                }
                            }
                            catch (Exception e)
                            {
                                // Any exception from the dialog or the export lands here, so a
                                // failed write shows the same message as an empty IMEI.
                                NLogHelper.LogError(LogModuleType.Ui, $"复制 IMEI异常", e);
                                Brireria.UI.Common.View.ResultBox.Instance.ShowResult(
                                    ResourceDictionaryManager.GetResource(
                                        "MobileNetwork_CopyFailed"),
                                    UI.Common.Enum.ResultType.Error, 3);
                            }
                        }
                        else
                        {
                            // Logged at info level because an empty IMEI is treated as a
                            // user-facing failure rather than an error.
                            NLogHelper.LogInfo(LogModuleType.Ui, "IMEI为空");
                            Brireria.UI.Common.View.ResultBox.Instance.ShowResult(
                                ResourceDictionaryManager.GetResource(
                                    "MobileNetwork_CopyFailed"),
                                UI.Common.Enum.ResultType.Error, 3);
                        }
                    }, delegate(object arg)
                    {
                        return true;
                    });
            }
        }
        
        
        /// <summary>
        /// Writes the edited device key to the device, but only when the module panel is shown and
        /// the key is non-blank and differs from the last known value.
        /// </summary>
        public System.Windows.Input.ICommand ApplyDeviceKeyCommand
        {
            get
            {
                return new Microsoft.Practices.Composite.Presentation.Commands.DelegateCommand<object>(
                    delegate(object res)
                    {
                        // With the module panel hidden the command returns silently, with no log
                        // and no message.
                        if (!IsShowModuleInfo)
                        {
                            return;
                        }

                        if (MobileNetworkModuleInfo == null)
                        {
                            NLogHelper.LogInfo(LogModuleType.Ui, "DeviceKey 应用时模块信息为空，跳过处理");
                            return;
                        }

                        // A null key is normalised to empty so the blank check and the comparison
                        // below have no null case.
                        var currentDeviceKey = MobileNetworkModuleInfo.DeviceKey ?? string.Empty;

                        if (string.IsNullOrWhiteSpace(currentDeviceKey))
                        {
                            NLogHelper.LogInfo(LogModuleType.Ui, "DeviceKey 为空，跳过应用");
                            return;
                        }

                        // The comparison is ordinal and untrimmed: with a baseline of "abc",
                        // typing "abc " counts as a change and is sent, while "abc" is skipped.
                        if (string.Equals(currentDeviceKey, _originalDeviceKey ?? string.Empty,
                                StringComparison.Ordinal))
                        {
                            NLogHelper.LogDebug("DeviceKey 未变化，跳过应用");
                            return;
                        }


                        // Raised before the asynchronous call; the callback clears it whether the
                        // call succeeds or fails.
                        DeviceKeyIsSetting = true;

                        // currentDeviceKey is captured by the lambda, so the baseline is set to
                        // the value that was sent even if the text changes meanwhile.
                        NetWorkService.Instance.SetDeviceKey(currentDeviceKey,
                            (bool result) =>
                            {
                                if (result)
                                {
                                    Common.View.ResultBox.Instance.ShowResult(
                                        ResourceDictionaryManager.GetResource(
                                            "Debug_SetSuccessTip"),
                                        UI.Common.Enum.ResultType.Success, 3);
                                    // Moving the baseline only on success means a rejected key can
                                    // be applied again without retyping; on failure the edited
                                    // text stays in place.
                                    _originalDeviceKey = currentDeviceKey;
                                }
                                else
                                {
                                    NLogHelper.LogInfo(LogModuleType.Ui, "DeviceKey设置失败");
                                    Common.View.ResultBox.Instance.ShowResult(
                                        ResourceDictionaryManager.GetResource(
                                            "ScreenCtl_SetReturnErrorCode"),
                                        UI.Common.Enum.ResultType.Error, 3);
                                }
                                // Cleared after the message so the busy state covers the whole
                                // exchange.
                                DeviceKeyIsSetting = false;
                            });

                    }, delegate(object arg)
                    {
                        return true;
                    });
            }
        }
        
        /// <summary>
        /// Sends the current IsAirplaneModeEnable value to the device; on failure the flag is
        /// inverted so it returns to the opposite of what was sent.
        /// </summary>
        public System.Windows.Input.ICommand ApplyAirplaneModeCommand
        {
            get
            {
                return new Microsoft.Practices.Composite.Presentation.Commands.DelegateCommand<object>(
                    delegate(object res)
                    {
                        if (MobileNetworkConfigInfo != null)
                        {
                            // Only the flag is passed here, whereas the mobile-data and APN
                            // commands send the whole config object.
                            NetWorkService.Instance.SetFligthMode(MobileNetworkConfigInfo.IsAirplaneModeEnable,
                                (a) =>
                                {
                                    if (a)
                                    {
                                        Common.View.ResultBox.Instance.ShowResult(
                                            ResourceDictionaryManager.GetResource(
                                                "MobileNetwork_AirplaneModeApplySuccess"),
                                            UI.Common.Enum.ResultType.Success, 3);
                                    }
                                    else
                                    {
                                        NLogHelper.LogInfo(LogModuleType.Ui, "飞行模式设置失败");
                                        // Inverting rather than storing the old value means the
                                        // rollback depends on a single toggle having happened
                                        // since the last successful apply.
                                        MobileNetworkConfigInfo.IsAirplaneModeEnable =
                                            !MobileNetworkConfigInfo.IsAirplaneModeEnable;
                                        Common.View.ResultBox.Instance.ShowResult(
                                            ResourceDictionaryManager.GetResource(
                                                "ScreenCtl_SetReturnErrorCode"),
                                            UI.Common.Enum.ResultType.Error, 3);
                                    }
                                });
                        }
                        else
                        {
                            NLogHelper.LogInfo(LogModuleType.Ui, "网络配置信息为空");
                            Common.View.ResultBox.Instance.ShowResult(
                                ResourceDictionaryManager.GetResource(
                                    "ScreenCtl_SetReturnErrorCode"),
                                UI.Common.Enum.ResultType.Error, 3);
                        }
                    }, delegate(object arg)
                    {
                        return true;
                    });
            }
        }

        /// <summary>
        /// Sends the whole config through SetCongfiguation after the mobile-data switch changes,
        /// inverting IsMobileDataOpen if the device rejects it.
        /// </summary>
        public System.Windows.Input.ICommand ApplyMobileDataCommand
        {
            get
            {
                return new Microsoft.Practices.Composite.Presentation.Commands.DelegateCommand<object>(
                    delegate(object res)
                    {
                        if (MobileNetworkConfigInfo != null)
                        {
                            // Other unsent edits in MobileNetworkConfigInfo go to the device
                            // together with the mobile-data flag.
                            NetWorkService.Instance.SetCongfiguation(MobileNetworkConfigInfo, (a) =>
                            {
                                if (a)
                                {
                                    Common.View.ResultBox.Instance.ShowResult(
                                        ResourceDictionaryManager.GetResource(
                                            "MobileNetwork_MobileDataApplySuccess"),
                                        UI.Common.Enum.ResultType.Success, 3);
                                }
                                else
                                {
                                    NLogHelper.LogInfo(LogModuleType.Ui, "移动数据设置失败");
                                    // Only the mobile-data flag is rolled back; any other field
                                    // sent in the same config keeps its local value.
                                    MobileNetworkConfigInfo.IsMobileDataOpen =
                                        !MobileNetworkConfigInfo.IsMobileDataOpen;
                                    Common.View.ResultBox.Instance.ShowResult(
                                        ResourceDictionaryManager.GetResource(
                                            "ScreenCtl_SetReturnErrorCode"),
                                        UI.Common.Enum.ResultType.Error, 3);
                                }
                            });
                        }
                        else
                        {
                            NLogHelper.LogInfo(LogModuleType.Ui, "网络配置信息为空");
                            Common.View.ResultBox.Instance.ShowResult(
                                ResourceDictionaryManager.GetResource(
                                    "ScreenCtl_SetReturnErrorCode"),
                                UI.Common.Enum.ResultType.Error, 3);
                        }
                    }, delegate(object arg)
                    {
                        return true;
                    });
            }
        }

        /// <summary>
        /// Marks the chosen APN as used, sends the config, and on failure restores the IsUsed flags
        /// and runs the caller's rollback.
        /// </summary>
        private void ConnectApn(Brireria.UI.Common.Component.Controls.ComboBoxMenuItem menuItem, System.Action action)
        {
            // A null item, such as the selection becoming null when the list is rebuilt, returns
            // before any rollback or request.
            if (menuItem == null)
            {
                return;
            }

            // When the config is null or the item's Data is not an ApnInfo, control reaches the
            // log at the end and the rollback runs, so the drop-down goes back to its previous
            // item.
            if (MobileNetworkConfigInfo != null)
            {
                if (menuItem.Data is ApnInfo apnInfo)
                {
                    // Only the first entry with IsUsed set is cleared; the local config is made to
                    // hold a single used APN before it is sent.
                    var oldApnInfo = MobileNetworkConfigInfo.ApnInfos.FirstOrDefault(x => x.IsUsed);
                    if (oldApnInfo != null)
                    {
                        oldApnInfo.IsUsed = false;
                    }

                    // Selecting the entry that is already in use clears and sets the same object,
                    // so it still ends up used and a request is still sent.
                    apnInfo.IsUsed = true;

                    // Disabling the APN controls stops the user from starting another switch
                    // before this callback re-enables them.
                    IsApnsEnabled = false;
                    NetWorkService.Instance.SetAPNInfo(MobileNetworkConfigInfo, (res) =>
                    {
                        if (res)
                        {
                            Common.View.ResultBox.Instance.ShowResult(
                                ResourceDictionaryManager.GetResource(
                                    "MobileNetwork_ApnApplySuccess"),
                                UI.Common.Enum.ResultType.Success,
                                3);
                        }
                        else
                        {
                            NLogHelper.LogInfo(LogModuleType.Ui, "apn设置失败");

                            // Flags are restored in reverse: the earlier entry is used again and
                            // the new one is not, returning the local list to its state before the
                            // request.
                            if (oldApnInfo != null)
                            {
                                oldApnInfo.IsUsed = true;
                            }

                            apnInfo.IsUsed = false;
                            // The rollback restores SelectedApnInfo and UsedApnName before the
                            // error message shows.
                            action.Invoke();
                            Common.View.ResultBox.Instance.ShowResult(
                                ResourceDictionaryManager.GetResource(
                                    "ScreenCtl_SetReturnErrorCode"),
                                UI.Common.Enum.ResultType.Error, 3);
                        }

                        IsApnsEnabled = true;
                    });
                    // Returning here keeps the fall-through path for null config or non-ApnInfo
                    // data only.
                    return;
                }
            }

            // Reached only when the config is null or the item carries no ApnInfo; the same
            // rollback runs so the drop-down is not left on an unapplied choice.
            NLogHelper.LogInfo(LogModuleType.Ui, "网络配置信息为空");
            action.Invoke();
        }

        /// <summary>
        /// Opens a modal editor for a new APN; confirming appends it to the config and sends the
        /// whole list.
        /// </summary>
        public System.Windows.Input.ICommand AddApnCommand
        {
            get
            {
                return new Microsoft.Practices.Composite.Presentation.Commands.DelegateCommand<object>(
                    delegate(object res)
                    {
                        if (MobileNetworkConfigInfo != null)
                        {
                            // The first argument is true here and false in the edit and probe
                            // commands; a copy of every existing Apn string goes along with it.
                            var apnInfoViewModel =
                                new Brireria.UI.MonitorControl.ViewModel.FourG.ApnInfoViewModel(true,
                                    new System.Collections.Generic.List<string>(
                                        MobileNetworkConfigInfo.ApnInfos.Select(x => x.Apn)), null);
                            var apnInfoWindow = new ApnInfoWindow();
                            apnInfoWindow.DataContext = apnInfoViewModel;
                            // ConfirmAction gets the new ApnInfo and a callback; the callback
                            // receives the device result, so the dialog learns whether the save
                            // worked.
                            apnInfoViewModel.ConfirmAction = (result, callback) =>
                            {
                                // The entry is appended before sending so the request includes it,
                                // and removed again on failure.
                                MobileNetworkConfigInfo.ApnInfos.Add(result);
                                NetWorkService.Instance.SetAPNInfo(MobileNetworkConfigInfo, (b) =>
                                {
                                    callback.Invoke(b);
                                    // The drop-down item is added only after the device accepts,
                                    // so a failed add never shows in the list.
                                    if (b )
                                    {
                                        Common.View.ResultBox.Instance.ShowResult(
                                            ResourceDictionaryManager.GetResource(
                                                "MobileNetwork_ApnAddSuccess"),
                                            UI.Common.Enum.ResultType.Success,
                                            3);
                                        ApnInfoComboBoxList.Add(new ComboBoxMenuItem()
                                        {
                                            Name = result.CarrierName,
                                            Data = result,
                                            Value = result.Apn,
                                            CanDelete = result.IsUserDefined,
                                            CanEdit = result.IsUserDefined,
                                            IsCustom = true,
                                            CanProbe = !result.IsUserDefined
                                        });
                                    }
                                    else
                                    {
                                        NLogHelper.LogInfo(LogModuleType.Ui, "apn设置失败");
                                        // The same instance that was added is removed, leaving
                                        // ApnInfos as it was before the attempt.
                                        MobileNetworkConfigInfo.ApnInfos.Remove(result);
                                        Common.View.ResultBox.Instance.ShowResult(
                                            ResourceDictionaryManager.GetResource(
                                                "ScreenCtl_SetReturnErrorCode"),
                                            UI.Common.Enum.ResultType.Error,
                                            3);
                                    }

                                    // Recomputed after both outcomes, since a successful add may
                                    // reach the limit that IsCanAddApn reflects.
                                    IsShowAddApn = MobileNetworkConfigInfo.IsCanAddApn;
                                });
                            };
                            // ShowDialog blocks until the window closes; the service calls made
                            // from ConfirmAction happen while it is open.
                            apnInfoWindow.ShowDialog();
                        }
                        else
                        {
                            NLogHelper.LogInfo(LogModuleType.Ui, "网络配置信息为空");
                        }
                    }, delegate(object arg)
                    {
                        return true;
                    });
            }
        }

        /// <summary>
        /// Opens the APN editor on the existing entry, with the current Apn list, and hands the
        /// confirmed data to EditApnConfirm.
        /// </summary>
        public System.Windows.Input.ICommand EditApnCommand
        {
            get
            {
                return new Microsoft.Practices.Composite.Presentation.Commands.DelegateCommand<object>(
                    delegate(object res)
                    {
                        if (MobileNetworkConfigInfo != null)
                        {
                            if (res is ComboBoxMenuItem menuItem)
                            {
                                if (menuItem.Data is ApnInfo apnInfo)
                                {
                                    var apnInfoViewModel =
                                        new Brireria.UI.MonitorControl.ViewModel.FourG.ApnInfoViewModel(false,
                                            new System.Collections.Generic.List<string>(
                                                MobileNetworkConfigInfo.ApnInfos.Select(x => x.Apn)),
                                            apnInfo);
                                    var apnInfoWindow = new ApnInfoWindow();
                                    apnInfoWindow.DataContext = apnInfoViewModel;
                                    // apnInfo is the object held in both the config list and the
                                    // drop-down item, so EditApnConfirm changes it in place.
                                    apnInfoViewModel.ConfirmAction = (a, callback) =>
                                    {
                                        EditApnConfirm(apnInfo, a, MobileNetworkConfigInfo, callback);
                                    };
                                    apnInfoWindow.ShowDialog();
                                    return;
                                }
                            }
                        }

                        NLogHelper.LogInfo(LogModuleType.Ui, "网络配置信息为空");
                    }, delegate(object arg)
                    {
                        return true;
                    });
            }
        }

        /// <summary>
        /// Applies newApnInfo onto oldApnInfo in place and sends the config; on failure oldApnInfo
        /// is restored from a copy made before the change.
        /// </summary>
        private void EditApnConfirm(ApnInfo oldApnInfo, ApnInfo newApnInfo,
            MobileNetworkConfigInfo mobileNetworkConfigInfo,
            System.Action<bool> callback)
        {
            // The copy is taken before UpdataApnInfo mutates oldApnInfo; without it the rollback
            // would have no earlier values to return to.
            ApnInfo apnInfoTemp = iJsonConvert.CopyObject(oldApnInfo);
            // When UpdataApnInfo returns false nothing is sent and the dialog callback is told
            // true, so the dialog treats it as success.
            if (oldApnInfo.UpdataApnInfo(newApnInfo))
            {
                NetWorkService.Instance.SetAPNInfo(mobileNetworkConfigInfo, (res) =>
                {
                    callback.Invoke(res);
                    if (res)
                    {
                        Common.View.ResultBox.Instance.ShowResult(
                            ResourceDictionaryManager.GetResource(
                                "MobileNetwork_ApnEditSuccess"),
                            UI.Common.Enum.ResultType.Success,
                            3);
                    }
                    else
                    {
                        NLogHelper.LogInfo(LogModuleType.Ui, "apn设置失败");
                        // Whether CarrierName changed has to be worked out before the restore
                        // below, which makes both objects equal again.
                        bool refresh = apnInfoTemp.CarrierName != oldApnInfo.CarrierName;
                        oldApnInfo.UpdataApnInfo(apnInfoTemp);

                        if (refresh)
                        {
                            // The drop-down Name was copied from CarrierName when the item was
                            // built, so it does not follow the restore and has to be set back by
                            // hand.
                            var item = ApnInfoComboBoxList.FirstOrDefault(x => oldApnInfo == x.Data);
                            if (item != null)
                            {
                                item.Name = apnInfoTemp.CarrierName;
                            }
                        }

                        Common.View.ResultBox.Instance.ShowResult(
                            ResourceDictionaryManager.GetResource(
                                "ScreenCtl_SetReturnErrorCode"),
                            UI.Common.Enum.ResultType.Error,
                            3);
                    }
                });
            }
            else
            {
                // No request is made on this path, and no message is shown.
                callback(true);
            }
        }

        /// <summary>
        /// Opens the APN window for a built-in entry for viewing; no ConfirmAction is set, so
        /// nothing from this window is written back.
        /// </summary>
        public System.Windows.Input.ICommand ProbeApnCommand
        {
            get
            {
                return new Microsoft.Practices.Composite.Presentation.Commands.DelegateCommand<object>(
                    delegate(object res)
                    {
                        if (MobileNetworkConfigInfo != null)
                        {
                            if (res is ComboBoxMenuItem menuItem)
                            {
                                if (menuItem.Data is ApnInfo apnInfo)
                                {
                                    var apnInfoViewModel =
                                        new Brireria.UI.MonitorControl.ViewModel.FourG.ApnInfoViewModel(false,
                                            new System.Collections.Generic.List<string>(
                                                MobileNetworkConfigInfo.ApnInfos.Select(x => x.Apn)),
                                            apnInfo);
                                    var apnInfoWindow = new ApnInfoWindow();
                                    apnInfoWindow.DataContext = apnInfoViewModel;
                                    // Modal like the add and edit windows; the command ends once
                                    // it closes.
                                    apnInfoWindow.ShowDialog();
                                    return;
                                }
                            }
                        }

                        NLogHelper.LogInfo(LogModuleType.Ui, "网络配置信息为空");
                    }, delegate(object arg)
                    {
                        return true;
                    });
            }
        }

        /// <summary>
        /// Asks for confirmation and then deletes the entry from the config and, if the device
        /// accepts, from the drop-down.
        /// </summary>
        public System.Windows.Input.ICommand DeleteApnCommand
        {
            get
            {
                return new Microsoft.Practices.Composite.Presentation.Commands.DelegateCommand<object>(
                    delegate(object res)
                    {
                        if (MobileNetworkConfigInfo != null)
                        {
                            if (res is ComboBoxMenuItem menuItem)
                            {
                                if (menuItem.Data is ApnInfo apnInfo)
                                {
                                    // The message names the APN's CarrierName through the
                                    // ApnInfo_DeleteApnTip format string.
                                    var dialogWindow = new Brireria.UI.Common.View.DialogWindow(true);
                                    // confirm starts true and only the cancel callback clears it,
                                    // so the delete goes ahead unless cancel is chosen.
                                    bool confirm = true;
                                    // The dialog is shown only when its DataContext is a
                                    // DialogBoxViewModel; in any other case the delete goes ahead
                                    // without a prompt.
                                    if (dialogWindow.DataContext is DialogBoxViewModel dialogBoxViewModel)
                                    {
                                        dialogBoxViewModel.SetDialogType(
                                            Brireria.UI.Common.Enum.DialogType.
                                                Warning_OkCancelBtn,
                                            string.Format(ResourceDictionaryManager.GetResource(
                                                "ApnInfo_DeleteApnTip"), apnInfo.CarrierName));
                                        dialogBoxViewModel.ConfirmCallback = () =>
                                        {
                                            confirm = true;
                                        };
                                        dialogBoxViewModel.CancelCallback = () =>
                                        {
                                            confirm = false;
                                        };
                                        dialogWindow.ShowDialog();
                                    }

                                    // ShowDialog is modal, so by this point the confirm or cancel
                                    // callback has already set the flag.
                                    if (!confirm)
                                    {
                                        return;
                                    }

                                    DeleteApnInfo(apnInfo, MobileNetworkConfigInfo, menuItem);
                                    return;
                                }
                            }
                        }

                        NLogHelper.LogInfo(LogModuleType.Ui, "网络配置信息为空");
                    }, delegate(object arg)
                    {
                        return true;
                    });
            }
        }

        /// <summary>
        /// Removes the entry from the config, sends the reduced list, and puts the entry back if
        /// the device rejects it; the callback is optional and no caller here passes one.
        /// </summary>
        private void DeleteApnInfo(ApnInfo apnInfo, MobileNetworkConfigInfo mobileNetworkConfigInfo,
            Brireria.UI.Common.Component.Controls.ComboBoxMenuItem comboBoxMenuItem, System.Action<bool> callback = null)
        {
            // The APN controls stay disabled until the callback, stopping a switch or a second
            // delete while the request is pending.
            IsApnsEnabled = false;
            // Removed before sending so that the request carries the list without it.
            mobileNetworkConfigInfo.ApnInfos.Remove(apnInfo);
            NetWorkService.Instance.SetAPNInfo(mobileNetworkConfigInfo, (res) =>
            {
                callback?.Invoke(res);

                if (res)
                {
                    Common.View.ResultBox.Instance.ShowResult(
                        ResourceDictionaryManager.GetResource(
                            "MobileNetwork_ApnDeleteSuccess"),
                        UI.Common.Enum.ResultType.Success,
                        3);
                    // The drop-down item is removed only on success; on failure it stays and still
                    // points at the re-added ApnInfo.
                    ApnInfoComboBoxList.Remove(comboBoxMenuItem);
                }
                else
                {
                    NLogHelper.LogInfo(LogModuleType.Ui, "apn删除失败");
                    // Add appends, so a restored entry goes at the end of ApnInfos rather than
                    // back to its former position.
                    mobileNetworkConfigInfo.ApnInfos.Add(apnInfo);
                    Common.View.ResultBox.Instance.ShowResult(
                        ResourceDictionaryManager.GetResource(
                            "ScreenCtl_SetReturnErrorCode"),
                        UI.Common.Enum.ResultType.Error,
                        3);
                }

                // Recomputed after both outcomes, because a successful delete can free room for a
                // new APN.
                IsShowAddApn = mobileNetworkConfigInfo.IsCanAddApn;
                IsApnsEnabled = true;
            });
        }

        /// <summary>
        /// Public entry point that starts the same full read as LoadedCommand and a
        /// device-selection change.
        /// </summary>
        public void OnRead()
        {
            Read();
        }

        /// <summary>
        /// Shows a three-tip prompt and runs OnDetection only if the user confirms; a null config
        /// logs and shows nothing.
        /// </summary>
        public void Detection()
        {
            if (MobileNetworkConfigInfo != null)
            {
                // GeneralListPromptBox shows the list of tips and a confirm text; detection starts
                // from its confirm action, not from this method.
                var view = new Brireria.UI.Common.View.GeneralListPromptBox();

                var promptInfos = new System.Collections.Generic.List<PromptInfo>()
                {
                    new PromptInfo()
                    {
                        PromptText = ResourceDictionaryManager.GetResource("MobileNetwork_FourG_StatusTip1")
                    },
                    new PromptInfo()
                    {
                        PromptText = ResourceDictionaryManager.GetResource("MobileNetwork_FourG_StatusTip2")
                    },
                    new PromptInfo()
                    {
                        PromptText = ResourceDictionaryManager.GetResource("MobileNetwork_FourG_StatusTip3")
                    }
                };
                var vm = new GeneralListPromptBoxVM(
                    new System.Collections.ObjectModel.ObservableCollection<PromptInfo>(promptInfos));
                vm.PromptConfirmText = ResourceDictionaryManager.GetResource("MobileNetwork_FourG_StatusTip");
                // A method group is passed, so OnDetection runs from the prompt's confirm action
                // while this view model is still its target.
                vm.ConfirmAction = OnDetection;
                view.DataContext = vm;
                view.ShowDialog();
            }
            else
            {
                NLogHelper.LogInfo(LogModuleType.Ui, "Detection 网络配置信息为空");
            }
        }

        /// <summary>
        /// Asks the service for a 4G link check and maps the returned status to one of four
        /// messages.
        /// </summary>
        private void OnDetection()
        {
            IsDetecting = true;
            // IsEntitySim, passed as the last argument, comes from the last successful
            // AllInfoResult.
            NetWorkService.Instance.GetFourGMobileNetStatus((MobileNetworkStatus res) =>
            {
                // LinkOK and WifiOK_SimcardOk count as success, the two SIM failures as failure,
                // LinkError and TimeOut_Sercive as an unknown outcome, and any other status as a
                // failed read.
                switch (res)
                {
                    case MobileNetworkStatus.LinkOK:
                    case MobileNetworkStatus.WifiOK_SimcardOk:
                        Brireria.UI.Common.View.ResultBox.Instance.ShowResult(
                            ResourceDictionaryManager.GetResource(
                                "MobileNetwork_FourG_Success"),
                            UI.Common.Enum.ResultType.Success, 3);
                        break;
                    case MobileNetworkStatus.SimFail:
                    case MobileNetworkStatus.SimFail_WifiOK:
                        Brireria.UI.Common.View.ResultBox.Instance.ShowResult(
                            ResourceDictionaryManager.GetResource(
                                "MobileNetwork_FourG_Failed"),
                            UI.Common.Enum.ResultType.Error, 3);
                        break;
                    case MobileNetworkStatus.LinkError:
                    case MobileNetworkStatus.TimeOut_Sercive:
                        Brireria.UI.Common.View.ResultBox.Instance.ShowResult(
                            ResourceDictionaryManager.GetResource(
                                "MobileNetwork_FourG_Unknown"),
                            UI.Common.Enum.ResultType.Warning, 3);
                        break;
                    default:
                        Brireria.UI.Common.View.ResultBox.Instance.ShowResult(
                            ResourceDictionaryManager.GetResource("MobileNetwork_ReadFailed"),
                            UI.Common.Enum.ResultType.Error, 3);
                        break;
                }

                IsDetecting = false;
            }, IsEntitySim);
        }
        

        /// <summary>
        /// Starts a full read; IsReading stays set until UpdateView has applied the answer on the
        /// UI thread.
        /// </summary>
        private void Read()
        {
            IsReading = true;
            NetWorkService.Instance.GetFourGInfo(
                (MobileNetworkStatus mobileNetworkStatus, GetFourGInfoBaseResult resultData) =>
                {
                    // Dispatcher.Invoke runs UpdateView on the WPF UI thread and blocks the
                    // calling thread until it finishes, so the bound properties and
                    // ObservableCollection change on that thread.
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        UpdateView(mobileNetworkStatus, resultData);
                    });
                });
        }

        /// <summary>
        /// Turns one read result into panel state: both panels are hidden first, then only the data
        /// that fits the status is shown.
        /// </summary>
        private void UpdateView(MobileNetworkStatus mobileNetworkStatus, GetFourGInfoBaseResult getFourGInfoBaseResult)
        {
            // A new status object is made from the raw status; the branches below may change it in
            // place or replace it with ModuleMessageReadingFailed.
            this.MobileNetworkStatusInfo = new MobileNetworkStatusInfo(mobileNetworkStatus);
            this.IsShowModuleInfo = false;
            this.IsShowMobileNetworkInfo = false;
            // None and DeviceNotFound skip the switch, leaving both panels hidden and the earlier
            // module and config objects unchanged.
            if (mobileNetworkStatus != MobileNetworkStatus.None &&
                mobileNetworkStatus != MobileNetworkStatus.DeviceNotFound)
            {
                switch (mobileNetworkStatus)
                {
                    // ModuleMessageReadingFailed shows only the status; module info, config and
                    // the device-key baseline keep their earlier values.
                    case MobileNetworkStatus.ModuleMessageReadingFailed:
                        break;
                    case MobileNetworkStatus.NotRecognizeSimCard:
                        if (getFourGInfoBaseResult is SimCardNotRecognizedResult simCardNotRecognizedResult)
                        {
                            this.MobileNetworkModuleInfo = simCardNotRecognizedResult.MobileNetworkModuleInfo;
                            // The baseline is reset with each read, so an edit that was never
                            // applied is no longer counted as a change.
                            _originalDeviceKey = MobileNetworkModuleInfo?.DeviceKey;
                            this.IsShowModuleInfo = this.MobileNetworkModuleInfo.IsShowSelf;

                            // With the module panel hidden, the status object is switched to its
                            // entity-SIM wording rather than showing module data.
                            if (!this.IsShowModuleInfo)
                            {
                                MobileNetworkStatusInfo.SetSimCardNotRecognizedForEntitySim();
                            }
                        }
                        else
                        {
                            // A result of the wrong type for this status is reported as a read
                            // failure instead of being shown.
                            this.MobileNetworkStatusInfo = new MobileNetworkStatusInfo(MobileNetworkStatus.ModuleMessageReadingFailed);
                        }

                        break;
                    default:
                        // Every status other than those handled above needs an AllInfoResult; any
                        // other result type downgrades the status to ModuleMessageReadingFailed.
                        if (getFourGInfoBaseResult is AllInfoResult allInfoResult)
                        {
                            UpdateView(allInfoResult);
                        }
                        else
                        {
                            this.MobileNetworkStatusInfo = new MobileNetworkStatusInfo(MobileNetworkStatus.ModuleMessageReadingFailed);
                        }

                        break;
                }
            }

            IsReading = false;
        }

        /// <summary>
        /// Applies a full result: module info and device-key baseline, then the config, which
        /// rebuilds the APN drop-down, then the panel flags.
        /// </summary>
        private void UpdateView(AllInfoResult allInfoResult)
        {
            this.MobileNetworkModuleInfo = allInfoResult.MobileNetworkModuleInfo;
            _originalDeviceKey = MobileNetworkModuleInfo?.DeviceKey;
            // The config setter runs with _isInit around the selection, so loading the device's
            // current APN sends no APN request.
            this.MobileNetworkConfigInfo = allInfoResult.MobileNetworkConfigInfo;
            IsEntitySim = allInfoResult.IsEntitySim;

            this.IsShowModuleInfo = this.MobileNetworkModuleInfo.IsShowSelf;

            this.IsShowMobileNetworkInfo = true;
            // Read after the config assignment so it uses the new object; a null config here would
            // throw.
            IsShowAddApn =  MobileNetworkConfigInfo.IsCanAddApn;
        }

        /// <summary>
        /// Tree callback: choosing a device points the service at it and reloads the panel, while
        /// choosing a group is only logged.
        /// </summary>
        protected override void OnTreeItemSelectChanged(TreeItemModel model)
        {
            NLogHelper.LogDebug(
                "选中变更了，4G，当前选中是:" + model?.Name);
            // Group nodes are not TreeDeviceItemModel, so they leave the service and the panel as
            // they were.
            if (model is TreeDeviceItemModel deviceModel)
            {
                // Called before Read so the service holds the newly selected device when the read
                // request goes out.
                NetWorkService.Instance.SetDeviceModel(deviceModel.DeviceModel);
                Read();
            }
            else
            {
                NLogHelper.LogDebug(
                    "选中分组，4G，不处理:" + model?.Name);
            }
        }
    }
}
