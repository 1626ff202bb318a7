/*
 * Runs group-wide control of display devices from a tree view. When the selection changes, it
 * gathers the group's visible devices and rebuilds DeviceControl, which maps each device to its
 * own set of play, screen, brightness and reboot repositories. Each batch command (brightness,
 * volume, screen on or black, resume, pause, play from start, reboot) goes through DeviceControl.
 * It shows a loading popup, clears the shared Details rows and sends one request per device. It
 * counts the callbacks and, on the last one, closes the popup and shows a success or failure
 * summary. Brightness and volume also pass through debouncers and per-kind finished flags, and are
 * skipped when the value matches the last fully successful one.
 */
using Brireria.UI.Common.View;
using brireria.Core.Device.Control;
using brireria.Core.Device.Control.Brightness;
using brireria.Core.Device.Control.Brightness.Model;
using brireria.Core.Device.Control.PlayControl;
using brireria.Core.Device.Control.PlayControl.Model;
using brireria.Core.Device.Control.Reboot;
using brireria.Core.Device.Control.ScreenStatus;
using brireria.Core.Device.Control.ScreenStatus.Model;
using brireria.Core.Device.Model.Protocol;
using Brireria.Bll.Model.Device;
using Brireria.UI.Common.ViewModel;
using Brireria.UI.MonitorControl.ViewModel.UserControlViewMode;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Practices.Composite.Presentation.Commands;
using Newtonsoft.Json;
using static brireria.Core.Device.Control.CommonModel.CommonEnum;
using Brireria.Base.TrackingPoint.Helper;
using Brireria.Base.TrackingPoint.Models.Enums;
using Brireria.Base.Utils.Helper;
using Brireria.UI.MonitorControl.Helper;

namespace Brireria.UI.Device.ViewModel
{
    /// <summary>
    /// Derives from UiDeviceSelectedViewModel and overrides its selection hooks to track the chosen
    /// group and its devices. All batch state lives in this one instance, so batches of different
    /// kinds share fields such as Details and the enable flags.
    /// </summary>
    public class SelectedGroupPageViewModel : UiDeviceSelectedViewModel
    {
        /// <summary>
        /// Shows "(n)", where n is GroupDeviceList.Count at the last rebuild. It reads "(0)" until
        /// the first device list arrives.
        /// </summary>
        private string _selectGroupCountText = "(0)";
        public string SelectGroupCountText
        {
            get { return _selectGroupCountText; }
            set { SetProperty(ref _selectGroupCountText, value); }
        }

        /// <summary>
        /// Backs HasDevice. Only UpdateTextByDeviceListChanged sets it, to true when the rebuilt
        /// list has at least one device.
        /// </summary>
        bool _hasDevice = false;
        /// <summary>
        /// Backs SelectGroup. It is assigned from UpdateGroupChildrenDevices and is used only for
        /// binding; the device set is not derived from it here.
        /// </summary>
        Brireria.Bll.Model.Device.TreeItemModel _selectGroup;
        private List<TreeDeviceItemModel> _groupDeviceList = new List<TreeDeviceItemModel>();
        /// <summary>
        /// Each key is a device item and each value holds the four repositories built for that
        /// device. Every batch command iterates this dictionary, not GroupDeviceList, so its Count
        /// is the batch size.
        /// </summary>
        private Dictionary<TreeDeviceItemModel, List<BaseRepository>> _deciControl =
            new Dictionary<TreeDeviceItemModel, List<BaseRepository>>();

        /// <summary>
        /// Field initializers run before the base constructor and this body, so both error view
        /// models already exist here. Wiring RetryAction lets the brightness and volume error
        /// controls ask for a fresh read of the current value.
        /// </summary>
        public SelectedGroupPageViewModel() : base(false)
        {
            if (_errorUCBrightnessViewMode != null)
            {
                _errorUCBrightnessViewMode.RetryAction = BrightnessRetryCommand;
            }
            if (_errorUCVolumeViewMode != null)
            {
                _errorUCVolumeViewMode.RetryAction = VolumeRetryCommand;
            }
        }

        /// <summary>
        /// Overridden without calling the base, so a single tree-item selection does nothing on
        /// this page. The group and device-list overrides below drive every update.
        /// </summary>
        protected override void OnTreeItemSelectChanged(Brireria.Bll.Model.Device.TreeItemModel model)
        {

        }

        /// <summary>
        /// Base handling runs first, then the group is stored in SelectGroup for binding.
        /// DeviceControl is not rebuilt on this path.
        /// </summary>
        protected override void UpdateGroupChildrenDevices(Brireria.Bll.Model.Device.TreeGroupItemModel treeItemModel)
        {
            base.UpdateGroupChildrenDevices(treeItemModel);
            SelectGroup = treeItemModel;
        }


        /// <summary>
        /// A null list is replaced by an empty one so the rebuild can read Count safely. The
        /// rebuild then recreates DeviceControl from exactly this list.
        /// </summary>
        protected override void OnTreeDeviceItemListSelectChanged(List<TreeDeviceItemModel> treeDeviceModelList)
        {
            base.OnTreeDeviceItemListSelectChanged(treeDeviceModelList);
            GroupDeviceList = treeDeviceModelList ?? new List<TreeDeviceItemModel>();
            UpdateTextByDeviceListChanged();
        }

        public override void OnUnLoad()
        {
            base.OnUnLoad();
        }

        /// <summary>
        /// Walks the group tree itself through GetDevicesFromGroup, so hidden devices are left out.
        /// It then rebuilds the repositories through the same method as the selection path.
        /// </summary>
        private void GetDeviceControlFromSelectGroup(TreeItemModel selectGroup)
        {
            GroupDeviceList = GetDevicesFromGroup(selectGroup);
            UpdateTextByDeviceListChanged();
        }

        /// <summary>
        /// Must run after every change to GroupDeviceList. Batch commands read DeviceControl, and
        /// the brightness read indexes DeviceControl with an item of GroupDeviceList, which throws
        /// KeyNotFoundException if the two drift apart.
        /// </summary>
        private void UpdateTextByDeviceListChanged()
        {
            SelectGroupCountText = $"({GroupDeviceList.Count})";
            // Empties the existing dictionary in place rather than assigning a new one. A plain
            // Dictionary raises no change notification, and the old repositories are dropped, not
            // reused.
            DeviceControl.Clear();
            // With an empty list the dictionary stays empty, and every batch command then returns
            // at its first check after logging.
            if (GroupDeviceList.Count > 0)
            {
                Brireria.Base.Log.NLogHelper.LogDebug("分组中有效设备：" + GroupDeviceList.Count.ToString());
                HasDevice = true;
                // A device listed twice gets one entry because of the ContainsKey check, so the
                // count text can exceed DeviceControl.Count. Example: the list [a, b, a] shows
                // "(3)", but builds two entries, and every batch addresses two devices.
                foreach (var device in GroupDeviceList)
                {
                    if (!DeviceControl.ContainsKey(device))
                    {
                        // Each device gets fresh play, screen, brightness and reboot repositories.
                        // Commands find them by type with FirstOrDefault, so a command whose
                        // repository type is not added here skips that device while still counting
                        // it in deviceCount.
                        DeviceControl.Add(device, new List<BaseRepository>() {
                                new PlayControlRepository(device.DeviceModel),
                                new ScreenStatusRepository(device.DeviceModel),

                                new BrightnessRepository(device.DeviceModel),
                                new RebootRepository(device.DeviceModel),
                            });
                    }
                }
            }
            else
            {
                Base.Log.NLogHelper.LogDebug("分组中有效设备0");
                HasDevice = false;
            }
        }


