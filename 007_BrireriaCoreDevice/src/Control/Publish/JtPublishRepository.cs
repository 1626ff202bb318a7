/*
 * Publishes a program to a terminal that takes the traffic-protocol request. After checking the
 * request, it uploads, from inside the callback given to CheckFontFile, each font whose name
 * without extension is absent from _supportFonts. These uploads run one after another through
 * chained callbacks, then either a partial update or the full program content is sent. Progress
 * runs from 0 to 50 over the font uploads, sits at 50 while the content is sent and reaches 100
 * only on success.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Brireria.Base.Log;
using Brireria.Core.Device.Control.Publish;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using brireria.Core.Device.Model.Publish;
using brireria.Core.Device.Model.Publish.Enum;
using Brireria.Core.TaskCenter;

namespace brireria.Core.Device.Control.Publish;

/// <summary>
/// 支持交通协议的终端上的节目发布：先上传终端没有的字体，再以交通指令下发节目内容
/// （整节目：设置节目名、内容、播放列表；局部更新：只下发局部更新内容）
/// </summary>
public class JtPublishRepository(DeviceModel deviceModel) : BasePublishRepository(deviceModel), IPublishRepository
{
    private const string UploadPath = "/terminal/tools/v1/file/uploadUseBinary";

    public void Publish(ProgressCallback progressCallback, RequestCallback requestCallback, List<FileDetailInfo> fileDetailInfos,
        BasePublishRequest basePublishRequest, CancellationTokenSource? cancellationTokenSource = null)
    {
        // A request of another type, or one with null Context, fails at once with -1 and no
        // progress report.
        if (basePublishRequest is not JtPublishRequest jtPublishRequest || jtPublishRequest.Context == null)
        {
            requestCallback?.Invoke(ResultData<string>.Error(-1));
            return;
        }

        // A null file list is treated as empty, which sends the flow straight on to content
        // delivery.
        var fonts = fileDetailInfos?.Where(x => x.FileType == FileType.Font).ToList() ?? new List<FileDetailInfo>();
        CheckFontFile(() =>
        {
            // Matching ignores the extension, so "Title.ttf" counts as present when _supportFonts
            // holds a font named "Title".
            var missingFonts = fonts.Where(x => !_supportFonts.Any(f => f.FontName == Path.GetFileNameWithoutExtension(x.FileInfo.Name))).ToList();
            UploadFonts(missingFonts, 0, progressCallback, requestCallback, cancellationTokenSource?.Token ?? CancellationToken.None, () =>
            {
                progressCallback?.Invoke(CustomTaskStatus.Running, 50);
                Action<ResultData<bool>> onSent = result =>
                {
                    NLogHelper.LogDebug(LogModuleType.Publish, $"{DeviceModel.Sn} 交通节目发布 id:{jtPublishRequest.JtProgramId} 结果:{result.Code}");
                    if (result.IsSuccess && result.Data)
                    {
                        progressCallback?.Invoke(CustomTaskStatus.Running, 100);
                    }
                    // Success with Data true gives 0; otherwise the gateway code is kept, except
                    // that a zero code, such as success with Data false, becomes -1 so a failure
                    // never reports 0.
                    requestCallback?.Invoke(ResultData<string>.Create(result.IsSuccess && result.Data ? 0 : result.Code == 0 ? -1 : result.Code, result.OriginalMessage));
                };
                if (jtPublishRequest.isPartiallyPublish)
                {
                    // Partial updates send the context as UTF-8 bytes, while the full path passes
                    // the string itself.
                    SendPartialUpdate(jtPublishRequest.JtProgramId, Encoding.UTF8.GetBytes(jtPublishRequest.Context), onSent);
                }
                else
                {
                    SetProgramContent(jtPublishRequest.JtProgramId, jtPublishRequest.Context, onSent);
                }
            });
        });
    }

    /// <summary>
    /// 依次上传字体到终端的字体目录，任一失败即结束发布
    /// </summary>
    private void UploadFonts(List<FileDetailInfo> fonts, int index, ProgressCallback progressCallback, RequestCallback requestCallback,
        CancellationToken cancellationToken, Action onCompleted)
    {
        // Reaching the end, including when the list is empty, continues to content delivery
        // without a further cancellation check.
        if (index >= fonts.Count)
        {
            onCompleted();
            return;
        }
        if (cancellationToken.IsCancellationRequested)
        {
            requestCallback?.Invoke(ResultData<string>.Error(-1, "cancelled"));
            return;
        }
        var font = fonts[index];
        // Path.Combine may insert backslashes on Windows; replacing them keeps the remote font
        // path slash-separated.
        brireria.Core.Device.Protocol.GatewayProtocol.Instance.UploadAsync(result =>
        {
            if (!result.IsSuccess)
            {
                requestCallback?.Invoke(ResultData<string>.Create(result.Code, result.OriginalMessage));
                return;
            }
            // Fonts fill the first half of the bar: with 4 fonts, progress reads 12.5, 25, 37.5
            // and 50.
            progressCallback?.Invoke(CustomTaskStatus.Running, 50.0 * (index + 1) / fonts.Count);
            UploadFonts(fonts, index + 1, progressCallback, requestCallback, cancellationToken, onCompleted);
        }, DeviceModel, UploadPath, font.FileInfo.Path, Path.Combine(_uploadFontPath, font.FileInfo.Name).Replace('\\', '/'), null, null, cancellationToken);
    }
}
