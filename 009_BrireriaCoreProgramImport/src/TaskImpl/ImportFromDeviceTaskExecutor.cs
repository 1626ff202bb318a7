/*
 * Imports a program stored on a device into the local program cache, reporting every outcome
 * through one callback that carries a status, a progress value and a fail code. The device is
 * looked up by serial number, the program details are fetched, and the planlist and playlist JSON
 * files are downloaded into the program's cache folder. The playlist's legacy audio groups are
 * folded into page background music, its percent layouts are turned into pixels, and its media
 * files are downloaded. Videos stored as split segments are then merged through the native media
 * library while holding the shared transcoding semaphore. Cancellation is detected by polling
 * task.Status between steps, and the finished playlist is copied into task.ProgramListData.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using Config;
using brireria.Core.Device;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using Brireria.Core.Device.Program;
using Brireria.Core.Device.Program.Model;
using Brireria.Core.ProgramImport.Common;
using Brireria.Core.ProgramImport.Model;
using Brireria.Core.Program.Helper;
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models.JsonModel;
using Brireria.Core.TaskCenter;
using Brireria.Base.Log;
using Brireria.Base.Network.Http.Interface;
using Brireria.Base.Overspec;
using Brireria.Base.Utils.Helper;

namespace Brireria.Core.ProgramImport.TaskImpl;

/// <summary>
/// 
/// 节目导入任务执行器
/// </summary>
public class ImportFromDeviceTaskExecutor
{
    /// <summary>
    /// Upper bound of every progress value sent to the callback.
    /// </summary>
    private const int MaxProgressPercent = 100;
    /// <summary>
    /// Download progress is capped at 90 so that the range from the cap up to 100 is left for the
    /// merge phase; MapMergeProgressToOverall spreads merge progress over that remainder.
    /// </summary>
    private const int DownloadProgressLimit = 90;
    /// <summary>
    /// Polling interval and timeout passed to WaitForFlag.WaitForSomeFlag while waiting for a
    /// native merge to signal completion; their units are whatever that helper uses.
    /// </summary>
    private const int WaitFlagCheckInterval = 1000;
    private const int WaitFlagTimeout = 3600;
    /// <summary>
    /// Any media URL that contains this directory name, compared case-insensitively, is treated as
    /// a split video segment and kept out of the media library.
    /// </summary>
    private const string VideoSplitFileDirectoryName = "VideoSplitFile";
    /// <summary>
    /// 
    /// 执行节目导入任务
    /// </summary>
    /// <param name="task"></param>
    /// <param name="onUpdateStatusProgress"></param>
    public void ExecuteAsync(ProgramImportFromDeviceTask task, Action<ProgramImportFromDeviceTaskStatus, int, ProgramImportFromDeviceFailCode>
        onUpdateStatusProgress)
    {

        // When the device lookup fails, the task is reported as ImportFailed.
        if (!DeviceManager.Instance.QueryDeviceModelsBySn(task.DeviceSn, out DeviceModel deviceModel))
        {
            onUpdateStatusProgress?.Invoke(ProgramImportFromDeviceTaskStatus.ImportFailed, 0, ProgramImportFromDeviceFailCode.OtherFail);
            NLogHelper.LogWarn($"节目导入失败，device not found: {task.DeviceSn}");
            return;
        }
        // QueryDeviceModelsBySn can report success and still hand back a null model, so the null
        // case is guarded separately and gets the same OtherFail result.
        if (deviceModel == null)
        {
            onUpdateStatusProgress?.Invoke(ProgramImportFromDeviceTaskStatus.ImportFailed, 0, ProgramImportFromDeviceFailCode.OtherFail);
            NLogHelper.LogWarn("节目导入失败，deviceModel is null");
            return;
        }
        // A new DeviceControlRepositories is built for each run; only its program repository is
        // used, and every later device call goes through it.
        var deviceProgramRepository = new DeviceControlRepositories(deviceModel).DeviceProgramRepository;
        if (deviceProgramRepository == null)
        {
            onUpdateStatusProgress?.Invoke(ProgramImportFromDeviceTaskStatus.ImportFailed, 0, ProgramImportFromDeviceFailCode.OtherFail);
            NLogHelper.LogWarn("节目导入失败，deviceProgramRepository is null");
            return;
        }
        DownloadProgram(deviceProgramRepository, deviceModel, task, onUpdateStatusProgress);
    }

    /// <summary>
    /// 下载节目
    /// </summary>
    /// <param name="deviceProgramRepository"></param>
    /// <param name="deviceModel"></param>
    /// <param name="task"></param>
    /// <param name="onUpdateStatusProgress"></param>
    private void DownloadProgram(IDeviceProgramRepository deviceProgramRepository, DeviceModel deviceModel,
        ProgramImportFromDeviceTask task,
        Action<ProgramImportFromDeviceTaskStatus, int, ProgramImportFromDeviceFailCode> onUpdateStatusProgress)
    {
        // Wraps the outer callback so that download and merge code can report a bare percentage;
        // each value is forwarded with status Importing and fail code None.
        Action<int> downloadProgressCallback = progress =>
        {
            NLogHelper.LogInfo($"节目导入，下载文件进度{progress}");
            onUpdateStatusProgress?.Invoke(ProgramImportFromDeviceTaskStatus.Importing, progress, ProgramImportFromDeviceFailCode.None);
        };

        // An empty program id, a task that is already cancelled, or missing ProgramListData all
        // end as ImportCancel rather than ImportFailed. ProgramListData must exist because its
        // size and scene data are written later.
        if (string.IsNullOrEmpty(task.ProgramId) || task.Status == ProgramImportFromDeviceTaskStatus.ImportCancel || task.ProgramListData == null)
        {
            onUpdateStatusProgress?.Invoke(ProgramImportFromDeviceTaskStatus.ImportCancel, 0, ProgramImportFromDeviceFailCode.None);
            NLogHelper.LogWarn($"节目导入失败，取消或为空: id:{task.ProgramId},program:{task.ProgramListData}");
            return;
        }

        // The program details supply the remote program folder, the planlist path, the playlist
        // file names and the media path list used by every later step.
        ResultData<ProgramInfoData> result = deviceProgramRepository.GetProgramDetailed(task.ProgramId);

        if (!result.IsSuccess || result.Data == null)
        {
            onUpdateStatusProgress?.Invoke(ProgramImportFromDeviceTaskStatus.ImportFailed, 0, ProgramImportFromDeviceFailCode.GetProgramFail);
            NLogHelper.LogWarn($"节目导入失败，节目信息为空: code:{result.Code} msg: {result.Message}");
            return;
        }

        // Local cache folder for this program id; every JSON file fetched by GetJsonFile is saved
        // here.
        string folder = CommonFolderHelper.GetProgramCacheFolder(task.ProgramId);
        // The remote folder prefers source, then programPath, then an empty string. The playlist,
        // audio group and thumbnail paths are all built from it.
        string remoteFolder = result.Data?.source ?? result.Data?.programPath ?? "";
        string remotePath = result.Data?.programFiles?.planlist?.ToString() ?? "";
        // An empty planlist path makes GetJsonFile return null without contacting the device,
        // which ends in DownloadJsonFail below.
        var planList = GetJsonFile<Planlist>(deviceProgramRepository, remotePath, folder);

        // Cancellation is checked before the null check, so a cancel during the JSON download is
        // reported as ImportCancel rather than as a download failure.
        if (CheckTaskCancel(task, onUpdateStatusProgress))
        {
            NLogHelper.LogWarn("节目导入失败，用户取消");
            return;
        }

        if (planList == null)
        {
            onUpdateStatusProgress?.Invoke(ProgramImportFromDeviceTaskStatus.ImportFailed, 0, ProgramImportFromDeviceFailCode.DownloadJsonFail);
            NLogHelper.LogWarn($"节目导入失败，Get planlist is null {remotePath}  status:{task.Status}");
            return;
        }
        // Only the first playlist entry is used. For example, source "/p/1" and fileName
        // "play.json" combine to the play.json file inside /p/1. With no playlist entry, the path
        // collapses to the folder itself.
        string remoteJsonFullPath = Path.Combine(remoteFolder, result.Data?.programFiles?.playlists?.FirstOrDefault()?.fileName ?? "");
        var playList = GetJsonFile<PlayListData>(deviceProgramRepository, remoteJsonFullPath, folder);
        if (CheckTaskCancel(task, onUpdateStatusProgress))
        {
            NLogHelper.LogWarn("节目导入失败，用户取消");
            return;
        }
        if (playList == null)
        {
            onUpdateStatusProgress?.Invoke(ProgramImportFromDeviceTaskStatus.ImportFailed, 0, ProgramImportFromDeviceFailCode.DownloadJsonFail);
            NLogHelper.LogWarn($"节目导入失败 Get playList is null {remoteJsonFullPath}  status:{task.Status}");
            return;
        }
        // deal back music
        CompatibleBackMusic(deviceProgramRepository, folder, remoteFolder, playList);
        // Loading audio groups makes extra device calls, so cancellation is polled again before
        // continuing.
        if (CheckTaskCancel(task, onUpdateStatusProgress))
        {
            NLogHelper.LogWarn("节目导入失败，用户取消");
            return;
        }
        // A zero width or height falls back to the device size. This must happen before the
        // percent-to-pixel conversion, because that conversion is skipped when either dimension is
        // not positive.
        if (playList.Width == 0 || playList.Height == 0)
        {
            playList.Width = deviceModel.Width;
            playList.Height = deviceModel.Height;
        }
        // The size is copied to the task here; UpadtePlayList copies it again, together with the
        // rest of the playlist, once the import succeeds.
        task.ProgramListData.Width = playList.Width;
        task.ProgramListData.Height = playList.Height;
        // 设备包下载的节目布局数据是比例值，需要转换为像素值
        InitializeLayoutsConvertPercentToPixel(playList);
        var mediaPathList = result.Data?.MediaPathList;
        // The media path lookup is keyed by file name and is used to resolve the remote path of
        // each non-thumbnail media file.
        var mediaPathDic = GetMediaPathDic(mediaPathList);
        // DownloadMedia also runs the split-video merge and the media library import, so a merge
        // failure surfaces here as Fail_WriteError.
        var downloadResult = DownloadMedia(deviceProgramRepository, playList, mediaPathDic, remoteFolder, task, downloadProgressCallback);
        // Cancellation is checked before the download result is read, so a download cut short by a
        // cancel is reported as ImportCancel and not as a failure.
        if (CheckTaskCancel(task, onUpdateStatusProgress))
        {
            NLogHelper.LogWarn("节目导入失败，用户取消");
            return;
        }

        // The result codes map to fail codes as follows: ProtocolError to ProtocolError,
        // WriteError to SaveMediaFail, and Network or an empty remote path to DownloadMediaFail.
        // Success falls through all three checks.
        if (downloadResult == DownloadFileResultEnum.Fail_ProtocolError)
        {
            onUpdateStatusProgress?.Invoke(ProgramImportFromDeviceTaskStatus.ImportFailed, 0, ProgramImportFromDeviceFailCode.ProtocolError);
            NLogHelper.LogWarn($"节目导入失败 DownloadMedia is fail status:{task.Status}");
            return;
        }

        if (downloadResult == DownloadFileResultEnum.Fail_WriteError)
        {
            onUpdateStatusProgress?.Invoke(ProgramImportFromDeviceTaskStatus.ImportFailed, 0, ProgramImportFromDeviceFailCode.SaveMediaFail);
            NLogHelper.LogWarn($"节目导入失败 DownloadMedia is fail status:{task.Status}");
            return;
        }

        if (downloadResult == DownloadFileResultEnum.Fail_Network || downloadResult == DownloadFileResultEnum.Fail_RemoteFilePathEmpty)
        {
            onUpdateStatusProgress?.Invoke(ProgramImportFromDeviceTaskStatus.ImportFailed, 0, ProgramImportFromDeviceFailCode.DownloadMediaFail);
            NLogHelper.LogWarn($"节目导入失败 DownloadMedia is fail status:{task.Status}");
            return;
        }
        if (CheckTaskCancel(task, onUpdateStatusProgress))
        {
            NLogHelper.LogWarn("节目导入失败，用户取消");
            return;
        }

        //再补充导入过程缺失内容
        UpadtePlayList(task, playList);
        if (CheckTaskCancel(task, onUpdateStatusProgress))
        {
            NLogHelper.LogWarn("节目导入失败，用户取消");
            return;
        }
        // Success is reported with a progress value of 0; the 100 sent earlier by DownloadMedia is
        // the last percentage the caller receives.
        onUpdateStatusProgress?.Invoke(ProgramImportFromDeviceTaskStatus.ImportSuccess, 0, ProgramImportFromDeviceFailCode.None);
    }

    /// <summary>
    /// 兼容旧包的背景音乐
    /// </summary>
    /// <param name="deviceProgramRepository"></param>
    /// <param name="folder"></param>
    /// <param name="programPath"></param>
    /// <param name="playList"></param>
    private void CompatibleBackMusic(IDeviceProgramRepository deviceProgramRepository, string folder, string programPath, PlayListData playList)
    {
        // For each scene, audio groups named by its widget containers are loaded from the device.
        // If any container names a group, all container audio is merged into the page border's
        // background music.
        if (playList?.SceneItems == null) return;

        foreach (var scene in playList.SceneItems)
        {
            if (ProcessSceneAudioGroups(deviceProgramRepository, folder, programPath, scene))
            {
                UpdatePageMusic(scene);
            }
        }
    }

    /// <summary>
    /// Returns true when at least one container names an audio group, even if every load failed.
    /// Loading stops once the scene holds five or more audio entries in total.
    /// </summary>
    private bool ProcessSceneAudioGroups(
        IDeviceProgramRepository deviceProgramRepository,
        string folder,
        string programPath,
        SceneData scene)
    {
        bool hasAudioSource = false;

        foreach (var widgetContainer in scene.Page.WidgetContainers)
        {
            if (!string.IsNullOrWhiteSpace(widgetContainer.AudioGroup))
            {
                hasAudioSource = true;
                LoadAudioGroupFromFile(deviceProgramRepository, folder, programPath, widgetContainer);
                // The count is summed over all containers, including those without a group. It
                // therefore requires every container's Border.AudioListData and its audioList to
                // be non-null.
                if (GetTotalAudioCount(scene) >= 5)
                {
                    break;
                }
            }
        }

        return hasAudioSource;
    }

    private void LoadAudioGroupFromFile(
        IDeviceProgramRepository deviceProgramRepository,
        string folder,
        string programPath,
        WidgetContainerData widgetContainer)
    {
        // The audio group path is relative to the remote program folder. A failed download leaves
        // the container's existing AudioListData unchanged.
        string packageFileFullPath = Path.Combine(programPath, widgetContainer.AudioGroup);
        var audioListData = GetJsonFile<AudioListData>(deviceProgramRepository, packageFileFullPath, folder);
        if (audioListData != null)
        {
            widgetContainer.Border.AudioListData = audioListData;
        }
    }

    /// <summary>
    /// Total number of audio entries across every widget container of the scene's page.
    /// </summary>
    private static int GetTotalAudioCount(SceneData scene)
    {
        return scene.Page.WidgetContainers.Sum(r => r.Border.AudioListData.audioList.Count);
    }

    /// <summary>
    /// Builds one new audio list for the page from every container's list in order, trimmed to at
    /// most five entries, and replaces the page border's AudioListData with it.
    /// </summary>
    private static void UpdatePageMusic(SceneData scene)
    {
        List<AudioListData> audioGroups = scene.Page.WidgetContainers
            .Select(r => r.Border.AudioListData)
            .ToList();

        // Select keeps one entry per container, so this returns early only when the page has no
        // widget containers.
        if (audioGroups.Count == 0)
        {
            return;
        }

        var aggregatedAudio = new AudioListData();
        foreach (var group in audioGroups)
        {
            aggregatedAudio.audioList.TryAddAll(group.audioList);
            // The trim happens only once the count exceeds five. For example, groups of 3 and 4
            // give 3, then 7, and the 7 are cut to the first 5. Exactly 5 entries go on to the
            // next group.
            if (aggregatedAudio.audioList.Count > 5)
            {
                aggregatedAudio.audioList = new ObservableCollection<AudioDetail>(aggregatedAudio.audioList.Take(5));
                break;
            }
        }
        // The duration is recomputed after the final trim, so it matches the entries that are
        // kept.
        aggregatedAudio.SetDurationTime();
        scene.Page.Border.AudioListData = aggregatedAudio;
    }

    /// <summary>
    /// Entries that are null or have a null FileName are dropped. DistinctBy keeps the first entry
    /// for each name, so ToDictionary cannot fail on duplicate keys. Keys use the default
    /// case-sensitive comparison.
    /// </summary>
    private Dictionary<string, MediaPath> GetMediaPathDic(List<MediaPath> list)
    {
        if (list == null)
        {
            return new Dictionary<string, MediaPath>();
        }
        return list.Where(x => x?.FileName != null).DistinctBy(x => x.FileName).ToDictionary(x => x.FileName, x => x);
    }


    /// <summary>
    /// 检查任务是否被取消
    /// </summary>
    /// <param name="task"></param>
    /// <param name="onUpdateStatusProgress"></param>
    /// <returns></returns>
    private bool CheckTaskCancel(ProgramImportFromDeviceTask task,
        Action<ProgramImportFromDeviceTaskStatus, int, ProgramImportFromDeviceFailCode> onUpdateStatusProgress)
    {
        // task.Status is polled between steps, not pushed to this code. Each positive check
        // reports ImportCancel with progress 0, so a cancel found at several points is reported
        // once per check that sees it.
        var isCancel = task.Status == ProgramImportFromDeviceTaskStatus.ImportCancel;
        if (isCancel)
        {
            onUpdateStatusProgress?.Invoke(ProgramImportFromDeviceTaskStatus.ImportCancel, 0, ProgramImportFromDeviceFailCode.None);
            NLogHelper.LogError($"节目导入失败，用户取消 DownloadMedia is fail status:{task.Status}");
        }
        return isCancel;
    }

    /// <summary>
    /// 下载节目中的媒体文件
    /// </summary>
    /// <param name="deviceProgramRepository"></param>
    /// <param name="playList"></param>
    /// <param name="mediaPathDict"></param>
    /// <param name="remoteThumbFolder"></param>
    /// <param name="task"></param>
    /// <param name="downloadProgressCallback"></param>
    /// <returns></returns>
    private DownloadFileResultEnum DownloadMedia(IDeviceProgramRepository deviceProgramRepository,
        PlayListData playList, Dictionary<string, MediaPath> mediaPathDict,
        string remoteThumbFolder,
        ProgramImportFromDeviceTask task,
        Action<int> downloadProgressCallback)
    {
        // The media list is taken from the playlist without filtering; a null list is treated as a
        // protocol error before any file is downloaded.
        var mediaList = ImportProgram.GetMediaFiles(playList, false);
        if (mediaList == null)
        {
            return DownloadFileResultEnum.Fail_ProtocolError;
        }
        // Clamping to 1 avoids a division by zero on an empty list. In that case no file is
        // downloaded and the merge phase starts from progress 0.
        int total = Math.Max(1, mediaList.Count);
        int downloadedCount = 0;
        // Each file's share of the full range; for example, 4 files give 25.0 each.
        float singlePercent = (float)MaxProgressPercent / total;
        int progress = 0;

        foreach (var desUnit in mediaList)
        {
            // The context captures how many files finished before this one. The per-file progress
            // lambda then offsets from that count instead of reading the changing loop variable.
            var context = new SingleMediaDownloadContext(
                deviceProgramRepository, mediaPathDict, remoteThumbFolder,
                downloadedCount, singlePercent, downloadProgressCallback);
            var downloadResult = ProcessSingleMediaItem(context, desUnit, playList);
            // A non-null result aborts the remaining downloads and is returned as the overall
            // result; null means the file was skipped or was fine.
            if (downloadResult.HasValue)
            {
                return downloadResult.Value;
            }
            downloadedCount++;
            // Integer progress after each finished file, capped at 90. With 4 files the values are
            // 25, 50, 75 and then 90 instead of 100.
            progress = downloadedCount * MaxProgressPercent / total;
            progress = Math.Min(progress, DownloadProgressLimit);
            downloadProgressCallback?.Invoke(progress);
        }
        // The merge phase continues from the last download value, so overall progress does not go
        // backwards.
        int downloadProgressBase = Math.Min(progress, DownloadProgressLimit);

        var postProcessResult = ExecutePostDownloadMergeAndImport(playList, task, downloadProgressBase, downloadProgressCallback);
        if (postProcessResult.HasValue)
        {
            return postProcessResult.Value;
        }

        // 100 is sent only after the merge and the media library import have both finished.
        downloadProgressCallback?.Invoke(MaxProgressPercent);
        return DownloadFileResultEnum.Success;
    }

    /// <summary>
    /// Thumbnails are fetched from the remote program folder by file name. Other media are resolved
    /// through the media path lookup, for example FolderPath "/m" with FileName "a.mp4" gives
    /// "/m/a.mp4". A file name not in the lookup yields null.
    /// </summary>
    private static string GetRemotePathForMediaItem(
        DesUnit desUnit,
        Dictionary<string, MediaPath> mediaPathDict,
        string remoteThumbFolder)
    {
        if (desUnit.Type == "Thumbnail")
        {
            return remoteThumbFolder + "/" + desUnit.FileName;
        }
        if (mediaPathDict.TryGetValue(desUnit.FileName, out var mediaInfo))
        {
            return mediaInfo.FolderPath + "/" + mediaInfo.FileName;
        }
        return null;
    }

    private DownloadFileResultEnum? ProcessSingleMediaItem(
        SingleMediaDownloadContext context,
        DesUnit desUnit,
        PlayListData playList)
    {
        // Combination units are skipped without downloading, but the caller still counts them
        // toward progress.
        if (desUnit.DesType == DesUnitType.Combination)
        {
            return null;
        }

        string remoteFilePath = GetRemotePathForMediaItem(desUnit, context.MediaPathDict, context.RemoteThumbFolder);
        // A media file that is missing from the description fails the whole import with
        // Fail_RemoteFilePathEmpty. DownloadProgram reports it as a media download failure.
        if (string.IsNullOrEmpty(remoteFilePath))
        {
            NLogHelper.LogWarn($"节目导入失败，下载文件失败 code remote file path is empty");
            return DownloadFileResultEnum.Fail_RemoteFilePathEmpty;
        }

        // A thumbnail that fails to download is tolerated; any other failed file aborts the
        // import.
        bool isThumbnail = desUnit.Type == "Thumbnail";
        int downloadedCount = context.DownloadedCount;
        float singlePercent = context.SinglePercent;
        Action<int> progressCallback = context.ProgressCallback;

        // The remote path and desUnit.Url are passed to the repository download. The callback
        // turns byte progress into overall percent within this file's share.
        var downloadResult = context.Repository.DownloadFile(remoteFilePath, desUnit.Url,
            new HttpProgressCallback((long current, long total) =>
            {
                float percentage = (float)current / total;
                // Example: with singlePercent 25, one file already done and half of this one
                // received, the value is 1 * 25 + 25 * 0.5 = 37.5, which truncates to 37.
                int progress = (int)(downloadedCount * singlePercent + singlePercent * percentage);
                progress = Math.Min(progress, DownloadProgressLimit);
                progressCallback?.Invoke(progress);
            }));

        if (downloadResult.IsSuccess || isThumbnail)
        {
            return null;
        }

        NLogHelper.LogWarn($"节目导入失败，下载文件失败 code" +
            $"{downloadResult.Code},msg:{downloadResult.OriginalMessage},文件名:{desUnit.FileName},play list={iJsonConvert.SerializeObject(playList)}");

        // Code -1005 maps to Fail_WriteError, which DownloadProgram reports as SaveMediaFail; any
        // other failure code maps to Fail_Network.
        return downloadResult.Code == -1005 ? DownloadFileResultEnum.Fail_WriteError : DownloadFileResultEnum.Fail_Network;
    }

    private DownloadFileResultEnum? ExecutePostDownloadMergeAndImport(
        PlayListData playList,
        ProgramImportFromDeviceTask task,
        int downloadProgressBase,
        Action<int> downloadProgressCallback)
    {
        // Merge progress runs from 0 to 100 across all videos and is rescaled into the range
        // between the download base and 100. A failed or cancelled merge is reported as
        // Fail_WriteError.
        if (!MergeSplitVideosIfNeeded(playList, task, (status, progress) =>
        {
            int overallProgress = MapMergeProgressToOverall((int)progress, downloadProgressBase);
            downloadProgressCallback?.Invoke(overallProgress);
        }))
        {
            NLogHelper.LogError(LogModuleType.VideoMerge, "VideoMerge: Merge failed before importing media library");
            return DownloadFileResultEnum.Fail_WriteError;
        }

        // The media list is rebuilt after merging because a successful merge clears each widget's
        // Segments and points OriginalDataSource at the merged file.
        var allMediaList = ImportProgram.GetMediaFiles(playList, false);
        if (allMediaList == null)
        {
            NLogHelper.LogError(LogModuleType.VideoMerge, "VideoMerge: Failed to get media files after merge");
            return DownloadFileResultEnum.Fail_ProtocolError;
        }

        // Split segments are dropped so that only whole media files are handed to
        // ProgramMediaHelper.ImportMediumFileInfos.
        var filteredMediaList = FilterOutSplitSegments(allMediaList);
        NLogHelper.LogInfo(LogModuleType.VideoMerge,
            $"VideoMerge: Media list filtered, originalCount={allMediaList.Count}, filteredCount={filteredMediaList.Count}");

        ProgramMediaHelper.ImportMediumFileInfos(filteredMediaList);
        return null;
    }

    /// <summary>
    /// Maps merge progress onto the range left above the download base. Example: base 90 and merge
    /// 50 give 90 + 50 * 10 / 100 = 95. With base 0 the merge covers the full range.
    /// </summary>
    private static int MapMergeProgressToOverall(int mergeProgress, int downloadProgressBase)
    {
        int mergePhaseRange = MaxProgressPercent - downloadProgressBase;
        return Math.Min(downloadProgressBase + (int)(mergeProgress * mergePhaseRange / 100.0), MaxProgressPercent);
    }

    private static List<DesUnit> FilterOutSplitSegments(List<DesUnit> mediaList)
    {
        var filteredList = new List<DesUnit>();
        foreach (var desUnit in mediaList)
        {
            // An entry with a blank name or URL cannot be matched against a split path, so it is
            // kept.
            if (!string.IsNullOrWhiteSpace(desUnit.FileName) && !string.IsNullOrWhiteSpace(desUnit.Url))
            {
                string splitPath = CommonFolderHelper.GetVideoSplitPath(desUnit.FileName, false);
                // A URL counts as a segment when it equals the local split path for its file name,
                // ignoring case, or contains the split directory name anywhere.
                bool isSplitSegment = desUnit.Url.Equals(splitPath, StringComparison.OrdinalIgnoreCase) ||
                                     desUnit.Url.Contains(VideoSplitFileDirectoryName, StringComparison.OrdinalIgnoreCase);

                if (isSplitSegment)
                {
                    NLogHelper.LogDebug(LogModuleType.VideoMerge,
                        $"VideoMerge: Filtering out split segment from media library, fileName={desUnit.FileName}, url={desUnit.Url}");
                    continue;
                }
            }
            filteredList.Add(desUnit);
        }
        return filteredList;
    }

    /// <summary>
    /// 设备包下载的节目布局数据是比例值，需要转换为像素值
    /// </summary>
    private static void InitializeLayoutsConvertPercentToPixel(PlayListData playList)
    {
        // Conversion needs positive dimensions. DownloadProgram replaces only zero sizes, so a
        // negative width or height leaves every layout in percent values.
        if (playList?.SceneItems == null || playList.Width <= 0 || playList.Height <= 0)
        {
            return;
        }

        double w = playList.Width;
        double h = playList.Height;

        // Each scene's page is converted in two parts: its widget containers, including nested
        // ones, and its top-level widgets. Null scenes, pages and lists are skipped.
        foreach (var scene in playList.SceneItems)
        {
            if (scene?.Page == null)
            {
                continue;
            }
            if (scene.Page.WidgetContainers != null)
            {
                foreach (var wc in scene.Page.WidgetContainers)
                {
                    ConvertLayoutPercentToPixelRecursive(wc, w, h);
                }
            }
            if (scene.Page.Widgets != null)
            {
                foreach (var widget in scene.Page.Widgets)
                {
                    ConvertWidgetLayoutPercentToPixel(widget, w, h);
                }
            }
        }
    }

    /// <summary>
    /// Converts the container's own layout first, then walks nested containers depth-first and
    /// finally the widgets it holds directly. The recursion depth equals the nesting depth of the
    /// containers.
    /// </summary>
    private static void ConvertLayoutPercentToPixelRecursive(WidgetContainerData wc, double w, double h)
    {
        if (wc == null)
        {
            return;
        }
        wc.Layout?.ConvertPercentToPixel(w, h);
        var contents = wc.Contents;
        if (contents?.WidgetContainer != null)
        {
            foreach (var sub in contents.WidgetContainer)
            {
                ConvertLayoutPercentToPixelRecursive(sub, w, h);
            }
        }
        if (contents?.Widgets != null)
        {
            foreach (var widget in contents.Widgets)
            {
                ConvertWidgetLayoutPercentToPixel(widget, w, h);
            }
        }
    }

    private static void ConvertWidgetLayoutPercentToPixel(WidgetData widget, double w, double h)
    {
        if (widget == null)
        {
            return;
        }
        // Layout and OldLayout are both converted so that the two are in the same pixel units
        // afterwards.
        widget.Layout?.ConvertPercentToPixel(w, h);
        widget.OldLayout?.ConvertPercentToPixel(w, h);
    }

    /// <summary>
    /// 更新播放列表信息
    /// </summary>
    private void UpadtePlayList(ProgramImportFromDeviceTask task, PlayListData playList)
    {
        // Copies the final size, scenes, id, type and duration from the processed playlist onto
        // the task's ProgramListData, then runs NormalizeWidgetRepeatCount on that updated data.
        if (task.ProgramListData != null && playList != null)
        {
            task.ProgramListData.Width = playList.Width;
            task.ProgramListData.Height = playList.Height;
            task.ProgramListData.SceneItems = playList.SceneItems;
            task.ProgramListData.ProgramId = playList.ProgramId;
            task.ProgramListData.ProgramType = playList.ProgramType;
            task.ProgramListData.Duration = playList.Duration;
            Program.Utils.NormalizeWidgetRepeatCount(task.ProgramListData);
        }
    }

    /// <summary>
    /// 合并视频分段
    /// </summary>
    /// <param name="playList">播放列表数据</param>
    /// <param name="task">导入任务</param>
    /// <param name="progressCallback">合并进度回调</param>
    /// <returns>合并是否成功</returns>
    private static bool MergeSplitVideosIfNeeded(PlayListData playList, ProgramImportFromDeviceTask task, brireria.Core.Device.Control.Publish.ProgressCallback? progressCallback = null)
    {
        // With no segmented videos the method returns true at once, without taking the transcoding
        // semaphore.
        var videosToMerge = CollectVideosToMerge(playList);
        if (videosToMerge.Count == 0)
        {
            NLogHelper.LogInfo(LogModuleType.VideoMerge, "VideoMerge: No videos to merge, skip merging");
            return true;
        }

        NLogHelper.LogDebug(LogModuleType.VideoMerge,
            $"VideoMerge TestCase9: Start merging, total videos={videosToMerge.Count}");

        // The semaphore is shared through PublichTaskManager. Nothing here cancels the token, so
        // the call blocks until the slot is free or the wait throws OperationCanceledException.
        if (!TryAcquireMergeSemaphore(out var cancelTokenSource))
        {
            NLogHelper.LogDebug(LogModuleType.VideoMerge,
                "VideoMerge TestCase6: Failed to acquire transcoding semaphore (merge operation)");
            return false;
        }
        try
        {
            NLogHelper.LogDebug(LogModuleType.VideoMerge,
                $"VideoMerge TestCase6: Acquired transcoding semaphore (merge operation), " +
                $"videoCount={videosToMerge.Count}");
            // The finally block runs only after a successful acquire, so ReleaseTranscoding is
            // paired with exactly one wait.
            return MergeVideosCore(videosToMerge, task, progressCallback);
        }
        finally
        {
            cancelTokenSource.Dispose();
            NLogHelper.LogDebug(LogModuleType.VideoMerge, "VideoMerge TestCase6: Releasing transcoding semaphore (merge operation)");
            PublichTaskManager.GetInstance().ReleaseTranscoding();
        }
    }

    /// <summary>
    /// Collects VIDEO widgets that carry segments, together with the merged output path built from
    /// DataSource and the segments with their names turned into full media paths.
    /// </summary>
    private static List<(WidgetData Widget, string OutputPath, List<Brireria.ProgramManager.Models.JsonModel.VideoSegment> SegmentsWithPath)>
        CollectVideosToMerge(PlayListData playList)
    {
        var videosToMerge = new List<(WidgetData Widget, string OutputPath, List<Brireria.ProgramManager.Models.JsonModel.VideoSegment> SegmentsWithPath)>();

        // Unlike the layout conversion, these loops have no null checks. They require every scene,
        // page, container, Contents and Widgets list to be present, and they only visit widgets
        // held directly by top-level containers.
        foreach (var scene in playList.SceneItems)
        {
            foreach (var widgetContainer in scene.Page.WidgetContainers)
            {
                foreach (var widget in widgetContainer.Contents.Widgets)
                {
                    if (widget.Type != "VIDEO") continue;

                    var segments = widget.Segments;
                    if (segments == null || segments.Count <= 0) continue;

                    var outputPath = CommonFolderHelper.GetMediaPath(widget.DataSource);
                    var segmentsWithFullPath = segments.Select(s => new Brireria.ProgramManager.Models.JsonModel.VideoSegment
                    {
                        Index = s.Index,
                        X = s.X,
                        Y = s.Y,
                        Width = s.Width,
                        Height = s.Height,
                        Name = CommonFolderHelper.GetMediaPath(s.Name)
                    }).ToList();

                    videosToMerge.Add((widget, outputPath, segmentsWithFullPath));
                }
            }
        }

        return videosToMerge;
    }

    /// <summary>
    /// The asynchronous wait is blocked on synchronously, so the import thread stops here. The out
    /// parameter is always assigned a live token source, and the caller disposes it.
    /// </summary>
    private static bool TryAcquireMergeSemaphore(out CancellationTokenSource cancelTokenSource)
    {
        cancelTokenSource = new CancellationTokenSource();
        try
        {
            PublichTaskManager.GetInstance().WaitForTranscodingAsync(cancelTokenSource.Token).GetAwaiter().GetResult();
            return true;
        }
        catch (OperationCanceledException)
        {
            NLogHelper.LogInfo(LogModuleType.VideoMerge, "VideoMerge: Cancelled while waiting for semaphore");
            cancelTokenSource.Dispose();
            cancelTokenSource = new CancellationTokenSource();
            return false;
        }
    }

    /// <summary>
    /// Videos are merged one after another. A failed video does not stop the rest, but a
    /// cancellation stops the loop, cancels native transcoding and returns false.
    /// </summary>
    private static bool MergeVideosCore(
        List<(WidgetData Widget, string OutputPath, List<Brireria.ProgramManager.Models.JsonModel.VideoSegment> SegmentsWithPath)> videosToMerge,
        ProgramImportFromDeviceTask task,
        brireria.Core.Device.Control.Publish.ProgressCallback? progressCallback)
    {
        bool allSuccess = true;
        int totalCount = videosToMerge.Count;

        for (int i = 0; i < totalCount; i++)
        {
            var (widget, outputPath, segmentsWithPath) = videosToMerge[i];

            if (IsMergeCancelled(task, i, totalCount))
            {
                NLogHelper.LogDebug(LogModuleType.VideoMerge,
                    $"VideoMerge TestCase7: Cancellation requested, cancelling merge operation, " +
                    $"video {i + 1}/{totalCount}, widgetUuid={widget.Uuid}");
                CancelMerge();
                NLogHelper.LogDebug(LogModuleType.VideoMerge, "VideoMerge TestCase7: nCancelMediaTranscoding called for merge operation");
                return false;
            }

            if (!MergeSingleVideo(widget, outputPath, segmentsWithPath, i, totalCount, task, progressCallback))
            {
                allSuccess = false;
            }
        }

        if (allSuccess)
        {
            NLogHelper.LogInfo(LogModuleType.VideoMerge,
                $"VideoMerge: All videos merged successfully, total={totalCount}");
        }
        else
        {
            NLogHelper.LogError(LogModuleType.VideoMerge,
                $"VideoMerge: Some videos failed to merge, total={totalCount}");
        }

        return allSuccess;
    }

    private static bool MergeSingleVideo(
        WidgetData widget, string outputPath,
        List<Brireria.ProgramManager.Models.JsonModel.VideoSegment> segmentsWithPath,
        int index, int total,
        ProgramImportFromDeviceTask task,
        brireria.Core.Device.Control.Publish.ProgressCallback? progressCallback)
    {
        // Cancellation is checked again right before the native call, so a cancel that arrives
        // between videos starts no new merge.
        if (task.Status == ProgramImportFromDeviceTaskStatus.ImportCancel)
        {
            NLogHelper.LogInfo(LogModuleType.VideoMerge, $"VideoMerge: Cancellation requested, video {index + 1}/{total}");
            return false;
        }

        var mergeResult = ExecuteMergeByInfo(BuildMergeSegmentsJson(segmentsWithPath), outputPath, index, total, task, progressCallback);

        // A merge counts as successful only when the wait completed, the native code is 0 and the
        // output file exists on disk.
        if (!mergeResult.Completed || mergeResult.Code != 0 || !File.Exists(outputPath))
        {
            NLogHelper.LogError(LogModuleType.VideoMerge,
                $"VideoMerge: Merge failed, video {index + 1}/{total}, widgetUuid={widget.Uuid}, outputPath={outputPath}, code={mergeResult.Code}, completed={mergeResult.Completed}, fileExists={File.Exists(outputPath)}");
            return false;
        }

        // Segment files are deleted only after a verified merge, so a failed merge leaves the
        // originals in place.
        DeleteOriginalSplitSegments(segmentsWithPath, index, total);

        // Clearing Segments and pointing OriginalDataSource at the merged file makes later media
        // collection treat the widget as one ordinary video.
        widget.Segments = null;
        widget.OriginalDataSource = outputPath;

        // Reports this video as fully done; for example, finishing the 2nd of 4 reports 50.
        progressCallback?.Invoke(CustomTaskStatus.Merging, (index + 1) * 100.0 / total);
        return true;
    }

    private static string BuildMergeSegmentsJson(
        List<Brireria.ProgramManager.Models.JsonModel.VideoSegment> segmentsWithPath)
    {
        // The segment list is wrapped in a request object and serialized as the merge request
        // passed to the native call.
        var request = new MergeSegmentsRequest { segments = segmentsWithPath };
        return iJsonConvert.SerializeObject(request);
    }

    /// <summary>
    /// 执行视频合并操作（底层方法）
    /// </summary>
    /// <param name="segmentsJson">合并内容，包括原始分段清单集合</param>
    /// <param name="outputPath">输出文件路径</param>
    /// <param name="index">当前视频索引</param>
    /// <param name="total">视频总数</param>
    /// <param name="task">导入任务</param>
    /// <param name="progressCallback">合并进度回调</param>
    /// <returns>合并结果</returns>
    private static MergeExecuteResult ExecuteMergeByInfo(string segmentsJson, string outputPath,
        int index, int total, ProgramImportFromDeviceTask task, brireria.Core.Device.Control.Publish.ProgressCallback? progressCallback)
    {
        // mergeFlag stays 0 while pending; the callback sets 1 at 100% progress and 2 on an error
        // code. mergeCode holds the last code the callback reported.
        int mergeFlag = 0;
        int mergeCode = 0;
        // The lambda captures both locals, so UpdateMergeProgressFromCallback can update them by
        // ref while WaitForSomeFlag polls mergeFlag for the value 1.
        CbbOfSpecMedia.Instance.nMergeVideosByInfoExp(segmentsJson, outputPath, (code, data) =>
            UpdateMergeProgressFromCallback(code, data, index, total, progressCallback, ref mergeFlag, ref mergeCode));

        bool completed = WaitForFlag.WaitForSomeFlag(1, ref mergeFlag,
            WaitFlagCheckInterval, WaitFlagTimeout);
        // Cancellation after the wait stops native transcoding and returns Completed false, so the
        // caller treats the video as not merged.
        if (task.Status == ProgramImportFromDeviceTaskStatus.ImportCancel)
        {
            NLogHelper.LogInfo(LogModuleType.VideoMerge, $"VideoMerge: Cancellation requested after wait, video {index + 1}/{total}");
            CancelMerge();
            return new MergeExecuteResult(Completed: false, Code: mergeCode);
        }

        // These branches only log. The caller decides success from Completed, the code and the
        // existence of the output file.
        if (!completed)
        {
            NLogHelper.LogError(LogModuleType.VideoMerge, $"VideoMerge: Merge timeout or failed, video {index + 1}/{total}, mergeFlag={mergeFlag}, mergeCode={mergeCode}");
        }
        else if (mergeCode != 0)
        {
            NLogHelper.LogError(LogModuleType.VideoMerge, $"VideoMerge: Merge completed with error code, video {index + 1}/{total}, mergeCode={mergeCode}");
        }
        else
        {
            NLogHelper.LogInfo(LogModuleType.VideoMerge, $"VideoMerge: Merge completed successfully, video {index + 1}/{total}");
        }

        return new MergeExecuteResult(Completed: completed, Code: mergeCode);
    }

    private static void UpdateMergeProgressFromCallback(int code, nint data, int index, int total,
        brireria.Core.Device.Control.Publish.ProgressCallback? progressCallback, ref int mergeFlag, ref int mergeCode)
    {
        // Every callback records its code. A nonzero code marks the merge as failed by setting the
        // flag to 2.
        mergeCode = code;
        if (code != 0)
        {
            NLogHelper.LogError(LogModuleType.VideoMerge,
                $"VideoMerge: nMergeVideosByInfoExp callback returned error code={mergeCode}, video {index + 1}/{total}");
            mergeFlag = 2;
            return;
        }

        // Missing, empty or unreadable progress data is logged and ignored, and the flag is left
        // unchanged so the wait keeps polling.
        if (data == nint.Zero)
        {
            NLogHelper.LogError(LogModuleType.VideoMerge,
                $"VideoMerge: nMergeVideosByInfoExp callback data is null, video {index + 1}/{total}");
            return;
        }

        // The native data pointer is read as a UTF-8 JSON progress string.
        var progressStr = System.Runtime.InteropServices.Marshal.PtrToStringUTF8(data);
        if (string.IsNullOrWhiteSpace(progressStr))
        {
            NLogHelper.LogError(LogModuleType.VideoMerge,
                $"VideoMerge: nMergeVideosByInfoExp callback progress string is empty, video {index + 1}/{total}");
            return;
        }

        if (!TryParseProgress(progressStr, out var progress))
        {
            NLogHelper.LogError(LogModuleType.VideoMerge,
                $"VideoMerge: Failed to parse progress from callback, video {index + 1}/{total}, progressStr={progressStr}");
            return;
        }

        double overallProgress = CalculateOverallProgressByIndex(progress, index, total);
        progressCallback?.Invoke(CustomTaskStatus.Merging, overallProgress);

        // Completion is signalled only by a progress of exactly 100; a value that never reaches
        // 100 leaves the wait to run until its timeout.
        if (progress == 100)
        {
            NLogHelper.LogInfo(LogModuleType.VideoMerge,
                $"VideoMerge: Merge completed, index={index + 1}/{total}, progress={overallProgress:F2}%");
            mergeFlag = 1;
        }
    }

    /// <summary>
    /// Any deserialization exception is swallowed and reported as false, so a malformed progress
    /// message is skipped and does not end the merge.
    /// </summary>
    private static bool TryParseProgress(string progressStr, out int progress)
    {
        progress = 0;
        if (string.IsNullOrWhiteSpace(progressStr)) return false;

        try
        {
            var progressResponse = iJsonConvert.DeserializeObject<MergeProgressResponse>(progressStr);
            if (progressResponse != null)
            {
                progress = progressResponse.Progress;
                return true;
            }
        }
        catch (Exception) { }

        return false;
    }

    /// <summary>
    /// Example: the 2nd of 4 videos (index 1) at 50% gives 0.5 * 25 + 1 * 100 / 4 = 12.5 + 25 =
    /// 37.5.
    /// </summary>
    private static double CalculateOverallProgressByIndex(int singleProgress, int index, int total)
    {
        // 当前文件进度 / 总文件数 + 已完成文件数 / 总文件数
        return (singleProgress / 100.00) * (100.00 / total)
               + (index * MaxProgressPercent / (double)total);
    }

    private static bool IsMergeCancelled(ProgramImportFromDeviceTask task, int index, int total)
    {
        if (task.Status != ProgramImportFromDeviceTaskStatus.ImportCancel) return false;
        NLogHelper.LogInfo(LogModuleType.VideoMerge, $"VideoMerge: Cancellation requested, video {index + 1}/{total}");
        return true;
    }

    private static void CancelMerge()
    {
        // Asks the native library to cancel media transcoding with the argument true, and ignores
        // its result callback.
        CbbOfSpecMedia.Instance.nCancelMediaTranscoding(true, (code, data) => { });
    }

    private static void DeleteOriginalSplitSegments(List<Brireria.ProgramManager.Models.JsonModel.VideoSegment> segmentsWithPath, int index, int total)
    {
        // Segment names are full local paths built by CollectVideosToMerge.
        if (segmentsWithPath == null || segmentsWithPath.Count == 0)
        {
            return;
        }

        int deletedCount = 0;
        int failedCount = 0;

        // Blank names and files that no longer exist are skipped. A failed delete is counted and
        // logged, and the loop goes on to the remaining segments.
        foreach (var segment in segmentsWithPath)
        {
            if (string.IsNullOrWhiteSpace(segment.Name))
            {
                continue;
            }
            try
            {
                if (System.IO.File.Exists(segment.Name))
                {
                    System.IO.File.Delete(segment.Name);
                    deletedCount++;
                    NLogHelper.LogDebug(Brireria.Base.Log.LogModuleType.VideoMerge,
                        $"VideoMerge: Deleted original split segment, video {index + 1}/{total}, segmentPath={segment.Name}");
                }
            }
            catch (Exception ex)
            {
                failedCount++;
                NLogHelper.LogWarn(Brireria.Base.Log.LogModuleType.VideoMerge,
                    $"VideoMerge: Failed to delete original split segment, video {index + 1}/{total}, segmentPath={segment.Name}, error={ex.Message}");
            }
        }

        // The summary is logged only when at least one file was deleted; failures alone appear
        // only in the per-file warnings.
        if (deletedCount > 0)
        {
            NLogHelper.LogInfo(Brireria.Base.Log.LogModuleType.VideoMerge,
                $"VideoMerge: Deleted original split segments, video {index + 1}/{total}, deletedCount={deletedCount}, failedCount={failedCount}");
        }
    }

    /// <summary>
    /// 获取文件信息
    /// </summary>
    /// <typeparam name="T">文件类型，一般都是json</typeparam>
    /// <param name="deviceProgramRepository"></param>
    /// <param name="remotePath" >传入的是URL</param>
    /// <param name="folder">本地文件保存位置</param>
    /// <returns></returns>
    public T GetJsonFile<T>(IDeviceProgramRepository deviceProgramRepository, string remotePath, string folder)
        where T : class
    {
        // An empty path returns null without a device call. A failed call or a null payload also
        // returns null, which every caller treats as a missing file.
        if (string.IsNullOrEmpty(remotePath))
        {
            return null;
        }
        var result = deviceProgramRepository.GetJsonFile<T>(remotePath, folder);
        if (!result.IsSuccess || result.Data == null)
        {
            return null;
        }
        return result.Data;
    }

    /// <summary>
    /// 单文件下载上下文（封装下载相关参数）
    /// </summary>
    private readonly struct SingleMediaDownloadContext
    {
        public IDeviceProgramRepository Repository { get; }
        public Dictionary<string, MediaPath> MediaPathDict { get; }
        public string RemoteThumbFolder { get; }
        /// <summary>
        /// Number of media items handled before this one; the progress lambda uses it as the base
        /// offset.
        /// </summary>
        public int DownloadedCount { get; }
        /// <summary>
        /// Share of the 0-100 range owned by one media item; the progress lambda scales byte
        /// progress by this value.
        /// </summary>
        public float SinglePercent { get; }
        public Action<int> ProgressCallback { get; }

        public SingleMediaDownloadContext(
            IDeviceProgramRepository repository,
            Dictionary<string, MediaPath> mediaPathDict,
            string remoteThumbFolder,
            int downloadedCount,
            float singlePercent,
            Action<int> progressCallback)
        {
            Repository = repository;
            MediaPathDict = mediaPathDict;
            RemoteThumbFolder = remoteThumbFolder;
            DownloadedCount = downloadedCount;
            SinglePercent = singlePercent;
            ProgressCallback = progressCallback;
        }
    }

    /// <summary>
    /// 视频合并清单请求体
    /// </summary>
    private sealed class MergeSegmentsRequest
    {
        /// <summary>
        /// The segment list sent to the native merge, each entry with a full local path and its
        /// index and region values.
        /// </summary>
        public List<Brireria.ProgramManager.Models.JsonModel.VideoSegment> segments { get; set; } = new();
    }

    /// <summary>
    /// 视频合并结果
    /// </summary>
    private sealed record MergeExecuteResult(bool Completed, int Code);

    /// <summary>
    /// 视频合并进度响应体
    /// </summary>
    private sealed class MergeProgressResponse
    {
        /// <summary>
        /// Maps the keys of the native progress JSON. TryParseProgress reads only Progress; the
        /// other fields are filled in but not read.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("progress")]
        public int Progress { get; set; }

        [Newtonsoft.Json.JsonProperty("segment")]
        public int Segment { get; set; }

        [Newtonsoft.Json.JsonProperty("total")]
        public int Total { get; set; }

        [Newtonsoft.Json.JsonProperty("message")]
        public string Message { get; set; }
    }
}
