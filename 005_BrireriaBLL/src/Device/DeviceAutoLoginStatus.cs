/*
 * Internal set of device auto-login states, from waiting through logout.
 */
namespace Brireria.Bll.Device;

enum DeviceAutoLoginStatus
{
    Waiting,
    LoggingIn,
    LoginSuccess,
    LoginFailed,
    Logout,
}
