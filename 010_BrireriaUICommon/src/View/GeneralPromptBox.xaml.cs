/*
 * A prompt window with its own GeneralPromptBoxViewModel that closes on any mouse press on its
 * border.
 */
using System.Windows;
using System.Windows.Input;
using Brireria.UI.Common.ViewModel;

namespace Brireria.UI.Common.View
{
    public partial class GeneralPromptBox 
    {
        public GeneralPromptBox()
        {
            this.InitializeComponent();
            this.DataContext = new GeneralPromptBoxViewModel(null);
        }

        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }
    }
} 
