/*
 * Drives a settings page that binds the selected device to two cloud services: a Calrano server
 * bind (server node, account, password, player name) and a Care bind (node, user, password, player
 * name). When a device is selected, it subscribes to that device's WebSocket bind-result topics
 * and calls Init. Init resets the form, loads the Calrano node list from a local cache and a
 * remote host file, and reads back both bindings on background tasks whose results land on the UI
 * thread. Apply sends each bind when the form differs from the read-back snapshot, or when a
 * previous failure unrelated to the credentials allows a retry. Progress arrives through service
 * callbacks and WebSocket stage messages, filtered so older stages cannot overwrite newer ones. A
 * Care bind on a BindV2 device ends with a stage-10 message or a 60-second timer that shows the
 * configuration as saved; subscriptions and the timer are released on device switch and unload.
 */
namespace Brireria.UI.MonitorControl.ViewModel.ControlChildVM
{
    using Brireria.Base.FrameRouter.Service;
    using Brireria.Base.Log;
    using Brireria.Bll;
    using Brireria.Bll.Device;
    using Brireria.Bll.Model.Control.ServerBind;
    using Brireria.Bll.Model.Device;
    using Brireria.Core.Device.Control.ServerConfig;
    using Brireria.Core.Device.Control.ServerConfig.Model;
    using Brireria.Core.Device.Control.TimeManager.Model;
    using brireria.Core.Device.DAL.DBModel;
    using Brireria.Core.Device.DAL.DbAccess;
    using brireria.Core.Device.Model.Protocol;
    using brireria.Core.Device.Protocol;
    using Brireria.Core.Device.WebSocketChannel;
    using Brireria.Core.Device.WebSocketChannel.Model.Network;
    using Brireria.Core.Program;
    using Brireria.UI.Common.Component;
    using Brireria.UI.Common.Component.Controls;
    using Brireria.UI.Common.Enum;
    using Brireria.UI.Common.View;
    using Brireria.UI.Common.ViewModel;
    using Brireria.UI.MonitorControl.View;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Net.WebSockets;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using System.Windows.Threading;
    using Application = System.Windows.Application;
    using Config;
    using Microsoft.Practices.Composite;
    using Microsoft.Practices.Composite.Presentation.Commands;
    using Brireria.Base.Network.WebSocket;
    using Brireria.Base.Utils.Helper;
    using brireria.Core.Device.Model.Device;
    using Brireria.Core.Device.Model.Device;
    using Brireria.Core.TaskCenter;
    using Brireria.UI.MonitorControl.Helper;
    using Brireria.UI.MonitorControl.View.CloudServer;
    using Brireria.UI.MonitorControl.ViewModel.Home;
    using ResourceDictionaryManager = Brireria.Base.Utils.Helper.ResourceDictionaryManager;

    /// <summary>
    /// 云服务器控制视图模型
    /// 
    /// 功能说明：
    /// 1. 管理Novastar/Vnnox云服务器和屏老板(Care)两种云服务的绑定配置
    /// 2. 支持多服务器节点切换、自定义服务器添加和删除
    /// 3. 实时显示设备绑定状态和错误提示
    /// 4. 通过WebSocket订阅绑定状态变化消息（bind_calrano_status_result、bind_care_status_result）
    /// 
    /// 超时处理：
    /// - Care 绑定下发后 60 秒内未收到最终绑定结果（stage=10），视为配置已保存
    /// </summary>
    public class CloudServerControlVM : AbsSettingControlViewModel
    {
        #region 常量定义

        /// <summary>
        /// User name that SetCareBindStatus treats as "not configured": a read-back carrying this
        /// exact name is shown with an empty user, BindState "0" and offline.
        /// </summary>
        private const string defaultName = "novastar_led";
        /// <summary>
        /// Registration page targets for OnGotoRegistCommon: registUrl is used when the app
        /// language is ZH, and registUrlOther for every other language.
        /// </summary>
        private const string registUrlOther = "https://www.screen-helper.example/?l=en";
        private const string registUrl = "https://www.screen-helper.example/";
        /// <summary>
        /// Help page targets opened by OnOpenNotMineAccountDialog when its parameter is not the
        /// boxed value true; ZH picks helpUrlZH, every other language helpUrlOther.
        /// </summary>
        private const string helpUrlZH = "https://calrano-help.calrano.com/standard-cn/doc/CALRANO/CN/CALRANO_03_02.html";
        private const string helpUrlOther = "https://calrano-help.calrano.com/standard-en/doc/CALRANO/EN/CALRANO_03_02.html";
        /// <summary>
        /// Care registration targets for OnGotoCareRegistCommon, chosen by the same ZH-versus-other
        /// language test as the Calrano pair.
        /// </summary>
        private const string careRegistUrlZH = "https://pingboss.com/#/home";
        private const string careRegistUrlOther = "https://www.calrano.com/?l=en";
        /// <summary>
        /// Care help targets for OnOpenCareNotMineAccountDialog, again split only on whether the
        /// current language is ZH.
        /// </summary>
        private const string careHelpUrlZH = "https://help.pingboss.com/";
        private const string careHelpUrlOther = "https://care-help.calrano.com/?from=us&ref=web_calrano_cn";
        /// <summary>
        /// Shown in CareUserPassword when the device reports a configured Care user but returns no
        /// password, so the field does not look empty for a bound account.
        /// </summary>
        private const string SECRET_MASK_PLACEHOLDER = "********";

        #endregion

        #region Care超时监控

        /// <summary>
        /// Care绑定超时定时器
        /// 绑定请求下发时，如果设备支持 BindV2，启动60秒超时
        /// </summary>
        private DispatcherTimer? _careBindTimeoutTimer;
        /// <summary>Care绑定超时时间（秒）：60秒</summary>
        private const int CareBindTimeoutSeconds = 60;

        #endregion

        #region 成员变量

        /// <summary>当前设备模型</summary>
        private DeviceModel? _deviceMode;
        /// <summary>绑定的服务器节点URL</summary>
        private string? _bindedNode;
        /// <summary>Care绑定是否有错误</summary>
        private bool _currentError;
        /// <summary>是否正在检测Care绑定状态</summary>
        private bool _isCheckCare;
        /// <summary>Care配置是否已发生变化</summary>
        private bool _isCareChanged;
        /// <summary>上次初始化读取的Vnnox配置（用于判断是否变化）</summary>
        private CalranoConfigModel? _lastCalranoConfig;
        /// <summary>Calrano：上次失败原因是否与账号/密码类属性相关（=true 时不兜底下发）</summary>
        private bool _calranoBindFailureIsPasswordError;
        /// <summary>Calrano：上次失败原因是否与账号密码无关（=true 时允许兜底下发）</summary>
        private bool _calranoLastNonPasswordBindFailure;
        /// <summary>上次初始化读取的Care配置（用于判断是否变化）</summary>
        private CareConfigInfo? _lastCareConfig;
        /// <summary>服务器是否已更改</summary>
        private bool _isServerChanged;
        /// <summary>是否已订阅Vnnox绑定结果主题</summary>
        private bool _isSubscribed;
        /// <summary>Vnnox绑定结果主题订阅时的设备SN</summary>
        private string? _calranoBindSubscriptionSn;
        /// <summary>
        /// Backing field for IsReading; true from Init until the Calrano read-back has been
        /// applied, and setting the property to false fires AfterInitAction.
        /// </summary>
        private bool _isReading;
        /// <summary>是否按阶段进度过滤Vnnox绑定消息</summary>
        private bool _isCheckBindStep;
        /// <summary>Vnnox绑定当前阶段</summary>
        private ServerBindingState _currentStage;
        /// <summary>设备是否支持 BindV2</summary>
        private bool _isSupportBindv2;
        /// <summary>
        /// Backing field for IsCareLoading; Init raises it and the Care read-back callback lowers
        /// it after the Care server list and bind state are in place.
        /// </summary>
        private bool _isCareLoading;
        private string? _serverText;
        private ComboBoxMenuItem? _selectedServer;
        private ComboBoxMenuItem? _selectedBoosServer;
        private string? _bindStatus;
        private string? _bindStatusKey;
        private string? _careBindStatus;
        private string? _careBindStatusKey;
        private bool _showCalranoStatusTip;
        private bool _showCareStatusTip;
        private bool _isVersionNeedUpdateTip;
        private bool _isCalranoGridEnabled;
        private string? _btName;
        private bool _isShowLoadingPic;
        private bool _isShowCloudServerBindSavedTips;
        /// <summary>
        /// Working Calrano config bound to the form; Init replaces it before the server list is
        /// built, because the SelectedServer setter writes into it.
        /// </summary>
        private CalranoConfigModel? _serverConfigInfo;
        private bool _userNameError;
        private bool _passwordError;
        private bool _playerNameError;
        private string? _userName;
        private string? _careUserName;
        private bool _careUserNameError;
        private string? _careUserPassword;
        private bool _carePasswordError;
        private string? _carePlayerName;
        private bool _carePlayerNameError;
        private string? _userPassword;
        /// <summary>
        /// Backing field for CanBind, computed only by CheckCanBind and forced to false by Init,
        /// SetBindStatus and SetBindStatusSuccess.
        /// </summary>
        private bool _canBind;
        private string? _playerName;
        /// <summary>Vnnox绑定状态资源key</summary>
        private string _bindingStatus = string.Empty;
        /// <summary>Care绑定流程标识（用于日志）</summary>
        private string _careBindFlowId = "none";
        /// <summary>
        /// Care support and Care area enablement start as true and are later set from the device's
        /// SFConfig and from whether it supports BindV2.
        /// </summary>
        private bool _isSupportCare = true;
        private bool _isCareEnabled = true;
        /// <summary>
        /// Starts editable; SetCareUiState and SetCareBindStatus turn it off while a Care bind is
        /// being checked or is already bound.
        /// </summary>
        private bool _isCareFieldsEditable = true;
        /// <summary>
        /// Calrano node list for the current language, taken from the cached or downloaded host
        /// file before custom database entries are merged in.
        /// </summary>
        private List<ServerAddress> _cloudServerList = new List<ServerAddress>();
        /// <summary>
        /// Merged list behind ServerComboBoxList: preset cloud nodes first, then the user-defined
        /// Service entries from the database.
        /// </summary>
        private List<ServerAddress> _ntpServerList = new List<ServerAddress>();
        /// <summary>
        /// Calrano node items shown in the combo box; UpdateServerList rebuilds this as a new
        /// collection each time rather than editing it in place.
        /// </summary>
        private ObservableCollection<ComboBoxMenuItem> _serverComboBoxList = new ObservableCollection<ComboBoxMenuItem>();
        /// <summary>
        /// Care node items; InitBoosServer clears and refills this same collection, and
        /// SetCareBindStatus may append the device's own node when it is not listed.
        /// </summary>
        private ObservableCollection<ComboBoxMenuItem> _boosServerComboBoxList = new ObservableCollection<ComboBoxMenuItem>();
        private string _calranoStatusTipMessage = string.Empty;
        private string _careStatusTipMessage = string.Empty;
        /// <summary>Care状态提示资源key</summary>
        private string _careStatusTipKey = string.Empty;
        /// <summary>
        /// Validation rule sets bound to the input fields; Init rebuilds all four with localized
        /// tip texts every time a device is selected or read back.
        /// </summary>
        private ObservableCollection<CheckResultData> _carePlayerNameCheckInfo = new ObservableCollection<CheckResultData>();
        private ObservableCollection<CheckResultData> _playerNameCheckInfo = new ObservableCollection<CheckResultData>();
        private ObservableCollection<CheckResultData> _userNameCheckInfo = new ObservableCollection<CheckResultData>();
        private ObservableCollection<CheckResultData> _passwordCheckInfo = new ObservableCollection<CheckResultData>();

        #endregion

        #region 构造函数

        /// <summary>
        /// 构造函数
        /// </summary>
        public CloudServerControlVM()
        {
            // Status texts are kept as resource keys so LanguageChanged can re-resolve them when
            // the UI language switches.
            RegisterLanguageChangedHandler(LanguageChanged);
        }

        /// <summary>
        /// Re-resolves every key-backed status text in the new language, then rebuilds the Calrano
        /// node list, because the cached host file holds a separate list per language.
        /// </summary>
        private void LanguageChanged(object sender, Config.LanguageType e)
        {
            BindStatusKey = _bindingStatus;
            BindStatus = ResourceDictionaryManager.GetResource(_bindingStatus);
            // Care keys are resolved only when set, so an empty key does not replace the current
            // text with a lookup of an empty name.
            if (!string.IsNullOrWhiteSpace(CareBindStatusKey))
            {
                CareBindStatus = ResourceDictionaryManager.GetResource(CareBindStatusKey);
            }
            if (!string.IsNullOrWhiteSpace(_careStatusTipKey))
            {
                CareStatusTipMessage = ResourceDictionaryManager.GetResource(_careStatusTipKey);
            }
            // RefreshServerListDisplay re-runs UpdateSelectServer, which reassigns SelectedServer
            // and so resets PlayerName to the device alias.
            RefreshServerListDisplay();
        }

        #endregion

        #region 公共属性

        /// <summary>初始化后回调（用于页面跳转等操作）</summary>
        public Action AfterInitAction { get; set; } = null!;

        #endregion

        #region 树形项选择处理

        /// <summary>
        /// 当侧边栏选中设备发生变化时的处理
        /// 
        /// 步骤：
        /// 1. 调用父类的 OnTreeItemModelChanged 处理设备选择逻辑
        /// 2. 检查新设备是否支持云服务功能
        /// 3. 初始化云服务器绑定界面
        /// </summary>
        /// <param name="model">新选中的设备模型</param>
        public override void OnTreeItemModelChanged(TreeItemModel model)
        {
            // The old SN has to be captured before the base call and before _deviceMode is
            // replaced, because unsubscribing is keyed by the SN the topics were registered with.
            var previousSn = _deviceMode?.Sn;

            base.OnTreeItemModelChanged(model);

            // 设备切换：先结束旧 SN 的云绑定订阅，避免与新设备共用同一 VM 时主题残留
            if (model is TreeDeviceItemModel tree)
            {
                // The previous device's topics are removed before _deviceMode changes.
                // RegisterBindingMessage refuses to subscribe while _isSubscribed is still set for
                // another SN.
                UnregisterCloudServerBindWebSocketsForSn(previousSn);
                _deviceMode = tree.DeviceModel;

                // When the device has no SFConfig, IsSupportCare and _isSupportBindv2 are not
                // assigned here.
                if (_deviceMode!.SFConfig != null)
                {
                    IsSupportCare = _deviceMode!.SFConfig.ConfigInfo.Care;
                    _isSupportBindv2 = _deviceMode!.SFConfig.ConfigInfo.PingBoss.IsSupportBindv2;
                    NLogHelper.LogInfo($"屏老板：设备切换到{tree?.Name},支持{IsSupportCare}上云功能,支持{_isSupportBindv2}屏老板绑定, vmHash={this.GetHashCode()}");
                }

                // A device whose config marks Calrano as unsupported sends the page back and
                // returns before subscribing or calling Init; its predecessor's topics are already
                // gone. A missing SFConfig or ConfigInfo does not take this path.
                if (_deviceMode?.SFConfig is { } sf
                    && sf.ConfigInfo is { } sfi
                    && !sfi.Calrano)
                {
                    RouterManager.Instance.MonitorHomeSettingRouter?.GoBack();
                    return;
                }

                // Subscriptions are put in place before Init starts the read-backs, so Care stage
                // messages can be handled once SetCareBindStatus moves the page into the checking
                // state.
                RegisterCloudServerBindWebSocketsForCurrentDevice();
                Init();
                return;
            }
            // Any tree item that is not a device only drops the old subscriptions; _deviceMode
            // keeps pointing at the previous device.
            UnregisterCloudServerBindWebSocketsForSn(previousSn);
        }

