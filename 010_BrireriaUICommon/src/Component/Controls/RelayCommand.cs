/*
 * An ICommand that hands Execute and its parameter to the delegate given to the constructor, and
 * reports the command as always executable.
 */
using System.Windows.Input;
using System;

namespace Brireria.UI.Common.Component.Controls
{
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;

        public RelayCommand(Action<object> execute)
        {
            _execute = execute;
        }

        /// <summary>
        /// Never raised here, because CanExecute never changes its answer.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            // 始终返回true，表示命令可以被执行
            return true;
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }
    }
}
