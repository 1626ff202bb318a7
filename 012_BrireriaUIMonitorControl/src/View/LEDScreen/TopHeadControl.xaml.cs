/*
 * UserControl for one top ruler header, whose Width ScreenConfigMain sets from the zoom scale.
 */
using System.Windows.Controls;

namespace Brireria.UI.MonitorControl.View.LEDScreen
{
    /// <summary>
    ///     TopHeadControl.xaml 的交互逻辑
    /// </summary>
    public partial class TopHeadControl : UserControl
    {
        public TopHeadControl()
        {
            InitializeComponent();
        }
    }
}
