/*
 * Configures networking for the device selected in the tree: Wi-Fi channel and AP power-mode
 * choices, whether the mobile (4G) tab and the GPS panel apply, and the Wi-Fi panel. The 4G and
 * GPS decisions read flags from the device's SFConfig. GPS data comes from one request through
 * NetWorkService, then from pushed WebSocket messages filtered by the device serial number. Wi-Fi
 * loading first asks for the open state, then rebuilds the connected and full network lists on the
 * UI dispatcher, applying WIFIFilter. Switching Wi-Fi goes through OnApplyWIFI, which may first
 * ask the user to confirm.
 */
using Microsoft.Practices.Composite.Presentation.Commands;
using Brireria.Base.Log;
using Brireria.Base.Network.Tcp;
using Brireria.Base.Network.WebSocket;
using Brireria.Base.Utils.Helper;
using Brireria.Bll.Device;
using Brireria.Bll.Model.Device;
using Brireria.Core.Device.WebSocketChannel;
using Brireria.Core.Device.WebSocketChannel.Model;
using Brireria.UI.MonitorControl.ViewModel.Home;
using Brireria.UI.MonitorControl.ViewModel.UserControlViewMode;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Collections.ObjectModel;
using brireria.Core.Device.Control.NetWork;

namespace Brireria.UI.MonitorControl.ViewModel.ControlChildVM;

public partial class NetworkControlVM : AbsSettingControlViewModel
{
    #region External Field

    public ObservableCollection<MemberValue> GetChannelList()
    {
        // The first entry is the localized auto option and carries 13 as both Svalue and Mvalue,
        // which keeps it apart from the numbered channels 1 to 11 that follow. A new collection is
        // built on every call, so callers never share one instance.
        return new ObservableCollection<MemberValue>
        {
            new() { Member = ResourceDictionaryManager.GetResource("ScreenCtl_APauto"), Svalue = "13", Mvalue = 13 },
            new() { Member = "1", Svalue = "1", Mvalue = 1 },
            new() { Member = "2", Svalue = "2", Mvalue = 2 },
            new() { Member = "3", Svalue = "3", Mvalue = 3 },
            new() { Member = "4", Svalue = "4", Mvalue = 4 },
            new() { Member = "5", Svalue = "5", Mvalue = 5 },
            new() { Member = "6", Svalue = "6", Mvalue = 6 },
            new() { Member = "7", Svalue = "7", Mvalue = 7 },
            new() { Member = "8", Svalue = "8", Mvalue = 8 },
            new() { Member = "9", Svalue = "9", Mvalue = 9 },
            new() { Member = "10", Svalue = "10", Mvalue = 10 },
            new() { Member = "11", Svalue = "11", Mvalue = 11 }
        };
    }
    // AP Power on Mode
    public ObservableCollection<MemberValue> GetApPowerModeType()
    {
        // Only two modes exist, with Mvalue 0 and 1. Unlike the channel list, these entries set no
        // Svalue, so bind to Mvalue here.
        return new ObservableCollection<MemberValue>
        {
            new() { Member = ResourceDictionaryManager.GetResource("ScreenCtl_APgeneral"), Mvalue = 0 },
            new() { Member = ResourceDictionaryManager.GetResource("ScreenCtl_APJIS"), Mvalue = 1 }
        };
    }

    #endregion

    #region General Function

    /// <summary>
    /// Shows the 4G tab only when the device configuration enables mobile networking, and loads the
    /// child view model only in that case. In both branches, if tab 2 is selected while 4G is
    /// hidden, the selection falls back to tab 0 so the view does not stay on an unavailable tab.
    /// </summary>
    private void OnLoadFourG()
    {
        // The cast gives null for any model that is not a TreeDeviceItemModel, and that case takes
        // the else branch like a device without configuration.
        var device = DeviceModel as TreeDeviceItemModel;
        if (device != null && device.DeviceModel.SFConfig != null)
        {
            IsShow4G = device.DeviceModel.SFConfig.ConfigInfo.Network.Mobile;
            if (IsShow4G && FourGVM is not null)
            {
                FourGVM.LoadedCommand.Execute(null);
            }

            if (SelectTabIndex == 2 && !IsShow4G)
            {
                SelectTabIndex = 0;
            }
        }
        else
        {
            // With no usable device configuration, the 4G tab is always hidden.
            IsShow4G = false;
            if (SelectTabIndex == 2 && !IsShow4G)
            {
                SelectTabIndex = 0;
            }
        }
    }

