/*
 * Decides whether a device's published program can be downloaded by asking for its live play
 * state. When the device is not reported as playing or paused, it falls back to a
 * partial-update-only mode. ResolveAsync points the shared DeviceProgramService and
 * PartialUpdateService singletons at the given device, then routes to one of three builders, each
 * returning an immutable PlaybackContext. The partial fallback needs monitoring-control support,
 * at least one partial update file on the device, and the compress-partial-update capability.
 */
using Brireria.Bll.JTTraffic;
using Brireria.Base.Log;
using Brireria.Base.Utils.Models;
using brireria.Core.Device.Model.Device;
using Brireria.Core.Device.Program.Model;

namespace Brireria.Bll.Program;

/// <summary>
/// 根据设备实时播放状态（协议）与局部更新能力，判定是否允许下载发布/局部更新相关内容。
/// 与媒体库 HTTP 文件解压无关。
/// </summary>
public static class ProgramProtocolPlaybackResolver
{
    /// <summary>
    /// Init-only result built only by the builders below. Identifier is non-null only when
    /// CanDownload is true and IsPartialUpdateOnly is false.
    /// </summary>
    public sealed class PlaybackContext
    {
        /// <summary>是否允许访问发布节目页面（或使用局部更新下载入口）。</summary>
        public bool CanDownload { get; init; }

        /// <summary>当 <see cref="IsPartialUpdateOnly"/> 为 false 时，用于 <c>GetPublishedData</c>。</summary>
        public string? Identifier { get; init; }

        /// <summary>
        /// 为 true 时：播放已停止但存在局部更新文件，仅允许下载局部更新，不查询发布节目列表。
        /// </summary>
        public bool IsPartialUpdateOnly { get; init; }
        /// <summary>
        /// 节目名称
        /// </summary>
        public string? ProgramDisplayName { get; init; }
    }

    /// <summary>
    /// 按协议解析当前设备是否可打开发布节目下载页，并给出拉取方案所需的 identifier。
    /// </summary>
    public static async Task<PlaybackContext> ResolveAsync(DeviceModel device)
    {
        // Changes the shared service's device, so any other user of that singleton now works
        // against this device.
        DeviceProgramService.Instance.SetDeviceModel(device);
        var playState = await DeviceProgramService.Instance.GetPlayState();
        if (playState.IsSuccess && playState.Data is { } info)
        {
            // Status 1 is handled as playing. Status 2 ends the check with no fallback. Any other
            // code, a failed call or missing data falls through to the partial update check.
            if (info.statusCode == 1)
            {
                return BuildPlayingContext(device, info);
            }

            if (info.statusCode == 2)
            {
                NLogHelper.LogDebug($"节目协议：设备【{device.Sn}】节目暂停中，不可下载");
                return NotDownloadable();
            }
        }
        else
        {
            NLogHelper.LogDebug($"节目协议：设备【{device.Sn}】GetPlayState 无有效数据，尝试局部更新回退，Code: {playState.Code}");
        }

        // The file query runs only when monitoring control is supported, so unsupported devices
        // skip that device round trip.
        var canPartial = device.GetIsSupportMonitoringControl();
        if (canPartial)
        {
            canPartial = await HasPartialUpdateFilesAsync(device);
        }
       
        if (!canPartial)
        {
            return NotDownloadable();
        }

        return BuildPartialUpdateOnlyContext(device);
    }

   

    private static PlaybackContext BuildPlayingContext(DeviceModel device, ProgramInfo programInfo)
    {
        // A playing program without an identifier cannot be listed, so this drops to partial-only
        // mode. That path checks only the compress capability, not monitoring support or whether
        // any files exist.
        if (string.IsNullOrEmpty(programInfo.identifier))
        {
            return BuildPartialUpdateOnlyContext(device);
        }

        return new PlaybackContext
        {
            CanDownload = true,
            Identifier = programInfo.identifier,
            IsPartialUpdateOnly = false,
            ProgramDisplayName=string.IsNullOrEmpty(programInfo.name)?null:programInfo.name
        };
    }

    /// <summary>
    /// 局部更新上下文：仅允许下载局部更新，不依赖发布节目列表与方案。
    /// </summary>
    private static PlaybackContext BuildPartialUpdateOnlyContext(DeviceModel device)
    {
        if (!device.GetIsSupportProgramCompressPartialUpdate())
        {
            NLogHelper.LogInfo($"节目协议：设备【{device.Sn}】仅局部更新场景，未开启 ProgramCompressPartialUpdate 能力集，不允许下载");
            return NotDownloadable();
        }

        NLogHelper.LogInfo($"节目协议：设备【{device.Sn}】仅局部更新场景，允许下载");
        return new PlaybackContext
        {
            CanDownload = true,
            Identifier = null,
            IsPartialUpdateOnly = true,
            ProgramDisplayName=null
        };
    }

    private static PlaybackContext NotDownloadable()
    {
        return new PlaybackContext
        {
            CanDownload = false,
            Identifier = null,
            IsPartialUpdateOnly = false,
            ProgramDisplayName=null
        };
    }
    /// <summary>
    /// 异步判断当前是否存在局部更新压缩包
    /// </summary>
    /// <returns>
    /// 当且仅当 Task 执行成功且 fileNames 的数量 > 0 时，Task.Result 为 true，否则返回 false。
    /// </returns>
    private static Task<bool> HasPartialUpdateFilesAsync(DeviceModel device)
    {
        // Turns the callback-based query into an awaitable task. TrySetResult makes any second
        // callback a no-op.
        var tcs = new TaskCompletionSource<bool>();

        PartialUpdateService.Instance.SetDeviceModel(device);
        PartialUpdateService.Instance.GetPartialUpdate(
            result =>
            {
                bool hasFiles;
                // Both the outer call and the inner response must report success. Example: a
                // successful call whose data lists zero file names yields false.
                if (result != null && result.IsSuccess &&
                    result.Data!=null &&
                    result.Data.IsSuccess &&
                    result.Data.FileNames != null)
                {
                    hasFiles = result.Data.FileNames.Length > 0;
                }
                else
                {
                    hasFiles = false;
                }

                tcs.TrySetResult(hasFiles);
            }
        );

        return tcs.Task;
    }
}
