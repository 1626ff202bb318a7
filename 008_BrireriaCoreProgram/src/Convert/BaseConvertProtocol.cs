/*
 * Builds the package for a display device from one program or a schedule of programs: a Planlist
 * of serialized JSON documents (solution, relations, constraints, playlists, scene audio groups)
 * plus the media, audio, font and thumbnail files it needs. ToJson may first add AI watermark
 * windows to the caller's scenes; Convert_SceneItems folds repeat counts into durations and fills
 * the shared mediaList; ConvertPlanlist serializes the results. ConvertPlaylist edits a serialized
 * copy: it splits fixed-row Excel widgets, wraps loose widgets in containers, turns pixel layouts
 * into percentages and remaps over-wide programs. The documents refer to each other by file names
 * and task ids.
 */
using Newtonsoft.Json;
using Brireria.Base.Log;
using Brireria.Base.Uitls;
using Brireria.Base.Utils.Helper;
using Brireria.Core.Program.Models.Enums;
using Brireria.Core.Program.Models.JsonModel;
using Brireria.Core.Program.Models.JsonModel.ColorfulText;
using Brireria.Core.Program.Models.JsonModel.DataBase;
using Brireria.Core.Program.Models.JsonModel.Office;
using Brireria.Core.Program.Models.JsonModel.RichText;
using Brireria.Core.Program.Models.JsonModel.Table;
using Brireria.Core.Program.Watermark;
using Brireria.Core.Program.Helper;
using Brireria.Core.Program.Model.Data;
using brireria.Core.Device.Model.Device;
using Brireria.Core.Device.Model.Data;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using FileInfo = brireria.Core.Device.Model.Publish.FileInfo;
using Paragraph = System.Windows.Documents.Paragraph;

namespace Brireria.Core.Program.Convert
{
    /// <summary>
    /// 基础转换器
    /// </summary>
    public abstract class BaseConvertProtocol
    {
        /// <summary>
        /// Fold count placed in the FoldModel built by GetLongScreenFoldModel. With 1, IsCrossLine
        /// tests a single fold line at the device display width, and ConvertPlaylist takes its
        /// tempFM.Count == 1 branch when remapping containers.
        /// </summary>
        private const int DefaultFoldCount = 1;

        #region Json转换

        /// <summary>
        /// Converts one program into a Planlist. mediaList is filled by reference with every file
        /// the package needs and becomes plan.Resources, so callers read it back after the call.
        /// Returns null (default!) when deviceModel is null or when any step throws; the exception
        /// is logged, not rethrown. isUDiskPlay re-enables the long-screen handling that isExport
        /// otherwise turns off inside ConvertPlaylist, and isLower moves scene audio onto the first
        /// container.
        /// </summary>
        public virtual Planlist ToJson(PlayListData PlayListModel, DeviceModel deviceModel, ref List<DesUnit> mediaList, InterruptData? insetData = null, List<FileInfo> pageThumbnailList =null, bool isExport = false,bool isLower=false, bool isUDiskPlay = false, bool isPreview = false)
        {
            try
            {
                // No device means no conversion and no log entry; the caller gets null.
                if (deviceModel == null)
                    return default!;

                // A fresh list when none is given, because Convert_SceneItems adds to it and
                // ConvertPlanlist reads it.
                pageThumbnailList ??= [];
                var audioDataList = new List<AudioListData>();

                // Id 0 makes ConvertPlaylist start widget ids at 100000 and container ids at
                // 200000, and makes ConvertPlanlist name the file playlist0.json, which is the
                // PlaylistSource written into the schedule-less relation by
                // ConvertPlaySolutionRelation. The caller's model keeps this Id.
                PlayListModel.Id = 0;

                bool aiWatermarkInjected = false;
                // Export and preview never get overlay windows; for preview, when the feature is
                // on, SetAiWaterMarkConfig marks the protocol watermark visible instead.
                if (!isExport && !isPreview)
                {
                    aiWatermarkInjected = InjectAiWatermarkOverlay(PlayListModel, deviceModel, ref mediaList);
                }

                // Runs on the caller's scenes before ConvertPlaylist copies them, so the folded
                // durations, reset repeat counts, renamed thumbnails and renumbered container ids
                // are what the playlist JSON carries; the overlay windows added just above pass
                // through the same resource collection.
                Convert_SceneItems(PlayListModel.SceneItems.ToList(), ref mediaList, ref audioDataList, PlayListModel.Uuid, pageThumbnailList, isLower, isExport);
                //播放约束
                var scheduleConstraints = ConvertConstraints(insetData: insetData);
                //节目列表
                var playlist = ConvertPlaylist(PlayListModel, deviceModel, isExport, isUDiskPlay);
                //播放方案
                var playSolution = ConvertPlaySolution(insetData: insetData);
                //方案关联
                var playSolutionRelation = ConvertPlaySolutionRelation(insetData: insetData);

                // Each single object is wrapped in a one-item list because ConvertPlanlist
                // serializes lists; the program name becomes the plan name.
                var plan = ConvertPlanlist(new List<PlaySolutionRelation> { playSolutionRelation }, new List<PlaysolutionData> { playSolution }, new List<PlayListData> { playlist }, new List<ScheduleConstraints> { scheduleConstraints }, audioDataList, mediaList, PlayListModel.Name, pageThumbnailList);
                // Must follow ConvertPlanlist since it writes onto the built plan. When overlay
                // windows were injected the flag below stays off, so the mark comes from those
                // windows only.
                SetAiWaterMarkConfig(plan, deviceModel, isExport, isPreview);
                if (aiWatermarkInjected && plan?.AiWaterMark != null)
                {
                    plan.AiWaterMark.Visible = false;
                }

                return plan;
            }
            catch (Exception e)
            {
                // Logs with the exception and falls through to the second log and the null return.
                NLogHelper.LogError("BaseConvertProtocol.ToJson catch", e);
            }

            NLogHelper.LogError("BaseConvertProtocol.ToJson error");
            return default!;
        }

        /// <summary>
        /// Converts a schedule and all its programs into one Planlist. Unlike the single-program
        /// overload, watermark injection is tried for every program regardless of export or
        /// preview, and there is no early device check; InjectAiWatermarkOverlay and
        /// SetAiWaterMarkConfig both accept a null device. isPlay decides whether constraint
        /// priorities are renumbered (see ConvertConstraints). Returns null on empty input or on a
        /// logged exception.
        /// </summary>
        public virtual Planlist ToJson(ScheduleData scheduleModel, DeviceModel deviceModel, List<PlayListData> playListDataLists, ref List<DesUnit> mediaList, InterruptData? insetData = null, List<FileInfo> pageThumbnailList = null, bool isPlay=true)
        {
            try
            {
                // A schedule with no programs produces no plan.
                if (scheduleModel == null || playListDataLists == null || playListDataLists.Count == 0)
                    return default!;
                var audioDataList = new List<AudioListData>();
                pageThumbnailList ??= [];

                bool aiWatermarkInjected = false;
                // All programs get their overlay windows before any resources are gathered, so the
                // injected icons are collected by the loop below; |= keeps the flag set once any
                // program received an overlay.
                foreach (var playList in playListDataLists)
                {
                    aiWatermarkInjected |= InjectAiWatermarkOverlay(playList, deviceModel, ref mediaList);
                }

                // Every program adds to the same media, audio and thumbnail lists; the program
                // Uuid selects the folder where its scene thumbnails are looked up. Audio group
                // numbers start again from 1 for each program, because the counter lives inside
                // Convert_SceneItems.
                foreach (var playList in playListDataLists)
                {
                    Convert_SceneItems(playList.SceneItems.ToList(), ref mediaList, ref audioDataList, playList.Uuid, pageThumbnailList);
                }

                //约束
                var scheduleConstraints = ConvertConstraints(scheduleModel, insetData, isPlay);
                //节目单
                var playlist = ConvertPlaylist(playListDataLists, deviceModel);
                //播放方案
                var playSolution = ConvertPlaySolution(insetData: insetData);
                //方案关联
                var playSolutionRelation = ConvertPlaySolutionRelation(scheduleModel, playlist, insetData);


                // ConvertConstraints ran before the relation was built: it sorts and numbers the
                // schedule's relation entries, and ConvertPlaySolutionRelation reads those
                // ConstraintId values. The playlists come from ConvertPlaylist(list), which set
                // each program's Id to its position.
                var plan = ConvertPlanlist([playSolutionRelation], [playSolution], playlist, [scheduleConstraints], audioDataList, mediaList, scheduleModel.Name, pageThumbnailList);
                // isExport is always false here and isPreview defaults to false, so visibility
                // depends only on the device's protocol watermark support.
                SetAiWaterMarkConfig(plan, deviceModel, false);
                if (aiWatermarkInjected && plan?.AiWaterMark != null)
                {
                    plan.AiWaterMark.Visible = false;
                }

                return plan;
            }
            catch (Exception e)
            {
                NLogHelper.LogError("BaseConvertProtocol.ToJson ScheduleData catch", e);
            }
            
            return default!;
        }

        /// <summary>
        /// Base version only logs; the Json argument is not read.
        /// </summary>
        public virtual void ToObj(string Json)
        {
            NLogHelper.LogInfo("BaseConvertProtocol ToObj");
        }

        #endregion

        #region 方法区

        /// <summary>
        /// 转换播放方案数据
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public PlaysolutionData ConvertPlaySolution(PlaysolutionData? model = null, InterruptData? insetData=null)
        {
            // One full-screen layout shared by whichever solution item is built below.
            var layout = new Layout();
            layout.Setxyzwh("0%", "0%", "100%", "100%");
            // Any model passed in is replaced, so the parameter has no effect on the result. The
            // item's Name play_solution becomes the file play_solution.json that every relation
            // names as PlaySolutionSource.
            model = new PlaysolutionData
            {
                Version = "1.0.0",
                Source = new Source
                {
                    platform = 2,
                    type = 1,
                },
                Name = "play_solution",
                Uuid = Guid.NewGuid(),
                Target = new int[] { -1 },
                PickType = "DEFAULT",
                ItemCount = 1,
                Items =
                [
                    new DesPlaySolution
                                    {
                                        // Id 1 here and TaskId 1 in the default relation must stay
                                        // equal.
                                        Id = 1,
                                        Name = "local_net_program_task",
                                        ZOrder = 1,
                                        Layout = layout,
                                    }
                ],
            };
            // For an inserted program the item is swapped for one whose Id equals the TaskId
            // ConvertPlaySolutionRelation uses when insetData is given, so both documents stay
            // linked; the inserted program's scene background colour is carried on this item.
            if (insetData != null)
            {
                //插播时 把方案名称 置为初始化状态
                model.Items.Clear();
                model.Items = new List<DesPlaySolution>
                {
                    new DesPlaySolution
                    {
                        // Insert-mode item id, matched by the insert-mode TaskId in
                        // ConvertPlaySolutionRelation; Name and ZOrder are written as given.
                        Id = 88888888,
                        Name = "new1",
                        ZOrder = 888,
                        Layout = layout,
                       BackgroundColor=insetData.SenceBackgroundColor
                    }
                };
            }
            return model;
        }
        /// <summary>
        /// 转换方案与播放计划约束的关联关系数据
        /// </summary>
        /// <param name="scheduleData"></param>
        /// <param name="playListDataList"></param>
        /// <returns></returns>
        public PlaySolutionRelation ConvertPlaySolutionRelation(ScheduleData? scheduleData = null, List<PlayListData>? playListDataList = null, InterruptData? insetData=null)
        {
            // taskId follows the same rule as the solution item Id in ConvertPlaySolution: 1
            // normally and 88888888 when insetData is given; the two must stay equal.
            PlaySolutionRelation playSolutionRelation = null;
            int taskId = 1;
            if (insetData != null)
            {
               taskId =88888888;
            }
            // Single-program case: one relation pointing at constraint 0 in
            // schedule_constraint.json and at playlist0.json, the file names ConvertPlanlist
            // derives from the default constraint Name and from playlist Id 0 set in ToJson.
            if (scheduleData == null)
            {
                playSolutionRelation = new PlaySolutionRelation()
                {
                    Id = 0,
                    Name = "playSolutionRelation",
                    PlaySolutionSource = "play_solution.json",
                    Relations = new Relation[]
                {
                   new Relation
                   {
                       // Same value as the solution item Id chosen in ConvertPlaySolution for the
                       // same insetData.
                       TaskId =taskId,
                       ScheduleConstraints = new ConstraintsRelation[]
                       {
                           new ConstraintsRelation
                           {
                               ConstraintId = 0,
                               ConstraintSource = "schedule_constraint.json",
                               PlaylistRelations = new List<PlaylistRelation>
                               {
                                    new PlaylistRelation
                                    {
                                        // Must equal the Id ToJson sets on the program, which
                                        // gives the playlist file its name.
                                        PlaylistId = 0,
                                        PlaylistSource = "playlist0.json",
                                    },
                               }
                           }
                       }
                   }
                }
                };
            }
            else
            {
                // Schedule case: one Relation per RelationList entry. ConstraintSource matches the
                // Name schedule_constraint0 used by ConvertConstraints for schedules, and each
                // entry's programs are found by Uuid and referenced as playlist{Id}.json, the
                // pattern ConvertPlanlist uses. A null RelationList gives a null Relations array,
                // and an entry whose Uuid matches no program gets an empty playlist list.
                playSolutionRelation = new PlaySolutionRelation()
                {
                    Id = 1,
                    Name = "playSolutionRelation",
                    PlaySolutionSource = "play_solution.json",
                    Relations = scheduleData.RelationList?.Select(s =>
                    {
                        return new Relation
                        {
                            TaskId = taskId,
                            PlaySolutionSource="play_solution.json",
                            ScheduleConstraints = new ConstraintsRelation[]
                       {
                           new ConstraintsRelation
                           {
                               // Read after ConvertConstraints has numbered the entries from 1 in
                               // priority order, which is why ToJson calls it first.
                               ConstraintId = s.ConstraintId,
                               ConstraintSource = "schedule_constraint0.json",
                               PlaylistRelations =playListDataList.Where(playlist=>playlist.Uuid==s.PlaylistUuid)
                                .Select(playlist=>new PlaylistRelation
                                {
                                    PlaylistId = playlist.Id,
                                    PlaylistSource = $"playlist{playlist.Id}.json",
                                }).ToList()
                           }
                       }
                        };
                    }).ToArray()
                };
            }
            return playSolutionRelation;
        }
        /// <summary>
        /// 转换版式播放约束数据
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public ScheduleConstraints ConvertConstraints(ScheduleData? model = null, InterruptData? insetData=null, bool isPlay = true)
        {
            ScheduleConstraints scheduleConstraints = null;
            // No schedule: one default constraint with the fixed open-ended start and end strings
            // and a cron list covering all seven weekdays.
            if (model == null)
            {
                scheduleConstraints = new ScheduleConstraints()
                {
                    Id = 0,
                    Name = "schedule_constraint",
                    Constraints = new List<Constraints>
                  {
                       new Constraints()
                       {
                           Id = 0,
                           Priority = 1000,
                           Name = "schedule_item",
                           StartTime = "1970-01-01T00:00:00Z+08:00",
                           EndTime = "4012-01-01T23:59:59Z+08:00",
                           Cron = new List<string>() { "0 0 0 ? * 1,2,3,4,5,6,7" }
                       }
                  }
                };

                //判断插播信息
                if (insetData != null)
                {
                    // 确保清空默认约束，避免多余的约束项
                    scheduleConstraints.Constraints.Clear();
                    
                    // 这里只需要根据插播类型设置正确的时间约束
                    DateTime start = DateTime.MinValue;
                    // start and end only receive real values in the TIMING case.
                    DateTime end = DateTime.MinValue;

                    // PlayTime is truncated to whole seconds; TimeSpan normalises overflow, so 90
                    // gives 00:01:30.
                    TimeSpan t = new TimeSpan(0, 0, (int)insetData.PlayTime);
                    NLogHelper.LogDebug(LogModuleType.PROGRAM, $"插播节目处理，播放时长: {insetData.PlayTime}秒（{t.TotalMilliseconds}毫秒），类型: {insetData.SpotsType}");

                    // IMMEDIATELY and DELAYED both rebuild the open-ended default, so only TIMING
                    // narrows the window; any other SpotsType leaves Constraints empty after the
                    // Clear above.
                    switch (insetData.SpotsType)
                    {
                        #region 立即插播
                        // Insert-now keeps the open-ended window; PlayTime is only logged here.
                        case SpotsType.IMMEDIATELY:
                            scheduleConstraints.Constraints = new List<Constraints>()
                                  {
                                       new Constraints()
                                       {
                                           Id = 0,
                                           Priority = 1000,
                                           Name = "schedule_item",
                                           StartTime = "1970-01-01T00:00:00Z+08:00",
                                           EndTime = "4012-01-01T23:59:59Z+08:00",
                                           Cron = new List<string>() { "0 0 0 ? * 1,2,3,4,5,6,7" }
                                       }
                                  };
                            NLogHelper.LogDebug(LogModuleType.PROGRAM, $"立即插播设置完成，节目播放时长: {insetData.PlayTime}秒");
                            break;
                        #endregion

                        #region 定时插播
                        // 定时插播：当天的插播开始时间至开始时间 + 播放时长
                        case SpotsType.TIMING:
                            {
                                // StarTime is seconds after midnight, placed on today's date.
                                // Example: StarTime 3600 and PlayTime 90 give a window from
                                // 01:00:00 to 01:01:30 today. Only Hours, Minutes and Seconds are
                                // used, so a value of 86400 or more loses its whole days, and an
                                // end past midnight lands on the next day.
                                TimeSpan sTSpan = new TimeSpan(0, 0, (int)insetData.StarTime);
                                start = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, sTSpan.Hours, sTSpan.Minutes, sTSpan.Seconds);
                                end = start + t;
                                
                                NLogHelper.LogDebug(LogModuleType.PROGRAM, $"定时插播设置，开始时间: {start:HH:mm:ss}，节目播放时长: {insetData.PlayTime}秒，结束时间: {end:HH:mm:ss}");
                                
                                // ConvertDateTimeToTPlayer pads month, day, hour, minute and
                                // second to two digits, writes the year as is, and appends a fixed
                                // +08:00 suffix without converting the local time, so 09:05:07
                                // becomes T09:05:07Z+08:00.
                                scheduleConstraints.Constraints = new List<Constraints>()
                                      {
                                           new Constraints()
                                           {
                                               Id = 0,
                                               Priority = 1000,
                                               Name = "schedule_item",
                                               StartTime =ConvertDateTimeToTPlayer(start),
                                               EndTime = ConvertDateTimeToTPlayer(end),
                                               Cron = new List<string>() { "0 0 0 ? * 1,2,3,4,5,6,7" }
                                           }
                                      };
                            }
                            break;
                        #endregion

                        #region 延时插播
                        // Delayed insertion gets the same open-ended window as immediate
                        // insertion; no delay value is applied in this method.
                        case SpotsType.DELAYED:
                            scheduleConstraints.Constraints = new List<Constraints>()
                                  {
                                       new Constraints()
                                       {
                                           Id = 0,
                                           Priority = 1000,
                                           Name = "schedule_item",
                                           StartTime = "1970-01-01T00:00:00Z+08:00",
                                           EndTime = "4012-01-01T23:59:59Z+08:00",
                                           Cron = new List<string>() { "0 0 0 ? * 1,2,3,4,5,6,7" }
                                       }
                                  };
                            break;
                        #endregion
                    }
                }
            }
            else
            {
                // Schedule case: index numbers the constraints from 1 in the order produced by the
                // sort below.
                int index = 1;
                //转换方案后计划有变化，需要重新赋值方案相关的数据
                var RelationList = model.RelationList.ToList();
                // Sorts the copied list by descending ConstraintPriority; the source RelationList
                // keeps its order. List.Sort is not stable, so entries with equal priority may
                // come out in either order.
                RelationList.Sort((x, y) => y.ConstraintPriority.CompareTo(x.ConstraintPriority));

                var constrainList = RelationList.Select(x =>
                {
                    // Writes the new id onto the relation entry; ConvertPlaySolutionRelation later
                    // reads it to link relations to constraints. Example: priorities 9, 5 and 2
                    // get ids 1, 2 and 3.
                    x.ConstraintId = index++;
                    // With isPlay the priority sent is the new id (1 for the highest original
                    // priority), otherwise the stored priority. isAllDay is true or null, and null
                    // fields are left out by the serializer settings in ConvertPlanlist.
                    var constraint = new Constraints
                    {
                        Id = x.ConstraintId,
                        Name = x.ConstraintName,
                        Cron = [x.ConstraintCron],
                        StartTime = x.ConstraintStartTime,
                        EndTime = x.ConstraintEndTime,
                        Priority = isPlay ? x.ConstraintId: x.ConstraintPriority,
                        isAllDay= x.ConstraintIsCheckAllDay ?true : null,
                    };

                    return constraint;
                }).ToList();
                // The name schedule_constraint0 gives schedule_constraint0.json, the
                // ConstraintSource used in the schedule relations.
                scheduleConstraints = new ScheduleConstraints()
                {
                    Id = model.Id,
                    Name = "schedule_constraint0",
                    Constraints = constrainList
                };
            }
            return scheduleConstraints;
        }