        /// <summary>
        /// Bindable flag for whether the current group has devices. It follows the list length at
        /// the last rebuild.
        /// </summary>
        public bool HasDevice
        {
            get { return _hasDevice; }
            set { SetProperty(ref _hasDevice, value); }
        }

        public Brireria.Bll.Model.Device.TreeItemModel SelectGroup
        {
            get { return _selectGroup; }
            set { SetProperty(ref _selectGroup, value); }
        }

        /// <summary>
        /// Assigning this alone does not rebuild DeviceControl; callers in this class always follow
        /// it with UpdateTextByDeviceListChanged.
        /// </summary>
        public List<TreeDeviceItemModel> GroupDeviceList
        {
            get { return _groupDeviceList; }
            set { SetProperty(ref _groupDeviceList, value); }
        }

        /// <summary>
        /// 获取分组下的设备
        /// </summary>
        public List<TreeDeviceItemModel> GetDevicesFromGroup(TreeItemModel groupItem)
        {
            // Collects devices depth-first, in Children order, splicing each subgroup's devices in
            // where the subgroup sits. Subgroups are descended whatever their own visibility.
            // Example: the children [d1, group B{d2, hidden d3}, d4] give [d1, d2, d4].
            List<TreeDeviceItemModel> deviceList = new List<TreeDeviceItemModel>();
            foreach (var item in groupItem.Children)
            {
                // Only visible devices are kept; hidden ones are dropped entirely. A null
                // groupItem or a null Children collection makes the foreach throw.
                if (item is TreeDeviceItemModel device)
                {
                    if (device.IsVisible)
                    {
                        deviceList.Add(device);
                    }
                }
                else if (item is TreeGroupItemModel group)
                {
                    // 递归获取子分组下的设备
                    deviceList.AddRange(GetDevicesFromGroup(group));
                }
            }
            return deviceList;
        }

        /// <summary>
        /// The setter exists, but the rebuild edits the current dictionary instead of replacing it,
        /// so bindings see no new instance after a selection change.
        /// </summary>
        public Dictionary<TreeDeviceItemModel, List<BaseRepository>> DeviceControl
        {
            get { return _deciControl; }
            set { SetProperty(ref _deciControl, value); }
        }

        #region BatchOperation

        /// <summary>
        /// Failure rows shared by every batch below. Each batch clears the list when it starts, and
        /// ShowErrorTips copies it. A popup therefore keeps its rows even after a later batch
        /// clears the list.
        /// </summary>
        private readonly List<DeviceOperation> Details = new List<DeviceOperation>();

        /// <summary>
        /// Gate for volume batches. It is false from the start of a batch until its final callback,
        /// and during that time new volume batches return at once without being queued.
        /// </summary>
        private bool setVolumeFinished { get; set; } = true;

        /// <summary>
        /// Gate for brightness batches, following the same rule as the volume flag: false while a
        /// batch is outstanding, true again when its last callback finishes it.
        /// </summary>
        private bool setBrightnessFinished { get; set; } = true;

        #endregion

        #region Brightness

        /// <summary>
        /// A new DelegateCommand is built on every read and can always execute. The command
        /// parameter is ignored; the batch reads BrightnessValue instead.
        /// </summary>
        public ICommand BrightnessValueChangeCommand
        {
            get { return new DelegateCommand<object>(SetDeviceListBrightnessValue, arg => true); }
        }

        /// <summary>
        /// Starts at 50 until a device read or the user changes it.
        /// </summary>
        private double _brightnessValue = 50;

        /// <summary>
        /// Stores and returns whole numbers, since the setter truncates. Example: 63.8 is stored as
        /// 63. The inequality check compares the raw incoming double with the stored whole number.
        /// </summary>
        public double BrightnessValue
        {
            get
            {
                return (int)_brightnessValue;
            }
            set
            {
                if (_brightnessValue != value)
                {
                    SetProperty(ref _brightnessValue, (int)value);
                }
            }
        }


        /// <summary>
        /// Holds the value of the last brightness batch in which every device succeeded. Partial or
        /// total failures leave it unchanged, so sending the same value again is still allowed.
        /// </summary>
        private double lastSetBrighnessValue { get; set; }

        private bool _controlBrightnessEnable = true;

        /// <summary>
        /// Bound enable state for the brightness control. It is turned off just before the requests
        /// go out and turned back on right after the loop.
        /// </summary>
        public bool ControlBrightnessEnable
        {
            get { return _controlBrightnessEnable; }
            set { SetProperty(ref _controlBrightnessEnable, value); }
        }

        /// <summary>
        /// Status of the brightness read. The constructor sets its RetryAction to
        /// BrightnessRetryCommand.
        /// </summary>
        private ErrorUcvm _errorUCBrightnessViewMode = new ErrorUcvm();

        public ErrorUcvm ErrorUCBrightnessViewMode
        {
            get => _errorUCBrightnessViewMode;
            set => SetProperty(ref _errorUCBrightnessViewMode, value);
        }

        /// <summary>
        /// One instance, built with a 400 ms span, serves all brightness changes of this view
        /// model.
        /// </summary>
        ActionDebouncer<int> _setBrightnessDebouncer = new ActionDebouncer<int>(TimeSpan.FromMilliseconds(400));

        /// <summary>
        /// Acts only when exactly one device is listed. With no devices or with several, it returns
        /// without touching the error view model.
        /// </summary>
        void BrightnessRetryCommand()
        {
            if (GroupDeviceList.Count != 1)
            {
                return;
            }
            GetDeviceBrightnessValue(GroupDeviceList[0]);
        }

        /// <summary>
        /// Looks up the device's BrightnessRepository in DeviceControl, so the device must be a key
        /// there. SetWorking marks the read as in progress. The callback either stores the
        /// truncated Ratio as BrightnessValue, or marks failure on a null, unsuccessful or empty
        /// result. The setter itself sends nothing to devices.
        /// </summary>
        void GetDeviceBrightnessValue(TreeDeviceItemModel device)
        {
            if (DeviceControl[device].FirstOrDefault(repo => repo is BrightnessRepository) is BrightnessRepository brightnessRepository)
            {
                ErrorUCBrightnessViewMode.SetWorking();
                brightnessRepository.GetScreenBrightness((result) =>
                {
                    if (result != null && result.IsSuccess && result.Data != null)
                    {
                        ErrorUCBrightnessViewMode.SetSuccess();
                        var value = (int)result.Data.Ratio;
                        BrightnessValue = value;
                    }
                    else
                    {
                        ErrorUCBrightnessViewMode.SetFail();
                    }
                });
            }
        }

