/*
 * Drives a Wi-Fi login dialog: it validates the password and network name, asks NetWorkService to
 * connect, then waits on a background task until the target network's entry reports a result. Two
 * sources update that entry: WifiListChanged handlers replace CurrentWifiList with each polled
 * list, and the wifi_connect_state_changed WebSocket handler rewrites the matching entry's State
 * from pushed events. Both stamp _lastTime, and CheckDeviceConnection compares it with its own
 * start so only news after the connect request counts. StartConnAction and EndConnAction bracket
 * the wait, IsSending tracks it, and Dispose detaches the list handlers and the last registered
 * topic handler.
 */
using Microsoft.Practices.Composite.Presentation.Commands;
using Brireria.Base.Log;
using Brireria.Base.Network.WebSocket;
using Brireria.Base.Uitls.Models;
using Brireria.Base.Utils.Helper;
using Brireria.Bll.Device;
using brireria.Core.Device.Control.NetWork;
using brireria.Core.Device.Model.Protocol;
using Brireria.Core.Device.WebSocketChannel;
using Brireria.Core.Device.WebSocketChannel.Model;
using Brireria.Core.Device.WebSocketChannel.Model.Network;
using Brireria.UI.MonitorControl.View;
using Brireria.UI.MonitorControl.ViewModel.ControlChildVM;
using System.Diagnostics;
using System.Text;
using System.Windows;
using System.Windows.Input;
using Timer = System.Timers.Timer;

namespace Brireria.UI.MonitorControl.ViewModel.UserControlViewMode
{
    public class WifiLoginViewModel : ViewModelBase
    {
        /// <summary>
        /// Identifies this class's handler when registering and unregistering the Wi-Fi state
        /// topic.
        /// </summary>
        private const string WsHandlerTag = nameof(WifiLoginViewModel);
        public List<WifiConfigInfo> CurrentWifiList { get => _currentWifiList; set => SetProperty(ref (_currentWifiList), value, true); }
        /// <summary>
        /// Sn from the latest RegisterWifiConnectStateSubscription call; Dispose unregisters this
        /// one and clears it.
        /// </summary>
        private string _wifiConnectStateSubscriptionSn;
        private string _wifiAccountName;
        private string _wifiAccountNameFormat;
        private string _wifiPassword;
        private string _confirmPasswordError;
        private bool _isSending;

        public string WifiAccountName
        {
            get
            {
                return _wifiAccountName;
            }
            set
            {
                // The format text is rebuilt only when the name actually changes, by filling the
                // ScreenCtl_WIFIInputFormat resource with the new name.
                if (SetProperty(ref (_wifiAccountName), value, true))
                {
                    WifiAccountNameFormat = string.Format(ResourceDictionaryManager.GetResource("ScreenCtl_WIFIInputFormat"), _wifiAccountName);
                }
            }
        }
        public string WifiAccountNameFormat
        {
            get
            {
                return _wifiAccountNameFormat;
            }
            private set
            {
                SetProperty(ref (_wifiAccountNameFormat), value, true);
            }
        }

        public string WifiPassword
        {
            get
            {
                return _wifiPassword;
            }
            set
            {
                // A value with any character outside printable ASCII (space through tilde) is
                // dropped and the previous password stays; a password with an accented letter, for
                // example, is never stored.
                if (RegexHelper.IsTryMatch(value, @"[^\u0020-\u007E]"))
                {
                    return;
                }
                SetProperty(ref (_wifiPassword), value, true);
            }
        }
        public string ConfirmPasswordError
        {
            get
            {
                return _confirmPasswordError;
            }
            set
            {
                SetProperty(ref (_confirmPasswordError), value, true);
            }
        }

        public bool IsSending
        {
            get
            {
                return _isSending;
            }
            set
            {
                if (SetProperty(ref (_isSending), value, true))
                {
                    NLogHelper.LogDebug("IsSending:" + value.ToString());
                }
            }
        }

        /// <summary>
        /// Optional hooks: StartConnAction runs once the connect request succeeds, and
        /// EndConnAction runs on the UI thread after the wait ends, whatever its result.
        /// </summary>
        public Action StartConnAction { get; set; }
        public Action EndConnAction { get; set; }
        public WifiLoginViewModel()
        {
            // Removing before adding keeps this handler from being attached twice to the same
            // event; Dispose detaches both.
            ControlChildVM.NetworkControlVM.WifiListChanged -= NetWorkViewModel_SelectedWifiChanged;
            ControlChildVM.NetworkControlVM.WifiListChanged += NetWorkViewModel_SelectedWifiChanged;
            NetworkControlVM.WifiListChanged -= NetWorkViewModel_SelectedWifiChanged;
            NetworkControlVM.WifiListChanged += NetWorkViewModel_SelectedWifiChanged;
        }

