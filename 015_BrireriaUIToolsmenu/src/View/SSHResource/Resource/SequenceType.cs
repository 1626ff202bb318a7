using System;
using System.Windows;
using System.Windows.Controls;

namespace Brireria.UI.Toolsmenu.View.SSHResource.Resource
{
    /// <summary>
    /// Classifies each piece of terminal output, so that it is either drawn as text or acted on as
    /// an escape sequence.
    /// </summary>
    internal enum SequenceType
    {
        Text, // other than control characters
        Csi, // Control Sequence Introducer: ESC '[' & Parameter Bytes & Intermediate Bytes* & Final Byte
        Osc, // Operating System Command: ESC ']' & Ps & ';' & Pt & bell
        SingleEscape, // Escape sequence that follows a single esc character
        ControlCode, // Sequence that does what a common control sequence would do (ESC M)
    }
}
