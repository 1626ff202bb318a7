using Brireria.Core.Device.Model.Device;
using System;

namespace Brireria.Core.Device.Control.TimeManager.Model
{
    /// <summary>
    /// Custom NTP server entry; type 0 means added from a device and 1 means added by hand, per the
    /// field comment.
    /// </summary>
    [Serializable]
    public class CustomServerModel
    { 
        /// <summary>
        /// 地址
        /// </summary>
        public string address { get; set; }

        /// <summary>
        /// 添加类型： 0：添加设备 1：主动添加
        /// </summary>
        public int type { get; set; }

        /// <summary>
        /// 添加时间
        /// </summary>
        public DateTime UpdateTime { get; set; }

        /// <summary>
        /// 设备SN号
        /// </summary>
        public string DeviceSN { get; set; }

        /// <summary>
        /// 配置类型
        /// </summary>
        public NTPServiceType ServiceType { get; set; }
    }

}
