/*
 * Runs the video property panel with IsJt false. On top of the base volume handling, it saves on
 * every widget change, recalculating duration when Duration changes. It maps the aspect-ratio lock
 * to the widget's DisplayRatio and reads from the device whether the lock is supported.
 * OnSetWidgetData lets the base load first, then reattaches the widget and aspect-ratio handlers.
 */
using Brireria.Base.Uitls.Models;
using Brireria.Base.Utils.Helper;
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models.JsonModel;
using Brireria.Core.Program.Models.Enums;
using Brireria.UI.Program.qt;
using Brireria.UI.Program.qt.widgets;
using System.ComponentModel;
using brireria.Core.Device.Model.Device;

namespace Brireria.UI.Program.ViewModel.RightProperty.Video
{
    public class CommonVideoPropertyViewModel : VideoPropertyBaseViewModel
    {
        public CommonVideoPropertyViewModel()
        {
            IsJt = false;
        }

        private void SelectWidgetPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // A Duration change updates the preview (0 when SelectWidget is null) and saves
                // with duration recalculation. RepeatCount and every other property get a plain
                // save.
                case "Duration":
                    PreviewManager.Instance.GetWidgetPreview(SelectWidget?.Uuid.ToString())?.SetWidgetDuration(SelectWidget == null ? 0 : SelectWidget.Duration);
                    SaveWidgetDataWithDurationRecalculate(true);
                    break;
                case "RepeatCount":
                default:
                    SaveWidgetData();
                    break;
            }
        }

        private void AspectRatioPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsLocked" && SelectWidget != null)
            {
                if (PreviewManager.Instance.GetWidgetPreview(SelectWidget.Uuid.ToString()) is PictureWidgetPreview pictureWidgetPreview)
                {
                    pictureWidgetPreview.UpdateAspectRatioLock();
                }
                if (SelectWidget.Border?.AspectRatio != null)
                {
                    // Locked maps to "ORIGINAL_SIZE" and unlocked to "FULL"; with no AspectRatio
                    // object, DisplayRatio is left alone.
                    SelectWidget.DisplayRatio = SelectWidget.Border.AspectRatio.IsLocked ? "ORIGINAL_SIZE" : "FULL";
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
            base.OnSetWidgetData(value);
            // Each handler is removed before it is added, so reselecting the same widget does not
            // attach it twice.
            value.PropertyChanged -= SelectWidgetPropertyChanged;
            if (value.Border?.AspectRatio != null)
            {
                value.Border.AspectRatio.PropertyChanged -= AspectRatioPropertyChanged;
            }
            value.PropertyChanged += SelectWidgetPropertyChanged;
            if (value.Border?.AspectRatio != null)
            {
                value.Border.AspectRatio.PropertyChanged += AspectRatioPropertyChanged;
            }
            // The display name is the "Program_video" format string filled with the widget's
            // ZOrder.
            WidgetOrderName = string.Format(ResourceDictionaryManager.GetResource("Program_video"), value.ZOrder);
        }

        public override void OnSetDeviceModel(DeviceModel deviceModel)
        {
            base.OnSetDeviceModel(deviceModel);
            // A null anywhere in the device configuration chain counts as unsupported.
            IsSupportAspectRatioLock = deviceModel?.SFConfig?.ConfigInfo?.IsSupportAspectRatioLockCapability ?? false;
        }
    }
}
