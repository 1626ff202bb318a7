/*
 * Runs the main window's startup and toolbar. On load it registers routes and resolves language
 * and theme. It then makes either the self-upgrade page (legacy database migration or playlist
 * duration backfill) or the home page the start route. A background task looks up the cloud node
 * and downloads configuration, then returns to the UI thread to restore the cloud user, refresh
 * watermark and token state, schedule update checks and handle a launch URL. A per-user URL scheme
 * and a single-instance server route links from later launches back here. Toolbar commands cover
 * device tools, high-level login, work mode, theme, language, help, updates and cloud login.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using BLL.Program;
using Base.MessageCenter;
using Config;
using Config.Models;
using Main.Startup;
using Main.View;
using Microsoft.Practices.Composite.Presentation.Commands;
using Microsoft.Win32;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using brireria.Core.Device.Protocol;
using brireria.Core.Program.Protocol;
using Brireria.Base.DB;
using Brireria.Base.FrameRouter.Service;
using Brireria.Base.Log;
using Brireria.Base.TrackingPoint;
using Brireria.Base.TrackingPoint.Helper;
using Brireria.Base.TrackingPoint.Models;
using Brireria.Base.TrackingPoint.Models.Enums;
using Brireria.Base.Uitls;
using Brireria.Base.Utils.Helper;
using Brireria.Base.Utils.Models;
using Brireria.Bll.Model.CheckUpdate;
using Brireria.Bll.Model.Device;
using Brireria.Bll.OldVersionUpgrade;
using Brireria.Bll.Software.CheckUpdate;
using Brireria.Core.CommonConfig.Config;
using Brireria.Core.CommonConfig.Helper;
using Brireria.Core.Program.Helper;
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models.Enums;
using Brireria.Core.Program.Models.JsonModel;
using Brireria.Core.Program.Models.JsonModel.AnalogClockMedia;
using Brireria.Core.Program.Models.JsonModel.ColorfulText;
using Brireria.Core.Program.Models.JsonModel.DataBase;
using Brireria.Core.Program.Models.JsonModel.DigitalClockMedia;
using Brireria.Core.Program.Models.JsonModel.Office;
using Brireria.Core.Program.Models.JsonModel.RichText;
using Brireria.Core.Program.Models.JsonModel.RSS;
using Brireria.Core.Program.Models.JsonModel.Table;
using Brireria.Core.Program.Models.JsonModel.TimerMedia;
using Brireria.Core.Program.Models.JsonModel.WeatherMedia;
using Brireria.Core.Program.Models.JsonModel.WeatherMedia.RealTimeMedia;
using Brireria.UI.Cloud.Login;
using Brireria.UI.Cloud.Login.Views;
using Brireria.UI.Common.Component;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.View;
using Brireria.UI.Common.ViewModel;
using Brireria.UI.Device.View.Configuration;
using Brireria.UI.Device.ViewModel.Configuration;
using Brireria.UI.MonitorControl.ViewModel.QuickConfig;
using Brireria.UI.Program.Helper;
using Brireria.UI.Resource.Theme;
using Brireria.UI.Toolsmenu.View;
using Brireria.UI.Toolsmenu.View.Help.CheckUpdate;
using SixLabors.ImageSharp.Formats.Gif;
using Path = System.IO.Path;

namespace Main;

/// <summary>
/// MainWindowViewModel 类
/// </summary>
public class MainWindowViewModel : UiDeviceSelectedViewModel
{
    /// <summary>
    /// Raised on the UI thread after another instance hands over a URL, so the view can bring this
    /// window to the front.
    /// </summary>
    public event Action OnActivateWindow;
    
    // 单实例管理器
    private SingleInstanceManager? _singleInstanceManager;
    /// <summary>
    /// Backing field for Title; starts as the configured application name.
    /// </summary>
    private string _title;

    /// <summary>
    /// The two subscriptions are made at construction, before OnLoaded runs, so a high-level login
    /// broadcast or a cloud user change published during startup already reaches this instance.
    /// </summary>
    public MainWindowViewModel() : base(false)
    {
        _title = CommonAppConfig.AppName;
        MessageCenter.Instance.Subscribe("IsHighLevelLoginMessage", OnIsHighLevelLoginMessage);
        // 订阅登录信息变化事件
        CommonAppConfig.CloudUserInfoChanged += CloudUserInfoChanged;
    }

    /// <summary>
    /// 用户登录信息变化事件处理
    /// </summary>
    private async void CloudUserInfoChanged(object? sender, CloudUserInfo e)
    {
        // Going through the CurrentUser setter also recomputes LoginStatus and CloudUserName from
        // the new value.
        CurrentUser = e;
        // 用户登录信息变化时，保存到配置文件
        CloudConfigSp.GetInstance().SaveUserInfo(e);
        
        // 登录成功时，刷新水印配置
        if (e?.IsUserTokenValid == true)
        {
            // Both branches run the same watermark refresh; only the log line differs, so a valid
            // or an invalid token reaches the same call.
            NLogHelper.LogDebug(LogModuleType.Watermark, $"【AI水印】用户已登录，刷新水印配置 user={e.Username}");
            await CloudLoginManager.Instance.RefreshWatermarkConfigAsync();
        }
        else
        {
            // The event argument may be null here, which is why Username is read with a
            // null-conditional.
            NLogHelper.LogDebug(LogModuleType.Watermark, $"【AI水印】用户未登录或Token无效，应用默认显示水印 user={e?.Username}");
            await CloudLoginManager.Instance.RefreshWatermarkConfigAsync();
        }
    }

    // 执行高级登录主动和被动
    private void OnIsHighLevelLoginMessage(object? sender, MessageEventArgs e)
    {
        // Messages whose payload is not a bool are ignored. OnHighLevelLogin publishes this same
        // message with false, and that arrives here and sets a value that is already false.
        if (e.Data is bool isHigh)
        {
            IsHighLevelLogin = isHigh;
        }
    }

    /// <summary>
    /// The order matters here: routes first, then language, then theme, then the upgrade-or-home
    /// decision. The background node and config work starts only after that, followed by the scheme
    /// registration and the single-instance server.
    /// </summary>
    public override void OnLoaded()
    {
        NLogHelper.LogDebug("[StartupTiming] MainWindowViewModel.OnLoaded.Begin");
        base.OnLoaded();
        // Routes must exist before SetHomeRoute below and before the upgrade pipeline navigates to
        // them. When the router is null, every registration and navigation here is skipped without
        // error.
        RouterManager.Instance.MainWindowRouter?.RegisterRoute(MainRouterName.HomePage,
            typeof(MainPage));//注册路由导航主窗口页面
        RouterManager.Instance.MainWindowRouter?.RegisterRoute(MainRouterName.SelfUpgradePage,
            typeof(SelfUpgradePage));//注册路由导航自升级页面
     
 
        //加载配置信息
        RouterManager.Instance.MainWindowRouter?.RegisterRoute(MainRouterName.ConfigurationPage,
            typeof(ConfigurationPage));
        // Language is resolved before theme and routing so that resource lookups made later use
        // the chosen language dictionary.
        InitLang();

        // The same first-init flag is read again in TryStartStartupUpgradePipeline to decide
        // whether the legacy migration runs.
        var isFirstInit = NvDbManager.Instance.IsFirstInit;
        // On a first init the theme starts as FollowSystem and is saved at once. Otherwise the
        // stored theme is used, or Dark when none is stored.
        AppCurrentThemeType = isFirstInit
            ? AppThemeType.FollowSystem
            : CommonConfigSp.GetInstance().GetCurAppTheme() ?? AppThemeType.Dark;
        if (isFirstInit) CommonConfigSp.GetInstance().UpdateCurAppTheme(AppThemeType.FollowSystem);
        try
        {
            // With FollowSystem the applied theme is the system's actual one, while
            // AppCurrentThemeType stays FollowSystem. Listening then starts so that later system
            // changes are applied too.
            if (AppCurrentThemeType == AppThemeType.FollowSystem)
            {
                var systemActualTheme = SystemThemeHelper.GetSystemTheme();
                CommonAppConfig.UpdateCurrentThemeType(systemActualTheme);
                AppThemeManager.ChangeTheme(systemActualTheme);
                StartThemeListening();
            }
            else
            {
                CommonAppConfig.UpdateCurrentThemeType(AppCurrentThemeType);
                AppThemeManager.ChangeTheme(CommonAppConfig.AppCurrentThemeType);
            }
        }
        catch (Exception e)
        {
            // A theme failure is only logged, and startup goes on with whichever theme resources
            // are already loaded.
            NLogHelper.LogError("init ChangeTheme error", e);
        }

        NLogHelper.LogDebug($"[StartupTiming] MainWindowViewModel.OnLoaded.BaseConfigReady isFirstInit={isFirstInit} theme={CommonAppConfig.AppCurrentThemeType}");

        // True means a migration or backfill has started. The self-upgrade page stays the home
        // route until FinishStartupUpgradeAndEnterMain switches it to HomePage.
        if (TryStartStartupUpgradePipeline())
        {
            var upgradeRoute = MainRouterName.SelfUpgradePage;
            NLogHelper.LogDebug($"[StartupTiming] MainWindowViewModel.OnLoaded.SetHomeRoute.Begin route={upgradeRoute}");
            RouterManager.Instance.MainWindowRouter?.SetHomeRoute(upgradeRoute);
            AppThemeManager.ChangeTheme(CommonAppConfig.AppCurrentThemeType);
            NLogHelper.LogDebug($"[StartupTiming] MainWindowViewModel.OnLoaded.SetHomeRoute.End route={upgradeRoute}");
        }
        else
        {
            var homeRoute = MainRouterName.HomePage;
            NLogHelper.LogDebug($"[StartupTiming] MainWindowViewModel.OnLoaded.SetHomeRoute.Begin route={homeRoute}");
            RouterManager.Instance.MainWindowRouter?.SetHomeRoute(homeRoute);
            NLogHelper.LogDebug($"[StartupTiming] MainWindowViewModel.OnLoaded.SetHomeRoute.End route={homeRoute}");
        }
      
        // IsOEM must be set before checkOEMUserHelp, which does nothing unless it is true. It must
        // also be set before any update check, because both update paths return early in OEM mode.
        IsOEM = CommonAppConfig.IsOEM;
        IsCloseAPPStore = CommonAppConfig.IsCloseAppStore;
        checkOEMUserHelp();
        // --- 将节点获取与配置下载移入后台异步任务 ---
        TaskAsyncHelper.RunAsync(() =>
        {
            // 1. 获取节点（同步阻塞，但已在后台线程）
            NLogHelper.LogDebug("[StartupTiming] MainWindowViewModel.OnLoaded.AsyncConfig.GetNode.Begin");
            // GetNode makes a blocking HTTP call, so it runs on this background task rather than
            // on the UI thread.
            var hasNode = GetNode();
            NLogHelper.LogDebug($"[StartupTiming] MainWindowViewModel.OnLoaded.AsyncConfig.GetNode.End hasNode={hasNode}");
            // 2. 如果拿到地址，执行配置下载
            if (hasNode && !string.IsNullOrEmpty(CommonUrl.DomainUrl))
            {
                NLogHelper.LogDebug("[StartupTiming] MainWindowViewModel.OnLoaded.AsyncConfig.ConfigFileInit.Begin");
                ConfigFileHelper.Init(CommonUrl.DomainUrl);
                NLogHelper.LogDebug("[StartupTiming] MainWindowViewModel.OnLoaded.AsyncConfig.ConfigFileInit.End");
            }
            
            // 3. 回到 UI 线程更新状态
            TaskAsyncHelper.ToUiDispatcher(async () => 
            {
                NLogHelper.LogDebug($"[StartupTiming] MainWindowViewModel.OnLoaded.AsyncConfig.UiCallback.Begin isLogined={CommonAppConfig.IsCloudUserLogined}");
                CurrentUser = CloudConfigSp.GetInstance().GetUserInfo();
                CommonAppConfig.UpdateCurrentUserInfo(CurrentUser);
                LoginStatus = CommonAppConfig.IsCloudUserLogined ? LoginStatusEnum.Logined : LoginStatusEnum.NotLogin;
                
                // 刷新水印配置（检查Token有效性）
                NLogHelper.LogDebug(LogModuleType.Watermark, $"【AI水印】应用启动刷新水印配置 isLogined={CommonAppConfig.IsCloudUserLogined}");
                // The watermark is refreshed first, then the token and user info are refreshed
                // silently. Both are awaited before the update check and URL handling run.
                await CloudLoginManager.Instance.RefreshWatermarkConfigAsync();
                // 主动静默刷新Token与UserInfo，尽量减少首次登录提示
                await CloudLoginManager.Instance.RefreshTokenAndUserInfoIfNeededAsync();

                // This returns without checking in OEM mode, or when the node lookup left
                // DomainUrl empty.
                TryStartupCheckUpdate();
                
                // This handles a URL the process was launched with. ProcessStartupUrl catches and
                // logs its own exceptions, so a malformed link cannot break this callback.
                ProcessStartupUrl();
                NLogHelper.LogDebug($"[StartupTiming] MainWindowViewModel.OnLoaded.AsyncConfig.UiCallback.End isLogined={CommonAppConfig.IsCloudUserLogined}");
            });

            // 4. 获取时区列表
            UnifiedTimeZoneHelper.GetTimeZoneListAsync();
        });
        
        // These two run on the UI thread right away and do not wait for the background node
        // lookup.
        RegisterCustomProtocol();
        
        // 启动本地Socket服务器，接收其他实例的消息
        StartSingleInstanceServer();
        
        // 订阅软件升级头像标记通知
        MessageCenter.Instance.Subscribe("SoftwareCheckUpdate", OnSoftwareCheckUpdateHandler);
    }

    /// <summary>
    /// 软件升级消息处理方法
    /// </summary>
    private void OnSoftwareCheckUpdateHandler(object sender, MessageEventArgs e)
    {
        // OEM builds ignore update notifications entirely, so no check, badge or dialog happens.
        if (IsOEM) return;
        CheckUpdate();
    }
    
    /// <summary>
    /// 获取节点
    /// </summary>
    private bool GetNode()
    {
        // The OTA URL comes from a local file. An empty or whitespace result counts as no node: it
        // returns false, and the caller then skips the config download.
        var result = FileManager.StringFromFile(CommonFolderHelper.OtaUrlPath);
        if (string.IsNullOrWhiteSpace(result))
        {
            NLogHelper.LogInfo(LogModuleType.Watermark, "GetNode otaUrl is null");
            return false;
        }
        // The test-node flag is turned on only when the URL text does not contain "geo.".
        CommonAppConfig.SetIsShowTestNode(!result.Contains("geo."));
        // This is a synchronous GET, which is why OnLoaded only calls it from a background task.
        var httpResult = HttpsProtocol.Instance.Get<NodeResultData<Data>>(CommonRequestUrl.Rebase(result));
        // Every level of the nested response is checked. If any level is missing, the method
        // returns false and CommonUrl keeps its previous values.
        if (httpResult.IsSuccess && httpResult.Data != null &&
            httpResult.Data.Data != null && httpResult.Data.Data.Calrano != null)
        {
            // All four endpoints are taken together from the same node entry, so they always
            // describe one node.
            CommonUrl.DomainUrl = httpResult.Data.Data.Calrano.Domain;
            CommonUrl.ManagerUrl = httpResult.Data.Data.Calrano.Manager;
            CommonUrl.OssUrl = httpResult.Data.Data.Calrano.Oss;
            CommonUrl.NodeKey = httpResult.Data.Data.Calrano.Key;
            return true;
        }
        NLogHelper.LogInfo(LogModuleType.Watermark, "GetNode result.IsSuccess == false || result.Data == null || result.Data.Data == null || result.Data.Data.Calrano == null");
        return false;
    }

    /// <summary>
    /// 启动本地Socket服务器，接收其他实例的消息
    /// </summary>
    private void StartSingleInstanceServer()
    {
        // Incoming URLs are raised on whatever thread the manager uses, so the handler marshals
        // its work onto the UI dispatcher.
        _singleInstanceManager = new SingleInstanceManager();
        _singleInstanceManager.OnShortUrlReceived += (url) =>
        {
            // 在UI线程更新URL
            TaskAsyncHelper.ToUiDispatcher(() =>
            {
                // The received URL replaces App.StartupUrl and is parsed by the same path used at
                // launch. Only after that is the activation event raised so the window comes
                // forward.
                App.StartupUrl = url;
                ProcessStartupUrl();
                OnActivateWindow?.Invoke();
            }, true);
        };
        // The server starts only after the handler is attached, so a URL that arrives immediately
        // is not lost.
        _singleInstanceManager.StartServer();
    }

    /// <summary>
    /// 注册自定义协议
    /// </summary>
    private void RegisterCustomProtocol()
    {
        try
        {
            // The assembly location is the fallback; the process path wins whenever it is
            // available and non-empty.
            var appPath = Assembly.GetExecutingAssembly().Location;
            var exePath = Environment.ProcessPath;
            if (!string.IsNullOrEmpty(exePath))
            {
                appPath = exePath;
            }

            // The scheme's key under the current user's Software\Classes is opened read-only
            // first. If its default value already equals this executable path, nothing is written.
            // A different path, for example after the install moved, falls through and is
            // overwritten below.
            using (var key = Registry.CurrentUser.OpenSubKey("Software\\Classes\\viplex"))
            {
                if (key != null)
                {
                    var regPath = key.GetValue("")?.ToString();
                    if (regPath == appPath)
                    {
                        NLogHelper.LogInfo(LogModuleType.ViPlexLinkLogin, "自定义协议 viplex:// 已注册");
                        // 已注册，无需重复操作
                        return;
                    }
                }
            }
  
            // CreateSubKey opens the key if it exists or creates it. Writing under the current
            // user hive needs no administrator rights.
            using (var key = Registry.CurrentUser.CreateSubKey("Software\\Classes\\viplex"))
            {
                if (key == null) return;

                // The default value names the protocol. The empty "URL Protocol" value is what
                // marks the key as a URL scheme handler for the Windows shell.
                key.SetValue("", "URL:viplex Protocol");
                key.SetValue("URL Protocol", "");


                using (var iconKey = key.CreateSubKey("DefaultIcon"))
                {
                    // The icon is index 0 inside the executable.
                    iconKey?.SetValue("", $"\"{appPath}\",0");
                }

                using (var commandKey = key.CreateSubKey("shell\\open\\command"))
                {
                    // The open command passes the whole link as a quoted "%1", so URLs and paths
                    // containing spaces stay one argument.
                    commandKey?.SetValue("", $"\"{appPath}\" \"%1\"");
                    // Success is logged only after the command key, the last one written, has been
                    // set.
                    NLogHelper.LogInfo(LogModuleType.ViPlexLinkLogin,$"自定义协议 viplex:// 注册成功，路径: {appPath}");
                }
            }
        }
        catch (Exception ex)
        {
            NLogHelper.LogError(LogModuleType.ViPlexLinkLogin, "注册自定义协议失败", ex);
        }
    }

    /// <summary>
    /// 处理启动时的URL参数
    /// </summary>
    private async Task ProcessStartupUrl()
    {
        try
        {
            var startupUrl = App.StartupUrl;
            // A normal launch has no URL and returns at once.
            if (string.IsNullOrEmpty(startupUrl)) return;
            
            // 预处理：修正多斜杠问题
            startupUrl = startupUrl.Replace("/?", "?");
            // Only the part before '?' is logged, which keeps the token and key out of the log.
            NLogHelper.LogInfo(LogModuleType.ViPlexLinkLogin,$"开始处理 URL: {startupUrl.Split('?')[0]}");

            if (!Uri.TryCreate(startupUrl, UriKind.Absolute, out var uri)) 
            {
                NLogHelper.LogError(LogModuleType.ViPlexLinkLogin,$"无效的 URL 格式: {startupUrl.Split('?')[0]}");
                return;
            }

            var action = uri.Host.ToLowerInvariant();
            // ParseQueryString decodes percent escapes. Asking for a parameter that is absent
            // returns null.
            var queryParams = HttpUtility.ParseQueryString(uri.Query);

            // 只处理 login action
            if (action == "login")
            {
                await ProcessLoginAction(queryParams);
            }
            else
            {
                NLogHelper.LogWarn(LogModuleType.ViPlexLinkLogin, $"未知的 action: {action}");
            }
        }
        catch (Exception ex)
        {
            NLogHelper.LogError(LogModuleType.ViPlexLinkLogin, "处理启动 URL 失败", ex);
        }
    }

    /// <summary>
    /// 处理登录 action
    /// </summary>
    private async Task ProcessLoginAction(NameValueCollection queryParams)
    {
        try
        {
            // Both values are trimmed; a missing parameter stays null.
            var token = queryParams["token"]?.Trim();
            var key = queryParams["key"]?.Trim();

            // 设置登录状态为正在登录
            LoginStatus = LoginStatusEnum.Logining;

            // Only the token is required. The key may be null and is passed on as is.
            if (string.IsNullOrEmpty(token))
            {
                NLogHelper.LogWarn(LogModuleType.ViPlexLinkLogin,"登录 token 为空");
                ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Cloud_login_error_def"), ResultType.Error, 3);
                return;
            }

            // 执行token登录
            var loginSuccess = await CloudLoginManager.Instance.LoginByKeyAndTokenAsync(key, token);
            if (loginSuccess)
            {
                // On success the status is set explicitly, and the success event is tracked
                // without awaiting. Its DistinctId may be null if user info is not yet in config.
                LoginStatus = LoginStatusEnum.Logined;
                NLogHelper.LogInfo(LogModuleType.ViPlexLinkLogin,"Token 登录成功");
                TrackingPointManager.Instance.TrackCloudLoginSuccessAsync(CloudLoginServiceType.CloudLoginSuccess,
                    new BaseTrackingProperties { DistinctId = CommonAppConfig.CloudUserInfo?.DistinctId });
            }
            else
            {
                // A refused login resets the status and shows the same error toast used for an
                // empty token.
                LoginStatus = LoginStatusEnum.NotLogin;
                NLogHelper.LogWarn(LogModuleType.ViPlexLinkLogin,"Token 登录失败");
                ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Cloud_login_error_def"), ResultType.Error, 3);
            }
        }
        catch (Exception ex)
        {
            // An exception resets the status and is logged, but no toast is shown, unlike the
            // refused-login branch.
            LoginStatus = LoginStatusEnum.NotLogin;
            NLogHelper.LogError(LogModuleType.ViPlexLinkLogin,"Token 登录,处理登录 action 失败", ex);
        }
    }

    /// <summary>
    /// 检查OEM工厂用户帮助
    /// </summary>
    private void checkOEMUserHelp()
    {
        // Outside OEM mode IsCloseUserHelp is never touched here and keeps its current value.
        if (IsOEM)
        {
            // The language code picks the manual folder: ZH and TW share zh-cn, JP uses jp, and
            // every other language uses en.
            var language = CommonAppConfig.AppCurrentLanguage.ToString();
            if (language == "ZH" || language == "TW")
            {
                if (!File.Exists(System.Windows.Forms.Application.StartupPath + @"help\zh-cn\UserManual.pdf"))
                {
                    // When the manual for the current language is missing, the help entry is
                    // hidden through IsCloseUserHelp; when it exists, the entry is shown.
                    IsCloseUserHelp = true;
                    NLogHelper.LogInfo("没有找到帮助文档" + language);
                    return;
                }

                IsCloseUserHelp = false;
            }
            //日语
            else if (language == "JP")
            {
                if (!File.Exists(System.Windows.Forms.Application.StartupPath + @"help\jp\UserManual.pdf"))
                {
                    IsCloseUserHelp = true;
                    NLogHelper.LogInfo("没有找到帮助文档" + language);
                    return;
                }

                IsCloseUserHelp = false;
            }
            //英语
            else
            {
                if (!File.Exists(System.Windows.Forms.Application.StartupPath + @"help\en\UserManual.pdf"))
                {
                    IsCloseUserHelp = true;
                    NLogHelper.LogInfo("没有找到帮助文档" + language);
                    return;
                }

                IsCloseUserHelp = false;
            }
        }
    }

    /// <summary>
    /// UnLoad
    /// </summary>
    public override void OnUnLoad()
    {
        base.OnUnLoad();
        // Stops the system theme and language listeners that FollowSystem mode may have started.
        StopThemeListening();
        StopLanguageListening();
        // The subscription key is built from the selected item's serial number. If the selection
        // is not a TreeItemModel, the key is just the bare prefix.
        MessageCenter.Instance.Unsubscribe("DeviceStatusChanged" + (SelectedTreeItemModel as TreeItemModel)?.SN, OnDeviceStatusChanged);
        MessageCenter.Instance.Unsubscribe("DeviceStatusChanged" + (SelectedTreeItemModel as TreeItemModel)?.SN, OnDeviceStatusChanged);
        // Removes the update notification handler that OnLoaded subscribed.
        MessageCenter.Instance.Unsubscribe("SoftwareCheckUpdate", OnSoftwareCheckUpdateHandler);
    }
    #region mainWindow相关

    /// <summary>
    /// window 更新
    /// </summary>
    public string Title
    {
        get => _title;
        set => SetProperty(ref _title, value);
    }

    #endregion mainWindow相关

    #region ToolBar相关

    #region 用户信息相关

    /// <summary>
    /// 当前登录的用户信息
    /// </summary>
    private CloudUserInfo? _currentUser;

    public CloudUserInfo? CurrentUser
    {
        get => _currentUser;
        set
        {
            // The field is stored first so the derived status below reads the new user.
            SetProperty(ref _currentUser, value);
            // A valid token forces Logined. Otherwise the status becomes NotLogin, unless a login
            // is in progress, in which case Logining is kept.
            if (CurrentUser?.IsUserTokenValid == true)
            {
                LoginStatus = LoginStatusEnum.Logined;
            }
            else
            {
                // 避免覆盖 OnLoginCommandAction 中设置的"正在登录"或"登录失败"状态
                if (LoginStatus != LoginStatusEnum.Logining)
                {
                    LoginStatus = LoginStatusEnum.NotLogin;
                }
            }
            // A null user or a null username gives an empty display name.
            CloudUserName = CurrentUser?.Username ?? "";
        }
    }

    /// <summary>
    /// 用户名
    /// </summary>
    private string _cloudUserName = string.Empty;
    public string CloudUserName
    {
        get => _cloudUserName;
        set => SetProperty(ref _cloudUserName, value);
    }

    /// <summary>
    /// 当前登录状态
    /// </summary>
    private LoginStatusEnum _loginStatus;

    public LoginStatusEnum LoginStatus
    {
        get => _loginStatus;
        set => SetProperty(ref _loginStatus, value);
    }

    /// <summary>
    /// ToolBar栏按钮使能 for优化上传界面
    /// </summary>
    private bool _toolBarIsEnabled = true;
    /// <summary>
    /// The toolbar and close button are disabled while a startup migration or backfill runs.
    /// FinishStartupUpgradeAndEnterMain re-enables both.
    /// </summary>
    public bool ToolBarIsEnabled
    {
        get => _toolBarIsEnabled;
        set => SetProperty(ref _toolBarIsEnabled, value);
    }

    /// <summary>
    /// 关闭按钮使能 for优化上传界面
    /// </summary>
    private bool _closebtnIsEnabled = true;
    public bool ClosebtnIsEnabled
    {
        get => _closebtnIsEnabled;
        set => SetProperty(ref _closebtnIsEnabled, value);
    }

    /// <summary>
    /// 启动升级管线：①旧库迁移 ②播放列表总时长回填
    /// </summary>
    /// <returns>是否已启动其一（需暂停顶层导航到自升级页）；false 表示直接进主页</returns>
    private bool TryStartStartupUpgradePipeline()
    {
        // This is the same first-init flag OnLoaded used to choose the theme.
        var dbHit = NvDbManager.Instance.IsFirstInit;
        NLogHelper.LogInfo(LogModuleType.Watermark,
            $"TryStartStartupUpgradePipeline IsFirstInit={dbHit}");

        // A first init always runs the legacy migration. Whether a backfill follows is decided
        // after the migration completes.
        if (dbHit)
        {
            StartupUpgradeCoordinator.SetMode(StartupUpgradeMode.LegacyDbMigration);
            BeginLegacyDbMigration();
            return true;
        }

        // Without a migration, a quick check can still start the backfill. In both branches the
        // coordinator mode is set before the asynchronous work begins.
        if (PlaylistDurationBackfillService.Instance.ShouldStartBackfillWithoutDbCount())
        {
            StartupUpgradeCoordinator.SetMode(StartupUpgradeMode.PlaylistDurationBackfill);
            BeginPlaylistDurationBackfill();
            return true;
        }

        // When neither is needed, the home page is used now. A background NeedBackfill check may
        // still switch to the upgrade page later.
        ScheduleRepairBackfillCheckIfNeeded();

        NLogHelper.LogInfo(LogModuleType.Startup, "启动升级：无需旧库迁移或总时长回填");

        return false;
    }

    /// <summary>
    /// 已清除 BackfillDone 标记时（桌测或异常重跑），后台检测是否仍有待回填项且处于可恢复状态。
    /// </summary>
    private void ScheduleRepairBackfillCheckIfNeeded()
    {
        // NeedBackfill runs off the UI thread, and its result reaches the callback on the
        // dispatcher at Normal priority. Any result other than true leaves the home page in place.
        TaskAsyncHelper.RunWithParam<object, bool>(
            _ => PlaylistDurationBackfillService.Instance.NeedBackfill(),
            false,
            need =>
            {
                if (need is not true) return;

                NLogHelper.LogInfo(LogModuleType.Watermark, "Playlist duration repair backfill: pending rows after BackfillDone flag");
                StartupUpgradeCoordinator.SetMode(StartupUpgradeMode.PlaylistDurationBackfill);
                // This repeats the upgrade setup for the case where the home page is already
                // showing. The toolbar and close button are locked, the home route is switched to
                // the upgrade page without a transition, and the backfill starts.
                ToolBarIsEnabled = false;
                ClosebtnIsEnabled = false;
                RouterManager.Instance.MainWindowRouter?.SetHomeRoute(MainRouterName.SelfUpgradePage, suppressMainTransition: true);
                BeginPlaylistDurationBackfill();
            },
            includeExceptionInCallback: false,
            callbackPriority: DispatcherPriority.Normal);
    }

    /// <summary>
    /// 旧库迁移异步执行；完成后视配置决定是否进入回填或主页。
    /// </summary>
    private void BeginLegacyDbMigration()
    {
        // Both buttons are disabled before the work starts, so the user cannot navigate away or
        // close the window mid-migration.
        ToolBarIsEnabled = false;
        ClosebtnIsEnabled = false;
        TaskAsyncHelper.RunWithParam<object?, object?>(_ =>
            {
                // The three static methods below are passed to the migration as callbacks. The
                // lambda returns null only because the helper expects a result.
                DataMigrationService.Instance.DbUpgrade(CheckIsNetworkPath, SetMetadata, ImportMedia);
                return null;
            }, null,
            _ => OnLegacyMigrationCompleted(),
            includeExceptionInCallback: false,
            callbackPriority: DispatcherPriority.Normal);
    }

    /// <summary>
    /// Runs on the dispatcher after the migration. It chains into the backfill if the quick check
    /// or the slower NeedBackfill check asks for it; otherwise it enters the main page. The mode
    /// thus moves from LegacyDbMigration, optionally through PlaylistDurationBackfill, to None.
    /// </summary>
    private void OnLegacyMigrationCompleted()
    {
        if (PlaylistDurationBackfillService.Instance.ShouldStartBackfillWithoutDbCount())
        {
            StartupUpgradeCoordinator.SetMode(StartupUpgradeMode.PlaylistDurationBackfill);
            BeginPlaylistDurationBackfill();
            return;
        }

        // This slower check runs off the UI thread and is reached only when the quick check
        // declined the backfill.
        TaskAsyncHelper.RunWithParam<object, bool>(
            _ => PlaylistDurationBackfillService.Instance.NeedBackfill(),
            false,
            need =>
            {
                if (need is true)
                {
                    StartupUpgradeCoordinator.SetMode(StartupUpgradeMode.PlaylistDurationBackfill);
                    BeginPlaylistDurationBackfill();
                }
                else
                {
                    FinishStartupUpgradeAndEnterMain();
                }
            },
            includeExceptionInCallback: false,
            callbackPriority: DispatcherPriority.Normal);
    }

    /// <summary>
    /// Started from three places. Its callback always ends in FinishStartupUpgradeAndEnterMain, so
    /// the buttons come back whether Run returned true or false.
    /// </summary>
    private void BeginPlaylistDurationBackfill()
    {
        ToolBarIsEnabled = false;
        ClosebtnIsEnabled = false;
        TaskAsyncHelper.RunWithParam<object, bool>(
            _ => PlaylistDurationBackfillService.Instance.Run(),
            false,
            ok =>
            {
                // A false result is only logged; the app still enters the main page, and the
                // checks at the next launch decide again.
                if (ok is false)
                {
                    NLogHelper.LogError(LogModuleType.Watermark, "Playlist duration backfill failed; will retry on next launch");
                }

                FinishStartupUpgradeAndEnterMain();
            },
            includeExceptionInCallback: false,
            callbackPriority: DispatcherPriority.Normal);
    }

    /// <summary>
    /// This is the single exit of the upgrade pipeline. It restores the toolbar and close button,
    /// clears the coordinator mode and makes HomePage the home route without a transition
    /// animation.
    /// </summary>
    private void FinishStartupUpgradeAndEnterMain()
    {
        ToolBarIsEnabled = true;
        ClosebtnIsEnabled = true;
        StartupUpgradeCoordinator.SetMode(StartupUpgradeMode.None);
        RouterManager.Instance.MainWindowRouter?.SetHomeRoute(MainRouterName.HomePage, suppressMainTransition: true);
    }

    /// <summary>
    /// SetMetadata
    /// </summary>
    /// <param name="oldDbWidgetData"></param>
    /// <param name="databaseVersion"></param>
    private static void SetMetadata(WidgetData oldDbWidgetData, string databaseVersion)
    {
        // A Type string that does not parse leaves the widget untouched, including ShowPic.
        if (!Enum.TryParse(oldDbWidgetData.Type, out MediaTypeEnum mediaTypeEnum)) return;
        // The old icon source is the default thumbnail. It is overwritten below for file media,
        // Office and timer widgets.
        oldDbWidgetData.ShowPic = oldDbWidgetData.IconSource;

        switch (mediaTypeEnum)
        {
            case MediaTypeEnum.PICTURE:
            case MediaTypeEnum.GIF:
            case MediaTypeEnum.VIDEO:
                // For example, a DataSource "C:\m\clip.mp4" gives "clip", and the thumbnail
                // becomes the media thumbnail path for "clip.jpg".
                var fileName = Path.GetFileNameWithoutExtension(oldDbWidgetData.DataSource);
                oldDbWidgetData.ShowPic = CommonFolderHelper.GetMediasThumbnailPath($"{fileName}.jpg");
                break;
            case MediaTypeEnum.RT_MEDIA:
                // For most types only GetMetadata<T> is called. The Office and timer cases read
                // Metadata right after the call, so its result is left on the widget.
                oldDbWidgetData.GetMetadata<RealTimeMediaInfo>();
                break;
            case MediaTypeEnum.SIMPLE_WEATHER:
                oldDbWidgetData.GetMetadata<WeatherMediaInfo>();
                break;
          
            case MediaTypeEnum.RICH_TEXT:
                // A null result skips all rich-text handling. Otherwise Content is created if
                // missing, because the policy methods below read it.
                var richTextInfo = oldDbWidgetData.GetMetadata<RichTextInfo>()!;
                if (richTextInfo != null)
                {
                    richTextInfo.Content ??= new RichTextContent();
                    // The order is fixed: the legacy structure is ensured first, then the stored
                    // rich text is converted into the info, and only then is page-switch mode
                    // tested.
                    OldDbDurationMigrationPolicy.EnsureLegacyPageSwitchRichTextStructure(richTextInfo);
                    new RichTextInfoAndFlowDocConverter().ConvertToRichTextInfo(richTextInfo.RichText, richTextInfo, false);
                    if (OldDbDurationMigrationPolicy.IsRichTextPageSwitchMode(richTextInfo))
                    {
                        var pageSwitch = richTextInfo.Content?.DisplayStyle?.PageSwitchAttributes;
                        if (pageSwitch != null)
                        {
                            // The remaining page duration is normalized to milliseconds according
                            // to the old database version. The widget's total duration is then
                            // filled only when it is zero.
                            pageSwitch.RemainDuration =
                                OldDbDurationMigrationPolicy.NormalizeArchTextPageSwitchRemainDurationMillis(
                                    pageSwitch.RemainDuration, databaseVersion);
                            OldDbDurationMigrationPolicy.FillWidgetTotalDurationIfZero(oldDbWidgetData, richTextInfo);
                        }
                    }
                }
                break;
            case MediaTypeEnum.OfficeControl:
                oldDbWidgetData.GetMetadata<OfficeData>();
                var officeData = oldDbWidgetData.Metadata as OfficeData;
                if (officeData != null)
                {
                    // The per-page duration is scaled by 1000, so 5 becomes 5000. The thumbnail
                    // then comes from the Office data.
                    officeData.OnePageDuration = officeData.OnePageDuration * 1000;
                    oldDbWidgetData.ShowPic = officeData.GetShowPic();
                }
                break;
            case MediaTypeEnum.COLORFUL_TEXT:
                oldDbWidgetData.GetMetadata<ColorfulTextMediaInfo>();
                break;
            case MediaTypeEnum.STREAM_MEDIA:
                oldDbWidgetData.GetMetadata<SteamMediaData>();
                break;
            case MediaTypeEnum.SIMPLE_RSS:
                oldDbWidgetData.GetMetadata<RssMediaInfo>();
                break;
            case MediaTypeEnum.TABLE:
                oldDbWidgetData.GetMetadata<TableInfo>();
                break;
            case MediaTypeEnum.DATABASE:
                oldDbWidgetData.GetMetadata<DataBaseInfos>();
                break;
            case MediaTypeEnum.ANALOG_CLOCK:
                oldDbWidgetData.GetMetadata<AnalogClock>();
                break;
            case MediaTypeEnum.DIGITAL_CLOCK:
                oldDbWidgetData.GetMetadata<DigitalClock>();
                break;
            case MediaTypeEnum.COUNT_TIMER:
                oldDbWidgetData.GetMetadata<TimerMedia>();
                var timerMedia = oldDbWidgetData.Metadata as TimerMedia;
                if (timerMedia != null)
                {
                    oldDbWidgetData.ShowPic = timerMedia.GetShowPic();
                }
                break;
        }

        //旧库升级版metadata会写成"null"字段，统一清空数据
        if (oldDbWidgetData.Metadata?.ToString() == "null")
        {
            oldDbWidgetData.Metadata = null;
        }
    }

    /// <summary>
    /// An empty or whitespace URL imports nothing. dataSource is stored in the Md5 field, and the
    /// type is always VIDEO whatever the widget was.
    /// </summary>
    private static void ImportMedia(string url, string dataSource)
    {
        if (string.IsNullOrWhiteSpace(url)) return;
        ProgramMediaHelper.ImportMediumFileInfo(new DesUnit()
        {
            Url = url,
            Md5 = dataSource,
            Type = MediaTypeEnum.VIDEO.ToString()
        });
    }

    /// <summary>
    /// Returns false for unparseable types, and for picture, video or GIF widgets whose original
    /// source is a network path; every other case returns true. Local videos and GIFs also load
    /// their metadata before returning.
    /// </summary>
    private static bool CheckIsNetworkPath(WidgetData oldDbWidgetData)
    {
        if (!Enum.TryParse(oldDbWidgetData.Type, out MediaTypeEnum mediaTypeEnum)) return false;
        switch (mediaTypeEnum)
        {
            //图片迁移老版本素材存储地址为网络服务器地址
            case MediaTypeEnum.PICTURE:
                if (FileHelper.IsNetworkPath(oldDbWidgetData.OriginalDataSource)) return false;
                break;
            case MediaTypeEnum.VIDEO:
                if (FileHelper.IsNetworkPath(oldDbWidgetData.OriginalDataSource)) return false;
                oldDbWidgetData.GetMetadata<VideoMediaData>();

                break;
            case MediaTypeEnum.GIF:
                if (FileHelper.IsNetworkPath(oldDbWidgetData.OriginalDataSource)) return false;
                oldDbWidgetData.GetMetadata<GifMetadata>();

                break;
            default: break;
        }

        return true;
    }
  
    /// <summary>
    /// 打开debug窗口
    /// </summary>
    public ICommand OpenDebugCommand
    {
        // Each read builds a new DelegateCommand, and can-execute is always true; the other
        // command properties in this class follow the same pattern.
        get { return new DelegateCommand<object>(OnOpenDebug, (arg) => { return true; }); }
    }

    public void OnOpenDebug(object obj)
    {
        ShowDebugWindow();
    }

    public void ShowDebugWindow()
    {
        // The tracking event is recorded before navigating to the developer options page.
        TrackDeveloperOptionsEntryClick();
        NLogHelper.LogDebug("调试窗口打开");
        RouterManager.Instance.MainBasePageRouter?.NavigateTo(MainBasePageRouterName.DeveloperOptionsPage);
    }

    private void TrackDeveloperOptionsEntryClick()
    {
        var selectedDevice = SelectedTreeItemModel?.DeviceModel;
        var sn = selectedDevice?.Sn ?? string.Empty;
        // With no selected device the terminal type is empty. A virtual device maps to
        // VirtualPlayer, and any other device type maps to Tplayer.
        var terminalType = selectedDevice == null
            ? string.Empty
            : selectedDevice.DeviceType == DeviceType.VirtualDevice
                ? OperationTypeConverter.ToTerminalTypeString(TerminalType.VirtualPlayer)
                : OperationTypeConverter.ToTerminalTypeString(TerminalType.Tplayer);
        var modelId = selectedDevice?.ModelId.ToString() ?? string.Empty;
        // The properties are built inside a lambda, so they are only assembled when the tracking
        // manager invokes it.
        TrackingPointManager.Instance.TryTrackTerminalControl(TerminalControlOperationType.DeveloperOptions, () =>
            TrackingPointBuilder.BuildTerminalControlProperties(
                TerminalControlOperationType.DeveloperOptions,
                pageName: ControlPageName.DeviceControl,
                terminalType: terminalType,
                sn: sn,
                success: true,
                value: string.Empty,
                reason: string.Empty,
                modelId: modelId));
    }

    /// <summary>
    /// 加密功能是否可见
    /// </summary>
    private bool _isSupportEncryption;

    public bool IsSupportEncryption
    {
        get => _isSupportEncryption;
        set => SetProperty(ref _isSupportEncryption, value);
    }

    /// <summary>
    /// 加密窗口
    /// </summary>
    public Encryption Encryption
    {
        get;
        set;
    }

    /// <summary>
    /// 打开《加密功能》窗口
    /// </summary>
    public ICommand OpenEncryptionCommand
    {
        get { return new DelegateCommand<object>(OnOpenEncryption, (arg) => { return true; }); }
    }

    public void OnOpenEncryption(object obj)
    {
        //已经打开了，则隐藏，重新创建
        if (Encryption == null || !Encryption.IsVisible)
        {
            // The window is built for the device of the last selected tree item, which is null
            // when that item is not a device. A visible instance is hidden and replaced, and
            // ShowDialog blocks until the new one closes.
            Encryption = new Encryption((oldDeviceTreeItemModel as TreeDeviceItemModel)?.DeviceModel);
        }
        else
        {
            Encryption.Hide();
            Encryption = new Encryption((oldDeviceTreeItemModel as TreeDeviceItemModel)?.DeviceModel);
        }

        // The main window is set as owner so the modal dialog stays with it.
        Encryption.Owner = Application.Current.MainWindow;
        Encryption.ShowDialog();
    }

    /// <summary>
    /// 私有Sdk功能是否可见
    /// </summary>
    private bool _isSupportPublicSDK;

    public bool IsSupportPublicSDK
    {
        get => _isSupportPublicSDK;
        set => SetProperty(ref _isSupportPublicSDK, value);
    }

    /// <summary>
    /// 私有Sdk窗口
    /// </summary>
    public PublicSDK PublicSDK
    {
        get;
        set;
    }

    /// <summary>
    /// 打开《私有sdk》窗口
    /// </summary>
    public ICommand OpenPublicSDKCommand
    {
        get { return new DelegateCommand<object>(OnOpenPublicSDK, (arg) => { return true; }); }
    }

    public void OnOpenPublicSDK(object obj)
    {
        //已经打开了，则隐藏，重新创建
        if (PublicSDK == null || !PublicSDK.IsVisible)
        {
            // Same create-or-replace pattern as the encryption window, bound to the last selected
            // device.
            PublicSDK = new PublicSDK((oldDeviceTreeItemModel as TreeDeviceItemModel)?.DeviceModel);
        }
        else
        {
            PublicSDK.Hide();
            PublicSDK = new PublicSDK((oldDeviceTreeItemModel as TreeDeviceItemModel)?.DeviceModel);
        }

        PublicSDK.Owner = Application.Current.MainWindow;
        PublicSDK.ShowDialog();
    }

    /// <summary>
    /// 切换协议功能是否可见
    /// </summary>
    private bool _isSupportSwitchingProtocol;

    public bool IsSupportSwitchingProtocol
    {
        get => _isSupportSwitchingProtocol;
        set => SetProperty(ref _isSupportSwitchingProtocol, value);
    }

    /// <summary>
    /// 切换协议窗口
    /// </summary>
    public SwitchingProtocol SwitchingProtocol
    {
        get;
        set;
    }

    /// <summary>
    /// 打开《切换协议》窗口
    /// </summary>
    public ICommand OpenSwitchingProtocolCommand
    {
        get { return new DelegateCommand<object>(OnOpenSwitchingProtocol, (arg) => { return true; }); }
    }

    public void OnOpenSwitchingProtocol(object obj)
    {
        //已经打开了，则隐藏，重新创建
        if (SwitchingProtocol == null || !SwitchingProtocol.IsVisible)
        {
            // Same create-or-replace pattern, with the view type fully qualified.
            SwitchingProtocol = new Brireria.UI.Toolsmenu.View.SwitchingProtocol((oldDeviceTreeItemModel as TreeDeviceItemModel)?.DeviceModel);
        }
        else
        {
            SwitchingProtocol.Hide();
            SwitchingProtocol = new Brireria.UI.Toolsmenu.View.SwitchingProtocol((oldDeviceTreeItemModel as TreeDeviceItemModel)?.DeviceModel);
        }

        SwitchingProtocol.Owner = Application.Current.MainWindow;
        SwitchingProtocol.ShowDialog();
    }

    /// <summary>
    /// 执行高级登录
    /// </summary>
    private bool _isHighLevelLogin;

    public bool IsHighLevelLogin
    {
        get => _isHighLevelLogin;
        set => SetProperty(ref _isHighLevelLogin, value);
    }

    /// <summary>
    /// 高级账户登录
    /// </summary>
    public ICommand HighLevelLoginCommand
    {
        get { return new DelegateCommand<object>(OnHighLevelLogin, (arg) => { return true; }); }
    }

    /// <summary>
    /// obj's text must parse as a bool. Any other text does nothing at all, not even tracking.
    /// </summary>
    private void OnHighLevelLogin(object obj)
    {
        //打开高级切换窗口
        if (bool.TryParse(obj.ToString(), out bool result))
        {
            if (result)
            {
                // True opens the login dialog. High-level mode is enabled only when the dialog
                // returns true; cancelling leaves it off.
                var dialogResult = new HighLevelLoginView(new HighLoginAuthAction()).ShowDialog();
                if (dialogResult == true)
                {
                    IsHighLevelLogin = true;
                }
            }
            else
            {
                // 退出高级模式：若有多机快速配置正在执行则先确认
                if (QuickConfigViewModel.HasAnyActiveTask())
                {
                    // The confirmation appears only when quick-config tasks are active; otherwise
                    // the exit goes straight through.
                    var confirmDialog = new DialogWindow(true);
                    // Starts false, so closing the dialog without confirming, or a DataContext of
                    // another type, keeps high-level mode on.
                    bool canExit = false;
                    if (confirmDialog.DataContext is Brireria.UI.Device.ViewModel.DialogBoxViewModel dialogVm)
                    {
                        dialogVm.SetDialogType(Brireria.UI.Common.Enum.DialogType.Confirm);
                        dialogVm.TipsVisibility = Visibility.Visible;
                        dialogVm.Content = ResourceDictionaryManager.GetResource("Device_RightItemLoginOutTipTitle");
                        dialogVm.ContentTip = ResourceDictionaryManager.GetResource("QuickConfig_ExitTaskStopNote");
                        dialogVm.ConfirmCallback = () =>
                        {
                            // Confirming cancels every active quick-config task before the exit is
                            // allowed.
                            QuickConfigViewModel.CancelAllActiveTasks();
                            canExit = true;
                        };
                        dialogVm.CancelCallback = () => { canExit = false; };
                        confirmDialog.ShowDialog();
                    }
                    // ShowDialog blocks, so the confirm or cancel callback has already run by this
                    // point.
                    if (!canExit) return;
                }

                // The local and global flags are both cleared, then a broadcast tells other
                // listeners, including this class's own handler, that the value is now false.
                IsHighLevelLogin = false;
                CommonAppConfig.IsHighLevelLogin = false;
                MessageCenter.Instance.Publish("IsHighLevelLoginMessage", new MessageEventArgs("IsHighLevelLoginMessage", false));
            }

            // Tracking runs for both entering and leaving, including when the login dialog was
            // cancelled.
            TrackingPointManager.Instance.TryTrackSettings(SettingsOperationType.AdvancedLogin, () => TrackingPointBuilder.BuildAdvancedLoginProperties());
        }
    }
    /// <summary>
    /// 当前发行模式
    /// </summary>
    private AppWorkModel _appCurrentWorkModel = CommonAppConfig.AppCurrentWorkModel;
    public AppWorkModel AppCurrentWorkModel
    {
        get => _appCurrentWorkModel;
        set => SetProperty(ref _appCurrentWorkModel, value);
    }

    /// <summary>
    /// 发行模式命令
    /// </summary>
    public ICommand WorkModelCommand
    {
        get { return new DelegateCommand<object>(OnWorkModelAction, (arg) => { return true; }); }
    }

    void OnWorkModelAction(object obj)
    {
        // A non-string or unknown name is ignored. A valid mode is tracked first, then applied
        // locally and stored through UpdateCurrentWorkModel.
        if (obj is string workModeStr && Enum.TryParse(workModeStr, out AppWorkModel appWorkModel))
        {
            TrackingPointManager.Instance.TryTrackSettings(SettingsOperationType.WorkModeSwitch, () => TrackingPointBuilder.BuildWorkModeSwitchProperties(AppWorkModelExtension.GetAppWorkModelName(appWorkModel)));
            AppCurrentWorkModel = appWorkModel;
            CommonAppConfig.UpdateCurrentWorkModel(appWorkModel);
        }
    }

    /// <summary>
    /// 升级命令
    /// </summary>
    public ICommand UpgradeCommand
    {
        get { return new DelegateCommand<object>(OnUpgrade, (arg) => { return true; }); }
    }

    /// <summary>
    /// 进入到升级模块
    /// </summary>
    /// <param name="obj">进入到升级模块参数</param>
    async void OnUpgrade(object obj)
    {
        TrackingPointManager.Instance.TryTrackSettings(SettingsOperationType.FirmwareUpdate, () => TrackingPointBuilder.BuildFirmwareUpdateProperties());

      if (RouterManager.Instance.MainWindowRouter != null)
        {
           // Success means only a ConfigurationPage whose DataContext is a ConfigurationViewModel;
           // any other navigation result is logged.
           if (await RouterManager.Instance.MainWindowRouter.NavigateTo(MainRouterName.ConfigurationPage) 
               is not ConfigurationPage { DataContext: ConfigurationViewModel })
          {
              NLogHelper.LogInfo(LogModuleType.Watermark, "配置页面加载失败");
          }
        }
        else
        {
            NLogHelper.LogInfo("MainRouter is null");
        }
    }

    #endregion ToolBar相关

    #region 执行设备被选择的相关事件

    /// <summary>
    /// 上一次选中的树节点
    /// </summary>
    private TreeItemModel? oldDeviceTreeItemModel;

    /// <summary>
    /// Moves the device-status subscription from the previous selection to the new one, then
    /// recomputes which tools are visible.
    /// </summary>
    protected override void OnTreeItemSelectChanged(TreeItemModel? model)
    {
        if (oldDeviceTreeItemModel is TreeDeviceItemModel device)
        {
            MessageCenter.Instance.Unsubscribe("DeviceStatusChanged" + device.DeviceModel.Sn, OnDeviceStatusChanged);
        }

        oldDeviceTreeItemModel = model;
        if (model is TreeDeviceItemModel selectedDevice)
        {
            // Unsubscribing before subscribing keeps a single handler when the same device is
            // selected again.
            MessageCenter.Instance.Unsubscribe("DeviceStatusChanged" + selectedDevice.DeviceModel.Sn, OnDeviceStatusChanged);
            MessageCenter.Instance.Subscribe("DeviceStatusChanged" + selectedDevice.DeviceModel.Sn, OnDeviceStatusChanged);
            // The three tools are shown only for a Terminal that is OnlineLogged and has an
            // SFConfig with Traffic.Monitoring_Control true. Every other device, and any
            // non-device selection, hides them.
            if (selectedDevice.DeviceModel != null && selectedDevice.DeviceModel.DeviceType == DeviceType.Terminal && selectedDevice.DeviceModel.Status == DeviceStatus.OnlineLogged && selectedDevice.DeviceModel!.SFConfig != null &&
                selectedDevice.DeviceModel!.SFConfig.ConfigInfo.Traffic.Monitoring_Control)
            {
                IsSupportEncryption = true;
                IsSupportPublicSDK = true;
                IsSupportSwitchingProtocol = true;
            }
            else
            {
                IsSupportEncryption = false;
                IsSupportPublicSDK = false;
                IsSupportSwitchingProtocol = false;
            }
        }
        else
        {
            IsSupportEncryption = false;
            IsSupportPublicSDK = false;
            IsSupportSwitchingProtocol = false;
        }
    }

    /// <summary>
    /// 设备状态改变事件处理方法
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnDeviceStatusChanged(object sender, MessageEventArgs e)
    {
        // Applies the same visibility rule as selection does, using the remembered selection; the
        // message payload is not read.
        if (oldDeviceTreeItemModel is TreeDeviceItemModel device)
        {
            NLogHelper.LogDebug("设备状态改变,设置加密、SDK、切换协议菜单可见性");
            if (device.DeviceModel!=null && device.DeviceModel.DeviceType == DeviceType.Terminal && device.DeviceModel.Status == DeviceStatus.OnlineLogged && device.DeviceModel!.SFConfig != null &&
                device.DeviceModel!.SFConfig.ConfigInfo.Traffic.Monitoring_Control)
            {
                IsSupportEncryption = true;
                IsSupportPublicSDK = true;
                IsSupportSwitchingProtocol = true;
            }
            else
            {
                IsSupportEncryption = false;
                IsSupportPublicSDK = false;
                IsSupportSwitchingProtocol = false;
            }
        }
    }

    #endregion

    #region 执行比较相关命令

    /// <summary>
    /// true:表示OEM模式的
    /// </summary>
    private bool _isOEM;
    public bool IsOEM
    {
        get => _isOEM;
        set => SetProperty(ref _isOEM, value);
    }

    /// <summary>
    /// Backing field for the help badge. The update check sets it when a newer version is found,
    /// and OnHelpAction clears it.
    /// </summary>
    private bool _isShowHelpBad;

    public bool IsShowHelpBad
    {
        get => _isShowHelpBad;
        set => SetProperty(ref _isShowHelpBad, value);
    }

    //提示新版本可用
    private bool _isShowCheckUpdateBad;

    public bool IsShowCheckUpdateBad
    {
        get => _isShowCheckUpdateBad;
        set => SetProperty(ref _isShowCheckUpdateBad, value);
    }

    // 下一次检测升级的计时器
    private System.Threading.Timer? _nextCheckUpdateTimer;
    // 升级弹窗窗口
    private CheckUpdateWindow _checkUpdateWindow;

    /// <summary>
    /// Runs once from the startup UI callback. Later checks come from the timer chain or the update
    /// notification.
    /// </summary>
    private void TryStartupCheckUpdate()
    {
        // OEM 模式不执行升级检测
        if (IsOEM)
        {
            return;
        }

        // An empty DomainUrl means there was no OTA file or the node lookup failed.
        if (string.IsNullOrWhiteSpace(CommonUrl.DomainUrl))
        {
            NLogHelper.LogInfo(LogModuleType.AppUpgrade, "上位机自升级 跳过启动检测：云端节点未就绪");
            return;
        }

        // 检查更新
        CheckUpdate();
    }

    // 检查升级
    private void CheckUpdate()
    {
        // The whole check is marshalled to the UI dispatcher because CheckUpdate is also called
        // from timer threads.
        TaskAsyncHelper.ToUiDispatcher(async () =>
        {
            try
            {
                // The callback sees the service's result, and the awaited value is the number of
                // minutes until the next check.
                var nextCheckMinutes = await NormalSingleton<CheckUpdateService>.Instance.CheckUpdate(result =>
                {
                    // The badges and dialog appear only when the request succeeded and reports a
                    // version newer than the current VersionCode.
                    if (result.IsSuccess && result.Data != null &&
                        result.Data.HasNewVersion(CommonAppConfig.VersionCode))
                    {
                        //提示新版本可用
                        IsShowCheckUpdateBad = true;
                        //显示头像角落新功能提示
                        IsShowHelpBad = true;
                        // 有升级显示状态栏状态和弹窗
                        UiDispatcherHelper.Post(() =>
                        {
                            // Posting lets the dialog open after the callback has returned,
                            // instead of blocking inside it.
                            ShowUpdateDialog(result);
                        });
                    }
                });

                // 取消发送上一次的下一次检测计时器
                if (_nextCheckUpdateTimer != null)
                {
                    // The previous timer is disposed before a new one is made, so at most one next
                    // check is ever pending.
                    await _nextCheckUpdateTimer.DisposeAsync();
                    _nextCheckUpdateTimer = null;
                }

                // 执行下一次计时器
                if (nextCheckMinutes > 0)
                {
                    // This is a one-shot timer with an infinite period that calls CheckUpdate
                    // again, forming a chain. For example, 60 schedules the next check an hour
                    // later, while zero or a negative value ends the chain.
                    _nextCheckUpdateTimer =
                        new System.Threading.Timer(_ =>
                        {
                            CheckUpdate();
                        }, null, TimeSpan.FromMinutes(nextCheckMinutes), Timeout.InfiniteTimeSpan);
                }
            }
            catch (Exception ex)
            {
                NLogHelper.LogError(LogModuleType.Watermark, "CheckUpdate exception", ex);
            }
        }, false, DispatcherPriority.Normal);
    }

    // 弹出升级窗口
    private void ShowUpdateDialog(ResultData<CheckUpdateResult> result)
    {
        // The field doubles as an open flag: it is set while ShowDialog blocks and cleared
        // afterwards, so a second result that arrives meanwhile is ignored.
        if (_checkUpdateWindow == null)
        {
            _checkUpdateWindow = new CheckUpdateWindow(result.Data);
            _checkUpdateWindow.ShowDialog();
            _checkUpdateWindow = null;
        }
    }

    //检查新版本命令
    public ICommand CheckUpdateCommand
    {
        get { return new DelegateCommand<object>(OnCheckUpdate, (arg) => { return true; }); }
    }

    #region 执行检查新版本命令

    /// <summary>
    /// 执行检查新版本命令
    /// </summary>
    /// <param name="obj"></param>
    void OnCheckUpdate(object obj)
    {
        // A manual check is ignored while an update window is already open.
        if (_checkUpdateWindow != null) return;
        TrackingPointManager.Instance.TryTrackSettings(SettingsOperationType.CheckUpdate, () => TrackingPointBuilder.BuildCheckUpdateProperties());
        // The manual check opens the window without a result, unlike ShowUpdateDialog, which
        // passes the found version data.
        _checkUpdateWindow = new CheckUpdateWindow();
        _checkUpdateWindow.ShowDialog();
        _checkUpdateWindow = null;
    }

    #endregion 执行检查新版本命令

    /// <summary>
    /// 执行帮助操作
    /// </summary>
    public void OnHelpAction()
    {
        IsShowHelpBad = false;
    }

    private bool _isCloseUserHelp;
    public bool IsCloseUserHelp
    {
        get => _isCloseUserHelp;
        set => SetProperty(ref _isCloseUserHelp, value);
    }

    /// <summary>
    /// 用户帮助命令
    /// </summary>
    public ICommand UserHelpCommand
    {
        get { return new DelegateCommand<object>(OnUserHelp, (arg) => { return true; }); }
    }

    /// <summary>
    /// Uses the same language-to-folder mapping as checkOEMUserHelp. A missing file is logged and
    /// nothing opens; an existing one is opened through its shell file association.
    /// </summary>
    private void OnUserHelp(object obj)
    {
        TrackingPointManager.Instance.TryTrackSettings(SettingsOperationType.UserManual, () => TrackingPointBuilder.BuildUserManualProperties());
        var language = CommonAppConfig.AppCurrentLanguage.ToString();
        if (language == "ZH" || language == "TW")
        {
            if (!File.Exists(System.Windows.Forms.Application.StartupPath + @"help\zh-cn\UserManual.pdf"))
            {
                NLogHelper.LogInfo("没有找到帮助文档" + language);
                return;
            }

            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(
                System.Windows.Forms.Application.StartupPath + @"help\zh-cn\UserManual.pdf")
            {
                UseShellExecute = true
            });
        }
        //日语
        else if (language == "JP")
        {
            if (!File.Exists(System.Windows.Forms.Application.StartupPath + @"help\jp\UserManual.pdf"))
            {
                NLogHelper.LogInfo("没有找到帮助文档" + language);
                return;
            }

            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(
                System.Windows.Forms.Application.StartupPath + @"help\jp\UserManual.pdf")
            {
                UseShellExecute = true
            });
        }
        //英语
        else
        {
            if (!File.Exists(System.Windows.Forms.Application.StartupPath + @"help\en\UserManual.pdf"))
            {
                NLogHelper.LogInfo("没有找到帮助文档" + language);
                return;
            }

            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(
                System.Windows.Forms.Application.StartupPath + @"help\en\UserManual.pdf")
            {
                UseShellExecute = true
            });
        }
    }

    private bool _isCloseAPPStore;
    public bool IsCloseAPPStore
    {
        get => _isCloseAPPStore;
        set => SetProperty(ref _isCloseAPPStore, value);
    }

    /// <summary>
    /// 关于viplex命令
    /// </summary>
    public ICommand ShowAboutWnd
    {
        get { return new DelegateCommand<object>(OnShowAboutWnd, (arg) => { return true; }); }
    }

    public void OnShowAboutWnd(object obj)
    {
        // The about window is modal and owned by the main window, and its open event is tracked
        // first.
        TrackingPointManager.Instance.TryTrackSettings(SettingsOperationType.AboutUs, () => TrackingPointBuilder.BuildAboutUsProperties());
        var wnd = new AboutWindowNew();
        wnd.Owner = Application.Current.MainWindow;
        wnd.ShowDialog();
    }

    #endregion 执行比较相关命令

    #region ThemeSwitch

    /// <summary>
    /// Seeded from config at construction; OnLoaded replaces it with the stored or first-init
    /// choice.
    /// </summary>
    private AppThemeType _appCurrentThemeType = CommonAppConfig.AppCurrentThemeType;
    public AppThemeType AppCurrentThemeType
    {
        get => _appCurrentThemeType;
        set => SetProperty(ref _appCurrentThemeType, value);
    }

    /// <summary>
    /// 主题选择列表命令
    /// </summary>
    public ICommand AppThemeChangeCommand
    {
        get { return new DelegateCommand<object>(OnAppThemeChangeAction, (arg) => { return true; }); }
    }

    /// <summary>
    /// 切换主题色事件
    /// </summary>
    /// <param name="obj"></param>
    void OnAppThemeChangeAction(object obj)
    {
        // Text that is not a theme name is ignored without logging.
        if (obj is string themeStr && Enum.TryParse(themeStr, out AppThemeType appThemeType))
        {
            try
            {
                // FollowSystem is saved before the actual system theme is applied, and then
                // listening starts so later system changes follow.
                if (appThemeType == AppThemeType.FollowSystem)
                {
                    TrackingPointManager.Instance.TryTrackSettings(SettingsOperationType.AppearanceSwitch, () => TrackingPointBuilder.BuildAppearanceSwitchProperties("跟随系统"));
                    AppCurrentThemeType = AppThemeType.FollowSystem;
                    CommonConfigSp.GetInstance().UpdateCurAppTheme(AppThemeType.FollowSystem);
                    var systemActualTheme = SystemThemeHelper.GetSystemTheme();
                    ApplyActualTheme(systemActualTheme);
                    StartThemeListening();
                }
                else
                {
                    // An explicit choice stops the listener first, so a system change cannot
                    // override it. The theme is applied, then saved.
                    StopThemeListening();
                    string appearance = appThemeType == AppThemeType.Light ? "浅色模式" : "深色模式";
                    TrackingPointManager.Instance.TryTrackSettings(SettingsOperationType.AppearanceSwitch, () => TrackingPointBuilder.BuildAppearanceSwitchProperties(appearance));
                    AppCurrentThemeType = appThemeType;
                    ApplyActualTheme(appThemeType);
                    CommonConfigSp.GetInstance().UpdateCurAppTheme(appThemeType);
                }
            }
            catch (Exception e)
            {
                NLogHelper.LogError("OnAppThemeChangeAction error", e);
            }
        }
    }

    /// <summary>
    /// Steps run in this order: the BeforeChanged hook, the resource swap, the config update, the
    /// "appThemeChanged" broadcast carrying the actual theme, and finally the AfterChanged hook.
    /// </summary>
    private void ApplyActualTheme(AppThemeType actualTheme)
    {
        CommonAppConfig.BeforeChanged(actualTheme);
        AppThemeManager.ChangeTheme(actualTheme);
        CommonAppConfig.UpdateCurrentThemeType(actualTheme);
        MessageCenter.Instance.Publish(this, new MessageEventArgs("appThemeChanged", actualTheme));
        CommonAppConfig.AfterChanged(actualTheme);
    }

    private void StartThemeListening()
    {
        SystemThemeHelper.StartListening(newTheme =>
        {
            // 只有当用户选择的是"跟随系统"时，才应用主题变化
            if (AppCurrentThemeType == AppThemeType.FollowSystem)
            {
                // 避免重复应用相同的主题
                if (CommonAppConfig.AppCurrentThemeType != newTheme)
                {
                    // A change is applied only while the choice is still FollowSystem and the new
                    // theme differs from the current one, for example Dark to Light. An identical
                    // value is only logged.
                    ApplyActualTheme(newTheme);
                }
                else
                {
                    NLogHelper.LogInfo("系统主题未变化，忽略重复应用");
                }
            }
        });
    }

    private void StopThemeListening()
    {
        SystemThemeHelper.StopListening();
    }

    #endregion ThemeSwitch

    #region LanguageSwitch

    private LanguageType _currentLang = CommonAppConfig.AppCurrentLanguage;
    private bool _isLanguageFollowSystem;

    /// <summary>
    /// The setter also raises CurrentLangForCheck, because that value is derived from this one.
    /// </summary>
    public LanguageType CurrentLang
    {
        get => _currentLang;
        set
        {
            _currentLang = value;
            RaisePropertyChanged(nameof(CurrentLang));
            RaisePropertyChanged(nameof(CurrentLangForCheck));
        }
    }

    public bool IsLanguageFollowSystem
    {
        get => _isLanguageFollowSystem;
        set
        {
            _isLanguageFollowSystem = value;
            RaisePropertyChanged(nameof(IsLanguageFollowSystem));
            RaisePropertyChanged(nameof(CurrentLangForCheck));
        }
    }

    /// <summary>
    /// The value the menu checks against: "FollowSystem" while following the system, otherwise the
    /// enum name, such as "EN".
    /// </summary>
    public string CurrentLangForCheck => IsLanguageFollowSystem ? "FollowSystem" : _currentLang.ToString();

    public ICommand LangCommand
    {
        get { return new DelegateCommand<object>(SetLang, (arg) => { return true; }); }
    }

    /// <summary>
    /// 切换语言
    /// </summary>
    /// <param name="obj">切换语言的类型</param>
    public void SetLang(object obj)
    {
        try
        {
            // A null parameter becomes an empty string, which later falls back to EN.
            string langparameter = obj?.ToString() ?? "";

            if (langparameter == "FollowSystem")
            {
                TrackingPointManager.Instance.TryTrackSettings(SettingsOperationType.LanguageSwitch, () => TrackingPointBuilder.BuildLanguageSwitchProperties("跟随系统"));
                IsLanguageFollowSystem = true;
                CommonConfigSp.GetInstance().UpdateIsLanguageFollowSystem(true);
                // A null system language keeps the current language, but listening still starts.
                var systemLang = SystemLanguageHelper.GetSystemLanguage();
                if (systemLang != null)
                {
                    UpdateLanguage(systemLang.Value);
                }
                StartLanguageListening();
            }
            else
            {
                // An explicit choice stops the system listener and clears the follow flag before
                // applying the new language.
                StopLanguageListening();
                IsLanguageFollowSystem = false;
                CommonConfigSp.GetInstance().UpdateIsLanguageFollowSystem(false);
                LanguageType langType;
                // An unknown name, or the empty string, falls back to EN.
                if (!Enum.TryParse(langparameter, out langType))
                {
                    langType = LanguageType.EN;
                }
                UpdateLanguage(langType);
            }
        }
        catch (Exception e)
        {
            NLogHelper.LogError("切换语言出现异常", e);
        }
    }

    private void StartLanguageListening()
    {
        SystemLanguageHelper.StartListening(newLang =>
        {
            // 只有当用户选择的是"跟随系统"时，才应用语言变化
            if (IsLanguageFollowSystem && newLang != null)
            {
                UpdateLanguage(newLang.Value);
            }
        });
    }

    private void StopLanguageListening()
    {
        SystemLanguageHelper.StopListening();
    }

    /// <summary>
    /// 执行切换语言
    /// </summary>
    /// <param name="changelangType"></param>
    void UpdateLanguage(LanguageType changelangType)
    {
        try
        {
            // These display names are used only for tracking; languages not listed use their enum
            // name.
            string language = changelangType switch
            {
                LanguageType.ZH => "中文",
                LanguageType.TW => "繁体中文",
                LanguageType.EN => "英文",
                LanguageType.FR => "法语",
                LanguageType.ES => "西班牙语",
                LanguageType.JP => "日本语",
                LanguageType.KO => "韩语",
                LanguageType.AR => "阿拉伯语",
                LanguageType.IT => "意大利语",
                LanguageType.PT => "葡萄牙语",
                LanguageType.DE => "德语",
                LanguageType.TR => "土耳其语",
                _ => changelangType.ToString()
            };

            TrackingPointManager.Instance.TryTrackSettings(SettingsOperationType.LanguageSwitch, () => TrackingPointBuilder.BuildLanguageSwitchProperties(language));

            CurrentLang = changelangType;
            // The dictionary is loaded by pack URI from the UI.Resource assembly; EN, for example,
            // loads component/Language/EN.xaml.
            ResourceDictionary res =
                new ResourceDictionary
                {
                    Source = new Uri($@"pack://application:,,,/UI.Resource;component/Language/{changelangType}.xaml")
                };
            // Walking backwards keeps indices valid during RemoveAt. Every merged dictionary with
            // the same Source is removed, so choosing a language again does not stack copies.
            for (int i = Application.Current.Resources.MergedDictionaries.Count - 1; i >= 0; i--)
            {
                if (res.Source == Application.Current.Resources.MergedDictionaries[i].Source)
                {
                    Application.Current.Resources.MergedDictionaries.RemoveAt(i);
                }
            }

            // Added last, so in WPF lookups its keys take precedence over earlier merged
            // dictionaries.
            Application.Current.Resources.MergedDictionaries.Add(res);

            // Config is updated before checkOEMUserHelp, which reads AppCurrentLanguage to pick
            // the manual folder.
            CommonAppConfig.UpdateCurrentLanguage(changelangType);
            checkOEMUserHelp();

            CommonConfigSp.GetInstance().UpdateCurLanguage(changelangType);
            LangUsedToView.Instance.CurrentLang = changelangType;
            NLogHelper.LogInfo("change language to " + changelangType.ToString());
        }
        catch (Exception e)
        {
            NLogHelper.LogError("UpdateLanguage异常", e);
        }
    }

    /// <summary>
    /// 初始化语言
    /// </summary>
    void InitLang()
    {
        try
        {
            // The priority is: the installer's language file, read once; then the follow-system
            // setting; then the last saved language; then the OS language; then EN.
            if (File.Exists(CommonFolderHelper.InstallLanConfigFile))
            {
                NLogHelper.LogInfo("InstallLanConfigFile exsit " + CommonFolderHelper.InstallLanConfigFile);
                var installLangConfigFileText = File.ReadAllText(CommonFolderHelper.InstallLanConfigFile)!;
                NLogHelper.LogInfo("InstallLanConfigFile exsit ,language is " + installLangConfigFileText + " ");
                // The file text must parse as a LanguageType name. If it does not, the OS language
                // is used, or EN when that is unavailable.
                if (Enum.TryParse(installLangConfigFileText, out LanguageType installLangTypeValue))
                {
                    UpdateLanguage(installLangTypeValue);
                }
                else
                {
                    // 从安装包配置文件读取失败，使用本地操作系统当前语言
                    var localLangType = LocalCurrentLanguageHelper.GetLocalLanguageType();
                    if (localLangType != null)
                    {
                        UpdateLanguage(localLangType.Value);
                    }
                    else
                    {
                        UpdateLanguage(LanguageType.EN);
                    }
                }

                // The installer file is deleted whether or not parsing succeeded, so later
                // launches use the saved settings instead.
                FileHelper.TryDeleteFile(CommonFolderHelper.InstallLanConfigFile);
            }
            else
            {
                // 检查是否跟随系统语言
                if (CommonConfigSp.GetInstance().GetIsLanguageFollowSystem())
                {
                    // Following the system is restored from saved config. If the system language
                    // is unavailable, the last saved language or EN is used, and listening still
                    // starts.
                    IsLanguageFollowSystem = true;
                    var systemLang = SystemLanguageHelper.GetSystemLanguage();
                    if (systemLang != null)
                    {
                        UpdateLanguage(systemLang.Value);
                    }
                    else
                    {
                        // 系统语言获取失败，使用用户设置的用户上一次的语言
                        var langType = CommonConfigSp.GetInstance().GetCurLanguage();
                        UpdateLanguage(langType ?? LanguageType.EN);
                    }
                    StartLanguageListening();
                }
                else
                {
                    NLogHelper.LogInfo("InstallLanConfigFile not exsit ");
                    // This reads the saved language and falls back to the OS language and then EN.
                    var langType = CommonConfigSp.GetInstance().GetCurLanguage();
                    NLogHelper.LogInfo($"InstallLanConfigFile exsit ,language is {langType} ");
                    // 安装包配置文件不存在，使用用户设置的用户上一次的语言
                    if (langType != null)
                    {
                        UpdateLanguage(langType.Value);
                    }
                    else
                    {
                        // 安装包配置文件不存在，使用本地操作系统当前语言
                        var localLangType = LocalCurrentLanguageHelper.GetLocalLanguageType();
                        if (localLangType != null)
                        {
                            UpdateLanguage(localLangType.Value);
                        }
                        else
                        {
                            UpdateLanguage(LanguageType.EN);
                        }
                    }
                }
            }
        }
        catch (Exception e)
        {
            NLogHelper.LogError("init language error ", e);
        }
    }

    #endregion //LanguageSwitch

    #region 用户登录相关

    /// <summary>
    /// 登录命令
    /// </summary>
    public ICommand UserLoginCommand
    {
        get { return new DelegateCommand<object>(OnLoginCommandAction, (arg) => { return true; }); }
    }

    /// <summary>
    /// 登录命令的操作方法
    /// </summary>
    /// <param name="obj"></param>
    private async void OnLoginCommandAction(object obj)
    {
        try
        {
            // The parameter must be a UIElement; anything else does nothing.
            if (obj is not UIElement uiElement) return;

            
            // An already logged-in user only gets the status corrected, and no login window opens.
            if (CloudLoginManager.Instance.IsLoggedIn())
            {
           
                LoginStatus = LoginStatusEnum.Logined;
                return;
            }
            await CloudLoginManager.Instance.ShowLoginWindowAsync();
        }
        catch (Exception)
        {
            // Any failure while showing the login window resets the status to NotLogin.
            LoginStatus = LoginStatusEnum.NotLogin;
        }
    }

    /// <summary>
    /// 登出命令
    /// </summary>
    public ICommand UserLogoutCommand
    {
        get { return new DelegateCommand<object>(OnLogoutCommandAction, (arg) => { return true; }); }
    }

    /// <summary>
    /// 点击云账号按钮，显示用户信息气泡
    /// </summary>
    public ICommand ShowUserPopCommand
    {
        get { return new DelegateCommand<object>(OnShowUserPopCommandAction, (arg) => { return true; }); }
    }

    private async void OnShowUserPopCommandAction(object obj)
    {
        try
        {
            // The popup needs a UIElement to anchor below. It is shown only when logged in with a
            // current user.
            if (obj is not UIElement uiElement) return;

            // 已登录，显示气泡
            if (CloudLoginManager.Instance.IsLoggedIn() && CloudLoginManager.Instance.GetCurrentUser() != null)
            {
                try
                {
                    // The popup shares this view model as DataContext and opens at once through
                    // IsOpen. StaysOpen false lets an outside click close it, and creation errors
                    // are swallowed.
                    var userPopup = new CloudLoginPopView
                    {
                        DataContext = this,
                        PlacementTarget = uiElement,
                        Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom,
                        IsOpen = true,
                        StaysOpen = false
                    };
                }
                catch (Exception) { }
            }
        }
        catch (Exception) { }
    }

    /// <summary>
    /// 登出命令的操作方法
    /// </summary>
    /// <param name="obj"></param>
    private void OnLogoutCommandAction(object obj)
    {
        // The local status is cleared before the cloud manager logs out.
        LoginStatus = LoginStatusEnum.NotLogin;
        CloudLoginManager.Instance.Logout();
    }

    #endregion 用户登录相关

    #endregion ToolBar相关
}
