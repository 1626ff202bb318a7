namespace Brireria.Core.Program.Overspec;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Newtonsoft.Json;
using brireria.Core.Device;
using brireria.Core.Device.Control.Play;
using brireria.Core.Device.Control.Publish;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using Brireria.Base.Log;
using Brireria.Base.Overspec;

using Brireria.Base.Uitls;

using Brireria.Base.Utils;
using Brireria.Base.Utils.Helper;
using Brireria.Core.Program;
using Brireria.Core.Program.Convert;
using Brireria.Core.Program.Overspec.DAL;
using Brireria.Core.Program.Overspec.VideoSplit;
using Brireria.Core.Program.Model.Data;
using Config;

using Brireria.Core.TaskCenter;

using MediaInfo = Brireria.Core.Program.Overspec.DAL.MediaInfo;
using Helper = Brireria.Base.Utils.Helper;

/// <summary>
/// Holds per-instance state that GetMediaInfo fills and the transcoding steps read, so GetMediaInfo
/// (directly or through VideoTranscodingProtocolConversion) has to run first for stage B to find
/// origin media info for any widget.
/// </summary>
public class OverspecManager
{
    /// <summary>
    /// Shared by all instances: maps a picture source path to a lock object and the number of
    /// callers currently using that path, so concurrent conversions of the same file run one at a
    /// time and the entry goes away once the last user finishes.
    /// </summary>
    private static readonly ConcurrentDictionary<string, (object, int)> FileLocks = new();
    /// <summary>
    /// Parsed media info keyed by the widget's source path. It is filled only when the native parse
    /// reports code 0, so a failed parse is tried again the next time the same path appears;
    /// nothing in this class removes entries, so an instance keeps them across programs.
    /// </summary>
    private Dictionary<string, MediaInfo> mediaInfos { get; set; } = new Dictionary<string, MediaInfo>();
    /// <summary>
    /// Every per-widget copy made in GetMediaInfoForVideo, accumulated across all GetMediaInfo
    /// calls on this instance; it feeds the split decision and stage B's origin index.
    /// </summary>
    private List<MediaInfo> mediaInfosTempCopy = new();
    /// <summary>
    /// Counters that are only ever incremented, so ids keep growing across programs on one
    /// instance: if the first program had three videos (MediaId 0, 1, 2), the next program's first
    /// video gets MediaId 3.
    /// </summary>
    private int mediaId;
    private int windowId;
    private int WindowPriority;
    /// <summary>
    /// Results of the conversion methods; VideoTranscodingProtocolConversion turns non-Success
    /// values into the errorMsg text.
    /// </summary>
    public enum OverSpecCode
    {
        Success = 0, Error_RuleFailed = 1, Error_RuleFailed_OverWidget = 2, Error_TransCodeFailed = 3,
        Error_TransCodeCancel = 4
    }

    /// <summary>
    /// Codes reported by the native transcoding callback; TranscodingExp maps Error_TransCodeCancel
    /// from here onto OverSpecCode.Error_TransCodeCancel and every other nonzero code onto
    /// Error_TransCodeFailed.
    /// </summary>
    public enum OverSpecInterfaceErrorCode
    {
        Success = 0, Error_TransCodeCancel = 0x0304
    }

    /// <summary>
    /// Fills programData from one playlist and returns true when at least one VIDEO widget was met
    /// in any page, even if no media info could be parsed for it; the flag is the isVideo reference
    /// passed down through the helpers. It also queries the device for sync play and player
    /// version, so it needs a reachable device when those features are configured.
    /// </summary>
    public bool GetMediaInfo(PlayListData playListData, DeviceModel deviceModel, ref ProgramData programData)
    {
        var over_spec = false;
        programData.programUuid = playListData.Uuid;
        programData.ProgramName = playListData.Name;
        // programId is fixed at 1; programUuid is what IsOverSpec and VideoConvertForCBB later use
        // to pair a ruling with its playlist.
        programData.programId = 1;
        // 长屏判断处理
        programData.superScreen = BaseConvertProtocol.IsLongScreenProgram(playListData, deviceModel);
        var pageDatas = new List<PageItem>();
        // The field mediaInfosTempCopy is passed here, so copies are appended to the list shared
        // with stage B rather than to a fresh one.
        GetMediaInfoForSceneItems(playListData, pageDatas, ref over_spec, mediaInfosTempCopy);
        // ModelId is set only when some page holds parsed video media; a playlist without usable
        // video leaves PageItems and ModelId at ProgramData's defaults.
        if (pageDatas.Count != 0)
        {
            programData.PageItems = pageDatas;
            programData.ModelId = deviceModel.ModelId.ToString();
        }

        // These device queries run after the pages are built and do not depend on them.
        programData.synchrPlay = IsSupportSync(deviceModel);
        programData.Version = GetPlayVersion(deviceModel);
        programData.Platform = deviceModel.Platform;
        return over_spec;
    }

    /// <summary>
    /// Builds one PageItem per scene, but a scene is kept only when its top-level widgets or
    /// containers produced at least one window with media, so scenes without parsable video drop
    /// out of the program.
    /// </summary>
    private void GetMediaInfoForSceneItems(PlayListData playList, List<PageItem> PageItems, ref bool isVideo,
        List<MediaInfo> mediaInfosTempCopy)
    {
        var SCitems = playList.SceneItems.ToList();
        foreach (var SCitem in SCitems)
        {
            var pageItem = new PageItem();
            var pageInfo = new PageInfo();
            pageInfo.PageId = SCitem.Id;
            pageItem.PageInfo = pageInfo;
            pageInfo.pageName = SCitem.Page.Name;
            // 播单转换该节目信息
            var windowInfos = new List<WindowInfo>();
            // 处理原始窗口
            GetMediaInfoForWidgets(SCitem, windowInfos, ref isVideo, mediaInfosTempCopy);
            // Container windows are appended after the top-level widget windows of the same scene,
            // so window order inside a page follows that split rather than canvas order.
            GetMediaInfoForWidgetContainers(SCitem, windowInfos, ref isVideo, mediaInfosTempCopy);
            if (windowInfos.Count != 0)
            {
                pageInfo.WindowInfoList = windowInfos;
                pageItem.PageInfo = pageInfo;
                PageItems.Add(pageItem);
            }
        }
    }

    /// <summary>
    /// Each top-level VIDEO widget becomes its own window with one media entry; unlike container
    /// windows, these windows get no WindowId or WindowPriority from the counters.
    /// </summary>
    private void GetMediaInfoForWidgets(SceneData SCitem, List<WindowInfo> windowInfos, ref bool isVideo,
        List<MediaInfo> mediaInfosTempCopy)
    {
        foreach (var widget in SCitem.Page.Widgets)
        {
            // 只有视频资源超规格会影响窗口
            if (widget.Type == "VIDEO")
            {
                // Set before parsing, so a video whose media info fails still makes GetMediaInfo
                // return true.
                isVideo = true;
                var windowInfo = new WindowInfo();
                var mediaInfos = new List<MediaInfo>();
                GetMediaInfoForVideo(mediaInfos, widget, mediaInfosTempCopy);
                if (mediaInfos.Count != 0)
                {
                    windowInfo.MediaInfos = mediaInfos;
                    windowInfos.Add(windowInfo);
                }
            }
        }
    }

    /// <summary>
    /// One window per container, holding the media of all its VIDEO widgets; a container without
    /// parsable video adds no window and consumes no ids.
    /// </summary>
    private void GetMediaInfoForWidgetContainers(SceneData SCitem, List<WindowInfo> windowInfos, ref bool isVideo,
        List<MediaInfo> mediaInfosTempCopy)
    {
        var containers = SCitem.Page.WidgetContainers.ToList();
        foreach (var container in containers)
        {
            var windowInfo = new WindowInfo();
            var mediaInfos = new List<MediaInfo>();

            var widgetsTemp = container.Contents.Widgets.ToList();
            foreach (var widget in widgetsTemp)
            {
                if (widget.Type == "VIDEO")
                {
                    isVideo = true;
                    GetMediaInfoForVideo(mediaInfos, widget, mediaInfosTempCopy);
                }
            }

            if (mediaInfos.Count != 0)
            {
                windowInfo.MediaInfos = mediaInfos;
                // Post-increment: on a fresh instance the first container window gets id 0 and
                // priority 0, the next 1, continuing across every scene and program this instance
                // handles.
                windowInfo.WindowId = windowId++;
                windowInfo.WindowPriority = WindowPriority++;
                windowInfos.Add(windowInfo);
            }
        }
    }

