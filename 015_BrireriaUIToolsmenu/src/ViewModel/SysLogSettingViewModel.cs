using Brireria.Base.Uitls.Models;
using Brireria.Bll.Device.Log;
using Brireria.Core.Device.Log.Model;
using System;

namespace Brireria.UI.Toolsmenu.ViewModel
{
    /// <summary>
    /// 系统日志配置窗口的勾选状态（Android 日志 / 内核日志），由窗口的复选框绑定。
    /// </summary>
    public class SysLogSettingViewModel : ViewModelBase
    {
        /// <summary>
        /// The Android mode as the terminal names it; no other mode string is named, so the Kernal box
        /// is not offered.
        /// </summary>
        private const string AndroidMode = "Android";

        private bool _isAndroidChecked;
        private bool _isKernalChecked;
        private int _totalLimitSize;
        private SysLogConfigPara? _current;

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

        public int TotalLimitSize
        {
            get { return _totalLimitSize; }
            set { SetProperty(ref _totalLimitSize, value); }
        }

        /// <summary>
        /// Reads the current config of LogService's terminal (the one the debug tools selected).
        /// </summary>
        public void Load()
        {
            LogService.Instance.GetSysLogConfig(result =>
            {
                if (!result.IsSuccess || result.Data == null)
                {
                    return;
                }
                _current = result.Data;
                IsAndroidChecked = result.Data.Mode == AndroidMode;
                TotalLimitSize = result.Data.TotalLimitSize;
            });
        }

        /// <summary>
        /// Sends the ticked mode and the total limit; what the window does not show goes back as read.
        /// </summary>
        public void Confirm(Action<bool> onResult)
        {
            var para = new SetSysLogConfigPara
            {
                BasePath = _current?.BasePath,
                Mode = AndroidMode,
                Level = _current?.Level ?? "Info",
                TotalLimitSize = TotalLimitSize,
                SingleLimitSize = _current?.SingleLimitSize ?? 0
            };
            LogService.Instance.SetSysLogConfig(para, result => onResult(result.IsSuccess));
        }
    }
}
