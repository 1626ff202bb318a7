using Brireria.Base.Uitls.Models;

namespace Brireria.UI.Toolsmenu.ViewModel
{
    /// <summary>
    /// 系统日志配置窗口的勾选状态（Android 日志 / 内核日志），由窗口的复选框绑定。
    /// </summary>
    public class SysLogSettingViewModel : ViewModelBase
    {
        private bool _isAndroidChecked;
        private bool _isKernalChecked;

        public bool IsAndroidChecked
        {
            get { return _isAndroidChecked; }
            set { SetProperty(ref _isAndroidChecked, value); }
        }

        public bool IsKernalChecked
        {
            get { return _isKernalChecked; }
            set { SetProperty(ref _isKernalChecked, value); }
        }
    }
}
