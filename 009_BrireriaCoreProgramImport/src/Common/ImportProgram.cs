/*
 * Prepares a program's playlist, read from JSON, for import by rewriting its pages and widgets in
 * place and building the list of files that still have to be fetched or registered. GetMediaFiles
 * walks each scene and each widget container. It drops blank pages and containers, converts
 * layouts to pixels, and hands each widget by type to MediaWidgetRecover, ArchTextWidgetRecover,
 * ProcessPictureGroup or PictureGroupToPictureContainer. These helpers all append DesUnit entries
 * to the one mediaList passed down to them. They also point the widget's OriginalDataSource or
 * ShowPic at where the file is, or will be, stored. After the walk, scene durations, the
 * playlist's total Duration and container border styles are recomputed, so one call yields both
 * the rewritten playList and the download list.
 */
using Config;
using Brireria.Base.DB.DAL.DapperData;
using Brireria.Base.DB.DAL.DBModels;
using Brireria.Base.Log;
using Brireria.Base.Uitls;
using Brireria.Core.Program.DbAccess.Media;
using Brireria.Core.Program.Helper;
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models.Enums;
using Brireria.Core.Program.Models.JsonModel;
using Brireria.Core.Program.Models.JsonModel.Office;
using Brireria.Core.Program.Models.JsonModel.RichText;
using Brireria.Core.Program.Models.JsonModel.TimerMedia;
using Brireria.ProgramManager.Models.JsonModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Brireria.Base.Utils.Helper;
using Path = System.IO.Path;
using File = System.IO.File;

