/*
 * Backs a device power panel. It reads the motherboard relay and the function-card power routes
 * into one list of power buttons, switches them on and off, sets the power mode and edits
 * per-power timing policies. GetRelayPowerInfo clears PowerButtonModels and adds one relay button
 * marked by a (-1, -1) connect/port entry. GetFunPowerInfo then appends one button per route type
 * and folds a screen-power group into that relay button, so the relay read has to come first. Each
 * PowerService call reports through a callback that a TaskCompletionSource turns into a
 * Task<bool>, and relay status 1 means on while function-card routes use 0 for on.
 */
using Microsoft.Practices.Composite;
using Newtonsoft.Json;
using brireria.Core.Device.Model.Device;
using Brireria.Base.Log;
using Brireria.Base.Uitls.Models;
using Brireria.Base.Utils.Helper;
using Brireria.Bll.Device.Control;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.View;
using Brireria.UI.MonitorControl.DataConvert;
using Brireria.UI.MonitorControl.Helper;
using Brireria.UI.MonitorControl.Models;
using Brireria.UI.MonitorControl.View.UserControlView.ControlChildView;
using Brireria.UI.MonitorControl.ViewModel.ControlChildVM;
using System.Collections.ObjectModel;
using Brireria.Base.TrackingPoint.Models.Enums;
using System.Threading.Tasks;
using Brireria.Core.Device.Control.Power.Model;
using brireria.Core.Device.Model.Protocol;
using System.Linq;
using System.Collections.Generic;
using System;
using System.Windows.Controls;
using brireria.Core.Device;
using Base.MessageCenter;

namespace Brireria.UI.MonitorControl.ViewModel.UserControlViewMode
{
    public partial class PowerCommonViewModel : ViewModelBase
    {
        /// <summary>
        /// Buttons shown on the panel. When a relay read and then a function-card read both
        /// succeed, the first button is the relay button (DeviceType 0) and the rest are
        /// function-card route types (DeviceType 1).
        /// </summary>
        public ObservableCollection<PowerButtonModel> PowerButtonModels
        {
            get => _powerButtonModels;
            set => SetProperty(ref _powerButtonModels, value);
        }

        /// <summary>
        /// Last power mode value: set from a successful GetPowerMode read, or by OnModeSwitch
        /// before the device answers.
        /// </summary>
        public int Mode;

        private ObservableCollection<PowerButtonModel> _powerButtonModels = new ObservableCollection<PowerButtonModel>();
        private bool _isTimingMode = true;
        /// <summary>
        /// Display name of the relay read by GetRelayPowerInfo, after a device screen-power name
        /// has been swapped for its localized resource.
        /// </summary>
        public string RelayPowerName { get; set; } = string.Empty;

        /// <summary>
        /// 多功能卡电源标签List
        /// </summary>
        public ObservableCollection<FunctionCardPowerLabelModel> FunctionCardPowerLabelModels { get; set; } =
            new ObservableCollection<FunctionCardPowerLabelModel>();

        public ObservableCollection<PowerTimingPolicyModel> PowerTimingPolicyList
        {
            get => _powerTimingPolicyList;
            set => SetProperty(ref _powerTimingPolicyList, value);
        }

        private ObservableCollection<PowerTimingPolicyModel> _powerTimingPolicyList = new ObservableCollection<PowerTimingPolicyModel>();


        /// <summary>
        /// Timing policies per power label, matched to buttons where Type equals PowerName. The
        /// whole collection is replaced when the timing dialog reports success.
        /// </summary>
        public ObservableCollection<PowerLabelPolicyModel> PowerLabelPolicyModel
        {
            get => _powerLabelPolicyModel;
            set => SetProperty(ref _powerLabelPolicyModel, value);
        }

        private ObservableCollection<PowerLabelPolicyModel> _powerLabelPolicyModel = new ObservableCollection<PowerLabelPolicyModel>();

