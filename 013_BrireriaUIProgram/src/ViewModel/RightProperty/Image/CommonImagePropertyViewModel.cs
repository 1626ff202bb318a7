/*
 * Backs the property panel of a picture widget. It builds a grouped list of entrance-animation
 * types, tracks the chosen one, and writes edits back to the selected WidgetData and its live
 * preview. Edits arrive through three PropertyChanged handlers: one on the widget, one on its
 * aspect-ratio object and one on this view model itself. Most paths through them end in
 * SaveWidgetData. OnSetWidgetData detaches these handlers, loads the widget's animation and
 * duration, then reattaches them, so the values it loads are not saved straight back. Commands
 * handle duration edits, picking from the search list and copying the current settings to every
 * widget in the container.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Config;
using Microsoft.Practices.Composite.Presentation.Commands;
using brireria.Core.Device.Model.Device;
using Brireria.Base.Log;
using Brireria.Base.Uitls.Models;
using Brireria.Base.Utils.Helper;
using Brireria.Core.Program.Model.Data;
using Brireria.Core.Program.Models.Enums;
using Brireria.Core.Program.Models.JsonModel;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.View;
using Brireria.UI.Program.qt;
using Brireria.UI.Program.qt.widgets;

namespace Brireria.UI.Program.ViewModel.RightProperty.Image;

internal class CommonImagePropertyViewModel : ImagePropertyBaseViewModel
{
    /// <summary>
    /// Flat list of all animation types. GroupAnimationType holds the same items regrouped for
    /// display.
    /// </summary>
    private List<MemberValue> _animationTypeList;
    private ObservableCollection<GroupData> _groupAnimationType;
    private MemberValue selectedAnimationType;

    /// <summary>
    /// Upper bound shown for the animation duration. It mirrors the widget's Duration.
    /// </summary>
    private long _maxAnimation;
    private string _AnimationName;
    private bool _isMaxAnimationEnabled;

    private string _animationButtonImage;

    public CommonImagePropertyViewModel()
    {
        // This is a static event, so the labels are refreshed whenever the application language
        // changes.
        CommonAppConfig.AppLanguageChanged += LangChanged;
        AnimationTypeList = new MemberValue().GetAnimationTypeList();
        // GroupBy keeps the order in which each Type key first appears. For example, items typed
        // A, B, A give two groups: A with two members and B with one.
        var grouped = AnimationTypeList.GroupBy(p => p.Type)
            .Select(g => new GroupData
            {
                Key = g.Key,
                Items = new ObservableCollection<MemberValue>(g.ToList())
            });
        GroupAnimationType = new ObservableCollection<GroupData>(grouped);

        // Each command's canExecute returns true, so the commands are always enabled.
        InAnimationDurationChange = new DelegateCommand<object>(OnInAnimationDurationChange, _ => true);
        AnimationSearchCommand = new DelegateCommand<object>(OnAnimationSearchCommand, _ => true);
        ApplyAllPicture = new DelegateCommand<object>(OnApplyAllPicture, _ => true);
        // With this subscription, setting any property of this view model goes through
        // ModelPropertyChanged.
        PropertyChanged += ModelPropertyChanged;
    }

    /// <summary>
    /// 多语言
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void LangChanged(object? sender, LanguageType e)
    {
        try
        {
            NLogHelper.LogDebug($"InAnimationPicker LangChanged {e}");
            // ToList makes new lists that hold the same item references, so any relabeling reaches
            // the items the UI is bound to.
            MemberValue.UpdateMember(AnimationTypeList.ToList());
            GroupData.UpdateKey(GroupAnimationType.ToList());

            // Reloads the label in the new language. Going through the AnimationName setter also
            // re-evaluates IsMaxAnimationEnabled.
            if (selectedAnimationType?.Member != null)
            {
                AnimationName = selectedAnimationType.Member;
            }
        }
        catch (Exception ex)
        {
            // The exception is logged and swallowed, so a failed relabel never escapes the
            // language event.
            NLogHelper.LogError("多语言异常", ex);
        }
    }

    #region property changed

    private void SelectWidgetPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        var preWidget = PreviewManager.Instance.GetWidgetPreview(SelectWidget?.Uuid.ToString());
        // MaxAnimation is refreshed on every widget property change, not only on Duration. It
        // becomes 0 when no widget is selected.
        MaxAnimation = SelectWidget == null ? 0 : SelectWidget.Duration;
        switch (e.PropertyName)
        {
            case nameof(WidgetData.Duration):
                preWidget?.SetWidgetDuration(SelectWidget == null ? 0 : SelectWidget.Duration);
                // Only a Duration change syncs the preview and saves with the flag set to true.
                // Any other widget property takes the plain save.
                SaveWidgetDataWithDurationRecalculate(true);
                break;
            default:
                SaveWidgetData();
                break;
        }
    }

    private void AspectRatioPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Changes to other aspect-ratio properties are ignored here.
        if (e.PropertyName == nameof(AspectRatio.IsLocked) && SelectWidget is not null)
        {
            var preWidget = PreviewManager.Instance.GetWidgetPreview(SelectWidget.Uuid.ToString());
            if (preWidget is PictureWidgetPreview pictureWidgetPreview)
            {
                pictureWidgetPreview.UpdateAspectRatioLock();
            }

            if (SelectWidget.Border?.AspectRatio is not null)
            {
                // A locked ratio maps to "ORIGINAL_SIZE" and an unlocked one to "FULL".
                SelectWidget.DisplayRatio = SelectWidget.Border.AspectRatio.IsLocked ? "ORIGINAL_SIZE" : "FULL";
            }

            SaveWidgetData();
        }
    }

    private void ModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        WidgetPreviewBase? previewWidget = null;
        if (SelectWidget is not null)
        {
            previewWidget = PreviewManager.Instance.GetWidgetPreview(SelectWidget.Uuid.ToString());
        }

        switch (e.PropertyName)
        {
            case nameof(SelectedAnimationType):
                if (SelectWidget is not null && SelectWidget.InAnimation is not null)
                {
                    // A null selection is stored as type 0.
                    SelectWidget.InAnimation.Type = selectedAnimationType == null ? 0 : selectedAnimationType.Mvalue;

                    if (previewWidget is PictureWidgetPreview pictureWidgetPreview)
                    {
                        pictureWidgetPreview.SetWidgetEffectType(SelectWidget?.InAnimation?.Type ?? 0);
                    }
                }

                break;
            // These changes reflect selection or visibility state rather than edits, so the
            // handler returns without saving.
            case nameof(SelectWidget):
            case nameof(SelectWidgetContainer):
            case nameof(IsDurationVisible):
            case nameof(IsDurationEnabled):
                return;
        }

        // Every other property of this view model triggers a save, including derived ones such as
        // IsMaxAnimationEnabled. As a result, one user action can save more than once.
        SaveWidgetData();
    }

    #endregion
    

    public List<MemberValue> AnimationTypeList
    {
        get => _animationTypeList;
        set => SetProperty(ref _animationTypeList, value);
    }

    public ObservableCollection<GroupData> GroupAnimationType
    {
        get => _groupAnimationType;
        set => SetProperty(ref _groupAnimationType, value);
    }

    public MemberValue SelectedAnimationType
    {
        get
        {
            return selectedAnimationType;
        }

        set
        {
            SetProperty(ref selectedAnimationType, value);
        }
    }

    public long MaxAnimation
    {
        get => _maxAnimation;
        set => SetProperty(ref _maxAnimation, value);
    }

    public string AnimationName
    {
        get => _AnimationName;
        set
        {
            SetProperty(ref _AnimationName, value);
            // Compared against the localized label of "AnimationType1". When the name equals that
            // text, the max-animation control is disabled; any other name enables it.
            if (value == ResourceDictionaryManager.GetResource("AnimationType1"))
            {
                IsMaxAnimationEnabled = false;
                return;
            }

            IsMaxAnimationEnabled = true;
        }
    }

    public bool IsMaxAnimationEnabled
    {
        get => _isMaxAnimationEnabled;
        set => SetProperty(ref _isMaxAnimationEnabled, value);
    }

    public string AnimationButtonImage
    {
        get => _animationButtonImage;
        set => SetProperty(ref _animationButtonImage, value);
    }

    #region InAnimationDuartion

    /// <summary>
    /// InAnimationDuartion Change
    /// </summary>
    public ICommand InAnimationDurationChange
    {
        get;

        set;
    }

    /// <summary>
    /// InAnimationDuartion Change
    /// </summary>
    /// <param name="obj"></param>
    public void OnInAnimationDurationChange(object obj)
    {
        WidgetPreviewBase? previewWidget = null;
        if (SelectWidget is not null)
        {
            previewWidget = PreviewManager.Instance.GetWidgetPreview(SelectWidget.Uuid.ToString());
        }

        if (previewWidget is PictureWidgetPreview pictureWidgetPreview)
        {
            // Pushes the widget's current entrance duration to the preview before the data is
            // saved.
            pictureWidgetPreview.SetWidgetEffectDuration(SelectWidget == null
                ? 0
                : SelectWidget.InAnimation.Duration);
        }
        SaveWidgetData();
    }
    #endregion

    #region Search
    public ICommand AnimationSearchCommand
    {
        get;

        set;
    }

    public void OnAnimationSearchCommand(object obj)
    {
        // Arguments that are not a MemberValue are ignored. The name is set first. Setting
        // SelectedAnimationType then writes the type to the widget and its preview through
        // ModelPropertyChanged.
        if (obj is MemberValue memberValue)
        {
            AnimationName = memberValue.Member;
            SelectedAnimationType = memberValue;
        }
    }

    #endregion

    #region Apply All

    public ICommand ApplyAllPicture
    {
        get;

        set;
    }

    public void OnApplyAllPicture(object obj)
    {
        // Runs only when the container, its contents and the selected widget all exist. The save
        // and the success tip below happen in every case.
        if (SelectWidgetContainer is not null && SelectWidgetContainer.Contents is not null && SelectWidget is not null)
        {
            foreach (var item in SelectWidgetContainer.Contents.Widgets)
            {
                if (item is not null)
                {
                    // Enum.Parse throws if item.Type is not a member name of MediaTypeEnum. That
                    // would stop the loop for the remaining widgets.
                    MediaTypeEnum mediaTypeEnum = (MediaTypeEnum)Enum.Parse(typeof(MediaTypeEnum), item.Type);
                    var previewWidget = PreviewManager.Instance.GetWidgetPreview(item.Uuid.ToString());
                    previewWidget?.SetWidgetDuration(SelectWidget == null ? 0 : SelectWidget.Duration);
                    item.RepeatCount = SelectWidget?.RepeatCount;
                    // Duration and RepeatCount go to every widget in the container, including the
                    // selected one. Animation settings are copied only to pictures, in OnApplyPic.
                    item.Duration = SelectWidget == null ? 0 : SelectWidget.Duration;
                    OnApplyPic(previewWidget, item, mediaTypeEnum);
                }
            }
        }

        // One save covers all the widgets changed in the loop.
        SaveWidgetData();
        ResultBox.Instance.ShowResult(ResourceDictionaryManager.GetResource("Control_ModeSuccessTip"), ResultType.Success, 3);
    }

    private void OnApplyPic(WidgetPreviewBase? previewWidget, WidgetData item, MediaTypeEnum mediaTypeEnum)
    {
        // Copying the entrance animation applies only to picture widgets.
        if (mediaTypeEnum != MediaTypeEnum.PICTURE)
        {
            return;
        }

        if (item is not null)
        {
            // The target takes the selected widget's type and duration, or 0 when nothing is
            // selected.
            item.InAnimation.Type = SelectWidget == null ? 0 : SelectWidget.InAnimation.Type;
            item.InAnimation.Duration = SelectWidget == null ? 0 : SelectWidget.InAnimation.Duration;
        }

        if (previewWidget is PictureWidgetPreview pictureWidgetPreview)
        {
            pictureWidgetPreview.SetWidgetEffectType(SelectWidget?.InAnimation?.Type ?? 0);
            pictureWidgetPreview.SetWidgetEffectDuration(SelectWidget?.InAnimation.Duration ?? 0);
        }
    }
    #endregion
    

    #region Data Method

    /// <summary>
    /// Set Data
    /// </summary>
    /// <param name="value"></param>
    protected override void OnSetWidgetData(WidgetData? value)
    {
        // A null widget leaves the current bindings and values unchanged.
        if (value is null)
        {
            return;
        }

        // Removing each handler before adding it keeps at most one subscription per handler.
        // Detaching ModelPropertyChanged also stops the loads below from being saved.
        value.PropertyChanged -= SelectWidgetPropertyChanged;
        this.PropertyChanged -= ModelPropertyChanged;
        if (value.Border?.AspectRatio is not null)
        {
            value.Border.AspectRatio.PropertyChanged -= AspectRatioPropertyChanged;
        }


        if (AnimationTypeList != null && AnimationTypeList.Count > 0)
        {
            foreach (var item in AnimationTypeList)
            {
                // The loop scans the whole list, so the last match wins. For example, a stored
                // Type of 3 selects the item whose Mvalue is 3 and copies its label into
                // AnimationName.
                if (item.Mvalue == Convert.ToInt32(value.InAnimation.Type))
                {
                    SelectedAnimationType = item;
                    AnimationName = item.Member;
                }
            }

            // When there was no match and no earlier selection, the item with Mvalue 0 is used, if
            // one exists.
            if (SelectedAnimationType is null)
            {
                SelectedAnimationType = AnimationTypeList.FirstOrDefault(x => x.Mvalue == 0);
            }

        }

        MaxAnimation = value.Duration;
        // Inserts the widget's ZOrder into the localized picture label.
        WidgetOrderName = string.Format(ResourceDictionaryManager.GetResource("Program_Picture"), value.ZOrder);

        value.PropertyChanged += SelectWidgetPropertyChanged;
        this.PropertyChanged += ModelPropertyChanged;
        if (value.Border?.AspectRatio is not null)
        {
            value.Border.AspectRatio.PropertyChanged += AspectRatioPropertyChanged;
        }
    }

    /// <summary>
    /// On Set Device Model
    /// </summary>
    /// <param name="deviceModel"></param>
    public override void OnSetDeviceModel(DeviceModel? deviceModel)
    {
        base.OnSetDeviceModel(deviceModel);
        if (deviceModel is not null)
        {
            // A device without config info counts as not supporting the aspect-ratio lock.
            IsSupportAspectRatioLock = deviceModel.SFConfig?.ConfigInfo?.IsSupportAspectRatioLockCapability ?? false;
        }
        else
        {
            IsSupportAspectRatioLock = false;
        }
    }

    #endregion
}