namespace Brireria.Core.ProgramImport.Common
{
    public static class ImportProgram
    {
        /// <summary>
        ///  获取 需要文件
        /// </summary>
        /// <param name="playList"></param>
        /// <param name="isLocalImport"></param>
        /// <returns></returns>
        public static List<Program.Models.JsonModel.DesUnit>? GetMediaFiles(PlayListData? playList, bool isLocalImport = false)
        {
            // Returns null when there is no playlist or no scene; callers must tell this apart
            // from an empty list, which comes back when pages survive but nothing needs fetching.
            if (playList == null || playList.SceneItems == null || playList.SceneItems.Count == 0)
            {
                NLogHelper.LogInfo("playList is null");
                return null;
            }

            // Program size used for every container's layout conversion below.
            double proWidth = playList.Width;
            double proHeight = playList.Height;
            // One data-access instance is reused for all media-store lookups made by
            // MediaWidgetRecover during this call.
            MediaStoreDataAccess mediaStoreDataAccess = new MediaStoreDataAccess();
            List<Program.Models.JsonModel.DesUnit> mediaList = new List<Program.Models.JsonModel.DesUnit>();

            // Scenes are collected here and removed only after the loop, so SceneItems is not
            // changed while foreach walks it.
            List<SceneData> deleteSceneItem = new List<SceneData>(); // 删除 当非本地导入的节目页面为 空白时

            foreach (var sceneData in playList.SceneItems!)
            {
                if (!string.IsNullOrEmpty(sceneData.Thumbnail))
                {
                    // Only .jpg and .png thumbnails are handled, case-insensitively ("A.PNG"
                    // matches); other extensions leave Thumbpath untouched.
                    if (sceneData.Thumbnail.ToLower().EndsWith(".jpg") || sceneData.Thumbnail.ToLower().EndsWith(".png"))
                    {
                        // The download target sits under a folder keyed by the playlist Uuid, and
                        // an entry is queued only when that file is absent. Md5 is the text before
                        // the first dot, so "abc.def.jpg" gives "abc"; Size is a fixed 1024.
                        string path = CommonFolderHelper.GetThumbnailPath(Path.GetFileName(sceneData.Thumbnail), playList.Uuid);
                        if (!FileHelper.IsExistFile(path))
                        {
                            mediaList.Add(new Program.Models.JsonModel.DesUnit
                            {
                                ProgramName = playList.Name,
                                Name = sceneData.Thumbnail,
                                FileName = sceneData.Thumbnail,
                                Url = path,
                                Type = "Thumbnail",
                                Size = 1024,
                                Md5 = sceneData.Thumbnail.Split('.')[0]
                            });
                        }
                        // Thumbpath is set through the overload without the playlist Uuid, whether
                        // or not a download was queued above.
                        sceneData.Thumbpath = CommonFolderHelper.GetThumbnailPath(Path.GetFileName(sceneData.Thumbnail));
                    }
                }

                // Page itself must be non-null; only the container collection is created when
                // absent, so the Count checks below can run.
                if (sceneData.Page.WidgetContainers == null)
                {
                    sceneData.Page.WidgetContainers = new ObservableCollection<WidgetContainerData>();
                }


                // A page with no containers is kept only for local imports and dropped otherwise.
                // A kept blank page with a null or non-positive Duration gets a fixed 10000 under
                // the DURATION rule, and its Duration is not recomputed later.
                if (sceneData.Page.WidgetContainers.Count == 0) // 边缘场景 ,页面无任何控件
                {
                    //空白页不保留
                    NLogHelper.LogInfo("SceneData is blank page (WidgetContainers is empty)");
                    if (!isLocalImport)
                    {
                        deleteSceneItem.Add(sceneData);
                        continue;
                    }
                    if (sceneData.Duration is null or <= 0)
                    {
                        sceneData.Rules = ProgramTimeControlTypeEnum.DURATION.ToString();
                        sceneData.Duration = 10000;
                    }

                }
                else
                {
                    //去掉AI置顶图片窗口
                    var removeList = new List<WidgetContainerData>();
                    // New containers built from picture groups; they are added to the page after
                    // the loop so WidgetContainers is not changed while it is being walked.
                    var containerList = new List<WidgetContainerData>();
                    // Shared z-order counter for kept containers and for containers made from
                    // picture groups. Example: container A takes 0, its picture group becomes a
                    // container with 1, and the next container B takes 2. Filtered containers
                    // never take a value, but ones emptied later by group removal already have.
                    var i = 0;
                    foreach (var container in sceneData.Page.WidgetContainers)
                    {
                        // Matched by exact Name; such containers are dropped before any layout or
                        // widget work.
                        if (container.Name == "ai-watermark-window")
                        {
                            NLogHelper.LogDebug(LogModuleType.AiWatermark,
                                $"【AI水印】导入过滤置顶图片窗口 container={container.Uuid}");
                            removeList.Add(container);
                            continue;
                        }
                        // Containers with no Contents or no widgets are dropped; this also
                        // guarantees Contents is non-null for the code below.
                        if (container.Contents?.Widgets == null || container.Contents.Widgets.Count == 0)
                        {
                            //空白控件，节目过滤
                            NLogHelper.LogInfo("WidgetContainerData.Contents.Widgets is empty ");
                            removeList.Add(container);
                            continue;
                        }

                        //百分比 转 像素
                        if (container.Layout.screenWidth > 0 && container.Layout.screenHeight > 0)
                        {
                            // A layout that already carries a positive screen size only has that
                            // size replaced with the program's. One without it is treated as
                            // percentage-based and converted to pixels against the program size.
                            // Both paths then call RefreshMax.
                            container.Layout.screenWidth = proWidth;
                            container.Layout.screenHeight = proHeight;
                            container.Layout.RefreshMax();
                        }
                        else
                        {
                            container.Layout.ConvertPercentToPixel(proWidth, proHeight);
                            container.Layout.RefreshMax();
                        }
                        container.ZOrder = i++; // 修正节目 多余控件 的层级为正常

                        // Group widgets that get replaced by new containers; they are removed from
                        // this container after the widget loop, for the same enumeration reason.
                        var groupList = new List<WidgetData>();
                        foreach (var widgetData in container.Contents.Widgets)
                        {
                            // Durations under 1000 are multiplied by 1000: 5 becomes 5000, 0 stays
                            // 0, and 999 becomes 999000.
                            if (widgetData.Duration < 1000) // 确保排序 有 < 1000 的情况出现
                            {
                                widgetData.Duration *= 1000;
                            }
                            // Single picture, video and GIF widgets get their file resolved or
                            // queued for download and their ShowPic set.
                            if (widgetData.Type == MediaTypeEnum.PICTURE.ToString() ||
                                widgetData.Type == MediaTypeEnum.VIDEO.ToString() ||
                                widgetData.Type == MediaTypeEnum.GIF.ToString())
                            {
                                //绝对路径处理
                                MediaWidgetRecover(widgetData, mediaStoreDataAccess, mediaList, false);
                            }
                            else if (widgetData.Type == MediaTypeEnum.PICTURE_GROUP.ToString()
                                     && widgetData.OriginalType == MediaTypeEnum.ARCH_TEXT.ToString())
                            {
                                // A picture group whose OriginalType is ARCH_TEXT stays in its
                                // container; this branch must come before the general
                                // PICTURE_GROUP one, which would otherwise turn it into a picture
                                // container.
                                ArchTextWidgetRecover(widgetData, mediaList);
                            }
                            else if (widgetData.Type == MediaTypeEnum.PICTURE_GROUP.ToString() ||
                                     widgetData.Type == MediaTypeEnum.OfficeControl.ToString())
                            {
                                // On local import an OfficeControl widget stays in place: its own
                                // file is resolved by the name taken from OriginalDataSource, then
                                // its office images are queued. Otherwise OfficeControl widgets
                                // and plain picture groups are replaced by a separate container of
                                // picture widgets.
                                if (isLocalImport && widgetData.Type == MediaTypeEnum.OfficeControl.ToString())
                                {
                                    MediaWidgetRecover(widgetData, mediaStoreDataAccess, mediaList, true);
                                    ProcessPictureGroup(widgetData, mediaList);
                                    continue;
                                }
                                groupList.Add(widgetData);
                                // The group widget is removed from its container below even when
                                // this returns null, so a group without readable picture metadata
                                // is dropped with nothing in its place.
                                var c = PictureGroupToPictureContainer(playList, container, i++, widgetData, mediaList);
                                if (c != null)
                                {
                                    containerList.Add(c);
                                }
                            }
                            else if (widgetData.Type == MediaTypeEnum.COUNT_TIMER.ToString())
                            {
                                // Countdown timer widgets take ShowPic from their own metadata; if
                                // the metadata can't be read, ShowPic is left as it was.
                                TimerMedia? media = widgetData.GetMetadata<TimerMedia>();
                                if (media != null)
                                {
                                    widgetData.ShowPic = media.GetShowPic();
                                }
                            }
                            else
                            {
                                // Any other type whose string names a MediaTypeEnum member gets a
                                // stock icon; types that don't parse keep their ShowPic.
                                if (Enum.TryParse(typeof(MediaTypeEnum), widgetData.Type, out var result))
                                {
                                    widgetData.ShowPic = IconHelper.GetIconPath((MediaTypeEnum)result);
                                }

                            }
                        }

                        foreach (var widgetData in groupList)
                        {
                            NLogHelper.LogInfo($"{container.Uuid.ToString()} remove widgetData.Type:{widgetData.Type}, widgetData.Name:{widgetData.Name}");
                            container.Contents.Widgets.Remove(widgetData);
                        }
                        //确保删除图片组后容器仍保留一个控件
                        if (container.Contents.Widgets.Count == 0)
                        {
                            // A container left with no widgets once its groups are removed is
                            // dropped as well.
                            removeList.Add(container);
                        }
                        // Widget z-orders are renumbered 1..n in list order, closing gaps left by
                        // removed groups; for example, widgets at 1, 2, 3 with 2 removed become 1,
                        // 2.
                        for (int j = 0; j < container.Contents.Widgets.Count; j++)
                        {
                            container.Contents.Widgets[j].ZOrder = j + 1;// 修复删除图片组后，控件zorder断了
                        }
                    }

                    // Container removal and the addition of picture containers are both deferred
                    // until the container loop ends.
                    foreach (var container in removeList)
                    {
                        NLogHelper.LogInfo($"{sceneData.Uuid.ToString()} remove widgetContainerData.Uuid:{container.Uuid}");
                        sceneData.Page.WidgetContainers.Remove(container);
                    }

                    if (containerList.Count > 0)
                    {
                        sceneData.Page.WidgetContainers.TryAddAll(containerList);

                    }

                    // A page left with no containers is dropped in either import mode; otherwise
                    // its Duration is recomputed from its contents, replacing the value read from
                    // the JSON.
                    if (sceneData.Page.WidgetContainers == null || sceneData.Page.WidgetContainers.Count == 0)
                    {
                        NLogHelper.LogInfo("SceneData.Page.WidgetContainers is empty ");
                        deleteSceneItem.Add(sceneData);
                        continue;
                    }
                    else // 场景时长改为计算
                    {
                        sceneData.Duration = Program.Utils.GetTotalDurationBySceneItem(sceneData);
                    }


                }
            }

            foreach (var sceneitem in deleteSceneItem)
            {
                NLogHelper.LogInfo($"{playList.Uuid.ToString()} remove sceneItem.Uuid:{sceneitem.Uuid}");
                playList.SceneItems!.Remove(sceneitem);
            }

            // If every scene was dropped, null is returned even though mediaList may already hold
            // entries.
            if (playList.SceneItems == null || playList.SceneItems.Count == 0)
            {
                NLogHelper.LogInfo(playList?.Uuid?.ToString() + " program " + playList?.Name + " not found pages");
                return null;
            }

            //刷新节目总时长
            long duration = 0;
            // The total is the sum of scene durations, with null counted as 0; for example, scenes
            // of 10000 and 5000 give "15000".
            foreach (var scene in playList.SceneItems)
            {
                duration += scene.Duration ?? 0;
            }
            foreach (var item in playList.SceneItems)
            {
                // Border styles are mapped only for surviving scenes. A BorderSource equal to a
                // pattern's Svalue is replaced by that pattern's Mvalue style and image path;
                // unmatched sources are kept.
                foreach (var container in item.Page.WidgetContainers)
                {
                    var bs = MemberValue.PatternBorderStyles.FirstOrDefault(x => x.Svalue == container.Border.BorderSource);
                    if (bs != null)
                    {
                        container.Border.Style = bs.Mvalue;
                        container.Border.BorderSource = bs.ImagePath;
                        container.Border.OriginalBorderSource = bs.ImagePath;
                    }
                }
            }


            playList.Duration = duration.ToString();

            return mediaList;
        }