        /// <summary>
        /// Callback the view supplies to lock (false) or unlock (true) its controls. It may be
        /// null, and then SetEnable does nothing.
        /// </summary>
        public Action<bool> SetEnableAction { get; set; }
        /// <summary>
        /// Mode takes the parsed value at once and SetMode only reports the device's answer in a
        /// result box, so Mode keeps the new value whatever the device replies.
        /// </summary>
        public void OnModeSwitch(string obj)
        {
            var newPowerMode = new Brireria.Core.Device.Control.Power.Model.PowerMode();
            // Convert.ToInt32 throws FormatException for a non-numeric string and gives 0 for
            // null.
            this.Mode =   newPowerMode.Mode = Convert.ToInt32(obj);
            SetMode(newPowerMode);
        }


        /// <summary>
        /// Virtual so a derived view model can change how locking works; this version only forwards
        /// to SetEnableAction.
        /// </summary>
        public virtual void SetEnable(bool enable)
        {
            SetEnableAction?.Invoke(enable);
        }

        /// <summary>
        /// Locks the view and starts the open sequence without awaiting it, so the call returns at
        /// once. Each return path of OpenCommandSync unlocks the view again.
        /// </summary>
        public void OnOpenCommand(PowerButtonModel obj)
        {
            SetEnable(false);
            OpenCommandSync(obj);
        }

        /// <summary>
        /// Sends the open command, then on success shows it in the UI one channel at a time. A
        /// relay button (DeviceType 0) sends relay status 1 and function-card status 0, while any
        /// other button sends only function-card status 0. A failure logs, tracks a failed manual
        /// action, shows the failure tip, unlocks and stops before any channel flag changes.
        /// </summary>
        private async Task OpenCommandSync(PowerButtonModel obj)
        {
            if (obj.DeviceType == 0)//母板电源
            {
                if (!await SetBoardRowPowerAsync(obj, 1, 0))
                {
                    NLogHelper.LogError("SetBoardRowPowerAsync(open) Failed!");
                    TrackPowerControl(false, true, "open");
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Control_PowerOpenFailedTip"), ResultType.Failed);
                    SetEnable(true);
                    return;
                }
            }
            else
            {
                if (!await SetFunPowerInfo(obj,0))
                {
                    NLogHelper.LogError("SetFunPowerInfo Failed！");
                    TrackPowerControl(false, true, "open");
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Control_PowerOpenFailedTip"), ResultType.Failed);
                    SetEnable(true);
                    return;
                }
            }

            // Channel flags turn on one by one only after the device accepted the command, each
            // after DelayTime seconds, or 1 second when DelayTime is zero or negative. With
            // DelayTime 2 and three channels they flip at about 2, 4 and 6 seconds, and the view
            // stays locked until the last one.
            for (int i = 0; i < obj.PowerActionList.Count; i++)
            {
                var time = 0;
                if (DelayTime > 0)
                {
                    time = DelayTime * 1000;
                }
                else 
                {
                    time = 1000;
                }
                await Task.Delay(time);
                obj.PowerActionList[i] = true;
            }

            SetEnable(true);
            TrackPowerControl(true, true, "open");
            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Control_PowerOpenSuccessTip"), ResultType.Success);
        }


        public void OnCloseCommand(PowerButtonModel obj)
        {
             SetEnable(false);
            CloseCommandSync(obj);
        }
        /// <summary>
        /// Mirrors the open sequence with relay status 0 and function-card status 1. On success
        /// every channel flag is cleared at once with no delay.
        /// </summary>
        private async Task CloseCommandSync(PowerButtonModel obj)
        {
            if (obj.DeviceType == 0)//母板电源
            {
                if (!await SetBoardRowPowerAsync(obj, 0, 1))
                {
                    NLogHelper.LogError("SetBoardRowPowerAsync(close) Failed!");
                    TrackPowerControl(false, true, "close");
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Control_PowerCloseFailedTip"), ResultType.Failed);
                    SetEnable(true);
                    return;
                }
            }
            else
            {
                if (!await SetFunPowerInfo(obj, 1))
                {
                    NLogHelper.LogError("SetFunPowerInfo Failed！");
                    TrackPowerControl(false, true, "close");
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Control_PowerCloseFailedTip"), ResultType.Failed);
                    SetEnable(true);
                    return;
                }
            }


            for (int i = 0; i < obj.PowerActionList.Count; i++)
            {
                obj.PowerActionList[i] = false;
            }

            SetEnable(true);
            TrackPowerControl(true, true, "close");
            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Control_PowerCloseSuccessTip"), ResultType.Success);
        }

