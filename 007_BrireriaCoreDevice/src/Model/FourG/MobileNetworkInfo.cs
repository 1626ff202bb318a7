using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Brireria.Core.Device.Control.NetWork.model;
using Newtonsoft.Json;

namespace Brireria.Core.Device.Model.FourG
{
    /// <summary>
    /// 4G 模块信息（与网络配置中的模块信息同一结构），加上页面展示用的设备别名与设备密钥
    /// </summary>
    public class MobileNetworkModuleInfo : ModuleInfo
    {
        /// <summary>
        /// 模块 IMEI
        /// </summary>
        [JsonIgnore]
        public string MobileImei => IMEI;

        /// <summary>
        /// 所在设备的别名（导出 IMEI 时一并写出）
        /// </summary>
        [JsonIgnore]
        public string AliasName { get; set; }

        /// <summary>
        /// 软 SIM 的设备密钥
        /// </summary>
        [JsonIgnore]
        public string DeviceKey { get; set; }

        /// <summary>
        /// 模块信息面板只对支持软 SIM 的模块显示（设备密钥属于软 SIM）
        /// </summary>
        [JsonIgnore]
        public bool IsShowSelf => IsSupportSoftSim;
    }

    /// <summary>
    /// 4G 网络配置（与网络配置中的移动网络配置同一结构），加上 APN 列表与飞行模式；
    /// 页面上可切换的两项会通知界面
    /// </summary>
    public class MobileNetworkConfigInfo : MobileNetworkConfiguration, INotifyPropertyChanged
    {
        private bool _isAirplaneModeEnable;

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// 设备上的 APN 列表
        /// </summary>
        [JsonIgnore]
        public List<ApnInfo> ApnInfos { get; set; } = new List<ApnInfo>();

        /// <summary>
        /// 正在使用的 APN（列表中第一个 IsUsed 的项）
        /// </summary>
        [JsonIgnore]
        public ApnInfo ApnInfo => ApnInfos?.FirstOrDefault(x => x.IsUsed);

        [JsonIgnore]
        public bool IsAirplaneModeEnable
        {
            get => _isAirplaneModeEnable;
            set
            {
                _isAirplaneModeEnable = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 移动数据开关（基础配置中的 MobleDataEnable）
        /// </summary>
        [JsonIgnore]
        public bool IsMobileDataOpen
        {
            get => BasicConfiguration?.MobleDataEnable == true;
            set
            {
                BasicConfiguration ??= new BasicConfiguration(value, false, true);
                BasicConfiguration.MobleDataEnable = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 实体 SIM 卡才能自定义添加 APN
        /// </summary>
        [JsonIgnore]
        public bool IsCanAddApn { get; set; }

        private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
