/*
 * Sort key plus direction for binding, defaulting to ascending.
 */
using Brireria.Base.Uitls.Models;

namespace Brireria.UI.Program.Models;

public class SortModel : ViewModelBase
{
    private string _sortKey;
    private SortType _sortType;

    /// <summary>
    /// The constructor writes the fields directly, so no change notification fires at creation.
    /// </summary>
    public SortModel(string sortKey, SortType sortType = SortType.Asc)
    {
        _sortKey = sortKey;
        _sortType = sortType;
    }

    public string SortKey
    {
        get => _sortKey;
        set => SetProperty(ref _sortKey, value, propertyName: nameof(SortKey));
    }

    public SortType SortType
    {
        get => _sortType;
        set => SetProperty(ref _sortType, value, propertyName: nameof(SortType));
    }

    /// <summary>
    /// Two models are equal only when both key and direction match; the hash combines the same two
    /// values, so it stays consistent with Equals.
    /// </summary>
    public override int GetHashCode()
    {
        return HashCode.Combine(SortKey, SortType);
    }


    public override bool Equals(object? obj)
    {
        if (obj is not SortModel item) return false;

        return SortKey == item.SortKey && SortType == item.SortType;
    }
}
