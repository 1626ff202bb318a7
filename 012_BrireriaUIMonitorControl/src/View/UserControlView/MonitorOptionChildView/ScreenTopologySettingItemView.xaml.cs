/*
 * A UserControl whose code-behind only loads its XAML layout and sets no DataContext of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace Brireria.UI.MonitorControl.View.UserControlView.MonitorOptionChildView
{
    /// <summary>
    /// ScreenTopologySettingItemView.xaml 的交互逻辑
    /// </summary>
    public partial class ScreenTopologySettingItemView : UserControl
    {

        public ScreenTopologySettingItemView()
        {
            InitializeComponent();
        }



    }
}
