/*
 * Payload carrying an Sn string, empty by default, plus an integer width and height.
 */
namespace Config.Messages
{
    public class DeviceResolutionChangedMessage
    {
        public string Sn { get; set; } = string.Empty;
        public int Width { get; set; }

        public int Height { get; set; }
    }
}
