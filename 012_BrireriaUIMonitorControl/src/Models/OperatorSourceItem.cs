/*
 * One checkable entry in a filter list: a display name, a list of integer keys and an optional
 * callback. The callback receives the item each time IsChecked is assigned true.
 */
using Brireria.Base.Uitls.Models;
using Brireria.Base.Utils.Helper;

namespace Brireria.UI.MonitorControl.Models
{
    public class OperatorSourceItem : ViewModelBase
    {

        private System.Action<OperatorSourceItem>? _changeAction;
        private string _displayName;
        public string DisplayName
        {
            get
            {
                return _displayName;
            }
            set { SetProperty(ref _displayName, value); }
        }

        public List<int> EnumKey { get; set; }

        private bool _isChecked;

        public bool IsChecked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                SetProperty(ref _isChecked, value);
                // The test reads the field after SetProperty, so assigning true calls the callback
                // even if the item was already checked. Assigning false never calls it.
                if (_isChecked)
                {
                    _changeAction?.Invoke(this);
                }
            }
        }

        public OperatorSourceItem(string displayName,List<int> enumKey, Action<OperatorSourceItem>? changeAction,bool isChecked=false)
        {
            DisplayName=displayName;
            EnumKey=enumKey;
            _changeAction = changeAction;
            // Writes the field, not the property, so an item created as checked does not trigger
            // the callback during construction.
            _isChecked = isChecked;
        }


    }
}
