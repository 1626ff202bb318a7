/*
 * Resets a device's real-time log state when its device is unavailable: no server, stopped, port
 * 8000, log type 0, empty keyword and logs.
 */
using Brireria.UI.Toolsmenu.ViewModel;

namespace Brireria.UI.Toolsmenu.RealTimeLog.Models
{
    public static class RealTimeLogStateResetter
    {
        public static void ResetForUnavailableDevice(DeviceRealTimeLogState state)
        {
            state.ServerInstance = null;
            state.IsRunning = false;
            state.Port = 8000;
            state.LogType = 0;
            state.SearchKeyword = string.Empty;
            state.Logs.Clear();
        }
    }
}
