/*
 * Bindable model for one scheduled brightness adjustment, built on TimeSetModelBase. It holds a
 * begin time as text, an adjustment type and type value, a brightness level with its percent
 * string, and enable and icon flags. The constructor gives each string field an empty value and
 * marks the entry used. Setting BrightValue also refreshes TimedBrightStr, and the time-change
 * override writes the base class's TimeSpan into BeginTime.
 */
using System;

using Brireria.Base.Uitls.Models;
using Brireria.UI.Common.Model;
using Brireria.Base.Utils.Helper;
namespace Brireria.UI.MonitorControl.Models
{
    /// <summary>
    /// 时间实体数据
    /// </summary>
    public class IntelligentBrightnessAdjustInfo : TimeSetModelBase
    {
        private bool _showIcon;
        public bool ShowIcon
        {
            get
            {
                return _showIcon;
            }
            set
            {
                SetProperty(ref _showIcon, value);
            }
        }

        private string _beginTime;
        public string BeginTime
        {
            get { return  _beginTime; }
            set { SetProperty(ref _beginTime, value); }
        }

        private string _adjustType;
        public string AdjustType
        {
            get { return  _adjustType; }
            set { SetProperty(ref _adjustType, value); }
        }

        private double _brightValue;
        public double BrightValue
        {
            get { return  _brightValue; }
            set { 
                // The value is cut to a whole number before it is stored, then formatted with a
                // percent sign. Setting 55.7 stores 55 and sets TimedBrightStr to "55%".
                SetProperty(ref _brightValue, (int)value);
                TimedBrightStr = $"{_brightValue.ToString()}%";
            }
        }


        private string _timedBrightStr;

        public string TimedBrightStr
        {
            get { return _timedBrightStr; }
            set { SetProperty(ref _timedBrightStr, value); }
        }

        private string _typeValue;
        public string TypeValue
        {
            get
            {
                return _typeValue;
            }
            set
            {
                SetProperty(ref _typeValue, value);
            }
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

        public IntelligentBrightnessAdjustInfo()
        {
            _beginTime = string.Empty;
            _adjustType = string.Empty;
            _timedBrightStr = string.Empty;
            _typeValue = string.Empty;
            // Goes through the property rather than the field, so this assignment passes through
            // SetProperty like any later one.
            this.IsUsed = true;
        }

        protected override void OnSetTimeChanged(TimeSpan value)
        {
            // TimeSpan.ToString uses the constant format, so 8 hours 30 minutes becomes
            // "08:30:00".
            BeginTime = value.ToString();
        }
    }
}
