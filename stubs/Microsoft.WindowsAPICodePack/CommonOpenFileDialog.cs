// Stand-in for the Windows API Code Pack's common file dialogs (not served here): the open-file and
// pick-folder dialog the project shows, carried out with WPF's own Microsoft.Win32 dialogs.
using System.Collections.ObjectModel;
using Microsoft.Win32;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        None = 0,
        Ok = 1,
        Cancel = 2
    }

    /// <summary>
    /// One entry of the file type list: a display name and extensions such as "*.jpg;*.png" or
    /// "jpg,png".
    /// </summary>
    public class CommonFileDialogFilter
    {
        public CommonFileDialogFilter(string rawDisplayName, string extensionList)
        {
            DisplayName = rawDisplayName;
            foreach (var part in extensionList.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var extension = part.Trim().TrimStart('*').TrimStart('.');
                if (extension.Length > 0)
                {
                    Extensions.Add(extension);
                }
            }
        }

        public string DisplayName { get; set; }

        public Collection<string> Extensions { get; } = new();

        internal string ToFilterString()
        {
            var patterns = string.Join(";", Extensions.Select(e => "*." + e));
            return $"{DisplayName} ({patterns})|{patterns}";
        }
    }

    public class CommonOpenFileDialog : IDisposable
    {
        private readonly List<string> _fileNames = new();

        public string? Title { get; set; }

        public string? InitialDirectory { get; set; }

        public bool IsFolderPicker { get; set; }

        public bool Multiselect { get; set; }

        /// <summary>
        /// Shell items outside the file system (libraries, devices) can't be picked here; the
        /// setting is kept for the callers that set it.
        /// </summary>
        public bool AllowNonFileSystemItems { get; set; }

        public Collection<CommonFileDialogFilter> Filters { get; } = new();

        /// <summary>
        /// The chosen file or folder (the first when several are chosen).
        /// </summary>
        public string FileName => _fileNames.Count > 0 ? _fileNames[0] : string.Empty;

        public IEnumerable<string> FileNames => _fileNames;

        public CommonFileDialogResult ShowDialog()
        {
            _fileNames.Clear();
            bool? accepted;
            if (IsFolderPicker)
            {
                var dialog = new OpenFolderDialog { Multiselect = Multiselect };
                if (!string.IsNullOrEmpty(Title)) dialog.Title = Title;
                if (!string.IsNullOrEmpty(InitialDirectory)) dialog.InitialDirectory = InitialDirectory;
                accepted = dialog.ShowDialog();
                if (accepted == true) _fileNames.AddRange(dialog.FolderNames);
            }
            else
            {
                var dialog = new OpenFileDialog { Multiselect = Multiselect };
                if (!string.IsNullOrEmpty(Title)) dialog.Title = Title;
                if (!string.IsNullOrEmpty(InitialDirectory)) dialog.InitialDirectory = InitialDirectory;
                if (Filters.Count > 0) dialog.Filter = string.Join("|", Filters.Select(f => f.ToFilterString()));
                accepted = dialog.ShowDialog();
                if (accepted == true) _fileNames.AddRange(dialog.FileNames);
            }

            return accepted == true ? CommonFileDialogResult.Ok : CommonFileDialogResult.Cancel;
        }

        public void Dispose()
        {
        }
    }
}