        /// <summary>
        /// Reads the volume of one device through its PlayControlRepository. The callback stores
        /// the truncated Ratio in VolumeValue on success. A null, unsuccessful or empty result
        /// marks the volume error view model as failed.
        /// </summary>
        void GetVolumeValue(TreeDeviceItemModel device)
        {
            if (DeviceControl[device].FirstOrDefault(repo => repo is PlayControlRepository) is PlayControlRepository playControlRepository)
            {
                playControlRepository.GetVolume((result) =>
                {
                    if (result != null && result.IsSuccess && result.Data != null)
                    {
                        ErrorUCVolumeViewMode.SetSuccess();
                        var value = (int)result.Data.Ratio;
                        VolumeValue = value;
                    }
                    else
                    {
                        ErrorUCVolumeViewMode.SetFail();
                    }
                });
            }
        }

        /// <summary>
        /// Cheap checks run before debouncing. Nothing happens with no devices, or when the
        /// truncated value equals the last fully successful one. Otherwise the value and the Impl
        /// method go to the 400 ms debouncer. The Impl repeats both checks because state may change
        /// while the call waits.
        /// </summary>
        public void SetDeviceListBrightnessValue(object obj = null)
        {
            if (DeviceControl.Count == 0)
            {
                Base.Log.NLogHelper.LogDebug("无设备返回");
                return;
            }
            if (BrightnessValue == lastSetBrighnessValue)
            {
                return;
            }

            _setBrightnessDebouncer.Debounce(SetDeviceListBrightnessValueImpl, (int)BrightnessValue);
        }

        /// <summary>
        /// Runs one brightness batch. It returns early, still invoking callback, when there are no
        /// devices, when the value matches the last full success, or while an earlier brightness
        /// batch is unfinished. A value skipped this way is dropped, not retried later.
        /// </summary>
        public void SetDeviceListBrightnessValueImpl(int brightnessValue, Action callback = null)
        {
            if (DeviceControl.Count == 0)
            {
                Base.Log.NLogHelper.LogDebug("无设备返回");
                callback?.Invoke();
                return;
            }
            if (brightnessValue == lastSetBrighnessValue)
            {
                callback?.Invoke();
                return;
            }
            if (!setBrightnessFinished)
            {
                callback?.Invoke();
                return;
            }
            // Cleared only when the last device calls back (index == deviceCount); an
            // exception or missing callback before that would keep every later brightness change
            // blocked.
            setBrightnessFinished = false;
            // Resource texts for the popup title and the detail window caption. The same title
            // prefixes the loading, success and failure messages.
            var title = ResourceDictionaryManager.GetResource("Control_Light", null);
            var detailWindowTitle = ResourceDictionaryManager.GetResource("Control_SetBrightnessDetail", null);

            // The returned key later closes exactly this loading popup through HideLoadingTips.
            var key = ShowLoadingTips(title);
            ControlBrightnessEnable = false;
            // Clearing here drops the rows of any earlier batch, of any kind, as soon as this
            // batch starts.
            Details.Clear();

            int sucessDeviceCount = 1;
            // Counts completed callbacks of any outcome; the summary popup is shown only when it
            // reaches deviceCount, the device count when the batch started, so every device must
            // call back exactly once for the loading tip to close.
            int index = 0;
            // Captured before any callback, so completion is judged against the batch size at the
            // start, even if DeviceControl is rebuilt meanwhile.
            int deviceCount = DeviceControl.Count;
            // Every device in DeviceControl is expected to have a BrightnessRepository; if one
            // lacked it, index could never reach deviceCount and the loading tip and
            // setBrightnessFinished would stay unresolved.
            foreach (var device in DeviceControl)
            {
                if (device.Value.FirstOrDefault(repo => repo is BrightnessRepository) is BrightnessRepository brightnessRepository)
                {
                    // Each callback first reports the outcome for tracking, then counts itself.
                    // The closure captures this batch's own counters and popup key, so batches of
                    // other kinds keep separate counts but share Details.
                    brightnessRepository.SetScreenBrightness(new BrightValue(brightnessValue), (result) =>
                    {
                        brireria.Core.Device.Model.Device.DeviceModel deviceModel = device.Key.DeviceModel;
                        // The tracking parameters are the value as JSON, for example
                        // {"BrightnessValue":63}. Success is reported only for a non-null
                        // successful result, and a null result sends an empty message.
                        string operationParamsJson = JsonConvert.SerializeObject(new { BrightnessValue = brightnessValue });
                        MonitorControlTrackingUtil.TrackOperationResult(
                                TerminalControlOperationType.Brightness,
                                ControlPageName.GroupControl,
                                deviceModel,
                                result != null && result.IsSuccess,
                                operationParamsJson,
                                result?.OriginalMessage ?? string.Empty
                        );

                        // Incremented before any branch, so null, failed and successful results
                        // all move the count toward deviceCount.
                        index++;
                        // A null result is recorded as a generic failure with the
                        // Device_Operation_Failed text.
                        if (result == null)
                        {
                            var detail = new DeviceOperation()
                            {
                                DeviceName = device.Key.Name,
                                FailureReason = ResourceDictionaryManager.GetResource("Device_Operation_Failed", null)
                            };
                            Details.Add(detail);

                            Base.Log.NLogHelper.LogError("设置亮度失败");
                            // Finishing here releases the gate and shows the failure popup.
                            // lastSetBrighnessValue is left alone, so the same value can be sent
                            // again.
                            if (index == deviceCount)
                            {
                                setBrightnessFinished = true;
                                Base.Log.NLogHelper.LogError("设置亮度全部设备执行完成，存在失败设备");
                                HideLoadingTips(key);
                                ShowErrorTips(title, detailWindowTitle, Details);
                                callback?.Invoke();
                            }
                            return;
                        }

                        if (result.IsSuccess)
                        {
                            // The success counter starts at 1 and is only incremented after a
                            // success is checked, so "sucessDeviceCount == deviceCount"
                            // holds on the Nth success. Example: with 3 devices all succeeding,
                            // the checks see 1, 2, 3, and the third success reports overall
                            // success.
                            if (sucessDeviceCount == deviceCount)
                            {
                                setBrightnessFinished = true;
                                HideLoadingTips(key);
                                ShowSuccessTips(title);
                                // Only a fully successful batch records the value, so later
                                // requests for this same value are skipped until it changes.
                                lastSetBrighnessValue = brightnessValue;
                                Base.Log.NLogHelper.LogDebug($"设置亮度任务全部完成且成功 ：{brightnessValue}");
                                callback?.Invoke();
                            }
                            else if (index == deviceCount)
                            {
                                // Reached when this success is the last callback but some earlier
                                // device failed. Example with 3 devices: the first fails, then two
                                // succeed. Those successes see counter values 1 and 2, neither
                                // equals 3, and the last one has index 3, so the failure popup
                                // lists the one failed device.
                                setBrightnessFinished = true;
                                Base.Log.NLogHelper.LogError("设置亮度全部设备执行完成，存在失败设备");
                                HideLoadingTips(key);
                                ShowErrorTips(title, detailWindowTitle, Details);
                                callback?.Invoke();
                            }
                        }
                        else
                        {
                            // Adds one failure row chosen from the result code. The popup appears
                            // only when the final callback arrives.
                            ParseResultCodeToDetails(result.Code, device.Key);
                            if (index == deviceCount)
                            {
                                setBrightnessFinished = true;
                                HideLoadingTips(key);
                                Base.Log.NLogHelper.LogError("设置亮度全部设备执行完成，存在失败设备");
                                ShowErrorTips(title, detailWindowTitle, Details);
                                callback?.Invoke();
                            }
                            ControlVolumeEnable = true;
                            return;
                        }
                        // Counts a success that did not finish the batch, so the next success
                        // compares against the new total.
                        sucessDeviceCount++;
                        return;
                    });
                }
            }
            // Runs right after the loop, whether or not any device callback has come back yet.
            ControlBrightnessEnable = true;
        }