    #endregion
    #region 
    public bool IsShow4G
    {
        get => _isShow4G;
        set => SetProperty(ref _isShow4G, value);
    }
    //网络控制

    //GPS

    public bool IsGPSExsit
    {
        get => _isGPSExsit;
        set => SetProperty(ref _isGPSExsit, value);
    }
    public bool IsGPSReading
    {
        get => _isGPSReading;
        set => SetProperty(ref _isGPSReading, value);
    }
    public Core.Device.WebSocketChannel.Model.Network.WSGpsInfo WSGpsModel
    {
        get => _wsGpsModel;
        set => SetProperty(ref _wsGpsModel, value);
    }

    /// <summary>
    /// 该终端是否支持GPS
    /// </summary>
    /// <returns></returns>
    private bool IsGPSSupport()
    {
        // Returns the TimeControl.GPS flag from the device configuration. It returns false when
        // there is no device, when the model is not a tree item, or when SFConfig is null.
        if (DeviceModel != null)
        {
            var model = DeviceModel as TreeDeviceItemModel;
            if (model != null)
            {
                var sfc = model.DeviceModel.SFConfig;
                if (sfc is not null)
                    return sfc.ConfigInfo.TimeControl.GPS;
            }
        }
        return false;

    }

    private void LoadGPSInfo()
    {
        // Stops early for unsupported devices and leaves IsGPSReading untouched.
        IsGPSExsit = IsGPSSupport();
        if (!IsGPSExsit)
        {
            return;
        }
        IsGPSReading = true;
        // A fresh empty model replaces the previous device's data before the read, so old values
        // are not shown while the request is pending.
        WSGpsModel = new Core.Device.WebSocketChannel.Model.Network.WSGpsInfo();
        // The returned task is not awaited, so LoadGPSInfo returns at once. IsGPSReading stays
        // true until GetGPSDataSync finishes.
        GetGPSDataSync();
    }
    //内部调用 
    private async Task GetGPSDataSync()
    {
        // The subscription to pushed data only starts after a successful first read; a failed read
        // logs the error and stops here. When GPS is unsupported, the condition short-circuits and
        // SubscribeGPSData re-checks support and returns.
        if (IsGPSExsit && !await GetGPSInfo())
        {
            NLogHelper.LogError("GetGPSInfo Failed！");
            IsGPSReading = false;
            return;
        }
        NLogHelper.LogDebug("GetGPSInfo Success");
        IsGPSReading = false;
        SubscribeGPSData();
    }
    private Task<bool> GetGPSInfo()
    {
        // Turns the callback-based service call into an awaitable task. If the callback never
        // runs, the task never completes and IsGPSReading stays true.
        var tcs = new TaskCompletionSource<bool>();
        NetWorkService.Instance.GetGPSInfo((result) =>
        {
            if (result is not null && result.IsSuccess && result.Data != null)
            {
                NLogHelper.LogDebug("回读GPS数据成功！");
                // The model is set before the task completes, so the awaiting code sees the new
                // data.
                WSGpsModel = result.Data;
                tcs.SetResult(true);
                return;
            }
            NLogHelper.LogError("回读GPS数据失败");
            tcs.SetResult(false);
        });
        return tcs.Task;
    }

    private void SubscribeGPSData()
    {
        // Support is checked again because this method is reached even when GetGPSDataSync skipped
        // the read.
        IsGPSExsit = IsGPSSupport();
        if (!IsGPSExsit)
        {
            return;
        }
        var device = DeviceModel as TreeDeviceItemModel;
        // A serial number is required because the handler is registered per device serial.
        if (device is null || string.IsNullOrEmpty(device.DeviceModel.Sn))
        {
            return;
        }
        //监听GPS数据
        WebSocketManager.Instance.RegisterTopicHandler(device.DeviceModel?.Sn, MessageTopic.monitor_gps_data, true,
                        (topic, sn, data) =>
                        {
                            // Compares against the currently selected device when each message
                            // arrives. Messages for a device that is no longer selected are
                            // dropped.
                            if (DeviceModel?.SN != sn)
                            {
                                NLogHelper.LogDebug($"收到消息:GPS message，DeviceModel?.SN != sn");
                                return;
                            }
                            if (topic == MessageTopic.monitor_gps_data.ToString())
                            {
                                // The payload is UTF-8 JSON wrapped in a WSMessage envelope, and
                                // only its data field is used.
                                var jsonStr = Encoding.UTF8.GetString(data.ToArray());
                                NLogHelper.LogDebug($"收到消息:GPS message={jsonStr}");
                                var message = iJsonConvert.DeserializeObject<WSMessage<Brireria.Core.Device.WebSocketChannel.Model.Network.WSGpsInfo>>(jsonStr);
                                if (message is not null)
                                {
                                    var wsGpsInfo = message.data;
                                    if (wsGpsInfo is not null)
                                    {
                                        // A message without data leaves the last good reading in
                                        // place.
                                        WSGpsModel = wsGpsInfo;
                                    }
                                    else
                                    {
                                        NLogHelper.LogError("GPS wsGpsInfo == null");
                                    }
                                }
                                else
                                {
                                    NLogHelper.LogError("GPS message == null");
                                }
                            }
                        }, WsHandlerTag);
    }

