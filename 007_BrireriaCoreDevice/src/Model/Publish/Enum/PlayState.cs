namespace brireria.Core.Device.Model.Publish.Enum;

/// <summary>
/// 播放方案的播放状态
/// </summary>
public enum PlayState
{
    STOP,
    PLAY,
    PAUSE
}