    /// <summary>
    /// Resolves media info for one video widget and appends a per-widget copy to both lists. A path
    /// is sent to the native parser until one parse succeeds; afterwards every widget with that
    /// path reuses the cached object. The result is read right after the native call returns, so
    /// this relies on the callback having run by then.
    /// </summary>
    private void GetMediaInfoForVideo(List<MediaInfo> mediaInfosTemp, WidgetData widget,
        List<MediaInfo> mediaInfosTempCopy)
    {
        var mediaInfo = new MediaInfo();
        // A widget without a source contributes nothing and consumes no MediaId.
        if (widget.OriginalDataSource == null)
        {
            return;
        }

        if (!mediaInfos.ContainsKey(widget.OriginalDataSource))
        {
            CbbOfSpecMedia.Instance.nGetSpecMediaInfoParseExp(widget.OriginalDataSource,
                (code, res) =>
                {
                    // Only code 0 adds a cache entry; on a nonzero code mediaInfo stays the fresh
                    // instance created above and the Height check below decides whether it is
                    // used. If deserialization gives null, that fresh instance is what gets cached
                    // for the path.
                    if (code == 0)
                    {
                        var mediaInfoJson = Helper.iJsonConvert.DeserializeObject<MediaInfoJson>(
                            Marshal.PtrToStringUTF8(res)
                        );
                        if (mediaInfoJson != null)
                        {
                            mediaInfo = mediaInfoJson.mediaInfo;
                        }

                        mediaInfos.Add(widget.OriginalDataSource, mediaInfo);
                    }
                });
        }
        else
        {
            // Cache hit: TryGetValue replaces mediaInfo with the stored object.
            mediaInfos.TryGetValue(widget.OriginalDataSource, out mediaInfo);
        }

        // Media info with an empty Height is dropped, so such a widget gets no entry and is
        // missing from every later index keyed by widget UUID.
        if (mediaInfo != null && !string.IsNullOrEmpty(mediaInfo.Height))
        {
            // Copying leaves the cached object unchanged, so two widgets sharing one file get
            // separate entries with their own ids; if the copy returns null, the cached object
            // itself is edited and shared.
            var mediaInfoCopy = Helper.iJsonConvert.CopyObject(mediaInfo) ?? mediaInfo;
            // mediaExtend carries the widget UUID; both stage B indexes and AddVideoFileForWidgets
            // match on it, so the ruling's OverSpecInfos have to carry the same value back.
            mediaInfoCopy.mediaExtend = widget.Uuid.ToString();
            mediaInfoCopy.MediaId = mediaId++;
            mediaInfoCopy.MediaPath = widget.OriginalDataSource;
            mediaInfoCopy.mediaReserve = widget.Name;                                     // 冗余信息，传widget名称
            mediaInfosTemp.Add(mediaInfoCopy);
            mediaInfosTempCopy.Add(mediaInfoCopy);
        }
    }

    /// <summary>
    /// Sends the serialized program to the native ruling and returns true only when the ruled
    /// program has OverSpec set; programTempResult is replaced only in that case. A nonzero native
    /// code switches to DefaultOverSpec, and an exception inside the callback is logged and leaves
    /// programTemp as it was, normally the empty ProgramData created below, which then reads as not
    /// over-spec.
    /// </summary>
    public bool IsOverSpec(ProgramData programData, ref ProgramData programTempResult)
    {
        var has_over_spec = false;
        // 发送json数据到cbb
        var programJsonStr = Helper.iJsonConvert.SerializeObject(programData, Formatting.Indented);
        var programTemp = new ProgramData();
        CbbOfSpecMedia.Instance.nOverSpecProgramRulingExp(
            programJsonStr,
            (code, res) =>
            {
                try
                {
                    if (code == 0)
                    {
                        var rtn_json = Marshal.PtrToStringUTF8(res);
                        programTemp = Helper.iJsonConvert.DeserializeObject<ProgramData>(rtn_json);
                    }
                    else
                    {
                        NLogHelper.LogError(LogModuleType.Program, $"nOverSpecProgramRulingExp Failed code = {code}");
                        DefaultOverSpec(programData, ref programTemp);
                    }
                }
                catch (Exception ex)
                {
                    NLogHelper.LogError(LogModuleType.Program,
                        "IsOverSpec nOverSpecProgramRulingExp Exception " + ex.Message + ":" + ex.StackTrace,
                        ex);
                }
            }
        );
        // A response that deserializes to null is logged and treated as not over-spec.
        if (programTemp == null)
        {
            NLogHelper.LogError(LogModuleType.Program, "IsOverSpec programTemp == null");
            return has_over_spec;
        }

        if (programTemp.OverSpec == true)
        {
            has_over_spec = true;
            // The ruling's uuid is replaced with the request's, because VideoConvertForCBB pairs
            // over-spec programs with playlists by programUuid.
            programTemp.programUuid = programData.programUuid;
            programTempResult = programTemp;
        }

        return has_over_spec;
    }

    /// <summary>
    /// Local ruling used when the native one reports an error: each media entry is clamped to at
    /// most 1920 wide and 1080 high, and each clamped entry is copied into its window's
    /// OverSpecInfos with error code -5. Width and height are clamped separately, so aspect ratio
    /// is not kept: 2560x1440 becomes 1920x1080, while 1280x1440 becomes 1280x1080.
    /// </summary>
    private static void DefaultOverSpec(ProgramData programReq, ref ProgramData programRes)
    {
        var over_spec = false;
        // Works on a copy so programReq keeps its original sizes; if the copy returns null,
        // programReq itself is clamped in place.
        programRes = Helper.iJsonConvert.CopyObject(programReq) ?? programReq;
        foreach (var pageitem in programRes.PageItems)
        {
            var overSpecThroughput = new OverSpecThroughput();
            // A fresh OverSpecThroughput with default values goes on every page, because
            // VideoTranscodingProtocolConversion reads its window counts for each over-spec page.
            pageitem.PageInfo.overSpecThroughput = overSpecThroughput;
            foreach (var window in pageitem.PageInfo.WindowInfoList)
            {
                var overSpecInfoList = new List<MediaInfo>();
                foreach (var mediainfo in window.MediaInfos)
                {
                    var bOverSpec = false;
                    // int.Parse needs Width and Height to be plain integer strings.
                    if (int.Parse(mediainfo.Width) > 1920)
                    {
                        mediainfo.Width = "1920";
                        bOverSpec = true;
                        over_spec = true;
                    }

                    if (int.Parse(mediainfo.Height) > 1080)
                    {
                        mediainfo.Height = "1080";
                        bOverSpec = true;
                        over_spec = true;
                    }

                    if (bOverSpec)
                    {
                        var overSpec = Helper.iJsonConvert.CopyObject(mediainfo) ?? mediainfo;
                        overSpec.overSpecErrorCode = new List<int> { -5 };
                        overSpecInfoList.Add(overSpec);
                    }
                }

                // Replaces any earlier list; a window with nothing clamped gets an empty list.
                window.OverSpecInfos = overSpecInfoList;
            }
        }

        // True when any entry in any window was clamped.
        programRes.OverSpec = over_spec;
    }

