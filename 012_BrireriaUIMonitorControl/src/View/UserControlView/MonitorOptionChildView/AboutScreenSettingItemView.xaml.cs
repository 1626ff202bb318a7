/*
 * Code-behind for a settings item control. Its constructor only loads the XAML-defined layout, so
 * all appearance and behaviour live in markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Brireria.UI.MonitorControl.View.UserControlView.MonitorOptionChildView
{
    /// <summary>
    /// AboutScreenSettingItemView.xaml 的交互逻辑
    /// </summary>
    public partial class AboutScreenSettingItemView : UserControl
    {
        public AboutScreenSettingItemView()
        {
            InitializeComponent();
        }
    }
}
