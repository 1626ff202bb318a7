/*
 * Holds the string keys that name messages passed between parts of the application. They are
 * grouped by area: navigation and login, window and display state, device status and settings,
 * playback and media lists, publishing checks, the task and download task centres, logs, and
 * upgrades. Every key is a const string, so a sender and a receiver meet on a message only when
 * both use the same value. Many values are the member name in Pascal case, but several differ.
 * Two, MainWindowActivatedStable and UceRenderFailureDetected, come from nameof and so always
 * equal the member name, which means renaming either member changes its key.
 */
namespace Config
{
    /// <summary>
    /// These are const fields, so the C# compiler copies each value into every assembly that reads
    /// it, and changing a value means rebuilding those assemblies too. The download task centre
    /// keys are the task centre keys with DOWNLOAD_TASK_CENTER_MESSAGE_PREFIX in front: "DownLoad"
    /// + "TaskCenterTipMessage" gives "DownLoadTaskCenterTipMessage". The same holds for the show,
    /// status-changed and switch-tab keys, so editing one side alone ends that pairing. Likewise
    /// the four device count keys are the DEVICE_STATE_CHANGED value followed by "_AllCount",
    /// "_OnlineLoggedCount", "_OnlineNotLoggedCount" or "_OfflineCount".
    /// </summary>
    public static class MessageType
    {
        /// <summary>
        /// Value is the member name in Pascal case; share the constant rather than retyping the
        /// literal.
        /// </summary>
        public const string MAIN_ROUTER_MESSAGE = "MainRouterMessage";
        /// <summary>
        /// Value differs from the member name: the name reads HEIGHT where the string reads High,
        /// and the string adds an Is prefix and a Message suffix. A text search for the name's
        /// wording will not find the string.
        /// </summary>
        public const string HEIGHT_LEVEL_LOGIN = "IsHighLevelLoginMessage";
        /// <summary>
        /// Value is the member name in Pascal case and, unlike the two keys above, has no Message
        /// suffix.
        /// </summary>
        public const string SHOW_LOGIN_WINDOW = "ShowLoginWindow";

        /// <summary>
        /// The only value here that begins with a lowercase letter, so it cannot be rebuilt by
        /// Pascal-casing the member name; refer to it through this constant.
        /// </summary>
        public const string APP_THEME_CHANGED = "appThemeChanged";

        /// <summary>
        /// Member name is already in Pascal case and the value is that name as a literal; unlike
        /// the nameof keys, renaming the member leaves the value unchanged.
        /// </summary>
        public const string SoftwareCheckUpdate = "SoftwareCheckUpdate";

        /// <summary>关闭画布右键菜单</summary>
        public const string CloseCanvasRightMenu = "CloseCanvasRightMenu";

        /// <summary>主窗口状态发生了变化</summary>
        public const string MainWindowStateChanged = "MainWindowStateChanged";

        /// <summary>判断MainWindow是否处于激活状态稳定了</summary>
        public const string MainWindowActivatedStable = nameof(MainWindowActivatedStable);

        /// <summary>显示器拓扑发生了变化</summary>
        public const string DisplayTopologyChanged = "DisplayTopologyChanged";

        /// <summary>显示器拓扑稳定了</summary>
        public const string DisplayTopologyStable = "DisplayTopologyStable";

        /// <summary>开机立卡错误发生了</summary>
        public const string UceRenderFailureDetected = nameof(UceRenderFailureDetected);

        /// <summary>选择设备树的设备项</summary>
        public const string SELECT_DEVICE_TREE_ITEM = "SelectDeviceTreeItem";

        /// <summary>选择设备状态发生变化</summary>
        public const string DEVICE_STATUS_CHANGED = "DeviceStatusChanged";

        /// <summary>设备状态发生变化</summary>
        public const string DEVICE_STATE_CHANGED = "DeviceStateChanged";

        /// <summary>设备状态数量变化</summary>
        public const string DEVICE_STATE_CHANGED_ALL_COUNT = "DeviceStateChanged_AllCount";

        /// <summary>设备状态数量变化</summary>
        public const string DEVICE_STATE_CHANGED_ONLINE_LOGGED_COUNT = "DeviceStateChanged_OnlineLoggedCount";

        /// <summary>设备状态数量变化</summary>
        public const string DEVICE_STATE_CHANGED_ONLINE_NOT_LOGGED_COUNT = "DeviceStateChanged_OnlineNotLoggedCount";

