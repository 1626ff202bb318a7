/*
 * Drives a device login panel: selecting a device in the tree resets the panel, and the Login
 * command connects with the typed password and maps the connection result onto bound properties.
 * OnLogin passes the result to a callback that either closes the panel and publishes the
 * selection, or fills in the error fields chosen by the result type. A password-failure code is
 * cached on the selected tree item, so the lockout countdown and a later reselection can show it
 * again. A one-second DispatcherTimer counts down a lockout; it is stopped on device switch and
 * replaced on each new start.
 */
using Base.MessageCenter;
using Config;
using Microsoft.Practices.Composite.Presentation.Commands;
using Brireria.Base.Log;
using Brireria.Base.Utils.Helper;
using Brireria.Bll.Device;
using Brireria.Bll.Model.Device;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.View;
using Brireria.UI.Common.ViewModel;
using brireria.Core.Device.Control.Auth;
using brireria.Core.Device.Model.Device;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Brireria.UI.Device.View;

namespace Brireria.UI.Device.ViewModel
{
    public class LoginPageViewModel : UiDeviceSelectedViewModel
    {
        private string _password;
        private string _passwordErrorContext;
        /// <summary>
        /// Backing field of PasswordErrorVisibility, which shows or hides the password error line.
        /// </summary>
        private Visibility _passwordVisibility;

        private string _errorCode;
        private Visibility _errorCodeVisibility;

        private string _deviceName;
        private string _deviceNameTips;
        private bool _isShowLoadingPic;
        private bool _isClick;
        private string _btnName;
        private bool _autoLogin;
        private string _pError;

        /// <summary>
        /// Null whenever no lockout countdown is running; StopExplosionProofTimer and the final
        /// tick both set it back to null.
        /// </summary>
        private DispatcherTimer _explosionProofTimer;

        public TreeDeviceItemModel Device { get; set; }

        /// <summary>
        /// Only device items reset the panel; a group item is logged and otherwise ignored. The
        /// name is read from the base SelectedTreeItemModel rather than from the argument, and the
        /// error code is taken back from the item's cache, though its visibility stays collapsed.
        /// </summary>
        protected override void OnTreeItemSelectChanged(TreeItemModel model)
        {
            var device = model as TreeDeviceItemModel;
            if (device != null)
            {
                this.Device = device;
                DeviceName = SelectedTreeItemModel == null ? "" : SelectedTreeItemModel.Name;
                DeviceNameTips = string.Format(Base.Utils.Helper.ResourceDictionaryManager.GetResource("Text_Device_PleaseInput2"), DeviceName);
                Password = "";
                ErrorCodeVisibility = Visibility.Collapsed;
                PasswordErrorVisibility = Visibility.Collapsed;
                BtnName = Base.Utils.Helper.ResourceDictionaryManager.GetResource("Text_Device_Login");
                ErrorCode = model?.ErrorCode;
                NLogHelper.LogDebug("设备" + (model == null ? "null" : model.Name) + "切换, ErrorCode:" + ErrorCode);

                // 重置防爆定时器
                StopExplosionProofTimer();
            }
            else
            {
                var group = model as TreeGroupItemModel;
                if (group != null)
                {
                    NLogHelper.LogDebug("组" + group.Name + "切换,应该关闭登录界面");
                }
            }
        }

        public LoginPageViewModel() : base(false)
        {
            ErrorCodeVisibility = Visibility.Collapsed;
            PasswordErrorVisibility = Visibility.Collapsed;
            BtnName = Base.Utils.Helper.ResourceDictionaryManager.GetResource("Text_Device_Login");
            // The command can always execute; whether the button is usable is driven separately
            // through IsClick.
            Login = new DelegateCommand<object>(OnLogin, (arg) => { return true; });

            // Re-resolves localized texts when the application language changes.
            CommonAppConfig.AppLanguageChanged += LangChanged;
        }


        public Action CloseAction { get; set; }

