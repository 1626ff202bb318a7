using System.Threading;
using System.Threading.Tasks;
using brireria.Core.Device.Control.DisplayEcho.Model;

namespace brireria.Core.Device.Control.DisplayEcho;

/// <summary>
/// 屏幕回显（截屏）
/// </summary>
public interface IDisplayEchoRepository
{
    /// <summary>
    /// 截取当前画面，失败时为 null
    /// </summary>
    Task<byte[]?> GetScreenShotV2(ScreenShotRequestData requestData, CancellationToken cancellationToken);
}
