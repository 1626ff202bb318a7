/*
 * Models a tree node for a function menu: a name, normal and selected icons, child nodes of the
 * same type, CurType, and expanded and selected flags. Children, CurType, IsExpanded and
 * IsSelected raise change notifications, while Name and the icons do not, so they should be set
 * before a binding reads them.
 */
using Brireria.Base.Uitls.Models;
using System.Collections.ObjectModel;
using System.Windows.Media;

namespace Brireria.UI.Common.ViewModel;

public class FunctionNodeViewModel : ViewModelBase
{
    public string Name { get; set; }
    public ImageSource Icon { get; set; }
    public ImageSource SelectedIcon { get; set; }
    /// <summary>
    /// Starts empty, so a leaf node has an empty collection instead of null.
    /// </summary>
    private ObservableCollection<FunctionNodeViewModel> _children = [];

    public ObservableCollection<FunctionNodeViewModel> Children
    {
        get => _children;
        set
        {
            _children = value;
            RaisePropertyChanged();
        }
    }

    private bool _isExpanded = false;

    public int CurType
    {
        get => _curType;
        set
        {
            _curType = value;
            RaisePropertyChanged();
        }
    }

    public bool IsExpanded
    {
        get => _isExpanded;
        set
        {
            _isExpanded = value;
            RaisePropertyChanged();
        }
    }

    private int _curType;
    private bool _isSelected;

    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            _isSelected = value;
            RaisePropertyChanged();
        }
    }
}
