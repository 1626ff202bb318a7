/*
 * Imports Win32 GetCaretBlinkTime, which gives the caret blink interval in milliseconds.
 */
using System.Runtime.InteropServices;

namespace Brireria.UI.Toolsmenu.View.SSHResource
{
    internal static class NativeMethods
    {
        [DllImport("user32.dll")]
        public static extern uint GetCaretBlinkTime();
    }
}
