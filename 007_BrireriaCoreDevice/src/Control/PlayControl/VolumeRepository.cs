/*
 * Sets one device's volume through the gateway and reports the result code tagged with that
 * device, so batch callers can match each result to its device.
 */
using System.Threading.Tasks;
using brireria.Core.Device.Control.PlayControl.Model;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Protocol;

namespace brireria.Core.Device.Control.PlayControl;

/// <summary>
/// 批量设置音量用：返回设备与结果码（0 成功）
/// </summary>
public interface IVolumeRepository
{
    Task<(DeviceModel Device, int Result)> SetVolume(int volume);
}

/// <summary>
/// 音量经网关设置（与播放控制同一接口）
/// </summary>
public class VolumeRepository : BaseRepository, IVolumeRepository
{
    public VolumeRepository(DeviceModel deviceModel) : base(deviceModel)
    {
    }

    /// <summary>
    /// Awaits the volume POST without resuming on the caller's context and keeps only Code from the
    /// reply.
    /// </summary>
    public async Task<(DeviceModel Device, int Result)> SetVolume(int volume) =>
        (DeviceModel, (await GatewayProtocol.Instance.PostTask<Volume>(DeviceModel, "/terminal/core/v1/volume", null, new Volume(volume)).ConfigureAwait(false)).Code);
}
