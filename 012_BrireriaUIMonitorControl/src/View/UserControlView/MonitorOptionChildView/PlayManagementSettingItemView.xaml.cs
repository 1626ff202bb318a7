/*
 * Code-behind for the play management settings item. The constructor only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace Brireria.UI.MonitorControl.View.UserControlView.MonitorOptionChildView
{
    /// <summary>
    /// PlayManagementSettingItemView.xaml 的交互逻辑
    /// </summary>
    public partial class PlayManagementSettingItemView : UserControl
    {
        public PlayManagementSettingItemView()
        {
            InitializeComponent();
        }
    }
}
