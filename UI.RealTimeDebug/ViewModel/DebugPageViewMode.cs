namespace Brireria.UI.RealTimeDebug.ViewModel
{
    /// <summary>
    /// View model of the real-time debugging page.
    /// </summary>
    public class DebugPageViewMode
    {
        /// <summary>
        /// How many times the page was shown; each visit starts a new debugging session.
        /// </summary>
        public int SessionCount { get; private set; }

        public void InitDebugPage()
        {
            SessionCount++;
        }
    }
}
