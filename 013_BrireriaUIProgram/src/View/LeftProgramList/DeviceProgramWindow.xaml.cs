/*
 * Dialog listing programs on a playback device for import into the local list; its view model does
 * the search and import, and the window closes only when the import callback fires.
 */
using System.Windows;
using System.Windows.Input;
using brireria.Core.Device.Model.Device;
using Brireria.UI.Program.ViewModel.LeftProgramList;

namespace Brireria.UI.Program.View.LeftProgramList
{
    /// <summary>
    /// 播放盒节目：列出设备上的节目，选中一个导入为本地节目；导入成功后关闭。
    /// </summary>
    public partial class DeviceProgramWindow : Window
    {
        internal DeviceProgramWindowViewModel ViewModel { get; }

        public DeviceProgramWindow(DeviceModel deviceModel)
        {
            InitializeComponent();
            Owner = Application.Current?.MainWindow;
            ViewModel = new DeviceProgramWindowViewModel(deviceModel);
            DataContext = ViewModel;
        }

        private void SearchTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Enter runs the search with the box's current text.
                ViewModel.SearchDeviceProgram.Execute(SearchTextBox.Text);
            }
        }

        /// <summary>
        /// The view model reports a successful import through CreateNewProgramAction (set by the
        /// program list); the window closes only then.
        /// </summary>
        private void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            var onCreated = ViewModel.CreateNewProgramAction;
            // The callback is wrapped only for the duration of the Execute call and the original
            // is restored in finally, so later callbacks are neither wrapped twice nor made to
            // close this window.
            ViewModel.CreateNewProgramAction = (uuid, status, refresh, programId) =>
            {
                onCreated?.Invoke(uuid, status, refresh, programId);
                Close();
            };
            try
            {
                ViewModel.ConfirmCommand.Execute(ViewModel.SelectDeviceProgram);
            }
            finally
            {
                ViewModel.CreateNewProgramAction = onCreated;
            }
        }
    }
}
