/*
 * Window describing an upgrade package. Its confirm button runs the caller-supplied UpgradeAction,
 * when one is set, and then closes, so the action runs while the window is still open.
 */
using System;
using System.Windows;

namespace Brireria.UI.Device.View.Configuration
{
    /// <summary>
    /// UpdateExplanationWindow.xaml 升级包说明：版本、大小与更新内容，可从这里开始升级
    /// </summary>
    public partial class UpdateExplanationWindow : Window
    {
        public UpdateExplanationWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 点击升级时执行
        /// </summary>
        public Action? UpgradeAction { get; set; }

        private void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            UpgradeAction?.Invoke();
            Close();
        }
    }
}
