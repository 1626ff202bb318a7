/*
 * Bindable record for one monitored reading of a device: index, value text, unit, display name,
 * state and warning kind. Each setter writes its field and calls RaisePropertyChanged directly,
 * without comparing against the old value, so every assignment notifies. Assigning WarnInfoType
 * also fills Name with the localized label for that kind, which then notifies through the Name
 * setter.
 */
using System;
using Brireria.Base.Utils.Helper;
using Brireria.Base.Uitls.Models;
namespace Brireria.UI.MonitorControl.Models
{
    public class MonitorInfo : ViewModelBase
    {
        private int index;
        /// <summary>
        /// Value starts as an empty string, while the unit and name fields stay null until
        /// assigned.
        /// </summary>
        private string _value = string.Empty;
        private string _unit;
        private string _name;
        private StateEnum _state;
        private WarnInfoEnum _warnInfoType;

        public int Index
        {
            get
            {
                return index;
            }
            set
            {
                this.index = value;
                RaisePropertyChanged();
            }
        }

        public string Value
        {
            get
            {
                return _value;
            }
            set 
            {
                _value = value; 
                RaisePropertyChanged();
            }
        }

        public string Unit
        {
            get
            {
                return _unit;
            }
            set 
            {
                _unit= value; 
                RaisePropertyChanged();
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
            set 
            {
                _name = value; 
                RaisePropertyChanged();
            }
        }

        public StateEnum State
        {
            get
            {
                return _state;
            }
            set 
            {
                _state = value; 
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 信息类型
        /// </summary>
        public WarnInfoEnum WarnInfoType
        {
            get
            {
                return _warnInfoType;
            }
            set
            {
                // The field is stored without a notification of its own, so the visible change
                // comes from the Name assignments below.
                _warnInfoType = value;
                // Each listed kind looks up its resource key, passing a Chinese label as the
                // second argument. Name is overwritten each time, so a name set earlier by hand is
                // lost. A kind that is not listed falls to default and keeps the current Name.
                switch (_warnInfoType)
                {
                    case WarnInfoEnum.MainboardTemp:
                        Name = ResourceDictionaryManager.GetResource("Monitor_MainboardTemp", "主板温度");
                        break;
                    case WarnInfoEnum.ChassisFan:
                        Name = ResourceDictionaryManager.GetResource("Monitor_ChassisFan", "机箱风扇");
                        break;
                    case WarnInfoEnum.CPUChipTemp:
                        Name = ResourceDictionaryManager.GetResource("Monitor_CPUChipTemp", "CPU芯片温度");
                        break;
                    case WarnInfoEnum.CPU:
                        Name = ResourceDictionaryManager.GetResource("Monitor_CPU", "CPU");
                        break;
                    case WarnInfoEnum.Memory:
                        Name = ResourceDictionaryManager.GetResource("Monitor_Memory", "内存");
                        break;
                    case WarnInfoEnum.FPGA_Load_Status_On_SendingCard:
                        Name = ResourceDictionaryManager.GetResource("Monitor_FPGA_Load_Status_On_SendingCard", "发送卡FPGA加载状态");
                        break;
                    case WarnInfoEnum.FPGA_DDR_Init_Status_On_SendingCard:
                        Name = ResourceDictionaryManager.GetResource("Monitor_FPGA_DDR_Init_Status_On_SendingCard", "发送卡FPGA_ddr初始化状态");
                        break;
                    case WarnInfoEnum.NetworkCableDisconnect:
                        Name = ResourceDictionaryManager.GetResource("Monitor_NetworkCableDisconnect", "网线断连");
                        break;
                    case WarnInfoEnum.HDMI_Disconnect:
                        Name = ResourceDictionaryManager.GetResource("Monitor_HDMI_Disconnect", "HDMI 掉线");
                        break;
                    default:
                        break;
                }
            }
        }
    }
}
