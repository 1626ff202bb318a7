using Microsoft.Practices.Composite.Presentation.Commands;
using Brireria.Base.Uitls.Models;
using System;
using System.Windows;
using System.Windows.Input;

namespace Brireria.UI.Common.ViewModel;

/// <summary>
/// 泛用文本输入提示框：标题、副标题、输入框文本与可选的自定义校验，
/// 关闭时把用户的选择通过 CallBack 交给调用方。
/// </summary>
public class GeneralPromptBoxViewModel : ViewModelBase
{
    /// <summary>
    /// The window to close when the user decides; null lets the command parameter name it.
    /// </summary>
    private readonly Window? _window;

    public GeneralPromptBoxViewModel(Window? window)
    {
        _window = window;
    }

    private string _title = string.Empty;

    public string Title
    {
        get => _title;
        set => SetProperty(ref _title, value);
    }

    private string _secondTitle = string.Empty;

    public string SecondTitle
    {
        get => _secondTitle;
        set => SetProperty(ref _secondTitle, value);
    }

    private bool _secondHeadVisibility;

    public bool SecondHeadVisibility
    {
        get => _secondHeadVisibility;
        set => SetProperty(ref _secondHeadVisibility, value);
    }

    private string _textBoxText = string.Empty;

    /// <summary>
    /// Every change runs the custom check again, so the confirm button follows the text.
    /// </summary>
    public string TextBoxText
    {
        get => _textBoxText;
        set
        {
            if (SetProperty(ref _textBoxText, value))
            {
                Verify();
            }
        }
    }

    private Func<string, CustomVerificationResult>? _textBoxCustomVerification;

    public Func<string, CustomVerificationResult>? TextBoxCustomVerification
    {
        get => _textBoxCustomVerification;
        set
        {
            _textBoxCustomVerification = value;
            Verify();
        }
    }

    private bool _isVerificationPassed = true;

    public bool IsVerificationPassed
    {
        get => _isVerificationPassed;
        private set
        {
            // The confirm button is enabled by this flag, so it is told when the flag changes.
            if (SetProperty(ref _isVerificationPassed, value))
                (_confirmCommand as DelegateCommand<object>)?.RaiseCanExecuteChanged();
        }
    }

    private string _reminderInformation = string.Empty;

    /// <summary>
    /// The message of the failed check, empty while the text passes.
    /// </summary>
    public string ReminderInformation
    {
        get => _reminderInformation;
        private set => SetProperty(ref _reminderInformation, value);
    }

    public Action<GeneralPromptBoxResultType>? CallBack { get; set; }

    /// <summary>
    /// A blank name never passes; otherwise the caller's check decides.
    /// </summary>
    private void Verify()
    {
        if (string.IsNullOrWhiteSpace(TextBoxText))
        {
            IsVerificationPassed = false;
            ReminderInformation = string.Empty;
            return;
        }

        var result = TextBoxCustomVerification?.Invoke(TextBoxText);
        IsVerificationPassed = result?.IsVerificationPassed ?? true;
        ReminderInformation = IsVerificationPassed ? string.Empty : result?.ReminderInformation ?? string.Empty;
    }

    private ICommand? _confirmCommand;

    public ICommand ConfirmCommand => _confirmCommand ??= new DelegateCommand<object>(obj => Finish(obj, GeneralPromptBoxResultType.Confirm), _ => IsVerificationPassed);

    private ICommand? _cancelCommand;

    public ICommand CancelCommand => _cancelCommand ??= new DelegateCommand<object>(obj => Finish(obj, GeneralPromptBoxResultType.Cancel));

    private ICommand? _closeCommand;

    public ICommand CloseCommand => _closeCommand ??= new DelegateCommand<object>(obj => Finish(obj, GeneralPromptBoxResultType.Close));

    /// <summary>
    /// Confirm is refused while the text fails the check. The box closes before the callback
    /// runs, as the other prompt boxes do.
    /// </summary>
    private void Finish(object? parameter, GeneralPromptBoxResultType result)
    {
        if (result == GeneralPromptBoxResultType.Confirm)
        {
            Verify();
            if (!IsVerificationPassed)
            {
                return;
            }
        }

        (parameter as Window ?? _window)?.Close();
        CallBack?.Invoke(result);
    }
}

/// <summary>
/// 提示框的关闭方式。Confirm 还有 Cofirm、Determine 两个调用方使用的名字。
/// </summary>
public enum GeneralPromptBoxResultType
{
    Confirm,
    Cancel,
    Close,
    Add,

    Cofirm = Confirm,
    Determine = Confirm,
}

/// <summary>
/// 自定义校验的结果：是否通过，以及不通过时的提示。
/// </summary>
public class CustomVerificationResult
{
    public bool IsVerificationPassed { get; set; }

    public string ReminderInformation { get; set; } = string.Empty;
}