        /// <summary>
        /// Records a power action for tracking. A manual action serializes only whether it was open
        /// or close, and any action other than "open" counts as close. A timing change serializes
        /// the given configuration, or an empty JSON object when it is null, and the device comes
        /// from PlayControlService at call time.
        /// </summary>
        private void TrackPowerControl(bool success, bool isManual, string manualAction = "", object timingConfig = null)
        {
            string configStr = isManual ?
                JsonConvert.SerializeObject(new { ConfigType = manualAction == "open" ? "开启" : "关闭" }) :
                JsonConvert.SerializeObject(timingConfig ?? new { });
            
            MonitorControlTrackingUtil.TrackDeviceAction(TerminalControlOperationType.PowerControl,
                PlayControlService.Instance.DeviceModel, success, configStr);
        }
        /// <summary>
        /// Treats obj.TimePolicyEnable as the requested state after the view toggled it. A
        /// PowerTimeSetVM is built without a view only to push PowerLabelPolicyModel to the device.
        /// Being async void, the caller cannot await it, and the view stays locked until the end,
        /// including while the modal dialog is open.
        /// </summary>
        public async void OnTimePolicyCheckCommand(PowerButtonModel obj)
        {
            SetEnable(false);

            var powerTimeSetVM = new PowerTimeSetVM(null);
            powerTimeSetVM.PowerTypeList = PowerButtonModels;
            powerTimeSetVM.PowerType = obj;

            if (obj.TimePolicyEnable)
            {
                // Enabling is sent only when this power already has at least one timing entry.
                if (IsHavePolicy(PowerLabelPolicyModel, obj))
                {
                    SetPowerButtonPowerPolicyStatus(PowerLabelPolicyModel, obj, obj.TimePolicyEnable);
                    powerTimeSetVM.LoadFilterData(PowerLabelPolicyModel);
                    var success = await powerTimeSetVM.SetPowerPolicyInfo();
                    TrackPowerControl(success, false, "", powerTimeSetVM.AllPowerLabelPolicyList);
                }
                else
                {
                    // With no timing entries yet, the checkbox is reverted and the dialog opens in
                    // check mode. It turns the checkbox back on only if the user saves
                    // successfully.
                    obj.TimePolicyEnable = false;
                    ShowTimePolicyConfigDlg(obj, true);
                }
            }
            else 
            {
                // Disabling always sends, whether or not a policy exists. Matching policy entries
                // keep their timings and only their Enable flag is cleared.
                SetPowerButtonPowerPolicyStatus(PowerLabelPolicyModel, obj, obj.TimePolicyEnable);
                powerTimeSetVM.LoadFilterData(PowerLabelPolicyModel);
                var success = await powerTimeSetVM.SetPowerPolicyInfo();
                TrackPowerControl(success, false, "", powerTimeSetVM.AllPowerLabelPolicyList);
            }
            SetEnable(true);
        }

