/*
 * Names the Win32 special window handles for z-order placement.
 */
using System.Windows.Forms;
using Microsoft.Win32;

namespace TestOpenFileDialogEx
{
    public enum ZOrderPos
    {
        HWND_TOP = 0,
        HWND_BOTTOM = 1,
        /// <summary>
        /// Negative values match Win32's special (HWND)-1 and (HWND)-2 handles.
        /// </summary>
        HWND_TOPMOST = -1,
        HWND_NOTOPMOST = -2
    };
}
