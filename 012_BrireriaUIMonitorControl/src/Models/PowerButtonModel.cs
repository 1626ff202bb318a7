/*
 * Bindable model for one power button: its power name, a list of OnePowerMode entries, the on/off
 * states of its actions, display names, power type, status and flags. It can be built empty or
 * from a name and an existing action-state collection. OnePowerMode extends OnePower with
 * connection and port indices. The static using brings the nested PowerBtnType enum into scope for
 * this file.
 */
using Brireria.Base.Uitls.Models;
using Brireria.Core.Device.Control.Power.Model;
using Brireria.UI.Common.Model;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using static Brireria.UI.MonitorControl.Models.PowerButtonModel;

namespace Brireria.UI.MonitorControl.Models
{
    public class PowerButtonModel : ViewModelBase
    {
        private string _powerName = string.Empty;
        /// <summary>
        /// 电源管理名称
        /// </summary>
        public string PowerName
        {
            get { return _powerName; }
            set { SetProperty(ref _powerName, value); }
        }

        /// <summary>
        /// A public field rather than a property, so replacing the list raises no notification. It
        /// starts empty.
        /// </summary>
        public List<OnePowerMode> PowerModeList = new List<OnePowerMode>();

        private bool _timePolicyEnable;
        /// <summary>
        /// 设置的策略是否有效
        /// </summary>
        public bool TimePolicyEnable
        {
            get { return _timePolicyEnable; }
            set { SetProperty(ref _timePolicyEnable, value); }
        }

        /// <summary>
        /// 0是屏幕，1是墙面控制
        /// </summary>
        public int DeviceType { get; set; }

        /// <summary>
        /// Starts as an empty collection. Swapping in another collection notifies through the
        /// setter, while changes to items inside it are reported by the ObservableCollection
        /// itself.
        /// </summary>
        private ObservableCollection<bool> _powerActionList = new ObservableCollection<bool>();
        /// <summary>
        /// 按钮的开关状态集合
        /// </summary>
        public ObservableCollection<bool> PowerActionList
        {
            get { return _powerActionList; }
            set { SetProperty(ref _powerActionList, value); }
        }

        private string _displayName = string.Empty;
        /// <summary>
        /// 按钮显示的名称（本地化后的电源名称）
        /// </summary>
        public string DisplayName
        {
            get { return _displayName; }
            set { SetProperty(ref _displayName, value); }
        }

        private string _nameDisplay = string.Empty;
        /// <summary>
        /// 界面上展示的名称：设备配置的开关名称（SwitchConfig），未配置时为 DisplayName
        /// </summary>
        public string NameDisplay
        {
            get { return _nameDisplay; }
            set { SetProperty(ref _nameDisplay, value); }
        }

        private int _powerType;
        /// <summary>
        /// 电源类型（1 电源，3 待机）
        /// </summary>
        public int PowerType
        {
            get { return _powerType; }
            set { SetProperty(ref _powerType, value); }
        }

        private bool _showStatus;
        /// <summary>
        /// 是否显示开关状态
        /// </summary>
        public bool ShowStatus
        {
            get { return _showStatus; }
            set { SetProperty(ref _showStatus, value); }
        }

        private bool _status;
        /// <summary>
        /// 开关状态（true 为开）
        /// </summary>
        public bool Status
        {
            get { return _status; }
            set { SetProperty(ref _status, value); }
        }

        private bool _isDelayCloud;
        /// <summary>
        /// 是否显示延时开启选项
        /// </summary>
        public bool IsDelayCloud
        {
            get { return _isDelayCloud; }
            set { SetProperty(ref _isDelayCloud, value); }
        }

        public enum PowerBtnType
        {
            Board, MFN
        }

        /// <summary>
        /// Assigns through the properties, so both values pass through SetProperty. Every other
        /// member keeps its default, with the strings empty.
        /// </summary>
        public PowerButtonModel(string powerName, ObservableCollection<bool> powerActionList)
        {
            this.PowerName = powerName;
            this.PowerActionList = powerActionList;
        }

        /// <summary>
        /// Leaves every member at its default: empty strings, an empty action list, zero numbers
        /// and false flags.
        /// </summary>
        public PowerButtonModel()
        {
        }
    }


    //继承于掉电保护配置的补偿模式应答中获取内容的数据类
    public class OnePowerMode : OnePower
    {
        /// <summary>
        /// ConnectIndex and PortIndex are the only members added to OnePower, and both default to
        /// 0.
        /// </summary>
        public int ConnectIndex { get; set; }
        public int PortIndex { get; set; }
    }
}
