namespace Brireria.Core.Device.Program.Model;

/// <summary>
/// 终端节目的播放状态码（节目列表的 statusCode）
/// </summary>
public enum ProgramStatusCode : uint
{
    PROGRAM_STATUS_STOP = 0,
    PROGRAM_STATUS_PLAYING = 1,
    PROGRAM_STATUS_PAUSE = 2
}

/// <summary>
/// 终端推送的播放事件类型（play_event 的 playType）
/// </summary>
public enum PlayEventPlayType
{
    EVO_PLAY_EVENT_TYPE_PROGRAM_PLAY = 1,
    EVO_PLAY_EVENT_TYPE_SINGLE_REGION_PLAY = 2,
    EVO_PLAY_EVENT_TYPE_MULT_REGION_PLAY = 3,
    EVO_PLAY_EVENT_TYPE_PAUSE_PLAY = 4
}

/// <summary>
/// 终端播放动作（play_event 的 playType），首页节目列表据此更新播放状态。
/// 0、1 为切换/播放节目，2 为停止（关机），与异常信息卡片的判断一致。
/// </summary>
public enum TerminalPlayActionType
{
    Play = 0,
    HierarchicalPlay = 1,
    Stop = 2,
    Pause = 3,
    UsbPlay = 4
}
