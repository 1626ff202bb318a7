/*
 * Exports a schedule to a folder, typically for USB playback, in a fixed order of steps. The steps
 * are: resolve its playlists, optionally transcode oversize media for playback, write the schedule
 * JSON, copy the referenced media files, and finally add the schedule to a base64-encoded
 * command.json. Progress goes through one callback: transcoding reports its own values, the JSON
 * step reaches 35 (play) and media copying runs on from there, and the finish reports 100. Any
 * failed step logs, reports Failed with a localized message and returns false, leaving earlier
 * output in place. SetUDiskPlayCommandFile is a separate entry point that rewrites an existing
 * command file's modes and users.
 */
using NodaTime;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using brireria.Core.Device.Control.Publish;
using brireria.Core.Device.Model.Device;
using Brireria.Base.Log;
using Brireria.Base.Utils.Helper;
using Brireria.Base.Utils.Models;
using Brireria.Bll.Schedule;
using Brireria.Core.Program.Convert;
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models.JsonModel;
using Brireria.Core.Program.Models.JsonModel.USBProgram;
using Brireria.Core.Program.Overspec;
using Brireria.Core.TaskCenter;
using FileInfo = System.IO.FileInfo;
using IOPath = System.IO.Path;
using static Brireria.Bll.ProgramScheduleCommon.ImportExportShared;

