/*
 * Takes a screenshot through the gateway in up to two requests. It posts the requested size and
 * format, then decodes the inline Base64 content when present, and otherwise downloads the file at
 * the returned path. A failed request and a reply with no content both yield null.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Brireria.Base.Log;
using brireria.Core.Device.Control.DisplayEcho.Model;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Protocol;

namespace brireria.Core.Device.Control.DisplayEcho;

/// <summary>
/// 截屏经网关：终端截取画面后返回图片路径（和 base64 内容）；没有内容时按路径下载
/// </summary>
public class DisplayEchoRepository : BaseRepository, IDisplayEchoRepository
{
    public DisplayEchoRepository(DeviceModel deviceModel) : base(deviceModel)
    {
    }

    public async Task<byte[]?> GetScreenShotV2(ScreenShotRequestData requestData, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var result = await GatewayProtocol.Instance.PostTask<ScreenShotData>(DeviceModel, "/terminal/core/v1/screen/screenshot", null, requestData).ConfigureAwait(false);
        // The token is not passed into the request, so cancellation is checked only before and
        // after it. A cancel during the call surfaces here as OperationCanceledException.
        cancellationToken.ThrowIfCancellationRequested();
        if (!result.IsSuccess || result.Data == null)
        {
            NLogHelper.LogInfo($"{DeviceModel.Sn} 截屏失败 code:{result.Code} msg:{result.OriginalMessage}");
            return null;
        }
        if (!string.IsNullOrEmpty(result.Data.Base64))
        {
            return Convert.FromBase64String(result.Data.Base64);
        }
        // Only a failed response is logged; a successful reply with neither Base64 nor a path
        // returns null silently.
        return string.IsNullOrEmpty(result.Data.Path)
            ? null
            : await GatewayProtocol.Instance.DownloadBytes(DeviceModel, result.Data.Path, "/terminal/tools/v1/file/download").ConfigureAwait(false);
    }
}
