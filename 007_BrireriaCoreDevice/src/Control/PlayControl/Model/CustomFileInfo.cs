/*
 * Describes one custom file: an integer type code, an int size, and its file and upload paths.
 */
namespace Brireria.Core.Device.Control.PlayControl.Model
{
    public class CustomFileInfo
    {
        public int fileType { get; set; }

        public int fileSize { get; set; }

        public string? filePath { get; set; }

        public string? uploadPath { get; set; }
    }

}