        /// <summary>
        /// Maps a result code to the text of one failure row. -1004 maps to
        /// Device_Operation_Timeout, -998 to Device_Operation_Device_Offline and -999 to
        /// Device_Operation_Device_Online_NotLogin. 37 maps to Lora_SyncTip, and
        /// PlayControlRepository.UNSUPPORT_PAUSE_ERROR or -2002 to Device_Operation_NotSupport.
        /// -1002 and every other code map to Device_Operation_Failed. Exactly one row is added per
        /// call.
        /// </summary>
        private void ParseResultCodeToDetails(int resultCode, TreeDeviceItemModel device)
        {
            if(resultCode == -1004)
            {
                var detail = new DeviceOperation()
                {
                    DeviceName = device.Name,
                    FailureReason = ResourceDictionaryManager.GetResource("Device_Operation_Timeout", null)
                };
                Details.Add(detail);
            }
            else if (resultCode == -1002)
            {
                var detail = new DeviceOperation()
                {
                    DeviceName = device.Name,
                    FailureReason = ResourceDictionaryManager.GetResource("Device_Operation_Failed", null)
                };
                Details.Add(detail);
            }
            else if (resultCode == -998)
            {
                var detail = new DeviceOperation()
                {
                    DeviceName = device.Name,
                    FailureReason = ResourceDictionaryManager.GetResource("Device_Operation_Device_Offline", null)
                };
                Details.Add(detail);
            }
            else if (resultCode == -999)
            {
                var detail = new DeviceOperation()
                {
                    DeviceName = device.Name, 
                    FailureReason = ResourceDictionaryManager.GetResource("Device_Operation_Device_Online_NotLogin", null)
                };
                Details.Add(detail);
            }
            else if (resultCode == 37)
            {
                var detail = new DeviceOperation()
                {
                    DeviceName = device.Name,
                    FailureReason = ResourceDictionaryManager.GetResource("Lora_SyncTip", null)
                };
                Details.Add(detail);
            }
            else if (resultCode == PlayControlRepository.UNSUPPORT_PAUSE_ERROR || resultCode == -2002)
            {
                var detail = new DeviceOperation()
                {
                    DeviceName = device.Name,
                    FailureReason = ResourceDictionaryManager.GetResource("Device_Operation_NotSupport", null)
                };
                Details.Add(detail);
            }
            else
            {
                var detail = new DeviceOperation()
                {
                    DeviceName = device.Name,
                    FailureReason = ResourceDictionaryManager.GetResource("Device_Operation_Failed", null)
                };
                Details.Add(detail);
            }
        }

        /// <summary>
        /// The success message is the operation title followed by the Control_SetSuccessTip text.
        /// No detail action is attached.
        /// </summary>
        private void ShowSuccessTips(string title)
        {
            var tips = title + ResourceDictionaryManager.GetResource("Control_SetSuccessTip", null);
            BatchOperationResultManager.Instance.ShowPopup(
                BatchOperationResultBox.OperationStatus.Success,
                tips,
                null,
                3
            );
        }

        /// <summary>
        /// Opens a processing popup and returns the key the manager assigns to it. Callers keep
        /// this key to close the popup when their batch ends.
        /// </summary>
        private int ShowLoadingTips(string title)
        {
            var tips = title + ResourceDictionaryManager.GetResource("Control_SettingLoading", null);
            return BatchOperationResultManager.Instance.ShowPopup(
                BatchOperationResultBox.OperationStatus.Processing,
                tips,
                null,
                3
            );
        }

        /// <summary>
        /// Closes only the popup whose key ShowLoadingTips returned; other open popups stay.
        /// </summary>
        private void HideLoadingTips(int key)
        {
            BatchOperationResultManager.Instance.ClosePopup(key);
        }

        /// <summary>
        /// Copies the rows into an ObservableCollection when called, so a later Details.Clear does
        /// not empty an open popup. The click action opens the detail window only when at least one
        /// row exists.
        /// </summary>
        private void ShowErrorTips(string title, string detailWindowTitle, List<DeviceOperation> details)
        {
            var detailsInfo = new ObservableCollection<DeviceOperation>(details);
            BatchOperationResultManager.Instance.ShowPopup(
                BatchOperationResultBox.OperationStatus.Failure,
                title + ResourceDictionaryManager.GetResource("Control_SetFailedTip", null),
                () =>
                {
                    if (detailsInfo != null)
                    {
                        if (detailsInfo.Count > 0)
                        {
                            new BatchOperationDetail(detailWindowTitle, detailsInfo).Show();
                        }
                    }
                },
                5
            );
        }

        #endregion

        #region Volume

        /// <summary>
        /// Like the brightness command, it is built anew on every read, can always execute, and
        /// reads VolumeValue instead of its parameter.
        /// </summary>
        public ICommand VolumeValueChangeCommand
        {
            get { return new DelegateCommand<object>(SetDeviceListVolumeValue, arg => true); }
        }

        /// <summary>
        /// Starts at 50 until a device read or the user changes it.
        /// </summary>
        double _volumeValue = 50;
        /// <summary>
        /// Truncates to whole numbers like BrightnessValue, but with no inequality check before
        /// SetProperty.
        /// </summary>
        public double VolumeValue
        {
            get
            {
                return (int)_volumeValue;
            }
            set
            {
                SetProperty(ref _volumeValue, (int)value);
            }
        }

        /// <summary>
        /// Holds the volume of the last batch that ended in overall success. Batches that ended
        /// with failure rows leave it unchanged.
        /// </summary>
        private double lastSetVolumeValue { get; set; }


        private bool _controlVolumeEnable = true;

        /// <summary>
        /// Bound enable state for the volume control, switched off while a batch sends its
        /// requests.
        /// </summary>
        public bool ControlVolumeEnable
        {
            get { return _controlVolumeEnable; }
            set { SetProperty(ref _controlVolumeEnable, value); }
        }

        /// <summary>
        /// Status of the volume read. The constructor sets its RetryAction to VolumeRetryCommand.
        /// </summary>
        private ErrorUcvm _errorUCVolumeViewMode = new ErrorUcvm();

        public ErrorUcvm ErrorUCVolumeViewMode
        {
            get => _errorUCVolumeViewMode;
            set => SetProperty(ref _errorUCVolumeViewMode, value);
        }



