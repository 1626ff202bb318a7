/*
 * Holds one process-wide startup upgrade mode. SetMode changes it and raises ModeChanged, and the
 * prompt texts are read from the resource dictionary only while the mode is LegacyDbMigration.
 */
using System;
using Brireria.Base.Utils.Helper;

namespace Main.Startup
{
    /// <summary>
    /// 启动过程中的升级提示协调器
    /// </summary>
    public static class StartupUpgradeCoordinator
    {
        /// <summary>
        /// 当前升级提示模式
        /// </summary>
        public static StartupUpgradeMode CurrentMode { get; private set; } = StartupUpgradeMode.None;

        /// <summary>
        /// 是否需要显示主标题区的升级提示文案
        /// </summary>
        public static bool ShowPromptText => CurrentMode == StartupUpgradeMode.LegacyDbMigration;

        /// <summary>
        /// 模式变化事件
        /// </summary>
        public static event Action? ModeChanged;

        /// <summary>
        /// 设置升级模式
        /// </summary>
        public static void SetMode(StartupUpgradeMode mode)
        {
            // Setting the current mode again returns here, so ModeChanged fires only on a real
            // change.
            if (CurrentMode == mode)
            {
                return;
            }

            CurrentMode = mode;
            // The property is assigned first, so handlers that read CurrentMode or ShowPromptText
            // already see the new mode.
            ModeChanged?.Invoke();
        }

        /// <summary>
        /// 获取当前应显示的提示文案
        /// </summary>
        public static (string title, string subTitle) GetPromptTexts()
        {
            // For None and PlaylistDurationBackfill both texts are empty strings.
            if (!ShowPromptText)
            {
                return (string.Empty, string.Empty);
            }

            return (
                ResourceDictionaryManager.GetResource("Text_Self_Upgrading", null),
                ResourceDictionaryManager.GetResource("SelfProgramUpgradeTooltip", null));
        }
    }
}