    /// <summary>
    /// Runs the whole video step of a publish. Order matters: media info and rulings are gathered
    /// for all playlists first, the split decision is built from that snapshot before any
    /// transcoding, the window-count check can stop everything before a file is touched, stage B
    /// transcodes, and stage C splits only on split-capable devices after stage B succeeded.
    /// errorMsg is written only on the window-count failure, on cancellation or on another failure;
    /// on Success it keeps the caller's value.
    /// </summary>
    public OverSpecCode VideoTranscodingProtocolConversion(List<PlayListData> playListDatas,
        DeviceModel deviceModel, CancellationTokenSource cancelToken, ProgressCallback progressCallback,
        ref string errorMsg)
    {
        // Split support comes from the device config; a missing SFConfig means no split. Both the
        // stage B path and whether stage C runs depend on this flag.
        bool deviceSupportSplit = deviceModel.SFConfig?.ConfigInfo.PlayManager.VideoSplit ?? false;
        NLogHelper.LogDebug(LogModuleType.VideoSplit, 
            $"VideoSplit TestCase1: Device capability check, deviceSupportSplit={deviceSupportSplit}, " +
            $"playListCount={playListDatas.Count}");
        
        var overSpecProgramDatas = new List<ProgramData>();
        foreach (var playListData in playListDatas)
        {
            var programData = new ProgramData();
            // Playlists without any VIDEO widget skip the ruling; only programs the ruling marks
            // over-spec are kept.
            if (GetMediaInfo(playListData, deviceModel, ref programData))
            {
                var programTemp = new ProgramData();
                if (IsOverSpec(programData, ref programTemp))
                {
                    overSpecProgramDatas.Add(programTemp);
                }
                else
                {
                    NLogHelper.LogDebug(LogModuleType.Program, "OverspecManager IsOverSpec false ");
                }
            }
            else
            {
                NLogHelper.LogDebug(LogModuleType.Program, "OverspecManager GetMediaInfo false ");
            }
        }

        // 分屏预判：在转码任务注册前生成分屏决策快照，基于静态画布信息判断每个视频 widget 的分屏归属
        VideoSplitManager.VideoSplitPreparationDecision videoSplitDecision = null;
        // A failed decision build is only logged and leaves videoSplitDecision null, which stage B
        // then treats as nothing to transcode.
        if (deviceSupportSplit)
        {
            try
            {
                var videoSplitManager = new VideoSplitManager();
                videoSplitDecision = videoSplitManager.BuildVideoSplitPreparationDecision(
                    playListDatas, overSpecProgramDatas, mediaInfosTempCopy);
                videoSplitManager.LogVideoSplitPreparationDecision(videoSplitDecision);
            }
            catch (Exception ex)
            {
                NLogHelper.LogError(LogModuleType.VideoSplit, "VideoSplit BuildDecision exception: " + ex.Message, ex);
            }
        }

        foreach (var programData in overSpecProgramDatas)
        {
            foreach (var pageInfo in programData.PageItems.Select(pageWindows => pageWindows.PageInfo))
            {
                // The first page whose window count exceeds the device maximum stops the publish
                // with Error_RuleFailed_OverWidget; maxWindowCount is the format argument of the
                // suggestion text, and the two resource strings are joined with a full-width
                // comma.
                if (pageInfo.overSpecThroughput.maxWindowCount < pageInfo.overSpecThroughput.ActualWindowCount)
                {
                    var suggestToRule = string.Format(
                        Helper.ResourceDictionaryManager.GetResource("PublishCheck_Overspec_ErrorSuggestion"),
                        pageInfo.overSpecThroughput.maxWindowCount);
                    errorMsg = Helper.ResourceDictionaryManager.GetResource(
                                   "PublishCheck_Overspec_TransCode_Failed_WidgetCountOverSpec") + "，"
                               + suggestToRule;
                    return OverSpecCode.Error_RuleFailed_OverWidget;
                }
            }
        }

        NLogHelper.LogDebug(LogModuleType.VideoSplit,
            $"VideoSplit TestCase1: Starting StageB (Transcoding), deviceSupportSplit={deviceSupportSplit}, " +
            $"overSpecPrograms={overSpecProgramDatas.Count}, playLists={playListDatas.Count}");

        NLogHelper.LogDebug(LogModuleType.VideoSplit, "VideoSplit TestCase3: Starting StageB transcoding logic test");
        
        OverSpecCode ret;
        // Split devices use the grouped stage B; other devices transcode straight from the
        // ruling's OverSpecInfos.
        if (deviceSupportSplit)
        {
            NLogHelper.LogDebug(LogModuleType.VideoSplit, "VideoSplit TestCase3: Device supports split, executing VideoConvertForSplitDeviceStageB");
            ret = VideoConvertForSplitDeviceStageB(overSpecProgramDatas, playListDatas, videoSplitDecision, cancelToken,
                progressCallback);
        }
        else
        {
            NLogHelper.LogDebug(LogModuleType.VideoSplit, "VideoSplit TestCase3: Device does not support split, executing VideoConvertForCBB");
            ret = VideoConvertForCBB(overSpecProgramDatas, playListDatas, cancelToken, progressCallback);
        }
        
        NLogHelper.LogDebug(LogModuleType.VideoSplit,
            $"VideoSplit TestCase1: StageB completed, ret={ret}, deviceSupportSplit={deviceSupportSplit}");
        NLogHelper.LogDebug(LogModuleType.VideoSplit, $"VideoSplit TestCase3: StageB transcoding logic test completed, ret={ret}");

        // Stage C uses a fresh VideoSplitManager on the playlists whose widgets stage B has just
        // repointed at converted files; an exception here becomes Error_TransCodeFailed.
        if (deviceSupportSplit && ret == OverSpecCode.Success)
        {
            NLogHelper.LogDebug(LogModuleType.VideoSplit,
                $"VideoSplit TestCase1: Starting StageC (Splitting), deviceSupportSplit={deviceSupportSplit}, " +
                $"playLists={playListDatas.Count}, splitCandidates={videoSplitDecision?.SplitCandidateCount ?? 0}");
            
            NLogHelper.LogDebug(LogModuleType.VideoSplit, "VideoSplit TestCase4: Starting StageC splitting logic test");
            
            try
            {
                var videoSplitManager = new VideoSplitManager();
                ret = videoSplitManager.SplitVideosAndWriteSegments(playListDatas, cancelToken, progressCallback);
                NLogHelper.LogDebug(LogModuleType.VideoSplit,
                    $"VideoSplit TestCase1: StageC completed, ret={ret}, deviceSupportSplit={deviceSupportSplit}");
                NLogHelper.LogDebug(LogModuleType.VideoSplit, $"VideoSplit TestCase4: StageC splitting logic test completed, ret={ret}");
            }
            catch (Exception ex)
            {
                NLogHelper.LogError(LogModuleType.VideoSplit,
                    $"VideoSplit StageC exception: {ex.Message}, playLists={playListDatas.Count}", ex);
                ret = OverSpecCode.Error_TransCodeFailed;
            }
        }
        else if (!deviceSupportSplit)
        {
            NLogHelper.LogDebug(LogModuleType.VideoSplit,
                "VideoSplit TestCase1: Skipping StageC (deviceSupportSplit=false)");
        }
        else
        {
            NLogHelper.LogDebug(LogModuleType.VideoSplit,
                $"VideoSplit TestCase1: Skipping StageC (StageB failed, ret={ret})");
        }

        // Cancellation gets the publish-cancelled text; any other non-Success, stage C failures
        // included, gets the generic transcode failure text.
        if (ret == OverSpecCode.Error_TransCodeCancel)
        {
            errorMsg = Helper.ResourceDictionaryManager.GetResource(
                "TaskCenter_Failed_PublishCancel");
        }
        else if (ret != OverSpecCode.Success)
        {
            errorMsg = Helper.ResourceDictionaryManager.GetResource(
                "PublishCheck_Overspec_TransCode_Failed");
        }

        return ret;
    }

    /// <summary>
    /// Stage B for split-capable devices. Video widgets are sorted by UUID into three disjoint
    /// groups: non-resolution over-spec (including those that are also split candidates), remaining
    /// split candidates, and everything else the ruling flagged. Each builder writes transcode
    /// parameters onto its widgets, then all prepared widgets go through the shared cached
    /// transcoding path. A null decision returns Success with nothing transcoded.
    /// </summary>
    private OverSpecCode VideoConvertForSplitDeviceStageB(
        List<ProgramData> overSpecProgramDatas,
        List<PlayListData> playListDatas,
        VideoSplitManager.VideoSplitPreparationDecision videoSplitDecision,
        CancellationTokenSource cancelToken,
        ProgressCallback progressCallback)
    {
        NLogHelper.LogInfo(LogModuleType.VideoSplit,
            $"VideoSplit StageB: Starting, nonResolutionOverSpecCount={videoSplitDecision?.NonResolutionOverSpecMediaCount ?? 0}, " +
            $"splitCandidateCount={videoSplitDecision?.SplitCandidateCount ?? 0}");
        
        if (videoSplitDecision == null)
        {
            NLogHelper.LogInfo(LogModuleType.VideoSplit,
                "VideoSplit StageB: videoSplitDecision is null, skipping transcoding");
            return OverSpecCode.Success;
        }

        // Both indexes are keyed by widget UUID through mediaExtend: origin from the parsed source
        // media, target from the ruling's OverSpecInfos.
        var originByWidgetUuid = BuildOriginMediaInfoIndexByWidgetUuid(mediaInfosTempCopy);
        var targetByWidgetUuid = BuildOverSpecTargetMediaInfoIndexByWidgetUuid(overSpecProgramDatas);
        var splitCandidates = new HashSet<string>(videoSplitDecision.SplitCandidateWidgetUuids);
        var nonResolutionOverSpec = new HashSet<string>(videoSplitDecision.NonResolutionOverSpecWidgetUuids);

        NLogHelper.LogDebug(LogModuleType.VideoSplit,
            $"VideoSplit StageB: Building transcode widgets, originMediaCount={originByWidgetUuid.Count}, " +
            $"targetMediaCount={targetByWidgetUuid.Count}, splitCandidates={splitCandidates.Count}, " +
            $"nonResolutionOverSpec={nonResolutionOverSpec.Count}");

        var videoFileList = new List<WidgetData>();

        // 处理非分辨率超规格视频：直接按 MediaInfo 的转码目标参数构造转码请求
        if (nonResolutionOverSpec.Count > 0)
        {
            // The full decision list is passed as well as the split-candidate set, so this builder
            // can tell which of its widgets also need the split check.
            NLogHelper.LogDebug(LogModuleType.VideoSplit,
                $"VideoSplit TestCase3: Processing non-resolution over-spec videos, count={nonResolutionOverSpec.Count}");
            var nonResolutionOverSpecTranscodeWidgets = BuildNonResolutionOverSpecTranscodeWidgets(
                playListDatas,
                videoSplitDecision.NonResolutionOverSpecWidgetUuids,
                splitCandidates,
                originByWidgetUuid,
                targetByWidgetUuid);
            videoFileList.AddRange(nonResolutionOverSpecTranscodeWidgets);
            NLogHelper.LogDebug(LogModuleType.VideoSplit,
                $"VideoSplit TestCase3: Non-resolution over-spec widgets built, count={nonResolutionOverSpecTranscodeWidgets.Count}");
        }

        // 处理分屏候选视频：按分屏检查结果构造转码请求
        if (splitCandidates.Count > 0)
        {
            NLogHelper.LogDebug(LogModuleType.VideoSplit,
                $"VideoSplit TestCase3: Processing split candidate videos, count={splitCandidates.Count}");
            // This builder skips widgets in the non-resolution set, because the call above already
            // handled them.
            var splitCandidateTranscodeWidgets = BuildSplitCandidateTranscodeWidgets(
                playListDatas,
                splitCandidates,
                nonResolutionOverSpec,
                originByWidgetUuid,
                targetByWidgetUuid);
            videoFileList.AddRange(splitCandidateTranscodeWidgets);
            NLogHelper.LogDebug(LogModuleType.VideoSplit,
                $"VideoSplit TestCase3: Split candidate widgets built, count={splitCandidateTranscodeWidgets.Count}");
        }
        
        // 处理其他超规格视频：使用原始超规格转码逻辑
        NLogHelper.LogDebug(LogModuleType.VideoSplit, "VideoSplit TestCase3: Processing other transcode videos");
        // Runs whatever the two sets above hold, so ruled widgets that are in neither set are
        // still transcoded.
        var otherTranscodeWidgets = BuildOtherTranscodeWidgets(
            playListDatas,
            splitCandidates,
            nonResolutionOverSpec,
            originByWidgetUuid,
            targetByWidgetUuid);
        videoFileList.AddRange(otherTranscodeWidgets);
        NLogHelper.LogDebug(LogModuleType.VideoSplit, 
            $"VideoSplit TestCase3: Other transcode widgets built, count={otherTranscodeWidgets.Count}");
        
        // If the same widget UUID is enumerated more than once, only the first prepared widget
        // object is passed on for transcoding.
        var distinctVideoFileList = videoFileList
            .GroupBy(w => w.Uuid.ToString())
            .Select(g => g.First())
            .ToList();

        // Zero means each builder skipped all its widgets, for example for missing media info, an
        // empty MD5 or no resolution change.
        if (distinctVideoFileList.Count == 0)
        {
            NLogHelper.LogInfo(LogModuleType.VideoSplit,
                "VideoSplit StageB: No widgets need transcoding (all cached or skipped)");
            return OverSpecCode.Success;
        }

        // These counts feed only the log line below.
        var nonResolutionOverSpecCount = distinctVideoFileList.Count(w => 
            nonResolutionOverSpec.Contains(w.Uuid.ToString()));
        var splitCandidateCount = distinctVideoFileList.Count(w => 
            splitCandidates.Contains(w.Uuid.ToString()));
        var otherTranscodeCount = distinctVideoFileList.Count(w => 
            !nonResolutionOverSpec.Contains(w.Uuid.ToString()) && 
            !splitCandidates.Contains(w.Uuid.ToString()));

        NLogHelper.LogInfo(LogModuleType.VideoSplit,
            $"VideoSplit StageB: Starting transcoding, widgetCount={distinctVideoFileList.Count}, " +
            $"nonResolutionOverSpecCount={nonResolutionOverSpecCount}, " +
            $"splitCandidateCount={splitCandidateCount}, " +
            $"otherTranscodeCount={otherTranscodeCount}");

        // The list overload checks the output cache and takes the shared transcoding semaphore.
        var ret = VideoConvertForCBB(distinctVideoFileList, progressCallback, cancelToken);
        
        NLogHelper.LogInfo(LogModuleType.VideoSplit,
            $"VideoSplit StageB: Transcoding completed, ret={ret}, widgetCount={distinctVideoFileList.Count}");
        
        return ret;
    }
    
