/*
 * Code-behind for the about-screen page; it only loads its XAML and sets no data context.
 */
using System.Windows.Controls;

namespace Brireria.UI.MonitorControl.View.UserControlView
{
    /// <summary>
    /// 关于屏体详情页
    /// </summary>
    public partial class AboutScreenPage : UserControl
    {
        public AboutScreenPage()
        {
            InitializeComponent();
        }
    }
}
