using System.Windows;
using Brireria.Base.Utils.Helper;
using Config;

namespace Brireria.UI.Cloud.Login.Views
{
    /// <summary>
    /// 云账号气泡：显示当前登录的用户名和退出登录按钮
    /// </summary>
    public partial class CloudLoginPopView
    {
        public CloudLoginPopView()
        {
            InitializeComponent();
            UserNameText.Text = CommonAppConfig.CloudUserInfo?.Username ?? string.Empty;
            LogoutButton.Content = ResourceDictionaryManager.GetResource("Cloud_Logout");
        }

        /// <summary>
        /// The logout itself is the main window's UserLogoutCommand (the popup's DataContext), which
        /// also clears the toolbar's login state.
        /// </summary>
        private void LogoutButton_Click(object sender, RoutedEventArgs e)
        {
            IsOpen = false;
        }
    }
}
