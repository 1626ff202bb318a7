/*
 * Shows the startup upgrade prompt texts and refreshes them while the page is loaded, following
 * the coordinator's ModeChanged event.
 */
using System;
using System.Windows;
using Main.Startup;

namespace Main.View
{
    /// <summary>
    /// 启动升级页：旧库迁移/总时长回填期间显示，文案取自 StartupUpgradeCoordinator
    /// </summary>
    public partial class SelfUpgradePage
    {
        public SelfUpgradePage()
        {
            InitializeComponent();
        }

        private void SelfUpgradePage_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Removing the handler first keeps a single subscription when the page is loaded more
            // than once.
            StartupUpgradeCoordinator.ModeChanged -= OnModeChanged;
            StartupUpgradeCoordinator.ModeChanged += OnModeChanged;
            UpdatePromptTexts();
        }

        private void SelfUpgradePage_OnUnloaded(object sender, RoutedEventArgs e)
        {
            StartupUpgradeCoordinator.ModeChanged -= OnModeChanged;
        }

        private void OnModeChanged()
        {
            // The update is queued on the page's dispatcher, so the text blocks are changed on the
            // UI thread whichever thread raised the event.
            Dispatcher.BeginInvoke(new Action(UpdatePromptTexts));
        }

        private void UpdatePromptTexts()
        {
            var (title, subTitle) = StartupUpgradeCoordinator.GetPromptTexts();
            TitleText.Text = title;
            SubTitleText.Text = subTitle;
        }
    }
}
