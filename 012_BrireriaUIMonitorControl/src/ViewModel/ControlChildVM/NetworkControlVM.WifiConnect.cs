/*
 * Turns the device's Wi-Fi radio on or off and reacts to the user picking an access point in the
 * Wi-Fi list, working through callback-based calls on NetWorkService.Instance. The selected access
 * point lives in WifiConfigInfo, and its State decides which of the connect or disconnect buttons
 * is visible and whether a connection is attempted. Networks whose Security contains "NONE" are
 * joined directly with an empty password. Other networks open the modal WifiLogin window. When
 * IsSpecificConnection(2) is true, a two-button warning dialog must be confirmed first.
 * SetWifiEnabledAsync wraps the radio callback in a Task so callers can await the outcome.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Microsoft.Practices.Composite.Presentation.Commands;
using Brireria.Base.Log;
using Brireria.Base.Utils.Helper;
using Brireria.Bll.Device;
using Brireria.Bll.Model.Device;
using brireria.Core.Device.Control.NetWork;
using brireria.Core.Device.Model.Protocol;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.View;
using Brireria.UI.MonitorControl.View.UserControlView;
using Brireria.UI.MonitorControl.ViewModel.Home;
using Brireria.UI.MonitorControl.ViewModel.UserControlViewMode;

namespace Brireria.UI.MonitorControl.ViewModel.ControlChildVM
{
    public partial class NetworkControlVM : AbsSettingControlViewModel
    {
        /// <summary>
        /// Sends the current IsWifiOpen value to the device, so the caller must set IsWifiOpen to
        /// the wanted state before calling. The task resolves to true on success and false on
        /// failure; on failure IsWifiOpen is flipped back so the switch shows the old state again.
        /// </summary>
        private async Task<bool> SetWifiEnabledAsync()
        {
            // Bridges the callback API to await; TrySetResult is used so a repeated callback
            // invocation does not throw on an already-completed task.
            var tsc = new TaskCompletionSource<bool>();
            NetWorkService.Instance.SetWifiEnabled(IsWifiOpen, (resultData) =>
            {
                // Both loading indicators are cleared before the result is checked, so the spinner
                // stops whether the call succeeded, failed or returned null.
                IsWIFILoading = false;
                IsWIFIBtnRotating = false;
                if (resultData != null && resultData.IsSuccess)
                {
                    NLogHelper.LogDebug("设置WIFI开关成功");
                    // WIFI开关设置成功
                    // 若AP开关是开着的，则关闭AP开关
                    if (NetWorkService.Instance.DeviceModel?.SFConfig?.ConfigInfo.Network.WiFiApSwitch == true)
                    {
                        // The AP switch is read from the service's DeviceModel configuration, not
                        // from this view model's DeviceModel, and IsAPOpen is only cleared when
                        // that configuration reports it as on.
                        IsAPOpen = false;
                    }

                    tsc.TrySetResult(true);
                }
                else
                {
                    // A null resultData takes this branch too; its Code then reads as null, so the
                    // generic error popup is shown rather than the timeout one.
                    NLogHelper.LogDebug("设置WIFI开关失败");
                    // WIFI开关设置失败，则取反状态
                    IsWifiOpen = !IsWifiOpen;
                    //提示设置变更失败
                    if (resultData?.Code == -1004)
                    {
                        // Code -1004 picks the timeout text; for example a result with Code -1004
                        // shows the Wi-Fi label plus ScreenCtl_SetErrorTimeout, while any other
                        // failure code shows ScreenCtl_SetReturnErrorCode.
                        BatchOperationResultManager.Instance.ShowPopup(BatchOperationResultBox.OperationStatus.FAILED, ResourceDictionaryManager.GetResource("ScreenCtl_WIFI") + ResourceDictionaryManager.GetResource("ScreenCtl_SetErrorTimeout"));
                    }
                    else
                    {
                        BatchOperationResultManager.Instance.ShowPopup(BatchOperationResultBox.OperationStatus.FAILED, ResourceDictionaryManager.GetResource("ScreenCtl_WIFI") + ResourceDictionaryManager.GetResource("ScreenCtl_SetReturnErrorCode"));
                    }
                    tsc.TrySetResult(false);
                }
            });
            // If the service never invokes the callback, this await never completes.
            return await tsc.Task;
        }

        /// <summary>
        /// WIFI开关
        /// </summary>
        public ICommand IsCheckedClick => new DelegateCommand<object>(OnDisplayWifiNetwork, (arg) => { return true; });

        /// <summary>
        /// 开启关闭WIFI功能
        /// </summary>
        /// <param name="arg"></param>
        public  void OnDisplayWifiNetwork(object arg)
        {
            // Does nothing without a device; arg is ignored and false is sent in every case, so
            // this command only switches Wi-Fi off, and IsWifiOpen changes only after the device
            // confirms.
            if (DeviceModel != null)
            {
                NetWorkService.Instance.SetWifiEnabled(false, (resultData) =>
                {
                    if (resultData != null && resultData.IsSuccess)
                    {
                        NLogHelper.LogDebug("关闭WIFI成功");
                        IsWifiOpen = false;
                    }
                    else
                    {
                        NLogHelper.LogDebug("关闭WIFI失败");
                        // Same split as in SetWifiEnabledAsync: -1004 gives the timeout message,
                        // any other failure or a null result gives the error-code message; the
                        // switch state is left untouched on failure.
                        if (resultData?.Code == -1004)
                        {
                            BatchOperationResultManager.Instance.ShowPopup(BatchOperationResultBox.OperationStatus.FAILED, ResourceDictionaryManager.GetResource("ScreenCtl_WIFI") + ResourceDictionaryManager.GetResource("ScreenCtl_SetErrorTimeout"));
                        }
                        else
                        {
                            BatchOperationResultManager.Instance.ShowPopup(BatchOperationResultBox.OperationStatus.FAILED, ResourceDictionaryManager.GetResource("ScreenCtl_WIFI") + ResourceDictionaryManager.GetResource("ScreenCtl_SetReturnErrorCode"));
                        }
                    }
                });
            }
        }

        /// <summary>
        /// 点击列表切换按钮
        /// </summary>
        public ICommand DataGridSelectionChanged => new DelegateCommand<object>(OnDataGridSelectionChanged, (arg) => { return true; });

        /// <summary>
        /// Chooses by the selected access point's State: Connected only shows the disconnect
        /// button, Disconnected shows connect and retries at once with an empty password, and any
        /// other state goes through the open-versus-secured path below.
        /// </summary>
        private void OnDataGridSelectionChanged(object obj)
        {
            // Exits when nothing is selected or the list is empty, so later code can dereference
            // WifiConfigInfo without a check.
            if (WifiConfigInfo == null || WifiList.Count <= 0) return;

            if (WifiConfigInfo.State == AccessPointState.Connected)
            {
                DisConnectVisibleValue = Visibility.Visible;
                ConnectVisibleValue = Visibility.Collapsed;
            }
            else if (WifiConfigInfo.State == AccessPointState.Disconnected)
            {
                DisConnectVisibleValue = Visibility.Collapsed;
                ConnectVisibleValue = Visibility.Visible;

                if (WifiConfigInfo != null)
                {
                    NLogHelper.LogDebug($"连接WIFI【{WifiConfigInfo.Name}】开始");
                    // Reconnects with an empty password and the access point's own Security
                    // string; the result is only logged, and no UI state changes either way.
                    NetWorkService.Instance.TryConnect(WifiConfigInfo.Name, "", false, WifiConfigInfo.Security, (resultData) =>
                    {
                        if (resultData != null && resultData.IsSuccess)
                        {
                            // The callback reads WifiConfigInfo when it runs, so if the selection
                            // changed meanwhile the log shows the newly selected name; the ?.
                            // guards against the selection having been cleared.
                            NLogHelper.LogDebug($"连接WIFI【{WifiConfigInfo?.Name}】成功");
                        }
                        else
                        {
                            NLogHelper.LogDebug($"连接WIFI【{WifiConfigInfo?.Name}】失败");
                        }
                    });
                }
            }
            else
            {
                DisConnectVisibleValue = Visibility.Collapsed;
                ConnectVisibleValue = Visibility.Visible;
                if (WifiConfigInfo != null)
                {
                    // Substring test, so any Security value that contains "NONE" in upper case
                    // counts as open and is joined without the login window.
                    if (WifiConfigInfo.Security.Contains("NONE"))
                    {
                        // When IsSpecificConnection(2) is true, the attempt runs only from the
                        // dialog's first action; the second action only logs that the user
                        // cancelled.
                        if (IsSpecificConnection(2))
                        {
                            ShowDialogWindow(DialogType.TwoButtonDlg, ResourceDictionaryManager.GetResource("ScreenCtl_WIFIChangeWarning"),
                                ResourceDictionaryManager.GetResource("ScreenCtl_WIFIChangeWarningmsg"),
                            () =>
                            {
                                NLogHelper.LogDebug($"连接WIFI【{WifiConfigInfo.Name}】开始");
                                NetWorkService.Instance.TryConnect(WifiConfigInfo.Name, "", false, WifiConfigInfo.Security, (resultData) =>
                                {
                                    if (resultData != null && resultData.IsSuccess)
                                    {
                                        NLogHelper.LogDebug($"连接WIFI【{WifiConfigInfo?.Name}】成功");
                                    }
                                    else
                                    {
                                        NLogHelper.LogDebug($"连接WIFI【{WifiConfigInfo?.Name}】失败");
                                    }
                                });
                            }, () =>
                            {
                                NLogHelper.LogDebug($"用户取消登录");
                            });
                            return;
                        }
                        else
                        {
                            NLogHelper.LogDebug($"连接WIFI【{WifiConfigInfo.Name}】开始");
                            NetWorkService.Instance.TryConnect(WifiConfigInfo.Name, "", false, WifiConfigInfo.Security, (resultData) =>
                            {
                                if (resultData != null && resultData.IsSuccess)
                                {
                                    NLogHelper.LogDebug($"连接WIFI【{WifiConfigInfo?.Name}】成功");
                                }
                                else
                                {
                                    NLogHelper.LogDebug($"连接WIFI【{WifiConfigInfo?.Name}】失败");
                                }
                            });
                        }
                    }
                    else
                    {
                        // Secured networks go to WIFILogin, which collects credentials in its own
                        // window, either directly or after the same confirmation dialog.
                        if (IsSpecificConnection(2))
                        {
                            ShowDialogWindow(DialogType.TwoButtonDlg, ResourceDictionaryManager.GetResource("ScreenCtl_WIFIChangeWarning"), ResourceDictionaryManager.GetResource("ScreenCtl_WIFIChangeWarningmsg"), () =>
                            {
                                WIFILogin();
                            }, () =>
                            {
                                NLogHelper.LogDebug($"用户取消登录");
                            });
                            return;
                        }
                        else
                        {
                            WIFILogin();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A new command is built on each read of this property; its can-execute check returns true
        /// for every argument.
        /// </summary>
        public ICommand DataGridContextMenuCommand => new DelegateCommand<object>(OnDataGridContextMenuCommand, (arg) => { return true; });

        /// <summary>
        /// Follows the same steps as OnDataGridSelectionChanged, with one difference in the
        /// open-network branch, where an empty string is passed as the security value instead of
        /// WifiConfigInfo.Security.
        /// </summary>
        private void OnDataGridContextMenuCommand(object obj)
        {
            if (WifiConfigInfo == null || WifiList.Count <= 0) return;

            if (WifiConfigInfo.State == AccessPointState.Connected)
            {
                DisConnectVisibleValue = Visibility.Visible;
                ConnectVisibleValue = Visibility.Collapsed;
            }
            else if (WifiConfigInfo.State == AccessPointState.Disconnected)
            {
                DisConnectVisibleValue = Visibility.Collapsed;
                ConnectVisibleValue = Visibility.Visible;

                if (WifiConfigInfo != null)
                {
                    NLogHelper.LogDebug($"连接WIFI【{WifiConfigInfo.Name}】开始");
                    NetWorkService.Instance.TryConnect(WifiConfigInfo.Name, "", false, WifiConfigInfo.Security, (resultData) =>
                    {
                        if (resultData != null && resultData.IsSuccess)
                        {
                            NLogHelper.LogDebug($"连接WIFI【{WifiConfigInfo?.Name}】成功");
                        }
                        else
                        {
                            NLogHelper.LogDebug($"连接WIFI【{WifiConfigInfo?.Name}】失败");
                        }
                    });
                }
            }
            else
            {
                DisConnectVisibleValue = Visibility.Collapsed;
                ConnectVisibleValue = Visibility.Visible;
                if (WifiConfigInfo != null)
                {
                    if (WifiConfigInfo.Security.Contains("NONE"))
                    {
                        if (IsSpecificConnection(2))
                        {
                            ShowDialogWindow(DialogType.TwoButtonDlg, ResourceDictionaryManager.GetResource("ScreenCtl_WIFIChangeWarning"),
                                ResourceDictionaryManager.GetResource("ScreenCtl_WIFIChangeWarningmsg"),
                            () =>
                            {
                                NLogHelper.LogDebug($"连接WIFI【{WifiConfigInfo?.Name}】开始");
                                // Unlike the selection handler, security is passed as "" here, and
                                // the name is read with ?. because the dialog may confirm after
                                // the selection has changed.
                                NetWorkService.Instance.TryConnect(WifiConfigInfo?.Name, "", false, "", (resultData) =>
                                {
                                    if (resultData != null && resultData.IsSuccess)
                                    {
                                        NLogHelper.LogDebug($"连接WIFI【{WifiConfigInfo?.Name}】成功");
                                    }
                                    else
                                    {
                                        NLogHelper.LogDebug($"连接WIFI【{WifiConfigInfo?.Name}】失败");
                                    }
                                });
                            }, () =>
                            {
                                NLogHelper.LogDebug($"用户取消登录");
                            });
                        }
                        else
                        {
                            NLogHelper.LogDebug($"连接WIFI【{WifiConfigInfo.Name}】开始");
                            NetWorkService.Instance.TryConnect(WifiConfigInfo.Name, "", false, "", (resultData) =>
                            {
                                if (resultData != null && resultData.IsSuccess)
                                {
                                    NLogHelper.LogDebug($"连接WIFI【{WifiConfigInfo?.Name}】成功");
                                }
                                else
                                {
                                    NLogHelper.LogDebug($"连接WIFI【{WifiConfigInfo?.Name}】失败");
                                }
                            });
                        }
                    }
                    else
                    {
                        if (IsSpecificConnection(2))
                        {
                            ShowDialogWindow(DialogType.TwoButtonDlg, ResourceDictionaryManager.GetResource("ScreenCtl_WIFIChangeWarning"), ResourceDictionaryManager.GetResource("ScreenCtl_WIFIChangeWarningmsg"), () =>
                            {
                                WIFILogin();
                            }, () =>
                            {
                                NLogHelper.LogDebug($"用户取消登录");
                            });
                            return;
                        }
                        else
                        {
                            WIFILogin();
                        }
                    }
                }
            }

        }

        /// <summary>
        /// WIFI登录
        /// </summary>
        private void WIFILogin()
        {
            // Opens the login window only for a selected access point that is not already
            // connected.
            if (WifiConfigInfo != null && WifiConfigInfo.State != AccessPointState.Connected)
            {
                // The name is captured once so that the start and end actions find the same list
                // row even if WifiConfigInfo changes while the window is open.
                string name = WifiConfigInfo.Name;
                NLogHelper.LogDebug($"用户确认登录");
                // The window is owned by the main window and given its current size, so it covers
                // the main window when centred on it.
                var loginWindow = new WifiLogin()
                {
                    Owner = Application.Current.MainWindow,
                    ResizeMode = ResizeMode.CanResize,
                    Width = Application.Current.MainWindow.ActualWidth,
                    Height = Application.Current.MainWindow.ActualHeight,
                };
                // The direct cast throws InvalidCastException if the window's DataContext is not a
                // WifiLoginViewModel.
                var vm = (WifiLoginViewModel)loginWindow.DataContext;
                vm.UpdateScreenInfo(WifiConfigInfo);
                // The connection-state subscription is registered only when DeviceModel is a
                // TreeDeviceItemModel, keyed by the serial number of its inner device model.
                if ((this.DeviceModel as TreeDeviceItemModel) is { } deviceModel)
                {
                    vm.RegisterWifiConnectStateSubscription(deviceModel.DeviceModel.Sn);
                }
                vm.StartConnAction = () =>
                {
                    // The match by exact, case-sensitive name; if the list has been refreshed and
                    // no row matches, the connecting indicator is left as it is.
                    var curwifi = WifiList.FirstOrDefault(r => name.Equals(r.Name));
                    if (curwifi != null)
                    {
                        curwifi.ConnectingVisibility = true;
                    }

                };
                // Mirrors StartConnAction and clears the same row's connecting indicator when the
                // login view model reports the attempt finished.
                vm.EndConnAction = () =>
                {
                    var curwifi = WifiList.FirstOrDefault(r => name.Equals(r.Name));
                    if (curwifi != null)
                    {
                        curwifi.ConnectingVisibility = false;
                    }
                };
                loginWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                // ShowDialog is modal and blocks this handler until the login window closes.
                loginWindow.ShowDialog();
            }
            else
            {
                // Reached when nothing is selected or the chosen access point is already
                // connected; only a log entry is written.
                NLogHelper.LogDebug("WIFI未选中或已连接");
            }
        }

        /// <summary>
        /// 无线AP
        /// </summary>
        public ICommand MenuItemSelectedCommand => new DelegateCommand<object>(OnMenuItemSelectedCommand, (arg) => { return true; });
    }
}
