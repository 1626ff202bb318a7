/*
 * A name and a typed value that notify bindings when either changes. The constructor sets both
 * through the properties, so those first notifications fire before any listener can attach.
 */
using Brireria.Base.Uitls.Models;

namespace Brireria.Base.Utils.Models
{
    public class CustomKeyValueItem<T> : ViewModelBase
    {
        private string _name;

        private T _value;

        public CustomKeyValueItem(string name, T value)
        {
            Name = name;
            Value = value;
        }

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }
        public T Value
        {
            get => _value;
            set => SetProperty(ref _value, value);
        }
    }
}
