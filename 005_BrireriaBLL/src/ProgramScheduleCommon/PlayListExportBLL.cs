/*
 * Exports one playlist program into a folder layout for USB playback. When playback is requested,
 * it first transcodes pictures and videos for the target device. It then writes playlist0.json
 * under program/<name>, copies media into a shared media folder (thumbnails go into the program
 * folder) and finally writes command.json. ExportPlayList runs these steps in that order and
 * reports each stage through the progress callback. Its sub-steps return false on failure instead
 * of throwing. command.json is stored as Base64-encoded JSON and read back with the same encoding,
 * and SetUDiskPlayCommandFile later rewrites its play, copy and password settings.
 */
using brireria.Core.Device.Control.Publish;
using brireria.Core.Device.Model.Device;
using Brireria.Base.Log;
using Brireria.Base.Utils.Helper;
using Brireria.Core.Device.Model.Publish;
using Brireria.Core.Program.Convert;
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models.JsonModel;
using Brireria.Core.Program.Models.JsonModel.USBProgram;
using Brireria.Core.Program.Models.Enums;
using Brireria.Core.TaskCenter;
using Brireria.Core.Program.Overspec;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using System.IO;
using System.Threading;

namespace Brireria.Bll.ProgramScheduleCommon
{
    /// <summary>
    /// Holds no state; every member is static, and data moves between steps through parameters and
    /// ref arguments.
    /// </summary>
    public class PlayListExportBLL
    {
        /// <summary>
        /// 播放列表导出
        /// </summary>
        /// <param name="playlistData">列表节目明细</param>
        /// <param name="deviceModel">目标设备信息</param>
        /// <param name="selectPath">导出路径</param>
        /// <param name="isPlay">U盘播放-同步生成命令文件</param>
        /// <param name="updateProgress">更新导出节目进度</param>
        /// <param name="cancellationToken">取消参数</param>
        /// <returns>成功与否</returns>
        public static bool ExportPlayList(PlayListData playlistData, DeviceModel deviceModel, string selectPath, bool isPlay, Action<ProgressStatus, int, string> updateProgress, CancellationToken cancellationToken)
        {
            //导出路径
            string exportRootPath = ImportExportShared.GetExportPath(selectPath);
            // command.json sits at the export root, so it is shared by every program exported to
            // the same path.
            string commandFilePath = Path.Combine(exportRootPath, "command.json");
            IsExsitProgram(playlistData.Name, commandFilePath);
            //U盘播放时进行超规转换
            if (isPlay)
            {
                //转码/超规：链接使用方法内部的CancellationTokenSource
                using var combinedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
                try
                {
                    ProgressCallback transcodingProgressCallback = null;
                    if (updateProgress != null)
                    {
                        // Transcoding percentages are clamped to 0–100, rounded and forwarded
                        // under the Transcoding status, e.g. 42.6 becomes 43 and 120 becomes 100.
                        transcodingProgressCallback = (taskStatus, progress) =>
                        {
                            // Use Transcoding status for U-Disk play progress (0-30% range)
                            // Don't pass taskStatus - keep our Transcoding status
                            int roundedProgress = (int)Math.Round(Math.Clamp(progress, 0, 100));
                            NLogHelper.LogDebug(LogModuleType.Resolution, $"VideoSplit TestCase8: UDisk play progress mapping, " +
                                $"originalProgress={progress}%, roundedProgress={roundedProgress}%, using Transcoding status (0-30% range)");
                            updateProgress(ProgressStatus.Transcoding, roundedProgress, "");
                        };
                    }
                    
                    try
                    {
                        // Pictures are converted first, then videos for the target device; the
                        // video step receives the linked token source so the caller's token can
                        // stop it.
                        var overspecManager = new OverspecManager();
                        overspecManager.PicTranscodingProtocolConversion(new List<PlayListData> { playlistData });
                        string fileTranscodeErrorMessage = string.Empty;
                        OverspecManager.OverSpecCode result = overspecManager.VideoTranscodingProtocolConversion(
                            new List<PlayListData> { playlistData },
                            deviceModel,
                            combinedCts,
                            transcodingProgressCallback,
                            ref fileTranscodeErrorMessage);
                        
                        // Any code other than Success ends the export and forwards the
                        // transcoder's own error text to the callback.
                        if (result != OverspecManager.OverSpecCode.Success)
                        {
                            NLogHelper.LogError($"ExportPlayList VideoTranscodingProtocolConversion failed: {fileTranscodeErrorMessage}");
                            updateProgress?.Invoke(ProgressStatus.Failed, 0, fileTranscodeErrorMessage);
                            return false;
                        }
                        // Runs only after a successful transcode and before the point-to-point
                        // conversion reads the playlist.
                        OverspecManager.RefreshPlayListFileSizesAfterTranscoding(new List<PlayListData> { playlistData });
                        // 转换协议（点对点）
                        var convert = ConvertProtocolFactory.CreateProtocolConvert(ProtocolType.Normal);
                        convert.PointToPointConverter(playlistData, deviceModel);
                    }
                    catch (Exception ex)
                    {
                        // Any exception from the transcode or conversion steps is reported with
                        // the generic export-failed text instead of the exception message.
                        NLogHelper.LogError($"ExportPlayList overspec/transcode exception: {ex.Message}", ex);
                        updateProgress?.Invoke(ProgressStatus.Failed, 0, ResourceDictionaryManager.GetResource("Program_Export_Failed"));
                        return false;
                    }
                }
                finally
                {
                    // combinedCts will be disposed by using block
                }
            }
            //转码文件信息生成Playlist.json文件
            List<DesUnit> mediaList = new List<DesUnit>();
            string jsonFileMd5 = string.Empty;
            // mediaList comes back holding the media entries plus Thumbnail entries, and
            // jsonFileMd5 later becomes the program's identifier in command.json.
            if (!CreatePlaylistJsonFile(playlistData, deviceModel, exportRootPath, isPlay, ref mediaList, ref jsonFileMd5))
            {
                NLogHelper.LogError($"ExportPlayList CreatePlaylistJsonFile failed");
                updateProgress?.Invoke(ProgressStatus.Failed, 0, ResourceDictionaryManager.GetResource("Program_Export_Failed"));
                return false;
            }
            // For USB playback the value is fixed at 35, the point where the copy stage starts its
            // own range in CopyMediaFile.
            updateProgress?.Invoke(ProgressStatus.ProtocolProcessing, isPlay ? 35 : (int)ImportExportShared.CalculateOverallProgress(ProgressStatus.ProtocolProcessing, 100), "");
            //拷贝文件
            ExportErrorCode eErrorCode = ExportErrorCode.Success;
            // Same program folder that CreatePlaylistJsonFile wrote playlist0.json into;
            // thumbnails are copied here.
            string programPath = Path.Combine(exportRootPath, "program", playlistData.Name);
            // Copying watches the caller's token directly; a cancel returns the Cancel code, which
            // GetExportErrorString turns into the cancel message.
            if (!CopyMediaFile(exportRootPath, mediaList, ref eErrorCode, updateProgress, cancellationToken, programPath, isPlay))
            {
                NLogHelper.LogError($"ExportPlayList CopyMediaFile failed");
                var strErrorMessage = GetExportErrorString(eErrorCode);
                updateProgress?.Invoke(ProgressStatus.Failed, 0, strErrorMessage);
                return false;
            }
            // USB playback stops at 95 because command.json still has to be written.
            updateProgress?.Invoke(ProgressStatus.MediaCopy, isPlay ? 95 : 100, "");
            //生成command.json
            var thumb = mediaList.FirstOrDefault(x => x.Type == "Thumbnail");
            string thumbName = thumb?.FileName;
            if (string.IsNullOrEmpty(thumbName))
            {
                NLogHelper.LogError($"thumbnail is null");
                return false;
            }
            // Written last, so command.json lists the program only after its files were copied.
            ExportCommandFile(playlistData, jsonFileMd5, commandFilePath, thumbName);
            updateProgress?.Invoke(ProgressStatus.Finish, 100, "");
            return true;
        }

