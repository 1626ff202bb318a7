using brireria.Core.Device.Model.Device;
using Brireria.Base.DB.DAL.DBModels;
using System;
using System.ComponentModel.DataAnnotations;

namespace brireria.Core.Device.DAL.DBModel
{
    /// <summary>
    /// Keyed by the serial number from the broadcast packet, so a device seen again maps to the
    /// same row.
    /// </summary>
    [Serializable]
    public class DeviceModelEntity : DBBaseEntity
    {

        /// <summary>
        /// 设备型号
        /// </summary>
        public string ProductName { get; set; }
        /// <summary>
        /// 平台
        /// </summary>
        public string Platform { get; set; }

        /// <summary>
        /// 广播包SN
        /// </summary>
        [Key]
        public string Sn { get; set; }

        /// <summary>
        /// 宽
        /// </summary>
        public int Width { get; set; }

        /// <summary>
        /// 高
        /// </summary>
        public int Height { get; set; }

        /// <summary>
        /// 别名
        /// </summary>
        public string AliasName { get; set; }

        /// <summary>
        /// 标识
        /// </summary>
        public string Key { get; set; }
        /// <summary>
        /// ftp端口
        /// </summary>
        public int FtpPort { get; set; }
        /// <summary>
        /// tcp端口
        /// </summary>
        public int TcpPort { get; set; }
        /// <summary>
        /// 限制系统ftp端口
        /// </summary>
        public int SyssetFtpPort { get; set; }
        public int SyssetTcpPort { get; set; }
        public int TerminalEntrancePortHttps { get; set; }
        public int TerminalEntrancePortWebSocket { get; set; }
        /// <summary>
        ///屏幕型号Id
        /// </summary>
        public int ModelId { get; set; }
        public bool Privacy { get; set; }

        /// <summary>
        /// 设备IP
        /// </summary>
        public string IpAddress { get; set; }

        /// <summary>
        /// 设备登录Token
        /// </summary>
        public string Token { get; set; }

        /// <summary>
        /// 设备管理页面的登录PWD
        /// </summary>
        public string Password { get; set; }

        public int OrderIndex { get; set; }

        /// <summary>
        /// 是否指定IP
        /// </summary>
        public bool IsAppointIp { get; set; }

        /// <summary>
        /// 自动登录
        /// </summary>
        public bool AutoLogin { get; set; }

        /// <summary>
        /// 显示宽 (显示旋转设置需求)
        /// </summary>
        public int DisplayWidth { get; set; }

        /// <summary>
        /// 显示高 (显示旋转设置需求)
        /// </summary>
        public int DisplayHeight { get; set; }

        /// <summary>
        /// 最大宽度
        /// </summary>
        public int MaxWidth { get; set; }

        /// <summary>
        /// 所属分组Id
        /// </summary>
        public string DeviceGroupId { get; set; } = "Root";
        public DeviceType DeviceType { get; set; }
    }
}
