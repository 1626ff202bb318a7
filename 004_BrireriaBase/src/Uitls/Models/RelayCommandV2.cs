/*
 * Wraps delegates as a WPF ICommand. Execute calls the given action, and CanExecute asks the
 * optional predicate, returning true when none was supplied.
 */
using System;
using System.Windows.Input;

namespace Brireria.Base.Uitls.Models;

public class RelayCommandV2 : ICommand
{
    private readonly Action<object> _execute;
    private readonly Func<object, bool> _canExecute;

    public RelayCommandV2(Action<object> execute, Func<object, bool> canExecute = null)
    {
        _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        _canExecute = canExecute;
    }

    /// <summary>
    /// Forwards to CommandManager.RequerySuggested, so WPF re-queries CanExecute by itself after
    /// input. That event holds its handlers weakly, so a subscriber must keep its own reference to
    /// the handler.
    /// </summary>
    public event EventHandler CanExecuteChanged
    {
        add { CommandManager.RequerySuggested += value; }
        remove { CommandManager.RequerySuggested -= value; }
    }

    public bool CanExecute(object parameter)
    {
        bool canExecute = _canExecute == null || _canExecute(parameter);
        return canExecute;
    }

    public void Execute(object parameter)
    {
        _execute(parameter);
    }
}
