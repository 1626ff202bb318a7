using System;
using Config.Upgrade;
using Config.Models;
using Newtonsoft.Json;

namespace Config
{
    public static class CommonAppConfig
    {
        /// <summary>
        /// Used as an open-ended upper bound for dates; it is a plain string, and its parsing
        /// depends on the caller.
        /// </summary>
        public const string DataTimeMax = "4012-01-01T00:00:00Z+08:00";

        public const int MiddleMaxWindowWidth = 1600;

        /// <summary>
        /// 演示设备IP地址
        /// </summary>
        public const string DemoVirtualDeviceIpAddress = "192.168.0.10";

        /// <summary>
        /// 数据存储目录名称,默认放在 C:\Users\{User}\AppData\Local\... 下面
        /// CTM版本 : ViPlexExpressCTM
        /// </summary>
        private const string _defaultAppDataFolderName = "ViPlexExpress";

        private static CloudUserInfo? _cloudUserInfo;

        private static bool _aiWatermarkEnabled;

        private static int _aiWatermarkPosition;

        /// <summary>
        /// 默认的DataFolderName
        /// </summary>
        public static string DefaultAppDataFolderName { get { return GetDefaultAppDataFolderName();  } }

        /// <summary>
        /// 是否是OEM版本
        /// </summary>
        public static bool IsOEM { get { return _isOEM; } }

        /// <summary>
        /// 是否关闭CTM应用商店
        /// </summary>
        public static bool IsCloseAppStore { get { return _isCloseAPPStore; } }

        /// <summary>
        /// 数据存储文件夹
        /// </summary>
        public static string DataFolderName { get { return _DataFolderName; } }

        /// <summary>
        /// App名称
        /// </summary>
        public static string AppName { get { return _appName; } }

        private static string _appName = "ViPlex Express";
          private static string _versionName = "V4.0.0";
private static long _versionCode = 4000000101;

        private static long _ctmCode = 0;

        private static AppWorkModel _appCurrentWorkModel = AppWorkModel.Async;

        private static AppThemeType _appCurrentThemeType = AppThemeType.Dark;

        private static LanguageType _appCurrentLanguage = LanguageType.ZH;

        /// <summary>
        /// Returned as is by DefaultDevicePwd; nothing here changes it after start-up.
        /// </summary>
        private static string _defaultDevicePwd = "<DEFAULT_DEVICE_PASSWORD>";
        private static bool _isAutoScreenShot = true;

        private static string _userDistinctId = "";

        /// <summary>
        /// Sensor 媒体复用读取链路的全局开关，固定启用。
        /// </summary>
        private static readonly bool _isEnableSfConfigGlobalCapabilityGate = true;

        private static readonly object _aiWatermarkLock = new object();

        public static bool IsAutoLogin { get; } = true;

        public static bool IsHighLevelLogin { get; set; } = false;

        private static bool _isOEM = false;
        private static bool _isCloseAPPStore = false;
        private static string _DataFolderName = "EXOEM";

        // 是否需要读取测试节点数据
        private static bool _showTestNode = false;

        private static bool _isStartArp = true;

        /// <summary>
        /// Gets or sets app language changed notify
        /// </summary>
        public static EventHandler<LanguageType>? AppLanguageChanged { get; set; }

        /// <summary>
        /// Get current language
        /// </summary>
        public static LanguageType AppCurrentLanguage { get { return _appCurrentLanguage; } }

        /// <summary>
        /// Gets or sets app work model changed notify
        /// </summary>
        public static EventHandler<AppWorkModel>? AppWorkModelChanged { get; set; }


        /// <summary>
        /// Get current app work model
        /// </summary>
        public static AppWorkModel AppCurrentWorkModel { get { return _appCurrentWorkModel; } }

        /// <summary>
        /// Gets or sets app Theme Type changed notify
        /// </summary>
        public static EventHandler<AppThemeType>? AppThemeTypeChanged { get; set; }

        /// <summary>
        /// Gets or sets app Theme Type Before changed notify
        /// </summary>
        public static EventHandler<AppThemeType>? BeforeAppThemeTypeChanged { get; set; }
        /// <summary>
        /// Gets or sets app Theme Type After changed notify
        /// </summary>
        public static EventHandler<AppThemeType>? AfterAppThemeTypeChanged { get; set; }

        /// <summary>
        /// Get current themeType
        /// </summary>
        public static AppThemeType AppCurrentThemeType { get { return _appCurrentThemeType; } }

        /// <summary>
        /// 当前用户的DistinctId
        /// </summary>
        public static string UserDistinctId { get { return _userDistinctId; } }

        /// <summary>
        /// App版本号
        /// </summary>
        public static string VersionName { get { return _versionName; } }

