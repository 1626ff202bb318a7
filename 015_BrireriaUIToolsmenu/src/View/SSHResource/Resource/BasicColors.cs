/*
 * The eight basic terminal colors, listed in ANSI order.
 */
using System.Windows;
using System.Windows.Controls;

namespace Brireria.UI.Toolsmenu.View.SSHResource.Resource
{
    public enum BasicColors
    {
        Black, Red, Green, Yellow, Blue, Purple, Cyan, White
    }
}
