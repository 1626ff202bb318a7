/*
 * Row model for a file list that holds a name, a path, a modification time, a file flag and a size
 * in bytes. The checked state and the name raise change notifications through SetProperty. Path,
 * flag, size and time are set once in the constructor.
 */
using Brireria.Base.Uitls.Models;

namespace Brireria.UI.Toolsmenu.Models.DebugToolsSubItem
{
    public class FileInfoItem : ViewModelBase
    {
        private bool _isChecked;
        private readonly bool _isFile;
        private string _name;
        private readonly long _size;
        private readonly string _modifyTime;

        public FileInfoItem(string name, string filePath, string modifyTime, bool isFile = false, long size = 0)
        {
            FilePath = filePath;
            _isFile = isFile;
            _name = name;
            _size = size;
            _modifyTime = modifyTime;
        }

        public string FilePath { get; set; }

        public bool IsChecked
        {
            get => _isChecked;
            set => SetProperty(ref _isChecked, value);
        }

        public bool IsFile => _isFile;

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        public string Size => GetSizeStr();

        /// <summary>
        /// 原始文件大小（字节）
        /// </summary>
        public long SizeValue => _size;

        /// <summary>
        /// Uses decimal units (1000, not 1024) with two decimals, so 1,500,000 gives 1.50MB and 999
        /// gives 999B. Zero or negative sizes show "--".
        /// </summary>
        private string GetSizeStr()
        {
            if (_size <= 0) return "--";
            if (_size >= 1000000000) return $"{_size / 1000000000.0:F2}GB";
            if (_size >= 1000000) return $"{_size / 1000000.0:F2}MB";
            if (_size >= 1000) return $"{_size / 1000.0:F2}KB";
            return $"{_size}B";
        }

        public string ModifyTime => _modifyTime;
    }
}
