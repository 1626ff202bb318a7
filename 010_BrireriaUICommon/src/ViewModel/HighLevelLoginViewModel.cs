using Microsoft.Practices.Composite.Presentation.Commands;
using Base.MessageCenter;
using Brireria.Base.FrameRouter.Attributes;
using Brireria.Base.Log;
using Brireria.Base.Uitls.Models;
using Brireria.UI.Common.View;
using Config;
using System;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Input;

namespace Brireria.UI.Common.ViewModel;

/// <summary>
/// 高级登录：校验输入的高级密码，通过后进入高级模式（CommonAppConfig.IsHighLevelLogin）并通知主窗口。
/// </summary>
public class HighLevelLoginViewModel : ViewModelBase
{
    private readonly HighLevelLoginView _view;
    private readonly IPageAuthAction _authAction;

    public HighLevelLoginViewModel(HighLevelLoginView view, IPageAuthAction authAction)
    {
        _view = view;
        _authAction = authAction;
    }

    private ICommand? _loginCommand;

    public ICommand LoginCommand => _loginCommand ??= new DelegateCommand<object>(_ => OnLogin());

    /// <summary>
    /// A wrong password shows the error and keeps the box open; a right one closes it with
    /// DialogResult true.
    /// </summary>
    private void OnLogin()
    {
        if (!HighLoginAuthAction.CheckPassword(_view.PasswordText.Password))
        {
            NLogHelper.LogInfo("高级登录密码错误");
            _view.ErrorMessage.Visibility = Visibility.Visible;
            return;
        }

        CommonAppConfig.IsHighLevelLogin = true;
        MessageCenter.Instance.Publish(MessageType.HEIGHT_LEVEL_LOGIN, new MessageEventArgs(MessageType.HEIGHT_LEVEL_LOGIN, true));
        _view.DialogResult = _authAction.IsAuthorized();
    }
}

/// <summary>
/// 需要高级登录的页面的授权：已在高级模式则放行，否则弹出高级登录框。
/// </summary>
public class HighLoginAuthAction : IPageAuthAction
{
    /// <summary>
    /// The SHA-256 (hex) of the high-level password comes from this environment variable. The
    /// program carries no password of its own: while the variable is unset nothing passes.
    /// </summary>
    public const string PasswordHashVariable = "BRIRERIA_HIGH_LEVEL_PASSWORD_SHA256";

    public bool IsAuthorized() => CommonAppConfig.IsHighLevelLogin;

    public bool RequestAuthorization()
    {
        return IsAuthorized() || new HighLevelLoginView(this).ShowDialog() == true;
    }

    public static bool CheckPassword(string? password)
    {
        var expected = Environment.GetEnvironmentVariable(PasswordHashVariable);
        if (string.IsNullOrWhiteSpace(expected) || string.IsNullOrEmpty(password))
        {
            return false;
        }

        var actual = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(password)));
        return CryptographicOperations.FixedTimeEquals(Encoding.ASCII.GetBytes(actual), Encoding.ASCII.GetBytes(expected.Trim().ToUpperInvariant()));
    }
}