        /// <summary>
        ///  处理从 设备端 拿 office库 图片的情况
        /// </summary>
        private static void ProcessPictureGroup(WidgetData widgetData, List<Program.Models.JsonModel.DesUnit> mediaList)
        {
            var office = widgetData.GetMetadata<OfficeData>();
            if (office != null)
            {
                office.OfficeOrgPath = widgetData.OriginalDataSource;
                string dir = Path.GetFileName(widgetData.OriginalDataSource);
                List<string> imagePaths = new List<string>();
                foreach (var ImagePath in office.ImagePaths)
                {
                    DesUnit desUnit = new DesUnit()
                    {
                        Name = Path.GetFileName(ImagePath)
                    };
                    desUnit.FileName = desUnit.Name;
                    desUnit.Url = Path.Combine(CommonFolderHelper.OfficeImagesFolder, dir, desUnit.Name);
                    desUnit.DesType = DesUnitType.Office;
                    desUnit.Type = MediaTypeEnum.PICTURE_GROUP.ToString();
                    mediaList.Add(desUnit);
                    imagePaths.Add(desUnit.Url);
                }
                office.ImagePaths = imagePaths;
                //根据 按 图片下载以 便显示
                widgetData.ShowPic = office.GetShowPic();
            }
        }

        /// <summary>
        /// 恢复媒体控件
        /// </summary>
        /// <param name="widgetData"></param>
        /// <param name="mediaStoreDataAccess"></param>
        /// <param name="mediaList"></param>
        /// <param name="isOfficeControlLocalImport"></param>
        private static void MediaWidgetRecover(WidgetData widgetData, MediaStoreDataAccess mediaStoreDataAccess,
            List<Program.Models.JsonModel.DesUnit> mediaList, bool isOfficeControlLocalImport = false)
        {
            // Without OriginalDataSource nothing is resolved, queued or changed, ShowPic included.
            if (widgetData.OriginalDataSource == null)
            {
                NLogHelper.LogInfo("OriginalDataSource == null，跳过处理");
                return;
            }

            // ISP-E2: 输出AI标记日志
            if (widgetData.AiGenerated)
            {
                NLogHelper.LogDebug(LogModuleType.AiWatermark,
                    $"【AI水印】导入识别到AI素材 uuid={widgetData.Uuid} type={widgetData.Type} name={widgetData.Name}");
            }

            // VideoSplit TestCase10: 视频分割重入 - 如果有分割段信息，收集分割后文件用于readback
            if (widgetData.Type == MediaTypeEnum.VIDEO.ToString())
            {
                // A video with segments queues each segment that has a non-blank Name in place of
                // the source video. It then returns early, leaving OriginalDataSource and ShowPic
                // as they were. Each segment entry carries the whole widget's FileSize and an Md5
                // equal to its file name without extension.
                var segments = widgetData.Segments;
                if (segments != null && segments.Count > 0)
                {
                    NLogHelper.LogDebug(LogModuleType.VideoSplit,
                        $"VideoSplit TestCase10: Collecting split media files for readback, " +
                        $"widgetUuid={widgetData.Uuid}, segmentCount={widgetData.Segments.Count}");

                    foreach (var segment in widgetData.Segments)
                    {
                        if (!string.IsNullOrWhiteSpace(segment.Name))
                        {
                            DesUnit unit = new DesUnit()
                            {
                                Name = segment.Name,
                                FileName = segment.Name,
                                Url = CommonFolderHelper.GetMediaPath(Path.GetFileName(segment.Name)),
                                Type = widgetData.Type,
                                Size = widgetData.FileSize,
                                Md5 = Path.GetFileNameWithoutExtension(segment.Name),
                                DesType = DesUnitType.Office,
                                AiGenerated = widgetData.AiGenerated
                            };
                            mediaList.Add(unit);
                        }
                    }

                    // TestCase10: 确认原始视频文件不参与readback
                    NLogHelper.LogDebug(LogModuleType.VideoSplit,
                        $"VideoSplit TestCase10: Split media files collected for readback, " +
                        $"widgetUuid={widgetData.Uuid}, addedCount={widgetData.Segments.Count}, " +
                        $"originalVideoSkipped=true");
                    return; // 已处理分割视频，不再执行原始视频的readback逻辑
                }
            }

            // Three outcomes follow: the original file exists locally; a copy exists in the media
            // folder and the media store knows it; or the file must be downloaded.
            if (FileHelper.IsExistFile(widgetData.OriginalDataSource))
            {
                NLogHelper.LogInfo("图片/视频文件已存在，跳过下载 " + widgetData.OriginalDataSource);
                // An existing file with no media-store record is still listed, typed Other and
                // pointing at the existing path; its Md5 and thumbnail name come from DataSource's
                // file name.
                var ms = mediaStoreDataAccess.Select(x => x.FilePath == widgetData.OriginalDataSource).FirstOrDefault();
                if (ms == null)
                {
                    var name = FileHelper.GetFileName(widgetData.OriginalDataSource);
                    DesUnit desUnit = new DesUnit
                    {
                        Name = name,
                        FileName = name,
                        Url = widgetData.OriginalDataSource,
                        Type = widgetData.Type,
                        Size = widgetData.FileSize,
                        Md5 = Path.GetFileNameWithoutExtension(widgetData.DataSource),
                        DesType = DesUnitType.Other,
                        AiGenerated = widgetData.AiGenerated
                    };
                    mediaList.Add(desUnit); //因为上传的时候对比MD5需要，所以这里也要添加
                    widgetData.OriginalDataSource = desUnit.Url;
                    widgetData.ShowPic = CommonFolderHelper.GetMediasThumbnailPath(desUnit.Md5 + ".jpg");
                }
                else
                {
                    // With a store record, the thumbnail is named after the stored Md5 instead.
                    widgetData.ShowPic = CommonFolderHelper.GetMediasThumbnailPath(ms.Md5 + ".jpg");
                }
            }
            else
            {
                // The media-folder copy is reused only when the file exists and the store has a
                // record for that path; either one alone falls through to a new download.
                var filePath = CommonFolderHelper.GetMediaPath(Path.GetFileName(widgetData.DataSource));
                var ms = mediaStoreDataAccess.Select(x => x.FilePath == filePath).FirstOrDefault();
                if (FileHelper.IsExistFile(filePath) && ms != null)
                {
                    widgetData.OriginalDataSource = filePath;
                    widgetData.ShowPic = ms.ThumbPath;
                }
                else
                {
                    // For office local import, the file name comes from OriginalDataSource;
                    // otherwise DataSource is used whole for Name and FileName, and only its
                    // file-name part forms the URL. Md5 always comes from DataSource, so
                    // "abc123.mp4" gives "abc123" and a ShowPic named "abc123.jpg".
                    DesUnit desUnit = new DesUnit()
                    {
                        Name = isOfficeControlLocalImport
                            ? Path.GetFileName(widgetData.OriginalDataSource)
                            : widgetData.DataSource,
                        FileName =
                            isOfficeControlLocalImport
                                ? Path.GetFileName(widgetData.OriginalDataSource)
                                : widgetData.DataSource,
                    };
                    desUnit.Url = CommonFolderHelper.GetMediaPath(Path.GetFileName(desUnit.FileName));
                    desUnit.Type = widgetData.Type;
                    desUnit.Size = widgetData.FileSize;
                    desUnit.Md5 = Path.GetFileNameWithoutExtension(widgetData.DataSource); //这里直接优化为从文件名中分拆出来啊，效率高一点
                    desUnit.DesType = DesUnitType.Office;
                    desUnit.AiGenerated = widgetData.AiGenerated;
                    mediaList.Add(desUnit);
                    widgetData.OriginalDataSource = desUnit.Url;
                    widgetData.ShowPic = CommonFolderHelper.GetMediasThumbnailPath(desUnit.Md5 + ".jpg");
                }
            }
        }

