/*
 * Records a device's current interrupt plan, defaulting to closed, id 0 and empty content.
 */
namespace Brireria.Core.Device.Model.JTTraffic
{
    public class DeviceNowPlayItem
    {
        /// <summary>
        /// 插播计划是否打开
        /// </summary>
        public bool IsOpen { get; set; } = false;

        /// <summary>
        /// 插播计划Id
        /// </summary>
        public int PlayId { get; set; } = 0;
        public string Content { get; set; } = string.Empty;

    }
}
