/*
 * Unsigned display-control state values; the enum has a single member.
 */
namespace Brireria.Core.Device.Control.DisplayControl.Model
{
    /// <summary>
    /// 显示控制模式（ControlMode.State）：0 正常图片显示
    /// </summary>
    public enum DisplayControlMode : uint
    {
        EVO_DISPLAY_CONTROL_MODE_NORMAL = 0
    }
}
