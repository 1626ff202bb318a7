/*
 * Carries the last launcher system backup time as a nullable string.
 */
using Newtonsoft.Json;

namespace Brireria.Core.Device.Control.PlayControl.Model
{
    public class BackupTime
    {
        public string? lastLauncherSystemBackUpTime { get; set; }
    }
  
}
