using Brireria.Base.Uitls.Models;

namespace Brireria.UI.MonitorControl.ViewModel.QuickConfig
{
    /// <summary>
    /// One row of the quick config result list: a config item and, when it failed, why.
    /// </summary>
    public class ImportResultViewModel : ViewModelBase
    {
        public int Index { get; set; }

        public string JsonKey { get; set; } = string.Empty;

        public string DisplayName { get; set; } = string.Empty;

        public string Description { get; set; } = string.Empty;

        public bool IsSuccess { get; set; }

        /// <summary>
        /// False while the item has not been imported yet.
        /// </summary>
        public bool ShowResult { get; set; }

        public string ErrorMessage { get; set; } = string.Empty;
    }
}
