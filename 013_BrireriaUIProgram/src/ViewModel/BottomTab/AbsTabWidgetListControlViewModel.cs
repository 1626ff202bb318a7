/*
 * Abstract base view model that turns dropped or dialog-picked paths into persisted media store
 * records. ImportFiles keeps only paths whose extension is in the subclass's
 * GetCheckFileExtensions list, taking just the top-level files of any folder, and shows one
 * warning for rejects. It then passes the rest to OnImportAvailableFiles. That method skips
 * missing files, files off fixed drives and oversized images, and creates or reuses a record
 * through OnImportFile. Finally LoadFileInfoAsync computes MD5 and modification time in parallel
 * and writes them back on the UI dispatcher.
 */
using Base.MessageCenter;
using Microsoft.Practices.Composite.Presentation.Commands;
using Microsoft.WindowsAPICodePack.Dialogs;
using Brireria.Base.Utils.Helper;
using Brireria.Base.Uitls.Models;
using Brireria.Base.Uitls;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.View;
using Brireria.UI.Program.DataAccess;
using Brireria.UI.Program.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Brireria.Base.Log;
using System.Windows.Threading;
using Config;

namespace Brireria.UI.Program.ViewModel.BottomTab
{
    /// <summary>
    /// 底部TAB页小部件列表控件的视图模型类
    /// </summary>
    public abstract class AbsTabWidgetListControlViewModel : ViewModelBase
    {
        /// <summary>
        /// Created on first read of ImportMediaCommand and reused after that.
        /// </summary>
        private ICommand _importMediaCommand;

        /// <summary>
        /// Counts dialog-picked files with an unsupported extension; it is reset each time the
        /// dialog is confirmed and read only in OnSelectImportMediaCommand.
        /// </summary>
        private int _noSupportMediaTypeCont;

        /// <summary>
        /// 刷新列表
        /// </summary>
        public abstract void OnRefreshList();

        /// <summary>
        /// 获取可用的文件扩展名列表
        /// </summary>
        /// <returns></returns>
        protected virtual List<string> GetCheckFileExtensions()
        {
            // The base list is empty, so ImportFiles returns early and the dialog filter is blank
            // until a subclass overrides this.
            return new List<string>();
        }

        /// <summary>
        /// 导入文件或文件夹（支持拖拽）
        /// </summary>
        /// <param name="filePaths"></param>
        public void ImportFiles(string[] filePaths)
        {
            NLogHelper.LogInfo(LogModuleType.DragDrop, "DragHelper_DragDrop ImportFiles调用");
            // A null or empty array exits before the extension list is even requested.
            if (filePaths == null || filePaths.Length == 0)
                return;

            // An empty list means no file could be accepted, so nothing is logged as invalid
            // either.
            List<string> availableExtensions = GetCheckFileExtensions();
            if (availableExtensions.Count == 0)
                return;

            // 📁 收集所有有效文件（包括文件夹中的文件）
            List<string> allValidFiles = new();
            int invalidFileCount = 0;

            // Paths that are neither an existing file nor an existing folder are dropped silently
            // and are not counted as invalid.
            foreach (string path in filePaths)
            {
                if (File.Exists(path))
                {
                    // 直接文件
                    string ext = Path.GetExtension(path);
                    if (availableExtensions.ContainsIgnoreCase(ext))
                        allValidFiles.Add(path);
                    else
                        invalidFileCount++;
                }
                else if (Directory.Exists(path))
                {
                    // 文件夹 - 获取文件夹中的所有文件
                    var (folderFiles, invalidCount) = GetFilesFromFolder(path, availableExtensions);
                    // There is no deduplication, so dropping a file together with its parent
                    // folder lists that file twice.
                    allValidFiles.AddRange(folderFiles);
                    invalidFileCount += invalidCount;
                }
            }

            // 显示无效文件提示
            if (invalidFileCount > 0)
            {
                // Only one warning is shown, whatever the number of rejects, and it appears even
                // when some files are still imported.
                ResultBox.Instance.ShowResult(
                    ResourceDictionaryManager.GetResource("Program_MediaNoSupport"),
                    ResultType.Warning);
            }

            if (allValidFiles.Count == 0)
                return;

            // The published count is the number of paths that passed the extension filter, not the
            // number of records later created, since OnImportAvailableFiles can still skip some.
            OnImportAvailableFiles(allValidFiles);

            // 发布媒体导入消息
            MessageCenter.Instance.Publish(this, new MessageEventArgs("Program_MediaImported", allValidFiles.Count));
        }