        /// <summary>
        /// Reads the volume of GroupDeviceList[0]; does nothing when the list is empty.
        /// </summary>
        void VolumeRetryCommand()
        {
            if (GroupDeviceList.Count == 0)
            {
                return;
            }
            GetVolumeValue(GroupDeviceList[0]);
        }

        /// <summary>
        /// Same pre-checks as the brightness entry point: it skips with no devices, or when the
        /// value equals the last full success, and otherwise passes the value to the volume
        /// debouncer.
        /// </summary>
        public void SetDeviceListVolumeValue(object obj = null)
        {
            if (DeviceControl.Count == 0)
            {
                Base.Log.NLogHelper.LogDebug("无设备返回");
                return;
            }

            if (lastSetVolumeValue == VolumeValue)
            {
                return;
            }

            _volumeDebouncer.Debounce(SetDeviceListVolumeValueImpl, (int)VolumeValue);
        }

        /// <summary>
        /// A separate instance from the brightness debouncer, also built with a 400 ms span.
        /// </summary>
        ActionDebouncer<int> _volumeDebouncer = new ActionDebouncer<int>(TimeSpan.FromMilliseconds(400));

        /// <summary>
        /// Volume batch with the same early returns as brightness, each still invoking
        /// resultCallback. The value check uses a float.Epsilon tolerance, which acts as equality
        /// for whole numbers. Example: 40 against 40 is skipped, 40 against 41 goes ahead.
        /// </summary>
        void SetDeviceListVolumeValueImpl(int volumeValue, Action resultCallback)
        {
            if (DeviceControl.Count == 0)
            {
                Base.Log.NLogHelper.LogDebug("无设备返回");
                resultCallback?.Invoke();
                return;
            }
            if (Math.Abs(lastSetVolumeValue - volumeValue) < float.Epsilon)
            {
                resultCallback?.Invoke();
                return;
            }
            if (!setVolumeFinished)
            {
                resultCallback?.Invoke();
                return;
            }

            // 设置为非完成状态
            setVolumeFinished = false;
            var title = ResourceDictionaryManager.GetResource("Control_Volume", null);
            var detailWindowTitle = ResourceDictionaryManager.GetResource("Control_SetVolumeDetail", null);


            // The loading popup key is captured by every callback below, including the deferred
            // ones for unsupported devices.
            var key = ShowLoadingTips(title);
            ControlVolumeEnable = false;
            Details.Clear();

            int sucessDeviceCount = 1;
            int index = 0;
            // Counts devices that will be reported as unsupported as well, so their deferred
            // increments are needed for the batch to finish.
            int deviceCount = DeviceControl.Count;

            foreach (var device in DeviceControl)
            {
                // Devices without a voice capability are reported as not supported without sending
                // anything; the count still has to reach deviceCount, so the index
                // increment is posted to the dispatcher.
                if (device.Key.DeviceModel?.SFConfig?.ConfigInfo?.Voice != true)
                {
                    var detail = new DeviceOperation()
                    {
                        DeviceName = device.Key.Name,
                        FailureReason = ResourceDictionaryManager.GetResource("Device_Operation_NotSupport", null)
                    };
                    Details.Add(detail);
                    // The deferred increment runs on the UI dispatcher after this method returns,
                    // so supported devices may already have counted. Whichever step brings index
                    // to deviceCount closes the batch. If this step is last, Details normally
                    // holds this device's row, so the failure popup is shown.
                    Application.Current?.Dispatcher.BeginInvoke(() =>
                    {
                        index++;

                        if (index == deviceCount)
                        {
                            // Finishing on this path also turns the volume control back on and
                            // releases the gate for the next batch.
                            setVolumeFinished = true;
                            ControlVolumeEnable = true;
                            HideLoadingTips(key);
                            if (Details.Count > 0)
                            {
                                ShowErrorTips(title, detailWindowTitle, Details);
                            }
                            else
                            {
                                lastSetVolumeValue = volumeValue;
                                ShowSuccessTips(title);
                            }
                            resultCallback?.Invoke();
                        }
                    });
                    // Skips the repository lookup, so an unsupported device is sent nothing.
                    continue;
                }
                if (device.Value.FirstOrDefault(repo => repo is PlayControlRepository) is PlayControlRepository playControlRepository)
                {
                    playControlRepository.SetVolume(new Volume(volumeValue), (result) =>
                    {
                        brireria.Core.Device.Model.Device.DeviceModel deviceModel = device.Key.DeviceModel;
                        // The tracking parameters serialise the value, for example
                        // {"VolumeValue":40}. As with brightness, a null result is tracked as a
                        // failure with an empty message.
                        string operationParamsJson = JsonConvert.SerializeObject(new { VolumeValue = volumeValue });
                        MonitorControlTrackingUtil.TrackOperationResult(
                                TerminalControlOperationType.Volume,
                                ControlPageName.GroupControl,
                                deviceModel,
                                result != null && result.IsSuccess,
                                operationParamsJson,
                                result?.OriginalMessage ?? string.Empty
                        );

                        // Counts every outcome, so the batch can finish on a null, failed or
                        // successful result.
                        index++;
                        if (result == null)
                        {
                            var detail = new DeviceOperation()
                            {
                                DeviceName = device.Key.Name,
                                FailureReason = ResourceDictionaryManager.GetResource("Device_Operation_Failed", null)
                            };
                            Details.Add(detail);
                            Base.Log.NLogHelper.LogError("设置设备音量失败");
                            if (index == deviceCount)
                            {
                                setVolumeFinished = true;
                                Base.Log.NLogHelper.LogError("设置音量任务全部设备执行完成");
                                HideLoadingTips(key);
                                ShowErrorTips(title, detailWindowTitle, Details);
                                resultCallback?.Invoke();
                            }
                            return;
                        }

                        if (result.IsSuccess)
                        {
                            // Same counter scheme as brightness, but unsupported devices never
                            // raise the success counter. Example: 2 devices, one unsupported and
                            // one that succeeds. The success sees counter 1, not 2, so the batch
                            // can end only on its index check and shows the failure popup.
                            if (sucessDeviceCount == deviceCount)
                            {
                                setVolumeFinished = true;
                                // Only a batch in which every device succeeded records the value
                                // and suppresses repeats of it.
                                lastSetVolumeValue = volumeValue;
                                HideLoadingTips(key);
                                ShowSuccessTips(title);
                                Base.Log.NLogHelper.LogDebug($"设置音量任务全部执行完成且成功，音量值：{volumeValue}");

                                resultCallback?.Invoke();
                            }
                            else if (index == deviceCount)
                            {
                                setVolumeFinished = true;
                                Base.Log.NLogHelper.LogError("设置音量全部设备执行完成，存在失败设备");
                                HideLoadingTips(key);
                                ShowErrorTips(title, detailWindowTitle, Details);
                                resultCallback?.Invoke();
                            }
                        }
                        else
                        {
                            // Adds one failure row from the result code, with the same mapping
                            // used by all batch kinds.
                            ParseResultCodeToDetails(result.Code, device.Key);
                            if (index == deviceCount)
                            {
                                setVolumeFinished = true;
                                Base.Log.NLogHelper.LogError("设置音量任务全部设备执行完成，存在失败设备");
                                HideLoadingTips(key);
                                ShowErrorTips(title, detailWindowTitle, Details);
                                resultCallback?.Invoke();
                            }
                            ControlVolumeEnable = true;
                            return;
                        }
                        // A success that did not end the batch only raises the counter.
                        sucessDeviceCount++;
                        return;
                    });
                }
            }
            // Runs right after the loop, whether or not any callback has returned yet.
            ControlVolumeEnable = true;
        }


