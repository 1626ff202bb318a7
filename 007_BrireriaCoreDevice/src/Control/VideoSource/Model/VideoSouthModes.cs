namespace brireria.Core.Device.Control.VideoSource.Model;

/// <summary>
/// 输入源优先级模式（/video/source/priority 的值）
/// </summary>
public enum VideoSouthModes
{
    /// <summary>
    /// 外部信号源优先（自适应模式），终端上报值为 2
    /// </summary>
    OutSideSourceFirst = 2
}