        /// <summary>
        /// Only the button caption and the input hint are refreshed; error texts already shown stay
        /// in the old language until set again. Any failure is logged instead of thrown.
        /// </summary>
        private void LangChanged(object sender, LanguageType e)
        {
            try
            {
                BtnName = Base.Utils.Helper.ResourceDictionaryManager.GetResource("Text_Device_Login");
                DeviceNameTips = string.Format(Base.Utils.Helper.ResourceDictionaryManager.GetResource("Text_Device_PleaseInput2"), DeviceName);
            }
            catch (Exception ex)
            {
                NLogHelper.LogError("多语言异常", ex);
            }
        }

        #region 属性
        public string Password
        {
            get { return _password; }
            set
            {
                // A value containing any character outside printable ASCII (space through tilde)
                // is dropped whole and the old password kept, so "abc" is accepted but "abé"
                // leaves the field unchanged.
                if (RegexHelper.IsTryMatch(value, "[^\\u0020-\\u007E]", RegexOptions.None))
                {
                    return;
                }

                SetProperty(ref _password, value, true);
                // IsClick follows the password: an empty or null value disables the login button
                // and any other accepted value enables it.
                if (string.IsNullOrEmpty(value))
                {
                    IsClick = false;
                }
                else
                {
                    IsClick = true;
                }
            }
        }

        public string PasswordErrorContext
        {
            get { return _passwordErrorContext; }
            set
            {
                SetProperty(ref _passwordErrorContext, value, true);
            }
        }

        public Visibility PasswordErrorVisibility
        {
            get { return _passwordVisibility; }
            set { SetProperty(ref _passwordVisibility, value, true); }
        }

        public string ErrorCode
        {
            get { return _errorCode; }
            set { SetProperty(ref _errorCode, value, true); }
        }

        public Visibility ErrorCodeVisibility
        {
            get { return _errorCodeVisibility; }
            set { SetProperty(ref _errorCodeVisibility, value, true); }
        }

        public string DeviceName
        {
            get { return _deviceName; }
            set
            {
                SetProperty(ref _deviceName, value, true);
            }
        }

        public string DeviceNameTips
        {
            get { return _deviceNameTips; }
            set
            {
                SetProperty(ref _deviceNameTips, value, true);
            }
        }

        public bool IsShowLoadingPic
        {
            get { return _isShowLoadingPic; }
            set
            {
                SetProperty(ref _isShowLoadingPic, value, true);
            }
        }

        public bool IsClick
        {
            get { return _isClick; }
            set
            {
                SetProperty(ref _isClick, value, true);
            }
        }

        public string BtnName
        {
            get { return _btnName; }
            set
            {
                SetProperty(ref _btnName, value, true);
            }
        }

        public bool AutoLogin
        {
            get
            {
                return _autoLogin;
            }
            set
            {
                SetProperty(ref _autoLogin, value, true);
            }
        }

        public string PError
        {
            get
            {
                return _pError;
            }
            set
            {
                SetProperty(ref _pError, value, true);
            }
        }

        #endregion

        #region 命令

        /// <summary>
        /// Bound to the login button; created in the constructor and wired to OnLogin.
        /// </summary>
        public ICommand Login { get; set; }
        #endregion

