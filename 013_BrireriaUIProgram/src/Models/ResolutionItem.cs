/*
 * Checkable resolution entry for binding; both setters raise a change notification only when the
 * value actually changes.
 */
namespace Brireria.UI.Program.Models;

public class ResolutionItem : Base.Uitls.Models.ViewModelBase
{
    private bool _isChecked;

    public bool IsChecked
    {
        get => _isChecked;
        set
        {
            if (_isChecked != value)
            {
                _isChecked = value;
                this.RaisePropertyChanged("IsChecked");
            }
        }
    }

    private string _content;

    public string Content
    {
        get => _content;
        set
        {
            if (_content != value)
            {
                _content = value;
                this.RaisePropertyChanged("Content");
            }
        }
    }

    /// <summary>
    /// Equality and hash use Content alone, so items with the same text are equal whatever their
    /// IsChecked state; a null Content is also allowed.
    /// </summary>
    public override int GetHashCode()
    {
        return HashCode.Combine(Content);
    }

    public override bool Equals(object? obj)
    {
        if (obj is not ResolutionItem item) return false;

        return Content == item.Content;
    }
}