        /// <summary>设备状态数量变化</summary>
        public const string DEVICE_STATE_CHANGED_OFFLINE_COUNT = "DeviceStateChanged_OfflineCount";

        /// <summary>设备自动登录状态发生变化</summary>
        public const string DEVICE_AUTO_LOGIN_STATUS_CHANGED = "DeviceAutoLoginStatusChanged";

        /// <summary>重启中</summary>
        public const string RESTARTING = "Restarting";

        /// <summary>设置静态IP结果</summary>
        public const string STATIC_IP_SETTING_RESULT = "StaticIPSettingResult";

        /// <summary>通信网络设置配置发生了变化</summary>
        public const string LOCAL_NETWORK_CONFIG_CHANGED = "LocalNetworkConfigChanged";

        /// <summary>通知详情界面选择设备截图</summary>
        public const string SCREENSHOT_SELECT_DEVICE = "ScreenShotSelectDevice";

        /// <summary>设备亮度变化后的通知（详情界面）</summary>
        public const string DEVICE_BRIGHTNESS_CHANGED_SCREENSHOT = "DEVICE_BRIGHTNESS_CHANGED_SCREENSHOT";

        /// <summary>设备色温变化后的通知（详情界面）</summary>
        public const string DEVICE_COLORTEMPERATURE_CHANGED_SCREENSHOT = "DEVICE_COLORTEMPERATURE_CHANGED_SCREENSHOT";

        /// <summary>设备音频变化后的通知（详情界面）</summary>
        public const string DEVICE_AUDIO_CHANGED_SCREENSHOT = "DEVICE_AUDIO_CHANGED_SCREENSHOT";

        /// <summary>设备亮度变化后的通知</summary>
        public const string DEVICE_BRIGHTNESS_CHANGED = "DEVICE_BRIGHTNESS_CHANGED";

        /// <summary>设备色温变化后的通知</summary>
        public const string DEVICE_COLORTEMPERATURE_CHANGED = "DEVICE_COLORTEMPERATURE_CHANGED";

        /// <summary>设备音频变化后的通知</summary>
        public const string DEVICE_AUDIO_CHANGED = "DEVICE_AUDIO_CHANGED";

        /// <summary>设备亮度模式变化后的通知</summary>
        public const string DEVICE_BRIGHTNESS_MODE_CHANGED = "DEVICE_BRIGHTNESS_MODE_CHANGED";

        /// <summary>设备播放状态变化后的通知</summary>
        public const string DEVICE_PLAY_STATUS_CHANGED = "DEVICE_PLAY_STATUS_CHANGED";

        /// <summary>设备播放数量发生变化</summary>
        public const string DEVICE_PLAY_Count_CHANGED = "DEVICE_PLAY_Count_CHANGED";

        /// <summary>设备屏幕分辨率发生了变化</summary>
        public const string DEVICE_SCREEN_RESOLUTION_CHANGED = "DeviceScreenResolutionChanged";

        /// <summary>设备信源切换发生变化</summary>
        public const string DEVICE_SCREEN_SOURCE_SWITCHED = "DEVICE_SCREEN_SOURCE_SWITCHED";

        /// <summary>U盘挂载状态发生变化</summary>
        public const string DEVICE_UDISK_MOUNT_STATUS_CHANGED = "DEVICE_UDISK_MOUNT_STATUS_CHANGED";

        /// <summary>快速推送局发生了变化</summary>
        public const string PARTIALUPDATEPUSH = "PartialUpdatePushSuccess";

        /// <summary>播放列表刷新了</summary>
        public const string PLAY_LIST_REFRESH = "PlayListRefresh";

        /// <summary>多媒体列表刷新了</summary>
        public const string RefreshMediaList = "RefreshMediaList";

        /// <summary>文档选中列表更新了</summary>
        public const string RefreshDocumentList = "RefreshDocumentList";

        /// <summary>节目发布按钮是否可用发生了变化</summary>
        public const string PROGRAM_PUBLISH_BTN_IS_ENABLE_MESSAGE = "Program_PublishBtnIsEnableMessage";

        /// <summary>节目批量发布按钮是否可用发生了变化</summary>
        public const string PROGRAM_BATCH_PUBLISH_BTN_IS_ENABLE_MESSAGE = "Program_BatchPublishBtnIsEnableMessage";

