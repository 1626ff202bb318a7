// Stand-in for the Composite Application Library's DelegateCommand<T> (not served here): an ICommand
// that calls the view model's execute and can-execute delegates.
using System.Windows.Input;

namespace Microsoft.Practices.Composite.Presentation.Commands
{
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> _executeMethod;
        private readonly Func<T, bool>? _canExecuteMethod;

        public DelegateCommand(Action<T> executeMethod)
            : this(executeMethod, null)
        {
        }

        public DelegateCommand(Action<T> executeMethod, Func<T, bool>? canExecuteMethod)
        {
            _executeMethod = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
            _canExecuteMethod = canExecuteMethod;
        }

        public event EventHandler? CanExecuteChanged;

        public bool CanExecute(T parameter) => _canExecuteMethod == null || _canExecuteMethod(parameter);

        public void Execute(T parameter) => _executeMethod(parameter);

        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);

        bool ICommand.CanExecute(object? parameter) => CanExecute(Cast(parameter));

        void ICommand.Execute(object? parameter) => Execute(Cast(parameter));

        /// <summary>
        /// A parameter that is not a T becomes default(T) here, where the library's own cast to T
        /// throws InvalidCastException.
        /// </summary>
        private static T Cast(object? parameter) => parameter is T value ? value : default!;
    }
}
