/*
 * Numbered phases of a screen source switch, starting at one.
 */
namespace Brireria.Core.Device.WebSocketChannel.Model.ScreenSource;

public enum SourceSwitchStep
{
    BeforeSwitch = 1,
    AfterSwitch = 2
}