        /// <summary>
        /// Looks only at the first policy whose Type equals the button's PowerName. A null
        /// collection, a null button or no match gives false.
        /// </summary>
        private bool IsHavePolicy(ObservableCollection<PowerLabelPolicyModel> powerLabelPolicyModel, PowerButtonModel powerButtonModel)
        {
            // 入参检查
            if (powerLabelPolicyModel == null || powerButtonModel == null)
            {
                return false;
            }

            PowerLabelPolicyModel pdModel = powerLabelPolicyModel.FirstOrDefault(p => p.Type == powerButtonModel.PowerName);
            if (pdModel == null)
            {
                return false;
            }

            return pdModel.PowerTimingPolicyList.Count > 0;
        }
        /// <summary>
        /// Unlike IsHavePolicy, this updates every entry whose Type matches, not just the first.
        /// Null arguments make it a no-op.
        /// </summary>
        private void SetPowerButtonPowerPolicyStatus(ObservableCollection<PowerLabelPolicyModel> powerLabelPolicyModel, PowerButtonModel powerButtonModel, bool enable)
        {
            if (powerLabelPolicyModel == null || powerButtonModel == null)
            {
                return;
            }

            foreach (var item in powerLabelPolicyModel)
            {
                if (item.Type == powerButtonModel.PowerName)
                {
                    item.Enable = enable;
                }
            }
        }
        public void OnTimePolicyConfigCommand(PowerButtonModel obj)
        {
            ShowTimePolicyConfigDlg(obj);
        }
        /// <summary>
        /// Opens the timing dialog modally and expects the view's DataContext to be a
        /// PowerTimeSetVM. Only when the dialog reports success does PowerLabelPolicyModel take the
        /// dialog's full policy list, and in check mode the button's timing flag is also set on.
        /// </summary>
        public void ShowTimePolicyConfigDlg(PowerButtonModel obj, bool checkMode = false)
        {
            var powerTimeSetView = new PowerTimeSetView();
            var powerTimeSetVM = powerTimeSetView.DataContext as PowerTimeSetVM;
            powerTimeSetVM.PowerTypeList = PowerButtonModels;
            powerTimeSetVM.PowerType = obj;
            powerTimeSetVM.CheckMode = checkMode;
            powerTimeSetVM.LoadData();

            // ShowDialog blocks until the dialog closes, so IsSetSucceed is read after the user
            // has finished.
            powerTimeSetView.ShowDialog();
            if (powerTimeSetVM.IsSetSucceed)
            {
                PowerLabelPolicyModel = powerTimeSetVM.AllPowerLabelPolicyList;
                if (checkMode)
                {
                    obj.TimePolicyEnable = true;
                }
            }
        }

        /// <summary>
        /// 获取电源模式
        /// </summary>
        public Task<bool> GetPowerMode()
        {
            // Wraps the callback in a Task<bool> that is true for any successful reply, even one
            // without data, in which case Mode and IsTimingMode keep their old values.
            // Convert.ToBoolean counts any nonzero mode as timing mode, so mode 1 gives true and
            // mode 0 gives false.
            var tcs = new TaskCompletionSource<bool>();

            PowerService.Instance.GetPowerMode(result =>
            {
                if (result is { IsSuccess: true })
                {
                   // 这个是读取母板的时候才把电源管理是否开启定时来显示（1开机 0关机）
                    if (result.Data != null)
                    {
                        IsTimingMode = Convert.ToBoolean(result.Data.Mode);
                        this.Mode =  result.Data.Mode;
                    }
                    tcs.SetResult(true);
                }
                else
                {
                    tcs.SetResult(false);
                }
            });

            return tcs.Task;
        }