        #endregion

        #region Screen


        private bool _controlScreenEnable = true;

        /// <summary>
        /// Bound enable state shared by the screen on and black buttons.
        /// </summary>
        public bool ControlScreenEnable
        {
            get { return _controlScreenEnable; }
            set { SetProperty(ref _controlScreenEnable, value); }
        }

        /// <summary>
        /// Status shown for the screen control. Every screen batch sets it to success at its start,
        /// and nothing reads the screen state back.
        /// </summary>
        private ErrorUcvm _errorUCScreenViewMode = new ErrorUcvm();

        public ErrorUcvm ErrorUCScreenViewMode
        {
            get => _errorUCScreenViewMode;
            set => SetProperty(ref _errorUCScreenViewMode, value);
        }

        #region 开关屏

        /// <summary>
        /// Cached after the first read, unlike the value commands, which create a new command on
        /// every read.
        /// </summary>
        private ICommand normalDisplayCommand;

        public ICommand NormalDisplayCommand
        {
            get
            {
                return normalDisplayCommand ?? (normalDisplayCommand = new DelegateCommand<object>(NormalDisplay));
            }
        }

        /// <summary>
        /// 正常显示
        /// </summary>
        private void NormalDisplay(object commandParameter)
        {
            // Passes the upper-cased NORMAL state into the shared screen batch.
            var state = StatusModel.NORMAL.ToString().ToUpper();
            SetDeviceListScreenValue(state);
        }

        private ICommand blackScreenCommand;

        public ICommand BlackScreenCommand
        {
            get
            {
                return blackScreenCommand ?? (blackScreenCommand = new DelegateCommand<object>(BlackScreen));
            }
        }

        /// <summary>
        /// 黑屏
        /// </summary>
        private void BlackScreen(object commandParameter)
        {
            // Passes the upper-cased BLACK state into the shared screen batch.
            var state = StatusModel.BLACK.ToString().ToUpper();
            SetDeviceListScreenValue(state);
        }

        /// <summary>
        /// The state string is upper-case NORMAL or BLACK as built by the two commands; tracking compares
        /// it without regard to case.
        /// </summary>
        public void SetDeviceListScreenValue(string state)
        {
            ErrorUCScreenViewMode.SetSuccess(); //目前没有获取屏幕状态的需求
            // No finished flag or last-value check guards screen batches. Each click starts a new
            // batch with its own counters, while all batches share Details.
            if (DeviceControl.Count == 0)
            {
                Base.Log.NLogHelper.LogDebug("无设备返回");
                return;
            }

            var title = ResourceDictionaryManager.GetResource("Control_ScreenState", null);
            var detailWindowTitle = ResourceDictionaryManager.GetResource("Control_SetScreenStateDetail", null);

            // Opens the loading popup and disables the screen control before any request is sent.
            var key = ShowLoadingTips(title);
            ControlScreenEnable = false;
            Details.Clear();

            int index = 0;
            int sucessDeviceCount = 1;
            // Batch size at the start. Each device's callback counts toward it exactly once.
            int deviceCount = DeviceControl.Count;
            foreach (var device in DeviceControl)
            {
                if (device.Value.FirstOrDefault(repo => repo is ScreenStatusRepository) is ScreenStatusRepository screenStatusRepository)
                {
                    // Each device gets its own ScreenStatusData carrying the same state string.
                    var data = new ScreenStatusData();
                    data.Status = state;
                    screenStatusRepository.SetScreenState(data, (result) =>
                    {
                        brireria.Core.Device.Model.Device.DeviceModel deviceModel = device.Key.DeviceModel;
                        // Tracking records On when the state equals NORMAL, compared ignoring
                        // case, and Off for any other state. OperationTypeConverter turns that
                        // value into the text sent.
                        string operationParamsJson =
                            JsonConvert.SerializeObject(new
                            {
                                OperationType = OperationTypeConverter.ToChineseString(
                                    string.Equals(state, StatusModel.NORMAL.ToString(), StringComparison.OrdinalIgnoreCase)
                                        ? Brireria.Base.TrackingPoint.Models.Enums.ScreenStatus.On
                                        : Brireria.Base.TrackingPoint.Models.Enums.ScreenStatus.Off
                                )
                            });
                        MonitorControlTrackingUtil.TrackOperationResult(
                            TerminalControlOperationType.ScreenStatus,
                            ControlPageName.GroupControl,
                            deviceModel,
                            result != null && result.IsSuccess,
                            operationParamsJson,
                            result?.OriginalMessage ?? string.Empty
                        );

                        // Counted before the branches, so every outcome moves the batch toward
                        // completion.
                        index++;
                        // A null result becomes a generic failure row. The popup waits for the
                        // last callback.
                        if (result == null)
                        {
                            var detail = new DeviceOperation()
                            {
                                DeviceName = device.Key.Name,
                                FailureReason = ResourceDictionaryManager.GetResource("Device_Operation_Failed", null)
                            };
                            Details.Add(detail);
                            Base.Log.NLogHelper.LogError("设置屏幕状态失败");
                            if (index == deviceCount)
                            {
                                Base.Log.NLogHelper.LogError("设置屏幕状态任务，全部完成，存在失败设备！");
                                HideLoadingTips(key);
                                ShowErrorTips(title, detailWindowTitle, Details);
                            }
                            return;
                        }

                        if (result.IsSuccess)
                        {
                            // The counter starts at 1 and grows after each non-final success, so
                            // it equals deviceCount only on the Nth success with no earlier
                            // failure.
                            if (sucessDeviceCount == deviceCount)
                            {

                                HideLoadingTips(key);
                                ShowSuccessTips(title);
                                Base.Log.NLogHelper.LogDebug("设置屏幕状态任务，全部完成，成功！");
                            }
                            else if (index == deviceCount)
                            {
                                setBrightnessFinished = true;
                                Base.Log.NLogHelper.LogError("设置屏幕状态全部设备执行完成，存在失败设备");
                                HideLoadingTips(key);
                                ShowErrorTips(title, detailWindowTitle, Details);
                            }
                        }
                        else
                        {
                            // Adds one failure row chosen by result code before checking whether
                            // this was the last callback.
                            ParseResultCodeToDetails(result.Code, device.Key);

                            if (index == deviceCount)
                            {
                                Base.Log.NLogHelper.LogError("设置屏幕状态任务，全部完成，存在失败设备！");
                                HideLoadingTips(key);
                                ShowErrorTips(title, detailWindowTitle, Details);
                            }
                            ControlVolumeEnable = true;
                            return;
                        }
                        sucessDeviceCount++;
                        return;
                    });
                }
            }
            // Runs right after the loop, whether or not the device callbacks have returned.
            ControlScreenEnable = true;
        }