        /// <summary>
        ///  外缘多媒体控件 ，图文控件处理
        /// </summary>
        /// <param name="widgetData"></param>
        /// <param name="mediaList"></param>
        private static void ArchTextWidgetRecover(WidgetData widgetData, List<DesUnit> mediaList)
        {

            // If the rich-text metadata can't be read, the widget keeps its PICTURE_GROUP type and
            // no picture is queued.
            var res = widgetData.GetMetadata<RichTextInfo>();
            if (res == null)
            {
                NLogHelper.LogInfo(LogModuleType.ProgramImport, " RichTextInfo Convert container GetMetadata == null");
                return;
            }
            // The type is restored from OriginalType before any picture is checked.
            widgetData.Type = widgetData.OriginalType;

            if (res.PictureListSource != null)
            {
                foreach (var imageItem in res.PictureListSource)
                {
                    // A picture is queued only when neither its OriginalDataSource nor its
                    // media-folder copy exists; a null OriginalDataSource counts as absent, since
                    // File.Exists returns false for null. If only the media-folder copy exists,
                    // OriginalDataSource is pointed there. Queued entries take the whole widget's
                    // FileSize.
                    if (!File.Exists(imageItem.OriginalDataSource) && !File.Exists(CommonFolderHelper.GetMediaPath(Path.GetFileName(imageItem.DataSource))))
                    {
                        DesUnit desUnit = new DesUnit();
                        desUnit.Name = imageItem.DataSource;
                        desUnit.FileName = imageItem.DataSource;
                        desUnit.Url = CommonFolderHelper.GetMediaPath(Path.GetFileName(desUnit.FileName));
                        desUnit.Type = MediaTypeEnum.PICTURE.ToString();
                        desUnit.Size = widgetData.FileSize;
                        mediaList.Add(desUnit);
                        imageItem.OriginalDataSource = desUnit.Url;
                    }
                    else if (!File.Exists(imageItem.OriginalDataSource))
                    {
                        imageItem.OriginalDataSource = CommonFolderHelper.GetMediaPath(Path.GetFileName(imageItem.DataSource));
                    }
                    else
                    {
                        NLogHelper.LogInfo("文字点对点图片文件已存在，跳过下载 " + imageItem.OriginalDataSource);
                    }
                }
            }
        }

