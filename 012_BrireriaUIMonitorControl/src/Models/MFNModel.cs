/*
 * Models wall-control hardware. MFNModel groups, for one connection and port, a name, a sensor
 * flag and two observable collections of per-channel view models. MFNRelayVM wraps a required
 * OnePower record and turns the combo-box choice into OnePower.Type. MFNSensorVM wraps a required
 * MFNSensor and passes an integer carried by the chosen item to SetDeviceType. The relay's open
 * and close commands are nullable and are assigned from outside. ConnectIndex and PortIndex carry
 * explicit JSON names through Newtonsoft attributes.
 */
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using NodaTime.Extensions;
using Brireria.Base.Uitls.Models;
using Brireria.Base.Utils.Helper;
using Brireria.Core.Device.Control.ExternalDevice.Model;
using Brireria.Core.Device.Control.Power.Model;
using Brireria.UI.Common.Component.Controls;

namespace Brireria.UI.MonitorControl.Models
{
    /// <summary>
    /// 墙面控制模型数据
    /// </summary>
    public class MFNModel
    {
        /// <summary>
        /// Name starts empty, and both collections start empty rather than null, so callers can add
        /// to them directly.
        /// </summary>
        public MFNModel()
        {
            // 初始化默认属性值
            this.Name = "";
            RelayVMs = new ObservableCollection<MFNRelayVM>();
            SensorVMs = new ObservableCollection<MFNSensorVM>();
        }
        /// <summary>
        /// 对应 ssh 减为 1
        /// </summary>
        [JsonProperty("connectIndex")]
        public int ConnectIndex { get; set; }

        /// <summary>
        /// 对应 ssh 减为 1
        /// </summary>
        [JsonProperty("portIndex")]
        public int PortIndex { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 强切模块模型，切换模式会直接覆盖这个数据。
        /// </summary>
        public ObservableCollection<MFNRelayVM> RelayVMs { get; set; }

        /// <summary>
        /// 是否有传感器
        /// </summary>
        public bool IsSensorEnable { get; set; }

        /// <summary>
        /// 外设模块模型，切换模式会直接覆盖这个数据。
        /// </summary>
        public ObservableCollection<MFNSensorVM> SensorVMs { get; set; }
    }

    /// <summary>
    /// 强切模型的VM。
    /// </summary>
    public class MFNRelayVM : ViewModelBase
    {
        /// <summary>
        /// Because OnePower is required, every object initializer must supply it. That value
        /// replaces the default instance created by the _onePower field initializer.
        /// </summary>
        public required OnePower OnePower
        {
            get
            {
                return _onePower;
            }
            set
            {
                SetProperty(ref _onePower, value);
            }
        }

        /// <summary>
        /// 对应 ssh 减为 1
        /// </summary>
        [JsonProperty("connectIndex")]
        public int ConnectIndex { get; set; }

        /// <summary>
        /// 对应 ssh 减为 1
        /// </summary>
        [JsonProperty("portIndex")]
        public int PortIndex { get; set; }

        /// <summary>
        /// 开继电器
        /// </summary>
        public System.Windows.Input.ICommand? OpenCommand { get; set; }

        /// <summary>
        /// 关继电器
        /// </summary>
        public System.Windows.Input.ICommand? CloseCommand { get; set; }


        private ComboBoxMenuItem? _selectedMenuItem;
        /// <summary>
        /// 选中的配置项
        /// </summary>
        public ComboBoxMenuItem? SelectedMenuItem
        {
            get
            {
                return _selectedMenuItem;
            }
            // The field is written directly and RaisePropertyChanged is called with no equality
            // check, so choosing the same item again still notifies before OnePower.Type is
            // derived.
            set
            {
                _selectedMenuItem = value;
                RaisePropertyChanged();
                // OnePower.Type is set as follows: the ungrouped label stores an empty string, and
                // the label equal to the PTDY resource stores that resource text. Any other item
                // stores its own Name, and a null selection also stores an empty string.
                if (_selectedMenuItem != null)
                {
                    // 墙面控制，默认选项为“未分组”
                    if (_selectedMenuItem.Name == ResourceDictionaryManager.GetResource("Control_MFN_Grid_DefaultLabel_UnGroup"))
                    {
                        OnePower.Type = ""; //保存成空的
                    }
                    else
                    if (_selectedMenuItem.Name == ResourceDictionaryManager.GetResource("Control_MFN_Grid_DefaultLabel_PTDY"))
                    {
                        OnePower.Type = ResourceDictionaryManager.GetResource("Control_MFN_Grid_DefaultLabel_PTDY");
                    }
                    else
                    {
                        OnePower.Type = _selectedMenuItem.Name;
                    }
                }
                else
                {
                    OnePower.Type = "";
                }
            }
        }

        /// <summary>
        /// Public backing field for OnePower. The property getter and setter read and write it
        /// directly.
        /// </summary>
        public OnePower _onePower = new OnePower();
    }

    public class MFNSensorVM : ViewModelBase
    {
        /// <summary>
        /// Required, so every instance is created with the sensor data that SetDeviceType acts on.
        /// </summary>
        public required MFNSensor MFNSensorData { get; set; }

        private ComboBoxMenuItem? _selectedMenuItem;
        /// <summary>
        /// 选中的配置项
        /// </summary>
        public ComboBoxMenuItem? SelectedMenuItem
        {
            get
            {
                return _selectedMenuItem;
            }
            set
            {
                _selectedMenuItem = value;
                RaisePropertyChanged();
                if (_selectedMenuItem != null)
                {
                    // 传感器代码，根据选项名，设定对应的设备类型。
                    if (_selectedMenuItem.Data is int deviceType)
                    {
                        MFNSensorData.SetDeviceType(deviceType);
                    }
                }
            }
        }
    }

}
