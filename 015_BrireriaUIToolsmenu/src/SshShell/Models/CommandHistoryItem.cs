using System;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Brireria.UI.Toolsmenu.SshShell.Models
{
    /// <summary>
    /// One entry in the local SSH command history.
    /// Tracks a command together with its captured output.
    /// </summary>
    public partial class CommandHistoryItem : ObservableObject
    {
        [ObservableProperty]
        private string promptPath = string.Empty;

        [ObservableProperty]
        private string commandText = string.Empty;

        [ObservableProperty]
        private string outputText = string.Empty;

        /// <summary>
        /// Local time of creation, used as the entry's timestamp; it is not UTC.
        /// </summary>
        [ObservableProperty]
        private DateTime createdAt = DateTime.Now;
    }
}
