namespace Brireria.Core.Device.Program.Model;

/// <summary>
/// 终端节目的播放状态码（节目列表的 statusCode）
/// </summary>
public enum ProgramStatusCode : uint
{
    PROGRAM_STATUS_STOP = 0,
    PROGRAM_STATUS_PLAYING = 1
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
