/*
 * Reads player settings from two fixed gateway paths. The sync switch is read through either the
 * blocking Get or the callback GetAsync, and the version through the blocking Get only.
 */
using System;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using brireria.Core.Device.Protocol;

namespace brireria.Core.Device.Control.Play;

/// <summary>
/// 播放器信息，经网关读取
/// </summary>
public class PlayRepository : BaseRepository, IPlayRepository
{
    private const string SyncPlayPath = "/terminal/core/v1/play/sync";
    private const string PlayVersionPath = "/terminal/core/v1/play/version";

    public PlayRepository(DeviceModel deviceModel) : base(deviceModel)
    {
    }

    public ResultData<SyncPlay> GetSyncPlay()
    {
        return GatewayProtocol.Instance.Get<SyncPlay>(DeviceModel, SyncPlayPath);
    }

    /// <summary>
    /// Both GetSyncPlay overloads use the same path; this one passes the result to onResult and
    /// tolerates a null callback.
    /// </summary>
    public void GetSyncPlay(Action<ResultData<SyncPlay>> onResult)
    {
        GatewayProtocol.Instance.GetAsync<SyncPlay>(result => onResult?.Invoke(result), DeviceModel, SyncPlayPath);
    }

    public ResultData<PlayVersion> GetPlayVersion()
    {
        return GatewayProtocol.Instance.Get<PlayVersion>(DeviceModel, PlayVersionPath);
    }
}