    /// <summary>
    /// Indexes the ruling's per-window OverSpecInfos by widget UUID; null programs, pages, windows
    /// and entries without mediaExtend are skipped, and a later entry with the same UUID replaces
    /// an earlier one.
    /// </summary>
    private static Dictionary<string, MediaInfo> BuildOverSpecTargetMediaInfoIndexByWidgetUuid(
        List<ProgramData> overSpecProgramDatas)
    {
        var result = new Dictionary<string, MediaInfo>();
        foreach (var programData in overSpecProgramDatas)
        {
            if (programData?.PageItems == null)
            {
                continue;
            }

            foreach (var pageItem in programData.PageItems)
            {
                foreach (var window in pageItem?.PageInfo?.WindowInfoList ?? new List<WindowInfo>())
                {
                    foreach (var mediaInfo in window?.OverSpecInfos ?? new List<MediaInfo>())
                    {
                        if (mediaInfo != null && !string.IsNullOrEmpty(mediaInfo.mediaExtend))
                        {
                            result[mediaInfo.mediaExtend] = mediaInfo;
                        }
                    }
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Indexes the parsed source media by widget UUID; because copies accumulate across
    /// GetMediaInfo calls, a repeated UUID resolves to its most recently added copy.
    /// </summary>
    private static Dictionary<string, MediaInfo> BuildOriginMediaInfoIndexByWidgetUuid(
        IReadOnlyCollection<MediaInfo> originMediaInfos)
    {
        var result = new Dictionary<string, MediaInfo>();
        foreach (var mediaInfo in originMediaInfos)
        {
            if (mediaInfo != null && !string.IsNullOrEmpty(mediaInfo.mediaExtend))
            {
                result[mediaInfo.mediaExtend] = mediaInfo;
            }
        }

        return result;
    }
    
    /// <summary>
    /// Prepares widgets whose over-spec reason is not resolution: the target keeps the origin
    /// resolution but takes codec, postfix, frame rate and byte rate from the ruling. A widget
    /// needs to be in the set and to have an origin entry, a target entry and a non-empty MD5,
    /// otherwise it is skipped. If it is also a split candidate, the native split check may scale
    /// it, and the returned width and height override the merged target.
    /// </summary>
    private List<WidgetData> BuildNonResolutionOverSpecTranscodeWidgets(
        List<PlayListData> playListDatas,
        IReadOnlyCollection<string> nonResolutionOverSpecWidgetUuids,
        HashSet<string> splitCandidates,
        Dictionary<string, MediaInfo> originByWidgetUuid,
        Dictionary<string, MediaInfo> targetByWidgetUuid)
    {
        var nonResolutionOverSpecSet = new HashSet<string>(nonResolutionOverSpecWidgetUuids);
        var widgets = new List<WidgetData>();

        foreach (var widget in EnumerateVideoWidgets(playListDatas))
        {
            var widgetUuid = widget.Uuid.ToString();
            if (!nonResolutionOverSpecSet.Contains(widgetUuid) ||
                !originByWidgetUuid.TryGetValue(widgetUuid, out var origin) ||
                !targetByWidgetUuid.TryGetValue(widgetUuid, out var overSpecTarget))
            {
                continue;
            }

            var md5string = Helper.FileManager.GetMD5WithFilePath(widget.OriginalDataSource, false);
            if (string.IsNullOrEmpty(md5string))
            {
                continue;
            }

            // The split check gets this MD5-based name as MediaPath instead of the source path.
            var md5FileName = md5string + "." + origin.Postfix;
            var mergedTarget = BuildMergedTranscodeTargetForNonResolutionOverSpec(origin, overSpecTarget);
            
            if (splitCandidates.Contains(widgetUuid))
            {
                NLogHelper.LogDebug(LogModuleType.VideoSplit, 
                    $"VideoSplit TestCase3: Non-resolution over-spec video is also split candidate, calling nCheckSplitVideoMediaInfo to check scaling requirement, widgetUuid={widgetUuid}");
                
                // TryGetSplitCheckTargetMediaInfo returns true only when the check changed width
                // or height; the comparison below confirms that against the merged target before
                // overwriting.
                if (TryGetSplitCheckTargetMediaInfo(md5FileName, mergedTarget, out var splitCheckTarget) && splitCheckTarget != null)
                {
                    if (!string.Equals(mergedTarget.Width, splitCheckTarget.Width, StringComparison.OrdinalIgnoreCase) ||
                        !string.Equals(mergedTarget.Height, splitCheckTarget.Height, StringComparison.OrdinalIgnoreCase))
                    {
                        NLogHelper.LogDebug(LogModuleType.VideoSplit,
                            $"VideoSplit TestCase3: Scaling requirement merged, widgetUuid={widgetUuid}, " +
                            $"originalResolution={mergedTarget.Width}x{mergedTarget.Height}, " +
                            $"scaledResolution={splitCheckTarget.Width}x{splitCheckTarget.Height}");
                        
                        mergedTarget.Width = splitCheckTarget.Width;
                        mergedTarget.Height = splitCheckTarget.Height;
                    }
                }
            }

            PrepareWidgetTranscoding(widget, md5string, mergedTarget);
            widgets.Add(widget);
        }

        return widgets;
    }

    /// <summary>
    /// Prepares split candidates outside the non-resolution set. The native split check decides
    /// whether the origin has to be scaled; if it fails or keeps the resolution, the widget is not
    /// transcoded at all. When it scales, the target is chosen by comparing the compressed width
    /// with 4096.
    /// </summary>
    private List<WidgetData> BuildSplitCandidateTranscodeWidgets(
        List<PlayListData> playListDatas,
        HashSet<string> splitCandidates,
        HashSet<string> nonResolutionOverSpec,
        Dictionary<string, MediaInfo> originByWidgetUuid,
        Dictionary<string, MediaInfo> targetByWidgetUuid)
    {
        var widgets = new List<WidgetData>();

        foreach (var widget in EnumerateVideoWidgets(playListDatas))
        {
            var widgetUuid = widget.Uuid.ToString();
            if (!splitCandidates.Contains(widgetUuid) ||
                nonResolutionOverSpec.Contains(widgetUuid))
            {
                continue;
            }

            if (widget.OriginalDataSource == null ||
                !originByWidgetUuid.TryGetValue(widgetUuid, out var origin))
            {
                continue;
            }

            var md5string = Helper.FileManager.GetMD5WithFilePath(widget.OriginalDataSource, false);
            if (string.IsNullOrEmpty(md5string))
            {
                continue;
            }

            var md5FileName = md5string + "." + origin.Postfix;
            NLogHelper.LogDebug(LogModuleType.VideoSplit, 
                $"VideoSplit TestCase3: Split candidate video, calling nCheckSplitVideoMediaInfo to check if transcoding needed, " +
                $"widgetUuid={widgetUuid}, originalResolution={origin.Width}x{origin.Height}");

            var inputTarget = BuildMergedTranscodeTargetForSplitCandidate(origin);

            if (!TryGetSplitCheckTargetMediaInfo(md5FileName, inputTarget, out var compressedTarget) || compressedTarget == null)
            {
                NLogHelper.LogDebug(LogModuleType.VideoSplit,
                    $"VideoSplit StageB: Split candidate check failed or no resolution change, widgetUuid={widgetUuid}, skipping transcoding");
                continue;
            }

            if (string.Equals(inputTarget.Width, compressedTarget.Width, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(inputTarget.Height, compressedTarget.Height, StringComparison.OrdinalIgnoreCase))
            {
                NLogHelper.LogDebug(LogModuleType.VideoSplit,
                    $"VideoSplit StageB: Split candidate no resolution change, " +
                    $"widgetUuid={widgetUuid}, width={inputTarget.Width}, height={inputTarget.Height}, skipping transcoding");
                continue;
            }

            MediaInfo finalTarget;
            // Worked cases: an origin of 7680x2160 checked to 3840x1080 (3840 <= 4096) uses a copy
            // of the ruling's target when one exists, else the compressed values; checked to
            // 5120x1440 (5120 > 4096) it uses the compressed values. A Width that does not parse
            // also takes the compressed branch, with compressedWidth logged as 0.
            const int SplitCandidateCompressedWidthThreshold = 4096;

            if (int.TryParse(compressedTarget.Width, out var compressedWidth) && compressedWidth <= SplitCandidateCompressedWidthThreshold)
            {
                if (!targetByWidgetUuid.TryGetValue(widgetUuid, out var overSpecTarget))
                {
                    NLogHelper.LogWarn(LogModuleType.VideoSplit,
                        $"VideoSplit StageB: Split candidate compressed width <= threshold but no overSpec target found, " +
                        $"widgetUuid={widgetUuid}, compressedWidth={compressedWidth}, threshold={SplitCandidateCompressedWidthThreshold}, " +
                        $"using compressed resolution anyway");
                    finalTarget = compressedTarget;
                }
                else
                {
                    finalTarget = BuildMergedTranscodeTargetForSplitCandidateWithOverSpecResolution(
                        origin, overSpecTarget);
                    
                    NLogHelper.LogInfo(LogModuleType.VideoSplit,
                        $"VideoSplit StageB: Split candidate compressed width <= threshold, using overSpec target, " +
                        $"widgetUuid={widgetUuid}, compressedResolution={compressedTarget.Width}x{compressedTarget.Height}, " +
                        $"overSpecResolution={overSpecTarget.Width}x{overSpecTarget.Height}, " +
                        $"overSpecCodec={overSpecTarget.Codec}, overSpecPostfix={overSpecTarget.Postfix}, " +
                        $"overSpecFPS={overSpecTarget.FramesPerSecond}, overSpecByteRate={overSpecTarget.ByteRate}, " +
                        $"finalResolution={finalTarget.Width}x{finalTarget.Height}");
                }
            }
            else
            {
                finalTarget = compressedTarget;
                
                NLogHelper.LogInfo(LogModuleType.VideoSplit,
                    $"VideoSplit StageB: Split candidate needs transcoding, widgetUuid={widgetUuid}, " +
                    $"original={inputTarget.Width}x{inputTarget.Height}, compressed={compressedTarget.Width}x{compressedTarget.Height}, " +
                    $"compressedWidth={compressedWidth}, threshold={SplitCandidateCompressedWidthThreshold}, " +
                    $"using compressed resolution");
            }

            PrepareWidgetTranscoding(widget, md5string, finalTarget);
            widgets.Add(widget);
        }

        return widgets;
    }

    /// <summary>
    /// Prepares the remaining video widgets the ruling flagged, using the ruling's target as it is.
    /// Both a target and an origin entry are required, so a widget without parsed source media is
    /// skipped.
    /// </summary>
    private List<WidgetData> BuildOtherTranscodeWidgets(
        List<PlayListData> playListDatas,
        HashSet<string> splitCandidates,
        HashSet<string> nonResolutionOverSpec,
        Dictionary<string, MediaInfo> originByWidgetUuid,
        Dictionary<string, MediaInfo> targetByWidgetUuid)
    {
        var widgets = new List<WidgetData>();
        var allExcludedUuids = new HashSet<string>(splitCandidates);
        allExcludedUuids.UnionWith(nonResolutionOverSpec);
        
        foreach (var widget in EnumerateVideoWidgets(playListDatas))
        {
            var widgetUuid = widget.Uuid.ToString();
            if (allExcludedUuids.Contains(widgetUuid))
            {
                continue;
            }

            if (widget.OriginalDataSource == null ||
                !targetByWidgetUuid.TryGetValue(widgetUuid, out var overSpecTarget) ||
                !originByWidgetUuid.TryGetValue(widgetUuid, out var origin))
            {
                continue;
            }

            var md5string = Helper.FileManager.GetMD5WithFilePath(widget.OriginalDataSource, false);
            if (string.IsNullOrEmpty(md5string))
            {
                continue;
            }

            PrepareWidgetTranscoding(widget, md5string, overSpecTarget);
            widgets.Add(widget);
            
            NLogHelper.LogDebug(LogModuleType.VideoSplit, 
                $"VideoSplit StageB: Other transcode widget added, widgetUuid={widgetUuid}, " +
                $"targetResolution={overSpecTarget.Width}x{overSpecTarget.Height}, targetCodec={overSpecTarget.Codec}, " +
                $"targetPostfix={overSpecTarget.Postfix}, targetFPS={overSpecTarget.FramesPerSecond}, targetByteRate={overSpecTarget.ByteRate}");
        }

        return widgets;
    }
    
    /// <summary>
    /// Returns a copy so the split check's request and later edits leave the indexed origin entry
    /// unchanged; the copy keeps the origin's resolution, codec and rates.
    /// </summary>
    private static MediaInfo BuildMergedTranscodeTargetForSplitCandidate(MediaInfo origin)
    {
        return Helper.iJsonConvert.CopyObject(origin) ?? origin;
    }

    /// <summary>
    /// Returns a copy of the ruling's target, so the widget is transcoded with the ruling's
    /// resolution and encoding rather than the split check's compressed size, and the indexed
    /// target stays unchanged.
    /// </summary>
    private static MediaInfo BuildMergedTranscodeTargetForSplitCandidateWithOverSpecResolution(
        MediaInfo origin,
        MediaInfo overSpecTarget)
    {
        return Helper.iJsonConvert.CopyObject(overSpecTarget) ?? overSpecTarget;
    }
    
    /// <summary>
    /// Lazily yields VIDEO widgets that have a source, top-level widgets before container widgets
    /// in each scene, skipping null playlists, scenes, pages and collections. Each call walks all
    /// playlists again, so the three builders each enumerate the full set.
    /// </summary>
    private static IEnumerable<WidgetData> EnumerateVideoWidgets(List<PlayListData> playListDatas)
    {
        foreach (var play in playListDatas)
        {
            if (play?.SceneItems == null)
            {
                continue;
            }

            foreach (var scene in play.SceneItems)
            {
                var page = scene?.Page;
                if (page == null)
                {
                    continue;
                }

                foreach (var widget in page.Widgets ?? new ObservableCollection<WidgetData>())
                {
                    if (widget?.Type == "VIDEO" && widget.OriginalDataSource != null)
                    {
                        yield return widget;
                    }
                }

                foreach (var container in page.WidgetContainers ?? new ObservableCollection<WidgetContainerData>())
                {
                    foreach (var widget in container?.Contents?.Widgets ?? new ObservableCollection<WidgetData>())
                    {
                        if (widget?.Type == "VIDEO" && widget.OriginalDataSource != null)
                        {
                            yield return widget;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Combines origin resolution with the ruling's encoding fields: an origin of 3840x2160 and a
    /// ruling target of 1920x1080 with another codec give 3840x2160 with the ruling's codec,
    /// postfix, fps and byte rate. Fields such as audio codec, HDR and bit depth stay as in the
    /// origin.
    /// </summary>
    private static MediaInfo BuildMergedTranscodeTargetForNonResolutionOverSpec(
        MediaInfo origin,
        MediaInfo overSpecTarget)
    {
        var mergedTarget = Helper.iJsonConvert.CopyObject(origin) ?? origin;
        mergedTarget.Codec = overSpecTarget.Codec;
        mergedTarget.Postfix = overSpecTarget.Postfix;
        mergedTarget.FramesPerSecond = overSpecTarget.FramesPerSecond;
        mergedTarget.ByteRate = overSpecTarget.ByteRate;
        return mergedTarget;
    }
    
    /// <summary>
    /// Asks the native split check for a target for one media description. It returns true only
    /// when a result came back with a different width or height; a result equal to the request
    /// returns false but is still handed out, while a nonzero code, a null parse or an exception
    /// returns false with null.
    /// </summary>
    private static bool TryGetSplitCheckTargetMediaInfo(
        string md5FileName,
        MediaInfo inputMediaInfo,
        out MediaInfo targetMediaInfo)
    {
        try
        {
            MediaInfo parsedTarget = null;
            // Copied so that setting MediaPath to the MD5 name leaves the caller's target
            // unchanged.
            var requestTarget = Helper.iJsonConvert.CopyObject(inputMediaInfo) ?? inputMediaInfo;
            requestTarget.MediaPath = md5FileName;

            var requestJson = Helper.iJsonConvert.SerializeObject(new MediaInfoJson { mediaInfo = requestTarget }, Formatting.Indented);
            CbbOfSpecMedia.Instance.nCheckSplitVideoMediaInfo(requestJson, (code, res) =>
            {
                if (code != 0)
                {
                    return;
                }

                var responseJson = Marshal.PtrToStringUTF8(res);
                var mapped = Helper.iJsonConvert.DeserializeObject<MediaInfoJson>(responseJson);
                parsedTarget = mapped?.mediaInfo;
            });

            targetMediaInfo = parsedTarget;
            if (targetMediaInfo == null)
            {
                return false;
            }

            // Width and Height are strings here, compared ordinally without regard to case.
            var widthChanged = !string.Equals(requestTarget.Width, targetMediaInfo.Width, StringComparison.OrdinalIgnoreCase);
            var heightChanged = !string.Equals(requestTarget.Height, targetMediaInfo.Height, StringComparison.OrdinalIgnoreCase);
            return widthChanged || heightChanged;
        }
        catch (Exception ex)
        {
            NLogHelper.LogError(LogModuleType.VideoSplit,
                "VideoSplit StageB nCheckSplitVideoMediaInfo exception: " + ex.Message, ex);
            targetMediaInfo = null;
            return false;
        }
    }

    /// <summary>
    /// Stores the transcode request on the widget. The output name encodes source MD5 and target
    /// parameters and serves as the cache key checked before transcoding: MD5 ab12, 1920 wide, 1080
    /// high, byte rate 8000, codec h264, fps 29.97 and postfix mp4 give
    /// ab12-1080x1920-8000-h264-2997.mp4, since dots are stripped before the postfix is added. The
    /// request keeps target width, height, rates, codecs and HDR-related fields.
    /// </summary>
    private static void PrepareWidgetTranscoding(
        WidgetData widget,
        string md5string,
        MediaInfo target)
    {
        var fileName = (md5string + "-" + target.Height + "x" + target.Width + "-"
                        + target.ByteRate + "-" + target.Codec + "-" + target.FramesPerSecond).Replace(".", "")
                       + "." + target.Postfix;
        // true selects the path the transcoder writes to; VideoTranscode renames it to the false
        // variant after success.
        var videoConvertPath = CommonFolderHelper.GetVideoConvertPath(fileName, true);

        widget.TemporiginalDataSource = fileName;
        widget.specMediaTranscodingReJson = new SpecMediaTranscodingReJson
        {
            mediaInfo = new Brireria.Core.Program.Model.Data.MediaInfo
            {
                Width = target.Width,
                Height = target.Height,
                FPS = target.FramesPerSecond,
                Postfix = target.Postfix,
                ByteRate = target.ByteRate,
                Codec = target.Codec,
                AudioCodec = target.AudioCodec,
                IsVFR = target.IsVFR,
                ChromaSubsampling = target.ChromaSubsampling,
                BitDepth = target.BitDepth,
                IsHdr = target.IsHdr
            },
            InputFilePath = widget.OriginalDataSource.Replace("\\\\", "\\"),
            OutputFilePath = videoConvertPath.Replace("\\\\", "\\")
        };
    }

    /// <summary>
    /// Path for devices without split support: each playlist is paired with its over-spec program
    /// by uuid, and each VIDEO widget whose UUID appears in that program's OverSpecInfos gets a
    /// transcode request. Playlists without a matching program add nothing, and an empty list ends
    /// in Success.
    /// </summary>
    public OverSpecCode VideoConvertForCBB(List<ProgramData> overSpecProgramDatas,
        List<PlayListData> playListDatas, CancellationTokenSource cancelToken, ProgressCallback progressCallback)
    {
        var videoFileList = new List<WidgetData>();
        foreach (var playListData in playListDatas)
        {
            // Matches on programUuid, which IsOverSpec copied from the request into the ruling.
            var overSpecProgramData = overSpecProgramDatas.FirstOrDefault(x => x.programUuid == playListData.Uuid);
            if (overSpecProgramData != null)
            {
                var mediaInfoList = new List<MediaInfo>();
                GetMediaInfosForProgramData(overSpecProgramData, ref mediaInfoList);
                var pageDatas = playListData.SceneItems.Select(SCitem => SCitem.Page);
                foreach (var pageData in pageDatas)
                {
                    AddVideoFileForWidgets(ref videoFileList, mediaInfoList, pageData.Widgets);
                    AddVideoFileForWidgetContainers(ref videoFileList, mediaInfoList, pageData.WidgetContainers);
                }
            }
        }

        return VideoConvertForCBB(videoFileList, progressCallback, cancelToken);
    }

    /// <summary>
    /// Flattens every window's OverSpecInfos for one program, appending to the given list.
    /// </summary>
    private void GetMediaInfosForProgramData(
        ProgramData programData,
        ref List<MediaInfo> mediaInfoList)
    {
        foreach (var pageItem in programData.PageItems)
        {
            foreach (var windowItem in pageItem.PageInfo.WindowInfoList)
            {
                mediaInfoList.AddRange(windowItem.OverSpecInfos);
            }
        }
    }

    private void AddVideoFileForWidgetContainers(ref List<WidgetData> videoFileList,
        List<MediaInfo> mediaInfoList, ObservableCollection<WidgetContainerData> widgetContainers)
    {
        foreach (var widgetContainer in widgetContainers)
        {
            AddVideoFileForWidgets(ref videoFileList, mediaInfoList, widgetContainer.Contents.Widgets);
        }
    }

    /// <summary>
    /// Looks up each VIDEO widget's over-spec entry by UUID, builds the same output name and
    /// request fields as PrepareWidgetTranscoding, and adds the widget to videoFileList. A null MD5
    /// becomes an empty prefix, so the name then starts with a dash.
    /// </summary>
    private void AddVideoFileForWidgets(ref List<WidgetData> videoFileList, List<MediaInfo> mediaInfoList,
        ObservableCollection<WidgetData> widgets)
    {
        foreach (var widget in widgets)
        {
            if (widget.Type == "VIDEO")
            {
                var mediaInfo = mediaInfoList.FirstOrDefault(x => x.mediaExtend == widget.Uuid.ToString());
                if (mediaInfo != null)
                {
                    var md5string = Helper.FileManager.GetMD5WithFilePath(widget.OriginalDataSource, false) ??
                                    string.Empty;
                    // 转码输出格式拼接：md5string-高x宽-码率-编码格式-fps'.'后缀
                    var fileName = md5string + "-" + mediaInfo.Height + "x" + mediaInfo.Width + "-"
                                   + mediaInfo.ByteRate + "-"
                                   + mediaInfo.Codec + "-" + mediaInfo.FramesPerSecond;
                    // 去除字符串中的点
                    fileName = fileName.Replace(".", "");
                    fileName = fileName + "." + mediaInfo.Postfix;
                    // The temporary output path, the same one PrepareWidgetTranscoding uses.
                    var videoConvertPath = CommonFolderHelper.GetVideoConvertPath(fileName, true);

                    widget.TemporiginalDataSource = fileName;
                    widget.specMediaTranscodingReJson = new SpecMediaTranscodingReJson();
                    widget.specMediaTranscodingReJson.mediaInfo = new Brireria.Core.Program.Model.Data.MediaInfo();
                    widget.specMediaTranscodingReJson.mediaInfo.Width = mediaInfo.Width;
                    widget.specMediaTranscodingReJson.mediaInfo.Height = mediaInfo.Height;
                    widget.specMediaTranscodingReJson.mediaInfo.FPS = mediaInfo.FramesPerSecond;
                    widget.specMediaTranscodingReJson.mediaInfo.Postfix = mediaInfo.Postfix;
                    widget.specMediaTranscodingReJson.mediaInfo.AudioCodec = mediaInfo.AudioCodec;      // 音频编码
                    widget.specMediaTranscodingReJson.mediaInfo.IsVFR = mediaInfo.IsVFR;                 // 是否可变帧率
                    widget.specMediaTranscodingReJson.mediaInfo.ChromaSubsampling = mediaInfo.ChromaSubsampling; // 色度抽样
                    widget.specMediaTranscodingReJson.mediaInfo.BitDepth = mediaInfo.BitDepth;           // 色深
                    widget.specMediaTranscodingReJson.mediaInfo.IsHdr = mediaInfo.IsHdr;                 // 是否 HDR
                    widget.specMediaTranscodingReJson.mediaInfo.ByteRate = mediaInfo.ByteRate;
                    widget.specMediaTranscodingReJson.mediaInfo.Codec = mediaInfo.Codec;
                    // Replacing the doubled backslash collapses each pair of backslashes into one
                    // in both paths.
                    widget.specMediaTranscodingReJson.InputFilePath = widget.OriginalDataSource.Replace("\\\\", "\\");
                    widget.specMediaTranscodingReJson.OutputFilePath = videoConvertPath.Replace("\\\\", "\\");
                    videoFileList.Add(widget);
                }
            }
        }
    }

    /// <summary>
    /// Transcodes a prepared widget list under the global transcoding semaphore. Widgets whose
    /// output already exists are switched to it without waiting; only the rest make the call wait.
    /// The semaphore is released on each exit after it was acquired, while a cancel during the wait
    /// returns before acquisition and releases nothing.
    /// </summary>
    internal OverSpecCode VideoConvertForCBB(List<WidgetData> videoFileList,
        ProgressCallback progressCallback,
        CancellationTokenSource cancelToken)
    {
        OverSpecCode retCode;
        var videoFileListTemp = new List<WidgetData>();
        foreach (var widgetData in videoFileList)
        {
            // 已经有转码成功的文件，则跳过转码走，直接进行替换
            if (FileHelper.IsExistVideoConvertFile(widgetData.TemporiginalDataSource))
            {
                // Cache hit: DataSource takes the bare file name and OriginalDataSource the final
                // path, then FileSize is refreshed from that file.
                widgetData.DataSource = widgetData.TemporiginalDataSource;
                widgetData.OriginalDataSource =
                    CommonFolderHelper.GetVideoConvertPath(widgetData.TemporiginalDataSource, false);
                SyncWidgetFileSizeFromPath(widgetData);
                NLogHelper.LogInfo(LogModuleType.Program,
                    "超规格视频转码命中缓存，fileName=" + widgetData.TemporiginalDataSource + ", cachePath=" +
                    widgetData.OriginalDataSource);
                continue;
            }

            NLogHelper.LogInfo(LogModuleType.Program,
                "超规格视频转码缓存未命中，准备转码，fileName=" + widgetData.TemporiginalDataSource + ", sourcePath=" +
                widgetData.OriginalDataSource);
            videoFileListTemp.Add(widgetData);
        }

        // Everything was cached, so progress and the semaphore are left alone.
        if (videoFileListTemp.Count == 0)
        {
            return OverSpecCode.Success;
        }

        try
        {
            // Progress is reset to 0 in Computing state before the wait, which can be long.
            progressCallback?.Invoke(CustomTaskStatus.Computing, 0);
            
            NLogHelper.LogDebug(LogModuleType.VideoSplit,
                $"VideoSplit TestCase6: Waiting for transcoding semaphore (transcode operation), " +
                $"videoCount={videoFileListTemp.Count}");
            
            // Blocks the calling thread until the semaphore is free or the token is cancelled; a
            // cancel here surfaces as OperationCanceledException and reaches the outer handler.
            PublichTaskManager.GetInstance().WaitForTranscodingAsync(cancelToken.Token).GetAwaiter().GetResult();
            
            NLogHelper.LogDebug(LogModuleType.VideoSplit,
                "VideoSplit TestCase6: Acquired transcoding semaphore (transcode operation)");
            
            try
            {
                // A cancel thrown by ThrowIfCancellationRequested inside VideoTranscode lands in
                // the first handler below; a cancel reported by the native side comes back as a
                // return code instead.
                retCode = VideoTranscode(videoFileListTemp, progressCallback, cancelToken);
            }
            catch (OperationCanceledException)
            {
                NLogHelper.LogDebug(LogModuleType.VideoSplit,
                    "VideoSplit TestCase7: Transcode operation cancelled, calling nCancelMediaTranscoding");
                NLogHelper.LogInfo(LogModuleType.Program, "超规格视频转码操作已被取消");
                PublichTaskManager.GetInstance().ReleaseTranscoding();
                NLogHelper.LogDebug(LogModuleType.VideoSplit,
                    "VideoSplit TestCase7: Transcoding semaphore released after cancel");
                return OverSpecCode.Error_TransCodeCancel;
            }
            catch (Exception ex)
            {
                NLogHelper.LogError(LogModuleType.Program, "超规格视频转码异常", ex);
                PublichTaskManager.GetInstance().ReleaseTranscoding();
                return OverSpecCode.Error_TransCodeFailed;
            }
        }
        catch (OperationCanceledException)
        {
            NLogHelper.LogDebug(LogModuleType.VideoSplit,
                "VideoSplit TestCase6: Transcode task cancelled while waiting for semaphore");
            return OverSpecCode.Error_TransCodeCancel;
        }

        NLogHelper.LogDebug(LogModuleType.VideoSplit, 
            "VideoSplit TestCase6: Releasing transcoding semaphore (transcode operation)");
        // Normal exit releases the semaphore whatever code VideoTranscode returned.
        PublichTaskManager.GetInstance().ReleaseTranscoding();
        return retCode;
    }

    /// <summary>
    /// Transcodes widgets one at a time and stops at the first failure or cancellation, leaving
    /// later widgets on their original sources. The output is checked again per widget because an
    /// earlier widget in the same list with the same source and target may already have produced
    /// it.
    /// </summary>
    private OverSpecCode VideoTranscode(List<WidgetData> videoFileList, ProgressCallback progressCallback,
        CancellationTokenSource cancelToken)
    {
        var overSpecCode = OverSpecCode.Success;

        var num = 0; // mp4 vc1视频解码转码次数
        double schedule = 0; // 转码进度
        var counts = 0; // mp4 vc1视频转码进度标识
        foreach (var widgetData in videoFileList)
        {
            // A cancel between files throws; the caller catches it, releases the semaphore and
            // reports Error_TransCodeCancel.
            cancelToken.Token.ThrowIfCancellationRequested();
            counts += 1;
            
            if (FileHelper.IsExistVideoConvertFile(widgetData.TemporiginalDataSource))
            {
                widgetData.OriginalDataSource =
                    CommonFolderHelper.GetVideoConvertPath(widgetData.TemporiginalDataSource, false);
                widgetData.DataSource = widgetData.TemporiginalDataSource;
                SyncWidgetFileSizeFromPath(widgetData);
                NLogHelper.LogInfo(LogModuleType.Program,
                    "超规格视频转码二次检查命中缓存，fileName=" + widgetData.TemporiginalDataSource + ", cachePath=" +
                    widgetData.OriginalDataSource);

                // A cached file counts as fully done: the second of five files gives num 200 and
                // schedule Math.Round(200 / 500.0, 1) * 100 = 40; rounding to one decimal makes
                // progress move in steps of 10.
                num = counts * 100;
                schedule = Math.Round((double)num / (videoFileList.Count * 100), 1) * 100;
                progressCallback?.Invoke(CustomTaskStatus.Running, schedule);

                continue;
            }

            var transcodeParamJson = Helper.iJsonConvert.SerializeObject(widgetData.specMediaTranscodingReJson, Formatting.Indented);

            // Anything left at the output path is removed before the transcoder writes there.
            FileHelper.TryDeleteFile(widgetData.specMediaTranscodingReJson.OutputFilePath);

            // num and schedule are value parameters, so progress computed inside TranscodingExp
            // does not come back to this loop.
            overSpecCode = TranscodingExp(transcodeParamJson, num, schedule, counts, videoFileList, progressCallback,
                cancelToken);
            if (overSpecCode == OverSpecCode.Success)
            {
                var tempPath = CommonFolderHelper.GetVideoConvertPath(widgetData.TemporiginalDataSource, true);
                var dstPath = CommonFolderHelper.GetVideoConvertPath(widgetData.TemporiginalDataSource, false);

                // A failed rename is only logged: the code stays Success and the widget keeps its
                // original source.
                if (FileHelper.RenameFile(tempPath, dstPath))
                {
                    widgetData.DataSource = widgetData.TemporiginalDataSource;
                    widgetData.OriginalDataSource = dstPath;
                    SyncWidgetFileSizeFromPath(widgetData);
                    NLogHelper.LogInfo(LogModuleType.Program,
                        $"超规格视频转码产物搬运成功，fileName={widgetData.TemporiginalDataSource}, tempPath={tempPath}, dstPath={dstPath}");
                }
                else
                {
                    NLogHelper.LogError(LogModuleType.Program,
                        $"超规格视频转码产物搬运失败，fileName={widgetData.TemporiginalDataSource}, tempPath={tempPath}, tempExists={File.Exists(tempPath)}, dstPath={dstPath}, dstExists={File.Exists(dstPath)}");
                }
            }
            else
            {
                NLogHelper.LogError(LogModuleType.Program, "超规格视频转码失败or取消");
                // Removes this file's partial temporary output before the loop stops.
                FileHelper.DeleteVideoConvertTempFile(widgetData.TemporiginalDataSource);
                break;
            }
        }

        return overSpecCode;
    }

    /// <summary>
    /// Starts one native transcode and blocks until the callback sets Flag to 1, which happens on a
    /// progress string of exactly "100", on an unparsable progress string or on a nonzero code.
    /// Flag is a captured local, so the lambda and the ref passed to WaitForSomeFlag refer to the
    /// same variable. If the wait ends before that, the method returns whatever overSpecCode holds
    /// at that moment.
    /// </summary>
    private OverSpecCode TranscodingExp(string mediaInfoStr, int num, double schedule, int counts,
        List<WidgetData> videoFileListTemp, ProgressCallback progressCallback, CancellationTokenSource cancelToken)
    {
        var Flag = 0;
        var overSpecCode = OverSpecCode.Success;

        CbbOfSpecMedia.Instance.nSpecMediaTranscodingExp(mediaInfoStr, (code, res) =>
        {
            if (code == 0)
            {
                var resStr = Marshal.PtrToStringUTF8(res);
                // A parsed value is per-file progress from 0 to 100, turned into progress over the
                // whole list below.
                if (int.TryParse(resStr, out var resTemp))
                {
                    // 多文件情况下执行完一个文件后进度置为0，达到100进度。大致进度为：counts * 100 + resTemp

                    num = counts == 1 ? resTemp : (counts - 1) * 100 + resTemp;
                    // Overall progress over the list: with three files, 50 on the second file
                    // gives num 150 and schedule Math.Round(150 / 300.0, 1) * 100 = 50.
                    schedule = Math.Round((double)num / (videoFileListTemp.Count * 100), 1) * 100;
                    progressCallback?.Invoke(CustomTaskStatus.Running, schedule);

                    // Completion is detected by comparing the raw string with "100".
                    if (resStr == "100")
                    {
                        Flag = 1;
                    }
                }
                else
                {
                    NLogHelper.LogError(LogModuleType.Program, "转换失败，无法将resTemp转换为整数 " + resStr);
                    overSpecCode = OverSpecCode.Error_TransCodeFailed;

                    Flag = 1;
                }
            }
            else
            {
                NLogHelper.LogError(LogModuleType.Program, $"nSpecMediaTranscodingExp Failed code = {code}");
                overSpecCode = OverSpecCode.Error_TransCodeFailed;
                if (code == (int)OverSpecInterfaceErrorCode.Error_TransCodeCancel)
                {
                    overSpecCode = OverSpecCode.Error_TransCodeCancel;
                }


                Flag = 1;
            }

            // Cancellation is checked on every callback and asks the native side to stop; the wait
            // below still ends only through Flag or its own limit.
            if (cancelToken.IsCancellationRequested)
            {
                NLogHelper.LogDebug(LogModuleType.VideoSplit,
                    "VideoSplit TestCase7: Cancellation requested in transcode callback, calling nCancelMediaTranscoding");
                CbbOfSpecMedia.Instance.nCancelMediaTranscoding(true, (c, data) => { });
                NLogHelper.LogDebug(LogModuleType.VideoSplit,
                    "VideoSplit TestCase7: nCancelMediaTranscoding called for transcode operation");
            }
        });

        Helper.WaitForFlag.WaitForSomeFlag(1, ref Flag, 1000, 3600); //等待超时时间 3600*1000=3600秒

        return overSpecCode;
    }

    /// <summary>
    ///     超规格图片转码
    /// </summary>
    /// <param name="playListDatas"></param>
    public void PicTranscodingProtocolConversion(List<PlayListData> playListDatas)
    {
        // Converts every PICTURE widget, top-level then in containers, in each scene of each
        // playlist, editing the widgets in place.
        var pageDatas = new List<PageData>();

        foreach (var playListData in playListDatas)
        {
            pageDatas = playListData.SceneItems.Select(SCitem => SCitem.Page).ToList();
            foreach (var pageData in pageDatas)
            {
                PicTranscodingProtocolConversionForWidgets(pageData.Widgets);
                PicTranscodingProtocolConversionForWidgetContainers(pageData.WidgetContainers);
            }
        }
    }

    /// <summary>
    /// Each picture is converted under a lock shared by all callers on the same source path. The
    /// user count is raised before locking; in finally the entry is removed and put back with one
    /// less user, so with two concurrent callers the count goes 2 to 1 after the first finishes and
    /// the entry disappears after the second.
    /// </summary>
    private void PicTranscodingProtocolConversionForWidgets(ObservableCollection<WidgetData> widgetDatas)
    {
        foreach (var widgetData in widgetDatas)
        {
            if (widgetData.Type != "PICTURE")
            {
                continue;
            }

            var filePath = widgetData.OriginalDataSource;

            // Creates (new lock, 1) for a new path, or keeps the existing lock and adds one user.
            var (fileLock, _) = FileLocks.AddOrUpdate(filePath,
                _ => (new object(), 1),
                (_, oldValue) => (oldValue.Item1, oldValue.Item2 + 1));

            try
            {
                lock (fileLock)
                {
                    PicTranscoding(widgetData);
                }
            }
            finally
            {
                if (FileLocks.TryRemove(filePath, out var removedInfo))
                {
                    if (removedInfo.Item2 > 1)
                    {
                        // If another caller created a new entry for the path between the removal
                        // and this call, the remaining count is added onto that entry instead.
                        FileLocks.AddOrUpdate(filePath,
                            (removedInfo.Item1, removedInfo.Item2 - 1),
                            (_, existingValue) =>
                                (existingValue.Item1, existingValue.Item2 + (removedInfo.Item2 - 1)));
                    }
                }
            }
        }
    }

    private void PicTranscodingProtocolConversionForWidgetContainers(
        ObservableCollection<WidgetContainerData> widgetContainerDatas)
    {
        foreach (var widgetContainerData in widgetContainerDatas)
        {
            PicTranscodingProtocolConversionForWidgets(widgetContainerData.Contents.Widgets);
        }
    }

    /// <summary>
    /// Resizes one picture to the size ImageHelper chooses, writing MD5 plus the original extension
    /// into the convert folder, so identical source files share one output. An existing output is
    /// reused without resizing, and the widget is switched to the output only if that file exists
    /// afterwards.
    /// </summary>
    private void PicTranscoding(WidgetData widgetData)
    {
        if (widgetData.Type == "PICTURE")
        {
            var md5string = Helper.FileManager.GetMD5WithFilePath(widgetData.OriginalDataSource, false);
            var ext = Path.GetExtension(widgetData.OriginalDataSource);
            var fileNameDst = md5string + ext;
            var targetPicSize = ImageHelper.GetTargetPicSize(widgetData.OriginalDataSource);
            // Size.Empty from GetTargetPicSize ends here with the widget untouched.
            if (Size.Empty == targetPicSize)
            {
                return;
            }

            var fileName = fileNameDst;
            // false selects the final path directly; pictures do not go through the temporary path
            // that video output uses.
            var fileDstFloderPath = string.IsNullOrEmpty(fileName)
                ? ""
                : CommonFolderHelper.GetVideoConvertPath(fileName, false);

            // 判断文件是否存在

            NLogHelper.LogInfo(LogModuleType.Program, widgetData.OriginalDataSource + " 准备开始图片转码 " + fileNameDst);
            if (string.IsNullOrEmpty(fileName) || !FileHelper.IsExistFile(fileDstFloderPath))
            {
                NLogHelper.LogInfo(LogModuleType.Program,
                    widgetData.OriginalDataSource + " 开始图片转码 " + fileDstFloderPath);
                ImageHelper.ResizeImage(widgetData.OriginalDataSource, fileDstFloderPath, targetPicSize.Width,
                    targetPicSize.Height);
            }
            else
            {
                NLogHelper.LogInfo(LogModuleType.Program,
                    widgetData.OriginalDataSource + " 图片转码缓存文件已存在 " + fileDstFloderPath);
            }

            if (FileHelper.IsExistFile(fileDstFloderPath))
            {
                widgetData.DataSource = fileName;
                widgetData.OriginalDataSource = fileDstFloderPath;
                SyncWidgetFileSizeFromPath(widgetData);
            }
        }
    }

    /// <summary>
    /// Recomputes each playlist's own size so totals reflect the FileSize values the conversions
    /// wrote into widgets.
    /// </summary>
    public static void RefreshPlayListFileSizesAfterTranscoding(IEnumerable<PlayListData> playListDatas)
    {
        foreach (var playListData in playListDatas)
        {
            playListData.UpdateOwnFileSize();
        }
    }

    /// <summary>
    /// 转码覆写本地文件物理路径后，同步大小字段（与 WidgetData.UpdateFileSize 语义一致）。
    /// </summary>
    private static void SyncWidgetFileSizeFromPath(WidgetData widgetData)
    {
        // FileSize is left unchanged when the path is blank or the file does not exist.
        if (string.IsNullOrWhiteSpace(widgetData.OriginalDataSource) ||
            !FileHelper.IsExistFile(widgetData.OriginalDataSource))
        {
            return;
        }

        widgetData.FileSize = Helper.FileManager.GetFileSizeByFilePath(widgetData.OriginalDataSource);
    }

    /// <summary>
    ///     根据缓存获取文件md5
    /// </summary>
    /// <param name="filePath"></param>
    /// <returns></returns>
    private string GetFileMd5ByCache(string filePath)
    {
        // Same MD5 call and flag as the lookups elsewhere in this class.
        return Helper.FileManager.GetMD5WithFilePath(filePath, false);
    }


    /// <summary>
    /// Sync play is reported only when the config allows it and the device confirms it is enabled;
    /// the device is queried only in the first case.
    /// </summary>
    private bool IsSupportSync(DeviceModel deviceModel)
    {
        var isSupport = false;
        if (deviceModel.SFConfig != null)
        {
            isSupport = deviceModel.SFConfig.ConfigInfo.SyncPlay;
        }

        if (isSupport)
        {
            isSupport = GetSyncPlay(deviceModel);
        }

        return isSupport;
    }

    /// <summary>
    /// Queries the device through a new DeviceControlRepositories; a null result, an unsuccessful
    /// result or missing data all count as disabled.
    /// </summary>
    private bool GetSyncPlay(DeviceModel deviceModel)
    {
        var resultData = new DeviceControlRepositories(deviceModel).PlayRepository?.GetSyncPlay();
        if (resultData == null)
        {
            NLogHelper.LogError("GetSyncPlay return == null");
            return false;
        }

        if (!resultData.IsSuccess)
        {
            NLogHelper.LogError("GetSyncPlay obj.IsSuccess == false");
            return false;
        }

        var syncplay = resultData.Data;
        if (syncplay != null)
        {
            NLogHelper.LogInfo($"GetSyncPlay success syncplay.enable={syncplay.enable}");
            return syncplay.enable;
        }

        NLogHelper.LogError("GetSyncPlay failed");
        return false;
    }

    /// <summary>
    /// Asks the device for its player version only when the config says it supports one; each
    /// failure path returns V1.0.
    /// </summary>
    private string GetPlayVersion(DeviceModel deviceModel)
    {
        const string defaultVersion = "V1.0";
        if (!IsSupportPlayVersion(deviceModel))
        {
            NLogHelper.LogError("UnSupport PlayVersion");
            return defaultVersion;
        }

        var resultData = new DeviceControlRepositories(deviceModel).PlayRepository?.GetPlayVersion();
        if (resultData == null)
        {
            NLogHelper.LogError("GetPlayVersion return == null");
            return defaultVersion;
        }

        if (!resultData.IsSuccess)
        {
            NLogHelper.LogError("GetPlayVersion obj.IsSuccess == false");
            return defaultVersion;
        }

        var playVersion = resultData.Data;
        if (playVersion != null)
        {
            NLogHelper.LogInfo("GetPlayVersion success syncplay.enable=" + playVersion.Value);
            return playVersion.Value;
        }

        NLogHelper.LogError("GetPlayVersion failed");
        return defaultVersion;
    }

    /// <summary>
    /// True only when the device model and its SFConfig exist and the PlayManager config reports
    /// PlayerVersion support.
    /// </summary>
    private bool IsSupportPlayVersion(DeviceModel deviceModel)
    {
        var isSupport = false;
        if (deviceModel != null && deviceModel.SFConfig != null)
        {
            isSupport = deviceModel.SFConfig.ConfigInfo.PlayManager.PlayerVersion;
        }

        return isSupport;
    }
}
