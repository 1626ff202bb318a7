/*
 * Holds one folder path, whose setter goes through ViewModelBase.SetProperty.
 */
using Brireria.Base.Uitls.Models;

using System;

namespace Entities.Object.Models;

public class DefaultFolder : ViewModelBase
{
    private string? _path;
    public string? Path
    {
        get => _path;
        set => SetProperty(ref _path, value);
    }
}
