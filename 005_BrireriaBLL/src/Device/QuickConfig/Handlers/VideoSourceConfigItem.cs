/*
 * Holds the device-wide video source settings for quick config under the "videoSource" key: an
 * integer video mode type and a VideoConditions schedule task. Both capability checks return true,
 * so every device model can export and import it.
 */
using Brireria.Bll.Device.QuickConfig.Models;
using Brireria.Base.Log;
using Brireria.Base.Utils.Helper;
using Brireria.Core.Device;
using brireria.Core.Device.Control.VideoSource;
using brireria.Core.Device.Control.VideoSource.Model;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using Brireria.Bll.Model.Device;

namespace Brireria.Bll.Device.QuickConfig.Handlers
{
    /// <summary>
    /// 视频源整机配置项
    /// </summary>
    public class VideoSourceConfigItem : IConfigItem
    {
        public string JsonKey => "videoSource";
        public int VideoModeType { get; set; }
        public VideoConditions ScheduleTask { get; set; }

        public bool CanExport(DeviceModel device) => true;
        public bool CanImport(DeviceModel device) => true;
    }
}
