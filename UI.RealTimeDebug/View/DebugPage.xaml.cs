using System.Windows.Controls;
using Brireria.UI.RealTimeDebug.ViewModel;

namespace Brireria.UI.RealTimeDebug.View
{
    /// <summary>
    /// The real-time debugging page of a terminal (/UI.RealTimeDebug;component/View/DebugPage.xaml).
    /// The device page reuses it and reinitialises its view model on every visit.
    /// The page is empty: nothing in the program says what it shows.
    /// </summary>
    public partial class DebugPage : Page
    {
        public DebugPage()
        {
            InitializeComponent();
            DataContext = new DebugPageViewMode();
        }
    }
}