namespace Brireria.Bll.ProgramScheduleCommon
{
    /// <summary>
    ///  日程节目导出核心逻辑类
    /// </summary>
    public class ScheduleExportBLL
    {
        /// <summary>
        ///  导出日程主方法
        /// </summary>
        public static bool ExportSchedule(
            Brireria.Core.Program.Model.Data.ScheduleData scheduleModel,
            DeviceModel deviceModel,
            string selectPath,
            bool isPlay,
            Action<ProgressStatus, int, string> updateProgress,
            CancellationToken cancellationToken)
        {
            // Export root; command.json sits here, the schedule JSON under program/<name> and the
            // copied media under media.
            string programRootPath = GetExportPath(selectPath, "");

            string commandFilePath = IOPath.Combine(programRootPath, "command.json");
            // The result is discarded; at the end the existing command file keeps its other
            // entries and any entry with this schedule name is replaced.
            IsExsitProgram(scheduleModel.Name, commandFilePath);

            // The playlists drive both transcoding and JSON creation, so a false result or a null
            // list ends the export before anything is written.
            if (!NormalSingleton<ScheduleListService>.Instance.GetPlaylistByScheduleModel(scheduleModel, deviceModel, out var playlistlist) || playlistlist is null)
            {
                NLogHelper.LogError("GetPlaylistByScheduleModel empty");
                updateProgress?.Invoke(ProgressStatus.Failed, 0,
                    ResourceDictionaryManager.GetResource("Program_Import_Failed_ProgramFolderNotExist"));
                return false;
            }

            // 第二步：超规处理（插片转码）
            if (isPlay)
            {
                // The transcoder takes a CancellationTokenSource rather than a token, so a linked
                // source is created that cancels when the caller's token does and is disposed
                // after this block.
                using(var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
                {
                    ProgressCallback callback = null;
                    if (updateProgress != null)
                    {
                        // Transcoding progress is cast to int, so fractions are truncated; with no
                        // updateProgress the callback stays null.
                        callback = (taskStatus, progress) => { updateProgress(ProgressStatus.Transcoding, (int)progress, ""); };
                    }
                    // 执行图片转码
                    var overspecManager = new OverspecManager();
                    // Image conversion runs before video transcoding; both work on the same
                    // playlist objects, which later steps read.
                    overspecManager.PicTranscodingProtocolConversion(playlistlist);

                    // 插片转码
                    var transcodingErrorStr = string.Empty;
                    var result = overspecManager.VideoTranscodingProtocolConversion(playlistlist, deviceModel, linkedCts, callback, ref transcodingErrorStr);
                    if (result != OverspecManager.OverSpecCode.Success)
                    {
                        NLogHelper.LogError("ExportSchedule VideoTranscodingProtocolConversion failed: " + transcodingErrorStr);
                        updateProgress?.Invoke(ProgressStatus.Failed, 0, transcodingErrorStr);
                        return false;
                    }
                    // 转码后节目大小refresh
                    OverspecManager.RefreshPlayListFileSizesAfterTranscoding(playlistlist);
                    // 更新节目的size
                    scheduleModel.FileSize = playlistlist.Sum(p => p.GetOwnFileSize(p));
                    var converter = ConvertProtocolFactory.CreateProtocolConvert(ProtocolType.Normal);
                    foreach (var playList in playlistlist)
                    {
                        converter.PointToPointConverter(playList, deviceModel);
                    }
                }
            }

            List<DesUnit> mediaList = new List<DesUnit>();
            // 保存文件增加返回文件的md5
            string jsonFileMd5 = string.Empty;
            // ToJson fills mediaList with the source files to copy, and the JSON file's MD5
            // becomes the command entry's Identifier.
            if (!CreateScheduleJsonFile(scheduleModel, isPlay, deviceModel, playlistlist, programRootPath, ref mediaList, ref jsonFileMd5))
            {
                NLogHelper.LogError("ExportPlayList CreatePlaylistJsonFile failed");
                updateProgress?.Invoke(ProgressStatus.Failed, 0,
                    ResourceDictionaryManager.GetResource("Program_Export_Failed"));
                return false;
            }
            // 35 in play mode matches progressStart in CopyMediaFile, so the bar does not jump
            // back when copying starts.
            updateProgress?.Invoke(ProgressStatus.ProtocolProcessing, isPlay ? 35 : (int)CalculateOverallProgress(ProgressStatus.ProtocolProcessing, 100), "");

            // 复制出媒体文件
            var exportErrorCode = ExportErrorCode.Success;
            // exportErrorCode changes only for lack of space or cancellation; any other copy
            // failure keeps Success and maps to the generic export message.
            if (!CopyMediaFile(programRootPath, mediaList, ref exportErrorCode, updateProgress, cancellationToken, isPlay))
            {
                NLogHelper.LogError("ExportPlayList CopyMediaFile failed");
                var errorStr = GetExportErrorString(exportErrorCode);
                updateProgress?.Invoke(ProgressStatus.Failed, 0, errorStr);
                return false;
            }
            updateProgress?.Invoke(ProgressStatus.MediaCopy, isPlay ? 95 : 100, "");

            // 第七步：生成并导出command文件
            try
            {
                // The command file is written last, so a schedule is listed there only after its
                // JSON and media were all written; the IOException from a failed write is caught
                // here.
                ExportCommandFile(scheduleModel, jsonFileMd5, commandFilePath);
            }
            catch (Exception e)
            {
                NLogHelper.LogError("ExportSchedule ExportCommandFile failed", e);
                updateProgress?.Invoke(ProgressStatus.Failed, 0,
                    ResourceDictionaryManager.GetResource("Program_Export_Failed"));
                return false;
            }
            updateProgress?.Invoke(ProgressStatus.Finish, 100, "");

            return true;
        }

        /// <summary>
        /// 获取导出时报错
        /// </summary>
        public static string GetExportErrorString(ExportErrorCode errorCode)
        {
            // Success and any unlisted code fall through to the generic failure text.
            switch (errorCode)
            {
                case ExportErrorCode.SpaceNotEnough:
                    return ResourceDictionaryManager.GetResource("Program_Export_Failed_NotEnoughSpace");
                case ExportErrorCode.Cancel:
                    return ResourceDictionaryManager.GetResource("Program_Export_Failed_Cancel");
                default:
                    return ResourceDictionaryManager.GetResource("Program_Export_Failed");
            }
        }

        /// <summary>
        /// 生成Json文件到指定路径
        /// </summary>
        private static bool CreateScheduleJsonFile(
            Brireria.Core.Program.Model.Data.ScheduleData scheduleModel,
            bool isPlay, 
            DeviceModel deviceModel,
            List<PlayListData> playListDataLists,
            string exportRootPath,
            ref List<DesUnit> mediaList,
            ref string jsonFileMd5)
        {
            // The folder is named after the schedule, so exporting the same name again targets the
            // same folder.
            var programDirPath = IOPath.Combine(exportRootPath, "program", scheduleModel.Name);
            var easyjson = new ConvertToJsonFile();
            var converter = ConvertProtocolFactory.CreateProtocolConvert(ProtocolType.Normal);
            var planlistData = converter.ToJson(scheduleModel, deviceModel, playListDataLists, ref mediaList, null, null, isPlay);

            if (planlistData == null)
            {
                NLogHelper.LogError("CreateScheduleJsonFile planlistData == null");
                return false;
            }

            // The returned path is the file actually written, and the MD5 is taken from it.
            var jsonFilePath = easyjson.ExportConvertProtocolToFile(planlistData, programDirPath);
            jsonFileMd5 = FileManager.GetMD5WithFilePath(jsonFilePath, false);
            return true;
        }

        /// <summary>
        ///  根据list文件列表拷贝媒体文件
        /// </summary>
        private static bool CopyMediaFile(string exportRootPath, List<DesUnit> mediaList, ref ExportErrorCode errorCode, Action<ProgressStatus, int, string> updateProgress, CancellationToken cancellationToken, bool isPlay = false)
        {
            // With nothing to copy, the end-of-copy progress is still reported so the caller sees
            // a continuous sequence.
            if (mediaList == null || mediaList.Count == 0)
            {
                var progress = isPlay ? 95 : (int)CalculateOverallProgress(ProgressStatus.MediaCopy, 100);
                updateProgress?.Invoke(ProgressStatus.MediaCopy, progress, "");
                return true;
            }

            var mediaPath = IOPath.Combine(exportRootPath, "media");

            int totalFiles = mediaList.Count;
            
            // 计算进度更新的基础值 - 商显播放的话进度要减
            double mediaProgressRange = isPlay ? 60 : 94; // 媒体文件复制阶段的进度范围 (95-35=60)
            
            double progressStart = isPlay ? 35 : 5; // 媒体文件复制开始的进度百分比
            // Each file gets an equal share of the range whatever its size; for example, play mode
            // with 4 files gives 60 / 4 = 15 per file.
            double progressPerFile = totalFiles > 0 ? mediaProgressRange / totalFiles : 0;

            for (int i = 0; i < totalFiles; i++)
            {
                var desUnit = mediaList[i];
                // A missing source aborts the whole export with the generic error; files already
                // copied are not removed here.
                if (!File.Exists(desUnit.Url))
                {
                    NLogHelper.LogError("desUnit.Url not exist Url=" + desUnit.Url);
                    return false;
                }
                var sourceFile = desUnit.Url;
                // Media is flattened into one folder by FileName, so two units with the same
                // FileName target the same destination.
                var destFile = IOPath.Combine(mediaPath, desUnit.FileName);
                if (!CheckSourceFileValid(sourceFile, out var sourceFileSize))
                {
                    NLogHelper.LogError("CheckSourceFileValid failed，sourceFile=" + sourceFile);
                    return false;
                }

                // Space is checked per file against that file's size alone, just before it is
                // copied.
                if (!CheckTargetSpaceEnough(destFile, sourceFileSize))
                {
                    NLogHelper.LogError("CheckTargetSpaceEnough failed，destFile=" + destFile);
                    errorCode = ExportErrorCode.SpaceNotEnough;
                    return false;
                }

                // 复制文件，支持取消，并更新进度
                ResultStatus taskResult = CopyFileToDesPath(sourceFile, destFile,
                    (fileCopyProgress) =>
                    {
                        // 计算当前文件的进度贡献值
                        // fileCopyProgress 是百分比值(0-100)，转换为0-1范围
                        double currentFileProgress = fileCopyProgress / 100.0 * progressPerFile;
                        // 计算总进度 = 基础进度 + 已完成文件的进度 + 当前文件的进度
                        int currentProgressValue = (int)(progressStart + i * progressPerFile + currentFileProgress);

                        // Worked value: play mode, 4 files, third file (i = 2) at 50% gives 35 + 2
                        // × 15 + 0.5 × 15 = 72.5, reported as 72.
                        updateProgress?.Invoke(ProgressStatus.MediaCopy, currentProgressValue, "");
                    }
                , cancellationToken);

                // Only Failed and Canceled stop the loop; any other status counts as a completed
                // copy.
                if (taskResult == ResultStatus.Failed)
                {
                    NLogHelper.LogError("CopyFileToDesPath failed");
                    return false;
                }
                else if (taskResult == ResultStatus.Canceled)
                {
                    NLogHelper.LogInfo("CopyFileToDesPath Canceled");
                    errorCode = ExportErrorCode.Cancel;
                    return false;
                }
            }

            return true;
        }

        

        #region 进度条usb command执行

        /// <summary>
        /// 导出结束时退写入command文件
        /// </summary>
        private static void ExportCommandFile(ScheduleData scheduleData,  string identifier, string commandFilePath)
        {
            // Programs of an existing command file are kept, its users are not.
            var jsonModel = new USBProgramJsonModel();
            // With no existing file, or one that reads as null, the new model's own list is used.
            var existingModel = File.Exists(commandFilePath) ? GetJsonFileData(commandFilePath) : null;
            jsonModel.ProgramInfos = existingModel?.ProgramInfos ?? jsonModel.ProgramInfos;

            string thumbnailName = "ScheduleThumb.png";
            // Entries from an existing command file are kept; this lookup keeps a single entry
            // per schedule name.
            var firstOrDefault = jsonModel.ProgramInfos.FirstOrDefault(x => x.Name == scheduleData.Name);
            if (firstOrDefault != null)
            {
                // Only the first match is removed; lookups are by exact, case-sensitive name.
                jsonModel.ProgramInfos.Remove(firstOrDefault);
            }

            // An empty MD5 falls back to the schedule's Uuid so the entry still has an identifier
            // for SaveJsonFile to match on.
            if(string.IsNullOrWhiteSpace(identifier))
            {
                identifier = scheduleData.Uuid.ToString();
            }
            // The new entry goes first and is marked to play, so SaveJsonFile clears the play flag
            // of the entries kept from an earlier export. SetUDiskPlayCommandFile adjusts the modes
            // afterwards.
            var info = new ProgramInfo()
            {
                Name = scheduleData.Name,
                Identifier = identifier,
                IsPlay = true,
                IsImport = true,
                Size = scheduleData.FileSize,
                Url = scheduleData.Name,
                ThumbnailName = thumbnailName,
                Version = "2.0",
            };
            // Inserted at index 0 so this schedule is the first entry the play-flag handling in
            // SaveJsonFile finds.
            jsonModel.ProgramInfos.Insert(0, info);
            //新增设置默认值
            if (!SaveJsonFile(jsonModel, commandFilePath, true))
            {
                // Thrown so ExportSchedule's catch turns the failed write into a Failed progress
                // report.
                throw new IOException("Write command file failed: " + commandFilePath);
            }
        }

        /// <summary>
        /// usb播放前设置 :用户指定播放模式和拷贝模式
        /// </summary>
        public static bool SetUDiskPlayCommandFile(string commandFilePath, bool playmode, bool copymode, string password)
        {
            // A missing or unreadable command file returns false without writing anything.
            if (!File.Exists(commandFilePath))
            {
                return false;
            }

            var jsonModel = GetJsonFileData(commandFilePath);
            if (jsonModel == null)
            {
                return false;
            }

            bool isImport = false;
            bool isOverride = false;
            // Resulting modes: playmode false gives import and override both false; playmode true
            // gives import true and override equal to copymode.
            if (playmode == false)
            {
                isImport = false;
                isOverride = false;
            }
            else
            {
                isImport = true;
                if (copymode == false)
                {
                    isOverride = false;
                }
                else
                {
                    isOverride = true;
                }
            }

            foreach (var programInfo in jsonModel.ProgramInfos)
            {
                // Every entry is set to play here, but SaveJsonFile then keeps play only on the
                // first entry and on entries sharing its Identifier; identifiers A, B, A end as
                // true, false, true.
                programInfo.IsPlay = true;
                programInfo.IsImport = isImport;
                programInfo.IsOverride = isOverride;
            }

            // A non-null password adds an admin user next to the users already in the file, so
            // repeated calls add further entries.
            if(password != null)
            {
                var authenticUserInfo = new AuthenticUserInfo()
                {
                    PassWord = password,
                    UserName = "admin"
                };
                jsonModel.AuthenticUserInfos.Add(authenticUserInfo);
            }

            // The write result is not checked; true means only that the file existed and could be
            // read.
            SaveJsonFile(jsonModel, commandFilePath, true);
            return true;
        }

        /// <summary>
        /// 保存json文件
        /// </summary>
        private static bool SaveJsonFile(USBProgramJsonModel jsonModel,
            string commandFilePath, bool isDefault = true)
        {
            // In default mode at most one Identifier stays marked to play: the first flagged
            // entry's.
            if (isDefault)
            {
                var playInfo = jsonModel.ProgramInfos.FirstOrDefault(x => x.IsPlay);
                if (playInfo != null)
                {
                    foreach (var info in jsonModel.ProgramInfos)
                    {
                        info.IsPlay = false;
                        if (info.Identifier == playInfo.Identifier)
                        {
                            info.IsPlay = true;
                        }
                    }
                }
                else
                {
                    // When nothing is flagged, the first entry becomes the play entry.
                    jsonModel.ProgramInfos[0].IsPlay = true;
                }
            }

            var jsonString = string.Empty;
            try
            {
                // If serialization throws, the error is only logged and jsonString stays empty for
                // the steps below.
                jsonString = iJsonConvert.SerializeObject(jsonModel, Newtonsoft.Json.Formatting.Indented);
            }
            catch (Exception e)
            {
                NLogHelper.LogError("SaveJsonFile SerializeObject failed", e);
            }

            // The indented JSON is stored as base64 of its UTF-8 bytes, the form the readers here
            // load via ObjectFromFileByBase64.
            var base64Str = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(jsonString));
            return FileManager.WriteToFile(commandFilePath, base64Str);
        }

        /// <summary>
        /// 是否存在节目
        /// </summary>
        private static bool IsExsitProgram(string name, string commandFilePath)
        {
            // A missing file, a null model or a null program list all count as "not present".
            if (!File.Exists(commandFilePath))
            {
                return false;
            }

            var jsonModel = FileManager.ObjectFromFileByBase64<USBProgramJsonModel>(commandFilePath);
            if (jsonModel == null || jsonModel.ProgramInfos == null)
            {
                return false;
            }

            // Matches by exact schedule name, the same key ExportCommandFile uses to replace an
            // entry.
            return jsonModel.ProgramInfos.FirstOrDefault(x => x.Name == name) != null;
        }

        /// <summary>
        /// Reads the same base64 JSON format SaveJsonFile writes; callers handle a null result.
        /// </summary>
        private static USBProgramJsonModel? GetJsonFileData(string commandFilePath)
        {
            return FileManager.ObjectFromFileByBase64<USBProgramJsonModel>(commandFilePath);
        }

        #endregion
    }
}
