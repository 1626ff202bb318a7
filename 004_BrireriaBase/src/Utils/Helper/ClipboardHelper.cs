/*
 * Puts text on the WPF clipboard from the application's dispatcher thread, either queued at
 * background priority with a result callback or synchronously with a returned result. Both paths
 * first reject null, empty or over-long text, then call SetTextInternal, which retries a busy
 * clipboard a few times with a short sleep between tries. Failures are logged and turned into
 * false rather than thrown to the caller.
 */
using Brireria.Base.Log;
using System;
using System.Threading;

namespace Brireria.Base.Utils.Helper;

public class ClipboardHelper
{
    #region 私有变量

    /// <summary>
    /// 剪贴板内容最大长度（1MB）
    /// </summary>
    private const int MaxTextLength = 1000_000;

    /// <summary>
    /// 重试次数
    /// </summary>
    private const int MaxRetries = 3;

    /// <summary>
    /// 重试间隔时间
    /// </summary>
    private const int RetryDelay = 100; // 毫秒

    #endregion

    /// <summary>
    /// 异步安全设置剪贴板内容
    /// </summary>
    /// <param name="text">要设置的文本内容</param>
    /// <param name="callback">操作完成后的回调，参数表示是否成功</param>
    public static void SetTextToClipboardAsync(string text, Action<bool> callback = null)
    {
        if (!ValidateText(text))
        {
            // On rejected input the callback runs at once on the caller's thread; on the queued
            // path it runs later on the dispatcher thread.
            callback?.Invoke(false);
            return;
        }

        try
        {
            // 使用异步调用确保非阻塞
            System.Windows.Application.Current.Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Background,
                new Action(() =>
                {
                    bool result;
                    try
                    {
                        result = SetTextInternal(text);
                    }
                    catch (Exception ex)
                    {
                        HandleClipboardException(ex);
                        result = false;
                    }
                    callback?.Invoke(result);
                }));
        }
        catch (Exception ex)
        {
            HandleClipboardException(ex);
            callback?.Invoke(false);
        }
    }

    /// <summary>
    /// 安全设置剪贴板内容（同步）
    /// </summary>
    /// <param name="text">要设置的文本内容</param>
    /// <returns>操作是否成功</returns>
    public static bool SetTextToClipboard(string text)
    {
        if (!ValidateText(text))
        {
            return false;
        }

        try
        {
            // 使用Dispatcher.Invoke确保UI线程安全，同步操作
            return System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                return SetTextInternal(text);
            });
        }
        catch (Exception ex)
        {
            HandleClipboardException(ex);
            return false;
        }
    }

    #region 私有方法

    /// <summary>
    /// 验证文本是否合法
    /// </summary>
    /// <param name="text">要验证的文本</param>
    /// <returns>验证是否通过</returns>
    private static bool ValidateText(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            NLogHelper.LogDebug("剪贴板内容为空，跳过操作。");
            return false;
        }

        if (text.Length > MaxTextLength)
        {
            NLogHelper.LogError($"剪贴板内容过长: {text.Length} 字符，超出限制。");
            return false;
        }

        return true;
    }

    /// <summary>
    /// 内部设置剪贴板方法，包含重试机制
    /// </summary>
    /// <param name="text">要设置的文本</param>
    /// <returns>操作是否成功</returns>
    private static bool SetTextInternal(string text)
    {
        for (int i = 0; i < MaxRetries; i++)
        {
            try
            {
                System.Windows.Clipboard.SetText(text);
                return true;
            }
            catch (Exception ex) when (ex.HResult == unchecked((int)0x800401D0))
            {
                // 剪贴板被占用时重试
                if (i == MaxRetries - 1)
                {
                    NLogHelper.LogError($"剪贴板操作失败，已重试{MaxRetries}次。", ex);
                    return false;
                }
                else
                {
                    NLogHelper.LogDebug($"剪贴板被占用，第{i + 1}次重试...");
                    Thread.Sleep(RetryDelay);
                    continue;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// 处理剪贴板操作异常
    /// </summary>
    /// <param name="ex">异常对象</param>
    private static void HandleClipboardException(Exception ex)
    {
        NLogHelper.LogError("剪贴板操作失败。", ex);
    }

    #endregion
}