        #region 播放控制

        private bool _controlPlayEnable = true;

        /// <summary>
        /// Bound enable flag shared by resume, pause, play-from-start and reboot.
        /// </summary>
        public bool ControlPlayEnable
        {
            get { return _controlPlayEnable; }
            set { SetProperty(ref _controlPlayEnable, value); }
        }

        /// <summary>
        /// Built anew on every read and always executable. The parameter is ignored.
        /// </summary>
        public ICommand PlayCommand
        {
            get { return new DelegateCommand<object>(OnPlayCommand, arg => true); }
        }

        /// <summary>
        /// Resume batch: calls ResumePlayAll on each device's PlayControlRepository. It has no gate
        /// and no value memory, and unlike the brightness, volume and screen batches it makes no
        /// tracking call.
        /// </summary>
        private void OnPlayCommand(object obj)
        {
            if (DeviceControl.Count == 0)
            {
                Base.Log.NLogHelper.LogDebug("无设备返回");
                return;
            }

            var title = ResourceDictionaryManager.GetResource("Control_PlayControl", null);
            var detailWindowTitle = ResourceDictionaryManager.GetResource("Control_SetPlayStateDetail", null);

            // Loading popup, disabled control and cleared rows come first, then the requests go
            // out.
            var key = ShowLoadingTips(title);
            ControlPlayEnable = false;
            Details.Clear();

            int index = 0;
            int sucessDeviceCount = 1;
            int deviceCount = DeviceControl.Count;
            // Each device reports back through its own callback; the popup is shown once, when
            // index reaches deviceCount.
            foreach (var device in DeviceControl)
            {
                // Every entry built by UpdateTextByDeviceListChanged holds a
                // PlayControlRepository, so the type test passes for each device in a rebuilt
                // dictionary.
                if (device.Value.FirstOrDefault(repo => repo is PlayControlRepository) is PlayControlRepository playControlRepository)
                {
                    playControlRepository.ResumePlayAll((result) =>
                    {
                        // Counts each callback, whatever its outcome, toward deviceCount.
                        index++;
                        if (result == null)
                        {
                            var detail = new DeviceOperation()
                            {
                                DeviceName = device.Key.Name,
                                FailureReason = ResourceDictionaryManager.GetResource("Device_Operation_Failed", null)
                            };
                            Details.Add(detail);
                            Base.Log.NLogHelper.LogError("设置播放状态任务失败");
                            if (index == deviceCount)
                            {
                                Base.Log.NLogHelper.LogError("设置播放状态任务，全部完成，存在失败设备！");
                                HideLoadingTips(key);
                                ShowErrorTips(title, detailWindowTitle, Details);
                            }
                            return;
                        }

                        if (result.IsSuccess)
                        {
                            // Success is reported only when every device's callback was a success,
                            // following the same counter scheme as the other batches.
                            if (sucessDeviceCount == deviceCount)
                            {
                                HideLoadingTips(key);
                                ShowSuccessTips(title);
                                Base.Log.NLogHelper.LogDebug("设置播放状态任务，全部完成，成功！");
                            }
                            else if (index == deviceCount)
                            {
                                setBrightnessFinished = true;
                                Base.Log.NLogHelper.LogError("设置全部设备执行完成，存在失败设备");
                                HideLoadingTips(key);
                                ShowErrorTips(title, detailWindowTitle, Details);
                            }
                        }
                        else
                        {
                            // One failure row per failed device, chosen by result code.
                            ParseResultCodeToDetails(result.Code, device.Key);

                            if (index == deviceCount)
                            {
                                Base.Log.NLogHelper.LogError("设置播放状态任务，全部完成，存在失败设备！");
                                HideLoadingTips(key);
                                ShowErrorTips(title, detailWindowTitle, Details);
                            }
                            ControlVolumeEnable = true;
                            return;
                        }
                        sucessDeviceCount++;
                        return;
                    });
                }
            }
            // Runs right after the loop, whether or not any callback has come back.
            ControlPlayEnable = true;
        }


        #endregion
        #region 暂停

        public ICommand PauseCommand
        {
            // Built anew on every read, always executable, parameter ignored.
            get { return new DelegateCommand<object>(OnPauseCommand, arg => true); }
        }

        /// <summary>
        /// Pause batch with the same shape as the resume batch, calling PausePlayAll for every
        /// device. It shares the Control_PlayControl popup title and the play-state detail caption.
        /// </summary>
        private void OnPauseCommand(object obj)
        {
            if (DeviceControl.Count == 0)
            {
                Base.Log.NLogHelper.LogDebug("无设备返回");
                return;
            }

            var title = ResourceDictionaryManager.GetResource("Control_PlayControl", null);
            var detailWindowTitle = ResourceDictionaryManager.GetResource("Control_SetPlayStateDetail", null);

            // The popup key ties this batch's loading popup to its own callbacks.
            var key = ShowLoadingTips(title);
            ControlPlayEnable = false;
            Details.Clear();

            int index = 0;
            int sucessDeviceCount = 1;
            // Batch size at the start; the summary popup appears when the callback count reaches
            // it.
            int deviceCount = DeviceControl.Count;
            foreach (var device in DeviceControl)
            {
                if (device.Value.FirstOrDefault(repo => repo is PlayControlRepository) is PlayControlRepository playControlRepository)
                {
                    playControlRepository.PausePlayAll((result) =>
                    {
                        // Counted first, so a null result still moves the batch toward completion.
                        index++;
                        if (result == null)
                        {
                            var detail = new DeviceOperation()
                            {
                                DeviceName = device.Key.Name,
                                FailureReason = ResourceDictionaryManager.GetResource("Device_Operation_Failed", null)
                            };
                            Details.Add(detail);
                            Base.Log.NLogHelper.LogError("设置节目暂停任务失败");
                            if (index == deviceCount)
                            {
                                Base.Log.NLogHelper.LogError("设置节目暂停任务，全部完成，存在失败设备！");
                                HideLoadingTips(key);
                                ShowErrorTips(title, detailWindowTitle, Details);
                            }
                            return;
                        }

                        if (result.IsSuccess)
                        {
                            // Overall success is reported only on the Nth success with no earlier
                            // failure.
                            if (sucessDeviceCount == deviceCount)
                            {
                                HideLoadingTips(key);
                                ShowSuccessTips(title);
                                Base.Log.NLogHelper.LogDebug("设置节目暂停任务，全部完成，成功！");
                            }
                            else if (index == deviceCount)
                            {
                                setBrightnessFinished = true;
                                Base.Log.NLogHelper.LogError("设置节目暂停全部设备执行完成，存在失败设备");
                                HideLoadingTips(key);
                                ShowErrorTips(title, detailWindowTitle, Details);
                            }
                        }
                        else
                        {
                            // Adds one failure row chosen by result code.
                            ParseResultCodeToDetails(result.Code, device.Key);

                            if (index == deviceCount)
                            {
                                Base.Log.NLogHelper.LogError("设置节目暂停任务，全部完成，存在失败设备！");
                                HideLoadingTips(key);
                                ShowErrorTips(title, detailWindowTitle, Details);
                            }
                            ControlVolumeEnable = true;
                            return;
                        }
                        sucessDeviceCount++;
                        return;
                    });
                }
            }
            // Runs right after the loop, whether or not any callback has returned.
            ControlPlayEnable = true;
        }