        /// <summary>
        /// 初始化云服务器绑定界面。
        /// </summary>
        private void Init()
        {
            // Init runs on device selection and on OnReadBack. It resets the whole form to
            // defaults before the read-backs refill it, so no field from the previous device
            // survives.
            _isCareChanged = false;
            // IsReading stays true until the Calrano read-back callback sets it false, which is
            // when AfterInitAction runs.
            IsReading = true;
            IsCareLoading = true;
            IsShowLoadingPic = false;
            IsShowCloudServerBindSavedTips = false;
            NtpServerList = new List<ServerAddress>();
            // Must be assigned before RefreshServerList. That call ends in the SelectedServer
            // setter, which writes SelectedPlayer and BaseUrl into this object.
            SeverConfigInfo = new CalranoConfigModel();
            // The UserName, UserPassword and PlayerName setters raise IsServerChanged even for
            // these resets; the flag is cleared again once the node list has been rebuilt.
            UserName = string.Empty;
            UserPassword = string.Empty;
            // Both player names default to the device alias until the read-backs supply stored
            // names.
            PlayerName = _deviceMode.AliasName;
            CarePlayerName = _deviceMode.AliasName;
            CareUserPassword = string.Empty;
            BtName = ResourceDictionaryManager.GetResource("CloudServer_Bind");
            CanBind = false;
            // The retry-decision flags are cleared so a failure recorded on another device or an
            // earlier visit cannot allow or block a fallback bind here.
            _calranoBindFailureIsPasswordError = false;
            _calranoLastNonPasswordBindFailure = false;



            // Two user name rules: 3 to 64 characters of any kind, and a letter followed by at
            // least one letter, digit or underscore. "a_1" passes both; "ab" fails the length
            // rule; "1ab" fails the character rule.
            UserNameCheckInfo = new ObservableCollection<CheckResultData>(new List<CheckResultData>(2)
            {
                new CheckResultData
                {
                    RegexInfo = @"^.{3,64}$",
                    TipsInfo = ResourceDictionaryManager.GetResource("CloudServer_Bind_userName_Check_length")
                },
                new CheckResultData
                {
                    RegexInfo = "^[a-zA-Z][a-zA-Z0-9_]+$",
                    TipsInfo = ResourceDictionaryManager.GetResource("CloudServer_Bind_userName_Check_Char")
                }
            });
            // Player name: 1 to 64 characters drawn from Unicode letters, numbers and combining
            // marks, space, and the listed punctuation; any other symbol fails with the
            // rename-failed tip.
            PlayerNameCheckInfo = new ObservableCollection<CheckResultData>(new List<CheckResultData>(1)
            {
                new CheckResultData
                {
                    RegexInfo = @"^[\p{L}\p{N}\p{M} ~!@#\$^&\-_+=.]{1,64}$",
                    TipsInfo = ResourceDictionaryManager.GetResource("Common_RenameFailed")
                }
            });

            // The Care player name uses the same character set and length limit as the Calrano
            // player name.
            CarePlayerNameCheckInfo = new ObservableCollection<CheckResultData>(new List<CheckResultData>(1)
            {
                new CheckResultData
                {
                    RegexInfo = @"^[\p{L}\p{N}\p{M} ~!@#\$^&\-_+=.]{1,64}$",
                    TipsInfo = ResourceDictionaryManager.GetResource("Common_RenameFailed")
                }
            });

            // The password rule checks only the length, 1 to 64 characters of any kind.
            PasswordCheckInfo = new ObservableCollection<CheckResultData>(new List<CheckResultData>(1)
            {
                new CheckResultData
                {
                    RegexInfo = @"^.{1,64}$",
                    TipsInfo = ResourceDictionaryManager.GetResource("Password_Check_Length")
                }
            });

            // Loads the node list from the local cache at once and starts a download that replaces
            // it when it returns. Each rebuild reselects the bound or default node.
            RefreshServerList();
            // Clears the flag that the field resets and the first SelectedServer assignment
            // raised, so OnApplyCommand sees no pending Calrano edit.
            IsServerChanged = false;

            // 【读取绑定状态】（异步，不阻塞UI线程）
            // 获取当前设备绑定的Vnnox/NovaSign服务配置
            TaskAsyncHelper.Run(() =>
            {
                return GetBindInfo();            // 后台线程获取绑定信息
            }, (info) =>
            {
                SetBindStatus(info);             // UI线程更新界面
                // Cleared after SetBindStatus, so AfterInitAction runs with the read-back state
                // already shown.
                IsReading = false;
            });

            // 【初始化Care状态】（异步加载）
            IsCareLoading = true;
            // Fields start editable; SetCareBindStatus disables them again if the read-back shows
            // a bind in progress or done.
            IsCareFieldsEditable = true;
            // The Care node list is loaded before the Care read-back, so SetCareBindStatus can
            // match the device's bound URL against the list items.
            new CloudServerConfigService(amt).GetBoosServers(serverAddresses =>
            {
                InitBoosServer(serverAddresses);
                UpdateSelectCareServer();
                // UpdateSelectCareServer goes through the SelectedBoosServer setter, which flags a
                // Care edit; this clears that flag so a programmatic selection is not treated as a
                // user change.
                _isCareChanged = false;

                // 异步获取绑定状态
                TaskAsyncHelper.Run(() =>
                {
                    return GetCareBindInfo();
                }, (info) =>
                {
                    SetCareBindStatus(info);
                    IsCareLoading = false;
                });
            });
        }

        /// <summary>
        /// 清除本设备上已订阅的绑定相关 WebSocket 主题（按 SN），与注册条件一致避免重复订阅。
        /// </summary>
        private void UnregisterCloudServerBindWebSocketsForSn(string? sn)
        {
            // Both calls return at once for a null or empty SN, so this is a no-op for a VM that
            // never had a device.
            UnregisterCareBindWebSocket(sn);
            UnregisterCalranoBindWebSocket(sn);
        }

        /// <summary>
        /// 设备切换或已读取设备模型后，订阅 Calrano（bind_calrano_status_result）与 Care（bind_care_status_result）绑定结果。
        /// 须在 <see cref="_deviceMode"/> 已更新后调用。
        /// </summary>
        private void RegisterCloudServerBindWebSocketsForCurrentDevice()
        {
            // Neither topic can be registered without an SN, since WebSocketManager keys handlers
            // by device SN.
            if (string.IsNullOrEmpty(_deviceMode?.Sn))
                return;
            // The Calrano topic is always registered. RegisterBindingMessage ignores the call
            // while a subscription is already held.
            RegisterBindingMessage();
            // The Care topic is registered up front only for BindV2 devices; BindCare also calls
            // Subcribe when a bind starts.
            if (_isSupportBindv2)
                Subcribe();
        }

        /// <summary>
        /// 取消 Novastar 异步绑定结果主题（仅当本 VM 曾按 SN 完成订阅时）。
        /// </summary>
        private void UnregisterCalranoBindWebSocket(string? sn)
        {
            // Unlike the Care topic, the Calrano topic is removed only when this VM holds it for
            // exactly this SN. Clearing both fields lets RegisterBindingMessage subscribe again
            // later.
            if (string.IsNullOrEmpty(sn))
                return;
            if (!_isSubscribed || _calranoBindSubscriptionSn != sn)
                return;
            WebSocketManager.Instance.UnregisterTopicHandler(sn, Brireria.Core.Device.WebSocketChannel.Model.MessageTopic.bind_calrano_status_result, nameof(CloudServerControlVM));
            _calranoBindSubscriptionSn = null;
            _isSubscribed = false;
        }

        /// <summary>服务器是否已更改</summary>
        public bool IsServerChanged
        {
            get => _isServerChanged;
            set => SetProperty(ref _isServerChanged, value);
        }



        /// <summary>读取中标识</summary>
        public bool IsReading
        {
            get => _isReading;
            // The setter raises AfterInitAction on every assignment of false, including repeated
            // ones, since the SetProperty result is not checked.
            set
            {
                SetProperty(ref _isReading, value);
                if (!value)
                {
                    AfterInitAction?.Invoke();
                }
            }
        }

        /// <summary>是否支持Care服务</summary>
        public bool IsSupportCare
        {
            get => _isSupportCare;
            set => SetProperty(ref _isSupportCare, value);
        }

        /// <summary>Care界面启用状态</summary>
        public bool IsCareEnabled
        {
            get => _isCareEnabled;
            set => SetProperty(ref _isCareEnabled, value);
        }

        /// <summary>Care文本输入框可编辑状态（绑定成功/检测中时为 false，禁用文本框）</summary>
        public bool IsCareFieldsEditable
        {
            get => _isCareFieldsEditable;
            set => SetProperty(ref _isCareFieldsEditable, value);
        }

        /// <summary>Care区域是否正在加载（初始化获取绑定状态和服务器列表时为 true）</summary>
        public bool IsCareLoading
        {
            get => _isCareLoading;
            set => SetProperty(ref _isCareLoading, value);
        }

        /// <summary>服务器文本（可编辑）</summary>
        public string? ServerText
        {
            get => _serverText;
            set => SetProperty(ref _serverText, value);
        }

        /// <summary>云服务器列表</summary>
        public List<ServerAddress> CloudServerList
        {
            get => _cloudServerList;
            set => SetProperty(ref _cloudServerList, value);
        }

        /// <summary>NTP服务器列表</summary>
        public List<ServerAddress> NtpServerList
        {
            get => _ntpServerList;
            set => SetProperty(ref _ntpServerList, value);
        }

        /// <summary>服务器下拉列表项</summary>
        public ObservableCollection<ComboBoxMenuItem> ServerComboBoxList
        {
            get => _serverComboBoxList;
            set => SetProperty(ref _serverComboBoxList, value);
        }

        /// <summary>Care服务器下拉列表项</summary>
        public ObservableCollection<ComboBoxMenuItem> BoosServerComboBoxList
        {
            get => _boosServerComboBoxList;
            set => SetProperty(ref _boosServerComboBoxList, value);
        }

        /// <summary>选中的服务器</summary>
        public ComboBoxMenuItem? SelectedServer
        {
            get => _selectedServer;
            // IsServerChanged is raised only on a real change, but the rest runs on every
            // assignment. It resets SelectedPlayer, copies the node URL (empty for null) into the
            // working config, and overwrites PlayerName with the device alias.
            set
            {
                if (SetProperty(ref _selectedServer, value))
                {
                    IsServerChanged = true;
                }
                SeverConfigInfo.SelectedPlayer = new PlayerModel();
                SeverConfigInfo.BaseUrl = value?.Value ?? "";
                SeverConfigInfo.SelectedPlayer.Name = _deviceMode.AliasName;
                // Replacing a typed player name with the alias also raises IsServerChanged through
                // the PlayerName setter when the two differ.
                PlayerName = _deviceMode.AliasName;
                CheckCanBind();
            }
        }

        /// <summary>选中的Care服务器</summary>
        public ComboBoxMenuItem? SelectedBoosServer
        {
            get => _selectedBoosServer;
            set
            {
                // Marks a pending Care edit only when the item actually changes; callers that
                // select programmatically clear _isCareChanged afterwards.
                if (SetProperty(ref _selectedBoosServer, value))
                {
                    _isCareChanged = true;
                }
            }
        }

        /// <summary>绑定状态文字</summary>
        public string? BindStatus
        {
            get => _bindStatus;
            set => SetProperty(ref _bindStatus, value);
        }

        /// <summary>绑定状态键（用于国际化）</summary>
        public string? BindStatusKey
        {
            get => _bindStatusKey;
            set => SetProperty(ref _bindStatusKey, value);
        }

        /// <summary>Care绑定状态文字</summary>
        public string? CareBindStatus
        {
            get => _careBindStatus;
            set => SetProperty(ref _careBindStatus, value);
        }

        /// <summary>Care绑定状态键（用于国际化）</summary>
        public string? CareBindStatusKey
        {
            get => _careBindStatusKey;
            set => SetProperty(ref _careBindStatusKey, value);
        }

        /// <summary>Novastar/Calrano 状态提示内容</summary>
        public string CalranoStatusTipMessage
        {
            get => _calranoStatusTipMessage;
            set => SetProperty(ref _calranoStatusTipMessage, value);
        }

        /// <summary>是否显示Novastar/Vnnox状态提示</summary>
        public bool ShowCalranoStatusTip
        {
            get => _showCalranoStatusTip;
            set => SetProperty(ref _showCalranoStatusTip, value);
        }

        /// <summary>Care 状态提示内容</summary>
        public string CareStatusTipMessage
        {
            get => _careStatusTipMessage;
            set => SetProperty(ref _careStatusTipMessage, value);
        }

        /// <summary>是否显示Care状态提示</summary>
        public bool ShowCareStatusTip
        {
            get => _showCareStatusTip;
            set => SetProperty(ref _showCareStatusTip, value);
        }

        /// <summary>是否显示版本不支持提示（固件版本过低）</summary>
        public bool IsVersionNeedUpdateTip
        {
            get => _isVersionNeedUpdateTip;
            set => SetProperty(ref _isVersionNeedUpdateTip, value);
        }

        /// <summary>Novastar文本输入框是否可编辑</summary>
        public bool IsCalranoGridEnabled
        {
            get => _isCalranoGridEnabled;
            // CheckCanBind returns early while the grid is disabled, so turning the grid off
            // leaves CanBind at its current value.
            set
            {
                SetProperty(ref _isCalranoGridEnabled, value);
                CheckCanBind();
            }
        }

        /// <summary>绑定按钮文本</summary>
        public string? BtName
        {
            get => _btName;
            set => SetProperty(ref _btName, value);
        }

        /// <summary>是否显示加载动画</summary>
        public bool IsShowLoadingPic
        {
            get => _isShowLoadingPic;
            // Turning the loading picture on makes CheckCanBind report false, so the bind button
            // is off while a Calrano bind is in flight.
            set
            {
                SetProperty(ref _isShowLoadingPic, value);
                CheckCanBind();
            }
        }

        /// <summary>是否显示云服务器绑定已保存提示</summary>
        public bool IsShowCloudServerBindSavedTips
        {
            get => _isShowCloudServerBindSavedTips;
            set => SetProperty(ref _isShowCloudServerBindSavedTips, value);
        }

        /// <summary>服务器配置信息</summary>
        public CalranoConfigModel? SeverConfigInfo
        {
            get => _serverConfigInfo;
            set => SetProperty(ref _serverConfigInfo, value);
        }

        /// <summary>用户名错误状态</summary>
        public bool UserNameError
        {
            get => _userNameError;
            // Each validation error flag re-runs CheckCanBind, so an invalid field switches the
            // bind button off at once.
            set
            {
                SetProperty(ref _userNameError, value);
                CheckCanBind();
            }
        }

        /// <summary>密码错误状态</summary>
        public bool PasswordError
        {
            get => _passwordError;
            set
            {
                SetProperty(ref _passwordError, value);
                CheckCanBind();
            }
        }

        /// <summary>播放器名字错误状态</summary>
        public bool PlayerNameError
        {
            get => _playerNameError;
            set
            {
                SetProperty(ref _playerNameError, value);
                CheckCanBind();
            }
        }

        /// <summary>用户名（云账号 accounts）</summary>
        public string UserName
        {
            get => _userName;
            set
            {
                // Unlike the other setters, IsServerChanged is raised even when the value did not
                // change.
                SetProperty(ref _userName, value);
                IsServerChanged = true;
                CheckCanBind();
            }
        }

        /// <summary>Care用户名</summary>
        public string? CareUserName
        {
            get => _careUserName;
            set
            {
                // The Care setters flag a pending edit only on a real change; SetCareBindStatus
                // clears the flag after filling them from the read-back.
                if (SetProperty(ref _careUserName, value))
                {
                    _isCareChanged = true;
                }
            }
        }

        /// <summary>Care用户名错误状态</summary>
        public bool CareUserNameError
        {
            get => _careUserNameError;
            set => SetProperty(ref _careUserNameError, value);
        }

        /// <summary>Care密码</summary>
        public string? CareUserPassword
        {
            get => _careUserPassword;
            set
            {
                if (SetProperty(ref _careUserPassword, value))
                {
                    _isCareChanged = true;
                }
            }
        }

        /// <summary>Care密码错误状态</summary>
        public bool CarePasswordError
        {
            get => _carePasswordError;
            set => SetProperty(ref _carePasswordError, value);
        }

        /// <summary>Care播放器名字</summary>
        public string? CarePlayerName
        {
            get => _carePlayerName;
            set
            {
                if (SetProperty(ref _carePlayerName, value))
                {
                    _isCareChanged = true;
                }
            }
        }

        /// <summary>Care播放器名字错误状态</summary>
        public bool CarePlayerNameError
        {
            get => _carePlayerNameError;
            set => SetProperty(ref _carePlayerNameError, value);
        }

        /// <summary>Care播放器名字校验信息集合</summary>
        public ObservableCollection<CheckResultData> CarePlayerNameCheckInfo
        {
            get => _carePlayerNameCheckInfo;
            set => SetProperty(ref _carePlayerNameCheckInfo, value);
        }

        /// <summary>Novastar密码</summary>
        public string UserPassword
        {
            get => _userPassword;
            set
            {
                // Raises IsServerChanged only on a real change, but always re-runs CheckCanBind.
                if (SetProperty(ref _userPassword, value))
                {
                    IsServerChanged = true;
                }
                CheckCanBind();
            }
        }

        /// <summary>屏幕名（Novastar playerName）</summary>
        public string PlayerName
        {
            get => _playerName;
            set
            {
                if (SetProperty(ref _playerName, value))
                {
                    IsServerChanged = true;
                }
                CheckCanBind();
            }
        }

