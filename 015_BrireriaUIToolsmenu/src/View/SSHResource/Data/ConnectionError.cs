/*
 * Reasons an SSH connection can fail: passphrase, network or authentication.
 */
namespace Brireria.UI.Toolsmenu.View.SSHResource.Data
{
    public enum ConnectionError
    {
        PassphraseIncorrect,
        NetError,
        AuthenticationError,
    }
}
