/*
 * Bindable color entry: ColorText and IsChecked are stored through ViewModelBase.SetProperty, and
 * every object initializer must supply the required SelectedChanged callback.
 */
using Brireria.Base.Uitls.Models;

using System;

namespace Entities.Object.Models;

public class CustomColor:ViewModelBase
{
    public required Action<CustomColor> SelectedChanged;
    public string? _colorText;
    private bool _isChecked;
    public string? ColorText
    {
        get => _colorText;
        set => SetProperty(ref _colorText, value);
    }
    public bool IsChecked
    {
        get => _isChecked;
        set => SetProperty(ref _isChecked, value);
    }
}
