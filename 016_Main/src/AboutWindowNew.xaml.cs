/*
 * Shows an About window whose texts come from localized resources, leaving each one empty when its
 * value equals the "Default_Tips" resource, and centers the window vertically over its owner once
 * it has loaded. The link opens the URL shown in RetryLink through the shell, reports one Win32
 * error code through ResultBox and logs other failures. Hidden controls: Ctrl+I/W/E/D set the log
 * level, Ctrl+P toggles ARP start for high-level logins, and five left clicks within three seconds
 * toggle auto screenshot. Both toggles flip the CommonAppConfig value first, then persist it
 * through CommonConfigSp.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using Config;
using Newtonsoft.Json.Linq;
using Brireria.Base.Log;
using Brireria.Base.Network;
using Brireria.Base.Utils.Helper;
using Brireria.Core.CommonConfig.Config;
using Brireria.UI.Common.Enum;
using Brireria.UI.Common.View;

namespace Main;

public partial class AboutWindowNew
{
    public AboutWindowNew()
    {
        InitializeComponent();

        this.Owner = Application.Current.MainWindow;
        // A resource equal to "Default_Tips" is treated as having no usable text, so the field is
        // shown empty instead of that text.
        AppName.Text = ResourceDictionaryManager.GetResource("AppName") ==
                       ResourceDictionaryManager.GetResource("Default_Tips")
            ? ""
            : ResourceDictionaryManager.GetResource("AppName");

        RetryLink.Text = ResourceDictionaryManager.GetResource("MainAbout_link") ==
                         ResourceDictionaryManager.GetResource("Default_Tips")
            ? ""
            : ResourceDictionaryManager.GetResource("MainAbout_link");

        CopyrightText.Text =
            string.Format(ResourceDictionaryManager.GetResource("MainAbout_copyright"), DateTime.Now.Year) ==
            ResourceDictionaryManager.GetResource("Default_Tips")
                ? ""
                : string.Format(ResourceDictionaryManager.GetResource("MainAbout_copyright"), DateTime.Now.Year);

        VersionText.Text =
            string.Format(ResourceDictionaryManager.GetResource("MainAbout_version"),
                CommonAppConfig.VersionName) ==
            ResourceDictionaryManager.GetResource("Default_Tips")
                ? ""
                : string.Format(ResourceDictionaryManager.GetResource("MainAbout_version"),
                    CommonAppConfig.VersionName);

        ConnectNum.Text = ResourceDictionaryManager.GetResource("ConnectNum") ==
                          ResourceDictionaryManager.GetResource("Default_Tips")
            ? ""
            : ResourceDictionaryManager.GetResource("ConnectNum");

        // Only Top is set here, which centers the window vertically on its owner and leaves Left
        // unchanged; e.g. owner Top 100 and Height 800 with window Height 400 gives Top = 100 +
        // 400 - 200 = 300.
        Loaded += (_, _) =>
        {
            if (Owner != null)
            {
                Top = Owner.Top + (Owner.Height / 2) - (Height / 2);
            }
            else
            {
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
        };
    }

    /// <summary>
    /// Start of the three-second window in which left-button releases are counted.
    /// </summary>
    private DateTime _lastClickTime = DateTime.Now;
    private int _clickCount = 1;
    
    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private void Hyperlink_RetryDetection(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
    {
        // The target is the displayed link text, which the constructor may have set to an empty
        // string.
        string url = RetryLink.Text;
        try
        {
            // UseShellExecute hands the URL to the shell so that the default handler opens it,
            // instead of the URL being started as an executable.
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }
        catch (Win32Exception w32ex)
        {
            // Only this error code produces a message for the user; any other Win32Exception is
            // dropped without logging.
            if (w32ex.ErrorCode == -2147467259)
            {
                ResultBox.Instance.ShowResult(
                    ResourceDictionaryManager.GetResource("About_ViplexExpress"),
                    ResultType.Error);
            }
        }
        catch (Exception ex)
        {
            NLogHelper.LogError("无法打开链接: " + ex.Message);
        }

        // Marks the navigation as handled after the manual launch attempt, whether or not that
        // attempt succeeded.
        e.Handled = true;
    }

    private void AboutWindowNew_OnKeyDown(object sender, KeyEventArgs e)
    {
        // Requires Control alone, with no Shift or Alt, and ignores auto-repeat, so holding the
        // keys applies a change only once.
        var isKeyCombination = !e.IsRepeat && e.KeyboardDevice.Modifiers == ModifierKeys.Control &&
                               e.Key is Key.D or Key.E or Key.I or Key.P or Key.W;
        if (isKeyCombination)
        {
            switch (e.Key)
            {
                case Key.I:
                    NLogHelper.SetLogLevel(NLogDevel.Info);
                    ResultBox.Instance.ShowResult("Info", ResultType.Normal);
                    break;
                case Key.W:
                    NLogHelper.SetLogLevel(NLogDevel.Warn);
                    ResultBox.Instance.ShowResult("Warn", ResultType.Normal);
                    break;
                case Key.E:
                    NLogHelper.SetLogLevel(NLogDevel.Error);
                    ResultBox.Instance.ShowResult("Error", ResultType.Normal);
                    break;
                case Key.D:
                    NLogHelper.SetLogLevel(NLogDevel.Debug);
                    ResultBox.Instance.ShowResult("Debug", ResultType.Normal);
                    break;
                case Key.P:
                    ToggleIsStartArp();
                    break;
            }
        }
    }

    /// <summary>
    /// Does nothing unless IsHighLevelLogin is set; otherwise flips IsStartArp in memory, saves
    /// that new value, and logs and shows it.
    /// </summary>
    private static void ToggleIsStartArp()
    {
        if (!CommonAppConfig.IsHighLevelLogin)
        {
            return;
        }

        CommonAppConfig.UpdateIsStartArp(!CommonAppConfig.IsStartArp);
        CommonConfigSp.GetInstance().UpdateIsStartArp(CommonAppConfig.IsStartArp);
        NLogHelper.LogInfo("ARP启动已切换为：" + CommonAppConfig.IsStartArp);
        ResultBox.Instance.ShowResult(CommonAppConfig.IsStartArp ? "ARP Open" : "ARP Close", ResultType.Normal);
    }

    private void UIElement_OnPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        // 检查点击间隔和次数
        if (DateTime.Now - _lastClickTime >= TimeSpan.FromSeconds(3))
        {
            _clickCount = 1;
            _lastClickTime = DateTime.Now;
        }

        // Trace: the first click after a gap of three seconds or more resets the count to 1 and
        // then raises it to 2. Clicks two to four raise it to 5, and the fifth click, if still
        // within three seconds, toggles the setting. A burst that runs too long instead resets the
        // count without toggling.
        if (_clickCount >= 5)
        {
            if (DateTime.Now - _lastClickTime < TimeSpan.FromSeconds(3))
            {
                // The in-memory flag is flipped first, and the saved value is then read back from
                // it, so both stay equal.
                CommonAppConfig.UpdateAutoScreenShot(!CommonAppConfig.IsAutoScreenShot);
                CommonConfigSp.GetInstance().UpdateAutoScreenShot(CommonAppConfig.IsAutoScreenShot);
                NLogHelper.LogInfo("自动截图已切换为：" + CommonAppConfig.IsAutoScreenShot);
                ResultBox.Instance.ShowResult(CommonAppConfig.IsAutoScreenShot ? "Open" : "Close",
                    ResultType.Normal);
            }
            // 重置点击计数器
            _clickCount = 1;
            _lastClickTime = DateTime.Now;
        }
        else
        {
            _clickCount++;
        }
    }
}
