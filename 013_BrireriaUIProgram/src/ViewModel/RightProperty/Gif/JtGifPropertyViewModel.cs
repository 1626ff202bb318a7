/*
 * GIF property view model that, whenever widget data is assigned, forces the aspect-ratio lock off
 * and the display ratio to FULL, then saves the widget on each of its property changes. Handlers
 * are removed before being added, so assigning the same data again doesn't stack subscriptions. A
 * flag suppresses the lock handler while normalization runs.
 */
using Brireria.Base.Utils.Helper;
using Brireria.Core.Program.Model.Data;
using Brireria.UI.Program.qt;
using Brireria.UI.Program.qt.widgets;
using System.ComponentModel;

namespace Brireria.UI.Program.ViewModel.RightProperty.Gif;

/// <summary>
/// GIF 控件属性界面
/// </summary>
public class JtGifPropertyViewModel : GifPropertyBaseViewModel
{
    private bool _isNormalizingAspectRatio;

    public JtGifPropertyViewModel()
    {
        IsJt = true;
    }

    private void SelectWidgetPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        SaveWidgetData();
    }

    private void AspectRatioPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(WidgetData.Border.AspectRatio.IsLocked) && SelectWidget != null)
        {
            // If setting IsLocked inside NormalizeAspectRatioForJt raises this event, the flag
            // stops it from re-entering and saving mid-normalization.
            if (_isNormalizingAspectRatio)
            {
                return;
            }

            // Any lock change is reverted to unlocked. The picture preview for this widget's Uuid,
            // if there is one, is then refreshed to match.
            NormalizeAspectRatioForJt(SelectWidget);

            if (PreviewManager.Instance.GetWidgetPreview(SelectWidget.Uuid.ToString()) is PictureWidgetPreview preview)
            {
                preview.UpdateAspectRatioLock();
            }
            SaveWidgetData();
        }
    }

    protected override void OnSetWidgetData(WidgetData? value)
    {
        if (value == null) return;

        NormalizeAspectRatioForJt(value);
        value.PropertyChanged -= SelectWidgetPropertyChanged;
        value.PropertyChanged += SelectWidgetPropertyChanged;
        if (value.Border?.AspectRatio != null)
        {
            value.Border.AspectRatio.PropertyChanged -= AspectRatioPropertyChanged;
            value.Border.AspectRatio.PropertyChanged += AspectRatioPropertyChanged;
        }

        // The resource string is a format template whose placeholder is filled with ZOrder.
        WidgetOrderName = string.Format(ResourceDictionaryManager.GetResource("Program_gif"), value.ZOrder);
    }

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
