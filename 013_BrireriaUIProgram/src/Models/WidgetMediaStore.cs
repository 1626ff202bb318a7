/*
 * Media-library entry for one file: its type, path, size, dimensions, hash and load state, with
 * IsExist, IsProcessed, IsLoadcompleted, IsChecked and ThumbnailPath raising change notifications.
 * CreateByFile builds an entry from a path on disk, classifying the extension with
 * GetMediaStoreType and deriving the widget media type from that with ConvertMediaType.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Brireria.Base.Uitls.Models;
using Brireria.Base.Utils.Models.Enum;
using Brireria.Core.Program.Models.Enums;

namespace Brireria.UI.Program.Models
{
    /// <summary>
    /// 素材库中的一个文件（图片、视频、文档…），与 MediaStoreEntity 一一对应（Uuid = GuidStr）。
    /// </summary>
    public class WidgetMediaStore : ViewModelBase
    {
        /// <summary>
        /// _isExist starts true, so an entry counts as present until told otherwise.
        /// </summary>
        private bool _isChecked;
        private bool _isExist = true;
        private bool _isProcessed;
        private bool _isLoadcompleted;
        private string _thumbnailPath;

        public WidgetMediaStore(MediaTypeEnum mediaType, string name)
        {
            MediaType = mediaType;
            FileName = name;
        }

        /// <summary>
        /// 由本地文件创建素材项。GuidStr 取自文件完整路径的哈希，同一文件再次导入时得到同一 GuidStr，
        /// 因此 MediaStoreManager.QueryMediaStore 能找到已有记录。
        /// </summary>
        public static WidgetMediaStore CreateByFile(string filePath)
        {
            // Normalizing to a full path first makes relative and absolute spellings of the same
            // file hash to the same GuidStr.
            var fullPath = Path.GetFullPath(filePath);
            var type = GetMediaStoreType(fullPath);
            // A missing file still yields an entry: size 0, IsExist false and LastUpdateTime set
            // to now.
            var info = new FileInfo(fullPath);
            // The MD5 digest is 16 bytes, exactly a Guid's size, and the path is lowercased first
            // so C:\A.png and c:\a.png give the same id; only video entries show a duration.
            return new WidgetMediaStore(Brireria.UI.Program.DataAccess.ConvertMediaModel.ConvertMediaType(type), info.Name)
            {
                FileExtendType = type,
                FilePath = fullPath,
                FileSize = info.Exists ? info.Length : 0,
                IsExist = info.Exists,
                ImportTime = DateTime.Now,
                LastUpdateTime = info.Exists ? info.LastWriteTime : DateTime.Now,
                GuidStr = new Guid(MD5.HashData(Encoding.UTF8.GetBytes(fullPath.ToLowerInvariant()))).ToString(),
                IsVisDurationTime = type == MediaStoreType.VIDEO,
            };
        }

        /// <summary>按扩展名判断素材库类型</summary>
        public static MediaStoreType GetMediaStoreType(string filePath)
        {
            // The extension is lowercased, so .JPG and .jpg both map to PICTURE; a path with no
            // extension gives an empty string and falls to NONE.
            switch (Path.GetExtension(filePath).ToLowerInvariant())
            {
                case ".jpg":
                case ".jpeg":
                case ".png":
                case ".bmp":
                case ".webp":
                    return MediaStoreType.PICTURE;
                case ".gif":
                    return MediaStoreType.GIF;
                case ".mp4":
                case ".avi":
                case ".mkv":
                case ".mov":
                case ".wmv":
                case ".flv":
                case ".ts":
                    return MediaStoreType.VIDEO;
                case ".doc":
                case ".docx":
                // .pdf is grouped with Word documents and becomes a WORD entry.
                case ".pdf":
                    return MediaStoreType.WORD;
                case ".xls":
                case ".xlsx":
                    return MediaStoreType.EXCEL;
                case ".ppt":
                case ".pptx":
                    return MediaStoreType.PPT;
                default:
                    return MediaStoreType.NONE;
            }
        }

        public MediaTypeEnum MediaType { get; set; }

        public string FileName { get; set; }

        public MediaStoreType FileExtendType { get; set; }

        public string FilePath { get; set; }

        public string ThumbnailPath
        {
            get => _thumbnailPath;
            set => SetProperty(ref _thumbnailPath, value);
        }

        public long FileSize { get; set; }

        /// <summary>视频时长（ms）</summary>
        public long DurationTimeNum { get; set; }

        public bool IsVisDurationTime { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        /// <summary>宽*高</summary>
        public string Resolution { get; set; }

        public string Md5 { get; set; }

        public string ExtraJson { get; set; }

        public bool IsAiGenerated { get; set; }

        /// <summary>
        /// Entries built with the constructor get a random id; CreateByFile replaces it with the
        /// path-derived one.
        /// </summary>
        public string GuidStr { get; set; } = Guid.NewGuid().ToString();

        public DateTime ImportTime { get; set; }

        public DateTime LastUpdateTime { get; set; }

        public bool IsExist
        {
            get => _isExist;
            set => SetProperty(ref _isExist, value);
        }

        public bool IsProcessed
        {
            get => _isProcessed;
            set => SetProperty(ref _isProcessed, value);
        }

        public bool IsLoadcompleted
        {
            get => _isLoadcompleted;
            set => SetProperty(ref _isLoadcompleted, value);
        }

        public bool IsChecked
        {
            get => _isChecked;
            set => SetProperty(ref _isChecked, value);
        }
    }
}
