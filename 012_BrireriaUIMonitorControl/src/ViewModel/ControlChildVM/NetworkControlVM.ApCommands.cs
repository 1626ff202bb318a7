/*
 * Handles the access-point part of the network control view model. Three result handlers load the
 * AP isolation state, the AP on/off state and the AP name, password and channel from the device,
 * and commands send user changes back through NetWorkService. Each loaded value is written to the
 * bound property and to a matching *Back copy, which holds the last value the device confirmed. A
 * successful set copies the bound value into its *Back copy, while a failed toggle set inverts the
 * toggle back and shows a failure popup. IsSpecificConnection(1) decides whether the user must
 * confirm a warning dialog before any change is sent.
 */
using Microsoft.Practices.Composite.Presentation.Commands;
using Brireria.Base.Log;
using Brireria.Base.Utils.Helper;
using Brireria.Bll.Device;
using Brireria.Bll.Model.Device;
using brireria.Core.Device.Control.NetWork;
using brireria.Core.Device.Model.Protocol;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.View;
using Brireria.UI.MonitorControl.ViewModel.Home;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Brireria.UI.MonitorControl.ViewModel.ControlChildVM
{
    public partial class NetworkControlVM : AbsSettingControlViewModel
    {
        #region 方法

        /// <summary>
        /// Receives the AP isolation read result; a null or failed result is treated as isolation
        /// off, so both the bound and the confirmed value become false.
        /// </summary>
        void OnGetApWallStatuResult(ResultData<ApWallStatu> obj)
        {
            if (obj != null && obj.IsSuccess)
            {
                IsApWallOpenBack = IsApWallOpen = obj.Data.state;
                NLogHelper.LogDebug("获取AP隔离状态成功");
            }
            else
            {
                IsApWallOpenBack = IsApWallOpen = false;
                NLogHelper.LogDebug("获取AP隔离状态失败");
            }
            // Called on both branches so each finished load lowers the shared loading counter
            // once.
            DecrementLoadingCount();

        }

        /// <summary>
        /// Follows the isolation handler: the device's enable flag becomes both the shown and the
        /// confirmed AP state, and any failure reads as off.
        /// </summary>
        void OnGetApStatuResult(ResultData<APStatu> info)
        {
            if (info != null && info.IsSuccess)
            {
                IsAPOpenBack = IsAPOpen = info.Data.enable;
                NLogHelper.LogDebug("获取AP状态成功:" + IsAPOpen.ToString());
            }
            else
            {
                IsAPOpenBack = IsAPOpen = false;
                NLogHelper.LogDebug("获取AP状态失败");
            }
            DecrementLoadingCount();
        }

        /// <summary>
        /// Fills name, password, channel and suffix from the device description and keeps the
        /// description in _apInfo and the suffix in _suffix for the next apply.
        /// </summary>
        void OnGetApInfoResult(ResultData<WifiApDescription> info)
        {
            if (info != null && info.IsSuccess)
            {
                // _isSettingPassword is true only while the fields below are filled from the
                // device, and is reset to false once they are set.
                _isSettingPassword = true;
                _apInfo = info.Data;

                NameBack = Name = _apInfo.AliasName;
                PassWordBack = PassWord = _apInfo.Password;
                // Picks the channel entry whose Mvalue equals the device's ChannelId, else the
                // list's first entry; with ChannelId 6 and no entry of Mvalue 6 the first entry is
                // chosen, and a null ChannelList leaves both Channel and ChannelBack null.
                Channel = ChannelBack = ChannelList?.FirstOrDefault(x => x.Mvalue == info.Data.ChannelId) ?? ChannelList?.FirstOrDefault();
                _suffix = _apInfo.Suffix;
                NLogHelper.LogDebug("获取AP信息成功");
                _isSettingPassword = false;
            }
            else
            {
                // On failure only the AP toggle is cleared; name, password and channel keep their
                // previous values.
                IsAPOpen = false;
                NLogHelper.LogDebug("获取AP信息解析失败");
            }

            DecrementLoadingCount();
        }

        /// <summary>
        /// 设置
        /// </summary>
        public ICommand APStatuOper
        {
            get
            {
                // A new command is built on each read of the property, and its can-execute check
                // returns true for any argument.
                return new DelegateCommand<object>(OnAPStatuOper, arg => true);
            }
        }

        /// <summary>
        /// Runs after the toggle has already changed IsAPOpen, so IsAPOpen holds the state the user
        /// wants; the Station/AP mode is switched first, then the AP enable state is sent.
        /// </summary>
        private async void OnAPStatuOper(object obj)
        {
            if (DeviceModel != null)
            {
                // On this connection type the change needs confirmation; cancelling inverts
                // IsAPOpen, which undoes the toggle the user just made.
                if (IsSpecificConnection(1))
                {
                    ShowDialogWindow(DialogType.WarningTips,
                        ResourceDictionaryManager.GetResource("ScreenCtl_WIFIChangeWarning"),
                        ResourceDictionaryManager.GetResource("ScreenCtl_WIFIChangeWarningmsg"), async () =>
                        {
                            NLogHelper.LogDebug($"用户确认更改Wi-Fi");
                            // The enable request starts only after the mode callback has completed
                            // the awaited task, so the two requests never overlap.
                            await SetWifiApStatusAsync(IsAPOpen);
                            await SetApStatusAsync();
                        }, () =>
                        {
                            NLogHelper.LogDebug($"用户取消更改Wi-Fi");
                            IsAPOpen = !IsAPOpen;
                        });
                }
                else
                {
                    await SetWifiApStatusAsync(IsAPOpen);
                    await SetApStatusAsync();
                }
            }
            else
            {
                NLogHelper.LogDebug($"未选中设备，无法设置AP开关");
            }
        }

        /// <summary>
        /// 设置是否开启WiFi
        /// </summary>
        /// <param name="isAp"></param>
        private async Task SetWifiApStatusAsync(bool isAp = true)
        {
            // 如果当前模式不支持WiFi换AP功能，则不设置
            var stationAp = NetWorkService.Instance.DeviceModel?.SFConfig?.ConfigInfo.Network.WiFiApSwitch;
            // Sends nothing unless the device config reports the Wi-Fi/AP switch as true; a null
            // device model or SFConfig also counts as unsupported.
            if (stationAp != true)
                return;

            // Turning AP on clears the Wi-Fi toggle and turning it off clears the AP toggle, so
            // the two are not both shown as on.
            if (isAp)
                IsWifiOpen = false;
            else
                IsAPOpen = false;

            // 使用 TaskCompletionSource 等待异步回调完成
            var tcs = new TaskCompletionSource();
            // isAp true sends state 0 and false sends state 1.
            NetWorkService.Instance.SetWifiApState(new WiFiAPStationState { state = isAp ? 0 : 1 }, (data) =>
            {
                // 此回调可能是UDP线程返回的，不能使用UI线程上下文
                // 完成等待任务
                tcs.TrySetResult();
                NLogHelper.LogInfo($"用户设置Station-AP状态: {data.IsSuccess} ");
            });
            // Waits for the callback whatever its result, which is only logged; if the callback is
            // never invoked this await does not finish.
            await tcs.Task;
        }

        /// <summary>
        /// 设置AP状态
        /// </summary>
        private async Task SetApStatusAsync()
        {
            // 使用 TaskCompletionSource 等待异步回调完成
            var tcs = new TaskCompletionSource();
            // Sends the current IsAPOpen; OnSetAPStatuResult confirms or rolls back the toggle
            // before the awaiting caller resumes.
            NetWorkService.Instance.SetApStatu(new APStatu { enable = IsAPOpen }, (result) =>
            {
                OnSetAPStatuResult(result);
                // 此回调可能是UDP线程返回的，不能使用UI线程上下文
                // 完成等待任务
                tcs.TrySetResult();
            });
            await tcs.Task;
        }

        /// <summary>
        /// On success the wanted state becomes the confirmed one; on failure IsAPOpen is inverted,
        /// returning it to its value before the toggle flipped it.
        /// </summary>
        private void OnSetAPStatuResult(ResultData<APStatu> obj)
        {
            if (obj != null && obj.IsSuccess)
            {
                NLogHelper.LogDebug("设置AP开关成功:" + IsAPOpen.ToString());
                IsAPOpenBack = IsAPOpen;
            }
            else
            {
                NLogHelper.LogDebug("设置AP开关失败");
                IsAPOpen = !IsAPOpen;
                // Code -1004 shows the timeout message; every other failure, a null result
                // included, shows the returned-error-code message.
                if (obj?.Code == -1004)
                {

                    BatchOperationResultManager.Instance.ShowPopup(BatchOperationResultBox.OperationStatus.Failure, ResourceDictionaryManager.GetResource("Control_AP") + ResourceDictionaryManager.GetResource("ScreenCtl_SetErrorTimeout"));
                }
                else
                {
                    BatchOperationResultManager.Instance.ShowPopup(BatchOperationResultBox.OperationStatus.Failure, ResourceDictionaryManager.GetResource("Control_AP") + ResourceDictionaryManager.GetResource("ScreenCtl_SetReturnErrorCode"));
                }
            }
        }

        /// <summary>
        /// 设置AP隔离状态
        /// </summary>
        public ICommand ApWallStatuOper
        {
            get
            {
                return new DelegateCommand<object>(OnApWallStatuOper, arg => true);
            }
        }

        /// <summary>
        /// 设置AP隔离状态
        /// </summary>
        /// <param name="obj"></param>
        private void OnApWallStatuOper(object obj)
        {
            // Same confirmation rule as the AP toggle: the request carries the already toggled
            // IsApWallOpen, and cancelling inverts it back.
            if (IsSpecificConnection(1))
            {
                ShowDialogWindow(DialogType.WarningTips, ResourceDictionaryManager.GetResource("ScreenCtl_WIFIChangeWarning"), ResourceDictionaryManager.GetResource("ScreenCtl_WIFIChangeWarningmsg"), () =>
                 {
                     NLogHelper.LogDebug($"用户确认更改AP隔离状态");
                     NetWorkService.Instance.SetApWallStatu(new ApWallStatu { state = IsApWallOpen }, new Action<ResultData<ApWallStatu>>(OnSetAPWallStatuResult));
                 }, () =>
                 {
                     NLogHelper.LogDebug($"用户取消更改AP隔离状态");
                     IsApWallOpen = !IsApWallOpen;
                 }
                 );
            }
            else
                NetWorkService.Instance.SetApWallStatu(new ApWallStatu { state = IsApWallOpen }, new Action<ResultData<ApWallStatu>>(OnSetAPWallStatuResult));
        }

        /// <summary>
        /// Mirrors OnSetAPStatuResult for the isolation flag: success copies IsApWallOpen into
        /// IsApWallOpenBack, failure inverts it and shows a timeout or error-code popup.
        /// </summary>
        private void OnSetAPWallStatuResult(ResultData<ApWallStatu> obj)
        {
            if (obj != null && obj.IsSuccess)
            {
                NLogHelper.LogDebug("设置AP隔离状态成功:" + IsApWallOpen.ToString());
                IsApWallOpenBack = IsApWallOpen;
            }
            else
            {
                NLogHelper.LogDebug("设置AP隔离状态失败");
                IsApWallOpen = !IsApWallOpen;
                if (obj?.Code == -1004)
                {
                    BatchOperationResultManager.Instance.ShowPopup(BatchOperationResultBox.OperationStatus.Failure, ResourceDictionaryManager.GetResource("Control_AP") + ResourceDictionaryManager.GetResource("ScreenCtl_SetErrorTimeout"));
                }
                else
                {
                    BatchOperationResultManager.Instance.ShowPopup(BatchOperationResultBox.OperationStatus.Failure, ResourceDictionaryManager.GetResource("Control_AP") + ResourceDictionaryManager.GetResource("ScreenCtl_SetReturnErrorCode"));
                }
            }
        }

        /// <summary>
        /// 确认设置
        /// </summary>
        public ICommand Apply
        {
            get
            {
                return new DelegateCommand<object>(OnApply, arg => true);
            }
        }

        /// <summary>
        /// 设置按钮
        /// </summary>
        public void OnApply(object obj)
        {
            // Used only as text inside the password-rule message; the password regex below carries
            // its own character set.
            string supportedCharacters = "~ ! @ # $ % ^ & * - _ + =";
            if (DeviceModel != null)
            {
                // Checks run in order and the first failure shows its popup and stops: empty name,
                // name characters, empty password, password length, password character mix, then a
                // name of only symbols.
                if (string.IsNullOrWhiteSpace(Name.Trim()))
                {
                    NLogHelper.LogError($"AP名称校验失败");
                    BatchOperationResultManager.Instance.ShowPopup(BatchOperationResultBox.OperationStatus.Failure, ResourceDictionaryManager.GetResource("Common_RenameEmpty"));
                    return;
                }
                else if (!RegexExtension.IsTryMatch(new Regex(@"^[\p{L}\p{N}\p{M} ~!@#\$^&\-_+=.]+$", RegexOptions.None, TimeSpan.FromSeconds(1)), Name.Trim()))
                {
                    // The trimmed name may hold only letters, digits, combining marks, spaces and
                    // ~ ! @ # $ ^ & - _ + = . so "Hall-2" passes while "Hall%2" fails.
                    NLogHelper.LogError($"AP名称校验失败");
                    BatchOperationResultManager.Instance.ShowPopup(BatchOperationResultBox.OperationStatus.Failure, ResourceDictionaryManager.GetResource("CommonRenameFailed4"));
                    return;
                }

                if (string.IsNullOrWhiteSpace(PassWord))
                {
                    NLogHelper.LogError($"AP密码长度校验失败");
                    BatchOperationResultManager.Instance.ShowPopup(BatchOperationResultBox.OperationStatus.Failure, ResourceDictionaryManager.GetResource("ChangePwdNotNull"));
                    return;
                }
                else if (!RegexExtension.IsTryMatch(new Regex(@"^.{8,24}$", RegexOptions.None, TimeSpan.FromSeconds(1)), PassWord))
                {
                    // Length is counted in characters, 8 to 24 inclusive; each regex here has a
                    // one-second match timeout.
                    NLogHelper.LogError($"AP密码长度校验失败");
                    BatchOperationResultManager.Instance.ShowPopup(BatchOperationResultBox.OperationStatus.Failure, ResourceDictionaryManager.GetResource("ScreenCtl_APPWDLength"));
                    return;
                }
                else if (!RegexExtension.IsTryMatch(new Regex($@"^(?=.*[A-Za-z])(?=.*\d)(?=.*[~!@#$%^&*\-_+=])[A-Za-z\d~!@#$%^&*\-_+=]{{8,24}}$", RegexOptions.None, TimeSpan.FromSeconds(1)), PassWord))
                {
                    // The password needs at least one letter, one digit and one of ~ ! @ # $ % ^ &
                    // * - _ + = and no other characters, so "abc12345" fails and "abc12345!"
                    // passes; the doubled braces yield {8,24} because the pattern is an
                    // interpolated string.
                    NLogHelper.LogError($"AP密码数据校验失败");
                    BatchOperationResultManager.Instance.ShowPopup(BatchOperationResultBox.OperationStatus.Failure, string.Format(ResourceDictionaryManager.GetResource("ScreenCtl_APPWDrule"), supportedCharacters));
                    return;
                }

                // The trimmed name is written back to Name before the symbol check and before the
                // description is built.
                Name = Name.Trim();

                // 检查是否为纯标点符号
                if (RegexHelper.IsTryMatch(Name, @"^[\p{P}\p{S}]+$"))
                {
                    // A name made only of punctuation or symbols, such as "---", is replaced by
                    // the device's own name and nothing is sent.
                    Name = DeviceModel.Name;
                    BatchOperationResultManager.Instance.ShowPopup(BatchOperationResultBox.OperationStatus.Failure, ResourceDictionaryManager.GetResource("PureSymbolsNotAllowed"));
                    return;
                }

                // A power change is asked for only when both the confirmed and the selected power
                // mode exist and their Mvalue differs; confirming sends the power mode as its own
                // request.
                if (ApPowerModeBack != null && ApPowerMode != null && ApPowerModeBack.Mvalue != ApPowerMode.Mvalue)
                {
                    bool isSetApPower = false;
                    ShowDialogWindow(DialogType.SaveTips, ResourceDictionaryManager.GetResource("ScreenCtl_WIFIChangeWarning"),
                        ResourceDictionaryManager.GetResource("APPowerSwitchWarningTips"),
                        () =>
                        {
                            isSetApPower = true;
                            NLogHelper.LogInfo(DeviceModel.SN + ":用户确认更改AP功率");
                            NetWorkService.Instance.SetApPowerInfo(new ApPowerInfo(ApPowerMode.Mvalue), result =>
                            {
                                if (result.IsSuccess)
                                {
                                    NLogHelper.LogDebug($"{DeviceModel.SN}:设置AP功率成功:");
                                    return;
                                }

                                NLogHelper.LogDebug($"{DeviceModel.SN}:设置AP功率失败");
                                // A successful power set shows no popup and does not update
                                // ApPowerModeBack here; -1004 shows the timeout text, other codes
                                // the returned-error-code text.
                                if (result.Code == -1004)
                                {
                                    BatchOperationResultManager.Instance.ShowPopup(BatchOperationResultBox.OperationStatus.Failure, ResourceDictionaryManager.GetResource("Control_AP") + ResourceDictionaryManager.GetResource("ScreenCtl_SetErrorTimeout"));
                                }
                                else
                                {
                                    BatchOperationResultManager.Instance.ShowPopup(BatchOperationResultBox.OperationStatus.Failure, ResourceDictionaryManager.GetResource("Control_AP") + ResourceDictionaryManager.GetResource("ScreenCtl_SetReturnErrorCode"));
                                }
                            });
                        }, () =>
                        {
                            isSetApPower = false;
                            NLogHelper.LogDebug($"{DeviceModel.SN}:用户取消更改AP功率");
                        });
                    // isSetApPower is read right after ShowDialogWindow returns, so apply goes on
                    // only if the confirm callback has set it by then; cancelling leaves it false
                    // and stops here.
                    if (!isSetApPower)
                    {
                        return;
                    }
                }

                // A new description is built from _name and _passWord; the selected channel and
                // the suffix kept from the last load are copied in only when not null.
                _apInfo = new WifiApDescription(_name, _passWord);
                if (Channel != null)
                {
                    _apInfo.ChannelId = Channel.Mvalue;
                }
                if (_suffix != null)
                {
                    _apInfo.Suffix = _suffix;
                }

                // On this connection type the user confirms first; cancelling only logs and leaves
                // the edited fields as they are.
                if (IsSpecificConnection(1))
                {
                    ShowDialogWindow(DialogType.WarningTips, ResourceDictionaryManager.GetResource("ScreenCtl_WIFIChangeWarning"),
                        ResourceDictionaryManager.GetResource("ScreenCtl_WIFIChangeWarningmsg"),
                        () =>
                        {
                            SetAPInfo();
                        },
                        () =>
                        {
                            NLogHelper.LogDebug($"用户取消更改Wi-Fi");
                        });
                }
                else
                {
                    SetAPInfo();
                }
            }
        }

        /// <summary>
        /// WiFi按钮开关、AP信息都设置
        /// </summary>
        private void SetAPInfo()
        {
            // The button spins and is disabled while the account request runs; only the failure
            // branch below enables it again.
            IsAPBtnRotating = true;
            IsAPBtnEnabled = false;
            NLogHelper.LogDebug("用户确认更改AP");
            // The enable state and the account are sent one after the other without waiting for
            // the first callback.
            NetWorkService.Instance.SetApStatu(new APStatu { enable = IsAPOpen }, (result) => OnSetAPStatuResult(result));
            NetWorkService.Instance.SetWifiApAccount(_apInfo, (result) =>
             {
                 IsAPBtnRotating = false;

                 if (result != null && result.IsSuccess)
                 {
                     NLogHelper.LogDebug("设置AP信息成功");
                     BatchOperationResultManager.Instance.ShowPopup(BatchOperationResultBox.OperationStatus.Success, ResourceDictionaryManager.GetResource("Control_AP") + ResourceDictionaryManager.GetResource("Debug_SetSuccessTip"));
                     // Only a successful account set copies Name, PassWord and Channel into their
                     // confirmed copies.
                     NameBack = Name;
                     PassWordBack = PassWord;
                     ChannelBack = Channel;
                 }
                 else
                 {
                     IsAPBtnEnabled = true;
                     NLogHelper.LogDebug("设置AP信息失败");
                     // Codes 3 and 72 restore the last confirmed name and show the name-length or
                     // only-symbols message; -1004 shows the timeout message, and any other code
                     // or a null result the returned-error-code message.
                     switch (result?.Code)
                     {
                         case 3:
                             Name = NameBack;
                             BatchOperationResultManager.Instance.ShowPopup(BatchOperationResultBox.OperationStatus.Failure, ResourceDictionaryManager.GetResource("Control_AP") + ResourceDictionaryManager.GetResource("ApNameLengthExceedsLimit"));
                             break;
                         case 72:
                             Name = NameBack;
                             BatchOperationResultManager.Instance.ShowPopup(BatchOperationResultBox.OperationStatus.Failure, ResourceDictionaryManager.GetResource("Control_AP") + ResourceDictionaryManager.GetResource("PureSymbolsNotAllowed"));
                             break;
                         case -1004:
                             BatchOperationResultManager.Instance.ShowPopup(BatchOperationResultBox.OperationStatus.Failure, ResourceDictionaryManager.GetResource("Control_AP") + ResourceDictionaryManager.GetResource("ScreenCtl_SetErrorTimeout"));
                             break;
                         default:
                             BatchOperationResultManager.Instance.ShowPopup(BatchOperationResultBox.OperationStatus.Failure, ResourceDictionaryManager.GetResource("Control_AP") + ResourceDictionaryManager.GetResource("ScreenCtl_SetReturnErrorCode"));
                             break;
                     }
                 }
             });
        }


        #endregion
    }
}