        /// <summary>
        /// 设置电源模式
        /// </summary>
        /// <param name="mode">电源模式</param>
        public void SetMode(Brireria.Core.Device.Control.Power.Model.PowerMode mode)
        {
            // The caller gets no result: the outcome is shown only as a success or failure tip,
            // and a null reply counts as failure.
            PowerService.Instance.SetPowerMode(mode, result =>
            {
                if (result == null || !result.IsSuccess)
                {
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Control_ModeFailedTip"),
                        ResultType.Failed);
                    return;
                }

                ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Control_ModeSuccessTip"),
                    ResultType.Success);
            });
        }

        /// <summary>
        /// A (-1, -1) connect/port pair is how GetRelayPowerInfo marks the relay entry. It
        /// separates relay channels from function-card routes in a button's PowerModeList.
        /// </summary>
        private static bool IsRelayBoardSideEntry(OnePowerMode x) =>
            x.ConnectIndex == -1 && x.PortIndex == -1;

        /// <summary>
        /// True when the button has a relay entry; a null PowerModeList gives false.
        /// </summary>
        private static bool HasBoardPowerChannel(PowerButtonModel mode)
        {
            var list = mode.PowerModeList;
            return list != null && list.Any(IsRelayBoardSideEntry);
        }

        /// <summary>
        /// True when the button has any function-card route. A relay button that absorbed the
        /// screen-power group is true for both this check and HasBoardPowerChannel.
        /// </summary>
        private static bool HasFunPowerChannel(PowerButtonModel mode)
        {
            var list = mode.PowerModeList;
            return list != null && list.Any(x => !IsRelayBoardSideEntry(x));
        }

        /// <summary>
        /// 行级电源开关（母板+多功能）。两段下发**均成功**才返回 true。
        /// </summary>
        private async Task<bool> SetBoardRowPowerAsync(PowerButtonModel obj, int relayStatus, int funStatus)
        {
            // Runs the relay call, then the function-card call, one after the other. The
            // function-card call still runs when the relay call failed, and the result is true
            // only when both requested parts succeed. A button with neither kind of entry,
            // including one with a null PowerModeList, logs and fails without sending anything.
            var hasBoard = HasBoardPowerChannel(obj);
            var needFun = HasFunPowerChannel(obj);
            
            if (!hasBoard && !needFun)
            {
                NLogHelper.LogError("SetBoardRowPowerAsync: PowerModeList has no board or multifunction channel");
                return false;
            }

            bool okRelay = true;
            bool okFun = true;

            // 母板侧
            if (hasBoard)
            {
                okRelay = await SetRelayPowerInfo(obj, relayStatus);
            }

            // 多功能侧
            if (needFun)
            {
                okFun = await SetFunPowerInfo(obj, funStatus);
            }

            return okRelay && okFun;
        }

        /// <summary>
        /// 获取继电器信息
        /// </summary>
        public Task<bool> GetRelayPowerInfo()
        {
            // Reads the relay list and keeps only its first entry. A successful read with a relay
            // clears PowerButtonModels and adds one relay button. A failed read, missing data or
            // an empty list completes false and leaves the buttons untouched.
            var tcs = new TaskCompletionSource<bool>();

            PowerService.Instance.GetRelayPowerInfo(result =>
            {
                // The motherboard relay is the first entry of the device's relay list.
                var relay = result is { IsSuccess: true, Data: not null } ? result.Data.RelayStatus?.FirstOrDefault() : null;
                if (relay != null)
                {
                    PowerButtonModels.Clear();

                    // 母板电源和屏体电源是一样的！都是继电器
                    if (relay.Name == "屏体电源")
                    {
                        // The localized name lets GetFunPowerInfo match the screen-power route
                        // group to this button by the same text.
                        relay.Name = ResourceDictionaryManager.GetResource("Control_ScreenPower");
                    }

                    RelayPowerName = relay.Name;
                    var powerActionList = new ObservableCollection<bool>();
                    // A relay Status of 1 means on.
                    powerActionList.Add(relay.Status == 1);
                    var powerButtonModel = new PowerButtonModel(relay.Name, powerActionList);
                    powerButtonModel.DeviceType = 0;
                    // ConnectIndex and PortIndex of -1 mark this as the relay entry, and
                    // PowerIndex keeps the device's relay index.
                    powerButtonModel.PowerModeList.Add(new OnePowerMode()
                    {
                        ConnectIndex = -1,
                        PortIndex = -1,
                        PowerIndex = relay.PowerIndex
                    });
                    // 母板电源处理成功
                    PowerButtonModels.Add(powerButtonModel);
                    tcs.SetResult(true);
                }
                else
                {
                    tcs.SetResult(false);
                }
            });

            return tcs.Task;
        }

        /// <summary>
        /// 设置继电器信息
        /// </summary>
        public Task<bool> SetRelayPowerInfo(PowerButtonModel mode,int status)
        {
            var tcs = new TaskCompletionSource<bool>();

            // Sends only the button's name and the status (1 on, 0 off). A null or unsuccessful
            // reply completes false.
            var power = new RelayPower();
            power.Name = mode.PowerName;
            power.Status = status;
            PowerService.Instance.SetRelayPowerInfo(power, result =>
            {
                if (result == null || !result.IsSuccess)
                {
                    tcs.SetResult(false);
                }
                else
                {
                    tcs.SetResult(true);
                }
            });

            return tcs.Task;
        }

        /// <summary>
        /// 多功能卡电源标签解析
        /// </summary>
        private void GetFunPowerLable(List<FunPowerDataForRead> funStatusInfos)
        {
            // Rebuilds the per-card label list. Cards are named by the localized prefix plus a
            // 1-based number, so the third card gets suffix 3. Route names fill slots 1 to 8, with
            // empty text for slots the card lacks, and routes past the eighth are left out.
            FunctionCardPowerLabelModels.Clear();
            for (int i = 0; i < funStatusInfos.Count; i++)
            {
                var funCardModel = new FunctionCardPowerLabelModel();
                funCardModel.FunctionCardName = $"{ResourceDictionaryManager.GetResource("Control_FunctionCardPower")}{i + 1}";
                funCardModel.PortIndex = funStatusInfos[i].PortIndex;
                funCardModel.ConnectIndex = funStatusInfos[i].ConnectIndex;
                funCardModel.Route1Name = funStatusInfos[i].PowesrInfo.Count > 0 ? funStatusInfos[i].PowesrInfo[0].Type : string.Empty;
                funCardModel.Route2Name = funStatusInfos[i].PowesrInfo.Count > 1 ? funStatusInfos[i].PowesrInfo[1].Type : string.Empty;
                funCardModel.Route3Name = funStatusInfos[i].PowesrInfo.Count > 2 ? funStatusInfos[i].PowesrInfo[2].Type : string.Empty;
                funCardModel.Route4Name = funStatusInfos[i].PowesrInfo.Count > 3 ? funStatusInfos[i].PowesrInfo[3].Type : string.Empty;
                funCardModel.Route5Name = funStatusInfos[i].PowesrInfo.Count > 4 ? funStatusInfos[i].PowesrInfo[4].Type : string.Empty;
                funCardModel.Route6Name = funStatusInfos[i].PowesrInfo.Count > 5 ? funStatusInfos[i].PowesrInfo[5].Type : string.Empty;
                funCardModel.Route7Name = funStatusInfos[i].PowesrInfo.Count > 6 ? funStatusInfos[i].PowesrInfo[6].Type : string.Empty;
                funCardModel.Route8Name = funStatusInfos[i].PowesrInfo.Count > 7 ? funStatusInfos[i].PowesrInfo[7].Type : string.Empty;
                FunctionCardPowerLabelModels.Add(funCardModel);
            }
        }

        /// <summary>
        /// 获取功能卡信息
        /// </summary>
        public Task<bool> GetFunPowerInfo()
        {
            
            // Reads all function cards and appends buttons without clearing PowerButtonModels, so
            // it relies on GetRelayPowerInfo having reset the list first. Routes with an empty
            // Type are dropped, and the rest are grouped by Type across all cards. If two cards
            // each have a route "A", one button "A" gets two entries and two flags.
            var tcs = new TaskCompletionSource<bool>();

            PowerService.Instance.GetFunpowerInfo(result =>
            {
                if (result is { IsSuccess: true, Data: not null })
                {
                    GetFunPowerLable(result.Data.FunStatusInfos);
                    var allFunPowers = new List<OnePowerMode>();
                    foreach (var item in result.Data.FunStatusInfos)
                    {
                        foreach (var funInfo in item.PowesrInfo)
                        {
                            if (!string.IsNullOrEmpty(funInfo.Type))
                            {
                                allFunPowers.Add(new OnePowerMode()
                                {
                                    PortIndex = item.PortIndex,
                                    ConnectIndex = item.ConnectIndex,
                                    Type = funInfo.Type,
                                    PowerIndex = funInfo.PowerIndex,
                                    Status = funInfo.Status,
                                    State = funInfo.State,
                                    Action = funInfo.Action,
                                });
                            }
                        }
                    }

                    foreach (var group in allFunPowers.GroupBy(s => s.Type).Select(group => group.ToList()).ToList())
                    {
                        if (group != null && group.Count > 0)
                        {
                            ObservableCollection<bool> powerActionList = new ObservableCollection<bool>();
                            foreach (var item in group)
                            {
                                // A card route counts as on when its Action is 0.
                                powerActionList.Add(item.Action == 0);
                            }

                            // The group type is compared with the same localized text
                            // GetRelayPowerInfo gave the relay. A match joins the relay button and
                            // keeps its DeviceType 0, so switching it drives the relay and these
                            // routes together.
                            if (group[0].Type == ResourceDictionaryManager.GetResource("Control_ScreenPower"))
                            {
                                // 屏体电源是以继电器的形式在第一个列表里
                                var model = PowerButtonModels.FirstOrDefault(p => p.PowerName == group[0].Type);
                                if (model != null)
                                {
                                    model.PowerModeList.AddRange(group);
                                    model.PowerActionList.AddRange(powerActionList);
                                }
                                else
                                {
                                    // No relay button has that name, so the screen-power routes
                                    // become an ordinary function-card button.
                                    var powerModel = new PowerButtonModel(group[0].Type, powerActionList);
                                    powerModel.DeviceType = 1;
                                    powerModel.PowerModeList.AddRange(group);
                                    PowerButtonModels.Add(powerModel);
                                }
                            }
                            else
                            {
                                var powerModel = new PowerButtonModel(group[0].Type, powerActionList);
                                powerModel.DeviceType = 1;
                                powerModel.PowerModeList.AddRange(group);
                                PowerButtonModels.Add(powerModel);
                            }
                        }
                    }

                    tcs.SetResult(true);
                }
                else
                {
                    tcs.SetResult(false);
                }
            });

            return tcs.Task;
        }

        /// <summary>
        /// 设置功能卡信息
        /// </summary>
        public Task<bool> SetFunPowerInfo(PowerButtonModel mode, int status)
        {
            // Builds one request per card by grouping the button's entries on (ConnectIndex,
            // PortIndex), skipping the relay group, and gives every route the same value for
            // Status, State and Action. For example, two routes on card (0, 1) and one on (0, 2)
            // produce two requests with two and one conditions.
            var tcs = new TaskCompletionSource<bool>();
  
            // 条件一样的放到一个list里面
            var powerList = mode.PowerModeList.GroupBy(item => new { item.ConnectIndex, item.PortIndex })
                .Select(group => group.ToList()).ToList();
            var updatettingForSets = new List<FunPowerDataForSet>();
            foreach (var list in powerList)
            {
                if (list is { Count: > 0 })
                {
                    // 屏体电源不用处理，会和继电器重复 设置的时候这部分忽略就行
                    if(IsRelayBoardSideEntry(list[0]))
                    {
                        // The relay entry is switched by SetRelayPowerInfo, so sending it here as
                        // well would duplicate that command.
                        continue;
                    }
                    var funPowerData = new FunPowerDataForSet()
                    {
                        ConnectIndex = list[0].ConnectIndex,
                        PortIndex = list[0].PortIndex
                    };
                    var conditions = new List<OnePower>();
                    foreach (var item in list)
                    {
                        conditions.Add(new OnePower()
                        {
                            Type = item.Type,
                            PowerIndex = item.PowerIndex,
                            Status = status,
                            State = status,
                            Action = status
                        });
                    }

                    funPowerData.Conditions.AddRange(conditions);
                    updatettingForSets.Add(funPowerData);
                }
            }

            // When there is nothing to send, as for a button with only a relay entry, the call
            // counts as success without contacting the device.
            if (updatettingForSets.Count == 0)
            {
                tcs.SetResult(true);
                return tcs.Task;
            }

            PowerService.Instance.SetFunpowerInfo(updatettingForSets, result =>
            {
                if (result == null || !result.IsSuccess)
                {
                    tcs.SetResult(false);
                }
                else
                {
                    tcs.SetResult(true);
                }
            });

            return tcs.Task;
        }

        /// <summary>
        /// True when any channel of any button is currently marked on; false for an empty list.
        /// </summary>
        public bool GetPowersStatus()
        {
            return PowerButtonModels.Any(x => x.PowerActionList.Any(item => item));
        }

        /// <summary>
        /// 设置所有电源信息
        /// </summary>
        /// <param name="isOpen"></param>
        public async Task<bool> SetAllPowerStatus(bool isOpen)
        {
            // Starts every button's switch at once and waits for all of them. The result is true
            // only if each one succeeded, and also true for an empty list. No tip or tracking is
            // produced here, only the log lines from SetPowerStatus.
            List<Task<bool>> tasks = new List<Task<bool>>();
            foreach (var item in PowerButtonModels)
            {
                tasks.Add(SetPowerStatus(item,isOpen));
            }
            var results = await Task.WhenAll(tasks);

            return !results.Any(x =>!x);
        }
        /// <summary>
        /// Uses the same status mapping as the open and close commands: opening sends relay 1 and
        /// function-card 0, and closing sends the reverse.
        /// </summary>
        public async Task<bool> SetPowerStatus(PowerButtonModel item, bool isOpen)
        {
            if (item.DeviceType == 0)//母板电源
            {
                if (!await SetBoardRowPowerAsync(item, isOpen ? 1 : 0, !isOpen ? 1 : 0))
                {
                    NLogHelper.LogError("SetPowerStatus Failed！");
                    return false;
                }
            }
            else
            {
                if (!await SetFunPowerInfo(item, !isOpen ? 1 : 0))
                {
                    NLogHelper.LogError("SetPowerStatus Failed！");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The device being controlled: the one the control page handed to the services.
        /// </summary>
        private DeviceModel? CurrentDeviceModel => PlayControlService.Instance.DeviceModel;

        /// <summary>
        /// Confirmed restart of the current device; as on the power page, a real device is shown
        /// disconnected 3 seconds after a successful request.
        /// </summary>
        private void SendRestart()
        {
            // Sn and DeviceType are captured before the request. The tracking call reads
            // CurrentDeviceModel again when the reply arrives, so it reports whichever device is
            // current at that moment.
            string? snTemp = CurrentDeviceModel?.Sn;
            var deviceType = CurrentDeviceModel?.DeviceType;
            RebootService.Instance.Reboot(async (result) =>
            {
                bool isSuccess = result != null && result.IsSuccess;
                MonitorControlTrackingUtil.TrackReboot(ControlPageName.DeviceControl, CurrentDeviceModel, isSuccess, result?.OriginalMessage ?? string.Empty);
                if (!isSuccess)
                {
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("RestartFailed"), ResultType.Fail, 3);
                    return;
                }
                // Virtual devices and devices without a serial number are neither marked
                // disconnected nor announced.
                if (deviceType != DeviceType.VirtualDevice && !string.IsNullOrEmpty(snTemp))
                {
                    await Task.Delay(3000);
                    DeviceManager.Instance.UpdateDeviceStatusInfo(snTemp, new DeviceUpdateModel(DeviceStatus.Disconnected));
                    MessageCenter.Instance.Publish(this, new MessageEventArgs("Restarting", snTemp), System.Windows.Threading.DispatcherPriority.DataBind);
                }
            });
        }
    }
}
