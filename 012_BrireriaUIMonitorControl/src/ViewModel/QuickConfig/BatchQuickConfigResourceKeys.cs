/*
 * Resource-dictionary keys for the batch quick-configuration screen's task tabs, progress title,
 * empty state and per-device import status. Each constant is a lookup key, not display text.
 * Several carry other areas' prefixes, such as TaskCenter_ and Program_.
 */
namespace Brireria.UI.MonitorControl.ViewModel.QuickConfig
{
    internal static class BatchQuickConfigResourceKeys
    {
        public const string TabAll = "TaskCenter_All";
        public const string TabRunning = "TaskCenter_Running";
        public const string TabFailed = "TaskCenter_Failed";
        public const string TabSuccess = "TaskCenter_Completed";
        public const string ProgressTitle = "QuickConfig_ParamImport";
        public const string ViewDetails = "Control_ViewDetail";
        public const string NoDevice = "SearchByIPNoScreen";
        public const string StatusPending = "QuickConfig_ImportStatus_Pending";
        public const string StatusImporting = "QuickConfig_ImportStatus_Importing";
        public const string StatusSuccess = "Program_Import_SuccessTip";
        public const string StatusImportFailed = "QuickConfig_ImportFailed";
        public const string StatusImportCancelled = "QuickConfig_ImportCancelled";
    }
}
