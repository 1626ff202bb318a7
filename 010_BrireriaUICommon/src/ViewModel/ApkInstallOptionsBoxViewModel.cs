/*
 * Holds two install options that a dialog binds to and reports the user's choice through CallBack.
 * Each command first closes the window passed as its parameter and then invokes CallBack with
 * (confirmed, auto-run, auto-start). Cancel reports false for all three whatever the options hold.
 * Each command is created on first read and reused after that.
 */
using Microsoft.Practices.Composite.Presentation.Commands;
using Brireria.Base.Uitls.Models;
using System;
using System.Windows;
using System.Windows.Input;

namespace Brireria.UI.Common.ViewModel;

public class ApkInstallOptionsBoxViewModel : ViewModelBase
{
    private bool _autoRunAfterInstall;

    public bool AutoRunAfterInstall
    {
        get => _autoRunAfterInstall;
        set => SetProperty(ref _autoRunAfterInstall, value);
    }

    private bool _autoStartOnBoot;

    public bool AutoStartOnBoot
    {
        get => _autoStartOnBoot;
        set => SetProperty(ref _autoStartOnBoot, value);
    }

    public Action<bool, bool, bool>? CallBack { get; set; }
    public ICommand _confirmCommand;

    public ICommand ConfirmCommand => _confirmCommand ??= new DelegateCommand<object>(OnConfirmCommand);

    public void OnConfirmCommand(object obj)
    {
        if (obj != null)
            if (obj is Window window)
                window.Close();
        // The leading true tells the callback that the user confirmed.
        CallBack?.Invoke(true, AutoRunAfterInstall, AutoStartOnBoot);
    }

    public ICommand _cancelCommand;

    public ICommand CancelCommand => _cancelCommand ??= new DelegateCommand<object>(OnCancelCommand);

    public void OnCancelCommand(object obj)
    {
        if (obj != null)
            if (obj is Window window)
                window.Close();
        CallBack?.Invoke(false,false,false);
    }
}