    #endregion

    #region Wifi Function

    public bool IsWifiOpen
    {
        get => _isWifiOpen;
        set => SetProperty(ref _isWifiOpen, value);
    }

    /// <summary>
    /// Set by UpdateWiFiList from the filtered connected list.
    /// </summary>
    public bool IsWifiListConnectEmpty
    {
        get => _iswifilistConnectempty;
        set => SetProperty(ref _iswifilistConnectempty, value);
    }

    public ObservableCollection<WifiConfigInfo> WifiListConnect
    {
        get => _wifiListConnect;
        set => SetProperty(ref _wifiListConnect, value);
    }

    public ObservableCollection<WifiConfigInfo> WifiList
    {
        get => _wifiList;
        set => SetProperty(ref _wifiList, value);
    }

    /// <summary>
    /// Static, so handlers receive list changes from every instance. It is raised with a null
    /// sender and the unfiltered list ordered by SSID.
    /// </summary>
    public static event EventHandler<List<WifiConfigInfo>> WifiListChanged;

    public WifiConfigInfo WifiConfigInfo
    {
        get => _wifiConfigInfo;
        set
        {
            if (SetProperty(ref _wifiConfigInfo, value))
            {
                NLogHelper.LogDebug("当前选中wifi信息通知" + _wifiConfigInfo?.ToString());
            }
        }
    }

    public Visibility IsVisible
    {
        get => _isVisible;
        set => SetProperty(ref _isVisible, value);
    }

    public PostChannel TerminalPostChannel
    {
        get => _terminalPostChannel;
        set => SetProperty(ref _terminalPostChannel, value);
    }

    public Visibility ConnectVisibleValue
    {
        get => _connectVisibleValue;
        set => SetProperty(ref _connectVisibleValue, value);
    }

    public Visibility DisConnectVisibleValue
    {
        get => _disConnectVisibleValue;
        set => SetProperty(ref _disConnectVisibleValue, value);
    }

    public Visibility ForgetPWVisibleValue
    {
        get => _forgetPWVisibleValue;
        set => SetProperty(ref _forgetPWVisibleValue, value);
    }

    /// <summary>
    /// Setting a different value asks the device for a new network list. The filter itself is
    /// applied later, in UpdateWiFiList. Setting the same value sends no request, because
    /// SetProperty returns false.
    /// </summary>
    public string WIFIFilter
    {
        get => _wifiFilter;
        set
        {
            if (SetProperty(ref _wifiFilter, value))
            {

                NetWorkService.Instance.GetWifiList((result) =>
                {
                    if (result is not null && result.IsSuccess)
                    {
                        UpdateWiFiList(result.Data.WifiList);
                        NLogHelper.LogDebug("获取WIFI列表成功:" + result.Data.WifiList.Count);
                    }
                    else
                    {
                        NLogHelper.LogDebug("获取WIFI列表失败");
                    }
                });
            }
        }
    }
    public bool IsWifiListEmpty
    {
        get => _iswifilistempty;
        set => SetProperty(ref _iswifilistempty, value);
    }

    /// <summary>
    /// Takes the same path as setting WIFIFilter directly, including the network request.
    /// </summary>
    public void SetWIFIFilter(string filter)
    {
        this.WIFIFilter = filter;
    }