        #region 操作
        /// <summary>
        /// login
        /// </summary>
        /// <param name="obj"></param>
        public void OnLogin(object obj)
        {
            // The panel enters its loading state before anything else: the error flag is cleared,
            // the button is disabled and its caption switches to the loading text.
            NLogHelper.LogDebug("登录开始");
            PError = "";
            IsShowLoadingPic = true;
            IsClick = false;
            BtnName = Base.Utils.Helper.ResourceDictionaryManager.GetResource("Device_Loading");
            if (SelectedTreeItemModel == null)
            {
                return;
            }

            // The device model is captured here so the result callback logs and resizes the device
            // that was selected when login started.
            var deviceModel = SelectedTreeItemModel.DeviceModel;
            DeviceListService deviceListService = DeviceListService.Instance;
            // The first delegate performs the connect with the auto-login flag and password; the
            // second receives its result and updates the panel, switching on the result's concrete
            // type.
            TaskAsyncHelper.RunWithParam((device) =>
            {
                return DeviceListService.Instance.Connect(AutoLogin, Password, deviceModel, false);
            },
            deviceListService,
            (result) =>
            {
                // 更新界面
                if (result is ConnectSuccess)
                {
                    NLogHelper.LogDebug("登录" + deviceModel.AliasName + "成功，更新界面");
                    if (Password == "123456" || Password == "SN2008@+")
                    {
                        ResultBox.Instance.ShowResult(Base.Utils.Helper.ResourceDictionaryManager.GetResource("PleaseChangePWD"), ResultType.Success);
                    }

                    // Success restores the button caption, hides the loading picture and both
                    // error lines before publishing the selection.
                    BtnName = Base.Utils.Helper.ResourceDictionaryManager.GetResource("Text_Device_Login");
                    IsShowLoadingPic = false;
                    PasswordErrorVisibility = Visibility.Collapsed;
                    ErrorCodeVisibility = Visibility.Collapsed;
                    var indicatorViewData = new List<TreeItemModel> { SelectedTreeItemModel };

                    // Publishes the selected item as a one-element list under the
                    // "SelectDeviceTreeItem" message so other views can react to the new
                    // connection.
                    MessageCenter.Instance.Publish(this, new MessageEventArgs("SelectDeviceTreeItem", indicatorViewData));

                    // 关闭设置监视设备配置弹窗
                    if (CloseAction != null)
                    {
                        CloseAction();
                    }

                    // The resize dialog is offered only for devices that report support, and
                    // GetIsNotRemind can still suppress it.
                    if (Device.DeviceModel.IsSupport())
                    {
                        ShowResizeView(deviceModel);
                    }
                    return;
                }
                // Failure path: generic defaults are set first, and the type checks below only
                // replace the message text or start the countdown.
                NLogHelper.LogDebug("登录" + deviceModel.AliasName + "失败，更新界面");
                // 是否允许点击
                IsClick = true;
                // 是否显示loading
                IsShowLoadingPic = false;
                // 登陆按钮文字
                BtnName = Base.Utils.Helper.ResourceDictionaryManager.GetResource("Text_Device_Login");
                // 错误提示文字
                PasswordErrorContext = Base.Utils.Helper.ResourceDictionaryManager.GetResource("Device_LoginConnectError");
                // 是否显示设备登录错误提示
                PasswordErrorVisibility = Visibility.Visible;
                // PError is cleared at the start of each login and set to "Error" on every
                // failure.
                PError = "Error";

                if (result is PasswordFail passwordFail)
                {
                    NLogHelper.LogDebug("登录" + deviceModel.AliasName + "失败，显示密码错误，暂存错误码" + passwordFail.ErrorCode);
                    PasswordErrorContext = Base.Utils.Helper.ResourceDictionaryManager.GetResource("Device_PasswordError");
                    // The error code is formatted into its localized template and also stored on
                    // the tree item, where StartExplosionProofTimer and device reselection read it
                    // back.
                    ErrorCode = string.Format(Base.Utils.Helper.ResourceDictionaryManager.GetResource("Device_PasswordErrorCode"), passwordFail.ErrorCode);
                    // 缓存时候保存错误码
                    SelectedTreeItemModel.ErrorCode = ErrorCode;
                }
                else if (result is ExplosionProofLogin explosionProofLogin)
                {
                    NLogHelper.LogDebug("登录" + deviceModel.AliasName + "失败，防爆登录" + explosionProofLogin.WaitingTime);
                    // A lockout result starts the countdown, which disables the button again and
                    // replaces the generic message.
                    StartExplosionProofTimer(explosionProofLogin.WaitingTime);
                }
                else if (result is Logined)
                {
                    // 账号被其他账号登录
                    NLogHelper.LogDebug("登录失败，其他人登录");
                    PasswordErrorContext = Base.Utils.Helper.ResourceDictionaryManager.GetResource("Device_LoginedTip");
                }
                else if (result is UnSupportRegion)
                {
                    NLogHelper.LogDebug("登录失败，区域不支持");
                    PasswordErrorContext = Base.Utils.Helper.ResourceDictionaryManager.GetResource("RegionalRestrictions_ConnectTip1");
                }
                else if (result is LowVersion)
                {
                    NLogHelper.LogDebug("登录失败，屏精灵版本过低");
                    PasswordErrorContext = Base.Utils.Helper.ResourceDictionaryManager.GetResource("RegionalRestrictions_ConnectTip2");
                }
                else if (result is OtherFail otherFail)
                {
                    NLogHelper.LogDebug("登录失败，其他错误" + otherFail.ErrorCode);
                    PasswordErrorContext = Base.Utils.Helper.ResourceDictionaryManager.GetResource("Device_LoginConnectError");
                }
                else
                {
                    // Any result type not listed above falls back to the generic connect error
                    // text.
                    NLogHelper.LogDebug("登录失败，未知错误" + result);
                    PasswordErrorContext = Base.Utils.Helper.ResourceDictionaryManager.GetResource("Device_LoginConnectError");
                }
            }, 
            false, 
            System.Windows.Threading.DispatcherPriority.Normal);
        }

