/*
 * Init-only settings for an SSH shell connection. Any property not set in the object initializer
 * keeps the default shown, so only Host and Password start empty.
 */
namespace Brireria.UI.Toolsmenu.SshShell.ViewModel
{
    public sealed class SshShellConnectionOptions
    {
        public string Host { get; init; } = string.Empty;
        public int Port { get; init; } = 1212;
        public string UserName { get; init; } = "admin";
        public string Password { get; init; } = string.Empty;
        public string KexAlgorithm { get; init; } = "diffie-hellman-group14-sha1";
        public string HostKeyAlgorithm { get; init; } = "ssh-rsa";
        public string PubkeyAcceptedAlgorithm { get; init; } = "ssh-rsa";
        public int TimeoutMs { get; init; } = 10000;
    }
}
