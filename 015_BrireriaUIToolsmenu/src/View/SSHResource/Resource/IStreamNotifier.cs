/*
 * Exposes a stream and an event that signals data is available.
 */
using System;
using System.IO;

namespace Brireria.UI.Toolsmenu.View.SSHResource.Resource
{
    public interface IStreamNotifier
    {
        Stream Stream { get; }
        event EventHandler<DataAvailableEventArgs> DataAvailable;
    }
}
