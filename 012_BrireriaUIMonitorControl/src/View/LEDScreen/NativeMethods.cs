/*
 * Win32 user32 imports for finding the foreground window and the thread and process that own it.
 */
using System.Runtime.InteropServices;

namespace Brireria.UI.MonitorControl.View.LEDScreen
{
    public static class NativeMethods
    {
        // 从 DLL 导入函数
        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        public static extern int GetWindowThreadProcessId(IntPtr hWnd, out int lpdwProcessId);
    }
}
