/*
 * Builds zip archives of log folders and drives two log downloads for a debug-tools view, tracking
 * progress and busy state in bindable properties. A log folder is zipped in two passes: its files
 * go into a temporary archive, with a copy-and-retry for any file that cannot be read directly,
 * and then that archive's entries are copied into a second temporary archive, which also takes in
 * any existing target file as one entry before it replaces the target. The system log download
 * asks LogService for a server path in a callback and then downloads over FTP. CheckClosing reads
 * the three busy flags to decide whether closing needs confirmation, and GetADBState turns a
 * callback-based ADB state read into a Task.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Config;
using Microsoft.Practices.Composite.Presentation.Commands;
using Brireria.Base.Log;
using Brireria.Base.Network.Ftp;
using Brireria.Base.Uitls;
using Brireria.Bll.Device.Control;
using Brireria.Bll.Device.Log;
using Brireria.Core.CommonConfig.Config;
using Brireria.Core.Device.Control.Tools.Model;
using brireria.Core.Device.Model.Device;
using brireria.Core.Device.Model.Protocol;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.View;
using Brireria.UI.Common.ViewModel;
using Brireria.UI.Device.ViewModel;
using Brireria.Bll.Device;
using System.IO.Compression;


namespace Brireria.UI.Toolsmenu.ViewModel
{
    public partial class DebugToolsViewModel : UiDeviceSelectedViewModel
    {
        /// <summary>
        /// 压缩多个文件到指定zip文件中
        /// </summary>
        /// <param name="logFolder">要压缩的日志文件夹</param>
        /// <param name="fileB">目标zip文件路径，已存在的该文件会一并压缩进去</param>
        public static bool CompressFilesAndCombine(string logFolder, string fileB)
        {
            try
            {
                // GetRandomFileName returns only a name, so this temp file is placed in the
                // user's temp folder.
                string tempFilePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetRandomFileName()); //临时文件

                // The random name is almost never taken, but any leftover file is removed so
                // ZipArchiveMode.Create starts from an empty file.
                if (File.Exists(tempFilePath))
                {
                    File.Delete(tempFilePath);
                }

                NLogHelper.LogDebug("开始压缩文件到：" + tempFilePath);

                List<string> tempFileList = new List<string>();
                // First pass: every file under logFolder is added to this temporary archive, which
                // must be closed before the second pass can open it for reading.
                using (var archive = System.IO.Compression.ZipFile.Open(tempFilePath, System.IO.Compression.ZipArchiveMode.Create))
                {
                    // If the folder is missing, this archive stays empty and the method still goes
                    // on, so the result holds only the old target file, if there was one, and true
                    // is returned.
                    if (Directory.Exists(logFolder))
                    {
                        string[] files = Directory.GetFiles(logFolder, "*", SearchOption.AllDirectories);
                        foreach (string file in files)
                        {
                            // Entry names are relative to the folder's parent, so they start with
                            // the folder's own name; for example, logFolder C:\data\Logs and file
                            // C:\data\Logs\a\x.log give the entry Logs\a\x.log. For a root folder
                            // GetParent returns null and the folder itself is used as the base.
                            string basePath = Directory.GetParent(logFolder)?.FullName ?? logFolder;
                            try
                            {
                                var relativePath = Path.GetRelativePath(basePath, file);
                                archive.CreateEntryFromFile(file, relativePath);
                            }
                            catch (Exception ex)
                            {
                                // A file that cannot be added directly is copied to a sibling
                                // "_copy" file and that copy is zipped instead, so its entry name
                                // carries the "_copy" suffix.
                                NLogHelper.LogError(file + "压缩过程中出现错误: ", ex);
                                //重试
                                var tempFile = CopyFileAndZip(file, basePath, archive);
                                if (!string.IsNullOrEmpty(tempFile))
                                {
                                    tempFileList.Add(tempFile);
                                }
                            }
                        }
                    }
                    else
                    {
                        NLogHelper.LogInfo("日志文件路径不存在 " + logFolder);
                    }
                }

                // The "_copy" files are only deleted after the first archive's using block has
                // ended, once nothing more is read from them.
                if (tempFileList.Count > 0)
                {
                    foreach (var tempFile in tempFileList)
                    {
                        FileHelper.TryDeleteFile(tempFile);
                    }
                }

                string tempFinalZipPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetRandomFileName());

                if (File.Exists(tempFinalZipPath))
                {
                    File.Delete(tempFinalZipPath);
                }

                NLogHelper.LogDebug("开始压缩文件到：" + tempFinalZipPath);


                // Second pass: each entry of the first archive is copied by stream into a fresh
                // archive with the same full name, so the target file can be added alongside them.
                using (var tempArchive = System.IO.Compression.ZipFile.Open(tempFinalZipPath, System.IO.Compression.ZipArchiveMode.Create))
                {
                    using (var tempZipStream = File.OpenRead(tempFilePath))
                    using (var tempReadArchive = new System.IO.Compression.ZipArchive(tempZipStream, System.IO.Compression.ZipArchiveMode.Read))
                    {
                        foreach (var entry in tempReadArchive.Entries)
                        {
                            using (var entryStream = entry.Open())
                            using (var destStream = tempArchive.CreateEntry(entry.FullName).Open())
                            {
                                entryStream.CopyTo(destStream);
                            }
                        }
                    }

                    // An existing target zip is not overwritten in place: its whole old content is
                    // stored as one nested entry named by its file name, so earlier results are
                    // kept inside the new one.
                    if (File.Exists(fileB))
                    {
                        var fileName = System.IO.Path.GetFileName(fileB);
                        tempArchive.CreateEntryFromFile(fileB, fileName);
                    }
                }

                // File.Move fails if the destination exists, so the old target is deleted first;
                // its content already sits inside the new archive.
                if (File.Exists(fileB))
                {
                    File.Delete(fileB);
                }

                File.Move(tempFinalZipPath, fileB);

                // Reached only on success; any exception jumps to the catch, which logs the
                // message and returns false.
                File.Delete(tempFilePath);

                return true;
            }
            catch (Exception ex)
            {
                NLogHelper.LogDebug("压缩过程中出现错误: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Retry path for one file: copies it next to itself under a "_copy" name and adds the copy
        /// to the given archive. Returns the copy's path so the caller can delete it later, or null
        /// when the copy fails or throws.
        /// </summary>
        private static string CopyFileAndZip(string file, string basePath, System.IO.Compression.ZipArchive tempArchive)
        {
            try//Copy文件后重试
            {
                // 保留原始扩展名
                string extension = Path.GetExtension(file);
                if (string.IsNullOrEmpty(extension))
                {
                    // A file with no extension still gets a ".log" copy; for example, logs\trace
                    // becomes logs\trace_copy.log.
                    extension = ".log"; // 默认扩展名
                }

                // 生成添加_copy的文件名，保留原始扩展名
                string fileNameWithoutExt = Path.GetFileNameWithoutExtension(file);
                string directory = Path.GetDirectoryName(file);
                string tempFile = "";

                // With no directory part, as for a bare file name, "_copy.log" is simply appended
                // to the whole name.
                if (string.IsNullOrEmpty(directory))
                {
                    tempFile = file + "_copy.log";
                }
                else
                {
                    tempFile = Path.Combine(directory, fileNameWithoutExt + "_copy" + extension);
                }

                // 清理可能存在的临时文件
                FileHelper.TryDeleteFile(tempFile);

                // 复制文件到临时位置
                if (FileHelper.Copy(file, tempFile, true))
                {
                    // The entry name is built from the same basePath as the direct path, so a
                    // retried file sits in the same folder inside the archive.
                    var relativePath = Path.GetRelativePath(basePath, tempFile);
                    tempArchive.CreateEntryFromFile(tempFile, relativePath);
                    return tempFile;
                }
            }
            catch (Exception ex)
            {
                NLogHelper.LogError(file + "压缩过程中出现错误: Copy文件压缩失败", ex);

            }

            return null;
        }


        #region 系统日志下载

        /// <summary>
        /// True while a system log download runs; CheckClosing reads it to decide whether closing
        /// must be confirmed.
        /// </summary>
        public bool IsDownLoadingSysLog
        {
            get { return _isdownLoadingSysLog; }
            set { SetProperty(ref _isdownLoadingSysLog, value); }
        }

        public int DownLoadingSysPercent
        {
            get { return _downLoadingSysPercent; }
            set { SetProperty(ref _downLoadingSysPercent, value); }
        }

        /// <summary>
        /// Download target folder shared by both downloads.
        /// </summary>
        public string LogPath
        {
            get { return _logPath; }
            set
            {
                // The new path is saved to the common config only when SetProperty reports a real
                // change, so setting the same value writes nothing.
                if (SetProperty(ref _logPath, value))
                {
                    CommonConfigSp.GetInstance().UpdateLogPath(value);
                }
            }
        }

        public string SysLogFullPath
        {
            get { return _syslogFullPath; }
            set { SetProperty(ref _syslogFullPath, value); }
        }

        /// <summary>
        /// The getter builds a new command on every read, and the command can always run.
        /// </summary>
        public DelegateCommand<DeviceModel> DeviceSysLogDownLoadCommand => new DelegateCommand<DeviceModel>(OnDeviceSysLogDownLoadCommand, arg => true);

        private void OnDeviceSysLogDownLoadCommand(DeviceModel device)
        {
            // The LogService target is set from CurrentDeviceModel; the device passed to the
            // command is not used.
            LogService.Instance.SetDeviceModel(CurrentDeviceModel);
            string path = this.LogPath;
            NLogHelper.LogDebug("开始下载系统日志：" + path);
            this.IsDownLoadingSysLog = true;
            this.DownLoadingSysPercent = 0;
            string logPath = string.Empty;
            // The rest of the download runs inside the callback that delivers the server log path,
            // so the busy flag set above stays true until that callback ends.
            LogService.Instance.GetSysLogFtpPath((res) =>{
                 FtpFileModel model = new FtpFileModel();
                 model.LocalFilePath = path;
                 if (res.IsSuccess && res.Data != null && !string.IsNullOrEmpty(res.Data.Path))
                 {
                     // If the lookup fails or returns no path, logPath stays empty and that empty
                     // path is still passed to DownLoad.
                     logPath = res.Data.Path;
                 }
                 model.ServerFilePath = logPath;
                 Action<FtpTransferProgressEventArgs> progressAction = (progress) =>
                 {
                     try
                     {
                         // Progress reports write straight to the bound percentage; errors here
                         // are only logged so they cannot stop the transfer.
                         this.DownLoadingSysPercent = progress.PercentComplete;
                     }
                     catch (Exception ex)
                     {
                         NLogHelper.LogDebug(ex.Message, "DownLoadingSysPercent");
                     }
                 };
                 var result = LogService.Instance.DownLoad(path, logPath, progressAction);
                 string message = result.Message;
                 // On success the bar is forced to 100 and Explorer opens with the downloaded file
                 // selected; on failure the bar stays at its last value.
                 if (result.Result)
                 {
                     DownLoadingSysPercent = 100;
                     OpenDownloadFolder(result.Path);
                     message = Core.CommonConfig.App.Rsm.Language.Main.Main_Logs;
                 }
                 // The busy flag is cleared on both success and failure, but not if DownLoad
                 // throws.
                 this.IsDownLoadingSysLog = false;
             });
        }
      
        #endregion

        #region 上位机日志下载

        public bool IsDownLoadingViplexExpressLog
        {
            get { return _isdownLoadingViplexExpressLog; }
            set { SetProperty(ref _isdownLoadingViplexExpressLog, value); }
        }

        public int DownLoadingViplexExpressPercent
        {
            get { return _downLoadingViplexExpressPercent; }
            set { SetProperty(ref _downLoadingViplexExpressPercent, value); }
        }

        public string ViplexExpressLogFullPath
        {
            get { return _ViplexExpresslogFullPath; }
            set { SetProperty(ref _ViplexExpresslogFullPath, value); }
        }

        public DelegateCommand<DeviceModel> ViplexExpressLogDownLoadCommand => new DelegateCommand<DeviceModel>(OnViplexExpressLogDownLoadCommand, arg => true);

        /// <summary>
        /// Zips the local application log folder into a timestamped zip under LogPath, reporting
        /// progress as 0–40% for the first pass and 40–100% for the second. Being async void,
        /// exceptions are handled inside and reported through a result box.
        /// </summary>
        private async void OnViplexExpressLogDownLoadCommand(DeviceModel device)
        {
            NLogHelper.LogDebug("下载上位机日志：" + LogPath);
            this.IsDownLoadingViplexExpressLog = true;
            this.DownLoadingViplexExpressPercent = 0;

            string logFolder = CommonFolderHelper.LogFilesFolder;
            // The timestamp has one-second resolution, so two runs in the same second target the
            // same file name, and the earlier zip is then nested inside the later one as an entry.
            ViplexExpressLogFullPath = Path.Combine(LogPath, CommonAppConfig.DefaultAppDataFolderName + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".zip");

            try
            {
                // As in the static helper, these temp files are placed in the user's temp folder.
                string tempZipPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetRandomFileName());

                NLogHelper.LogDebug("临时文件目录：" + tempZipPath);

                if (File.Exists(tempZipPath))
                {
                    File.Delete(tempZipPath);
                }

                NLogHelper.LogDebug("下载上位机日志,复制文件，临时文件路径：" + tempZipPath);

                var tempFileList = new List<string>();
                // Unlike the static helper, a missing log folder stops the run here with an error
                // message and creates no file.
                if (Directory.Exists(logFolder))
                {
                    string[] files = Directory.GetFiles(logFolder, "*", SearchOption.AllDirectories);
                    int totalFiles = files.Length;
                    int processedFiles = 0;

                    using (var tempArchive = System.IO.Compression.ZipFile.Open(tempZipPath, System.IO.Compression.ZipArchiveMode.Create))
                    {
                        foreach (string file in files)
                        {
                            string basePath = Directory.GetParent(logFolder)?.FullName ?? logFolder;
                            try
                            {
                                var relativePath = Path.GetRelativePath(basePath, file);
                                tempArchive.CreateEntryFromFile(file, relativePath);

                                NLogHelper.LogDebug("下载上位机日志,复制文件， " + file + "到临时压缩文件" + relativePath);

                                // Each await lets the calling thread process other queued work
                                // between files, giving the bound percentage a chance to redraw.
                                await Task.Delay(5);

                                processedFiles = ++processedFiles;
                                // The first pass fills 40% of the bar; for example, after 3 of 10
                                // files, 3/10 × 0.4 × 100 = 12. The double cast keeps the ratio
                                // from being cut to 0 by integer division, and with no files the
                                // loop never runs, so totalFiles is never used as a zero divisor.
                                DownLoadingViplexExpressPercent = (int)(((double)processedFiles / totalFiles) * 0.4 * 100);
                                NLogHelper.LogDebug($"下载上位机日志,复制文件，压缩进度: {DownLoadingViplexExpressPercent}%");
                            }
                            catch (Exception ex)
                            {
                                //重试
                                NLogHelper.LogDebug("下载上位机日志,复制文件异常重试，" + file + "压缩过程中出现错误: ");
                                // A failed file is counted as processed whether or not the
                                // copy-and-retry succeeds, so the first pass always ends at 40%.
                                var tempFile = CopyFileAndZip(file, basePath, tempArchive);
                                if (!string.IsNullOrEmpty(tempFile))
                                {
                                    tempFileList.Add(tempFile);
                                }

                                await Task.Delay(5);

                                processedFiles = ++processedFiles;
                                DownLoadingViplexExpressPercent = (int)(((double)processedFiles / totalFiles) * 0.4 * 100);
                                NLogHelper.LogDebug($"下载上位机日志,复制文件异常重试，进度: {DownLoadingViplexExpressPercent}%");
                            }
                        }
                    }

                    // The size is divided with integer division, so the MB figure is rounded down
                    // to a whole number before the F2 format is applied.
                    NLogHelper.LogDebug($"下载上位机日志,复制文件，完成{tempZipPath}，文件大小: {new FileInfo(tempZipPath).Length / 1024 / 1024:F2}MB");
                }
                else
                {
                    NLogHelper.LogInfo("日志文件路径不存在 " + logFolder);
                    IsDownLoadingViplexExpressLog = false;
                    ResultBox.Instance.ShowResult(Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource("Device_RightItemLogLoadFail"), ResultType.Error, 3);
                    return;
                }

                // The "_copy" files are removed only after the first archive has been closed by
                // its using block.
                if (tempFileList.Count > 0)
                {
                    foreach (var tempFile in tempFileList)
                    {
                        FileHelper.TryDeleteFile(tempFile);
                    }
                }

                string tempFinalZipPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetRandomFileName());

                if (File.Exists(tempFinalZipPath))
                {
                    File.Delete(tempFinalZipPath);
                }

                NLogHelper.LogDebug("下载上位机日志，压缩文件，到：" + tempFinalZipPath);
                using (var tempArchive = System.IO.Compression.ZipFile.Open(tempFinalZipPath, System.IO.Compression.ZipArchiveMode.Create))
                {
                    using (var tempZipStream = File.OpenRead(tempZipPath))
                    using (var tempReadArchive = new System.IO.Compression.ZipArchive(tempZipStream, System.IO.Compression.ZipArchiveMode.Read))
                    {
                        // An empty first archive skips this loop, so totalEntries never divides
                        // when it is zero.
                        int totalEntries = tempReadArchive.Entries.Count;
                        int processedEntries = 0;

                        foreach (var entry in tempReadArchive.Entries)
                        {
                            using (var entryStream = entry.Open())
                            using (var destStream = tempArchive.CreateEntry(entry.FullName).Open())
                            {
                                entryStream.CopyTo(destStream);
                            }

                            await Task.Delay(5);

                            processedEntries = ++processedEntries;
                            // The second pass maps onto 40–100%; for example, after 2 of 5
                            // entries, (2/5 × 0.6 × 100) + 40 = 64.
                            DownLoadingViplexExpressPercent = (int)(((double)processedEntries / totalEntries) * 0.6 * 100) + 40;
                            NLogHelper.LogDebug($"下载上位机日志，压缩文件，进度: {DownLoadingViplexExpressPercent}%");
                        }
                    }

                    // As in the static helper, an existing zip with the target name is stored as a
                    // nested entry before the file is replaced.
                    if (File.Exists(ViplexExpressLogFullPath))
                    {
                        var fileName = System.IO.Path.GetFileName(ViplexExpressLogFullPath);
                        tempArchive.CreateEntryFromFile(ViplexExpressLogFullPath, fileName);
                        NLogHelper.LogDebug("下载上位机日志，压缩文件，文件 " + fileName + " 到最终压缩文件");
                    }
                }

                if (File.Exists(ViplexExpressLogFullPath))
                {
                    File.Delete(ViplexExpressLogFullPath);
                    NLogHelper.LogDebug("下载上位机日志，已删除原始文件 " + ViplexExpressLogFullPath);
                }

                // The existing target was deleted just above because File.Move will not overwrite;
                // the first-pass temp zip is removed only after the move succeeds.
                File.Move(tempFinalZipPath, ViplexExpressLogFullPath);
                NLogHelper.LogDebug("下载上位机日志，已将临时最终压缩文件重命名为 " + ViplexExpressLogFullPath);

                File.Delete(tempZipPath);
                NLogHelper.LogDebug("下载上位机日志，已删除临时压缩文件 " + tempZipPath);

                // The bar and busy flag are set only after the final file is in place, so the
                // success message means the zip exists at ViplexExpressLogFullPath.
                this.DownLoadingViplexExpressPercent = 100;
                IsDownLoadingViplexExpressLog = false;
                ResultBox.Instance.ShowResult(Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource("Device_RightItemLogLoadSuccess"), ResultType.Success, 3);
            }
            catch (Exception ex)
            {
                // Any failure, including during the move, clears the busy flag so the view does
                // not stay locked in the downloading state.
                NLogHelper.LogDebug("下载上位机日志，压缩过程中出现错误: " + ex.Message);
                IsDownLoadingViplexExpressLog = false;
                ResultBox.Instance.ShowResult(Brireria.Base.Utils.Helper.ResourceDictionaryManager.GetResource("Device_RightItemLogLoadFail"), ResultType.Error, 3);
            }
        }
        #endregion

        /// <summary>
        /// 校验关闭
        /// </summary>
        public bool CheckClosing()
        {
            // Closing is allowed by default and needs confirmation only while one of the three
            // downloads is running.
            var isClosing = true;
            if (IsDownLoadingSoftLog || IsDownLoadingSysLog || IsDownLoadingViplexExpressLog)
            {
                // ShowDialog is modal, so a callback the dialog runs before it closes has already
                // set isClosing by the time it is returned. If neither callback runs, closing
                // stays allowed.
                ShowDialogWindow(DialogType.NotifyReboot, Base.Utils.Helper.ResourceDictionaryManager.GetResource("Debugging_ensureclose"), "", () =>
                {
                    isClosing = true;
                }, () =>
                {
                    isClosing = false;
                });
            }
            return isClosing;
        }

        private void ShowDialogWindow(DialogType dialogType, string content = "", string contentTip = "", Action confirmCallback = null, Action cancelCallback = null)
        {
            // The dialog is shown only when its DataContext is a DialogBoxViewModel; otherwise
            // nothing appears and neither callback runs.
            var dialog = new DialogWindow(true); 
            if (dialog.DataContext is DialogBoxViewModel viewModel)
            {
                viewModel.SetDialogType(dialogType);
                if (string.IsNullOrEmpty(content))
                {
                    // An empty content falls back to a generic warning text from the resources.
                    content = Base.Utils.Helper.ResourceDictionaryManager.GetResource("ScreenCtl_CommonWarning");
                }
                viewModel.Content = content;
                viewModel.ContentTip = contentTip;
                viewModel.TipsVisibility = Visibility.Visible;
                viewModel.CancelCallback = cancelCallback;
                viewModel.ConfirmCallback = confirmCallback;
                dialog.ShowDialog();
            }
        }

        /// <summary>
        /// 打开下载文件夹
        /// </summary>
        private void OpenDownloadFolder(string foldPath)
        {
            // Opens Explorer with the given file selected. Only an existing file path passes the
            // check, so a folder path is only logged and nothing opens.
            try
            {
                // 验证文件路径
                if (!string.IsNullOrEmpty(foldPath) && File.Exists(foldPath))
                {
                    // 使用 Process.Start 打开文件夹
                    var startInfo = new System.Diagnostics.ProcessStartInfo
                    {
                        FileName = "C:\\Windows\\explorer.exe",
                        Arguments = $"/select,\"{foldPath}\"",
                        UseShellExecute = true
                    };
                    // The "/select," argument makes Explorer open the file's parent folder with
                    // the file highlighted; the path is quoted so spaces in it do not split the
                    // argument.
                    System.Diagnostics.Process.Start(startInfo);
                }
                else
                {
                    NLogHelper.LogDebug("文件路径无效或文件不存在！");
                }
            }
            catch (Exception ex)
            {
                NLogHelper.LogDebug("无法打开文件夹：" + ex.Message);
            }
        }

        /// <summary>
        /// 打开下载文件夹
        /// </summary>
        public ICommand OpenFolderCommand => new DelegateCommand<object>(OnOpenFolder, arg => true);
        /// <summary>
        /// Each of the three open-folder commands points at a different result path: system log,
        /// soft log and application log zip.
        /// </summary>
        public void OnOpenFolder(object obj)
        {
            OpenDownloadFolder(SysLogFullPath);
        }

        public ICommand OpenFolderCommand2 => new DelegateCommand<object>(OnOpenFolder2, arg => true);
        public void OnOpenFolder2(object obj)
        {
            OpenDownloadFolder(SoftLogFullPath);
        }

        public ICommand OpenFolderCommand3 => new DelegateCommand<object>(OnOpenFolder3, arg => true);
        public void OnOpenFolder3(object obj)
        {
            OpenDownloadFolder(ViplexExpressLogFullPath);
        }

        public DelegateCommand<DeviceModel> DebugADBCommand => new DelegateCommand<DeviceModel>(OnDebugADBCommand, arg => true);


        private void OnDebugADBCommand(DeviceModel device)
        {
            // Sends the current checkbox state, as already changed by the bound toggle, to the
            // device.
            SetADBState(IsDebugADBChecked);
        }

        /// <summary>
        /// Turns the callback-based ADB state read into a Task that finishes when the callback runs
        /// and yields the resulting checkbox state.
        /// </summary>
        private Task<bool> GetADBState()
        {
            var tcs = new TaskCompletionSource<bool>();
            ToolsService.Instance.GetADBStateInfo((ResultData<ADBModel> result) =>
            {
                // The flag is reset first, so a failed read or an unknown Value leaves the
                // checkbox unchecked.
                IsDebugADBChecked = false;
                if (result != null && result.IsSuccess && result.Data != null)
                {
                    NLogHelper.LogDebug("回读ADB成功！");
                    if (result.Data.Value == ADBModel.USB_UNAVAILABLE)
                    {
                        IsDebugADBChecked = false;
                    }
                    else if (result.Data.Value == ADBModel.USB_AVAILABLE)
                    {
                        IsDebugADBChecked = true;
                    }
                    else
                    {
                        NLogHelper.LogError($"ADB数据异常！Value={result.Data.Value}");
                    }
                }
                else
                {
                    NLogHelper.LogError("回读ADB失败！");
                }
                // TrySetResult rather than SetResult, so a second callback invocation is ignored
                // instead of throwing.
                tcs.TrySetResult(IsDebugADBChecked);
            });
            return tcs.Task;
        }


    }
}
