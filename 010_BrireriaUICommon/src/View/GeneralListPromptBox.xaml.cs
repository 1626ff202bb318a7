/*
 * A prompt window that creates its own GeneralPromptBoxViewModel, takes the main window as owner,
 * and copies its size. It can be resized and closes when its button is clicked.
 */
using System.Windows;
using Brireria.UI.Common.ViewModel;

namespace Brireria.UI.Common.View
{
    public partial class GeneralListPromptBox
    {
        public GeneralListPromptBox()
        {
            this.InitializeComponent();
            this.DataContext = new GeneralPromptBoxViewModel(null);
            Owner = Application.Current.MainWindow!;
            ResizeMode = ResizeMode.CanResize;
            // This requires Application.Current.MainWindow to be set. Otherwise reading
            // ActualWidth throws.
            Width = Application.Current.MainWindow!.ActualWidth;
            Height = Application.Current.MainWindow!.ActualHeight;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
} 
