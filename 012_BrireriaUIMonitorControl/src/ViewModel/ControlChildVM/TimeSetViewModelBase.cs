/*
 * Shared list editing for the timing dialogs, generic over an entry type derived from
 * TimeSetModelBase. Subclasses supply a new entry through GetInitItem and do the sending in
 * ConfirmOpration. The base adds and deletes entries and renumbers them from 1 after each change.
 * It offers HasSameTime as the duplicate check to run before sending, and GetAddTime to pick a
 * free minute for a new entry.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Brireria.Base.Uitls.Models;
using Brireria.Base.Utils.Helper;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.View;
using Brireria.UI.Common.Model;
using Microsoft.Practices.Composite.Presentation.Commands;

namespace Brireria.UI.MonitorControl.ViewModel.ControlChildVM
{
    /// <summary>
    /// 定时设置弹窗（定时亮度、定时屏幕状态、定时重启、定时输入源）的公共部分：
    /// 时间实体列表、选中项、新增/删除/确定命令。
    /// </summary>
    public abstract class TimeSetViewModelBase<T> : ViewModelBase where T : TimeSetModelBase
    {
        /// <summary>
        /// 日期文本格式（StartDate/EndDate）
        /// </summary>
        protected const string DateTimeFormat = "yyyy-MM-dd";

        /// <summary>
        /// 两条时间实体时刻相同时的提示资源
        /// </summary>
        protected const string RuleExsitResourceName = "Control_RuleExsit";

        private ObservableCollection<T> _dataList = new ObservableCollection<T>();
        public ObservableCollection<T> DataList
        {
            get { return _dataList; }
            set { SetProperty(ref _dataList, value); }
        }

        private T _dataSelectedItem;
        public T DataSelectedItem
        {
            get { return _dataSelectedItem; }
            set { SetProperty(ref _dataSelectedItem, value); }
        }

        private ICommand _addCommand;
        /// <summary>
        /// Each command is built once on first read, can always run, and passes its parameter on to
        /// its operation.
        /// </summary>
        public ICommand AddCommand => _addCommand ?? (_addCommand = new DelegateCommand<object>(AddOpration, t => true));

        private ICommand _deleteCommand;
        public ICommand DeleteCommand => _deleteCommand ?? (_deleteCommand = new DelegateCommand<object>(DeleteOpration, t => true));

        private ICommand _confirmCommand;
        public ICommand ConfirmCommand => _confirmCommand ?? (_confirmCommand = new DelegateCommand<object>(ConfirmOpration, t => true));

        /// <summary>
        /// 新建一条时间实体
        /// </summary>
        public abstract T GetInitItem();

        /// <summary>
        /// 确定：把列表下发到设备
        /// </summary>
        public abstract void ConfirmOpration(object obj);

        protected virtual void AddOpration(object obj)
        {
            DataList ??= new ObservableCollection<T>();
            var item = GetInitItem();
            DataList.Add(item);
            // The new entry is appended at the end, so after renumbering its index equals the list
            // count.
            UpdateListInfo();
            DataSelectedItem = item;
        }

        protected virtual void DeleteOpration(object obj)
        {
            if (DataList == null || DataSelectedItem == null)
            {
                return;
            }
            var index = DataList.IndexOf(DataSelectedItem);
            DataList.Remove(DataSelectedItem);
            UpdateListInfo();
            // Removing B from A, B, C selects C, which has moved into index 1. Removing C selects
            // B, since index 2 is clamped to the last index, 1. An empty list selects null.
            DataSelectedItem = DataList.Count == 0 ? null : DataList[Math.Min(Math.Max(index, 0), DataList.Count - 1)];
        }

        /// <summary>
        /// 列表序号从 1 起按当前顺序重排
        /// </summary>
        protected void UpdateListInfo()
        {
            if (DataList == null)
            {
                return;
            }
            for (int i = 0; i < DataList.Count; i++)
            {
                DataList[i].Index = i + 1;
            }
        }

        /// <summary>
        /// True when two entries share a time, after showing the rule-exists message; an empty
        /// list has none.
        /// </summary>
        protected bool HasSameTime()
        {
            if (DataList == null || DataList.Count == 0)
            {
                return false;
            }
            // Entries are compared by SetTime only, so two entries at the same minute clash
            // whatever their other settings.
            if (DataList.Select(x => x.SetTime).Distinct().Count() != DataList.Count)
            {
                ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource(RuleExsitResourceName), ResultType.fail);
                return true;
            }
            return false;
        }

        /// <summary>
        /// 新增条目的时刻：当前时刻（到分钟），已被占用时顺延一分钟，直到没有条目用它
        /// </summary>
        protected TimeSpan GetAddTime()
        {
            var now = DateTime.Now;
            var time = new TimeSpan(now.Hour, now.Minute, 0);
            var used = DataList?.Select(x => x.SetTime).ToHashSet() ?? new System.Collections.Generic.HashSet<TimeSpan>();
            // At most 24*60 minutes, one full day, are tried. When every minute is in use, the
            // loop stops after a full turn and returns the starting minute.
            for (int i = 0; i < 24 * 60 && used.Contains(time); i++)
            {
                time = time.Add(TimeSpan.FromMinutes(1));
                // Adding a minute to 23:59 gives one day, so a day is subtracted to wrap the time
                // to 00:00.
                if (time.TotalDays >= 1)
                {
                    time = time.Subtract(TimeSpan.FromDays(1));
                }
            }
            return time;
        }
    }
}