        /// <summary>
        /// Only SpaceNotEnough and Cancel get their own texts; every other code, Success included,
        /// maps to the generic export-failed text.
        /// </summary>
        public static string GetExportErrorString(ExportErrorCode errorCode)
        {
            switch (errorCode)
            {
                case ExportErrorCode.SpaceNotEnough:
                    return ResourceDictionaryManager.GetResource("Program_Export_Failed_NotEnoughSpace");
                case ExportErrorCode.Cancel:
                    return ResourceDictionaryManager.GetResource("Program_Export_Failed_Cancel");
            }
            return ResourceDictionaryManager.GetResource("Program_Export_Failed");
        }

        /// <summary>
        /// 转换成playlist0.json文件
        /// </summary>
        /// <param name="playlistData">列表节目数据</param>
        /// <param name="exportRootPath">导出根目录路径</param>
        /// <returns>成功与否</returns>
        private static bool CreatePlaylistJsonFile(PlayListData playlistData, DeviceModel deviceModel, string exportRootPath, bool isUDiskPlay, ref List<DesUnit> mediaList, ref string jsonFileMd5)
        {
            string programPath = Path.Combine(exportRootPath, "program", playlistData.Name);
            var exportJsonFile = new ConvertToJsonFile();
            var convertProtocol = ConvertProtocolFactory.CreateProtocolConvert(ProtocolType.Normal);
            List<brireria.Core.Device.Model.Publish.FileInfo> thumbnailList = new List<brireria.Core.Device.Model.Publish.FileInfo>();
            // The last three flags are derived from isUDiskPlay. thumbnailList is read after this
            // call, and whatever it holds then is added to mediaList as Thumbnail entries.
            Planlist planlistData = convertProtocol.ToJson(playlistData, deviceModel, ref mediaList, null, thumbnailList,
                !isUDiskPlay, false, isUDiskPlay);
            if (null == planlistData)
            {
                NLogHelper.LogError($"ExportPlayList planlistData == null");
                return false;
            }
            // MediaInfo中json数据中节目封面导出为自己描述实体
            exportJsonFile.ExportConvertProtocolToFile(planlistData, programPath);
            mediaList.AddRange(thumbnailList.Select(x => new DesUnit
            {
                Type = "Thumbnail",
                Url = x.Path,
                FileName = x.Name
            }));
            string jsonFilePath = Path.Combine(programPath, $"playlist0.json");
            // The hash of the written playlist file becomes the identifier stored for this program
            // in command.json.
            jsonFileMd5 = FileManager.GetMD5WithFilePath(jsonFilePath, false);
            return true;
        }
        /// <summary>
        /// 拷贝多媒体文件
        /// </summary>
        /// <param name="exportRootPath">导出根目录路径</param>
        /// <param name="mediaList">多媒体列表</param>
        /// <param name="errorCode">错误码</param>
        /// <param name="updateProgress">进度</param>
        /// <param name="cancellationToken">取消</param>
        /// <param name="programPath">节目目录（使用时）</param>
        /// <returns>成功与否</returns>
        private static bool CopyMediaFile(string exportRootPath, List<DesUnit> mediaList, ref ExportErrorCode errorCode, Action<ProgressStatus, int, string> updateProgress, CancellationToken cancellationToken, string programPath, bool isPlay = false)
        {
            // 处理媒体文件
            if (mediaList == null || mediaList.Count == 0)
            {
                // With nothing to copy, progress jumps straight to the end of the copy stage and
                // the copy counts as successful.
                int progress = isPlay ? 95 : (int)ImportExportShared.CalculateOverallProgress(ProgressStatus.MediaCopy, 100);
                updateProgress?.Invoke(ProgressStatus.MediaCopy, progress, "");
                return true;
            }

            string mediaPath = Path.Combine(exportRootPath, "media");
            int totalFiles = mediaList.Count;
            
            // 拷贝阶段的进度范围：U盘导入模式为35%-95%（后续需要生成命令文件），普通导出模式为5%-99%
            double progressRange = isPlay ? 60.0 : 94.0;
            // U盘导入模式需要从35%开始
            double progressStart = isPlay ? 35.0 : 5.0;
            // Each file gets an equal share of the range. For example, USB playback with 4 files
            // gives 60/4 = 15 per file, and file index 2 at 50% reports 35 + 30 + 7.5 = 72.5,
            // which is truncated to 72.
            double progressPerFile = totalFiles > 0 ? progressRange / totalFiles : 0;

            for (int i = 0; i < totalFiles; i++)
            {
                DesUnit desUnit = mediaList[i];
                // A missing source stops the copy without setting errorCode, so the caller shows
                // the generic failure text.
                if (!File.Exists(desUnit.Url))
                {
                    NLogHelper.LogError($"desUnit.Url not exist Url=" + desUnit.Url);
                    return false;
                }
                // 解决xml文件中缺失filename的问题
                if (desUnit.Type == MediaTypeEnum.None.ToString())
                {
                    // Entries typed None take their destination name from the source path.
                    desUnit.FileName = Path.GetFileName(desUnit.Url);
                }

                string sourceFile = desUnit.Url;
                // Thumbnails go into program/<name>; every other media file goes into the shared
                // media folder.
                string destFile = Path.Combine(desUnit.Type == "Thumbnail" ? programPath : mediaPath, desUnit.FileName);
                
                // 检查源文件有效性
                if (!ImportExportShared.CheckSourceFileValid(sourceFile, out long sourceFileSize))
                {
                    NLogHelper.LogError($"CheckSourceFileValid failed，sourceFile=" + sourceFile);
                    return false;
                }
                
                // 检查目标空间是否足够
                if (!ImportExportShared.CheckTargetSpaceEnough(destFile, sourceFileSize))
                {
                    NLogHelper.LogError($"CheckTargetSpaceEnough failed，destFile=" + destFile);
                    errorCode = ExportErrorCode.SpaceNotEnough;
                    return false;
                }
                
                // The callback turns the per-file percentage into overall progress using the
                // current index i and the range computed above.
                ResultStatus resultStatus = ImportExportShared.CopyFileToDesPath(sourceFile, destFile, fileCopyProgress =>
                {
                    double currentFileProgress = (fileCopyProgress / 100.0) * progressPerFile;
                    int totalProgress = (int)(progressStart + (i * progressPerFile) + currentFileProgress);
                    updateProgress?.Invoke(ProgressStatus.MediaCopy, totalProgress, "");
                }, cancellationToken);
                // Failed keeps errorCode as is, giving the generic text; Canceled sets Cancel.
                if (resultStatus == ResultStatus.Failed)
                {
                    NLogHelper.LogError($"CopyFileToDesPath failed");
                    return false;
                }
                else if (resultStatus == ResultStatus.Canceled)
                {
                    NLogHelper.LogInfo($"CopyFileToDesPath Canceled");
                    errorCode = ExportErrorCode.Cancel;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 生成命令文件
        /// </summary>
        /// <param name="palylistData">列表节目数据</param>
        /// <param name="identifier">标识符</param>
        /// <param name="commandFilePath">命令文件路径</param>
        private static void ExportCommandFile(PlayListData palylistData, string identifier, string commandFilePath, string thumbName)
        {
            // command.json keeps the programs of an existing file (not its users) and then is
            // written back; the new program goes first and is the one to play.
            USBProgramJsonModel commandModel = new USBProgramJsonModel();
            USBProgramJsonModel existingModel = File.Exists(commandFilePath) ? GetJsonFileData(commandFilePath) : null;
            // When no file exists or it cannot be decoded, the new model's own program list is
            // used.
            commandModel.ProgramInfos = existingModel?.ProgramInfos ?? commandModel.ProgramInfos;
            // An entry with the same name is removed so a re-export replaces it rather than adding
            // a duplicate; only the first match is removed.
            var item = commandModel.ProgramInfos.FirstOrDefault(x => x.Name == palylistData.Name);
            if (null != item)
            {
                commandModel.ProgramInfos.Remove(item);
            }
            //历史节目数据无小节目
            if (string.IsNullOrWhiteSpace(identifier))
            {
                // An empty hash falls back to the program's Uuid as its identifier.
                identifier = palylistData.Uuid.ToString();
            }
            // Url holds the program name, matching the program/<name> folder the playlist was
            // exported into.
            ProgramInfo programInfo = new ProgramInfo
            {
                Name = palylistData.Name,
                Identifier = identifier,
                IsPlay = true,
                IsImport = true,
                Size = Convert.ToInt64(palylistData.OwnFileSize),
                Url = palylistData.Name,
                ThumbnailName = thumbName,
                Version = "1.0"
            };
            // Inserted at index 0 with IsPlay set, so SaveJsonFile picks it as the program to play
            // and clears IsPlay on entries with other identifiers.
            commandModel.ProgramInfos.Insert(0, programInfo);
            SaveJsonFile(commandModel, commandFilePath);
        }

        /// <summary>
        /// 同步生成播放命令
        /// </summary>
        /// <param name="commandFilePath">命令文件路径</param>
        /// <param name="playmode">notify节目自动播放标记</param>
        /// <param name="copymode">notify节目复制方式 false-删除全目录替换标记  true-只拷贝不删除标记</param>
        /// <param name="password">密码</param>
        public static bool SetUDiskPlayCommandFile(string commandFilePath, bool playmode, bool copymode, string password)
        {
            // A missing or undecodable file returns false and leaves the disk unchanged.
            if (!File.Exists(commandFilePath))
            {
                return false;
            }
            var commandModel = GetJsonFileData(commandFilePath);
            if (null == commandModel)
            {
                return false;
            }
            bool commandPlayMode = false;
            bool commandCopyMode = false;
            // With playmode off, both import and override are forced off; copymode takes effect
            // only when playmode is on.
            if (!playmode)
            {
                commandPlayMode = false;
                commandCopyMode = false;
            }
            else
            {
                commandPlayMode = true;
                commandCopyMode = copymode;
            }
            foreach (var item in commandModel.ProgramInfos)
            {
                // Every entry is marked to play here, but SaveJsonFile then keeps IsPlay only on
                // entries sharing the first entry's identifier.
                item.IsPlay = true;
                item.IsImport = commandPlayMode;
                item.IsOverride = commandCopyMode;
            }
            if (null != password)
            {
                // A null password adds nothing. Any other value, an empty string included, appends
                // one more admin entry on each call.
                commandModel.AuthenticUserInfos.Add(new AuthenticUserInfo { PassWord = password, UserName = "admin" });
            }
            SaveJsonFile(commandModel, commandFilePath);
            return true;
        }

        /// <summary>
        /// 将json文件保存
        /// </summary>
        /// <param name="jsonModel">json模型数据</param>
        /// <param name="commandFilePath">json文件路径</param>
        /// <returns>成功与否</returns>
        private static bool SaveJsonFile(USBProgramJsonModel jsonModel, string commandFilePath, bool isDefault = true)
        {
            // 优先播放命令文件中播放状态（有序性，无法保证播放顺序）
            if (isDefault)
            {
                // The first entry with IsPlay wins. All entries with the same identifier keep
                // IsPlay, and every other entry is cleared.
                var playState = jsonModel.ProgramInfos.FirstOrDefault(x => x.IsPlay);
                if (null != playState)
                {
                    foreach (var item in jsonModel.ProgramInfos)
                    {
                        item.IsPlay = false;
                        if (item.Identifier == playState.Identifier)
                        {
                            item.IsPlay = true;
                        }
                    }
                }
                else
                {
                    // When no entry is marked, the first program in the list becomes the one to
                    // play.
                    jsonModel.ProgramInfos[0].IsPlay = true; //默认第一个节目播放
                }
            }
            string strJsonData = string.Empty;
            try
            {
                // If serialization throws, the error is logged and the empty string is still
                // encoded and written.
                strJsonData = JsonConvert.SerializeObject(jsonModel, Newtonsoft.Json.Formatting.Indented);
            }
            catch (Exception ex)
            {
                NLogHelper.LogError($"SaveJsonFile SerializeObject failed", ex);
            }
            // 文件base64编码
            var base64Data = Convert.ToBase64String(Encoding.UTF8.GetBytes(strJsonData), Base64FormattingOptions.None);
            return FileManager.WriteToFile(commandFilePath, base64Data);
        }

        /// <summary>
        /// 判断是否已存在节目
        /// </summary>
        /// <param name="name">名称</param>
        /// <param name="commandFilePath">命令文件路径</param>
        /// <returns>存在与否</returns>
        private static bool IsExsitProgram(string name, string commandFilePath)
        {
            // Returns true only when command.json exists, decodes to a model with a program list
            // and holds an entry whose name matches exactly.
            if (!File.Exists(commandFilePath))
            {
                return false;
            }
            var jsonFile = FileManager.ObjectFromFileByBase64<USBProgramJsonModel>(commandFilePath);
            if (null == jsonFile || null == jsonFile.ProgramInfos)
            {
                return false;
            }
            var item = jsonFile.ProgramInfos.FirstOrDefault(x => x.Name == name);
            if (null != item)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 获取命令文件数据
        /// </summary>
        /// <param name="commandFilePath">命令文件路径</param>
        /// <returns>命令文件数据</returns>
        private static USBProgramJsonModel GetJsonFileData(string commandFilePath)
        {
            // Callers handle a null result: SetUDiskPlayCommandFile returns false, and
            // ExportCommandFile falls back to an empty program list.
            return FileManager.ObjectFromFileByBase64<USBProgramJsonModel>(commandFilePath);
        }
    }
}
