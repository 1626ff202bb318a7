/*
 * View model for a dialog that sends Wi-Fi credentials to a device and waits for the device to
 * confirm the connection. Confirm checks the SSID and password, then calls
 * NetWorkService.Instance.TryConnect. When that succeeds, a background task polls CurrentWifiList
 * for up to 15 seconds until the chosen SSID shows a final state. CurrentWifiList is replaced by
 * NetworkControlVM.WifiListChanged events, and a WebSocket topic handler registered by
 * RegisterWifiConnectStateSubscription updates the state of its matching entry. Dispose detaches
 * both sources, and Cancel, Skip and Closed report the dialog outcome through OprResult.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Input;
using Microsoft.Practices.Composite.Presentation.Commands;
using Brireria.Core.Program.Models.JsonModel;
using Brireria.Base.Uitls.Models;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Brireria.Core.Program.Models;
using Brireria.Base.Network.WebSocket;
using Brireria.Core.Device.WebSocketChannel;
using Brireria.Core.Device.WebSocketChannel.Model.Network;
using Brireria.Core.Device.WebSocketChannel.Model;
using Brireria.Bll.Device;
using Brireria.Base.Log;
using brireria.Core.Device.Control.NetWork;
using System.Windows.Input;
using Brireria.Base.Utils.Helper;
using brireria.Core.Device.Model.Protocol;
using System.Diagnostics;
using Brireria.Bll.Model.Device;
using Brireria.UI.MonitorControl.ViewModel.ControlChildVM;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace Brireria.UI.MonitorControl.ViewModel.UserControlViewMode
{
    public class WiFiConnectVM : ViewModelBase, IDisposable
    {
        /// <summary>
        /// Passed to both RegisterTopicHandler and UnregisterTopicHandler so that the two calls
        /// refer to the same handler of this view model.
        /// </summary>
        private const string WsHandlerTag = "WiFiConnectVM";
        /// <summary>
        /// Serial number the topic handler was registered for. Dispose unregisters it and then sets
        /// it to null, so a second Dispose does not unregister again.
        /// </summary>
        private string _wifiConnectStateSubscriptionSn;

        /// <summary>
        /// Outcome callback for the dialog: Cancel and Closed pass 0 and Skip passes 2. The Confirm
        /// path never invokes it.
        /// </summary>
        public Action<int> OprResult;
        public bool SetStaticIPAbility { 
            get => _setStaticIPAbility; 
            set => SetProperty(ref _setStaticIPAbility, value); 
        }

        public string WiFiAccount { get => _wifiAccount; set => SetProperty(ref _wifiAccount, value); }
        public string WiFiPassword
        {
            get => _wifiPassword;
            set
            {
                // Rejects any value that contains a character outside printable ASCII, from space
                // (0x20) to tilde (0x7E). A rejected value leaves the previous password unchanged:
                // "pass word" is stored, while "pässwort" is ignored.
                if (!RegexHelper.IsTryMatch(value, @"[^\u0020-\u007E]"))
                {
                    SetProperty(ref _wifiPassword, value);
                }
            }
        }
        public ObservableCollection<MemberValue> EncryptionModeList { get => _encryptionModeList; set => SetProperty(ref _encryptionModeList, value); }
        public MemberValue EncryptionType
        {
            get => _encryptionType;
            set
            {
                SetProperty(ref _encryptionType, value);
                // An entry whose Mvalue is 0 hides the password field, and any other value shows
                // it. Setting EncryptionType to null would throw here.
                if (EncryptionType.Mvalue == 0)
                    ShowPassword = false;
                else
                    ShowPassword = true;
            }
        }

        public bool ShowPassword { get => _showPassword; set => SetProperty(ref _showPassword, value); }

        public bool IsDHCPChecked { get => _enableDHCP; set => SetProperty(ref _enableDHCP, value); }
        public bool IsParamEnabled { get => _isParamEnabled; set => SetProperty(ref _isParamEnabled, value); }
        public string Ip { get => _ip; set => SetProperty(ref _ip, value); }
        public string SubnetMask { get => _subnetMask; set => SetProperty(ref _subnetMask, value); }
        public string Gateway { get => _gateway; set => SetProperty(ref _gateway, value); }
        public string Dns { get => _dns; set => SetProperty(ref _dns, value); }
        public bool IsEthenetEnabled { get => _isEthenetEnabled; set => SetProperty(ref _isEthenetEnabled, value); }
        public string DnsT { get => _dnsT; set => SetProperty(ref _dnsT, value); }
        public bool IsSupportMultiDns { get => _isSupportMultiDns; set => SetProperty(ref _isSupportMultiDns, value); }
        public string ConfirmPasswordError
        {
            get => _confirmPasswordError;
            set
            {
                SetProperty(ref _confirmPasswordError, value);
            }
        }
        public bool IsSending { get => _isSending; set => SetProperty(ref _isSending, value); }

        /// <summary>
        /// Cleared by Cancel and Skip only while they close the window, so that OnClosed does not
        /// report another result during that close.
        /// </summary>
        private bool _isNeedNotice = true;
        Action<bool, bool> _onGetResult;
        private bool _enableDHCP = true;
        private bool _setStaticIPAbility = true;
        bool _isParamEnabled = false;
        string _ip = string.Empty;
        string _subnetMask = string.Empty;
        string _gateway = string.Empty;
        string _dns = string.Empty;
        bool _isEthenetEnabled = false;
        string _wifiAccount = string.Empty;
        string _wifiPassword;
        ObservableCollection<MemberValue> _encryptionModeList;
        MemberValue _encryptionType;
        bool _showPassword = false;
        string _dnsT = string.Empty;
        bool _isSupportMultiDns = false;
        string _confirmPasswordError;
        bool _isSending = false;

        /// <summary>
        /// Must be a TreeDeviceItemModel with a non-empty DeviceModel.Sn before
        /// RegisterWifiConnectStateSubscription is called; otherwise no subscription is made.
        /// </summary>
        public TreeItemModel deviceMpdel;
        public WiFiConnectVM()
        {
            EncryptionModeList = new ObservableCollection<MemberValue>(GetEncryptionModeList());
            // Index 1 is the WPA2-PSK entry built by GetEncryptionModeList, so the dialog opens
            // with the password field shown. That list must keep at least two entries.
            EncryptionType = EncryptionModeList[1];

            // Removing the handler before adding it leaves exactly one subscription. The repeated
            // pair below nets the same single subscription. The event keeps this view model
            // reachable until Dispose removes the handler.
            NetworkControlVM.WifiListChanged -= NetWorkViewModel_SelectedWifiChanged;
            NetworkControlVM.WifiListChanged += NetWorkViewModel_SelectedWifiChanged;

            NetworkControlVM.WifiListChanged -= NetWorkViewModel_SelectedWifiChanged;
            NetworkControlVM.WifiListChanged += NetWorkViewModel_SelectedWifiChanged;
        }

        private void UnregisterWifiConnectStateChangedTopic(string sn)
        {
            // An empty or null serial has no registration to remove, so the call is skipped.
            if(string.IsNullOrEmpty(sn))
            {
                return;
            }
            WebSocketManager.Instance.UnregisterTopicHandler(sn, MessageTopic.wifi_connect_state_changed, WsHandlerTag);
        }


        /// <summary>
        /// 注册WiFi展示画面状态订阅 
        /// </summary>
        public void RegisterWifiConnectStateSubscription()
        {
            // Without a device tree item that has a serial number, there is no topic to subscribe
            // to, and the method returns without registering.
            if(this.deviceMpdel is not TreeDeviceItemModel treeDeviceItemModel || string.IsNullOrEmpty(treeDeviceItemModel.DeviceModel?.Sn))
            {
                return;
            }
            var sn = treeDeviceItemModel.DeviceModel.Sn;
            // The serial is recorded before registering so that Dispose can unregister the same
            // serial later.
            _wifiConnectStateSubscriptionSn = sn;

            // 注册WiFi展示画面状态订阅 
            WebSocketManager.Instance.RegisterTopicHandler(treeDeviceItemModel.DeviceModel?.Sn, MessageTopic.wifi_connect_state_changed, true, (topic, utSn, data) =>
            {
                // Only payloads for the Wi-Fi connect-state topic are handled. The payload is
                // decoded from UTF-8 JSON into a WSMessage that wraps WSNetworkWifiState.
                if (topic == MessageTopic.wifi_connect_state_changed.ToString())
                {
                    // 处理 WiFi展示画面状态订阅 数据
                    var msg = iJsonConvert.DeserializeObject<WSMessage<WSNetworkWifiState>>(Encoding.UTF8.GetString(data.Span));
                    NLogHelper.LogInfo($"收到消息:{msg}");
                    var wsStateModel = msg?.data;
                    // A null message or a null data part falls through to logging the raw payload
                    // text.
                    if (wsStateModel is not null)
                    {
                        NLogHelper.LogInfo("收到消息:"+wsStateModel.Ssid+":"+wsStateModel.State.ToString());
                        // Updates apply only when the reported SSID equals the SSID currently
                        // typed in WiFiAccount. Reports for other networks are logged and dropped.
                        if (wsStateModel.Ssid == this.WiFiAccount)
                        {
                            // When no list has been received yet, or the SSID is not in it, the
                            // state update is silently lost.
                            WifiConfigInfo info = this.CurrentWifiList?.Find(x => x.Name == this.WiFiAccount);
                            if (info is not null)
                            {
                                // Device states map onto the AccessPointState of the list entry
                                // that CheckDeviceConnection polls. Both connect-failed and
                                // disconnect-failed become Failed. CheckDeviceConnection only acts
                                // on such a change once a WifiListChanged event has also arrived
                                // after its check began, because its loop also requires a newer
                                // _lastTime.
                                if (wsStateModel.State == WifiConnectState.WIFI_CONNECT_STATE_SUCCESS)
                                {
                                    info.State = brireria.Core.Device.Control.NetWork.AccessPointState.Connected;
                                    NLogHelper.LogInfo($"WIFI连接成功:{WiFiAccount}");
                                }
                                else if(wsStateModel.State == WifiConnectState.WIFI_CONNECT_STATE_FAILED)
                                {
                                    info.State = brireria.Core.Device.Control.NetWork.AccessPointState.Failed;
                                    NLogHelper.LogInfo($"WIFI连接失败:{WiFiAccount}");
                                }
                                else if (wsStateModel.State == WifiConnectState.WIFI_DISCONNECT_STATE_SUCCESS)
                                {
                                    info.State = brireria.Core.Device.Control.NetWork.AccessPointState.Disconnected;
                                    NLogHelper.LogInfo($"WIFI断开成功:{WiFiAccount}");
                                }
                                else if (wsStateModel.State == WifiConnectState.WIFI_DISCONNECT_STATE_FAILED)
                                {
                                    info.State = brireria.Core.Device.Control.NetWork.AccessPointState.Failed;
                                    NLogHelper.LogInfo($"WIFI断开失败:{WiFiAccount}");
                                }
                                else if (wsStateModel.State == WifiConnectState.WIFI_CONNECT_PWD_ERROR)
                                {
                                    info.State = brireria.Core.Device.Control.NetWork.AccessPointState.PasswordError;
                                    NLogHelper.LogInfo($"WIFI连接失败密码错误:{WiFiAccount}");
                                }
                                else
                                {
                                    NLogHelper.LogInfo("收到消息未知状态:"+wsStateModel.State.ToString());
                                }
                            }
                        }
                        else
                        {
                            NLogHelper.LogInfo("收到消息不匹配:" + wsStateModel.Ssid);
                        }
                    }
                    else
                    {
                        NLogHelper.LogInfo("收到消息解析失败:" + Encoding.UTF8.GetString(data.Span));
                    }
                }
            }, WsHandlerTag);
        }

        #region IDisposable
        private bool disposed = false;

        /// <summary>
        /// Follows the usual dispose pattern: cleanup runs once, and the finalizer is suppressed
        /// afterwards.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Managed cleanup, which unregisters the WebSocket handler and detaches the list event,
        /// runs only when disposing is true. The finalizer path skips it. The disposed flag turns
        /// repeat calls into no-ops.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    //WiFi详情页状态变更
                    if (!string.IsNullOrEmpty(_wifiConnectStateSubscriptionSn))
                    {
                        UnregisterWifiConnectStateChangedTopic(_wifiConnectStateSubscriptionSn);
                        _wifiConnectStateSubscriptionSn = null;
                    }

                    //wifi列表状态改变订阅
                    NetworkControlVM.WifiListChanged -= NetWorkViewModel_SelectedWifiChanged;

                    NetworkControlVM.WifiListChanged -= NetWorkViewModel_SelectedWifiChanged;
                }
                disposed = true;
            }
        }

        ~WiFiConnectVM()
        {
            Dispose(false);
        }
        #endregion

        private List<WifiConfigInfo> _currentWifiList;
        /// <summary>
        /// Replaced as a whole by each WifiListChanged event. It is read by the topic handler and
        /// by the polling loop on other threads.
        /// </summary>
        public List<WifiConfigInfo> CurrentWifiList
        {
            get => _currentWifiList;
            set => SetProperty(ref _currentWifiList, value);
        }

        /// <summary>
        /// Time of the most recent list arrival. CheckDeviceConnection compares it with its own
        /// start time to ignore lists received before the connect attempt.
        /// </summary>
        DateTime _lastTime = DateTime.Now;
        /// <summary>
        /// Upper bound for how long CheckDeviceConnection waits for a final state.
        /// </summary>
        static TimeSpan maxWaitingTime = TimeSpan.FromSeconds(15);

        private void NetWorkViewModel_SelectedWifiChanged(object sender, List<WifiConfigInfo> e)
        {
            // The list and timestamp are stored on a thread-pool task, so the code that raised the
            // event is not blocked. A null list would throw at the Find call inside that task.
            Task.Factory.StartNew(() =>
            {
                CurrentWifiList = e;
                _lastTime = DateTime.Now;
                var wifi = CurrentWifiList.Find(x => x.Name == this.WiFiAccount);
                if (wifi != null)
                {
                    NLogHelper.LogDebug($"操作的WIFI【{wifi.Name}】状态为【{wifi.State.ToString()}】");
                }
            });
        }

        /// <summary>
        /// Entry order matters, because the constructor selects index 1 as the default. Each Member
        /// is a localized display string, and Confirm sends it as the auth type.
        /// </summary>
        public ObservableCollection<MemberValue> GetEncryptionModeList()
        {
            return new ObservableCollection<MemberValue>()
            {
                new MemberValue()
                {
                    Member = ResourceDictionaryManager.GetResource("None"),
                    Mvalue = (int)EncryptionModel.None
                },
                new MemberValue()
                {
                    Member = ResourceDictionaryManager.GetResource("WPA2-PSKMode"),
                    Mvalue = (int)EncryptionModel.WPA2Mode
                },
            };
        }

        /// <summary>
        /// 切换DHCP
        /// </summary>
        public ICommand DHCPOpra { get => new DelegateCommand<object>(OnDHCPOpra, arg => true); }

        Window win = null;
        public void OnDHCPOpra(object obj)
        {
            // obj must be the dialog Window, or the cast throws.
            win = (Window)obj;
            // The height changes by 200 device-independent units on each call: it grows when
            // IsDHCPChecked is false and shrinks otherwise. Repeated calls keep the height
            // consistent only if they alternate with the checkbox state.
            if (IsDHCPChecked == false)
            {
                win.Height += 200;
            }
            else
            {
                win.Height -= 200;
            }
        }

        /// <summary>
        /// 确定按钮
        /// </summary>
        public ICommand Confirm { get => new DelegateCommand<object>(OnConfirm, arg => true); }
        private void OnConfirm(object obj)
        {
            // Checks run in order and stop at the first failure, each reporting through
            // ConfirmPasswordError. The SSID must be 1 to 64 characters long.
            if (string.IsNullOrEmpty(WiFiAccount))
            {
                //SSID不能为空
                ConfirmPasswordError = ResourceDictionaryManager.GetResource("ScreenCtl_WifiConfig_NameisNull");
                return;
            }
            if (WiFiAccount.Length < 1 || WiFiAccount.Length > 64)
            {
                //SSID不能为空
                ConfirmPasswordError = ResourceDictionaryManager.GetResource("ScreenCtl_WifiConfig_NameisNull");
                return;
            }
            bool isOpenAuthType = EncryptionType?.Mvalue == (int)EncryptionModel.None;
            // A password is required only for encrypted modes, and it must be 8 to 64 characters
            // long: "12345678" passes, while "1234567" is rejected.
            if (!isOpenAuthType)
            {
                if (string.IsNullOrEmpty(WiFiPassword))
                {
                    //密码不能为空
                    ConfirmPasswordError = ResourceDictionaryManager.GetResource("ScreenCtl_WifiConfig_PWDisNull");
                    return;
                }
                if (WiFiPassword.Length < 8 || WiFiPassword.Length > 64)
                {
                    //密码不能为空
                    ConfirmPasswordError = ResourceDictionaryManager.GetResource("ScreenCtl_WifiConfig_PWDisNull");
                    return;
                }
            }
            // An open network sends the literal "NONE" with an empty password. Otherwise the
            // display text of the selected mode and the typed password are sent.
            var authType = isOpenAuthType ? "NONE" : EncryptionType.Member;
            var password = isOpenAuthType ? string.Empty : WiFiPassword;

            // Set before the request, so the UI can show it is busy. Each result path below clears
            // it again.
            IsSending = true;
            NetWorkService.Instance.TryConnect(this.WiFiAccount, password, true, authType, result =>
            {
                if (result is not null && result.IsSuccess)
                {
                    NLogHelper.LogDebug("连接wifi成功");
                    ConfirmPasswordError = string.Empty;
                    // The polling can block for up to 15 seconds, so it runs on a separate task
                    // rather than in the callback. The window is closed through the application
                    // dispatcher, because WPF windows must be closed on the UI thread.
                    Task.Factory.StartNew(() =>
                    {
                        if (CheckDeviceConnection())
                        {
                            IsSending = false;
                            Application.Current.Dispatcher.Invoke(() => { if (obj != null) { (obj as Window).Close(); } });
                        }
                        else
                        {
                            IsSending = false;
                        }
                    });
                }
                else
                {
                    IsSending = false;
                    NLogHelper.LogDebug("连接wifi失败");
                    ConfirmPasswordError = ResourceDictionaryManager.GetResource("ScreenCtl_NetConfig_WiFiPSTip");
                    // Code -1004 selects the no-response message. Any other failure, including a
                    // null result, shows the response-error message.
                    if (result?.Code == -1004)
                    {
                        ConfirmPasswordError = ResourceDictionaryManager.GetResource("ScreenCtl_GetNoResponse");
                    }
                    else
                    {
                        ConfirmPasswordError = ResourceDictionaryManager.GetResource("ScreenCtl_GetResponseError");
                    }
                }
            });
        }

        /// <summary>
        /// 校验设备验证结果【WIFI连接】
        /// </summary>
        private bool CheckDeviceConnection()
        {
            // 启动计时器
            Stopwatch stopwatch = Stopwatch.StartNew();
            // Only lists that arrive after this moment count, so a list captured before the
            // connect request cannot end the wait with an old state.
            var checkedTime = DateTime.Now;
            // 循环直到完成或超时
            while (stopwatch.Elapsed < maxWaitingTime)
            {
                // 获取状态
                if (CurrentWifiList != null && CurrentWifiList.Count > 0 && this._lastTime > checkedTime)
                {
                    var wifi = CurrentWifiList.Find(x => x.Name == this.WiFiAccount);
                    if (wifi != null)
                    {
                        if (wifi.State == AccessPointState.Connected)
                        {
                            ConfirmPasswordError = string.Empty;
                            NLogHelper.LogDebug("WIFI连接【Connected】");
                            stopwatch.Stop();
                            return true;
                        }
                        else if (wifi.State == AccessPointState.PasswordError || wifi.State == AccessPointState.Failed)
                        {
                            ConfirmPasswordError = ResourceDictionaryManager.GetResource("ScreenCtl_SetErrorPwd");//验证错误。请检查密码是否正确
                            NLogHelper.LogError("WIFI连接【PasswordError、OtherFailed】");
                            stopwatch.Stop();
                            return false;
                        }
                    }
                }

            }

            // Reached when no final state arrived within maxWaitingTime, so the timeout message is
            // shown.
            ConfirmPasswordError = ResourceDictionaryManager.GetResource("ScreenCtl_SetErrorTimeout");
            NLogHelper.LogDebug("检测设备状态超时:" + maxWaitingTime.ToString());
            stopwatch.Stop();
            return false;
        }

        /// <summary>
        /// 关闭弹窗内容动作
        /// </summary>
        public ICommand Cancel { get => new DelegateCommand<object>(OnCancel, arg => true); }
        private void OnCancel(object obj)
        {
            // obj must be the dialog Window, or the cast throws.
            Window win = (Window)obj;
            // _isNeedNotice is cleared only for the duration of Close, so OnClosed cannot report 0
            // a second time while the window closes. Cancel then reports 0 itself.
            _isNeedNotice = false;
            win.Close();
            _isNeedNotice = true;
            this.OprResult?.Invoke(0);
        }

        public ICommand Skip { get => new DelegateCommand<object>(OnSkip, arg => true); }
        private void OnSkip(object obj)
        {
            Window win = (Window)obj;
            // Same sequence as OnCancel, but it reports 2 so the caller can tell that the user
            // skipped the step.
            _isNeedNotice = false;
            win.Close();
            _isNeedNotice = true;
            this.OprResult?.Invoke(2);
        }


        public ICommand Closed { get => new DelegateCommand<object>(OnClosed, arg => true); }
        /// <summary>
        /// 没有输入内容关闭程序
        /// </summary>
        /// <param name="obj"></param>
        private void OnClosed(object obj)
        {
            // Reports 0 only when the close was not started by Cancel or Skip, which clear the
            // flag while they close the window.
            if (_isNeedNotice)
            {
                Window win = (Window)obj;
                win.Close();
                this.OprResult?.Invoke(0);
            }
        }
    }
}
