/*
 * Bindable base for one schedule time entry. It holds the run time, repeat type, week and month
 * selections, validity dates, permanence flag, display text and list position. Every setter goes
 * through SetProperty. SetTime also calls the OnSetTimeChanged hook, so subclasses can refresh
 * their own text from the new time.
 */
using System;
using Brireria.Base.Uitls.Models;
using Brireria.UI.MonitorControl.Models;

namespace Brireria.UI.Common.Model
{
    /// <summary>
    /// 定时计划中一条时间实体的公共部分：执行时刻、重复方式与日期、有效期和序号。
    /// </summary>
    public class TimeSetModelBase : ViewModelBase
    {
        private TimeSpan _setTime;

        /// <summary>
        /// 执行时刻；变化时通知子类（子类据此更新自己的显示文本）
        /// </summary>
        public TimeSpan SetTime
        {
            get => _setTime;
            set
            {
                // The hook runs only when SetProperty returns true, so assigning the same time
                // again does not trigger subclasses.
                if (SetProperty(ref _setTime, value))
                {
                    OnSetTimeChanged(value);
                }
            }
        }

        /// <summary>
        /// Does nothing in the base class; override it to react to a new time.
        /// </summary>
        protected virtual void OnSetTimeChanged(TimeSpan value)
        {
        }

        private RepeatEnum _repeatType;

        public RepeatEnum RepeatType
        {
            get => _repeatType;
            set => SetProperty(ref _repeatType, value);
        }

        /// <summary>
        /// Each entry starts with its own empty selection. Replacing the object notifies through
        /// this property; ticking a day notifies only on the selection object itself.
        /// </summary>
        private CommonDate.WeekSelect _weekSelect = new();

        public CommonDate.WeekSelect WeekSelect
        {
            get => _weekSelect;
            set => SetProperty(ref _weekSelect, value);
        }

        private CommonDate.MonthSelect _monthSelect = new();

        public CommonDate.MonthSelect MonthSelect
        {
            get => _monthSelect;
            set => SetProperty(ref _monthSelect, value);
        }

        /// <summary>
        /// Kept as text, not as a DateTime, and empty until set.
        /// </summary>
        private string _startDate = string.Empty;

        /// <summary>
        /// 开始日期（yyyy-MM-dd）
        /// </summary>
        public string StartDate
        {
            get => _startDate;
            set => SetProperty(ref _startDate, value);
        }

        private string _endDate = string.Empty;

        /// <summary>
        /// 结束日期（yyyy-MM-dd）
        /// </summary>
        public string EndDate
        {
            get => _endDate;
            set => SetProperty(ref _endDate, value);
        }

        private bool _isPermanent;

        /// <summary>
        /// 是否永久有效
        /// </summary>
        public bool IsPermanent
        {
            get => _isPermanent;
            set => SetProperty(ref _isPermanent, value);
        }

        /// <summary>
        /// Set separately from StartDate, EndDate and IsPermanent; nothing here keeps this text in
        /// step with them.
        /// </summary>
        private string _effectDateStr = string.Empty;

        /// <summary>
        /// 界面显示的有效期文本
        /// </summary>
        public string EffectDateStr
        {
            get => _effectDateStr;
            set => SetProperty(ref _effectDateStr, value);
        }

        private int _index;

        /// <summary>
        /// 列表中的序号（从 1 开始）
        /// </summary>
        public int Index
        {
            get => _index;
            set => SetProperty(ref _index, value);
        }
    }
}