        /// <summary>
        /// 转换列表数据
        /// </summary>
        /// <param name="playListDataList"></param>
        /// <param name="deviceModel"></param>
        /// <returns></returns>
        public List<PlayListData> ConvertPlaylist(List<PlayListData> playListDataList, DeviceModel deviceModel)
        {
            // Converts a schedule's programs in order, writing each source program's Id as its
            // position (0, 1, 2...) so widget and container id ranges and playlist file names
            // follow that order.
            List<PlayListData> rstRes = new List<PlayListData>();
            var id = 0;
            foreach (var playListData in playListDataList)
            {
                // The Id is written on the caller's program object before conversion and later
                // feeds the id ranges and playlist{Id}.json.
                playListData.Id = id++; //重置节目顺序;
                var tempPlayListData = ConvertPlaylist(playListData, deviceModel);
                if (tempPlayListData == null)
                {
                    NLogHelper.LogError(LogModuleType.PROGRAM, "ScheduleData ConvertPlaylist playListData == null");
                    // A failed conversion stops the loop; the programs after it are not added and
                    // the partial list is returned.
                    break;
                }
                rstRes.Add(tempPlayListData);
            }
            return rstRes;
        }


        /// <summary>
        /// 转换节目数据
        /// </summary>
        /// <param name="playListData"></param>
        /// <param name="deviceModel"></param>
        /// <param name="isExport"></param>
        /// <returns></returns>
        public PlayListData? ConvertPlaylist(PlayListData playListData, DeviceModel deviceModel, bool isExport = false, bool isUDiskPlay = false)
        {
            // Returns a converted copy made by serializing and deserializing the program; null
            // input or a failed deserialization gives null.
            if (playListData == null) return null;

            // 导出时先快照 AI 生成标记，序列化后恢复
            var aiGeneratedSnapshot = isExport ? SnapshotAiGeneratedFlags(playListData) : null;

            //原节目是竖屏
            var isVertical = playListData.ProgramModel == 1;

            //节目序列化 to 节目上传
            var programJson = Brireria.Base.Utils.Helper.iJsonConvert.SerializeObject(playListData, 1);
            // Set only when long-screen handling runs, so an export without U-disk playback always
            // treats the program as normal width.
            bool isLongScreenProgram = false;
            //节目反序列化 from 节目上传
            var programObj = Brireria.Base.Utils.Helper.iJsonConvert.DeserializeObject<PlayListData>(programJson);
            // programObj is the copy every later step modifies.
            if (programObj == null) return null;

            // Copied from the source after the round trip so the long-screen test and layout math
            // use the source values.
            programObj.IsSuperWideScreen = playListData.IsSuperWideScreen;
            programObj.Height = playListData.Height;
            programObj.Width = playListData.Width;

            FoldModel? tempFM = null;
            // Long-screen remapping is skipped on export unless the export is for U-disk playback.
            if (!(isExport) || isUDiskPlay)
            {
                // A program counts as long when its width exceeds the device's MaxWidth; tempFM
                // then describes how it folds onto the device display.
                isLongScreenProgram = IsLongScreenProgram(programObj, deviceModel);
                #region 如果是长屏输出
                if (isLongScreenProgram)
                    tempFM = GetLongScreenFoldModel(programObj, deviceModel);
                #endregion
            }
            // Id taken from the source so playlist{Id}.json and the relations line up.
            programObj.Id = playListData.Id;

            // Widget and container ids get separate ranges per program position: program 0 numbers
            // widgets from 100000 and containers from 200000, program 1 from 200000 and 300000.
            // Both counters are passed by ref through the helpers below.
            int WidgetIndex = System.Convert.ToInt32($"{playListData.Id + 1}00000"); // 窗口序号按节目序号分段，每段100000
            int WidgetContainerIndex = System.Convert.ToInt32($"{playListData.Id + 2}00000"); // 窗口容器序号按节目序号分段，每段100000
            int scenIndex = 0;

            #region Office序列化
            // First pass over the copy: rebuilds each scene's container list, replacing fixed-row
            // Excel containers with a header container and a table container and keeping all
            // others.
            foreach (var scene in programObj.SceneItems)
            {
                var listNew = new List<WidgetContainerData>();
                // Each container is either kept, with PCType 1, or replaced by the containers
                // ConvertOffice returns.
                foreach (var WCitem in scene.Page.WidgetContainers)
                {
                    // Gives the container's layout the program size before any layout math runs.
                    var layout = WCitem.Layout;
                    layout.screenWidth = programObj.Width;
                    layout.screenHeight = programObj.Height;
                    List<WidgetContainerData> wcs = new List<WidgetContainerData>();
                    foreach (var item in WCitem.Contents.Widgets)
                    {
                        if (item.Type == MediaTypeEnum.OfficeControl.ToString())
                        {
                            var metadata = item.GetMetadata<OfficeData>();
                            if (metadata == null)
                            {
                                // An Office widget without metadata is passed over without the
                                // duration fix below.
                                continue;
                            }
                            else
                            {
                                // Only Excel data with FixedRows above 0 is split; other Office
                                // types and Excel without fixed rows stay as they are.
                                if (metadata.FixedRows <= 0 || metadata.OfficeType != OfficeDataType.Excel)
                                {
                                    // 未开启固定行：保持原样，加入原容器
                                    // listNew.Add(WCitem) 在循环末尾统一添加
                                    continue;
                                }

                                // 已开启固定行：拆分为固定区和可滚动区两个容器
                                NLogHelper.LogDebug(LogModuleType.PROGRAM,
                                    $"表格固定行: 开始转换 场景={scene.Name} 页面={scene.Page?.Name} 容器={WCitem.Name} " +
                                    $"Layout(x={WCitem.Layout?.x},y={WCitem.Layout?.y},w={WCitem.Layout?.width},h={WCitem.Layout?.height}) " +
                                    $"FixedRows={metadata.FixedRows} 屏幕={programObj.Width}x{programObj.Height}");
                                // ConvertOffice sizes both new containers from the widget's own
                                // Layout, so the container's layout and z-order are copied onto it
                                // first.
                                item.ZOrder = WCitem.ZOrder;
                                item.Layout = WCitem.Layout;
                                wcs.Clear();

                                // Returns the header picture container first and the table
                                // container second, each taking ids from the shared counters.
                                var wcList = ConvertOffice(item, (programObj.Width, programObj.Height), isLongScreenProgram,
                                    tempFM, isExport, ref WidgetContainerIndex, ref WidgetIndex);
                                NLogHelper.LogDebug(LogModuleType.PROGRAM,
                                    $"表格固定行: 转换完成 容器={WCitem.Name} 拆分为 {wcList.Count} 个WidgetContainer");
                                foreach (var wc in wcList)
                                {
                                    // Marks each split container the same way as unchanged ones
                                    // below.
                                    wc.PCType = 1;
                                    wcs.Add(wc);
                                }
                                // Because the loop ends here, any other widget in this container
                                // is not carried over; the container is replaced by the split pair
                                // alone.
                                break; // 已固定行 OFFICE 已拆分完成，跳过容器内其他 widget 遍历
                            }
                        }
                        // Converts table page time to seconds and text page time to milliseconds;
                        // see UpdateRemainDuration.
                        UpdateRemainDuration(item);
                    }
                    if (wcs != null && wcs.Count > 0)
                    {
                        listNew.AddRange(wcs);
                    }
                    else
                    {
                        // PCType 1 marks kept containers the same way as split ones.
                        WCitem.PCType = 1;
                        listNew.Add(WCitem);
                    }
                }

                // The page's container list is rebuilt from listNew, so each split pair takes its
                // original container's place in the order.
                scene.Page.WidgetContainers.Clear();
                foreach (var container in listNew)
                {
                    var wclayout = container.Layout;
                    // Only a layout whose x has no '%' is converted, and y, width and height are
                    // then treated as pixels too. Example: x 480 on a 1920-wide program becomes
                    // 25%.
                    if (wclayout != null && wclayout.x != null && !wclayout.x.Contains("%"))
                    {
                        wclayout.Setxyzwh($"{CustomConvert.ToDouble(wclayout.x) / programObj.Width * 100}%",
                            $"{CustomConvert.ToDouble(wclayout.y) / programObj.Height * 100}%",
                            $"{CustomConvert.ToDouble(wclayout.width) / programObj.Width * 100}%",
                            $"{CustomConvert.ToDouble(wclayout.height) / programObj.Height * 100}%");
                    }
                    scene.Page.WidgetContainers.Add(container);
                }
            }
            #endregion
            #region 一点对个屏幕的转换
            // Second pass: normalises each scene and moves every loose page widget into its own
            // container.
            foreach (var sceneItem in programObj.SceneItems)
            {
                // Scenes are renumbered 0, 1, 2 in order and each page takes its scene's id.
                sceneItem.Id = scenIndex++;
                sceneItem.Page.Id = sceneItem.Id;
                sceneItem.Enable = true; //新增节目中的节目场景的使能开关
                sceneItem.BackgroundColor = "#00000000";
                sceneItem.BackgroundDrawable = "";
                sceneItem.BackgroundMusic = "";
                // Blank rules default to TIMES; existing rules are kept.
                if (string.IsNullOrWhiteSpace(sceneItem.Rules))
                {
                    sceneItem.Rules = "TIMES";
                }
                // Every scene is sent as PAGE type, enabled, with a transparent background and
                // empty background image and music.
                sceneItem.Type = "PAGE";
                List<WidgetContainerData> newWcsLists = new List<WidgetContainerData>();
                // Page widgets that straddle a fold line get their pieces computed here, before
                // ConvertWidgetContainerData replaces their layout.
                if (isLongScreenProgram)
                {
                    foreach (var item in sceneItem.Page.Widgets)
                    {
                        // Only widgets straddling a fold line are split; the rest keep their
                        // single layout.
                        if (IsCrossLine(tempFM, item))
                            ConvertToFoldWidget(tempFM, item);
                    }
                }
                //下面的操作都是为了兼容中间的所有字段
                foreach (var widgetContainer in sceneItem.Page.WidgetContainers)
                {
                    // Keeps the style as it was before the border-image rewrite below can change
                    // it.
                    widgetContainer.Border.StyleForExpress = widgetContainer.Border.Style;

                    #region 背景恢复
                    // A style above 5 with an existing border file switches to style 102 and names
                    // the file by its GetMD5WithFilePath value plus extension, the same name under
                    // which Convert_WidgetContainers lists that file as a resource; the local path
                    // stays in OriginalBorderSource.
                    if (widgetContainer.Border.Style > 5 && File.Exists(widgetContainer.Border.BorderSource))
                    {
                        var backgroundSource = widgetContainer.Border.BorderSource;
                        var newBackgroundSource = FileManager.GetMD5WithFilePath(widgetContainer.Border.BorderSource,false);
                        widgetContainer.Border.Style = 102;
                        widgetContainer.Border.OriginalBorderSource = backgroundSource;
                        widgetContainer.Border.BorderSource = newBackgroundSource + Path.GetExtension(widgetContainer.Border.BorderSource);
                    }
                    #endregion
                    // New container with the next container id and the original's name, layout,
                    // z-order, audio group, border and type.
                    var newWidgetContainer = new WidgetContainerData
                    {
                        Id = WidgetContainerIndex++,
                        PickPolicy = "ORDER",
                        Name = widgetContainer.Name,
                        Layout = widgetContainer.Layout,
                        Enable = true,
                        ZOrder = widgetContainer.ZOrder,
                        AudioGroup = widgetContainer.AudioGroup,
                        Border = widgetContainer.Border,
                        WCtype = widgetContainer.WCtype,
                    };

                    // Widgets are updated in place, so the containers already on the page carry
                    // the new ids, full-size layouts, default borders and converted metadata. The
                    // returned value is the next free widget id.
                    WidgetIndex = ConvertContainerDataToNewContainer(playListData, widgetContainer, WidgetIndex, sceneItem, newWidgetContainer, deviceModel, isExport);
                    newWcsLists.Add(newWidgetContainer);
                }
                for (int i = 0; i < sceneItem.Page.Widgets.Count; i++)
                {
                    // Index loop over the loose widgets; ConvertWidgetContainerData and the
                    // metadata sync change each widget but not the list.
                    var widget = sceneItem.Page.Widgets[i];
                    // Keeps the widget's original pixel layout object; ConvertWidgetContainerData
                    // assigns a new Layout, and the long-screen path below restores this one.
                    var widgetContainerLayout = widget.Layout;
                    var findByListViewCount = 0;
                    #region 兼容竖屏窗口播放时长问题
                    UpdateRemainDuration(widget);
                    #endregion
                    if (findByListViewCount == 0)
                    {
                        // Consumes one widget id and one container id; the widget's layout becomes
                        // full size inside a container whose layout carries the position.
                        var widgetContainer = ConvertWidgetContainerData(widget, programObj.Width, programObj.Height, isLongScreenProgram, tempFM, isExport, ref WidgetContainerIndex, ref WidgetIndex);
                        if (widget.Metadata != null)
                        {
                            // For widgets with metadata, every type except Office, table and video
                            // loses its local source path in the playlist; those three keep it.
                            switch (widget.Type)
                            {
                                case nameof(MediaTypeEnum.OfficeControl):
                                case nameof(MediaTypeEnum.TABLE):
                                case nameof(MediaTypeEnum.VIDEO):
                                    break;
                                default:
                                    widget.OriginalDataSource = null;
                                    break;
                            }

                            #region 同步原节目中的Metadata
                            // Takes the metadata object held by the source program's widget with
                            // the same Uuid; with several matches the last one wins, with none the
                            // copy keeps its own.
                            foreach (var scene in playListData.SceneItems)
                            {
                                foreach (var item in scene.Page.Widgets)
                                {
                                    if (item.Uuid == widget.Uuid)
                                    {
                                        widget.Metadata = item.Metadata;
                                    }
                                }
                            }
                            #endregion
                            // Turns Office metadata into a picture list and database widgets into
                            // tables; other metadata comes back unchanged.
                            widget.Metadata = ConvertMetadata(widget, isExport);
                            sceneItem.Thumbpath = null;
                        }

                        // For long programs the container gets the pixel layout back so the
                        // remapping below starts from pixel values.
                        if (isLongScreenProgram)
                            widgetContainer.Layout = widgetContainerLayout;
                        // Appended after the existing containers, so loose widgets come last in
                        // the page's container list.
                        sceneItem.Page.WidgetContainers.Add(widgetContainer);
                    }
                }
                // A scene without constraints gets the open-ended all-week default before
                // CorrectConstraints runs.
                sceneItem.Constraints ??= 
                [
                    new Models.JsonModel.Constraints()
                    {
                        StartTime = "1970-01-01T00:00:00Z+08:00",
                        EndTime = "4012-01-01T23:59:59Z+08:00",
                        Cron = [ "0 0 0 ? * 1,2,3,4,5,6,7"]
                    }
                ];
                // Rewrites dates in place and clears isNotForever; it reads list[0], so the list
                // must have at least one entry.
                CorrectConstraints(sceneItem.Constraints);
                #region 还原Widget
                // All loose widgets now live in containers, so the page's widget list is emptied.
                sceneItem.Page.Widgets.Clear();
                //Json的层级是有问题的，所以要先添加修改Container，再添Widget，避免Json层级造成渲染错误
                if (isLongScreenProgram)
                {
                    // Builds fold data per container: the source rectangle takes the layout's
                    // xNum, yNum, widthNum and heightNum as percentages of the program size, e.g.
                    // xNum 25 on a 1920-wide program gives StartX 480.
                    foreach (var wc in sceneItem.Page.WidgetContainers)
                    {
                        var realCrossScreens = false;
                        var fm = new FoldModel();
                        fm.FoldWidth = (int)playListData.Width;
                        fm.FoldHeight = (int)playListData.Height;
                        var source = new SourceRect();
                        source.StartX = System.Convert.ToInt32(wc.Layout.xNum * fm.FoldWidth / 100d);
                        source.StartY = System.Convert.ToInt32(wc.Layout.yNum * fm.FoldHeight / 100d);
                        source.Width = System.Convert.ToInt32(wc.Layout.widthNum * fm.FoldWidth / 100d);
                        source.Height = System.Convert.ToInt32(wc.Layout.heightNum * fm.FoldHeight / 100d);
                        fm.SourceRect = source;
                        fm.Enable = true;
                        foreach (var widget in wc.Contents.Widgets)
                        {
                            // Widgets without fold data share this container's fm object; widgets
                            // already split by ConvertToFoldWidget keep their pieces, and every
                            // widget gets the source rectangle and tempFM's fold width and height.
                            widget.Fold ??= fm;
                            widget.Fold.SourceRect = source;
                            // Null-conditional keeps 0 when no fold model exists.
                            widget.Fold.FoldWidth = tempFM?.FoldWidth ?? 0;
                            widget.Fold.FoldHeight = tempFM?.FoldHeight ?? 0;
                            // Any widget with pieces means the container really crosses a fold
                            // line.
                            if (widget.Fold.LayoutItems.Count != 0)
                                realCrossScreens = true;
                            // Fold data is removed when there is nothing to split, unless the
                            // program is super wide or played from U-disk.
                            if (!playListData.IsSuperWideScreen && widget.Fold.LayoutItems.Count == 0 && !isUDiskPlay)
                                widget.Fold = null;
                        }
                        // In these cases the fold data places the content, so the container simply
                        // covers the whole display.
                        if (playListData.IsSuperWideScreen || realCrossScreens || (isUDiskPlay && !isVertical))
                        {
                            // Full display: x 0%, y 0%, width 100%, height 100%.
                            wc.Layout.Setxyzwh("0%", "0%", "100%", "100%");
                        }
                        else if (tempFM.Count == 1)
                        {

                            // Count 1 case: the whole part of x over the device width picks the
                            // strip, the remainder is the new x, and y moves down one program
                            // height per strip. Example: program 3840x540, device 1920x1080,
                            // container x 2400 y 100 w 600 h 200: xP 1.25, strip 1, x 25%, y (100
                            // + 540) / 1080 = 59.26%, width 31.25%, height 18.52%.
                            var xP = CustomConvert.ToDouble(wc.Layout.x) / tempFM.RealWidth;
                            var xNum = Math.Floor(xP);
                            xP -= xNum;
                            wc.Layout.Setxyzwh($"{xP * 100}%",
                            $"{(CustomConvert.ToDouble(wc.Layout.y) + xNum * playListData.Height) / tempFM.RealHeight * 100}%",
                            $"{CustomConvert.ToDouble(wc.Layout.width) / tempFM.RealWidth * 100}%",
                            $"{CustomConvert.ToDouble(wc.Layout.height) / tempFM.RealHeight * 100}%");
                        }
                        else
                        {
                            // Count other than 1: reference sizes start as the program size.
                            var realWidth = (int)programObj.Width;
                            var realHeight = (int)programObj.Height;

                            // For a horizontal program the reference area is the program cut into
                            // Count strips stacked one above another (side by side for a vertical
                            // fold); for a vertical program the program size is used as is.
                            if (!isVertical)
                            {
                                //横幅
                                if (tempFM.Orientation == "HORIZONTAL")
                                {
                                    realWidth = realWidth / tempFM.Count;
                                    realHeight = realHeight * tempFM.Count;
                                }
                                else //竖幅
                                {
                                    realWidth = realWidth * tempFM.Count;
                                    realHeight = realHeight / tempFM.Count;
                                }
                            }

                            var n = 0;
                            var x = 0d;
                            var y = 0d;
                            if (tempFM.Orientation == "HORIZONTAL")
                            {
                                // n is the strip holding the container's x; the container moves
                                // left n strip widths and down n strip heights. Example with Count
                                // 2, program 3840x540: realWidth 1920, realHeight 1080, x 2400 y
                                // 100 gives n 1, x 480, y 640, i.e. 25% and 59.26%. int.Parse
                                // needs a whole-number pixel string.
                                n = int.Parse(wc.Layout.x) / realWidth;

                                x = CustomConvert.ToDouble(wc.Layout.x) - n * realWidth;

                                y = n * (realHeight / tempFM.Count) + CustomConvert.ToDouble(wc.Layout.y);
                            }
                            else
                            {
                                // Same mapping along y for a vertical fold.
                                n = int.Parse(wc.Layout.y) / realHeight;

                                x = n * (realWidth / tempFM.Count) + CustomConvert.ToDouble(wc.Layout.x);

                                y = CustomConvert.ToDouble(wc.Layout.y) - n * realHeight;
                            }

                            // Final position and size as percentages of the adjusted reference
                            // size.
                            wc.Layout.Setxyzwh($"{x / realWidth * 100}%",
                                $"{y / realHeight * 100}%",
                                $"{CustomConvert.ToDouble(wc.Layout.width) / realWidth * 100}%",
                                $"{CustomConvert.ToDouble(wc.Layout.height) / realHeight * 100}%");
                        }
                        // Long-screen containers are sent without a border.
                        wc.Border = null;
                    }
                }
                #endregion
            }
            #endregion
            NLogHelper.LogInfo(LogModuleType.PROGRAM, $"开始处理播放时长转换，节目UUID: {programObj.Uuid}，页面数量: {programObj.SceneItems?.Count ?? 0}");
            //播放时长转换处理
            foreach (var scene in programObj.SceneItems)
            {
                // A zero repeat count is raised to 1; other values are kept.
                if (scene.RepeatCount == 0)
                {
                    // The reset is logged with the page name and Uuid.
                    scene.RepeatCount = 1;
                    NLogHelper.LogDebug(LogModuleType.PROGRAM, $"页面 {scene.Page?.Name} (UUID: {scene.Uuid}) 重复次数为0，已重置为1");
                }
                
                foreach (var widget in scene.Page.Widgets)
                {
                    if (widget.Type == MediaTypeEnum.ARCH_TEXT.ToString())
                    {
                        if (widget.Metadata is RichTextInfo richText)
                        {
                            if (richText.Content != null)
                            {
                                if (richText.Content.BackgroundMusic != null)
                                {
                                    long originalBgMusicDuration = richText.Content.BackgroundMusic.Duration;
                                    richText.Content.BackgroundMusic.Duration = richText.Content.BackgroundMusic.Duration * 1000;
                                    NLogHelper.LogDebug(LogModuleType.PROGRAM, $"窗口 {widget.Name} (UUID: {widget.Uuid}) 背景音乐时长转换：{originalBgMusicDuration}秒 -> {richText.Content.BackgroundMusic.Duration}毫秒，窗口媒体播放时长: {widget.Duration}毫秒");
                                }
                            }
                        }
                    }
                }

                // Text widgets inside containers have their background music duration multiplied
                // by 1000, from seconds to milliseconds, e.g. 15 becomes 15000.
                foreach (var wc in scene.Page.WidgetContainers)
                {
                    foreach (var widget in wc.Contents.Widgets)
                    {
                        if (widget.Type == MediaTypeEnum.ARCH_TEXT.ToString())
                        {
                            if (widget.Metadata is RichTextInfo richText)
                            {
                                if (richText.Content != null)
                                {
                                    if (richText.Content.BackgroundMusic != null)
                                    {
                                        // The scaling is applied to the object CopyObject returns,
                                        // which then becomes the widget's metadata.
                                        richText = Brireria.Base.Utils.Helper.iJsonConvert.CopyObject(richText);
                                        widget.Metadata = richText;
                                        long originalBgMusicDuration = richText.Content.BackgroundMusic.Duration;
                                        richText.Content.BackgroundMusic.Duration = richText.Content.BackgroundMusic.Duration * 1000;
                                        NLogHelper.LogDebug(LogModuleType.PROGRAM, $"窗口 {widget.Name} (UUID: {widget.Uuid}) 背景音乐时长转换：{originalBgMusicDuration}秒 -> {richText.Content.BackgroundMusic.Duration}毫秒，窗口媒体播放时长: {widget.Duration}毫秒");
                                    }
                                }
                            }
                        }
                        else if (widget.Type == MediaTypeEnum.TABLE.ToString())
                        {
                            // Tables built from a database and plain tables are read as different
                            // metadata types but get the same unit fix.
                            if (widget.OriginalType == MediaTypeEnum.DATABASE.ToString())
                            {
                                if (widget.GetMetadata<DataBaseInfos>() is DataBaseInfos databaseInfos)
                                {
                                    if (databaseInfos.Content?.DisplayStyle?.PageSwitchAttributes != null)
                                    {
                                        long originalRemainDuration = databaseInfos.Content.DisplayStyle.PageSwitchAttributes.RemainDuration;
                                        // Above 900 the value is taken as milliseconds and rounded
                                        // to seconds. Math.Round rounds halves to even: 5000 gives
                                        // 5, 2500 gives 2, 950 gives 1; 900 and below are left
                                        // alone.
                                        if (databaseInfos.Content.DisplayStyle.PageSwitchAttributes.RemainDuration > 900) // 大于900视为毫秒，转换为秒
                                        {
                                            databaseInfos.Content.DisplayStyle.PageSwitchAttributes.RemainDuration = (int)Math.Round(databaseInfos.Content.DisplayStyle.PageSwitchAttributes.RemainDuration / 1000.0);
                                            NLogHelper.LogDebug(LogModuleType.PROGRAM, $"表格窗口 {widget.Name} (UUID: {widget.Uuid}) 每页时长转换：{originalRemainDuration}毫秒 -> {databaseInfos.Content.DisplayStyle.PageSwitchAttributes.RemainDuration}秒，窗口媒体播放时长: {widget.Duration}毫秒");
                                        }
                                    }
                                }
                            }
                            else
                            {
                                if (widget.GetMetadata<TableInfo>() is TableInfo table)
                                {
                                    if (table.Content?.DisplayStyle?.PageSwitchAttributes != null)
                                    {
                                        long originalRemainDuration = table.Content.DisplayStyle.PageSwitchAttributes.RemainDuration;
                                        // Same threshold and rounding as the database case above.
                                        if (table.Content.DisplayStyle.PageSwitchAttributes.RemainDuration > 900) // 大于900视为毫秒，转换为秒
                                        {
                                            table.Content.DisplayStyle.PageSwitchAttributes.RemainDuration = (int)Math.Round(table.Content.DisplayStyle.PageSwitchAttributes.RemainDuration / 1000.0);
                                            NLogHelper.LogDebug(LogModuleType.PROGRAM, $"表格窗口 {widget.Name} (UUID: {widget.Uuid}) 每页时长转换：{originalRemainDuration}毫秒 -> {table.Content.DisplayStyle.PageSwitchAttributes.RemainDuration}秒，窗口媒体播放时长: {widget.Duration}毫秒");
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            NLogHelper.LogInfo(LogModuleType.PROGRAM, "播放时长转换处理完成");
            // 导出时恢复序列化前的 AI 生成标记
            if (isExport && aiGeneratedSnapshot != null)
                RestoreAiGeneratedFlags(programObj, aiGeneratedSnapshot);

            return programObj;
        }
        #endregion

        #region 页面转换
        /// <summary>
        /// 转换为新的节目到文件
        /// </summary>
        public static void Convert_SceneItems(List<SceneData> SceneItems, ref List<DesUnit> duList, ref List<AudioListData> audioDataList, string ProgramUuid, List<FileInfo> pageThumbnailList, bool isLower = false, bool isExport = false)
        {
            // Two passes over the same scenes: the first folds media repeat counts into durations
            // for loose and contained widgets, the second gathers audio groups, media files and
            // one thumbnail per scene. Both passes change the scene objects passed in.
            foreach (var sceneItem in SceneItems)
            {
                // 下发前兼容处理：次数 > 1 时按次数扩大媒体的实际播放时长，次数置为1
                if (sceneItem?.Page != null)
                {
                    // 处理Page直接的Widgets
                    if (sceneItem.Page.Widgets != null)
                    {
                        foreach (var widget in sceneItem.Page.Widgets)
                        {
                            // Null widgets are skipped; a null RepeatCount means no folding.
                            if (widget != null && widget.RepeatCount.HasValue)
                            {
                                if (widget.RepeatCount.Value > 1)
                                {
                                    // Example: Duration 5000 ms with RepeatCount 3 becomes 15000
                                    // ms and RepeatCount 1. Counts of 1 or less are left alone.
                                    long originalDuration = widget.Duration;
                                    long originalRepeatCount = widget.RepeatCount.Value;
                                    widget.Duration = originalDuration * originalRepeatCount;
                                    widget.RepeatCount = 1;  // 设置为1，让播放引擎只播放1遍
                                    NLogHelper.LogDebug($"下发前兼容处理：媒体 {widget.Name} (UUID: {widget.Uuid}) 次数转换：时长 {originalDuration}ms × 次数 {originalRepeatCount} = {widget.Duration}ms，次数已设置为1");
                                }
                            }
                        }
                    }

                    // 处理WidgetContainer中的Widgets
                    if (sceneItem.Page.WidgetContainers != null)
                    {
                        foreach (var container in sceneItem.Page.WidgetContainers)
                        {
                            if (container?.Contents?.Widgets != null)
                            {
                                foreach (var widget in container.Contents.Widgets)
                                {
                                    if (widget != null && widget.RepeatCount.HasValue)
                                    {
                                        if (widget.RepeatCount.Value > 1)
                                        {
                                            // Same folding for widgets inside containers.
                                            long originalDuration = widget.Duration;
                                            long originalRepeatCount = widget.RepeatCount.Value;
                                            widget.Duration = originalDuration * originalRepeatCount;
                                            widget.RepeatCount = 1;  // 设置为1，让播放引擎只播放1遍
                                            NLogHelper.LogDebug($"下发前兼容处理：容器内媒体 {widget.Name} (UUID: {widget.Uuid}) 次数转换：时长 {originalDuration}ms × 次数 {originalRepeatCount} = {widget.Duration}ms，次数已设置为1");
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // The placeholder picture is the thumbnail used when a scene has no thumbnail file of
            // its own.
            var logoPath = Config.CommonFolderHelper.GetStartupPath("PlaceholderPicture.png", "Images");
            var logoMd5 = FileManager.GetMD5WithFilePath(logoPath, false);
            var logoFileName = logoMd5 + ".png";
            // Counts scenes that have audio; Convert_AudioListData increments it, so groups are
            // named audioList1.json, audioList2.json and so on in scene order within this call.
            int nIndex = 0;
            #region 循环所有页面
            // The repeat folding above has finished for every scene before any resource is
            // collected.
            foreach (var sceneItem in SceneItems)
            {
                // 处理音频列表数据
                Convert_AudioListData(sceneItem, ref audioDataList, ref duList, ref nIndex, isLower);
                // 处理背景视图数据
                Convert_Widgets(sceneItem.Page.Widgets.ToList(), ref duList);
                // Also renumbers the scene's containers from 1000 before ConvertPlaylist copies
                // the program.
                Convert_WidgetContainers(sceneItem.Page.WidgetContainers.ToList(), ref duList,isExport);
               
                // Preference order: {scene Uuid}.jpg in the program's thumbnail folder, then the
                // file named by scene.Thumbnail in that folder, then the placeholder.
                FileInfo fileInfo = new FileInfo(logoPath, logoMd5, FileManager.GetFileSizeByFilePath(logoPath), logoFileName);
                var localFileName = $"{sceneItem.Uuid}.jpg";
                var srcFileName = sceneItem.Thumbnail ?? "";
                var localPath = Config.CommonFolderHelper.GetThumbnailPath(localFileName, ProgramUuid);
                var srcPath = Config.CommonFolderHelper.GetThumbnailPath(srcFileName, ProgramUuid);
                // An existing {scene Uuid}.jpg wins even if scene.Thumbnail names another file.
                if (File.Exists(localPath))
                {
                    string thumbnailName = FileManager.GetMD5WithFilePath(localPath, false);
                    fileInfo = new FileInfo(localPath, thumbnailName, FileManager.GetFileSizeByFilePath(localPath), thumbnailName + Path.GetExtension(localPath));
                }
                else if (File.Exists(srcPath))
                {
                    string thumbnailName = FileManager.GetMD5WithFilePath(srcPath, false);
                    fileInfo = new FileInfo(srcPath, thumbnailName, FileManager.GetFileSizeByFilePath(srcPath), thumbnailName + Path.GetExtension(srcPath));
                }
                
                // The scene now refers to its thumbnail by the chosen FileInfo's Name, the name
                // the thumbnail list and the Planlist use.
                sceneItem.Thumbnail = fileInfo.Name;
                // Entries are unique by Name, so many scenes falling back on the placeholder add
                // it once.
                if (!pageThumbnailList.Any(x => x.Name == fileInfo.Name))
                {
                    pageThumbnailList.Add(fileInfo);
                }
            }
            #endregion
        }
        #endregion

        #region 修改窗口容器的坐标和宽高
        /// <summary>
        /// Turns a layout value into pixels: "50%" with dimension 1080 gives 540, "300" gives 300,
        /// and null or blank gives 0. A '%' anywhere marks a percentage.
        /// </summary>
        private static double LayoutValueToPixels(string? value, double dimension)
        {
            if (string.IsNullOrWhiteSpace(value))
                return 0;

            // Whitespace around the value is ignored, so " 25% " still gives a quarter of the
            // dimension.
            var trimmed = value.Trim();
            var containsPercentage = trimmed.Contains('%');
            var numeric = CustomConvert.ToDouble(trimmed.Replace("%", string.Empty));
            if (!containsPercentage)
                return numeric;

            return numeric * dimension / 100;
        }

        /// <summary>
        /// Splits one fixed-row Office widget into a picture container showing the header image at
        /// the widget's top and a container for the table body below it. Returns an empty list when
        /// the widget is not Office, has no metadata or cannot be copied. The widget passed in is
        /// changed and becomes the table part.
        /// </summary>
        private List<WidgetContainerData> ConvertOffice(WidgetData item, (double Item1, double Item2) dimensions, bool isLongScreen, FoldModel? tempFM, bool isExport, ref int WidgetContainerIndex, ref int WidgetIndex)
        {
            if (item.Type != MediaTypeEnum.OfficeControl.ToString())
                return new List<WidgetContainerData>();

            var od = item.GetMetadata<OfficeData>();

            if (od == null) return new List<WidgetContainerData>();

            var res = new List<WidgetContainerData>();

            // 固定行转换：头图一个容器 + 表格内容一个容器
            var headContainerData = Brireria.Base.Utils.Helper.iJsonConvert.CopyObject(item);

            if (headContainerData == null)
                return new List<WidgetContainerData>();
            
            // 获取头图的原始像素高度
            var headerHeight = Brireria.Base.Utils.Helper.ImageHelper.GetIntResolution(od.HeadImagePath).Item2;
            
            // All four values are converted to pixels against the program size, since the stored
            // layout may mix pixel and percentage strings.
            double originalX = LayoutValueToPixels(item.Layout.x, dimensions.Item1);
            double originalY = LayoutValueToPixels(item.Layout.y, dimensions.Item2);
            double originalWidth = LayoutValueToPixels(item.Layout.width, dimensions.Item1);
            double originalHeight = LayoutValueToPixels(item.Layout.height, dimensions.Item2);
            // Only used in the log line below.
            var containsPercentage = item.Layout.x?.Contains("%") == true || item.Layout.y?.Contains("%") == true || item.Layout.width?.Contains("%") == true || item.Layout.height?.Contains("%") == true;
            
            NLogHelper.LogDebug(LogModuleType.PROGRAM, $"ConvertOffice 固定行: 屏幕={dimensions.Item1}x{dimensions.Item2} 原始Layout(x={item.Layout.x},y={item.Layout.y},w={item.Layout.width},h={item.Layout.height}) 含百分比={containsPercentage} " +
                $"换算像素(x={originalX:F0},y={originalY:F0},w={originalWidth:F0},h={originalHeight:F0}) 头图高={headerHeight}");
            
            // The copied widget becomes a plain picture whose file is the header image, named by
            // its GetMD5WithFilePath value plus extension.
            headContainerData.Type = MediaTypeEnum.PICTURE.ToString();
            headContainerData.OriginalDataSource = od.HeadImagePath;
            headContainerData.ShowPic = od.HeadImagePath;
            headContainerData.DataSource = FileManager.GetMD5WithFilePath(od.HeadImagePath, false) + Path.GetExtension(od.HeadImagePath);
            headContainerData.Layout.screenWidth = dimensions.Item1;
            headContainerData.Layout.screenHeight = dimensions.Item2;
            // Header keeps the widget's x, y and width; its height is the header image's own pixel
            // height (second value from GetIntResolution). ConvertWidgetContainerData turns these
            // pixel strings into percentages.
            headContainerData.Layout.Setxyzwh(originalX.ToString(), originalY.ToString(), originalWidth.ToString(), headerHeight.ToString());
            // With no metadata, later metadata conversion skips the header widget.
            headContainerData.Metadata = null; // 头图不需要OfficeData
            
            // The header container consumes the first pair of ids from the shared counters; the
            // table container takes the next pair.
            var headContainer = ConvertWidgetContainerData(headContainerData, dimensions.Item1, dimensions.Item2, isLongScreen, tempFM, isExport, ref WidgetContainerIndex, ref WidgetIndex);
            res.Add(headContainer);
            
            // 表格内容容器（可滚动区）位于头图下方
            item.Layout.screenWidth = dimensions.Item1;
            // The table widget's layout gets the program size before its layout is rewritten in
            // pixels.
            item.Layout.screenHeight = dimensions.Item2;
            // Example: widget y 100 and height 600 px with an 80 px header: header container at y
            // 100 height 80, table container at y 180 height 520.
            var newY = originalY + headerHeight;
            var tableHeight = originalHeight - headerHeight;
            
            NLogHelper.LogDebug(LogModuleType.PROGRAM, 
                $"ConvertOffice 固定行: 固定区rect(x={originalX:F0},y={originalY:F0},w={originalWidth:F0},h={headerHeight}) " +
                $"可滚动区rect(x={originalX:F0},y={newY:F0},w={originalWidth:F0},h={tableHeight:F0})");
            
            // The table part keeps x and width, starts right under the header and keeps the
            // remaining height; ConvertWidgetContainerData turns these pixel strings into
            // percentages.
            item.Layout.Setxyzwh(originalX.ToString(), newY.ToString(), originalWidth.ToString(), tableHeight.ToString());
            
            // The table container is created before ConvertMetadata runs but holds the same widget
            // object, so it carries the picture-group metadata and type set next.
            var tableContainer = ConvertWidgetContainerData(item, dimensions.Item1, dimensions.Item2, isLongScreen, tempFM, isExport, ref WidgetContainerIndex, ref WidgetIndex);
            // isExport is passed as false so the Office data is always turned into a picture list
            // here; ConvertMetadata also records OfficeControl as OriginalType.
            item.Metadata = ConvertMetadata(item, false);
            item.Type = MediaTypeEnum.PICTURE_GROUP.ToString();
            res.Add(tableContainer);
            return res;
        }
        #endregion

        #region 音频列表转换
        /// <summary>
        /// 转换数据
        /// </summary>
        /// <param name="sceneData"></param>
        /// <param name="audioDataList"></param>
        public static void Convert_AudioListData(SceneData sceneData, ref List<AudioListData> audioDataList, ref List<DesUnit> duList, ref int nIndex, bool isLower = false)
        {
            // Only the page border's audio list becomes an audio group; a scene with no list or an
            // empty list is skipped without using a group number.
            var audios = sceneData.Page.Border.AudioListData;
            if (audios != null)
            {
                var lst = audios.audioList;
                // An empty list ends the method before any group number is used.
                if (lst.Count <= 0) return;
                // nIndex is shared by reference across scenes, so the next scene with audio gets
                // the next number.
                nIndex = nIndex + 1;

                if (isLower == false)
                {
                    // Normally the scene names the group; with isLower the list and the group name
                    // move to the first container, which must exist.
                    sceneData.AudioGroup = "audioList" + nIndex + ".json";
                }
                else
                {
                    sceneData.Page.WidgetContainers[0].Border.AudioListData = sceneData.Page.Border.AudioListData;
                    sceneData.Page.WidgetContainers[0].AudioGroup = "audioList" + nIndex + ".json";
                }
                // The group's own name becomes its file name in ConvertPlanlist.
                audios.AudioGroup = "audioList" + nIndex + ".json";

                foreach (var AudioDetail in lst)
                {
                    // Each track is looked up in the audio folder by its dataSource, and the Md5
                    // recorded is the file name without extension. Missing files are left out.
                    var sourcePath = Config.CommonFolderHelper.GetAudioPath(AudioDetail.dataSource, "");
                    if (File.Exists(sourcePath))
                    {
                        var fileMd5 = Path.GetFileNameWithoutExtension(sourcePath);
                        var size = FileManager.GetFileSizeByFilePath(sourcePath);

                        duList.Add(new DesUnit
                        {
                            FileName = AudioDetail.dataSource,
                            Url = sourcePath,
                            Md5 = fileMd5,
                            Size = size,
                            Type = MediaTypeEnum.AUDIO.ToString()
                        });
                    }
                }
                // The group is added whether or not any of its files were found.
                audioDataList.Add(audios);
            }
        }

        /// <summary>
        /// 转换过程
        /// </summary>
        /// <param name="Widgets"></param>
        /// <param name="duList"></param>
        public static void Convert_Widgets(List<WidgetData>? Widgets, ref List<DesUnit> duList)
        {
            // Handles loose page widgets: text and picture widgets add their border audio, split
            // videos add only their segments, and any widget with a source path and a DataSource
            // adds its media file. Widgets must not be null.
            foreach (var wm in Widgets)
            {
                // Office and colorful text widgets add no entry here, not even border audio.
                if (wm.Type == MediaTypeEnum.OfficeControl.ToString())
                {
                    continue;
                }
                else if (wm.Type == MediaTypeEnum.COLORFUL_TEXT.ToString())
                {
                    continue;
                }
                else if ((wm.Type == MediaTypeEnum.ARCH_TEXT.ToString() || wm.Type == MediaTypeEnum.PICTURE.ToString()))
                {
                    // Only tracks already in the audio folder are listed.
                    foreach (var AudioDetail in wm.Border.AudioListData.audioList)
                    {
                        var sourcePath = Config.CommonFolderHelper.GetAudioPath(AudioDetail.dataSource, "");
                        if (File.Exists(sourcePath))
                        {
                            var fileMd5 = Path.GetFileNameWithoutExtension(sourcePath);
                            var size = FileManager.GetFileSizeByFilePath(sourcePath);

                            duList.Add(new DesUnit
                            {
                                FileName = AudioDetail.dataSource,
                                Url = sourcePath,
                                Md5 = fileMd5,
                                Size = size,
                                Type = MediaTypeEnum.AUDIO.ToString()
                            });
                        }
                    }
                }
                else if (wm.Type == MediaTypeEnum.VIDEO.ToString())
                {
                    // TestCase10: 如果视频已分割，使用分割媒体文件而不是原始视频
                    var videoSegments = wm.Segments;
                    // A split video is represented by its segments; the original file is not
                    // listed.
                    if (videoSegments != null && videoSegments.Count > 0)
                    {
                        // 视频已分割，视频由子分割媒体项下发，原始视频只作为父节点存在。
                        AddVideoSegmentsToDuList(wm, ref duList);
                        // Skips the generic listing and the border audio copy for the split video.
                        continue; // 跳过添加原始视频，只添加分割媒体
                    }
                }
                
                // 有源文件的媒体加入下发列表
                if (!string.IsNullOrWhiteSpace(wm.OriginalDataSource))
                {
                    var curr = new DesUnit();
                    // The early continue also skips the border audio copy at the end of this
                    // iteration.
                    if (string.IsNullOrWhiteSpace(wm.DataSource))
                    {
                        // A widget with a source path but no DataSource is skipped; the rest of
                        // this list is still processed.
                        continue;
                    }
                    curr.FileName = wm.DataSource;
                    if (wm.DataSource.Contains("."))
                    {
                        // Md5 is the DataSource up to the first '.', with a trailing For1080
                        // removed: "abc.mp4" gives "abc", "abcFor1080.mp4" gives "abc".
                        curr.Md5 = wm.DataSource.Split('.')[0];
                    }
                    else
                    {
                        curr.Md5 = wm.DataSource;
                    }
                    // The suffix is removed only when it ends the name part.
                    if (curr.Md5 != null && curr.Md5.EndsWith("For1080"))
                    {
                        curr.Md5 = curr.Md5.Replace("For1080", string.Empty);
                    }
                    curr.FileName = wm.DataSource;
                    curr.Url = wm.OriginalDataSource;
                    curr.Type = wm.Type;
                    curr.Name = wm.Name;
                    // Size from the file on disk when it exists, else the stored FileSize.
                    curr.Size = GetWidgetMediaFileSize(wm);
                    duList.Add(curr);
                }

                // Copies each border track from its original location into the audio folder under
                // its dataSource name; nothing is listed here.
                if (wm.Border!=null)
                {
                    foreach (var AudioDetail in wm.Border.AudioListData.audioList)
                    {
                        // Only tracks whose original file exists are copied.
                        if (File.Exists(AudioDetail.originalDataSource))
                        {
                            Brireria.Base.Utils.Helper.FileManager.CopyFile(AudioDetail.originalDataSource, Config.CommonFolderHelper.GetAudioPath(AudioDetail.dataSource, ""));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Prefers the live size of the source file and falls back to the stored FileSize, which
        /// may be null.
        /// </summary>
        private static long? GetWidgetMediaFileSize(WidgetData widgetItem)
        {
            if (!string.IsNullOrWhiteSpace(widgetItem.OriginalDataSource) && File.Exists(widgetItem.OriginalDataSource))
            {
                return FileManager.GetFileSizeByFilePath(widgetItem.OriginalDataSource);
            }

            return widgetItem.FileSize;
        }

        /// <summary>
        /// TestCase10: 添加视频分割文件到下载列表
        /// </summary>
        private static void AddVideoSegmentsToDuList(WidgetData widget, ref List<DesUnit> duList)
        {
            // Lists one entry per named segment, looked up in the video split folder. Md5 is the
            // segment name without extension, and Type and Name come from the parent video.
            var addedCount = 0;
            foreach (var segment in widget.Segments ?? new List<Brireria.ProgramManager.Models.JsonModel.VideoSegment>())
            {
                // A segment without a name cannot be located and is not listed.
                if (string.IsNullOrWhiteSpace(segment.Name))
                {
                    continue;
                }

                var segmentSourcePath = Config.CommonFolderHelper.GetVideoSplitPath(segment.Name, false);
                // A missing segment file is still listed, with size 0.
                var fileSize = File.Exists(segmentSourcePath) ? FileManager.GetFileSizeByFilePath(segmentSourcePath) : 0L;
                duList.Add(new DesUnit
                {
                    FileName = segment.Name,
                    Url = segmentSourcePath,
                    Md5 = Path.GetFileNameWithoutExtension(segment.Name),
                    Size = fileSize,
                    Type = widget.Type,
                    Name = widget.Name
                });
                addedCount++;
            }
            
            // The logged count is lower than the segment total when unnamed segments were skipped.
            NLogHelper.LogDebug(LogModuleType.Video, 
                $"VideoSplit TestCase10: Split media files added to duList for publish, " +
                $"widgetUuid={widget.Uuid}, addedCount={addedCount}, totalSegments={widget.Segments?.Count ?? 0}");
        }

        /// <summary>
        /// 转换过程
        /// </summary>
        /// <param name="WidgetContainers"></param>
        /// <param name="duList"></param>
        public static void Convert_WidgetContainers(List<WidgetContainerData>? WidgetContainers, ref List<DesUnit> duList, bool isExport = false)
        {
            // Container ids restart at 1000 on each call, so every scene numbers its containers
            // 1000, 1001 and so on in list order.
            int index = 1000;
            foreach (var wc in WidgetContainers)
            {
                wc.Id = index++;
                // Each border track present in the audio folder is listed as AUDIO, with the file
                // name without extension as Md5.
                foreach (var AudioDetail in wc?.Border?.AudioListData.audioList)
                {
                    var sourcePath = Config.CommonFolderHelper.GetAudioPath(AudioDetail.dataSource, "");
                    if (File.Exists(sourcePath))
                    {
                        Brireria.Base.Utils.Helper.FileManager.CopyFile(sourcePath, Config.CommonFolderHelper.GetAudioPath(AudioDetail.dataSource, ""));
                        var fileMd5 = Path.GetFileNameWithoutExtension(sourcePath);
                        var size = FileManager.GetFileSizeByFilePath(sourcePath);
                        duList.Add(new DesUnit
                        {
                            FileName = AudioDetail.dataSource,
                            Url = sourcePath,
                            Md5 = fileMd5,
                            Size = size,
                            Type = MediaTypeEnum.AUDIO.ToString()
                        });
                    }
                }

                // An existing border image is copied into the audio folder under its
                // GetMD5WithFilePath value plus extension and listed as a PICTURE; ConvertPlaylist
                // gives BorderSource the same name for styles above 5.
                if (wc.Border != null)
                {
                    var path = wc.Border.BorderSource;
                    // Only an existing file is copied and listed; Size comes from the file on
                    // disk.
                    if (File.Exists(path))
                    {
                        var info = new System.IO.FileInfo(path);
                        var md5 = FileManager.GetMD5WithFilePath(path, false);
                        Brireria.Base.Utils.Helper.FileManager.CopyFile(path, Config.CommonFolderHelper.GetAudioPath(md5 + Path.GetExtension(path), ""));
                        duList.Add(new DesUnit
                        {
                            FileName = md5 + Path.GetExtension(path),
                            Url = path,
                            Md5 = md5,
                            Size = info.Length,
                            Type = MediaTypeEnum.PICTURE.ToString()
                        });
                    }
                }

                // Font families are gathered per container and deduplicated before their files are
                // looked up.
                List<string> fonts = new List<string>();
                foreach (var wm in wc.Contents.Widgets)
                {
                    #region 处理office的多图集合
                    // Office widgets list the header image and every page image; the continue at
                    // the end skips font collection and the generic source listing for them.
                    if (wm.Type == MediaTypeEnum.OfficeControl.ToString())
                    {
                        var od = wm.GetMetadata<OfficeData>();
                        if (od == null)
                        {
                            NLogHelper.LogError(LogModuleType.PROGRAM, "GetMetadata == null");
                            continue;
                        }
                        // On export the Office source itself is listed too, with the widget Name
                        // as file name and DataSource as Md5.
                        if (isExport)
                        {
                            duList.Add(new DesUnit
                            {
                                FileName = wm.Name,
                                Url = wm.OriginalDataSource,
                                Md5 = wm.DataSource,
                                Size = wm.FileSize,
                                Type = MediaTypeEnum.OfficeControl.ToString()
                            });
                        }

                        // The header image is listed under its GetMD5WithFilePath value plus
                        // extension, matching the DataSource ConvertOffice gives the header
                        // picture.
                        if (File.Exists(od.HeadImagePath))
                        {
                            string headerImagePath = od.HeadImagePath;
                            string headerMd5 = FileManager.GetMD5WithFilePath(headerImagePath, false);
                            string headerDataSource = headerMd5 + Path.GetExtension(headerImagePath);
                            long headerSize = FileManager.GetFileSizeByFilePath(headerImagePath);
                            duList.Add(new DesUnit
                            {
                                FileName = headerDataSource,
                                Url = headerImagePath,
                                Md5 = headerMd5,
                                Size = headerSize,
                                Type = MediaTypeEnum.PICTURE.ToString()
                            });
                        }

                        // 处理所有imagePaths中的图片（对于表格控件，这些可能是PDF转换后的多页图片）
                        foreach (var path in od.ImagePaths)
                        {
                            // Missing page images are skipped.
                            if (File.Exists(path))
                            {
                                // Outside export the name is the GetMD5WithFilePath value plus
                                // extension, the same DataSource that ConvertMetadata gives each
                                // picture item.
                                string md5 = FileManager.GetMD5WithFilePath(path, false);
                                // 导出模式下，使用原始文件名（包含_pageX后缀），确保导出的ZIP包含所有文件
                                string fileName = isExport
                                    ? Path.GetFileName(path)
                                    : md5 + Path.GetExtension(path);
                                long size = FileManager.GetFileSizeByFilePath(path);
                                duList.Add(new DesUnit
                                {
                                    FileName = fileName,
                                    Url = path,
                                    Md5 = md5,
                                    Size = size,
                                    Type = MediaTypeEnum.PICTURE.ToString()
                                });
                            }
                        }

                        continue;
                    }
                    #endregion
                    #region 处理FontFamily转文件名
                    // Also applies to a widget already turned into a picture group from colorful
                    // text by PointToPointConverter, so its rendered pictures are listed.
                    if (wm.Type == MediaTypeEnum.COLORFUL_TEXT.ToString()
                        || (wm.Type == MediaTypeEnum.PICTURE_GROUP.ToString() && wm.OriginalType == MediaTypeEnum.COLORFUL_TEXT.ToString()))
                    {
                        var colorfultext = wm.GetMetadata<ColorfulTextMediaInfo>();
                        if (colorfultext == null)
                        {
                            NLogHelper.LogInfo(LogModuleType.PROGRAM, $"Convert container GetMetadata == null");
                            continue;
                        }
                        GetPictureListSource(colorfultext.PictureListSource, ref duList);

                        if (colorfultext.ContentInfo.TextProperty.EffectTypeInfo.EffectType == ColorfulTextEffectType.TEXTURE)
                        {
                            var filePath = colorfultext.ContentInfo.TextProperty.EffectTypeInfo.TempTexturePath;
                            // Without its texture file the widget's fonts and source file are not
                            // collected either, since the continue skips both.
                            if (!File.Exists(filePath))
                            {
                                continue;
                            }
                            var md5 = FileManager.GetMD5WithFilePath(filePath, false);
                            var newName = md5 + Path.GetExtension(filePath);
                            var size = FileManager.GetFileSizeByFilePath(filePath);
                            duList.Add(new DesUnit
                            {
                                FileName = newName,
                                Url = filePath,
                                Md5 = md5,
                                Size = size,
                                Type = MediaTypeEnum.COLORFUL_TEXT.ToString()
                            });
                        }
                    }
                    else if (wm.Type == MediaTypeEnum.ARCH_TEXT.ToString()
                     || (wm.Type == MediaTypeEnum.PICTURE_GROUP.ToString() && wm.OriginalType == MediaTypeEnum.ARCH_TEXT.ToString()))
                    {
                        var archtext = wm.GetMetadata<RichTextInfo>();
                        if (archtext == null)
                        {
                            NLogHelper.LogInfo(LogModuleType.PROGRAM, $"Convert container GetMetadata == null");
                            continue;
                        }
                        GetPictureListSource(archtext.PictureListSource, ref duList);
                        // The text's switching type is taken from its display style, STATIC when
                        // unset.
                        archtext.Type = archtext.Content?.DisplayStyle?.Type ?? SwitchingType.STATIC;
                        // A static text with exactly one picture gets in-animation type 0.
                        if (archtext.Type == SwitchingType.STATIC && archtext.PictureListSource!=null && archtext.PictureListSource.Count == 1)
                        {
                            archtext.PictureListSource[0].InAnimation.Type = 0;
                        }
                    }
                    // Collects fonts for every widget that reached this point.
                    Brireria.Core.Program.Helper.WidgetHelper.GetFontsByWidget(fonts, wm);
                    //时钟窗口处理夏令时

                    if (wm.Type == MediaTypeEnum.ANALOG_CLOCK.ToString() || wm.Type == MediaTypeEnum.DIGITAL_CLOCK.ToString())
                    {
                        Brireria.Core.Program.Helper.WidgetHelper.SummerTimeConversion(wm);
                    }
                    #endregion
                    #region 视频流的URL视频解析
                    // These types have no source file to send, and they skip the generic listing
                    // below.
                    if (wm.Type == MediaTypeEnum.HDMI.ToString()
                        || wm.Type == MediaTypeEnum.STREAM_MEDIA.ToString()
                        || wm.Type == MediaTypeEnum.HTML.ToString()
                        || wm.Type == MediaTypeEnum.SIMPLE_RSS.ToString()
                        || wm.Type == MediaTypeEnum.TABLE.ToString()
                        || wm.Type == MediaTypeEnum.DATABASE.ToString())
                    {
                        // 这些类型不下发源文件
                        continue;
                    }
                    else if (wm.Type == MediaTypeEnum.VIDEO.ToString())
                    {
                        // TestCase4: 如果视频已分割，跳过原始视频文件添加到duList
                        // 原始视频只需要作为节目编辑器的父节点存在，不需要下发给播放器
                        // 播放器只需要分割文件进行播放
                        if (wm.Segments != null && wm.Segments.Count > 0)
                        {
                            // Split videos send their segments instead of the original file.
                            NLogHelper.LogDebug(LogModuleType.Video, 
                                $"VideoSplit TestCase10: Collecting split media files for publish, " +
                                $"widgetUuid={wm.Uuid}, segmentCount={wm.Segments.Count}, " +
                                $"originalVideoSkipped=true");
                            
                            // 视频已分割，视频由子分割媒体项下发，原始视频只作为父节点存在
                            AddVideoSegmentsToDuList(wm, ref duList);
                            continue; // 跳过添加原始视频，只添加分割媒体
                        }
                    }
                    #endregion
                    // Unlike Convert_Widgets, the entry is added even when DataSource is null.
                    if (!string.IsNullOrWhiteSpace(wm.OriginalDataSource))
                    {
                        var res = new DesUnit();
                        // Without DataSource the entry has no file name, Url or Md5, only Type and
                        // Size.
                        if (wm.DataSource != null)
                        {
                            res.FileName = wm.DataSource;
                            res.Url = wm.OriginalDataSource;
                            if (wm.DataSource.Contains("."))
                            {
                                res.Md5 = wm.DataSource.Split('.')[0];
                            }
                            else
                            {
                                res.Md5 = wm.DataSource;
                            }
                            // Same Md5 rule as Convert_Widgets: text before the first '.', minus a
                            // trailing For1080.
                            if (res.Md5 != null && res.Md5.EndsWith("For1080"))
                            {
                                res.Md5 = res.Md5.Replace("For1080", string.Empty);
                            }
                            res.FileName = wm.DataSource;
                        }
                        res.Type = wm.Type;
                        res.Size = GetWidgetMediaFileSize(wm);
                        duList.Add(res);
                    }
                }

                // Each font file is listed once per container; the same font in two containers is
                // listed twice.
                fonts = fonts.Distinct().ToList();
                foreach (var fontFamily in fonts)
                {
                    // Looks in the default font list first and falls back to GetFontPath; the
                    // entry is named by the file name and has an empty Md5.
                    var fontInfo = CustomFontManager.Instance.DefaultFontInfoList.FirstOrDefault(x => x.FontFamilyName == fontFamily);

                    var fontPath = fontInfo?.FontPath;
                    if (string.IsNullOrEmpty(fontPath))
                    {
                        fontPath = CustomFontManager.Instance.GetFontPath(fontFamily);
                    }
                    // A font with no known path or no file on disk is not listed.
                    if (!string.IsNullOrEmpty(fontPath) && !string.IsNullOrEmpty(fontPath) && File.Exists(fontPath))
                    {
                        var size = FileManager.GetFileSizeByFilePath(fontPath);
                        duList.Add(new DesUnit
                        {
                            FileName = Path.GetFileName(fontPath),
                            Name = fontFamily,
                            Url = fontPath,//从fonts获取
                            Md5 = "",
                            Size = size,
                            Type = MediaTypeEnum.FONT.ToString(),
                        });
                    }
                }
            }
        }

        private static void GetPictureListSource(ObservableCollection<PictureItem>? pictureListSource, ref List<DesUnit> duList)
        {
            // Lists each picture whose original file exists, named by its GetMD5WithFilePath value
            // plus extension; missing files and a null list add nothing.
            if (pictureListSource != null)
            {
                foreach (var item in pictureListSource)
                {
                    if (File.Exists(item.OriginalDataSource))
                    {
                        var md5 = FileManager.GetMD5WithFilePath(item.OriginalDataSource, false);
                        var newName = md5 + Path.GetExtension(item.OriginalDataSource);
                        var size = FileManager.GetFileSizeByFilePath(item.OriginalDataSource);
                        duList.Add(new DesUnit
                        {
                            FileName = newName,
                            Url = item.OriginalDataSource,
                            Md5 = md5,
                            Size = size,
                            Type = MediaTypeEnum.PICTURE.ToString()
                        });
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// 转换为播放器使用的时间格式
        /// </summary>
        /// <param name="someTime"></param>
        /// <returns></returns>
        private string ConvertDateTimeToTPlayer(DateTime someTime)
     => $"{someTime.Year}-{someTime.Month.ToString().PadLeft(2, '0')}-{someTime.Day.ToString().PadLeft(2, '0')}T{someTime.Hour.ToString().PadLeft(2, '0')}:{someTime.Minute.ToString().PadLeft(2, '0')}:{someTime.Second.ToString().PadLeft(2, '0')}Z+08:00";

        /// <summary>
        /// 处理表格的展示时长以及文本的展示时长的单位转换
        /// </summary>
        private static void UpdateRemainDuration(WidgetData item)
        {
            // Table page time: 1000 or more is taken as milliseconds and divided by 1000 with
            // integer division, so 5000 gives 5 and 2500 gives 2. Values under one million end
            // below 1000, so a second call leaves them unchanged.
            if (item.Type == MediaTypeEnum.TABLE.ToString())
            {
                // 兼容处理：Metadata可能是TableInfo对象，也可能是未反序列化的数据
                TableInfo tableInfo = new TableInfo();
                // Metadata that is not yet a TableInfo is parsed from its string form.
                if (item.Metadata is not TableInfo)
                {
                    tableInfo = Brireria.Base.Utils.Helper.iJsonConvert.DeserializeObject<TableInfo>(item.Metadata.ToString());
                }
                else
                {
                    tableInfo = (TableInfo)item.Metadata;
                }
                
                if (tableInfo.Content?.DisplayStyle?.PageSwitchAttributes is not null)
                {
                    // 每页播放时长（如果>=1000，从毫秒转换为秒）
                    long originalRemainDuration = tableInfo.Content.DisplayStyle.PageSwitchAttributes.RemainDuration;
                    // 1000 ms is the smallest value treated as milliseconds here;
                    // ConvertPlaylist's later table fix uses a threshold of 900 with rounding.
                    if (tableInfo.Content.DisplayStyle.PageSwitchAttributes.RemainDuration >= 1000)
                    {
                        tableInfo.Content.DisplayStyle.PageSwitchAttributes.RemainDuration =
                            tableInfo.Content.DisplayStyle.PageSwitchAttributes.RemainDuration / 1000;
                        NLogHelper.LogDebug(LogModuleType.PROGRAM, $"表格窗口 {item.Name} (UUID: {item.Uuid}) 每页播放时长单位转换：{originalRemainDuration}毫秒 -> {tableInfo.Content.DisplayStyle.PageSwitchAttributes.RemainDuration}秒，媒体播放时长: {item.Duration}毫秒");
                    }
                    else
                    {
                        NLogHelper.LogDebug(LogModuleType.PROGRAM, $"表格窗口 {item.Name} (UUID: {item.Uuid}) 每页播放时长: {tableInfo.Content.DisplayStyle.PageSwitchAttributes.RemainDuration}秒（无需转换），媒体播放时长: {item.Duration}毫秒");
                    }
                }
            }

            // Text page time: 100 or less is taken as seconds and multiplied by 1000, so 5 gives
            // 5000 and 0 stays 0. A positive converted value exceeds 100, so a second call leaves
            // it unchanged.
            if (item.Type == MediaTypeEnum.ARCH_TEXT.ToString())
            {
                // 兼容处理：Metadata可能是RichTextInfo对象，也可能是未反序列化的数据
                RichTextInfo richTextInfo = new RichTextInfo();
                if (item.Metadata is not RichTextInfo)
                {
                    // Stored back so the metadata sync and later conversions see the typed object.
                    richTextInfo = Brireria.Base.Utils.Helper.iJsonConvert.DeserializeObject<RichTextInfo>(item.Metadata.ToString());
                    item.Metadata = richTextInfo;
                }
                else
                {
                    richTextInfo = (RichTextInfo)item.Metadata;
                }
                
                if (richTextInfo.Content?.DisplayStyle?.PageSwitchAttributes is not null)
                {
                    // 每页播放时长（如果<=100，从秒转换为毫秒）
                    long originalRemainDuration = richTextInfo.Content.DisplayStyle.PageSwitchAttributes.RemainDuration;
                    // 100 is the largest value treated as seconds; 101 and above are taken as
                    // milliseconds already.
                    if (richTextInfo.Content.DisplayStyle.PageSwitchAttributes.RemainDuration <= 100)
                    {
                        richTextInfo.Content.DisplayStyle.PageSwitchAttributes.RemainDuration =
                            richTextInfo.Content.DisplayStyle.PageSwitchAttributes.RemainDuration * 1000;
                        NLogHelper.LogDebug(LogModuleType.PROGRAM, $"文本窗口 {item.Name} (UUID: {item.Uuid}) 每页播放时长单位转换：{originalRemainDuration}秒 -> {richTextInfo.Content.DisplayStyle.PageSwitchAttributes.RemainDuration}毫秒，媒体播放时长: {item.Duration}毫秒");
                    }
                    else
                    {
                        NLogHelper.LogDebug(LogModuleType.PROGRAM, $"文本窗口 {item.Name} (UUID: {item.Uuid}) 每页播放时长: {richTextInfo.Content.DisplayStyle.PageSwitchAttributes.RemainDuration}毫秒（无需转换），媒体播放时长: {item.Duration}毫秒");
                    }
                }
            }
        }

        /// <summary>
        /// 节目容器转换
        /// </summary>
        /// <returns></returns>
        private int ConvertContainerDataToNewContainer(PlayListData? playListData, WidgetContainerData? WCitem, int WidgetIndex, SceneData? sceneItem, WidgetContainerData wcm, DeviceModel deviceModel, bool isExport)
        {
            // Updates each widget of a container in place for the player; the next free widget id
            // is returned.
            foreach (var widget in WCitem.Contents.Widgets)
            {
                // Ids continue from the caller's counter, so widgets are numbered in container
                // order.
                widget.Id = WidgetIndex++;

                if (widget.BackgroundColor == null)
                {
                    widget.BackgroundColor = "#00000000";
                }
                // One above the container, so the widget is drawn over its container.
                widget.ZOrder = WCitem.ZOrder + 1;
                widget.Enable = true;
                widget.BackgroundDrawable = "";
                widget.BackgroundMusic = "";

                // 图片/视频/GIF 按锁定比例决定显示比例；设备不支持锁定比例或JT节目时不锁定
                var isLock = widget.Border?.AspectRatio?.IsLocked == true;
                // Aspect-ratio lock only matters for picture, video and GIF widgets; it is dropped
                // when the program is a JT program or the device does not report lock support.
                var isRatioMedia = Enum.TryParse(widget.Type, out MediaTypeEnum widgetType) &&
                    (widgetType == MediaTypeEnum.PICTURE || widgetType == MediaTypeEnum.VIDEO ||
                     widgetType == MediaTypeEnum.GIF);
                var supportAspectRatioLock = deviceModel?.SFConfig?.ConfigInfo?.IsSupportAspectRatioLockCapability == true;
                // JT programs never keep the lock for ratio media, whatever the device supports.
                if ((playListData.ProgramType.IsJtProgram() || !supportAspectRatioLock) && isRatioMedia)
                {
                    isLock = false;
                }

                // The widget fills its container; position and size stay on the container.
                widget.Layout = new Layout();
                widget.Layout.Setxyzwh("0%", "0%", "100%", "100%");
                widget.Border = new Models.JsonModel.Border()
                {
                    Name = "border",
                    BorderThickness = "0px,0px,0px,0px",
                    CornerRadius = "2%",
                    BackgroundColor = "#FF000000",
                    Effects = new ScrollEffect()
                    {
                        MoveType = MoveType.CLOCK_WISE,
                        Speed = 3,
                    },
                    Style = 0,
                };
                // Set after the new Border replaces the old one, from the value read before.
                widget.Border.AspectRatio.IsLocked = isLock;
                if (isRatioMedia)
                {
                    // Locked media is shown at original size; unlocked media fills the window.
                    widget.DisplayRatio = isLock ? "ORIGINAL_SIZE" : "FULL";
                }
                else
                {
                    widget.DisplayRatio = "FULL";
                }
                // Default out-animation: type 0 lasting 1000 ms.
                widget.OutAnimation = new OutAnimation
                {
                    type = 0,
                    duration = 1000
                };
                // Each widget gets the open-ended all-week constraint, replacing its own.
                widget.Constraints = new List<Models.JsonModel.Constraints>()
                {
                    new Models.JsonModel.Constraints()
                    {
                        StartTime = "1970-01-01T00:00:00Z+8:00",
                        EndTime = "4012-01-01T23:59:59Z+8:00",
                        Cron = new List<string>() { "0 0 0 ? * 1,2,3,4,5,6,7" }
                    }
                };
                // Same Uuid metadata sync as in ConvertPlaylist, followed by ConvertMetadata; the
                // scene thumbnail path is then cleared.
                if (widget.Metadata != null)
                {
                    #region 同步原节目中的Metadata
                    foreach (var scene in playListData.SceneItems)
                    {
                        foreach (var item in scene.Page.Widgets)
                        {
                            if (item.Uuid == widget.Uuid)
                            {
                                widget.Metadata = item.Metadata;
                            }
                        }
                    }
                    #endregion
                    widget.Metadata = ConvertMetadata(widget, isExport);
                    if (sceneItem != null)
                    {
                        sceneItem.Thumbpath = null;
                    }
                }
                if (WCitem.Fold != null)
                {
                    // Fold data from the container moves to each widget, and the new container
                    // loses its border.
                    widget.Fold = WCitem.Fold;
                    wcm.Border = null;
                }
                wcm.Contents.Widgets.Add(widget);
            }
            return WidgetIndex;
        }



        /// <summary>
        /// 转换节目单窗口场景窗口容器
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private WidgetContainerData ConvertWidgetContainerData(WidgetData item, double width, double height, bool isLongScreen, FoldModel? tempFM, bool isExport, ref int WidgetContainerIndex, ref int WidgetIndex)
        {
            // Wraps one widget in a new container: the widget takes the next widget id and the
            // container the next container id, the position moves from the widget's pixel layout
            // to the container's percentage layout, and the widget becomes full size with default
            // border, animation and constraints.
            item.Id = WidgetIndex++;
            var layout = new Layout();
            layout.screenWidth = width;
            layout.screenHeight = height;

            #region 原始数据中 x/y/width/height 为像素值，换算为百分比
            // Long programs: fold-crossing widgets fill their container; others are moved strip by
            // strip.
            if (isLongScreen)
            {
                // A widget crossing a fold line fills its container; its pieces already sit in its
                // Fold data.
                if (IsCrossLine(tempFM, item))
                {
                    layout.Setxyzwh((0).ToString() + "%",
                        (0).ToString() + "%",
                        (100).ToString() + "%",
                        (100).ToString() + "%");
                }
                else
                {
                    if (tempFM.Orientation == "HORIZONTAL")
                    {
                        // Horizontal fold: n is how many widths lie left of x, and the container
                        // moves down by n strips of height / Count. Example: width 1920, height
                        // 1080, Count 1, x 2400: newX 480 (25%), n 1, y becomes (y + 1080) / 1080.
                        var newX = CustomConvert.ToDouble(item.Layout.x) % width;
                        var n = (int)(CustomConvert.ToDouble(item.Layout.x) / width);
                        layout.Setxyzwh($"{newX / width * 100}%",
                            $"{(CustomConvert.ToDouble(item.Layout.y) + height / tempFM.Count * n) / height * 100}%",
                            $"{CustomConvert.ToDouble(item.Layout.width) / width * 100}%",
                            $"{CustomConvert.ToDouble(item.Layout.height) / height * 100}%");
                    }
                    else
                    {
                        // Vertical fold: the same along y, moving the container right by n strips
                        // of width / Count.
                        var newY = CustomConvert.ToDouble(item.Layout.y) % height;
                        var n = (int)(CustomConvert.ToDouble(item.Layout.y) / height);
                        layout.Setxyzwh($"{(CustomConvert.ToDouble(item.Layout.x) + width / tempFM.Count * n) / width * 100}% ",
                             $"{newY / height * 100}%",
                            $"{CustomConvert.ToDouble(item.Layout.width) / width * 100}%",
                            $"{CustomConvert.ToDouble(item.Layout.height) / height * 100}%");
                    }
                }
            }
            else
            {
                // Plain case: pixels over the program size, e.g. x 480 on 1920 gives 25%.
                layout.Setxyzwh($"{CustomConvert.ToDouble(item.Layout.x) / width * 100}%",
                $"{CustomConvert.ToDouble(item.Layout.y) / height * 100}%",
                $"{CustomConvert.ToDouble(item.Layout.width) / width * 100}%",
                $"{CustomConvert.ToDouble(item.Layout.height) / height * 100}%");
            }
            #endregion

            // PCType 0 here; ConvertPlaylist sets 1 on containers it keeps or gets from
            // ConvertOffice.
            var newContentwm = new WidgetContainerData
            {
                Id = WidgetContainerIndex++,
                PCType = 0,
                PickPolicy = "ORDER",
                Name = item.Name,
                Layout = layout,
                Enable = true,//容器使能为假时，媒体不播
                ZOrder = item.ZOrder,
            };
            newContentwm.Contents = new Models.JsonModel.Contents
            {
                Widgets = new ObservableCollection<WidgetData>() { item }
            };
            // The container takes the widget's audio group.
            newContentwm.AudioGroup = item.AudioGroup;

            newContentwm.Border = new Models.JsonModel.Border()
            {
                Name = "border",
                BorderThickness = "0px,0px,0px,0px",
                CornerRadius = "2%",
                BackgroundColor = "#FF000000",
                Effects = new ScrollEffect()
                {
                    MoveType = MoveType.CLOCK_WISE,
                    Speed = 3,
                },
                Style = 0,
            };
            // Copied before item.Border is replaced below; unlike
            // ConvertContainerDataToNewContainer, no device or JT check adjusts the lock here.
            newContentwm.Border.AspectRatio.IsLocked = item.Border.AspectRatio.IsLocked;
            newContentwm.Border.AspectRatio.Type = item.Border.AspectRatio.Type;

            if (item.BackgroundColor == null)
            {
                item.BackgroundColor = "#00000000";
            }
            item.Enable = true;
            item.BackgroundDrawable = "";
            item.BackgroundMusic = "";

            // Read from the original border, before the reset below.
            var isLock = item.Border?.AspectRatio?.IsLocked == true;
            if (Enum.TryParse(item.Type, out MediaTypeEnum widgetType) &&
                (widgetType == MediaTypeEnum.PICTURE || widgetType == MediaTypeEnum.VIDEO ||
                 widgetType == MediaTypeEnum.GIF))
            {
                item.DisplayRatio = isLock ? "ORIGINAL_SIZE" : "FULL";
            }
            else
            {
                item.DisplayRatio = "FULL";
            }

            // The widget fills its container; position and size now live only on the container.
            item.Layout = new Layout();
            item.Layout.Setxyzwh("0%", "0%", "100%", "100%");

            item.Border = new Models.JsonModel.Border()
            {
                Name = "border",
                BorderThickness = "0px,0px,0px,0px",
                CornerRadius = "2%",
                BackgroundColor = "#FF000000",
                Effects = new ScrollEffect()
                {
                    MoveType = MoveType.CLOCK_WISE,
                    Speed = 3,
                },
                Style = 0,
            };
            item.OutAnimation = new OutAnimation
            {
                type = 0,
                duration = 1000
            };
            item.Constraints = new List<Models.JsonModel.Constraints>()
            {
                new Models.JsonModel.Constraints()
                {
                    StartTime = "1970-01-01T00:00:00Z+8:00",
                    EndTime = "4012-01-01T23:59:59Z+8:00",
                    Cron = new List<string>() { "0 0 0 ? * 1,2,3,4,5,6,7" }
                }
            };
            return newContentwm;
        }

        /// <summary>
        /// 竖屏设备横屏节目，转化长屏输出
        /// </summary>
        /// <param name="data"></param>
        /// <param name="deviceModel"></param>
        /// <returns></returns>
        private FoldModel? GetLongScreenFoldModel(PlayListData data, DeviceModel deviceModel)
        {
            // Always a single horizontal fold whose fold size is the program and whose real size
            // is the device display; deviceModel must not be null.
            return new FoldModel
            {
                Count = DefaultFoldCount,
                Orientation = "HORIZONTAL",
                FoldWidth = (int)data.Width,
                FoldHeight = (int)data.Height,
                RealWidth = deviceModel.DisplayWidth,
                RealHeight = deviceModel.DisplayHeight,
            };
        }

        /// <summary>
        /// 判断窗口是否跨屏
        /// </summary>
        /// <param name="foldModel"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        private bool IsCrossLine(FoldModel foldModel, WidgetData data)
        {
            // Builds Count fold lines at multiples of the device width (horizontal) or height
            // (vertical) and reports whether the widget strictly straddles any of them.
            List<Layout> lines = new List<Layout>();
            // Lines sit at i × RealWidth for i from 1 to Count: with Count 1 and RealWidth 1920
            // the single line is at x 1920.
            for (int i = 1; i <= foldModel.Count; i++)
            {
                var lineLayout = new Layout();
                if (foldModel.Orientation == "HORIZONTAL")
                {
                    // Fold lines sit at multiples of the device width or height. With Count 1 the
                    // only line is at the device width.
                    lineLayout.x = (i * foldModel.RealWidth).ToString();
                    lineLayout.y = "0";
                }
                else
                {
                    lineLayout.y = (i * foldModel.RealHeight).ToString();
                    lineLayout.x = "0";
                }
                lines.Add(lineLayout);
            }
            foreach (var item in lines)
            {
                // Strict comparisons: with a line at 1920, x 1800 width 300 crosses, x 1920 does
                // not. In the horizontal case the line's y is 0, so the y test only fires for a
                // negative y. Layout values must be whole-number pixel strings for int.Parse.
                if ((int.Parse(data.Layout.x) < int.Parse(item.x) &&
                    int.Parse(data.Layout.x) + int.Parse(data.Layout.width) > int.Parse(item.x))//x横跨
                    || (int.Parse(data.Layout.y) < int.Parse(item.y) &&
                    int.Parse(data.Layout.y) + int.Parse(data.Layout.height) > int.Parse(item.y)))//y横跨
                    return true;
            }
            return false;
        }

        /// <summary>
        /// 处理跨屏窗口
        /// </summary>
        /// <param name="model"></param>
        /// <param name="rawData"></param>
        private void ConvertToFoldWidget(FoldModel model, WidgetData rawData)
        {
            //1.数量
            int count = 0;
            //2.索引开始位置
            int firstIndex = 0;
            //3.算出头部横跨的行数
            if (model.Orientation == "HORIZONTAL")
            {
                // firstIndex is the device-width strip holding the left edge; count is the number
                // of strips touched, less one when the right edge lands exactly on a strip
                // boundary. Example: RealWidth 1920, x 1800, width 300: firstIndex 0, count 2100 /
                // 1920 - 0 + 1 = 2. With x 0 and width 1920 count is 2 - 1 = 1.
                firstIndex = int.Parse(rawData.Layout.x) / model.RealWidth;
                count = (int.Parse(rawData.Layout.width) + int.Parse(rawData.Layout.x)) / model.RealWidth - int.Parse(rawData.Layout.x) / model.RealWidth + 1;
                if ((int.Parse(rawData.Layout.width) + int.Parse(rawData.Layout.x)) % model.RealWidth == 0)
                {
                    count--;
                }
            }
            else
            {
                firstIndex = int.Parse(rawData.Layout.y) / model.RealHeight;
                count = (int.Parse(rawData.Layout.height) + int.Parse(rawData.Layout.y)) / model.RealHeight - int.Parse(rawData.Layout.y) / model.RealHeight + 1;
                if ((int.Parse(rawData.Layout.height) + int.Parse(rawData.Layout.y)) % model.RealHeight == 0)
                {
                    count--;
                }
            }
            // Each piece becomes one layout item of the new fold model, which replaces the
            // widget's Fold.
            var curModel = new FoldModel
            {
                Count = count,
                Enable = true,
                Orientation = model.Orientation,
                RealHeight = model.RealHeight,
                RealWidth = model.RealWidth,
                Uuid = rawData.Uuid.ToString(),
            };
            // i runs over absolute strip indices, so Y offsets depend on how far right the widget
            // starts.
            for (int i = firstIndex; i < count + firstIndex; i++)
            {
                var curLayout = new LayoutBase();
                if (model.Orientation == "HORIZONTAL")
                {
                    if (i == firstIndex)
                    {
                        // First piece runs from the left edge to the strip end; strip i is moved
                        // down by i × RealHeight / Count. Example (x 1800, w 300, y 100,
                        // RealHeight 1080, Count 1): first piece X 1800, width 120, Y 100.
                        curLayout.X = int.Parse(rawData.Layout.x) - i * model.RealWidth;
                        curLayout.Height = int.Parse(rawData.Layout.height);
                        curLayout.Width = model.RealWidth - curLayout.X;
                        curLayout.Y = int.Parse(rawData.Layout.y) + i * model.RealHeight / model.Count;
                    }
                    else if (i == firstIndex + count - 1)
                    {
                        // Last piece starts at the strip's left and takes what remains: in the
                        // example above width 300 + 1800 - 1920 = 180 and Y 1080 + 100 = 1180.
                        curLayout.X = 0;
                        curLayout.Height = int.Parse(rawData.Layout.height);
                        curLayout.Width = int.Parse(rawData.Layout.width) + int.Parse(rawData.Layout.x) - model.RealWidth * i;
                        curLayout.Y = model.RealHeight / model.Count * i + int.Parse(rawData.Layout.y);
                    }
                    else
                    {
                        // Middle pieces span a full strip width.
                        curLayout.X = 0;
                        curLayout.Height = int.Parse(rawData.Layout.height);
                        curLayout.Width = model.RealWidth;
                        curLayout.Y = model.RealHeight / model.Count * i + int.Parse(rawData.Layout.y);
                    }
                }
                else
                {
                    // Vertical fold: the same logic with x and y, width and height swapped.
                    if (i == firstIndex)
                    {
                        curLayout.Y = int.Parse(rawData.Layout.y) - i * model.RealHeight;
                        curLayout.Width = int.Parse(rawData.Layout.width);
                        curLayout.Height = model.RealHeight - curLayout.Y;
                        curLayout.X = int.Parse(rawData.Layout.x) + i * model.RealWidth / model.Count;
                    }
                    else if (i == firstIndex + count - 1)
                    {
                        curLayout.Y = 0;
                        curLayout.Width = int.Parse(rawData.Layout.width);
                        curLayout.Height = int.Parse(rawData.Layout.height) + int.Parse(rawData.Layout.y) - model.RealHeight * i;
                        curLayout.X = model.RealWidth / model.Count * i + int.Parse(rawData.Layout.x);
                    }
                    else
                    {
                        curLayout.Y = 0;
                        curLayout.Width = int.Parse(rawData.Layout.width);
                        curLayout.Height = model.RealHeight;
                        curLayout.X = model.RealWidth / model.Count * i + int.Parse(rawData.Layout.x);
                    }
                }
                curModel.LayoutItems.Add(curLayout);
            }
            rawData.Fold = curModel;
        }

        private void LayoutConvert(FoldModel tempFM, Layout layout, bool isout = true)
        {
            if (tempFM != null)
            {
                int xNum = 0, yNum = 0;
                switch (tempFM.Orientation)
                {
                    case "VERTICAL":
                        if (isout)
                        {
                            xNum = (System.Convert.ToInt32(layout.y) / tempFM.RealHeight) * (tempFM.RealWidth / tempFM.Count) + System.Convert.ToInt32(layout.x);
                            yNum = System.Convert.ToInt32(layout.y) % tempFM.RealHeight;
                        }
                        else
                        {
                            xNum = System.Convert.ToInt32(layout.x) % (tempFM.RealWidth / tempFM.Count);
                            yNum = (System.Convert.ToInt32(layout.x) / (tempFM.RealWidth / tempFM.Count)) * (tempFM.RealHeight) + System.Convert.ToInt32(layout.y);
                        }
                        break;
                    case "HORIZONTAL":
                        if (isout)
                        {
                            xNum = System.Convert.ToInt32(layout.x) % tempFM.RealWidth;
                            yNum = (System.Convert.ToInt32(layout.x) / tempFM.RealWidth) * (tempFM.RealHeight / tempFM.Count) + System.Convert.ToInt32(layout.y);
                        }
                        else
                        {
                            xNum = (System.Convert.ToInt32(layout.y) / (tempFM.RealHeight / tempFM.Count)) * tempFM.RealWidth + System.Convert.ToInt32(layout.x);
                            yNum = (System.Convert.ToInt32(layout.y) % (tempFM.RealHeight / tempFM.Count));
                        }
                        break;
                }
                layout.x = xNum.ToString();
                layout.y = yNum.ToString();
            }
        }

        /// <summary>
        /// 修正约束的起止日期
        /// </summary>
        /// <param name="list"></param>
        private void CorrectConstraints(List<Models.JsonModel.Constraints> list)
        {
            // list[0] must carry isNotForever; when it is false the dates are replaced by the
            // fixed open-ended pair and only the time between 'T' and 'Z' is kept, e.g. T08:30:00
            // stays 08:30:00.
            if (!list[0].isNotForever.Value)
            {
                var newStart = list[0].StartTime.Split('T')[1].Split('Z')[0];
                var newEnd = list[0].EndTime.Split('T')[1].Split('Z')[0];
                list[0].StartTime = "1970-01-01T" + newStart + "Z+08:00";
                list[0].EndTime = "4012-01-01T" + newEnd + "Z+08:00";
            }
            // An end time other than 24:00:00 is re-read and re-formatted by DateTimeHelper; a
            // time at 23:59 is pushed to 23:59:59.
            if (!list[0].EndTime.Contains("24:00:00"))
            {
                var time = DateTimeHelper.GetTimeFromString(list[0].EndTime);
                if (time.Hour == 23 && time.Minute == 59)
                {
                    time = time.AddSeconds(59 - time.Second);
                }
                list[0].EndTime = DateTimeHelper.GetDateTime(time);
            }
            // Every later constraint takes list[0]'s start and end dates and keeps its own times.
            var zeroDate = list[0].StartTime.Split('T')[0];
            var lastDate = list[0].EndTime.Split('T')[0];
            // Starts at 1 because list[0] supplies the dates.
            for (int i = 1; i < list.Count; i++)
            {
                list[i].StartTime = zeroDate + list[i].StartTime.Substring(list[i].StartTime.IndexOf('T'));
                list[i].EndTime = lastDate + list[i].EndTime.Substring(list[i].EndTime.IndexOf('T'));
            }
            // Cleared so the serializer's null handling leaves the field out of the JSON.
            foreach (var item in list)
            {
                item.isNotForever = null;
            }
        }
        /// <summary>
        /// 最终需要的节目计划需要的协议，节目，节目单，环境变量都已经准备就绪
        /// </summary>
        /// <param name="PlayRelations"></param>
        /// <param name="PlaySolutions"></param>
        /// <param name="Playlists"></param>
        /// <param name="ScheduleConstraints"></param>
        /// <param name="Resources"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public Planlist ConvertPlanlist(List<PlaySolutionRelation> PlayRelations, List<PlaysolutionData> PlaySolutions, List<PlayListData> Playlists, List<ScheduleConstraints> ScheduleConstraints, List<AudioListData> audioDataList, List<DesUnit> Resources, string name, List<FileInfo> pageThumbnailList)
        {
            // Serializes each prepared object to indented JSON and wraps it in a DesUnit whose
            // FileName is the name the relations refer to and whose Md5 is GetMD5WithString of
            // that JSON text.
            Planlist model = new Planlist
            {
                Source = new Source
                {
                    platform = 2,
                    type = 1,
                },
                Name = name,
            };
            // Nulls are left out of every document; PublishContractResolver decides the rest of
            // the mapping.
            var settings = new JsonSerializerSettings()
            {
                NullValueHandling = NullValueHandling.Ignore,
                ContractResolver = new PublishContractResolver()
            };
            foreach (var playRelation in PlayRelations)
            {
                // The relation file name is its Name plus .json: playSolutionRelation.json.
                var res = Newtonsoft.Json.JsonConvert.SerializeObject(playRelation, Formatting.Indented, settings);
                var temp = new DesUnit
                {
                    FileName = playRelation.Name + ".json",
                    Md5 = FileManager.GetMD5WithString(res),
                    Protocol = res
                };
                model.PlayRelations.Add(temp);
            }
            foreach (var playsolution in PlaySolutions)
            {
                var res = Newtonsoft.Json.JsonConvert.SerializeObject(playsolution, Formatting.Indented, settings);
                var temp = new DesUnit
                {
                    FileName = playsolution.Name + ".json",
                    Md5 = FileManager.GetMD5WithString(res),
                    Protocol = res
                };
                model.PlaySolutions.Add(temp);
            }
            foreach (var playlist in Playlists)
            {
                // Playlists are named by Id rather than Name, matching playlist{Id}.json in the
                // relations.
                var res = Newtonsoft.Json.JsonConvert.SerializeObject(playlist, Formatting.Indented, settings);
                var temp = new DesUnit
                {
                    FileName = $"playlist{playlist.Id}.json",
                    Md5 = FileManager.GetMD5WithString(res),
                    Protocol = res
                };
                model.Playlists.Add(temp);
            }
            foreach (var scheduleconstraint in ScheduleConstraints)
            {
                var res = Newtonsoft.Json.JsonConvert.SerializeObject(scheduleconstraint, Formatting.Indented, settings);
                var temp = new DesUnit
                {
                    FileName = scheduleconstraint.Name + ".json",
                    Md5 = FileManager.GetMD5WithString(res),
                    Protocol = res
                };
                model.ScheduleConstraints.Add(temp);
            }
            // One document per scene audio group gathered in Convert_AudioListData.
            foreach (var audioDataModel in audioDataList)
            {
                var res = Newtonsoft.Json.JsonConvert.SerializeObject(audioDataModel, Formatting.Indented, settings);
                // The file name is the AudioGroup set in Convert_AudioListData; an unset group
                // gives an empty name.
                var temp = new DesUnit
                {
                    FileName = audioDataModel.AudioGroup ?? "",
                    Md5 = FileManager.GetMD5WithString(res),
                    Protocol = res
                };
                model.Audiolists.Add(temp);
            }
            // The resource list is stored as the same list object, not a copy.
            model.Resources = Resources;
            // One thumbnail entry per collected page thumbnail, with its name and MD5 value.
            foreach (var item in pageThumbnailList)
            {
                model.Thumbnails.Add(new Thumbnail()
                {
                    FileName = item.Name,
                    Md5 = item.MD5
                });
            }
            return model;
        }

        #region AI水印
        /// <summary>
        /// 快照节目内所有窗口的 AI 生成标记
        /// </summary>
        private static Dictionary<Guid, bool> SnapshotAiGeneratedFlags(PlayListData playListData)
        {
            // Maps each widget Uuid to its AiGenerated flag, covering loose and contained widgets
            // but not the injected watermark windows. A duplicate Uuid keeps the last value seen;
            // null input gives an empty map.
            var aiGeneratedByUuid = new Dictionary<Guid, bool>();
            if (playListData?.SceneItems == null)
                return aiGeneratedByUuid;

            foreach (var scene in playListData.SceneItems)
            {
                if (scene.Page == null)
                    continue;

                if (scene.Page.Widgets != null)
                {
                    foreach (var widget in scene.Page.Widgets)
                    {
                        if (widget != null)
                            aiGeneratedByUuid[widget.Uuid] = widget.AiGenerated;
                    }
                }

                if (scene.Page.WidgetContainers != null)
                {
                    foreach (var container in scene.Page.WidgetContainers)
                    {
                        if (container.Contents?.Widgets == null)
                            continue;
                        foreach (var widget in container.Contents.Widgets)
                        {
                            // Watermark windows are excluded by name so they never enter the map.
                            if (widget != null && widget.Name != "ai-watermark-window")
                                aiGeneratedByUuid[widget.Uuid] = widget.AiGenerated;
                        }
                    }
                }
            }
            return aiGeneratedByUuid;
        }

        /// <summary>
        /// 按 Uuid 恢复窗口的 AI 生成标记
        /// </summary>
        private static void RestoreAiGeneratedFlags(PlayListData playListData, Dictionary<Guid, bool> aiGeneratedByUuid)
        {
            // Writes the saved flags back onto widgets with a known Uuid; unknown widgets and
            // watermark windows are left alone, and an empty map does nothing.
            if (playListData?.SceneItems == null || aiGeneratedByUuid.Count == 0)
                return;

            foreach (var scene in playListData.SceneItems)
            {
                if (scene.Page == null)
                    continue;

                if (scene.Page.Widgets != null)
                {
                    foreach (var widget in scene.Page.Widgets)
                    {
                        if (widget != null && aiGeneratedByUuid.TryGetValue(widget.Uuid, out var aiGenerated))
                            widget.AiGenerated = aiGenerated;
                    }
                }

                if (scene.Page.WidgetContainers != null)
                {
                    foreach (var container in scene.Page.WidgetContainers)
                    {
                        if (container.Contents?.Widgets == null)
                            continue;
                        foreach (var widget in container.Contents.Widgets)
                        {
                            if (widget != null && widget.Name != "ai-watermark-window" && aiGeneratedByUuid.TryGetValue(widget.Uuid, out var aiGenerated))
                                widget.AiGenerated = aiGenerated;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 为含 AI 素材的场景注入置顶水印图片窗口
        /// </summary>
        private static bool InjectAiWatermarkOverlay(PlayListData playListData, DeviceModel deviceModel, ref List<DesUnit> mediaList)
        {
            // Adds a topmost watermark picture window to every scene of the caller's program that
            // holds at least one AI-generated widget in its containers. Nothing is added when the
            // feature is off, for JT devices, or when the device draws the watermark itself from
            // the protocol. Returns true if any scene received a window.
            if (playListData == null || deviceModel == null)
                return false;

            if (!Config.CommonAppConfig.AiWatermarkEnabled)
                return false;

            // JT devices get neither the overlay nor, in SetAiWaterMarkConfig, the protocol
            // setting.
            if (deviceModel.IsJtDevice())
            {
                NLogHelper.LogDebug(LogModuleType.PUB, "【AI水印】JT设备跳过置顶图片窗口注入 device=" + deviceModel.Sn);
                return false;
            }

            // A device that draws the mark itself from the protocol needs no picture window.
            if (deviceModel.SFConfig?.ConfigInfo?.PlayManager?.AiWaterMark == true)
            {
                NLogHelper.LogDebug(LogModuleType.PUB, "【AI水印】设备支持协议水印，跳过置顶图片窗口 device=" + deviceModel.Sn);
                return false;
            }

            NLogHelper.LogDebug(LogModuleType.PUB, $"【AI水印】开始注入置顶图片窗口 program={playListData.Name} canvas={playListData.Width}x{playListData.Height}");
            var injected = false;
            // One position setting for all scenes; it also goes into the protocol setting.
            var position = Config.CommonAppConfig.AiWatermarkPosition;
            foreach (var scene in playListData.SceneItems)
            {
                // Only container widgets are counted; loose page widgets do not trigger the
                // overlay.
                var aiCount = scene.Page?.WidgetContainers?
                    .SelectMany(c => c.Contents?.Widgets ?? Enumerable.Empty<WidgetData>())
                    .Count(w => w.AiGenerated) ?? 0;
                if (aiCount == 0)
                {
                    NLogHelper.LogDebug(LogModuleType.PUB, "【AI水印】场景" + scene.Name + "无AI素材，跳过");
                    continue;
                }

                NLogHelper.LogDebug(LogModuleType.PUB, $"【AI水印】场景{scene.Name}检测到{aiCount}个AI素材，准备注入置顶图片窗口");
                // A scene is skipped when the icon path, the overlay layout or the icon's
                // GetMD5WithFilePath value is unavailable.
                var iconPath = AiWatermarkImageGenerator.GetWatermarkIconPath();
                if (string.IsNullOrEmpty(iconPath))
                    continue;

                // Layout for the icon on a canvas of the program's size at the configured
                // position; the program size is truncated to int.
                var overlayLayout = AiWatermarkImageGenerator.CreateOverlayLayout((int)playListData.Width, (int)playListData.Height, position);
                if (overlayLayout == null)
                    continue;

                var iconMd5 = FileManager.GetMD5WithFilePath(iconPath, false);
                if (iconMd5 == null)
                    continue;

                var iconFileName = iconMd5 + Path.GetExtension(iconPath);
                var iconSize = FileManager.GetFileSizeByFilePath(iconPath);
                // aiCount above 0 guarantees at least one container, so Max has values; the
                // overlay sits one above the highest container.
                var zOrder = scene.Page == null ? 0 : scene.Page.WidgetContainers.Max(c => c.ZOrder) + 1;

                // A plain picture with AiGenerated false, sized by the overlay layout, lasting the
                // scene duration or 10000 ms when the scene has none; OriginalDataSource and
                // DataSource are the fields the generic resource listing in
                // Convert_WidgetContainers reads.
                var watermarkWidget = new WidgetData
                {
                    Uuid = Guid.NewGuid(),
                    Name = "ai-watermark-window",
                    Type = MediaTypeEnum.PICTURE.ToString(),
                    OriginalType = MediaTypeEnum.PICTURE.ToString(),
                    AiGenerated = false,
                    ZOrder = zOrder,
                    Enable = true,
                    Duration = scene.Duration > 0 ? scene.Duration.Value : 10000,
                    RepeatCount = 1,
                    DisplayRatio = "ORIGINAL_SIZE",
                    BackgroundColor = "#00000000",
                    OriginalDataSource = iconPath,
                    FileSize = iconSize,
                    Layout = AiWatermarkImageGenerator.CloneLayout(overlayLayout),
                    DataSource = iconFileName,
                    Constraints =
                    [
                        new Models.JsonModel.Constraints()
                        {
                            StartTime = "1970-01-01T00:00:00Z+8:00",
                            EndTime = "4012-01-01T23:59:59Z+8:00",
                            Cron = ["0 0 0 ? * 1,2,3,4,5,6,7"]
                        }
                    ],
                };

                // The container uses its own copy of the overlay layout and the same z-order;
                // PCType 1 matches kept containers in ConvertPlaylist.
                var watermarkContainer = new WidgetContainerData
                {
                    Uuid = Guid.NewGuid(),
                    Name = "ai-watermark-window",
                    ZOrder = zOrder,
                    PCType = 1,
                    Contents = new Models.JsonModel.Contents
                    {
                        Widgets = new ObservableCollection<WidgetData>() { watermarkWidget }
                    },
                    Layout = AiWatermarkImageGenerator.CloneLayout(overlayLayout),
                };
                // Added to the caller's model itself, not a copy.
                scene.Page?.WidgetContainers.Add(watermarkContainer);
                NLogHelper.LogDebug(LogModuleType.PUB, $"【AI水印】场景{scene.Name}注入置顶图片窗口 pos={position} image={iconPath}");
                injected = true;
            }
            return injected;
        }

        /// <summary>
        /// 在协议中写入 AI 水印配置
        /// </summary>
        public static void SetAiWaterMarkConfig(Planlist planlist, DeviceModel deviceModel, bool isExport, bool isPreview = false)
        {
            // Writes the protocol-level watermark setting onto the plan unless the feature is off
            // or the device is a JT device; a null device is allowed.
            if (planlist == null)
                return;

            if (!Config.CommonAppConfig.AiWatermarkEnabled)
                return;

            if (deviceModel != null && deviceModel.IsJtDevice())
                return;

            // Preview always shows it; otherwise only devices that report protocol watermark
            // support.
            var visible = isPreview || deviceModel?.SFConfig?.ConfigInfo?.PlayManager?.AiWaterMark == true;
            planlist.AiWaterMark = new AiWaterMarkConfig
            {
                Position = Config.CommonAppConfig.AiWatermarkPosition,
                Visible = visible
            };
            NLogHelper.LogDebug(LogModuleType.PUB, $"【AI水印】协议写入aiWaterMark isExport={isExport} position={Config.CommonAppConfig.AiWatermarkPosition} visible={visible} isPreview={isPreview}");
        }
        #endregion

        #region 富文本转换
        /// <summary>
        /// 将 Run 的样式写入文本属性
        /// </summary>
        private void TodoInline(Run item, ref TextAttribute ta)
        {
            // Copies a WPF Run's look into a text attribute. Brushes must be SolidColorBrush or
            // the casts throw; the background colour also becomes the shadow colour.
            if (item.Background != null)
            {
                ta.TextInfo.BackgroundColor = ((SolidColorBrush)item.Background).Color.ToString();
                ta.TextInfo.ShadowColor = ta.TextInfo.BackgroundColor;
            }
            else
            {
                ta.TextInfo.BackgroundColor = "#00000000";
            }
            if (item.Foreground != null)
            {
                ta.TextInfo.TextColor = ((SolidColorBrush)item.Foreground).Color.ToString();
            }
            // Shadow settings are fixed values with the shadow turned off.
            ta.TextInfo.ShadowEnable = false;
            ta.TextInfo.ShadowRadius = 10;
            ta.TextInfo.ShadowDx = 2;
            ta.TextInfo.ShadowDy = 2;

            var isUnderline = false;
            // Underline is on when any decoration is at the underline location.
            if (item.TextDecorations != null)
            {
                foreach (var decoration in item.TextDecorations)
                {
                    if (decoration.Location == TextDecorationLocation.Underline)
                        isUnderline = true;
                }
            }

            // Convert.ToInt32 rounds the font size to the nearest integer, halves to even, so 10.5
            // gives 10 and 11.5 gives 12. The FontStyle name is upper-cased and parsed as
            // CustomFontStyle, so Enum.Parse throws when no member has that name.
            var fontFamily = ConvertFontFamilyStr(item.FontFamily.ToString());
            ta.TextInfo.Font = new CustomFont
            {
                Family = new ObservableCollection<string>() { fontFamily },
                Size = System.Convert.ToInt32(item.FontSize),
                Style = (CustomFontStyle)Enum.Parse(typeof(CustomFontStyle), item.FontStyle.ToString().ToUpper()),
                IsUnderline = isUnderline,
            };
            // Bold weight upgrades NORMAL to BOLD and ITALIC to BOLD_ITALIC; only a weight whose
            // name is exactly Bold counts.
            if (item.FontWeight.ToString() == "Bold" && ta.TextInfo.Font.Style == CustomFontStyle.NORMAL)
            {
                ta.TextInfo.Font.Style = CustomFontStyle.BOLD;
            }
            if (item.FontWeight.ToString() == "Bold" && ta.TextInfo.Font.Style == CustomFontStyle.ITALIC)
            {
                ta.TextInfo.Font.Style = CustomFontStyle.BOLD_ITALIC;
            }
        }

        /// <summary>
        /// 将文本属性应用到 Run
        /// </summary>
        private void TodoInline(TextAttribute taxtInfo, ref Run run)
        {
            // Reverse direction: colours are parsed from their strings and NORMAL style leaves the
            // Run's weight and style as they were.
            if (taxtInfo.TextInfo.BackgroundColor != null)
            {
                run.Background = new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(taxtInfo.TextInfo.BackgroundColor));
            }
            if (taxtInfo.TextInfo.TextColor != null)
            {
                run.Foreground = new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(taxtInfo.TextInfo.TextColor));
            }
            // Only the first family name is applied.
            run.FontFamily = new System.Windows.Media.FontFamily(taxtInfo.TextInfo.Font.Family[0]);
            run.FontSize = taxtInfo.TextInfo.Font.Size;
            if (taxtInfo.TextInfo.Font.IsUnderline)
            {
                run.TextDecorations.Add(new TextDecoration { Location = TextDecorationLocation.Underline });
            }
            switch (taxtInfo.TextInfo.Font.Style)
            {
                case CustomFontStyle.BOLD:
                    run.FontWeight = FontWeights.Bold;
                    break;
                case CustomFontStyle.ITALIC:
                    run.FontStyle = FontStyles.Italic;
                    break;
                case CustomFontStyle.BOLD_ITALIC:
                    run.FontWeight = FontWeights.Bold;
                    run.FontStyle = FontStyles.Italic;
                    break;
            }
        }

        private string ConvertFontFamilyStr(string fontStr)
        {
            switch (fontStr)
            {
                case "宋体":
                    return "宋体";
                case "楷体":
                    return "楷体";
                case "微软雅黑":
                    return "微软雅黑";
                default:
                    return fontStr;
            }
        }

        /// <summary>
        /// 将段落转换为富文本行
        /// </summary>
        private Line ConvertParagraphToLine(Paragraph Pitem, ref RichTextInfo rti)
        {
            // Each inline gets a new text attribute appended to the shared list, keyed by its
            // position in that list (0, 1, 2...).
            var line = new Line();
            foreach (var inline in Pitem.Inlines)
            {
                var ta = new TextAttribute();
                ta.Key = rti.Content.TextAttributes.Count;
                rti.Content.TextAttributes.Add(ta);
                var seg = new Seg();
                if (inline is Run run)
                {
                    seg.Content = run.Text;
                    TodoInline(run, ref ta);
                }
                else if (inline is Span span)
                {
                    // For a Span only its Run children are read, and the last one sets the segment
                    // text and the attribute.
                    foreach (var child in span.Inlines)
                    {
                        if (child is Run childRun)
                        {
                            seg.Content = childRun.Text;
                            TodoInline(childRun, ref ta);
                        }
                    }
                }

                // A segment reuses the first attribute's key when the inline has no brushes of its
                // own and its font matches the first attribute; otherwise it points at its own.
                // When the list starts empty, the first inline's own key is 0 and matches.
                var firstAttribute = rti.Content.TextAttributes[0];
                if (inline.Background == null && inline.Foreground == null
                    && ta.TextInfo.Font.Family == firstAttribute.TextInfo.Font.Family
                    && ta.TextInfo.Font.Size == firstAttribute.TextInfo.Font.Size
                    && ta.TextInfo.Font.Style == firstAttribute.TextInfo.Font.Style
                    && ta.TextInfo.Font.IsUnderline == firstAttribute.TextInfo.Font.IsUnderline)
                {
                    seg.AttributeKey = firstAttribute.Key;
                }
                else
                {
                    seg.AttributeKey = ta.Key;
                }
                line.Segs.Add(seg);
            }
            return line;
        }
        #endregion

        public System.Action<RichTextInfo> RichTextCallback { get; set; }

        #region 元数据转换
        /// <summary>
        /// 类型转换
        /// </summary>
        /// <param name="wm"></param>
        /// <returns></returns>
        public object ConvertMetadata(WidgetData wm, bool isExport = false)
        {
            // Returns the metadata the player should get: Office data becomes a picture list and
            // the widget a PICTURE_GROUP, a DATABASE widget becomes a TABLE with unchanged
            // metadata, and anything else is returned as is. On export Office metadata is returned
            // untouched.
            var result = wm.Metadata;

            //更新表格背景色，表格窗口获取的也是office的数据
            if (wm.Type == MediaTypeEnum.OfficeControl.ToString())
            {
                if (isExport) return result; // 导出时保持原始数据
                var metadata = wm.GetMetadata<OfficeData>();
                if (metadata == null)
                {
                    NLogHelper.LogError(LogModuleType.PROGRAM, "GetMetadata == null");
                    return null;
                }
                var newPicture = new PictureList
                {
                    Guid = metadata.Guid,
                };
                newPicture.ScrollAttributes = metadata.ScrollAttributes;
                newPicture.TwinkleAttributes = metadata.TwinkleAttributes;
                if (metadata.OfficeType != OfficeDataType.Excel && metadata.Type == SwitchingType.STATIC)
                {
                    newPicture.Type = SwitchingType.PAGE_SWITCH;
                }
                // The scroll effect is always set to upward marquee with head and tail joined and
                // zero spacing.
                newPicture.ScrollAttributes.Effect.MoveType = MoveType.MARQUEE_UP;
                newPicture.ScrollAttributes.Effect.IsHeadTail = true;
                newPicture.ScrollAttributes.Effect.HeadTailSpacing = "0";
                NLogHelper.LogDebug(LogModuleType.PROGRAM, $"Office转换开始，窗口 {wm.Name} (UUID: {wm.Uuid})，媒体播放时长: {wm.Duration}毫秒，每页时长: {metadata.OnePageDuration}毫秒，图片数量: {metadata.ImagePaths?.Count ?? 0}，类型: {metadata.Type}");
                int index = 0;
                // One picture item per page image, ids from 1, each lasting OnePageDuration.
                foreach (var path in metadata.ImagePaths)
                {
                    index++;
                    // The same GetMD5WithFilePath naming Convert_WidgetContainers uses for Office
                    // page images outside export.
                    var md5 = FileManager.GetMD5WithFilePath(path, false);
                    var pictureItem = new PictureItem
                    {
                        OriginalDataSource = path,
                        DataSource = md5 + Path.GetExtension(path),
                        Duration = metadata.OnePageDuration,
                        InAnimation = new Animation
                        {
                            Type = metadata.InAnimationType,
                            Duration = metadata.InAnimationDuration
                        },
                        IsEnable = true,
                        Id = index,
                    };
                    newPicture.PictureListSource.Add(pictureItem);

                    // 静止模式：只添加1张图片，按窗口播放时长进行发布
                    if (metadata.Type == SwitchingType.STATIC)
                    {
                        // Static mode keeps only the first image and gives it the whole widget
                        // duration with no in-animation. Example: three pages, OnePageDuration
                        // 5000, widget 20000 gives one item of 20000.
                        pictureItem.Duration = wm.Duration;
                        pictureItem.InAnimation.Type = 0;
                        NLogHelper.LogDebug(LogModuleType.PROGRAM, $"Office静止模式：只添加1张图片，每页媒体播放时长设置为: {wm.Duration}毫秒，窗口播放时长: {wm.Duration}毫秒");
                        break;
                    }
                }

                // 计算所有图片的媒体播放时长总和（用于验证正确性）
                long totalImageDuration = 0;
                // The sum only feeds the log line below.
                foreach (var pictureItem in newPicture.PictureListSource)
                {
                    totalImageDuration += pictureItem.Duration;
                }
                NLogHelper.LogDebug(LogModuleType.PROGRAM, $"Office转换完成，图片数量: {newPicture.PictureListSource.Count}，每页媒体播放时长: {(newPicture.PictureListSource.Count > 0 ? newPicture.PictureListSource[0].Duration : 0)}毫秒，窗口播放时长: {totalImageDuration}毫秒");

                // Type, image type, Office type and fixed rows are carried onto the picture list.
                newPicture.Type = metadata.Type;
                newPicture.ImageType = metadata.ImageType;
                newPicture.OfficeType = metadata.OfficeType;
                // 透传固定行数
                newPicture.FixedRows = metadata.FixedRows;
                // OriginalType keeps OfficeControl so later steps can still tell the source type.
                wm.OriginalType = wm.Type;
                wm.Type = MediaTypeEnum.PICTURE_GROUP.ToString();
                result = newPicture;
            }
            else if (wm.Type == MediaTypeEnum.DATABASE.ToString())
            {
                // Only the type changes; the database metadata is kept.
                wm.OriginalType = wm.Type;
                wm.Type = MediaTypeEnum.TABLE.ToString();
            }

            return result;
        }

        public void PointToPointConverter(PlayListData playListModel, DeviceModel deviceModel)
        {
            if (playListModel == null || deviceModel == null)
            {
                return;
            }
            // Text is swapped for pre-rendered images only when the program size equals the device
            // size exactly and the program is not a JT program; only widgets inside containers are
            // visited.
            bool isSameResolution = ((int)playListModel.Width == deviceModel.Width) && ((int)playListModel.Height == deviceModel.Height);
            if (playListModel.ProgramType.IsJtProgram() == false && isSameResolution)
            {
                if (playListModel.SceneItems != null)
                {
                    foreach (var sceneItem in playListModel.SceneItems)
                    {
                        // Pages without containers and containers without widgets are skipped.
                        if (sceneItem.Page?.WidgetContainers == null || sceneItem.Page.WidgetContainers.Count == 0) continue;
                        foreach (var widgetContainer in sceneItem.Page.WidgetContainers)
                        {
                            if (widgetContainer.Contents?.Widgets == null || widgetContainer.Contents.Widgets.Count == 0) continue;
                            // Every visited widget records its current type as OriginalType before
                            // any conversion.
                            foreach (var widget in widgetContainer.Contents.Widgets)
                            {
                                // 保证原始数据不被修改
                                widget.OriginalType = widget.Type;
                                // Only text and colorful text are converted; other widgets just
                                // get OriginalType set.
                                if (widget.Type == MediaTypeEnum.ARCH_TEXT.ToString())
                                {
                                    //  富文本窗口添加点对点支持
                                    CheckRichTextAndConverter(widget, deviceModel.Sn ?? "Unknown");
                                }
                                else if (widget.Type == MediaTypeEnum.COLORFUL_TEXT.ToString())
                                {
                                    // 炫彩字窗口添加点对点支持
                                    CheckColorfulTextAndConverter(widget, deviceModel.Sn ?? "Unknown");
                                }

                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 检查富文本窗口并进行点对点转换
        /// </summary>
        /// <param name="wm">窗口数据</param>
        /// <param name="sn">设备SN</param>
        private void CheckRichTextAndConverter(WidgetData wm, string sn)
        {
            // Converts a text widget to a picture group built from images cached under its Uuid.
            if (wm.Type != MediaTypeEnum.ARCH_TEXT.ToString())
            {
                NLogHelper.LogInfo(LogModuleType.PROGRAM, $"CheckRichTextAndConverter: Widget类型不是ARCH_TEXT，跳过处理，SN={sn}, Uuid={wm.Uuid}, Type={wm.Type}");
                return;
            }

            var richTextInfo = wm.GetMetadata<RichTextInfo>();
            if (richTextInfo == null)
            {
                NLogHelper.LogInfo(LogModuleType.PROGRAM, $"CheckRichTextAndConverter: RichTextInfo为null，跳过处理，SN={sn}, Uuid={wm.Uuid}");
                return;
            }

            // 开启锐利化，或滚动时，都不用转换，直接下发即可
            if (richTextInfo.Content?.DisplayStyle?.Type == SwitchingType.SCROLL)
            {
                // Scrolling text is sent as text.
                NLogHelper.LogInfo(LogModuleType.PROGRAM, $"CheckRichTextAndConverter: 滚动类型不需要转协议，跳过处理，SN={sn}, Uuid={wm.Uuid}, DisplayStyle.Type={richTextInfo.Content?.DisplayStyle?.Type}");
                return;
            }
            // Text with TextAntialiasing on is sent as text.
            if (richTextInfo.TextAntialiasing == true)
            {
                NLogHelper.LogInfo(LogModuleType.PROGRAM, $"CheckRichTextAndConverter: 开启锐利化不需要转点对点，跳过处理，SN={sn}, Uuid={wm.Uuid}, TextAntialiasing={richTextInfo.TextAntialiasing}");
                return;
            }

            // 点对点图片需预先渲染到缓存目录
            string cachePath = Config.CommonFolderHelper.GetTextImagesCachePath(wm.Uuid.ToString() + ".png", wm.Uuid.ToString());
            NLogHelper.LogInfo(LogModuleType.PROGRAM, $"CheckRichTextAndConverter: Widget SN={sn}, Uuid={wm.Uuid}, DisplayStyle.Type={richTextInfo.Content?.DisplayStyle?.Type}, CachePath={cachePath}");

            // Without the main cached image nothing is converted.
            if (!FileHelper.IsExistFile(cachePath))
            {
                NLogHelper.LogInfo(LogModuleType.PROGRAM, $"CheckRichTextAndConverter: 点对点图片不存在，SN={sn}, Uuid={wm.Uuid}");
                return;
            }

            // Static text uses the one cached image; other styles use every image in its folder,
            // ordered by GetCacheImageResult.
            var imagePaths = new List<string>();
            if (richTextInfo.Content?.DisplayStyle?.Type == SwitchingType.STATIC)
            {
                imagePaths.Add(cachePath);
                NLogHelper.LogInfo(LogModuleType.PROGRAM, $"CheckRichTextAndConverter: STATIC类型，添加单张图片，SN={sn}, Uuid={wm.Uuid}, path={cachePath}, imagePaths.Count={imagePaths.Count}");
            }
            else
            {
                //处理目录下所有静态文件
                System.IO.FileInfo cacheFileInfo = new System.IO.FileInfo(cachePath);
                DirectoryInfo cacheDir = cacheFileInfo.Directory;
                // A missing cache folder leaves the widget as text.
                if (cacheDir == null || !FileHelper.IsExistDirectory(cacheDir.FullName))
                {
                    NLogHelper.LogInfo(LogModuleType.PROGRAM, $"CheckRichTextAndConverter: 点对点图片 cacheDir == null, SN={sn}, Uuid={wm.Uuid}, cacheDir={cacheDir?.FullName ?? "null"}");
                    return;
                }
                // The result flag only goes to the log; an empty list still leads to conversion
                // below.
                var found = GetCacheImageResult(cacheDir.FullName, out imagePaths, sn);
                NLogHelper.LogInfo(LogModuleType.PROGRAM, $"CheckRichTextAndConverter: 非STATIC类型，GetCacheImageResult返回={found}, SN={sn}, Uuid={wm.Uuid}, cacheDir={cacheDir.FullName}, imagePaths.Count={imagePaths.Count}");
            }
            if (imagePaths == null || imagePaths.Count == 0)
            {
                NLogHelper.LogInfo(LogModuleType.PROGRAM, $"CheckRichTextAndConverter: 警告！imagePaths为空，但即将转换为PICTURE_GROUP, SN={sn}, Uuid={wm.Uuid}, DisplayStyle.Type={richTextInfo.Content?.DisplayStyle?.Type}");
            }
            else
            {
                NLogHelper.LogInfo(LogModuleType.PROGRAM, $"CheckRichTextAndConverter: 准备转换为PICTURE_GROUP, SN={sn}, Uuid={wm.Uuid}, imagePaths.Count={imagePaths.Count}");
            }

            //上述guid目录下的相关物料已存在
            wm.OriginalType = wm.Type;
            // The widget becomes a picture group even when no image was found, and its picture
            // list is then empty.
            wm.Type = MediaTypeEnum.PICTURE_GROUP.ToString();
            // 将文本窗口的图片转换为图片集合
            ConvertToPictureGroup(richTextInfo, imagePaths, wm.Duration, richTextInfo.Content?.DisplayStyle?.PageSwitchAttributes, sn);
        }

        /// <summary>
        /// 将文本相关资源类型切换为图片集合
        /// </summary>
        /// <param name="richTextInfo">富文本信息</param>
        /// <param name="imagePaths">图片路径列表</param>
        /// <param name="widgetDuration">窗口播放时长（毫秒）</param>
        /// <param name="pageSwitchAttributes">翻页属性，如果为null则使用STATIC类型</param>
        /// <param name="sn">设备SN</param>
        private static void ConvertToPictureGroup(RichTextInfo? richTextInfo, List<string>? imagePaths, long widgetDuration, PageSwitchAttributes? pageSwitchAttributes, string sn)
        {
            NLogHelper.LogInfo(LogModuleType.PROGRAM, $"ConvertToPictureGroup: 开始转换，SN={sn}, imagePaths={(imagePaths == null ? "null" : imagePaths.Count.ToString())}, widgetDuration={widgetDuration}, pageSwitchAttributes={(pageSwitchAttributes == null ? "null" : "not null")}");

            // Logging only; the loop below treats an empty list as no pictures.
            if (imagePaths == null || imagePaths.Count == 0)
            {
                NLogHelper.LogInfo(LogModuleType.PROGRAM, "ConvertToPictureGroup: 错误！imagePaths为空或null，无法转换为图片组，将创建空的PictureListSource，SN=" + sn);
            }
            else
            {
                NLogHelper.LogInfo(LogModuleType.PROGRAM, $"ConvertToPictureGroup: imagePaths详情，SN={sn}, Count={imagePaths.Count}");
                for (int i = 0; i < imagePaths.Count && i < 5; i++)
                {
                    NLogHelper.LogInfo(LogModuleType.PROGRAM, $"ConvertToPictureGroup: imagePaths[{i}]={imagePaths[i]}, SN={sn}");
                }
                if (imagePaths.Count > 5)
                {
                    NLogHelper.LogInfo(LogModuleType.PROGRAM, $"ConvertToPictureGroup: ... 还有{imagePaths.Count - 5}个图片路径未列出，SN={sn}");
                }
            }

            // 设置图片列表（每页时长 = 媒体播放时长）
            richTextInfo.PictureListSource = new ObservableCollection<PictureItem>();
            // Each page lasts the widget duration unless page-switch attributes are given; then
            // the page time is RemainDuration and the in-animation comes from those attributes.
            // Example: three images with RemainDuration 5000 give three items of 5000, logged as
            // 15000 in total.
            long onePageDuration = widgetDuration;
            long inAnimationDuration = 0;
            int inAnimationType = 0;

            // With page-switch attributes the text becomes a paged picture list; without them it
            // is static.
            if (pageSwitchAttributes != null)
            {
                richTextInfo.Type = SwitchingType.PAGE_SWITCH;
                inAnimationDuration = pageSwitchAttributes.InAnimation.Duration;
                inAnimationType = pageSwitchAttributes.InAnimation.Type;
                // 翻页模式下，每页播放时长 = 翻页停留时间
                onePageDuration = pageSwitchAttributes.RemainDuration;
                NLogHelper.LogDebug(LogModuleType.PROGRAM, $"使用页面切换属性，每页媒体播放时长: {onePageDuration}毫秒（来自RemainDuration），原媒体播放时长: {widgetDuration}毫秒");
                NLogHelper.LogInfo(LogModuleType.PROGRAM, $"ConvertToPictureGroup: PAGE_SWITCH模式，SN={sn}, onePageDuration={onePageDuration}, inAnimationDuration={inAnimationDuration}, inAnimationType={inAnimationType}");
            }
            else
            {
                richTextInfo.Type = SwitchingType.STATIC;
                NLogHelper.LogDebug(LogModuleType.PROGRAM, $"使用静态模式，每页媒体播放时长: {onePageDuration}毫秒（等于原媒体播放时长）");
            }

            // Picture ids start at 1; each DataSource is the GetMD5WithFilePath value plus the
            // file's extension.
            int index = 0;
            int addedCount = 0;
            // imagePaths must not be null here; the callers in this class always pass a list.
            foreach (var path in imagePaths)
            {
                index++;
                var md5 = FileManager.GetMD5WithFilePath(path, false);
                var pictureItem = new PictureItem
                {
                    OriginalDataSource = path,
                    DataSource = md5 + Path.GetExtension(path),
                    Duration = onePageDuration,
                    InAnimation = new Animation
                    {
                        Type = inAnimationType,
                        Duration = inAnimationDuration
                    },
                    IsEnable = true,
                    Id = index,
                };
                richTextInfo.PictureListSource.Add(pictureItem);
                addedCount++;
            }

            // 计算所有图片的媒体播放时长总和（用于验证）
            long totalImageDuration = onePageDuration * richTextInfo.PictureListSource.Count;
            NLogHelper.LogDebug(LogModuleType.PROGRAM, $"文本转图片组完成，图片数量: {richTextInfo.PictureListSource.Count}，每页媒体播放时长: {onePageDuration}毫秒，窗口播放时长: {totalImageDuration}毫秒");
        }

        /// <summary>
        /// 检查炫彩字窗口并进行点对点转换（与富文本逻辑类似）
        /// </summary>
        /// <param name="wm">窗口数据</param>
        /// <param name="sn">设备SN</param>
        private void CheckColorfulTextAndConverter(WidgetData wm, string sn)
        {
            // Same flow as the text conversion, for colorful text; no antialiasing check applies.
            if (wm.Type != MediaTypeEnum.COLORFUL_TEXT.ToString()) return;
            var colorfulTextInfo = wm.GetMetadata<ColorfulTextMediaInfo>();
            if (colorfulTextInfo == null) return;

            // 滚动类型不需要转协议，直接下发
            if (colorfulTextInfo.ContentInfo?.Type == SwitchingType.SCROLL.ToString()) return;

            // 点对点图片需预先渲染到缓存目录
            string cachePath = Config.CommonFolderHelper.GetColorfulTextImagesCachePath(wm.Uuid.ToString() + ".png", wm.Uuid.ToString());
            if (!FileHelper.IsExistFile(cachePath))
            {
                NLogHelper.LogInfo(LogModuleType.PROGRAM, $"CheckColorfulTextAndConverter: 点对点图片不存在，SN={sn}, Uuid={wm.Uuid}");
                return;
            }

            var imagePaths = new List<string>();
            // Colorful text's Type is a string, compared with the enum name.
            if (colorfulTextInfo.ContentInfo?.Type == SwitchingType.STATIC.ToString())
            {
                imagePaths.Add(cachePath);
            }
            else
            {
                System.IO.FileInfo cacheFileInfo = new System.IO.FileInfo(cachePath);
                DirectoryInfo cacheDir = cacheFileInfo.Directory;
                if (cacheDir == null || !FileHelper.IsExistDirectory(cacheDir.FullName))
                {
                    NLogHelper.LogInfo(LogModuleType.PROGRAM, $"CheckColorfulTextAndConverter: 点对点图片 cacheDir == null, SN={sn}, Uuid={wm.Uuid}");
                    return;
                }
                GetCacheImageResult(cacheDir.FullName, out imagePaths, sn);
            }

            //上述guid目录下的相关物料已存在
            wm.OriginalType = wm.Type;
            wm.Type = MediaTypeEnum.PICTURE_GROUP.ToString();
            // 将炫彩字窗口的图片转换为图片集合
            ConvertColorfulTextToPictureGroup(colorfulTextInfo, imagePaths, wm.Duration);
        }

        /// <summary>
        /// 将炫彩字相关资源类型切换为图片集合
        /// </summary>
        /// <param name="colorfulTextInfo">炫彩字媒体信息</param>
        /// <param name="imagePaths">图片路径列表</param>
        /// <param name="widgetDuration">窗口播放时长（毫秒）</param>
        private static void ConvertColorfulTextToPictureGroup(ColorfulTextMediaInfo? colorfulTextInfo, List<string>? imagePaths, long widgetDuration)
        {
            NLogHelper.LogDebug(LogModuleType.PROGRAM, $"开始转换炫彩字为图片组，媒体播放时长: {widgetDuration}毫秒，图片数量: {imagePaths?.Count ?? 0}");

            // Twinkle settings move up from the content info; every image lasts the whole widget
            // duration and no in-animation is set.
            colorfulTextInfo.TwinkleAttributes = colorfulTextInfo.ContentInfo.TwinkleAttributes;
            colorfulTextInfo.PictureListSource = new ObservableCollection<PictureItem>();
            long onePageDuration = widgetDuration;

            int index = 0;
            // One item per image with ids from 1.
            foreach (var path in imagePaths)
            {
                index++;
                var md5 = FileManager.GetMD5WithFilePath(path, false);
                var pictureItem = new PictureItem
                {
                    OriginalDataSource = path,
                    DataSource = md5 + Path.GetExtension(path),
                    Duration = onePageDuration,
                    IsEnable = true,
                    Id = index,
                };
                colorfulTextInfo.PictureListSource.Add(pictureItem);
            }

            long totalImageDuration = onePageDuration * colorfulTextInfo.PictureListSource.Count;
            NLogHelper.LogDebug(LogModuleType.PROGRAM, $"炫彩字转图片组完成，图片数量: {colorfulTextInfo.PictureListSource.Count}，每页媒体播放时长: {onePageDuration}毫秒，窗口播放时长: {totalImageDuration}毫秒");
        }

        private static bool GetCacheImageResult(string outPath, out List<string> outputImages, string sn)
        {
            // Collects .png and .jpg files from the folder in play order; returns false when the
            // folder is missing, empty or holds no usable image. outputImages is always a list,
            // never null.
            outputImages = new List<string>();
            NLogHelper.LogInfo(LogModuleType.PROGRAM, "GetCacheImageResult: 开始获取缓存图片，SN=" + sn + ", outPath=" + outPath);

            // 因为传入的路径就是确定使用的 所以直接遍历文件夹
            if (!Directory.Exists(outPath))
            {
                NLogHelper.LogInfo(LogModuleType.PROGRAM, "GetCacheImageResult: 目录不存在，SN=" + sn + ", outPath=" + outPath);
                return false;//不存在
            }

            var files = Directory.GetFiles(outPath);
            NLogHelper.LogInfo(LogModuleType.PROGRAM, $"GetCacheImageResult: 目录存在，找到{files.Length}个文件，SN={sn}");

            // An empty folder gives false and an empty list.
            if (files.Length == 0)
            {
                NLogHelper.LogInfo(LogModuleType.PROGRAM, "GetCacheImageResult: 目录为空，SN=" + sn + ", outPath=" + outPath);
                return false;//目录为空，所有返回false
            }

            // 先排序，下述循环按顺序去获取，确保播放顺序一致，按数字序号排序
            Array.Sort(files, (x, y) =>
            {
                // Numeric names come first in numeric order, then the rest in ordinal order:
                // 2.png, 10.png and a.png sort as 2, 10, a.
                var nameX = Path.GetFileNameWithoutExtension(x);
                var nameY = Path.GetFileNameWithoutExtension(y);
                
                // 尝试转换为数字进行排序
                var xIsNum = int.TryParse(nameX, out int xNum);
                var yIsNum = int.TryParse(nameY, out int yNum);
                
                if (xIsNum && yIsNum)
                {
                    return xNum.CompareTo(yNum);
                }

                // 数字文件名排在前面
                if (xIsNum)
                {
                    return -1;
                }

                if (yIsNum)
                {
                    return 1;
                }
                
                // 都不是纯数字，回退到字符串排序
                return string.Compare(nameX, nameY, StringComparison.Ordinal);
            });

            int skippedCount = 0;
            for (int i = 0; i < files.Length; i++)
            {
                var file = files[i];
                // Names containing temp (case-sensitive) or not ending in .png or .jpg
                // (case-insensitive) are skipped.
                var fileName = Path.GetFileName(file);
                // 跳过临时文件及非图片文件
                if (fileName.Contains("temp") || !(fileName.ToLower().EndsWith(".png") || fileName.ToLower().EndsWith(".jpg")))
                {
                    skippedCount++;
                    continue;
                }

                // Full paths are returned in the sorted order.
                outputImages.Add(file);
            }

            var result = outputImages.Count > 0;
            NLogHelper.LogInfo(LogModuleType.PROGRAM, $"GetCacheImageResult: 处理完成，SN={sn}, 总文件数={files.Length}, 跳过文件数={skippedCount}, 有效图片数={outputImages.Count}, 返回结果={result}");
            return result;
        }
        #endregion
        #region 工具方法

        /// <summary>
        /// 检查某个节目是不是长屏
        /// </summary>
        /// <param name="playListModel"></param>
        /// <param name="deviceModel"></param>
        /// <returns></returns>
        public static bool IsLongScreenProgram(PlayListData playListModel, DeviceModel deviceModel)
        {

            // A program is long when its width is larger than the device's MaxWidth; no device
            // means not long.
            if (deviceModel == null)
            {
                return false;
            }

            // playListModel must not be null.
            return playListModel.Width > deviceModel.MaxWidth;
        }

        #endregion
    }
}
