using Brireria.Base.Log;
using Brireria.Base.Utils.Helper;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.View;
using Brireria.UI.Common.Component.Controls;
using Brireria.UI.Toolsmenu.ViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Brireria.UI.Toolsmenu.View
{
    public partial class SysConfig
    {
        private SysLogSettingViewModel currentViewModel;

        public SysConfig()
        {
            InitializeComponent();
            currentViewModel = DataContext as SysLogSettingViewModel;
            // Enabled once the terminal's config (or the user) ticks a mode.
            ConfirmButton.IsEnabled = false;
            currentViewModel.Load();
        }

        private void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            currentViewModel.Confirm(isSuccess =>
            {
                ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource(isSuccess ? "Debug_SetSuccessTip" : "Debug_SetFailedTip"), isSuccess ? ResultType.Success : ResultType.Error);
            });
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
        /// Confirm stays enabled while the Android option (or the Kernal one, not offered) is set. The view
        /// model is used without a null check, so it must come from the XAML DataContext.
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
        /// Unchecking both options disables confirm. This repeats the Checked rule so the button
        /// stays correct in either direction.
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