        /// <summary>是否可以绑定</summary>
        public bool CanBind
        {
            get => _canBind;
            set => SetProperty(ref _canBind, value);
        }

        /// <summary>播放器名字校验信息集合</summary>
        public ObservableCollection<CheckResultData> PlayerNameCheckInfo
        {
            get => _playerNameCheckInfo;
            set => SetProperty(ref _playerNameCheckInfo, value);
        }

        /// <summary>用户名校验信息集合</summary>
        public ObservableCollection<CheckResultData> UserNameCheckInfo
        {
            get => _userNameCheckInfo;
            set => SetProperty(ref _userNameCheckInfo, value);
        }

        /// <summary>密码校验信息集合</summary>
        public ObservableCollection<CheckResultData> PasswordCheckInfo
        {
            get => _passwordCheckInfo;
            set => SetProperty(ref _passwordCheckInfo, value);
        }

        #endregion

        #region 命令属性

        /// <summary>
        /// 添加Novastar服务器命令
        /// 
        /// 操作流程：
        /// 1. 弹出添加自定义服务器对话框
        /// 2. 用户输入服务器地址后保存到数据库
        /// 3. 刷新服务器列表并选中新添加的服务器
        /// </summary>
        public ICommand AddServerCommon =>
            new DelegateCommand<object>(OnAddServerCommon, delegate { return true; });

        /// <summary>
        /// 添加Care服务器命令
        /// 
        /// 操作流程：
        /// 1. 弹出添加自定义服务器对话框
        /// 2. 用户输入服务器地址后保存到数据库
        /// 3. 刷新服务器列表并选中新添加的服务器
        /// </summary>
        public ICommand AddCareServerCommon =>
            new DelegateCommand<object>(OnAddCareServerCommon, delegate { return true; });

        /// <summary>
        /// 删除Novastar服务器命令
        /// 只能删除用户自定义的服务器，系统预设的服务器无法删除
        /// </summary>
        public ICommand DeleteServerCommand => new DelegateCommand<object>(OnServesDeleted, arg => true);

        /// <summary>
        /// 删除Care服务器命令
        /// 只能删除用户自定义的服务器，系统预设的服务器无法删除
        /// </summary>
        public ICommand DeleteCareServerCommand => new DelegateCommand<object>(OnCareServesDeleted, arg => true);

        /// <summary>
        /// 应用绑定配置命令
        /// 
        /// 【Novastar绑定流程】
        /// 1. 订阅 bind_calrano_status_result 主题，阶段 1～6 为过程结果
        /// 2. 收到阶段 7 时结束：Success → 已绑定；Fail → 绑定失败
        /// 
        /// 【Care绑定流程】
        /// 1. 调用接口 BindCare
        /// 2. 如果设备支持 BindV2，启动60秒超时计时器，订阅 bind_care_status_result
        /// 3. 阶段 1～9 为过程结果（不结束流程）；阶段 10 为最终结果
        /// 4. 收到阶段 10 时结束：Success → 已绑定；Fail → 绑定失败
        /// </summary>
        public ICommand ApplyCommand => new DelegateCommand<object>(OnApplyCommand, arg => true);

        /// <summary>
        /// 跳转到注册页面命令
        /// </summary>
        public ICommand GotoRegistCommon => new DelegateCommand<object>(OnGotoRegistCommon, arg => true);

        /// <summary>
        /// 跳转到Care注册页面命令
        /// </summary>
        public ICommand GotoCareRegistCommon => new DelegateCommand<object>(OnGotoCareRegistCommon, arg => true);

        /// <summary>
        /// Records the click for tracking, then opens the language-specific registration page; a
        /// failure to launch is only logged.
        /// </summary>
        private void OnGotoRegistCommon(object obj)
        {
            MonitorControlTrackingUtil.TrackDeviceEntryClick(Brireria.Base.TrackingPoint.Models.Enums.TerminalControlOperationType.GoToRegister, this.amt);

            LanguageType currentLanguage = CommonAppConfig.AppCurrentLanguage;
            try
            {
                // UseShellExecute is needed so the URL is handed to the system's default handler
                // instead of being started as an executable.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(currentLanguage == LanguageType.ZH ? registUrl : registUrlOther) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                NLogHelper.LogError(LogModuleType.interface1, ex.Message, ex);
            }
        }

        private void OnGotoCareRegistCommon(object obj)
        {
            // Tracks the click with the same operation type as the Calrano registration link.
            MonitorControlTrackingUtil.TrackDeviceEntryClick(Brireria.Base.TrackingPoint.Models.Enums.TerminalControlOperationType.GoToRegister, this.amt);
            
            NLogHelper.LogInfo($"屏老板：打开注册页面，语言：{CommonAppConfig.AppCurrentLanguage}");
            LanguageType currentLanguage = CommonAppConfig.AppCurrentLanguage;
            try
            {
                string url = currentLanguage == LanguageType.ZH ? careRegistUrlZH : careRegistUrlOther;
                NLogHelper.LogInfo($"屏老板：注册URL：{url}");
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(url) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                NLogHelper.LogError(LogModuleType.interface1, $"屏老板：打开注册页面失败，{ex.Message}", ex);
            }
        }

        /// <summary>
        /// 打开账号错误提示对话框命令
        /// parameter=true 打开账号错误提示窗口，false打开帮助页面
        /// </summary>
        public ICommand OpenNotMineAccountDialog => new DelegateCommand<object>(OnOpenNotMineAccountDialog, arg => true);

        /// <summary>
        /// The pattern "obj is true" matches only a boxed bool true. Null, false, or a string such
        /// as "True" all open the help page instead of the dialog.
        /// </summary>
        private void OnOpenNotMineAccountDialog(object? obj)
        {
            if (obj is true)
            {
                var dialog = new NoticeNotMineAccountWindow();
                dialog.ShowDialog();
            }
            else
            {
                LanguageType currentLanguage = CommonAppConfig.AppCurrentLanguage;
                try
                {
                   // The help page is chosen by the same ZH-versus-other test; launch errors are
                   // logged and not shown to the user.
                   System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(currentLanguage == LanguageType.ZH ? helpUrlZH : helpUrlOther) { UseShellExecute = true });
                }
                catch (Exception ex)
                {
                    NLogHelper.LogError(LogModuleType.interface1, ex.Message, ex);
                }
            }
        }

        /// <summary>
        /// 打开Care账号错误提示对话框命令
        /// parameter=true 打开账号错误提示窗口，false打开帮助页面
        /// </summary>
        public ICommand OpenCareNotMineAccountDialog => new DelegateCommand<object>(OnOpenCareNotMineAccountDialog, arg => true);

