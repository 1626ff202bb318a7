/*
 * Reads the terminal's switching protocol number into the Level control when the window opens, and
 * writes the chosen value back on Confirm through the JT repository. The read answers through a
 * callback, so Level keeps its XAML default until then, and also if the read fails or returns no
 * data. The checkbox handlers tie Confirm's enabled state to the Android and Kernal flags of the
 * view model taken from DataContext.
 */
using Brireria.Base.Log;
using Brireria.Base.Utils.Helper;
using Brireria.Core.Device.Control.JTTraffic;
using brireria.Core.Device;
using brireria.Core.Device.Model.Device;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.View;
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
        private readonly IJTRepository jtRepository;

        public SwitchingProtocol(DeviceModel deviceModel = null)
        {
            InitializeComponent();
            currentViewModel = DataContext as SysLogSettingViewModel;
            jtRepository = new DeviceControlRepositories(deviceModel).JTRepository;
            // The protocol is a raw number (one byte on the wire); the window opens on the terminal's current one.
            jtRepository?.GetSwitchingProtocol(result =>
            {
                if (result.IsSuccess && result.Data != null)
                {
                    // Dispatcher.Invoke puts the update on the window's UI thread, whatever thread
                    // the callback runs on.
                    Dispatcher.Invoke(() => Level.Value = result.Data.Protocol);
                }
            });
        }

        private void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            // Whatever Level shows is sent, even if the initial read has not answered yet.
            var switchingProtocol = new global::Brireria.Core.Device.Model.JTTraffic.SwitchingProtocol { Protocol = Level.Value };
            jtRepository?.SetSwitchingProtocol(switchingProtocol, result =>
            {
                ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource(result.IsSuccess ? "Debug_SetSuccessTip" : "Debug_SetFailedTip"), result.IsSuccess ? ResultType.Success : ResultType.Error);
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
        /// Confirm is enabled while at least one of the two flags is set. The view model is used
        /// without a null check, so DataContext must be a SysLogSettingViewModel or this throws.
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
        /// Applies the same rule as CheckBox_Checked, so clearing the last flag disables Confirm.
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
