/*
 * Base for bindable models. SetProperty stores a value and raises PropertyChanged, and after each
 * raised notification the PropertyChangedCompleted hook runs for subclasses to override.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Brireria.Base.Uitls.Models
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        /// <summary>
        /// Calls to this method are compiled only in DEBUG builds. The lookup gives null for an
        /// unknown name and the result is discarded, so it neither throws nor reports.
        /// </summary>
        [Conditional("DEBUG")]
        [DebuggerStepThrough]
        public void VerifyPropertyName(string propertyName)
        {
            _ = TypeDescriptor.GetProperties(this)[propertyName];
        }

        /// <summary>
        /// 多语言和设置中心的编辑页面中使用
        /// </summary>
        protected virtual void PropertyChangedCompleted(string propertyName)
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected bool SetProperty<T>(ref T field, T value, bool isCheckEquals = true, [CallerMemberName] string propertyName = null)
        {
            // When isCheckEquals is false, the value is written and announced even if unchanged.
            // The method returns true whenever the field was written.
            if (isCheckEquals && Equals(field, value))
            {
                return false;
            }
            field = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            // Null, empty or blank names stop here, so neither listeners nor
            // PropertyChangedCompleted see them.
            if (string.IsNullOrWhiteSpace(e.PropertyName))
            {
                return;
            }

            PropertyChanged?.Invoke(this, e);
            PropertyChangedCompleted(e.PropertyName);
        }
    }
}
