using Brireria.Core.Device.Control.PlayControl.Model;

namespace Brireria.Bll.Device.QuickConfig.Handlers
{
    /// <summary>
    /// 播放配置配置项
    /// 包含：播放参数
    /// </summary>
    public class PlayConfigItem : IConfigItem
    {
        /// <summary>
        /// JSON中的配置项键名
        /// </summary>
        public string JsonKey => "playConfig";

        /// <summary>
        /// 播放参数
        /// </summary>
        public RotationData Rotation { get; set; }

        /// <summary>
        /// 预设图片
        /// </summary>
        public PresetImage PresetImage { get; set; }

        /// <summary>
        /// 开机LOGO
        /// </summary>
        public StartingUpLogoManageInfo StartingUpLogo { get; set; }

        /// <summary>
        /// 脱机视频
        /// </summary>
        public FileList OffLineImage { get; set; }

        /// <summary>
        /// U盘播放任务
        /// </summary>
        public brireria.Core.Device.Control.PlayControl.Model.StandAlonePlayManageInfo UDiskProgram { get; set; }

        /// <summary>
        /// 检查设备是否支持导出此配置项
        /// </summary>
        public bool CanExport(brireria.Core.Device.Model.Device.DeviceModel device) => true;

        /// <summary>
        /// 检查设备是否支持导入此配置项
        /// </summary>
        public bool CanImport(brireria.Core.Device.Model.Device.DeviceModel device) => true;
    }
}
