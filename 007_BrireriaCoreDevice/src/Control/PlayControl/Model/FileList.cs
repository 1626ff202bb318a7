/*
 * Wraps a nullable list of CustomFileInfo entries under customFileList.
 */
using System.Collections.Generic;

namespace Brireria.Core.Device.Control.PlayControl.Model
{
    public class FileList
    {
        public List<CustomFileInfo>? customFileList { get; set; }
    }
  
}