        /// <summary>
        /// 将图片组处理成图片容器
        /// </summary>
        /// <param name="playList"></param>
        /// <param name="widgetContainerData"></param>
        /// <param name="zOrder"></param>
        /// <param name="widgetData"></param>
        /// <param name="mediaList"></param>
        /// <returns></returns>
        private static WidgetContainerData? PictureGroupToPictureContainer(PlayListData playList,
            WidgetContainerData widgetContainerData, int zOrder, WidgetData widgetData,
            List<DesUnit> mediaList)
        {
            // Returns null, with nothing built, when the picture metadata can't be read or has no
            // PictureListSource.
            var pictureList = widgetData.GetMetadata<PictureList>();
            if (pictureList == null)
            {
                NLogHelper.LogInfo(LogModuleType.ProgramImport, "officeData Convert container GetMetadata == null");
                return null;
            }

            // The new container takes the source container's Layout and Border and the group's
            // name. Widgets are added without creating Contents, so this relies on a new
            // WidgetContainerData having Contents.Widgets ready.
            WidgetContainerData container = new WidgetContainerData();
            container.Layout = widgetContainerData.Layout;
            container.Name = widgetData.Name; // 图片组名称
            container.ZOrder = zOrder;
            container.Border = widgetContainerData.Border;
            if (pictureList.PictureListSource != null)
            {
                int i = 0;

                // Pictures are cached under PICTURE_GROUP/<playlist Uuid>, or under PICTURE_GROUP
                // with an empty segment when the Uuid is null. The three branches mirror
                // ArchTextWidgetRecover, with this cache path in place of the media folder.
                foreach (var imageItem in pictureList.PictureListSource)
                {
                    // 获取目标文件名
                    string path = Path.GetFileName(imageItem.DataSource);
                    // 获取待下载文件的本地存储路径
                    string localPath = CommonFolderHelper.GetCachePath(path,
                        Path.Combine(MediaTypeEnum.PICTURE_GROUP.ToString(), playList.Uuid?.ToString() ?? ""));

                    // 如果当前图片文件不存在，且当前位置不存在，则添加待下载文件
                    if (!File.Exists(imageItem.OriginalDataSource) && !File.Exists(localPath))
                    {
                        DesUnit desUnit = new DesUnit();
                        desUnit.Name = imageItem.DataSource;
                        desUnit.FileName = imageItem.DataSource;
                        desUnit.Url = localPath;
                        desUnit.Type = MediaTypeEnum.PICTURE_GROUP.ToString();
                        desUnit.Size = widgetData.FileSize;
                        mediaList.Add(desUnit);
                        imageItem.OriginalDataSource = desUnit.Url;
                    }
                    // 如果当前图片文件不存在，但下载目录已存在，则直接更新当前目录
                    else if (!File.Exists(imageItem.OriginalDataSource) && File.Exists(localPath))
                    {
                        imageItem.OriginalDataSource = localPath;
                    }
                    else
                    {
                        NLogHelper.LogInfo("图片组文件已存在，跳过下载 " + imageItem.OriginalDataSource);
                    }

                    // Each picture becomes one PICTURE widget named after the group plus a running
                    // index ("Promo0", "Promo1", ...). It shows its resolved file and fills the
                    // whole container, using the screen size the caller already set on the source
                    // layout. These widgets keep their default ZOrder, since the caller renumbers
                    // only the source container's widgets.
                    WidgetData childWidget = new WidgetData();
                    childWidget.Uuid = Guid.NewGuid();
                    childWidget.Name = $"{widgetData.Name}{i++}";
                    childWidget.Type = MediaTypeEnum.PICTURE.ToString();
                    childWidget.DataSource = imageItem.DataSource;
                    childWidget.OriginalDataSource = imageItem.OriginalDataSource;
                    childWidget.Duration = imageItem.Duration;
                    childWidget.ShowPic = imageItem.OriginalDataSource;
                    if (imageItem.InAnimation != null)
                    {
                        // The animation is copied field by field, so only Type and Duration carry
                        // over.
                        childWidget.InAnimation = new InAnimation()
                        {
                            Type = imageItem.InAnimation.Type,
                            Duration = imageItem.InAnimation.Duration
                        };
                    }
                    childWidget.Layout = new Layout
                    {
                        screenWidth = widgetContainerData.Layout.screenWidth,
                        screenHeight = widgetContainerData.Layout.screenHeight,
                        x = "0%",
                        y = "0%",
                        width = "100%",
                        height = "100%"
                    };
                    container.Contents.Widgets.Add(childWidget);
                }

                // An empty PictureListSource still yields a container, one with no widgets.
                return container;
            }
            NLogHelper.LogInfo("officeData Convert container pictureListSource == null");
            return null;
        }
    }
}
