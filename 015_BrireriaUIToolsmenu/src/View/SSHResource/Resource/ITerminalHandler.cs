/*
 * Exposes a terminal control and a settable default font for the terminal.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Brireria.UI.Toolsmenu.View.SSHResource;

namespace Brireria.UI.Toolsmenu.View.SSHResource.Resource
{
    public interface ITerminalHandler
    {
        TerminalBase Terminal { get; }
        TerminalFont DefaultFont { get; set; }
    }
}
