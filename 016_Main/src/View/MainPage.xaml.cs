using System.Windows;
using Main.ViewModel;

namespace Main.View
{
    /// <summary>
    /// 主页：左侧屏幕列表，右侧按选中项显示的页面
    /// </summary>
    public partial class MainPage
    {
        private readonly MainPageViewModel _viewModel;

        public MainPage()
        {
            InitializeComponent();
            _viewModel = new MainPageViewModel(page => RightFrame.Navigate(page));
            DataContext = _viewModel;
        }

        private void MainPage_OnLoaded(object sender, RoutedEventArgs e)
        {
            _viewModel.OnLoaded();
        }

        private void MainPage_OnUnloaded(object sender, RoutedEventArgs e)
        {
            _viewModel.OnUnLoad();
        }

        /// <summary>
        /// 树的选中项交给当前屏幕列表，列表再通过 MainPageSelectionChanged 通知本页导航
        /// </summary>
        private void DeviceTree_OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            _viewModel.CurDeviceListViewModel?.ItemSelectedCommand.Execute(e.NewValue);
        }
    }
}
