/*
 * Replace dialog for a picture, video or GIF widget: lists existing media-library files of the
 * matching store type and, on confirm, copies the chosen file's name, data source, original
 * source, size, thumbnail and AI flag onto the widget in place, leaving all its other settings
 * untouched.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Brireria.Base.Utils.Helper;
using Brireria.Base.Utils.Models.Enum;
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models.Enums;
using Brireria.UI.Program.DataAccess;
using Brireria.UI.Program.Helper;
using Brireria.UI.Program.Models;

namespace Brireria.UI.Program.View
{
    /// <summary>
    /// 替换素材：从素材库中选同类素材，替换组件的文件（名称、数据源、大小、缩略图），
    /// 组件的位置、时长、动画等保持不变，随编辑页下次保存写入。
    /// </summary>
    public partial class ReplaceWindow : Window
    {
        private readonly WidgetData _widget;

        public ReplaceWindow(MediaTypeEnum mediaType, WidgetData widget)
        {
            InitializeComponent();
            _widget = widget;
            Title = ResourceDictionaryManager.GetResource("Replace", "Replace");
            ConfirmButton.Content = ResourceDictionaryManager.GetResource("Confirm", "OK");
            CancelButton.Content = ResourceDictionaryManager.GetResource("Cancel", "Cancel");
            // Video and GIF map to their own store types; every other media type lists pictures.
            var storeType = mediaType switch
            {
                MediaTypeEnum.VIDEO => MediaStoreType.VIDEO,
                MediaTypeEnum.GIF => MediaStoreType.GIF,
                _ => MediaStoreType.PICTURE
            };
            MediaList.ItemsSource = MediaStoreManager.GetInstance().GetAllWidgetMediaStores(new List<MediaStoreType> { storeType })
                .Where(m => m.IsExist).ToList();
        }

        private void BtnConfirm_Click(object sender, RoutedEventArgs e)
        {
            // Without a selection or a widget the click does nothing and the dialog stays open.
            if (MediaList.SelectedItem is not WidgetMediaStore item || _widget == null)
            {
                return;
            }
            // A WidgetData is built from the chosen file only to read its file-related values.
            var data = WidgetDataOperationHelper.GetInstance().InitWidgetDataByFilePath(item);
            _widget.Name = data.Name;
            _widget.DataSource = data.DataSource;
            _widget.OriginalDataSource = data.OriginalDataSource;
            _widget.FileSize = data.FileSize;
            _widget.ShowPic = data.ShowPic;
            _widget.AiGenerated = data.AiGenerated;
            DialogResult = true;
        }
    }
}
