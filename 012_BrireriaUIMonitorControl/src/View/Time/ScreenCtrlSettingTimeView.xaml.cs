/*
 * Code-behind for the time-settings view, whose view model is named by the InjectViewModel
 * attribute and read back from DataContext by casting. A key press in the time-span picker calls
 * Uc_StopEvent on the view model. Leaving either group-ID text box sets that box's error flag. The
 * delete button runs the delete command for the selected NTP server and then the follow-up
 * command.
 */
using Brireria.Base.FrameRouter.Attributes;
using Brireria.UI.Common.Component.Lifecycle;
using Brireria.UI.MonitorControl.ViewModel.Time;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.RegularExpressions;


namespace Brireria.UI.MonitorControl.View.Time
{
    /// <summary>
    /// ScreenCtrlSettingTimeView.xaml 的交互逻辑
    /// </summary>
    [InjectViewModel(typeof(ScreenCtrlTimeSettingViewMode))]
    public partial class ScreenCtrlSettingTimeView : LifecycleUserControl
    {
        
            // 添加StopEvent事件定义
        public delegate void StopEventHandler();



        public ScreenCtrlSettingTimeView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 键盘按下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TimeSpanPicker_KeyDown(object sender, KeyEventArgs e)
        {
            // 处理TimeSpanPicker键盘按下事件
            ((ScreenCtrlTimeSettingViewMode)this.DataContext).Uc_StopEvent();
        }
        /// <summary>
        /// Validation runs on lost focus rather than on each keystroke; the ID is valid only as 1
        /// to 64 ASCII letters or digits, so "Group_1" or an empty box sets IsLoraSGroupIdError to
        /// true, while "A1b2" clears it.
        /// </summary>
        private void HintInputTextBoxWithDel_LostFocus(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox textBox)
            {
                var viewModel = this.DataContext as ScreenCtrlTimeSettingViewMode;
                // The one-second timeout bounds matching; if it is exceeded, Regex.IsMatch throws
                // RegexMatchTimeoutException instead of returning.
                viewModel.IsLoraSGroupIdError = !Regex.IsMatch(textBox.Text, "^[a-zA-Z0-9]{1,64}$", RegexOptions.None, TimeSpan.FromSeconds(1));
            }
        }
        /// <summary>
        /// Same pattern and timeout as the handler above, written to IsLoraPGroupIdError instead.
        /// </summary>
        private void HintInputTextBoxWithDelLoraP_LostFocus(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox textBox)
            {
                var viewModel = this.DataContext as ScreenCtrlTimeSettingViewMode;
                viewModel.IsLoraPGroupIdError = !Regex.IsMatch(textBox.Text, "^[a-zA-Z0-9]{1,64}$", RegexOptions.None, TimeSpan.FromSeconds(1));
            }
        }

        /// <summary>
        /// Deletes the chosen NTP server, then drops it from the list shown once the delete succeeded.
        /// </summary>
        private void DeleteServer_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = (ScreenCtrlTimeSettingViewMode)this.DataContext;
            // Execute is called directly, without CanExecute, and the second command follows in
            // the same call with no check of the first command's result.
            viewModel.DeleteServerCommand.Execute(viewModel.SelectedNTPServer);
            viewModel.DeleteServerAfterCommand.Execute(null);
        }

       
    }
}
