namespace Brireria.Core.Device.WebSocketChannel.Model.ScreenSource;

/// <summary>
/// Published on the message centre ("DEVICE_SCREEN_SOURCE_SWITCHED") when a terminal's input source
/// is switched, so the screenshot view can follow it.
/// </summary>
public record ScreenSourceSwitchMessage(string Sn, bool IsInternalSource, string? Name, string CorrelationId);
