/*
 * Opens the APK install options window with its XAML layout and a new view model created for each
 * instance.
 */
using Brireria.UI.Common.ViewModel;

namespace Brireria.UI.Common.View
{
    /// <summary>
    /// 安装 APK 前的选项框：安装后自动运行、开机自启。
    /// </summary>
    public partial class ApkInstallOptionsBox : MaskWindow
    {
        public ApkInstallOptionsBox()
        {
            InitializeComponent();
            DataContext = new ApkInstallOptionsBoxViewModel();
        }
    }
}