        private void UnregisterWifiConnectStateChangedTopic(string sn)
        {
            if (string.IsNullOrEmpty(sn))
                return;
            WebSocketManager.Instance.UnregisterTopicHandler(sn, MessageTopic.wifi_connect_state_changed, WsHandlerTag);
        }
        /// <summary>
        /// Does nothing for an empty Sn. Otherwise it records the Sn for Dispose, replacing any
        /// earlier one, and registers a handler that receives the topic, an Sn and the raw payload.
        /// </summary>
        public void RegisterWifiConnectStateSubscription(string deviceSn)
        {
            if (string.IsNullOrEmpty(deviceSn))
                return;            
            _wifiConnectStateSubscriptionSn = deviceSn;
            WebSocketManager.Instance.RegisterTopicHandler(deviceSn, MessageTopic.wifi_connect_state_changed, true, (string topic, string utSn, ReadOnlyMemory<byte> data) =>
            {
                // Callbacks for any other topic are ignored.
                if(topic == MessageTopic.wifi_connect_state_changed.ToString())
                {
                    // The payload is UTF-8 JSON with the state inside a WSMessage wrapper; a null
                    // message or null data leads to the parse-failure log below.
                    var message = iJsonConvert.DeserializeObject<WSMessage<WSNetworkWifiState>>(Encoding.UTF8.GetString(data.Span));
                    NLogHelper.LogInfo($"WebSocket-WIFI收到消息:{message}");
                    WSNetworkWifiState wifiInfo = message?.data;
                    if (wifiInfo != null)
                    {
                        NLogHelper.LogInfo("WebSocket-WIFI收到消息:" + wifiInfo.Ssid);
                        // Only events for the network named in WifiAccountName are applied; the
                        // entry is found by Name in the current list and changed in place, so
                        // nothing happens if the list is null or lacks it.
                        if (wifiInfo.Ssid == WifiAccountName)
                        {
                            WifiConfigInfo wifiConfigInfo = CurrentWifiList?.Find(x => x.Name == WifiAccountName);
                            if (wifiConfigInfo != null)
                            {
                                // Maps the pushed state onto the entry's State. Every outcome
                                // except a successful disconnect or an unknown state also stamps
                                // _lastTime, which lets a waiting CheckDeviceConnection act on it;
                                // Configured from a successful disconnect neither ends nor fails
                                // the wait.
                                if (wifiInfo.State == WifiConnectState.WIFI_CONNECT_STATE_SUCCESS)
                                {
                                    wifiConfigInfo.State = AccessPointState.Connected;
                                    NLogHelper.LogInfo("WebSocket-WIFI连接成功:" + WifiAccountName);
                                    _lastTime = DateTime.Now;
                                }
                                else if (wifiInfo.State == WifiConnectState.WIFI_CONNECT_STATE_FAILED)
                                {
                                    wifiConfigInfo.State = AccessPointState.Failed;
                                    NLogHelper.LogInfo("WebSocket-WIFI连接失败:" + WifiAccountName);
                                    _lastTime = DateTime.Now;
                                }
                                else if (wifiInfo.State == WifiConnectState.WIFI_DISCONNECT_STATE_SUCCESS)
                                {
                                    wifiConfigInfo.State = AccessPointState.Configured;
                                    NLogHelper.LogInfo("WebSocket-WIFI断开成功:" + WifiAccountName);
                                }
                                else if (wifiInfo.State == WifiConnectState.WIFI_DISCONNECT_STATE_FAILED)
                                {
                                    wifiConfigInfo.State = AccessPointState.Failed;
                                    NLogHelper.LogInfo("WebSocket-WIFI断开失败:" + WifiAccountName);
                                    _lastTime = DateTime.Now;
                                }
                                else if (wifiInfo.State == WifiConnectState.WIFI_CONNECT_PWD_ERROR)
                                {
                                    wifiConfigInfo.State = AccessPointState.PasswordError;
                                    NLogHelper.LogInfo("WebSocket-WIFI连接失败密码错误:" + WifiAccountName);
                                    _lastTime = DateTime.Now;
                                }
                                else
                                {
                                    NLogHelper.LogInfo("WebSocket-WIFI收到消息未知状态");
                                }
                            }
                        }
                        else
                        {
                            NLogHelper.LogInfo("WebSocket-WIFI收到消息不匹配:" + wifiInfo.Ssid);
                        }
                    }
                    else
                    {
                        NLogHelper.LogInfo("WebSocket-WIFI收到消息解析失败:" + Encoding.UTF8.GetString(data.Span));
                    }
                }
            }, WsHandlerTag);
        }

