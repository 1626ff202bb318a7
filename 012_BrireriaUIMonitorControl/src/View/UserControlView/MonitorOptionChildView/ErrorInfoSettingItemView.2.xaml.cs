/*
 * Code-behind for an input source settings item control. The constructor only loads its XAML
 * layout, and there is no further logic here.
 */
using System.Windows;
using System.Windows.Controls;

namespace Brireria.UI.MonitorControl.View.UserControlView.MonitorOptionChildView
{
    /// <summary>
    /// InputSourceSettingItemView.xaml 的交互逻辑
    /// </summary>
    public partial class InputSourceSettingItemView : UserControl
    {
        public InputSourceSettingItemView()
        {
            InitializeComponent();
        }
    }
}