        private void OnOpenCareNotMineAccountDialog(object? obj)
        {
            // Same split as the Calrano handler: a boxed true opens the account notice dialog,
            // anything else opens the Care help page.
            if (obj is true)
            {
                NLogHelper.LogInfo("屏老板：打开账号错误提示窗口");
                var dialog = new NoticeNotMineAccountWindow();
                dialog.ShowDialog();
            }
            else
            {
                NLogHelper.LogInfo($"屏老板：打开帮助页面，语言：{CommonAppConfig.AppCurrentLanguage}");
                LanguageType currentLanguage = CommonAppConfig.AppCurrentLanguage;
                try
                {
                    string url = currentLanguage == LanguageType.ZH ? careHelpUrlZH : careHelpUrlOther;
                    NLogHelper.LogInfo($"屏老板：帮助URL：{url}");
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(url) { UseShellExecute = true });
                }
                catch (Exception ex)
                {
                    NLogHelper.LogError(LogModuleType.interface1, $"屏老板：打开帮助页面失败，{ex.Message}", ex);
                }
            }
        }

        /// <summary>
        /// The two halves run independently, so one Apply can start both a Calrano bind and a Care
        /// bind. Each side requires that no validation error is set on its fields.
        /// </summary>
        private void OnApplyCommand(object obj)
        {
            // Novastar绑定：配置有变化时下发；未改动时，若上次失败与账号密码无关则允许兜底下发。
            bool isCalranoFallbackBindWithoutEdit = IsCalranoFallbackAllowBindWithoutEdit();
            // A real edit needs both the setter flag and a difference from the snapshot. Retyping
            // the same password sets _isServerChanged, but IsCalranoConfigChanged returns false,
            // so no bind is sent unless the fallback allows it.
            bool isCalranoConfigChanged = _isServerChanged && IsCalranoConfigChanged();
            if ((!UserNameError && !PasswordError && !PlayerNameError)
                && (isCalranoConfigChanged || isCalranoFallbackBindWithoutEdit))
            {
                if (isCalranoFallbackBindWithoutEdit && !isCalranoConfigChanged)
                {
                    NLogHelper.LogInfo("屏精灵：兜底下发绑定（回读账号密码未改且为非账号密码类绑定失败）");
                }
                // Bind reports through callbacks and WebSocket messages, so this returns before
                // the bind finishes.
                Bind();
            }

            // Care绑定：配置有变化时下发；未改动时，若上次绑定失败且非账号密码类失败则兜底下发。
            bool isCareFallbackBindWithoutEdit = IsCareFallbackAllowBindWithoutEdit();
            // The Care side uses the same two-step test; _isCareChanged short-circuits the
            // comparison when nothing was touched.
            bool isCareConfigChanged = _isCareChanged && IsCareConfigChanged();
            if ((!CareUserNameError && !CarePasswordError && !CarePlayerNameError)
                && (isCareConfigChanged || isCareFallbackBindWithoutEdit))
            {
                if (isCareFallbackBindWithoutEdit && !isCareConfigChanged)
                {
                    NLogHelper.LogInfo("屏老板：兜底下发绑定（回读账号密码未改且为非账号密码类绑定失败）");
                }
                BindCare();
            }
        }

        #endregion

        #region 消息订阅

        /// <summary>
        /// 订阅Care绑定状态变化消息
        /// 
        /// 通过WebSocketManager注册消息处理器，监听设备推送的Care绑定状态变化
        /// 消息主题：bind_care_status_result
        /// 
        /// 【阶段与成功/失败】
        /// 1. 阶段 1～9（过程）：Success → 更新进度；Fail → 提示失败但不结束流程，继续等待后续消息
        /// 2. 阶段 10（最终）：Success → 已绑定；Fail → 绑定失败并提示
        /// 
        /// 消息在UI线程由 SwitchCareState 处理。
        /// </summary>
        public void Subcribe()
        {
            // Logs the attempt before checking the SN, so an empty SN still leaves a log line.
            NLogHelper.LogInfo("屏老板：订阅主题：bind_care_status_result，设备SN：" + _deviceMode?.Sn + "，非粘性（与 WebSocketManager 重连补订一致）");

            if (string.IsNullOrEmpty(_deviceMode?.Sn))
                return;
            var deviceSn = _deviceMode.Sn;

            // 非粘性注册
            WebSocketManager.Instance.RegisterTopicHandler(deviceSn, Brireria.Core.Device.WebSocketChannel.Model.MessageTopic.bind_care_status_result, false, (topic, sn, data) =>
            {
                NLogHelper.LogDebug($"屏老板：收到bind_care_status_result消息回调，主题：{topic}，设备SN：{sn}，数据长度：{data.Length}");
                // Topics other than bind_care_status_result reaching this handler are only logged.
                if (topic == Brireria.Core.Device.WebSocketChannel.Model.MessageTopic.bind_care_status_result.ToString())
                {
                    try
                    {
                        // The payload is UTF-8 JSON wrapped in WSMessage; the data part carries
                        // stage, status code and cloud code.
                        var jsonData = System.Text.Encoding.UTF8.GetString(data.Span);
                        NLogHelper.LogDebug("屏老板：收到bind_care_status_result消息原始JSON，SN：" + sn + "，JSON：" + jsonData);
                        var value = jsonData.DeserializeObject<WSMessage<WSCareState>>();
                        var tData = value?.data;
                        if (tData != null)
                        {
                            NLogHelper.LogInfo($"屏老板：解析bind_care_status_result成功，SN：{sn}，阶段：{tData.Stage}，状态码：{tData.StatusCode}，云端错误码：{tData.CloudCode}");
                            NLogHelper.LogInfo($"屏老板：绑定流程阶段上报，flow={_careBindFlowId}，sn={sn}，stage={tData.Stage}，statusCode={tData.StatusCode}，cloudCode={tData.CloudCode}");
                        }
                        else
                        {
                            NLogHelper.LogWarn("屏老板：绑定bind_care_status_result为空，SN：" + sn);
                        }
                        
                        // WebSocket 回调在后台线程调用，所有 UI 更新必须在主线程执行
                        TaskAsyncHelper.ToUiDispatcher(() =>
                        {
                            NLogHelper.LogDebug("屏老板：切换到UI线程处理bind_care_status_result，SN：" + sn);
                            // tData can be null when the JSON has no data part; SwitchCareState
                            // logs that case and returns.
                            SwitchCareState(tData);
                        });
                    }
                    catch (Exception ex)
                    {
                        // A payload that fails to parse is logged and dropped; the UI keeps its
                        // current state.
                        NLogHelper.LogError("屏老板：解析bind_care_status_result失败，SN：" + sn + "，错误：" + ex.Message, ex);
                    }
                }
                else
                {
                    NLogHelper.LogWarn("屏老板：收到非预期主题消息，期望：bind_care_status_result，实际：" + topic + "，SN：" + sn);
                }
            }, "CloudServerControlVM");
            
            NLogHelper.LogInfo($"屏老板：订阅请求已发送，主题：bind_care_status_result，标签：CloudServerControlVM");
        }

        /// <summary>取消 Care 绑定结果主题订阅并停止超时计时器。</summary>
        private void UnregisterCareBindWebSocket(string? sn)
        {
            // The Care topic is removed for any non-empty SN without checking that it was
            // registered, and the pending timeout is cancelled with it.
            if (string.IsNullOrEmpty(sn))
                return;
            WebSocketManager.Instance.UnregisterTopicHandler(sn, Brireria.Core.Device.WebSocketChannel.Model.MessageTopic.bind_care_status_result, nameof(CloudServerControlVM));
            // 取消订阅时停止超时计时器
            StopCareBindTimeout();
        }

        /// <summary>
        /// Picks the credential tip when stage 1 or 5 failed, or when the cloud code is
        /// RequestFail_PwdFail; &amp;&amp; binds tighter than ||. Stage 5 with a failure code gives
        /// the token tip, stage 6 with RequestFail_PwdFail also gives it, and stage 6 with another
        /// code gives the generic tip.
        /// </summary>
        private void ShowCareIntermediateStageFailureTip(WSCareState tData)
        {
            var code = (ServerBindingCareStatusCode)tData.StatusCode;
            if ((tData.Stage == 1 || tData.Stage == 5) && code != ServerBindingCareStatusCode.Success || tData.CloudCode == IServerConfigRepository.RequestFail_PwdFail)
            {
                _careStatusTipKey = "CloudServer_Bind_Fail_Token";
            }
            else
            {
                _careStatusTipKey = "CloudServer_BindFail";
            }
            // Only the tip changes; CareBindStatusKey keeps its checking or binding value, so
            // IsCareFallbackAllowBindWithoutEdit does not treat this as a finished failure.
            CareStatusTipMessage = ResourceDictionaryManager.GetResource(_careStatusTipKey);
            ShowCareStatusTip = true;
            IsVersionNeedUpdateTip = false;
            NLogHelper.LogInfo($"屏老板：中间阶段失败提示（保持监听），stage={tData.Stage}，statusCode={tData.StatusCode}，cloudCode={tData.CloudCode}");
        }

        #endregion

        /// <summary>
        /// Care 绑定结束：恢复可用状态并弹出结果提示。
        /// </summary>
        private void FinishCell()
        {
            // Shows the closing result popup: a success text when the status key is bound or
            // saved, otherwise the current Care tip or the generic failure text.
            NLogHelper.LogInfo($"屏老板：绑定完成，状态：{CareBindStatus}");
            IsCareEnabled = true;

            string finalStatus;
            ResultType resultType;
            // Both the bound and the saved outcome count as success here; the timeout path depends
            // on that to report "saved" as a success.
            if (CareBindStatusKey == "CloudServer_BeBind" || CareBindStatusKey == "CloudServer_Bind_Saved")
            {
                finalStatus = string.Format(ResourceDictionaryManager.GetResource("Care_BindCareServer"), CareBindStatus);
                resultType = ResultType.Success;
            }
            else
            {
                // Failure text prefers the tip set by SetCareUiState, which already separates
                // credential errors from other failures.
                finalStatus = !string.IsNullOrWhiteSpace(CareStatusTipMessage) ? CareStatusTipMessage : ResourceDictionaryManager.GetResource("CloudServer_BindFail");
                resultType = ResultType.Error;
            }

            ResultBox.Instance.ShowResult(finalStatus, resultType);
        }

        /// <summary>
        /// Care 绑定流程终结阶段（stage=10）：收到 Care 的 Success、已保存或 Fail。
        /// </summary>
        private void ApplyCareBindStage10Final(WSCareState tData)
        {
            // Stage 10 ends the flow in every case: the error flag and checking flag are cleared
            // and the timeout is stopped first, so the timer cannot fire after a final result.
            NLogHelper.LogInfo("屏老板：处理最终结果阶段（stage=10）");

            _currentError = false;
            _isCheckCare = false;
            IsCareEnabled = true;
            StopCareBindTimeout();

            // StatusCode arrives as an int; Success, Save and everything else map to bound, saved
            // and failed.
            ServerBindingCareStatusCode code = (ServerBindingCareStatusCode)tData.StatusCode;
            if (code == ServerBindingCareStatusCode.Success)
            {
                NLogHelper.LogInfo($"屏老板：绑定成功（stage=10），statusCode：{tData.StatusCode}，cloudCode：{tData.CloudCode}");
                // Success is tracked with the selected Care node and user name; no result popup is
                // shown on this path.
                MonitorControlTrackingUtil.TrackDeviceAction(Brireria.Base.TrackingPoint.Models.Enums.TerminalControlOperationType.BindCloudPlatform, this.amt, true, BuildBindCloudTrackingValue(SelectedBoosServer, CareUserName));
                SetCareUiState(ServerCareCode.BeBind);
            }
            else if (code == ServerBindingCareStatusCode.Save)
            {
                NLogHelper.LogInfo($"屏老板：绑定配置已保存（stage=10），statusCode：{tData.StatusCode}，cloudCode：{tData.CloudCode}");
                // A saved result only updates the status and saved tip, without tracking or popup.
                SetCareUiState(ServerCareCode.Saved);
            }
            else
            {
                NLogHelper.LogError($"屏老板：最终绑定失败（stage=10），statusCode：{tData.StatusCode}，cloudCode：{tData.CloudCode}");
                _currentError = true;
                // RequestFail_PwdFail as the cloud code selects the credential tip, and that tip
                // key later blocks the Care fallback retry.
                bool isPasswordFail = tData.CloudCode == IServerConfigRepository.RequestFail_PwdFail;
                SetCareUiState(ServerCareCode.BindFail, isPasswordFail);
                FinishCell();
            }

            NLogHelper.LogInfo("屏老板：最终结果阶段处理完成，结束检测流程");
        }

        #region 状态切换

        /// <summary>
        /// 切换Care绑定状态
        /// 收到WebSocket消息后调用此方法更新界面状态
        ///
        /// 【stage 10 终结消息】
        /// 收到阶段 10 视为 Care 绑定最终结果：StatusCode=0 成功；已保存类状态码为已保存；其余失败。
        /// </summary>
        /// <param name="tData">绑定状态数据</param>
        private void SwitchCareState(WSCareState tData)
        {
            // Routes one Care stage message on the UI thread. Stage 10 is final, stages below it
            // are progress, and a failure below stage 10 only shows a tip.
            NLogHelper.LogInfo("屏老板：开始处理绑定状态切换");

            if (tData == null)
            {
                NLogHelper.LogWarn("屏老板：绑定状态数据为空，无法处理");
                return;
            }

            NLogHelper.LogInfo($"屏老板：收到绑定状态数据，阶段：{tData.Stage}，状态码：{tData.StatusCode}，云端错误码：{tData.CloudCode}，总阶段数：{tData.TotalStatge}");
            NLogHelper.LogDebug($"屏老板：当前检测状态：_isCheckCare={_isCheckCare}，_currentError={_currentError}");

            // 阶段 10：终局结果
            if (tData.Stage == 10)
            {
                // Stage 10 is handled before the error and checking guards, so a final result is
                // applied even after the timeout has already ended the check.
                ApplyCareBindStage10Final(tData);
                return;
            }

            // After a stage-10 failure, later progress messages are ignored until BindCare clears
            // the flag for a new attempt.
            if (_currentError)
            {
                NLogHelper.LogWarn("屏老板：已存在错误信息，跳过本次状态处理");
                return;
            }

            // Checking starts only in the BindCare callback or from a read-back in a checking
            // state, so progress arriving before the bind request's callback is dropped.
            if (!_isCheckCare)
            {
                NLogHelper.LogWarn("屏老板：不在检测状态，跳过本次状态处理");
                return;
            }

            // 阶段 1～9：中间过程（StatusCode=0 表示正常进行中）
            if (tData.StatusCode == (int)ServerBindingCareStatusCode.Success)
            {
                if (tData.Stage == 1 || tData.Stage == 5)
                {
                    NLogHelper.LogInfo($"屏老板：校验阶段成功，stage={tData.Stage}");
                    SetCareUiState(ServerCareCode.Checking);
                }
                else if (tData.Stage == 6 || tData.Stage == 8 || tData.Stage == 9)
                {
                    NLogHelper.LogInfo($"屏老板：绑定阶段成功，stage={tData.Stage}");
                    SetCareUiState(ServerCareCode.Binding);
                }
                else
                {
                    NLogHelper.LogWarn($"屏老板：收到未知成功阶段，stage={tData.Stage}");
                }
                NLogHelper.LogInfo($"屏老板：中间阶段成功处理完成，阶段：{tData.Stage}");
                return;
            }

            NLogHelper.LogWarn($"屏老板：收到中间阶段非 Success（不结束流程，等待 stage=10 或超时），stage={tData.Stage}，statusCode={tData.StatusCode}，cloudCode={tData.CloudCode}");
            // A failure before stage 10 keeps the flow open; the final word comes from stage 10 or
            // the 60-second timer.
            ShowCareIntermediateStageFailureTip(tData);
        }

        #endregion

        #region 绑定操作

        /// <summary>
        /// 执行 Care 绑定
        /// 
        /// 【绑定流程】
        /// 1. 构建绑定请求参数（用户名、密码、服务器URL、播放器名字）
        /// 2. 如果设备支持 BindV2，订阅 bind_care_status_result 并启动60秒超时计时器
        /// 3. 调用接口 BindCare 发起绑定
        /// 4. 支持 BindV2 时等待 WebSocket 推送最终结果；否则接口成功即视为已绑定
        /// </summary>
        private void BindCare()
        {
            // The flow id (time of day plus a GUID) only ties together the log lines of one bind
            // attempt.
            _careBindFlowId = DateTime.Now.ToString("HHmmss.fff") + "-" + Guid.NewGuid().ToString("N");
            NLogHelper.LogInfo($"屏老板：开始绑定，用户名：{CareUserName}，屏幕名称：{CarePlayerName}，服务器：{SelectedBoosServer?.Value}，支持BindV2：{_isSupportBindv2}");
            NLogHelper.LogInfo("屏老板：绑定流程开始，flow=" + _careBindFlowId + "，sn=" + _deviceMode?.Sn);
            // The Care area stays disabled until a final result, a request failure or a non-BindV2
            // success turns it back on.
            IsCareEnabled = false;

            CareBindRequest deviceBind = new CareBindRequest();
            deviceBind.UserName = CareUserName!;
            deviceBind.authPassword = CareUserPassword!;
            deviceBind.PlayerName = CarePlayerName ?? string.Empty;
            // The device receives the node twice: Url with an https prefix added when no scheme is
            // present, and Node as the raw list value.
            deviceBind.Url = ProcessUrl(SelectedBoosServer?.Value) ?? string.Empty;
            deviceBind.Node = SelectedBoosServer?.Value ?? string.Empty;
            // ICareNode is read only when the item's Data is a ServerAddress. Items that
            // SetCareBindStatus appends for unlisted URLs carry CareConfigInfo, so they send an
            // empty ICareNode.
            deviceBind.ICareNode = (SelectedBoosServer?.Data as Brireria.Core.Device.Control.TimeManager.Model.ServerAddress)?.ICareNode ?? string.Empty;
            NLogHelper.LogInfo($"屏老板：下发绑定参数，url={deviceBind.Url}，node={deviceBind.Node}，iCareNode={deviceBind.ICareNode}");

            // IsAsync tells the device to report the result through bind_care_status_result
            // instead of only in the request's reply.
            deviceBind.IsAsync = _isSupportBindv2;

            // On BindV2 devices the topic is subscribed and the timer started before the request,
            // so the 60 seconds count from when the bind is sent.
            if (_isSupportBindv2)
            {
                NLogHelper.LogInfo("屏老板：支持BindV2，开始订阅");
                Subcribe();
                SetCareUiState(ServerCareCode.Checking);
                StartCareBindTimeout();
            }
            else
            {
                // Older devices show "binding" and then treat a code-0 reply as bound.
                SetCareUiState(ServerCareCode.Binding);
            }

            // Cleared before the request so stage messages of this attempt are not skipped because
            // of a previous final failure.
            _currentError = false;
            new CloudServerConfigService(amt).BindCare(deviceBind, (info) =>
            {
                NLogHelper.LogInfo($"屏老板：绑定回调，Code：{info.Code}");
                
                NLogHelper.LogInfo($"屏老板：绑定回调详情，flow={_careBindFlowId}，sn={_deviceMode?.Sn}，code={info.Code}，isSupportBindV2={_isSupportBindv2}");
                
                if (info.Code == 0)
                {
                    // Only BindV2 devices wait for stage messages; for others, _isCheckCare
                    // becomes false and the reply itself is the final result.
                    _isCheckCare = _isSupportBindv2;
                    if (_isSupportBindv2)
                    {
                        NLogHelper.LogInfo($"屏老板：绑定接口成功，支持绑定{_isSupportBindv2}，等待WebSocket消息");
                    }
                    else
                    {
                        NLogHelper.LogInfo($"屏老板：绑定接口成功，支持绑定{_isSupportBindv2}，设置绑定状态");
                        SetCareUiState(ServerCareCode.BeBind);
                        IsCareEnabled = true;
                        // 成功路径: 停止超时计时器
                        StopCareBindTimeout();
                    }
                }
                else
                {
                    NLogHelper.LogError($"屏老板：绑定接口失败，Code：{info.Code}");
                    // The credential tip is chosen when the reply code equals RequestFail_PwdFail;
                    // any other non-zero code gives the generic failure tip.
                    bool isPasswordFail = info.Code == IServerConfigRepository.RequestFail_PwdFail;
                    SetCareUiState(ServerCareCode.BindFail, isPasswordFail);

                    // A rejected request gives the fields back for editing, since no device-side
                    // bind is running.
                    IsCareFieldsEditable = true;
                    IsCareEnabled = true;
                    // bind 阶段失败路径: 停止超时计时器
                    StopCareBindTimeout();
                }
            });
        }

        /// <summary>
        /// 启动Care绑定超时监控
        /// 
        /// 【超时处理逻辑】
        /// 1. 如果 _isCheckCare 已经为 false（已收到最终结果），忽略超时
        /// 2. 如果 _isCheckCare 仍然为 true（未收到最终结果），结束检测并视为配置已保存
        /// </summary>
        private void StartCareBindTimeout()
        {
            // 停止可能存在的前一个计时器
            StopCareBindTimeout();

            // 创建并启动新的计时器
            _careBindTimeoutTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(CareBindTimeoutSeconds)
            };

            // The tick stops and releases the timer first, so it fires once per bind attempt.
            _careBindTimeoutTimer.Tick += (s, e) =>
            {
                _careBindTimeoutTimer?.Stop();
                _careBindTimeoutTimer = null;

                // 检查是否已经收到最终确认（如果已经收到，说明已经不在检测状态，应该忽略超时）
                if (!_isCheckCare)
                {
                    NLogHelper.LogInfo("屏老板：绑定兜底超时触发，但当前不在检测状态，忽略本次超时");
                    return;
                }

                NLogHelper.LogWarn($"屏老板：绑定兜底超时触发（{CareBindTimeoutSeconds} 秒未收到最终状态），视为配置已保存，等待设备联网后自动绑定");

                // 结束检测，界面显示"配置已保存"
                _isCheckCare = false;
                IsCareEnabled = true;
                SetCareUiState(ServerCareCode.Saved);
                FinishCell();
            };

            // DispatcherTimer raises Tick on the dispatcher of the thread that created it, here
            // the UI thread that ran Apply.
            _careBindTimeoutTimer.Start();
            NLogHelper.LogInfo($"屏老板：已启动绑定兜底超时计时器，超时时间：{CareBindTimeoutSeconds} 秒");
        }

        /// <summary>
        /// Safe to call at any time: with no timer it does nothing, so every end path can call it.
        /// </summary>
        private void StopCareBindTimeout()
        {
            if (_careBindTimeoutTimer != null)
            {
                _careBindTimeoutTimer.Stop();
                _careBindTimeoutTimer = null;
                NLogHelper.LogDebug($"屏老板：停止绑定兜底超时计时器");
            }
        }

        /// <summary>
        /// 初始化Care服务器列表
        /// 
        /// 功能说明：
        /// 将传入的服务器地址列表转换为下拉组合框项
        /// </summary>
        /// <param name="serverAddresses">服务器地址列表</param>
        private void InitBoosServer(List<ServerAddress>? serverAddresses)
        {
            // A null list returns before Clear, keeping the current items; an empty list clears
            // them.
            NLogHelper.LogInfo($"屏老板：初始化服务器列表，数量：{serverAddresses?.Count ?? 0}");

            if (serverAddresses == null)
            {
                NLogHelper.LogDebug("屏老板：服务器列表为空");
                return;
            }

            // The same collection instance is refilled, so the combo box binding stays connected;
            // only user-defined nodes can be deleted.
            BoosServerComboBoxList.Clear();
            foreach (var server in serverAddresses)
            {
                BoosServerComboBoxList.Add(new ComboBoxMenuItem()
                {
                    Name = server.Name,
                    Data = server,
                    Value = server.Url,
                    IsCustom = server.IsUserDefined,
                    CanEdit = false,
                    CanDelete = server.IsUserDefined
                });
            }

            // Logs the first entry's node and ICareNode as a sample of what was loaded.
            var first = serverAddresses.FirstOrDefault();
            NLogHelper.LogInfo($"屏老板：回读节点样例，node={first?.Url ?? string.Empty}，iCareNode={first?.ICareNode ?? string.Empty}");

            NLogHelper.LogInfo($"屏老板：服务器列表初始化完成，共{BoosServerComboBoxList.Count}个");
        }

        #endregion

        #region Vnnox绑定

        /// <summary>
        /// 执行Novastar/Vnnox服务绑定
        /// 
        /// 【绑定流程】
        /// 1. 验证服务器节点已选择
        /// 2. 构建绑定配置对象
        /// 3. 调用 Bind 方法发起绑定
        /// 4. 绑定各阶段结果通过回调通知，由 UpdateBindingStage 更新界面
        /// </summary>
        private void Bind()
        {
            // Showing the loading picture also makes CheckCanBind disable the bind button during
            // the attempt.
            IsShowLoadingPic = true;
            IsShowCloudServerBindSavedTips = false;
            try
            {
                // 检查是否已选择服务器节点
                if (SelectedServer == null || string.IsNullOrEmpty(SelectedServer.Value))
                {
                    ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("CloudServer_ServerNodeEmpty"), ResultType.Error);
                    return;
                }

                // 构建绑定配置
                CalranoConfigModel serverConfig = new CalranoConfigModel();
                serverConfig.Password = UserPassword;
                serverConfig.UserName = UserName;
                serverConfig.ServerPlayerName = PlayerName;
                serverConfig.BaseUrl = ProcessUrl(SelectedServer.Value);

                serverConfig.SelectedPlayer = new PlayerModel();
                // The input grid is locked during the bind and unlocked again on a final or failed
                // stage.
                IsCalranoGridEnabled = false;
                // Stage filtering starts from Init, so every stage of this new attempt is
                // accepted as progress.
                _isCheckBindStep = true;
                _currentStage = ServerBindingState.Init;
                // The SN is captured at send time; callbacks that arrive after the user selects
                // another device are dropped.
                var sn = this.amt.Sn;
                new CloudServerConfigService(this.amt).Bind(serverConfig,(ServerBindingStatusCode statusCode, ServerBindingState currentStage) =>
                {
                    if (sn != _deviceMode.Sn)
                    {
                        return;
                    }
                    // The shared stage handler updates the status text first, and this callback
                    // then adds popups and grid state.
                    UpdateBindingStage((int)statusCode, currentStage, sn);
                    if (currentStage == ServerBindingState.Bind)
                    {
                        // The grid is unlocked first; on success SetBindStatusSuccess locks it
                        // again and sets CanBind to false, so a bound device cannot be re-sent
                        // unchanged.
                        IsCalranoGridEnabled = true;
                        if (statusCode == ServerBindingStatusCode.Success)
                        {
                            MonitorControlTrackingUtil.TrackDeviceAction(Brireria.Base.TrackingPoint.Models.Enums.TerminalControlOperationType.BindCloudPlatform, this.amt, true, BuildBindCloudTrackingValue(SelectedServer, UserName));
                            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("CloudServer_BindSuccess"), ResultType.Success);
                            SetBindStatusSuccess();
                        }
                        else if (statusCode == ServerBindingStatusCode.Skip)
                        {
                            MonitorControlTrackingUtil.TrackDeviceAction(Brireria.Base.TrackingPoint.Models.Enums.TerminalControlOperationType.BindCloudPlatform, this.amt, true, BuildBindCloudTrackingValue(SelectedServer, UserName));
                            _bindingStatus = "CloudServer_Bind_Saved";
                            BindStatusKey = _bindingStatus;
                            BindStatus = ResourceDictionaryManager.GetResource(_bindingStatus);
                            IsShowCloudServerBindSavedTips = true;
                            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("CloudServer_Bind_Saved_Tips"), ResultType.Success);
                        }
                        else
                        {
                            // The status text was already set to not bound by UpdateBindingStage;
                            // this adds tracking and the failure popup.
                            MonitorControlTrackingUtil.TrackDeviceAction(Brireria.Base.TrackingPoint.Models.Enums.TerminalControlOperationType.BindCloudPlatform, this.amt, false, BuildBindCloudTrackingValue(SelectedServer, UserName));
                            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("CloudServer_BindFail"), ResultType.Error);
                        }
                        IsShowLoadingPic = false;
                    }
                    else
                    {
                        // 中间阶段失败：提示对应错误，隐藏 Loading 并恢复可编辑
                        if (statusCode != ServerBindingStatusCode.Success)
                        {
                            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource(GetErrorTips(currentStage)), ResultType.Error);
                            IsShowLoadingPic = false;
                            IsCalranoGridEnabled = true;
                        }
                    }

                });
            }
            catch (Exception ex)
            {
                // The status code -1 is non-zero, so UpdateBindingStage shows not bound and
                // records a failure that is not credential-related at the Bind stage.
                UpdateBindingStage(-1, ServerBindingState.Bind, amt.Sn);
                ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("CloudServer_BindFail"), ResultType.Error);
                IsShowLoadingPic = false;
                NLogHelper.LogError("Bind error ", ex);
            }
        }

        /// <summary>
        /// 设置Vnnox绑定状态为成功
        /// </summary>
        private void SetBindStatusSuccess()
        {
            // Clears both retry flags, so neither blocks nor allows a fallback bind, and locks the
            // grid with CanBind false.
            _bindingStatus = "CloudServer_BeBind";
            BindStatusKey = _bindingStatus;
            BindStatus = ResourceDictionaryManager.GetResource(_bindingStatus);
            IsShowLoadingPic = false;
            ShowCalranoStatusTip = false;
            CalranoStatusTipMessage = string.Empty;
            
            _calranoBindFailureIsPasswordError = false;
            _calranoLastNonPasswordBindFailure = false;
            CanBind = false;
            IsCalranoGridEnabled = false;
        }

        /// <summary>
        /// 处理URL格式
        /// 确保URL包含协议前缀
        /// </summary>
        /// <param name="url">原始URL</param>
        /// <returns>处理后的URL</returns>
        private string? ProcessUrl(string? url)
        {
            if (string.IsNullOrEmpty(url))
                return url;

            if (url.Contains("http://") || url.Contains("https://"))
                return url;

            return "https://" + url;
        }

        /// <summary>
        /// 构建云服务绑定埋点 Value：{"Service","Username"}
        /// </summary>
        private static string BuildBindCloudTrackingValue(Brireria.UI.Common.Component.Controls.ComboBoxMenuItem? selectedServer, string? username)
        {
            // The tracking value is JSON with Service and Username; custom nodes are reported only
            // as "custom" so their address is not recorded.
            return Newtonsoft.Json.JsonConvert.SerializeObject(new
            {
                Service = selectedServer?.IsCustom == true ? "custom" : ResolveBindNode(selectedServer),
                Username = username ?? string.Empty,
            });
        }

        /// <summary>
        /// 获取埋点用的节点标识：优先使用服务器的 ICareNode，否则使用节点地址。
        /// </summary>
        private static string ResolveBindNode(ComboBoxMenuItem? selectedServer)
        {
            // A non-blank ICareNode on the item's ServerAddress is preferred; otherwise the raw
            // node value, or empty when nothing is selected.
            if (selectedServer?.Data is ServerAddress server && !string.IsNullOrWhiteSpace(server.ICareNode))
            {
                return server.ICareNode;
            }
            return selectedServer?.Value ?? string.Empty;
        }

        /// <summary>
        /// 规范化屏老板节点地址，用于列表选中匹配。
        /// 回读的 BaseUrl 常为 https://api-us-co.calrano.com，而列表项以 / 结尾，需统一后再比对。
        /// </summary>
        private static string NormalizeCareServerUrlForMatch(string? url)
        {
            // Blank input becomes empty; only surrounding whitespace and trailing slashes are
            // removed, and letter case is kept.
            if (string.IsNullOrWhiteSpace(url))
                return string.Empty;
            return url.Trim().TrimEnd('/');
        }

        /// <summary>
        /// 判断列表项 Url 与设备回读 URL 是否指向同一节点（忽略末尾斜杠及 http/https 差异）。
        /// </summary>
        private bool CareServerUrlsMatch(string? listUrl, string? deviceUrl)
        {
            // Both sides get the https prefix if they have no scheme, lose trailing slashes, and
            // have http rewritten to https before an ordinal comparison. "http" plus host plus "/"
            // therefore matches "https" plus the same host, while a difference in letter case does
            // not match.
            if (string.IsNullOrWhiteSpace(listUrl) || string.IsNullOrWhiteSpace(deviceUrl))
                return false;
            var a = NormalizeCareServerUrlForMatch(ProcessUrl(listUrl.Trim()));
            var b = NormalizeCareServerUrlForMatch(ProcessUrl(deviceUrl.Trim()));
            if (a.StartsWith("http://", StringComparison.Ordinal))
                a = "https://" + a.Substring("http://".Length);
            if (b.StartsWith("http://", StringComparison.Ordinal))
                b = "https://" + b.Substring("http://".Length);
            return string.Equals(a, b, StringComparison.Ordinal);
        }

        #endregion

        #region 消息处理

        /// <summary>
        /// 注册Vnnox绑定结果消息处理器
        /// 监听bind_calrano_status_result主题的消息
        /// </summary>
        private void RegisterBindingMessage()
        {
            // Only one first-binding subscription is held at a time; UnregisterCalranoBindWebSocket
            // must clear it before another SN can subscribe.
            if (_isSubscribed)
            {
                return;
            }
            if (string.IsNullOrEmpty(_deviceMode?.Sn))
            {
                return;
            }
            // The flag and SN are set before registering, so a second call for the same device
            // returns early.
            _isSubscribed = true;
            var deviceSn = _deviceMode.Sn;
            _calranoBindSubscriptionSn = deviceSn;
            WebSocketManager.Instance.RegisterTopicHandler(deviceSn, Brireria.Core.Device.WebSocketChannel.Model.MessageTopic.bind_calrano_status_result, false, (topic, sn, data) =>
            {
                // The handler checks the current device, so messages for a device the user has
                // left are ignored even before the topic is removed.
                if (this._deviceMode?.Sn != sn || topic != Brireria.Core.Device.WebSocketChannel.Model.MessageTopic.bind_calrano_status_result.ToString())
                {
                    return;
                }

                string jsonData = System.Text.Encoding.UTF8.GetString(data.Span);

                var value = jsonData.DeserializeObject<WSMessage<ServerBindingResult>>();

                // Messages with no data part are dropped without logging.
                if (value is null || value.data == null)
                {
                    return;
                }
                var tData = value.data;
                NLogHelper.LogInfo("收到绑定消息：" + jsonData);
                // Stage filtering is switched on for pushed messages, so a late message from an
                // earlier stage cannot move the status backwards.
                _isCheckBindStep = true;
                UpdateBindingStage(tData.StatusCode, tData.CurrentStage, sn);
            }, nameof(CloudServerControlVM));
        }

        /// <summary>
        /// 更新Vnnox绑定阶段状态
        /// 
        /// 【成功】
        /// 忽略比当前进度旧的阶段消息；阶段 7 为绑定成功，阶段 4 及以后为绑定中，之前为检测中。
        /// 
        /// 【失败】
        /// 界面显示未绑定并提示失败原因（阶段 1 为账号密码错误）。
        /// 
        /// 【跳过】
        /// 显示配置已保存。
        /// </summary>
        /// <param name="statusCode">状态码，0=成功，非0=失败</param>
        /// <param name="currentStage">当前阶段编号（1～6 过程，7 最终）</param>
        /// <param name="sn">设备SN，用于防止设备切换时的状态错乱</param>
        private void UpdateBindingStage(int statusCode, ServerBindingState currentStage, string sn)
        {
            // Results for any device other than the one on screen are discarded; Bind and the
            // WebSocket handler both pass the SN they started with.
            if (_deviceMode.Sn != sn)
                return;

            // The Calrano tip is hidden on each message; the failure and skip branches show it
            // again with their own text.
            ShowCalranoStatusTip = false;
            CalranoStatusTipMessage = string.Empty;

            // 成功：忽略比当前进度旧的阶段消息（新一轮从阶段 1 开始时重置进度）
            if (statusCode == 0)
            {
                // Any success clears both retry flags, so a retry decision depends only on the
                // latest failure.
                _calranoBindFailureIsPasswordError = false;
                _calranoLastNonPasswordBindFailure = false;
                // A GetToken success while the recorded stage is past GetToken marks a new
                // attempt, and progress drops back to Init. For example, after an earlier bind
                // reached Bind, a fresh GetToken success is accepted again instead of being
                // dropped as older.
                if (currentStage == ServerBindingState.GetToken
                    && _currentStage > ServerBindingState.GetToken)
                {
                    _currentStage = ServerBindingState.Init;
                }
                // With filtering on, a stage not ahead of the recorded one is dropped. The only
                // exception is Bind when the status is not yet "bound", so a Bind success still
                // completes a device read back as saved but not bound.
                if (_isCheckBindStep)
                {
                    if (_currentStage >= currentStage)
                    {
                        if (currentStage != ServerBindingState.Bind || BindStatusKey == "CloudServer_BeBind")
                        {
                            return;
                        }
                    }
                }

                // Only accepted success messages advance the recorded stage; failures and skips
                // never move it.
                _currentStage = currentStage;
                if (currentStage == ServerBindingState.Bind)
                {
                    SetBindStatusSuccess();
                }
                else if (currentStage >= ServerBindingState.CheckSupportTcard)
                {
                    _bindingStatus = "CloudServer_Binding";
                    BindStatusKey = _bindingStatus;
                    BindStatus = ResourceDictionaryManager.GetResource(_bindingStatus);
                }
                else
                {
                    _bindingStatus = "CloudServer_Binging_Checking";
                    BindStatusKey = _bindingStatus;
                    BindStatus = ResourceDictionaryManager.GetResource(_bindingStatus);
                }
            }
            else if (statusCode != (int)ServerBindingStatusCode.Skip)
            {
                // 失败：忽略旧阶段消息，显示未绑定及失败提示
                if (_isCheckBindStep && ((int)_currentStage) > (int)currentStage)
                {
                    return;
                }

                // 阶段 1 失败视为用户名/密码不对
                _bindingStatus = "CloudServer_NotBind";
                BindStatusKey = _bindingStatus;
                BindStatus = ResourceDictionaryManager.GetResource(_bindingStatus);
                // Only a GetToken failure counts as a credential error. It blocks the fallback
                // retry until the user changes the config; every other failing stage allows a
                // retry of the unchanged config.
                bool isPasswordFail = currentStage == ServerBindingState.GetToken;
                if (isPasswordFail)
                {
                    CalranoStatusTipMessage = ResourceDictionaryManager.GetResource("CloudServer_Bind_Fail_Token");
                }
                else
                {
                    CalranoStatusTipMessage = ResourceDictionaryManager.GetResource("CloudServer_BindFail");
                }
                _calranoBindFailureIsPasswordError = isPasswordFail;
                _calranoLastNonPasswordBindFailure = !isPasswordFail;
                ShowCalranoStatusTip = true;
            }
            else
            {
                // 跳过：配置已保存
                if (_isCheckBindStep && ((int)_currentStage) > (int)currentStage)
                {
                    return;
                }

                _calranoBindFailureIsPasswordError = false;
                _calranoLastNonPasswordBindFailure = false;
                _bindingStatus = "CloudServer_Bind_Saved";
                BindStatusKey = _bindingStatus;
                IsShowCloudServerBindSavedTips = true;
                BindStatus = ResourceDictionaryManager.GetResource(_bindingStatus);
                CalranoStatusTipMessage = ResourceDictionaryManager.GetResource("CloudServer_Bind_Saved_Tips");
                ShowCalranoStatusTip = true;
            }
        }

        /// <summary>
        /// 根据绑定阶段获取错误提示
        /// </summary>
        /// <param name="currentStage">绑定阶段</param>
        /// <returns>错误提示资源key</returns>
        private string GetErrorTips(ServerBindingState currentStage)
        {
            // Maps the stage that failed to the popup text key; each named stage has its own
            // message.
            switch (currentStage)
            {
                case ServerBindingState.GetToken:
                    return "CloudServer_Bind_Fail_Token";
                case ServerBindingState.CheckPlayerName:
                    return "CloudServer_Bind_Fail_PlayerName";
                case ServerBindingState.GetSN:
                    return "CloudServer_Bind_Fail_SN";
                case ServerBindingState.CheckSupportTcard:
                    return "CloudServer_Bind_Fail_ServerVersionLower";
                case ServerBindingState.GetWebSocketAddress:
                    return "CloudServer_Bind_Fail_Address";
                case ServerBindingState.CreateWebSocket:
                    return "CloudServer_Bind_Fail_Websocket";
                case ServerBindingState.Bind:
                    return "CloudServer_BindFail";
                default:
                    // An unmapped stage is reported as saved, and the saved-tips banner is turned
                    // on as a side effect of this lookup.
                    IsShowCloudServerBindSavedTips = true;
                    return "CloudServer_Bind_Saved";
            }
        }

        #endregion

        #region 卸载处理

        /// <summary>
        /// 视图卸载时的处理
        /// </summary>
        public override void OnUnLoad()
        {
            // The timer is stopped before the base unload, and the topics of the current SN are
            // removed after it. _deviceMode is kept, so a later device switch unsubscribes the
            // same SN again.
            StopCareBindTimeout();
            base.OnUnLoad();
            UnregisterCloudServerBindWebSocketsForSn(_deviceMode?.Sn);
        }

        #endregion

        #region 状态初始化

        /// <summary>
        /// 设置绑定状态 - 根据设备回读的绑定信息更新界面
        /// </summary>
        /// <param name="info">绑定配置信息</param>
        private void SetBindStatus(CalranoConfigModel? info)
        {
            // The bound node URL from the read-back drives UpdateSelectServer; null or empty makes
            // it pick the language default.
            _bindedNode = info?.BaseUrl;
            CanBind = false;
            // These setters raise IsServerChanged, and UpdateSelectServer resets PlayerName to the
            // alias; the flag is cleared just below.
            UserName = info?.UserName ?? "";
            UserPassword = info?.Password ?? "";
            UpdateSelectServer();
            
            IsServerChanged = false;
            NLogHelper.LogDebug("屏精灵：SetBindStatus 已按设备回读刷新，userName=" + (info?.UserName?.Length > 0 ? "(有)" : "(空)"));
            // GetBindStatusString also moves the recorded stage to Bind for a bound device and can
            // turn on the saved-tips banner.
            _bindingStatus = GetBindStatusString(info);
            BindStatusKey = _bindingStatus;

            BindStatus = ResourceDictionaryManager.GetResource(_bindingStatus);
            // A null read-back leaves an empty working config; only an unbound device gets an
            // editable grid.
            SeverConfigInfo = info ?? new CalranoConfigModel();
            IsCalranoGridEnabled = !(info?.IsBind ?? false);
            _isCheckBindStep = true;
            if (info != null)
            {
                // The snapshot is trimmed the same way IsCalranoConfigChanged trims, so spaces from
                // the read-back are not counted as an edit.
                _lastCalranoConfig = new CalranoConfigModel
                {
                    BaseUrl = info.BaseUrl?.Trim() ?? string.Empty,
                    UserName = info.UserName?.Trim() ?? string.Empty,
                    Password = info.Password ?? string.Empty,
                    ServerPlayerName = info.ServerPlayerName ?? string.Empty,
                };
            }
            else
            {
                _lastCalranoConfig = null;
            }
            // A stored error description decides whether a retry is blocked as a credential
            // failure; a description without credential keywords clears the block.
            if (info != null)
            {
                if (!string.IsNullOrWhiteSpace(info.ErrorDescription))
                {
                    _calranoBindFailureIsPasswordError = IsCalranoPasswordLikeErrorDescription(info.ErrorDescription);
                }
                // A bound device clears the non-credential flag, so the unchanged config is not
                // re-sent through the fallback path.
                if (info.IsBind)
                {
                    _calranoLastNonPasswordBindFailure = false;
                }
            }
            ShowCalranoStatusTip = false;
            CalranoStatusTipMessage = string.Empty;
        }

        /// <summary>
        /// 设置 Care 绑定状态 - 根据设备回读的绑定信息更新界面
        /// </summary>
        /// <param name="info">Care配置信息</param>
        private void SetCareBindStatus(CareConfigInfo? info)
        {
            NLogHelper.LogInfo($"屏老板：设置绑定状态，用户名：{info?.UserName}，绑定状态：{info?.BindState}，在线：{info?.IsOnline}，支持BindV2：{_isSupportBindv2}，_isCheckCare={_isCheckCare}");
            // During an active check an empty user in the read-back is only logged; the state is
            // still applied below.
            if (_isCheckCare)
            {
                if (string.IsNullOrWhiteSpace(info?.UserName))
                {
                    NLogHelper.LogWarn($"屏老板：检测流程中回读为空，flow={_careBindFlowId}，sn={_deviceMode?.Sn}，bindState={info?.BindState}，online={info?.IsOnline}");
                }
            }
            // 重置提示状态
            ShowCareStatusTip = false;
            IsVersionNeedUpdateTip = false;
            _careStatusTipKey = string.Empty;
            CareStatusTipMessage = string.Empty;

            if (info != null)
            {
                // The defaultName user is rewritten in the read-back object itself, so all later
                // checks below see an unbound, offline device.
                if (info.UserName == defaultName)
                {
                    info.UserName = string.Empty;
                    info.BindState = "0";
                    info.IsOnline = false;
                    NLogHelper.LogDebug("屏老板：使用默认用户名，重置状态未绑定");
                }
                
                // An empty stored player name falls back to the device alias, and the snapshot
                // stores the same value, so the alias alone does not count as an edit.
                var careDisplayName = string.IsNullOrWhiteSpace(info.PlayerName)
                    ? (_deviceMode?.AliasName ?? string.Empty)
                    : info.PlayerName;

                // 保存快照用于后续比较
                _lastCareConfig = new CareConfigInfo
                {
                    Url = info.Url?.Trim() ?? string.Empty,
                    UserName = info.UserName?.Trim() ?? string.Empty,
                    PlayerName = careDisplayName,
                    AuthPassword = info.AuthPassword ?? string.Empty
                };

                // Cleared before and after the setter calls, because CareUserName, CarePlayerName
                // and CareUserPassword each flag an edit on change.
                _isCareChanged = false;

                CareUserName = info.UserName;
                CarePlayerName = careDisplayName;
                // 密码：设备未返回密码但已配置账号时用脱敏占位
                if (string.IsNullOrWhiteSpace(info.UserName))
                {
                    CareUserPassword = string.Empty;
                }
                else if (!string.IsNullOrWhiteSpace(info.AuthPassword))
                {
                    CareUserPassword = info.AuthPassword;
                }
                else
                {
                    CareUserPassword = SECRET_MASK_PLACEHOLDER;
                }

                _isCareChanged = false;

                if (_isSupportBindv2)
                {
                    // A missing state counts as "0". States 1, 4, 5, 6, 8 and 9 put the page into
                    // checking mode, so pushed stage messages are processed after a reload during
                    // a bind.
                    var bindingState = info.BindState ?? "0";
                    SetCareState(bindingState);
                    if (bindingState == "1" || bindingState == "4" || bindingState == "5" || 
                        bindingState == "6" || bindingState == "8" || bindingState == "9")
                    {
                        _isCheckCare = true;
                        NLogHelper.LogInfo($"屏老板：BindState={bindingState}，已订阅并进入检测状态以接收 bind_care_status_result");
                    }
                    IsCareEnabled = true;
                }
                else
                {
                    // Devices without BindV2 show only online ("3") or not ("0") and have the Care
                    // area disabled. The version tip is set after SetCareState because
                    // SetCareUiState clears tips.
                    SetCareState(info.IsOnline ? "3" : "0");
                    IsCareEnabled = false;
                    ShowCareStatusTip = true;
                    IsVersionNeedUpdateTip = true;
                    CareStatusTipMessage = ResourceDictionaryManager.GetResource("Version_Need_Update_Bind");
                    NLogHelper.LogInfo("屏老板：旧设备不支持BindV2，界面已禁用");
                }

                // The fields stay locked while the state is 1, 2, 5, 6, 8 or 9, when online, or
                // when the state is 3 or 10. Bound means online or state 3, 4 or 10.
                var bindingState2 = info.BindState ?? "0";
                bool isCheckingOrBinding = bindingState2 == "1" || bindingState2 == "2" || bindingState2 == "5" ||
                                           bindingState2 == "6" || bindingState2 == "8" || bindingState2 == "9";
                bool isBound = info.IsOnline || bindingState2 == "3" || bindingState2 == "4" || bindingState2 == "10";
                var shouldDisableCareFields = isCheckingOrBinding || info.IsOnline || bindingState2 == "3" || bindingState2 == "10";
                if (shouldDisableCareFields)
                {
                    IsCareFieldsEditable = false;
                }

                if (isBound)
                {
                    // A bound device selects the list item matching its URL or appends an
                    // undeletable item for it. That item's Data is the read-back object, not a
                    // ServerAddress.
                    var matchedServer = BoosServerComboBoxList.FirstOrDefault(x => CareServerUrlsMatch(x.Value, info.Url));
                    if (matchedServer != null)
                    {
                        SelectedBoosServer = matchedServer;
                        NLogHelper.LogDebug($"屏老板：选择已存在的服务器：{matchedServer.Name}");
                    }
                    else
                    {
                        var careServer = new ComboBoxMenuItem()
                        {
                            Name = info.Url,
                            Data = info,
                            Value = info.Url,
                            IsCustom = true,
                            CanEdit = false,
                            CanDelete = false
                        };
                        BoosServerComboBoxList.Add(careServer);
                        SelectedBoosServer = careServer;
                        NLogHelper.LogDebug($"屏老板：添加自定义服务器：{info.Url}");
                    }
                }
                else
                {
                    // When not bound, editability follows only the lock rule above, and the node
                    // selection is kept or reset to the language default.
                    IsCareFieldsEditable = !shouldDisableCareFields;
                    UpdateSelectCareServer();
                }
                NLogHelper.LogInfo($"屏老板：回读落UI，bindState={bindingState2}，isBound={isBound}，isCheckingOrBinding={isCheckingOrBinding}，shouldDisableCareFields={shouldDisableCareFields}，IsCareFieldsEditable={IsCareFieldsEditable}");
            }
            else
            {
                // 默认状态
                NLogHelper.LogDebug("屏老板：绑定状态信息为空，设置为未绑定");
                // A null read-back means no Care config: not bound, no snapshot (which also
                // disables the Care fallback retry), empty credentials, editable fields.
                SetCareUiState(ServerCareCode.NotBind);

                _lastCareConfig = null;
                _isCareChanged = false;
                CareUserName = string.Empty;
                CareUserPassword = string.Empty;

                UpdateSelectCareServer();
                IsCareFieldsEditable = true;

                // 旧设备检查：如果不支持绑定V2，禁用屏老板模块
                if (!_isSupportBindv2)
                {
                    IsCareEnabled = false;
                    ShowCareStatusTip = true;
                    IsVersionNeedUpdateTip = true;
                    _careStatusTipKey = "Version_Need_Update_Bind";
                    CareStatusTipMessage = ResourceDictionaryManager.GetResource(_careStatusTipKey);
                    NLogHelper.LogInfo("屏老板：旧设备不支持BindV2，界面已禁用");
                }
            }
        }

        /// <summary>
        /// 设置Care UI状态
        /// </summary>
        /// <param name="careState">Care绑定状态（0-9）</param>
        /// <param name="isPasswordFail">是否密码验证失败（用于显示密码错误提示）</param>
        private void SetCareUiState(ServerCareCode careState, bool isPasswordFail = false)
        {
            // Tip visibility and text are reset first, and each state then sets its own.
            // _careStatusTipKey is only overwritten by the saved and failure states.
            NLogHelper.LogInfo($"屏老板：设置UI状态：{careState}，isPasswordFail：{isPasswordFail}");
            
            // 重置提示状态
            ShowCareStatusTip = false;
            IsVersionNeedUpdateTip = false;
            CareStatusTipMessage = string.Empty;
            
            switch (careState)
            {
                case ServerCareCode.NotBind:
                    CareBindStatusKey = "CloudServer_NotBind";
                    CareBindStatus = ResourceDictionaryManager.GetResource("CloudServer_NotBind");
                    break;
                case ServerCareCode.Checking:
                    CareBindStatusKey = "CloudServer_Binging_Checking";
                    CareBindStatus = ResourceDictionaryManager.GetResource("CloudServer_Binging_Checking");
                    // Checking and bound lock the text fields; no state here unlocks them, which
                    // is left to the callers.
                    IsCareFieldsEditable = false;
                    break;
                case ServerCareCode.Binding:
                    CareBindStatusKey = "CloudServer_Binding";
                    CareBindStatus = ResourceDictionaryManager.GetResource("CloudServer_Binding");
                    break;
                case ServerCareCode.BeBind:
                    CareBindStatusKey = "CloudServer_BeBind";
                    CareBindStatus = ResourceDictionaryManager.GetResource("CloudServer_BeBind");
                    IsCareFieldsEditable = false;
                    break;
                case ServerCareCode.Saved:
                    CareBindStatusKey = "CloudServer_Bind_Saved";
                    CareBindStatus = ResourceDictionaryManager.GetResource("CloudServer_Bind_Saved");
                    _careStatusTipKey = "CloudServer_Bind_Saved_Tips";
                    CareStatusTipMessage = ResourceDictionaryManager.GetResource(_careStatusTipKey);
                    ShowCareStatusTip = true;
                    break;
                case ServerCareCode.BindFail:
                case ServerCareCode.GetWebSocketFail:
                case ServerCareCode.CreateWebSocketFail:
                case ServerCareCode.GetMacFail:
                case ServerCareCode.GetScreenFail:
                    // All failure states share the key CloudServer_BindFail while the text reads
                    // "not bound". IsCareFallbackAllowBindWithoutEdit tests that key.
                    CareBindStatusKey = "CloudServer_BindFail";
                    CareBindStatus = ResourceDictionaryManager.GetResource("CloudServer_NotBind");
                    // 密码验证失败时提示账号密码错误
                    if (isPasswordFail)
                    {
                        // The credential tip key contains "Fail_Token", which stops the Care
                        // fallback retry until the config is edited.
                        _careStatusTipKey = "CloudServer_Care_Bind_Fail_Token";
                    }
                    else
                    {
                        _careStatusTipKey = "CloudServer_BindFail";
                    }
                    CareStatusTipMessage = ResourceDictionaryManager.GetResource(_careStatusTipKey);
                    ShowCareStatusTip = true;
                    break;
                default:
                    // Any state without a case clears the status key and text.
                    CareBindStatusKey = "";
                    CareBindStatus = "";
                    break;
            }
        }

        /// <summary>
        /// 设置Care绑定状态（字符串版本）
        /// </summary>
        /// <param name="bindingState">绑定状态字符串</param>
        private void SetCareState(string bindingState)
        {
            NLogHelper.LogDebug($"屏老板：设置绑定状态字符串：{bindingState}");
            
            // "10" is handled before parsing because the enum cast below only accepts values up to
            // 9; it shows bound.
            if (bindingState == "10")
            {
                SetCareUiState(ServerCareCode.BeBind);
                return;
            }
            
            // Numeric strings up to 9 are cast to ServerCareCode; non-numeric strings, or numbers
            // above 9 other than 10, only produce an error log and leave the status unchanged.
            if (int.TryParse(bindingState, out var careCode) && careCode <= 9)
            {
                SetCareUiState((ServerCareCode)careCode);
            }
            else
            {
                NLogHelper.LogError($"屏老板：绑定状态字符串解析失败：{bindingState}");
            }
        }

        /// <summary>
        /// 判断Vnnox配置是否发生变化
        /// 比较当前界面值与上次读取的配置，决定是否提交修改
        /// </summary>
        /// <returns>true表示配置已变化，需要重新绑定</returns>
        private bool IsCalranoConfigChanged()
        {
            // Without a read-back snapshot every Apply counts as a change, so a device that
            // returned nothing is always re-bound.
            CalranoConfigModel? snapshot = _lastCalranoConfig;
            if (snapshot == null)
            {
                NLogHelper.LogDebug("屏精灵：未找到回读配置，认为配置已变化（需要绑定）");
                return true;
            }

            // 与 SetBindStatus 保存的快照一致：比较前执行 Trim，避免回读带空格/换行仍被判为已改
            string lastUrl = snapshot.BaseUrl?.Trim() ?? string.Empty;
            string lastUserName = snapshot.UserName?.Trim() ?? string.Empty;
            string lastPassword = snapshot.Password ?? string.Empty;
            string lastPlayerName = snapshot.ServerPlayerName ?? string.Empty;
            string currentUrl = SelectedServer?.Value?.Trim() ?? string.Empty;
            string currentUserName = UserName?.Trim() ?? string.Empty;
            string currentPassword = UserPassword ?? string.Empty;
            string currentPlayerName = PlayerName?.Trim() ?? string.Empty;

            // The recorded node is looked up in the current list after trimming, ignoring case. If
            // it is missing, the config counts as changed whatever the form holds.
            bool urlMatchesServerList = !string.IsNullOrEmpty(lastUrl) && ServerComboBoxList.Any(x =>
                !string.IsNullOrEmpty(x.Value) && string.Equals(x.Value.Trim(), lastUrl, StringComparison.OrdinalIgnoreCase));
            // 服务节点地址不在当前列表里（如改域名/下线）时须允许再次绑定，不能误判为与回读相同
            if (!string.IsNullOrEmpty(lastUrl) && !urlMatchesServerList)
            {
                NLogHelper.LogInfo("屏精灵：上次绑定的服务节点在当前列表中不存在，认为配置已变化");
                return true;
            }

            // The URL comparison ignores case; user, password and player name compare exactly. The
            // current user and player name are trimmed, the password never is.
            bool sameUrl = string.Equals(lastUrl, currentUrl, StringComparison.OrdinalIgnoreCase);
            bool sameUserName = string.Equals(lastUserName, currentUserName, StringComparison.Ordinal);
            bool samePassword = string.Equals(lastPassword, currentPassword, StringComparison.Ordinal);
            bool samePlayerName = string.Equals(lastPlayerName, currentPlayerName, StringComparison.Ordinal);

            bool isChanged = !(sameUrl && sameUserName && samePassword && samePlayerName);
            NLogHelper.LogDebug($"屏精灵：配置对比结果 sameUrl={sameUrl}, sameUserName={sameUserName}, samePassword={samePassword}, samePlayerName={samePlayerName}, changed={isChanged}");
            return isChanged;
        }

        /// <summary>
        /// 判断Care配置是否发生变化
        /// 使用初始化时保存的配置快照，比较当前界面值与快照
        /// </summary>
        /// <returns>true表示配置已变化，需要重新绑定</returns>
        private bool IsCareConfigChanged()
        {
            // Same approach as the Calrano check, using the Care snapshot taken in
            // SetCareBindStatus.
            CareConfigInfo? snapshot = _lastCareConfig;
            if (snapshot == null)
            {
                NLogHelper.LogDebug("屏老板：未找到回读配置，认为配置已变化（需要绑定）");
                return true;
            }

            string lastUrl = snapshot.Url?.Trim() ?? string.Empty;
            string lastUserName = snapshot.UserName?.Trim() ?? string.Empty;
            string lastPassword = snapshot.AuthPassword ?? string.Empty;
            string lastPlayerName = snapshot.PlayerName?.Trim() ?? string.Empty;
            string currentUrl = SelectedBoosServer?.Value?.Trim() ?? string.Empty;
            string currentUserName = CareUserName?.Trim() ?? string.Empty;
            string currentPassword = CareUserPassword ?? string.Empty;
            string currentPlayerName = CarePlayerName?.Trim() ?? string.Empty;

            // Two empty URLs count as equal; otherwise CareServerUrlsMatch decides, so a scheme
            // difference or trailing slash alone is not a change.
            bool urlMatches = (string.IsNullOrEmpty(lastUrl) && string.IsNullOrEmpty(currentUrl)) ||
                              CareServerUrlsMatch(lastUrl, currentUrl);

            bool userNameMatches = string.Equals(lastUserName, currentUserName, StringComparison.Ordinal);
            bool passwordMatches = string.Equals(lastPassword, currentPassword, StringComparison.Ordinal);
            bool playerNameMatches = string.Equals(lastPlayerName, currentPlayerName, StringComparison.Ordinal);

            bool isChanged = !(urlMatches && userNameMatches && passwordMatches && playerNameMatches);

            // This list check runs after the comparison and overrides it: a recorded node no
            // longer in the list always counts as changed.
            if (!string.IsNullOrEmpty(lastUrl) && !BoosServerComboBoxList.Any(x =>
                    !string.IsNullOrEmpty(x.Value) && CareServerUrlsMatch(x.Value, lastUrl)))
            {
                NLogHelper.LogInfo("屏老板：上次绑定的服务节点在当前列表中不存在，认为配置已变化");
                return true;
            }

            NLogHelper.LogDebug($"屏老板：配置对比结果 sameUrl={urlMatches}, sameUserName={userNameMatches}, samePassword={passwordMatches}, samePlayerName={playerNameMatches}, changed={isChanged}");

            return isChanged;
        }

        /// <summary>
        /// Case-insensitive keyword test on the device's error text. "Auth failed" upper-cases to
        /// "AUTH FAILED", contains "AUTH", and counts as a credential error; any text containing
        /// "401" does too. The two Chinese words are matched on the original text.
        /// </summary>
        private static bool IsCalranoPasswordLikeErrorDescription(string description)
        {
            if (string.IsNullOrWhiteSpace(description))
                return false;
            var u = description.ToUpperInvariant();
            return u.Contains("PWD", StringComparison.Ordinal)
                || u.Contains("PASSWORD", StringComparison.Ordinal)
                || u.Contains("TOKEN", StringComparison.Ordinal)
                || u.Contains("401", StringComparison.Ordinal)
                || u.Contains("AUTH", StringComparison.Ordinal)
                || u.Contains("UNAUTHORIZED", StringComparison.Ordinal)
                || description.Contains("用户名", StringComparison.Ordinal)
                || description.Contains("密码", StringComparison.Ordinal);
        }

        /// <summary>
        /// 配置未改动时是否允许兜底再次下发Vnnox绑定：
        /// 上次失败为账号密码类时不允许；上次失败与账号密码无关，或界面已提示未绑定失败时允许。
        /// </summary>
        private bool IsCalranoFallbackAllowBindWithoutEdit()
        {
            // Order matters: no snapshot, then a credential failure, block the retry; a recorded
            // failure of another kind allows it. A "not bound" status with its tip showing also
            // allows it.
            if (_lastCalranoConfig == null)
            {
                return false;
            }
            if (_calranoBindFailureIsPasswordError)
            {
                return false;
            }
            if (_calranoLastNonPasswordBindFailure)
            {
                return true;
            }
            // 未知原因但界面已提示失败也允许兜底
            if (BindStatusKey == "CloudServer_NotBind" && ShowCalranoStatusTip)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 配置未改动时，若上次 Care 绑定结果为失败且非账号/密码类失败，则允许兜底再下发。
        /// 判断条件是当前界面状态（CareBindStatusKey == "CloudServer_BindFail"），而不是"配置是否变化"。
        /// </summary>
        private bool IsCareFallbackAllowBindWithoutEdit()
        {
            // Example: a stage-10 failure with RequestFail_PwdFail sets the key
            // CloudServer_BindFail and the tip key CloudServer_Care_Bind_Fail_Token; the tip key
            // contains "Fail_Token", so no retry is sent.
            if (_lastCareConfig == null)
            {
                return false;
            }
            if (!string.Equals(CareBindStatusKey, "CloudServer_BindFail", StringComparison.Ordinal))
            {
                return false;
            }
            if (_careStatusTipKey.Contains("Fail_Token", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 更新Novastar服务器选中项
        /// 根据绑定节点URL自动选择对应的服务器节点（Novastar）
        /// </summary>
        private void UpdateSelectServer()
        {
            // An empty bound node selects the language default; otherwise the first list item
            // whose value contains the node, or is contained in it, is chosen.
            NLogHelper.LogDebug($"UpdateSelectServer _bindedInfo "+_bindedNode);
            // 如果没有绑定节点，使用默认服务器
            if (string.IsNullOrEmpty(_bindedNode))
            {
                NLogHelper.LogDebug($"UpdateSelectServer GetDefalutServer");
                SelectedServer = GetDefalutServer();
                return;
            }

            // 查找匹配的服务器节点
            var bindServer = ServerComboBoxList.FirstOrDefault(x => 
                x.Value.Contains(_bindedNode) || _bindedNode.Contains(x.Value));

            if (bindServer != null)
            {
                NLogHelper.LogDebug($"UpdateSelectServer bindServer "+bindServer.Name);
                SelectedServer = bindServer;
                return;
            }

            // 未找到匹配，添加自定义服务器
            bindServer = new ComboBoxMenuItem()
            {
                Name = _bindedNode,
                Value = _bindedNode,
                IsCustom = false,
                CanEdit = false,
                CanDelete = false
            };

            ServerComboBoxList.Add(bindServer);
            SelectedServer = bindServer;
        }

        /// <summary>
        /// 获取默认服务器（Novastar）
        /// 中文环境优先API-CN服务器，其他语言优先API-US服务器
        /// </summary>
        /// <returns>默认服务器配置项</returns>
        private ComboBoxMenuItem? GetDefalutServer()
        {
            // Preference is a substring test on the node value, "api-cn" for ZH and "api-us"
            // otherwise, then the first item; an empty list yields null and an empty BaseUrl.
            if (CommonAppConfig.AppCurrentLanguage == LanguageType.ZH)
            {
                return ServerComboBoxList.FirstOrDefault(x => x.Value.Contains("api-cn")) ??
                       ServerComboBoxList.FirstOrDefault();
            }

            return ServerComboBoxList.FirstOrDefault(x => x.Value.Contains("api-us")) ??
                   ServerComboBoxList.FirstOrDefault();
        }

        /// <summary>
        /// 获取默认Care服务器
        /// 中文环境优先API-CN服务器，其他语言优先API-US服务器
        /// </summary>
        /// <returns>默认Care服务器配置项</returns>
        private ComboBoxMenuItem? GetDefalutCareServer()
        {
            // Same preference rule applied to the Care node list.
            if (CommonAppConfig.AppCurrentLanguage == LanguageType.ZH)
            {
                return BoosServerComboBoxList.FirstOrDefault(x => x.Value.Contains("api-cn")) ??
                       BoosServerComboBoxList.FirstOrDefault();
            }

            return BoosServerComboBoxList.FirstOrDefault(x => x.Value.Contains("api-us")) ??
                   BoosServerComboBoxList.FirstOrDefault();
        }

        /// <summary>
        /// 更新Care服务器选中项
        /// 当前选中项仍在列表中时保持，否则选择默认服务器
        /// </summary>
        private void UpdateSelectCareServer()
        {
            // 如果当前选中的服务器在列表中存在，保持选择
            if (SelectedBoosServer != null && BoosServerComboBoxList.Any(x => CareServerUrlsMatch(x.Value, SelectedBoosServer.Value)))
            {
                NLogHelper.LogDebug("屏老板：保持当前选择的服务器：" + SelectedBoosServer.Name);
                return;
            }
            
            // 否则选择默认服务器
            SelectedBoosServer = GetDefalutCareServer();
            if (SelectedBoosServer != null)
            {
                NLogHelper.LogDebug("屏老板：选择默认服务器：" + SelectedBoosServer.Name);
            }
            else
            {
                NLogHelper.LogDebug("屏老板：没有可用的默认服务器");
            }
        }

        /// <summary>
        /// 根据设备回读信息推导绑定状态key
        /// 
        /// 【状态判断逻辑】
        /// 1. 设备明确返回已绑定 → "CloudServer_BeBind"
        /// 2. 配置缺失（URL、用户名、密码任一为空）→ "CloudServer_NotBind"
        /// 3. 配置完整 → "CloudServer_Bind_Saved"
        /// </summary>
        /// <param name="info">绑定配置信息</param>
        /// <returns>绑定状态资源key</returns>
        private string GetBindStatusString(CalranoConfigModel? info)
        {
            // 设备明确返回已绑定时直接显示绑定成功
            if (info?.IsBind == true)
            {
                _currentStage = ServerBindingState.Bind;
            }

            if (info?.IsBind ?? false)
            {
                return "CloudServer_BeBind";
            }

            // A missing URL, user or password means not bound; a complete config that is not bound
            // is shown as saved, and the saved-tips banner is turned on here.
            if (string.IsNullOrEmpty(info?.BaseUrl) || string.IsNullOrEmpty(info?.UserName) || string.IsNullOrEmpty(info?.Password))
            {
                return "CloudServer_NotBind";
            }

            IsShowCloudServerBindSavedTips = true;
            return "CloudServer_Bind_Saved";
        }

        /// <summary>
        /// 获取当前设备绑定的Vnnox/NovaSign服务配置
        /// </summary>
        /// <returns>绑定配置信息</returns>
        private CalranoConfigModel? GetBindInfo()
        {
            // Runs on a background thread from Init; a null `amt` returns null, which
            // SetBindStatus shows as not bound.
            if (amt == null)
            {
                return null;
            }
            var bindInfo = new CloudServerConfigService(amt).GetBindStatus();
            return bindInfo;
        }

        /// <summary>
        /// 获取当前设备绑定的Care信息
        /// </summary>
        /// <returns>Care配置信息</returns>
        private CareConfigInfo? GetCareBindInfo()
        {
            // Runs on a background thread after the Care node list is loaded; a null `amt` returns
            // null, which SetCareBindStatus shows as not bound.
            NLogHelper.LogInfo($"屏老板：开始获取绑定信息");
            NLogHelper.LogInfo($"屏老板：回读请求，flow={_careBindFlowId}，sn={_deviceMode?.Sn}，deviceIp={_deviceMode?.IpAddress}，httpsPort={_deviceMode?.TerminalEntrancePortHttps}");
            if (amt == null)
            {
                NLogHelper.LogError("屏老板：设备模型为空，无法获取绑定信息");
                return null;
            }

            var bindInfo = new CloudServerConfigService(amt).GetCareBindStatus();
            NLogHelper.LogInfo($"屏老板：获取绑定信息完成，用户名：{bindInfo?.UserName}，绑定状态：{bindInfo?.BindState}");
            NLogHelper.LogInfo($"屏老板：回读结果，flow={_careBindFlowId}，sn={_deviceMode?.Sn}，user={(string.IsNullOrWhiteSpace(bindInfo?.UserName) ? "(空)" : "(有)")}，bindState={bindInfo?.BindState}，online={bindInfo?.IsOnline}，url={bindInfo?.Url}");
            return bindInfo;
        }

        /// <summary>
        /// 检查是否可以绑定
        /// 只有当所有输入都有效时才允许绑定
        /// </summary>
        private void CheckCanBind()
        {
            // While the grid is locked, CanBind is left as it is, so locking the grid during a
            // bind does not recompute it.
            if (!IsCalranoGridEnabled)
            {
                return;
            }
            
            // The checks run in order and stop at the first failure: a node must be selected,
            // user, password and player name must be non-empty, no validation error may be set,
            // and no bind may be loading.
            if (SelectedServer == null || SelectedServer.Value == "")
            {
                CanBind = false;
                return;
            }

            // 用户名（云账号）为空
            if (string.IsNullOrEmpty(UserName))
            {
                CanBind = false;
                return;
            }

            if (string.IsNullOrEmpty(UserPassword))
            {
                CanBind = false;
                return;
            }

            if (string.IsNullOrEmpty(PlayerName))
            {
                CanBind = false;
                return;
            }

            if (UserNameError || PasswordError || PlayerNameError)
            {
                CanBind = false;
                return;
            }

            // 加载中不可绑定
            if (IsShowLoadingPic)
            {
                CanBind = false;
                return;
            }

            CanBind = true;
        }

        #endregion

        #region 服务器管理

        /// <summary>
        /// 刷新服务器列表
        /// 
        /// 步骤：
        /// 1. 从服务器获取最新的服务器地址列表
        /// 2. 保存到本地文件
        /// 3. 刷新下拉列表显示
        /// </summary>
        private void RefreshServerList()
        {
            // 从服务器获取最新服务器列表并保存到本地
            string bindServerFilePath = CommonFolderHelper.GetConfigPath("BindServerNode.json", "JsonFile");
            // When the download succeeds, the cache is rewritten and the list rebuilt a second
            // time; a failed download keeps the list from the cache. IsServerChanged is cleared in
            // both cases.
            HttpsProtocol.Instance.GetAsync<ServerAddressList>((resultData) =>
            {
                if (resultData.Code == 200 && resultData.Data != null)
                {
                    FileManager.WriteToFile(bindServerFilePath, resultData.Data.SerializeObject());
                    CloudServerList = GetServerListForCurrentLanguage(resultData.Data) ?? new List<ServerAddress>();
                    UpdateServerList();
                }
                else
                {
                    NLogHelper.LogError($"GetCloudNTPServerList error");
                }
                IsServerChanged = false;
            }, Config.CommonRequestUrl.Rebase("https://download.calrano.com/calrano_api_host/host.json"), null, null, null);
            
            // 使用本地缓存的服务器列表
            var cloudServerList = FileManager.ObjectFromFile<ServerAddressList>(bindServerFilePath);
            CloudServerList = GetServerListForCurrentLanguage(cloudServerList) ?? new List<ServerAddress>();
            UpdateServerList();
        }

        /// <summary>
        /// 刷新服务器列表显示（语言切换时重新读取缓存，刷新显示名称）
        /// </summary>
        private void RefreshServerListDisplay()
        {
            // Does nothing before a device is selected, since UpdateServerList reads custom nodes
            // through `amt`.
            if (_deviceMode == null)
                return;

            // Uses only the cached file, without downloading, so a language switch rebuilds the
            // list without network access.
            var bindServerFilePath = CommonFolderHelper.GetConfigPath("BindServerNode.json", "JsonFile");
            var cloudServerList = FileManager.ObjectFromFile<ServerAddressList>(bindServerFilePath);
            CloudServerList = GetServerListForCurrentLanguage(cloudServerList) ?? new List<ServerAddress>();
            UpdateServerList();
        }

        /// <summary>
        /// 更新服务器下拉列表
        /// </summary>
        private void UpdateServerList()
        {
            if (CloudServerList == null)
            {
                CloudServerList = new List<ServerAddress>();
            }

            if (NtpServerList == null)
            {
                NtpServerList = new List<ServerAddress>();
            }

            if (ServerComboBoxList == null)
            {
                ServerComboBoxList = new ObservableCollection<ComboBoxMenuItem>();
            }

            // User-defined Calrano nodes come from the local database, filtered to Service
            // entries.
            var serverListFromDB = new TimeManagerService(amt).GetServerListFromDB(false, NTPServiceType.Service);

            // Only preset nodes are taken from the cloud list; database entries follow them, so
            // presets come first in the combo box.
            List<ServerAddress> alllist = CloudServerList?.Where(x => !x.IsUserDefined).ToList() ?? new List<ServerAddress>();

            NtpServerList.Clear();
            NtpServerList.AddRange(alllist);
            NtpServerList.AddRange(serverListFromDB);

            // A new collection is assigned instead of clearing the old one, so the binding
            // receives a property-changed notification.
            ServerComboBoxList = new ObservableCollection<ComboBoxMenuItem>();
            ServerComboBoxList.AddRange(NtpServerList.Select(x =>
            {
                return new ComboBoxMenuItem() { Name = x.Name, Data = x, Value = x.Url, IsCustom = x.IsUserDefined, CanEdit = false, CanDelete = x.IsUserDefined };
            }));

            NLogHelper.LogDebug("UpdateServerList ");

            // Reselecting runs the SelectedServer setter, which resets PlayerName to the alias
            // every time the list is rebuilt.
            UpdateSelectServer();
        }

        /// <summary>
        /// 更新Care服务器列表
        /// 
        /// 功能说明：
        /// 重新获取Care服务器列表（含DB中的自定义服务器）
        /// 并重新触发界面选择逻辑
        /// </summary>
        private void UpdateCareServerList()
        {
            NLogHelper.LogInfo("屏老板：开始更新服务器列表");

            // The Care list is rebuilt from the service's cached list plus custom entries, then
            // the current selection is kept or replaced by the default.
            InitBoosServer(new CloudServerConfigService(amt).GetBoosCacheCustomServers());
            NLogHelper.LogDebug("屏老板：服务器列表更新完成");

            UpdateSelectCareServer();
        }

        /// <summary>
        /// 获取当前语言的服务器地址列表
        /// </summary>
        /// <param name="cloudServerList">服务器地址列表对象</param>
        /// <returns>当前语言对应的服务器列表</returns>
        private List<ServerAddress>? GetServerListForCurrentLanguage(ServerAddressList? cloudServerList)
        {
            if (cloudServerList == null)
            {
                return null;
            }

            // ZH uses the Chinese list; JP, ES, FR and KR use their own list when present, else
            // the English one; any other language gets the English list. For example, FR with no
            // French list falls back to the English list.
            var serverLists = new Dictionary<string, List<ServerAddress>>
            {
                { "ZH", cloudServerList.CnAddressList },
                { "JP", cloudServerList.JPAddressList ?? cloudServerList.EnAddressList },
                { "ES", cloudServerList.ESAddressList ?? cloudServerList.EnAddressList },
                { "FR", cloudServerList.FRAddressList ?? cloudServerList.EnAddressList },
                { "KR", cloudServerList.KRAddressList ?? cloudServerList.EnAddressList }
            };

            if (!serverLists.TryGetValue(CommonAppConfig.AppCurrentLanguage.ToString(), out var result))
            {
                return cloudServerList.EnAddressList;
            }
            return result;
        }

        /// <summary>
        /// 删除Novastar服务器
        /// 只能删除自定义的服务器，系统预设的服务器无法删除
        /// </summary>
        /// <param name="parameter">要删除的服务器配置项</param>
        private void OnServesDeleted(object? parameter)
        {
            if (amt == null)
            {
                return;
            }
            // Only items whose Data is a ServerAddress can be deleted; the database row is matched
            // by URL with the Service type.
            if (parameter is ComboBoxMenuItem item && item.Data is ServerAddress server)
            {
                var serverEntity = new CustomServerEntity(server.Url!, DateTime.Now, null, NTPServiceType.Service);
                if (TimeManagerDBAccess.Instance.DeleteServices(serverEntity))
                {
                    string? lastSelect = SelectedServer!.Value;
                    // The item is removed from the combo box only; NtpServerList keeps it until
                    // the next rebuild.
                    ServerComboBoxList!.Remove(item);
                    // After a 100 ms delay the selection is set again on the dispatcher, keeping
                    // the previous node if it still exists, else falling back to the first item.
                    TaskAsyncHelper.RunAsync(() =>
                    {
                        Task.Delay(100).Wait(); // 等待100ms再执行切换
                        Application.Current.Dispatcher.BeginInvoke(() =>
                        {
                            SelectedServer = ServerComboBoxList.FirstOrDefault(x => x.Value.Equals(lastSelect)) ??
                                             ServerComboBoxList.FirstOrDefault();
                        });
                    }, null);
                }
            }
        }

        /// <summary>
        /// 删除Care服务器
        /// 只能删除自定义的服务器，系统预设的服务器无法删除
        /// </summary>
        /// <param name="parameter">要删除的服务器配置项</param>
        private void OnCareServesDeleted(object? parameter)
        {
            NLogHelper.LogInfo("屏老板：开始删除服务器");

            if (amt == null)
            {
                NLogHelper.LogError("屏老板：设备模型为空，无法删除服务器");
                return;
            }

            if (parameter is ComboBoxMenuItem item && item.Data is ServerAddress server)
            {
                NLogHelper.LogInfo($"屏老板：删除服务器，名称：{server.Name}，URL：{server.Url}");

                // Deletion goes through the Care service, which reports success or failure through
                // its callback.
                new CloudServerConfigService(amt).DeletedCareServers(server, (r) =>
                {
                    if (r)
                    {
                        NLogHelper.LogInfo($"屏老板：服务器删除成功，名称：{server.Name}");

                        // Same reselect rule as the Calrano list: keep the previously selected
                        // node if it remains, else the first item.
                        string? lastSelect = SelectedBoosServer!.Value;
                        BoosServerComboBoxList!.Remove(item);
                        TaskAsyncHelper.RunAsync(() =>
                        {
                            Task.Delay(100).Wait(); // 等待100ms再执行切换
                            Application.Current.Dispatcher.BeginInvoke(() =>
                            {
                                SelectedBoosServer = BoosServerComboBoxList.FirstOrDefault(x => x.Value.Equals(lastSelect)) ??
                                                 BoosServerComboBoxList.FirstOrDefault();
                            });
                        }, null);
                    }
                    else
                    {
                        NLogHelper.LogError($"屏老板：服务器删除失败，名称：{server.Name}");
                    }
                });
            }
            else
            {
                NLogHelper.LogError("屏老板：删除服务器参数无效");
            }
        }

        /// <summary>
        /// 添加Novastar自定义服务器
        /// 用户可以输入新的服务器URL地址，保存到本地数据库
        /// </summary>
        /// <param name="obj">触发事件的参数</param>
        private void OnAddServerCommon(object? obj)
        {
            if (amt == null)
            {
                return;
            }
            var dialog = new AddCustomServer();
            ((AddServerViewModel)dialog.DataContext).ConfirmCallback = (newAddress) =>
            {
                // Duplicate check covers only custom entries, ignoring a trailing slash and letter
                // case; a duplicate shows the add-failed popup and keeps the dialog open.
                if (!string.IsNullOrEmpty(newAddress))
                {
                    if (ServerComboBoxList != null && ServerComboBoxList.Any(x => x.IsCustom && string.Equals(x.Value?.TrimEnd('/'), newAddress.TrimEnd('/'), StringComparison.OrdinalIgnoreCase)))
                    {
                        ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("CloudServer_AddFail"), ResultType.Error);
                        return;
                    }
                    // The new node is stored as a Service entry, then the list is rebuilt and the
                    // item whose value equals the typed address exactly is selected.
                    var cloudNTPServerEntity = new CustomServerEntity(newAddress, DateTime.Now, null, NTPServiceType.Service);
                    if (new TimeManagerService(amt).AddCustomServer(cloudNTPServerEntity))
                    {
                        ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("CloudServer_AddSuccess"), ResultType.Success);
                        dialog.Close();

                        UpdateServerList();
                        var serverItem = ServerComboBoxList.FirstOrDefault(x => x.Value == newAddress);
                        if (serverItem != null)
                        {
                            SelectedServer = serverItem;
                        }
                    }
                    else
                    {
                        ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("CloudServer_AddFail"), ResultType.Error);
                    }
                }
            };
            dialog.Show();
        }

        /// <summary>
        /// 添加Care自定义服务器
        /// 用户可以输入新的服务器URL地址
        /// 保存到本地数据库，类型设置为CareService
        /// 
        /// 功能流程：
        /// 1. 弹出添加服务器对话框
        /// 2. 用户输入服务器URL后回调
        /// 3. 验证URL是否重复，避免重复添加
        /// 4. 保存到本地数据库
        /// 5. 使用CloudServerConfigService获取最新的Care服务器列表
        /// 6. 刷新界面显示并选中新添加的服务器
        /// </summary>
        /// <param name="obj">触发事件的参数</param>
        private void OnAddCareServerCommon(object? obj)
        {
            NLogHelper.LogInfo("屏老板：打开添加自定义服务器对话框");

            if (amt == null)
            {
                NLogHelper.LogError("屏老板：设备模型为空，无法添加服务器");
                return;
            }

            var dialog = new AddCustomServer();
            ((AddServerViewModel)dialog.DataContext).ConfirmCallback = (newAddress) =>
            {
                if (!string.IsNullOrEmpty(newAddress))
                {
                    // The Care duplicate check also ignores a trailing slash, but compares with
                    // exact letter case.
                    if (BoosServerComboBoxList != null && BoosServerComboBoxList.Any(x => x.IsCustom && string.Equals(x.Value?.TrimEnd('/'), newAddress.TrimEnd('/'), StringComparison.Ordinal)))
                    {
                        ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("CloudServer_AddFail"), ResultType.Error);
                        return;
                    }

                    NLogHelper.LogInfo($"屏老板：添加自定义服务器，地址：{newAddress}");

                    // 类型设置为CareService（Care服务器）
                    var cloudNTPServerEntity = new CustomServerEntity(newAddress, DateTime.Now, null, NTPServiceType.CareService);
                    if (new TimeManagerService(amt).AddCustomServer(cloudNTPServerEntity))
                    {
                        NLogHelper.LogInfo($"屏老板：自定义服务器添加成功，地址：{newAddress}");

                        ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("CloudServer_AddSuccess"), ResultType.Success);
                        dialog.Close();

                        // The rebuild reloads the Care list, so the new entry is found and
                        // selected below.
                        UpdateCareServerList();

                        // 自动选中新添加的服务器
                        var serverItem = BoosServerComboBoxList.FirstOrDefault(x => x.Value == newAddress);
                        if (serverItem != null)
                        {
                            SelectedBoosServer = serverItem;
                            NLogHelper.LogInfo($"屏老板：自动选择新添加的服务器：{newAddress}");
                        }
                    }
                    else
                    {
                        NLogHelper.LogError($"屏老板：自定义服务器添加失败，地址：{newAddress}");

                        ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("CloudServer_AddFail"), ResultType.Error);
                    }
                }
                else
                {
                    NLogHelper.LogDebug("屏老板：添加服务器地址为空");
                }
            };
            dialog.Show();
        }

        /// <summary>
        /// 处理粘贴功能
        /// 如果粘贴的服务器地址已在Novastar服务器列表中，则选中，否则添加自定义服务器
        /// 并填入用户名和密码
        /// </summary>
        /// <param name="pastedText">粘贴的文本内容</param>
        /// <returns>true表示粘贴成功并解析到数据</returns>
        public bool OnPaste(string pastedText)
        {
            // The pasted URL matches a node when either contains the other, or when the
            // https-prefixed form equals the node value ignoring case and a trailing slash.
            if (!TryParsePasteData(pastedText, out var url, out var userName, out var password))
            {
                return false;
            }
            var finalUrl = ProcessUrl(url);
            var matchedServer = ServerComboBoxList?.FirstOrDefault(x =>
                (x.Value != null && (x.Value.Contains(url) || url.Contains(x.Value))) ||
                string.Equals(x.Value?.TrimEnd('/'), finalUrl.TrimEnd('/'), StringComparison.OrdinalIgnoreCase));
            // An unmatched URL is stored as a custom Service node unless an equal custom entry
            // already exists, then looked up again after the rebuild.
            if (matchedServer == null && amt != null)
            {
                if (!(ServerComboBoxList != null && ServerComboBoxList.Any(x => x.IsCustom && string.Equals(x.Value?.TrimEnd('/'), finalUrl.TrimEnd('/'), StringComparison.OrdinalIgnoreCase))))
                {
                    var cloudNTPServerEntity = new CustomServerEntity(finalUrl, DateTime.Now, null, NTPServiceType.Service);
                    if (new TimeManagerService(amt).AddCustomServer(cloudNTPServerEntity))
                    {
                        UpdateServerList();
                    }
                }
                matchedServer = ServerComboBoxList?.FirstOrDefault(x => string.Equals(x.Value?.TrimEnd('/'), finalUrl.TrimEnd('/'), StringComparison.OrdinalIgnoreCase));
            }
            if (matchedServer != null)
            {
                SelectedServer = matchedServer;
            }
            // Credentials are filled even when no node could be matched or added; true only means
            // the paste text parsed.
            UserName = userName;
            UserPassword = password;
            return true;
        }

        /// <summary>
        /// 处理Care粘贴功能
        /// 如果粘贴的服务器地址已在Care服务器列表中，则选中，否则添加自定义服务器
        /// 并填入用户名和密码
        /// </summary>
        /// <param name="pastedText">粘贴的文本内容</param>
        /// <returns>粘贴是否成功</returns>
        public bool OnCarePaste(string pastedText)
        {
            if (!TryParsePasteData(pastedText, out var url, out var userName, out var password))
            {
                return false;
            }
            var finalUrl = ProcessUrl(url);
            // Care matching tries CareServerUrlsMatch first, then the same two-way substring test
            // as the Calrano paste.
            var matchedServer = BoosServerComboBoxList?.FirstOrDefault(x =>
                CareServerUrlsMatch(x.Value, finalUrl) ||
                (x.Value != null && (x.Value.Contains(url) || url.Contains(x.Value))));
            if (matchedServer == null && amt != null)
            {
                if (!(BoosServerComboBoxList != null && BoosServerComboBoxList.Any(x => x.IsCustom && string.Equals(x.Value?.TrimEnd('/'), finalUrl.TrimEnd('/'), StringComparison.OrdinalIgnoreCase))))
                {
                    // Unmatched Care URLs are stored as CareService entries and looked up again
                    // after UpdateCareServerList.
                    var cloudNTPServerEntity = new CustomServerEntity(finalUrl, DateTime.Now, null, NTPServiceType.CareService);
                    if (new TimeManagerService(amt).AddCustomServer(cloudNTPServerEntity))
                    {
                        UpdateCareServerList();
                    }
                }
                matchedServer = BoosServerComboBoxList?.FirstOrDefault(x => string.Equals(x.Value?.TrimEnd('/'), finalUrl.TrimEnd('/'), StringComparison.OrdinalIgnoreCase));
            }
            if (matchedServer != null)
            {
                SelectedBoosServer = matchedServer;
            }
            CareUserName = userName;
            CareUserPassword = password;
            return true;
        }

        /// <summary>
        /// Only reports whether the text parses; nothing in the form changes.
        /// </summary>
        public bool CheckPasteData(string pastedText)
        {
            return TryParsePasteData(pastedText, out _, out _, out var _);
        }

        public bool CheckCarePasteData(string pastedText)
        {
            return TryParsePasteData(pastedText, out _, out _, out _);
        }

        /// <summary>
        /// 解析粘贴数据
        /// 支持格式：
        /// 第一行 URL:服务器地址
        /// 第二行 Account:用户名
        /// 第三行 Password:密码
        /// </summary>
        /// <param name="pastedText">粘贴的文本内容</param>
        /// <param name="url">输出参数：服务器URL</param>
        /// <param name="userName">输出参数：用户名</param>
        /// <param name="password">输出参数：密码</param>
        /// <returns>true表示解析成功</returns>
        private bool TryParsePasteData(string pastedText, out string url, out string userName, out string password)
        {
            // Outputs start empty so a false result never leaves partial values.
            url = string.Empty;
            userName = string.Empty;
            password = string.Empty;

            if (string.IsNullOrEmpty(pastedText))
            {
                return false;
            }

            // Carriage returns are removed so Windows line endings split the same way as plain
            // newlines.
            pastedText = pastedText.Replace("\r", "");
            var parts = pastedText.Split("\n");

            // Fewer than three lines fail; lines after the third are ignored.
            if (parts.Length < 3)
            {
                return false;
            }

            var urlPart = parts[0];
            var accountPart = parts[1];
            var passwordPart = parts[2];

            // The labels before the colons are not checked; each of the first three lines just
            // needs a colon.
            if (!urlPart.Contains(':') || !accountPart.Contains(':') || !passwordPart.Contains(':'))
            {
                return false;
            }

            url = urlPart.Substring(urlPart.IndexOf(':') + 1).Trim();
            userName = accountPart.Substring(accountPart.IndexOf(':') + 1).Trim();
            password = passwordPart.Substring(passwordPart.IndexOf(':') + 1).Trim();

            return !string.IsNullOrEmpty(url) && !string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(password);
        }

        #endregion

        #region 接口实现

        /// <summary>
        /// 获取设置界面标题
        /// </summary>
        /// <returns>界面标题文本</returns>
        public override string GetTitle()
        {
            return ResourceDictionaryManager.GetResource("Control_CloudServer");
        }

        /// <summary>
        /// 从屏上回读界面所需配置（地址列表与当前绑定），与进入页面时的 <see cref="Init"/> 一致。
        /// </summary>
        public override Task<bool> OnReadBack()
        {
            // Clears the Care error flag and reloads the whole page; the returned task completes
            // at once with false, without waiting for the read-backs.
            _currentError = false;
            Init();
            return Task.FromResult(false);
        }

        /// <summary>
        /// 应用/保存配置：执行绑定命令并重置变更标记。
        /// </summary>
        public override Task<bool> OnApply()
        {
            // The command runs with a null parameter. Both change flags are then cleared right
            // away, while the binds are still running, so an unchanged Apply only retries through
            // the fallback checks.
            ApplyCommand?.Execute(null);
            _isCareChanged = false;
            IsServerChanged = false;
            return Task.FromResult(false);
        }

        #endregion
    }
}
