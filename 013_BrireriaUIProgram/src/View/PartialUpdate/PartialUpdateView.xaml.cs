/*
 * Partial update dialog owned by the main window: its view model is created in the constructor and
 * initialized once the window has loaded, and confirming only sets DialogResult true for the
 * caller to act on.
 */
using System.Windows;
using Brireria.UI.Program.ViewModel.PartialUpdate;

namespace Brireria.UI.Program.View.PartialUpdate
{
    /// <summary>
    /// 局部更新：选择要更新的槽位（已有内容的槽位带标记）；确定后由节目编辑页发布。
    /// </summary>
    public partial class PartialUpdateView : Window
    {
        public PartialUpdateView()
        {
            InitializeComponent();
            Owner = Application.Current?.MainWindow;
            DataContext = new PartialUpdateViewModel();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // 回读设备上已有的局部更新槽位
            (DataContext as PartialUpdateViewModel)?.Init();
        }

        private void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