        /// <summary>
        /// Safe to call with no countdown running; it only logs in that case.
        /// </summary>
        private void StopExplosionProofTimer()
        {
            if (_explosionProofTimer != null)
            {
                NLogHelper.LogDebug(SelectedTreeItemModel?.SN + "防爆登录倒计时【停止】");
                _explosionProofTimer.Stop();
                _explosionProofTimer = null;
            }
            else
            {
                NLogHelper.LogDebug(SelectedTreeItemModel?.SN + "防爆登录倒计时【对象为空，不用停止】");
            }
        }

        /// <summary>
        /// Shows the lockout message with the remaining seconds and disables login until the
        /// countdown ends. The message variant depends on whether the selected item holds a cached
        /// error code, and the code line is shown only when one exists.
        /// </summary>
        private void StartExplosionProofTimer(int waitingTime)
        {
            NLogHelper.LogDebug($"{SelectedTreeItemModel?.SN}防爆登录倒计时【开始】{waitingTime}");
            // The tick handler captures this local, so each started countdown keeps its own
            // remaining time.
            int remainingTime = waitingTime;
            PasswordErrorVisibility = Visibility.Visible;
            ErrorCode = SelectedTreeItemModel.ErrorCode;

            if (string.IsNullOrEmpty(ErrorCode))
            {
                PasswordErrorContext = string.Format(Base.Utils.Helper.ResourceDictionaryManager.GetResource("Device_ManyPasswordErrorNoCode"), remainingTime);
                ErrorCodeVisibility = Visibility.Collapsed;
            }
            else
            {
                PasswordErrorContext = string.Format(Base.Utils.Helper.ResourceDictionaryManager.GetResource("Device_ManyPasswordError"), remainingTime);
                ErrorCodeVisibility = Visibility.Visible;
            }

            IsClick = false;

            // A running timer is stopped before being replaced, so two countdowns never tick at
            // once.
            if (_explosionProofTimer != null)
            {
                _explosionProofTimer.Stop();
            }

            _explosionProofTimer = new DispatcherTimer();
            _explosionProofTimer.Interval = TimeSpan.FromSeconds(1);
            // With waitingTime 3 the ticks show 2, then 1, and the third tick reaches 0, clears
            // the messages, re-enables login and discards the timer. A waitingTime of 0 or less
            // reaches the end on the first tick, one second after starting.
            _explosionProofTimer.Tick += (sender, args) =>
            {
                remainingTime--;
                NLogHelper.LogDebug($"{SelectedTreeItemModel?.SN}防爆登录倒计时【{remainingTime}】");
                if (remainingTime <= 0)
                {
                    NLogHelper.LogDebug($"{SelectedTreeItemModel?.SN}防爆登录倒计时【{remainingTime}】,小于0停止计数器，隐藏错误提示");
                    PasswordErrorContext = "";
                    PasswordErrorVisibility = Visibility.Collapsed;
                    ErrorCodeVisibility = Visibility.Collapsed;
                    IsClick = true;
                    if (_explosionProofTimer != null)
                    {
                        _explosionProofTimer.IsEnabled = false;
                        _explosionProofTimer?.Stop();
                        _explosionProofTimer = null;
                    }
                }
                else
                {
                    NLogHelper.LogDebug($"{SelectedTreeItemModel?.SN}防爆登录倒计时{remainingTime}...");
                    // The message variant is chosen again on each tick from the current ErrorCode.
                    if (string.IsNullOrEmpty(ErrorCode))
                    {
                        PasswordErrorContext = string.Format(Base.Utils.Helper.ResourceDictionaryManager.GetResource("Device_ManyPasswordErrorNoCode"), remainingTime);
                    }
                    else
                    {
                        PasswordErrorContext = string.Format(Base.Utils.Helper.ResourceDictionaryManager.GetResource("Device_ManyPasswordError"), remainingTime);
                    }
                }
            };
            _explosionProofTimer.Start();
        }