    public bool IsWIFIBtnEnabled
    {
        get => _isWIFIBtnEnabled;
        set => SetProperty(ref _isWIFIBtnEnabled, value);

    }
    public bool IsWIFIBtnRotating
    {
        get => _isWIFIBtnRotating;
        set => SetProperty(ref _isWIFIBtnRotating, value);

    }

    public bool IsWIFILoading
    {
        get => _isWIFILoading;
        set => SetProperty(ref _isWIFILoading, value);
    }
    public bool IsWIFIError
    {
        get => _isWIFIError;
        set => SetProperty(ref _isWIFIError, value);
    }
    public string WIFIErrorMsg
    {
        get => _WIFIErrorMsg;
        set => SetProperty(ref _WIFIErrorMsg, value);
    }


    /// <summary>
    /// Does nothing without a selected device. IsWIFILoading is cleared inside the callback, so it
    /// covers the whole round trip.
    /// </summary>
    public void OnLoadWIFI()
    {
        if (DeviceModel != null)
        {
            IsWIFIError = false;
            IsWIFILoading = true;

            NetWorkService.Instance.GetWifiEnabled((result) =>
            {
                IsWIFILoading = false;
                if (result is not null && result.IsSuccess)
                {
                    IsWIFIError = false;
                    NLogHelper.LogDebug("获取WIFI状态成功");
                    // Only an OpenState of 1 counts as open; any other value is treated as closed.
                    IsWifiOpen = result.Data.OpenState == 1;
                    RefreshWifiListAfterOpenStateKnown();
                }
                else
                {
                    IsWIFIError = true;
                    NLogHelper.LogDebug($"获取WIFI状态失败");

                    // On failure Wi-Fi is treated as closed, but the list is still refreshed so
                    // stale connected entries are cleared.
                    IsWifiOpen = false;
                    RefreshWifiListAfterOpenStateKnown();
                    // Code -1004 selects the no-response message. Every other failure, including a
                    // null result, gets the generic error message.
                    if (result?.Code == -1004)
                    {
                        WIFIErrorMsg = ResourceDictionaryManager.GetResource("ScreenCtl_GetNoResponse");
                    }
                    else
                    {
                        WIFIErrorMsg = ResourceDictionaryManager.GetResource("ScreenCtl_GetResponseError");
                    }
                }
            });
        }
    }

    /// <summary>
    /// Runs only after IsWifiOpen is known, because UpdateWiFiList uses that value to decide
    /// whether any entry counts as connected.
    /// </summary>
    private void RefreshWifiListAfterOpenStateKnown()
    {
        NetWorkService.Instance.GetWifiList((wifiResult) =>
        {
            if (wifiResult is not null && wifiResult.IsSuccess && wifiResult.Data != null)
            {
                UpdateWiFiList(wifiResult.Data.WifiList);
                NLogHelper.LogDebug("获取WIFI列表成功-刷新显示:" + wifiResult.Data.WifiList.Count);
            }
            else
            {
                NLogHelper.LogDebug("获取WIFI列表失败");
            }
        });
    }