        /// <summary>发送发布检查消息</summary>
        public const string PUBLISH_CHECK_MESSAGE = "PublishCheckMessage";

        /// <summary>当前设备实时检查消息</summary>
        public const string PROGRAM_REAL_TIME_CHECK_MESSAGE = "ProgramRealTimeCheckMessage";

        /// <summary>局播列表区域添加媒体到屏幕消息</summary>
        public const string ADD_MEDIA_TO_SCREEN_MESSAGE = "AddMediaToScreenMessage";

        ///<summary>统一读取设备播放控制器</summary>
        public const string DEVICE_READ_PROGRAM = "DeviceReadProgram";

        /// <summary>删除素材库已经下载的文件</summary>
        public const string DELETE_LOCAL_MEDIA = "DeleteLocalMedia";

        /// <summary>下载媒体结束</summary>
        public const string DOWN_MEDIA_END = "DownMediaEnd";

        /// <summary>节目单发布按钮是否可用发生了变化</summary>

        public const string SCHEDULE_PUBLISH_BTN_IS_ENABLE_MESSAGE = "Schedule_PublishBtnIsEnableMessage";

        /// <summary>节目单批量发布按钮是否可用发生了变化</summary>
        public const string SCHEDULE_BATCH_PUBLISH_BTN_IS_ENABLE_MESSAGE = "Schedule_BatchPublishBtnIsEnableMessage";

        /// <summary>发送发布检查消息</summary>
        public const string SCHEDULE_CHECK_MESSAGE = "ScheduleCheckMessage";

        /// <summary>任务队列中心状态发生了变化</summary>
        public const string TASK_CENTER_TASK_STATUS_CHANGED = "TaskCenter_TaskStatusChanged";

        /// <summary>任务队列中心任务组进度发生了变化</summary>
        public const string TASK_CENTER_TASK_GROUP_PROGRESS_CHANGED = "TaskCenter_TaskGroupProgressChanged";

        /// <summary>重试消息</summary>
        public const string TASK_CENTER_RETRY_MESSAGE = "TaskCenterRetryMessage";

        /// <summary>打开任务中心指定页签</summary>
        public const string TASK_CENTER_SHOW_MESSAGE = "TaskCenterShowMessage";

        /// <summary>任务中心冒泡消息</summary>
        public const string TASK_CENTER_TIP_MESSAGE = "TaskCenterTipMessage";

        /// <summary>切换页签</summary>
        public const string TASK_CENTER_SWITCH_TAB_MESSAGE = "TaskCenterSwitchTabMessage";

        /// <summary>打开下载任务中心指定页签</summary>
        public const string DOWNLOAD_TASK_CENTER_SHOW_MESSAGE = "DownLoadTaskCenterShowMessage";

        ///<summary>下载任务前缀</summary>
        public const string DOWNLOAD_TASK_CENTER_MESSAGE_PREFIX = "DownLoad";

        /// <summary>下载任务中心冒泡消息</summary>
        public const string DOWNLOAD_TASK_CENTER_TIP_MESSAGE = "DownLoadTaskCenterTipMessage";

        /// <summary> 下载任务中心的某个下载任务进度发生了变化</summary>
        public const string DOWNLOAD_TASK_CENTER_TASK_STATUS_CHANGED = "DownLoadTaskCenter_TaskStatusChanged";

        /// <summary> 下载任务中心页签切换</summary>
        public const string DOWNLOAD_TASK_CENTER_SWITCH_TAB_MESSAGE = "DownLoadTaskCenterSwitchTabMessage";

        /// <summary>日志窗口切换到日志文件标签页</summary>
        public const string DEBUG_TOOLS_SWITCH_TO_LOG_FILE_TAB = "DebugTools_SwitchToLogFileTab";

        /// <summary>升级状态发生了变化</summary>
        public const string UPGRADE_STATE_CHANGED = "UpgradeStateChanged";

        /// <summary>设备升级结果发生了变化</summary>
        public const string UPGRADE_DEVICE_RESULT_CHANGED = "UpgradeDeviceResultChanged";

        ///<summary>快速配置导入结果发生了变化</summary>
        public const string QUICK_CONFIG_IMPORT_RESULT_CHANGED = "QuickConfigImportResultChanged";
    }
}
