/*
 * A UserControl whose code-behind does nothing beyond loading its XAML layout and assigns no
 * DataContext.
 */
using System.Windows;
using System.Windows.Controls;

namespace Brireria.UI.MonitorControl.View.UserControlView.MonitorOptionChildView
{
    /// <summary>
    /// TimeSynchronizationSettingItemView.xaml 的交互逻辑
    /// </summary>
    public partial class TimeSynchronizationSettingItemView : UserControl
    {

        public TimeSynchronizationSettingItemView()
        {
            InitializeComponent();
        }
    }
}
