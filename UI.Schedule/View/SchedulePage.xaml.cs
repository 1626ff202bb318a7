using System.Windows.Controls;

namespace Brireria.UI.Schedule.View
{
    /// <summary>
    /// The schedule page of a terminal (/UI.Schedule;component/View/SchedulePage.xaml); it shows the
    /// shared schedule editor that its view model holds.
    /// </summary>
    public partial class SchedulePage : Page
    {
        public SchedulePage()
        {
            InitializeComponent();
        }
    }
}
