namespace brireria.Core.Device.Control.Play;

/// <summary>
/// 多屏同步播放开关，按小写属性名序列化
/// </summary>
public class SyncPlay
{
    public bool enable { get; set; }
}

/// <summary>
/// 播放器版本
/// </summary>
public class PlayVersion
{
    public string Value { get; set; }
}
