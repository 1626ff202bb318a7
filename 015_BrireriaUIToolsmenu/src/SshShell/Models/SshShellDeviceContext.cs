namespace Brireria.UI.Toolsmenu.SshShell.Models;

/// <summary>
/// SSH 窗口激活时的设备上下文。
/// 每次点击 SSH 按钮构建新实例，确保窗口始终展示用户当前选中的设备。
/// </summary>
public sealed class SshShellDeviceContext
{
    /// <summary>
    /// 本地 SSH 功能是否被当前场景显式允许。
    /// </summary>
    public bool IsSshSupported { get; init; }

    /// <summary>
    /// 当前点击时是否已完成设备登录。
    /// </summary>
    public bool IsOnlineLogged { get; init; }

    /// <summary>
    /// 本次激活是否携带了有效的设备 IP 和 SN。
    /// </summary>
    public bool HasDevice => !string.IsNullOrEmpty(IpAddress) && !string.IsNullOrEmpty(DeviceSn);

    /// <summary>
    /// SSH 窗口标题，含设备名称。
    /// </summary>
    public string WindowTitle =>
        string.IsNullOrEmpty(DeviceName) ? "SSH" : $"SSH - {DeviceName}";

    /// <summary>
    /// 设备名称，用于窗口标题展示。
    /// </summary>
    public string DeviceName { get; init; } = string.Empty;

    /// <summary>
    /// 设备序列号，建立 SSH 连接的流转凭据。
    /// </summary>
    public string DeviceSn { get; init; } = string.Empty;

    /// <summary>
    /// 设备 IP 地址。
    /// </summary>
    public string IpAddress { get; init; } = string.Empty;
}
