/*
 * Runs the video property panel with IsJt true, where the aspect ratio is always kept unlocked
 * with DisplayRatio "FULL". Any IsLocked change is reverted by NormalizeAspectRatioForJt, then the
 * preview is refreshed and the change saved. Every other widget property change simply saves.
 */
using Brireria.Base.Uitls.Models;
using Brireria.Base.Utils.Helper;
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models.Enums;
using Brireria.UI.Program.qt;
using Brireria.UI.Program.qt.widgets;
using brireria.Core.Device.Model.Device;
using System.ComponentModel;

namespace Brireria.UI.Program.ViewModel.RightProperty.Video
{
    public class JtVideoPropertyViewModel : VideoPropertyBaseViewModel
    {
        /// <summary>
        /// Set only while NormalizeAspectRatioForJt runs, so the IsLocked notification caused by
        /// its own write is ignored instead of being normalized and saved again.
        /// </summary>
        private bool _isNormalizingAspectRatio;

        public JtVideoPropertyViewModel()
        {
            IsJt = true;
        }

        private void SelectWidgetPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            SaveWidgetData();
        }

        private void AspectRatioPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsLocked" && SelectWidget != null)
            {
                if (_isNormalizingAspectRatio)
                {
                    return;
                }
                // A user's lock is reverted straight away; the preview then shows the unlocked
                // state.
                NormalizeAspectRatioForJt(SelectWidget);
                if (PreviewManager.Instance.GetWidgetPreview(SelectWidget.Uuid.ToString()) is PictureWidgetPreview pictureWidgetPreview)
                {
                    pictureWidgetPreview.UpdateAspectRatioLock();
                }
                SaveWidgetData();
            }
        }

        protected override void OnSetWidgetData(WidgetData value)
        {
            if (value == null)
            {
                return;
            }
            // The widget is normalized before the base loads it and before this class's handlers
            // are reattached.
            NormalizeAspectRatioForJt(value);
            base.OnSetWidgetData(value);
            value.PropertyChanged -= SelectWidgetPropertyChanged;
            value.PropertyChanged += SelectWidgetPropertyChanged;
            if (value.Border?.AspectRatio != null)
            {
                value.Border.AspectRatio.PropertyChanged -= AspectRatioPropertyChanged;
                value.Border.AspectRatio.PropertyChanged += AspectRatioPropertyChanged;
            }
            WidgetOrderName = string.Format(ResourceDictionaryManager.GetResource("Program_video"), value.ZOrder);
        }

        /// <summary>
        /// Forces IsLocked false and DisplayRatio "FULL". Widgets without Border.AspectRatio are
        /// left untouched.
        /// </summary>
        private void NormalizeAspectRatioForJt(WidgetData value)
        {
            if (value.Border?.AspectRatio == null)
            {
                return;
            }
            _isNormalizingAspectRatio = true;
            value.Border.AspectRatio.IsLocked = false;
            value.DisplayRatio = "FULL";
            _isNormalizingAspectRatio = false;
        }
    }
}