        #region
        /// <summary>
        /// Time of the last polled list update or pushed outcome. CheckDeviceConnection only
        /// trusts a list that changed after its wait began.
        /// </summary>
        DateTime _lastTime = DateTime.Now;
        #endregion
        #region Dispose
        private bool disposed = false;
        private List<WifiConfigInfo> _currentWifiList;

        /// <summary>
        /// Releases the subscriptions and suppresses the finalizer, since nothing is left for it to
        /// do.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposed flag turns later calls into no-ops. Only an explicit Dispose (disposing
        /// true) detaches the topic handler and both WifiListChanged subscriptions; the finalizer
        /// path just sets the flag.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    if (!string.IsNullOrEmpty(_wifiConnectStateSubscriptionSn))
                    {
                        UnregisterWifiConnectStateChangedTopic(_wifiConnectStateSubscriptionSn);
                        _wifiConnectStateSubscriptionSn = null;
                    }
                    ControlChildVM.NetworkControlVM.WifiListChanged -= NetWorkViewModel_SelectedWifiChanged;
                    NetworkControlVM.WifiListChanged -= NetWorkViewModel_SelectedWifiChanged;
                }
                disposed = true;
            }
        }

        ~WifiLoginViewModel()
        {
            Dispose(false);
        }
        #endregion

        /// <summary>
        /// Runs on a background task, so the raiser returns without waiting. The task replaces
        /// CurrentWifiList with the polled list, stamps _lastTime so a pending wait treats the list
        /// as fresh, and logs the target network's state if the list contains it.
        /// </summary>
        private void NetWorkViewModel_SelectedWifiChanged(object sender, List<WifiConfigInfo> e)
        {
            Task.Factory.StartNew(() =>
            {
                CurrentWifiList = e;
                _lastTime = DateTime.Now;
                WifiConfigInfo wifiConfigInfo = CurrentWifiList.Find(x => x.Name == WifiAccountName);
                if (wifiConfigInfo != null)
                {
                    NLogHelper.LogDebug($"连接WIFI【{wifiConfigInfo.Name}】轮训到状态为【{wifiConfigInfo.State.ToString()}】");
                }
            });
        }

        /// <summary>
        /// A new command on each get, always executable; its parameter is the dialog Window that is
        /// closed on success.
        /// </summary>
        public ICommand WifiLoginConfirm
        {
            get { return new DelegateCommand<object>(OnWifiLoginConfirm, (arg) => true); }
        }
        /// <summary>
        /// Checks run in order and stop at the first failure: empty password, length outside 8 to
        /// 64, then empty network name. A 7- or 65-character password gets the same message as an
        /// empty one; 8 and 64 pass.
        /// </summary>
        private void OnWifiLoginConfirm(object obj)
        {
            if (string.IsNullOrEmpty(this.WifiPassword))
            {
                ConfirmPasswordError = ResourceDictionaryManager.GetResource("ScreenCtl_WifiConfig_PWDisNull");
                return;
            }
            if (this.WifiPassword.Length < 8 || this.WifiPassword.Length > 64)
            {
                ConfirmPasswordError = ResourceDictionaryManager.GetResource("ScreenCtl_WifiConfig_PWDisNull");
                return;
            }
            if (string.IsNullOrEmpty(this.WifiAccountName))
            {
                ConfirmPasswordError = ResourceDictionaryManager.GetResource("ScreenCtl_WifiConfig_NameisNull");
                return;
            }
            NLogHelper.LogDebug($"连接WIFI【{WifiAccountName}】开始");
            // IsSending stays true across the request and the whole wait.
            IsSending = true;
            NetWorkService.Instance.TryConnect(WifiAccountName, WifiPassword, false, "", (result) =>
            {
                // A null result is handled the same as a failed one.
                if (result != null && result.IsSuccess)
                {
                    NLogHelper.LogDebug($"连接WIFI【{WifiAccountName}】接口返回成功");
                    ConfirmPasswordError = string.Empty;
                    StartConnAction?.Invoke();
                    // The wait runs on its own task because CheckDeviceConnection spins for up to
                    // 15 s.
                    Task.Factory.StartNew(() =>
                    {                        
                        try
                        {
                            // On Connected, the dialog passed as the command parameter is closed
                            // on the UI thread; on PasswordError, Failed or timeout it stays open,
                            // and ConfirmPasswordError already holds the reason.
                            if (CheckDeviceConnection())
                            {
                                IsSending = false;
                                Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    if (obj != null)
                                    {
                                        (obj as Window).Close();
                                    }
                                }));
                            }
                            else
                            {
                                IsSending = false;
                            }
                        }
                        finally {
                            // Runs after every outcome of the wait, including an exception, and
                            // always on the UI thread.
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                EndConnAction?.Invoke();
                            }));
                        }
                    });
                }
                else
                {
                    // Shows the generic error-code message and logs the code, which is null when
                    // the result itself is null.
                    ConfirmPasswordError = ResourceDictionaryManager.GetResource("ScreenCtl_SetReturnErrorCode");
                    NLogHelper.LogDebug($"连接WIFI【{WifiAccountName}】接口返回【失败】:{result?.Code}");
                    IsSending = false;
                }
            });
        }
        /// <summary>
        /// Upper bound for CheckDeviceConnection, shared by all instances.
        /// </summary>
        private static TimeSpan maxWaitingTime = TimeSpan.FromSeconds(15);
        /// <summary>
        /// Busy-waits with no delay until a list newer than the start of the call shows the target
        /// network as Connected (true), or as PasswordError or Failed (false). Any other state
        /// keeps waiting. After 15 s it sets the timeout message and returns false.
        /// </summary>
        private bool CheckDeviceConnection()
        {

            Stopwatch stopwatch = Stopwatch.StartNew();
            // Start of this wait; only a _lastTime later than this counts, so a Connected state
            // left from an earlier attempt cannot end the wait early. If the last list arrived 2 s
            // before the call, for example, nothing is read until a new list or push stamps
            // _lastTime.
            DateTime LastTime = DateTime.Now;
            while (stopwatch.Elapsed < maxWaitingTime)
            {
                if (CurrentWifiList != null && CurrentWifiList.Count > 0 && _lastTime > LastTime)
                {
                    // If a fresh list lacks the target, the loop keeps spinning until a later list
                    // contains it or time runs out.
                    WifiConfigInfo wifiConfigInfo = CurrentWifiList.Find(x => x.Name == WifiAccountName);
                    if (wifiConfigInfo != null)
                    {
                        if (wifiConfigInfo.State == AccessPointState.Connected)
                        {
                            ConfirmPasswordError = string.Empty;
                            NLogHelper.LogDebug($"连接WIFI【{WifiAccountName}】【Connected】");
                            stopwatch.Stop();
                            return true;

                        }
                        else if (wifiConfigInfo.State == AccessPointState.PasswordError || wifiConfigInfo.State == AccessPointState.Failed)
                        {
                            // PasswordError and Failed share the same wrong-password message.
                            ConfirmPasswordError = ResourceDictionaryManager.GetResource("ScreenCtl_SetErrorPwd");
                            NLogHelper.LogError($"连接WIFI【{WifiAccountName}】【{wifiConfigInfo.State.ToString()}】");
                            stopwatch.Stop();
                            return false;

                        }
                    }
                }
            }
            // Reached only when 15 s pass without a deciding state.
            ConfirmPasswordError = ResourceDictionaryManager.GetResource("ScreenCtl_SetErrorTimeout");
            NLogHelper.LogDebug($"连接WIFI【{WifiAccountName}】超时:【{maxWaitingTime}】");
            stopwatch.Stop();
            return false;
        }

        /// <summary>
        /// Sets the network name asynchronously on the UI thread; a null entry sets it to null, and
        /// the setter then rebuilds WifiAccountNameFormat.
        /// </summary>
        public void UpdateScreenInfo(WifiConfigInfo wifiConfigInfo)
        {
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                WifiAccountName = wifiConfigInfo?.Name;            
            });
        }
    }
}
