/*
 * Imports exported schedule packages from a selected folder into the local store. ImportSchedule
 * reads the command file, checks that each listed program folder exists, then runs StartImport for
 * each program, mapping that program's 0–100 progress into an equal slice of the overall bar.
 * StartImport loads the planlist and its playlists, copies every referenced media file into place
 * and registers the media. It then builds a ScheduleData with playlist relations and writes the
 * schedule, the relations and the playlists through the service singletons. Paths read from the
 * package are checked with IsUnderFolder before use, and scheduleNames and programNames carry
 * names already taken, so a clashing name is passed through GetUniqueProgramName.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Transactions;
using Config;
using Brireria.Base.Log;
using Brireria.Base.Utils.Helper;
using Brireria.Base.Utils.Models;
using Brireria.Core.Program.Helper;
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models;
using Brireria.Core.Program.Models.JsonModel;
using Brireria.Core.Program.Models.JsonModel.USBProgram;
using Brireria.Core.ProgramImport.Common;
using BLL.Program;
using Brireria.Bll.Schedule;

namespace Brireria.Bll.ProgramScheduleCommon
{
    public class ScheduleImportBLL
    {
        /// <summary>
        /// Returns false at the first failure after reporting Failed with a localized message; on
        /// success, progress goes ProtocolProcessing, then MediaCopy values, then Finish at 100.
        /// </summary>
        public static bool ImportSchedule(string selectPath, List<string> scheduleNames, List<string> programNames, Action<ProgressStatus, int, string> updateProgress)
        {
            var path = ImportExportShared.GetImportPath(selectPath, "");
            var filePath = Path.Combine(path, "command.json");
            // Null when the file can't be read or lists no programs.
            var commandInfo = GetJsonFileData(filePath);
            if (commandInfo == null)
            {
                updateProgress?.Invoke(ProgressStatus.Failed, 0, ResourceDictionaryManager.GetResource("Program_Import_Failed_ProgramNotExist"));
                return false;
            }
            // Catches the case where GetJsonFileData's version filter removed every program.
            if (commandInfo.ProgramInfos.Count < 1)
            {
                updateProgress?.Invoke(ProgressStatus.Failed, 0, ResourceDictionaryManager.GetResource("Program_Import_Failed_ProgramNotExist"));
                return false;
            }
            // All folders are checked up front, so a missing one fails before any media is copied.
            foreach (ProgramInfo programInfo in commandInfo.ProgramInfos)
            {
                var importProgramPath = ImportExportShared.GetImportPath(selectPath, Path.Combine("program", programInfo.Url));
                if (!Directory.Exists(importProgramPath))
                {
                    updateProgress?.Invoke(ProgressStatus.Failed, 0, ResourceDictionaryManager.GetResource("Program_Import_Failed_ProgramFolderNotExist"));
                    return false;
                }
            }
            updateProgress?.Invoke(ProgressStatus.ProtocolProcessing, 100, "");
            var programCount = commandInfo.ProgramInfos.Count;
            // Each program gets an equal share: with 4 programs that is 25 points each, so program
            // index 1 at file progress 50 reports (int)(25 + 12.5) = 37.
            double progressPerProgram = programCount > 0 ? 100.0 / programCount : 0;
            for (int index = 0; index < programCount; index++)
            {
                double programBaseProgress = index * progressPerProgram;
                var item = commandInfo.ProgramInfos[index];
                // Only StartImport's space check changes this; any other failure leaves Success,
                // which GetImportErrorString maps to the generic file error.
                ImportErrorCode errorCode = ImportErrorCode.Success;
                if (!StartImport(item, path, scheduleNames, programNames, ref errorCode, (fileProgress) =>
                {
                    int totalProgress = (int)(programBaseProgress + (fileProgress / 100.0 * progressPerProgram));
                    updateProgress?.Invoke(ProgressStatus.MediaCopy, totalProgress, "");
                }))
                {
                    var errorString = GetImportErrorString(errorCode);
                    updateProgress?.Invoke(ProgressStatus.Failed, 0, errorString);
                    return false;
                }
            }
            updateProgress?.Invoke(ProgressStatus.Finish, 100, "");
            return true;
        }
        /// <summary>
        /// Any code other than SpaceNotEnough, Success included, yields the generic import-file
        /// error.
        /// </summary>
        public static string GetImportErrorString(ImportErrorCode errorCode)
        {
            if (errorCode == ImportErrorCode.SpaceNotEnough)
            {
                return ResourceDictionaryManager.GetResource("Program_Import_Failed_NotEnoughSpace");
            }
            else
            {
                return ResourceDictionaryManager.GetResource("Program_Import_Failed_ImportFileError");
            }
        }
        /// <summary>
        /// Reports 0–90 to updateFileProgress while copying and 90–100 while media info is
        /// imported. It stops at the first failure and does not undo files already copied or rows
        /// already added.
        /// </summary>
        public static bool StartImport(ProgramInfo programInfo, string importRootPath, List<string> scheduleNames, List<string> programNames, ref ImportErrorCode errorCode, Action<double> updateFileProgress)
        {
            var importMediaFilePath = Path.Combine(importRootPath, "media");
            var importProgramFilePath = Path.Combine(importRootPath, "program");

            var planlistFilePath = Path.Combine(importRootPath, "program", programInfo.Url, "planlist.json");
            // Rejects program Urls that would resolve outside the program folder, for example
            // through '..' segments.
            if (!IsUnderFolder(importProgramFilePath, planlistFilePath))
            {
                NLogHelper.LogError($"StartImport failed,planlist path invalid");
                return false;
            }
            var plansList = FileManager.ObjectFromFile<Planlist>(planlistFilePath);
            if(plansList == null)
            {
                NLogHelper.LogError($"StartImport failed,planlist == null");
                return false;
            }
            var playlistDataList = new List<PlayListData>();
            var allMediaList = new List<DesUnit>();
            foreach (var source in plansList.Playlists)
            {
                var playListFilePath = Path.Combine(importRootPath, "program", programInfo.Url, source.FileName);
                if (!IsUnderFolder(importProgramFilePath, playListFilePath))
                {
                    NLogHelper.LogError($"StartImport failed,playlist path invalid");
                    return false;
                }
                var playListData = FileManager.ObjectFromFile<PlayListData>(playListFilePath);
                if (playListData == null)
                {
                    NLogHelper.LogError($"StartImport failed,playListData == null");
                    return false;
                }
                // A fresh Uuid per import means the schedule relations built later point at these
                // new playlist records.
                playListData.Uuid = Guid.NewGuid().ToString();
                playListData.DesktopCreatetime = DateTime.Now;
                var mediaList = ImportProgram.GetMediaFiles(playListData, false);
                if (mediaList == null)
                {
                    NLogHelper.LogError($"StartImport failed,mediaList == null");
                    return false;
                }
                allMediaList.AddRange(mediaList);
                playlistDataList.Add(playListData);
            }
            int totalCount = allMediaList.Count;
            // The first 90 points are split evenly over the media entries: with 3 entries each
            // gets 30, so entry index 2 at 50% reports 60 + 15 = 75. Entries skipped by continue
            // still take up their share.
            double copyProgressWeight = totalCount > 0 ? (90.0 / totalCount) : 0;
            double currentProgress = 0;
            for (int i = 0; i < totalCount; i++)
            {
                var item = allMediaList[i];
                if (item.Name == null) { continue; }
                string sourceFile = Path.Combine(importMediaFilePath, item.Name);
                string destFile = item.Url;
                // Thumbnails are read from beside the program's files, under program/ProgramName,
                // rather than from the media folder.
                if (item.Type == nameof(MediaType.Thumbnail))
                {
                    sourceFile = Path.Combine(importProgramFilePath, item.ProgramName, item.Name);
                }
                long mediaFileSize = 0;
                // If the primary source lies outside the package or fails validation, the
                // Md5Suffixes name under media is tried instead; mediaFileSize comes from
                // whichever check passed.
                if (!IsUnderFolder(importRootPath, sourceFile) || !ImportExportShared.CheckSourceFileValid(sourceFile, out mediaFileSize))
                {
                    string oldSourceFile = Path.Combine(importMediaFilePath, item.Md5Suffixes);
                    if (!IsUnderFolder(importMediaFilePath, oldSourceFile) || !ImportExportShared.CheckSourceFileValid(oldSourceFile, out mediaFileSize))
                    {
                        // A missing thumbnail is tolerated; any other missing media aborts the
                        // import.
                        if (item.Type == nameof(MediaType.Thumbnail))
                        {
                            continue;
                        }
                        else
                        {
                            NLogHelper.LogError($"CheckSourceFileValid failed，oldSourceFile={oldSourceFile}");
                            return false;
                        }
                    }

                    sourceFile = oldSourceFile;
                }
                // Space is checked per file against that file's own size, just before it is
                // copied.
                if (!ImportExportShared.CheckTargetSpaceEnough(destFile, mediaFileSize))
                {
                    NLogHelper.LogError($"CheckTargetSpaceEnough failed，destFile={destFile}");
                    errorCode = ImportErrorCode.SpaceNotEnough;
                    return false;
                }
                var resultState = ImportExportShared.CopyFileToDesPath(sourceFile, destFile, (fileCopyProgress) =>
                {
                    double fileWeight = (fileCopyProgress / 100.0) * copyProgressWeight;
                    // Progress is the share of the earlier entries plus the copied fraction of the
                    // current one.
                    currentProgress = (i * copyProgressWeight) + fileWeight;
                    updateFileProgress?.Invoke(currentProgress);
                });
                if (resultState != ResultStatus.Success)
                {
                    NLogHelper.LogError($"CopyFileToDesPath failed");
                    return false;
                }
            }
            // Pins progress at 90 even when there was nothing to copy.
            updateFileProgress?.Invoke(90);
            ProgramMediaHelper.ImportMediumFileInfos(allMediaList, (importProgress) =>
            {
                // Maps media-info progress 0–100 onto 90–100; for example, 40 becomes 94.
                double totalProgress = 90.0 + (importProgress / 100.0 * 10.0);
                updateFileProgress?.Invoke(totalProgress);
            });
            // Must run before InsertPlaylistToDataBase, because it renames the playlists to unique
            // names and those renamed objects are what get stored.
            if (!InsertScheduleToDataBase(plansList, playlistDataList, Path.Combine(importProgramFilePath, programInfo.Url), ref scheduleNames, ref programNames))
            {
                NLogHelper.LogError($"StartImport failed,InsertScheduleToDataBase failed");
                return false;
            }
            if (!InsertPlaylistToDataBase(playlistDataList))
            {
                NLogHelper.LogError($"StartImport failed,InsertPlaylistToDataBase failed");
                return false;
            }
            NLogHelper.LogDebug($"StartImport success, programInfo.Name={programInfo.Name}");
            return true;
        }
        /// <summary>
        /// Stops at the first playlist the service rejects; playlists added before it remain.
        /// </summary>
        static bool InsertPlaylistToDataBase(List<PlayListData> playListDataLists)
        {
            foreach (var playlistData in playListDataLists)
            {
                if (!NormalSingleton<PlayListService>.Instance.AddPlayList(playlistData))
                {
                    NLogHelper.LogError($"StartImport failed,InsertPlaylistToDataBase failed.Name=" + playlistData.Name);
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Adds the schedule first, then each relation; returns false if the conversion yields null
        /// or any add fails.
        /// </summary>
        static bool InsertScheduleToDataBase(Planlist planlist, List<PlayListData> playListDataLists, string importProgramPath, ref List<string> scheduleNames, ref List<string> programNames)
        {
            var scheduleData = ConverToScheduleDataList(planlist, playListDataLists, importProgramPath, ref scheduleNames, ref programNames);
            if (scheduleData != null)
            {
                if (!NormalSingleton<ScheduleListService>.Instance.AddScheduleData(scheduleData))
                {
                    NLogHelper.LogError($"StartImport failed,AddScheduleData failed");
                    return false;
                }
                if(scheduleData.RelationList != null)
                {
                    foreach (var item in scheduleData.RelationList)
                    {
                        if (!NormalSingleton<Schedule2PlayListService>.Instance.AddScheduleRelation(item))
                        {
                            NLogHelper.LogError($"StartImport failed,AddScheduleRelation failed");
                            return false;
                        }
                    }
                }
                return true;
            }
            else
            {
                NLogHelper.LogError($"StartImport failed,scheduleData == null");
                return false;
            }
        }
        /// <summary>
        /// Builds an unsaved ScheduleData whose width and height are copied from the first
        /// playlist, and fills RelationList from the constraint files. Returns null for an empty
        /// playlist list or for a constraint file that lies outside the folder or can't be read; a
        /// constraint naming an unknown playlist is only logged.
        /// </summary>
        static ScheduleData? ConverToScheduleDataList(Planlist planList, List<PlayListData> playlistDataList, string importProgramPath, ref List<string> scheduleNames, ref List<string> programNames)
        {
            if (playlistDataList.Count == 0)
            {
                NLogHelper.LogError("playlistDataList.Count == 0");
                return null;
            }
            var playlistDataFirst = playlistDataList.First();
            var desktopCreateTime = DateTime.Now;
            var scheduleData = new ScheduleData
            {
                DesktopCreateTime = desktopCreateTime,
                DesktopUpdateTime = desktopCreateTime,
                Name = ImportExportShared.GetUniqueProgramName(planList.Name, ref scheduleNames),
                Width = playlistDataFirst.Width,
                Height = playlistDataFirst.Height,
            };
            // Recording the chosen name puts it in the list that later calls in this import
            // receive.
            scheduleNames.Add(scheduleData.Name);
            // Built before the renaming below, so constraints, which use the package's original
            // names, still match. Lookup ignores case, and two playlists whose names differ only
            // by case make ToDictionary throw.
            var playlistDatasByName = playlistDataList.ToDictionary(p => p.Name, StringComparer.OrdinalIgnoreCase);
            foreach (var playlistData in playlistDataList)
            {
                var name = ImportExportShared.GetUniqueProgramName(playlistData.Name, ref programNames);
                programNames.Add(name);
                playlistData.Name = name;
            }
            foreach (var desUnit in planList.ScheduleConstraints)
            {
                var scheduleConFilePath = Path.Combine(importProgramPath, desUnit.FileName);
                if (!IsUnderFolder(importProgramPath, scheduleConFilePath))
                {
                    NLogHelper.LogError($"scheduleConData path invalid");
                    return null;
                }
                var scheduleConData = FileManager.ObjectFromFile<ScheduleConstraints>(scheduleConFilePath);
                if (scheduleConData == null)
                {
                    NLogHelper.LogError($"scheduleConData == null");
                    return null;
                }
                foreach (var constraint in scheduleConData.Constraints)
                {
                    var constraintName = constraint.Name;
                    if (!playlistDatasByName.TryGetValue(constraintName, out var playlistData))
                    {
                        NLogHelper.LogError("找不到对应的 playlistData，ConstraintName = " + constraint.Name);
                        continue;
                    }

                    // A constraint carrying this fixed start-time value produces no relation.
                    if (constraint.StartTime == "1640-02-01T00:00:00Z+08:00")
                    { 
                        NLogHelper.LogDebug("constraint.StartTime 为默认值，跳过录入当前播放关系");
                        continue;
                    }

                    // ConstraintName takes the renamed playlist name, not the constraint's own
                    // name. A null priority becomes 0, only the first cron entry is used, and a
                    // null isAllDay counts as false.
                    var schedule2Playlist = new Schedule2Playlist
                    {
                        ScheduleUuid = scheduleData.Uuid,
                        PlaylistUuid = playlistData.Uuid,
                        ConstraintName = playlistData.Name,
                        ConstraintDuration = 0,
                        ConstraintRepeatCount = 0,
                        ConstraintPriority = constraint.Priority != null ? constraint.Priority.Value : 0,
                        ConstraintStartTime = constraint.StartTime,
                        ConstraintEndTime = constraint.EndTime,
                        ConstraintCron = constraint.Cron.Count > 0 ? ConvertCron(constraint.Cron[0]) : "",
                        ConstraintIsCheckAllDay = constraint.isAllDay == true ? true : false
                    };
                    scheduleData.RelationList.Add(schedule2Playlist);
                }
            }
            return scheduleData;
        }
        /// <summary>
        /// Both paths are made absolute and the base gets a trailing separator, so a sibling such
        /// as .../media2 does not pass for .../media; the prefix test ignores case.
        /// </summary>
        private static bool IsUnderFolder(string baseFolder, string path)
        {
            var basePath = Path.GetFullPath(baseFolder);
            if (!Path.EndsInDirectorySeparator(basePath))
            {
                basePath += Path.DirectorySeparatorChar;
            }
            return Path.GetFullPath(path).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Normalizes a cron to seven fields: six fields get " *" appended, so "0 0 8 * * ?"
        /// becomes "0 0 8 * * ? *". Seven fields are kept as is, and any other count is logged and
        /// yields an empty string.
        /// </summary>
        static string ConvertCron(string cron)
        {
            if (string.IsNullOrEmpty(cron))
                return string.Empty;
            string convertedCron = string.Empty;
            string[] cronArr = cron.Split(' ');
            if (cronArr.Length == 6)
                convertedCron = cron + " *";
            else if (cronArr.Length == 7)
                convertedCron = cron;
            else
                NLogHelper.LogError("cron格式错误，" + cron);
            return convertedCron;
        }
        /// <summary>
        /// Keeps only programs whose Version converts to at least 2 and below 3; for example, 2.5
        /// stays and 3.0 is dropped. Returns null when the file yields nothing or lists no
        /// programs, but the filtered list may still come back empty.
        /// </summary>
        public static USBProgramJsonModel? GetJsonFileData(string commandFilePath)
        {
            var commandInfo = FileManager.ObjectFromFileByBase64<USBProgramJsonModel>(commandFilePath);
            if (commandInfo == null || commandInfo.ProgramInfos == null || commandInfo.ProgramInfos.Count < 1)
            {
                return null;
            }
            commandInfo.ProgramInfos = commandInfo.ProgramInfos.Where(x => x.Version.ToDouble() < 3 && x.Version.ToDouble() >= 2).ToList();
            return commandInfo;
        }
    }
}
