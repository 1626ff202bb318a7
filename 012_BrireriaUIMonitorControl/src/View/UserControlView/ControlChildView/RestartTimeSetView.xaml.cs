/*
 * Code-behind for the timed-restart dialog, a MaskDialogWindow that adds no logic beyond loading
 * its XAML in the constructor.
 */
using Brireria.UI.Common.Component.Buttons;
using Brireria.UI.Common.ViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Brireria.UI.MonitorControl.View.UserControlView.ControlChildView
{
    /// <summary>
    /// 自动设置重启主页-“点击定时设置”弹出的窗口
    /// </summary>
    public partial class RestartTimeSetView : MaskDialogWindow
    {
        public RestartTimeSetView()
        {
            InitializeComponent();
        }
    }
}
