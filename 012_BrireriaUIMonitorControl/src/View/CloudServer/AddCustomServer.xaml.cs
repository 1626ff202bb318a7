/*
 * Dialog for adding a server; each window gets its own new AddServerViewModel as data context.
 */
using Brireria.UI.Common.ViewModel;
using Brireria.UI.MonitorControl.ViewModel;

namespace Brireria.UI.MonitorControl.View.CloudServer
{
    /// <summary>
    /// 添加自定义服务器弹窗；确定后由 AddServerViewModel.ConfirmCallback 保存并关闭
    /// </summary>
    public partial class AddCustomServer : MaskDialogWindow
    {
        public AddCustomServer()
        {
            InitializeComponent();
            DataContext = new AddServerViewModel();
        }
    }
}
