/*
 * Player queries: the sync-play switch, read either blocking or by callback, and the player
 * version, read blocking only.
 */
using System;
using brireria.Core.Device.Model.Protocol;

namespace brireria.Core.Device.Control.Play;

/// <summary>
/// 播放器信息：同步播放开关、播放器版本
/// </summary>
public interface IPlayRepository
{
    ResultData<SyncPlay> GetSyncPlay();

    void GetSyncPlay(Action<ResultData<SyncPlay>> onResult);

    ResultData<PlayVersion> GetPlayVersion();
}