        /// <summary>
        /// App正式版本号
        /// </summary>
        public static bool IsReleaseVersion
        {
            get
            {
                if (string.IsNullOrEmpty(_versionName))
                    return false;

                // Any version name containing "Beta" or "Test", in any case, counts as
                // non-release; an empty name also counts as non-release.
                return !_versionName.Contains("Beta", StringComparison.OrdinalIgnoreCase) &&
                       !_versionName.Contains("Test", StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// 获取登录账号时候的版本号，（正式版账号和测试版账号可以通用）
        /// </summary>
        /// <returns></returns>
        public static string? GetLoginVersion()
        {
            // Every "V" is removed and only the first three parts are kept, so "V4.0.0.0101" gives
            // "4.0.0"; a name with fewer than three dot-separated parts gives null.
            string[] strversion = VersionName.Replace("V", "").Split('.');
            if (strversion != null && strversion.Length >= 3)
            {
                return (strversion[0] + "." + strversion[1] + "." + strversion[2]);
            }
            return null;
        }

        /// <summary>
        /// App版本号
        /// </summary>
        public static long VersionCode { get { return _versionCode; } }

        /// <summary>
        /// CTM版本号
        /// </summary>
        public static long CtmCode { get { return _ctmCode; } }

        /// <summary>
        /// 默认连接设备密码
        /// </summary>
        public static string DefaultDevicePwd { get { return _defaultDevicePwd; } }

        /// <summary>
        /// 播放器截图设置
        /// </summary>
        public static bool IsAutoScreenShot { get { return _isAutoScreenShot; } }

        public static bool IsEnableSfConfigGlobalCapabilityGate { get { return _isEnableSfConfigGlobalCapabilityGate; } }

        /// <summary>
        /// 视频默认素材路径
        /// </summary>
        public static string VideoPlaceHolderPath
        {
            get { return CommonFolderHelper.GetMediaPath("video_placeholder.mp4"); }
        }

        /// <summary>
        /// 当前登录的云盘账号信息，不可修改它
        /// </summary>
        public static CloudUserInfo? CloudUserInfo => _cloudUserInfo;

        /// <summary>
        /// 是否云盘已经登录了
        /// </summary>
        public static bool IsCloudUserLogined => CloudUserInfo?.IsUserTokenValid == true;

        /// <summary>
        /// 是否启用测试节点,默认先为空只读取正式的节点即可,根据参数信息控制
        /// </summary>
        public static bool IsShowTestNode => _showTestNode;

        /// <summary>
        /// 云盘账户变更通知，参数为当前值
        /// </summary>
        public static EventHandler<CloudUserInfo?>? CloudUserInfoChanged { get; set; }

        public static EventHandler<string>? UserDistinctIdChanged { get; set; }

        /// <summary>
        /// 默认是true,只有真正需要启动上报ARP信息才需要
        /// </summary>
        public static bool IsStartArp => _isStartArp;

        /// <summary>
        /// 当启用 Arp 且启用全局能力开关时，需要搜索复用栈,否则不需要
        /// </summary>
        public static bool IsStartArpSearch => _isStartArp && _isEnableSfConfigGlobalCapabilityGate;

        /// <summary>
        /// AI水印是否启用
        /// </summary>
        public static bool AiWatermarkEnabled
        {
            get
            {
                // Only the two AI watermark fields are guarded by this lock; the other settings
                // here are read and written without one.
                lock (_aiWatermarkLock)
                {
                    return _aiWatermarkEnabled;
                }
            }
            set
            {
                lock (_aiWatermarkLock)
                {
                    _aiWatermarkEnabled = value;
                }
            }
        }

        /// <summary>
        /// AI水印位置
        /// </summary>
        public static int AiWatermarkPosition
        {
            get
            {
                lock (_aiWatermarkLock)
                {
                    return _aiWatermarkPosition;
                }
            }
            set
            {
                lock (_aiWatermarkLock)
                {
                    _aiWatermarkPosition = value;
                }
            }
        }

        /// <summary>
        /// 获取默认的数据存储目录名称
        /// </summary>
        /// <returns></returns>
        private static string GetDefaultAppDataFolderName()
        {
            // An OEM build always uses the folder name from UpdateOEM, whatever the CTM code is.
            if (_isOEM)
            {
                return DataFolderName;
            }
            // CTM codes up to 20000, including the default 0, keep the standard folder; higher
            // codes switch to the CTM folder.
            if (CtmCode <= 20000)
            {
                return _defaultAppDataFolderName;
            }
            return "ViPlexExpressCTM";
        }

        public static void SetAppName(string appName)
        {
            _appName = appName;
        }

        /// <summary>
        /// 更新是否需要读取测试的node_test数据
        /// </summary>
        /// <param name="shoeTestNode"></param>
        public static void SetIsShowTestNode(bool shoeTestNode)
        {
            _showTestNode = shoeTestNode;
        }


        /// <summary>
        /// 更新Arp模块是否需要工作
        /// isStartArp
        ///1.服务端服务获取开关；
        ///（1）如果需要服务端获取Server告知App开关情况，需要将Json中的IsStartArp改为false
        ///(2)如果只是App启动即可调用启动服务和复用栈，则Json中的IsStartArp是true
        /// </summary>
        /// <param name="isStartArp"></param>
        public static void UpdateIsStartArp(bool isStartArp)
        {
            _isStartArp = isStartArp;
        }


        /// <summary>
        /// get language type
        /// </summary>
        /// <param name="languageStr"></param>
        /// <returns></returns>
        public static LanguageType GetLanguageByStr(string languageStr)
        {
            // Parsing matches enum member names or numbers as written; unknown or empty text falls
            // back to Chinese.
            if (!Enum.TryParse(languageStr, out LanguageType language))
            {
                return LanguageType.ZH;
            }
            return language;
        }

        /// <summary>
        /// Update current language 
        /// </summary>
        /// <param name="languageStr"></param>
        private static void UpdateCurrentLanguage(string languageStr)
        {
            UpdateCurrentLanguage(GetLanguageByStr(languageStr));
        }

        /// <summary>
        /// Update current language 
        /// </summary>
        /// <param name="languageType"></param>
        public static void UpdateCurrentLanguage(LanguageType languageType)
        {
            _appCurrentLanguage = languageType;
            // This fires even when the language has not changed, unlike the work model and theme
            // updates.
            AppLanguageChanged?.Invoke(null, languageType);
        }

        /// <summary>
        /// Update current app work model
        /// </summary>
        /// <param name="model"></param>
        public static void UpdateCurrentWorkModel(AppWorkModel model)
        {
            // Setting the same value again returns early, so listeners are only told about real
            // changes.
            if (_appCurrentWorkModel == model)
            {
                return;
            }
            _appCurrentWorkModel = model;
            AppWorkModelChanged?.Invoke(null, model);
        }

        /// <summary>
        /// Update current app version info
        /// </summary>
        /// <param name="version"></param>
        /// <param name="versionCode"></param>
        /// <param name="ctmCode"></param>
        public static void UpdateVersion(string version, long versionCode, long ctmCode)
        {
            // The three values are set without checking, so a caller must pass a matching name,
            // code and CTM code.
            _versionName = version;
            _versionCode = versionCode;
            _ctmCode = ctmCode;
        }


        /// <summary>
        /// Update current app OEM info
        /// </summary>
        /// <param name="isOEM"></param>
        /// <param name="isCloseAPPStore"></param>
        /// <param name="dataPath"></param>
        public static void UpdateOEM(bool isOEM, bool isCloseAPPStore, string dataPath)
        {
            _isOEM = isOEM;
            _isCloseAPPStore = isCloseAPPStore;
            // DefaultAppDataFolderName reads this value while OEM is on, so it must be set before
            // the first folder path is built.
            _DataFolderName = dataPath;
        }


        /// <summary>
        /// Update current themeType
        /// </summary>
        /// <param name="themeType"></param>
        public static void UpdateCurrentThemeType(AppThemeType themeType)
        {
            if (_appCurrentThemeType == themeType)
            {
                return;
            }
            _appCurrentThemeType = themeType;
            AppThemeTypeChanged?.Invoke(null, themeType);
        }

        /// <summary>
        /// BeforeChanged and AfterChanged only raise their events; they do not change the stored
        /// theme.
        /// </summary>
        public static void BeforeChanged(AppThemeType themeType)
        {
            BeforeAppThemeTypeChanged?.Invoke(null, themeType);
        }

        public static void AfterChanged(AppThemeType themeType)
        {
            AfterAppThemeTypeChanged?.Invoke(null, themeType);
        }

        /// <summary>
        /// Update is auto screen shot
        /// </summary>
        /// <param name="isAuto"></param>
        public static void UpdateAutoScreenShot(bool isAuto)
        {
            _isAutoScreenShot = isAuto;
        }

        /// <summary>
        /// 更新DistinctId
        /// </summary>
        /// <param name="newDistinctId"></param>
        public static void UpdateDistinctId(string? newDistinctId)
        {
            // Null, empty or blank ids are ignored, so an earlier id is kept instead of being
            // cleared.
            if (string.IsNullOrWhiteSpace(newDistinctId ?? "")) return;
            // The match ignores case, so an id that differs only in case neither replaces the
            // stored one nor raises the event.
            if (!string.Equals(_userDistinctId, newDistinctId, StringComparison.OrdinalIgnoreCase))
            {
                _userDistinctId = newDistinctId ?? "";
                CommonAppConfig.UserDistinctIdChanged?.Invoke(null, CommonAppConfig._userDistinctId);
            }
        }

        /// <summary>
        /// 更新当前用户信息
        /// </summary>
        /// <param name="cloudUser"></param>
        /// <param name="notify">是否通知变更</param>
        public static void UpdateCurrentUserInfo(CloudUserInfo cloudUser, bool notify = true)
        {
            // The user is stored before the event fires, so handlers that read CloudUserInfo see
            // the new value. The distinct id is updated even when notify is false.
            _cloudUserInfo = cloudUser;
            if (notify)
            {
                CloudUserInfoChanged?.Invoke(null, cloudUser);
            }
            UpdateDistinctId(cloudUser.DistinctId);
        }

      
    }
}
