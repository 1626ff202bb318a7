/*
 * Declares a stream notifier that can be started and stopped. Also lists two buffer resize modes:
 * adding or removing at the top, or at the bottom.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Brireria.UI.Toolsmenu.View.SSHResource.Resource;
using Brireria.UI.Toolsmenu.ViewModel;

namespace Brireria.UI.Toolsmenu.ViewModel
{
    internal interface IWindowStreamNotifier : IStreamNotifier
    {
        void Start();
        void Stop();
    }
}

namespace Brireria.UI.Toolsmenu.View.SSHResource.Resource
{
    internal enum BufferResizeKind
    {
        AddRemoveTop, AddRemoveBottom
    }
}
