/*
 * One row of the partial-update list. Only the check flag and the image flag are set through
 * SetProperty. Index and TextInfo are plain auto-properties, so later changes to them bypass that
 * path.
 */
using Brireria.Base.Uitls.Models;

namespace Brireria.Bll.JTTraffic
{
    /// <summary>
    /// 局部更新的一个序号位（界面列表项）
    /// </summary>
    public class PartialItem : ViewModelBase
    {
        private bool _isChecked;
        private bool _iShowImage;

        /// <summary>
        /// 局部更新序号
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// 显示文本
        /// </summary>
        public string TextInfo { get; set; } = string.Empty;

        public bool IsChecked
        {
            get => _isChecked;
            set => SetProperty(ref _isChecked, value);
        }

        /// <summary>
        /// 设备上该序号已有局部更新文件时显示标记
        /// </summary>
        public bool IShowImage
        {
            get => _iShowImage;
            set => SetProperty(ref _iShowImage, value);
        }
    }
}