    private void UpdateWiFiList(List<brireria.Core.Device.Control.NetWork.WifiDescription> wifiListInfo)
    {
        // Runs on the UI dispatcher because it replaces collections that the view binds to.
        Application.Current.Dispatcher.InvokeAsync(() =>
        {
            ObservableCollection<WifiConfigInfo> wifiList = new ObservableCollection<WifiConfigInfo>();
            ObservableCollection<WifiConfigInfo> wifiListconnect = new ObservableCollection<WifiConfigInfo>();
            List<WifiConfigInfo> wifisinfolist = new List<WifiConfigInfo>();
            // Reset first so that a list with no connected entry leaves the flag false.
            IsWifiConnected = false;
            // Example with IsWifiOpen true and SSIDs c, b (Connected), a: sorted order is a, b, c,
            // which gives wifiList [b, a, c] and wifiListconnect [b]. If several entries are
            // connected, each is inserted at index 0, so they end up in reverse SSID order at the
            // front.
            foreach (var x in wifiListInfo.OrderBy(X => X.SSID))
            {
                var config = new WifiConfigInfo(x.SSID, x.Security, x.Level, x.Security, x.State);
                wifisinfolist.Add(config);
                if (config.State == brireria.Core.Device.Control.NetWork.AccessPointState.Connected && IsWifiOpen)
                {
                    IsWifiConnected = true;
                    NLogHelper.LogDebug("WIFI:" + x.SSID + ";WIFI状态:" + x.State);
                    wifiListconnect.Add(config);
                    wifiList.Insert(0, config);
                }
                else
                {
                    if (config.State == brireria.Core.Device.Control.NetWork.AccessPointState.Disabled)
                    {
                        NLogHelper.LogDebug("WIFI:" + x.SSID + ";WIFI状态:" + x.State);
                    }
                    wifiList.Add(config);
                }
            }
            // Handlers receive every entry, unaffected by WIFIFilter.
            WifiListChanged?.Invoke(null, wifisinfolist);
            if (wifiListconnect.Count > 0)
            {
                if (string.IsNullOrEmpty(this.WIFIFilter))
                {
                    this.WifiListConnect = wifiListconnect;
                }
                else
                {
                    // The filter is a case-insensitive substring match on Name. For example, "Lab"
                    // matches "my-lab-5g".
                    WifiListConnect = new ObservableCollection<WifiConfigInfo>(wifiListconnect.Where(x => x.Name.ToLower().Contains(WIFIFilter.ToLower())));
                }
            }
            else
            {
                this.WifiListConnect = wifiListconnect;
            }
            // Computed from the filtered list, so a filter that hides every connected network also
            // marks the connected list as empty.
            IsWifiListConnectEmpty = WifiListConnect == null || !(WifiListConnect.Count > 0);
            NLogHelper.LogDebug("WIFI已连接是否为空>>>:" + IsWifiListConnectEmpty.ToString());
            if (wifiList.Count > 0)
            {
                if (string.IsNullOrEmpty(this.WIFIFilter))
                {
                    this.WifiList = wifiList;
                }
                else
                {
                    WifiList = new ObservableCollection<WifiConfigInfo>(wifiList.Where(x => x.Name.ToLower().Contains(WIFIFilter.ToLower())));
                }
            }
            else
            {
                this.WifiList = wifiList;
            }
            // Like the connected flag, this reflects the list after filtering.
            IsWifiListEmpty = WifiList == null || !(WifiList.Count > 0);
        });
    }

    /// <summary>
    /// The getter builds a new command on every access, and the command can always execute.
    /// </summary>
    public ICommand LoadWIFI => new DelegateCommand<object>(OnLoadWIFI, (arg) => { return true; });
    public void OnLoadWIFI(object obj)
    {
        this.OnLoadWIFI();
    }

    public ICommand ApplyWIFI => new DelegateCommand<object>(OnApplyWIFI, (arg) => { return true; });

    /// <summary>
    /// An async void handler, so exceptions that escape SetWifiEnabled are not seen by the command.
    /// It does nothing without a selected device.
    /// </summary>
    public async void OnApplyWIFI(object obj)
    {
        if (DeviceModel != null)
        {
            // When IsSpecificConnection(2) is true, the change first needs confirmation in a
            // warning dialog.
            if (IsSpecificConnection(2))
            {
                ShowDialogWindow(Brireria.UI.Common.Enum.DialogType.Warning, ResourceDictionaryManager.GetResource("ScreenCtl_WIFIChangeWarning"), ResourceDictionaryManager.GetResource("ScreenCtl_WIFIChangeWarningmsg"), 
                    async () => {
                        await SetWifiEnabled();
                    }, () => {
                        NLogHelper.LogDebug("用户取消更改Wi-Fi开关");
                        // On cancel, IsWifiOpen is inverted, putting back the value it had before
                        // the user's change.
                        IsWifiOpen = !IsWifiOpen;
                    });
            }
            else
            {
                await SetWifiEnabled();
            }
        }
    }

    /// <summary>
    /// The access point state is set to false first, and only then is the Wi-Fi state applied; the
    /// steps are awaited in order.
    /// </summary>
    private async Task SetWifiEnabled()
    {
        try
        {
            NLogHelper.LogDebug("用户确认更改Wi-Fi开关");
            IsWIFILoading = true;
            IsWIFIBtnRotating = true;
            await SetWifiApStatusAsync(false);
            await this.SetWifiEnabledAsync();
        }
        catch (Exception ex)
        {
            // The loading and rotation flags are cleared here only on exception. IsWifiOpen is
            // inverted again so the switch no longer shows a state that was never applied.
            IsWIFILoading = false;
            IsWIFIBtnRotating = false;
            IsWifiOpen = !IsWifiOpen;
            NLogHelper.LogError("设置WiFi失败" + ex.Message);
        }
    }

    #endregion
}