        /// <summary>
        /// 从文件夹中获取符合扩展名的所有文件
        /// </summary>
        /// <param name="folderPath">文件夹路径</param>
        /// <param name="extensions">允许的文件扩展名列表</param>
        /// <returns>符合扩展名的文件列表</returns>
        private (List<string> validFiles, int invalidFileCount) GetFilesFromFolder(string folderPath, List<string> extensions)
        {
            // Only top-level files are scanned; subfolders are neither entered nor counted as
            // invalid.
            List<string> validFiles = new();
            int invalidFileCount = 0;

            try
            {
                // 获取文件夹中的所有文件（仅顶层，不递归）
                string[] allFiles = Directory.GetFiles(folderPath);

                foreach (var filePath in allFiles)
                {
                    string ext = Path.GetExtension(filePath);
                    if (extensions.ContainsIgnoreCase(ext))
                    {
                        validFiles.Add(filePath);
                    }
                    else
                    {
                        invalidFileCount++;
                    }
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                // 处理权限不足的情况
                NLogHelper.LogError("获取文件夹文件失败: " + folderPath, ex);
            }
            catch (DirectoryNotFoundException ex)
            {
                NLogHelper.LogError("获取文件夹文件失败: " + folderPath, ex);
            }
            catch (Exception ex)
            {
                NLogHelper.LogError("获取文件夹文件失败: " + folderPath, ex);
            }

            // On any error the failure is logged and whatever was gathered is returned, usually
            // nothing because Directory.GetFiles fails before the loop, so one bad folder does not
            // stop the other dropped paths.
            return (validFiles, invalidFileCount);
        }

        /// <summary>
        /// 处理合法的导入文件
        /// </summary>
        /// <param name="fileList"></param>
        protected virtual void OnImportAvailableFiles(List<string> fileList)
        {
            // The whole loop runs inside the RunAsync delegate, so any UI work from here has to go
            // through ToUiDispatcher, as the warning below does.
            TaskAsyncHelper.RunAsync(() =>
            {
                NLogHelper.LogInfo(LogModuleType.DragDrop, $"DragHelper_DragDrop OnImportAvailableFiles调用 {fileList.Count}");
                List<WidgetMediaStore> list = new List<WidgetMediaStore>();
                int oversizedImageCount = 0; // 统计超大图片数量
                foreach (var path in fileList)
                {
                    // Existence is checked again because this method is virtual and may receive
                    // lists that did not come through ImportFiles.
                    if (!File.Exists(path)) {
                        NLogHelper.LogInfo(LogModuleType.DragDrop, "DragHelper_DragDrop OnImportAvailableFiles调用 not Exists ");
                        continue;
                    }

                    // Files on removable, network or not-ready drives are skipped with only a log
                    // line and no user message.
                    if (!IsPathOnCurrentDevice(path))
                    {
                        NLogHelper.LogInfo(LogModuleType.DragDrop, "DragHelper_DragDrop OnImportAvailableFiles调用 IsPathOnCurrentDevice "+ path + " ");
                        continue;
                    }

                    // 🚫 检查超大图片
                    if (ImageHelper.IsImageExceedsImportLimit(path))
                    {
                        // The oversize skips are counted so that a single warning can be shown
                        // after the loop instead of one per file.
                        oversizedImageCount++;
                        NLogHelper.LogInfo(LogModuleType.DragDrop, $"图片大小超出限制，跳过导入 {path}");
                        continue;
                    }

                    // A null result from an override is skipped, so it never reaches
                    // LoadFileInfoAsync.
                    WidgetMediaStore mediaStore = OnImportFile(path);
                    if (mediaStore != null)
                        list.Add(mediaStore);

                }

                // 加载文件信息
                LoadFileInfoAsync(list, true);

                // 显示超大图片提示
                if (oversizedImageCount > 0)
                {
                    // Reached after LoadFileInfoAsync has returned, which waits for all its
                    // parallel work, so the warning follows the info loading.
                    TaskAsyncHelper.ToUiDispatcher(() =>
                    {
                        ResultBox.Instance.ShowResult(
                            ResourceDictionaryManager.GetResource("Program_MediaImageSizeOverLimit"),
                            ResultType.Warning);
                    }, false, DispatcherPriority.Normal);
                }
            });
        }

        /// <summary>
        /// 检查文件是否存储在当前设备（PC电脑、硬盘）上
        /// </summary>
        /// <param name="path">文件路径</param>
        /// <returns>true表示是相对路径或存储在本地设备上，false表示存储在可移动设备（如U盘、SD卡、移动硬盘）上</returns>
        public static bool IsPathOnCurrentDevice(string path)
        {
            // Relative paths, for example media\a.png, are treated as local and accepted.
            if (!Path.IsPathFullyQualified(path))
            {
                NLogHelper.LogInfo(LogModuleType.DragDrop, path + " 是相对路径，返回true");
                return true;
            }

            // For E:\videos\a.mp4 the root is E:\, which is compared with DriveInfo.Name values
            // such as C:\; a UNC path's root, \\server\share, never matches a drive name, so it
            // returns false.
            string root = Path.GetPathRoot(path); // e.g. "E:\" 或 "F:\"
            NLogHelper.LogInfo(LogModuleType.DragDrop, $"检查路径 {path}，驱动器根目录: {root}");

            DriveInfo[] systemDrives = DriveInfo.GetDrives();
            NLogHelper.LogInfo(LogModuleType.DragDrop, $"检测到 {systemDrives.Length} 个磁盘分区");
            
            // 默认本地磁盘列表（DriveType.Fixed）
            HashSet<string> drives = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            foreach (var drive in systemDrives)
            {
                // The set is rebuilt on every call, and a drive whose DriveType or IsReady throws
                // is logged and left out without stopping the scan.
                try
                {
                    NLogHelper.LogInfo(LogModuleType.DragDrop, $"磁盘 {drive.Name}, 类型: {drive.DriveType}, 就绪状态: {drive.IsReady}");
                    if (drive.DriveType == DriveType.Fixed && drive.IsReady)
                    {
                        drives.Add(drive.Name); // 例如 "C:\\"
                    }
                }
                catch (Exception ex)
                {
                    // 忽略无权限或未准备好的盘符
                    NLogHelper.LogError("获取磁盘 " + drive.Name + " 信息失败", ex);
                }
            }

            NLogHelper.LogInfo(LogModuleType.DragDrop, "本地固定磁盘列表: [" + string.Join(", ", drives) + "]");
            // A null root is replaced by an empty string, which is never a drive name, so the
            // result is false.
            bool result = drives.Contains(root ?? string.Empty);
            NLogHelper.LogInfo(LogModuleType.DragDrop, $"检查 {root} 是否在列表中，结果: {result}");
            return result;
        }


        /// <summary>
        /// 加载文件信息
        /// </summary>
        /// <param name="mediaStoreList"></param>
        /// <param name="isImport"></param>
        protected virtual void LoadFileInfoAsync(List<WidgetMediaStore> mediaStoreList, bool isImport = false)
        {
            // Parallel.ForEach runs at most five items at once and blocks until all finish, so
            // callers wait for every hash here, while each write-back is queued to the UI thread
            // separately.
            Parallel.ForEach(mediaStoreList, new ParallelOptions { MaxDegreeOfParallelism = 5 }, (mediaStore) =>
            {
                NLogHelper.LogInfo(LogModuleType.DragDrop, $"DragHelper_DragDrop LoadFileInfoAsync调用");
                // A null result leaves the original record untouched.
                WidgetMediaStore mediaStore2 = LoadMediaStoreInfoAsync(mediaStore);
                if (mediaStore2 != null)
                {
                    TaskAsyncHelper.ToUiDispatcher(() =>
                    {
                        UpdateMediaStoreInfo(mediaStore, mediaStore2);
                    }, false, DispatcherPriority.Normal);
                }
            });
            // With an empty list, one UI-thread call with two nulls is still made, so overrides
            // get a callback; the base version returns at once.
            if (mediaStoreList.Count == 0)
            {
                TaskAsyncHelper.ToUiDispatcher(() =>
                {
                    UpdateMediaStoreInfo(null, null);
                }, false, DispatcherPriority.Normal);
            }
        }

        /// <summary>
        /// 获取文件存储信息
        /// </summary>
        /// <param name="mediaStore"></param>
        protected virtual WidgetMediaStore LoadMediaStoreInfoAsync(WidgetMediaStore mediaStore)
        {
            // Builds a temporary record that only carries the media type, the file's last update
            // time and the MD5 of the file at FilePath; its values are copied across by
            // UpdateMediaStoreInfo.
            return new WidgetMediaStore(ConvertMediaModel.ConvertMediaType(mediaStore.FileExtendType), "") { LastUpdateTime = FileHelper.GetFileLastUpdateTime(mediaStore.FilePath), Md5 = FileManager.GetMD5WithFilePath(mediaStore.FilePath) };
        }

        /// <summary>
        /// 更新文件存储信息
        /// </summary>
        /// <param name="mediaStoreSource"></param>
        /// <param name="newInfo"></param>
        protected virtual void UpdateMediaStoreInfo(WidgetMediaStore mediaStoreSource, WidgetMediaStore newInfo)
        {
            // Both records are needed, which also makes the empty-list call from LoadFileInfoAsync
            // a no-op here.
            if (mediaStoreSource == null || newInfo == null)
                return;
            // The fresh hash and time are copied, the record is marked as loaded, present and
            // checked, and IsProcessed is reset before persisting.
            mediaStoreSource.Md5 = newInfo.Md5;
            mediaStoreSource.LastUpdateTime = newInfo.LastUpdateTime;
            mediaStoreSource.IsProcessed = false;
            mediaStoreSource.IsLoadcompleted = true;
            mediaStoreSource.IsExist = true;
            mediaStoreSource.IsChecked = true;
            NLogHelper.LogInfo(LogModuleType.DragDrop, $"DragHelper_DragDrop UpdateMediaStoreInfo调用");
            MediaStoreManager.GetInstance().UpdateMediaStore(mediaStoreSource);
        }

        /// <summary>
        /// 导入文件（不包括文件列表）
        /// </summary>
        /// <param name="filePath"></param>
        public WidgetMediaStore ImportFile(string filePath)
        {
            // Unlike the list path, this single-file import skips the extension, existence, drive
            // and image-size checks.
            var result = OnImportFile(filePath);
            if (result != null)
            {
                LoadFileInfoAsync([result], true);
            }

            return result;
        }

        /// <summary>
        /// 处理导入合法的文件
        /// </summary>
        /// <param name="filePath"></param>
        protected virtual WidgetMediaStore OnImportFile(string filePath)
        {
            // When the manager already holds a matching record, only its FileExtendType is
            // refreshed and that instance is reused, so re-importing a file does not add a second
            // record.
            WidgetMediaStore mediaStore = WidgetMediaStore.CreateByFile(filePath);
            WidgetMediaStore widgetMediaStore = MediaStoreManager.GetInstance().QueryMediaStore(mediaStore);
            if (widgetMediaStore != null)
            {
                widgetMediaStore.FileExtendType = mediaStore.FileExtendType;
                MediaStoreManager.GetInstance().UpdateMediaStore(widgetMediaStore);
                return widgetMediaStore;
            }
            MediaStoreManager.GetInstance().AddMediaStore(mediaStore);
            return mediaStore;
        }

        /// <summary>
        /// 获取导入媒体文件命令
        /// </summary>
        public ICommand ImportMediaCommand
        {
            get
            {
                // Lazy creation keeps returning the same command instance to every binding.
                if (_importMediaCommand == null)
                {
                    _importMediaCommand = new DelegateCommand<object>(OnSelectImportMediaCommand);
                }

                return _importMediaCommand;
            }
        }

        /// <summary>
        /// 打开文件选择对话框
        /// </summary>
        /// <param name="obj"></param>
        protected void OnSelectImportMediaCommand(object obj)
        {
            // Multiple selection of files is allowed; the picked paths are filtered again below
            // because the dialog filter alone is not relied on.
            var dialog = new CommonOpenFileDialog
            {
                AllowNonFileSystemItems = true,
                IsFolderPicker = false,//选择文件
                Multiselect = true
            };
            dialog.Title = GetSelectDialogTitle();
            var fileTypes = GetCheckFileExtensions();//获取支持的文件扩展名
            // With a list holding mp4 and png, the filter string becomes *.mp4;*.png.
            var filtersStr = string.Join(";", fileTypes.ConvertAll(x => $"*.{x}"));//拼接扩展名
            dialog.Filters.Add(new CommonFileDialogFilter("Files", filtersStr));//添加文件过滤器
            // Cancelling returns before the counter is reset, so the previous count stays.
            if (dialog.ShowDialog() != CommonFileDialogResult.Ok) return;
            _noSupportMediaTypeCont = 0;
            List<string> validPaths = new List<string>();

            foreach (var path in dialog.FileNames)
            {
                string extension = Path.GetExtension(path);
                // Paths with no extension, which include most folder names, are skipped without
                // being counted as unsupported.
                if (string.IsNullOrEmpty(extension)) continue;

                if (!fileTypes.ContainsIgnoreCase(extension))
                {
                    _noSupportMediaTypeCont++;
                    continue;
                }

                // Paths that passed the extension check still need to exist on disk before being
                // passed to ImportFiles.
                if (File.Exists(path) || Directory.Exists(path))
                {
                    validPaths.Add(path);
                }
            }

            // 批量导入
            ImportFiles(validPaths.ToArray());

            // 显示不支持的文件提示
            if (_noSupportMediaTypeCont > 0)
            {
                // Unsupported files were already removed before ImportFiles, so that method does
                // not warn about them and this separate warning runs after it returns.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    ResultBox.Instance.ShowResult(
                        ResourceDictionaryManager.GetResource("Program_MediaNoSupport"),
                        ResultType.Warning);
                });
            }
        }

        /// <summary>
        /// 获取对话框标题
        /// </summary>
        /// <returns></returns>
        protected virtual string GetSelectDialogTitle()
        {
            // Subclasses override this to set their own dialog title.
            return ResourceDictionaryManager.GetResource("PleaseSelectFiles", "Please select files");
        }
    }
}
