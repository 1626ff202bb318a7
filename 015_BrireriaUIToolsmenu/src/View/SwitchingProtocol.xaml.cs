using Brireria.Base.Log;
using Brireria.UI.Toolsmenu.ViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Brireria.UI.Toolsmenu.View
{
    /// <summary>
    /// SwitchingProtocol.xaml 的交互逻辑
    /// </summary>
    public partial class SwitchingProtocol
    {
        private SysLogSettingViewModel currentViewModel;

        public SwitchingProtocol()
        {
            InitializeComponent();
            currentViewModel = DataContext as SysLogSettingViewModel;
        }

        private void CloseWindow(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        /// <summary>
        /// Confirm is enabled when at least one of the two options is checked. This depends on the
        /// checkbox bindings updating the view model before this handler runs.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (!currentViewModel.IsAndroidChecked && !currentViewModel.IsKernalChecked)
            {
                ConfirmButton.IsEnabled = false;
            }
            else
            {
                ConfirmButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// This has the same rule as the Checked handler, so unchecking the last option disables
        /// confirm.
        /// </summary>
        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!currentViewModel.IsAndroidChecked && !currentViewModel.IsKernalChecked)
            {
                ConfirmButton.IsEnabled = false;
            }
            else
            {
                ConfirmButton.IsEnabled = true;
            }
        }
    }
}
