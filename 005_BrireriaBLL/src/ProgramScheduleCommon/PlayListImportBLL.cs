/*
 * Imports programs from an export folder into the playlist store. ImportPlayList reads
 * command.json through GetJsonFileData and checks that every listed program folder exists. It then
 * runs StartImport on each entry in order. StartImport loads that program's playlist0.json,
 * renames and re-identifies it, copies its media, records media info, adjusts each scene's
 * borders, audio and schedule constraints, and inserts the playlist into the database. Progress
 * flows back through nested callbacks: each program gets an equal share of 0 to 100, and within a
 * share copying fills 0 to 90 and media info 90 to 100.
 */
using BLL.Program;
using Brireria.Base.Log;
using Brireria.Base.Utils.Helper;
using Brireria.Core.Program;
using Brireria.Core.Program.Helper;
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models.JsonModel;
using Brireria.Core.Program.Models.JsonModel.USBProgram;
using Brireria.Core.ProgramImport.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace Brireria.Bll.ProgramScheduleCommon
{
    public class PlayListImportBLL
    {
        /// <summary>
        /// 导入节目单，一个sence对应一个节目单
        /// </summary>
        /// <returns></returns>
        public static (bool result, bool isNotPermanentlyValid,PlayListData playListData) ImportPlayList(string selectPath, List<string> programNames, Action<ProgressStatus, int, string> updateProgress)
        {
            // The root is resolved with an empty subpath, and command.json is expected directly
            // inside it.
            string rootPath = ImportExportShared.GetImportPath(selectPath, "");
            string commandFilePath = Path.Combine(rootPath, "command.json");
            // A null result means the command file could not be read or listed no programs. A
            // non-null model can still hold an empty list after the Version filter, which the
            // Count check below catches.
            USBProgramJsonModel usbProgramJsonModel = GetJsonFileData(commandFilePath);
            if (usbProgramJsonModel == null)
            {
                updateProgress?.Invoke(ProgressStatus.Failed, 0, ResourceDictionaryManager.GetResource("Program_Import_Failed_ProgramNotExist"));
                return (false,false,null);
            }
            else
            {
                if (usbProgramJsonModel.ProgramInfos.Count < 1)
                {
                    updateProgress?.Invoke(ProgressStatus.Failed, 0, ResourceDictionaryManager.GetResource("Program_Import_Failed_ProgramNotExist"));
                    return (false,false, null);
                }
            }

            // Every program folder is verified before any copy starts, so a missing folder fails
            // the whole import before anything is written.
            foreach (ProgramInfo programInfo in usbProgramJsonModel.ProgramInfos)
            {
                string programFolderSourcePath = ImportExportShared.GetImportPath(selectPath, Path.Combine("program", programInfo.Url));
                if (!Directory.Exists(programFolderSourcePath))
                {
                    updateProgress?.Invoke(ProgressStatus.Failed, 0, ResourceDictionaryManager.GetResource("Program_Import_Failed_ProgramFolderNotExist"));
                    return (false, false,null);
                }
            }

            updateProgress?.Invoke(ProgressStatus.ProtocolProcessing, 100, "");
            int programCount = usbProgramJsonModel.ProgramInfos.Count;
            // Each program gets an equal slice of the overall bar, for example 4 programs give 25
            // points each.
            double progressPerProgram = programCount > 0 ? 100.0 / programCount : 0;
            // One error code is shared by reference across all StartImport calls. Once
            // NotPermanentlyValid is set by any program, nothing in this loop resets it.
            ImportErrorCode importErrorCode = ImportErrorCode.Success;
            PlayListData firstPlaylist = null;
            for (int i = 0; i < programCount; i++)
            {
                // Program index 2 of 4 starts at 2 * 25 = 50.
                double programBaseProgress = i * progressPerProgram;
                var (importSuccess, playlist) = StartImport(
                    usbProgramJsonModel.ProgramInfos[i],
                    rootPath, programNames,
                    ref importErrorCode,
                    (fileProgress) =>
                    {
                        // Maps the file-level percentage into this program's slice. For example,
                        // base 50 with file progress 40 gives 50 + 0.4 * 25 = 60.
                        int totalProgress = (int)(programBaseProgress + (fileProgress / 100.0) * progressPerProgram);
                        updateProgress?.Invoke(ProgressStatus.MediaCopy, totalProgress, "");
                        return;
                    }
                );
                // A failure stops the loop. Playlists from earlier iterations were already
                // inserted and are not removed here.
                if (!importSuccess)
                {
                    // Failures other than running out of space leave the code as Success or
                    // NotPermanentlyValid, so they get the generic message.
                    var errorString = GetImportErrorString(importErrorCode);
                    updateProgress?.Invoke(ProgressStatus.Failed, 0, errorString);
                    return (false, false, null);
                }
                // Only the first program's playlist is handed back, even when several are
                // imported.
                if (firstPlaylist == null)
                {
                    firstPlaylist = playlist;
                }
            }
            updateProgress?.Invoke(ProgressStatus.Finish, 100, "");
            // The flag is true when at least one scene in any imported program had its constraints
            // replaced.
            return (true, importErrorCode == ImportErrorCode.NotPermanentlyValid, firstPlaylist);
        }

        public static string GetImportErrorString(ImportErrorCode errorCode)
        {
            // Only SpaceNotEnough has its own message; every other code maps to the generic
            // import-file error.
            return errorCode == ImportErrorCode.SpaceNotEnough? 
                ResourceDictionaryManager.GetResource("Program_Import_Failed_NotEnoughSpace"):
                ResourceDictionaryManager.GetResource("Program_Import_Failed_ImportFileError");
        }
        /// <summary>
        /// 开始导入文件操作
        /// </summary>
        /// <param name="programInfo"></param>
        /// <param name="importRootPath"></param>
        /// <param name="programNames"></param>
        /// <param name="errorCode"></param>
        /// <param name="updateFileProgress"></param>
        /// <returns></returns>
        public static (bool success,PlayListData playListData) StartImport(ProgramInfo programInfo, string importRootPath, List<string> programNames,ref ImportErrorCode errorCode, Action<double> updateFileProgress)
        {
           // Ordinary media come from the shared media folder, while thumbnails are read from the
           // program folder further down.
           string importSourceMediaPath = Path.Combine(importRootPath, "media");
            string importSourceProgramPath = Path.Combine(importRootPath, "program");
            // Only playlist0.json is read, so each program entry yields exactly one playlist.
            var playListData = FileManager.ObjectFromFile<PlayListData>(Path.Combine(importRootPath, "program", programInfo.Url, "playlist0.json"));
            if (playListData == null)
            {
                NLogHelper.LogError($"StartImport failed,playListData == null");
                return (false,null);
            }
            Utils.NormalizeWidgetRepeatCount(playListData);
            // A fresh Uuid is assigned on every import, so importing the same folder twice gives
            // two distinct playlists.
            playListData.Uuid = Guid.NewGuid().ToString();
            // The caller's programNames list is passed by reference on every call, so all programs
            // in one run are named against the same list.
            playListData.Name = ImportExportShared.GetUniqueProgramName(playListData.Name, ref programNames);
            playListData.DesktopCreatetime = DateTime.Now;
            List<DesUnit> mediaList = ImportProgram.GetMediaFiles(playListData, true);
            
            if (mediaList == null)
            {
                NLogHelper.LogError($"StartImport failed,mediaList == null");
                return (false,null);
            }
            int totalFiles = mediaList.Count;
            // Copying takes 90 of this program's 100 points, split evenly per file, for example 3
            // files give 30 each.
            double copyProgressWeight = totalFiles > 0 ? 90.0 / totalFiles : 0; // 复制阶段占 0%-90%
            double currentProgress = 0;

            for (int i = 0; i < totalFiles; i++)
            {
                var media = mediaList[i];
                // Skipped entries still count in totalFiles, so the bar can jump past their share.
                if (media.Name == null || media.DesType == DesUnitType.LocalFolder)
                {
                    continue;
                }

                string sourceFile = Path.Combine(importSourceMediaPath, media.Name);
                string destFile = media.Url;

                // Thumbnails are looked up under programInfo.Name, while the playlist itself was
                // loaded from programInfo.Url.
                if (media.Type == "Thumbnail")
                {
                    sourceFile = Path.Combine(importSourceProgramPath, programInfo.Name, media.Name);
                }
               

                // 校验源文件是否有效
                if (!ImportExportShared.CheckSourceFileValid(sourceFile, out long sourceFileSize))
                {
                    // A missing or invalid thumbnail is tolerated and skipped. Any other invalid
                    // source aborts this program's import.
                    if (media.Type == "Thumbnail")
                    {
                        continue;
                    }
                    NLogHelper.LogError($"CheckSourceFileValid failed，sourceFile={sourceFile}");
                    return (false, null);
                }

                // The destination is the media entry's own Url, and free space is checked against
                // the source file's size before each copy.
                if (!ImportExportShared.CheckTargetSpaceEnough(destFile, sourceFileSize))
                {
                    NLogHelper.LogError($"CheckTargetSpaceEnough failed，destFile={destFile}");
                    // This is the only failure path that sets a specific error code; the others
                    // return with the code unchanged.
                    errorCode = ImportErrorCode.SpaceNotEnough;
                    return (false, null);
                }

                // 执行复制
                if (ImportExportShared.CopyFileToDesPath(sourceFile, destFile, fileCopyProgress =>
                {
                    // 计算当前文件在总体进度中的占比
                    double fileContribution = (fileCopyProgress / 100.0) * copyProgressWeight;
                    // File index 1 with a weight of 30 at 50 percent copied gives 30 + 15 = 45.
                    currentProgress = (i * copyProgressWeight) + fileContribution;
                    updateFileProgress?.Invoke(currentProgress);
                }, CancellationToken.None) != ResultStatus.Success)
                {
                    NLogHelper.LogError("CopyFileToDesPath failed");
                    return (false, null);
                }
            }
            // 复制阶段完成，进度 = 90%
            updateFileProgress?.Invoke(90);

            // 更新媒体文件信息
            ProgramMediaHelper.ImportMediumFileInfos(mediaList, (importProgress) =>
            {
                // 导入阶段占 90%-100%，按 importProgress 计算当前进度
                double totalProgress = 90 + (importProgress / 100.0 * 10.0);
                // Media-info progress is scaled into the last ten points, for example 50 percent
                // gives 90 + 5 = 95.
                updateFileProgress?.Invoke(totalProgress);
            });

            // 边框图片替换本地图片
            var programRootPath = Path.Combine(importRootPath, "program", programInfo.Url);
            // Each scene gets its border images rewritten, its audio resolved from files in the
            // program folder, and its constraints checked, in that order.
            foreach (var sceneData in playListData.SceneItems)
            {
                UpdateBorderSource(sceneData);
                UpdatePageMusic(sceneData, programRootPath);
                if (!CheckIsPermanentlyValid(sceneData.Constraints))
                {
                    // Non-matching constraints are replaced wholesale by a single entry built from
                    // the same end time and cron strings that CheckIsPermanentlyValid accepts, and
                    // the import still succeeds.
                    sceneData.Constraints = new List<Constraints>
                    {
                        new Constraints
                        {
                             StartTime= "1970-01-01T00:00:00Z+08:00",
                             EndTime = "4012-01-01T23:59:59Z+08:00",
                             Cron = new List<string>{"0 0 0 ? * 1,2,3,4,5,6,7"}
                        }
                    };
                    errorCode = ImportErrorCode.NotPermanentlyValid;
                }
            }
            // Insertion happens last, so media copied before a failed insert remain at their
            // destinations.
            if (!InsertPlaylistToDataBase(playListData))
            {
                NLogHelper.LogError($"StartImport failed,InsertPlaylistToDataBase failed");
                return (false, null);
            }

            NLogHelper.LogDebug($"StartImport success, programInfo.Name={programInfo.Name}");

            return (true,playListData);

        }

        private static void UpdateBorderSource(SceneData sceneData)
        {
            foreach (var container in sceneData.Page.WidgetContainers)
            {
                // A container's BorderSource is compared with each pattern's Svalue, and the first
                // match wins. Containers with no match keep their border unchanged.
                var matchingBorder = MemberValue.PatternBorderStyles.FirstOrDefault(x => x.Svalue == container.Border.BorderSource);

                if (matchingBorder != null)
                {
                    container.Border.Style = matchingBorder.Mvalue;
                    container.Border.BorderSource = matchingBorder.ImagePath;
                    container.Border.OriginalBorderSource = matchingBorder.ImagePath;
                }
            }
        }

        private static bool CheckIsPermanentlyValid(List<Constraints> constraints)
        {
            if (constraints!=null&&constraints.Count > 0)
            {
                // Only the first constraint is examined. A null or empty list counts as not
                // permanently valid.
                var constraint = constraints[0];
                // Both spellings of the end-of-day time are accepted as the same end time.
                if(constraint.EndTime == "4012-01-01T23:59:59Z+08:00" ||
                   constraint.EndTime == "4012-01-01T24:00:00Z+08:00")
                {
                    if(constraint.Cron != null && constraint.Cron.Count > 0 && constraint.Cron[0] == "0 0 0 ? * 1,2,3,4,5,6,7")
                    {
                        return true;
                    }
                }  
            }
            return false;
        }

        private static void UpdatePageMusic(SceneData scene,string pathMsc)
        {
            // The AudioGroup file path is taken relative to the program folder. If the page-level
            // group loads, the method returns at once and container audio is not read.
            if (!string.IsNullOrWhiteSpace(scene.AudioGroup))
            {
                string filePath = Path.Combine(pathMsc, scene.AudioGroup);
                if (File.Exists(filePath))
                {
                    var audioGroup = FileManager.ObjectFromFile<AudioListData>(filePath);
                    if (audioGroup != null)
                    {
                        scene.Page.Border.AudioListData = audioGroup;
                        return;
                    }
                }
            }
            // This runs only when the page has no loadable audio group. Containers whose file is
            // missing or unreadable keep their existing AudioListData.
            foreach (var container in scene.Page.WidgetContainers)
            {
                if (!string.IsNullOrWhiteSpace(container.AudioGroup))
                {
                    string filePath = Path.Combine(pathMsc, container.AudioGroup);
                    if (File.Exists(filePath))
                    {
                        var audioGroup = FileManager.ObjectFromFile<AudioListData>(filePath);
                        if (audioGroup != null)
                        {
                            container.Border.AudioListData = audioGroup;
                        }
                    }
                }
            }
            // Collects container audio lists that are non-empty, in container order, for merging
            // into the page.
            var containerMscs = scene.Page.WidgetContainers.Where(r => r.Border.AudioListData != null && r.Border.AudioListData.audioList.Count > 0).Select(r => r.Border.AudioListData).ToList();
            // An audio list that already came with the page in the playlist JSON is kept as is.
            if (scene.Page.Border.AudioListData != null && scene.Page.Border.AudioListData.audioList.Count > 0)
            {
                return;
            }
            var newAudioListData = new AudioListData();
            foreach (var containerMsc in containerMscs)
            {
                if(containerMsc != null)
                {
                    // Lists are appended in container order and capped at five tracks. For
                    // example, 3 tracks then 4 give 7 after the second add, which is trimmed to
                    // the first 5 and the merge stops.
                    newAudioListData.audioList.TryAddAll(containerMsc.audioList);
                    if (newAudioListData.audioList.Count > 5)
                    {
                        newAudioListData.audioList = new System.Collections.ObjectModel.ObservableCollection<AudioDetail>(newAudioListData.audioList.Take(5));
                        break;
                    }
                }
            }
            newAudioListData.SetDurationTime();
            // The page always receives the merged list here, even an empty one when no container
            // had audio.
            scene.Page.Border.AudioListData = newAudioListData;
        }
        private static bool InsertPlaylistToDataBase(PlayListData playListData)
        {
           // The service's boolean result is returned unchanged; false makes StartImport fail
           // after media were already copied.
           return PlayListService.Instance.AddPlayList(playListData);
        }

        /// <summary>
        /// 读取节目单配置文件
        /// </summary>
        /// <param name="commandFilePath"></param>
        /// <returns></returns>
        public static USBProgramJsonModel GetJsonFileData(string commandFilePath)
        {
            // A model that is null, or has a null or empty ProgramInfos list, is returned as null.
            var usbProgramJsonModel = FileManager.ObjectFromFileByBase64<USBProgramJsonModel>(commandFilePath);
            if (usbProgramJsonModel == null || usbProgramJsonModel.ProgramInfos == null || usbProgramJsonModel.ProgramInfos.Count < 1)
            {
                return null;
            }
            // Keeps entries whose Version converts to a value from 1 up to but not including 2,
            // for example 1 or 1.5 stay and 2 is dropped.
            usbProgramJsonModel.ProgramInfos = usbProgramJsonModel.ProgramInfos.Where(x => x.Version.ToDouble() < 2 && x.Version.ToDouble() >= 1).ToList();
            return usbProgramJsonModel;
        }
    }
}
