/*
 * Picks video widgets wider than VideoSplitWidthThreshold and splits them into segment files
 * through CbbOfSpecMedia. BuildVideoSplitPreparationDecision intersects two sets: widgets whose
 * over-spec media differs from the original in codec, postfix, frame rate or byte rate, and
 * widgets whose layout and original video are both too wide. SplitVideosAndWriteSegments collects
 * candidates again, this time from widths parsed out of each OriginalDataSource, and holds the
 * shared transcoding semaphore for the whole run. For each widget it parses, checks, calculates
 * segments, splits into a temporary folder, moves the files to final paths and stores the segments
 * on the widget. Each CbbOfSpecMedia callback sets an int flag (1 success, 2 failure) that the
 * caller waits on.
 */
using Config;
using Newtonsoft.Json;
using Brireria.Base.Log;
using Brireria.Base.Overspec;
using Brireria.Base.Uitls;
using Brireria.Base.Utils.Helper;
using brireria.Core.Device.Control.Publish;
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Overspec.DAL;
using Brireria.Core.TaskCenter;
using Brireria.ProgramManager.Models.JsonModel;
using MediaInfo = Brireria.Core.Program.Overspec.DAL.MediaInfo;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace Brireria.Core.Program.Overspec.VideoSplit
{
    /// <summary>
    /// Has no fields, so its results depend only on the arguments and on the external services it
    /// calls (CbbOfSpecMedia, PublichTaskManager, the file system).
    /// </summary>
    public sealed class VideoSplitManager
    {
        /// <summary>
        /// Widths strictly greater than this count as too wide, so a width of exactly 4096 is never
        /// split. Window, container, original and transcoded widths are all compared against it
        /// with &lt;=.
        /// </summary>
        public const int VideoSplitWidthThreshold = 4096;

        /// <summary>
        /// Only reads its inputs and writes no files. Example: a non-resolution set {A, B} and a
        /// split-candidate set {B, C} give the set {B}; the decision then carries the program
        /// count, 1, 2, {B} and {B, C}. Both sets are built from the same index, so a widget with
        /// no entry in originMediaInfos ends up in neither set.
        /// </summary>
        public VideoSplitPreparationDecision BuildVideoSplitPreparationDecision(
            List<PlayListData> playListDatas,
            List<ProgramData> overSpecProgramDatas,
            IReadOnlyCollection<MediaInfo> originMediaInfos)
        {
            var originByWidgetUuid = BuildOriginMediaInfoIndexByWidgetUuid(originMediaInfos);
            var nonResolutionOverSpecWidgetUuids = GetNonResolutionOverSpecWidgetUuids(overSpecProgramDatas, originByWidgetUuid);
            var splitCandidateWidgetUuids = GetSplitCandidateWidgetUuids(playListDatas, originByWidgetUuid);
            // Keeps only widgets that are both over spec for non-resolution reasons and wide
            // enough to split; a widget in just one of the two sets is left out.
            var widgetUuidsForMkv = new HashSet<string>(nonResolutionOverSpecWidgetUuids.Intersect(splitCandidateWidgetUuids));

            // The second and fourth arguments are the intersection, not the whole non-resolution
            // set, so the record's NonResolution fields describe widgets present in both sets.
            return new VideoSplitPreparationDecision(
                overSpecProgramDatas.Count,
                widgetUuidsForMkv.Count,
                splitCandidateWidgetUuids.Count,
                widgetUuidsForMkv,
                splitCandidateWidgetUuids);
        }

        /// <summary>
        /// Writes the three counts at info level and the two UUID sets at debug level. Null or
        /// empty sets are handled by the helper.
        /// </summary>
        public void LogVideoSplitPreparationDecision(VideoSplitPreparationDecision decision)
        {
            NLogHelper.LogInfo(LogModuleType.DISPATCH,
                $"VideoSplit Decision: overSpecPrograms={decision.OverSpecProgramCount}, " +
                $"nonResolutionOverSpecMedia={decision.NonResolutionOverSpecMediaCount}, " +
                $"splitCandidates={decision.SplitCandidateCount}");

            LogVideoSplitDecisionSetDetail("nonResolutionOverSpecWidgetUuids", decision.NonResolutionOverSpecWidgetUuids);
            LogVideoSplitDecisionSetDetail("splitCandidateWidgetUuids", decision.SplitCandidateWidgetUuids);
        }

        /// <summary>
        /// Caps the logged items at 50 so one line stays bounded. Example: 73 values log the first
        /// 50 joined by commas, followed by " ...(+23)". A null or empty collection logs "empty"
        /// instead.
        /// </summary>
        private static void LogVideoSplitDecisionSetDetail(string name, IReadOnlyCollection<string> values)
        {
            if (values == null || values.Count == 0)
            {
                NLogHelper.LogDebug(LogModuleType.DISPATCH, $"VideoSplit {name}: empty");
                return;
            }

            var sample = values.Take(50);
            var joined = string.Join(",", sample);
            var suffix = values.Count > 50 ? $" ...(+{values.Count - 50})" : string.Empty;

            NLogHelper.LogDebug(LogModuleType.DISPATCH, $"VideoSplit {name}: count={values.Count}, items={joined}{suffix}");
        }

        /// <summary>
        /// Indexes media info by mediaExtend. That key is later matched against over-spec
        /// mediaExtend values and against widget.Uuid.ToString(), so width lookups only hit when it
        /// holds the UUID in Guid's default lowercase hyphenated form. The default dictionary
        /// comparer is ordinal and case-sensitive. Null entries and empty keys are skipped, and a
        /// repeated key keeps the last entry seen.
        /// </summary>
        private static Dictionary<string, MediaInfo> BuildOriginMediaInfoIndexByWidgetUuid(IReadOnlyCollection<MediaInfo> originMediaInfos)
        {
            var dict = new Dictionary<string, MediaInfo>();
            foreach (var mediaInfo in originMediaInfos)
            {
                if (mediaInfo == null || string.IsNullOrEmpty(mediaInfo.mediaExtend))
                {
                    continue;
                }

                dict[mediaInfo.mediaExtend] = mediaInfo;
            }

            return dict;
        }

        /// <summary>
        /// Walks program → page item → window → over-spec media and collects the mediaExtend of
        /// each item whose original differs in a non-resolution property. A null program or null
        /// PageItems is skipped rather than failing. The HashSet removes duplicates when the same
        /// widget appears in several windows or programs.
        /// </summary>
        private static HashSet<string> GetNonResolutionOverSpecWidgetUuids(
            List<ProgramData> overSpecProgramDatas,
            Dictionary<string, MediaInfo> originByWidgetUuid)
        {
            NLogHelper.LogDebug(LogModuleType.DISPATCH,
                "VideoSplit TestCase2: Starting non-resolution over-spec identification");

            var overSpecWidgetUuids = new HashSet<string>();
            foreach (var programData in overSpecProgramDatas)
            {
                if (programData?.PageItems == null)
                {
                    continue;
                }

                foreach (var pageItem in programData.PageItems)
                {
                    ProcessPageItemForNonResolutionOverSpec(pageItem, originByWidgetUuid, overSpecWidgetUuids);
                }
            }

            NLogHelper.LogDebug(LogModuleType.DISPATCH,
                $"VideoSplit TestCase2: Non-resolution over-spec identification completed, " +
                $"nonResolutionOverSpecCount={overSpecWidgetUuids.Count}");

            // Only the first 10 entries of the set are sampled for the log; the full set is
            // returned unchanged.
            if (overSpecWidgetUuids.Count > 0)
            {
                var sampleUuids = overSpecWidgetUuids.Take(10);
                NLogHelper.LogDebug(LogModuleType.DISPATCH,
                    $"VideoSplit TestCase2: Non-resolution over-spec widgetUuids (first 10): {string.Join(", ", sampleUuids)}");
            }

            return overSpecWidgetUuids;
        }

        private static void ProcessPageItemForNonResolutionOverSpec(
            PageItem pageItem,
            Dictionary<string, MediaInfo> originByWidgetUuid,
            HashSet<string> result)
        {
            // The null-conditional chain makes a null page item or a missing PageInfo end the
            // method the same way a missing window list does.
            List<WindowInfo>? windows = pageItem?.PageInfo?.WindowInfoList;
            if (windows == null)
            {
                return;
            }

            foreach (var window in windows)
            {
                ProcessWindowForNonResolutionOverSpec(window, originByWidgetUuid, result);
            }
        }

        private static void ProcessWindowForNonResolutionOverSpec(
            WindowInfo? window,
            Dictionary<string, MediaInfo> originByWidgetUuid,
            HashSet<string> result)
        {
            List<MediaInfo>? overSpecInfos = window?.OverSpecInfos;
            if (overSpecInfos == null)
            {
                return;
            }

            foreach (var overSpecMedia in overSpecInfos)
            {
                // An item without a key cannot be matched to its original, and an item with no
                // original is skipped as well. Only widgets present in originMediaInfos can
                // therefore be added.
                if (overSpecMedia == null || string.IsNullOrEmpty(overSpecMedia.mediaExtend))
                {
                    continue;
                }

                if (!originByWidgetUuid.TryGetValue(overSpecMedia.mediaExtend, out var origin))
                {
                    continue;
                }

                if (IsNonResolutionOverSpec(origin, overSpecMedia))
                {
                    result.Add(overSpecMedia.mediaExtend);
                }
            }
        }

        /// <summary>
        /// Compares codec, postfix, frame rate and byte rate without regard to case. Width and
        /// height are not compared, so a change in resolution alone returns false. Example: codec
        /// "H264" vs "h264" matches, while postfix "mp4" vs "mkv" returns true. A null value equals
        /// only another null; null vs an empty string counts as a mismatch.
        /// </summary>
        private static bool IsNonResolutionOverSpec(MediaInfo origin, MediaInfo overSpecMedia)
        {
            var isCodecMismatch = !string.Equals(origin.Codec, overSpecMedia.Codec, StringComparison.OrdinalIgnoreCase);
            var isPostfixMismatch = !string.Equals(origin.Postfix, overSpecMedia.Postfix, StringComparison.OrdinalIgnoreCase);
            var isFrameRateMismatch = !string.Equals(origin.FramesPerSecond, overSpecMedia.FramesPerSecond, StringComparison.OrdinalIgnoreCase);
            var isByteRateMismatch = !string.Equals(origin.ByteRate, overSpecMedia.ByteRate, StringComparison.OrdinalIgnoreCase);

            return isCodecMismatch || isPostfixMismatch || isFrameRateMismatch || isByteRateMismatch;
        }

        /// <summary>
        /// Collects UUIDs of VIDEO widgets whose original video width exceeds the threshold. It
        /// takes page-level widgets and widgets inside containers from every scene of every
        /// playlist. Null playlists, scene lists, scenes and pages are skipped.
        /// </summary>
        private static HashSet<string> GetSplitCandidateWidgetUuids(
            List<PlayListData> playListDatas,
            Dictionary<string, MediaInfo> originByWidgetUuid)
        {
            NLogHelper.LogDebug(LogModuleType.DISPATCH,
                $"VideoSplit TestCase2: Starting split candidate identification");

            var splitCandidates = new HashSet<string>();
            foreach (var playListData in playListDatas)
            {
                if (playListData?.SceneItems == null)
                {
                    continue;
                }

                foreach (var sceneData in playListData.SceneItems)
                {
                    var page = sceneData?.Page;
                    if (page == null)
                    {
                        continue;
                    }

                    // Both the page widgets and the container contents of the same page are
                    // examined. A widget found both ways appears once because the result is a set.
                    CheckPageWidgetsForSplitCandidates(page.Widgets, originByWidgetUuid, splitCandidates);
                    CheckContainerWidgetsForSplitCandidates(page.WidgetContainers, originByWidgetUuid, splitCandidates);
                }
            }

            NLogHelper.LogDebug(LogModuleType.DISPATCH,
                $"VideoSplit TestCase2: Split candidate identification completed, " +
                $"splitCandidateCount={splitCandidates.Count}, threshold={VideoSplitWidthThreshold}");

            if (splitCandidates.Count > 0)
            {
                var sampleUuids = splitCandidates.Take(10);
                NLogHelper.LogDebug(LogModuleType.DISPATCH,
                    $"VideoSplit TestCase2: Split candidate widgetUuids (first 10): {string.Join(", ", sampleUuids)}");
            }

            return splitCandidates;
        }

        /// <summary>
        /// Page-level widgets need two widths above the threshold: their own layout width and the
        /// original video width looked up by UUID. Example: layout 5000 with video 3840 is
        /// rejected, while layout 5000 with video 7680 is added.
        /// </summary>
        private static void CheckPageWidgetsForSplitCandidates(
            IEnumerable<WidgetData>? widgets,
            Dictionary<string, MediaInfo> originByWidgetUuid,
            HashSet<string> result)
        {
            if (widgets == null)
            {
                return;
            }

            foreach (var widget in widgets)
            {
                // Type must equal "VIDEO" exactly, compared ordinally and case-sensitively.
                // widget?.Type is null for a null widget, so null entries are skipped here too.
                if (widget?.Type != "VIDEO")
                {
                    continue;
                }

                // The layout check runs first; when it fails, the original-width lookup is not
                // done.
                if (!TryGetWidgetWidth(widget, out var windowWidth) || windowWidth <= VideoSplitWidthThreshold)
                {
                    continue;
                }

                if (!TryGetVideoWidth(widget, originByWidgetUuid, out var videoWidth) || videoWidth <= VideoSplitWidthThreshold)
                {
                    continue;
                }

                // The stored key is Uuid.ToString(), the same form used for the dictionary
                // lookups, so it can be intersected directly with the mediaExtend-based set.
                result.Add(widget.Uuid.ToString());
            }
        }

        private static void CheckContainerWidgetsForSplitCandidates(
            IEnumerable<WidgetContainerData>? containers,
            Dictionary<string, MediaInfo> originByWidgetUuid,
            HashSet<string> result)
        {
            if (containers == null)
            {
                return;
            }

            foreach (var container in containers)
            {
                AddContainerSplitCandidates(container, originByWidgetUuid, result);
            }
        }

        /// <summary>
        /// For containers, the container's layout width is what must exceed the threshold; the
        /// contained widgets' own layout widths are not checked. A container without layout, with a
        /// NaN or non-positive width, or without contents is ignored.
        /// </summary>
        private static void AddContainerSplitCandidates(
            WidgetContainerData? container,
            Dictionary<string, MediaInfo> originByWidgetUuid,
            HashSet<string> result)
        {
            if (!TryGetContainerWidth(container, out var containerWidth))
            {
                return;
            }

            if (containerWidth <= VideoSplitWidthThreshold)
            {
                return;
            }

            var containerWidgets = container?.Contents?.Widgets;
            if (containerWidgets == null)
            {
                return;
            }

            foreach (var widget in containerWidgets)
            {
                TryAddWidgetAsSplitCandidate(widget, originByWidgetUuid, result);
            }
        }

        /// <summary>
        /// Applies only the type check and the original-width check, because the caller has already
        /// tested the container width.
        /// </summary>
        private static void TryAddWidgetAsSplitCandidate(
            WidgetData? widget,
            Dictionary<string, MediaInfo> originByWidgetUuid,
            HashSet<string> result)
        {
            if (widget == null)
            {
                return;
            }

            if (widget.Type != "VIDEO")
            {
                return;
            }

            if (!TryGetVideoWidth(widget, originByWidgetUuid, out var videoWidth))
            {
                return;
            }

            if (videoWidth <= VideoSplitWidthThreshold)
            {
                return;
            }

            result.Add(widget.Uuid.ToString());
        }

        /// <summary>
        /// Reads Layout.widthNum, rejects NaN and values &lt;= 0, and rounds to int using
        /// Math.Round's default round-half-to-even rule. Example: 4096.4 and 4096.5 both round to
        /// 4096 and are not above the threshold, while 4096.6 becomes 4097.
        /// </summary>
        private static bool TryGetContainerWidth(WidgetContainerData? container, out int width)
        {
            width = 0;
            var layoutData = container?.Layout;
            if (layoutData == null)
            {
                return false;
            }

            var widthNumber = layoutData.widthNum;
            if (double.IsNaN(widthNumber) || widthNumber <= 0)
            {
                return false;
            }

            width = (int)Math.Round(widthNumber);
            return true;
        }

        /// <summary>
        /// Same rules as TryGetContainerWidth, applied to the widget's own layout. width stays 0
        /// whenever false is returned.
        /// </summary>
        private static bool TryGetWidgetWidth(WidgetData? widget, out int width)
        {
            width = 0;
            var layoutData = widget?.Layout;
            if (layoutData == null)
            {
                return false;
            }

            var widthNumber = layoutData.widthNum;
            if (double.IsNaN(widthNumber) || widthNumber <= 0)
            {
                return false;
            }

            width = (int)Math.Round(widthNumber);
            return true;
        }

        /// <summary>
        /// Looks up the widget's original media info by Uuid.ToString() and parses its Width string
        /// as an integer. Returns false when there is no entry or Width is not a plain integer.
        /// Example: "3840" parses, while "3840px" or null do not.
        /// </summary>
        private static bool TryGetVideoWidth(
            WidgetData widget,
            Dictionary<string, MediaInfo> originByWidgetUuid,
            out int width)
        {
            width = 0;

            var widgetUuidKey = widget.Uuid.ToString();
            if (!originByWidgetUuid.TryGetValue(widgetUuidKey, out var origin))
            {
                return false;
            }

            return int.TryParse(origin.Width, out width);
        }

        /// <summary>
        /// Asks CbbOfSpecMedia to parse the file at OriginalDataSource and reads the Width it
        /// reports, unlike TryGetVideoWidth, which uses the original info passed in. Each call
        /// waits for a CBB callback. A failed or null parse is logged here and again by the
        /// callers.
        /// </summary>
        private static bool TryGetTranscodedVideoWidth(WidgetData widget, out int width)
        {
            width = 0;

            if (widget.OriginalDataSource == null)
            {
                return false;
            }

            if (!TryGetMediaInfoByFilePath(widget.OriginalDataSource, out var mediaInfo) || mediaInfo == null)
            {
                NLogHelper.LogError(LogModuleType.DISPATCH,
                    $"VideoSplit: Failed to get transcoded video width, widgetUuid={widget.Uuid}, " +
                    $"originalDataSource={widget.OriginalDataSource}, error=MediaInfo is null");
                return false;
            }

            return int.TryParse(mediaInfo.Width, out width);
        }

        /// <summary>
        /// Entry point of the split run. Returns Success when nothing needs splitting, and
        /// Error_TransCodeCancel on cancellation before or between videos. Otherwise it returns the
        /// first non-Success code from a single video, which stops the remaining ones. Widgets
        /// split before a failure keep their new Segments.
        /// </summary>
        public OverspecManager.OverSpecCode SplitVideosAndWriteSegments(
            List<PlayListData> playListDatas,
            CancellationTokenSource cancelToken,
            ProgressCallback progressCallback)
        {
            // Candidates come from layout widths and from widths parsed from each file, not from
            // the decision built by BuildVideoSplitPreparationDecision, so this list can differ
            // from that decision's set.
            var splitCandidates = CollectSplitCandidatesByLayout(playListDatas);
            if (splitCandidates.Count == 0)
            {
                NLogHelper.LogInfo(LogModuleType.DISPATCH, "VideoSplit: No split candidates found, skip splitting");
                return OverspecManager.OverSpecCode.Success;
            }

            NLogHelper.LogInfo(LogModuleType.DISPATCH, $"VideoSplit: Start splitting, total candidates={splitCandidates.Count}");

            try
            {
                NLogHelper.LogDebug(LogModuleType.DISPATCH,
                    $"VideoSplit TestCase6: Waiting for transcoding semaphore (split operation)");
                // Blocks the calling thread on the asynchronous wait until the shared transcoding
                // slot is free, so splitting takes the same slot as other work that waits on it.
                // Cancelling the token during the wait throws OperationCanceledException, which is
                // caught below.
                PublichTaskManager.GetInstance().WaitForTranscodingAsync(cancelToken.Token).GetAwaiter().GetResult();
                NLogHelper.LogDebug(LogModuleType.DISPATCH,
                    $"VideoSplit TestCase6: Acquired transcoding semaphore (split operation)");
            }
            catch (OperationCanceledException)
            {
                // Nothing is released on this path because the semaphore was never acquired; the
                // try/finally that releases it begins only after a successful wait.
                NLogHelper.LogDebug(LogModuleType.DISPATCH,
                    $"VideoSplit TestCase6: Cancelled while waiting for semaphore (split operation)");
                return OverspecManager.OverSpecCode.Error_TransCodeCancel;
            }

            // The finally block releases the slot on every exit after acquisition: success,
            // failure of any video, cancellation, or an exception.
            try
            {
                var totalVideos = splitCandidates.Count;
                for (int videoIndex = 0; videoIndex < totalVideos; videoIndex++)
                {
                    // Cancellation is polled before each video. A request made during a video is
                    // handled inside that video's split; this check catches it before the next
                    // video starts.
                    if (cancelToken.IsCancellationRequested)
                    {
                        NLogHelper.LogDebug(LogModuleType.DISPATCH,
                            $"VideoSplit TestCase7: Cancellation requested, cancelling split operation, " +
                            $"video {videoIndex + 1}/{totalVideos}, widgetUuid={splitCandidates[videoIndex].Widget.Uuid}");
                        // Asks CBB to stop any running transcoding. The callback is empty and the
                        // method returns without waiting for its result.
                        CbbOfSpecMedia.Instance.nCancelMediaTranscoding(true, (code, data) => { });
                        NLogHelper.LogDebug(LogModuleType.DISPATCH,
                            $"VideoSplit TestCase7: nCancelMediaTranscoding called for split operation");
                        return OverspecManager.OverSpecCode.Error_TransCodeCancel;
                    }

                    var candidate = splitCandidates[videoIndex];
                    NLogHelper.LogInfo(LogModuleType.DISPATCH,
                        $"VideoSplit: Processing video {videoIndex + 1}/{totalVideos}, widgetUuid={candidate.Widget.Uuid}, windowWidth={candidate.WindowWidth}");
                    var ret = SplitSingleVideoAndWriteSegments(
                        candidate.Widget,
                        candidate.WindowWidth,
                        cancelToken,
                        progressCallback,
                        videoIndex,
                        totalVideos);
                    // The first failing video ends the run: videos after it are not attempted, and
                    // videos before it keep the segments already written.
                    if (ret != OverspecManager.OverSpecCode.Success)
                    {
                        NLogHelper.LogError(LogModuleType.DISPATCH,
                            $"VideoSplit: Failed to split video {videoIndex + 1}/{totalVideos}, widgetUuid={candidate.Widget.Uuid}, ret={ret}");
                        return ret;
                    }
                    NLogHelper.LogInfo(LogModuleType.DISPATCH,
                        $"VideoSplit: Successfully split video {videoIndex + 1}/{totalVideos}, widgetUuid={candidate.Widget.Uuid}");
                }
                NLogHelper.LogInfo(LogModuleType.DISPATCH,
                    $"VideoSplit: All videos split successfully, total={totalVideos}");
                return OverspecManager.OverSpecCode.Success;
            }
            finally
            {
                NLogHelper.LogDebug(LogModuleType.DISPATCH,
                    $"VideoSplit TestCase6: Releasing transcoding semaphore (split operation)");
                PublichTaskManager.GetInstance().ReleaseTranscoding();
            }
        }

        /// <summary>
        /// Unlike GetSplitCandidateWidgetUuids, this keeps the WidgetData object and the width used
        /// as its window width. It also checks the width CBB parses from OriginalDataSource instead
        /// of an original media info. Candidates are ordered by playlist, then scene, with page
        /// widgets before container widgets; videos are split and progress is reported in that
        /// order.
        /// </summary>
        private List<SplitCandidate> CollectSplitCandidatesByLayout(List<PlayListData> playListDatas)
        {
            NLogHelper.LogDebug(LogModuleType.DISPATCH,
                $"VideoSplit TestCase4: Starting CollectSplitCandidatesByLayout, playListCount={playListDatas.Count}");
            var candidates = new List<SplitCandidate>();

            foreach (var playListData in playListDatas)
            {
                if (playListData?.SceneItems == null)
                {
                    continue;
                }

                foreach (var sceneData in playListData.SceneItems)
                {
                    var page = sceneData?.Page;
                    if (page == null)
                    {
                        continue;
                    }

                    AddPageSplitCandidates(page, candidates);
                }
            }

            NLogHelper.LogDebug(LogModuleType.DISPATCH,
                $"VideoSplit TestCase4: CollectSplitCandidatesByLayout completed, " +
                $"splitCandidateCount={candidates.Count}, threshold={VideoSplitWidthThreshold}");

            if (candidates.Count > 0)
            {
                // Logs at most the first 5 candidates.
                for (int i = 0; i < Math.Min(5, candidates.Count); i++)
                {
                    var candidate = candidates[i];
                    NLogHelper.LogDebug(LogModuleType.DISPATCH,
                        $"VideoSplit TestCase4: Split candidate[{i}], widgetUuid={candidate.Widget.Uuid}, " +
                        $"windowWidth={candidate.WindowWidth}");
                }
            }

            return candidates;
        }

        /// <summary>
        /// Page-level widgets are added before those in containers. Because a List is used, a
        /// widget reachable both ways would be added twice.
        /// </summary>
        private void AddPageSplitCandidates(PageData page, List<SplitCandidate> list)
        {
            AddPageWidgetsSplitCandidates(page.Widgets, list);
            AddContainersSplitCandidates(page.WidgetContainers, list);
        }

        private void AddPageWidgetsSplitCandidates(IEnumerable<WidgetData>? widgets, List<SplitCandidate> list)
        {
            if (widgets == null)
            {
                return;
            }

            foreach (var widget in widgets)
            {
                if (TryBuildSplitCandidateFromWidget(widget, out var candidate))
                {
                    list.Add(candidate);
                }
            }
        }

        private void AddContainersSplitCandidates(IEnumerable<WidgetContainerData>? containers, List<SplitCandidate> list)
        {
            if (containers == null)
            {
                return;
            }

            foreach (var container in containers)
            {
                AddContainerSplitCandidatesForLayout(container, list);
            }
        }

        /// <summary>
        /// The container's rounded width becomes the WindowWidth of every accepted widget inside
        /// it. Checks run cheapest first: container width, then type and source, and only then the
        /// CBB parse of each file.
        /// </summary>
        private void AddContainerSplitCandidatesForLayout(WidgetContainerData? container, List<SplitCandidate> list)
        {
            if (!TryGetContainerWidth(container, out var containerWidth))
            {
                return;
            }

            if (containerWidth <= VideoSplitWidthThreshold)
            {
                return;
            }

            var containerWidgets = container?.Contents?.Widgets;
            if (containerWidgets == null)
            {
                return;
            }

            foreach (var widget in containerWidgets)
            {
                // Widgets without OriginalDataSource are skipped because the transcoded width is
                // read from that file.
                if (widget == null || widget.Type != "VIDEO" || widget.OriginalDataSource == null)
                {
                    continue;
                }

                if (!TryGetTranscodedVideoWidth(widget, out var transcodedVideoWidth))
                {
                    NLogHelper.LogError(LogModuleType.DISPATCH,
                        $"VideoSplit: Failed to get transcoded video width, widgetUuid={widget.Uuid}, " +
                        $"originalDataSource={widget.OriginalDataSource}");
                    continue;
                }

                // A file 4096 pixels wide or narrower is logged at info level and skipped even
                // though its container is wide.
                if (transcodedVideoWidth <= VideoSplitWidthThreshold)
                {
                    NLogHelper.LogInfo(LogModuleType.DISPATCH,
                        $"VideoSplit: Transcoded video width <= threshold, skip splitting, " +
                        $"widgetUuid={widget.Uuid}, transcodedWidth={transcodedVideoWidth}, threshold={VideoSplitWidthThreshold}");
                    continue;
                }

                list.Add(new SplitCandidate(widget, containerWidth));
            }
        }

        /// <summary>
        /// Requires, in order: a VIDEO widget, a non-null OriginalDataSource, a layout width above
        /// the threshold, and a parsed file width above the threshold. The CBB parse runs only
        /// after the layout checks pass. On false, candidate holds an empty WidgetData with width
        /// 0, which callers must not use.
        /// </summary>
        private static bool TryBuildSplitCandidateFromWidget(WidgetData? widget, out SplitCandidate candidate)
        {
            // The out parameter must be assigned on every path, so an empty candidate is set
            // first.
            candidate = new SplitCandidate(new WidgetData(), 0);
            if (widget == null)
            {
                return false;
            }

            if (widget.Type != "VIDEO")
            {
                return false;
            }

            if (widget.OriginalDataSource == null)
            {
                return false;
            }

            if (!TryGetWidgetWidth(widget, out var windowWidth))
            {
                return false;
            }

            if (windowWidth <= VideoSplitWidthThreshold)
            {
                return false;
            }

            if (!TryGetTranscodedVideoWidth(widget, out var transcodedVideoWidth))
            {
                NLogHelper.LogError(LogModuleType.DISPATCH,
                    $"VideoSplit: Failed to get transcoded video width, widgetUuid={widget.Uuid}, " +
                    $"originalDataSource={widget.OriginalDataSource}");
                return false;
            }

            // Here a too-narrow file is logged at error level, whereas the container path logs the
            // same case at info level.
            if (transcodedVideoWidth <= VideoSplitWidthThreshold)
            {
                NLogHelper.LogError(LogModuleType.DISPATCH,
                    $"VideoSplit: Transcoded video width <= threshold, skip splitting, " +
                    $"widgetUuid={widget.Uuid}, transcodedWidth={transcodedVideoWidth}, threshold={VideoSplitWidthThreshold}");
                return false;
            }

            {
                candidate = new SplitCandidate(widget, windowWidth);
                return true;
            }
        }

        /// <summary>
        /// Runs the per-video pipeline: re-parse and re-check widths, ask CBB to check the media,
        /// calculate segments from the checked info, then split or reuse existing files. Any
        /// failing step returns its code before widget.Segments is touched, so the widget's
        /// previous Segments stay in place. A video found too narrow at this stage returns Success
        /// without segments.
        /// </summary>
        private OverspecManager.OverSpecCode SplitSingleVideoAndWriteSegments(
            WidgetData widget,
            int windowWidth,
            CancellationTokenSource cancelToken,
            ProgressCallback progressCallback,
            int index,
            int total)
        {
            var logModuleType = LogModuleType.DISPATCH;

            NLogHelper.LogInfo(logModuleType,
                $"VideoSplit: ===== Starting single video split process =====, " +
                $"widgetUuid={widget.Uuid}, index={index + 1}/{total}, windowWidth={windowWidth}");

            // Widths are checked again against freshly parsed info, so the decision here rests on
            // the file as it is now, not on the values seen during candidate collection.
            var prepareResult = TryPrepareSplitInputs(widget, windowWidth);
            if (prepareResult.Result != OverspecManager.OverSpecCode.Success)
            {
                NLogHelper.LogError(logModuleType,
                    $"VideoSplit: Prepare split inputs failed, widgetUuid={widget.Uuid}, result={prepareResult.Result}");
                return prepareResult.Result;
            }

            if (!prepareResult.NeedSplit)
            {
                NLogHelper.LogInfo(logModuleType,
                    $"VideoSplit: Skipping split as video/window width <= threshold, widgetUuid={widget.Uuid}");
                return OverspecManager.OverSpecCode.Success;
            }

            NLogHelper.LogDebug(logModuleType,
                $"VideoSplit TestCase4: Starting TryRunSplitCheck, widgetUuid={widget.Uuid}");
            var checkResult = TryRunSplitCheck(widget, prepareResult.MediaInfo);
            if (checkResult.Result != OverspecManager.OverSpecCode.Success)
            {
                NLogHelper.LogError(logModuleType,
                    $"VideoSplit TestCase4: Split check failed, widgetUuid={widget.Uuid}, result={checkResult.Result}");
                return checkResult.Result;
            }
            NLogHelper.LogDebug(logModuleType,
                $"VideoSplit TestCase4: TryRunSplitCheck completed, widgetUuid={widget.Uuid}, " +
                $"nCheckSplitVideoMediaInfo called successfully");

            // IsSameResolution compares six properties, not just the size. CheckRes is used for
            // the segment calculation either way; this flag only decides whether the difference is
            // logged.
            var resolutionChanged = !IsSameResolution(checkResult.CheckReq, checkResult.CheckRes);
            var effectiveMediaInfo = checkResult.CheckRes;
            if (resolutionChanged)
            {
                NLogHelper.LogInfo(logModuleType,
                    $"VideoSplit: Using check result from StageB transcode, widgetUuid={widget.Uuid}, " +
                    $"original={checkResult.CheckReq.Width}x{checkResult.CheckReq.Height}({checkResult.CheckReq.Codec}/{checkResult.CheckReq.Postfix}), " +
                    $"transcoded={checkResult.CheckRes.Width}x{checkResult.CheckRes.Height}({checkResult.CheckRes.Codec}/{checkResult.CheckRes.Postfix})");
            }

            NLogHelper.LogDebug(logModuleType,
                $"VideoSplit TestCase4: Starting TryCalcSegments, widgetUuid={widget.Uuid}");
            // Segments are calculated from the info CBB returned from the check, not from the info
            // parsed out of the file.
            var segmentsResult = TryCalcSegments(effectiveMediaInfo, widget.Uuid);
            if (segmentsResult.Result != OverspecManager.OverSpecCode.Success)
            {
                NLogHelper.LogError(logModuleType,
                    $"VideoSplit TestCase4: Calculate segments failed, widgetUuid={widget.Uuid}, result={segmentsResult.Result}");
                return segmentsResult.Result;
            }
            var segments = segmentsResult.Segments;
            NLogHelper.LogDebug(logModuleType,
                $"VideoSplit TestCase4: TryCalcSegments completed, widgetUuid={widget.Uuid}, " +
                $"segmentCount={segments.Count}, nCalcSplitVideoInfoExp called successfully");

            // The progress bounds depend on whether this widget also needs transcoding; see
            // CalculateSplitProgressRange.
            var progressRange = CalculateSplitProgressRange(widget, index, total);
            NLogHelper.LogDebug(logModuleType,
                $"VideoSplit: Progress range calculated, widgetUuid={widget.Uuid}, " +
                $"progressBase={progressRange.ProgressBase}, progressRange={progressRange.ProgressRange}, " +
                $"needTranscode={!string.IsNullOrEmpty(widget.TemporiginalDataSource) || widget.specMediaTranscodingReJson != null}");

            var splitContext = new SplitExecutionContext(
                widget,
                segments,
                cancelToken,
                progressCallback,
                index,
                total,
                progressRange.ProgressBase,
                progressRange.ProgressRange);
            // Skips the CBB split when every named segment file already exists at its final path.
            var ret = ExecuteOrSkipSplit(splitContext);
            if (ret != OverspecManager.OverSpecCode.Success)
            {
                NLogHelper.LogError(logModuleType,
                    $"VideoSplit: Execute or skip split failed, widgetUuid={widget.Uuid}, result={ret}");
                return ret;
            }

            // Assigned only after ExecuteOrSkipSplit succeeded. The list stored is the one CBB
            // calculated, held by reference.
            widget.Segments = segments;
            NLogHelper.LogInfo(logModuleType,
                $"VideoSplit TestCase4: Segments written to widget, widgetUuid={widget.Uuid}, " +
                $"segmentCount={segments.Count}, index={index + 1}/{total}");
            if (segments.Count > 0)
            {
                var firstSegment = segments[0];
                NLogHelper.LogDebug(logModuleType,
                    $"VideoSplit TestCase4: First segment info, index={firstSegment.Index}, " +
                    $"x={firstSegment.X}, y={firstSegment.Y}, width={firstSegment.Width}, " +
                    $"height={firstSegment.Height}, name={firstSegment.Name}");
            }

            NLogHelper.LogInfo(logModuleType,
                $"VideoSplit: ===== Single video split process completed successfully =====, " +
                $"widgetUuid={widget.Uuid}, segmentCount={segments.Count}, index={index + 1}/{total}");
            return OverspecManager.OverSpecCode.Success;
        }

        /// <summary>
        /// Distinguishes skipping from failing. A missing source, an unparseable width, or a video
        /// or window width at or below the threshold returns Success with NeedSplit false. A failed
        /// CBB parse returns Error_TransCodeFailed, which stops the whole run. Example: video width
        /// "7680" with window 8000 needs a split; "3840" with window 8000 does not; "7680" with
        /// window 4096 does not.
        /// </summary>
        private static SplitPrepareResult TryPrepareSplitInputs(WidgetData widget, int windowWidth)
        {
            var logModuleType = LogModuleType.DISPATCH;

            NLogHelper.LogDebug(logModuleType,
                $"VideoSplit TestCase4: Starting TryPrepareSplitInputs, widgetUuid={widget.Uuid}, " +
                $"windowWidth={windowWidth}, threshold={VideoSplitWidthThreshold}");

            if (widget.OriginalDataSource == null)
            {
                NLogHelper.LogWarn(logModuleType,
                    $"VideoSplit TestCase4: Widget OriginalDataSource is null, widgetUuid={widget.Uuid}");
                // An empty MediaInfo fills the record so its MediaInfo field is never null.
                return new SplitPrepareResult(OverspecManager.OverSpecCode.Success, new MediaInfo(), false);
            }

            NLogHelper.LogDebug(logModuleType,
                $"VideoSplit TestCase4: Parsing media info, widgetUuid={widget.Uuid}, filePath={widget.OriginalDataSource}");
            if (!TryGetMediaInfoByFilePath(widget.OriginalDataSource, out var mediaInfo) || mediaInfo == null)
            {
                NLogHelper.LogError(logModuleType,
                    $"VideoSplit TestCase4: Failed to parse media info, widgetUuid={widget.Uuid}, filePath={widget.OriginalDataSource}");
                return new SplitPrepareResult(OverspecManager.OverSpecCode.Error_TransCodeFailed, new MediaInfo(), false);
            }

            NLogHelper.LogInfo(logModuleType,
                $"VideoSplit TestCase4: Media info parsed, widgetUuid={widget.Uuid}, " +
                $"Width={mediaInfo.Width}, Height={mediaInfo.Height}, Codec={mediaInfo.Codec}, " +
                $"Postfix={mediaInfo.Postfix}, FPS={mediaInfo.FramesPerSecond}, ByteRate={mediaInfo.ByteRate}");

            if (!int.TryParse(mediaInfo.Width, out var videoWidth))
            {
                NLogHelper.LogWarn(logModuleType,
                    $"VideoSplit TestCase4: Invalid video width, widgetUuid={widget.Uuid}, width={mediaInfo.Width}");
                return new SplitPrepareResult(OverspecManager.OverSpecCode.Success, mediaInfo, false);
            }

            if (videoWidth <= VideoSplitWidthThreshold)
            {
                NLogHelper.LogDebug(logModuleType,
                    $"VideoSplit TestCase4: Video width <= threshold, skip splitting, widgetUuid={widget.Uuid}, " +
                    $"videoWidth={videoWidth}, threshold={VideoSplitWidthThreshold}, needSplit=false");
                return new SplitPrepareResult(OverspecManager.OverSpecCode.Success, mediaInfo, false);
            }

            if (windowWidth <= VideoSplitWidthThreshold)
            {
                NLogHelper.LogDebug(logModuleType,
                    $"VideoSplit TestCase4: Window width <= threshold, skip splitting, widgetUuid={widget.Uuid}, " +
                    $"windowWidth={windowWidth}, threshold={VideoSplitWidthThreshold}, needSplit=false");
                return new SplitPrepareResult(OverspecManager.OverSpecCode.Success, mediaInfo, false);
            }

            NLogHelper.LogDebug(logModuleType,
                $"VideoSplit TestCase4: Video needs splitting, widgetUuid={widget.Uuid}, " +
                $"videoWidth={videoWidth}, windowWidth={windowWidth}, threshold={VideoSplitWidthThreshold}, needSplit=true");
            return new SplitPrepareResult(OverspecManager.OverSpecCode.Success, mediaInfo, true);
        }

        /// <summary>
        /// Builds the request from the parsed info with MediaPath replaced by the name from
        /// ResolveMediaPathForCbb, sends it to nCheckSplitVideoMediaInfo, and returns both request
        /// and response. On failure both info fields hold the request, so neither is null; callers
        /// check Result before using them.
        /// </summary>
        private static SplitCheckResult TryRunSplitCheck(WidgetData widget, MediaInfo mediaInfo)
        {
            // TryPrepareSplitInputs already returned early for a null OriginalDataSource; the
            // fallback only keeps the value non-null for the type.
            var inputPath = widget.OriginalDataSource ?? string.Empty;
            var mediaPath = ResolveMediaPathForCbb(widget, inputPath, mediaInfo.Postfix);
            var reqMediaInfo = CopyWithMediaPath(mediaInfo, mediaPath);

            NLogHelper.LogDebug(LogModuleType.DISPATCH,
                $"VideoSplit TestCase4: Starting split check (nCheckSplitVideoMediaInfo), widgetUuid={widget.Uuid}, " +
                $"inputPath={inputPath}, mediaPath={mediaPath}, " +
                $"originalMediaInfo=Width={mediaInfo.Width}, Height={mediaInfo.Height}, " +
                $"Codec={mediaInfo.Codec}, Postfix={mediaInfo.Postfix}");

            if (!TryCheckSplitVideoMediaInfo(reqMediaInfo, out var checkedMediaInfo))
            {
                NLogHelper.LogError(LogModuleType.DISPATCH,
                    $"VideoSplit TestCase4: nCheckSplitVideoMediaInfo failed, widgetUuid={widget.Uuid}, " +
                    $"mediaPath={mediaPath}");
                return new SplitCheckResult(OverspecManager.OverSpecCode.Error_TransCodeFailed, mediaPath, reqMediaInfo, reqMediaInfo);
            }

            if (checkedMediaInfo == null)
            {
                NLogHelper.LogError(LogModuleType.DISPATCH,
                    $"VideoSplit TestCase4: nCheckSplitVideoMediaInfo returned null, widgetUuid={widget.Uuid}, " +
                    $"mediaPath={mediaPath}");
                return new SplitCheckResult(OverspecManager.OverSpecCode.Error_TransCodeFailed, mediaPath, reqMediaInfo, reqMediaInfo);
            }

            var resolutionChanged = !IsSameResolution(reqMediaInfo, checkedMediaInfo);
            NLogHelper.LogDebug(LogModuleType.DISPATCH,
                $"VideoSplit TestCase4: Split check completed, widgetUuid={widget.Uuid}, " +
                $"reqResolution={reqMediaInfo.Width}x{reqMediaInfo.Height}, " +
                $"resResolution={checkedMediaInfo.Width}x{checkedMediaInfo.Height}, " +
                $"resolutionChanged={resolutionChanged}, nCheckSplitVideoMediaInfo called successfully");

            return new SplitCheckResult(OverspecManager.OverSpecCode.Success, mediaPath, reqMediaInfo, checkedMediaInfo);
        }

        /// <summary>
        /// Treats an empty list as failure even when CBB succeeded, so later steps can rely on at
        /// least one segment; the log of segments[0] below also depends on that.
        /// </summary>
        private static CalcSegmentsResult TryCalcSegments(MediaInfo checkRes, Guid widgetUuid)
        {
            NLogHelper.LogDebug(LogModuleType.DISPATCH,
                $"VideoSplit TestCase4: Starting segment calculation (nCalcSplitVideoInfoExp), widgetUuid={widgetUuid}, " +
                $"mediaInfo=MediaPath={checkRes.MediaPath}, Width={checkRes.Width}, Height={checkRes.Height}");

            if (!TryCalcSplitVideoSegments(checkRes, out var segments))
            {
                NLogHelper.LogError(LogModuleType.DISPATCH,
                    $"VideoSplit TestCase4: nCalcSplitVideoInfoExp failed, widgetUuid={widgetUuid}, " +
                    $"mediaPath={checkRes.MediaPath}");
                return new CalcSegmentsResult(OverspecManager.OverSpecCode.Error_TransCodeFailed, new List<VideoSegment>());
            }

            if (segments == null || segments.Count == 0)
            {
                NLogHelper.LogError(LogModuleType.DISPATCH,
                    $"VideoSplit TestCase4: nCalcSplitVideoInfoExp returned empty segments, widgetUuid={widgetUuid}, " +
                    $"mediaPath={checkRes.MediaPath}");
                return new CalcSegmentsResult(OverspecManager.OverSpecCode.Error_TransCodeFailed, new List<VideoSegment>());
            }

            NLogHelper.LogDebug(LogModuleType.DISPATCH,
                $"VideoSplit TestCase4: Segment calculation completed, widgetUuid={widgetUuid}, " +
                $"segmentCount={segments.Count}, mediaPath={checkRes.MediaPath}, nCalcSplitVideoInfoExp called successfully");
            var firstSegment = segments[0];
            NLogHelper.LogDebug(LogModuleType.DISPATCH,
                $"VideoSplit TestCase4: First segment info, index={firstSegment.Index}, " +
                $"x={firstSegment.X}, y={firstSegment.Y}, width={firstSegment.Width}, " +
                $"height={firstSegment.Height}, name={firstSegment.Name}");

            return new CalcSegmentsResult(OverspecManager.OverSpecCode.Success, segments);
        }

        /// <summary>
        /// When the widget also has transcoding work (a non-empty TemporiginalDataSource or a
        /// non-null specMediaTranscodingReJson), splitting is mapped onto 50–100 of the progress
        /// scale; otherwise onto 0–100. Index and total are stored in the record, but the bounds do
        /// not depend on them.
        /// </summary>
        private static SplitProgressRange CalculateSplitProgressRange(WidgetData widget, int index, int total)
        {
            var needTranscode = !string.IsNullOrEmpty(widget.TemporiginalDataSource) ||
                                widget.specMediaTranscodingReJson != null;
            var progressBase = needTranscode ? 50 : 0;
            var progressRange = needTranscode ? 50 : 100;
            return new SplitProgressRange(progressBase, progressRange, index, total);
        }

        /// <summary>
        /// On the skip path a single progress report is sent, at this video's end point. Example:
        /// base 50, range 50, index 1, total 4 gives 50 + 2 × 50 / 4 = 75. The division is done in
        /// double because ProgressRange is a double.
        /// </summary>
        private static OverspecManager.OverSpecCode ExecuteOrSkipSplit(SplitExecutionContext ctx)
        {
            var segmentCheckResult = CheckSegmentsExistence(ctx.Segments, ctx.Widget.Uuid);
            if (segmentCheckResult.AllExist)
            {
                NLogHelper.LogDebug(LogModuleType.DISPATCH,
                    $"VideoSplit TestCase5: All segments already exist ({segmentCheckResult.ExistingCount}/{ctx.Segments.Count}), " +
                    $"skip splitting, widgetUuid={ctx.Widget.Uuid}");
                var progress = ctx.ProgressBase + ((ctx.Index + 1) * ctx.ProgressRange / ctx.Total);
                ctx.ProgressCallback?.Invoke(CustomTaskStatus.Processing, progress);
                return OverspecManager.OverSpecCode.Success;
            }

            return ExecuteSplitAndMoveSegments(ctx);
        }

        /// <summary>
        /// Looks for each segment at its final path (GetVideoSplitPath with false). Segments with
        /// blank names are ignored, so they neither count as existing nor make allExist false. Only
        /// the first 5 existing and first 5 missing names are kept, and only for logging.
        /// </summary>
        private static SegmentExistenceCheckResult CheckSegmentsExistence(
            List<VideoSegment> segments,
            Guid widgetUuid)
        {
            NLogHelper.LogDebug(LogModuleType.DISPATCH,
                $"VideoSplit TestCase5: Starting CheckSegmentsExistence, widgetUuid={widgetUuid}, segmentCount={segments.Count}");
            var allExist = true;
            var existingCount = 0;
            var missingSegments = new List<string>();
            var existingSegments = new List<string>();
            const int maxLogItems = 5;

            foreach (var segment in segments)
            {
                if (string.IsNullOrWhiteSpace(segment.Name))
                {
                    continue;
                }

                var finalPath = CommonFolderHelper.GetVideoSplitPath(segment.Name, false);
                if (File.Exists(finalPath))
                {
                    existingCount++;
                    if (existingSegments.Count < maxLogItems)
                    {
                        existingSegments.Add(segment.Name);
                    }
                }
                else
                {
                    allExist = false;
                    if (missingSegments.Count < maxLogItems)
                    {
                        missingSegments.Add(segment.Name);
                    }
                }
            }

            NLogHelper.LogDebug(LogModuleType.DISPATCH,
                $"VideoSplit TestCase5: Segment existence check completed, widgetUuid={widgetUuid}, " +
                $"total={segments.Count}, existing={existingCount}, missing={segments.Count - existingCount}, " +
                $"allExist={allExist}");
            if (existingSegments.Count > 0)
            {
                NLogHelper.LogDebug(LogModuleType.DISPATCH,
                    $"VideoSplit TestCase5: Existing segments (first {existingSegments.Count}): " +
                    $"{string.Join(", ", existingSegments)}, widgetUuid={widgetUuid}");
            }
            if (missingSegments.Count > 0)
            {
                NLogHelper.LogDebug(LogModuleType.DISPATCH,
                    $"VideoSplit TestCase5: Missing segments (first {missingSegments.Count}): " +
                    $"{string.Join(", ", missingSegments)}, widgetUuid={widgetUuid}");
            }

            return new SegmentExistenceCheckResult(allExist, existingCount);
        }

        /// <summary>
        /// Has CBB write the segments into the temporary split folder, then renames each one into
        /// its final path. A false result from ExecuteSplitByInfo becomes Error_TransCodeCancel
        /// when the token is cancelled, and Error_TransCodeFailed otherwise.
        /// </summary>
        private static OverspecManager.OverSpecCode ExecuteSplitAndMoveSegments(SplitExecutionContext ctx)
        {

            NLogHelper.LogInfo(LogModuleType.DISPATCH,
                $"VideoSplit: Segments not all exist, will execute split, widgetUuid={ctx.Widget.Uuid}, " +
                $"segmentCount={ctx.Segments.Count}, inputPath={ctx.Widget.OriginalDataSource}");

            var outputDir = GetVideoSplitOutputDir();
            NLogHelper.LogDebug(LogModuleType.DISPATCH,
                $"VideoSplit: Output directory resolved, widgetUuid={ctx.Widget.Uuid}, outputDir={outputDir}");
            // The split plan is the segment list exactly as nCalcSplitVideoInfoExp returned it,
            // wrapped in SplitInfoRequest.
            var splitInfoJson = BuildSplitInfoJson(ctx.Segments);

            NLogHelper.LogInfo(LogModuleType.DISPATCH,
                $"VideoSplit: Starting split execution, widgetUuid={ctx.Widget.Uuid}, " +
                $"inputPath={ctx.Widget.OriginalDataSource}, outputDir={outputDir}, " +
                $"segmentCount={ctx.Segments.Count}, index={ctx.Index + 1}/{ctx.Total}");
            var executed = ExecuteSplitByInfo(new SplitExecuteContext(
                ctx.Widget.OriginalDataSource,
                outputDir,
                splitInfoJson,
                ctx.CancelToken,
                ctx.ProgressCallback,
                ctx.Index,
                ctx.Total,
                ctx.ProgressBase,
                ctx.ProgressRange));
            if (!executed)
            {
                if (ctx.CancelToken.IsCancellationRequested)
                {
                    NLogHelper.LogDebug(LogModuleType.DISPATCH,
                        $"VideoSplit TestCase7: Split cancelled during nSplitVideoByInfoExp wait, returning Error_TransCodeCancel, widgetUuid={ctx.Widget.Uuid}");
                    // Also records the cancellation on the UDP log module.
                    NLogHelper.LogInfo(LogModuleType.UDP, "超规格视频拆分操作已被取消");
                    return OverspecManager.OverSpecCode.Error_TransCodeCancel;
                }
                NLogHelper.LogError(LogModuleType.DISPATCH,
                    $"VideoSplit: nSplitVideoByInfoExp failed, widgetUuid={ctx.Widget.Uuid}, " +
                    $"inputPath={ctx.Widget.OriginalDataSource}");
                return OverspecManager.OverSpecCode.Error_TransCodeFailed;
            }

            NLogHelper.LogInfo(LogModuleType.DISPATCH,
                $"VideoSplit: nSplitVideoByInfoExp completed successfully, widgetUuid={ctx.Widget.Uuid}, " +
                $"inputPath={ctx.Widget.OriginalDataSource}, segmentCount={ctx.Segments.Count}");

            NLogHelper.LogInfo(LogModuleType.DISPATCH,
                $"VideoSplit TestCase4: Starting MoveSegmentsToFinal, widgetUuid={ctx.Widget.Uuid}, segmentCount={ctx.Segments.Count}");
            // MoveSegmentsToFinal returns nothing; its moved, failed and not-found counts appear
            // only in the log.
            MoveSegmentsToFinal(ctx.Segments, ctx.Widget.Uuid);
            NLogHelper.LogInfo(LogModuleType.DISPATCH,
                $"VideoSplit TestCase4: MoveSegmentsToFinal completed, widgetUuid={ctx.Widget.Uuid}");
            return OverspecManager.OverSpecCode.Success;
        }

        /// <summary>
        /// For each named segment, renames the temporary file (GetVideoSplitPath with true) to the
        /// final path (with false). Missing temp files and failed renames are counted, logged as
        /// warnings, and the loop moves on to the next segment.
        /// </summary>
        private static void MoveSegmentsToFinal(List<VideoSegment> segments, Guid widgetUuid)
        {
            NLogHelper.LogDebug(LogModuleType.DISPATCH,
                $"VideoSplit TestCase4: Starting move segments to final, widgetUuid={widgetUuid}, segmentCount={segments.Count}");
            var movedCount = 0;
            var failedCount = 0;
            var notFoundCount = 0;
            foreach (var segment in segments)
            {
                if (string.IsNullOrWhiteSpace(segment.Name))
                {
                    continue;
                }

                var tempPath = CommonFolderHelper.GetVideoSplitPath(segment.Name, true);
                var finalPath = CommonFolderHelper.GetVideoSplitPath(segment.Name, false);
                if (File.Exists(tempPath))
                {
                    if (FileHelper.RenameFile(tempPath, finalPath))
                    {
                        movedCount++;
                        NLogHelper.LogDebug(LogModuleType.DISPATCH,
                            $"VideoSplit TestCase4: Moved segment, widgetUuid={widgetUuid}, " +
                            $"segment={segment.Name}, tempPath={tempPath}, finalPath={finalPath}");
                    }
                    else
                    {
                        failedCount++;
                        NLogHelper.LogWarn(LogModuleType.DISPATCH,
                            $"VideoSplit TestCase4: Failed to move segment, widgetUuid={widgetUuid}, " +
                            $"segment={segment.Name}, tempPath={tempPath}, finalPath={finalPath}");
                    }
                }
                else
                {
                    notFoundCount++;
                    NLogHelper.LogWarn(LogModuleType.DISPATCH,
                        $"VideoSplit TestCase4: Temp segment file not found, widgetUuid={widgetUuid}, " +
                        $"segment={segment.Name}, tempPath={tempPath}");
                }
            }
            NLogHelper.LogDebug(LogModuleType.DISPATCH,
                $"VideoSplit TestCase4: Move segments completed, widgetUuid={widgetUuid}, " +
                $"total={segments.Count}, moved={movedCount}, failed={failedCount}, notFound={notFoundCount}");
        }

        /// <summary>
        /// Sets MediaPath on the object returned by iJsonConvert.CopyObject. If that returns null,
        /// the source object itself is changed and returned.
        /// </summary>
        private static MediaInfo CopyWithMediaPath(MediaInfo src, string mediaPath)
        {
            var copy = Base.Utils.Helper.iJsonConvert.CopyObject(src) ?? src;
            copy.MediaPath = mediaPath;
            return copy;
        }

        /// <summary>
        /// Compares width, height, codec, postfix, frame rate and byte rate, all
        /// case-insensitively, and every one must match. Example: 7680x2160 H264 vs 3840x2160 H264
        /// differs on width and returns false.
        /// </summary>
        private static bool IsSameResolution(MediaInfo a, MediaInfo b)
        {
            return string.Equals(a.Width, b.Width, StringComparison.OrdinalIgnoreCase) &&
                   string.Equals(a.Height, b.Height, StringComparison.OrdinalIgnoreCase) &&
                   string.Equals(a.Codec, b.Codec, StringComparison.OrdinalIgnoreCase) &&
                   string.Equals(a.Postfix, b.Postfix, StringComparison.OrdinalIgnoreCase) &&
                   string.Equals(a.FramesPerSecond, b.FramesPerSecond, StringComparison.OrdinalIgnoreCase) &&
                   string.Equals(a.ByteRate, b.ByteRate, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Chooses the MediaPath sent to CBB: widget.DataSource when it is set; otherwise the
        /// file's MD5 followed by "." and the postfix, e.g. "&lt;md5&gt;.mp4" for postfix "mp4";
        /// otherwise "unknown." plus the postfix. A null postfix leaves the name ending in a dot.
        /// </summary>
        private static string ResolveMediaPathForCbb(WidgetData widget, string inputPath, string postfix)
        {
            if (!string.IsNullOrEmpty(widget.DataSource))
            {
                return widget.DataSource;
            }

            var md5 = FileManager.GetMD5WithFilePath(inputPath, false);
            if (!string.IsNullOrEmpty(md5))
            {
                return md5 + "." + postfix;
            }

            return "unknown." + postfix;
        }

        /// <summary>
        /// Calls nGetSpecMediaInfoParseExp and waits for its callback. The callback sets parseFlag
        /// to 1 only after a zero code, a non-blank response and a MediaInfoJson whose mediaInfo is
        /// present; every other outcome sets it to 2. The method returns true only when the wait
        /// succeeds and the flag is 1.
        /// </summary>
        private static bool TryGetMediaInfoByFilePath(string filePath, out MediaInfo? mediaInfo)
        {
            NLogHelper.LogDebug(LogModuleType.DISPATCH, $"VideoSplit CBB nGetSpecMediaInfoParseExp: Calling, filePath={filePath}");

            MediaInfo? parsedMediaInfo = null;
            // Starts at -1, so the failure log shows -1 when the callback never ran.
            var cbbCode = -1;
            string? cbbResponse = null;
            var parseFlag = 0;

            CbbOfSpecMedia.Instance.nGetSpecMediaInfoParseExp(filePath, (code, res) =>
            {
                cbbCode = code;
                // The response pointer is turned into a managed string inside the callback, and
                // only that string is used afterwards.
                cbbResponse = Marshal.PtrToStringUTF8(res);
                NLogHelper.LogDebug(LogModuleType.DISPATCH,
                    $"VideoSplit CBB nGetSpecMediaInfoParseExp: Callback received, code={code}, " +
                    $"responseLength={cbbResponse?.Length ?? 0}, filePath={filePath}");

                if (code != 0)
                {
                    NLogHelper.LogError(LogModuleType.DISPATCH,
                        $"VideoSplit CBB nGetSpecMediaInfoParseExp: Failed with code={code}, filePath={filePath}");
                    parseFlag = 2;
                    return;
                }

                if (string.IsNullOrWhiteSpace(cbbResponse))
                {
                    NLogHelper.LogError(LogModuleType.DISPATCH,
                        $"VideoSplit CBB nGetSpecMediaInfoParseExp: Empty response, filePath={filePath}");
                    parseFlag = 2;
                    return;
                }

                try
                {
                    // The payload is a MediaInfoJson wrapper; the media info itself is its
                    // mediaInfo property.
                    var parsed = Base.Utils.Helper.iJsonConvert.DeserializeObject<MediaInfoJson>(cbbResponse);
                    parsedMediaInfo = parsed?.mediaInfo;
                    if (parsedMediaInfo != null)
                    {
                        NLogHelper.LogDebug(LogModuleType.DISPATCH,
                            $"VideoSplit CBB nGetSpecMediaInfoParseExp: Success, filePath={filePath}, " +
                            $"mediaInfo=Width={parsedMediaInfo.Width}, Height={parsedMediaInfo.Height}, " +
                            $"Codec={parsedMediaInfo.Codec}, Postfix={parsedMediaInfo.Postfix}, " +
                            $"FPS={parsedMediaInfo.FramesPerSecond}, ByteRate={parsedMediaInfo.ByteRate}");
                        parseFlag = 1;
                    }
                    else
                    {
                        NLogHelper.LogWarn(LogModuleType.DISPATCH,
                            $"VideoSplit CBB nGetSpecMediaInfoParseExp: Parsed mediaInfo is null, " +
                            $"response={cbbResponse.Substring(0, Math.Min(200, cbbResponse.Length))}, filePath={filePath}");
                        parseFlag = 2;
                    }
                }
                catch (Exception ex)
                {
                    NLogHelper.LogError(LogModuleType.DISPATCH,
                        $"VideoSplit CBB nGetSpecMediaInfoParseExp: Deserialize failed, " +
                        $"response={cbbResponse.Substring(0, Math.Min(200, cbbResponse.Length))}, " +
                        $"filePath={filePath}", ex);
                    parseFlag = 2;
                }
            });

            // parseFlag is a captured variable, so passing it by reference lets the wait see the
            // callback's writes. Success needs both a true wait result and a final flag of 1.
            var waitResult = WaitForFlag.WaitForSomeFlag(1, ref parseFlag);
            if (!waitResult || parseFlag != 1)
            {
                NLogHelper.LogError(LogModuleType.DISPATCH,
                    $"VideoSplit CBB nGetSpecMediaInfoParseExp: Failed to get mediaInfo, " +
                    $"code={cbbCode}, filePath={filePath}, completed={waitResult}, flag={parseFlag}");
                mediaInfo = null;
                return false;
            }

            mediaInfo = parsedMediaInfo;
            return true;
        }

        /// <summary>
        /// Serializes the request info inside MediaInfoJson with indentation and sends it to
        /// nCheckSplitVideoMediaInfo. The response is handled like the one in
        /// TryGetMediaInfoByFilePath: flag 1 for a present mediaInfo, flag 2 for an error code, a
        /// blank response, a null info or a parse exception.
        /// </summary>
        private static bool TryCheckSplitVideoMediaInfo(MediaInfo reqMediaInfo, out MediaInfo? resMediaInfo)
        {
            var mediaInfoJson = new MediaInfoJson { mediaInfo = reqMediaInfo };
            var reqJson = Base.Utils.Helper.iJsonConvert.SerializeObject(mediaInfoJson, Formatting.Indented);
            NLogHelper.LogInfo(LogModuleType.DISPATCH,
                $"VideoSplit CBB nCheckSplitVideoMediaInfo: Calling, " +
                $"reqMediaInfo=MediaPath={reqMediaInfo.MediaPath}, Width={reqMediaInfo.Width}, Height={reqMediaInfo.Height}, " +
                $"Codec={reqMediaInfo.Codec}, Postfix={reqMediaInfo.Postfix}, FPS={reqMediaInfo.FramesPerSecond}, " +
                $"ByteRate={reqMediaInfo.ByteRate}, reqJsonLength={reqJson.Length}");
            NLogHelper.LogDebug(LogModuleType.DISPATCH,
                $"VideoSplit CBB nCheckSplitVideoMediaInfo: Request JSON={reqJson}");

            MediaInfo? parsedMediaInfo = null;
            var cbbCode = -1;
            string? cbbResponse = null;
            var checkFlag = 0;

            CbbOfSpecMedia.Instance.nCheckSplitVideoMediaInfo(reqJson, (code, res) =>
            {
                cbbCode = code;
                cbbResponse = Marshal.PtrToStringUTF8(res);
                NLogHelper.LogDebug(LogModuleType.DISPATCH,
                    $"VideoSplit CBB nCheckSplitVideoMediaInfo: Callback received, code={code}, " +
                    $"responseLength={cbbResponse?.Length ?? 0}");

                if (code != 0)
                {
                    NLogHelper.LogError(LogModuleType.DISPATCH,
                        $"VideoSplit CBB nCheckSplitVideoMediaInfo: Failed with code={code}, " +
                        $"reqMediaPath={reqMediaInfo.MediaPath}");
                    checkFlag = 2;
                    return;
                }

                if (string.IsNullOrWhiteSpace(cbbResponse))
                {
                    NLogHelper.LogError(LogModuleType.DISPATCH,
                        $"VideoSplit CBB nCheckSplitVideoMediaInfo: Empty response, reqMediaPath={reqMediaInfo.MediaPath}");
                    checkFlag = 2;
                    return;
                }

                try
                {
                    NLogHelper.LogDebug(LogModuleType.DISPATCH,
                        $"VideoSplit CBB nCheckSplitVideoMediaInfo: Response JSON={cbbResponse}");
                    var resJson = Base.Utils.Helper.iJsonConvert.DeserializeObject<MediaInfoJson>(cbbResponse);
                    parsedMediaInfo = resJson?.mediaInfo;
                    if (parsedMediaInfo != null)
                    {
                        // The logged resolutionChanged compares only width and height, unlike
                        // IsSameResolution, which SplitSingleVideoAndWriteSegments uses.
                        NLogHelper.LogInfo(LogModuleType.DISPATCH,
                            $"VideoSplit CBB nCheckSplitVideoMediaInfo: Success, " +
                            $"reqMediaPath={reqMediaInfo.MediaPath}, " +
                            $"reqResolution={reqMediaInfo.Width}x{reqMediaInfo.Height}, " +
                            $"resResolution={parsedMediaInfo.Width}x{parsedMediaInfo.Height}, " +
                            $"resCodec={parsedMediaInfo.Codec}, resPostfix={parsedMediaInfo.Postfix}, " +
                            $"resFPS={parsedMediaInfo.FramesPerSecond}, resByteRate={parsedMediaInfo.ByteRate}, " +
                            $"resolutionChanged={(!string.Equals(reqMediaInfo.Width, parsedMediaInfo.Width, StringComparison.OrdinalIgnoreCase) || !string.Equals(reqMediaInfo.Height, parsedMediaInfo.Height, StringComparison.OrdinalIgnoreCase))}");
                        checkFlag = 1;
                    }
                    else
                    {
                        NLogHelper.LogWarn(LogModuleType.DISPATCH,
                            $"VideoSplit CBB nCheckSplitVideoMediaInfo: Parsed mediaInfo is null, " +
                            $"response={cbbResponse.Substring(0, Math.Min(200, cbbResponse.Length))}, " +
                            $"reqMediaPath={reqMediaInfo.MediaPath}");
                        checkFlag = 2;
                    }
                }
                catch (Exception ex)
                {
                    NLogHelper.LogError(LogModuleType.DISPATCH,
                        $"VideoSplit CBB nCheckSplitVideoMediaInfo: Deserialize failed, " +
                        $"response={cbbResponse.Substring(0, Math.Min(200, cbbResponse.Length))}, " +
                        $"reqMediaPath={reqMediaInfo.MediaPath}", ex);
                    checkFlag = 2;
                }
            });

            var waitResult = WaitForFlag.WaitForSomeFlag(1, ref checkFlag);
            // As with the parse call, a completed wait is not enough: checkFlag must also be 1.
            if (!waitResult || checkFlag != 1)
            {
                NLogHelper.LogError(LogModuleType.DISPATCH,
                    $"VideoSplit CBB nCheckSplitVideoMediaInfo: Failed to get response mediaInfo, " +
                    $"code={cbbCode}, reqMediaPath={reqMediaInfo.MediaPath}, completed={waitResult}, flag={checkFlag}");
                resMediaInfo = null;
                return false;
            }

            resMediaInfo = parsedMediaInfo;
            return true;
        }

        /// <summary>
        /// Deserializes a SplitSegmentsResponse and returns its segments list, which may be null or
        /// empty. Logs up to 10 segments, then a count of the rest. Example: 14 segments log
        /// entries 0–9 and "... and 4 more segments". Exceptions are not caught here; the callback
        /// in TryCalcSplitVideoSegments catches them.
        /// </summary>
        private static List<VideoSegment>? ParseSegmentsResponse(string cbbResponse, string mediaPath)
        {
            NLogHelper.LogDebug(LogModuleType.DISPATCH,
                "VideoSplit CBB nCalcSplitVideoInfoExp: Response JSON=" + cbbResponse);
            var response = Base.Utils.Helper.iJsonConvert.DeserializeObject<SplitSegmentsResponse>(cbbResponse);
            var segments = response?.segments;
            if (segments != null && segments.Count > 0)
            {
                NLogHelper.LogInfo(LogModuleType.DISPATCH,
                    $"VideoSplit CBB nCalcSplitVideoInfoExp: Success, mediaPath={mediaPath}, " +
                    $"segmentCount={segments.Count}");
                for (int i = 0; i < segments.Count && i < 10; i++)
                {
                    var seg = segments[i];
                    NLogHelper.LogDebug(LogModuleType.DISPATCH,
                        $"VideoSplit CBB nCalcSplitVideoInfoExp: Segment[{i}], " +
                        $"Name={seg.Name}, Index={seg.Index}, " +
                        $"X={seg.X}, Y={seg.Y}, Width={seg.Width}, Height={seg.Height}");
                }
                if (segments.Count > 10)
                {
                    NLogHelper.LogDebug(LogModuleType.DISPATCH,
                        $"VideoSplit CBB nCalcSplitVideoInfoExp: ... and {segments.Count - 10} more segments");
                }
            }
            else
            {
                NLogHelper.LogWarn(LogModuleType.DISPATCH,
                    $"VideoSplit CBB nCalcSplitVideoInfoExp: Parsed segments is null or empty, " +
                    $"response={cbbResponse.Substring(0, Math.Min(200, cbbResponse.Length))}, " +
                    $"mediaPath={mediaPath}");
            }
            return segments;
        }

        /// <summary>
        /// Sends the checked media info to nCalcSplitVideoInfoExp. The callback's result is
        /// accepted only when parsing yields at least one segment; the flag handling matches the
        /// other CBB calls.
        /// </summary>
        private static bool TryCalcSplitVideoSegments(MediaInfo mediaInfo, out List<VideoSegment>? segments)
        {
            var mediaInfoJson = new MediaInfoJson { mediaInfo = mediaInfo };
            var reqJson = Base.Utils.Helper.iJsonConvert.SerializeObject(mediaInfoJson, Formatting.Indented);
            NLogHelper.LogInfo(LogModuleType.DISPATCH,
                $"VideoSplit CBB nCalcSplitVideoInfoExp: Calling, " +
                $"mediaInfo=MediaPath={mediaInfo.MediaPath}, Width={mediaInfo.Width}, Height={mediaInfo.Height}, " +
                $"Codec={mediaInfo.Codec}, Postfix={mediaInfo.Postfix}, reqJsonLength={reqJson.Length}");
            NLogHelper.LogDebug(LogModuleType.DISPATCH,
                $"VideoSplit CBB nCalcSplitVideoInfoExp: Request JSON={reqJson}");

            List<VideoSegment>? parsedSegments = null;
            var cbbCode = -1;
            string? cbbResponse = null;
            var calcFlag = 0;

            CbbOfSpecMedia.Instance.nCalcSplitVideoInfoExp(reqJson, (code, res) =>
            {
                cbbCode = code;
                cbbResponse = Marshal.PtrToStringUTF8(res);
                NLogHelper.LogDebug(LogModuleType.DISPATCH,
                    $"VideoSplit CBB nCalcSplitVideoInfoExp: Callback received, code={code}, " +
                    $"responseLength={cbbResponse?.Length ?? 0}");

                if (code != 0)
                {
                    NLogHelper.LogError(LogModuleType.DISPATCH,
                        $"VideoSplit CBB nCalcSplitVideoInfoExp: Failed with code={code}, " +
                        $"mediaPath={mediaInfo.MediaPath}");
                    calcFlag = 2;
                    return;
                }

                if (string.IsNullOrWhiteSpace(cbbResponse))
                {
                    NLogHelper.LogError(LogModuleType.DISPATCH,
                        $"VideoSplit CBB nCalcSplitVideoInfoExp: Empty response, mediaPath={mediaInfo.MediaPath}");
                    calcFlag = 2;
                    return;
                }

                try
                {
                    parsedSegments = ParseSegmentsResponse(cbbResponse, mediaInfo.MediaPath);
                    if (parsedSegments != null && parsedSegments.Count > 0)
                    {
                        calcFlag = 1;
                    }
                    else
                    {
                        calcFlag = 2;
                    }
                }
                catch (Exception ex)
                {
                    NLogHelper.LogError(LogModuleType.DISPATCH,
                        $"VideoSplit CBB nCalcSplitVideoInfoExp: Deserialize failed, " +
                        $"response={cbbResponse.Substring(0, Math.Min(200, cbbResponse.Length))}, " +
                        $"mediaPath={mediaInfo.MediaPath}", ex);
                    calcFlag = 2;
                }
            });

            var waitResult = WaitForFlag.WaitForSomeFlag(1, ref calcFlag);
            if (!waitResult || calcFlag != 1)
            {
                NLogHelper.LogError(LogModuleType.DISPATCH,
                    $"VideoSplit CBB nCalcSplitVideoInfoExp: Failed to get segments, " +
                    $"code={cbbCode}, mediaPath={mediaInfo.MediaPath}, " +
                    $"completed={waitResult}, flag={calcFlag}, segmentCount={parsedSegments?.Count ?? 0}");
                segments = null;
                return false;
            }

            segments = parsedSegments;
            return true;
        }

        /// <summary>
        /// Wraps the segments in SplitInfoRequest and serializes them with indentation. This is the
        /// split plan handed to nSplitVideoByInfoExp.
        /// </summary>
        private static string BuildSplitInfoJson(List<VideoSegment> segments)
        {
            var splitInfo = new SplitInfoRequest { segments = segments };
            return Base.Utils.Helper.iJsonConvert.SerializeObject(splitInfo, Formatting.Indented);
        }

        /// <summary>
        /// Starts nSplitVideoByInfoExp and waits for its callback to mark completion. The lambda
        /// captures the locals, so the ref arguments given to HandleSplitCallback and to
        /// WaitForSomeFlag refer to the same shared variables. The waiting thread therefore sees
        /// the callback's writes. lastReportedProgress starts at -1 so the first progress value is
        /// always reported.
        /// </summary>
        private static bool ExecuteSplitByInfo(SplitExecuteContext ctx)
        {
            var splitFlag = 0;
            var splitCode = 0;
            var lastReportedProgress = -1.0;
            var splitStopwatch = Stopwatch.StartNew();

            CbbOfSpecMedia.Instance.nSplitVideoByInfoExp(ctx.InputPath, ctx.OutputDir, ctx.SplitInfoJson, (code, res) =>
            {
                HandleSplitCallback(code, res, ctx, ref splitFlag, ref splitCode, ref lastReportedProgress);
            });

            var splitCompleted = WaitForFlag.WaitForSomeFlag(1, ref splitFlag, 1000, 3600);
            splitStopwatch.Stop();
            // Failures and timeouts are logged here together with the elapsed time; the final
            // decision is left to EvaluateSplitCompletion.
            if (!splitCompleted || splitCode != 0)
            {
                NLogHelper.LogWarn(LogModuleType.DISPATCH,
                    $"VideoSplit CBB nSplitVideoByInfoExp: Split failed or timeout, " +
                    $"index={ctx.Index + 1}/{ctx.Total}, elapsed={splitStopwatch.Elapsed.TotalSeconds:F2}s, " +
                    $"completed={splitCompleted}, code={splitCode}");
            }

            return EvaluateSplitCompletion(ctx.CancelToken, splitCompleted, splitCode, splitFlag, ctx.Index, ctx.Total);
        }

        /// <summary>
        /// Handles each split callback. A non-zero code is recorded and sets the flag to 2. A null,
        /// blank or unparseable payload is ignored. A parsed progress value goes to
        /// ProcessSplitProgress. Every path ends by checking the token and asking CBB to cancel
        /// when it is cancelled, so cancellation takes effect at the next callback.
        /// </summary>
        private static void HandleSplitCallback(
            int code,
            IntPtr res,
            SplitExecuteContext ctx,
            ref int splitFlag,
            ref int splitCode,
            ref double lastReportedProgress)
        {
            // The code is recorded before any other check, so EvaluateSplitCompletion sees the
            // most recent one.
            splitCode = code;
            if (code != 0)
            {
                NLogHelper.LogError(LogModuleType.DISPATCH,
                    $"VideoSplit: nSplitVideoByInfoExp callback returned error code={splitCode}, index={ctx.Index + 1}/{ctx.Total}");
                splitFlag = 2;
                CancelSplitIfRequested(ctx.CancelToken, ctx.Index, ctx.Total);
                return;
            }

            if (res == IntPtr.Zero)
            {
                CancelSplitIfRequested(ctx.CancelToken, ctx.Index, ctx.Total);
                return;
            }

            var progressStr = Marshal.PtrToStringUTF8(res);
            if (string.IsNullOrWhiteSpace(progressStr))
            {
                CancelSplitIfRequested(ctx.CancelToken, ctx.Index, ctx.Total);
                return;
            }

            if (!TryParseCbbProgress(progressStr, out var splitProgress))
            {
                CancelSplitIfRequested(ctx.CancelToken, ctx.Index, ctx.Total);
                return;
            }

            ProcessSplitProgress(splitProgress, ctx, ref splitFlag, ref lastReportedProgress);
            CancelSplitIfRequested(ctx.CancelToken, ctx.Index, ctx.Total);
        }

        /// <summary>
        /// Maps CBB's 0–100 percent for one video onto the overall scale: base + index × range /
        /// total + percent / 100 × range / total. Example: base 50, range 50, index 1, total 4,
        /// percent 40 gives 50 + 12.5 + 0.4 × 12.5 = 67.5. A percent of 100 also sets the flag to
        /// 1, marking the split complete for the waiting thread.
        /// </summary>
        private static void ProcessSplitProgress(
            int splitProgress,
            SplitExecuteContext ctx,
            ref int splitFlag,
            ref double lastReportedProgress)
        {
            var currentVideoProgress =
                ctx.ProgressBase +
                ((ctx.Index * ctx.ProgressRange) / ctx.Total) +
                ((splitProgress / 100.0) * (ctx.ProgressRange / ctx.Total));

            if (ShouldUpdateProgress(splitProgress, lastReportedProgress, currentVideoProgress))
            {
                ctx.ProgressCallback?.Invoke(CustomTaskStatus.Processing, currentVideoProgress);
                lastReportedProgress = currentVideoProgress;
            }

            if (splitProgress == 100)
            {
                NLogHelper.LogInfo(LogModuleType.DISPATCH,
                    $"VideoSplit: Split completed, index={ctx.Index + 1}/{ctx.Total}, progress={currentVideoProgress:F2}%");
                splitFlag = 1;
            }
        }

        /// <summary>
        /// Reads the progress property from a JSON payload. Any exception is swallowed and reported
        /// as false. A payload without progress yields 0, since the property defaults to 0.
        /// </summary>
        private static bool TryParseCbbProgress(string progressStr, out int progress)
        {
            progress = 0;
            if (string.IsNullOrWhiteSpace(progressStr))
            {
                return false;
            }

            try
            {
                var progressObj = Base.Utils.Helper.iJsonConvert.DeserializeObject<SplitProgressResponse>(progressStr);
                if (progressObj != null)
                {
                    progress = progressObj.Progress;
                    return true;
                }
            }
            catch
            {
                // Ignore invalid progress payload.
            }

            return false;
        }

        /// <summary>
        /// Reports the first value, the final 100%, and otherwise only rises of more than one
        /// point. Example: with 62.5 last reported, 63.4 is skipped and 63.6 is sent. A lower value
        /// is never sent except at 100%.
        /// </summary>
        private static bool ShouldUpdateProgress(int splitProgress, double lastReportedProgress, double currentVideoProgress)
        {
            if (splitProgress == 100)
            {
                return true;
            }

            if (lastReportedProgress < 0)
            {
                return true;
            }

            return currentVideoProgress > lastReportedProgress && (currentVideoProgress - lastReportedProgress) > 1;
        }

        /// <summary>
        /// Does nothing unless the token is cancelled; otherwise it logs and asks CBB to cancel
        /// transcoding with an empty callback. After cancellation it runs on every later callback,
        /// each time sending another cancel request.
        /// </summary>
        private static void CancelSplitIfRequested(CancellationTokenSource cancelToken, int index, int total)
        {
            if (!cancelToken.IsCancellationRequested)
            {
                return;
            }

            NLogHelper.LogInfo(LogModuleType.DISPATCH,
                $"VideoSplit: Cancellation requested in callback, index={index + 1}/{total}");
            CbbOfSpecMedia.Instance.nCancelMediaTranscoding(true, (cancelCode, cancelData) => { });
        }

        /// <summary>
        /// Checks cancellation first, so a cancelled token returns false even if the split
        /// finished, and the caller then reports Error_TransCodeCancel. After that, an incomplete
        /// wait and then a non-zero code each return false.
        /// </summary>
        private static bool EvaluateSplitCompletion(
            CancellationTokenSource cancelToken,
            bool splitCompleted,
            int splitCode,
            int splitFlag,
            int index,
            int total)
        {
            if (cancelToken.IsCancellationRequested)
            {
                NLogHelper.LogInfo(LogModuleType.DISPATCH,
                    $"VideoSplit: Cancellation requested after wait, index={index + 1}/{total}");
                return false;
            }

            if (!splitCompleted)
            {
                NLogHelper.LogError(LogModuleType.DISPATCH,
                    $"VideoSplit: Split wait timeout or failed, index={index + 1}/{total}, flag={splitFlag}, code={splitCode}");
                return false;
            }

            if (splitCode != 0)
            {
                NLogHelper.LogError(LogModuleType.DISPATCH,
                    $"VideoSplit: Split completed but with error code={splitCode}, index={index + 1}/{total}");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Derives the temporary split folder from the path GetVideoSplitPath builds with the temp
        /// flag. The file name given is used only to obtain a path whose directory is taken, so
        /// this is the folder MoveSegmentsToFinal moves from. Returns an empty string when the path
        /// has no directory.
        /// </summary>
        private static string GetVideoSplitOutputDir()
        {
            return Path.GetDirectoryName(CommonFolderHelper.GetVideoSplitPath("placeholder.tmp", true)) ?? string.Empty;
        }

        /// <summary>
        /// Result of BuildVideoSplitPreparationDecision. NonResolutionOverSpecMediaCount and
        /// NonResolutionOverSpecWidgetUuids hold the intersection with the split candidates.
        /// SplitCandidateCount and SplitCandidateWidgetUuids hold every candidate found from
        /// original widths.
        /// </summary>
        public sealed record VideoSplitPreparationDecision(
            int OverSpecProgramCount,
            int NonResolutionOverSpecMediaCount,
            int SplitCandidateCount,
            IReadOnlyCollection<string> NonResolutionOverSpecWidgetUuids,
            IReadOnlyCollection<string> SplitCandidateWidgetUuids);

        /// <summary>
        /// A widget to split and the width treated as its window: the widget's own rounded layout
        /// width for page widgets, or the container's width for widgets inside a container.
        /// </summary>
        private sealed record SplitCandidate(WidgetData Widget, int WindowWidth);

        /// <summary>
        /// Outcome of TryPrepareSplitInputs. NeedSplit matters only when Result is Success, and
        /// MediaInfo is either the parsed info or an empty one.
        /// </summary>
        private sealed record SplitPrepareResult(
            OverspecManager.OverSpecCode Result,
            MediaInfo MediaInfo,
            bool NeedSplit);

        /// <summary>
        /// Outcome of TryRunSplitCheck. MediaPath is the name sent to CBB, CheckReq is the request,
        /// and CheckRes is the response, or the request again on failure.
        /// </summary>
        private sealed record SplitCheckResult(
            OverspecManager.OverSpecCode Result,
            string MediaPath,
            MediaInfo CheckReq,
            MediaInfo CheckRes);

        /// <summary>
        /// Segments is an empty list whenever Result is not Success.
        /// </summary>
        private sealed record CalcSegmentsResult(
            OverspecManager.OverSpecCode Result,
            List<VideoSegment> Segments);

        /// <summary>
        /// ProgressBase and ProgressRange bound this split's share of the progress scale; Index and
        /// Total are carried alongside them.
        /// </summary>
        private sealed record SplitProgressRange(
            double ProgressBase,
            double ProgressRange,
            int Index,
            int Total);

        /// <summary>
        /// Per-video state passed from SplitSingleVideoAndWriteSegments to the skip-or-split step,
        /// including the progress bounds from CalculateSplitProgressRange.
        /// </summary>
        private sealed record SplitExecutionContext(
            WidgetData Widget,
            List<VideoSegment> Segments,
            CancellationTokenSource CancelToken,
            ProgressCallback? ProgressCallback,
            int Index,
            int Total,
            double ProgressBase,
            double ProgressRange);

        /// <summary>
        /// AllExist decides whether the split is skipped; ExistingCount is only logged.
        /// </summary>
        private sealed record SegmentExistenceCheckResult(
            bool AllExist,
            int ExistingCount);

        /// <summary>
        /// Shape of the nCalcSplitVideoInfoExp response: a segments array. The list starts empty,
        /// and callers still check it for null.
        /// </summary>
        private sealed class SplitSegmentsResponse
        {
            public List<VideoSegment> segments { get; set; } = new List<VideoSegment>();
        }

        /// <summary>
        /// Request body for nSplitVideoByInfoExp, built by BuildSplitInfoJson from the calculated
        /// segments.
        /// </summary>
        private sealed class SplitInfoRequest
        {
            public List<VideoSegment> segments { get; set; } = new List<VideoSegment>();
        }

        /// <summary>
        /// Everything ExecuteSplitByInfo needs: the input file, the temporary output folder, the
        /// split plan JSON, the token, the callback, and the progress bounds for this video.
        /// </summary>
        private sealed record SplitExecuteContext(
            string InputPath,
            string OutputDir,
            string SplitInfoJson,
            CancellationTokenSource CancelToken,
            ProgressCallback? ProgressCallback,
            int Index,
            int Total,
            double ProgressBase,
            double ProgressRange);

        /// <summary>
        /// Progress payload of the split callbacks, bound to lowercase JSON names by JsonProperty.
        /// Only Progress is read.
        /// </summary>
        private sealed class SplitProgressResponse
        {
            [JsonProperty("progress")]
            public int Progress { get; set; }

            [JsonProperty("segment")]
            public int Segment { get; set; }

            [JsonProperty("total")]
            public int Total { get; set; }

            [JsonProperty("message")]
            public string? Message { get; set; }
        }
    }
}
