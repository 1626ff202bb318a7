/*
 * Holds the progress of an import run for UI data binding. Setting CurrentIndex, TotalCount or
 * IsCompleted raises change events for that property and also for Percentage and ProgressText.
 * Those two have no fields and are recomputed on every read. CurrentItemName and
 * CurrentSubItemName notify only themselves. ProgressText packs a resource key and the counters
 * into one string for the consumer to split and localize. RaiseProgressTextChanged lets the UI
 * redraw that text after a language switch without any state changing.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Brireria.Bll.Device.QuickConfig.Models
{
    /// <summary>
    /// 配置进度信息，实现INotifyPropertyChanged用于UI实时更新
    /// </summary>
    public class ConfigProgressInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// Percentage treats CurrentIndex as the item now in progress, so only CurrentIndex - 1
        /// items count as done.
        /// </summary>
        private int _currentIndex;
        private int _totalCount;
        private string? _currentItemName;
        private string? _currentSubItemName;
        private bool _isCompleted;

        /// <summary>
        /// 属性改变事件
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// 触发属性改变通知
        /// </summary>
        /// <param name="propertyName">属性名称</param>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // The null-conditional call means a property can change with no subscribers attached.
            // CallerMemberName fills in the calling setter's name when no name is passed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// 触发进度文本变化通知（用于国际化语言切换时更新进度显示）
        /// </summary>
        public void RaiseProgressTextChanged()
        {
            NotifyPropertyChanged(nameof(ProgressText));
        }

        /// <summary>
        /// 当前配置项索引
        /// </summary>
        public int CurrentIndex
        {
            get { return _currentIndex; }
            set
            {
                // The equality guard stops an unchanged value from firing change events, so
                // rebinding the same counter causes no UI refresh.
                if (_currentIndex != value)
                {
                    _currentIndex = value;
                    NotifyPropertyChanged();
                    // Percentage and ProgressText have no setters, so listeners only learn of
                    // changes through these extra notifications.
                    NotifyPropertyChanged(nameof(Percentage));
                    NotifyPropertyChanged(nameof(ProgressText));
                }
            }
        }

        /// <summary>
        /// 总配置项数
        /// </summary>
        public int TotalCount
        {
            get { return _totalCount; }
            set
            {
                if (_totalCount != value)
                {
                    _totalCount = value;
                    NotifyPropertyChanged();
                    NotifyPropertyChanged(nameof(Percentage));
                    NotifyPropertyChanged(nameof(ProgressText));
                }
            }
        }

        /// <summary>
        /// 当前配置项名称
        /// </summary>
        public string? CurrentItemName
        {
            get { return _currentItemName; }
            set
            {
                if (_currentItemName != value)
                {
                    _currentItemName = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// 当前子项名称
        /// </summary>
        public string? CurrentSubItemName
        {
            get { return _currentSubItemName; }
            set
            {
                if (_currentSubItemName != value)
                {
                    _currentSubItemName = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// 是否已完成
        /// </summary>
        public bool IsCompleted
        {
            get { return _isCompleted; }
            // Completion also notifies both derived properties, because it forces Percentage to
            // 100 and switches the key in ProgressText.
            set { if (_isCompleted != value) { _isCompleted = value; NotifyPropertyChanged(); NotifyPropertyChanged(nameof(Percentage)); NotifyPropertyChanged(nameof(ProgressText)); } }
        }

        /// <summary>
        /// 进度百分比
        /// </summary>
        public int Percentage
        {
            get
            {
                // Completion overrides the counters, so the bar shows 100 even if CurrentIndex
                // never reached TotalCount.
                if (IsCompleted)
                {
                    return 100;
                }

                // A total of zero or less gives 0 and avoids dividing by zero. For example,
                // CurrentIndex 3 and TotalCount 4 give max(2, 0) / 4 * 100 = 50. An index of 0 or
                // 1 gives 0. The cast truncates, so 1 of 3 done shows 33.
                return TotalCount <= 0
                    ? 0
                    : (int)((double)Math.Max(CurrentIndex - 1, 0) / TotalCount * 100.0);
            }
        }

        /// <summary>
        /// 进度文本
        /// 格式：状态资源键|当前索引/总数
        /// </summary>
        public string ProgressText
        {
            get
            {
                string statusKey = IsCompleted
                    ? "QuickConfig_ImportCompleted"
                    : "QuickConfig_Importing";

                // The result looks like "QuickConfig_Importing|2/5". The part before "|" is a
                // resource key, not display text, and the consumer splits on it.
                return $"{statusKey}|{CurrentIndex}/{TotalCount}";
            }
        }
    }
}
