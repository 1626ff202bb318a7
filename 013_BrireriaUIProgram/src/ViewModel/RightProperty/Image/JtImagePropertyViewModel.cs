/*
 * Property panel for picture widgets on the IsJt path that forces every widget to stretch rather
 * than keep its aspect ratio. When a widget is set, and again whenever its ratio lock changes, the
 * lock is turned off and DisplayRatio is set to FULL, after which the preview and saved data are
 * updated. Changes on the widget, and most changes on this view model itself, are saved.
 */
using System.ComponentModel;
using Brireria.Base.Utils.Helper;
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models;
using Brireria.Core.Program.Models.Enums;
using Brireria.UI.Program.qt;
using Brireria.UI.Program.qt.widgets;
using Brireria.UI.Program.View;
using Microsoft.Practices.Composite.Presentation.Commands;

namespace Brireria.UI.Program.ViewModel.RightProperty.Image
{
    internal class JtImagePropertyViewModel : ImagePropertyBaseViewModel
    {
        /// <summary>
        /// True only while NormalizeAspectRatioForJt writes, so an IsLocked change that it raises
        /// itself is ignored instead of normalizing and saving again.
        /// </summary>
        private bool _isNormalizingAspectRatio;

        public JtImagePropertyViewModel()
        {
            IsJt = true;
            PropertyChanged += ModelPropertyChanged;
        }

        private void SelectWidgetPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SaveWidgetData();
        }

        private void AspectRatioPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            //监听比例锁定属性
            if (e.PropertyName == "IsLocked" && SelectWidget != null)
            {
                if (_isNormalizingAspectRatio)
                {
                    return;
                }

                // A lock set by the user therefore does not stay on, because normalization turns
                // it straight back off.
                NormalizeAspectRatioForJt(SelectWidget);
                var pictureWidgetPreview =
                    PreviewManager.Instance.GetWidgetPreview(SelectWidget.Uuid.ToString()) as PictureWidgetPreview;
                if (pictureWidgetPreview != null)
                {
                    pictureWidgetPreview.UpdateAspectRatioLock();
                }
                SaveWidgetData();
            }
        }

        private void ModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Selection and duration-visibility names are skipped. Any other name triggers a save,
            // including ImageName and the transform flags raised by the base class.
            switch (e.PropertyName)
            {
                case nameof(SelectWidget):
                    return;
                case nameof(SelectWidgetContainer):
                    return;
                case nameof(IsDurationVisible):
                    return;
                case nameof(IsDurationEnabled):
                    return;
                default:
                    SaveWidgetData();
                    break;
            }
        }

        protected override void OnSetWidgetData(WidgetData value)
        {
            if (value == null) return;
            // Normalization runs before the handlers are attached, so it does not reach this
            // widget's change handlers.
            NormalizeAspectRatioForJt(value);
            value.PropertyChanged -= SelectWidgetPropertyChanged;
            value.PropertyChanged += SelectWidgetPropertyChanged;
            if (value.Border?.AspectRatio != null)
            {
                value.Border.AspectRatio.PropertyChanged -= AspectRatioPropertyChanged;
                value.Border.AspectRatio.PropertyChanged += AspectRatioPropertyChanged;
            }
            WidgetOrderName = string.Format(ResourceDictionaryManager.GetResource("Program_Picture"), value.ZOrder);
        }

        /// <summary>
        /// 标清通道强制拉伸：关闭比例锁定并写入 DisplayRatio = FULL，避免原图尺寸触发报错。
        /// </summary>
        private void NormalizeAspectRatioForJt(WidgetData value)
        {
            if (value.Border?.AspectRatio == null)
            {
                return;
            }

            _isNormalizingAspectRatio = true;
            value.Border.AspectRatio.IsLocked = false;
            value.DisplayRatio = nameof(DisplayRatio.FULL);
            _isNormalizingAspectRatio = false;
        }
    }
}
