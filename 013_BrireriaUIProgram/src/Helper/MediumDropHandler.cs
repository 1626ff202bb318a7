/*
 * Drop target for the editor's media list: dropped files are looked up in, or added to, the media
 * library, and each record joins AllFileItems once. DragOver and Drop read the same file list, so
 * a copy effect shows only for drops that Drop acts on.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using GongSolutions.Wpf.DragDrop;
using Brireria.Base.Log;
using Brireria.Base.Utils.Helper;
using Brireria.UI.Program.DataAccess;
using Brireria.UI.Program.Models;

namespace Brireria.UI.Program.Helper
{
    /// <summary>
    /// 节目编辑器-素材区拖入：从资源管理器拖入的文件登记进素材库并加入当前素材列表；
    /// 已在库中的文件（同一路径）不重复登记。
    /// </summary>
    public class MediumDropHandler : IDropTarget
    {
        public ObservableCollection<WidgetMediaStore> AllFileItems { get; set; }

        public void DragOver(IDropInfo dropInfo)
        {
            // Folders and paths that do not exist are filtered out, so a drop of only folders
            // shows no effect.
            dropInfo.Effects = GetDroppedFiles(dropInfo).Length > 0 ? DragDropEffects.Copy : DragDropEffects.None;
        }

        public void Drop(IDropInfo dropInfo)
        {
            foreach (var file in GetDroppedFiles(dropInfo))
            {
                var stored = StoreFile(file);
                // Records are matched by GuidStr, so a file already in the list is not added
                // twice; with no list set, the file is still stored in the library.
                if (AllFileItems != null && AllFileItems.All(x => x.GuidStr != stored.GuidStr))
                {
                    AllFileItems.Add(stored);
                }
                NLogHelper.LogInfo(LogModuleType.DragDrop, $"MediumDropHandler.Drop {file}");
            }
        }

        /// <summary>
        /// The library record of a dropped file; a new one is hashed as the media list's import
        /// hashes it, since widgets name the file by that hash.
        /// </summary>
        public static WidgetMediaStore StoreFile(string file)
        {
            var mediaStore = WidgetMediaStore.CreateByFile(file);
            var manager = MediaStoreManager.GetInstance();
            var stored = manager.QueryMediaStore(mediaStore);
            if (stored == null)
            {
                // The hash is computed only for a record the library does not yet hold; an
                // existing record is returned as stored.
                mediaStore.Md5 = FileManager.GetMD5WithFilePath(file);
                manager.AddMediaStore(mediaStore);
                stored = mediaStore;
            }
            return stored;
        }

        private static string[] GetDroppedFiles(IDropInfo dropInfo)
        {
            if (dropInfo.Data is IDataObject dataObject && dataObject.GetData(DataFormats.FileDrop) is string[] files)
            {
                return files.Where(File.Exists).ToArray();
            }
            return [];
        }
    }
}
