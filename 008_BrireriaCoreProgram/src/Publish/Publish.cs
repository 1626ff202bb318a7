/*
 * Turns playlist and schedule models into device publish jobs. StartPublish only queues a
 * CustomTask that carries the model as JSON. PublishSchedule and PublishPlaylist take such JSON
 * and a device SN, look the device up, adapt play rules, and run picture and video over-spec
 * conversion. They then build protocol JSON files through ConvertProtocolFactory and hand
 * everything to PublishToDevice, or to PublishToJtDevice when
 * deviceModel.GetIsSupportProtocolDebugging() is true. The preview overload of PublishPlaylist
 * stops after writing the files and preparing media locally, and returns the planlist path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Config;
using Newtonsoft.Json;
using Brireria.Base.Log;
using Brireria.Base.Uitls;
using Brireria.Base.Utils.Helper;
using Brireria.Base.Utils.Models;
using brireria.Core.Device;
using brireria.Core.Device.Control.Publish;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using brireria.Core.Device.Model.Publish;
using brireria.Core.Device.Model.Publish.Enum;
using Brireria.Core.Program.Convert;
using Brireria.Core.Program.JtProgram;
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models;
using Brireria.Core.Program.Models.Enums;
using Brireria.Core.Program.Models.JsonModel;
using Brireria.Core.Program.Models.JsonModel.AnalogClockMedia;
using Brireria.Core.Program.Overspec;
using Brireria.Core.Program.ProgramCheck;
using Brireria.Core.TaskCenter;

namespace Brireria.Core.Program.Publish
{
    /// <summary>
    /// Every member is static and takes all its inputs as parameters, so calls share no state here
    /// beyond the singletons they reach, such as PublichTaskManager, DeviceManager and the list
    /// managers.
    /// </summary>
    public class Publish
    {
        /// <summary>
        /// 发布处理入口：根据 dataModel 真实类型自动路由
        /// </summary>
        /// <param name="deviceModel">设备信息</param>
        /// <param name="dataModel">数据模型（PlayListData / ScheduleData / 继承自这两个的子类）</param>
        /// <param name="batchId">发布批次 ID</param>
        public static void StartPublish(DeviceModel deviceModel, object dataModel, string batchId = "")
        {
            // Dispatches on the runtime type, and the playlist overload itself tests for the
            // JtPlayListData subtype. Any other type, including null, matches no case, so nothing
            // is queued and nothing is logged.
            switch (dataModel)
            {
                case PlayListData playListModel:
                    StartPublish(deviceModel, playListModel, batchId);
                    break;
                case ScheduleData scheduleModel:
                    StartPublish(deviceModel, scheduleModel, batchId);
                    break;
            }
        }

        /// <summary>
        /// 发布处理
        /// </summary>
        /// <param name="deviceModel">设备信息</param>
        /// <param name="playListModel">节目信息</param>
        /// <param name="batchId">发布批次ID</param>
        private static void StartPublish(DeviceModel deviceModel, PlayListData playListModel, string batchId = "")
        {
            // Each call builds a task with a new GUID, so publishing the same playlist twice
            // queues two independent tasks. The device is identified by Sn and AliasName, and
            // TaskName comes from the playlist.
            CustomTask task = new CustomTask(null)
            {
                TaskId = Guid.NewGuid().ToString(),
                TaskType = TaskType.publishCustomProgram,
                TaskTime = DateTime.Now,
                DeviceSn = deviceModel.Sn,
                DeviceName = deviceModel.AliasName,
                TaskName = playListModel.Name,
                BatchId = batchId,
            };
            // The JtPlayListData branch hands the serializer the derived type; every other
            // playlist goes through the plain PlayListData reference.
            if (playListModel is JtPlayListData jtPlayListModel)
            {
                task.TaskContent = Brireria.Base.Utils.Helper.iJsonConvert.SerializeObject(jtPlayListModel);
            }
            else
            {
                task.TaskContent = Brireria.Base.Utils.Helper.iJsonConvert.SerializeObject(playListModel);
            }

            // Only queues the task and returns; nothing is sent to the device within this call.
            PublichTaskManager.GetInstance().AddTask(task);
        }

        /// <summary>
        /// 发布处理
        /// </summary>
        /// <param name="deviceModel">设备信息</param>
        /// <param name="scheduleModel">节目单信息</param>
        /// <param name="batchId">发布批次ID</param>
        private static void StartPublish(DeviceModel deviceModel, ScheduleData scheduleModel, string batchId = "")
        {
            // Same shape as the playlist task, but typed publishSchedule, and the whole
            // ScheduleData is serialized without any subtype check.
            CustomTask task = new CustomTask(null)
            {
                TaskId = Guid.NewGuid().ToString(),
                TaskType = TaskType.publishSchedule,
                TaskTime = DateTime.Now,
                DeviceSn = deviceModel.Sn,
                DeviceName = deviceModel.AliasName,
                TaskName = scheduleModel.Name,
                TaskContent = Brireria.Base.Utils.Helper.iJsonConvert.SerializeObject(scheduleModel),
                BatchId = batchId,
            };


            PublichTaskManager.GetInstance().AddTask(task);
        }

        /// <summary>
        /// 下发节目单
        /// </summary>
        /// <param name="scheduleJson">节目单json</param>
        /// <param name="deviceSn">设备SN</param>
        /// <param name="cancelToken">取消Token</param>
        /// <param name="progressCallback">进度条上传Callback</param>
        /// <param name="requestCallback">下发节目后回调</param>
        /// <returns></returns>
        public static bool PublishSchedule(string scheduleJson, string deviceSn, CancellationTokenSource cancelToken,
            ProgressCallback progressCallback, RequestCallback requestCallback)
        {
            // Returns false when deserialization yields null, for example for the JSON text null.
            // A malformed string makes JsonConvert throw, and that exception is not caught here.
            var scheduledData = JsonConvert.DeserializeObject<ScheduleData>(scheduleJson);
            if (scheduledData == null)
            {
                NLogHelper.LogError(LogModuleType.TaskCenter, "ScheduleData convert not success.json=" + scheduleJson);
                return false;
            }

            DeviceModel? deviceModel = null;
            // An unknown SN leaves deviceModel null, and the method returns false before any
            // conversion or transcoding work starts.
            DeviceManager.Instance.QueryDeviceModelsBySn(deviceSn, out deviceModel);
            if (deviceModel == null)
            {
                NLogHelper.LogError(LogModuleType.TaskCenter, deviceSn + " not exsit");
                return false;
            }
            return PublishSchedule(scheduledData, deviceModel, cancelToken, progressCallback, requestCallback);
        }

        /// <summary>
        /// 下发节目单到已查到的设备
        /// </summary>
        public static bool PublishSchedule(ScheduleData scheduledData, DeviceModel deviceModel, CancellationTokenSource cancelToken,
            ProgressCallback progressCallback, RequestCallback requestCallback)
        {
            // Resolves the schedule into its concrete playlists for this device. A false return or
            // a null list both abort with false, and requestCallback is not invoked in that case.
            if (!NormalSingleton<ScheduleListManager>.Instance.GetPlaylistByScheduleModel(scheduledData, deviceModel,
                out var playlists) || playlists == null)
            {
                NLogHelper.LogError(LogModuleType.TaskCenter, "GetPlaylistByScheduleModel empty");
                return false;
            }

            // Pictures are converted first, then videos. The video step receives the cancel token
            // and progress callback, and writes a reason into des when it does not succeed.
            OverspecManager overspecManager = new OverspecManager();
            overspecManager.PicTranscodingProtocolConversion(playlists);
            var des = string.Empty;
            OverspecManager.OverSpecCode overspecHandleResult =
                overspecManager.VideoTranscodingProtocolConversion(playlists, deviceModel, cancelToken,
                    progressCallback, ref des);
            // On any outcome other than Success, des goes to requestCallback with CodeData.ERR and
            // the method returns true. The failure therefore reaches the caller only through the
            // callback, not through the boolean.
            if (overspecHandleResult != OverspecManager.OverSpecCode.Success)
            {
                if (requestCallback != null)
                {
                    requestCallback(ResultData<string>.Create(CodeData.ERR, des, null));
                }

                return true;
            }
            
            //发布过程转码完成后更新进度条
            if (progressCallback != null)
            {
                // Reports running with a value of 0 once the transcoding step has finished.
                progressCallback(CustomTaskStatus.running, 0);
            }

            // Sizes are refreshed after transcoding and before they are summed, so FileSize
            // reflects the files that will actually be sent. Example: playlists whose own sizes
            // are 10 MB and 5 MB give a schedule FileSize of 15 MB.
            OverspecManager.RefreshPlayListFileSizesAfterTranscoding(playlists);
            scheduledData.FileSize = playlists.Sum(p => p.GetOwnFileSize(p));
            
            // desUnit is filled by ToJson with the media and font files the protocol references.
            // It later becomes mediaList in PublishToDevice, where every entry must exist on disk.
            var desUnit = new List<DesUnit>();
            var convertToJsonFile = new ConvertToJsonFile();
            var convertProtocol =
                ConvertProtocolFactory.CreateProtocolConvert(ProtocolType.Normal);
            // The point-to-point conversion is applied to each playlist before ToJson, so the
            // schedule protocol is built from the converted playlists.
            foreach (var playList in playlists)
            {
                convertProtocol.PointToPointConverter(playList, deviceModel);
            }

            var pageThumbnailList = new List<brireria.Core.Device.Model.Publish.FileInfo>();
            // The schedule overload of ToJson builds the schedule form from all playlists at once.
            // Thumbnails and media are collected into pageThumbnailList and desUnit.
            var planlistData = convertProtocol.ToJson(scheduledData, deviceModel, playlists, ref desUnit, null,
                pageThumbnailList, isPlay: true);
            // A null planlist means no protocol could be produced, so the method returns false
            // without contacting the device.
            if (planlistData == null)
            {
                NLogHelper.LogError(LogModuleType.TaskCenter, "planlistData == null");
                return false;
            }

            // Writes the planlist to disk. PublishToDevice resolves the files listed in the
            // planlist relative to this path's directory.
            var planlistFilePath = convertToJsonFile.WriteConvertProtocolToFile(planlistData);
            //发布核心
            var programInfoData = new programInfoData
            {
                uuid = scheduledData.Uuid.ToString(),
                programName = scheduledData.Name,
                isSchedule = true,
                size = scheduledData.FileSize
            };
            // For schedules only uuid, name, the schedule flag and the summed size are filled in;
            // duration, dimensions and publish time keep their defaults. No SolutionType is
            // passed, so the default applies.
            return PublishToDevice(deviceModel, planlistFilePath, planlistData, pageThumbnailList, desUnit,
                programInfoData,
                cancelToken, progressCallback, requestCallback);
        }

        /// <summary>
        /// Returns the planlist file path, or an empty string when the copy or the protocol
        /// conversion yields nothing. Fonts are reported through priviewFonts, other media is
        /// placed in the local media folder, and nothing is sent to a device.
        /// </summary>
        public static string PublishPlaylist(PlayListData playListModel, DeviceModel deviceModel,
            PriviewFonts priviewFonts, bool isPreview)
        {
            // Without preview, the caller's own playlist object is modified below: the super-wide
            // flag and the play rules are written into it.
            var data = playListModel;

            if (isPreview)
            {
                // Preview works on the result of CopyObject; if that result is null, an empty
                // string is returned at once.
                data = playListModel.CopyObject<PlayListData>();
                if (data == null)
                {
                    return string.Empty;
                }

                foreach (var sceneData in data.SceneItems)
                {
                    // Each scene's constraints are replaced by a single one spanning a very wide
                    // time window, with a cron listing all seven weekdays, so the preview is not
                    // held back by the scene's own schedule.
                    sceneData.Constraints = new List<Constraints>
                    {
                        new()
                        {
                            StartTime = "1970-01-01T00:00:00Z+08:00",
                            EndTime = "4012-01-01T24:00:00Z+08:00",
                            Cron = new List<string> { "0 0 0 ? * 1,2,3,4,5,6,7" }
                        }
                    };
                }

                // Width, Height and IsSuperWideScreen are reassigned from the source playlist onto
                // the copy before PreviewCovert runs.
                data.IsSuperWideScreen = playListModel.IsSuperWideScreen;
                data.Height = playListModel.Height;
                data.Width = playListModel.Width;

                Preview.PreviewCovert(data);
            }

            // Whatever value was set before, the super-wide flag is finally taken from what the
            // device supports, for both preview and non-preview calls.
            data.IsSuperWideScreen = NormalSingleton<PlayListManager>.Instance.IsSupportSuperWideScreen(deviceModel);
            
            // 预览时：处理按时长播放规则，根据设备类型进行转换
            if (data?.SceneItems != null)
            {
                // A missing config at any level of the chain counts as no support for
                // duration-based play.
                bool isDeviceSupportDuration = deviceModel?.SFConfig?.ConfigInfo?.PlayManager?.IsSupportPageDuration ?? false;
                NLogHelper.LogDebug(LogModuleType.TaskCenter, $"{deviceModel?.Sn} 预览发布,设备是否支持按时长播放: {isDeviceSupportDuration}");
                
                foreach (var sceneData in data.SceneItems)
                {
                    if (sceneData != null && sceneData.Page != null)
                    {
                        // A null rule is treated as TIMES; for example, Rules null gives an
                        // originalRule of TIMES. The converted rule is written back only when it
                        // differs from the original.
                        var originalRule = sceneData.Rules ?? "TIMES";
                        
                        // 根据设备类型确定实际使用的规则
                        string actualRule = Utils.ConvertRuleForDevice(originalRule, isDeviceSupportDuration);

                        bool isDurationRule = Utils.IsDurationRule(actualRule);
                        NLogHelper.LogDebug(LogModuleType.TaskCenter, $"{deviceModel?.Sn} 预览 页面 {sceneData.Page.Name} (UUID: {sceneData.Uuid}) 播放规则: {originalRule} -> {actualRule} (按时长播放: {isDurationRule})");
                        
                        // 如果规则发生了转换，更新场景项的规则
                        if (originalRule != actualRule)
                        {
                            NLogHelper.LogInfo(LogModuleType.TaskCenter, $"{deviceModel?.Sn} 预览 页面 {sceneData.Page.Name} (UUID: {sceneData.Uuid}) 规则已转换: {originalRule} -> {actualRule} (设备支持按时长播放: {isDeviceSupportDuration})");
                            sceneData.Rules = actualRule;
                        }
                        
                        // 设备不支持按时长播放时，改为按次数播放
                        if (isDurationRule && !isDeviceSupportDuration)
                        {
                            // In preview, a duration rule on a device without duration support
                            // becomes TIMES with RepeatCount 1. Unlike the device path, widget
                            // durations are not adjusted here.
                            string originalRulesType = sceneData.Rules;
                            sceneData.Rules = "TIMES";
                            sceneData.RepeatCount = 1; // 每个场景只播放一遍
                            NLogHelper.LogInfo(LogModuleType.TaskCenter, $"{deviceModel?.Sn} 预览 页面 {sceneData.Page.Name} (UUID: {sceneData.Uuid}) 播放规则已修改: {(originalRulesType)} -> TIMES，RepeatCount = 1");
                        }
                    }
                }
            }
            
            var desUnit = new List<DesUnit>();
            var convertToJsonFile = new ConvertToJsonFile();
            // 预览发布只支持点对点协议
            var convertProtocol =
                ConvertProtocolFactory.CreateProtocolConvert(ProtocolType.Normal);

            // The playlist overload of ToJson fills desUnit with the referenced media and fonts.
            // No thumbnail list is supplied, and the isPreview flag is passed through.
            var planlistData = convertProtocol.ToJson(data, deviceModel, ref desUnit, null, null, isPreview: isPreview);
            if (planlistData == null)
            {
                NLogHelper.LogError(LogModuleType.TaskCenter, "planlistData == null");
                return "";
            }

            //结果返回路径
            var planlistFilePath = convertToJsonFile.WriteConvertProtocolToFile(planlistData);
            // Fonts are not copied; they are reported through priviewFonts with their name and
            // source path. Every other media file is copied into the media folder under its
            // FileName.
            if (desUnit.Count > 0)
            {
                try
                {
                    foreach (var item in desUnit)
                    {
                        if (item.Type == MediaTypeEnum.FONT.ToString())
                        {
                            priviewFonts.FontInfos.Add(new FontInfo()
                            {
                                FontName = item.Name,
                                FontPath = item.Url
                            });
                        }
                        else
                        {
                            var mediaResPath = CommonFolderHelper.GetMediaPath(item.FileName, "");
                            // Only the existence of the target name is checked, so an existing
                            // file with the same FileName is reused and not overwritten.
                            if (!System.IO.File.Exists(mediaResPath))
                            {
                                FileManager.CopyFile(item.Url, mediaResPath);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // An exception stops the remaining copies but is only logged, and the planlist
                    // path is still returned.
                    NLogHelper.LogError("发布核心接口异常,Media复制", e);
                }
            }

            return planlistFilePath;
        }

        /// <summary>
        /// 下发节目
        /// </summary>
        /// <param name="playListJson">节目json</param>
        /// <param name="deviceSn">设备SN</param>
        /// <param name="cancelToken">取消Token</param>
        /// <param name="progressCallback">进度条上传Callback</param>
        /// <param name="requestCallback">下发节目后回调</param>
        /// <param name="SolutionType">协议类型，无文本/有文本</param>
        /// <returns></returns>
        public static bool PublishPlaylist(string playListJson, string deviceSn, CancellationTokenSource cancelToken,
            ProgressCallback progressCallback, RequestCallback requestCallback,
            SolutionType SolutionType = SolutionType.SolutionNoText)
        {
            NLogHelper.LogDebug(LogModuleType.TaskCenter, deviceSn + " 节目发布");
            var playlistData = JsonConvert.DeserializeObject<PlayListData>(playListJson);
            if (playlistData == null)
            {
                NLogHelper.LogError(LogModuleType.TaskCenter, "PlayListData convert not success.json=" + playListJson);
                return false;
            }

            DeviceModel? deviceModel = null;
            DeviceManager.Instance.QueryDeviceModelsBySn(deviceSn, out deviceModel);
            if (deviceModel == null)
            {
                NLogHelper.LogError(LogModuleType.TaskCenter, deviceSn + " not exsit");
                return false;
            }
            
            // The super-wide flag comes from the device's capabilities, not from the incoming
            // JSON.
            playlistData.IsSuperWideScreen =
                NormalSingleton<PlayListManager>.Instance.IsSupportSuperWideScreen(deviceModel);
  
            var convertToJsonFile = new ConvertToJsonFile();

            var convertProtocol =
                ConvertProtocolFactory.CreateProtocolConvert(ProtocolType.Normal);
            // An empty playlist is reported to requestCallback with a localized message, and the
            // method returns true, the same convention as the over-spec failure below. In this
            // method false comes only from input, lookup, protocol and JT translation failures.
            if (ProgramCheckManager.GetInstance().IsPlayListEmpty(playlistData))
            {
                NLogHelper.LogDebug("playListModel is empty");
                if (requestCallback != null)
                {
                    requestCallback(ResultData<string>.Create(CodeData.ERR, ResourceDictionaryManager.GetResource("TaskCenter_Failed_PlaylistEmpty"), null));
                }

                return true;
            }

            NLogHelper.LogDebug(LogModuleType.TaskCenter, deviceSn + " 节目发布,判断是否空节目完成");
            // The point-to-point conversion runs before the rule handling and before transcoding,
            // so both of those steps see the converted playlist.
            convertProtocol.PointToPointConverter(playlistData, deviceModel);
            NLogHelper.LogDebug(LogModuleType.TaskCenter, deviceSn + " 节目发布,点对点协议转换");
            
            // 下发时：处理按时长播放规则，根据设备类型进行转换和兼容处理
            if (playlistData?.SceneItems != null)
            {
                bool isDeviceSupportDuration = deviceModel?.SFConfig?.ConfigInfo?.PlayManager?.IsSupportPageDuration ?? false;
                NLogHelper.LogDebug(LogModuleType.TaskCenter, $"{deviceSn} 节目发布,设备是否支持按时长播放: {isDeviceSupportDuration}");
                
                foreach (var sceneData in playlistData.SceneItems)
                {
                    if (sceneData != null && sceneData.Page != null)
                    {
                        // Applies the same rule normalization as the preview path, but for devices
                        // without duration support it also rewrites widget durations.
                        var originalRule = sceneData.Rules ?? "TIMES";
                        
                        // 根据设备类型确定实际使用的规则
                        string actualRule = Utils.ConvertRuleForDevice(originalRule, isDeviceSupportDuration);

                        bool isDurationRule = Utils.IsDurationRule(actualRule);
                        NLogHelper.LogDebug(LogModuleType.TaskCenter, $"{deviceSn} 页面 {sceneData.Page.Name} (UUID: {sceneData.Uuid}) 播放规则: {originalRule} -> {actualRule} (按时长播放: {isDurationRule})");
                        
                        // 如果规则发生了转换，更新场景项的规则
                        if (originalRule != actualRule)
                        {
                            NLogHelper.LogInfo(LogModuleType.TaskCenter, $"{deviceSn} 页面 {sceneData.Page.Name} (UUID: {sceneData.Uuid}) 规则已转换: {originalRule} -> {actualRule} (设备支持按时长播放: {isDeviceSupportDuration})");
                            sceneData.Rules = actualRule;
                        }
                        
                        // 根据最终规则处理页面和组件的播放时间
                        if (!isDurationRule)
                        {
                            // 按次数播放：无需处理
                            NLogHelper.LogDebug(LogModuleType.TaskCenter, $"{deviceSn} 页面 {sceneData.Page.Name} (UUID: {sceneData.Uuid}) 使用按次数播放规则（TIMES），无需处理");
                        }
                        else if (isDeviceSupportDuration)
                        {
                            // 按时长播放 + 新设备：正常下发，不需要修改任何时间
                            NLogHelper.LogDebug(LogModuleType.TaskCenter, $"{deviceSn} 页面 {sceneData.Page.Name} (UUID: {sceneData.Uuid}) 新版本设备，支持按时长播放，正常下发（规则: {actualRule}）");
                        }
                        else
                        {
                            // 按时长播放 + 旧设备：转换为按次数播放，并修改媒体播放时间
                            NLogHelper.LogInfo(LogModuleType.TaskCenter, $"{deviceSn} 页面 {sceneData.Page.Name} (UUID: {sceneData.Uuid}) 旧版本设备，不支持按时长播放，转换为按次数播放");
                            
                            // 将规则从 DURATION 改为 TIMES，每个场景只播放一遍
                            string originalRulesType = sceneData.Rules;
                            // A device without duration support gets a single TIMES pass per
                            // scene. For single-widget windows, the page Duration is then copied
                            // into the widget below.
                            sceneData.Rules = "TIMES";
                            sceneData.RepeatCount = 1; // 每个场景只播放一遍
                            NLogHelper.LogInfo(LogModuleType.TaskCenter, $"{deviceSn} 页面 {sceneData.Page.Name} (UUID: {sceneData.Uuid}) 播放规则已修改: {(originalRulesType)} -> TIMES");

                            // 参考 TLS 播放器认定条件，只有同时满足以下条件，才将播放时长修改为媒体自身的播放时长：
                            // 1. 页面只有一个媒体窗口
                            // 2. 该媒体窗口里（通过组件数量体现）只有一个媒体节目
                            if (sceneData.Page.WidgetContainers != null)
                            {
                                // Only containers holding exactly one widget are changed. Example:
                                // a page with one container of one widget and another of three
                                // widgets; only the lone widget gets the scene Duration, say 15000
                                // ms. A null scene Duration leaves every widget unchanged.
                                foreach (var wc in sceneData.Page.WidgetContainers)
                                {
                                    if (wc?.Contents?.Widgets != null)
                                    {
                                        int widgetsCountInWindow = wc.Contents.Widgets.Count;
                                        if (widgetsCountInWindow == 1)
                                        {
                                            var widget = wc.Contents.Widgets[0];
                                            if (widget != null)
                                            {
                                                if (sceneData.Duration != null)
                                                {
                                                    var oldValue = widget.Duration;
                                                    var newValue = sceneData.Duration.Value;
                                                    widget.Duration = newValue;
                                                    NLogHelper.LogInfo(LogModuleType.TaskCenter, $"{deviceSn} 页面 {sceneData.Page.Name} (UUID: {sceneData.Uuid}) 单媒体窗口 (容器UUID: {wc.Uuid}, 窗口内媒体数量: {widgetsCountInWindow}) 组件 {widget.Name} (UUID: {widget.Uuid}) 播放时长已修改: {oldValue}ms -> {newValue}ms (页面播放时长)");
                                                }
                                            }
                                        }
                                        else
                                        {
                                            NLogHelper.LogDebug(LogModuleType.TaskCenter, $"{deviceSn} 页面 {sceneData.Page.Name} (UUID: {sceneData.Uuid}) 多媒体窗口 (容器UUID: {wc.Uuid}, 窗口内媒体数量: {widgetsCountInWindow})，跳过");
                                        }
                                    }
                                }
                            }
                            else
                            {
                                NLogHelper.LogDebug(LogModuleType.TaskCenter, $"{deviceSn} 页面 {sceneData.Page.Name} (UUID: {sceneData.Uuid}) 没有组件容器");
                            }
                            
                            // 如果页面没有 WidgetContainers，但有直接挂载的媒体（Page.Widgets），
                            // 这些媒体会在协议转换阶段自动被转换为 WidgetContainer，无需在此处理
                            if (sceneData.Page.Widgets != null && sceneData.Page.Widgets.Count > 0)
                            {
                                NLogHelper.LogDebug(LogModuleType.TaskCenter, $"{deviceSn} 页面 {sceneData.Page.Name} (UUID: {sceneData.Uuid}) 检测到直接挂载的媒体（Page.Widgets 数量: {sceneData.Page.Widgets.Count}），这些媒体将在协议转换阶段自动转换为 WidgetContainer，无需在此处理");
                            }
                        }
                    }
                }
            }
            NLogHelper.LogDebug(LogModuleType.TaskCenter, deviceSn + " 节目发布,旧版本设备兼容处理完成");

            NLogHelper.LogDebug(LogModuleType.TaskCenter, deviceSn + " 节目发布,判断是否超带载完成");
            NLogHelper.LogDebug(LogModuleType.TaskCenter, deviceSn + " 节目发布,段落对其协议转换");

            // Each over-spec step gets its own one-element list holding the same playlistData
            // reference.
            OverspecManager overspecManager = new OverspecManager();
            overspecManager.PicTranscodingProtocolConversion(new List<PlayListData> { playlistData });
            var des = string.Empty;
            OverspecManager.OverSpecCode overspecHandleResult =
                overspecManager.VideoTranscodingProtocolConversion(new List<PlayListData> { playlistData }, deviceModel, cancelToken,
                    progressCallback, ref des);
            // A result other than Success sends des to requestCallback and returns true, as in the
            // schedule path.
            if (overspecHandleResult != OverspecManager.OverSpecCode.Success)
            {
                if (requestCallback != null)
                {
                    requestCallback(ResultData<string>.Create(CodeData.ERR, des, null));
                }

                return true;
            }

            //发布过程转码完成后更新进度条
            if (progressCallback != null)
            {
                progressCallback(CustomTaskStatus.running, 0);
            }

            // Sizes are refreshed before ToJson runs and before OwnFileSize is read into
            // programInfoData.
            OverspecManager.RefreshPlayListFileSizesAfterTranscoding(new List<PlayListData> { playlistData });
            NLogHelper.LogDebug(LogModuleType.TaskCenter, deviceSn + " 节目发布,视频超规格转码协议转换");

            NLogHelper.LogDebug(LogModuleType.TaskCenter, deviceSn + " 节目发布,针对文件路径去重");
            var pageThumbnailList = new List<brireria.Core.Device.Model.Publish.FileInfo>();
            var desUnit = new List<DesUnit>();
            bool isHandleImportantTask = false;
            // isHandleImportantTask is true only when SFConfig is set and ProgramImport is off;
            // with SFConfig null it stays false.
            if (deviceModel.SFConfig != null && !deviceModel.SFConfig.ConfigInfo.PlayManager.ProgramImport)
            {
                isHandleImportantTask = true;
            }

            // Unlike the preview call, thumbnails are collected into pageThumbnailList here, and
            // isHandleImportantTask is passed to ToJson.
            var planlistData = convertProtocol.ToJson(playlistData, deviceModel, ref desUnit, null,
                pageThumbnailList, false, isHandleImportantTask);
            if (planlistData == null)
            {
                NLogHelper.LogError(LogModuleType.TaskCenter, "planlistData == null");
                return false;
            }

            var planlistFilePath = convertToJsonFile.WriteConvertProtocolToFile(planlistData);
            NLogHelper.LogDebug(LogModuleType.TaskCenter,
                deviceSn + " 节目发布，生成协议文件路径：" + planlistFilePath);

            // 交规新版本协议
            if (deviceModel.GetIsSupportProtocolDebugging())
            {
                // On this path the playlist is translated into a traffic-protocol program sized to
                // its Width and Height cast to int. The planlist file written above is not sent.
                JtProgram.JtProgram program =
                    new JtProgram.JtProgram((int)playlistData.Width, (int)playlistData.Height);

                JtTranslatorCode translatorCode = program.ToTrafficModel(playlistData);
                // The JT-specific fields come from deserializing the original JSON again, so the
                // changes made to playlistData above do not appear in jtData. The translation
                // itself, however, used playlistData.
                var jtData = JsonConvert.DeserializeObject<JtPlayListData>(playListJson);
                if (translatorCode != JtTranslatorCode.Success || jtData == null)
                {
                    NLogHelper.LogError(LogModuleType.TaskCenter, $"JtProgram.ToTrafficModel error:{translatorCode}");
                    return false;
                }

                // Analog clock use is detected by a plain substring search for the media type name
                // in the raw JSON. When it is found, the fixed clock images are added to the media
                // to send.
                if (playListJson.Contains(MediaTypeEnum.ANALOG_CLOCK.ToString()))
                {
                    // 钟表媒体资源
                    desUnit.AddRange(GetAnalogClockMediaList());
                }

                // For a partial update, PartialUpdateID replaces JTProgramId before sending, and
                // the same flag is passed on to PublishToJtDevice.
                if (jtData.IsPartialUpdate)
                {
                    jtData.JTProgramId = jtData.PartialUpdateID;
                }

                // The protocol text comes from ToTrafficProtocol, which is read only after
                // ToTrafficModel has returned Success.
                return PublishToJtDevice(deviceModel, jtData.JTProgramId, program.ToTrafficProtocol(),
                    jtData.IsPartialUpdate,
                    desUnit, cancelToken, progressCallback, requestCallback);
            }

            // publishTime is the number of milliseconds since an epoch of Local kind, so
            // subtracting it from DateTime.Now applies no time-zone shift. Example: 2.5 s after
            // that instant gives 2500.
            var programInfoData = new programInfoData
            {
                uuid = playlistData.Uuid,
                size = System.Convert.ToInt64(playlistData.OwnFileSize),
                duration = playlistData.TotalDuration,
                programName = playlistData.Name,
                width = System.Convert.ToInt32(playlistData.Width),
                height = System.Convert.ToInt32(playlistData.Height),
                publishTime = (long)(DateTime.Now - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Local)).TotalMilliseconds,
                isSchedule = false,
            };

            NLogHelper.LogDebug(LogModuleType.TaskCenter, deviceSn + " 节目发布，调用发布接口");
            // Only this path forwards SolutionType to PublishToDevice; the schedule path uses the
            // default.
            return PublishToDevice(deviceModel, planlistFilePath, planlistData, pageThumbnailList, desUnit,
                programInfoData,
                cancelToken, progressCallback, requestCallback, SolutionType);
        }

        // 钟表媒体资源(固定)
        private static List<DesUnit> GetAnalogClockMediaList()
        {
            // Paths are built under AnalogClock.BackgroundImgPath with a backslash separator. Each
            // entry carries a fixed MD5 and byte size, so GetItemSize returns those values instead
            // of reading the files, and PublishToJtDevice's check that Size is non-null passes.
            var imgPath = AnalogClock.BackgroundImgPath + @"\";
            return new List<DesUnit>
            {
                new DesUnit
                {
                    // No entry sets Type, so publishing treats them all as media files rather than
                    // fonts. The hour-hand and minute-hand entries carry the same MD5 and size.
                    Url = imgPath + "clock01.png",
                    Md5 = "43c99f1db285a46d33a240b4d703a00b",
                    Size = 27227
                },
                new DesUnit
                {
                    Url = imgPath + "clock02.png",
                    Md5 = "596fdd3764d41c4c3ae7244a17250dd9",
                    Size = 52445
                },
                new DesUnit
                {
                    Url = imgPath + "clock03.png",
                    Md5 = "44867b1f8b7e96134571eeee0176373c",
                    Size = 57989
                },
                new DesUnit
                {
                    Url = imgPath + "clock04.png",
                    Md5 = "fd4aa7f5d4878c734b4abac5d6e3f9f0",
                    Size = 62808
                },
                new DesUnit
                {
                    Url = imgPath + "hHand.png",
                    Md5 = "a28c1b41fcced9785921c82b60724908",
                    Size = 2821
                },
                new DesUnit
                {
                    Url = imgPath + "mHand.png",
                    Md5 = "a28c1b41fcced9785921c82b60724908",
                    Size = 2821
                },
                new DesUnit
                {
                    Url = imgPath + "sHand.png",
                    Md5 = "7a7d29f8d0a0ed44a90b0cf1e3aa2c4e",
                    Size = 3008
                }
            };
        }

        /// <summary>
        /// 发布到设备
        /// </summary>
        /// <param name="deviceModel">设备信息</param>
        /// <param name="planlistFilePath">planlist路径</param>
        /// <param name="planlistData">planlist对象</param>
        /// <param name="pageThumbnailList">页面缩略图集合</param>
        /// <param name="mediaList">媒体资源</param>
        /// <param name="programInfoData">节目信息</param>
        /// <param name="cancelToken">取消Token</param>
        /// <param name="progressCallback">进度条上传Callback</param>
        /// <param name="requestCallback">下发节目后回调</param>
        /// <param name="SolutionType">协议类型</param>
        /// <returns></returns>
        public static bool PublishToDevice(DeviceModel deviceModel, string planlistFilePath, Planlist PlanlistData,
            List<brireria.Core.Device.Model.Publish.FileInfo> pageThumbnailList, List<DesUnit> mediaList,
            programInfoData programInfoData, CancellationTokenSource cancelToken, ProgressCallback progressCallback,
            RequestCallback requestCallback, brireria.Core.Device.Model.Publish.Enum.SolutionType SolutionType =
                brireria.Core.Device.Model.Publish.Enum.SolutionType.SolutionNoText)
        {
            // Every file named in the planlist is resolved relative to this directory, so ToJson
            // must have written those files beside the planlist.
            var programPath = Path.GetDirectoryName(planlistFilePath);
            if (programPath == null)
            {
                NLogHelper.LogError(LogModuleType.TaskCenter, "PublishToDevice programPath == null " + planlistFilePath);
                return false;
            }

            var fileDetailInfos = new List<FileDetailInfo>();
            if (!File.Exists(planlistFilePath))
            {
                NLogHelper.LogError(LogModuleType.TaskCenter, "Planlist json not exsit");
                return false;
            }

            // The planlist itself is the first entry, with its MD5 and size computed from disk.
            fileDetailInfos.Add(new FileDetailInfo(FileType.PlanlistFile, new brireria.Core.Device.Model.Publish.FileInfo(
                planlistFilePath,
                FileManager.GetMD5WithFilePath(planlistFilePath, false),
                FileHelper.GetFileSize(planlistFilePath)
            )));

            // Each list in the planlist names a file next to the planlist, and any missing file
            // aborts with false before the device is contacted. Schedule constraints, play
            // solutions, play relations, playlists and audio lists are all tagged ConstraintFile.
            foreach (var desUnit in PlanlistData.ScheduleConstraints)
            {
                var filePath = Path.Combine(programPath, desUnit.FileName);
                if (!File.Exists(filePath))
                {
                    NLogHelper.LogError(LogModuleType.TaskCenter, "ScheduleConstraints json not exsit");
                    return false;
                }

                fileDetailInfos.Add(new FileDetailInfo(FileType.ConstraintFile, new brireria.Core.Device.Model.Publish.FileInfo(
                    filePath,
                    FileManager.GetMD5WithFilePath(filePath, false),
                    FileHelper.GetFileSize(filePath))));
            }

            foreach (var desUnit in PlanlistData.PlaySolutions)
            {
                var filePath = Path.Combine(programPath, desUnit.FileName);
                if (!File.Exists(filePath))
                {
                    NLogHelper.LogError(LogModuleType.TaskCenter, "PlaySolutions json not exsit");
                    return false;
                }

                fileDetailInfos.Add(new FileDetailInfo(FileType.ConstraintFile, new brireria.Core.Device.Model.Publish.FileInfo(
                    filePath,
                    FileManager.GetMD5WithFilePath(filePath, false),
                    FileHelper.GetFileSize(filePath))));
            }


            foreach (var desUnit in PlanlistData.PlayRelations)
            {
                var filePath = Path.Combine(programPath, desUnit.FileName);
                if (!File.Exists(filePath))
                {
                    NLogHelper.LogError(LogModuleType.TaskCenter, "PlayRelations json not exsit");
                    return false;
                }

                fileDetailInfos.Add(new FileDetailInfo(FileType.ConstraintFile, new brireria.Core.Device.Model.Publish.FileInfo(
                    filePath,
                    FileManager.GetMD5WithFilePath(filePath, false),
                    FileHelper.GetFileSize(filePath))));
            }

            foreach (var desUnit in PlanlistData.Playlists)
            {
                var filePath = Path.Combine(programPath, desUnit.FileName);
                if (!File.Exists(filePath))
                {
                    NLogHelper.LogError(LogModuleType.TaskCenter, "Playlists json not exsit");
                    return false;
                }

                fileDetailInfos.Add(new FileDetailInfo(FileType.ConstraintFile, new brireria.Core.Device.Model.Publish.FileInfo(
                    filePath,
                    FileManager.GetMD5WithFilePath(filePath, false),
                    FileHelper.GetFileSize(filePath))));
            }

            foreach (var desUnit in PlanlistData.Audiolists)
            {
                var filePath = Path.Combine(programPath, desUnit.FileName);
                if (!File.Exists(filePath))
                {
                    NLogHelper.LogError(LogModuleType.TaskCenter, "Audiolists json not exsit");
                    return false;
                }

                // Audio list entries are added with a size of 0 rather than their size on disk.
                fileDetailInfos.Add(new FileDetailInfo(FileType.ConstraintFile, new brireria.Core.Device.Model.Publish.FileInfo(
                    filePath,
                    FileManager.GetMD5WithFilePath(filePath, false),
                    0)));
            }

            // Thumbnails reuse the path, MD5, size and name already recorded in their FileInfo;
            // only their existence is checked again.
            foreach (var tmp in pageThumbnailList)
            {
                var filePath = tmp.Path;
                if (!File.Exists(filePath))
                {
                    NLogHelper.LogError(LogModuleType.TaskCenter, filePath + " json not exsit");
                    return false;
                }

                fileDetailInfos.Add(new FileDetailInfo(FileType.PageThumbnail,
                    new brireria.Core.Device.Model.Publish.FileInfo(tmp.Path, tmp.MD5, tmp.FileSize, tmp.Name)));
            }

            // Every media path must exist locally. A missing one is logged with its type, MD5 and
            // whether the path lies under VideoConvertFile, and false is returned.
            foreach (var item in mediaList)
            {
                var url = item.Url;
                if (!File.Exists(url))
                {
                    bool isVideoConvertCache = url.Contains("VideoConvertFile", StringComparison.OrdinalIgnoreCase);
                    NLogHelper.LogError(LogModuleType.TaskCenter,
                        $"{deviceModel.Sn} 节目发布，媒体文件不存在，type={item.Type}, md5={item.Md5}, fileName={item.FileName}, path={url}, isVideoConvertCache={isVideoConvertCache}");
                    return false;
                }

                if (item.Type == MediaTypeEnum.FONT.ToString())
                {
                    fileDetailInfos.Add(new FileDetailInfo(FileType.Font,
                        new brireria.Core.Device.Model.Publish.FileInfo(item.Url, item.Md5, GetItemSize(item), item.Name)));
                }
                else
                {
                    // Media files get a target name made of the MD5 plus the local extension; for
                    // example, MD5 abc and clip.mp4 give abc.mp4. Fonts keep their Name.
                    fileDetailInfos.Add(new FileDetailInfo(FileType.MediaFile,
                        new brireria.Core.Device.Model.Publish.FileInfo(item.Url, item.Md5, GetItemSize(item),
                            item.Md5 + Path.GetExtension(item.Url))));
                }
            }

            NLogHelper.LogDebug(LogModuleType.TaskCenter, deviceModel.Sn + " 节目发布，调用设备发布接口");
            // A null PublishRepository returns false. Otherwise Publish is called and true is
            // returned, so the outcome of the transfer reaches the caller only through
            // progressCallback and requestCallback.
            var deviceControlRepositories = new DeviceControlRepositories(deviceModel);
            if (deviceControlRepositories.PublishRepository == null)
            {
                NLogHelper.LogDebug(LogModuleType.TaskCenter, deviceModel.Sn + " 节目发布，PublishRepository == null");
                return false;
            }

            deviceControlRepositories.PublishRepository?.Publish(progressCallback, requestCallback, fileDetailInfos,
                new PublishRequest(programInfoData) { SolutionType = SolutionType }, cancelToken);
            return true;
        }

        /// <summary>
        /// Example: a Size of 4096 returns 4096 without touching the disk, while a null Size reads
        /// the file length at item.Url.
        /// </summary>
        private static long GetItemSize(DesUnit item)
        {
            // 媒体未携带文件大小时，按本地文件实际大小补齐。
            return item.Size ?? FileHelper.GetFileSize(item.Url);
        }

        /// <summary>
        /// 发布到交规设备
        /// </summary>
        /// <param name="deviceModel">设备信息</param>
        /// <param name="jtProgramId">交通部协议节目ID</param>
        /// <param name="context">交通部协议节目内容</param>
        /// <param name="isPartiallyPublish"></param>
        /// <param name="mediaList">媒体资源</param>
        /// <param name="cancelToken">取消Token</param>
        /// <param name="progressCallback">进度条上传Callback</param>
        /// <param name="requestCallback">下发节目后回调</param>
        /// <returns></returns>
        public static bool PublishToJtDevice(DeviceModel deviceModel, int jtProgramId, string context,
            bool isPartiallyPublish, List<DesUnit> mediaList, CancellationTokenSource cancelToken,
            ProgressCallback progressCallback, RequestCallback requestCallback)
        {
            // Builds the file list from media only; the traffic-protocol text travels inside
            // JtPublishRequest rather than as a file.
            var list = new List<FileDetailInfo>();
            foreach (var item in mediaList)
            {
                var url = item.Url;
                // Unlike PublishToDevice, a missing file or a null Size also reports a localized
                // Publish_Error through requestCallback before returning false.
                if (!File.Exists(url) || item.Size == null)
                {
                    NLogHelper.LogError(LogModuleType.TaskCenter, url + " json not exsit");
                    requestCallback?.Invoke(ResultData<string>.Error(CodeData.ERR,
                        ResourceDictionaryManager.GetResource("Publish_Error"), null));
                    return false;
                }

                if (!File.Exists(url))
                {
                    NLogHelper.LogError(LogModuleType.TaskCenter, url + " json not exsit");
                    return false;
                }

                if (item.Type == MediaTypeEnum.FONT.ToString())
                {
                    list.Add(new FileDetailInfo(FileType.Font,
                        new brireria.Core.Device.Model.Publish.FileInfo(item.Url, item.Md5, GetItemSize(item), item.Name)));
                }
                else
                {
                    // Non-font media are given no explicit target name here, unlike
                    // PublishToDevice, which names them by MD5.
                    list.Add(new FileDetailInfo(FileType.MediaFile,
                        new brireria.Core.Device.Model.Publish.FileInfo(item.Url, item.Md5, GetItemSize(item))));
                }
            }

            var deviceControlRepositories = new DeviceControlRepositories(deviceModel);
            // The ?. operator skips Publish when there is no repository, and true is returned
            // either way.
            deviceControlRepositories.PublishRepository?.Publish(progressCallback, requestCallback, list,
                new JtPublishRequest(jtProgramId, context, isPartiallyPublish), cancelToken);
            return true;
        }
    }
}
