// 源类型V1
namespace Brireria.UI.MonitorControl.Models
{
    /// <summary>
    /// 输入源类型V1
    /// </summary>
    public enum InputSourceV1
    {
        /// <summary>
        /// Numeric values 0 and 1 identify the source in V1 devices.
        /// </summary>
        Source_Inside = 0, //内部播放
        Source_Hdmi = 1    //HDMI输入
    }
}
