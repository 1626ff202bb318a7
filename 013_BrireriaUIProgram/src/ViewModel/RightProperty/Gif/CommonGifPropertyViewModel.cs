/*
 * Edits the properties of a selected GIF widget and keeps the live preview and the saved data in
 * step with them. OnSetWidgetData hooks change handlers onto the widget and its aspect-ratio
 * settings, and each change is pushed to the preview found by the widget's Uuid and then saved.
 * When a widget is selected, OnApplyAllPicture copies its duration, repeat count and entry
 * animation onto every PICTURE widget in the selected container. OnSetDeviceModel uses the
 * device's configuration to decide whether aspect-ratio locking is offered.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Brireria.Base.Utils.Helper;
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models.Enums;
using Brireria.Core.Program.Models.JsonModel.HtmlMedia;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.View;
using Brireria.UI.Program.qt;
using Brireria.UI.Program.qt.widgets;
using Microsoft.Practices.Composite.Presentation.Commands;
using brireria.Core.Device.Model.Device;

namespace Brireria.UI.Program.ViewModel.RightProperty.Gif
{
    public class CommonGifPropertyViewModel : GifPropertyBaseViewModel
    {
        public CommonGifPropertyViewModel()
        {
            IsJt = false;
            // The command can always run. It changes no widgets when there is no container, but it
            // still saves and shows the success message.
            ApplyAllPicture = new DelegateCommand<object>(OnApplyAllPicture, _ => true);
        }

        /// <summary>
        /// Every property change on the widget is saved. Only Duration is also pushed to the
        /// preview, and a RepeatCount change leads only to the save.
        /// </summary>
        private void SelectWidgetPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var previewWidget = PreviewManager.Instance.GetWidgetPreview(SelectWidget?.Uuid.ToString());
            switch (e.PropertyName)
            {
                case nameof(SelectWidget.Duration):
                    previewWidget?.SetWidgetDuration(SelectWidget?.Duration ?? 0);
                    break;
                case nameof(SelectWidget.RepeatCount):
                    break;
            }
            SaveWidgetData();
        }

        /// <summary>
        /// Locking the ratio switches DisplayRatio to ORIGINAL_SIZE and unlocking switches it to
        /// FULL, after the picture preview refreshes its own lock state. Other property names on
        /// the ratio object are ignored.
        /// </summary>
        private void AspectRatioPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            //监听比例锁定属性
            if (e.PropertyName == "IsLocked" && SelectWidget != null)
            {
                var pictureWidgetPreview =
                    PreviewManager.Instance.GetWidgetPreview(SelectWidget.Uuid.ToString()) as PictureWidgetPreview;
                if (pictureWidgetPreview != null)
                {
                    pictureWidgetPreview.UpdateAspectRatioLock();
                }

                if (SelectWidget.Border?.AspectRatio != null)
                {
                    SelectWidget.DisplayRatio = SelectWidget.Border.AspectRatio.IsLocked
                        ? nameof(DisplayRatio.ORIGINAL_SIZE)
                        : nameof(DisplayRatio.FULL);
                }
                SaveWidgetData();
            }
        }

        protected override void OnSetWidgetData(WidgetData value)
        {
            if (value == null) return;
            // Removing the handler before adding it keeps a single handler when the same widget is
            // set again.
            value.PropertyChanged -= SelectWidgetPropertyChanged;
            value.PropertyChanged += SelectWidgetPropertyChanged;
            if (value.Border?.AspectRatio != null)
            {
                value.Border.AspectRatio.PropertyChanged -= AspectRatioPropertyChanged;
                value.Border.AspectRatio.PropertyChanged += AspectRatioPropertyChanged;
            }
            // The localized resource is a format string that receives the widget's ZOrder as its
            // first argument.
            WidgetOrderName = string.Format(ResourceDictionaryManager.GetResource("Program_gif"),value.ZOrder);
        }

        #region ICommand


        public ICommand ApplyAllPicture { get; set; }

        public void OnApplyAllPicture(object obj)
        {
            //应用当前gif设置到所有图片
            if (SelectWidgetContainer != null && SelectWidgetContainer.Contents != null)
            {
                WidgetPreviewBase previewWidget = null;
                foreach (var item in SelectWidgetContainer.Contents.Widgets)
                {
                    // Type holds the enum member's name as text, and Enum.Parse throws if it names
                    // no MediaTypeEnum member.
                    var mediaTypeEnum = (MediaTypeEnum)System.Enum.Parse(typeof(MediaTypeEnum), item.Type);
                    previewWidget = ApplyPic(previewWidget, item, mediaTypeEnum);
                }
            }
            SaveWidgetData();
            ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Control_ModeSuccessTip"),
                ResultType.Success, 3);
        }

        /// <summary>
        /// Copies settings only to PICTURE items and only when a widget is selected. The returned
        /// preview is the one looked up for this item, or the passed-in value when nothing is
        /// selected.
        /// </summary>
        private WidgetPreviewBase ApplyPic(WidgetPreviewBase previewWidget, WidgetData item,
            MediaTypeEnum mediaTypeEnum)
        {
            if (SelectWidget != null)
            {
                previewWidget = PreviewManager.Instance.GetWidgetPreview(item?.Uuid.ToString());
                if (mediaTypeEnum == MediaTypeEnum.PICTURE)
                {
                    previewWidget?.SetWidgetDuration(SelectWidget.Duration);
                    if (item != null)
                    {
                        item.RepeatCount = SelectWidget.RepeatCount;
                        item.Duration = SelectWidget.Duration;
                        if (item.InAnimation != null && SelectWidget.InAnimation != null)
                        {
                            item.InAnimation.Type = SelectWidget.InAnimation.Type;
                            item.InAnimation.Duration = SelectWidget.InAnimation.Duration;
                        }
                    }
                    // Only GIF previews also take the entry effect type and duration, which fall
                    // back to 0 when the selected widget has no entry animation.
                    if (previewWidget is GifWidgetPreview gifWidget)
                    {
                        gifWidget.SetWidgetEffectType(SelectWidget?.InAnimation?.Type ?? 0);
                        gifWidget.SetWidgetEffectDuration(SelectWidget?.InAnimation?.Duration ?? 0);
                    }
                }
            }

            return previewWidget;
        }

        public override void OnSetDeviceModel(DeviceModel deviceModel)
        {
            base.OnSetDeviceModel(deviceModel);
            if (deviceModel != null)
            {
                // Any missing link in the device's configuration chain, like a null device, turns
                // the lock option off.
                IsSupportAspectRatioLock = deviceModel.SFConfig?.ConfigInfo?.IsSupportAspectRatioLockCapability ?? false;
            }
            else
            {
                IsSupportAspectRatioLock = false;
            }
        }
        #endregion
    }
}