        #endregion
        #region 从头播

        public ICommand StartCommand
        {
            // Built anew on every read, always executable, parameter ignored.
            get { return new DelegateCommand<object>(OnStartCommand, arg => true); }
        }

        /// <summary>
        /// Play-from-start batch, calling RestartPlayAll on each device's PlayControlRepository. It
        /// uses the same popup title, detail caption and counting as resume and pause.
        /// </summary>
        private void OnStartCommand(object obj)
        {
            if (DeviceControl.Count == 0)
            {
                Base.Log.NLogHelper.LogDebug("无设备返回");
                return;
            }

            var title = ResourceDictionaryManager.GetResource("Control_PlayControl", null);
            var detailWindowTitle = ResourceDictionaryManager.GetResource("Control_SetPlayStateDetail", null);

            // Shows the loading popup and disables the playback controls before sending anything.
            var key = ShowLoadingTips(title);
            ControlPlayEnable = false;
            Details.Clear();

            int index = 0;
            int sucessDeviceCount = 1;
            // Batch size at the start of the loop.
            int deviceCount = DeviceControl.Count;
            foreach (var device in DeviceControl)
            {
                if (device.Value.FirstOrDefault(repo => repo is PlayControlRepository) is PlayControlRepository playControlRepository)
                {
                    playControlRepository.RestartPlayAll((result) =>
                    {
                        // Counts each callback once, so the batch can finish on any outcome.
                        index++;
                        if (result == null)
                        {
                            var detail = new DeviceOperation()
                            {
                                DeviceName = device.Key.Name,
                                FailureReason = ResourceDictionaryManager.GetResource("Device_Operation_Failed", null)
                            };
                            Details.Add(detail);
                            Base.Log.NLogHelper.LogError("设置从头播任务失败");
                            if (index == deviceCount)
                            {
                                Base.Log.NLogHelper.LogError("设置从头播任务，全部完成，存在失败设备！");
                                HideLoadingTips(key);
                                ShowErrorTips(title, detailWindowTitle, Details);
                            }
                            return;
                        }

                        if (result.IsSuccess)
                        {
                            // Counter equal to deviceCount means every earlier callback was a
                            // success.
                            if (sucessDeviceCount == deviceCount)
                            {
                                HideLoadingTips(key);
                                ShowSuccessTips(title);
                                Base.Log.NLogHelper.LogDebug("设置从头播任务，全部完成，成功！");
                            }
                            else if (index == deviceCount)
                            {
                                setBrightnessFinished = true;
                                Base.Log.NLogHelper.LogError("设置从头播全部设备执行完成，存在失败设备");
                                HideLoadingTips(key);
                                ShowErrorTips(title, detailWindowTitle, Details);
                            }
                        }
                        else
                        {
                            // Adds one failure row from the result code before the completion
                            // check.
                            ParseResultCodeToDetails(result.Code, device.Key);

                            if (index == deviceCount)
                            {
                                Base.Log.NLogHelper.LogError("设置从头播任务，全部完成，存在失败设备！");
                                HideLoadingTips(key);
                                ShowErrorTips(title, detailWindowTitle, Details);
                            }
                            ControlVolumeEnable = true;
                            return;
                        }
                        sucessDeviceCount++;
                        return;
                    });
                }
            }
            // Runs right after the loop, whether or not callbacks are outstanding.
            ControlPlayEnable = true;
        }



        #endregion

        /// <summary>
        /// Cached on first read by the ReStartCommand getter.
        /// </summary>
        private ICommand reStartCommand;

        public ICommand ReStartCommand
        {
            get
            {
                return reStartCommand ?? (reStartCommand = new DelegateCommand<object>(ReStart));
            }
        }

        /// <summary>
        /// Reboot batch through each device's RebootRepository. It toggles ControlPlayEnable, so
        /// the playback buttons share its enabled state. It has no gate and no tracking call.
        /// </summary>
        private void ReStart(object commandParameter)
        {
            if (DeviceControl.Count == 0)
            {
                Base.Log.NLogHelper.LogDebug("无设备返回");
                return;
            }

            var title = ResourceDictionaryManager.GetResource("Control_Restart", null);
            var detailWindowTitle = ResourceDictionaryManager.GetResource("Control_SetRestartDetail", null);

            // Opens a loading popup titled with the Control_Restart text.
            var key = ShowLoadingTips(title);
            ControlPlayEnable = false;
            Details.Clear();

            int index = 0;
            int sucessDeviceCount = 1;
            // Batch size at the start; completion is judged against this value.
            int deviceCount = DeviceControl.Count;
            foreach (var device in DeviceControl)
            {
                // Each rebuilt entry holds one RebootRepository, found by type.
                if (device.Value.FirstOrDefault(repo => repo is RebootRepository) is RebootRepository rebootRepository)
                {
                    rebootRepository.Reboot((result) =>
                    {
                        // Counted before the branches, so null, failed and successful results all
                        // count.
                        index++;
                        if (result == null)
                        {
                            var detail = new DeviceOperation()
                            {
                                DeviceName = device.Key.Name,
                                FailureReason = ResourceDictionaryManager.GetResource("Device_Operation_Failed", null)
                            };
                            Details.Add(detail);
                            Base.Log.NLogHelper.LogError("设置重启任务失败");
                            if (index == deviceCount)
                            {
                                Base.Log.NLogHelper.LogError("设置重启任务，全部完成，存在失败设备！");
                                HideLoadingTips(key);
                                ShowErrorTips(title, detailWindowTitle, Details);
                            }
                            return;
                        }

                        if (result.IsSuccess)
                        {
                            // Success is reported only when all devices rebooted successfully,
                            // following the shared counter scheme.
                            if (sucessDeviceCount == deviceCount)
                            {
                                HideLoadingTips(key);
                                ShowSuccessTips(title);
                                Base.Log.NLogHelper.LogDebug("设置重启任务，全部完成，成功！");
                            }
                            else if (index == deviceCount)
                            {
                                setBrightnessFinished = true;
                                Base.Log.NLogHelper.LogError("设置重启全部设备执行完成，存在失败设备");
                                HideLoadingTips(key);
                                ShowErrorTips(title, detailWindowTitle, Details);
                            }
                        }
                        else
                        {
                            // Adds one failure row chosen by result code for this device.
                            ParseResultCodeToDetails(result.Code, device.Key);

                            if (index == deviceCount)
                            {
                                Base.Log.NLogHelper.LogError("设置重启任务，全部完成，存在失败设备！");
                                HideLoadingTips(key);
                                ShowErrorTips(title, detailWindowTitle, Details);
                            }
                            ControlVolumeEnable = true;
                            return;
                        }
                        sucessDeviceCount++;
                        return;
                    });
                }
            }
            // Runs right after the loop, whether or not any reboot callback has come back.
            ControlPlayEnable = true;
        }

        #endregion
        #endregion
    }
}
