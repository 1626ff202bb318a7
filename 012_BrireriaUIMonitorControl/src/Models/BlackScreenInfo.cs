/*
 * One row of a timed list. It adds to the shared time model an enable flag, an icon flag, the
 * screen state used by timed screen-state rows and the input chosen by timed input-source rows.
 * Each setter goes through SetProperty so bindings see the change.
 */
using System;
using Brireria.UI.Common.Model;

namespace Brireria.UI.MonitorControl.Models
{
    /// <summary>
    /// 定时列表（定时屏幕状态、定时重启、定时输入源）中的一条时间实体
    /// </summary>
    public class BlackScreenInfo : TimeSetModelBase
    {
        private bool _showIcon;
        public bool ShowIcon
        {
            get { return _showIcon; }
            set { SetProperty(ref _showIcon, value); }
        }

        private bool _isUsed;
        /// <summary>
        /// 标记这个时间实体是否启用
        /// </summary>
        public bool IsUsed
        {
            get { return _isUsed; }
            set { SetProperty(ref _isUsed, value); }
        }

        /// <summary>
        /// New rows default to BlackScreen. The setter is private, so SetBlackScreenType is the way
        /// to change it from outside.
        /// </summary>
        private BlackScreen _blackScreenType = BlackScreen.BlackScreen;
        /// <summary>
        /// 到时刻后屏幕的状态（黑屏/正常）
        /// </summary>
        public BlackScreen BlackScreenType
        {
            get { return _blackScreenType; }
            private set { SetProperty(ref _blackScreenType, value); }
        }

        private InputTimeTempData _selectedHDMI;
        /// <summary>
        /// 定时输入源：到时刻后切换到的输入源
        /// </summary>
        public InputTimeTempData SelectedHDMI
        {
            get { return _selectedHDMI; }
            set { SetProperty(ref _selectedHDMI, value); }
        }

        /// <summary>
        /// 执行时刻的文本（HH:mm:ss），生成 cron 表达式用
        /// </summary>
        public string OpreateTime => SetTime.ToString(@"hh\:mm\:ss");

        public void SetBlackScreenType(BlackScreen type)
        {
            BlackScreenType = type;
        }

        /// <summary>
        /// OpreateTime is derived from SetTime and has no field, so a SetTime change is announced
        /// as its change too. For example, SetTime 8:05:00 shows "08:05:00".
        /// </summary>
        protected override void OnSetTimeChanged(TimeSpan value)
        {
            RaisePropertyChanged(nameof(OpreateTime));
        }
    }
}