        /// <summary>
        /// ShowDialog is modal, so the caller's success callback finishes only after the resize
        /// window is closed.
        /// </summary>
        private void ShowResizeView(DeviceModel deviceModel)
        {
            if (GetIsNotRemind(deviceModel))
            {
                return;
            }

            var reSizeView = new DeviceReSizeView(deviceModel);
            reSizeView.ShowDialog();
        }

        /// <summary>
        /// Returns true when the resize prompt should be skipped: the device has no LED output, is
        /// configured as a long screen, already has a display size differing from its real size, or
        /// its serial is in the stored do-not-remind value.
        /// </summary>
        private bool GetIsNotRemind(DeviceModel deviceModel)
        {
            // 不支持led输出接口
            if (deviceModel.SFConfig?.ConfigInfo?.Monitoring.NoLedOut == true)
            {
                NLogHelper.LogDebug("无led接口，不支持设置分辨率");
                return true;
            }

            // 项目上看到的长屏设备不支持缩小分辨率
            if (deviceModel.SFConfig?.ConfigInfo?.ScreenConfig?.LongScreen == true)
            {
                NLogHelper.LogDebug("[ScreenResolution] GetIsNotRemind device is support long screen");
                return true;
            }

            // 正常屏设备，但是已经设置过分辨率，
            // 使用真实宽高和显示宽高进行判定
            if (deviceModel.Width != deviceModel.DisplayWidth || deviceModel.Height != deviceModel.DisplayHeight)
            {
                NLogHelper.LogDebug("[ScreenResolution] GetIsNotRemind device is already reset size");
                return true;
            }


            // A device with no serial is looked up under the text "null".
            var isNotRemind = SharePreference.GetInstance("EvtavoSharePreference.json")
                    .GetValue("IsNotRemindDeviceResize")
                    .Contains(deviceModel?.Sn ?? "null");

            NLogHelper.LogDebug($"[ScreenResolution] GetIsNotRemind isNotRemind {isNotRemind}");
            return isNotRemind;
        }


        #endregion

        #region 复制命令
        /// <summary>
        /// Each read of this property builds a new command instance that always allows execution.
        /// </summary>
        public ICommand CopyCommmad
        {
            get
            {
                return new DelegateCommand<object>(OnCopyCommmad, (arg) => { return true; });
            }
        }

        /// <summary>
        /// Copies the shown error code to the clipboard, doing nothing when the code is null, empty
        /// or whitespace; the clipboard result is only logged.
        /// </summary>
        private void OnCopyCommmad(object obj)
        {
            if (string.IsNullOrWhiteSpace(ErrorCode))
            {
                return;
            }

            var isCopied = ClipboardHelper.SetTextToClipboard(ErrorCode);
            NLogHelper.LogInfo($"{SelectedTreeItemModel?.SN}复制错误码  {isCopied}");
        }

        #endregion
    }
}
